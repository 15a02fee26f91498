/*
 * Gives the fire hydrant placement command its geometric checks: door swing outlines, stair
 * lookup, pipe shifts at walls and the rule for whether a pipe may go at a point. GetDoorCurves
 * reads the door family name and its opening angle and width parameters. From them it builds each
 * leaf's opened line and the arc its tip sweeps, all at one height. IsPutPipe draws a 90 mm round
 * around a candidate point. For a staircase room it tests that round against a circle built on a
 * free edge of the half-space or access platform area, which GetAdjoinCurves finds. It then tests
 * the round against every door swing from GetDoorCurves. isYJofesst and GetRoomStairs are
 * standalone helpers that work on room boundary polygons flattened to one height.
 */
#region using

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.entity;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.utils;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
#endregion
namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd {
    ///<summary>
    ///消火栓自动布置
    ///</summary>
    public partial class AutoPlaceFireHydrantCmd:YjBaseCommand {

        #region 判断是否在阳台外墙靠近外部的那侧放置水管
        ///<summary>
        ///  根据阳台外墙调整水管线：交点外侧不在房间内时，将起点沿线方向偏移一个墙厚。
        ///</summary>
        public static Line isYJofesst(Document Doc,List<RoomCurveAndWallEntity> curveWalls,Line line,List<Curve> roomCurves,out StringBuilder catchMessage) {
            catchMessage = new StringBuilder();
            // The result is built on a copy, which UniteInsterLine and the wall shift below
            // replace, so the passed line keeps its own end points.
            Line newline = line.Copy();
            double z = line.GetEndPoint(0).Z;

            // The return value is not kept, so SetCurvesZ is relied on to move the list's own
            // curves to the line's start Z. This puts the polygon test below at one height.
            roomCurves.SetCurvesZ(z);
            foreach(var item in curveWalls) {
                if(item.RemainCurves != null && item.RemainCurves.Count > 0) {
                    if(item.RemainCurves.IsContains(line)) {//判断竖向的线是否在此处被阳台图元截图了。
                        continue;
                    }
                    foreach(var item2 in item.RemainCurves) {
                        Line insLine = item2.GetLine();
                        // A segment that coincides with the line within 0.01 is skipped, as it
                        // cannot cross the line at a single point.
                        if(!insLine.IsEqual(line,0.01)) {

                            XYZ pVXYZ;
                            if(CurveRelationUtil.IntersectCurve(line,insLine,out pVXYZ,true,false,false)) {
                                if(insLine.IsVertical(line)) {
                                    //判断是否是外界。
                                    pVXYZ = line.UniteInsterLine(ref newline,ref insLine);
                                    XYZ normal = ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.WaterXyz.GetVectorByLines(newline,insLine).GetNormal();
                                    // The probe point lies 300 mm from the joined intersection,
                                    // along the normal between the two lines. If the probe falls
                                    // outside the room polygon, that side of the crossing is
                                    // treated as outside.
                                    pVXYZ = pVXYZ + normal * JtUnitConversion.MmToFoot(300);
                                    if(!pVXYZ.IsInPolygon(roomCurves)) {
                                        // Uses the entity's first wall. The start point moves
                                        // along the line's own direction by that wall's width, so
                                        // a 200 mm wall moves the start 200 mm while the end stays
                                        // fixed.
                                        Wall wall = Doc.GetElement(item.Walls.FirstOrDefault()) as Wall;
                                        XYZ xYZ = newline.Direction.GetNormal();
                                        XYZ xyz2 = newline.GetEndPoint(0) + xYZ * wall.Width;
                                        newline = Line.CreateBound(xyz2,newline.GetEndPoint(1));
                                        // The break leaves only this entity's segment loop, so a
                                        // later entity can shift the start point again.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }


            return newline;
        }
        #endregion


        #region 获取门的打开方向
        /// <summary>
        /// 获取门的开启方向
        /// </summary>
        public static List<Curve> GetDoorCurves(FamilyInstance door,double z = 0) {

            string FamilyName = door.Symbol.FamilyName;

            List<Curve> lines = new List<Curve>();

            XYZ originDirection = door.FacingOrientation.GetNormal();
            // The door line is set to height z so that every returned curve lies in one plane with
            // the caller's test point.
            Line doorLine = door.GetWinDoorLine().UniteZ(z);
            XYZ doorLineDirection = doorLine.Direction.GetNormal();
            XYZ doorEndPoint = doorLine.GetEndPoint(0);
            XYZ doorEndPoint2 = doorLine.GetEndPoint(1);

            double angle = 0;

            // The opening angle comes from the instance parameter first, then from the type
            // parameter, and falls back to 90 degrees when both are missing or zero. The unit
            // symbol of the value string is left out; a string with no number makes double.Parse throw.
            if(door.GetParameter("开启角度") != null && FireHydrantUtil.ParseAngle(door.GetParameter("开启角度").AsValueString()) != 0) {
                angle = FireHydrantUtil.ParseAngle(door.GetParameter("开启角度").AsValueString());
            }
            else if(door.Symbol.GetParameter("开启角度") != null && FireHydrantUtil.ParseAngle(door.Symbol.GetParameter("开启角度").AsValueString()) != 0) {
                angle = FireHydrantUtil.ParseAngle(door.Symbol.GetParameter("开启角度").AsValueString());
            }
            else {

                angle = 90;
            }





            if(FamilyName.Contains("单扇门")) {

                Line line = null;

                // The thresholds read GetAngle in degrees. Under 100, the leaf rotates by the
                // opening angle; over 260, it rotates by 360 minus that angle. This sends the
                // swing to the side the facing direction points to.
                double dirAngle = originDirection.GetAngle(doorLineDirection,false);
                if(dirAngle < 100) {
                    line = doorLine.Rote(doorLine.GetEndPoint(0),angle.AngleToRadian(),false);
                }
                else if(dirAngle > 260) {
                    line = doorLine.Rote(doorLine.GetEndPoint(0),(360 - angle).AngleToRadian(),false);
                }


                XYZ lineLon = line.GetEndPoint(1);

                // Example: a 900 mm leaf opened 90 degrees puts lineLon 900 mm from the hinge. The
                // chord midpoint's direction from the hinge, scaled back to 900 mm, gives xYZ2 at
                // the 45 degree point of the swing.
                Line radius = Line.CreateBound(doorEndPoint2,lineLon);

                XYZ xYZ = radius.GetEvaluate();
                XYZ xYZ1 = Line.CreateBound(doorEndPoint,xYZ).Direction.GetNormal();

                XYZ xYZ2 = doorEndPoint + xYZ1 * doorLine.Length;

                // Arc.Create takes the two ends and a point between them, so the arc runs from the
                // closed tip to the open tip through xYZ2.
                Arc arc = Arc.Create(doorEndPoint2,lineLon,xYZ2);

                // Returned in the order: opened leaf, closed door line, swing arc.
                lines.Add(line);
                lines.Add(doorLine);
                lines.Add(arc);
            }
            else if(FamilyName.Contains("双扇门") && !FamilyName.Contains("门联窗") && !FamilyName.Contains("子母门")) {
                // Each half leaf is hinged at one end of the door line and reaches to the line's
                // midpoint. Each half then gets its own opened line and arc, built as in the
                // single leaf case.
                List<XYZ> points = new List<XYZ>() { doorEndPoint,doorEndPoint2 };
                XYZ xYZ = doorLine.GetEvaluate();

                foreach(var item in points) {
                    Line radius = Line.CreateBound(item,xYZ);

                    XYZ normal = radius.Direction.GetNormal();

                    Line line = null;

                    double dirAngle = originDirection.GetAngle(normal,false);
                    if(dirAngle < 100) {
                        line = radius.Rote(item,angle.AngleToRadian(),false);
                    }
                    else if(dirAngle > 260) {
                        line = radius.Rote(item,(360 - angle).AngleToRadian(),false);
                    }


                    XYZ lineLon = line.GetEndPoint(1);

                    Line radius2 = Line.CreateBound(radius.GetEndPoint(1),lineLon);

                    XYZ xYZ2 = radius2.GetEvaluate();
                    XYZ xYZ1 = Line.CreateBound(item,xYZ2).Direction.GetNormal();

                    XYZ xYZ3 = item + xYZ1 * radius.Length;

                    Arc arc = Arc.Create(xYZ,lineLon,xYZ3);

                    lines.Add(arc);
                    lines.Add(line);
                }

                lines.Add(doorLine);
            }
            else if(door.Symbol.Family.Name.Contains("子母门")) {
                // The frame width is read from the type only.
                double width = door.Symbol.GetParameter("门框宽度").AsDouble();


                List<XYZ> points = new List<XYZ>() { doorEndPoint,doorEndPoint2 };

                double width2 = 0;

                // The main leaf width comes from the instance, then from the type. With neither
                // present it stays 0, and the leaves meet at the frame width.
                if(door.GetParameter("母门宽度") != null) {
                    width2 = door.GetParameter("母门宽度").AsDouble();
                }
                else if(door.Symbol.GetParameter("母门宽度") != null) {
                    width2 = door.Symbol.GetParameter("母门宽度").AsDouble();
                }

                // The leaves meet at frame width plus main leaf width from the start. A 50 mm
                // frame and a 900 mm leaf on a 1300 mm door give leaves of 950 and 350 mm.
                XYZ endPoint = doorEndPoint + doorLineDirection * (width2 + width);

                foreach(var item in points) {
                    Line radius = Line.CreateBound(item,endPoint);

                    XYZ normal = radius.Direction.GetNormal();

                    Line line = null;

                    double dirAngle = originDirection.GetAngle(normal,false);
                    if(dirAngle < 100) {
                        line = radius.Rote(item,angle.AngleToRadian(),false);
                    }
                    else if(dirAngle > 260) {
                        line = radius.Rote(item,(360 - angle).AngleToRadian(),false);
                    }


                    XYZ lineLon = line.GetEndPoint(1);

                    Line radius2 = Line.CreateBound(radius.GetEndPoint(1),lineLon);

                    XYZ xYZ2 = radius2.GetEvaluate();
                    XYZ xYZ1 = Line.CreateBound(item,xYZ2).Direction.GetNormal();

                    XYZ xYZ3 = item + xYZ1 * radius.Length;

                    Arc arc = Arc.Create(endPoint,lineLon,xYZ3);

                    lines.Add(arc);
                    lines.Add(line);
                }

                lines.Add(doorLine);
            }
            else if(door.Symbol.Family.Name.Contains("门联窗")) {
                // The opening width comes from the first of three type parameters found, and stays
                // 0 if none exists.
                double width = 0;
                if(door.Symbol.GetParameter("门扇宽度") != null) {
                    width = door.Symbol.GetParameter("门扇宽度").AsDouble();
                }
                else if(door.Symbol.GetParameter("开启扇宽度") != null) {
                    width = door.Symbol.GetParameter("开启扇宽度").AsDouble();
                }
                else if(door.Symbol.GetParameter("门宽度") != null) {
                    width = door.Symbol.GetParameter("门宽度").AsDouble();
                }
                if(door.Symbol.Family.Name.Contains("双扇")) {
                    // Both ends are trimmed so the opening segment is width long and centred. A
                    // 2400 mm line with a 1500 mm opening loses 450 mm at each end. The trimmed
                    // line replaces the full door line in the result.
                    double length = (doorLine.Length - width) / 2;
                    doorEndPoint += doorLineDirection * length;
                    doorEndPoint2 += doorLineDirection.Negate() * length;

                    Line doorLine2 = Line.CreateBound(doorEndPoint,doorEndPoint2);

                    XYZ xYZ = doorLine2.GetEvaluate();

                    List<XYZ> points = new List<XYZ>() { doorEndPoint,doorEndPoint2 };

                    foreach(var item in points) {
                        Line radius = Line.CreateBound(item,xYZ);

                        XYZ normal = radius.Direction.GetNormal();

                        Line line = null;

                        double dirAngle = originDirection.GetAngle(normal,false);
                        if(dirAngle < 100) {
                            line = radius.Rote(item,angle.AngleToRadian(),false);
                        }
                        else if(dirAngle > 260) {
                            line = radius.Rote(item,(360 - angle).AngleToRadian(),false);
                        }


                        XYZ lineLon = line.GetEndPoint(1);

                        Line radius2 = Line.CreateBound(radius.GetEndPoint(1),lineLon);

                        XYZ xYZ2 = radius2.GetEvaluate();
                        XYZ xYZ1 = Line.CreateBound(item,xYZ2).Direction.GetNormal();

                        XYZ xYZ3 = item + xYZ1 * radius.Length;

                        Arc arc = Arc.Create(xYZ,lineLon,xYZ3);

                        lines.Add(arc);
                        lines.Add(line);
                    }

                    lines.Add(doorLine2);
                }
                else {
                    // The leaf runs across the wall along the facing direction, width long and
                    // centred on the door point. It pivots at point2, the end on the facing side.
                    XYZ midPoint = door.GetPoint();
                    XYZ point1 = midPoint + originDirection.Negate() * width / 2;
                    XYZ point2 = midPoint + originDirection * width / 2;

                    Line radius = Line.CreateBound(point1,point2);

                    Line line = null;

                    double dirAngle = originDirection.GetAngle(radius.Direction,false);
                    if(dirAngle < 100) {
                        line = radius.Rote(point2,angle.AngleToRadian(),false);
                    }
                    else if(dirAngle > 260) {
                        line = radius.Rote(point2,(360 - angle).AngleToRadian(),false);
                    }


                    // The pivot is the line's end 1, so the swung tip is read from end 0, unlike
                    // the other branches.
                    XYZ lineLon = line.GetEndPoint(0);

                    Line radius2 = Line.CreateBound(radius.GetEndPoint(0),lineLon);

                    XYZ xYZ2 = radius2.GetEvaluate();
                    XYZ xYZ1 = Line.CreateBound(point2,xYZ2).Direction.GetNormal();

                    XYZ xYZ3 = point2 + xYZ1 * radius.Length;

                    Arc arc = Arc.Create(point2,lineLon,xYZ3);

                    lines.Add(arc);
                    lines.Add(line);
                    lines.Add(radius);
                }
            }

            else if(door.Symbol.Family.Name.Contains("推拉门")) {
                // Sliding doors get their box outline lines instead of a swing. A family name
                // matching no branch returns an empty list.
                lines.AddRange(door.GetBoxLines(Doc));
            }

            return lines;
        }
        #endregion



        #region  GetRoomStairs  获取房间内的楼梯。
        /// <summary>
        ///  GetRoomStairs  获取位于房间内的楼梯。
        /// </summary>
        public static Stairs GetRoomStairs(List<Stairs> stairs,Room itemRoom) {
            Stairs roomStairs = null;
            try {
                // Only the first boundary loop is used, flattened to Z 0 so that the stair points
                // can be tested in plan.
                var segments = itemRoom.GetBoundarySegments(new SpatialElementBoundaryOptions()).FirstOrDefault();
                List<Curve> roomCurves = new List<Curve>();

                foreach(var segment in segments) {
                    roomCurves.Add(segment.GetCurve().GetLine().UniteZ(0));
                }

                foreach(var item in stairs) {
                    List<Curve> curves = GetStairsCurve(item);//获取楼梯线

                    // A stair is matched by the midpoint of its first curve. The first stair whose
                    // midpoint lies inside the room is returned.
                    XYZ po = curves.FirstOrDefault().GetEvaluate().UniteZ(0);
                    if(po.IsInPolygon(roomCurves)) {
                        roomStairs = item;
                        break;
                    }
                }
            }
            catch(Exception) { }


            // Returns null when no stair matches, or when any step above throws, as a room without
            // boundary segments does.
            return roomStairs;
        }
        #endregion




        #region  isPutPipe  是否放置水管。
        /// <summary>
        ///  isPutPipe  是否放置水管。
        /// </summary>
        public static void IsPutPipe(Document Doc,XYZ xYZ,Room room,ref bool isPutPipe) {
            Level level = room.Level;

            ViewPlan viewPlan = level.GetViewPlan(Doc,null,"建筑建模平面",null);

            // This 90 mm round around the candidate point is the shape tested against both the
            // staircase circle and every door swing below.
            Arc arc = xYZ.CreateRound(90.MmToFoot());

            // The flag is only cleared here, or set to true when it is already true, so a false
            // input always stays false.
            if(isPutPipe) {
                if(room.IsStaircase()) {
                    double z = xYZ.Z;
                    List<Curve> curves = room.GetCurve().MergeCollection();
                    JtCurve.Merge(ref curves,0.001);
                    curves.SetCurvesZ(z);

                    StringBuilder halfSpaceMessage;
                    List<Curve> halfSpaceCurves = FireHydrantUtil.HalfSpaceCurves(room,level,Doc,z,out halfSpaceMessage);

                    StringBuilder accPlatMessage, accPlatMessage2;
                    List<Curve> accPlatCurves = FireHydrantUtil.AccessPlatform(room,Doc,z,out accPlatMessage,out accPlatMessage2);

                    List<Curve> adjoinCurves = new List<Curve>();
                    // A point inside the half-space polygon is checked against that area's free
                    // edges. Any other point is checked against the access platform's free edges.
                    if(xYZ.IsInPolygon(halfSpaceCurves)) {
                        List<Line> lines;
                        GetAdjoinCurves(curves,halfSpaceCurves,out adjoinCurves,out lines);
                    }
                    else {
                        List<Line> lines;
                        GetAdjoinCurves(curves,accPlatCurves,out adjoinCurves,out lines);
                    }

                    // The first free edge becomes a circle's diameter: a 1200 mm edge gives a 600
                    // mm radius about its midpoint. A point 650 mm away lies outside, but its
                    // round crosses the circle, so it is refused; a point 700 mm away passes.
                    Line line = adjoinCurves.FirstOrDefault() as Line;
                    Arc radius = line.GetEvaluate().UniteZ(xYZ.Z).CreateRound(line.Length / 2);

                    bool ret = CurveRelationUtil.IntersectCurve(radius,arc,out var xVZ,false,true,false);
                    bool isInCircle = xYZ.IsInPolygon(new List<Curve> { radius });
                    if(!isInCircle) {
                        if(!ret) isPutPipe = true;
                        else isPutPipe = false;
                    }
                    else {
                        isPutPipe = false;
                    }
                }

            }

            // Each room door's swing, at the point's height, is tested against the round. The
            // first crossing clears the flag and stops both loops.
            if(isPutPipe) {
                List<FamilyInstance> doors = room.GetDoors(Doc);

                foreach(var item in doors) {
                    List<Curve> lines = GetDoorCurves(item,xYZ.Z);
                    foreach(var item2 in lines) {

                        if(item2.IsIntersect(arc)) {
                            isPutPipe = false;
                            if(!isPutPipe) {
                                break;
                            }
                        }
                    }

                    if(!isPutPipe) {
                        break;
                    }
                }
            }
        }
        #endregion

        #region  GetAdjoinCurves 获取不与roomcurves重合的线
        /// <summary>
        /// Splits the half-space edges by whether they run along the room boundary.
        /// copyHalfSpaceCurves keeps copies of the edges that are not parallel to, and overlapping,
        /// any room line. newLine collects the overlapping edges, moved to that room line's Z.
        /// Every curve is cast to Line, so both lists are expected to hold straight segments.
        /// </summary>
        public static void GetAdjoinCurves(List<Curve> roomCurves,List<Curve> halfSpaceCurves,out List<Curve> copyHalfSpaceCurves,out List<Line> newLine) {
            copyHalfSpaceCurves = halfSpaceCurves.CopyCurves();
            newLine = new List<Line>();
            foreach(var curve in roomCurves) {
                Line roomLine = curve as Line;
                for(int i = 0;i < copyHalfSpaceCurves.Count;i++) {
                    Line aLine = copyHalfSpaceCurves[i] as Line;
                    aLine = aLine.UniteZ(roomLine.GetEndPoint(0).Z);
                    if(roomLine.IsParallel(aLine) && roomLine.GetOverlappingLine(aLine) != null) {
                        // Setting i to -1 makes the loop's increment restart the scan at index 0,
                        // so no entry is missed when later items shift down.
                        copyHalfSpaceCurves.Remove(copyHalfSpaceCurves[i]);
                        //i删除之后刷新i的坐标
                        i = -1;

                        continue;
                    }
                }

                // This scans the unmodified list, so an edge that overlaps two room lines is added
                // twice.
                foreach(var curve2 in halfSpaceCurves) {
                    Line aLine = curve2 as Line;
                    aLine = aLine.UniteZ(roomLine.GetEndPoint(0).Z);

                    if(roomLine.IsParallel(aLine) && roomLine.GetOverlappingLine(aLine) != null) {
                        newLine.Add(aLine);
                        continue;
                    }
                }
            }
        }
        #endregion
    }

}
