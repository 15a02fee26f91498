/*
 * Works out where fire-hydrant riser pipes sit and lays out the horizontal routes that connect
 * them along chosen walls. EntiretyRoutZMethod is the entry point for routing. It splits the
 * risers into two groups when needed and hands each wall pair to EntiretyRout. EntiretyRout picks
 * one riser per wall, routes it with MonAndPipeRou, and then joins the remaining risers through
 * EntiretyRoutPipes. Results build up in the shared class fields allLines, alldLines and
 * allDPipes, so repeated calls add to them rather than replace them. The other methods are lookups
 * that map pipes to units, levels, rooms and entry points.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.conf;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.model;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.utils;
using ObnoRex.ResidentialWaterMonomer.Residential.SewageManhole.utils;
using ObnoRex.ResidentialWaterMonomer.WaterVerticalPipe2016;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.FunctionalModule.Transaction;
using ObnoRex.RevitCommon.Utility.Entity;
using ObnoRex.RevitCommon.Utility.Others;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    public partial class WaterBasemenFireHydrantCmd : YjBaseCommand
    {
        /// <summary>
        ///  获取单元左右两线
        /// </summary>
        /// <param name="publicRooms"></param>
        /// <param name="getPipes"></param>
        /// <returns></returns>
        public Dictionary<string, List<Pipe>> GetUnitPipes(List<Room> publicRooms, List<Pipe> getPipes)
        {
            // Maps each unit key to the pipes found inside that unit's room boundary. A pipe that
            // falls inside more than one unit's polygon is listed under each of them.
            Dictionary<string, List<Pipe>> returnDic = new Dictionary<string, List<Pipe>>();
            //根据单元号将所有房间分类
            Dictionary<string, List<Room>> unitDic = FireHydrantUtil.GetUnitRooms(publicRooms);
            //获取单元所有房间的边界线
            Dictionary<string, List<Curve>> unitCurveDic = new Dictionary<string, List<Curve>>();
            foreach (var roomPair in unitDic)
            {
                // Boundary curves from every room of the unit go into one list, and that list is
                // used as a single polygon in the test below.
                List<Curve> cs = new List<Curve>();
                foreach (Room room in roomPair.Value)
                {
                    cs.AddRange(JtElementId.MergeCollection(room.GetCurve()));
                }
                unitCurveDic.Add(roomPair.Key, cs);
            }
            //获取单元所有立管
            foreach (var pair in unitCurveDic)
            {
                List<Pipe> pipeSs = new List<Pipe>();
                foreach (Pipe pipe in getPipes)
                {
                    // Each pipe's start point gets the Z of the unit's first boundary curve, so
                    // the in-polygon test compares the pipe with the boundary at one height. A
                    // unit with no boundary curves would make First() throw here.
                    XYZ pipeEndPoint = pipe.GetCurve().GetEndPoint(0).UniteZ(pair.Value.First().GetEvaluate().Z);
                    if (pipeEndPoint.IsInPolygon(pair.Value,false))
                    {
                        pipeSs.Add(pipe);
                    }
                }
                // A unit with no pipes inside it still gets an entry, holding an empty list.
                returnDic.Add(pair.Key, pipeSs);
            }
            return returnDic;
        }
        /// <summary>
        /// 获取管道Z轴最小的那个链接
        /// </summary>
        /// <param name="pipe"></param>
        /// <returns></returns>
        public Connector GetZMinCon(Pipe pipe)
        {
            // Returns null when the pipe has no connectors. Because the test is a strict
            // less-than, the first connector found wins when two share the lowest Z.
            Connector returnCon = null;
            double minZ = double.MaxValue;
            foreach (Connector con in pipe.ConnectorManager.Connectors)
            {
                double z = con.Origin.Z;
                if (z < minZ)
                {
                    minZ = z;
                    returnCon = con;
                }
            }
            return returnCon;
        }
        /// <summary>
        /// 获取管道在那一层
        /// </summary>
        /// <param name="getAllLvels"></param>
        /// <param name="Z"></param>
        /// <returns></returns>
        public Level GetPipeLevel(List<Level> getAllLvels, double Z)
        {
            // Returns the first level, in list order, whose elevation lies within 0.1 ft of Z.
            Level _level = null;
            foreach (Level l in getAllLvels)
            {
                // Elevations are compared within 0.1 internal units (feet), so a level at -3.0
                // matches Z = -3.05 but not Z = 3.05.
                if (Math.Abs(l.Elevation - Z) < 0.1)
                {
                    _level = l;
                    break;
                }
            }
            // If no level matches directly, the fallback looks for a level whose top level sits at
            // Z. It then returns that lower level, not the top one. For example, Z = 10.0 with
            // levels at 0 and 10 would already have matched 10 in the first pass; the fallback
            // only applies when Z equals a top level's elevation but no listed level's own
            // elevation. Null is returned if neither pass matches.
            if (_level == null)
            {
                foreach (Level l in getAllLvels)
                {
                    Level tLevel = l.GetTopLevel(Doc);
                    if (Math.Abs(tLevel.Elevation - Z) < 0.1)
                    {
                        _level = l;
                        break;
                    }
                }
            }
            return _level;
        }
        /// <summary>
        /// 获取那个对立管路有
        /// </summary>
        /// <param name="astirsLines1"></param>
        /// <param name="astirsLines2"></param>
        /// <returns></returns>
        public List<Line> GetLines(List<AstirsLine> astirsLines1, List<AstirsLine> astirsLines2)
        {
            // Chooses whichever of the two rebuilt line sets has fewer lines. For example, 3 lines
            // against 5 returns lines1.
            List<Line> returnLines = new List<Line>();
            List<Line> lines1 = FireHydrantUtil.GetNewLines(astirsLines1);
            List<Line> lines2 = FireHydrantUtil.GetNewLines2(astirsLines2);
            int lineCount1 = lines1.Count;
            int lineCount2 = lines2.Count;

            if (lineCount1 > lineCount2)
            {
                returnLines = lines2;
            }
            else if (lineCount1 < lineCount2)
            {
                returnLines = lines1;
            }
            else
            {
                // When the counts are equal, the set with the smaller total length is returned.
                // With 4 lines each and totals of 10 and 12 ft, lines1 is returned; when the
                // totals are equal, lines1 is also returned.
                double length1 = 0;
                foreach (var line in lines1)
                {
                    length1 += line.Length;
                }
                double length2 = 0;
                foreach (var line in lines2)
                {
                    length2 += line.Length;
                }
                if (length1 > length2)
                {
                    returnLines = lines2;
                }
                else
                {
                    returnLines = lines1;
                }
            }
            return returnLines;
        }
        /// <summary>
        /// 整体管路
        /// </summary>
        /// <param name="wall1"></param>
        /// <param name="wall2"></param>
        /// <param name="wall3"></param>
        /// <param name="wall4"></param>
        public void EntiretyRoutZMethod(Wall wall1, Wall wall2, Wall wall3, Wall wall4)
        {
            // When isConHeightPipe is set, pipes whose system abbreviation contains "D"
            // (case-sensitive) are routed apart from the others.
            if (isConHeightPipe)
            {
                List<Pipe> tPipes = new List<Pipe>();
                List<Pipe> dPipes = new List<Pipe>();
                foreach (var pii in pipesf1)
                {
                    if (WaterPipe.GetMepSystemAbbreviate(pii, Doc).Contains("D"))
                    {
                        dPipes.Add(pii);
                    }
                    else
                    {
                        tPipes.Add(pii);
                    }
                }
                // Any shared wall between the first pair and the second pair is treated as one
                // vertical wall. For example, if wall1 and wall4 are the same wall, then wall =
                // wall1 and omWall = wall3.
                if (wall1.Id == wall3.Id || wall1.Id == wall4.Id || wall2.Id == wall3.Id || wall2.Id == wall4.Id)
                {
                    //两竖墙是一个墙
                    Wall wall = (wall1.Id == wall3.Id || wall1.Id == wall4.Id) ? wall1 : wall2;
                    Wall omWall = null;
                    // The wall of the second pair that is not the shared wall is taken as the
                    // other wall.
                    if (wall.Id == wall3.Id)
                    {
                        omWall = wall4;
                    }
                    else
                    {
                        omWall = wall3;
                    }
                    // HightLowRous gives the drainage (dPipes) lines first, so tLines holds the
                    // drainage lines and dLines the other ones.
                    HightLowRous(wall, omWall, routClass, tPipes,dPipes, out List<Line> tLines, out List<Line> dLines,out List<Pipe> dP);
                    allLines.AddRange(dLines);
                    allLines.AddRange(tLines);
                    alldLines.AddRange(tLines);
                    allDPipes.AddRange(dP);
                }
                else  //两竖墙不是一个墙
                {
                    // The non-D pipes are routed first, along wall3/wall4 with gMEPSystemType.
                    // Their lines are then passed in as pipeLines when the D pipes are routed
                    // along wall1/wall2 with mEPSystemType.
                    List<Pipe> pii1 = new List<Pipe>();
                    EntiretyRout(wall3, wall4, tPipes, out pii1,null, gMEPSystemType);
                    
                    List<Line> lines1 = new List<Line>();
                    foreach(var p1 in pii1)
                    {
                        lines1.Add(p1.GetCurve().GetLine());
                    }
                    List<Pipe> pii = new List<Pipe>();
                    EntiretyRout(wall1, wall2,dPipes, out pii, lines1, mEPSystemType);
                    
                    pii.ForEach(x => alldLines.Add(x.GetCurve().GetLine()));
                    allLines.AddRange(lines1);
                    // Appends everything currently in alldLines, including lines that earlier
                    // calls placed there.
                    allLines.AddRange(alldLines);
                }
            }
            else
            {
                // Without the height split, all of pipesf1 is routed along wall1/wall2 using
                // mEPSystemType.
                List<Pipe> pii1 = new List<Pipe>();
                EntiretyRout(wall1, wall2, pipesf1,out pii1,null, mEPSystemType);
                pii1.ForEach(x => alldLines.Add(x.GetCurve().GetLine()));
                allDPipes.AddRange(pii1);
                allLines.AddRange(alldLines);
            }
        }

        /// <summary>
        /// 整体路线走法
        /// </summary>
        /// <param name="wall1"></param>
        /// <param name="wall2"></param>
        /// <param name="pipesf1"></param>
        /// <param name="toHavePipes"></param>
        /// <param name="pipeLines"></param>
        public void EntiretyRout(Wall wall1, Wall wall2, List<Pipe> pipesf1, out List<Pipe> toHavePipes, List<Line> pipeLines, MEPSystemType mEPSystemType)
        {
            // The wall level Z from routClass is given to GetPipeAndPoint to choose the riser and
            // start point for each wall.
            double li = routClass.wallLevelz;
            Pipe pipe1;
            XYZ point1;
            GetPipeAndPoint(wall1, pipesf1, li, out pipe1, out point1);
            Pipe pipe2;
            XYZ point2;
            GetPipeAndPoint(wall2, pipesf1, li, out pipe2, out point2);
            //2.墙竖管
            List<Pipe> remainPipes = new List<Pipe>();
            // The two wall risers are left out of remainPipes because MonAndPipeRou routes them.
            // If both walls chose the same pipe, it is skipped only once, since both Id checks
            // match the same pipe.
            foreach (Pipe pipe in pipesf1)
            {
                if (pipe.Id == pipe1.Id || pipe.Id == pipe2.Id)
                {
                    continue;
                }
                remainPipes.Add(pipe);
            }
            List<Line> lines1;
            List<Pipe> createPipes1;
            List<Line> lines2;
            List<Pipe> createPipes2;
            // Each wall riser gets its own lines and created pipes. pipeLines carries any lines
            // routed earlier, and is null on the first pass.
            MonAndPipeRou(point1, pipe1, wall1, out lines1, out createPipes1, pipeLines, mEPSystemType);
            MonAndPipeRou(point2, pipe2, wall2, out lines2, out createPipes2, pipeLines,mEPSystemType);
            //已经填入的管道
            EntiretyRoutPipes(lines1, lines2, createPipes1, createPipes2, out toHavePipes, remainPipes, pipeLines, mEPSystemType);
        }
        /// <summary>
        ///  整体管路
        /// </summary>
        /// <param name="lines1"></param>
        /// <param name="lines2"></param>
        /// <param name="createPipes1"></param>
        /// <param name="createPipes2"></param>
        public void EntiretyRoutPipes(List<Line> lines1, List<Line> lines2, List<Pipe> createPipes1, List<Pipe> createPipes2, out List<Pipe> toHavePipes, List<Pipe> getRemainPipes ,List<Line> pipeLines,MEPSystemType mEPSystemType)
        {
            // lineLists holds the two wall routes in order (wall1 first, then wall2) for the
            // connection steps that follow.
            List<List<Line>> lineLists = new List<List<Line>>();
            lineLists.Add(lines1); lineLists.Add(lines2);
            //获取最近的两个点 
            List<XYZ> getPoints = new List<XYZ>();
            //已经填入的管道
            toHavePipes = new List<Pipe>();
            // toHavePipes begins with the pipes created for the two wall risers, and the routing
            // calls below extend it by ref.
            toHavePipes.AddRange(createPipes1);
            toHavePipes.AddRange(createPipes2);
            List<Line> conLines = new List<Line>();
            // conLines is built from both wall routes through GetToHaveLines before any remaining
            // riser is joined.
            GetToHaveLines(lines1, ref conLines);
            GetToHaveLines(lines2, ref conLines);
            List<Line> ativeLines = new List<Line>();
            ativeLines.AddRange(lines1); ativeLines.AddRange(lines2);
            // Must run before NoUsedLinesCon, because getPoints starts empty and only this call
            // can fill it by ref. NoUsedLinesCon then reads those points and the updated
            // lineLists.
            PipeAndPipeRout(getRemainPipes, ref toHavePipes, ref conLines, routClass, ref getPoints, ref lineLists, ativeLines, mEPSystemType, false);
            NoUsedLinesCon(getPoints, lineLists, ref conLines, ref toHavePipes, routClass, pipeLines, mEPSystemType);
        }
        /// <summary>
        /// 获取每个主墙的room
        /// </summary>
        public void GetWallsRooms(ViewPlan wallViewPlan)
        {
            //1.可能找不到房间对应墙的(外墙或者管井，楼梯间这种空墙)关系,用方向查询外部房间
            foreach (ElementId wallId in chooseWalls)
            {
                // wallRooms groups wall ids under the room each wall resolves to. A wall id that
                // appears twice in chooseWalls is added twice.
                Room _room = GetWallRoom(wallViewPlan, Doc.GetElement(wallId) as Wall);
                if (wallRooms.ContainsKey(_room.Id))
                {
                    wallRooms[_room.Id].Add(wallId);
                }
                else
                {
                    List<ElementId> tem = new List<ElementId>();
                    tem.Add(wallId);
                    wallRooms.Add(_room.Id, tem);
                }
            }
        }
        /// <summary>
        /// 根据点找到对应的管道
        /// </summary>
        /// <param name="pipes"></param>
        /// <param name="basePoint"></param>
        /// <returns></returns>
        public Pipe GetPipeByPoint(List<Pipe> pipes, XYZ basePoint)
        {
            // Returns null for an empty list.
            Pipe nearPipe = null;
            double dis = double.MaxValue;
            foreach (Pipe pipe in pipes)
            {
                // The start point is moved to basePoint's Z, so the distance measured is the
                // horizontal offset only. The first pipe wins on ties.
                XYZ point = pipe.GetCurve().GetEndPoint(0).UniteZ(basePoint.Z);
                double st = point.DistanceTo(basePoint);
                if (st < dis)
                {
                    dis = st;
                    nearPipe = pipe;
                }
            }
            return nearPipe;
        }
        /// <summary>
        /// 获取进入的点
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public XYZ GetEnterPoint(Line line, XYZ wallStPoint, XYZ basePoint)
        {
            // Two candidates are built, each 230 mm (about 0.755 ft) in from an end of the run:
            // one forward from the wall start point along the line, and one back from the line's
            // end. For a 10 ft line along X that starts at the origin, the candidates sit at x ≈
            // 0.755 and x ≈ 9.245. The one nearer basePoint is returned.
            List<XYZ> allPoint = new List<XYZ>();
            XYZ endPoint = line.GetEndPoint(1);
            XYZ exPoint = wallStPoint.GetExtendPoint(line.Direction, 230.MmToFoot());
            XYZ exPoint1 = endPoint.GetExtendPoint(line.Direction.Negate(), 230.MmToFoot());
            allPoint.Add(exPoint); allPoint.Add(exPoint1);
           XYZ nPoint = XYZHelp.GetNearPointByPoint(basePoint, allPoint);
            return nPoint;
        }
        /// <summary>
        /// 判断是否有水井
        /// </summary>
        /// <param name="viewPlan"></param>
        /// <param name="pipes"></param>
        /// <param name="tubeRoomsk"></param>
        /// <returns></returns>
        public bool IsHaveTubeWell(ViewPlan viewPlan, List<Pipe> pipes, out List<Room> tubeRoomsk)
        {
            // tubeRoomsk is always filled with every plumbing-well room in the view, even when the
            // method returns false.
            tubeRoomsk = JtFilter.GetElementsByClassAndCategory<SpatialElement>
                (Doc, BuiltInCategory.OST_Rooms, viewPlan.Id)
                .Cast<Room>().Where(x => x.IsPlumbingWell()).ToList();
            // True as soon as any pipe's start point lies inside any well room. Both loops stop at
            // the first hit.
            bool isPipeSewage = false;
            foreach (var pipe in pipes)
            {
                foreach (Room room in tubeRoomsk)
                {
                    if (room.IsPointInRoomZ(pipe.GetCurve().GetEndPoint(0)))
                    {
                        isPipeSewage = true;
                        break;
                    }
                }
                if (isPipeSewage)
                {
                    break;
                }
            }
            return isPipeSewage;
        }
    }
}
