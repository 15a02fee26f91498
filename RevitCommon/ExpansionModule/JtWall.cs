using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtWall
    {
        /// <summary>Whether the list holds the wall (by id).</summary>
        public static bool IsContains(List<Wall> walls, Wall wall) => walls.Any(w => w.Id == wall.Id);

        /// <summary>The doors hosted by the wall that the view shows.</summary>
        public static List<FamilyInstance> GetDoors(this Wall wall, Document document, View view) => Hosted(wall, document, view, BuiltInCategory.OST_Doors);

        /// <summary>The windows hosted by the wall that the view shows.</summary>
        public static List<FamilyInstance> GetWindows(this Wall wall, Document document, View view) => Hosted(wall, document, view, BuiltInCategory.OST_Windows);

        private static List<FamilyInstance> Hosted(Wall wall, Document document, View view, BuiltInCategory category) =>
            new FilteredElementCollector(document, view.Id).OfClass(typeof(FamilyInstance)).OfCategory(category).Cast<FamilyInstance>()
                .Where(f => f.Host?.Id == wall.Id).ToList();
    }
}
