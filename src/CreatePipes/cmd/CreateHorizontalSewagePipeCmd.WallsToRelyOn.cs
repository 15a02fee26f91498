/*
 * Groups a room's plumbing fixtures by the wall they stand against, as input for laying horizontal
 * sewage pipes. WallToRelyOn finds one fixture's back wall. WallsCorrespondingToFamilies runs that
 * search for every matching fixture on a level, then matches the back walls against the caller's
 * install-side and other-side wall lists. It returns WallAndCurveClass groups and a list of
 * fixtures that fit no group. RemoveWallsBehindTubeWellAndCurves decides which room walls may
 * carry pipes, using WallToRelyOnToPipe to drop the two walls nearest a pipe outside the room.
 * Geometry is compared in plan by moving points and lines to a common height before projecting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.ResidentialWaterMonomer.TestFunction;
using System.Text;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.Command;
using Architecture = Autodesk.Revit.DB.Architecture;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    public partial class CreateHorizontalSewagePipeCmd : YjBaseCommand
    {
        /// <summary>
        /// 找房间中，与洁具所在墙平行的墙
        /// 先求傍墙族所在墙与房间中所有墙的垂直距离，再找最近的墙创建管线
        /// </summary>
        public static Wall WallToRelyOn(Architecture.Room room, FamilyInstance familyInstance, out StringBuilder errorMessgae)
        {
            errorMessgae = new StringBuilder();
            // Unit facing direction of the fixture. The non-drain branch uses it to rule out walls
            // that run along the direction the fixture faces, since a back wall lies across that
            // direction.
            XYZ direction = JtXYZ.GetNormal(familyInstance.FacingOrientation);
            // Candidates are only the room's boundary walls, gathered into one list by the merge
            // helper.
            var walls = JtElementId.MergeCollection(JtRoom.GetBoundsIsWall(room, Doc));
            Wall wall = null;
            double distance = double.MaxValue;

            //如果是地漏还是立式清扫口去找离他最近的墙

            XYZ point = familyInstance.GetPoint();

            // The family name is read through this parameter and tested for keywords. Floor drains
            // and vertical cleanouts take the nearest-wall route instead of the facing-direction
            // filter.
            string Category = familyInstance.GetParameter("族").AsValueString();
            if (Category.Contains("地漏") || Category.Contains("立式清扫口"))
            {
                var nearestDistance = double.MaxValue;
                foreach (var item in walls)
                {
                    var lineTest = item.GetCurve().GetLine();
                    // The wall line is moved to the fixture's height, so projection and distance
                    // are measured in plan and the wall's base elevation does not skew them.
                    lineTest = JtLine.UniteZ(lineTest, point.Z);
                    var projectPoint = JtXYZ.GetProject(point, lineTest);
                    // Only walls whose perpendicular foot lands on the wall segment count.
                    // Example: a drain at (0,0) and a wall from (1,-1) to (1,1) give distance 1. A
                    // wall from (3,5) to (3,9) projects to (3,0), which is off its segment, so
                    // that wall is ignored.
                    if (JtXYZ.IsInLine(projectPoint, lineTest, false))
                    {
                        if (projectPoint.DistanceTo(point) < nearestDistance)
                        {
                            nearestDistance = projectPoint.DistanceTo(point);
                            wall = item;
                        }
                        else
                        { continue; }
                    }
                    else { continue; }
                }
            }
            //如果不是向上面去找父墙  
            else
            {
                foreach (var item in walls)
                {
                    var lineTest = item.GetCurve().GetLine();
                    var dirTest = JtXYZ.GetNormal(lineTest.Direction);
                    // The reversed direction is tested too, because a wall line may be drawn
                    // either way.
                    var reversedDir = JtXYZ.GetNormal(dirTest.Negate());

                    // A wall within 0.001 of the facing direction, in either sense, runs alongside
                    // the fixture rather than behind it, so it is skipped.
                    if (JtXYZ.IsEqual(direction, dirTest, 0.001) || JtXYZ.IsEqual(direction, reversedDir, 0.001))
                    { continue; }
                    // Here the fixture point keeps its own Z, so any vertical offset to the wall
                    // line is part of the distance. Line.Distance measures to the bounded line, so
                    // the nearest remaining wall wins even when the fixture lies past the wall's
                    // end.
                    if (lineTest.Distance(point) < distance)
                    {
                        distance = lineTest.Distance(point);
                        wall = item;
                    }
                    else
                    {
                        continue;
                    }
                }
            }
            // Null when no wall qualifies, for example when the room has no boundary walls or only
            // walls parallel to the facing direction. The caller then leaves the fixture without a
            // back wall.
            return wall;
        }

        private Dictionary<Pipe, Pipe> pipeAndPipe = new Dictionary<Pipe, Pipe>();
        /// <summary>
        /// 相对于楼层没有包含房间墙的情况
        /// </summary>
        /// <param name="pipe"></param>
        /// <param name="room"></param>
        /// <param name="level"></param>
        /// <param name="catchMessage"></param>
        /// <returns></returns>
        public Dictionary<Wall, Curve> RemoveWallsBehindTubeWellAndCurves(Architecture.Room room, Pipe pipe, Level level, out StringBuilder catchMessage)
        {
            // Returns the room's wall-to-boundary-curve pairs for walls that may carry pipes.
            // There are three outcomes: a filled dictionary; null when the kept walls match no
            // boundary pair; or an empty dictionary plus a message when zero or ten and more walls
            // remain.
            catchMessage = new StringBuilder();
            Dictionary<Wall, Curve> wallAndCurves = new Dictionary<Wall, Curve>();

            double levelElevation = level.Elevation;

            var roomCurves = JtElementId.MergeCollection(JtRoom.GetCurve(room));


            // The pipe's start point (end 0) alone stands for the pipe's location.
            XYZ pipePoint = pipe.GetCurve().GetEndPoint(0);

            // Boundary curves and the pipe point both go to the level elevation, so the
            // inside-polygon test below works in plan.
            WaterLine.SetCurvesZ(roomCurves, levelElevation);
            pipePoint = JtXYZ.UniteZ(pipePoint, levelElevation);


            List<Wall> walls = new List<Wall>();

            // A pipe outside the room stands behind the walls nearest to it, so those two walls
            // are removed from the candidates.
            if (!JtXYZ.IsInPolygon(pipePoint, roomCurves, false))
            {
                #region 如果不在房间中就另外创建想对来说父墙 
                var roomWalls = JtElementId.MergeCollection(JtRoom.GetBoundsIsWall(room, YjBaseCommand.Doc));


                Wall firstWall = WallToRelyOnToPipe(pipe, roomWalls, out StringBuilder xxcatchMessage); ;

                if (xxcatchMessage.Length > 0)
                {
                    catchMessage.AddLine(xxcatchMessage);
                }

                // The second call excludes the first wall and so yields the next nearest wall. The
                // message from this call is not copied into catchMessage.
                Wall secondWall = WallToRelyOnToPipe(pipe, roomWalls, out StringBuilder xxcatchssMessage, new List<Wall>() { firstWall }); ;


                foreach (var item in roomWalls)
                {
                    // Walls are compared by Id, so the same wall obtained as a separate object
                    // still matches.
                    if (item.Id == firstWall.Id || item.Id == secondWall.Id)
                    {
                        continue;
                    }
                    walls.Add(item);

                }
                #endregion
            }
            else
            {

                #region 如果在房间内，就使用房间包含的墙
                // When the pipe is inside the room, every boundary wall stays a candidate.
                walls = JtElementId.MergeCollection(JtRoom.GetBoundsIsWall(room, YjBaseCommand.Doc));
                #endregion
            }

            // Ten or more walls are taken as too many broken wall segments and are reported
            // instead of processed.
            if (walls != null && walls.Count > 0 && walls.Count<10)
            {
                // GetWallAndCurve yields groups of wall-to-curve pairs. A pair is kept only if its
                // wall is among the candidate walls.
                var list = room.GetWallAndCurve(Doc);
                foreach (var item in list)
                {
                    foreach (var item2 in item)
                    {
                        var w = item2.Key;
                        bool isConrtain = false;
                        foreach (var item3 in walls)
                        {
                            if (item3.Id == w.Id)
                            {
                                isConrtain = true; break;

                            }
                        }
                        if (isConrtain)
                        {
                            // A wall that bounds the room in several places appears in several
                            // pairs. Only its first curve is kept, because a dictionary key cannot
                            // repeat.
                            if (!wallAndCurves.ContainsKey(item2.Key))
                            {
                                wallAndCurves.Add(item2.Key, item2.Value);
                            }
                            else
                                continue;
                        }
                        else
                        {
                            continue;
                        }

                    }
                }
                if (wallAndCurves != null && wallAndCurves.Count > 0)
                {
                    return wallAndCurves;
                }

                else
                {
                    // This null differs from the empty dictionary returned below: here the wall
                    // count was acceptable, but no boundary pair matched.
                    return null;
                }
            }
            else
            {
                JtString.AddLine(catchMessage, "没有找该房间的墙/该房间存在的断墙太多，请检查");
                return wallAndCurves;
            }




        }

        public List<Architecture.Room> publicRooms = null;

        public List<Wall> allWalls = null;

        public List<Curve> pipeCurves = new List<Curve>();

        public List<Pipe> pipes = new List<Pipe>();

        public Wall WallToRelyOnToPipe(Pipe pipe, List<Wall> walls, out StringBuilder errorMessgae, List<Wall> notAvailableWall = null)
        {
            // Finds the wall nearest the pipe's start point in plan and ignores any wall whose Id
            // is in notAvailableWall. The point and every wall line are set to Z = 0, so
            // elevations never affect the distance.
            errorMessgae = new StringBuilder();
            Wall wall = null;
            XYZ pipePoint = pipe.GetCurve().GetLine().GetEndPoint(0);
            pipePoint = JtXYZ.UniteZ(pipePoint, 0);
            double distance = double.MaxValue;

            foreach (var item in walls)
            {
                bool isContainBreakBonding = false;
                if (notAvailableWall != null && notAvailableWall.Count > 0)
                {
                    foreach (var item1 in notAvailableWall)
                    {
                        if (item1.Id == item.Id)
                        {
                            isContainBreakBonding = true;
                            break;
                        }
                    }
                }
                if (!isContainBreakBonding)
                {
                    var line = item.GetCurve().GetLine();
                    line = JtLine.UniteZ(line, 0);
                    var projectPoint = JtXYZ.GetProject(pipePoint, line);
                    // The first pass counts only walls whose perpendicular foot lies on the wall
                    // segment. A wall whose line passes close to the pipe but whose segment ends
                    // short of it is not chosen.
                    if (JtXYZ.IsInLine(projectPoint, line, false))
                    {
                        if (pipePoint.DistanceTo(projectPoint) < distance)
                        {
                            distance = pipePoint.DistanceTo(projectPoint);
                            wall = item;

                        }
                        else { continue; }
                    }
                    else
                    { continue; }
                }
                else
                {
                    continue;
                }
            }
            // If no segment lies beside the pipe, a second pass repeats the search without the
            // on-segment test. The distance is still at its maximum, so a wall is returned
            // whenever any candidate remains. Example: for a pipe at (0,0) and walls at x=2 and
            // x=5, both spanning y from 3 to 6, each projects off its segment; the second pass
            // picks the x=2 wall at distance 2.
            if (wall == null || wall.Id == null)
            {
                foreach (var item in walls)
                {
                    bool isContainBreakBonding = false;
                    if (notAvailableWall != null && notAvailableWall.Count > 0)
                    {
                        foreach (var item1 in notAvailableWall)
                        {
                            if (item1.Id == item.Id)
                            {
                                isContainBreakBonding = true;
                                break;
                            }
                        }
                    }
                    if (!isContainBreakBonding)
                    {
                        var line = item.GetCurve().GetLine();
                        line = JtLine.UniteZ(line, 0);
                        var projectPoint = JtXYZ.GetProject(pipePoint, line);
                        if (pipePoint.DistanceTo(projectPoint) < distance)
                        {
                            distance = pipePoint.DistanceTo(projectPoint);
                            wall = item;

                        }
                        else { continue; }
                    }
                    else
                    {
                        continue;
                    }
                }
            }
            // Null only when walls is empty or every wall is excluded.
            return wall;

        }

        /// <summary>
        /// 在相对应的墙上找到家欲管线的家具，返回值为WallAndCurveClass类集合
        /// </summary>
        /// <param name="pipe">管线</param>
        /// <param name="room">家具所在的房间</param>
        /// <param name="oneSideList">墙体和方向的对应，安装方向</param>
        /// <param name="level">标高</param>
        /// <param name="anotherSideList">墙体与方向，非安装方向</param>
        /// <param name="reverse">返回值，非安装方向墙体及其洁具类集合</param>
        /// <param name="notUsedInstance">返回值，所有墙体中都不存在的洁具</param>
        /// <param name="catchMessage">报错信息</param>
        /// <param name="userMessage">提醒信息</param>
        /// <returns></returns>
        public List<WallAndCurveClass> WallsCorrespondingToFamilies(Pipe pipe, Architecture.Room room,
            Dictionary<List<Wall>, Curve> oneSideList, Level level,Dictionary<List<Wall>, Curve> anotherSideList,
            ref List<WallAndCurveClass> reverse, ref List<FamilyInstance> notUsedInstance,
            out StringBuilder catchMessage, out StringBuilder userMessage)
        {

            catchMessage = new StringBuilder();

            userMessage = new StringBuilder();

            List<WallAndCurveClass> wallAndCurveClasses = new List<WallAndCurveClass>();
            // Plan view found by name through the room helper. It is passed, with 2000 mm
            // converted to feet, to the query that gathers the room's elements.
            ViewPlan viewPlan = room.GetViewPlan(YjBaseCommand.Doc, null, "给排水建模");
            var elementList = TestClass1.GetRoomElems(room, YjBaseCommand.Doc, viewPlan, JtUnitConversion.MmToFoot(2000), 0);
            List<FamilyInstance> familyInstancesNotInOneSideList = new List<FamilyInstance>();
            foreach (var item in elementList)
            {
                // Keeps family instances on the given level whose family name contains one of the
                // listed fixture keywords. Every other element is skipped.
                if (item is FamilyInstance)
                {
                    var item1 = item as FamilyInstance;

                    if (item1.LevelId != null)
                    {

                        if (item1.LevelId == level.Id)
                        {
                            string Category = item1.GetParameter("族").AsValueString();
                            if (Category.Contains("地漏") || Category.Contains("立式清扫口") || Category.Contains("便器")
                                || Category.Contains("面器") || Category.Contains("脸盆")|| Category.Contains("浴盆")|| Category.Contains("水槽"))
                            {
                                familyInstancesNotInOneSideList.Add(item1);
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
                else
                {
                    continue;
                }
            }
            Dictionary<FamilyInstance, Wall> familyInstanceAndParentWall = new Dictionary<FamilyInstance, Wall>();

            //先找每个洁具的傍墙族在哪
            foreach (var item in familyInstancesNotInOneSideList)
            {
                // Each fixture is mapped to its back wall. A fixture with no back wall is left out
                // of the map, so it joins no group and is returned as unused.
                Wall rely = WallToRelyOn(room, item, out StringBuilder wallErrorMessage);
                
               

                if (wallErrorMessage.Length > 0)
                {
                    // Back-wall search messages are gathered here, so the caller reads them in one
                    // place.
                    JtString.AddLine(catchMessage, wallErrorMessage.ToString());
                }
                if (rely != null)
                {
                    familyInstanceAndParentWall.Add(item, rely);
                }
            }

            // Collects every fixture placed in any group on either side. A fixture that matches
            // several walls appears once per match.
            List<FamilyInstance> walljijuFig = new List<FamilyInstance>();

            foreach (var item in oneSideList)
            {
                // Each one-side entry is represented by the first wall of its list; the other
                // walls in that list are not tested.
                var wallLIne = item.Key.First().GetCurve().GetLine();
                List<FamilyInstance> dic = new List<FamilyInstance>();
                foreach (var item2 in familyInstanceAndParentWall)
                {
                    var parentWallLine = item2.Value.GetCurve().GetLine();
                    // A fixture joins this wall when its back wall is parallel to it and the
                    // fixture lies within 600 mm of the wall line. Example: a fixture 400 mm in
                    // front of a parallel wall joins, while one 800 mm away does not.
                    if (JtLine.IsParallel(wallLIne, parentWallLine))
                    {
                        var point = item2.Key.GetPoint();
                        // The fixture point takes the wall line's height, so the 600 mm test is a
                        // plan distance.
                        point = point.UniteZ(wallLIne.GetEvaluate().Z);
                        var projectPoint = JtXYZ.GetProject(point, wallLIne);
                        if (projectPoint.DistanceTo(point) < JtUnitConversion.MmToFoot(600))
                        {

                            dic.Add(item2.Key);
                            walljijuFig.Add(item2.Key);
                        }

                        else { continue; }
                    }
                    else { continue; }
                }
                // A group is added for every one-side entry, even when no fixture joined. Its line
                // comes from the entry's curve, not from the wall.
                WallAndCurveClass wallAndCurveClass = new WallAndCurveClass();
                wallAndCurveClass.wall = item.Key.First();
                wallAndCurveClass.line = item.Value.GetLine();
                wallAndCurveClass.familyInstanceList = dic;
                wallAndCurveClasses.Add(wallAndCurveClass);
            }

            foreach (var item in anotherSideList)
            {
                List<FamilyInstance> dic = new List<FamilyInstance>();
                foreach (var item11 in familyInstanceAndParentWall)
                {
                    // On the other side, a fixture whose back wall is this very wall (by Id) joins
                    // directly, with no distance limit. Any other fixture must pass the same
                    // parallel and 600 mm test used above.
                    if (item11.Value.Id == item.Key.First().Id)
                    {
                        dic.Add(item11.Key);
                        walljijuFig.Add(item11.Key);
                    }
                    else
                    {
                        var wallLIne = item11.Value.GetCurve().GetLine();
                        var parentWallLine = item.Key.First().GetCurve().GetLine();
                        var point = item11.Key.GetPoint();
                        point = point.UniteZ(parentWallLine.GetEvaluate().Z);
                        var projectPoint = JtXYZ.GetProject(point, parentWallLine);
                        if (JtLine.IsParallel(wallLIne, parentWallLine) && point.DistanceTo(projectPoint) < JtUnitConversion.MmToFoot(600))
                        {
                            dic.Add(item11.Key);
                            walljijuFig.Add(item11.Key);
                        }

                    }
                }

                WallAndCurveClass wallAndCurveClass = new WallAndCurveClass();
                wallAndCurveClass.wall = item.Key.First();
                wallAndCurveClass.line = item.Value.GetLine();
                wallAndCurveClass.familyInstanceList = dic;
                // Other-side groups go into the caller's reverse list, not the return value.
                // Entries already in that list are kept.
                reverse.Add(wallAndCurveClass);
            }
            // notUsedInstance is replaced by a fresh list of matching fixtures that joined no
            // group, including those for which no back wall was found.
            notUsedInstance = new List<FamilyInstance>();

            foreach (var item in familyInstancesNotInOneSideList)
            {
                bool isContain = false;
                foreach (var item1 in walljijuFig)
                {
                    if (item.Id == item1.Id)
                    {
                        isContain = true;


                    }
                    else
                    {
                        continue;
                    }
                }
                if (!isContain)
                {
                    notUsedInstance.Add(item);
                }
            }
            // Only the one-side groups are returned.
            return wallAndCurveClasses;
        }


    }



    /// <summary>
    /// One wall, the curve taken from the caller's side list, and the fixtures grouped against that
    /// wall.
    /// </summary>
    public class WallAndCurveClass
    {
        public Wall wall { get; set; }
        public Line line { get; set; }
        public List<FamilyInstance> familyInstanceList { get; set; }
    }
}
