/*
 * Builds a sewage pipe run in Revit from a chain of plan lines, and spreads riser pipes along
 * exterior walls. PointToPointLineProcessing first moves every line to the shared
 * zValueOfRiserEndPoint height. It then builds one pipe per line, with a cleanout at each extended
 * end and a drop with elbows at the last line. It can optionally elbow the source pipe onto the
 * first new pipe, and finally joins the line pipes with tees; every created element is collected
 * in allElem. ThePipeFindsTheCorrespondingWall lays each wall's pipes out in 300 mm slots along
 * the wall. Pipes that do not fit move to the nearest exterior wall not yet recorded in the
 * barrierWall field, which is shared state that grows across calls. Each creation step opens and
 * commits its own transaction, so earlier steps stay committed if a later one fails.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.frmModel;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.schemas;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.ui.frm;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.ExpansionModule.ExtraExpansion;
using ObnoRex.RevitCommon.FunctionalModule.FunctionAlgorithm.FuncOptimal;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.DGV;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Heat;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.Heat.WaterSelection;
using ObnoRex.RevitCommon.ProjectSchemas;
using ObnoRex.ResidentialWaterMonomer.Connections.cmd;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.Polygon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Model;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Updators;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Updators.SchemasUpdators;
using ObnoRex.RevitCommon.ProjectSchemas.ProductSource;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.BathRoom.SmartDevices.AddDevicesInRooms;
using Autodesk.Revit.DB.Structure;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Section.BasementPartial;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Section.BasementPartial.Entitys;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Section.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Section;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.Heat.GasWater;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.Pattern;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.Heat.CooperationWater;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.ItemEntity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.Heat.CenterWater;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.PlumbingFixtureCountCheck;

namespace ObnoRex.ResidentialWaterMonomer.OutOfMonomer.cmd
{
    public partial class WaterSewageTreatmentCmdTest : YjBaseCommand
    {
        /// <summary>
        /// 二点一线图
        /// </summary>
        /// <returns></returns>
        public bool PointToPointMethodToCreatePipe(
          List<XYZ> points,
          XYZ point,
          List<Curve> curves,
          Pipe pipe,
          List<Room> canWearRooms,
          out StringBuilder errorMessage,
          out StringBuilder userMessage)
        {
            // None of the parameters are read: both message builders come back empty and the
            // result is false for any input.
            errorMessage = new StringBuilder();
            userMessage = new StringBuilder();
            bool result = false;
            return result;
        }

        /// <summary>
        /// 二点一线图(平面)
        /// </summary>
        /// <param name="lineEntity">需要的线的实体</param>
        /// <param name="pipe">源管子</param>
        ///  <param name="isCreateed">是否创建管</param>
        ///  <param name="allElem">该方法生成的所有管件和管</param>
        /// <returns></returns>
        public bool PointToPointLineProcessing(LineEntity lineEntity, Pipe pipe, bool isCreateed, out List<Element> allElem, List<Line> lineGroups = null)
        {
            var result = false;
            allElem = new List<Element>();
            var isCheck = true;
            var startHeight = -(JtUnitConversion.MmToFoot(500));
            // An explicit non-empty lineGroups overrides the entity's lines; the chosen list must
            // hold at least one line, because Last() below throws on an empty list.
            if (lineGroups == null || lineGroups.Count == 0)
            {
                lineGroups = lineEntity.lines;
            }

            //1、给线设置统一的z标高
            WaterLine.SetCurvesZ(lineGroups,
                zValueOfRiserEndPoint);
            bool isCreated = true;
            var level = YjBaseCommand.Doc.ActiveView.GenLevel;
            // Each line's pipe is held here; they are joined pairwise by tee fittings after all the
            // pipes are built.
            var list = new List<Pipe>(); //暂存 用于后续继续链接的
            // The new pipes take their pipe type and system type from the source pipe, so the
            // whole run matches it.
            var typeId = pipe.GetMEPCurveType(YjBaseCommand.Doc).Id;
            var sysId = pipe.GetMepSystemType(YjBaseCommand.Doc).Id;
            var tempPipes = new List<Pipe>();
            // The last line is found by geometric equality with a 0.01 tolerance, so any line
            // equal to it within that tolerance also takes the drop branch.
            var lastLine = lineGroups.Last();
            var i = 0;
            foreach (var line in lineGroups)
            {
                var startPoint = line.GetEndPoint(0);
                var endPoint = line.GetEndPoint(1);
                XYZ point2 = null;
                //如果这条线不是最后条线 就延长，因为我们初始设置的第一个线的时候是延长了的
                if (!line.IsEqual(lastLine, 0.01))
                {
                    // Example: a line from (0,0) to (1000 mm,0) along +X ends its pipe at (1200
                    // mm,0), overlapping 200 mm past the line's end.
                    point2 = endPoint + JtUnitConversion.MmToFoot(200) * line.GetLine().Direction;
                }
                else
                {
                    point2 = endPoint + JtUnitConversion.MmToFoot(400) * line.GetLine().Direction;//为了原始点连接的好链接 所以加了200+200
                }
                // Each line is built in its own transaction; if an exception escapes before
                // Commit, disposing the transaction rolls back only this line's elements.
                using (var trans = new Transaction(YjBaseCommand.Doc, "创建管件"))
                {
                    trans.Start();
                    if (!line.IsEqual(lastLine, 0.01))//如果不是最后一个线
                    {
                        //给线生成管
                        var pipe2 = Pipe.Create(YjBaseCommand.Doc, sysId, typeId, level.Id, startPoint, point2);
                        //暂存 为了链接
                        tempPipes.Add(pipe2);
                        list.Add(pipe2);
                        // Every line pipe is forced to a 100 mm diameter regardless of the source
                        // pipe's size.
                        WaterPipe.UpdateMepCurveDiameter(pipe2, 100d.ToFoot());
                        allElem.Add(pipe2);
                        // This block runs for the first non-last line only, because i is
                        // incremented only here. The start point's Z is moved to the room
                        // boundary's Z so that the polygon test is done in plan.
                        if (i == 0)
                        {
                            Room tempRoom = null;
                            foreach (var tempR in roomsByF1)
                            {
                                XYZ tempPoint1 = startPoint;
                                var tempCurve = tempR.GetCurve().MergeCollection();
                                tempPoint1 = tempPoint1.UniteZ(tempCurve.First().GetEvaluate().Z);

                                if (tempPoint1.IsInPolygon(tempCurve, false))
                                {
                                    tempRoom = tempR;
                                    break;
                                }
                            }
                            i++;
                        }

                        //生成清扫口
                        var symbol = WaterFamilySymbol.GetSymbolByCategory(YjBaseCommand.Doc, BuiltInCategory.OST_PipeAccessory, "普通清扫口");
                        // The cleanout sits at the extended end point, hosted on the level's top
                        // level, with offset 0 and a 50 mm radius that matches the 100 mm pipe.
                        var instance = WaterFamilyInstance.CreateInstance(YjBaseCommand.Doc, point2, symbol, level.GetTopLevel(YjBaseCommand.Doc), -1);
                        instance.GetParameter("偏移").Set(0);
                        instance.GetParameter("公称半径").Set(50d.ToFoot());
                        allElem.Add(instance);

                        //获取清扫口挑起口方向和线方向一样
                        var HandOrientation = instance.HandOrientation;
                        // The cleanout is connected as placed only when its hand orientation
                        // already matches the line direction within 0.001.
                        var isEquals = HandOrientation.IsEqual(line.GetLine().Direction, 0.001);

                        if (isEquals)
                        {
                            //链接
                            PipeWellRiserBranchCmd.PipeConToInstance(point2, pipe2, instance);
                        }
                        else
                        {
                            // The 200 mm line is built only to get a direction from the hand
                            // orientation. The angle between it and the line direction is turned
                            // into radians, and the instance is rotated about a vertical axis
                            // through point2 before connecting.
                            var HandOrientationLine = JtUnitConversion.MmToFoot(200) * HandOrientation + instance.GetPoint();
                            var tempLine = Line.CreateBound(instance.GetPoint(), HandOrientationLine);
                            var angle = JtXYZ.GetAngle(line.GetLine().Direction, tempLine.Direction, true);
                            ElementTransformUtils.RotateElement(YjBaseCommand.Doc, instance.Id, Line.CreateBound(point2, new XYZ(point2.X, point2.Y, point2.Z + 1)), JtUnitConversion.AngleToRadian(angle));
                            //链接
                            PipeWellRiserBranchCmd.PipeConToInstance(point2, pipe2, instance);
                        }
                    }
                    else //最后一个线
                    {
                        // Unlike the other lines, the last line's pipe stops exactly at the line's
                        // end and is not extended.
                        var pipe2 = Pipe.Create(YjBaseCommand.Doc, sysId, typeId, level.Id, startPoint, endPoint);
                        tempPipes.Add(pipe2);
                        list.Add(pipe2);
                        WaterPipe.UpdateMepCurveDiameter(pipe2, 100d.ToFoot());
                        allElem.Add(pipe2);
                        //创建管件 使得他变坡
                        var nextPoint = new XYZ(endPoint.X, endPoint.Y, -JtUnitConversion.MmToFoot(900));
                        // The drop goes to an absolute Z of -900 mm, not to an offset below
                        // endPoint, so its length depends on the height the lines were set to.
                        var pipe3 = Pipe.Create(YjBaseCommand.Doc, sysId, typeId, level.Id, endPoint, nextPoint);
                        tempPipes.Add(pipe3);
                        WaterPipe.UpdateMepCurveDiameter(pipe3, 100d.ToFoot());
                        allElem.Add(pipe3);

                        // The elbow joins the horizontal last pipe to the vertical drop; the
                        // connector outputs are discarded.
                        var fit1 = WaterPipe.CreateElbowInstance(YjBaseCommand.Doc, pipe2, pipe3, out _,
                            out _);
                        allElem.Add(fit1);

                        var direcation = Line.CreateBound(startPoint, endPoint).Direction;
                        // pointtem lies 150 mm back toward the line's start, at the bottom of the
                        // drop.
                        var pointtem = nextPoint - JtUnitConversion.MmToFoot(150) * direcation;
                        var pipe4 = Pipe.Create(YjBaseCommand.Doc, sysId, typeId, level.Id, nextPoint, pointtem);
                        // From pipe4 onward, pipes go only into allElem, so they play no part in
                        // the source elbow or in the tee joining below.
                        allElem.Add(pipe4);



                        var fit2 = WaterPipe.CreateElbowInstance(YjBaseCommand.Doc, pipe3, pipe4, out _,
                            out _);
                        allElem.Add(fit2);

                        var nextPoint2 = new XYZ(pointtem.X, pointtem.Y, -JtUnitConversion.MmToFoot(900));
                        var pipe5 = Pipe.Create(YjBaseCommand.Doc, sysId, typeId, level.Id, pointtem, nextPoint2);
                        allElem.Add(pipe5);
                        // pipe6 runs 600 mm forward along the last line's direction from
                        // nextPoint2.
                        var nextpoint6 = nextPoint2 + JtUnitConversion.MmToFoot(600) * direcation;
                        var pipe6 = Pipe.Create(YjBaseCommand.Doc, sysId, typeId, level.Id, nextPoint2, nextpoint6);
                        allElem.Add(pipe6);

                        var fit3 = WaterPipe.CreateElbowInstance(YjBaseCommand.Doc, pipe4, pipe5, out _,
                            out _);
                        allElem.Add(fit3);

                        var fit4 = WaterPipe.CreateElbowInstance(YjBaseCommand.Doc, pipe5, pipe6, out _,
                            out _);
                        allElem.Add(fit4);
                    }
                    trans.Commit();
                }
            }

            // When requested, the source pipe is elbowed onto the first line's pipe, which is the
            // first entry added to tempPipes.
            if (isCreateed)
            {
                using (var trans = new Transaction(YjBaseCommand.Doc, "创建管件"))
                {
                    trans.Start();
                    var fit5 = WaterPipe.CreateElbowInstance(YjBaseCommand.Doc, pipe, tempPipes.First(), out _,
                        out _);
                    allElem.Add(fit5);
                    trans.Commit();
                }
            }

            var isNext = true;
            //链接管子到管子
            foreach (var curPipe in list)
            {
                // The last pipe in the list is never treated as a main run; it can only be found
                // as a branch of another pipe.
                if (curPipe.Id == list.Last().Id)
                {
                    continue;
                }
                var line = curPipe.GetCurve().GetLine();
                Pipe originPipe = null;
                // Only the first pipe found whose start lies on this pipe's line is joined, so
                // each pipe gets at most one tee here.
                foreach (var pipe2 in list)
                {
                    var oPoint = pipe2.GetCurve().GetLine().GetEndPoint(0);
                    // Another pipe counts as a branch of this one when its start point lies on
                    // this pipe's line.
                    if (pipe2.Id != curPipe.Id && oPoint.IsInLine(line, false))
                    {
                        originPipe = pipe2;
                        break;
                    }
                }
                if (originPipe != null)
                {
                    using (var trans = new Transaction(YjBaseCommand.Doc, "dsva"))
                    {
                        trans.Start();
                        MEPCurve mEPCurveOutput = null;
                        var pcurve1 = curPipe as MEPCurve;
                        var pcurve2 = originPipe as MEPCurve;
                        // NewTeeFitting takes the current pipe by ref and fills mEPCurveOutput.
                        // Both the returned fitting and that output curve are recorded in allElem.
                        allElem.Add(MEPCurveLinkUtils.NewTeeFitting(YjBaseCommand.Doc, ref pcurve1, pcurve2,
                            ref mEPCurveOutput));
                        allElem.Add(mEPCurveOutput);
                        trans.Commit();
                    }
                }
                else
                {
                    continue;
                }
            }
            // The method returns true whenever it reaches this point; failures inside the Revit
            // calls surface as exceptions rather than as a false result.
            result = true;
            return result;
        }
        /// <summary>
        /// 找管子最后终点应该落在那个墙上(记忆的意思是如果找的墙已经有一根管子了 则过滤下一次不要找这根墙了 来解决一个房间有两根及以上立管的情况)
        /// </summary>
        /// <param name="wallAmdPipeList">上一步找的墙和管</param>
        /// <param name="exteriorWalls">所有外墙</param>
        /// <param name="errorMessgae"></param>
        /// <param name="userMessage"></param>
        /// <returns></returns>
        public static Dictionary<Wall, List<Pipe>> ThePipeFindsTheCorrespondingWall(Dictionary<Wall, List<Pipe>> wallAmdPipeList, List<Wall> exteriorWalls, out StringBuilder errorMessgae, out StringBuilder userMessage)
        {
            // The method is static, but it reads and extends the barrierWall field, so walls
            // filled in one call stay excluded from nearest-wall searches in later calls.
            errorMessgae = new StringBuilder();
            userMessage = new StringBuilder();
            var result = new Dictionary<Wall, List<Pipe>>();
            var isCorrectly = true;
            result.Clear();
            foreach (var item in wallAmdPipeList)
            {
                var wall = item.Key;
                var wallLine = wall.GetCurve().GetLine();
                var wallLength = wallLine.Length;
                // Values.Count is the number of wall entries in the whole dictionary, not the
                // pipes on this wall. A one-wall input is therefore copied straight to the result,
                // and with several walls every entry takes the length check.
                if (wallAmdPipeList.Values.Count == 0)
                {
                    errorMessgae.AddLine("该墙没有找到管子，请检查" + wall.Id?.ToString());
                    continue;
                }
                if (wallAmdPipeList.Values.Count == 1)
                {
                    result.Add(item.Key, item.Value);
                    continue;
                }
                if (wallAmdPipeList.Values.Count > 1)
                {
                    // The needed length is the sum of all pipe radii plus 300 mm after the last
                    // pipe. Example: three 100 mm pipes give 50+50+50+300 = 450 mm, so a 400 mm
                    // wall fails the check.
                    var allPipeLength = 0.0;
                    foreach (var pipe in item.Value)
                    {
                        var pipeR = pipe.GetParameter("直径").AsDouble() / 2;
                        if (pipe.Id != item.Value.Last().Id)
                        {
                            allPipeLength += pipeR;
                        }
                        else
                        {
                            allPipeLength = allPipeLength + pipeR + JtUnitConversion.MmToFoot(300);
                        }
                    }
                    //所有管件的直径小于墙的长度才有可能落在一直墙上 如果大于墙长 则说明一定有的管子落在不同的墙上
                    if (allPipeLength <= wallLength)
                    {
                        result.Add(item.Key, item.Value); //说明这些请下的管都落在一个墙上
                        continue;
                    }
                    else
                    {
                        var pipes = item.Value; //记录管的集合
                        // The first and last pipes' GetEvaluate points are moved to the wall's Z
                        // before projecting, so that the projection lands on the wall line.
                        var sP = item.Value.First().GetCurve().GetEvaluate(); //获取管集合的第一个管的起点
                        var eP = item.Value.Last().GetCurve().GetEvaluate();//获取管集合的最后一根管的起点做比较
                        sP = sP.UniteZ(wallLine.GetEvaluate().Z);//把z坐标和墙的z坐标向统一 坞则投影会扯淡
                        eP = eP.UniteZ(wallLine.GetEvaluate().Z);
                        var projectPointS = sP.GetProject(wallLine);
                        var projectPointE = eP.GetProject(wallLine);
                        // If the projections share X within IsEquals(…, 5), the pipes are sorted
                        // by Y; if they share Y, they are sorted by X. Otherwise the input order
                        // is kept.
                        if (projectPointS.X.IsEquals(projectPointE.X, 5))
                        {
                            //证明成一条垂直线了 垂直线 我们通过起点的y看谁大时间排上面的就是起点
                            pipes = item.Value.OrderBy(x => x.GetCurve().GetEvaluate().Y).ToList();
                        }
                        else if (projectPointS.Y.IsEquals(projectPointE.Y, 5))
                        {
                            //证明成一条水平线了 起点因该让x小的为起点
                            pipes = item.Value.OrderBy(x => x.GetCurve().GetEvaluate().X).ToList();
                        }
                        // The wall line is reversed when needed so that its start is the end with
                        // the smaller Y; slots are then measured from that end.
                        if (wallLine.GetEndPoint(0).Y > wallLine.GetEndPoint(1).Y)
                        {
                            //如果墙的提起点y坐标大于终点坐标说明这个墙的起点在下面 我们统一墙起点为y坐标小的
                            //统一反向
                            wallLine = Line.CreateBound(wallLine.GetEndPoint(1), wallLine.GetEndPoint(0));
                        }
                        //hinder的意思是能放的话起点坐标
                        var pointStart = wallLine.GetEndPoint(0);
                        //所有移动相加的距离
                        var allLenght = JtUnitConversion.MmToFoot(10);
                        // Slots start 10 mm from the wall start and are 300 mm long. Example: on a
                        // 700 mm wall, pipe 1 takes 10–310 and pipe 2 takes 310–610. Pipe 3's slot
                        // of 610–910 leaves the wall, so pipe 3 goes to recodeNextPipe.
                        var recodeNextPipe = new List<Pipe>();
                        var barrierWall2 = new List<Pipe>();
                        foreach (var pipe in pipes)
                        {
                            //计算是否能放的起点
                            var pointCen = wallLine.GetEndPoint(0) + allLenght * wallLine.Direction;
                            //下次遍历的距离再加300
                            allLenght += JtUnitConversion.MmToFoot(300);

                            // A pipe counts as fitting only when both ends of its slot lie on the
                            // wall line.
                            var endPointC = wallLine.GetEndPoint(0) + allLenght * wallLine.Direction;
                            pointStart = endPointC;
                            //假设这个endPoint也是放的下的 则判断是否落在墙的两点之间
                            if (pointCen.IsInLine(wallLine, false) && endPointC.IsInLine(wallLine, false))
                            {
                                //落在墙两点之间的管集合
                                barrierWall2.Add(pipe);
                            }
                            else
                            {
                                //无法落在墙上的管集合
                                recodeNextPipe.Add(pipe);
                            }
                        }
                        //如果落在墙上的管集合不为空
                        if (barrierWall2 != null && barrierWall2.Count > 0)
                        {
                            result.Add(wall, barrierWall2);
                        }
                        //用于过滤这次已经大量放过管子的墙
                        barrierWall.Add(wall);
                        // The wall was just added to barrierWall, so the search below cannot send
                        // an overflow pipe back onto it; any overflow makes the pass incomplete.
                        if (recodeNextPipe != null && recodeNextPipe.Count > 0)
                        {
                            isCorrectly = false;
                            foreach (var pipe in recodeNextPipe)
                            {
                                // The nearest exterior wall is searched from the pipe's
                                // GetEvaluate point, skipping every wall in barrierWall. A pipe
                                // with no wall found is only reported in errorMessgae and left out
                                // of the result.
                                var wall2 = TheNearestExteriorWallOfThePoint(pipe.GetCurve().GetEvaluate(), exteriorWalls, out var error, out var user,barrierWall);
                                if (wall2 == null)
                                {
                                    errorMessgae.AddLine("该立管找最近的墙时失败，请检查" + pipe.Id?.ToString());
                                    continue;
                                }
                                else if (result.TryGetValue(wall2, out var wallPipes))
                                {
                                    // A new list is built instead of appending, so the list stored
                                    // under that wall, which may be the caller's list, is not
                                    // changed.
                                    result[wall2] = new List<Pipe>(wallPipes) { pipe };
                                }
                                else
                                {
                                    result.Add(wall2,new List<Pipe> { pipe });
                                }
                            }
                        }
                    }
                }
            }
            //如果管全部落在墙上 则才会返回true 否则返回false 外面继续遍历
            if (isCorrectly)
            {
                // On a complete pass the caller's dictionary is cleared and refilled in place, and
                // that same instance is returned.
                wallAmdPipeList.Clear();
                foreach (var item in result)
                {
                    wallAmdPipeList.Add(item.Key, item.Value);
                }
                return wallAmdPipeList;
            }
            else
            {
                // On an incomplete pass the caller's dictionary is left unchanged and the new
                // mapping is returned for the caller to run through this method again.
                return result;
            }
        }
    }
}
