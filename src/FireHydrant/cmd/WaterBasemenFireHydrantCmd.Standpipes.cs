/*
 * Builds vertical fire-hydrant pipes and the horizontal runs that join them in a Revit document.
 * CreatePipes turns the placement points held in autoPlaceFireHydrantEntitys into vertical pipes,
 * each spanning the levels its point appears on, and stamps each pipe with a shared integer
 * parameter. StandpipeRing takes that pipe list, splits it and underAllLevels at
 * routClass.wallLevelz, and passes each half to StandpipeRing1. StandpipeRing1 pairs pipes by room
 * group and hydrant id, routes a connecting run between each pair with A* search, and trims loose
 * pipe ends. Each model change runs in its own transaction, so work done before a failure stays
 * committed, and errors end up in userMessage and cathMessage.
 */
#region Namespaces
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.ApplicationServices;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.win;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.utils;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.AppConfig;
using ObnoRex.RevitCommon.Selection;
using ObnoRex.RevitCommon.Entity;
using ObnoRex.RevitCommon.Entity.Selection;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionMechanical.HeatingCooling;
using ObnoRex.RevitCommon.FunctionalModule.FunctionMechanical.Heating;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Heating;
using ObnoRex.RevitCommon.FunctionalModule.FunctionHeatingCooling;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Niche;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Niche.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.BIM;
#endregion

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd {
    public partial class WaterBasemenFireHydrantCmd : YjBaseCommand {
        /// <summary>
        /// Revit application handle, set in CreatePipes before the shared parameter is created;
        /// being static, it is shared by all instances of the command.
        /// </summary>
        public static Autodesk.Revit.ApplicationServices.Application app;

        /// <summary>
        /// Delegates instance creation to FireHydrantUtil and appends the helper's user-facing and
        /// exception text to this command's own message builders.
        /// </summary>
        public void CreateInstances() {
            StringBuilder userMessage1, cathMessage1;
            FireHydrantUtil.CreateInstanceBesen(Doc, commandData, autoPlaceFireHydrantEntitys, out userMessage1, out cathMessage1);
            this.userMessage.AddLine(userMessage1);
            this.cathMessage.AddLine(cathMessage1);
        }

        /// <summary>
        /// The out list is assigned before the try, so a caller still gets the pipes committed
        /// before an exception; pipes for later points are simply missing.
        /// </summary>
        public void CreatePipes(out List<Pipe> pipes) {
            pipes = new List<Pipe>();
            try {
                // Groups placement points by the text before the first '-' in their Type. For
                // example, Type "A-2" goes under key "A" with number 2, and a plain "A" goes under
                // "A" with number 0.
                Dictionary<string, List<PipeCorrXyz>> dic = new Dictionary<string, List<PipeCorrXyz>>();
                foreach (var item in autoPlaceFireHydrantEntitys) {
                    foreach (var itme in item.XyzAndSystem) {
                        var list = itme.Type.Split('-');
                        string str = list[0];
                        int num = 0;
                        if (list.Count() > 1) {
                            // A non-numeric suffix throws here, and the outer catch ends the whole
                            // method.
                            num = Convert.ToInt32(list[1]);
                        }
                        if (dic.Keys.Contains(str)) {
                            dic[str].Add(new PipeCorrXyz(itme.XYZ, num, item.LevelId));
                        } else {
                            List<PipeCorrXyz> pipeXyzList = new List<PipeCorrXyz>();
                            pipeXyzList.Add(new PipeCorrXyz(itme.XYZ, num, item.LevelId));
                            dic.Add(str, pipeXyzList);
                        }
                    }
                }
                // The hydrant id parameter is bound to the pipe category only, so every pipe
                // created below can carry the id that StandpipeRing1 later groups on.
                BuiltInCategory[] subfix = new BuiltInCategory[] { BuiltInCategory.OST_PipeCurves };
                app = commandData.Application.Application;
                StringBuilder realUtilityParameter;
                JtParameter.CreateSharInfo(app, Doc, "消火栓id", subfix, ParameterType.Integer, BuiltInParameterGroup.INVALID, SoftWareType.Building, out realUtilityParameter, true);

                // Within one key, points are merged by plan position so that one vertical pipe
                // serves every level a hydrant position appears on.
                foreach (var item in dic) {
                    List<PipeCorrXyz> pipeXyzList1 = new List<PipeCorrXyz>();
                    var list = item.Value;
                    foreach (var itme in list) {
                        // Z is flattened to 0 so that points on different levels compare by X and
                        // Y only.
                        var xyz = itme.XYZ.UniteZ(0);
                        bool isFind = false;
                        foreach (var itmee in pipeXyzList1) {
                            // Positions within 0.001 feet count as the same; the first point found
                            // at a position keeps its id, and later points only add their level.
                            if (itmee.XYZ.IsEqual(xyz, 0.001)) {
                                itmee.LevelIds.Add(itme.LevelId);
                                isFind = true;
                                break;
                            }
                        }

                        if (!isFind) {
                            List<ElementId> Ids = new List<ElementId>();
                            Ids.Add(itme.LevelId);
                            // A new position starts its own level list, seeded with this point's
                            // level.
                            pipeXyzList1.Add(new PipeCorrXyz(xyz, itme.Id, Ids));
                        }
                    }

                    foreach (var itme in pipeXyzList1) {
                        {
                            var LevelIds = itme.LevelIds;
                            // Sorting by elevation makes First the lowest level and Last the
                            // highest, which set the bottom and top of the pipe.
                            LevelIds = LevelIds.OrderBy(x => (Doc.GetElement(x) as Level).Elevation).ToList();
                            var levelFrom = Doc.GetElement(LevelIds.First()) as Level;
                            double zFrom = levelFrom.Elevation;
                            var levelTo = Doc.GetElement(LevelIds.Last()) as Level;
                            // The pipe runs up to the level above the highest one; if there is no
                            // level above, it stops at the highest level's own elevation.
                            var levelToTop = levelTo.GetTopLevel(Doc);
                            double zTo = levelTo.Elevation;
                            if (levelToTop != null) {
                                zTo = levelToTop.Elevation;
                            }
                            // Each pipe gets its own transaction, so pipes already created stay in
                            // the model if a later one fails.
                            using (Transaction transaction = new Transaction(Doc, "create pipe")) {
                                transaction.Start();
                                transaction.HandleError();
                                // Both end points share the merged X and Y, so the pipe is
                                // vertical, from zFrom to zTo; the last argument is 100 mm
                                // converted to Revit's internal feet.
                                Pipe dp = WaterPipe.CreatePipe(Doc, mEPSystemType, mEPCurveType, levelFrom, itme.XYZ.UniteZ(zFrom), itme.XYZ.UniteZ(zTo), JtUnitConversion.MmToFoot(100));
                                // Writes the position's id into the shared parameter;
                                // StandpipeRing1 groups pipes with equal values into one chain.
                                dp.GetParameter("消火栓id").Set(itme.Id);
                                pipes.Add(dp);
                                transaction.Commit();
                            }
                        }


                    }
                }
 
            } catch (Exception ex) {
                // One failure message covers the whole method; the exception text goes to
                // cathMessage.
                this.userMessage.AddLine("管道创建失败");
                cathMessage.AddLine(ex.ExceptionMessage());
            }
        }

        //立管之间的路由，成圈
        public void StandpipeRing(List<Pipe> getPipes, out List<Pipe> topPipes, out List<Pipe> underPipes) {
            topPipes = new List<Pipe>();
            underPipes = new List<Pipe>();
            try {
                // A level strictly above routClass.wallLevelz belongs to the upper half; a level
                // exactly at that height goes to the lower half.
                List<Level> underAllLevelsTop = new List<Level>();
                List<Level> underAllLevelsUnder = new List<Level>();

                foreach (var item in underAllLevels) {
                    if (item.Elevation > routClass.wallLevelz) {
                        underAllLevelsTop.Add(item);
                    } else {
                        underAllLevelsUnder.Add(item);
                    }

                }

                // Pipes are split by the Z of curve end point 0, with the same strict comparison
                // used for the levels.
                foreach (var item in getPipes) {
                    Curve curveIni = item.GetCurve();
                    if (curveIni.GetEndPoint(0).Z > routClass.wallLevelz) {
                        topPipes.Add(item);
                    } else {
                        underPipes.Add(item);
                    }
                }

                // Both halves run inside one try, so an exception in the upper half skips the
                // lower half.
                StandpipeRing1(topPipes, underAllLevelsTop, true);
                StandpipeRing1(underPipes, underAllLevelsUnder, false);

            } catch (Exception ex) {
                this.userMessage.AddLine("立管之间的路由成环失败");
                this.cathMessage.AddLine(ex.ExceptionMessage());
            }
        }

        //立管之间的路由，成圈
        public void StandpipeRing1(List<Pipe> getPipes, List<Level> levels, bool topOrUnder) {
            // Ascending order makes levels.First() the lowest and levels.Last() the highest level
            // of this half, which the end-trimming checks below rely on.
            levels = levels.OrderBy(x => x.Elevation).ToList();
            // Rooms are always read from the plan view of the first placement entity's level,
            // whichever half is being processed.
            Level level = Doc.GetElement(autoPlaceFireHydrantEntitys.First().LevelId) as Level;

            //获取公区
            ViewPlan viewPlan = level.GetViewPlan(Doc, null,"给排水建模平面");
            List<Room> rooms = GetPublicRooms(Doc, viewPlan);
            List<Room> roomsNew = new List<Room>();
            // Tube-well rooms from the same view are added to the public rooms, so pipes standing
            // in them are grouped too.
            List<Room> allrooms = JtFilter.GetElementsByClassAndCategory<SpatialElement>(Doc, BuiltInCategory.OST_Rooms, viewPlan.Id).Cast<Room>().ToList();
            foreach (Room item in allrooms) {
                if (item.IsTubeWell()) {
                    roomsNew.Add(item);
                }
            }
            rooms.AddRange(roomsNew);
            //获取公区下管道
            Dictionary<string, List<Pipe>> dicPipes = GetUnitPipes(rooms, getPipes);


            // Collects ids of pipes already joined or trimmed; it is shared across all room
            // groups, so no pipe is handled twice.
            List<ElementId> linkIds = new List<ElementId>();
            foreach (KeyValuePair<string, List<Pipe>> itemit in dicPipes) {
                var pipes = itemit.Value;
                // Within one room group, pipes are sub-grouped by the hydrant id written in
                // CreatePipes.
                Dictionary<int, List<Pipe>> dicpipes2 = new Dictionary<int, List<Pipe>>();
                foreach (var groupPipe in pipes) {
                    int nums = Convert.ToInt32(groupPipe.GetParameter("消火栓id").AsInteger());
                    if (dicpipes2.ContainsKey(nums)) {
                        dicpipes2[nums].Add(groupPipe);
                    } else {
                        List<Pipe> pipes2 = new List<Pipe>();
                        pipes2.Add(groupPipe);
                        dicpipes2.Add(nums, pipes2);
                    }
                }
                foreach (var idGroup in dicpipes2) {
                    //当有一个管道时
                    if (idGroup.Value.Count == 1) {
                        // A lone pipe only has an end trimmed, and only when its bottom connector
                        // lies within the lowest level of this half.
                        Connector con = GetZMinCon(idGroup.Value.First());
                        XYZ newCXyz = con.Origin;
                        var newLevel = GetPipeLevel(levels, newCXyz.Z);
                        if (newLevel != null) {
                            if (levels.First().Id == newLevel.Id) {
                                if (linkIds.IsContains(idGroup.Value.First().Id)) {
                                    //已处理过的继续往下
                                    continue;
                                } else {
                                    linkIds.Add(idGroup.Value.First().Id);
                                    XYZ conZXyz = null;
                                    // Upper half: the top connector moves to 1100 mm below the
                                    // level above newLevel. Lower half: the bottom connector moves
                                    // to 1100 mm above newLevel.
                                    if (topOrUnder) {
                                        Level levelTop2 = newLevel.GetTopLevel(Doc);
                                        Connector concon = FireHydrantUtil.GetZMaxCon(idGroup.Value.First());
                                        var conconXyz= concon.Origin;
                                        conZXyz = new XYZ(conconXyz.X, conconXyz.Y, levelTop2.Elevation - JtUnitConversion.MmToFoot(1100));
                                        newCXyz = conconXyz;
                                    } else {
                                        conZXyz = new XYZ(newCXyz.X, newCXyz.Y, newLevel.Elevation + JtUnitConversion.MmToFoot(1100));
                                    }
                                    using (Transaction transactionr = new Transaction(Doc, "Transaction")) {
                                        transactionr.Start();
                                        transactionr.HandleError();
                                        WaterPipe.MovePipeCon(idGroup.Value.First(), newCXyz, conZXyz);
                                        transactionr.Commit();
                                    }
                                }
                            }
                        }
                    } else {
                        var pipess = idGroup.Value;
                        // Sorting by start Z orders the pipes bottom to top, so index i and i + 1
                        // are vertical neighbours.
                        pipess = pipess.OrderBy(x => x.GetCurve().GetEndPoint(0).Z).ToList();
                        bool isSpace;
                        List<Room> tubeWells;
                        isSpace = IsHaveTubeWell(viewPlan, pipess, out tubeWells);
                        // Neighbours are taken as pairs, and a pair is skipped once either pipe
                        // has been linked. With four pipes p0 to p3, p0–p1 is joined, p1–p2 is
                        // skipped, and p2–p3 is joined, so the pairs never overlap.
                        for (int i = 0; i < pipess.Count; i++) {
                            if (i == pipess.Count - 1) {
                                break;
                            }
                            Pipe pipe = pipess[i];
                            Pipe pipe2 = pipess[i + 1];

                            if (linkIds.IsContains(pipe.Id) || linkIds.IsContains(pipe2.Id)) {
                                continue;
                            }
                            linkIds.Add(pipe.Id);
                            linkIds.Add(pipe2.Id);

                            // The lower pipe's top connector decides levelNew; the run is laid out
                            // on the level below it, or on levelNew itself when nothing lies
                            // below.
                            Connector con = FireHydrantUtil.GetZMaxCon(pipe);
                            Level levelNew = GetPipeLevel(levels, con.Origin.Z);
                            Level levelNew1 = levelNew.GetBottomLevel(levels);
                            if (levelNew1 == null) levelNew1 = levelNew;
                            double newz = levelNew1.Elevation;
                            ViewPlan viewPlan1 = levelNew1.GetViewPlan(Doc, null, "给排水建模平面");
                            List<Room> rooms22 = new List<Room>();
                            // When the pipes have a tube well, rooms come from GetPublicRooms1
                            // instead of GetPublicRooms; the result is then narrowed to this
                            // group's key.
                            if (isSpace) {
                                rooms22 = GetPublicRooms1(Doc, viewPlan1);
                            } else {
                                rooms22 = GetPublicRooms(Doc, viewPlan1);
                            }
                            List<Room> rooms3 = FireHydrantUtil.GetPublicRooms(rooms22, itemit.Key);
                            // The rooms' outer boundary is cleaned, sorted and offset by 200 mm to
                            // form the search outline, which is placed at the height of the
                            // routing level.
                            List<Curve> curves3 = JtRoom.GetMaxBounds(rooms3, Doc, viewPlan1);
                            curves3.HandleCurves();
                            curves3.LineGroupSorting();
                            List<Curve> curves4 = new List<Curve>();
                            ElectricLine.CreateViaOffset(curves3, JtUnitConversion.MmToFoot(200), false, ref curves4);
                            WaterLine.SetCurvesZ(curves4, newz);
                            // Builds a search grid from the outline with a step value of 250, the
                            // same value passed to both path searches below.
                            var mapData = SafePath.GetMapData(Doc, viewPlan1, curves4, 250);
                            var xyz1 = pipe.GetCurve().GetEndPoint(0).UniteZ(newz);
                            var xyz2 = pipe2.GetCurve().GetEndPoint(0).UniteZ(newz);
                            // Searches in both directions; GetLines merges the two paths, and the
                            // first and last points are then snapped to the two pipes' start
                            // points.
                            var sps = SafePath.GetPath(Doc, xyz1, xyz2, mapData, 250, SearchType.Astar);
                            var reversePath = SafePath.GetPath(Doc, xyz2, xyz1, mapData, 250, SearchType.Astar);

                            var lines1 = GetLines(sps, reversePath);
                            WaterLine.SetLinesFirstAndlast(ref lines1, xyz1, xyz2);
                            double newC = levelNew.Elevation;
                            // The offset is measured from levelNew1. For example, with levelNew at
                            // 3000 mm and levelNew1 at 0, the offset is 2700 mm, so the run sits
                            // 300 mm below levelNew.
                            double pipeOffset = newC - newz - JtUnitConversion.MmToFoot(300);
                            var lines2 = FireHydrantUtil.CreatePipes(Doc, lines1, mEPSystemType, mEPCurveType, levelNew1, pipeOffset);
                            using (Transaction transaction = new Transaction(Doc, "Transaction")) {
                                transaction.Start();
                                transaction.HandleError();
                                // Elbows join the first run segment to the lower pipe and the last
                                // segment to the upper pipe, in one transaction after the run is
                                // created.
                                MEPCurveLinkUtils.NewElbowFitting(lines2.First(), pipe, false);
                                MEPCurveLinkUtils.NewElbowFitting(lines2.Last(), pipe2, false);
                                transaction.Commit();
                            }

                            if (topOrUnder) {
                                // At the top of the upper half, the upper pipe's top is trimmed to
                                // 1100 mm below the next level. The upper pipe's top connector
                                // position is used as the point to move from.
                                if (levels.Last().Id == levelNew.Id) {
                                    Level levelTop2 = levelNew.GetTopLevel(Doc);
                                    var concon = FireHydrantUtil.GetZMaxCon(pipe2).Origin;
                                    var conZXyz = new XYZ(concon.X, concon.Y, levelTop2.Elevation - JtUnitConversion.MmToFoot(1100));
                                    using (Transaction transactionr = new Transaction(Doc, "Transaction")) {
                                        transactionr.Start();
                                        transactionr.HandleError();
                                        WaterPipe.MovePipeCon(pipe2, concon, conZXyz);
                                        transactionr.Commit();
                                    }
                                }
                            } else {
                                // Lower half: when the run was laid on the lowest level, the lower
                                // pipe's bottom connector is pulled up to 1100 mm above that
                                // level.
                                if (levels.First().Id == levelNew1.Id) {
                                    Connector cone = GetZMinCon(pipe);
                                    var concon = cone.Origin;

                                    var conZXyz = new XYZ(concon.X, concon.Y, levelNew1.Elevation + JtUnitConversion.MmToFoot(1100));
                                    using (Transaction transactionr = new Transaction(Doc, "Transaction")) {
                                        transactionr.Start();
                                        transactionr.HandleError();
                                        WaterPipe.MovePipeCon(pipe, concon, conZXyz);
                                        transactionr.Commit();
                                    }

                                }
                            }
                        }
                    }
                }
            }
        }

    }
}
