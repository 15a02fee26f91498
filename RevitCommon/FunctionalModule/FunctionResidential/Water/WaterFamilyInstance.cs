using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterFamilyInstance
    {
        /// <summary>The opening of a door in its wall: a line across the door's width (门宽度, else 宽度) through its point.</summary>
        public static Line GetDoorLine(FamilyInstance door)
        {
            var width = door.LookupParameter("门宽度")?.AsDouble() ?? door.Symbol?.LookupParameter("门宽度")?.AsDouble();
            if (width == null) return door.GetWinDoorLine();
            var point = ((LocationPoint)door.Location).Point;
            var half = door.HandOrientation.Normalize() * (width.Value / 2);
            return Line.CreateBound(point - half, point + half);
        }
    }
}
