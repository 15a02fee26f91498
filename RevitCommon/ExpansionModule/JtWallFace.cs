using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Entity.RevitEnum;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtWallFace
    {
        /// <summary>
        /// The side face of a wall that faces a room (内侧面) or faces away from it (外侧面): of the
        /// two faces along the wall, the one nearer to the room's inside or the farther one.
        /// </summary>
        public static PlanarFace GetInOutFace(this Wall wall, ExternalCommandData commandData, Room room, InOutType inOutType)
        {
            var sides = JtWall.GetAllFaces(wall).OfType<PlanarFace>().Where(f => System.Math.Abs(f.FaceNormal.DotProduct(wall.Orientation)) > 0.99).ToList();
            if (sides.Count < 2) return null;
            var z = (room.Level?.Elevation ?? 0) + 1e-3;
            PlanarFace inner = sides.FirstOrDefault(f => room.IsPointInRoom(new XYZ(f.Origin.X, f.Origin.Y, z) + f.FaceNormal * 0.05)) ?? sides[0];
            return inOutType == InOutType.内侧面 ? inner : sides.First(f => f != inner);
        }
    }
}
