using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.GlobeValue
{
    public class GlobeValueUtil
    {
        /// <summary>Clearance (feet) kept between the entrance door and the stop valve along the wall: 300 mm.</summary>
        private const double DoorClearance = 300 / 304.8;

        /// <summary>
        /// The place of the dwelling's stop valve (截止阀): on the outline curve of the dwelling
        /// nearest the entrance point, moved from the door towards the room the supply runs to
        /// (the kitchen) by the clearance, and set off into the dwelling by half the wall width
        /// (mm); it turns to run along that wall. Messages go to the two builders (made when null).
        /// </summary>
        public GlobeValueEntity GlobeValuePlaceXyz(Document document, Room room, List<Curve> curves, XYZ doorPoint, int wallWidth,
            ref StringBuilder catchMessage, ref StringBuilder userMessage)
        {
            catchMessage = catchMessage ?? new StringBuilder();
            userMessage = userMessage ?? new StringBuilder();
            try
            {
                var flat = doorPoint.UniteZ(0);
                var line = curves.Select(c => c.GetLine()).OrderBy(l => Line.CreateBound(l.GetEndPoint(0).UniteZ(0), l.GetEndPoint(1).UniteZ(0)).Distance(flat)).FirstOrDefault();
                if (line == null)
                {
                    userMessage.AddLine("没有找到户型的边界线,无法放置截止阀");
                    return null;
                }
                var foot = flat.GetProject(Line.CreateBound(line.GetEndPoint(0).UniteZ(0), line.GetEndPoint(1).UniteZ(0)));
                var target = room.GetPoint().UniteZ(0);
                var along = line.Direction.UniteZ(0).Normalize();
                if ((target - foot).DotProduct(along) < 0) along = along.Negate();
                var inward = along.CrossProduct(XYZ.BasisZ);
                if ((target - foot).DotProduct(inward) < 0) inward = inward.Negate();
                var point = foot + along * DoorClearance + inward * (wallWidth / 2.0 / 304.8);
                return new GlobeValueEntity { PlaceXyz = point.UniteZ(room.Level.Elevation), RotationAngle = XYZ.BasisX.GetAngle(along) };
            }
            catch (Exception e)
            {
                catchMessage.AddLine(e.ExceptionMessage());
                userMessage.AddLine("截止阀的位置计算失败");
                return null;
            }
        }

        /// <summary>The wall whose curve lies nearest the point, among a room's walls and boundary curves (see JtXYZ.GetWallByPoint).</summary>
        public static void GetWallByPoint(XYZ point, List<Dictionary<Wall, Curve>> wallsCurves, ref Wall wall, ref Curve curve) =>
            ExpansionModule.JtXYZ.GetWallByPoint(point, wallsCurves, ref wall, ref curve);
    }
}
