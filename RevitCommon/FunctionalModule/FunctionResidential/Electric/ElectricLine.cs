using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric
{
    public static class ElectricLine
    {
        /// <summary>
        /// The closed outline of straight curves offset by distance (feet), outward when outward is true, else
        /// inward: each side moves along its normal and neighbouring sides are cut where they meet.
        /// </summary>
        public static void CreateViaOffset(List<Curve> curves, double distance, bool outward, ref List<Curve> result)
        {
            var lines = curves.Select(c => c.GetLine()).ToList();
            double area = 0;
            foreach (var l in lines) area += l.GetEndPoint(0).X * l.GetEndPoint(1).Y - l.GetEndPoint(1).X * l.GetEndPoint(0).Y;
            // For a counter-clockwise outline (positive area) the right-hand normal points outward.
            var sign = (area > 0 ? 1 : -1) * (outward ? 1 : -1);
            var moved = lines.Select(l => l.Move(new XYZ(l.Direction.Y, -l.Direction.X, 0) * sign, distance)).ToList();
            var corners = new List<XYZ>();
            for (int i = 0; i < moved.Count; i++)
            {
                var prev = moved[(i + moved.Count - 1) % moved.Count];
                corners.Add(prev.GetInterPoint(moved[i], true) ?? moved[i].GetEndPoint(0));
            }
            var offset = new List<Curve>();
            for (int i = 0; i < corners.Count; i++)
            {
                var next = corners[(i + 1) % corners.Count];
                if (corners[i].DistanceTo(next) > 1e-6) offset.Add(Line.CreateBound(corners[i], next));
            }
            result = offset;
        }
    }
}
