/*
 * Groups hydrant pipes by the room their start point lies in, pairs close pipes that share a
 * hydrant id, and plans candidate routes between two points around walls, boxes and existing
 * pipes. GetRoutCompareClass1 drives the routing: it asks SafePath for direct-route path groups
 * and lets GetPointGroupTypePaths1 retry from nearby usable points when none come back. It then
 * takes an initial route from GetInitalRoute and a reworked route from GetRouteLines2. Each
 * candidate is scored by bend count, crossings with wall and box lines, and total length before
 * FireHydrantUtil.GetLastLines picks one. Obstacle data comes from the shared routClass state,
 * which must be filled before routing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.entity;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.utils;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.TransactionalChange;
using ObnoRex.RevitCommon.TransactionalChange.Create;
using Architecture = Autodesk.Revit.DB.Architecture;
using Mechanical = Autodesk.Revit.DB.Mechanical;
using Plumbing = Autodesk.Revit.DB.Plumbing;
using Electrical = Autodesk.Revit.DB.Electrical;
using ObnoRex.ResidentialWaterMonomer;
namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    /// <summary>
    /// 功能描述:防火箱构件
    /// </summary>
    public partial class WaterBasemenFireHydrantCmd : YjBaseCommand
    {
        /// <summary>
        /// Returns pipe groups. A group is a single pipe, or at most one pair per room whose
        /// "消火栓id" values match and whose start points are under 1100 mm apart. Example: a room
        /// holds pipes A, B and C, and A and C share an id and start 800 mm apart; the result is
        /// [A,C] then [B]. A pipe whose start point lies in none of the given rooms is placed in no
        /// group.
        /// </summary>
        public List<List<Pipe>> GetGroupPipes(List<Pipe> getPipes, List<Room> publicRoomsf1)
        {
            List<List<Pipe>> gPipes=new List<List<Pipe>>();
            // Keyed by room id so that each room's pipes are paired only among themselves.
            Dictionary<ElementId,List<Pipe>> dicRoomIdPipes=new Dictionary<ElementId, List<Pipe>>();
            foreach (Pipe pipe in getPipes)
            {
                foreach (Room publicRoomsF1 in publicRoomsf1)
                {
                    // Only the curve's start point is tested, and the break below stops at the
                    // first room that contains it, so a pipe is filed under one room at most.
                    if (pipe.GetCurve().GetEndPoint(0).IsPointInRoomZ(publicRoomsF1))
                    {
                        ElementId ele = publicRoomsF1.Id;
                        if (dicRoomIdPipes.ContainsKey(publicRoomsF1.Id))
                        {
                            dicRoomIdPipes[ele].Add(pipe);
                        }
                        else
                        {
                            List<Pipe> pList=new List<Pipe>();
                            pList.Add(pipe);
                            dicRoomIdPipes.Add(ele, pList);
                        }
                        break;
                      
                    }
                }
              
             
            }

            foreach (KeyValuePair<ElementId, List<Pipe>> item in dicRoomIdPipes)
            {
                // A lone pipe has nothing to pair with and goes straight out as its own group.
                if (item.Value.Count == 1)
                {
                    gPipes.Add(item.Value);
                    continue;
                }
                List<Pipe> pList=new List<Pipe>();
                // Tries every ordered pair in the room, and the outer break stops after the first
                // match. A room with four pipes forming two valid pairs still yields only one
                // pair; the other two pipes come out singly below.
                foreach (Pipe pipe in item.Value)
                {
                    foreach (Pipe maxPipe in item.Value)
                    {
                        if (pipe.Id == maxPipe.Id) continue;
                        // The ids are compared as doubles with exact equality, so the values must
                        // be stored identically on both pipes to match.
                        if (pipe.GetParameter("消火栓id").AsDouble() ==
                            maxPipe.GetParameter("消火栓id").AsDouble())
                        {
                            // Start points must be closer than 1100 mm, converted to feet because
                            // Revit geometry is in internal feet.
                            if (pipe.GetCurve().GetEndPoint(0).DistanceTo(maxPipe.GetCurve().GetEndPoint(0)) <
                                JtUnitConversion.MmToFoot(1100))
                            {
                                pList.Add(pipe);
                                pList.Add(maxPipe);
                                // The pair list is added to the result here, and the pipes left
                                // over are appended after it.
                                gPipes.Add(pList);
                                break;
                            }
                        }
                    }
                    if(pList.Count!=0) break;

                }
                //将不在房间内的分配到每一组
                if (pList.Count != item.Value.Count)
                {
                    foreach (Pipe pipe in item.Value)
                    {
                        if(WaterPipe.IsExit(pipe,pList)) continue;
                        gPipes.Add(new List<Pipe> { pipe });
                    }
                    
                }
            }
            return gPipes;
        }


        #region  特殊情况，两个管道上下停靠

        /// <summary>
        /// 获取消火栓位置管道的路径的复杂度
        /// </summary>
        /// <param name="stPoint"></param>
        /// <param name="enPoint"></param>
        /// <param name="mapDataInfo"></param>
        /// <param name="wall"></param>
        /// <param name="wallLine"></param>
        /// <param name="wallDir"></param>
        /// <returns></returns>
        public RoutCompareClass GetRoutCompareClass1(XYZ stPoint, XYZ enPoint, MapDataInfo mapDataInfo, Wall wall, Line wallLine, XYZ wallDir,out RoutCompareClass dealRoutCompareClass)
        {
            // Returns a comparison record for the initial route from stPoint to enPoint and,
            // through dealRoutCompareClass, one for the reworked route. Each record carries the
            // two points, the lines, their total length and the line count minus one; for example,
            // three lines give 2.
            RoutCompareClass routComapreClass = new RoutCompareClass();
            dealRoutCompareClass = new RoutCompareClass();
            // First search with the direct-route mode; the minimum clear width comes from
            // routClass.
            Dictionary<PointGroupType, List<PointGroupResultData>> pointGroupTypePaths = SafePath.GetPointGroupTypePaths(YjBaseCommand.Doc, stPoint, enPoint, mapDataInfo, routClass.minClearWidth, SearchType.Direct_Route);
            //获取障碍物和风管
            GetPointGroupTypePaths1(ref pointGroupTypePaths, routClass.pipeCurves, routClass.getWallRectangle,
                mapDataInfo, stPoint, enPoint, routClass.minClearWidth, routClass.newRoomCurves);


            // Picks which path-group type to route through. None means no usable group was found,
            // leaving lLines empty and line null.
            PointGroupType pointGroupR = FireHydrantUtil.GetPointGroupType(pointGroupTypePaths);
            List<Line> lLines = new List<Line>();
            List<Line> resultLines = new List<Line>();
            Line line = null;

            List<PointGroupResultData> pointGroupResultDatas=new List<PointGroupResultData>();
            if (pointGroupR != PointGroupType.None)
            {
                //得到最开始的初始路径
                 pointGroupResultDatas = pointGroupTypePaths[pointGroupR];

                // Falls back to a straight start-to-end line when no candidate survives selection.
                lLines = GetInitalRoute(pointGroupResultDatas, routClass.wallAndBoxLines);
                //如果获取不到线条则之间从起始点到终点连线
                if (lLines.Count == 0)
                {
                    lLines.Add(Line.CreateBound(stPoint, enPoint));
                }
                // Takes the first segment as the reference direction unless it is 200 mm or
                // shorter and another segment follows; for example, a 150 mm first leg before a
                // long run makes the second line the reference.
                if(lLines.First().Length>JtUnitConversion.MmToFoot(200) || lLines.Count == 1)
                {
                    line = lLines.First();

                }
                else
                {
                    line = lLines[1];
                }
            }
           // 通过暴力破解得到的线条与墙内面线平行时不用处理
            if (lLines.Count != 0 && !line.Direction.GetNormal().IsVertical(wallDir))
            {
                // The lLines.Count check comes first, so line is never dereferenced while null.
                // This branch is taken when the reference line is not reported as vertical to
                // wallDir; it reworks the path with the class's own SetRoute and then lets
                // SetLines adjust it against the wall.
                routComapreClass = new RoutCompareClass(stPoint, enPoint, lLines, WaterLine.GetLengths(lLines),lLines.Count-1);
                resultLines = GetRouteLines2(pointGroupResultDatas, stPoint, enPoint,
                    routClass.wallAndBoxLines, routClass.pipeCurves, true);
                // resultLines is passed by ref, so SetLines may replace the list, not just edit
                // it.
                SetLines(wall, wallLine, stPoint,ref resultLines);
                dealRoutCompareClass = new RoutCompareClass(stPoint, enPoint, resultLines,
                    WaterLine.GetLengths(resultLines), resultLines.Count-1);
            }
            else
            {
                // When no path group was found, the records are built from empty line lists; an
                // empty list gives a segment count of -1.
                routComapreClass = new RoutCompareClass(stPoint, enPoint, lLines, WaterLine.GetLengths(lLines), lLines.Count - 1);
                if (pointGroupR != PointGroupType.None)
                {
                    resultLines = GetRouteLines2(pointGroupResultDatas, stPoint, enPoint,
                        routClass.wallAndBoxLines, routClass.pipeCurves, false);
                    // Guarantees the reworked route has at least a straight start-to-end line
                    // whenever a path group exists.
                    if (resultLines.Count == 0)
                    {
                        resultLines.Add(Line.CreateBound(stPoint, enPoint));
                    }

                }
                dealRoutCompareClass = new RoutCompareClass(stPoint, enPoint, resultLines,
                             WaterLine.GetLengths(resultLines), resultLines.Count-1);
            }


            //换另外的开始的初始路径
            if (pointGroupR != PointGroupType.None)
            {
                if (lLines.Count != 0 && dealRoutCompareClass.lines.Count <0)
                {
                    if (lLines.Count != 0 && !line.Direction.GetNormal().IsVertical(wallDir))
                    {
                        routComapreClass = new RoutCompareClass(stPoint, enPoint, lLines, WaterLine.GetLengths(lLines), lLines.Count - 1);
                        resultLines = GetRouteLines3(pointGroupResultDatas, stPoint, enPoint,
                            routClass.wallAndBoxLines, routClass.pipeCurves, true);
                        SetLines(wall, wallLine, stPoint,ref resultLines);
                        dealRoutCompareClass= new RoutCompareClass(stPoint, enPoint, resultLines,
                            WaterLine.GetLengths(resultLines), resultLines.Count-1);
                    }
                    else
                    {
                        routComapreClass = new RoutCompareClass(stPoint, enPoint, lLines, WaterLine.GetLengths(lLines), lLines.Count - 1);
                        if (pointGroupR != PointGroupType.None)
                        {
                            resultLines = GetRouteLines3(pointGroupResultDatas, stPoint, enPoint,
                                routClass.wallAndBoxLines, routClass.pipeCurves, false);
                            if (resultLines.Count == 0)
                            {
                                resultLines.Add(Line.CreateBound(stPoint, enPoint));
                            }
                        }
                        dealRoutCompareClass = new RoutCompareClass(stPoint, enPoint, resultLines,
                        WaterLine.GetLengths(resultLines), resultLines.Count - 1);
                    }
                }
            }
            // The initial route record is the return value; the reworked route is only available
            // through the out parameter.
            return routComapreClass;
        }

        #endregion

        #region  获取和原始线条重合用的线条
        /// <summary>
        /// Fills the path dictionary only when the first search found nothing. It gathers usable
        /// points around both ends, searches every start/end pair, and merges the results by group
        /// type into the dictionary passed in.
        /// </summary>
        public  void GetPointGroupTypePaths1(ref Dictionary<PointGroupType, List<PointGroupResultData>> getPointGroupTypePaths, List<Line> pipeCurves, List<List<Curve>> getWallRectangle, MapDataInfo pointGroups1, XYZ startPoint1, XYZ enPoint1, int minClearWidth, List<Curve> newRoomCurves )
        {
            if (getPointGroupTypePaths.Count == 0)
            {
                List<Curve> resultCurves = new List<Curve>();
                resultCurves.AddRange(pipeCurves);
                // Existing pipe curves and every wall rectangle outline are flattened into one
                // obstacle list for the usable-point search.
                resultCurves.AddRange(getWallRectangle.MergeCollection());
                List<XYZ> gPList = FireHydrantUtil.GetusablePoints(pointGroups1, startPoint1, minClearWidth, newRoomCurves, resultCurves);
                List<XYZ> gPList1 = FireHydrantUtil.GetusablePoints(pointGroups1, enPoint1, minClearWidth, newRoomCurves, resultCurves);
                if (gPList.Count == 0)
                {
                    // With no usable point, the endpoint itself is moved onto a room boundary
                    // line. The parameter is a local copy, so the caller's point is unchanged.
                    MovePointInLine(newRoomCurves.GetLinesByCurves(), ref startPoint1);
                    gPList.Add(startPoint1);
                }
                if (gPList1.Count == 0)
                {
                    MovePointInLine(newRoomCurves.GetLinesByCurves(), ref enPoint1);
                    gPList1.Add(enPoint1);
                }
                foreach (XYZ xyz in gPList)
                {
                    foreach (XYZ xyz1 in gPList1)
                    {
                        // Pairs whose start and end coincide within 0.001 are skipped, since no
                        // route joins a point to itself.
                        if (xyz.IsEqual(xyz1, .001))
                        {
                            continue;
                        }
                        // Each candidate pair is searched independently, giving up to startCount ×
                        // endCount searches; for example, 3 × 4 candidates mean 12 calls.
                        Dictionary<PointGroupType, List<PointGroupResultData>> pointGroupTypePathsS =
                                 SafePath.GetPointGroupTypePaths(YjBaseCommand.Doc, xyz, xyz1, pointGroups1, minClearWidth, SearchType.Direct_Route);
                        foreach (KeyValuePair<PointGroupType, List<PointGroupResultData>> item1 in pointGroupTypePathsS)
                        {
                            bool isEnd = false;
                            List<PointGroupResultData> resultDatas = new List<PointGroupResultData>();

                            // A group type already present has new paths merged into its list. A
                            // type not yet present is added whole after this loop ends, so the
                            // dictionary is never changed while it is being enumerated.
                            foreach (KeyValuePair<PointGroupType, List<PointGroupResultData>> item in getPointGroupTypePaths)
                            {
                                if (item1.Key == item.Key)
                                {
                                    isEnd = true;
                                    foreach (PointGroupResultData resultData in item1.Value)
                                    {
                                        List<Line> lines = resultData.AstirsLines.GetNewLines();
                                        foreach (PointGroupResultData maxData in item.Value)
                                        {
                                            List<Line> maxLines = maxData.AstirsLines.GetNewLines();
                                            // A new path is queued once it differs from some
                                            // existing entry, and the check below keeps the same
                                            // lines from being queued twice in this pass.
                                            if (maxLines.IsEqual(lines)) continue;
                                            bool isAdd = true;
                                            foreach (PointGroupResultData groupResultData in resultDatas)
                                            {
                                                List<Line> cons = groupResultData.AstirsLines.GetNewLines();
                                                if (cons.IsEqual(lines))
                                                {
                                                    isAdd = false;
                                                    break;
                                                }
                                            }

                                            if (isAdd) resultDatas.Add(resultData);
                                        }
                                    }
                                    // Extends the list already stored in the dictionary in place,
                                    // so no re-insert is needed.
                                    item.Value.AddRange(resultDatas);
                                    break;
                                }
                            }
                            if (!isEnd)
                            {
                                getPointGroupTypePaths.Add(item1.Key, item1.Value);
                            }
                        }
                    }

                }
            }


        }
        #endregion

        #region  获取最开始的初始路径


        /// <summary>
        /// 获取最开始的初始路径
        /// </summary>
        /// <param name="pointGroupResultDatas"></param>
        /// <param name="wallAndBoxLines"></param>
        /// <returns></returns>
        public  List<Line> GetInitalRoute(List<PointGroupResultData> pointGroupResultDatas, Dictionary<ElementId, List<Line>> wallAndBoxLines)
        {
            // Scores every path in the chosen group and returns the lines that
            // FireHydrantUtil.GetLastLines selects. It returns an empty list for a null input, or
            // when every path has no lines.
            List<Line> resultLines = new List<Line>();
            if (pointGroupResultDatas != null)
            {
                List<Line> collLines = new List<Line>();
                // All wall and box lines are flattened once so that each candidate's crossings are
                // counted against the same set.
                foreach (KeyValuePair<ElementId, List<Line>> item in wallAndBoxLines)
                {
                    collLines.AddRange(item.Value);
                }
                List<SelectLinesClass> lcs = new List<SelectLinesClass>();
                foreach (PointGroupResultData resultData in pointGroupResultDatas)
                {
                    List<AstirsLine> lines = resultData.AstirsLines;

                    List<Line> currLines = lines.GetNewLines();
                    if (currLines.Count == 0)
                    {
                        continue;
                    }
                    //测量这些线条的长度
                    double lenghts = 0;
                    foreach (Line line in currLines)
                    {
                        lenghts += line.Length;
                    }

                    //获得交叉点数
                    int fightCount = FightCount(currLines, collLines);
                    // Each candidate is recorded with its lines, its bend count (line count minus
                    // one), its crossing count and its total length, which are the inputs the
                    // final selection uses.
                    lcs.Add(new SelectLinesClass(currLines, currLines.Count-1, fightCount, lenghts));
                }
                //选择最终的路线
                if (lcs.Count > 0)
                {
                    FireHydrantUtil.GetLastLines(lcs, ref resultLines);
                }
            }
            return resultLines;
        }
        #endregion

        #region  设置路由，并根据路由得到对应的线条

        /// <summary>
        /// 设置路由，并根据路由得到对应的线条
        /// </summary>
        /// <param name="pointGroupResultDatas"></param>
        /// <param name="startPoint"></param>
        /// <param name="enPoint"></param>
        /// <param name="wallAndBoxLines"></param>
        /// <param name="pipeCurves"></param>
        /// <returns></returns>
        public  List<Line> GetRouteLines2(List<PointGroupResultData> pointGroupResultDatas, XYZ startPoint, XYZ enPoint, Dictionary<ElementId, List<Line>> wallAndBoxLines, List<Line> pipeCurves,bool isParOrVer)
        {
            // Works like GetInitalRoute, but first joins each path to the real endpoints and
            // reroutes it before scoring. Crossings and length are therefore measured on the
            // reworked lines, not on the raw search output.
            List<Line> resultLines = new List<Line>();
            if (pointGroupResultDatas != null)
            {
                List<Line> collLines = new List<Line>();
                foreach (KeyValuePair<ElementId, List<Line>> item in wallAndBoxLines)
                {
                    collLines.AddRange(item.Value);
                }
                List<SelectLinesClass> lcs = new List<SelectLinesClass>();
                foreach (PointGroupResultData resultData in pointGroupResultDatas)
                {
                    List<AstirsLine> lines = resultData.AstirsLines;
                    List<Line> currLines = lines.GetNewLines();
                    if (currLines.Count == 0)
                    {
                        continue;
                    }
                    // Connector lines run from startPoint to the path's first point and from its
                    // last point to enPoint. Line.CreateBound rejects two coincident points, so a
                    // path that starts or ends exactly on an endpoint is a precondition to watch.
                    Line newStLine = Line.CreateBound(startPoint, lines.First().Start);
                    Line newEnLine = Line.CreateBound(lines.Last().End, enPoint);

                    // When true, the class's own SetRoute is used with its last flag false; when
                    // false, the utility version is used. Both may replace currLines through ref.
                    if (isParOrVer)
                    {
                        SetRoute(newStLine, newEnLine, startPoint, enPoint, wallAndBoxLines, pipeCurves, ref currLines,false);
                    }
                    else
                    {
                        FireHydrantUtil.SetRoute(newStLine, newEnLine, startPoint, enPoint, wallAndBoxLines, pipeCurves, ref currLines);
                    }
                    //测量这些线条的长度
                    double lenghts = WaterLine.GetLengths(currLines);
                    //获得交叉点数
                    int fightCount = FightCount(currLines, collLines);
                    lcs.Add(new SelectLinesClass(currLines, currLines.Count-1, fightCount, lenghts));
                }
                //选择最终的路线
                if (lcs.Count > 0)
                {
                    FireHydrantUtil.GetLastLines(lcs, ref resultLines);
                }
            }
            return resultLines;
        }
        /// <summary>
        /// 设置路由，并根据路由得到对应的线条
        /// </summary>
        /// <param name="pointGroupResultDatas"></param>
        /// <param name="startPoint"></param>
        /// <param name="enPoint"></param>
        /// <param name="wallAndBoxLines"></param>
        /// <param name="pipeCurves"></param>
        /// <returns></returns>
        public  List<Line> GetRouteLines3(List<PointGroupResultData> pointGroupResultDatas, XYZ startPoint, XYZ enPoint, Dictionary<ElementId, List<Line>> wallAndBoxLines, List<Line> pipeCurves,bool isParOrVer)
        {
            // Same as GetRouteLines2, except the class's own SetRoute receives true as its last
            // flag, so only that rerouting step differs between the two.
            List<Line> resultLines = new List<Line>();
            if (pointGroupResultDatas != null)
            {
                List<Line> collLines = new List<Line>();
                foreach (KeyValuePair<ElementId, List<Line>> item in wallAndBoxLines)
                {
                    collLines.AddRange(item.Value);
                }
                List<SelectLinesClass> lcs = new List<SelectLinesClass>();
                foreach (PointGroupResultData resultData in pointGroupResultDatas)
                {
                    List<AstirsLine> lines = resultData.AstirsLines;
                    List<Line> currLines = lines.GetNewLines();
                    if (currLines.Count == 0)
                    {
                        continue;
                    }
                    Line newStLine = Line.CreateBound(startPoint, lines.First().Start);
                    Line newEnLine = Line.CreateBound(lines.Last().End, enPoint);
                    if (isParOrVer)
                    {
                        SetRoute(newStLine, newEnLine, startPoint, enPoint, wallAndBoxLines, pipeCurves, ref currLines,true);
                    }
                    else
                    {
                        FireHydrantUtil.SetRoute(newStLine, newEnLine, startPoint, enPoint, wallAndBoxLines, pipeCurves, ref currLines);
                    }
                    //测量这些线条的长度
                    double lenghts = WaterLine.GetLengths(currLines);
                    //获得交叉点数
                    int fightCount = FightCount(currLines, collLines);
                    lcs.Add(new SelectLinesClass(currLines, currLines.Count-1, fightCount, lenghts));
                }
                //选择最终的路线
                if (lcs.Count > 0)
                {
                    // An empty candidate list leaves resultLines empty, and callers must supply
                    // their own fallback line.
                    FireHydrantUtil.GetLastLines(lcs, ref resultLines);

                }
            }
            return resultLines;
        }

        #endregion
    }
}
