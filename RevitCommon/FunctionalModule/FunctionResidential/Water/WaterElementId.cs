using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterElementId
    {
        /// <summary>Whether the element is still in the document.</summary>
        public static bool IsValid(Element element, Document document) => element != null && document.GetElement(element.Id) != null;
    }
}

