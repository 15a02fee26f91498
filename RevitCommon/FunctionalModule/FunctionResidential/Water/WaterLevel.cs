using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterLevel
    {
        /// <summary>Whether the level is one of the list.</summary>
        public static bool IsExit(this Level level, List<Level> levels) => levels != null && levels.Any(l => l.Id == level.Id);
    }
}
