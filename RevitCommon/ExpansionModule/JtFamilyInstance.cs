using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtFamilyInstance
    {
        /// <summary>
        /// The opening of a door or window in plan: a line through its point along the wall (its hand
        /// direction), as wide as its type's "宽度" (900 mm when the type has none).
        /// </summary>
        public static Line GetWinDoorLine(FamilyInstance instance)
        {
            var point = instance.GetPoint();
            var width = instance.Symbol?.LookupParameter("宽度")?.AsDouble() ?? 900 / 304.8;
            var hand = instance.HandOrientation;
            return Line.CreateBound(point - hand * (width / 2), point + hand * (width / 2));
        }
    }
}
