using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtFamilyInstance
    {
        /// <summary>
        /// A door's or window's opening as a line in its wall: centred on the instance's point,
        /// along its hand direction, as long as its "宽度" (width, the instance's or else its type's).
        /// </summary>
        public static Line GetWinDoorLine(this FamilyInstance instance)
        {
            var point = ((LocationPoint)instance.Location).Point;
            var width = instance.LookupParameter("宽度") ?? instance.Symbol?.LookupParameter("宽度");
            var half = (width?.AsDouble() ?? 0) / 2;
            var hand = instance.HandOrientation;
            return Line.CreateBound(point - hand * half, point + hand * half);
        }
    }
}
