using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterElement
    {
        /// <summary>The element's offset from its level (偏移, feet).</summary>
        public static double GetElementOffset(this Element element) => element.LookupParameter("偏移").AsDouble();
    }
}
