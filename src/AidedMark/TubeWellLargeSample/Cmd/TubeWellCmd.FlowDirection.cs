/*
 * Places flow-direction arrow symbols on the supply and return pipes of the active section view
 * that run along vts[0]. FlowDirection keeps the longest such pipe at each elevation and finds a
 * vertical low-zone riser of the same system. It then picks the arrow side by whether that riser
 * lies within 1000 mm on one side of the pipe or the other. DirLine supports that test by moving
 * each probe line onto a line through the crop region's centre, so pipe and riser are compared in
 * one plane. Arrows are created in per-pipe transactions inside one transaction group, then
 * coloured red, and the group is assimilated into a single undo step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.Entity;
using ObnoRex.RevitCommon.Entity.RevitEnum;
namespace ObnoRex.ResidentialWaterMonomer.AidedMark.TubeWellLargeSample.Cmd
{
    /// <summary>
    /// 标注流向
    /// </summary>
    public partial class TubeWellCmd : YjBaseCommand
    {
        /// <summary>
        /// familySymbol1 is placed for arrows along vts[1] and familySymbol2 for arrows along
        /// vts[0]. Both must be set before FlowDirection runs.
        /// </summary>
        /// <summary>
        /// 流向方法
        /// </summary>
        public void FlowDirection()
        {
            //当前视图
            ViewSection view = Doc.ActiveView as ViewSection;
            //当前视图方向
            var direction = Doc.ActiveView.ViewDirection;
            //获取水平方向
            List<XYZ> vts = JtXYZ.GetVertical(direction);
            //获取全部管道

            List<Pipe> allPipes = new List<Pipe>();
            // returnPipes and supplyPipes are used twice: first for every matching pipe, then,
            // after clearing, for one longest pipe per elevation.
            List<Pipe> returnPipes = new List<Pipe>();
            // Keys are pipe-midpoint Z values rounded to 5 decimal places; each list holds the
            // pipes at that elevation.
            Dictionary<double, List<Pipe>> returnPipesDictionary = new Dictionary<double, List<Pipe>>();
            List<Pipe> supplyPipes = new List<Pipe>();
            Dictionary<double, List<Pipe>> supplyPipesDictionary = new Dictionary<double, List<Pipe>>();
            //获取当前视图的管道
            allPipes = JtFilter.GetElementsByClassAndCategory<Pipe>(Doc, BuiltInCategory.OST_PipeCurves, Doc.ActiveView.Id).Where(x => JtXYZ.IsVectorsEqual(JtXYZ.GetNormal(JtCurve.GetLine(JtElement.GetCurve(x)).Direction), vts[0], false, 0.01)).ToList();
            //筛选回水
            returnPipes = allPipes.Where(x => JtElement.GetParameter(x, "系统类型").AsValueString().Contains("回水")).ToList();
            //筛选供水
            supplyPipes = allPipes.Where(x => JtElement.GetParameter(x, "系统类型").AsValueString().Contains("供水")).ToList();
            //根据回水管道的Z值分组
            foreach (Pipe pipe in returnPipes)
            {
                // Rounding makes near-equal elevations share a key: midpoints at Z 10.123459 and
                // 10.123461 both round to 10.12346 and fall into one group.
                double z = Math.Round(JtCurve.GetEvaluate(JtCurve.GetLine(JtElement.GetCurve(pipe))).Z,5);
                if (returnPipesDictionary.ContainsKey(z))
                {
                    returnPipesDictionary[z].Add(pipe);
                }
                else
                {
                    returnPipesDictionary.Add(z, new List<Pipe>() { pipe });
                }
            }
            //根据供水管道的Z值分组
            foreach (Pipe pipe in supplyPipes)
            {
                double z = Math.Round(JtCurve.GetEvaluate(JtCurve.GetLine(JtElement.GetCurve(pipe))).Z,5);
                if (supplyPipesDictionary.ContainsKey(z))
                {
                    supplyPipesDictionary[z].Add(pipe);
                }
                else
                {
                    supplyPipesDictionary.Add(z, new List<Pipe>() { pipe });
                }
            }
            //管道列表
            returnPipes.Clear();
            supplyPipes.Clear();
            // Only the longest pipe at each elevation gets an arrow: with lengths 3.2 and 5.0 at
            // one Z, the 5.0 pipe is kept.
            foreach (KeyValuePair<double, List<Pipe>> PipeList in returnPipesDictionary)
            {
                List<Pipe> tempPipeList = new List<Pipe>();
                tempPipeList = PipeList.Value.OrderByDescending(x => JtCurve.GetLine(JtElement.GetCurve(x)).Length).ToList();
                returnPipes.Add(tempPipeList.First());
            }
            foreach (KeyValuePair<double, List<Pipe>> PipeList in supplyPipesDictionary)
            {
                List<Pipe> tempPipeList = new List<Pipe>();
                tempPipeList = PipeList.Value.OrderByDescending(x => JtCurve.GetLine(JtElement.GetCurve(x)).Length).ToList();
                supplyPipes.Add(tempPipeList.First());
            }
            //找到低区立管
            Pipe referencePipe1 = JtFilter.GetElementsByClassAndCategory<Pipe>(Doc, BuiltInCategory.OST_PipeCurves, Doc.ActiveView.Id).Where(x => JtXYZ.IsVectorsEqual(JtXYZ.GetNormal(JtCurve.GetLine(JtElement.GetCurve(x)).Direction), new XYZ(0, 0, 1), false, 0.01) && JtElement.GetParameter(x, "系统类型").AsValueString().Contains("回水")&&JtElement.GetParameter(x, "系统类型").AsValueString().Contains("低区")).FirstOrDefault();
            // Both riser lookups use FirstOrDefault(); a system whose vertical low-zone riser is
            // not in the view gets no arrows.
            Pipe referencePipe2 = JtFilter.GetElementsByClassAndCategory<Pipe>(Doc, BuiltInCategory.OST_PipeCurves, Doc.ActiveView.Id).Where(x => JtXYZ.IsVectorsEqual(JtXYZ.GetNormal(JtCurve.GetLine(JtElement.GetCurve(x)).Direction), new XYZ(0, 0, 1), false, 0.01) && JtElement.GetParameter(x, "系统类型").AsValueString().Contains("供水")&&JtElement.GetParameter(x, "系统类型").AsValueString().Contains("低区")).FirstOrDefault();
            // Clearing a list skips its loop below, which reads the centre of its riser.
            if (referencePipe1 == null) returnPipes.Clear();
            if (referencePipe2 == null) supplyPipes.Clear();
            // The group collects the per-pipe transactions and the colouring transaction;
            // Assimilate at the end merges them into one undo entry.
            using (TransactionGroup transactionGroup = new TransactionGroup(Doc, "流向标注"))
            {
                transactionGroup.Start();
                List<ElementId> elementids = new List<ElementId>();
                foreach (Pipe pipe in returnPipes)
                {
                    XYZ directionXYZ = null;
                    Line line = JtCurve.GetLine(JtElement.GetCurve(pipe));
                    XYZ lineDir = line.Direction;
                    XYZ pipeCenterPoint = JtCurve.GetEvaluate(line);
                    // Two probes of 1000 mm (about 3.28 ft) start at the pipe centre:
                    // translationLine1 along vts[1] and translationLine2 along vts[0].
                    XYZ translationpoint1 = JtXYZ.GetExtendPoint(pipeCenterPoint, vts[1], JtUnitConversion.MmToFoot(1000));
                    XYZ translationpoint2 = JtXYZ.GetExtendPoint(pipeCenterPoint, vts[0], JtUnitConversion.MmToFoot(1000));
                    Line translationLine1 = Line.CreateBound(pipeCenterPoint, translationpoint1);
                    Line translationLine2 = Line.CreateBound(pipeCenterPoint, translationpoint2);
                    XYZ referencePipe1CenterPoint = JtCurve.GetEvaluate(JtCurve.GetLine(JtElement.GetCurve(referencePipe1)));
                    // The riser's reference line spans 50 internal units above and below its
                    // midpoint, a value passed without millimetre conversion, so the riser line is
                    // 100 long.
                    XYZ referencePoint1 = JtXYZ.GetExtendPoint(referencePipe1CenterPoint, new XYZ(0, 0, 1), 50);
                    XYZ referencePoint2 = JtXYZ.GetExtendPoint(referencePipe1CenterPoint, new XYZ(0, 0, -1), 50);
                    Line referenceLine1 = Line.CreateBound(referencePoint2, referencePoint1);
                    // DirLine keeps each line's length and direction but re-centres it at the
                    // nearest point on a line through the crop centre, so probes and riser line
                    // can meet even when they lie at different depths in the view.
                    translationLine1 = DirLine(translationLine1);
                    translationLine2 = DirLine(translationLine2);
                    referenceLine1 = DirLine(referenceLine1);
                    List<XYZ> xyzs1 = JtCurve.GetInsterPoint(translationLine1, referenceLine1, false);
                    List<XYZ> xyzs2 = JtCurve.GetInsterPoint(translationLine2, referenceLine1, false);
                    // A hit on the vts[1] probe makes the arrow point along vts[0], and a hit on
                    // the vts[0] probe makes it point along vts[1]. With no hit, directionXYZ
                    // stays null, neither branch below places a symbol, and the empty transaction
                    // still commits.
                    if (xyzs1.Count > 0)
                    {
                        directionXYZ = vts[0];
                    }
                    else if (xyzs2.Count > 0)
                    {
                        directionXYZ = vts[1];
                    }
                    using (Transaction tr = new Transaction(Doc, "流向标注"))
                    {
                        tr.Start();
                        XYZ xyz = null;
                        // == compares references here; it matches because directionXYZ was
                        // assigned the vts elements themselves.
                        if (directionXYZ == vts[0])
                        {
                            // The vts[0] arrow (familySymbol2) sits 60 mm along vts[0] and 20 mm
                            // above the pipe centre. The vts[1] arrow (familySymbol1) sits 20 mm
                            // along vts[1] and 20 mm above.
                            xyz = JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(JtCurve.GetLine(JtElement.GetCurve(pipe))), vts[0], JtUnitConversion.MmToFoot(60));
                            xyz = JtXYZ.GetExtendPoint(xyz, new XYZ(0, 0, 1), JtUnitConversion.MmToFoot(20));
                            FamilyInstance familyInstance = Doc.Create.NewFamilyInstance(xyz, familySymbol2, Doc.ActiveView);
                            // Ids are gathered so every new arrow can be coloured in one later
                            // transaction.
                            elementids.Add(familyInstance.Id);
                        }
                        else if (directionXYZ == vts[1])
                        {
                            xyz = JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(JtCurve.GetLine(JtElement.GetCurve(pipe))), vts[1], JtUnitConversion.MmToFoot(20));
                            xyz = JtXYZ.GetExtendPoint(xyz, new XYZ(0, 0, 1), JtUnitConversion.MmToFoot(20));
                            FamilyInstance familyInstance = Doc.Create.NewFamilyInstance(xyz, familySymbol1, Doc.ActiveView);
                            elementids.Add(familyInstance.Id);
                        }
                        tr.Commit();
                    }

                }
                // Supply pipes repeat the return-pipe steps with the probes swapped. Here
                // translationLine1 runs along vts[0], so a riser found along vts[0] gives an arrow
                // along vts[0], the opposite of the return-pipe mapping.
                foreach (Pipe pipe in supplyPipes)
                {
                    XYZ directionXYZ = null;
                    XYZ pipeCenterPoint = JtCurve.GetEvaluate(JtCurve.GetLine(JtElement.GetCurve(pipe)));
                    XYZ translationpoint1 = JtXYZ.GetExtendPoint(pipeCenterPoint, vts[0], JtUnitConversion.MmToFoot(1000));
                    XYZ translationpoint2 = JtXYZ.GetExtendPoint(pipeCenterPoint, vts[1], JtUnitConversion.MmToFoot(1000));
                    Line translationLine1 = Line.CreateBound(pipeCenterPoint, translationpoint1);
                    Line translationLine2 = Line.CreateBound(pipeCenterPoint, translationpoint2);
                    XYZ referencePipe2CenterPoint = JtCurve.GetEvaluate(JtCurve.GetLine(JtElement.GetCurve(referencePipe2)));
                    XYZ referencePoint1 = JtXYZ.GetExtendPoint(referencePipe2CenterPoint, new XYZ(0, 0, 1), 50);
                    XYZ referencePoint2 = JtXYZ.GetExtendPoint(referencePipe2CenterPoint, new XYZ(0, 0, -1), 50);
                    Line referenceLine2 = Line.CreateBound(referencePoint2, referencePoint1);
                    translationLine1 = DirLine(translationLine1);
                    translationLine2 = DirLine(translationLine2);
                    referenceLine2 = DirLine(referenceLine2);
                    List<XYZ> xyzs1 = JtCurve.GetInsterPoint(translationLine1, referenceLine2, false);
                    List<XYZ> xyzs2 = JtCurve.GetInsterPoint(translationLine2, referenceLine2, false);
                    if (xyzs1.Count > 0)
                    {
                        directionXYZ = vts[0];
                    }
                    else if (xyzs2.Count > 0)
                    {
                        directionXYZ = vts[1];
                    }
                    using (Transaction tr = new Transaction(Doc, "流向标注"))
                    {
                        tr.Start();
                        XYZ xyz = null;
                        if (directionXYZ == vts[0])
                        {
                            xyz = JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(JtCurve.GetLine(JtElement.GetCurve(pipe))), vts[0], JtUnitConversion.MmToFoot(60));
                            xyz = JtXYZ.GetExtendPoint(xyz, new XYZ(0, 0, 1), JtUnitConversion.MmToFoot(20));
                            FamilyInstance familyInstance = Doc.Create.NewFamilyInstance(xyz, familySymbol2, Doc.ActiveView);
                            elementids.Add(familyInstance.Id);
                        }
                        else if (directionXYZ == vts[1])
                        {
                            xyz = JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(JtCurve.GetLine(JtElement.GetCurve(pipe))), vts[1], JtUnitConversion.MmToFoot(20));
                            xyz = JtXYZ.GetExtendPoint(xyz, new XYZ(0, 0, 1), JtUnitConversion.MmToFoot(20));
                            FamilyInstance familyInstance = Doc.Create.NewFamilyInstance(xyz, familySymbol1, Doc.ActiveView);
                            elementids.Add(familyInstance.Id);
                        }
                        tr.Commit();
                    }

                }
                using (Transaction tx = new Transaction(Doc, "修改"))
                {
                    tx.Start();
                    foreach (ElementId eid in elementids)
                    {
                        // Each arrow created by either loop is coloured red in the active view.
                        JtElement.SetColor(eid, JtAutodeskColor.GetColor(ColorType.Red), Doc.ActiveView);
                    }
                    tx.Commit();
                }
                // Assimilate is reached only after all per-pipe transactions and the colouring
                // transaction have committed.
                transactionGroup.Assimilate();
            }
        }
        /// <summary>
        /// 调整标注线
        /// </summary>
        /// <param name="line1"></param>
        /// <returns></returns>
        public Line DirLine(Line line1)
        {
            var direction = Doc.ActiveView.ViewDirection;
            List<XYZ> vts = JtXYZ.GetVertical(direction);
            //当前视图
            ViewSection view = Doc.ActiveView as ViewSection;
            // The first loop of the crop shape is reduced to points. Straight edges add their
            // start point; other curves add their tessellation minus its last point, which is the
            // next edge's start.
            List<XYZ> xyzs = new List<XYZ>();
            List<CurveLoop> curveLoops = view.GetCropRegionShapeManager().GetCropShape().ToList();
            CurveLoop curveLoop = curveLoops.First();
            List<XYZ> xyzs2 = new List<XYZ>();
            foreach (Curve curve in curveLoop)
            {
                //判断curve是不是直线
                if (curve is Line)
                {
                    xyzs2.Add(curve.GetEndPoint(0));
                }
                else
                {
                    List<XYZ> xyz1 = curve.Tessellate().ToList();
                    xyz1.RemoveAt(xyz1.Count - 1);
                    xyzs2.AddRange(xyz1);
                }

            }
            // With fewer than three points there is no usable crop shape, and the method returns
            // null.
            if (xyzs2.Count < 3)
            {
                return null;
            }
            else
            {
                Outline outline = new Outline(xyzs2[0], xyzs2[1]);
                for (int i = 2; i < xyzs2.Count; i++)
                {
                    outline.AddPoint(xyzs2[i]);
                }
                // Points 0 and 2 are taken as opposite corners of the crop, so the midpoint of
                // cropLine1 is the crop centre.
                xyzs.Add(xyzs2[0]);
                xyzs.Add(xyzs2[2]);
                Line cropLine1 = Line.CreateBound(xyzs[0], xyzs[1]);
                // openLine runs 1500 mm from the crop centre along vts[1] and along vts[0].
                // Project returns the nearest point on this bounded line, so a midpoint beyond
                // either end is pinned to that end.
                XYZ point1 = JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(cropLine1), vts[1], JtUnitConversion.MmToFoot(1500));
                XYZ point2 = JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(cropLine1), vts[0], JtUnitConversion.MmToFoot(1500));
                Line openLine =Line.CreateBound(point1,point2);
                XYZ point = null;
                XYZ point3 = null;
                XYZ point4 = null;
                // A vertical input keeps its vertical extent: the 100-long riser line becomes a
                // 100-long vertical line centred at the projected point.
                if (JtXYZ.IsVectorsEqual(JtXYZ.GetNormal(line1.Direction),new XYZ(0,0,1),false,0.01))
                {
                    point = openLine.Project(JtCurve.GetEvaluate(line1)).XYZPoint;
                    point3 = JtXYZ.GetExtendPoint(point, new XYZ(0, 0, 1), line1.Length/2);
                    point4 = JtXYZ.GetExtendPoint(point, new XYZ(0, 0, -1), line1.Length/2);
                }
                else
                {
                    // Other lines are laid out from the projected point, half their length along
                    // vts[0] and half along vts[1]. A 1000 mm probe therefore reaches 500 mm to
                    // each side of its re-centred midpoint.
                    point = openLine.Project(JtCurve.GetEvaluate(line1)).XYZPoint;
                    point3 = JtXYZ.GetExtendPoint(point, vts[0], line1.Length / 2);
                    point4 = JtXYZ.GetExtendPoint(point, vts[1], line1.Length / 2);
                }
                return Line.CreateBound(point3, point4);
            }
        }
    }
}
