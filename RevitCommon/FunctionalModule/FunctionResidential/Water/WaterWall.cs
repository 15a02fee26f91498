using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterWall
    {
        /// <summary>The doors and windows of the list that the wall hosts.</summary>
        public static List<FamilyInstance> GetDoorWindowsDoorByWall(this Wall wall, List<FamilyInstance> doorWindows) =>
            doorWindows.Where(d => d.Host != null && d.Host.Id == wall.Id).ToList();
        /// <summary>Whether the wall is one of the walls (the same element).</summary>
        public static bool IsConWall(this Wall wall, List<Wall> walls) => wall != null && walls.Any(w => w.Id.IntegerValue == wall.Id.IntegerValue);
    }
}

