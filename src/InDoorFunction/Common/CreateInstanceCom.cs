/*
 * Places a new fitting family instance on a room wall for each given fixture, keeping it clear of
 * door and window outlines and of other water elements. CreateInstancesByPoint drives the work: it
 * takes the room of the first fixture and casts a probe line from a reference point along each
 * fixture's facing direction. GetInterWallAndPoint finds the wall that probe hits. IsWallAccord
 * checks the hit point against door and window outlines; when it fails, IsSideAppro and IsCorrect
 * try the two perpendicular directions. The point is then nudged along the wall, and the instance
 * is created and turned in its own transaction before its link to the fixture is stored.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.ResidentialWaterMonomer.FormUtil.entity;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.ResidentialWaterMonomer.InDoorFunction.utils;
using ObnoRex.RevitCommon.FunctionalModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObnoRex.ResidentialWaterMonomer.InDoorFunction.Common
{
    /// <summary>
    /// 避免出现与门窗区域和规定区域内部相交.
    /// </summary>
    public class CreateInstanceCom
    {
        /// <summary>
        /// Elevation of the room's level, assigned by CreateInstancesByPoint before any probe is
        /// built. IsSideAppro also reads it for its probe lines, so it must be called after that
        /// assignment; the -1 start value holds until then.
        /// </summary>
        private double z = -1;

        /// <summary>
        /// Returns true only when every fixture got an instance. childCount starts at 0 and each
        /// skipped or failed fixture lowers it, so with three fixtures and one skipped it ends at
        /// -1 and the result is false. ele collects the id and family name of fixtures whose
        /// creation threw. Con, when given, is recorded as the connector id. referPoint, when
        /// given, is the probe start for all fixtures.
        /// </summary>
        public bool CreateInstancesByPoint(Document Doc,
            List<FamilyInstance> baseInstances, FamilySymbol needSymbol,
            out StringBuilder cathMessage, out StringBuilder userMessage,out List<Elemente>ele
            ,Connector Con=null,XYZ referPoint = null)
        {
            ele = new List<Elemente>();
            FamilyInstance currentFamily = null;

            bool excuteSuccess = false;

            int childCount = 0;

            cathMessage = new StringBuilder();
            userMessage = new StringBuilder();

            FamilyInstance newFamilyInstance = null;

            try
            {
                // The room, level, plan view and wall list all come from the first fixture, so
                // every fixture is placed against that room's walls. An empty list makes First
                // throw into the outer catch.
                Room room = baseInstances.First().Room;

                if (room == null)
                {
                    userMessage.AddLine("请查看,该元素是否在房间内");
                    return excuteSuccess;
                }

                Level level = room.Level;
                ViewPlan viewPlan = room.GetViewPlan(Doc, null, "给排水建模平面", null);
                // Probe lines and wall lines are flattened to this elevation so they meet in one
                // horizontal plane.
                z = level.Elevation;

                List<Dictionary<Wall, Curve>> outWallsCurves = room.GetWallAndCurve(Doc);

                bool ownPoint = referPoint == null;
                foreach (FamilyInstance basSink in baseInstances)
                {
                    // offset is the height of the new fitting. It is compared with door, window
                    // and element offsets below and passed to the instance creation.
                    var offset = CreateAngleValueUtil.GetAngleValueOffet(basSink);

                    currentFamily = basSink;

                    Wall wall = null;

                    // With no point passed in, each fixture probes from its own point.
                    if (ownPoint)
                    {
                        referPoint = basSink.GetPoint();
                    }

                    Wall wall1 = null;

                    XYZ placePoint = null;

                    XYZ instanceVector = basSink.FacingOrientation.GetNormal();

                    // The probe ends at GetExtendPoint(…, 10) along the facing direction, with
                    // both ends at z. A wall beyond its end is not hit, and the fixture is then
                    // skipped.
                    Line vectorLine = Line.CreateBound(referPoint.UniteZ(z), referPoint.GetExtendPoint(instanceVector, 10).UniteZ(z));

                    GetInterWallAndPoint(outWallsCurves, vectorLine, ref placePoint, ref wall);

                    if (wall == null)
                    {
                        userMessage.AddLine("请查看,未找到放置墙");
                        childCount--;
                        continue;
                    }

                    // A wall is rejected when the hit point falls on a door or window box set
                    // lower than the new fitting's offset. In that case the perpendicular walls
                    // are tried instead; with none accepted the fixture is reported and skipped.
                    bool boolCorrect = IsWallAccord(Doc, room, wall, viewPlan, placePoint, offset);

                    if (!boolCorrect)
                    {
                        IsSideAppro(Doc, instanceVector, referPoint, outWallsCurves, room, viewPlan, offset, out StringBuilder sideMessage, ref wall, ref placePoint);
                        userMessage.Append(sideMessage);
                        if (sideMessage.Length > 0)
                        {
                            childCount--;
                            continue;
                        }
                    }
                    else
                    {
                        // wall1 is set only when the first wall found along the facing direction
                        // is accepted. The toilet sideways shift below runs only in that case, and
                        // only with a point passed in, whose side it steps toward.
                        wall1 = wall;
                    }

                    // Looks up the chosen wall's room boundary curve, because placePoint is
                    // shifted along that curve rather than along the wall's location line.
                    Curve curves2 = null;

                    foreach (Dictionary<Wall, Curve> roomWallCurve in outWallsCurves)
                    {
                        bool boolCurve = false;
                        foreach (KeyValuePair<Wall, Curve> pairs in roomWallCurve)
                        {
                            if (pairs.Key.Id == wall.Id)
                            {
                                curves2 = pairs.Value;
                                boolCurve = true;
                                break;
                            }
                        }

                        if (boolCurve)
                        {
                            break;
                        }
                    }

                    // For a straight curve, Tessellate yields its two end points. curvePrint is
                    // the one nearest placePoint and curvePrint2 is the other, so curveLineEnd
                    // points from the near end toward the far end.
                    XYZ curvePrint = null;
                    double curveDistancePrint = double.MaxValue;

                    foreach (XYZ curveV in curves2.Tessellate())
                    {
                        double curveDistance = curveV.DistanceTo(placePoint);

                        if (curveDistance < curveDistancePrint)
                        {
                            curveDistancePrint = curveDistance;
                            curvePrint = curveV;
                        }
                    }

                    XYZ curvePrint2 = null;
                    foreach (XYZ curveV in curves2.Tessellate())
                    {
                        if (!JtXYZ.IsEqual(curveV, curvePrint, 0.001))
                        {
                            curvePrint2 = curveV;
                            break;
                        }
                    }

                    Line curveLineEnd = Line.CreateBound(curvePrint, curvePrint2);
                    // A point closer than 40 mm to the near end is pushed 50 mm (50/304.8 ft)
                    // inward along the wall. For example, a point on the curve 30 mm from the end
                    // moves to about 80 mm from it.
                    if (placePoint.DistanceTo(curvePrint.UniteZ(placePoint.Z)) < JtUnitConversion.MmToFoot(40))
                    {            
                        placePoint = placePoint + curveLineEnd.Direction * (double)(50 / 304.8);
                    }

                    // Each valid water element of the room is checked once, in list order. A shift
                    // made for one element is not rechecked against elements visited before it,
                    // and the base fixture and pipe fittings are skipped.
                    List<ElementId> elementIds = room.GetAllElements(Doc);

                    foreach (ElementId elementId in elementIds)
                    {
                        if (basSink.Id.IsEquals(elementId))
                        {
                            continue;
                        }

                        Element movingElement = Doc.GetElement(elementId);

                        //寻找需要避免的元素
                        //管道构建 - 其他判断方向的,不需要避让

                        if (!WaterElementId.IsValid(movingElement, Doc))
                        {
                            continue;
                        }

                        BuiltInCategory builtInCategory = (BuiltInCategory)movingElement.Category.Id.IntegerValue;

                        if (movingElement.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting)
                        {
                            continue;
                        }

                        List<Line> boxLines = JtFamilyInstance.GetBoxLines(movingElement as FamilyInstance, Doc);

                        List<Curve> curves = new List<Curve>();
                        boxLines.ForEach(x => curves.Add(x));

                        XYZ movingPoint = JtElement.GetPoint(movingElement).UniteZ(placePoint.Z);

                        double minDistance = movingPoint.DistanceTo(placePoint);

                        // An element whose insertion point, flattened to placePoint's height, lies
                        // within 40 mm is cleared by a 100 mm step (two 50 mm units) along the
                        // wall direction.
                        if (minDistance < JtUnitConversion.MmToFoot(40))
                        {
                            placePoint = placePoint + (curveLineEnd.Direction * JtUnitConversion.MmToFoot(50) * 2);
                        }
                        else
                        {

                            // Otherwise the point moves only when it lies inside the element's box
                            // outline and the element sits lower than the new fitting's offset. An
                            // element at or above that offset is left alone.
                            bool isInLine = placePoint.IsInPolygon(curves);
                            if (isInLine)
                            {
                                //需要判断距离

                                double movingPointConstant = movingElement.GetElementOffset();

                                //如果偏移小于-- 整体往外移动10CM
                                if (movingPointConstant < offset)
                                {
                                    placePoint = placePoint + (curveLineEnd.Direction * JtUnitConversion.MmToFoot(50) * 2);
                                }
                                else
                                {
                                    continue;
                                }

                                continue;
                            }
                        }

                    }

                    if (wall1 != null && !ownPoint)
                    {
                        string familyName = basSink.Symbol.FamilyName;

                        if (familyName.Contains("马桶") || familyName.Contains("坐便") || familyName.Contains("蹲便"))
                        {                     
                            // crossLine runs along the wall from the fixture's own projection
                            // toward the projection of the passed-in point, so nextPlace steps 100
                            // mm toward that side.
                            var p1 = basSink.GetPoint();
                            Line wallCurveLine = wall.GetCurve().GetLine();
                            var project = wallCurveLine.Project(p1).XYZPoint;

                            var loworPoint = wallCurveLine.Project(referPoint).XYZPoint.UniteZ(project.Z);

                            // Line.CreateBound rejects points closer than Revit's short-curve
                            // tolerance. If both projections coincide, the exception reaches the
                            // outer catch and ends the remaining fixtures.
                            Line crossLine = Line.CreateBound(project, loworPoint);
                            var nextPlace = placePoint + crossLine.Direction * 100.GetMm2Foot();

                            // The step is kept only when it stays inside the room (tested at the
                            // room point's height) and lies at least 20 mm from the near wall end.
                            // Otherwise the point jumps the other way by 100 mm plus twice
                            // crossLine's length; for projections 300 mm apart that is 100 + 2×300
                            // = 700 mm.
                            if (room.IsPointInRoom(nextPlace.UniteZ(room.GetPoint().Z)))
                            {
                                //过于靠近
                                if (curvePrint.UniteZ(nextPlace.Z).DistanceTo(nextPlace) < JtUnitConversion.MmToFoot(20))
                                {
                                    placePoint = placePoint + crossLine.Direction.Negate() * (double)(100.GetMm2Foot() + crossLine.Length * 2);
                                }
                                else
                                {
                                    placePoint = nextPlace;
                                }

                            }
                            else
                            {
                                placePoint = placePoint + crossLine.Direction.Negate() * (double)(100.GetMm2Foot() + crossLine.Length * 2);
                            }
                        }
                    }

                    DFAngleValueInfoEntity cloudAngle = new DFAngleValueInfoEntity();
                    // One transaction per fixture. It is rolled back when this fixture added text
                    // to cathMessage, so a failed fixture does not roll back the later ones.
                    int messageLength = cathMessage.Length;
                    using (Transaction tr = new Transaction(Doc, "创建"))
                    {
                        tr.Start();

                        try
                        {
                            using (SubTransaction sub1 = new SubTransaction(Doc))
                            {
                                sub1.Start();

                                // sub1 creates the instance hosted on the chosen wall at the
                                // level, using the fitting offset. sub2 then corrects its facing.
                                newFamilyInstance = WaterFamilyInstance.CreateFamilyInstance(Doc, placePoint,
                                needSymbol, wall, level, offset);

                                sub1.Commit();
                            }
                            using (SubTransaction sub2 = new SubTransaction(Doc))
                            {
                                sub2.Start();
                                //处理角度值

                                XYZ newInstanceVector = newFamilyInstance.FacingOrientation.GetNormal();
                                
                                // The target facing is the direction from the point's projection
                                // on the wall's location line back to the point, which is toward
                                // the side of the wall line where the point lies. The instance is
                                // turned about a vertical axis built at placePoint by the angle
                                // between its current facing and that target.
                                placePoint = placePoint.UniteZ(level.Elevation);
                                var projectPlace = placePoint.GetProject(wall.GetCurve().GetLine());
                                XYZ orractInstanceVector = Line.CreateBound(projectPlace, placePoint).Direction.GetNormal();
                                double diffAngle = newInstanceVector.GetAngle(orractInstanceVector);
                                
                                // A -1 result from GetAngle is taken as no rotation. The angle is
                                // passed through AngleToRadian because RotateElement expects
                                // radians.
                                if (diffAngle == -1)
                                {
                                    diffAngle = 0;
                                }

                                Line axisLine = placePoint.GetAxisRotation(XYZ.BasisZ);

                                ElementTransformUtils.RotateElement(Doc, newFamilyInstance.Id, axisLine, diffAngle.AngleToRadian());

                                sub2.Commit();
                            }


                            if (newFamilyInstance != null)
                            {
                                // cloudAngle links the new instance to its base fixture and
                                // connector. A single space is stored when no connector is given.
                                cloudAngle.ElementId = newFamilyInstance.Id.ToString();
                                cloudAngle.MemberId = basSink.Id.ToString();

                                if (Con!=null)
                                {
                                    cloudAngle.MemberConId = Con.Id.ToString();
                                }
                                else
                                {
                                    cloudAngle.MemberConId = " ";
                                }
                               
                            }
                            else
                            {
                                childCount--;
                            }

                        }
                        catch (Exception ex)
                        {
                            // A failure in either sub-transaction counts against the run. The
                            // fixture's id and its '族' parameter text go to ele so the caller can
                            // list it, and the text added to cathMessage triggers the rollback
                            // below.
                            childCount--;
                            //失败方法
                            cathMessage.AddLine(ex.ExceptionMessage());
                            userMessage.AddLine("创建失败。\tId：" + basSink.Id);
                            Elemente elE = new Elemente();
                            elE.Id = basSink.Id.IntegerValue;
                            elE.Name = basSink.GetParameter( "族").AsValueString();
                            ele.Add(elE);
                        }

                        if (cathMessage.Length > messageLength)
                        {
                            tr.RollBack();
                        }
                        else
                        {
                            tr.Commit();

                            // The link is saved after the commit, outside any transaction this
                            // method opened.
                            StoreDateInfoRepair.RevitDateSet(Doc, newFamilyInstance.Id, cloudAngle);
                        }
                    }
                }

                // Any decrement from a skip or failure makes the run fail, but fixtures placed
                // earlier stay committed.
                if (childCount < 0)
                {
                    excuteSuccess = false;
                }
                else
                {
                    excuteSuccess = true;
                }
            }
            catch (Exception ex)
            {
                // An exception outside a fixture's own try stops the loop, and fixtures already
                // committed remain. currentFamily names the fixture being handled, or nothing if
                // the first one had not started.
                cathMessage.AddLine(ex.ExceptionMessage());
                userMessage.AddLine("创建失败。\tId：" + currentFamily?.Id);
            }

            return excuteSuccess;
        }


        /// <summary>
        /// 墙面发生变化以及点位发生变化
        /// </summary>
        /// <param name="outWallsCurves"> 房间内墙的集合</param>
        /// <param name="instanceVector">基础定位线</param>
        /// <param name="wall">墙实体</param>
        /// <param name="projectPoint">基础定位线与墙的交点</param>
        public void IsSideAppro(Document Doc, XYZ instanceVector, XYZ referPoint, List<Dictionary<Wall, Curve>> outWallsCurves, Room room, ViewPlan viewPlan, double offset, out StringBuilder userMessage, ref Wall wall, ref XYZ projectPoint)
        {
            // A fresh builder for this search's messages; the caller appends it to its own.
            userMessage = new StringBuilder();

            //instanceVector的方向方向90 ° / instanceVector的反向90°

            double radium = Math.PI / 2.0;

            // Both sideways directions come from a π/2 turn: turning the facing vector gives one
            // side, and turning its negation gives the opposite side.
            XYZ newAngleVector = instanceVector.GetRoteOration(radium);
            XYZ revertAngleVector = instanceVector.Negate().GetRoteOration(radium);

            // Each side probe runs 10 internal units (feet) from referPoint at the shared z, so z
            // must already hold the level elevation.
            Line newAngleVectorLine = Line.CreateBound(referPoint.UniteZ(z), (referPoint + newAngleVector * 10).UniteZ(z));
            Line revertAngleVectorLine = Line.CreateBound(referPoint.UniteZ(z), (referPoint + revertAngleVector * 10).UniteZ(z));

            XYZ newProjectPoint = null;
            XYZ revertProjectPoint = null;

            Wall newWall = null;
            Wall revertWall = null;

            GetInterWallAndPoint(outWallsCurves, newAngleVectorLine, ref newProjectPoint, ref newWall);
            GetInterWallAndPoint(outWallsCurves, revertAngleVectorLine, ref revertProjectPoint, ref revertWall);

            if (newWall != null && revertWall != null)
            {
                Wall wall1 = null;
                XYZ projectPoint3 = null;

                Wall wall2 = null;
                XYZ projectPoint4 = null;

                // When both sides hit a wall, the wall whose line is nearer the reference point is
                // tried first. The farther one is tried only if the nearer is rejected, and a tie
                // prefers the newAngleVector side.
                double distance1 = newWall.GetCurve().GetLine().Distance(referPoint);
                double distance2 = revertWall.GetCurve().GetLine().Distance(referPoint);

                if (distance1 > distance2)
                {
                    wall1 = revertWall;
                    projectPoint3 = revertProjectPoint;

                    wall2 = newWall;
                    projectPoint4 = newProjectPoint;
                }
                else
                {
                    wall1 = newWall;
                    projectPoint3 = newProjectPoint;

                    wall2 = revertWall;
                    projectPoint4 = revertProjectPoint;
                }

                // 墙体不符合规则
                bool boolCorrect = IsWallAccord(Doc, room, wall1, viewPlan, projectPoint3, offset);

                if (!boolCorrect)
                {
                    // On success, wall and projectPoint are overwritten. On rejection they keep
                    // the caller's values and userMessage holds the reason, which is how the
                    // caller detects failure.
                    IsCorrect(Doc, room, wall2, projectPoint4, viewPlan, offset, out userMessage, ref wall, ref projectPoint);
                }
                else
                {
                    wall = wall1;
                    projectPoint = projectPoint3;
                }
            }
            else if (newWall != null && revertWall == null)
            {
                // With only one side hit, that wall alone decides the result.
                IsCorrect(Doc, room, newWall, newProjectPoint, viewPlan, offset, out userMessage, ref wall, ref projectPoint);
            }
            else if (revertWall != null && newWall == null)
            {
                IsCorrect(Doc, room, revertWall, revertProjectPoint, viewPlan, offset, out userMessage, ref wall, ref projectPoint);
            }
            else
            {
                userMessage.AddLine("找不到合适位置放置构建");
            }
        }

        /// <summary>
        /// Copies wall1 and placePoint into the ref outputs when IsWallAccord accepts them.
        /// Otherwise it leaves the outputs unchanged and writes one message line, so callers test
        /// the message length rather than a return value.
        /// </summary>
        public void IsCorrect(Document Doc, Room room, Wall wall1, XYZ placePoint, ViewPlan viewPlan, double offset, out StringBuilder userMessage, ref Wall wall, ref XYZ projectPoint)
        {
            userMessage = new StringBuilder();
            bool boolCorrect = IsWallAccord(Doc, room, wall1, viewPlan, placePoint, offset);

            if (!boolCorrect)
            {
                userMessage.AddLine("找不到合适位置放置构建");
            }
            else
            {
                wall = wall1;
                projectPoint = placePoint;
            }
        }

        /// <summary>
        /// Returns false only when projectPoint falls inside or on the outline of a door or window
        /// on this wall whose host offset is below offset. For example, with offset 1.5 a window at
        /// 3 passes, while a door at 0 fails. A room without doors or windows, or a null per-wall
        /// list, passes.
        /// </summary>
        public bool IsWallAccord(Document Doc, Room room, Wall wall, ViewPlan viewPlan, XYZ projectPoint, double offset)
        {
            var boolCorrect = true;

            List<FamilyInstance> doorWindowList = room.GetDoorWindows(Doc);
            if (doorWindowList.Count == 0)
            {
                return boolCorrect;
            }

            // Only doors and windows that the helper associates with the tested wall are examined.
            List<FamilyInstance> doorWindowWallList = WaterWall.GetDoorWindowsDoorByWall(wall, doorWindowList);

            if (doorWindowWallList != null)
            {
                foreach (FamilyInstance doorWindow in doorWindowWallList)
                {
                    //获取 门窗的几何包围
                    List<Line> boxLines = JtFamilyInstance.GetBoxLines(doorWindow, Doc);

                    List<Curve> curves = new List<Curve>();
                    boxLines.ForEach(x => curves.Add(x));

                    bool boolIn = false;

                    // A point lying on an outline edge counts as a hit, the same as a point in the
                    // interior.
                    if (projectPoint.IsInPolygon(curves))
                    {
                        boolIn = true;
                    }
                    else
                    {
                        foreach (Curve curve in curves)
                        {
                            if (projectPoint.IsInLine(curve))
                            {
                                boolIn = true;
                                break;
                            }
                        }
                    }

                    if (boolIn)
                    {
                        //需要判断距离

                        double doorWindowConstant = doorWindow.get_Parameter(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM).AsDouble();

                        // The first low door or window ends the scan. One at or above offset does
                        // not clear the point, so the remaining ones are still checked.
                        if (doorWindowConstant < offset)
                        {
                            boolCorrect = false;
                            break;
                        }

                        continue;
                    }
                }
            }

            return boolCorrect;
        }



        #region 获取room点

        /// <summary>
        /// Takes the first wall, in list order, whose location line flattened to the probe's height
        /// meets the probe; walls are not ranked by distance. The returned point is the
        /// intersection projected onto that wall's room boundary curve. With no hit, both ref
        /// arguments keep their incoming values, so callers pass null and test for it.
        /// </summary>
        public void GetInterWallAndPoint(List<Dictionary<Wall, Curve>> outWallsCurves, Line vectorLine, ref XYZ projectPoint, ref Wall wall)
        {
            //根据最近墙寻找相交点,需要判断连接点
            foreach (Dictionary<Wall, Curve> roomWallCurve in outWallsCurves)
            {
                bool boolCurve = false;
                foreach (KeyValuePair<Wall, Curve> pairs in roomWallCurve)
                {
                   // The probe's height is read via GetEvaluate so each wall segment is rebuilt in
                   // the probe's plane before intersecting.
                   double z2 = vectorLine.GetEvaluate().Z;

                    Line wallLine = pairs.Key.GetCurve().GetLine();
                    XYZ startPoint = wallLine.GetEndPoint(0).UniteZ(z2);
                    XYZ endPoint = wallLine.GetEndPoint(1).UniteZ(z2);

                    Line newWallLine = Line.CreateBound(startPoint, endPoint);

                    XYZ projectPoint1 = vectorLine.GetIntersectionPoint(newWallLine);

                    if (projectPoint1 != null)
                    {
                        projectPoint = projectPoint1.GetProject(pairs.Value.GetLine());
                        wall = pairs.Key;
                        boolCurve = true;
                        break;
                    }
                }

                if (boolCurve)
                {
                    break;
                }
            }
        }
        #endregion
    }
}
