/*
 * Builds the boundary curves that limit where walking paths for fire-hydrant placement may run,
 * and searches such paths between two points. GetSafetyLines gathers public and store rooms,
 * outlines them with FireHydrantUtil, adds a 100 mm offset copy of each group, splits that area by
 * wall and hydrant-box lines, adds a band around each pipe, and merges the lines that
 * GetBoundCurves returns. GetSafetyLines2 repeats only the pipe-band step, taking the bounds and
 * wall rectangles from its caller, so it needs results that GetSafetyLines produced.
 * GetPointGroupTypePaths uses the pipe lines and wall rectangles as obstacles when picking start
 * and end candidates, then groups the paths SafePath finds by type. The methods share the Doc,
 * commandData, wallRooms and chooseWalls members.
 */
#region Namepaces

using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.utils;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using System.Linq;

#endregion
namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    public partial class WaterBasemenFireHydrantCmd:YjBaseCommand
    {
        /// <summary>
        /// 获取保护范围外边线
        /// </summary>
        /// <param name="wallLevel">基本单元墙体标高</param>
        /// <param name="wallViewPlan">基本单元墙体视图</param>
        /// <param name="pipesf1">绘制管线范围</param>
        /// <param name="isXHSPipes">是否需要绘制消火栓管线</param>
        /// <param name="wallAndBoxLines">自动识别墙体和消火栓箱线关系</param>
        /// <returns>保护范围外边线</returns>
        public List<Curve> GetSafetyLines(Level wallLevel, ViewPlan wallViewPlan, List<Autodesk.Revit.DB.Plumbing.Pipe> pipesf1, bool isXHSPipes,
            out Dictionary<ElementId, List<Line>> wallAndBoxLines, out List<Line> pipeCurves, out List<List<Curve>> getWallRectangle, out List<Curve> getMaxBounds)
        {
            // Both out collections are created before any work, so callers get non-null containers
            // even when later steps add nothing to them.
            wallAndBoxLines = new Dictionary<ElementId, List<Line>>();
            getMaxBounds = new List<Curve>();
            //盐井
            bool isSaltWell;
            List<Room> saltWellRooms;
            // The result decides which room set is protected and how the pipes are split into wide
            // and narrow bands; saltWellRooms is only read when it returns true.
            isSaltWell = IsHaveTubeWell(wallViewPlan, pipesf1, out saltWellRooms);


            //平面管线范围
            //经过盐井的管线（wlFireExtinguisher-80）
            List<Autodesk.Revit.DB.Plumbing.Pipe> pipesf_large = new List<Autodesk.Revit.DB.Plumbing.Pipe>();

            //盐井上面的管线（XHSPipes-65）
            List<Autodesk.Revit.DB.Plumbing.Pipe> pipesf_small = new List<Autodesk.Revit.DB.Plumbing.Pipe>();

            //内部空间
            List<Room> insideBounds = new List<Room>();

            if (isSaltWell)
            {
                //（1）获取最外一圈内的公共区域（楼梯间、电梯厅、前室、门厅、走廊、管井，配电室除外)
                insideBounds = GetPublicRooms1(Doc, wallViewPlan);

                // Holds the start points of pipes already taken, so each start point is banded at
                // most once and a salt-well pipe wins over a pipesf1 pipe with the same start.
                List<XYZ> endPointPoint = new List<XYZ>();
                foreach (Room item in saltWellRooms)
                {
                    //有盐井的绘制85管径
                    List<Element> pipele = item.GetRoomPipes(Doc, wallViewPlan, 3);
                    foreach (var item2 in pipele)
                    {
                        // Elements failing IsZMepCurve are left out of the wide-band list.
                        if (!(item2 as Autodesk.Revit.DB.Plumbing.Pipe).IsZMepCurve())
                        {
                            continue;
                        }
                        XYZ a = item2.GetCurve().GetEndPoint(0);
                        if (endPointPoint.IsContains(a))
                        {
                            continue;
                        }
                        endPointPoint.Add(a);
                        pipesf_large.Add(item2 as Autodesk.Revit.DB.Plumbing.Pipe);
                    }
                }

                // Runs after the salt-well rooms, so a pipesf1 pipe starting where a salt-well
                // pipe starts gets only the wider band and is not banded twice.
                foreach (var item in pipesf1)
                {
                    XYZ a = item.GetCurve().GetEndPoint(0);
                    if (endPointPoint.IsContains(a))
                    {
                        continue;
                    }
                    endPointPoint.Add(a);
                    pipesf_small.Add(item);
                }



            }
            else
            {
                // Without a salt well, plumbing-well rooms stay out of the protected area and
                // every pipe of pipesf1 gets the narrow band.
                insideBounds = GetPublicRooms(Doc, wallViewPlan);

                pipesf_small.AddRange(pipesf1);
            }

            //贮藏室也要保护范围内
            foreach (var item in wallRooms)
            {
                // wallRooms keys are element ids resolved against Doc; store rooms join the
                // protected area in both branches.
                Room a = Doc.GetElement(item.Key) as Room;
                if (a.IsStoreRoom())
                {
                    insideBounds.Add(a);
                }
            }
            double wallLevelElevation = wallLevel.Elevation;
            List<Curve> insideBoundsCurves1 = FireHydrantUtil.GetInSideBounds(insideBounds, RevitCommon.Entity.RevitEnum.InOutType.In, Doc,
                commandData);
            //获取分布区域外圈最大矩形
            List<Line> rectLines; List<List<Line>> rectLinesAry;
            // rectLines go straight into getMaxBounds, while each group in rectLinesAry is added
            // only through its offset copy below.
            insideBoundsCurves1.GetLinesByCurves().GetTypeLinesByGroup(Doc, wallViewPlan, out rectLines, out rectLinesAry);
            getMaxBounds.AddRange(rectLines);
            foreach (var item in rectLinesAry)
            {
                List<Curve> arcs = new List<Curve>();
                // 100 mm is converted to feet, about 0.328 ft, because Revit geometry is measured
                // in feet; arcs is filled through ref.
                item.GetCurvesByLines().CreateViaOffset(100.MmToFoot(), true, ref arcs);//或者内缩100mm的辅助线
                getMaxBounds.AddRange(arcs);
            }
            //（2）防火箱的中心点
            Dictionary<ElementId, List<Line>> wallbox = FireHydrantUtil.WallAndBoxLines(Doc, commandData, insideBounds, wallLevelElevation);
            foreach (var item in wallbox)
            {
                // Walls listed in chooseWalls are dropped, so only the remaining walls' box lines
                // split the area and are returned to the caller.
                if (chooseWalls.IsContains(item.Key))
                {
                    continue;
                }
                wallAndBoxLines.Add(item.Key, item.Value);
            }
            //获取所有分布区域分割出的矩形范围
            getWallRectangle = FireHydrantUtil.GetWallRectangle(Doc, wallAndBoxLines, getMaxBounds);



            //（3）根据管径计算出管道的偏移路径线
            pipeCurves = new List<Line>();
            List<List<Curve>> pipeOffSet = new List<List<Curve>>();
            foreach (var item in pipesf_large)
            {
                // Wide band: half the diameter in millimetres plus a 50 mm margin, e.g. a 100 mm
                // pipe gives 100 / 2 + 50 = 100 mm.
                double radius = item.GetParameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).AsDouble().FootToMm() / 2 + 50;
                List<Curve> offSetCurve = FireHydrantUtil.PipelineRange(radius, item.GetCurve().GetEvaluate());
                // Flattened to the wall level elevation so the band lies in the same plane as the
                // room outlines it is combined with.
                offSetCurve.SetCurvesZ(wallLevelElevation);
                pipeCurves.AddRange(offSetCurve.GetLinesByCurves());
                pipeOffSet.Add(offSetCurve);
            }

            // When isXHSPipes is false the narrow-band pipes add no obstacle, so only salt-well
            // pipes constrain the bounds.
            if (isXHSPipes)
            {
                foreach (var item in pipesf_small)
                {
                    // Narrow band: half the diameter with no margin, e.g. a 65 mm pipe gives 32.5
                    // mm.
                    double radius = item.GetParameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).AsDouble().FootToMm() / 2;
                    List<Curve> offSetCurve = FireHydrantUtil.PipelineRange(radius, item.GetCurve().GetEvaluate());
                    offSetCurve.SetCurvesZ(wallLevelElevation);
                    pipeCurves.AddRange(offSetCurve.GetLinesByCurves());
                    pipeOffSet.Add(offSetCurve);
                }
            }

            //(4)获取根据管线、各区域、最外一圈生成的可走动范围
            List<Curve> outCurve = FireHydrantUtil.GetBoundCurves(Doc, pipeOffSet, getMaxBounds, getWallRectangle, wallViewPlan);

            List<Line> rectLines1; List<List<Line>> rectLinesAry1;
            // The combined curves are regrouped the same way as the room outline so each group is
            // merged separately.
            outCurve.GetLinesByCurves().GetTypeLinesByGroup(Doc, wallViewPlan, out rectLines1, out rectLinesAry1);

            List<Curve> lineCurves = new List<Curve>();
            // Joins lines that meet within a 0.001 tolerance; rectLines1 is replaced through ref
            // before being added.
            JtCurve.Merge(ref rectLines1, 0.001);
            lineCurves.AddRange(rectLines1);
            foreach (var item in rectLinesAry1)
            {
                List<Line> list = item.CopyCurves();
                JtCurve.Merge(ref list, 0.001);
                lineCurves.AddRange(list);
            }
            return lineCurves;
        }


        /// <summary>
        /// Recomputes only the pipe bands and combines them with the caller's getMaxBounds and
        /// getWallRectangle, returning the curves after HandleCurves instead of grouped and merged
        /// lines.
        /// </summary>
        public List<Curve> GetSafetyLines2(Level wallLevel, ViewPlan wallViewPlan, List<Autodesk.Revit.DB.Plumbing.Pipe> pipesf1, bool isXHSPipes, 
            List<Curve> getMaxBounds, List<List<Curve>> getWallRectangle)
        {
            wallAndBoxLines = new Dictionary<ElementId, List<Line>>();
            //盐井
            bool isSaltWell;
            List<Room> saltWellRooms;
            isSaltWell = IsHaveTubeWell(wallViewPlan, pipesf1, out saltWellRooms);


            //平面管线范围
            //经过盐井的管线（wlFireExtinguisher-80）
            List<Autodesk.Revit.DB.Plumbing.Pipe> pipesf_large = new List<Autodesk.Revit.DB.Plumbing.Pipe>();

            //盐井上面的管线（XHSPipes-65）
            List<Autodesk.Revit.DB.Plumbing.Pipe> pipesf_small = new List<Autodesk.Revit.DB.Plumbing.Pipe>();

            // Same pipe split as GetSafetyLines, but no room lists are gathered because the bounds
            // come from the caller.
            if (isSaltWell)
            {
                List<XYZ> endPointPoint = new List<XYZ>();
                foreach (Room item in saltWellRooms)
                {
                    //有盐井的绘制85管径
                    List<Element> pipele = item.GetRoomPipes(Doc, wallViewPlan, 3);
                    foreach (var item2 in pipele)
                    {
                        if (!(item2 as Autodesk.Revit.DB.Plumbing.Pipe).IsZMepCurve())
                        {
                            continue;
                        }
                        XYZ a = item2.GetCurve().GetEndPoint(0);
                        if (endPointPoint.IsContains(a))
                        {
                            continue;
                        }
                        endPointPoint.Add(a);
                        pipesf_large.Add(item2 as Autodesk.Revit.DB.Plumbing.Pipe);
                    }
                }

                foreach (var item in pipesf1)
                {
                    XYZ a = item.GetCurve().GetEndPoint(0);
                    if (endPointPoint.IsContains(a))
                    {
                        continue;
                    }
                    endPointPoint.Add(a);
                    pipesf_small.Add(item);
                }



            }
            else
            {

                pipesf_small.AddRange(pipesf1);
            }

            double wallLevelElevation = wallLevel.Elevation;

            //（3）根据管径计算出管道的偏移路径线
            List<Line> pipeCurves = new List<Line>();
            List<List<Curve>> pipeOffSet = new List<List<Curve>>();
            foreach (var item in pipesf_large)
            {
                // These margins match those in GetSafetyLines, so the same pipes give the same
                // bands in both methods.
                double radius = item.GetParameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).AsDouble().FootToMm() / 2 + 50;
                List<Curve> offSetCurve = FireHydrantUtil.PipelineRange(radius, item.GetCurve().GetEvaluate());
                offSetCurve.SetCurvesZ(wallLevelElevation);
                pipeCurves.AddRange(offSetCurve.GetLinesByCurves());
                pipeOffSet.Add(offSetCurve);
            }

            if (isXHSPipes)
            {
                foreach (var item in pipesf_small)
                {
                    double radius = item.GetParameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).AsDouble().FootToMm() / 2;
                    List<Curve> offSetCurve = FireHydrantUtil.PipelineRange(radius, item.GetCurve().GetEvaluate());
                    offSetCurve.SetCurvesZ(wallLevelElevation);
                    pipeCurves.AddRange(offSetCurve.GetLinesByCurves());
                    pipeOffSet.Add(offSetCurve);
                }
            }

            List<Curve> outCurve = FireHydrantUtil.GetBoundCurves(Doc, pipeOffSet, getMaxBounds, getWallRectangle, wallViewPlan);


            outCurve.HandleCurves();

            return outCurve;
        }




        /// <summary>
        /// 获取基本单元中墙体所在房间
        /// </summary>
        /// <param name="viewPlan"></param>
        /// <param name="wall"></param>
        /// <returns></returns>
        public Room GetWallRoom(ViewPlan viewPlan, Wall wall)
        {
            Room result = null;
            // Only rooms shown in viewPlan are searched.
            List<Room> chooseRoom = new FilteredElementCollector(Doc, viewPlan.Id).OfCategory(BuiltInCategory.OST_Rooms).Cast<Room>().ToList();
            foreach (var item in chooseRoom)
            {
                // The first room in collector order whose bounding walls include the wall wins;
                // null is returned when no room is bounded by it.
                if (item.GetBoundsIsWall(Doc).MergeCollection().IsContains(wall))
                {
                    result = item;
                    break; ;
                }
            }
            return result;
        }


        /// <summary>
        /// 获取视图中的公共区域房间（配电室除外）
        /// </summary>
        /// <param name="Doc">文档</param>
        /// <param name="viewPlan">平面视图</param>
        public List<Room> GetPublicRooms(Document Doc, ViewPlan viewPlan)
        {
            List<Room> outRoom = new List<Room>();
            List<Room> rooms = Doc.GetElementsByClassAndCategory<Autodesk.Revit.DB.SpatialElement>(BuiltInCategory.OST_Rooms, viewPlan.Id)
                            .Cast<Room>().ToList();
            foreach (var item in rooms)
            {
                // Electric rooms are excluded even when they also match one of the public room
                // types.
                if ((item.IsCorridor() || item.IsStaircase() || item.IsLobby() || item.IsElevatorHall() || item.IsFrontRoom()) && !item.IsElectricRooms())
                {
                    outRoom.Add(item);
                }
            }

            return outRoom;
        }

        /// <summary>
        /// 获取视图中的公共区域房间，含管井（配电室除外）
        /// </summary>
        /// <param name="Doc">文档</param>
        /// <param name="viewPlan">平面视图</param>
        public List<Room> GetPublicRooms1(Document Doc, ViewPlan viewPlan)
        {
            List<Room> outRoom = new List<Room>();
            List<Room> rooms = Doc.GetElementsByClassAndCategory<Autodesk.Revit.DB.SpatialElement>(BuiltInCategory.OST_Rooms, viewPlan.Id)
                            .Cast<Room>().ToList();
            foreach (var item in rooms)
            {
                // Same filter as GetPublicRooms plus plumbing-well rooms; GetSafetyLines uses this
                // set only when a salt well is found.
                if ((item.IsCorridor() || item.IsStaircase() || item.IsLobby() || item.IsElevatorHall() || item.IsFrontRoom() || item.IsPlumbingWell()) &&
                    !item.IsElectricRooms())
                {
                    outRoom.Add(item);
                }
            }

            return outRoom;
        }



        /// <summary>
        /// 获取路线从两点间，通行宽度后，仿人体工学的路径
        /// </summary>
        /// <param name="getPointGroupTypePaths">仿人体工学的路径</param>
        /// <param name="pipeCurves">管道线</param>
        /// <param name="getWallRectangle">墙的矩形</param>
        /// <param name="pointGroups1">外部轮廓坐标</param>
        /// <param name="startPoint1">起点</param>
        /// <param name="enPoint1">终点</param>
        /// <param name="minClearWidth">通行宽度</param>
        public void GetPointGroupTypePaths(ref Dictionary<PointGroupType, List<PointGroupResultData>> getPointGroupTypePaths, List<Line> pipeCurves,
            List<List<Curve>> getWallRectangle, MapDataInfo pointGroups1, XYZ startPoint1, XYZ enPoint1, int minClearWidth, List<Curve> newRoomCurves)
        {
            // Searches only when the dictionary is empty; a filled dictionary is left unchanged,
            // so it must be cleared before a new search.
            if (getPointGroupTypePaths.Count == 0)
            {
                List<Curve> getCurves = new List<Curve>();
                // Obstacles for the candidate search are the pipe band lines plus the flattened
                // wall rectangle curves.
                getCurves.AddRange(pipeCurves);
                getCurves.AddRange(getWallRectangle.MergeCollection());
                List<XYZ> startpoints = FireHydrantUtil.GetusablePoints(pointGroups1, startPoint1, minClearWidth, newRoomCurves, getCurves);
                List<XYZ> endPoints = FireHydrantUtil.GetusablePoints(pointGroups1, enPoint1, minClearWidth, newRoomCurves, getCurves);
                // With no usable candidate, the point is moved onto newRoomCurves through ref and
                // becomes the only candidate.
                if (startpoints.Count == 0)
                {
                    MovePointInLine(newRoomCurves.GetLinesByCurves(), ref startPoint1);
                    startpoints.Add(startPoint1);
                }
                if (endPoints.Count == 0)
                {
                    MovePointInLine(newRoomCurves.GetLinesByCurves(), ref enPoint1);
                    endPoints.Add(enPoint1);
                }
                foreach (var item in startpoints)
                {
                    foreach (var item2 in endPoints)
                    {
                        // Start and end candidates within 0.001 of each other are skipped, since
                        // there is no path to find.
                        if (item.IsEqual(item2, 0.001))
                        {
                            continue;
                        }
                        Dictionary<PointGroupType, List<PointGroupResultData>> getPointGroupTypes = 
                            SafePath.GetPointGroupTypePaths(Doc, item, item2, pointGroups1, minClearWidth, SearchType.Width);
                        foreach (var item3 in getPointGroupTypes)
                        {
                            // isAdd records whether this path type is already in the dictionary;
                            // if not, the whole list is added below.
                            bool isAdd = false;
                            List<PointGroupResultData> catchAdds = new List<PointGroupResultData>();
                            foreach (var item4 in getPointGroupTypePaths)
                            {
                                if (item3.Key == item4.Key)
                                {
                                    isAdd = true;
                                    foreach (var item5 in item3.Value)
                                    {
                                        // A new path is queued once some stored path of the same
                                        // type has different lines; catchAdds prevents queuing the
                                        // same lines twice.
                                        List<Line> lines1 = item5.AstirsLines.GetNewLines();
                                        foreach (var item6 in item4.Value)
                                        {
                                            List<Line> lines2 = item6.AstirsLines.GetNewLines();
                                            if (lines2.IsEqual(lines1))
                                            {
                                                continue;
                                            }
                                            bool isCatch = true;
                                            foreach (var item7 in catchAdds)
                                            {
                                                List<Line> lines3 = item7.AstirsLines.GetNewLines();
                                                if (lines3.IsEqual(lines1))
                                                {
                                                    isCatch = false;
                                                    break;
                                                }

                                            }
                                            if(isCatch)catchAdds.Add(item5);
                                        }

                                    }
                                    // Queued paths are appended after the inner loops finish, so
                                    // item4.Value is not changed while it is being iterated.
                                    item4.Value.AddRange(catchAdds);
                                    break;
                                }
                            }
                            if (!isAdd)
                            {
                                // A type seen for the first time takes the list returned by
                                // SafePath as it is.
                                getPointGroupTypePaths.Add(item3.Key, item3.Value);
                            }
                        }
                    }
                }
            }
        }
    }
}
