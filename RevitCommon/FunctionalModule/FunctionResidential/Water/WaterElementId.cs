using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterElementId
    {
        /// <summary>Whether the element is still in the document (see WaterPipe.IsValid).</summary>
        public static bool IsValid(Element element, Document document) => WaterPipe.IsValid(element, document);
    }
}
