using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common
{
    public static class WaterRoom
    {
        /// <summary>Of the rooms given, those bounded by one of the walls given (the room itself among them, when it is given).</summary>
        public static List<ElementId> GetNearRoom(Room room, Document document, List<ElementId> roomIds, List<ElementId> wallIds) =>
            roomIds.Distinct().Where(id => document.GetElement(id) is Room r && r.GetBoundsIsWall(document).MergeCollection().Any(w => wallIds.Contains(w.Id))).ToList();
    }
}
