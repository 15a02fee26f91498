using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric
{
    public static class ElectricCommonTools
    {
        /// <summary>
        /// The floor face the room stands on: the upper face of the level's floor slab under the room's point.
        /// Null when no floor of the level lies under the room.
        /// </summary>
        public static Face GetRoomFloorFace(Document doc, Level level, Room room)
        {
            var point = (room.Location as LocationPoint)?.Point;
            if (point == null) return null;
            foreach (Floor floor in new FilteredElementCollector(doc).OfClass(typeof(Floor)).Cast<Floor>().Where(f => f.LevelId == level.Id))
            {
                var box = floor.get_BoundingBox(null);
                if (box == null || point.X < box.Min.X || point.X > box.Max.X || point.Y < box.Min.Y || point.Y > box.Max.Y) continue;
                foreach (var solid in floor.get_Geometry(new Options()).OfType<Solid>())
                    foreach (Face face in solid.Faces)
                        if (face is PlanarFace planar && planar.FaceNormal.Z > 0.99) return face;
            }
            return null;
        }
    }
}
