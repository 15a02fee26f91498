using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtReadElement
    {
        /// <summary>The parameter's value as text (its string, or its value string), or null when absent.</summary>
        public static string GetParamValue(Element element, string name)
        {
            var p = element.LookupParameter(name);
            if (p == null) return null;
            return p.StorageType == StorageType.String ? p.AsString() : p.AsValueString();
        }
    }
}
