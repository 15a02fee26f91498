/*
 * Routes a connection line from each socket family instance back to pdxFam on a floor plan, with
 * all model changes inside one Revit transaction group. The sockets are split into three groups:
 * those inside a 45-degree fan in front of pdxFam, and those on either side of its center. Each
 * socket is routed on a grid map built from the room outline and the feasible curves, and the
 * routes are then sorted. The three lines from ExtensionPDXLines are chained into one path. Each
 * route is then given a new first segment that starts at its own evenly spaced slot along
 * longLine. The method returns the finished routes, or null when routing or the final sort fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    public partial class FireHydrantRoutingCmd : YjBaseCommand
    {
        /// <summary>
        /// Returns the rerouted entities in answer. errorMessage collects technical detail and
        /// userMessage collects the text meant for the user. z is the elevation given to the map
        /// and routing curves, while the final stubs and loops are flattened to Z 0.
        /// </summary>
        public List<ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric.entity.LayoutRouteEntity> GetConnFamLines(ViewPlan viewPlan, FamilyInstance pdxFam,Line longLine,List<Room> allRooms
            ,List<FamilyInstance> sockets,double z, out System.Text.StringBuilder errorMessage, out System.Text.StringBuilder userMessage)
        {
            List<ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric.entity.LayoutRouteEntity> answer = new List<ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric.entity.LayoutRouteEntity>();

            // Both builders are created before the try, so they are assigned even when the outer
            // catch runs.
            errorMessage = new System.Text.StringBuilder();
            userMessage = new System.Text.StringBuilder();
            try
            {
            // Every helper call below runs under this group, which Assimilate merges at the end.
            // The early null returns leave the using block without reaching Assimilate.
            using (TransactionGroup transGroup = new TransactionGroup(YjBaseCommand.Doc, "回路"))
            {
                // The group must be started before any helper opens its own transactions inside
                // it.
                transGroup.Start();
                #region 可用空间
                List<Room> usableRooms = new List<Room>();
                List<Room> noUsableRooms = new List<Room>();
                // A room of any of the listed kinds (kitchen, washroom, balcony, bathroom,
                // staircase, tube well, elevator, patio) is kept out of usableRooms, and only
                // usableRooms feeds GetFeasibleCurves. A room that matches none of the checks
                // counts as usable.
                foreach (var room in allRooms)
                {
                    if (
                        JtRoom.IsKitchen(room)
                        || JtRoom.IsWashRoom(room)
                        || JtRoom.IsBalcony(room)
                        || JtRoom.IsBathroom(room)
                        || JtRoom.IsStaircase(room)
                        || JtRoom.IsTubeWell(room)
                        || JtRoom.IsElevator(room)
                        || JtRoom.IsPatio(room)
                    )
                    {
                        noUsableRooms.Add(room);
                    }
                    else
                    { 
                        usableRooms.Add(room);
                    }
                }
                #endregion

                #region 建立送配电线

                // result gathers routes from every group before the chaining pass. answer only
                // receives routes after their stubs have been added.
                List<ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric.entity.LayoutRouteEntity> result = new List<ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric.entity.LayoutRouteEntity>();
                
                /// 得到PDX边界
                BoundingBoxXYZ pdxBox = pdxFam.get_BoundingBox(viewPlan);
                // pdxLines is the box outline at Z 0. It is later tested against moved route lines
                // to see whether they cut through pdxFam.
                List<Line> pdxLines = pdxBox.GetBoxBounds(0);

                #region 排列配电箱连接线(回路)
                // longLine is normalized so that later offsets along its Direction run a fixed
                // way. An X-aligned line is made to start at its smaller X, a Y-aligned line at
                // its larger Y (so it runs toward −Y), and any other line at its smaller X.
                // Example: (5,0)→(1,0) becomes (1,0)→(5,0).
                if (
                    XYZHelp.IsXOrNegateX(longLine.Direction)
                    )
                {
                    if (
                        longLine.GetEndPoint(0).X > longLine.GetEndPoint(1).X
                        )
                    {
                        longLine = Line.CreateBound(longLine.GetEndPoint(1), longLine.GetEndPoint(0));
                    }
                }
                else if (
                    XYZHelp.IsYOrNegateY(longLine.Direction)
                    )
                {
                    if (
                        longLine.GetEndPoint(0).Y < longLine.GetEndPoint(1).Y
                        )
                    {
                        longLine = Line.CreateBound(longLine.GetEndPoint(1), longLine.GetEndPoint(0));
                    }
                }
                else
                {
                    if (longLine.GetEndPoint(0).X > longLine.GetEndPoint(1).X
                        )
                    {
                        longLine = Line.CreateBound(longLine.GetEndPoint(1), longLine.GetEndPoint(0));
                    }
                }
              

                List<Curve> pdxCurves = WaterLine.GetCurvesByLines(pdxFam.get_BoundingBox(viewPlan).GetBoxBounds(0));
                WaterLine.SetCurvesZ(pdxCurves, 0);
                
                // distance splits longLine into sockets.Count + 1 equal parts, giving one slot per
                // socket strictly between the ends. With a 10 ft line and 4 sockets, slots fall
                // every 2 ft. The full sockets count is used, so the spacing does not change when
                // sockets move between groups.
                var distance = (longLine.Length) / (sockets.Count + 1);
                //建立
                Dictionary<int, Line> ldCnnLines = ExtensionPDXLines(longLine, pdxFam.FacingOrientation.GetNormal());
                var rtCnnLines = new List<Line>();
                foreach (var item in ldCnnLines)
                {
                    rtCnnLines.Add(item.Value);
                }

                var nPdxFamFacingOrientation = pdxFam.FacingOrientation.GetNormal();
                 
                // socket is a working copy. Removing the fan sockets from it leaves the caller's
                // sockets list intact, and that list is later passed whole to
                // GetForwardInitialRoute.
                List<FamilyInstance> socket = new List<FamilyInstance>();
                socket.AddRange(sockets);

                double angle = 45;
                double farDistance = JtUnitConversion.MmToFoot(50000);
                var oPDXCenter = pdxBox.GetCenterPoint(0);
                // yDotLine is a 200 mm ray from the box center along the facing direction.
                // Rotating it 45 degrees each way and extending both copies by 20000 mm gives the
                // two sides of a fan in front of pdxFam.
                var yDotFamFacing = oPDXCenter.GetExtendPoint(nPdxFamFacingOrientation, JtUnitConversion.MmToFoot(200));
                var yDotLine = Line.CreateBound(oPDXCenter, yDotFamFacing);
                Line pListA = yDotLine.Rote(oPDXCenter, JtUnitConversion.AngleToRadian(angle), false).Extend(JtUnitConversion.MmToFoot(20000),1);
                Line pListB = yDotLine.Rote(oPDXCenter, JtUnitConversion.AngleToRadian(angle),true).Extend(JtUnitConversion.MmToFoot(20000),1);
                // The first two points from GetDiffPoints are joined into templateB. templateB
                // closes pListA and pListB into the three-line boundary pList used by the
                // point-in-polygon test.
                var rotePoints = pListA.GetDiffPoints(pListB, 0.001);

                Line templateB = Line.CreateBound(rotePoints[0], rotePoints[1]);
                #endregion
                //加入三条限制边界

                List<Line> pList = new List<Line>();
                pList.Add(pListA);
                pList.Add(pListB);
                pList.Add(templateB);

                List<FamilyInstance> rTemps = new List<FamilyInstance>();
                // Each socket's bounding-box center is taken at the Z of pList, so the polygon
                // test compares points on one level. Sockets inside the fan form rTemps.
                for (int i = 0; i < socket.Count; i++)
                {
                    FamilyInstance socketInstance = socket[i];

                    var socketBox = socketInstance.get_BoundingBox(viewPlan);
                    //转换到Z轴
                    var pSFCenter = socketBox.GetCenterPoint(pList.First().GetEndPoint(0).Z);
                    if (JtXYZ.IsInPolygon(pSFCenter, pList, true))
                    {
                        rTemps.Add(socketInstance);
                    }
                }

                // The fan sockets are removed only after the scan, so the index loop over socket
                // is not disturbed while it runs.
                if (
                    rTemps.Count > 0
                    )
                {
                    foreach (var item in rTemps)
                    {
                        socket.Remove(item);
                    }
                }

                List<FamilyInstance> lsFirst = new List<FamilyInstance>();
                List<FamilyInstance> lsLast = new List<FamilyInstance>();

                // The remaining sockets are split by which side of the box center they lie on.
                // When pdxFam faces along ±X, sockets with Y above the center go to lsFirst;
                // otherwise sockets with X at or left of the center go to lsFirst. A socket
                // exactly level with the center lands in lsLast in the first case and lsFirst in
                // the second.
                if (
                    CurveRelationUtil.IsXOrNegateX(yDotLine, 0.1)
                    )
                {
                    foreach (var item in socket)
                    {
                        var centerInPLanck = JtElement.GetPoint(item);
                        if (
                            centerInPLanck.Y > oPDXCenter.Y
                            )
                        {
                            lsFirst.Add(item);
                        }
                        else
                        {
                            lsLast.Add(item);
                        }
                    }
                }
                else
                {
                    foreach (var item in socket)
                    {
                        var centerInPLanck = JtElement.GetPoint(item);

                        if (
                            centerInPLanck.X > oPDXCenter.X
                            )
                        {
                            lsLast.Add(item);
                        }
                        else
                        {
                            lsFirst.Add(item);
                        }
                    }
                }

                #region 日志打印
                // Builds a text record of socket ids for the first, fan and last groups, in that
                // order.
                var s = new System.Text.StringBuilder();
                s.Append("左边:+\n");
                foreach (var item in lsFirst)
                {
                    s.Append(item.Id + ";");
                }
                s.Append("\n中间:\n");
                foreach (var item in rTemps)
                {
                    s.Append(item.Id + ";");
                }
                s.Append("\n右边:\n");
                foreach (var item in lsLast)
                {
                    s.Append(item.Id + ";");
                }
                #endregion
                // Keys 0, 1 and 2 stand for the first, fan and last groups, and the same key picks
                // the matching line in ldCnnLines. An empty group gets no key, so it is never
                // routed.
                var ldSockets = new Dictionary<int, List<FamilyInstance>>();
                if (lsFirst.Count > 0) ldSockets.Add(0, lsFirst);
                if (rTemps.Count > 0) ldSockets.Add(1, rTemps);
                if (lsLast.Count > 0) ldSockets.Add(2, lsLast);

                // sLine is longLine shifted 300 mm against the facing direction. It is handed to
                // GetFeasibleCurves as a reference line.
                Line sLine = longLine.Move(pdxFam.FacingOrientation.GetNormal().Negate(), JtUnitConversion.MmToFoot(300));
                // interval is the single 200 step passed both as an int to GetMapData and to
                // SetObstacleBounds, so the grid and the fan obstacles stay on the same step.
                double interval = 200;
                // The map is seeded at the first slot on longLine, one distance from its start,
                // lifted to the routing elevation z.
                var startPoint = (longLine.GetEndPoint(0) + longLine.Direction * distance).UniteZ(z);
                
                // The outline of all rooms, offset by 150 mm through CreateViaOffset, bounds the
                // grid map. If the offset reports failure or returns no curves, the raw outline is
                // used instead.
                var expendBound = JtRoom.GetMaxBounds(allRooms, YjBaseCommand.Doc, viewPlan);
                ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle.SplitRectangle.HandleCurves(expendBound);
                List<Curve> geometryMap = new List<Curve>();
                bool rs = ElectricLine.CreateViaOffset(expendBound, JtUnitConversion.MmToFoot(150), false, ref geometryMap);
                if (
                    geometryMap.Count == 0
                    ||rs == false
                    )
                {
                    geometryMap = new List<Curve>();
                    geometryMap.AddRange(expendBound);
                }
                WaterLine.SetCurvesZ(geometryMap, z);
                // oldMapData is built once, and only copies of it are changed afterwards. This way
                // the grid never has to be rebuilt from geometry when a socket needs a clean map.
                var oldMapData = SafePath.GetMapData(YjBaseCommand.Doc, viewPlan, geometryMap, (int)interval, startPoint);
                //用来存储原始地图数据仅仅是为了提高可靠性
                var copyMapData = SafePath.CopyMapData(oldMapData);

                // Feasible curves from the usable rooms are grouped by connection within 0.001,
                // merged, and offset by 100 mm per group. A group whose offset fails or yields
                // nothing keeps its merged copy. The swap only happens when at least one group
                // produced curves, so an empty feaCurves stays as it is.
                var feaCurves = GetFeasibleCurves(viewPlan, usableRooms, longLine, pdxFam, sLine);
                List<Curve> replace = new List<Curve>();
                foreach (var lst in feaCurves.CombinationGrouping(0.001))
                {
                    var copyLst = lst.CopyCurves();
                    JtCurve.Merge(ref copyLst, 0.001);
                    var epLst=new List<Curve>();
                    if (
                        ElectricLine.CreateViaOffset(copyLst,JtUnitConversion.MmToFoot(100),false, ref epLst)
                        &&epLst.Count>0
                        )
                    {
                        replace.AddRange(epLst);
                    }
                    else
                    {
                        replace.AddRange(copyLst);
                    }
                }
                if (
                    replace.Count > 0
                    )
                {
                    feaCurves = new List<Curve>();
                    feaCurves.AddRange(replace);
                }

                
                WaterLine.SetCurvesZ(feaCurves, z);
                // Applying the feasible curves to a copy of the map gives newMapData. Its copy
                // copyNewMapData is the baseline from which each socket's route starts.
                var newMapData = SafePath.SetMapData(copyMapData, feaCurves,false);
                //用来存储去重后的可以投影的地图数据
                var copyNewMapData = SafePath.CopyMapData(newMapData);


                double showDis = longLine.Length / (ldSockets.Count + 1);
                // trackMessage is passed by ref to GetSortLoopLines and read after each call. The
                // same variable serves every group.
                System.Text.StringBuilder trackMessage = null;
                // Each group is routed inside its own try. An exception in one group is logged to
                // both builders, and the remaining groups are still routed.
                foreach (var item in ldSockets)
                {
                    try
                    {
                        //得到投影点，建立模块分割线
                        var key = item.Key;
                        #region Title
                        var cSockets = item.Value;
                        // The routing target is the evaluated point of the group's ldCnnLines
                        // line, so ldCnnLines must hold every key present in ldSockets. For a side
                        // group of more than 10 sockets, the target moves along the facing
                        // direction by (count − 5) × 30 mm. With 12 sockets that is 7 × 30 = 210
                        // mm.
                        var point_InLine = ldCnnLines[key].GetEvaluate();

                        if (cSockets.Count > 10 && key != 1)
                        {
                            point_InLine += pdxFam.FacingOrientation.GetNormal() * ((cSockets.Count - 5) * JtUnitConversion.MmToFoot(30));
                        }

                        var score = new List<ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric.entity.LayoutRouteEntity>();

                        foreach (var socketFam in cSockets)
                        {
                            // Fresh copies of the feasible curves and map data are made for every
                            // socket, so curves added for one socket do not carry into the next.
                            var hasOfFam = new List<Curve>();
                            hasOfFam.AddRange(feaCurves.CopyCurves());
                            var nCopyMapData = SafePath.CopyMapData(copyNewMapData);


                            // For the side groups, the three fan boundary lines are added to the
                            // socket's curve set. The fan group instead gets two guide lines: each
                            // starts 500 mm along one fan side, is dropped onto longLine, is
                            // extended by 1000 mm, and is converted by SetObstacleBounds at the
                            // grid interval.
                            if (
                             key == 0
                             || key == 2
                             )
                            {
                                hasOfFam.AddRange(pList);
                            }
                            else
                            {
                                var pp0 = pListA.GetEndPoint(0) + pListA.Direction * JtUnitConversion.MmToFoot(500);
                                var pp1 = pListB.GetEndPoint(0) + pListB.Direction * JtUnitConversion.MmToFoot(500);

                                var templateHint0 = pp0.GetProject(longLine);
                                var templateHint1 = pp1.GetProject(longLine);
                                var templateline0 = Line.CreateBound(pp0, templateHint0).Extend(JtUnitConversion.MmToFoot(1000), 0);
                                var templateline1 = Line.CreateBound(pp1, templateHint1).Extend(JtUnitConversion.MmToFoot(1000), 0);
                                var tempLines = new List<Line>();
                                tempLines.Add(templateline0);
                                tempLines.Add(templateline1);
                              var copyCurves = SafePath.SetObstacleBounds(tempLines, interval);
                                hasOfFam.AddRange(copyCurves);
                            }


                            // A route counts only when it carries both an element id and loop
                            // lines. Otherwise the socket id is reported to the user and the
                            // socket gets no route.
                            var loop = GetForwardInitialRoute(viewPlan, socketFam, point_InLine, sockets, nCopyMapData, hasOfFam, z);

                            if (loop.ElementId != null && loop.LoopLines != null)
                            {
                                score.Add(loop);
                            }
                            else
                            {
                                userMessage.AddLine("插座ID:" + socketFam.Id + "未得到初始路线，请联系开发人员。");
                            }
                        }
                        #endregion
                        // The group's routes are sorted with a 30 mm value. Any text left in
                        // trackMessage is copied to errorMessage and a failure notice to
                        // userMessage, but the group's routes are still added to result.
                        ElectricLine.GetSortLoopLines(YjBaseCommand.Doc, ref score, JtUnitConversion.MmToFoot(30), ref trackMessage);
                        if (trackMessage.Length > 0)
                        {
                            errorMessage.AddLine(trackMessage);
                            userMessage.AddLine("插座与配电箱连接失败，请联系开发人员。");
                        }
                        if (
                            score != null
                            &&score.Count>0
                            )
                        {
                            result.AddRange(score);
                        }
                    }
                    catch (Exception ex)
                    {
                        errorMessage.AddLine(ex.ExceptionMessage());
                        userMessage.AddLine("插座与配电箱连接失败，请联系开发人员。");
                    }
                }
                #region
                // All collected routes are sorted together once more. If that pass reports
                // anything, or no route was found at all, the method returns null and the chaining
                // below never runs.
                if (
                    result.Count > 0
                    )
                {
                    System.Text.StringBuilder sortMessage = null;
                    ElectricLine.GetSortLoopLines(YjBaseCommand.Doc, ref result, JtUnitConversion.MmToFoot(30), ref sortMessage);
                    if (
                        sortMessage.Length > 0
                        )
                    {
                        errorMessage.AddLine(sortMessage);
                        userMessage.AddLine("插座与配电箱连接失败，请联系开发人员。");
                        return null;
                    }
                }
                else
                {
                    userMessage.AddLine("插座与配电箱连接失败，请联系开发人员。");
                    return null;
                }
                // oPDXBoxs maps each group key to its routes, listed in the group's socket order.
                // Only the first result entry with a socket's id is taken, and sockets without a
                // route are simply absent.
                var oPDXBoxs = new Dictionary<int, List<ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric.entity.LayoutRouteEntity>>();

                #region 与配电箱进行反向连接 
                foreach (var kItem in ldSockets)
                {
                    var key = kItem.Key;
                    var value = kItem.Value;
                    var pdxList = new List<ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric.entity.LayoutRouteEntity>();
                    foreach (var fam in value)
                    {
                        foreach (var item in result)
                        {
                            //只会出现一次
                            if (fam.Id == item.ElementId)
                            {
                                pdxList.Add(item);
                                break;
                            }
                        }
                    }
                    oPDXBoxs.Add(key, pdxList);
                }
                // The three ldCnnLines lines are read by the fixed keys 0, 1 and 2, so all three
                // must exist even when a socket group is empty; a missing key ends in the outer
                // catch.
                var firstLine = ldCnnLines[0];
                var secondLine = ldCnnLines[1];
                var thirdLine = ldCnnLines[2];
                var pdxOfLines = new List<Line>();
                pdxOfLines.Add(firstLine);
                pdxOfLines.Add(secondLine);
                pdxOfLines.Add(thirdLine);

                //最后连接到面板
                Line endLine = firstLine;
                // Chains the three lines into one path starting at firstLine. A candidate is
                // skipped when it is parallel to the current end, already chained, or 110 mm or
                // shorter. On the first hit, firstLine is trimmed from its endpoint farther from
                // the crossing up to the crossing. Each hit line is trimmed from the crossing to
                // its own far end and becomes the new end. Example: firstLine (0,0)-(0,10)
                // crossing at (0,8) becomes (0,0)-(0,8).
                List<Line> ldEndLine = new List<Line>();
                int fCount = 0;
                for (int i = 0; i < pdxOfLines.Count; i++)
                {
                    var pItem = pdxOfLines[i].GetLine();
                    if (
                        pItem.IsParallel(endLine)
                        ||ldEndLine.IsContains(pItem)
                        || pItem.Length <= JtUnitConversion.MmToFoot(110)
                        )
                    {
                        continue;
                    }
                    var intersectionPoint = pItem.GetIntersectionPoint(endLine, 0, false);
                    
                    if (
                        intersectionPoint != null
                        )
                    {
                        //从起点开始既可以穿过两条线
                        if (
                            fCount == 0
                            )
                        {
                            var firPoint0 = endLine.GetEndPoint(0).UniteZ(intersectionPoint.Z);//深复制
                            var seconPoint0 = endLine.GetEndPoint(1).UniteZ(intersectionPoint.Z);//深复制
                            XYZ temp = null;
                            if (
                            firPoint0.DistanceTo(intersectionPoint)
                            < seconPoint0.DistanceTo(intersectionPoint))
                            {
                                temp = seconPoint0;
                            }
                            else
                            {
                                temp = firPoint0;
                            }

                            endLine = Line.CreateBound(temp, intersectionPoint);
                            ldEndLine.Add(endLine);
                            fCount++;
                        }
                        var firPoint = pItem.GetEndPoint(0).UniteZ(intersectionPoint.Z);//深复制
                        var secondPoint = pItem.GetEndPoint(1).UniteZ(intersectionPoint.Z);//深复制
                        XYZ last = null;
                        if (
                            firPoint.DistanceTo(intersectionPoint)
                            < secondPoint.DistanceTo(intersectionPoint))
                        {
                            last = secondPoint;
                        }
                        else
                        {
                            last = firPoint;
                        }
                        pItem = Line.CreateBound(intersectionPoint, last);
                        ldEndLine.Add(pItem);

                        // The scan restarts at index 0, so a line skipped earlier as parallel can
                        // be taken once the path has turned.
                        i = -1;
                        endLine = pItem;
                    }
                    else
                    {
                        continue;
                    }
                }

                int count = 0;
                foreach (var item in ldEndLine)
                {
                    var items = new List<ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric.entity.LayoutRouteEntity>();

                    int num = 0;
                    // Each chained segment is matched back to its source line with a 0.01
                    // tolerance to find its group key. A segment that matches none keeps key 0,
                    // and a key with no routes is skipped.
                    if (item.IsEqual(firstLine, 0.01))
                    {
                        num = 0;
                    }
                    else if (item.IsEqual(secondLine, 0.01))
                    {
                        num = 1;
                    }
                    else if (item.IsEqual(thirdLine, 0.01))
                    {
                        num = 2;
                    }
                    if (
                        !oPDXBoxs.ContainsKey(num)
                        )
                    {
                        continue;
                    }
                    var pdxList = oPDXBoxs[num];

                    var socketPoints = new List<XYZ>();
                    //分别对应线段的起点
                    Dictionary<string, ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric.entity.LayoutRouteEntity> ldSocketKeyToCnnObj = new Dictionary<string, ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric.entity.LayoutRouteEntity>();
                    // For each route, the first loop line that is not parallel to the segment is
                    // found, and its start point, as a string, keys the route. A route with no
                    // such line is drawn as detail curves, its element id is shown in a dialog,
                    // and it is left out. Two routes with the same start point make Add throw,
                    // which ends in the outer catch.
                    foreach (var pdxItem in pdxList)
                    {
                        Line beginLine = null;
                        foreach (var lineItem in pdxItem.LoopLines)
                        {
                            if (
                                lineItem.IsParallel(item)
                                )
                            {
                                continue;
                            }
                            else
                            {
                                beginLine = lineItem;
                                break;
                            }
                        }

                        if (beginLine == null)
                        {
                            ElectricCreateClass.CreateDetailCurve(YjBaseCommand.Doc, pdxItem.LoopLines, "s", null, false, true);
                            TaskDialog.Show("提示", pdxItem.ElementId + "");
                        }
                        else
                        {
                       var socketPoint=beginLine.GetEndPoint(0);
                       ldSocketKeyToCnnObj.Add(socketPoint.ToString(), pdxItem);
                        socketPoints.Add(socketPoint);
                        }
                    }

                    // A segment is ordered and placed only if at least one of its routes had a
                    // non-parallel line.
                    if (
                        socketPoints.Count > 0
                        )
                    {
                        List<XYZ> pts = new List<XYZ>();

                        // Start points are ordered along the segment's direction: ascending X for
                        // +X, descending X for −X, ascending Y for +Y and descending Y for −Y. A
                        // segment in none of these directions leaves pts empty, so none of its
                        // routes are added.
                        if (CurveRelationUtil.IsX(item, 0.1))
                        {
                            pts = socketPoints.OrderBy(x => x.X).ToList();
                        }
                        else if (CurveRelationUtil.IsNegateX(item, 0.1))
                        {
                            pts = socketPoints.OrderByDescending(x => x.X).ToList();
                        }
                        else if (CurveRelationUtil.IsY(item, 0.1))
                        {
                            pts = socketPoints.OrderBy(x => x.Y).ToList();
                        }
                        else if (CurveRelationUtil.IsNegateY(item, 0.1))
                        {
                            pts = socketPoints.OrderByDescending(x => x.Y).ToList();
                        }

                        foreach (var pItem in pts)
                        {
                            var pdxItem = ldSocketKeyToCnnObj[pItem.ToString()];
                            // Loop lines lying wholly on the segment (the overlap is as long as
                            // the line itself) are removed. The scan restarts after each removal
                            // because the indices shift.
                            for (int i = 0; i < pdxItem.LoopLines.Count; i++)
                            {
                                var cloneItem = pdxItem.LoopLines[i];
                                var over = cloneItem.GetOverlappingLine(item);
                                if (over != null
                                    && over.Length == cloneItem.Length)
                                {
                                    pdxItem.LoopLines.RemoveAt(i);
                                    i = -1;
                                    continue;
                                }
                            }
                            if (
                                pdxItem != null
                                )
                            {
                                items.Add(pdxItem);
                            }
                        }

                        // flag changes only on the box-edge branch: +1 for keys 0 and 1 and −1 for
                        // key 2. hit holds the previous stub length, and together they stagger the
                        // stubs by 20 mm steps. dicBadLine collects first lines whose short-stub
                        // adjustment did not run.
                        int flag = 0;
                        double hit = 0;
                        //记录异常的最后连接线
                        var dicBadLine = new List<Line>();
                        for (var j = 0; j < items.Count; j++)
                        {
                            // count runs across all segments, so successive routes take successive
                            // slots on longLine. With a distance of 2 ft, the third route overall
                            // starts 6 ft from the start of longLine.
                            count++;

                            var pLinePoint = longLine.GetEndPoint(0) + longLine.Direction * (distance * count);
                            // The default stub runs 200 mm along the facing direction from the
                            // slot and is flattened to Z 0.
                            var epLinePoint = pLinePoint + pdxFam.FacingOrientation.GetNormal() * JtUnitConversion.MmToFoot(200);
                            var pPlanckLine = Line.CreateBound(pLinePoint, epLinePoint).UniteZ(0);
                            var pdxInfoItem = items[j];
                            var loop = pdxInfoItem.LoopLines;

                            // The loop is flattened to Z 0 to match the stub, so the parallel and
                            // intersection tests below run in one plane.
                            WaterLine.SetCurvesZ(loop, 0);
                            var lineFirst = loop.First();

                            // When the route's first line is parallel to the stub, it is slid
                            // sideways onto the stub's line through the projection of its
                            // evaluated point, giving jlineFirst.
                            if (pPlanckLine.IsParallel(lineFirst))
                            {
                                var midPoint = lineFirst.GetEvaluate();
                                var vPoint = midPoint.GetProject(pPlanckLine);
                                var vPointLine = Line.CreateBound(midPoint, vPoint);
                                //当前线段移动到连接线上
                                var jlineFirst = lineFirst.Move(vPointLine.Direction, vPointLine.Length);
                                // If the slid line cuts the pdxFam outline, the route stays in
                                // place and a bend is added instead. A first line lying on a box
                                // edge (distance under 0.001) is first pushed 15 mm away from the
                                // box center, and the next loop line is reconnected to its new
                                // end.
                                if(
                                    CurveRelationUtil.IsIntersectCurves(jlineFirst, WaterLine.GetCurvesByLines(pdxLines),true)
                                    )
                                {

                                    Line SameLine = null;
                                    foreach(var vItem in pdxLines)
                                    {
                                        if (
                                            vItem.IsParallel(lineFirst)
                                            )
                                        {
                                            if (
                                                vItem.GetDistance(lineFirst) < 0.001
                                                )
                                            {
                                                SameLine = vItem;
                                                break;
                                            }
                                        }
                                    }
                                    if (
                                        SameLine != null
                                        )
                                    {
                                        var pointHint = JtXYZ.GetProject(oPDXCenter, lineFirst);
                                        var centerToLine = Line.CreateBound(oPDXCenter, pointHint);
                                        var yUnique = lineFirst.Move(centerToLine.Direction, JtUnitConversion.MmToFoot(15));
                                        if (
                                            loop.Count > 1
                                            )
                                        {
                                            loop[0] = yUnique.Copy();
                                            loop[1] = Line.CreateBound(loop[0].GetEndPoint(1), loop[1].GetEndPoint(1));
                                        }
                                        lineFirst = yUnique;
                                    }

                                    // The first such route's stub is 200 mm + 20 mm × flag. Each
                                    // later route reuses the previous stub length hit, minus 20 mm
                                    // when flag is 0, plus 20 mm × flag. Example for key 0: the
                                    // first stub is 200 mm and flag becomes 1, so the next stub is
                                    // 200 + 20 = 220 mm.
                                    if (
                                        hit != 0
                                        )
                                    {
                                        
                                        if (
                                            flag == 0
                                            )
                                        {
                                            hit -= JtUnitConversion.MmToFoot(20);
                                        }
                                        pPlanckLine = Line.CreateBound(pLinePoint,pLinePoint+ pdxFam.FacingOrientation.GetNormal() * (hit+ JtUnitConversion.MmToFoot(20)* flag));
                                    }
                                    else
                                    { 
                                        pPlanckLine = Line.CreateBound(pLinePoint, pLinePoint + pdxFam.FacingOrientation.GetNormal() * (JtUnitConversion.MmToFoot(200) + JtUnitConversion.MmToFoot(20) * flag));
                                    }
                                    
                                    // The stub end is joined by a new line to its projection on
                                    // lineFirst. lineFirst is cut to start at that projection, and
                                    // the joining line is put at the front of the loop.
                                    var toProject = pPlanckLine.GetEndPoint(1).GetProject(lineFirst);
                                    Line lstLine = Line.CreateBound(pPlanckLine.GetEndPoint(1), toProject);
                                    loop[0] = Line.CreateBound(toProject, loop[0].GetEndPoint(1));
                                    loop.Insert(0, lstLine);
                                    if (
                                        num == 0
                                        )
                                    {
                                        flag++;
                                    }else if (
                                        num==1
                                        )
                                    {
                                        flag++;
                                    }
                                    else if (
                                        num == 2
                                        )
                                    {
                                        flag--;
                                    }
                                }
                                else
                                {
                                    // When the slid line stays clear of the box, the first loop
                                    // line is replaced by one running from the stub end to the
                                    // slid line's end point, and the next line is reconnected from
                                    // there. A single-line loop is instead closed with a line to
                                    // the socket's bounding-box center at Z 0.
                                    loop[0] = Line.CreateBound(pPlanckLine.GetEndPoint(1), jlineFirst.GetEndPoint(1));
                                    if (
                                        loop.Count > 1
                                        )
                                    {
                                        loop[1] = Line.CreateBound(jlineFirst.GetEndPoint(1), loop[1].GetEndPoint(1));
                                    }
                                    else
                                    {
                                        var fam = YjBaseCommand.Doc.GetElement(pdxInfoItem.ElementId) as FamilyInstance;
                                        var box = fam.get_BoundingBox(viewPlan);
                                        var centerPoint = box.GetCenterPoint(0);
                                        var lastLine = Line.CreateBound(jlineFirst.GetEndPoint(1), centerPoint);
                                        loop.Add(lastLine);
                                    }
                                }

                            }
                            else
                            {
                                // When the first line crosses the stub direction, its intersection
                                // with the stub line, at Z 0, becomes the new stub end.
                                var xPoint = lineFirst.GetIntersectionPoint(pPlanckLine, 0, true).UniteZ(0);
                                List<Line> shows = new List<Line>();
                                bool isCreated = false;
                                try
                                {
                                    // If building the stub throws, the stub and first line are
                                    // kept in shows, and the route continues with whatever stub
                                    // was set before the failure. Line.CreateBound rejects
                                    // endpoints that are too close together.
                                    pPlanckLine = Line.CreateBound(pPlanckLine.GetEndPoint(0), xPoint).UniteZ(0);
                                    // A stub shorter than 300 mm is lengthened by 100 mm along the
                                    // facing direction, and the first line is moved by the same
                                    // amount. The loop is then reconnected or closed at the socket
                                    // center, and only then is isCreated set.
                                    if (pPlanckLine.Length < JtUnitConversion.MmToFoot(300))
                                    {
                                        xPoint = xPoint.GetExtendPoint(nPdxFamFacingOrientation, JtUnitConversion.MmToFoot(100));
                                        pPlanckLine = Line.CreateBound(pPlanckLine.GetEndPoint(0), xPoint);
                                        lineFirst = lineFirst.MoveCurve(nPdxFamFacingOrientation, JtUnitConversion.MmToFoot(100)).GetLine();//防止串在墙上

                                        if (loop.Count > 1)
                                        {
                                            var loopItem = loop[1];
                                            loop[1] = Line.CreateBound(lineFirst.GetEndPoint(1), loopItem.GetEndPoint(1));
                                        }
                                        else
                                        {
                                            var fam = YjBaseCommand.Doc.GetElement(pdxInfoItem.ElementId) as FamilyInstance;
                                            var box = fam.get_BoundingBox(viewPlan);
                                            var centerPoint = box.GetCenterPoint(0);
                                            var lastLine = Line.CreateBound(lineFirst.GetEndPoint(1), centerPoint);
                                            loop.Add(lastLine);
                                        }

                                        isCreated = true;
                                    }
                                }
                                catch (Exception)
                                {
                                    shows.Add(pPlanckLine);
                                    shows.Add(lineFirst);
                                }

                                // lineFirst is rebuilt from the stub end to its own end so the
                                // loop stays continuous. When the short-stub adjustment did not
                                // complete, the rebuilt line is recorded in dicBadLine.
                                lineFirst = Line.CreateBound(xPoint, lineFirst.GetEndPoint(1));
                                loop[0] = lineFirst;
                                if (
                                    isCreated == false
                                    )
                                {
                                    dicBadLine.Add(lineFirst);
                                }
                            }

                            if (
                                pPlanckLine != null
                                )
                            {
                                // The stub goes first in the loop, so each stored route starts at
                                // its slot on longLine. hit keeps the stub's length for the next
                                // route's stagger.
                                loop.Insert(0, pPlanckLine);
                            }
                            ///恢复数据
                            items[j].LoopLines = new List<Line>();
                            // LoopLines is given the edited loop, and this is what answer returns
                            // for the route.
                            items[j].LoopLines.AddRange(loop);
                            hit = pPlanckLine.Length;
                        }

                        if (
                            items.Count > 0
                            )
                        {
                            answer.AddRange(items);
                        }
                    }
                }
                #endregion
                #endregion
                #endregion
                // Assimilate merges the group's transactions into one undo step. It runs only when
                // no early return or exception occurred.
                transGroup.Assimilate();
            }
            }
            catch (Exception ex)
            {
                // Any exception outside the per-group handler is shown to the user, and the method
                // returns answer with whatever routes were added before it.
                JtException.ShowExceptionMessage(ex, null);
            }

            return answer;
        }
    }
}
