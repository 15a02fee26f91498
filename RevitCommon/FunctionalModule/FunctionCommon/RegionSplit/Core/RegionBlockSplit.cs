using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.RegionSplit.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle.Enity;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.RegionSplit.Core
{
    public static class RegionBlockSplit
    {
        /// <summary>
        /// Splits the room's plan into rectangular blocks: the largest rectangle inside its outline is
        /// the root, then again and again the largest rectangle that overlaps no block yet, is at least
        /// minWidth (mm) across and shares a stretch of side with a block is attached to that block as
        /// a child (with the block's side it sits on), until none is left.
        /// </summary>
        public static RegionBlock GetMaxRegionAttached(ExternalCommandData commandData, Room room, ViewPlan viewPlan, double minWidth)
        {
            var lines = room.GetCurve().First().Select(c => c.GetLine()).ToList();
            JtCurve.Merge(ref lines, 0);
            var outline = lines.Cast<Curve>().ToList();
            XYZ origin = outline[0].GetEndPoint(0), u = outline[0].GetLine().Direction.UniteZ(0).Normalize(), v = XYZ.BasisZ.CrossProduct(u);
            double width = minWidth / 304.8;
            var rectangles = SplitRectangle.SplitRectangle.GetAllPossibilityByCurves(outline)
                .Select(r => new Rect(r, origin, u, v)).Where(r => r.X1 - r.X0 >= width - 1e-6 && r.Y1 - r.Y0 >= width - 1e-6).OrderByDescending(r => r.Shape.area).ToList();
            var root = rectangles.FirstOrDefault();
            if (root == null) return NewBlock("1", outline, outline, null);
            var taken = new List<(Rect rect, RegionBlock block)> { (root, NewBlock("1", root.Shape.curves, outline, null)) };
            while (true)
            {
                var next = rectangles.Where(r => taken.All(t => !t.rect.Overlaps(r)))
                    .Select(r => (rect: r, parent: taken.Select(t => (t.block, side: t.rect.Shared(r))).FirstOrDefault(t => t.side != null)))
                    .FirstOrDefault(c => c.parent.side != null);
                if (next.rect == null) break;
                var parent = next.parent.block;
                var child = NewBlock(parent.Id + "-" + (parent.ChildrenRegionBlockPostProBound.Count + 1), next.rect.Shape.curves, outline, parent);
                parent.ChildrenRegionBlockPostProBound.Add(child, next.parent.side);
                taken.Add((next.rect, child));
            }
            return taken[0].block;
        }

        private static RegionBlock NewBlock(string id, List<Curve> curves, List<Curve> outline, RegionBlock parent)
        {
            var block = new RegionBlock { Id = id, Curves = curves, ParentRegionBlock = parent };
            for (int i = 0; i < curves.Count; i++)
                block.GroupBounds.Add(new RecBoundInfo
                {
                    Id = i,
                    Curve = curves[i],
                    IsBoundElement = outline.Any(o => o.GetLine().GetOverlappingLine(curves[i].GetLine()) != null),
                });
            block.Area = curves.Count == 4 ? curves[0].Length * curves[1].Length : 0;
            return block;
        }

        /// <summary>A rectangle with its extent along the outline's first side (x) and square to it (y).</summary>
        private class Rect
        {
            public readonly RectangleCurves Shape;
            public readonly double X0, X1, Y0, Y1;

            public Rect(RectangleCurves shape, XYZ origin, XYZ u, XYZ v)
            {
                Shape = shape;
                var xs = shape.curves.Select(c => (c.GetEndPoint(0) - origin).DotProduct(u)).ToList();
                var ys = shape.curves.Select(c => (c.GetEndPoint(0) - origin).DotProduct(v)).ToList();
                X0 = xs.Min(); X1 = xs.Max(); Y0 = ys.Min(); Y1 = ys.Max();
            }

            public bool Overlaps(Rect o) => System.Math.Min(X1, o.X1) - System.Math.Max(X0, o.X0) > 1e-6 && System.Math.Min(Y1, o.Y1) - System.Math.Max(Y0, o.Y0) > 1e-6;

            /// <summary>This rectangle's side that shares a stretch with a side of the other, or null.</summary>
            public Curve Shared(Rect o) =>
                Shape.curves.FirstOrDefault(a => o.Shape.curves.Any(b => a.GetLine().GetOverlappingLine(b.GetLine()) != null));
        }
    }
}
