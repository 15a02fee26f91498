using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtWall
    {
        /// <summary>Whether the list holds the wall (by id).</summary>
        public static bool IsContains(List<Wall> walls, Wall wall) => walls.Any(w => w.Id == wall.Id);
    }
}
