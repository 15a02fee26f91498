using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtElementId
    {
        /// <summary>Whether the two ids name the same element.</summary>
        public static bool IsEquals(this ElementId id, ElementId other) => other != null && id.IntegerValue == other.IntegerValue;
    }
}
