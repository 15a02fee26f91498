using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterWall
    {
        /// <summary>The doors and windows of the list that the wall hosts.</summary>
        public static List<FamilyInstance> GetDoorWindowsDoorByWall(Wall wall, List<FamilyInstance> doorWindows) =>
            doorWindows?.Where(i => i.Host != null && i.Host.Id == wall.Id).ToList() ?? new List<FamilyInstance>();
    }
}
