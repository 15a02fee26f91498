using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtElementIdExtension
    {
        public static bool IsEquals(this ElementId id, ElementId other) => other != null && id.IntegerValue == other.IntegerValue;
    }
}
