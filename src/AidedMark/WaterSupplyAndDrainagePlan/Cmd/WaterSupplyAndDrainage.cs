/*
 * Adds grid dimensions to plan views. For each level group not marked as outdoor, it finds the
 * plan view, sorts the view's grids into parallel sets, and builds two dimension strings near each
 * end of each set's longest grid. The first string spans only the outermost grids, ending on an
 * outward wall face when one is found. The second runs through every grid that crosses there.
 * GridGrouping, Focus, GetOutFace and GetWallsByGrid supply the groups, crossing points and wall
 * faces, and reartreatment drops coinciding references with temporary dimensions it rolls back.
 * Failures are gathered per view into ErrorMessage and UserMessage, which DoWork logs and shows at
 * the end.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using ObnoRex.ResidentialWaterMonomer.AidedMark.WaterSupplyAndDrainagePlan.Entity;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.LogHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Line = Autodesk.Revit.DB.Line;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.WaterSupplyAndDrainagePlan.Cmd
{
    [TransactionAttribute(TransactionMode.Manual)]
    public class WaterSupplyAndDrainage:YjBaseCommand
    {

        /// <summary>
        /// Logger that receives the collected ErrorMessage text once all views are done.
        /// </summary>
        DebugLog debugLog = new DebugLog("给排水平面图", SoftWareType.Revit);

        /// <summary>
        /// 错误信息
        /// </summary>
        StringBuilder ErrorMessage = new StringBuilder();

        /// <summary>
        /// 用户信息
        /// </summary>
        StringBuilder UserMessage = new StringBuilder();

        /// <summary>
        /// Fills the view dictionary first, then dimensions each view. GridMark catches its own
        /// exceptions, so one failing view does not stop the others, and the command returns
        /// Succeeded even when errors were logged.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // 获取类型
            StringBuilder typeMessage;
            // The same dimension type is used for all four strings in every view.
            DimensionType type = JtDimension.DFDimensionType(Doc, out typeMessage);

            Dictionary<string, ViewPlan> ViewPlanDic = new Dictionary<string, ViewPlan>();

            // 获取标高
            Dictionary<string, List<Level>> levels =  JtLevel.GetEntityLevels(Doc);

            // Each value is a list of levels; only its first and last entries are read, and the
            // first one supplies both the view and the name check.
            foreach (var item in levels.Values)
            {
                // 过滤不是楼层的标高
                if (item[0].Name.Contains("室外")) continue;

                ViewPlan viewPlan =  JtElement.GetViewPlan(item[0], Doc, null, "给排水建模");

                // The key joins the first and last level names; Add throws on a repeated key, and
                // nothing in DoWork catches that.
                ViewPlanDic.Add(item[0].Name + item.Last().Name, viewPlan);
            }

            foreach (var item in ViewPlanDic)
            {
                // Each view's error builder is appended to ErrorMessage, so after the loop it
                // holds the messages from every view.
                StringBuilder viewError;
                GridMark(item.Value,type,out viewError);
                ErrorMessage.Append(viewError);
            }
            if (ErrorMessage.Length > 0) debugLog.Error(ErrorMessage.ToString());
            // UserMessage holds only the names of views whose dimensioning failed.
            if (UserMessage.Length > 0) JtTaskDialog.Show(TaskDialog, UserMessage.ToString());
            return Result.Succeeded;
        }

        /// <summary>
        /// Dimensions one view. cathMessage is always assigned and stays empty unless an exception
        /// is caught. Each parallel group commits its own transaction, so if a later group fails,
        /// the dimensions already made for earlier groups remain.
        /// </summary>
        public void GridMark(ViewPlan viewPlan,DimensionType dimensionType, out StringBuilder cathMessage)
        {
            cathMessage = new StringBuilder();
            try
            {
                // 1、墙建模10出的外墙集合
                List<ElementId> wallIds = JtWall.GetOutWallIds(Doc, viewPlan);

                List<int> outWallsIDs = new List<int>();
                wallIds.ForEach(x => outWallsIDs.Add(x.IntegerValue));

                // 2、获取所有房间 并过滤墙  获取所有墙
                List<Autodesk.Revit.DB.Architecture.Room> rooms = new FilteredElementCollector(Doc, viewPlan.Id).WherePasses(new RoomFilter()).Cast<Autodesk.Revit.DB.Architecture.Room>().ToList();
                List<Wall> walls = new List<Wall>();
                // The walls bounding the view's rooms are the candidates that GetOutFace searches
                // for outer faces.
                foreach (var item in rooms)
                {
                    List<Wall> wallsForFinshed = JtElementId.MergeCollection(JtRoom.GetBoundsIsWall(item, Doc));
                    walls.AddRange(wallsForFinshed);
                }

                // 2、查轴网
                List<Grid> grids = JtFilter.GetElementsByClassAndCategory<Grid>(Doc, BuiltInCategory.INVALID, viewPlan.Id);

                // 3、轴网分类
                List<List<Grid>> gridsZhong = GridGrouping(grids);

                // GridGrouping empties the grid list and puts every grid in some group, so an
                // empty result means the view has no grids; the dialog is the only report, since
                // cathMessage stays empty.
                if(gridsZhong.Count==0) {JtTaskDialog.Show(TaskDialog, "轴网分组标注失败"); return;}

                // 放入标注

                foreach (var item in gridsZhong)
                {
                    List<Grid> gr = new List<Grid>();

                    // Sorting by length descending makes gr.First() the longest grid; its line
                    // sets the group direction and the two crossing positions.
                    gr = item.OrderByDescending(g=> g.Curve.Length).ToList();

                    Line line01 = JtCurve.GetLine(gr.First().Curve);

                    List<XYZ> xyzt = JtXYZ.GetVertical(line01.Direction);

                    XYZ start = line01.GetEndPoint(0);

                    XYZ end = line01.GetEndPoint(1);

                    XYZ dir = JtXYZ.GetVector(start, end);

                    // A point on the longest grid, used to orient the inward offsets of both
                    // strings.
                    XYZ gettingpoint = JtCurve.GetEvaluate(line01);
                    // 新建两个集合装  X，Y 

                    List<Gridentity> x= new List<Gridentity>();

                    List<Gridentity>y = new List<Gridentity>();

                    // Both ends are moved 0.5 along the grid axis, start along dir and end against
                    // it, before the crossing lines are built through them.
                    start = JtXYZ.GetExtendPoint(start, dir, 0.5);

                    end = JtXYZ.GetExtendPoint(end, dir.Negate(), 0.5);

                    // line02 and line03 run perpendicular to the group through the shifted start
                    // and end. Once unbound they are infinite, so a grid crosses them whenever its
                    // own bounded line reaches that position.
                    Line line02 = Line.CreateBound(start, JtXYZ.GetExtendPoint(start, xyzt.First(), 1));

                    Line line03 = Line.CreateBound(end, JtXYZ.GetExtendPoint(end, xyzt.First(), 1));

                    line02.MakeUnbound();

                    line03.MakeUnbound();

                    // 循环遍历轴网找出 平行于  X,Y 的所有轴网

                    foreach (var child in gr)
                    {
                        Gridentity gridentity01 = new Gridentity();

                        Gridentity gridentity02 = new Gridentity();

                        // x and y hold the crossings near the start and near the end of the
                        // longest grid, not two axes; a grid that reaches only one of the crossing
                        // lines is listed only on that side.
                        XYZ p1 = Focus(JtCurve.GetLine(child.Curve), line02);

                        XYZ p2 = Focus(JtCurve.GetLine(child.Curve), line03);

                        if(p1!=null)
                        {
                            gridentity01.grid = child;

                            gridentity01.Point = p1;

                            x.Add(gridentity01);
                        }


                        if(p2!=null)
                        {
                            gridentity02.grid = child;

                            gridentity02.Point = p2;

                            y.Add(gridentity02);
                        }



                    }

                    // 排序

                    x = x.OrderBy(x1 => Math.Round(x1.Point.X,4)).ThenBy(x1=>Math.Round(x1.Point.Y,4)).ToList();

                    // Rounding to 4 places makes near-equal coordinates tie. Grids parallel to Y
                    // therefore sort by X, while grids parallel to X, whose crossings share X,
                    // sort by Y, leaving First and Last as the outermost grids. An empty list
                    // makes First throw, and the catch turns that into a failure for the whole
                    // view.
                    y = y.OrderBy(x1 => Math.Round(x1.Point.X,4)).ThenBy(x1 =>Math.Round(x1.Point.Y,4)).ToList();

                    // XYZ 沿着X方向  值 越来越大
                    start = JtXYZ.GetProject(start, JtCurve.GetLine(x.First().grid.Curve));

                    // x_Line01 runs across the group from the first to the last grid along the
                    // start crossing; end01 comes from projecting start onto the last grid.
                    XYZ end01 = JtXYZ.GetProject(start, JtCurve.GetLine(x.Last().grid.Curve));

                    Line x_Line01 = Line.CreateBound(start, end01);

                    // xInward points from the dimension baseline toward the middle of the longest
                    // grid. Offsets along it move the strings inward, toward the grids.
                    XYZ xFoot = JtXYZ.GetProject(gettingpoint,x_Line01);

                    XYZ xInward = JtXYZ.GetVector(xFoot, gettingpoint);

                    // The overall string lies 1 along xInward from x_Line01.
                    Line x_Line02 = Line.CreateBound(JtXYZ.GetExtendPoint(x_Line01.GetEndPoint(0),xInward, 1), JtXYZ.GetExtendPoint(x_Line01.GetEndPoint(1), xInward, 1));

                    // XYZ 沿着Y方向  值 越来越大
                    end = JtXYZ.GetProject(end, JtCurve.GetLine(y.First().grid.Curve));

                    XYZ end02 = JtXYZ.GetProject(end, JtCurve.GetLine(y.Last().grid.Curve));

                    // Same construction for the end side: X_Line11 spans the outermost end-side
                    // grids, and Y_Line12 lies 1 along yInward from it.
                    Line X_Line11 = Line.CreateBound(end, end02);

                    XYZ yFoot = JtXYZ.GetProject(gettingpoint, X_Line11);

                    XYZ yInward = JtXYZ.GetVector(yFoot, gettingpoint);

                    Line Y_Line12 = Line.CreateBound(JtXYZ.GetExtendPoint(X_Line11.GetEndPoint(0), yInward, 1), JtXYZ.GetExtendPoint(X_Line11.GetEndPoint(1), yInward, 1));


                    // 找出最外侧的墙

                    ReferenceArray x_Array = new ReferenceArray();

                    // Each end reference is the outward wall face when GetOutFace finds one,
                    // otherwise the grid itself; these two references make the overall dimension.
                    PlanarFace items0 = GetOutFace(walls, x.First().grid, x_Line01);

                    if (items0 == null)
                    {
                        x_Array.Append(new Reference(x.First().grid));
                    }
                    else
                    {
                        x_Array.Append(items0.Reference);
                    }

                    PlanarFace items1 = GetOutFace(walls, x.Last().grid, x_Line01);

                    if (items1==null)
                    {
                        x_Array.Append(new Reference(x.Last().grid));
                    }
                    else
                    {
                        x_Array.Append(items1.Reference);
                    }

                    ReferenceArray Y_Array = new ReferenceArray();

                    PlanarFace y1 = GetOutFace(walls, y.First().grid, X_Line11);

                    if(y1==null)
                    {
                        Y_Array.Append(new Reference(y.First().grid));
                    }
                    else
                    {
                        Y_Array.Append(y1.Reference);
                    }

                    PlanarFace y2 = GetOutFace(walls, y.Last().grid, X_Line11);

                    if(y2==null)
                    {
                        Y_Array.Append(new Reference(y.Last().grid));
                    }
                    else
                    {
                        Y_Array.Append(y2.Reference);
                    }


                    // The detailed lists are built and cleaned before the creating transaction
                    // opens, because reartreatment starts and rolls back its own transaction
                    // group. If it fails it returns null, and the NewDimension call below then
                    // throws into the catch.
                    ReferenceArray x_array01 = new ReferenceArray();

                    foreach (var refe in x_Array)
                    {
                        x_array01.Append((Reference)refe);
                    }

                    // The detailed list holds the two end references first, then every crossing
                    // grid. When the first grid had no wall face, entries 0 and 2 both refer to
                    // it, and reartreatment drops entry 2 because it keeps the earlier one.
                    x.ForEach(x2=> x_array01.Append(new Reference(x2.grid)));
                    // 去重

                    x_array01 = reartreatment(x_array01, x_Line02,viewPlan);

                    // x_Line03 is x_Line02 moved a further 1.6 along xInward, placing the detailed
                    // string 2.6 from x_Line01 and clear of the overall one.
                    Line x_Line03 = Line.CreateBound(JtXYZ.GetExtendPoint(x_Line02.GetEndPoint(0), xInward, 1.6), JtXYZ.GetExtendPoint(x_Line02.GetEndPoint(1), xInward, 1.6));

                    ReferenceArray y_array01 = new ReferenceArray();

                    foreach (var refe in Y_Array)
                    {
                        y_array01.Append((Reference)refe);
                    }

                    y.ForEach(x2 => y_array01.Append(new Reference(x2.grid)));
                    // 去重

                    y_array01 = reartreatment(y_array01, Y_Line12,viewPlan);

                    Line y_Line13 = Line.CreateBound(JtXYZ.GetExtendPoint(Y_Line12.GetEndPoint(0), yInward, 1.6), JtXYZ.GetExtendPoint(Y_Line12.GetEndPoint(1), yInward, 1.6));

                    // 创建标注
                    using (Transaction t = new Transaction(Doc, "创建"))
                    {
                        // 开启事务

                        t.Start();

                        JtTransaction.HandleError(t);

                        // Each group yields four dimensions: an overall string and a detailed
                        // string at each end. Setting DIM_LEADER to 0 turns the leader off.
                        Dimension dimension01 = Doc.Create.NewDimension(viewPlan, x_Line02, x_Array, dimensionType);

                        dimension01.get_Parameter(BuiltInParameter.DIM_LEADER).Set(0);

                        Dimension dimension02 =   Doc.Create.NewDimension(viewPlan, Y_Line12, Y_Array, dimensionType);

                        dimension02.get_Parameter(BuiltInParameter.DIM_LEADER).Set(0);

                        Dimension dimension03 =    Doc.Create.NewDimension(viewPlan, x_Line03, x_array01, dimensionType);

                        dimension03.get_Parameter(BuiltInParameter.DIM_LEADER).Set(0);

                        Dimension dimension04 =   Doc.Create.NewDimension(viewPlan, y_Line13, y_array01, dimensionType);

                        dimension04.get_Parameter(BuiltInParameter.DIM_LEADER).Set(0);

                        t.Commit();
                    }


                }

            }
            catch (Exception e)
            {
                // Any exception skips the remaining groups of this view; its text goes to
                // cathMessage for the log, and the view name goes to UserMessage for the dialog.
                JtString.AddLine(cathMessage, JtException.ExceptionMessage(e));

                JtString.AddLine(UserMessage, $"{viewPlan.Name}" + "标注失败");
            }
        }

        /// <summary>
        /// 轴网分组
        /// </summary>
        /// <param name="allGrids"></param>
        /// <returns></returns>
        public List<List<Grid>> GridGrouping(List<Grid> allGrids)
        {
            List<List<Grid>> gridsZhong = new List<List<Grid>>();

            for (int i = 0; i < allGrids.Count; i++)
            {
                Grid gid = allGrids[i];

                List<Grid> gr = new List<Grid>();

                gr.Add(gid);

                // Each grid is compared only with the seed gid, so it joins the group of the first
                // seed it is parallel to.
                for (int j = 0; j < allGrids.Count; j++)
                {
                    if (i == j) continue;

                    Grid secondGrid = allGrids[j];

                    if (JtLine.IsParallel(JtCurve.GetLine(gid.Curve), JtCurve.GetLine(secondGrid.Curve)))
                    {
                        gr.Add(secondGrid);
                    }
                }

                gridsZhong.Add(gr);

                foreach (var item in gr)
                {
                    allGrids.Remove(item);
                }

                // Every grid in gr, gid included, has just been removed, so stepping i back to -1
                // restarts the loop at index 0, and the loop ends once the caller's list is empty.
                // Example: A and B vertical and C horizontal give [A,B], then [C], leaving
                // allGrids empty.
                i--;
            }

            return gridsZhong;
        }

        /// <summary>
        /// 求直线的交点
        /// </summary>
        /// <param name="line1"></param>
        /// <param name="line2"></param>
        /// <returns></returns>
        public XYZ Focus(Line line1,Line line2)
        {
            XYZ intersectionPoint = null;

            IntersectionResultArray resultArray;

            // A point is returned only for an Overlap result with exactly one intersection.
            // Parallel or disjoint lines give null, which GridMark reads as the grid not reaching
            // that crossing line.
            SetComparisonResult setComparisonResult = line1.Intersect(line2, out resultArray);

            if(setComparisonResult ==SetComparisonResult.Overlap)
            {
                if(resultArray!=null&& resultArray.Size==1)
                {
                    IntersectionResult result =  resultArray[0];
                    intersectionPoint = result.XYZPoint;
                }
            }
            return intersectionPoint;
        }

        /// <summary>
        /// 获取外平面
        /// </summary>
        /// <param name="outWalls"></param>
        /// <param name="grid"></param>
        /// <param name="line"></param>
        /// <returns></returns>
        public PlanarFace GetOutFace(List<Wall> outWalls,Grid grid,Line line)
        {
            XYZ xyzLine = JtCurve.GetEvaluate(line);
            XYZ xyzProject = JtXYZ.GetProject(xyzLine, JtCurve.GetLine(grid.Curve));
            // xyzVector is the unit direction from the evaluated point of the baseline to its
            // projection on the grid; when that point lies between the end grids, the vector
            // points away from the rest of the group.
            XYZ xyzVector = JtXYZ.GetNormal(JtXYZ.GetVector(xyzLine, xyzProject));

            List<Wall> wallsByGrid = GetWallsByGrid(outWalls, grid);

            if (wallsByGrid.Count == 0) return null;

            // Only the first matching wall is examined; when that wall's location curve is an arc,
            // null is returned and the caller falls back to the grid reference.
            Wall targWall = wallsByGrid[0];

            Curve curveOfWall = JtElement.GetCurve(targWall);

            if (curveOfWall.GetType() == typeof(Arc)) return null;

            List<Face> faceOfWall = JtWall.GetAllFaces(targWall);

            XYZ midPointOfWallCurve = JtCurve.GetEvaluate(JtElement.GetCurve(targWall));

            Dictionary<PlanarFace, double> keyValuePairs = new Dictionary<PlanarFace, double>();

            foreach (PlanarFace item in faceOfWall)
            {
                XYZ FaceNormal = JtXYZ.GetNormal(item.FaceNormal);

                // Only faces whose normal matches xyzVector qualify. Among them, the face whose
                // edge line lies farthest from the wall's location-curve point is taken.
                if (JtXYZ.IsEqual(FaceNormal, xyzVector))
                {
                    Curve curve = JtFace.GetCurve(item);

                    double value = midPointOfWallCurve.DistanceTo(JtXYZ.GetProject(midPointOfWallCurve, JtLine.UniteZ(JtCurve.GetLine(curve), midPointOfWallCurve.Z)));

                    keyValuePairs.Add(item, value);
                }
            }

            // When no face qualified, First throws and the caller's catch handles it.
            PlanarFace wall = keyValuePairs.OrderByDescending(x => x.Value).ToDictionary(x => x.Key, v => v.Value).First().Key;

            return wall;
        }

        /// <summary>
        /// 对部分轴网进行消除  求出几何长度
        /// </summary>
        /// <param name="refArray"></param>
        /// <returns></returns>
        public ReferenceArray reartreatment(ReferenceArray refArray,Line l,ViewPlan vp)
        {
            try
            {
                // Returns the references in their original order, minus any that dimension to zero
                // length against an earlier one along l in vp.
                ReferenceArray data = new ReferenceArray();

                List<Reference> reference = new List<Reference>();

                foreach (var item in refArray)
                {
                    reference.Add((Reference)item);
                }

                // The temporary pair dimensions are committed in the inner transaction and then
                // undone when the group rolls back, leaving the model unchanged; this only works
                // when no transaction is already open on Doc.
                using (TransactionGroup t = new TransactionGroup(Doc, "处理"))
                {
                    t.Start();

                    using (Transaction p = new Transaction(Doc, "测试"))
                    {
                        p.Start();

                        for (int i = 0; i < reference.Count; i++)
                        {
                            // j runs downward, so RemoveAt(j) shifts only entries already compared
                            // with i, and index i is always the one kept. Example: in [a, b, a']
                            // with a' at a's position, pair (0,2) measures 0 and a' is removed.
                            for (int j = reference.Count - 1; j > i; j--)
                            {
                                ReferenceArray referenceArray = new ReferenceArray();

                                referenceArray.Append(reference[i]);

                                referenceArray.Append(reference[j]);

                                double value = 0; 

                                // ValueString is parsed as a number; when its text has units or a
                                // prefix the numeric Value is used, and a pair that cannot be
                                // dimensioned is kept.
                                try
                                {
                                    Dimension pairDim = Doc.Create.NewDimension(vp, l, referenceArray);
                                    if (!double.TryParse(pairDim.ValueString, out value)) value = pairDim.Value ?? 1;
                                }
                                catch (Exception)
                                {
                                    continue;
                                }

                                // A zero value means both references sit at the same position
                                // along l.
                                if (value == 0)
                                {
                                    reference.RemoveAt(j);
                                }
                            }
                        }
                        p.Commit();
                    }
                  t.RollBack();

                }

                foreach(var item in reference)
                {
                    data.Append(item);
                }
                return data;
            }
            catch (Exception)
            {
                // Any failure returns null rather than a partial list.
                return null;
            }
        }

        /// <summary>
        /// 根据轴网寻找当前墙集合
        /// </summary>
        /// <param name="walls"></param>
        /// <param name="grid"></param>
        /// <returns></returns>
        public List<Wall> GetWallsByGrid(List<Wall> walls, Grid grid)
        {
            List<Wall> wallsByGrid = new List<Wall>();

            Line girdLine = JtCurve.GetLine(grid.Curve);

            foreach (var item in walls)
            {
                Wall wall = item;

                XYZ wallLineDirection = JtCurve.GetLine(JtElement.GetCurve(wall)).Direction;

                // A wall qualifies only when its location line is parallel to the grid within 0.01
                // and an edge line of its model bounding box meets the grid line.
                if (!JtXYZ.IsVectorsEqual(wallLineDirection, girdLine.Direction, true, 0.01)) continue;

                List<Line> wallRanges = JtBoundingBoxXYZ.GetBoxBounds(wall.get_BoundingBox(null), 0);

                foreach (var item1 in wallRanges)
                {
                    XYZ interPoint = JtLine.GetInterPoint(item1, girdLine, false, null);

                    if (interPoint != null)
                    {
                        wallsByGrid.Add(wall);

                        break;
                    }
                }
            }
            return wallsByGrid;
        }
    }
}
