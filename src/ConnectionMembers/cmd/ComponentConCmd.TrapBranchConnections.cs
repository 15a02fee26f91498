/*
 * Routes a trap family's branch connectors toward a pair of main pipes in a Revit document, and
 * separately moves a pipe end onto a given point. GetTheConnection takes the trap's widest
 * connector as the reference. It ranks the narrower connectors by how far they sit sideways from
 * the line running from the wall to that reference. When exactly two pipes are supplied, it drops
 * each matched connector to the pipes' height and runs a horizontal leg away from the wall, joined
 * with an elbow. Created pipes and elbows go into the caller's lists, and the connector pairs to
 * join are added to the passed-in dictionary, which is also the return value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Media.Media3D;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using System.Text;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using Level = Autodesk.Revit.DB.Level;
using Line = Autodesk.Revit.DB.Line;

namespace ObnoRex.ResidentialWaterMonomer.ConnectionMembers.cmd
{
    public partial class ComponentConCmd : YjBaseCommand
    {
        /// <summary>
        /// Leaves the pipe alone when the point already lies on its line; otherwise the endpoint
        /// nearer the point is moved there, so the pipe is stretched or shortened from that end.
        /// </summary>
        public void isMovePipemain(XYZ xyz, Pipe pipe)
        {
            //当移出管道落在主管上时返回,获取主管首尾点
            var startPoint = pipe.GetCurve().GetEndPoint(0);
            var endPoint = pipe.GetCurve().GetEndPoint(1);
            var l1 = pipe.GetCurve().GetLine();
            if (xyz.IsInLine(l1))
            {
                return;
            }

            //当连接点离那点小的时候,
            if (startPoint.DistanceTo(xyz) < endPoint.DistanceTo(xyz))
            {
                pipe.MovePipeCon(startPoint, xyz);
            }
            else
            {
                pipe.MovePipeCon(endPoint, xyz);
            }
        }

        /// <summary>
        /// theAboveListAndAngle maps groups of connector pairs to an angle, and a trap connector is
        /// matched to a pair by origin rather than by object. zheng picks descending (true) or
        /// ascending order of sideways distance, which decides which connector gets the shortest
        /// leg.
        /// </summary>
        public Dictionary<Connector, Connector> GetTheConnection(
            Dictionary<Dictionary<Connector, Connector>, double> theAboveListAndAngle,
            PipeType pipeType, FamilyInstance trap, Dictionary<Connector, Connector> connandaonn, Line wallLine,
            List<Pipe> pipes, ref List<Pipe> allPipes, ref List<Element> allElems, out StringBuilder catchMessage, bool zheng)
        {
            catchMessage = new StringBuilder();
            //创建得到的连接, defValte
            var finalConnection = connandaonn;
            //查看下面的连接口
            Connector maxDnTrap = null;
            //直径变化
            var maxDn = double.MinValue;
            var traMid = trap.GetPoint();
            //主管连接
            foreach (Connector con in trap.MEPModel.ConnectorManager.Connectors)
            {
                // maxDn starts at MinValue so any connector qualifies, and the strict comparison
                // keeps the first connector among equal largest radii.
                if (con.Radius > maxDn)
                {
                    maxDn = con.Radius;
                    maxDnTrap = con;
                }
                else
                {
                    continue;
                }
            }
            //找到管道关联
            var mepLevel = Doc.GetElement(trap.LevelId) as Level;

            //判断下方的连接点,z认为等于menlevel
            if (maxDnTrap == null)
            {
                // Only reached when the trap has no connectors; the caller's dictionary is
                // returned untouched.
                catchMessage.AddLine("没有找到主管道连接点，请检查" + trap.Id);
                return finalConnection;
            }

            var maxOrxyz = maxDnTrap.Origin;
            // Flattened to the wall line's height so the projection and the lines built from it
            // lie in one horizontal plane.
            maxOrxyz = maxOrxyz.UniteZ(wallLine.GetEvaluate().Z);
            // Foot of the perpendicular on the wall line; the direction from it to the connector
            // points away from the wall and is the outward direction of every horizontal leg
            // below.
            var wallAndCon = maxOrxyz.GetProject(wallLine);

            //创建墙与连接点线
            var cline = Line.CreateBound(wallAndCon, maxOrxyz);
            //方向,单位向量
            var cdirection = Line.CreateBound(wallAndCon, maxOrxyz).Direction;

            //存储所有点与高度大概一致并且半径一致
            var allTrapPair = new Dictionary<Connector, double>();

            Connector gett = null;
            foreach (Connector con in trap.MEPModel.ConnectorManager.Connectors)
            {
                // Connectors as wide as the reference are main-pipe ports and are not ranked; one
                // with a different system type is kept in gett, and the last such one wins.
                if (con.Radius == maxDnTrap.Radius)
                {
                    if (con.PipeSystemType != maxDnTrap.PipeSystemType)
                    {
                        //和主管连接的这两个
                        gett = con;
                        continue;
                    }
                    continue;
                }
                var orxyz = con.Origin;
                orxyz = orxyz.UniteZ(wallAndCon.Z);
                //连接点垂足
                var adrPoint = orxyz.GetProject(cline);
                // Sideways offset of the connector from the wall-to-main line, measured in the
                // flattened plane, so height differences between ports do not affect the ranking.
                var distance = orxyz.DistanceTo(adrPoint);
                allTrapPair.Add(con, distance);
            }
            //排序
            if (zheng)
            {
                allTrapPair = allTrapPair.OrderByDescending(o => o.Value).ToDictionary(p => p.Key, p => p.Value);
            }
            else
            {
                allTrapPair = allTrapPair.OrderBy(o => o.Value).ToDictionary(p => p.Key, p => p.Value);
            }
            // Legs are only built when exactly two main pipes are given; otherwise the ranking
            // goes unused and the dictionary comes back unchanged.
            if (pipes != null && pipes.Count == 2)
            {
                // Base clearance before the first leg is 450 mm. A door in the trap's room
                // replaces it with that door's distance from the farther of the two pipe lines
                // plus 30 mm. With no door, or with equal distances, the 450 mm stays.
                var pipeDiameter = 450.MmToFoot();
                //洗菜盆间距
                var pipeMin = 80.MmToFoot();
                var firstPipeLine = pipes.First().GetCurve().GetLine();
                var lastPipeLine = pipes.Last().GetCurve().GetLine();
                traMid = traMid.UniteZ(firstPipeLine.GetEvaluate().Z);
                var roomTrap = trap.Room;
                var doorInRoom = roomTrap?.GetDoors(Doc).FirstOrDefault();
                //门距离
                var doorFirstDistance = doorInRoom == null ? 0.0 : firstPipeLine.Distance(doorInRoom.GetPoint());
                var doorEndDistance = doorInRoom == null ? 0.0 : lastPipeLine.Distance(doorInRoom.GetPoint());
                if (doorFirstDistance > doorEndDistance)
                {
                    pipeDiameter = doorFirstDistance + 30.MmToFoot();
                }
                else if (doorFirstDistance < doorEndDistance)
                {
                    pipeDiameter = doorEndDistance + 30.MmToFoot();
                }
                Connector finalConnect = null;
                var orginTrapeConnection = maxDnTrap.Origin;
                orginTrapeConnection = orginTrapeConnection.UniteZ(wallLine.GetEvaluate().Z);

                var reTrapeConnection = (gett ?? maxDnTrap).Origin;
                reTrapeConnection = reTrapeConnection.UniteZ(wallLine.GetEvaluate().Z);
                if (wallLine.Distance(orginTrapeConnection) > wallLine.Distance(reTrapeConnection))
                {
                    finalConnect = maxDnTrap;
                }
                else
                {
                    finalConnect = gett;
                }

                //真连接,
                foreach (var pai in allTrapPair)
                {
                    //角度在上面也存在
                    Connector con1 = null;
                    Connector con2 = null;
                    var dang = 0.0;
                    // Every group is scanned; if several hold a connector at the same origin, the
                    // last match sets con1, con2 and the angle.
                    foreach (var d in theAboveListAndAngle)
                    {
                        var bo = false;
                        foreach (var jian in d.Key)
                        {
                            var v1 = jian.Key.Origin;
                            var v2 = pai.Key.Origin;
                            if (v1.IsEqual(v2))
                            {
                                con1 = jian.Key;
                                con2 = jian.Value;
                                bo = true;
                                break;
                            }
                        }
                        if (bo)
                        {
                            dang = d.Value;
                        }
                    }
                    // An unmatched connector only logs a message, but it still advances the
                    // stagger below.
                    if (con1 == null)
                    {
                        catchMessage.AddLine("找连接口时存在问题，请检查");
                    }
                    else
                    {
                        var oritXyz = con1.Origin;
                        var z = pipes.First().GetCurve().GetEvaluate().Z;
                        var xyzz = new XYZ(oritXyz.X, oritXyz.Y, z);
                        // A connector already at the pipes' height gets no drop and is paired as
                        // it is.
                        if (!con1.Origin.IsEqual(xyzz))
                        {
                            // Vertical drop from the trap port to the main pipes' height, followed
                            // by a horizontal leg outward from the wall.
                            var pipeSt = Pipe.Create(Doc, pipeType.Id, mepLevel.Id, con1, xyzz);
                            //偏移
                            var adrPoint = xyzz + cdirection * (pipeDiameter + pipeMin);
                            allPipes.Add(pipeSt);
                            var se = pipeSt.GetMepSystemType(Doc).Id;
                            var pipeEnd = Pipe.Create(Doc, se, pipeType.Id, mepLevel.Id, xyzz, adrPoint);
                            // The leg copies the drop's diameter so the elbow joins equal sizes.
                            pipeEnd.UpdateMepCurveDiameter(pipeSt.GetParameter("直径").AsDouble());
                            allPipes.Add(pipeEnd);
                            //创建完之后修改连接点
                            foreach (Connector con in pipeEnd.ConnectorManager.Connectors)
                            {
                                // The leg's far connector replaces con1, so the pair now joins the
                                // leg end rather than the trap port.
                                if (con.Origin.IsEqual(adrPoint))
                                {
                                    con1 = con;
                                    break;
                                }
                            }
                            //创建弯头,弯头加入列表
                            var elbow = MEPCurveLinkUtils.NewElbowFitting(Doc, pipeSt, pipeEnd, false);
                            allElems.Add(elbow);
                        }
                    }
                    // The stagger grows after each connector. With no door, the legs end 530 mm,
                    // 610 mm and 690 mm from their drop points.
                    pipeMin += 80.MmToFoot();
                    if (con1 != null && con2 != null)
                    {
                        // Writes into the caller's own dictionary; Dictionary.Add throws if con1
                        // is already a key.
                        finalConnection.Add(con1, con2);
                    }
                }
            }
            return finalConnection;
        }
    }
}
