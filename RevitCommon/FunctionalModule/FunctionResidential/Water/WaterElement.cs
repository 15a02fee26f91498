using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterElement
    {
        /// <summary>Sets the instance's offset from its level (feet).</summary>
        public static void SetEmentOffset(Element element, double offset) =>
            element.get_Parameter(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM).Set(offset);

        /// <summary>The element's height above its level.</summary>
        public static double GetElementOffset(Element element) => ObnoRex.RevitCommon.ExpansionModule.JtElement.GetElementOffset(element);
    }
}


