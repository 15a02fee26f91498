/*
 * Lays out fire sprinklers and main pipes for a plan view. MergeGroupLine and MergeLine join
 * collinear, touching boundary segments. RectangularDots spaces cross lines between opposite room
 * edges, intersects them and places one sprinkler at each crossing inside a single transaction.
 * TransferData recursively copies a RegionBlock tree into SprayRegionBlock objects, and Assignment
 * and Assignment1 then relink each copied child to its parent by matching areas rounded to five
 * decimals. CreateMainPipes normalizes route lines, groups and merges them, and passes the result
 * to ConnectionLineDeal.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.EvacuationRoute.Core;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.RegionSplit.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Entity;

namespace ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Cmd
{
    /// <summary>
    /// 自动喷淋链接命令
    /// </summary>
    public partial class FireSprinklerLayoutCmd : YjBaseCommand
    {
        #region 主要方法
        /// <summary>
        /// 合并共线且相连的线段
        /// </summary>
        /// <param name="roomcurves">待合并的线</param>
        /// <returns>合并后的线</returns>
        public List<Curve> MergeGroupLine(List<Curve> roomcurves)
        {
            // Consumes the caller's list: each pass removes its head, so roomcurves is always
            // empty when the method returns.
            List<Curve> curves = new List<Curve>();
            while (true)
            {
                if (roomcurves.Count == 0)
                {
                    break;
                }
                // Compares the head curve with every later curve and takes the first that is
                // collinear within tolerance and shares a point with it.
                Curve curve1 = roomcurves[0];
                Curve mergeLine = null;
                bool flag = true;
                for (int i = 0; i < roomcurves.Count; i++)
                {
                    if (i == 0)
                    {
                        continue;
                    }
                    if (!(roomcurves[i].GetLine().IsCollinear(curve1.GetLine(), 0.0022965879265091863) && roomcurves[i].GetLine().GetParallelLinesPoint(curve1.GetLine(), 0d) != null))
                    {
                        continue;
                    }
                    mergeLine = roomcurves[i].GetLine().MergeLine(curve1.GetLine(), 0.001);
                    // Index i is always above 0, so removing it first leaves the head at index 0
                    // for the RemoveAt below.
                    roomcurves.RemoveAt(i);
                    flag = false;
                    break;
                }

                if (flag)
                {
                    curves.Add(roomcurves[0]);
                }
                else
                {
                    // The merged line goes to the back and is tested again, so chains grow step by
                    // step: touching A, B, C give [C, AB], then [ABC], then ABC is output.
                    roomcurves.Add(mergeLine.GetLine());
                }

                // Runs in both branches: the head is either output unchanged or replaced by the
                // merged line just appended.
                roomcurves.RemoveAt(0);
            }

            return curves;
        }

        /// <summary>
        /// 合并Line
        /// </summary>
        /// <param name="line1"></param>
        /// <param name="line2"></param>
        /// <returns></returns>
        public Line MergeLine(Line line1, Line line2)
        {
            //共线
            if (line1.Direction.IsVectorsEqual(line2.Direction))
            {
                // Only same-direction lines are merged; when GetDiffPoints returns points, its
                // first two become the ends of the merged line, and otherwise the result is null.
                List<XYZ> xyzs = line1.GetDiffPoints(line2);
                if (xyzs.Count > 0)
                {
                    return Line.CreateBound(xyzs[0], xyzs[1]);
                }
            }

            return null;
        }
        /// <summary>
        /// 长方形法生成放置喷淋面积
        /// </summary>
        /// <param name="lines">房间边线</param>
        /// <param name="viewPlan">平面视图</param>
        /// <param name="height">喷头高度</param>
        public List<XYZ> RectangularDots(List<Curve> lines, ViewPlan viewPlan, double height)
        {
            List<Line> curveLine = new List<Line>();
            //得到labbel名称下的最小范围边线，按照每个喷的范围半径分配位置
            lines = lines.OrderBy(x => x.Length).ToList();

            // The edges are sorted by length, so if even the shortest is under 600 mm the room
            // gets no sprinklers and null is returned.
            if (lines[0].Length < 600.MmToFoot())
            {
                return null;
            }
            //获取平行线
            List<Line> parallelLine = new List<Line>();
            // The shortest edge seeds the first group, and each other edge joins it only if
            // IsVectorsEqual matches their normalized directions. Later steps read
            // parallelLine[1], nonParallelLine[0] and nonParallelLine[1], so each group needs at
            // least two edges, as a rectangle's four sides give.
            parallelLine.Add(lines[0].GetLine());
            List<Line> nonParallelLine = new List<Line>();
            for (int i = 1; i < lines.Count; i++)
            {
                if (lines[i].GetLine().Direction.GetNormal().IsVectorsEqual(lines[0].GetLine().Direction.GetNormal()))
                {
                    parallelLine.Add(lines[i].GetLine());
                }
                else
                {
                    nonParallelLine.Add(lines[i].GetLine());
                }
            }
            //按照每个喷的范围半径分配位置
            Line line = parallelLine[0];
            // Offsets are worked out in millimetres along the first edge, then turned into feet as
            // each one is stored.
            double length = line.Length.FootToMm();
            List<double> doubleList = new List<double>();
            List<double> doubleList1 = new List<double>();
            double spacing = spacingSprinkmax;
            double spacingWall = spacingWallmax;
            while (true)
            {
                //单个喷的间距不足1.8M则减小距墙距离并重新计算
                if (spacing < 1800)
                {
                    spacingWall -= 100;
                    // Once the head spacing has been cut below 1800 mm, the wall distance drops by
                    // 100 and the spacing restarts at 3600 rather than at spacingSprinkmax.
                    spacing = 3600;
                }
                //单个喷的范围不足3.6M 则放置单个
                if (length <= 3600)
                {
                    // A short side gets one head at its midpoint; for example 3000 mm gives 1500
                    // mm.
                    doubleList.Add((length / 2).MmToFoot());
                    break;
                }
                if (length <= 5000)
                {
                    //任意一边之内可以放置
                    double temlen = length - spacingWall * 2;
                    if (temlen < 1800.0)
                    {
                        spacingWall = spacingWall - 100;
                        continue;
                    }
                    //如果可以放置 向下取整就可以放置两个
                    if (!(temlen % 50 == 0))
                    {
                        // Rounds the gap down to a 50 mm multiple. With a 500 mm wall distance,
                        // 4330 mm gives a 3330 mm gap, floored to 3300, so heads sit at 500 and
                        // 3800.
                        temlen = temlen - (temlen) % 50;
                    }
                    doubleList.Add(spacingWall.MmToFoot());
                    doubleList.Add((spacingWall + temlen).MmToFoot());
                    break;
                }
                double temlen1 = length - spacingWall * 2;
                //喷的范围可以放置的数量
                double temcount = Math.Ceiling(temlen1 / spacing);
                double tempSpacing = temlen1 / temcount;
                if (!(tempSpacing % 50 == 0))
                {
                    // Rounds the gap up to the next 50 mm multiple, so 2666.7 becomes 2700.
                    tempSpacing += 50 - tempSpacing % 50;
                }
                if (tempSpacing < 1800)
                {
                    // A gap under 1800 mm makes the loop retry with the target spacing lowered by
                    // 100.
                    spacing -= 100;
                    continue;
                }
                if (spacingWall < 0.3)
                {
                    // Stops with the offset list left unchanged, so this direction adds no cross
                    // lines.
                    TaskDialog.Show("长度不允许放置");
                    break;
                }
                if (temlen1 < 1800)
                {
                    spacingWall -= 0.1;
                    continue;
                }
                if (temcount == 0)
                {
                    doubleList.Add(spacingWall.MmToFoot());
                    doubleList.Add((spacingWall + temlen1).MmToFoot());
                    break;
                }
                //如果距离可以安放喷头
                for (int i = 0; i <= temcount; i++)
                {
                    // The loop bound is inclusive, so temcount gaps give temcount + 1 heads; the
                    // 9000 mm example gives 500, 3200, 5900 and 8600 mm.
                    doubleList.Add(spacingWall.MmToFoot() + i * tempSpacing.MmToFoot());
                }
                break;
            }
            foreach (var item in doubleList)
            {
                // Each offset is measured from the start of the first edge and projected onto the
                // opposite parallel edge, giving a cross line that spans the room.
                XYZ startP = line.GetEndPoint(0).GetExtendPoint(line.Direction, item);
                XYZ endP = startP.GetProject(parallelLine[1]);
                curveLine.Add(Line.CreateBound(startP, endP));
            }
            // Repeats the same search for the other direction, starting again from the maximum
            // spacing and wall distance. nonParallelLine[0] is its shortest edge because the list
            // was sorted.
            line = nonParallelLine[0];
            spacing = spacingSprinkmax;
            spacingWall = spacingWallmax;
            length = line.Length.FootToMm();
            while (true)
            {
                //单个喷的间距不足1.8M则减小距墙距离并重新计算
                if (spacing < 1800)
                {
                    spacingWall -= 100;
                    spacing = 3600;
                }
                //单个喷的范围不足3.6M 则放置单个
                if (length <= 3600)
                {
                    doubleList1.Add((length / 2).MmToFoot());
                    break;
                }
                if (length <= 5000)
                {
                    //任意一边之内可以放置
                    double temlen = length - spacingWall * 2;
                    if (temlen < 1800.0)
                    {
                        spacingWall = spacingWall - 100;
                        continue;
                    }
                    //如果可以放置 向下取整就可以放置两个
                    if (!(temlen % 50 == 0))
                    {
                        temlen = temlen - (temlen) % 50;
                    }
                    doubleList1.Add(spacingWall.MmToFoot());
                    doubleList1.Add((spacingWall + temlen).MmToFoot());
                    break;
                }
                double temlen1 = length - spacingWall * 2;
                //喷的范围可以放置的数量
                double temcount = Math.Ceiling(temlen1 / spacing);
                double tempSpacing = temlen1 / temcount;
                if (!(tempSpacing % 50 == 0))
                {
                    tempSpacing += 50 - tempSpacing % 50;
                }
                if (tempSpacing < 1800)
                {
                    spacing -= 100;
                    continue;
                }
                if (spacingWall < 0.3)
                {
                    TaskDialog.Show("长度不允许放置");
                    break;
                }
                if (temlen1 < 1800)
                {
                    spacingWall -= 100;
                    continue;
                }
                //如果可放置数量为0
                if (temcount == 0)
                {
                    doubleList1.Add(spacingWall.MmToFoot());
                    doubleList1.Add((spacingWall + temlen1).MmToFoot());
                    break;
                }
                //如果距离可以安放喷头
                for (int i = 0; i <= temcount; i++)
                {
                    doubleList1.Add(spacingWall.MmToFoot() + i * tempSpacing.MmToFoot());
                }
                break;
            }
            foreach (var item in doubleList1)
            {
                XYZ startP = line.GetEndPoint(0).GetExtendPoint(line.Direction, item);
                XYZ endP = startP.GetProject(nonParallelLine[1]);
                curveLine.Add(Line.CreateBound(startP, endP));
            }
            //得到交叉点
            List<XYZ> insDot = new List<XYZ>();

            // Lines from the same set share a direction and are skipped, so only crossings between
            // the two sets are kept. When every pair meets, the head count is the product of the
            // two offset counts.
            for (int i = 0; i < curveLine.Count; i++)
            {
                for (int j = curveLine.Count - 1; j > i; j--)
                {
                    if (curveLine[i].Direction.GetNormal().IsVectorsEqual(curveLine[j].Direction.GetNormal()))
                    {
                        continue;
                    }
                    XYZ inPoint = curveLine[i].GetInterPoint(curveLine[j], false, null);
                    if (inPoint != null)
                    {
                        insDot.Add(inPoint);
                    }
                }
            }
            // Heads are hosted on the view's level, and their height is set afterwards through the
            // elevation parameter.
            Level curLevel = viewPlan.GenLevel;

            using (Transaction transaction = new Transaction(Doc, "放置喷头"))
            {
                transaction.Start();
                transaction.HandleError();
                // The family symbol must be active before NewFamilyInstance can use it.
                if (!symbol.IsActive)
                {
                    symbol.Activate();
                }
                foreach (var item in insDot)
                {
                    FamilyInstance sprinkler = Doc.Create.NewFamilyInstance(item, symbol, curLevel, StructuralType.NonStructural);
                    sprinkler.GetParameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM).Set(height);
                }
                // One commit places every head together; the points are returned whether or not
                // any were placed.
                transaction.Commit();
            }

            return insDot;
        }

        /// <summary>
        /// 传入自建空间类信息并赋值
        /// </summary>
        /// <param name="sprayRegionBlock"></param>
        /// <param name="regionBlock"></param>
        public void Assignment(ref SprayRegionBlock sprayRegionBlock, RegionBlock regionBlock)
        {
            // Children are matched to spray children by area rounded to five decimals, so siblings
            // with equal areas match the same entries.
            if (regionBlock.ChildrenRegionBlockPostProBound.Count != 0)
            {
                foreach (var item in regionBlock.ChildrenRegionBlockPostProBound)
                {
                    foreach (var childBlock in sprayRegionBlock.ChildrenRegionBlockPostProBound)
                    {
                        if (Math.Round(item.Key.Area, 5) == Math.Round(childBlock.Key.Area, 5))
                        {
                            SprayRegionBlock sprayRegion = childBlock.Key;

                            if (item.Key.ChildrenRegionBlockPostProBound.Count != 0)
                            {
                                // Descends first so grandchildren are linked before this child's
                                // entry is replaced in the dictionary.
                                Assignment(ref sprayRegion, item.Key);
                            }
                            // ToDictionary builds a new dictionary with the updated key. The
                            // foreach keeps enumerating the dictionary it started with, so
                            // reassigning the property does not disturb the loop.
                            sprayRegionBlock.ChildrenRegionBlockPostProBound = sprayRegionBlock.ChildrenRegionBlockPostProBound.ToDictionary(x => x.Key == childBlock.Key ? sprayRegion : x.Key, x => x.Value);
                        }
                    }
                    var parentId    = item.Key.ParentRegionBlock.Id;
                    var id          = item.Key.Id;
                    // The source parent's area is the key used to find the matching block in the
                    // spray tree.
                    var parentArea  = Math.Round(item.Key.ParentRegionBlock.Area, 5);
                    var area        = Math.Round(item.Key.Area, 5);                   
                    foreach (var proBound in sprayRegionBlock.ChildrenRegionBlockPostProBound)
                    {
                        var sprayRegion = proBound.Key;
                        if (Math.Round(sprayRegion.Area,5) == area)
                        {
                            // Passes a copy so that Assignment1 can move the reference without
                            // replacing sprayRegionBlock itself.
                            SprayRegionBlock temsprayRegion = sprayRegionBlock;
                            Assignment1(ref temsprayRegion, parentArea);
                            sprayRegion.ParentRegionBlock = temsprayRegion;
                        }
                        sprayRegionBlock.ChildrenRegionBlockPostProBound = sprayRegionBlock.ChildrenRegionBlockPostProBound.ToDictionary(x => x.Key == proBound.Key ? sprayRegion : x.Key, x => x.Value);
                    }

                }
            }
        }

        /// <summary>
        /// 将父级信息赋值给子集
        /// </summary>
        /// <param name="sprayRegionBlock"></param>
        /// <param name="area"></param>
        public void Assignment1(ref SprayRegionBlock sprayRegionBlock, double area)
        {
            // Returns at once when the starting block already has the wanted area.
            if (Math.Round(sprayRegionBlock.Area, 5) == area)
            {
                return;
            }
            foreach (var item in sprayRegionBlock.ChildrenRegionBlockPostProBound)
            {
                if (Math.Round(item.Key.Area,5) == area)
                {
                    // Only a match among direct children replaces the caller's reference; if none
                    // matches, the reference is left as passed in.
                    sprayRegionBlock = item.Key;
                    return;
                }
                else
                {
                    SprayRegionBlock sprayRegion = item.Key;

                    Assignment1(ref sprayRegion, area);
                }
            }
        }
        /// <summary>
        /// 传入提取数据
        /// </summary>
        /// <param name="regionBlock"></param>
        /// <returns></returns>
        public SprayRegionBlock TransferData(RegionBlock regionBlock)
        {
            SprayRegionBlock sprayRegionBlock = new SprayRegionBlock();
            sprayRegionBlock.Id = regionBlock.Id;
            // Each source boundary is copied field by field into a new SprayRecBoundInfo, so later
            // edits change only the copies.
            List<SprayRecBoundInfo> boundInfos= new List<SprayRecBoundInfo>();
            foreach (var item in regionBlock.GroupBounds)
            {
                SprayRecBoundInfo sprayRecBoundInfo = new SprayRecBoundInfo();
                sprayRecBoundInfo.Id = item.Id;
                sprayRecBoundInfo.Curve = item.Curve;
                sprayRecBoundInfo.IsBoundElement = item.IsBoundElement;
                boundInfos.Add(sprayRecBoundInfo);
            }
            //去除共线
            List<Line> lines = new List<Line>();
            foreach (var item in regionBlock.Curves)
            {
                lines.Add(item.GetLine());
            }
            // JtLine.Merge collapses collinear region edges, and the merged lines become the
            // block's curves.
            JtLine.Merge(ref lines);
            List<Curve> curves = new List<Curve>();
            curves.AddRange(lines);
            for (int i = 0; i < boundInfos.Count; i++)
            {
                foreach (var item in curves)
                {
                    // A boundary takes a merged line that it overlaps and shares a direction with;
                    // if several qualify, the last one wins.
                    if (boundInfos[i].Curve.GetLine().GetOverlappingLine(item.GetLine())!=null && boundInfos[i].Curve.GetLine().Direction.GetNormal().IsVectorsEqual(item.GetLine().Direction.GetNormal()))
                    {
                        boundInfos[i].Curve = item;
                    }

                }

            }
            for (int i = 0; i < boundInfos.Count; i++)
            {
                // Scans j downward so that RemoveAt does not shift entries still to be checked,
                // dropping boundaries that now hold the same curve within 0.01.
                for (int j = boundInfos.Count - 1; j > i; j--)
                {
                    if (boundInfos[i].Curve.IsEqual(boundInfos[j].Curve, 0.01))
                    {
                        boundInfos.RemoveAt(j);
                    }
                }
            }
            sprayRegionBlock.GroupBounds = boundInfos;
            sprayRegionBlock.Area = regionBlock.Area;
            sprayRegionBlock.Curves = curves;
            Dictionary<SprayRegionBlock, Curve> keyValuePairs = new Dictionary<SprayRegionBlock, Curve>();
            if (regionBlock.ChildrenRegionBlockPostProBound.Count != 0)
            {
                foreach (var item in regionBlock.ChildrenRegionBlockPostProBound)
                {
                    // Recurses into every child and keeps each child's curve as the dictionary
                    // value, copying the whole subtree.
                    keyValuePairs.Add(TransferData(item.Key), item.Value);
                }
            }
            sprayRegionBlock.ChildrenRegionBlockPostProBound= keyValuePairs;
            return sprayRegionBlock;
        }

        #endregion 主要方法
        #region 创建干管
        public void CreateMainPipes()
        {
            try
            {
                ViewPlan viewPlan = Doc.ActiveView as ViewPlan;
                StringBuilder error;
                List<Line> lines = EvacuationRouteCalculation.GetMergeRouteLines(commandData, Doc, viewPlan, out error);
                // The error text is shown only when it is longer than four characters.
                if (error.Length > 4)
                {
                    TaskDialog.Show(error.ToString());
                }

                ProcessingLine(ref lines, viewPlan);
                // Lines are flattened to the level elevation before splitting and merging, so
                // lines at different heights can still meet.
                WaterLine.SetCurvesZ(lines, viewPlan.GenLevel.Elevation);
                JtLine.SplitLines(ref lines, Doc.ActiveView.GenLevel.Elevation);
                JtLine.MergeRepairConnectLines(ref lines, viewPlan.GenLevel.Elevation);
                // Groups the lines into connected sets, using 0.001 as the connection tolerance.
                var all = lines.CombinationGrouping(0.001);
                for (int i = 0; i < all.Count; i++)
                {
                    if (all[i].Count == 1 && all[i].FirstOrDefault().Length.FootToMm() < 500)
                    {
                        // A lone line under 500 mm is dropped, and i is stepped back so the next
                        // group, which shifts into this index, is not skipped.
                        all.RemoveAt(i);
                        i--;
                        continue;
                    }
                    List<Line> tempLines = new List<Line>();
                    foreach (var item in all[i])
                    {
                        tempLines.Add(item);
                    }
                    // Each group is merged separately and then written back into the same list, so
                    // later steps see the repaired lines.
                    JtLine.MergeRepairConnectLines(ref tempLines, viewPlan.GenLevel.Elevation);
                    all[i].Clear();
                    all[i].AddRange(tempLines);
                }

                List<Line> mergeLines = all.MergeCollection();

                ConnectionLineDeal(all, mergeLines);
            }
            catch (Exception ex)
            {
                TaskDialog.Show(ex.ToString());
                // Any failure is shown to the user and also logged in errorMessage, so the command
                // does not crash.
                errorMessage.AddLine(ex.ExceptionMessage(null));
            }
        }
        #endregion
    }
}
