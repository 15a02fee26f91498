/*
 * Splits a set of boundary curves into a largest rectangle and leftover rectangles, finds
 * placement points for them, and builds a RectangleEntity tree that is passed to PlacePoint. For
 * each edge of the largest rectangle, the code finds the row of points nearest that edge. The edge
 * spacing is the shortest plan distance from that row's first point to the others. Each point in
 * that row also gets the points lying on a perpendicular line through it, with a spacing found the
 * same way. Leftover rectangles get only edge spacings and link back to the largest rectangle as
 * its children, and the shared id counter advances once for each rectangle built.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    public partial class FireSprayCmd : YjBaseCommand
    {
        public void test1(List<Curve > curves)
        {
            ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle.Enity.RectangleCurves split = new ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle.Enity.RectangleCurves();
            List<ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle.Enity.RectangleCurves> splits = new List<ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle.Enity.RectangleCurves>();
            // The largest rectangle comes back in split and the leftover rectangles in splits; the
            // returned flag b is checked, so a failed split does not flow into the steps
            // below.
            bool b= SplitRectangle.GetMaxRectangleCurves(curves, ref split, ref splits);
            if (!b) return;
            List<Curve> curve;
            List<XYZ> points;
            StringBuilder error;
            // These are the placement points for the largest rectangle; any reported error text
            // ends the method before any entity is built, so nothing is placed.
            ObtainPlacePoint(split.curves, out curve, out points, out error);
            if (error != null && error.Length > 0) return;
            RectangleEntity h = new RectangleEntity();
            // id is shared state that persists across calls; for example, with id at 4 on entry,
            // the largest rectangle gets 5 and two leftover rectangles get 6 and 7.
            id++;
            List<CurveEntity> curveEntities = new List<CurveEntity>();
            foreach (Curve c in split.curves)
            {
                CurveEntity j = new CurveEntity();
                j.Curve = c;
                Dictionary<double, List<XYZ>> fs = new Dictionary<double, List<XYZ>>();
                foreach (XYZ d in points)
                {
                    // Projects d onto the edge's line and measures the distance in plan by giving
                    // d the projection's Z; rounding to 5 decimals lets the points of one row
                    // share a key, for example 2.000001 and 2.0000012 both become 2.0.
                    XYZ gs = JtXYZ.GetProject(d, JtCurve.GetLine(c));
                    double hs = Math.Round(gs.DistanceTo(JtXYZ.UniteZ(d, gs.Z)), 5);
                    if (fs.ContainsKey(hs))
                    {
                        fs[hs].Add(d);
                    }
                    else
                    {
                        fs.Add(hs, new List<XYZ>() { d });
                    }
                }
                // Sorting by distance puts the row nearest this edge first; the fs.First() calls
                // below depend on the rebuilt dictionary keeping that insertion order.
                fs = (from x in fs orderby x.Key select x).ToDictionary(x => x.Key, x => x.Value);
                List<double> spacings = new List<double>();
                // fs.First() throws when points is empty; this loop, like the one for the
                // leftover rectangles, guards against it.
                for (int b1 = 1; fs.Count > 0 && b1 < fs.First().Value.Count; b1++)
                {
                    // Each distance runs from the row's first point to another row point, measured
                    // in plan after aligning Z.
                    XYZ n = fs.First().Value[b1];
                    spacings.Add(JtXYZ.UniteZ(fs.First().Value[0], n.Z).DistanceTo(n));
                }
                // Only the smallest distance is kept; for example, row points at 0, 3 and 6 along
                // the edge give distances 3 and 6, so Spacing is 3, and a one-point row leaves
                // Spacing unset.
                spacings = (from x in spacings orderby x select x).ToList();
                if (spacings.Count > 0)
                {
                    j.Spacing = spacings[0];
                }
                List<PointEntity> pointEntities = new List<PointEntity>();
                foreach (var b1 in fs.Count > 0 ? fs.First().Value : new List<XYZ>())
                {
                    PointEntity q = new PointEntity();
                    q.Point = b1;
                    // Builds a line through the row point across the edge, extended both ways
                    // along the perpendicular directions, to collect the column of points that
                    // runs away from this edge.
                    List<XYZ> vector =  JtXYZ.GetVertical(JtCurve.GetLine(c).Direction);
                    Line line = Line.CreateBound(JtXYZ.GetExtendPoint(b1, vector[0]),JtXYZ.GetExtendPoint(b1, vector[1]));
                    List<XYZ> pointss = new List<XYZ>();
                    foreach (var s in points)
                    {
                        // Each candidate is moved to the Z of the line's evaluated point before
                        // the on-line test, so only its plan position decides whether it belongs
                        // to the column.
                        if (JtXYZ.IsInLine(JtXYZ.UniteZ(s, (JtCurve.GetEvaluate(JtCurve.GetLine(line)).Z)), line))
                        {
                            pointss.Add(s);
                        }
                    }
                    q.Points = pointss;
                    List<double> spacingss = new List<double>();
                    // Column spacing works like edge spacing: it is the smallest distance from the
                    // column's first collected point to each of the others.
                    for (int b2 = 1; b2 < pointss.Count; b2++)
                    {
                        XYZ n = pointss[b2];
                        spacingss.Add(JtXYZ.UniteZ(pointss[0], n.Z).DistanceTo(n));
                    }
                    spacingss = (from x in spacingss orderby x select x).ToList();
                    if (spacingss.Count > 0)
                    {
                        q.Spacing = spacingss[0];
                    }
                    pointEntities.Add(q);
                }
                j.PointEntities = pointEntities;
                curveEntities.Add(j);
            }

            h.ID = id;
            h.CurveEntities = curveEntities;
            h.Relationship = Relationship.times;
            List<RectangleEntity> rectangleEntities = new List<RectangleEntity>();
            foreach (ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle.Enity.RectangleCurves b1 in splits)
            {
                id++;
                List<Curve> cur;
                List<XYZ> poi;
                StringBuilder f;
                // These are the placement points for this leftover rectangle; an empty list leaves
                // every edge's Spacing unset, and no PointEntities are built for leftover edges.
                ObtainPlacePoint(b1.curves, out cur, out poi, out f);
                RectangleEntity rectangleEntity = new RectangleEntity();
                List<CurveEntity> curveEntityss = new List<CurveEntity>();
                foreach (Curve c in b1.curves)
                {
                    CurveEntity k = new CurveEntity();
                    k.Curve = c;
                    if (poi.Count != 0)
                    {
                        Dictionary<double, List<XYZ>> kl = new Dictionary<double, List<XYZ>>();
                        foreach (XYZ d in poi)
                        {
                            XYZ gs = JtXYZ.GetProject(d, JtCurve.GetLine(c));
                            double hs = Math.Round(gs.DistanceTo(JtXYZ.UniteZ(d, gs.Z)), 5);
                            if (kl.ContainsKey(hs))
                            {
                                kl[hs].Add(d);
                            }
                            else
                            {
                                kl.Add(hs, new List<XYZ>() { d });
                            }
                        }
                        kl = (from x in kl orderby x.Key select x).ToDictionary(x => x.Key, x => x.Value);
                        // The nearest row needs at least two points before any spacing exists, and
                        // this check also keeps spacingk[0] in range.
                        if (kl.First().Value.Count > 1)
                        {
                            List<double> spacingk = new List<double>();
                            for (int b2 = 1; b2 < kl.First().Value.Count; b2++)
                            {
                                XYZ n = kl.First().Value[b2];
                                spacingk.Add(JtXYZ.UniteZ(kl.First().Value[0], n.Z).DistanceTo(n));
                            }
                            spacingk = (from x in spacingk orderby x select x).ToList();
                            k.Spacing = spacingk[0];
                        }

                    }
                    curveEntityss.Add(k);
                }
                rectangleEntity.CurveEntities = curveEntityss;
                rectangleEntity.ID = id;
                rectangleEntity.Relationship = Relationship.times;
                // Each leftover rectangle keeps a reference to the largest rectangle, and the
                // parent receives the full list after the loop, so the tree is linked both ways
                // before placement.
                rectangleEntity.RectangEntity = h;
                rectangleEntities.Add(rectangleEntity);


            }
            h.RectangleEntities = rectangleEntities;
            // Only the parent is passed to PlacePoint; the leftover rectangles reach it through
            // h.RectangleEntities.
            PlacePoint(h);
        }
    }
}
