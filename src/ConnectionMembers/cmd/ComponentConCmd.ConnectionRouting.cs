/*
 * Routes new pipe runs between paired connectors in a Revit document as part of the
 * ComponentConCmd partial command class. For each pair, connectionRouting builds a short
 * three-pipe offset out of the Value connector and drops it to a shared height taken from the
 * first pipe passed in. It then intersects the outgoing direction with a guide line through the
 * Key connector to decide where the closing pipes and elbows go. Created pipes and fittings are
 * appended to the caller's allPipes and allElems lists, and problems are reported through two
 * StringBuilders. Two static helpers pick the nearest wall curve to a point and check whether a
 * pipe still resolves in the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Exceptions;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.TeShuRules;
using ObnoRex.RevitCommon.IO.Ini;
using ObnoRex.RevitCommon.IO.Ini.Structure;
using ObnoRex.RevitCommon.RebarPlacement;
using RelationFromRevit.commencement;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;

namespace ObnoRex.ResidentialWaterMonomer.ConnectionMembers.cmd
{
    public partial class ComponentConCmd : YjBaseCommand
    {
       /// <summary>
       /// Value holder pairing an angle and a spacing with a connector-to-connector map; the
       /// parameterless constructor leaves connANdConn null until it is set.
       /// </summary>
       public class AngleAndSpaceEntity
        {
            public AngleAndSpaceEntity()
            {
                
            }
            public AngleAndSpaceEntity(double angle, Dictionary<Connector, Connector> connANdConn, double space)
            {
                this.angle = angle;
                this.connANdConn = connANdConn;
                this.space = space;
            }

            public double angle { set; get; }

            public Dictionary<Connector, Connector> connANdConn { set; get; }

            public double space { set; get; }
        }

        private bool isFixGlobeValue = false;
        private int shu = 0;
        /// <summary>
        /// 预连接所有的管道
        /// </summary>
        public void connectionRouting(Dictionary<Connector, Connector> allConnandConns, PipeType pipeType, List<Pipe> pipes, ref List<Pipe> allPipes, ref List<Element> allElems, FamilyInstance trap,out StringBuilder errMessage, out StringBuilder userMessage)
        {
            // Both builders are created before any work, so callers always get non-null messages,
            // even when the pair dictionary is empty. Each Key/Value pair is routed independently:
            // the Value connector gets a three-pipe offset, and the Key connector is joined to its
            // free end. Lines in errMessage mark pairs that could not be routed, and userMessage
            // notes spots too short for an elbow.
            errMessage = new StringBuilder();
            userMessage = new StringBuilder();

            // The trap supplies only the level for new pipes; the working height comes from the
            // pipe list below, and pipes.First() throws if that list is empty.
            Level level = Doc.GetElement(trap.LevelId) as Level;
            var pipesCurve = pipes.First().GetCurve();

            // trapZ is the common elevation that every horizontal segment and intersection point
            // is flattened to.
            double trapZ = pipesCurve.GetEvaluate().Z;

            foreach (var componentConn in allConnandConns)
            {
                Connector newTrapConn = null;

                // targetLine holds directions from GetVertical on the Key connector's axis; start
                // and end lie 50 internal units (feet) either side of the Key origin, forming the
                // guide line that is later intersected with the outgoing run.
                var baseXyz = componentConn.Key.CoordinateSystem.BasisZ;
                var targetLine = baseXyz.GetVertical();
                XYZ start = componentConn.Key.Origin + 50 * targetLine.First();
                XYZ end = componentConn.Key.Origin + 50 * targetLine.Last();
                // When the two directions give points closer than 0.01 ft, the pair is skipped
                // with no message.
                if (start.DistanceTo(end) > 0.01)
                {
                    var judgeLine = Line.CreateBound(start, end);
                    start.UniteZ(trapZ);
                    end.UniteZ(trapZ);
                    //在监视器开始位置生成管道
                    var normalBaseXyz = componentConn.Value.CoordinateSystem.BasisZ;
                    var normal = normalBaseXyz.Negate();
                    var spaceConnSource = componentConn.Value.Origin;
                    // 80.0 / 304.8 converts 80 mm to feet, Revit's internal length unit, so the
                    // first stub runs 80 mm straight out of the Value connector along its own
                    // axis.
                    var spaceConn = spaceConnSource + 80.0 / 304.8 * normalBaseXyz;
                    var landPipe = Pipe.Create(Doc, pipeType.Id, level.Id, componentConn.Value, spaceConn);
                    allPipes.Add(landPipe);
                    //在新管道的另一端生成管道
                    Connector landPipeFirstConn = null;
                    // The free end of the stub is found by position; if no connector lies within
                    // 0.1 ft of spaceConn, landPipeFirstConn stays null and the next Pipe.Create
                    // receives null.
                    foreach (Connector conn in landPipe.ConnectorManager.Connectors)
                    {
                        if(conn.Origin.IsEqual(spaceConn, 0.1))
                        {
                            landPipeFirstConn = conn;
                            break;
                        }
                    }
                    // Same XY as the stub end but at trapZ, so the second pipe is a vertical drop
                    // or rise to the working height.
                    var landPipeSecondPoint = new XYZ(spaceConn.X, spaceConn.Y, trapZ);
                    Connector landPipeSecondConn = null;
                    var landPipeSecond = Pipe.Create(Doc, pipeType.Id, level.Id, landPipeFirstConn, landPipeSecondPoint);
                    allPipes.Add(landPipeSecond);
                    foreach (Connector conn in landPipeSecond.ConnectorManager.Connectors)
                    {
                        if (conn.Origin.IsEqual(landPipeSecondPoint, 0.001))
                        {
                            landPipeSecondConn = conn;
                            break;
                        }
                    }
                    //连接两根管道
                    var elbowFirstFi = MEPCurveLinkUtils.NewElbowFitting(Doc, landPipe, landPipeSecond,false);
                    allElems.Add(elbowFirstFi);
                   
                    // The third pipe turns back 80 mm against the Value connector's axis, giving
                    // the offset its hook shape; its free end becomes the connector the rest of
                    // the routing starts from.
                    var landPipeThirdPonit = landPipeSecondConn.Origin + 80.0 / 304.8 * normal;
                    Connector landPipeThirdConn = null;
                    var landPipeThird = Pipe.Create(Doc, pipeType.Id, level.Id,landPipeSecondConn,landPipeThirdPonit);
                    allPipes.Add(landPipeThird);
                    var elbowSecondFi = MEPCurveLinkUtils.NewElbowFitting(Doc, landPipeThird, landPipeSecond,false);
                    allElems.Add(elbowSecondFi);

                    foreach (Connector conn in landPipeThird.ConnectorManager.Connectors)
                    {
                        if (conn.Origin.IsAlmostEqualTo(landPipeThirdPonit))
                        {
                            newTrapConn = conn;
                            break;
                        }
                    }

                    // newTrapLine is a 50 ft ray from that end along its connector axis, flattened
                    // to trapZ so it can be intersected in plan with the guide line.
                    var newTrapXyz = newTrapConn.CoordinateSystem.BasisZ;
                    var newPoint = newTrapConn.Origin + 50 * newTrapXyz;
                    newPoint = new XYZ(newPoint.X,newPoint.Y,trapZ);
                    newTrapConn.Origin =  new XYZ(newTrapConn.Origin.X,newTrapConn.Origin.Y,trapZ);
                    var newTrapLine = Line.CreateBound(newTrapConn.Origin, newPoint);

                    // Non-parallel case: the outgoing ray crosses the guide line, and the crossing
                    // decides where the route turns toward the Key connector.
                    if (!newTrapLine.IsParallel(judgeLine))
                    {
                        var guessPoint = JtLine.GetIntersectionPoint(newTrapLine, judgeLine, 0.0, false);
                        Pipe firstPipe = null;
                        if (guessPoint != null)
                        {
                            guessPoint =new XYZ(guessPoint.X,guessPoint.Y,trapZ);
                       
                            Pipe secondPipe = null;
                            // A pipe to the crossing is built only when the crossing is more than
                            // 80 mm from the drop pipe's end; closer than that there is no room
                            // for an elbow, so only a user note is written and secondPipe stays
                            // null.
                            if (landPipeSecondConn.Origin.DistanceTo(guessPoint) > 80.0 / 304.8)
                            {
                                //新创建的管道
                                secondPipe = Pipe.Create(Doc, pipeType.Id, level.Id,newTrapConn, guessPoint);
                                firstPipe = secondPipe;
                            }
                            else
                            {
                                userMessage.AddLine(landPipeSecondConn.Owner.Id + "距离无法生成弯头，请检查");
                            }
                            Pipe lastPipe = null;
                            //监视器到交点的管道
                            if (componentConn.Key.Origin.DistanceTo(guessPoint) > 80.0 / 304.8)
                            {
                                lastPipe = Pipe.Create(Doc, pipeType.Id, level.Id, componentConn.Key, guessPoint);
                            }
                            else if (secondPipe != null)
                            {
                                XYZ componentPoint = componentConn.Key.Origin;
                                XYZ unitePoint = guessPoint;
                                // Too close for a direct pipe: the code reshapes secondPipe
                                // instead, but only when the Key origin and the crossing sit at
                                // the same height to five decimals; otherwise nothing is built
                                // here.
                                if (Math.Round(componentPoint.Z, 5) == Math.Round(unitePoint.Z, 5))
                                {
                                    // Nearly in line (Y magnitudes within 50 mm): when X differs,
                                    // secondPipe's crossing end is pulled to the Key's X. It is
                                    // then shifted toward the Key's pipe line and joined to that
                                    // pipe directly with ConnectToMEPCurve, so lastPipe stays null
                                    // and the elbow block below is skipped.
                                    if (Math.Abs(Math.Abs(componentPoint.Y)-Math.Abs(unitePoint.Y)) < JtUnitConversion.MmToFoot(50))
                                    {
                                        if (Math.Round(componentPoint.X, 5) != Math.Round(unitePoint.X, 5))//弯头
                                        {
                                            var projectComponentPoint = new XYZ(componentPoint.X, unitePoint.Y, componentPoint.Z);
                                            secondPipe.MovePipeCon(unitePoint, projectComponentPoint);
                                            Doc.Regenerate();
                                        }
                                        //获取监视器所在管道
                                        var pipeWithinTrap = componentConn.Key.Owner.GetCurve().GetLine();
                                        //获取该点在管道上的投影点
                                        var newtrapProject = unitePoint.GetProject(pipeWithinTrap);
                                        //如果该点不在管道上，则移动管道
                                        if (unitePoint.DistanceTo(newtrapProject) > 0.01)
                                        {
                                            //获取管道方向
                                            var direction = Line.CreateBound(unitePoint, newtrapProject);
                                            var dir = direction.Direction;
                                            var distoryLength = direction.Length;
                                            // Moves the whole pipe by the offset from the crossing
                                            // to its projection; for example, a crossing 0.2 ft
                                            // off the line moves secondPipe 0.2 ft toward it.
                                            ElementTransformUtils.MoveElement(Doc, secondPipe.Id, distoryLength * dir);
                                            Doc.Regenerate();
                                        }
                                        MEPCurveLinkUtils.ConnectToMEPCurve(Doc, componentConn.Key.Owner as Pipe, secondPipe,false);
                                    }
                                    else
                                    {
                                        var curPipe = componentConn.Key.Owner as Pipe;
                                        var pipeWithinTrap = secondPipe.GetCurve().GetLine();
                                        var pipeStart = pipeWithinTrap.GetEndPoint(0);
                                        var pipeEnd = pipeWithinTrap.GetEndPoint(1);
                                        var pipeDir = pipeWithinTrap.Direction;
                                        //方案3为优化图种第一段先行改为200后，单元面的偏移距离修改为80
                                        var innerOffsetPoints = pipeStart + JtUnitConversion.MmToFoot(200) * pipeDir;
                                        secondPipe.MovePipeCon(pipeEnd, innerOffsetPoints);
                                        Doc.Regenerate();
                                        componentPoint = secondPipe.GetCurve().GetEndPoint(1);
                                        unitePoint = curPipe.GetCurve().GetEndPoint(1);
                                        if (Math.Round(componentPoint.Z, 5) == Math.Round(unitePoint.Z, 5))
                                        {
                                            // If the Y values differ, the end is moved to the Key
                                            // pipe's X at its own Y, so the last leg can run along
                                            // one axis.
                                            if (Math.Round(componentPoint.Y, 5) != Math.Round(unitePoint.Y, 5))//弯头
                                            {
                                                var projectComponentPoint = new XYZ(unitePoint.X, componentPoint.Y, unitePoint.Z);
                                                secondPipe.MovePipeCon(componentPoint, projectComponentPoint);
                                                Doc.Regenerate();
                                                componentPoint = secondPipe.GetCurve().GetEndPoint(1);
                                            }

                                            var curve = curPipe.GetCurve();
                                            var curPipeDir = curve.GetLine();
                                            //获取该点在管道上的投影点
                                            var trapProject = componentPoint.GetProject(curPipeDir);
                                            var direction = Line.CreateBound(trapProject, componentPoint);
                                            var dir = direction.Direction;
                                            // Moves secondPipe along the perpendicular so its end
                                            // sits 80 mm from the Key pipe's line: an end 120 mm
                                            // away gives 80 - 120 = -40 mm, moving it 40 mm toward
                                            // the line.
                                            var distoryLength = JtUnitConversion.MmToFoot(80) - direction.Length;
                                            ElementTransformUtils.MoveElement(Doc, secondPipe.Id, distoryLength * dir);
                                            Doc.Regenerate();
                                            componentPoint = secondPipe.GetCurve().GetEndPoint(1);
                                            // The closing pipe takes the Key pipe's MEP system
                                            // type and the value of its 直径 parameter, so it
                                            // matches that pipe.
                                            var systemTypeId = WaterPipe.GetMepSystemType(curPipe, Doc).Id;
                                            lastPipe = Pipe.Create(Doc, systemTypeId, pipeType.Id, level.Id, componentPoint,unitePoint);
                                            lastPipe.UpdateMepCurveDiameter(curPipe.GetParameter("直径").AsDouble());
                                        }
                                        else
                                        {
                                            errMessage.AddLine("创建管道时不在同一高度，请检查");
                                            // On a height mismatch the reshaped pipe is deleted,
                                            // but secondPipe still refers to it; lastPipe is null
                                            // here, so the block below never uses it.
                                            Doc.Delete(secondPipe.Id);
                                        }
                                    }
                                }
                            }

                            // Only a complete route is recorded: both pipes go into allPipes, and
                            // two elbows join the Key pipe to lastPipe and lastPipe to secondPipe.
                            if (secondPipe != null && lastPipe != null)
                            {
                                allPipes.Add(lastPipe);
                                allPipes.Add(secondPipe);
                                var lastElbow = MEPCurveLinkUtils.NewElbowFitting(Doc, componentConn.Key.Owner as Pipe, lastPipe,false);
                                var fistElbow = MEPCurveLinkUtils.NewElbowFitting(Doc, secondPipe, lastPipe,false);
                                allElems.Add(lastElbow);
                                allElems.Add(fistElbow);
                            }

                        }
                        else
                        {
                            errMessage.AddLine(landPipeSecondConn.Owner.Id + "和" + componentConn.Key.Id + "两个管道之间没有找到相交点，请检查");
                        }
                    }
                    else
                    {
                        // Parallel case: the guide line is rebuilt along the Key connector's own
                        // axis, 50 ft each way, so the outgoing ray can meet it head-on.
                        var positive = baseXyz;
                        start = componentConn.Key.Origin + 50 * positive;
                        end = componentConn.Key.Origin - 50 * positive;
                        judgeLine = Line.CreateBound(start, end);
                        var guessPoint = JtLine.GetIntersectionPoint(newTrapLine, judgeLine,0.0,false);
                        if (guessPoint != null)
                        {
                            Pipe firstPipe = null;
                            // Here the UniteZ result is assigned, so the crossing is placed at
                            // trapZ.
                            guessPoint = guessPoint.UniteZ(trapZ);
                            firstPipe = Pipe.Create(Doc, pipeType.Id, level.Id, newTrapConn, guessPoint);
                            Pipe secondPipe = null;
                            // Instead of creating a new pipe, the Key connector's own pipe is
                            // stretched or shortened so that end lands on the crossing, and one
                            // elbow then joins it to the new run.
                            secondPipe = componentConn.Key.Owner as Pipe;
                            secondPipe.MovePipeCon(componentConn.Key.Origin,guessPoint);
                            if (firstPipe != null && secondPipe != null)
                            {
                                allPipes.Add(secondPipe);
                                allPipes.Add(firstPipe);
                                var elbow = MEPCurveLinkUtils.NewElbowFitting(Doc, firstPipe, secondPipe,false);
                                allElems.Add(elbow);
                            }
                        }
                        else
                        {
                            errMessage.AddLine(landPipeSecondConn.Owner.Id + "和" + componentConn.Key.Id + "两个管道之间没有找到相交点，请检查");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the entry whose curve is nearest to point using Curve.Distance; ties keep the
        /// earlier entry, and an empty dictionary leaves both ref arguments unchanged.
        /// </summary>
        public static void GetWallByPoint(XYZ point, Dictionary<Element, Curve> outWallsCurves, ref Element returnElement, ref Curve returnCurve)
        {
            double maxValue = Double.MaxValue;
            foreach (var pair in outWallsCurves)
            {
                var dis = pair.Value.Distance(point);
                if (dis < maxValue)
                {
                    maxValue = dis;
                    returnElement = pair.Key;
                    returnCurve = pair.Value;
                }
            }
        }

        /// <summary>
        /// Returns false when the pipe's id is null, invalid or no longer found in Doc, and also
        /// when reading or looking it up throws, for example on a null pipe.
        /// </summary>
        public static bool IsValid(Pipe pipe, Document Doc)
        {
            try
            {
                ElementId elemId = pipe.Id;
                if (elemId == null ||
                    elemId == ElementId.InvalidElementId ||
                    (elemId != null && Doc.GetElement(elemId) == null))
                {
                    return false;
                }
            }

            catch (System.Exception)
            {
                return false;
            }

            return true;
        }
    }
}
