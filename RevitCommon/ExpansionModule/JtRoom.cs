using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtRoom
    {
        /// <summary>The placed rooms (those with an area) that the plan shows.</summary>
        public static List<Room> GetRooms(Document document, ViewPlan viewPlan) =>
            new FilteredElementCollector(document, viewPlan.Id).OfCategory(BuiltInCategory.OST_Rooms).OfType<Room>().Where(r => r.Area > 0).ToList();

        /// <summary>Whether a room is a pipe shaft (管井), by its name.</summary>
        public static bool IsPlumbingWell(this Room room) => room.Name.Contains("管井");
    }
}
