/*
 * Revit command that has the user pick a door instance and then one or more rooms, reads path-map
 * data from baseMapDataInfo.xml, collects the rooms' boundary curves, and hands the door and rooms
 * to GsPipes to lay the cold pipes. Main grows a list of candidate routes one room at a time: for
 * each route, GetLines finds two path variants to the next room's base point, and GetUpdatePath
 * turns them into two longer routes that replace the original. GetLines runs SafePath searches
 * that first find an avoid point and then trace paths in both directions between that point and
 * the start point. FillEntity branches comparison records the same way, searching once from each
 * of a record's two paths.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.Command;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo.pojo;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    [Autodesk.Revit.Attributes.Transaction(TransactionMode.Manual)]
    public partial class GsPipesCmd : YjBaseCommand
    {
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Any exception in the picking or routing is shown through ShowExceptionMessage, and
            // the command still returns Succeeded.
            try
            {
                //卫生间选择
                var cbtjPointAndReference = UIDoc.Selection.PickObject(ObjectType.Element);
                var eq2 = Doc.GetElement(cbtjPointAndReference.ElementId) as FamilyInstance;
                XYZ entryDoorPoint = eq2.GetPoint();
                MapDataInfo mapdata = SafePath.ReadMapDataInfoXMLData(Environment.GetEnvironmentVariable("OBNOREX_REVITSTORE") ?? @"D:\OBNOREX\示例住宅单体-建筑\2018\RevitStore\", "baseMapDataInfo.xml"); // OBNOREX_REVITSTORE: the RevitStore folder on this machine

                #region 房间选择


                var resultData = new List<RoutingPipesEntity>();
                //识别系统所有Room
                var plans = Doc.ActiveView as ViewPlan;
                //立管间隔距离
                int KichDis = 150;
                // The room filter from JtFilter limits the pick to rooms, so each reference is
                // cast to Room below.
                List<Reference> selectedElements = UIDoc.Selection.PickObjects(ObjectType.Element, JtFilter.GetSelectFilter(FilterType.Room)).ToList();
                List<Room> rooms = new List<Room>();
                foreach (var r in selectedElements)
                {
                    rooms.Add(Doc.GetElement(r) as Room);
                }
                var selectedRoomLines = WaterGetRoomCurves.GetRoomLineList(rooms, Doc, 0, out StringBuilder roomLineMessage, out StringBuilder sbNo);//选取Curve

                // The routing works on copies of the boundary curves, so later changes do not
                // touch the list returned by GetRoomLineList.
                var resultDataAll = JtCurve.CopyCurves(selectedRoomLines);
                #endregion
                // The picked door and rooms are the unit that GsPipes routes and lays the cold pipes of.
                GsPipes(Doc, new UnitType { door = eq2, rooms = rooms });
                return Result.Succeeded;

                var bulidingRooms = new List<RoutingPipesEntity>();
                var toilets = new List<RoutingPipesEntity>();
                var balconys = new List<RoutingPipesEntity>();

                foreach (var rooms2 in resultData)
                {
                    // Entries without a room are skipped because their names and points are read
                    // below.
                    if (rooms2.Room == null)
                    {
                        continue;
                    }

                    // Rooms whose name contains 卫 go to toilets and those containing 阳 go to
                    // balconys. A name containing both characters lands in both lists.
                    if (rooms2.Room.GetName().Contains("卫"))
                    {
                        toilets.Add(rooms2);

                    }

                    if (rooms2.Room.GetName().Contains("阳"))
                    {
                        balconys.Add(rooms2);
                    }

                }

                //按照距离进行赛排序
                toilets = toilets.OrderBy(x => x.Room.GetPoint().DistanceTo(entryDoorPoint)).ToList();
                // Each list is ordered nearest-first by the distance from the room point to the
                // picked door point. Toilets are added ahead of balconies, so every toilet comes
                // before any balcony.
                balconys = balconys.OrderBy(x => x.Room.GetPoint().DistanceTo(entryDoorPoint)).ToList();

                bulidingRooms.AddRange(toilets);
                bulidingRooms.AddRange(balconys);

                //赋初值

                var compareRoutsClass1 = new RoutingPipesEntity();


                Line line = null;
                // The first pipe point flagged IsNeedLine supplies the starting line. If none is
                // flagged, line stays null and that null is what gets added to curves.
                foreach (var point in compareRoutsClass1.PipePoints)
                {
                    if (point.IsNeedLine)
                    {
                        line = point.Line;
                        break;
                    }
                }
                List<Curve> curves = new List<Curve>();
                curves.Add(line);

                var baseCompareRoutsClass = new List<RoutPath>();
                var copyPipesRout = new List<RoutingPipesEntity>();
                // copyPipesRout keeps the full ordered room list before the first room is removed.
                // Both starting routes carry that full list.
                bulidingRooms.ForEach(x => copyPipesRout.Add(x));
                // cur is the nearest toilet, or the nearest balcony if there are no toilets. With
                // both lists empty, indexing [0] throws and the catch reports it.
                var cur = bulidingRooms[0];
                bulidingRooms.RemoveAt(0);

                GetLines(cur.BasePoint, curves, mapdata, out List<Line> newLines, out List<Line> newLines2);
                // The two starting routes are the two directions returned by GetLines, each given
                // 150 for the values GetUpdatePath later reads back as KichDis and OtherDis.
                baseCompareRoutsClass.Add(new RoutPath(newLines, copyPipesRout, 150, 150));
                baseCompareRoutsClass.Add(new RoutPath(newLines2, copyPipesRout, 150, 150));
            }
            catch (Exception ex)
            {
                ex.ShowExceptionMessage();
            }
            return Result.Succeeded;
        }
        /// <summary>
        /// Recursive expansion that uses up one searchData entry per call and replaces every route
        /// with two. Starting from 2 routes with 3 rooms, the list grows to 4, then 8, then 16.
        /// searchData must be non-empty whenever baseRout has routes.
        /// </summary>
        public void Main(ref List<RoutPath> baseRout, ref List<RoutingPipesEntity> searchData, MapDataInfo baseMapDataInfo)
        {

            var allPathUpDate = new List<PathsUpDate>();


            // Every route in baseRout is extended to the same room at the front of searchData, so
            // a pass consumes one room.
            for (int i = 0; i < baseRout.Count; i++)
            {
                var baseCurves = WaterLine.GetCurvesByLines(baseRout[i].Path);


                var searchPoint = searchData[0].BasePoint;
                GetLines(searchPoint, baseCurves, baseMapDataInfo, out List<Line> lines1, out List<Line> lines2);
                var addPaths = new List<List<Line>>();
                addPaths.Add(lines1);
                addPaths.Add(lines2);
                PathsUpDate upDate = GetUpdatePath(baseRout, i, addPaths);
                allPathUpDate.Add(upDate);


            }
            if (allPathUpDate.Count != 0)
            {
                // The front room is removed only after every route has been extended to it.
                searchData.RemoveAt(0);
            }
            // Replacements are applied from the highest index down, so each removal leaves the
            // lower stored indices pointing at the same routes. For updates at 0 and 1, route 1 is
            // removed first. New routes are appended at the end, after every original index.
            foreach (var baseMap in allPathUpDate.OrderByDescending(x => x.Index))
            {
                baseRout.RemoveAt(baseMap.Index);
                baseRout.AddRange(baseMap.AddPaths);
            }
            if (searchData.Count != 0)
            {
                Main(ref baseRout, ref searchData, baseMapDataInfo);
            }


        }


        /// <summary>
        /// Builds the replacement without modifying data. Each new route is the existing route's
        /// curves followed by one added path, and it keeps the route's RoutingPipes, KichDis and
        /// OtherDis. Two paths give two routes, stored with the index of the route they replace.
        /// </summary>
        public PathsUpDate GetUpdatePath(List<RoutPath> data, int index, List<List<Line>> paths)
        {


            var updatePath = new PathsUpDate();
            var allAddPath = new List<RoutPath>();
            var updateData = data[index];
            var baseCurves = WaterLine.GetCurvesByLines(updateData.Path);
            foreach (var path in paths)
            {
                var tempCurves = new List<Curve>();
                tempCurves.AddRange(baseCurves);
                tempCurves.AddRange(path);
                allAddPath.Add(new RoutPath(WaterLine.GetLinesByCurves(tempCurves), updateData.RoutingPipes, updateData.KichDis, updateData.OtherDis));

            }

            updatePath.Index = index;
            updatePath.AddPaths = allAddPath;
            return updatePath;


        }

        /// <summary>
        /// 计算到当前点管线的集合
        /// </summary>
        /// <param name="stPoint">开始点</param>
        /// <param name="alreadyCurves">已经找过的管线</param>
        /// <param name="lines1"> avoidPoint到起始点1</param>
        /// <param name="lines2">avoidPoint到起始点2</param>
        public void GetLines(XYZ stPoint, List<Curve> alreadyCurves, MapDataInfo baseMapDataInfo, out List<Line> lines1, out List<Line> lines2)
        {

            //第一个点到Avoidpoint点获取路径
            var track = SafePath.GetPath(YjBaseCommand.Doc, stPoint, alreadyCurves, baseMapDataInfo, out XYZ AvoidPoint, getMinWallWidthByRooms, 200, SearchType.BeginPathHaveAvoidpoint);
            //将path路径转换成详细的管线集合
            List<AstirsLine> track1 = SafePath.GetPath(YjBaseCommand.Doc, AvoidPoint, stPoint, pointGroups, getMinWallWidthByRooms, SearchType.AvoidpointToBeginPath);
            // track1 runs from AvoidPoint to stPoint and track2 runs from stPoint to AvoidPoint.
            // Both use pointGroups, so lines1 and lines2 are the same link searched in opposite
            // directions.
            List<AstirsLine> track2 = SafePath.GetPath(YjBaseCommand.Doc, stPoint, AvoidPoint, pointGroups, getMinWallWidthByRooms, SearchType.AvoidpointToBeginPath);


            lines1 = WaterLine.GetAstirsLineLines(track1, 0);
            lines2 = WaterLine.GetAstirsLineLines(track2, 0);
        }

        /// <summary>
        /// Adds two comparison records for one room. One search runs with the existing curves plus
        /// Path1 and the other with the existing curves plus Path2, both starting at the room's
        /// BasePoint.
        /// </summary>
        public void FillEntity(RoutingPipesEntity compareRoutsClass1, List<Curve> alreadyCurves, MapDataInfo baseMapDataInfo, CompareRoutsClass compareRoutsClass, ref List<CompareRoutsClass> compareRoutsClasses)
        {
            var stPoint = compareRoutsClass1.BasePoint;
            // Working on a copy keeps alreadyCurves unchanged, so Path1 is not still in the list
            // when the Path2 search runs.
            var curves1 = alreadyCurves.CopyCurves();
            curves1.AddRange(compareRoutsClass.Path1);
            GetLines(stPoint, curves1, baseMapDataInfo, out List<Line> lines1, out List<Line> lines2);
            compareRoutsClasses.Add(new CompareRoutsClass(compareRoutsClass, compareRoutsClass1, null, lines1, lines2, null));


            var curves2 = alreadyCurves.CopyCurves();
            curves2.AddRange(compareRoutsClass.Path2);
            GetLines(stPoint, curves2, baseMapDataInfo, out List<Line> lines3, out List<Line> lines4);
            compareRoutsClasses.Add(new CompareRoutsClass(compareRoutsClass, compareRoutsClass1, null, lines3, lines4, null));
        }



    }
}
