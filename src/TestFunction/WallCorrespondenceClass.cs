/*
 * Builds room outline lines for a fixed set of Revit rooms and draws them as green detail curves.
 * DoWork passes the rooms to GetRoomLines. GetRoomLines first calls GetRoomLineList2, which reads
 * each room's boundary segments, splits walls around doors shared between rooms, rounds and
 * deduplicates the lines, and bridges open ends. GetRoomLines then groups the lines into outlines
 * and shifts each line by an offset; lines at door gaps get a reduced offset.
 * HandLineRemainsConnected rejoins neighbouring lines at their intersections. Finally only closed
 * areas and lines with both ends connected are kept. Errors are passed back through two
 * StringBuilder out parameters rather than thrown.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    /// <summary>
    /// With TransactionMode.Manual, Revit opens no transaction for this command, so any change to
    /// the model, such as adding detail curves, has to happen inside a transaction opened by the
    /// called code.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class WallCorrespondenceClass : YjBaseCommand
    {
        /// <summary>
        /// Runs the whole pipeline once on the listed rooms, draws the result, and then shows any
        /// collected messages. Every path, including the catch, returns Result.Succeeded, so Revit
        /// never receives a failed or cancelled result from this command.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                // These fixed element ids are looked up in the active document; the command only
                // works on a model that contains rooms with these ids.
                List<int> intList = new List<int>() { 3463780, 3463784, 3476211, 3484186, 3487706, 3487921, 3489488, 3489598, 3489669 };
                List<Room> rooms = new List<Room>();//闭合房间集合

                foreach (int dd in intList)
                {
                    // The as cast yields null when the id is missing or is not a Room, and rooms
                    // receives whatever the cast returns.
                    Room rm = Doc.GetElement(new ElementId(dd)) as Room;
                    rooms.Add(rm);
                }

                // Z is the elevation of the active view's generating level, so the active view
                // must have one, as plan views do. The offset dis is 200 mm converted to feet,
                // about 0.656 ft, which is the default shift for every outline line.
                List<Line> dgg = GetRoomLines(Doc, rooms, Doc.ActiveView.GenLevel.Elevation, JtUnitConversion.MmToFoot(200),
  out StringBuilder catchMessage, out StringBuilder userMessage);



                // The final lines are drawn as detail curves coloured pure green (RGB 0, 255, 0),
                // with "aa" passed as the name argument.
                ElectricCreateClass.CreateDetailCurve(Doc, dgg, "aa", new Autodesk.Revit.DB.Color(0, 255, 0));

                // Caught exception text and user-facing text are shown in separate dialogs, so one
                // run can open up to two dialogs.
                if (catchMessage.Length > 0)
                {
                    TaskDialog.Show("1", catchMessage?.ToString());
                }

                if (userMessage.Length > 0)
                {
                    TaskDialog.Show("1", userMessage?.ToString());
                }




            }
            catch (Exception ex)
            {
                // Any exception thrown by the steps above ends here; the dialog is the only
                // signal, because the method still returns Succeeded.
                JtException.ShowExceptionMessage(ex);
            }
            return Result.Succeeded;
        }



        /// <summary>
        /// Returns the outline lines after the wall and door correction and the offset. Z is the
        /// plane that room points are flattened to for the inside tests, and dis is the default
        /// offset per line. The steps are: take the corrected wall lines, group them into outlines,
        /// choose one reference outline, give each line of each group an offset direction and
        /// distance, move and reconnect the lines, keep only closed areas, and then remove lines
        /// that have a free end.
        /// </summary>
        public List<Line> GetRoomLines(Document Doc, List<Room> rooms, double Z, double dis, out StringBuilder catchMessage, out StringBuilder userMessage)
        {
            //墙核对后房间线集合
            List<Line> roomLines = new List<Line>();

            // Both builders are created before the try, so a caller always gets non-null builders
            // even when an exception is caught below.
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();

            try
            {
                // Each returned entity carries its wall line, the id of the source element, the
                // door it was cut for (if any), a crack flag, and the gap distance measured at
                // that door end.
                List<WallCorrespondenceEntity> roomCurveList = GetRoomLineList2(rooms, Doc, Z,
    out StringBuilder a2, out StringBuilder b2);

                // Messages from the nested call are copied into this method's builders, so the
                // caller sees one combined set.
                if (a2.Length > 0)
                {
                    catchMessage.AddLine(a2);
                }

                if (b2.Length > 0)
                {
                    userMessage.AddLine(b2);
                }

                List<Curve> curves = new List<Curve>();

                // Only the geometry goes into grouping; the crack flags and distances reach the
                // offset step through gapOffsets, which is matched back by line equality.
                roomCurveList.ForEach(x => curves.Add(x.wallCurve));

                // CombinationLine splits the lines into groups, and each inner list is handled
                // below as one outline. When there is more than one group, one of them must be
                // chosen as the reference outline.
                List<List<Line>> roomLineGroup = WaterLine.GetLinesByCurves(curves).CombinationLine();

                //水系统控制设备扣减

                    Dictionary<Line, double> gapOffsets = new Dictionary<Line, double>();

                    // Crack entities sit at door openings, and their offset is reduced by the gap
                    // already present there. Example: with dis = 0.656 ft and distance = 0.5 ft
                    // the offset is 0.156 ft. When distance is larger than dis, the offset is 0
                    // and the line is left unmoved.
                    foreach (var roomCurveEntity in roomCurveList)
                    {
                        if (roomCurveEntity.isCrack)
                        {
                            if (roomCurveEntity.distance <= dis)
                            {
                                gapOffsets.Add(roomCurveEntity.wallCurve.GetLine(), dis - roomCurveEntity.distance);
                            }


                            else
                            {
                                gapOffsets.Add(roomCurveEntity.wallCurve.GetLine(), 0);
                            }
                        }
                    }

                    //计算出来的房间分多组，重新划分数组，取包含客卫房间的那一组
                    List<Curve> WaterCurves1 = new List<Curve>();



                    // WaterCurves1 becomes the reference outline. Each line's offset direction is
                    // chosen by testing which of its sides falls inside this outline.
                    if (roomLineGroup.Count > 1)
                    {
                        XYZ xyz = null;
                        foreach (var rom in rooms)
                        {
                            // The first room that IsLivingRoom accepts sets the probe point; later
                            // living rooms are ignored.
                            if (rom.IsLivingRoom())
                            {
                                xyz = rom.GetPoint();
                                break;
                            }
                        }

                        if (xyz == null)
                        {
                            // With no living room, the first group whose dictionary value is false
                            // becomes the reference. If no group qualifies, WaterCurves1 stays
                            // empty.
                            var dic = ElectricLine.GetLineExpansionMethod(roomLineGroup, false);

                            foreach (var itemgroup in dic)
                            {
                                if (!itemgroup.Value)
                                {

                                    WaterCurves1 = WaterLine.GetCurvesByLines(itemgroup.Key);
                                    break;

                                }
                            }
                        }

                        else
                        {
                            foreach (var itemgroup in roomLineGroup)
                            {
                                var curves1 = WaterLine.GetCurvesByLines(itemgroup);
                                // The room point is moved to height Z so the point-in-polygon test
                                // runs in the same plane as the outline lines. The first group
                                // that contains it is taken.
                                if (xyz.UniteZ(Z).IsInPolygon(curves1, false))
                                {
                                    WaterCurves1 = curves1;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A single group is its own reference outline.
                        WaterCurves1 = WaterLine.GetCurvesByLines(roomLineGroup.First());
                    }

                    // Lines for which no side qualifies are collected here across all groups. They
                    // bypass offsetting and the closed-area filter and are added back to the
                    // result at the end.
                    List<Line> unmovedLines = new List<Line>();

                    // Each group is offset on its own, and the lines it produces are appended to
                    // roomLines. Only after all groups are done are the lines split and filtered
                    // together.
                    foreach (var item in roomLineGroup)
                    {
                        List<Curve> WaterCurves = WaterLine.GetCurvesByLines(item);
                        bool IsInclude = false;

                        int IsIncursave = 0;

                        //判断这一组中是否包含客卫，客卫曲线要加到另一组房间中
                        foreach (var Waterer in WaterCurves1)
                        {
                            // Counts how many reference-outline lines also appear in this group.
                            // IsInclude is set only when every one of them does. Example: for a
                            // reference outline of 4 lines that are all present here, IsIncursave
                            // reaches 4 and equals the count.
                            if (item.IsContains(Waterer.GetLine()))
                            {
                                IsIncursave++;
                                continue;
                            }

                        }

                        if (IsIncursave == WaterCurves1.Count)
                        {
                            IsInclude = true;
                        }



                        //排布方式为线 暂放的逻辑为前两点并且在区域内就作为start
                        WaterCurves.LineGroupSorting(null, 0.001);

                        Dictionary<Curve, Dictionary<XYZ, double>> lineDic = new Dictionary<Curve, Dictionary<XYZ, double>>();


                        // For each line, two probe points are placed 0.2 ft to either side of the
                        // point returned by GetEvaluate. The side that passes the inside test
                        // becomes the offset direction, stored in start.
                        for (int i = 0; i < WaterCurves.Count; i++)
                        {
                            Line line = WaterCurves[i].GetLine();
                            XYZ start = null;
                            var mid = line.GetEvaluate();
                            XYZ start1 = line.GetEndPoint(0);
                            XYZ end1 = line.GetEndPoint(1);


                            // GetVertical gives the perpendicular directions of the line. Its
                            // first and last entries are used as the two candidate sides.
                            var vers = line.Direction.GetVertical();

                            XYZ firstSidePoint = mid.GetExtendPoint(vers.First(), 0.2);

                            XYZ lastSidePoint = mid.GetExtendPoint(vers.Last(), 0.2);

                            // When this group fully contains the chosen outline, a side only needs
                            // to fall inside that outline. Lines with neither side inside are kept
                            // aside in unmovedLines without an offset.
                            if (IsInclude)
                            {

                                if (firstSidePoint.IsInPolygon(WaterCurves1))
                                {
                                    start = vers.First();
                                }
                                else if (lastSidePoint.IsInPolygon(WaterCurves1))
                                {
                                    start = vers.Last();
                                }

                                else
                                {
                                    unmovedLines.Add(line);
                                    start = null;
                                }



                            }


                            else
                            {
                                // For a group that is not the reference, a side qualifies only
                                // when it lies inside the reference outline and outside this
                                // group's own outline.
                                if (firstSidePoint.IsInPolygon(WaterCurves1) && !firstSidePoint.IsInPolygon(WaterCurves))
                                {
                                    start = vers.First();
                                }
                                else if (lastSidePoint.IsInPolygon(WaterCurves1) && !lastSidePoint.IsInPolygon(WaterCurves))
                                {
                                    start = vers.Last();
                                }

                                else
                                {
                                    unmovedLines.Add(line);
                                    start = null;
                                }
                            }



                            // If the line matches a gap entry within 0.01 and has a direction, the
                            // gap-reduced offset is used. A line with no direction gets no entry
                            // at all.
                            bool isexsitk = false;

                            foreach (var itemA in gapOffsets)
                            {
                                if (itemA.Key.IsEqual(line, 0.01))
                                {
                                    if (start != null)
                                    {
                                        Dictionary<XYZ, double> offsetByDirection = new Dictionary<XYZ, double>();
                                        offsetByDirection.Add(start, itemA.Value);
                                        lineDic.Add(WaterCurves[i], offsetByDirection);
                                        isexsitk = true;
                                        break;
                                    }
                                }
                            }





                            // Lines with a direction but no gap entry are shifted by the full
                            // default offset dis.
                            if (!isexsitk)
                            {
                                if (start != null)
                                {
                                    Dictionary<XYZ, double> offsetByDirection = new Dictionary<XYZ, double>();
                                    offsetByDirection.Add(start, dis);
                                    lineDic.Add(WaterCurves[i], offsetByDirection);
                                }
                            }
                        }

                        List<Curve> offsetCurves = new List<Curve>();


                        foreach (var lineEntry in lineDic)
                        {


                            var waterCurve = lineEntry.Key;

                            var start = waterCurve.GetEndPoint(0);
                            var end = waterCurve.GetEndPoint(1);


                            // MoveCurve works on the clone, so the curve in WaterCurves and in the
                            // lineDic key is not the one that gets moved.
                            var curveCopy = waterCurve.Clone();

                            // An offset of exactly 0, which only comes from a gap entry whose
                            // distance exceeds dis, keeps the original curve in place.
                            if (lineEntry.Value.First().Value == 0)
                            {
                                offsetCurves.Add(waterCurve);


                            }

                            else
                            {


                                offsetCurves.Add(curveCopy.MoveCurve(lineEntry.Value.First().Key, lineEntry.Value.First().Value));

                            }
                        }

                        // After moving, neighbouring lines may no longer meet, so they are trimmed
                        // or extended to their intersections before they join the result.
                        var Lines = WaterLine.GetLinesByCurves(offsetCurves);

                        HandLineRemainsConnected(ref Lines);

                        roomLines.AddRange(Lines);
                    }




                //划出来的区域不存在线相交,重新查看划出来的区域是否超过一个不闭合区域
                var roomLoops = WaterLine.GetCurvesByLines(roomLines);


                // The offset lines are split at crossings, and only closed areas are kept. Lines
                // that stayed in place (unmovedLines) are then added back unchanged.
                SplitRectangle.HandleCurves(roomLoops);
                var areas = WaterGetRoomCurves.ClosedArea(roomLoops);

                // roomLines is replaced by the lines of the closed areas only, so offset lines
                // that did not close an area are dropped here.
                roomLines.Clear();

                roomLines = WaterLine.GetLinesByCurves(areas);

                // The unmoved lines are appended after the closed-area filter, so they always
                // reach the endpoint check below.
                roomLines.AddRange(unmovedLines);


                List<Line> removeLines = new List<Line>();

                // A line is kept only if each of its endpoints touches an endpoint of some other
                // line within 0.001. Example: a spur whose end meets no other line gets
                // endNeighbourCount = 0 and is queued for removal. This is a single pass, so a
                // removal that leaves a new free end is not pruned again.
                foreach (var ff in roomLines)
                {
                    XYZ xyz1 = ff.GetEndPoint(0);
                    XYZ xyz2 = ff.GetEndPoint(1);

                    int startNeighbourCount = 0;
                    int endNeighbourCount = 0;

                    foreach (var ff1 in roomLines)
                    {
                        // Lines equal to ff within 0.01 are skipped as well as ff itself, so an
                        // exact duplicate does not count as a neighbour.
                        if (ff.IsEqual(ff1, 0.01))
                        {
                            continue;
                        }

                        XYZ otherStart = ff1.GetEndPoint(0);

                        XYZ otherEnd = ff1.GetEndPoint(1);

                        if (xyz1.IsEqual(otherStart, 0.001) || xyz1.IsEqual(otherEnd, 0.001))
                        {
                            startNeighbourCount++;
                        }

                        if (xyz2.IsEqual(otherStart, 0.001) || xyz2.IsEqual(otherEnd, 0.001))
                        {
                            endNeighbourCount++;
                        }



                    }

                    if (startNeighbourCount == 0 || endNeighbourCount == 0)
                    {
                        removeLines.Add(ff);
                    }
                }


                // Each queued line removes the first entry equal to it within 0.01. The break is
                // required because removing from roomLines while a foreach runs over it would
                // throw on the next step.
                foreach (var rem in removeLines)
                {
                    foreach (var rmm in roomLines)
                    {

                        if (rem.IsEqual(rmm, 0.01))
                        {
                            roomLines.Remove(rmm);
                            break;
                        }
                    }
                }




            }
            catch (Exception ex)
            {
                // An exception here leaves roomLines holding whatever was built so far, and that
                // partial list is returned.
                catchMessage.AddLine(JtException.ExceptionMessage(ex));
            }

            return roomLines;
        }



        //根据相交的点处理 使房间线处相连
        public static void HandLineRemainsConnected(ref List<Line> roomCurveList)
        {

            // Treats the list as a closed ring and, for each neighbouring pair (i, i+1), moves one
            // end of each line to the point where the two lines intersect. The list is edited in
            // place. Lines that would become shorter than 0.003 are collected in removeLine and
            // removed after the pass. The order of the list matters, because only neighbours in
            // that order are joined.
            List<Line> removeLine = new List<Line>();

            // xyzGet holds the last intersection used to reshape a second line. On the next
            // iteration that line is firLine, and this point tells which of its ends is already
            // joined.
            XYZ xyzGet = null;


            // Each iteration reads roomCurveList[i] again, so a line already reshaped as secLine
            // in the previous iteration is seen in its new form.
            for (int i = 0; i < roomCurveList.Count; i++)
            {

                Line firLine = null;
                Line secLine = null;

                int firIndex = -1;

                int waitI = -1;

                // The last line is paired with the first, so the outline is treated as a closed
                // ring. Both lines are flattened to the last line's height for the intersection.
                if (i + 1 == roomCurveList.Count)
                {
                    //打散最后一根线和第一根线
                    firLine = roomCurveList[i].UniteZ(roomCurveList[i].GetEndPoint(0).Z);
                    secLine = roomCurveList[0].UniteZ(roomCurveList[i].GetEndPoint(0).Z);

                    firIndex = i;
                    waitI = 0;


                }

                else
                {
                    firLine = roomCurveList[i];
                    secLine = roomCurveList[i + 1];

                    firIndex = i;
                    waitI = i + 1;
                }

                Line previousLine = null;

                // previousLine is the previous line, wrapping to the last one when i is 0.
                if (i == 0)
                {
                    previousLine = roomCurveList[roomCurveList.Count - 1];
                }

                else
                {
                    previousLine = roomCurveList[i - 1];
                }

                Line lineTwoAhead = null;

                // lineTwoAhead is the line two positions ahead, wrapping around the end of the list.
                if (i + 1 == roomCurveList.Count)
                {


                    lineTwoAhead = roomCurveList[1];
                }

                else if (i + 2 == roomCurveList.Count)
                {
                    lineTwoAhead = roomCurveList[0];
                }
                else
                {
                    lineTwoAhead = roomCurveList[i + 2];
                }


                XYZ firfirstPnt = firLine.GetEndPoint(0);
                XYZ firsecPnt = firLine.GetEndPoint(1);
                XYZ secfirstPnt = secLine.GetEndPoint(0);
                XYZ secsceonPnt = secLine.GetEndPoint(1);

                // Parallel neighbours have no single intersection and are left as they are.
                if (firLine.IsParallel(secLine)) continue;


                firLine.IntersectCurve(secLine, out XYZ intersection, true, true);

                // The intersection is flattened to the height of firLine's start, so the endpoint
                // comparisons below run in that line's plane.
                intersection = intersection.UniteZ(firfirstPnt.Z);


                if (intersection != null)
                {
                    // A line already queued for removal, when it was the second line of the
                    // previous pair, is not reshaped again.
                    if (removeLine.IsContains(firLine)) //防止已经修改过的线再次修改
                        continue;

                    // Nothing changes for firLine when the intersection already coincides with one
                    // of its ends within 0.001.
                    if (!firfirstPnt.IsEqual(intersection, 0.001) && !firsecPnt.IsEqual(intersection, 0.001))
                    {
                        //判断交点离那个端点进，则将离交点远的那个端点作为此线的端点
                        if (firfirstPnt.DistanceTo(intersection) > firsecPnt.DistanceTo(intersection))
                        {

                            // The intersection is nearer firsecPnt, which is normally the end to
                            // replace while firfirstPnt is kept. If firsecPnt is already joined,
                            // because it matches xyzGet within 0.01 or lies within 0.1 of either
                            // end of previousLine, it is kept instead, and the line runs from it
                            // to the intersection.
                            if ((xyzGet != null && xyzGet.DistanceTo(firsecPnt) < 0.01) || previousLine.GetEndPoint(0).DistanceTo(firsecPnt) < 0.1 || previousLine.GetEndPoint(1).DistanceTo(firsecPnt) < 0.1)
                            {
                                // A segment of 0.003 or less is queued for removal instead of
                                // being built, because Line.CreateBound rejects lines that are too
                                // short.
                                if (intersection.DistanceTo(firsecPnt) > 0.003)
                                {
                                    roomCurveList[firIndex] = Line.CreateBound(firsecPnt, intersection);
                                }

                                else
                                {
                                    removeLine.Add(firLine);
                                }

                            }

                            else
                            {
                                if (intersection.DistanceTo(firfirstPnt) > 0.003)
                                {
                                    roomCurveList[firIndex] = Line.CreateBound(firfirstPnt, intersection);
                                }

                                else
                                {
                                    removeLine.Add(firLine);
                                }
                            }
                        }
                        else
                        {
                            // This mirrors the branch above: the intersection is nearer
                            // firfirstPnt. That end is kept only if it is already joined to the
                            // previous line; otherwise firsecPnt is kept and the line runs from
                            // the intersection to it.
                            if ((xyzGet != null && xyzGet.DistanceTo(firfirstPnt) < 0.01) || previousLine.GetEndPoint(0).DistanceTo(firfirstPnt) < 0.1 || previousLine.GetEndPoint(1).DistanceTo(firfirstPnt) < 0.1)
                            {
                                if (intersection.DistanceTo(firfirstPnt) > 0.003)
                                {
                                    roomCurveList[firIndex] = Line.CreateBound(firfirstPnt, intersection);
                                }

                                else
                                {
                                    removeLine.Add(firLine);
                                }
                            }

                            else
                            {
                                if (intersection.DistanceTo(firsecPnt) > 0.003)
                                {
                                    roomCurveList[firIndex] = Line.CreateBound(intersection, firsecPnt);
                                }

                                else
                                {
                                    removeLine.Add(firLine);
                                }
                            }
                        }
                    }

                    // secLine is reshaped only when the intersection is not already one of its
                    // ends. xyzGet is recorded only in that case.
                    if (!secfirstPnt.IsEqual(intersection, 0.001) && !secLine.GetEndPoint(1).IsEqual(intersection, 0.001))
                    {
                        xyzGet = intersection;
                        if (secfirstPnt.DistanceTo(intersection) > secsceonPnt.DistanceTo(intersection))
                        {

                            // The intersection is nearer secsceonPnt. That end is kept only when
                            // lineTwoAhead is parallel to secLine and one of its ends lies within
                            // 0.1 of it, which treats it as joined ahead. Otherwise secfirstPnt is
                            // kept.
                            if (lineTwoAhead.IsParallel(secLine) && (lineTwoAhead.GetEndPoint(1).DistanceTo(secsceonPnt) < 0.1 || lineTwoAhead.GetEndPoint(0).DistanceTo(secsceonPnt) < 0.1))
                            {
                                if (intersection.DistanceTo(secsceonPnt) > 0.003)
                                {
                                    roomCurveList[waitI] = Line.CreateBound(secsceonPnt, intersection);
                                }

                                else
                                {
                                    removeLine.Add(secLine);
                                }
                            }
                            else
                            {
                                if (intersection.DistanceTo(secfirstPnt) > 0.003)
                                {
                                    roomCurveList[waitI] = Line.CreateBound(secfirstPnt, intersection);
                                }

                                else
                                {
                                    removeLine.Add(secLine);
                                }
                            }

                        }
                        else
                        {
                            // This mirrors the branch above with the intersection nearer
                            // secfirstPnt. That end is kept only when a parallel lineTwoAhead
                            // touches it within 0.1.
                            if (lineTwoAhead.IsParallel(secLine) && (lineTwoAhead.GetEndPoint(1).DistanceTo(secfirstPnt) < 0.1 || lineTwoAhead.GetEndPoint(0).DistanceTo(secfirstPnt) < 0.1))
                            {
                                if (intersection.DistanceTo(secfirstPnt) > 0.003)
                                {
                                    roomCurveList[waitI] = Line.CreateBound(intersection, secfirstPnt);
                                }

                                else
                                {
                                    removeLine.Add(secLine);
                                }
                            }
                            else
                            {
                                if (intersection.DistanceTo(secsceonPnt) > 0.003)
                                {
                                    roomCurveList[waitI] = Line.CreateBound(intersection, secsceonPnt);
                                }

                                else
                                {
                                    removeLine.Add(secLine);
                                }
                            }
                        }

                    }
                }
            }

            // Removal waits until the pass is finished, so indexes stay stable while pairs are
            // processed. The break avoids changing roomCurveList inside its own foreach.
            foreach (var re in removeLine)
            {
                foreach (var item in roomCurveList)
                {
                    if (re.IsEqual(item, 0.01))
                    {

                        roomCurveList.Remove(item);
                        break;
                    }
                }
            }

        }




        /// <summary>
        /// Turns room boundary segments into wall line entities. For walls that host doors shared
        /// between rooms, the wall line is split around each door and crack entities are added with
        /// their gap distance. Other walls and non-wall boundary elements are added whole. The
        /// lines are then rounded, deduplicated, flattened to zValue, bridged at open ends, and
        /// merged per element. It returns null when sorting the groups fails. When an exception is
        /// caught it returns the entities collected so far.
        /// </summary>
        public static List<WallCorrespondenceEntity> GetRoomLineList2(List<Room> roomsAnd, Document Doc, double zValue,
            out StringBuilder catchMessage, out StringBuilder userMessage)
        {
            // Both builders are created before the try, so callers always receive non-null
            // builders.
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();

            // WallCorrespondenceList collects the working entities. WallCorrespondenceList2
            // receives the merged result that is returned.
            List<WallCorrespondenceEntity> WallCorrespondenceList = new List<WallCorrespondenceEntity>();
            List<WallCorrespondenceEntity> WallCorrespondenceList1 = new List<WallCorrespondenceEntity>();
            List<WallCorrespondenceEntity> WallCorrespondenceList2 = new List<WallCorrespondenceEntity>();
            try
            {
                //实体对象类 带有门窗边界曲线用于识别门窗以及房间等识别包含队形是否一致
                List<WaterGetRoomCurveEntity> waterGetRoomCurveEntitys = new List<WaterGetRoomCurveEntity>();


                // Maps each boundary element to its curve across all rooms. It is the source for
                // the per-wall curves and for the whole-wall and non-wall entities added later.
                Dictionary<Element, Curve> dicAllWall = new Dictionary<Element, Curve>();

                // Walls2 holds every wall that bounds any of the rooms. It is searched later for a
                // wall that closes off a door gap.
                List<Wall> Walls2 = new List<Wall>();

                foreach (var room in roomsAnd)
                {
                    Dictionary<Element, Curve> dic = GetBoundsIsWallAndCurve2(room, Doc);

                    //这里处理第二张图形

                    foreach (var idnd1 in dic)
                    {
                        if (idnd1.Key is Wall)
                        {
                            Walls2.Add(idnd1.Key as Wall);
                        }

                    }


                    if (dic != null)
                    {
                        foreach (var idnd in dic)
                        {
                            dicAllWall.Add(idnd.Key, idnd.Value);
                        }
                    }
                }

                // For each room, the boundary is read again and the number of entries per element
                // id is counted. These counts and the curves are stored per room in
                // waterGetRoomCurveEntitys for the non-wall filter further down.
                foreach (var item in roomsAnd)
                {
                    Dictionary<Element, Curve> dics = GetBoundsIsWallAndCurve2(item, Doc);

                    Dictionary<ElementId, int> dd = new Dictionary<ElementId, int>();

                    foreach (var dic in dics)
                    {
                        ElementId elementId = dic.Key.Id;

                        int valueCount = 0;

                        foreach (var dic1 in dics)
                        {
                            ElementId elementId1 = dic1.Key.Id;
                            if (elementId == elementId1)
                            {
                                valueCount++;
                            }
                        }

                        if (dd.ContainsKey(elementId))
                        {
                            continue;
                        }
                        else
                        {
                            dd.Add(elementId, valueCount);
                        }
                    }

                    WaterGetRoomCurveEntity waterGetRoomCurveEntity = new WaterGetRoomCurveEntity(item, dics, dd);
                    waterGetRoomCurveEntitys.Add(waterGetRoomCurveEntity);
                }
                //给出门窗
                List<Line> airWallLines = new List<Line>();



                Dictionary<FamilyInstance, Wall> Doors = new Dictionary<FamilyInstance, Wall>(); //包含门窗和墙 给门窗打上一个门窗标记


                List<FamilyInstance> FamilyInstances = new List<FamilyInstance>();

                // A door goes into Doors only when it was already listed by an earlier room, so
                // only doors reported by at least two of the rooms are mapped to their host wall.
                // Example: a door listed by rooms 1 and 2 is added while room 2 is processed.
                foreach (var room in roomsAnd)
                {
                    var FamilyInstance = room.GetDoors(Doc);
                    foreach (var d in FamilyInstance)
                    {

                        bool IsSave = true; //有门
                        foreach (var d1 in FamilyInstances)
                        {
                            if (d.Id == d1.Id)
                            {
                                IsSave = false;
                                break;
                            }
                        }

                        if (!IsSave)
                        {
                            Doors.Add(d, d.Host as Wall);
                        }
                        else
                        {
                            continue;
                        }
                    }

                    FamilyInstances.AddRange(FamilyInstance);
                }

                // WallALL keeps each host wall of those shared doors once, compared by element id.
                List<Wall> WallALL = new List<Wall>();
                foreach (var d in Doors)
                {

                    bool IsSave = true; //有门
                    foreach (var d1 in WallALL)
                    {
                        if (d.Value.Id == d1.Id)
                        {
                            IsSave = false;
                            break;
                        }
                    }

                    if (IsSave)
                    {
                        WallALL.Add(d.Value);
                    }
                    else
                    {
                        continue;
                    }
                }

                //包含墙下的所有门窗
                Dictionary<Wall, List<FamilyInstance>> WallAndDIctionarys = new Dictionary<Wall, List<FamilyInstance>>();

                // Groups the shared doors by host wall; only walls with at least one door get an
                // entry.
                foreach (var wall in WallALL)
                {
                    List<FamilyInstance> FamilyInstancess = new List<FamilyInstance>();

                    foreach (var d in Doors)
                    {
                        if (wall.Id == d.Value.Id)
                        {

                            FamilyInstancess.Add(d.Key);
                        }

                    }

                    if (FamilyInstancess != null && FamilyInstancess.Count > 0)
                    {
                        WallAndDIctionarys.Add(wall, FamilyInstancess);
                    }

                }

                //墙对应门窗线 --墙取墙中线门窗取投影
                Dictionary<Wall, List<Curve>> dics1 = new Dictionary<Wall, List<Curve>>();


                // Collects, for each door-hosting wall, the boundary curves recorded for it in
                // dicAllWall. These are the curves that get split around the doors.
                foreach (var wall in WallALL)
                {
                    List<Curve> Curves = new List<Curve>();

                    foreach (var d in dicAllWall)
                    {
                        if (d.Key is Wall)
                        {
                            Wall wall1 = d.Key as Wall;

                            Line line = d.Value.GetLine();
                            if (wall.Id == wall1.Id)
                            {
                                bool isdoor = true;

                                Curves.Add(d.Value);
                                continue;
                            }
                        }

                        else
                        {
                            continue;
                        }
                    }

                    if (Curves != null && Curves.Count > 0)
                    {
                        dics1.Add(wall, Curves);
                    }
                }

                //包含有门窗的墙

                try
                {


                    bool isDoorSave = true;

                    //根据 WallAndDIctionary跟WallCurveandDoor  1包裹的门窗有一样的墙 2是墙对应的曲线
                    foreach (var wallAndDIctionary in WallAndDIctionarys)
                    {


                        List<Curve> Curvekk = new List<Curve>();

                        List<WallCorrespondenceEntity> wallCorrespondencess = new List<WallCorrespondenceEntity>();

                        var WallCurveandDoor = wallAndDIctionary.Value;

                        List<Curve> Curves = new List<Curve>();

                        //得到一面墙的曲线
                        foreach (var item in dics1)
                        {
                            // Curves starts as the boundary curves of the current wall.
                            if (wallAndDIctionary.Key.Id == item.Key.Id)
                            {
                                Curves.AddRange(item.Value);
                                break;
                            }

                        }
                        // Curves1 keeps the unsplit curves. Entities that still equal one of them
                        // are filtered out after the door loop.
                        List<Curve> Curves1 = new List<Curve>();

                        Curves1.AddRange(Curves);


                        // Doors are processed one after another. Curves is replaced after each
                        // door by the pieces in Curvekk, so the next door splits what the previous
                        // one left.
                        foreach (var item in WallCurveandDoor)
                        {
                            Curvekk.Clear();
                            wallCorrespondencess.Clear();
                            //墙包含里门的部分单独对应
                            Line lineWallAndDoor = item.GetWinDoorLine();

                            // start and end are the two ends of the door line. They are projected
                            // onto each wall curve to find where the opening lies along it.
                            XYZ start = lineWallAndDoor.GetEndPoint(0);
                            XYZ end = lineWallAndDoor.GetEndPoint(1);

                            // HandleCurves is applied to the current curves before the projections
                            // are tested.
                            SplitRectangle.HandleCurves(Curves);

                            foreach (var curve in Curves)
                            {
                                var lineOfCurve = curve.GetLine();

                                XYZ startOfCurve = lineOfCurve.GetEndPoint(0);

                                XYZ endOfCurve = lineOfCurve.GetEndPoint(1);




                                // A projection that falls inside the curve means the door opening
                                // reaches this curve at that end.
                                XYZ startProjection = start.GetProject(lineOfCurve);
                                XYZ endProjection = end.GetProject(lineOfCurve);

                                //只包含门窗一段的情况
                                if (!startProjection.IsInLine(lineOfCurve) && !endProjection.IsInLine(lineOfCurve))
                                {
                                    // The door does not touch this curve. The curve is kept whole,
                                    // and short stubs of half the wall thickness are added from
                                    // each door end along both perpendicular directions.
                                    WallCorrespondenceEntity wallCorrespondence = new WallCorrespondenceEntity();
                                    wallCorrespondence.wallCurve = curve;
                                    wallCorrespondence.elementId = wallAndDIctionary.Key.Id;

                                    wallCorrespondence.door = null;
                                    wallCorrespondence.isCrack = false;
                                    wallCorrespondencess.Add(wallCorrespondence);

                                    Curvekk.Add(curve);

                                    //连接线

                                    Wall wa = item.Host as Wall;

                                    // Half of the wall type's thickness parameter, looked up by
                                    // name, is the stub length. FirstOrDefault returns null when
                                    // the type has no such parameter, and AsDouble then throws,
                                    // ending this block in its catch.
                                    double width = wa.WallType.GetParameters("厚度").FirstOrDefault().AsDouble() / 2;


                                    var vers = lineWallAndDoor.Direction.GetVertical();
                                    foreach (var ver in vers)
                                    {
                                        //开始插补门窗的线

                                        var p1 = start + width * ver;

                                        Curvekk.Add(Line.CreateBound(start, p1));


                                        var p2 = end + width * ver;

                                        Curvekk.Add(Line.CreateBound(end, p2));

                                        //开始插补门窗的线

                                        WallCorrespondenceEntity wallCorrespondenceRepair = new WallCorrespondenceEntity();
                                        wallCorrespondenceRepair.wallCurve = Line.CreateBound(start, p1);
                                        wallCorrespondenceRepair.elementId = wallAndDIctionary.Key.Id;

                                        wallCorrespondenceRepair.door = null;
                                        wallCorrespondenceRepair.isCrack = false;
                                        wallCorrespondencess.Add(wallCorrespondenceRepair);

                                        Curvekk.Add(Line.CreateBound(start, p1));


                                        WallCorrespondenceEntity wallCorrespondenceRepair1 = new WallCorrespondenceEntity();
                                        wallCorrespondenceRepair1.wallCurve = Line.CreateBound(end, p2);
                                        wallCorrespondenceRepair1.elementId = wallAndDIctionary.Key.Id;

                                        wallCorrespondenceRepair1.door = null;
                                        wallCorrespondenceRepair1.isCrack = false;
                                        wallCorrespondencess.Add(wallCorrespondenceRepair1);
                                        Curvekk.Add(Line.CreateBound(end, p2));
                                    }
                                }
                                else
                                {
                                    XYZ hostWallStart = null;
                                    XYZ hostWallEnd = null;
                                    Line linew = null;


                                    // At the door start, a crack entity runs from the door end to
                                    // its projection on the wall curve, tagged with the door, so
                                    // GetRoomLines can later reduce the offset of that line.
                                    if (startProjection.IsInLine(lineOfCurve))
                                    {
                                        //墙未包裹门窗的部分
                                        WallCorrespondenceEntity wallCorrespondence1 = new WallCorrespondenceEntity();
                                        wallCorrespondence1.wallCurve = Line.CreateBound(startProjection, start);
                                        wallCorrespondence1.elementId = wallAndDIctionary.Key.Id;

                                        wallCorrespondence1.door = item;
                                        wallCorrespondence1.isCrack = true;

                                        //计算门窗打断距离 另一端墙缺口

                                        Wall wallNEwAt = wallAndDIctionary.Key;

                                        // The host wall's location line gives the wall ends used
                                        // to measure how far the door end is from the end of the
                                        // wall.
                                        linew = JtCurve.GetLine(JtElement.GetCurve(wallNEwAt));

                                        hostWallStart = linew.GetEndPoint(0);
                                        hostWallEnd = linew.GetEndPoint(1);

                                        double distance1 = 0;

                                        XYZ PNT = null;

                                        // The nearer host wall end, judged from the projection,
                                        // becomes PNT, and distance1 is measured from the door end
                                        // to it.
                                        if (startProjection.DistanceTo(hostWallStart) < startProjection.DistanceTo(hostWallEnd))
                                        {
                                            distance1 = start.DistanceTo(hostWallStart);

                                            PNT = hostWallStart;
                                        }
                                        else
                                        {
                                            PNT = hostWallEnd;
                                            distance1 = start.DistanceTo(hostWallEnd);
                                        }

                                        //计算包裹门窗断开的那端门窗所连接墙体的宽度
                                        Room rOO = item.Room;



                                        Wall closingWall = null;

                                        // A closing wall must run perpendicular to the host wall,
                                        // and either contain PNT among its tessellated points or
                                        // have an end within 55 mm of PNT. The first match wins.
                                        foreach (Wall candidateWall in Walls2)
                                        {
                                            Line lineOfWallDdd = JtCurve.GetLine(JtElement.GetCurve(candidateWall));

                                            if (!lineOfWallDdd.Direction.GetNormal().IsVertical(linew.Direction.GetNormal()))
                                            {
                                                continue;
                                            }

                                            else if (lineOfWallDdd.Tessellate().ToList().IsContains(PNT) || lineOfWallDdd.GetEndPoint(0).DistanceTo(PNT) < JtUnitConversion.MmToFoot(55) || lineOfWallDdd.GetEndPoint(1).DistanceTo(PNT) < JtUnitConversion.MmToFoot(55))
                                            {
                                                closingWall = candidateWall;

                                                break;
                                            }
                                        }

                                        double rimit = 0;

                                        if (closingWall != null)
                                        {
                                            rimit = closingWall.Width / 2;
                                        }

                                        // The half width of the closing wall is taken off the gap.
                                        // Example: a door end 1.0 ft from the wall end with a
                                        // closing wall 0.4 ft wide gives distance 1.0 − 0.2 = 0.8
                                        // ft.
                                        distance1 = distance1 - rimit;


                                        wallCorrespondence1.distance = distance1;

                                        WallCorrespondenceList.Add(wallCorrespondence1);
                                    }

                                    // The door end gets the same treatment, reusing the host wall
                                    // ends found in the start branch.
                                    if (endProjection.IsInLine(lineOfCurve))
                                    {
                                        WallCorrespondenceEntity wallCorrespondence3 = new WallCorrespondenceEntity();
                                        wallCorrespondence3.wallCurve = Line.CreateBound(endProjection, end);
                                        wallCorrespondence3.elementId = wallAndDIctionary.Key.Id;

                                        wallCorrespondence3.door = item;
                                        wallCorrespondence3.isCrack = true;


                                        //计算门窗打断距离 另一端墙缺口
                                        double distance1 = 0;

                                        XYZ PNT = null;
                                        // hostWallStart and hostWallEnd are set only in the branch above. If the
                                        // first door end did not project onto this segment,
                                        // distance1 stays 0 and only the half width is subtracted.
                                        if (endProjection != null && hostWallStart != null && hostWallEnd != null)
                                        {
                                            if (endProjection.DistanceTo(hostWallStart) < endProjection.DistanceTo(hostWallEnd))
                                            {
                                                distance1 = end.DistanceTo(hostWallStart);

                                                PNT = hostWallStart;
                                            }
                                            else
                                            {
                                                distance1 = end.DistanceTo(hostWallEnd);

                                                PNT = hostWallEnd;
                                            }
                                        }

                                        //计算包裹门窗断开的那端门窗所连接墙体的宽度
                                        Wall closingWall = null;

                                        if (linew != null && linew.Origin != null)
                                        {
                                            foreach (Wall candidateWall in Walls2)
                                            {
                                                Line lineOfWallDdd = JtCurve.GetLine(JtElement.GetCurve(candidateWall));

                                                if (!lineOfWallDdd.Direction.GetNormal().IsVertical(linew.Direction.GetNormal()))
                                                {
                                                    continue;
                                                }

                                                else if (lineOfWallDdd.Tessellate().ToList().IsContains(PNT) || lineOfWallDdd.GetEndPoint(0).DistanceTo(PNT) < JtUnitConversion.MmToFoot(55) || lineOfWallDdd.GetEndPoint(1).DistanceTo(PNT) < JtUnitConversion.MmToFoot(55))
                                                {
                                                    // Unlike the start side, this search does not stop
                                                    // at the first match, so the last matching wall in
                                                    // Walls2 is used.
                                                    closingWall = candidateWall;
                                                }
                                            }
                                        }

                                        double rimit = 0;

                                        if (closingWall != null)
                                        {
                                            rimit = closingWall.Width / 2;
                                        }

                                        distance1 = distance1 - rimit;

                                        wallCorrespondence3.distance = distance1;
                                        WallCorrespondenceList.Add(wallCorrespondence3);

                                    }
                                    //包裹门窗的部分
                                    if (startOfCurve.DistanceTo(startProjection) < startOfCurve.DistanceTo(endProjection))
                                    {
                                        // The curve is split into the pieces outside the opening.
                                        // Pieces of 0.003 or less are dropped. The comparison
                                        // above decides which projection pairs with which curve
                                        // end. Example: for a curve from 0 to 10 with projections
                                        // at 3 and 5, the kept pieces are 3 to 0 and 5 to 10.
                                        if (startProjection.DistanceTo(startOfCurve) > 0.003)
                                        {
                                            WallCorrespondenceEntity wallCorrespondence = new WallCorrespondenceEntity();
                                            wallCorrespondence.wallCurve = Line.CreateBound(startProjection, startOfCurve);
                                            wallCorrespondence.elementId = wallAndDIctionary.Key.Id;

                                            wallCorrespondence.door = null;
                                            wallCorrespondence.isCrack = false;
                                            wallCorrespondencess.Add(wallCorrespondence);

                                            Curvekk.Add(Line.CreateBound(startProjection, startOfCurve));
                                        }

                                        if (endProjection.DistanceTo(endOfCurve) > 0.003)
                                        {
                                            WallCorrespondenceEntity wallCorrespondence1 = new WallCorrespondenceEntity();
                                            wallCorrespondence1.wallCurve = Line.CreateBound(endProjection, endOfCurve);
                                            wallCorrespondence1.elementId = wallAndDIctionary.Key.Id;

                                            wallCorrespondence1.door = null;
                                            wallCorrespondence1.isCrack = false;
                                            wallCorrespondencess.Add(wallCorrespondence1);

                                            Curvekk.Add(Line.CreateBound(endProjection, endOfCurve));
                                        }

                                    }


                                    else
                                    {
                                        // When endProjection is nearer the curve start, the
                                        // pairing is swapped so each piece still lies outside the
                                        // opening.
                                        if (endProjection.DistanceTo(startOfCurve) > 0.003)
                                        {
                                            WallCorrespondenceEntity wallCorrespondence = new WallCorrespondenceEntity();
                                            wallCorrespondence.wallCurve = Line.CreateBound(endProjection, startOfCurve);
                                            wallCorrespondence.elementId = wallAndDIctionary.Key.Id;

                                            wallCorrespondence.door = null;
                                            wallCorrespondence.isCrack = false;
                                            wallCorrespondencess.Add(wallCorrespondence);

                                            Curvekk.Add(Line.CreateBound(endProjection, startOfCurve));
                                        }

                                        if (startProjection.DistanceTo(endOfCurve) > 0.003)
                                        {
                                            WallCorrespondenceEntity wallCorrespondence1 = new WallCorrespondenceEntity();
                                            wallCorrespondence1.wallCurve = Line.CreateBound(startProjection, endOfCurve);
                                            wallCorrespondence1.elementId = wallAndDIctionary.Key.Id;

                                            wallCorrespondence1.door = null;
                                            wallCorrespondence1.isCrack = false;
                                            wallCorrespondencess.Add(wallCorrespondence1);

                                            Curvekk.Add(Line.CreateBound(startProjection, endOfCurve));
                                        }
                                    }

                                }
                            }

                            // The pieces from this door become the input for the next door on the
                            // same wall.
                            Curves.Clear();

                            Curves.AddRange(Curvekk);


                        }

                        //完善 之前和 之后打断墙的区分
                        foreach (var item in wallCorrespondencess)
                        {
                            // An entity whose line equals an unsplit original curve in either
                            // direction is not added, so only pieces and stubs that differ from
                            // the original wall line reach the list.
                            bool IsSame = false;
                            foreach (var curve in Curves1)
                            {
                                if (isDoesItMatter(curve.GetLine(), item.wallCurve.GetLine()))
                                {
                                    IsSame = true;
                                    break;
                                }
                            }
                            //墙为打断的墙，处理可能被打断墙中的缝隙

                            if (!IsSame)
                            {
                                WallCorrespondenceList.Add(item);
                            }

                        }



                    }

                }
                catch (Exception ex)
                {
                    JtException.ShowExceptionMessage(ex);
                }



                // Walls without a shared door are added with their boundary curve unchanged.
                foreach (var d in dicAllWall)
                {
                    if (d.Key is Wall)
                    {
                        bool IsSave = true; //有门
                        foreach (var d1 in WallALL)
                        {
                            if (d1.Id == d.Key.Id)
                            {
                                IsSave = false;
                                break;
                            }
                        }

                        if (IsSave)
                        {
                            WallCorrespondenceEntity wallCorrespondence1 = new WallCorrespondenceEntity();

                            wallCorrespondence1.wallCurve = d.Value;
                            wallCorrespondence1.elementId = d.Key.Id;

                            wallCorrespondence1.door = null;
                            wallCorrespondence1.isCrack = false;
                            WallCorrespondenceList.Add(wallCorrespondence1);

                        }
                    }
                    else
                    {
                        continue;

                    }
                }


                // Non-wall boundary elements are added as whole lines unless more rooms list them
                // than the recorded count allows. k counts entries across all rooms, and k1 is the
                // count from the first room that lists the element. If each room lists it once, an
                // element bounding two rooms gives k = 2 against k1 = 1 and is skipped.
                foreach (var d in dicAllWall)
                {
                    if (d.Key is Wall)
                    {

                    }
                    else
                    {
                        //开始插入的不是墙

                        int k = 0;

                        int k1 = 0;

                        foreach (var item in waterGetRoomCurveEntitys)
                        {
                            foreach (var cc in item.elemAndCurve)
                            {
                                if (cc.Key is Wall)
                                {

                                }
                                else
                                {
                                    if (d.Key.Id == cc.Key.Id)
                                    {
                                        k++;
                                    }
                                }
                            }

                        }

                        ElementId elementId = null;
                        foreach (var item in waterGetRoomCurveEntitys)
                        {
                            foreach (var cc in item.elemIdAndCount)
                            {
                                if (cc.Key == d.Key.Id)
                                {
                                    k1 = cc.Value;
                                    elementId = cc.Key;
                                    break;
                                }
                            }

                        }

                        //过滤所有连接关系 之后插入墙上的线
                        if (k > k1)
                        {
                            continue;
                        }

                        WallCorrespondenceEntity wallCorrespondence1 = new WallCorrespondenceEntity();
                        wallCorrespondence1.elementId = elementId;

                        wallCorrespondence1.door = null;
                        wallCorrespondence1.wallCurve = d.Value;
                        wallCorrespondence1.isCrack = false;
                        WallCorrespondenceList.Add(wallCorrespondence1);
                    }
                }


                //规定房间边界曲线的收集范围

                List<WallCorrespondenceEntity> wallCorrespondenceLists = new List<WallCorrespondenceEntity>();

                List<Line> LineList = new List<Line>();

                foreach (var item in WallCorrespondenceList)
                {
                    LineList.Add(item.wallCurve.GetLine());
                }



                //逻辑问题不闭合
                try
                {
                    // X and Y are rounded to two decimals and both ends take the start's Z, so
                    // ends that nearly meet become equal. Example: (1.234, 5.678) becomes (1.23,
                    // 5.68). Lines whose rounded ends are 0.01 apart or less are dropped.
                    foreach (var item in WallCorrespondenceList)
                    {
                        if (item.wallCurve != null)
                        {
                            var curve = item.wallCurve;
                            var start = curve.GetEndPoint(0);
                            var end = curve.GetEndPoint(1);

                            var start1 = new XYZ(Math.Round(start.X, 2), Math.Round(start.Y, 2), start.Z);
                            var end1 = new XYZ(Math.Round(end.X, 2), Math.Round(end.Y, 2), start.Z);

                            Curve curve1 = null;
                            if (start1.DistanceTo(end1) > 0.01)
                            {
                                curve1 = Line.CreateBound(start1, end1);

                                WallCorrespondenceEntity jj = new WallCorrespondenceEntity();

                                jj.door = item.door;
                                jj.elementId = item.elementId;

                                jj.distance = item.distance;

                                jj.isCrack = item.isCrack;

                                jj.wallCurve = curve1;

                                wallCorrespondenceLists.Add(jj);
                            }

                        }
                    }

                }
                catch (Exception ex)
                {
                    JtException.ShowExceptionMessage(ex);
                }

                WallCorrespondenceList = null;
                WallCorrespondenceList = wallCorrespondenceLists;
                //校验重点处理房间线的识别问题

                //起点重合平行的线


                //处理重叠线问题和过短线问题
                List<Line> SameLines = new List<Line>();

                // duplicateCount includes the line itself, so a value above 1 means another entry
                // has the same start and end in the same order. One copy is removed per match, and
                // i = -1 restarts the scan because the indexes have shifted. Example: with two
                // identical entries, the first is removed and the second then counts 1 and stays.
                for (int i = 0; i < WallCorrespondenceList.Count; i++)
                {
                    XYZ a = WallCorrespondenceList[i].wallCurve.GetEndPoint(0);
                    XYZ b = WallCorrespondenceList[i].wallCurve.GetEndPoint(1);


                    int duplicateCount = 0;
                    for (int j = 0; j < WallCorrespondenceList.Count; j++)
                    {

                        XYZ a1 = WallCorrespondenceList[j].wallCurve.GetEndPoint(0);
                        XYZ b1 = WallCorrespondenceList[j].wallCurve.GetEndPoint(1);


                        if (a.IsEqual(a1, 0.001) && b.IsEqual(b1, 0.001))
                        {
                            duplicateCount++;
                        }
                    }

                    if (duplicateCount > 1)
                    {
                        SameLines.Add(WallCorrespondenceList[i].wallCurve.GetLine());
                        WallCorrespondenceList.Remove(WallCorrespondenceList[i]);

                        i = -1;
                    }

                    else
                    {
                        continue;
                    }
                }

                //过滤空气墙 筛选逻辑  如果房间线中有一条线和空气墙交集为线且长度不相等那么过滤
                for (int i = 0; i < WallCorrespondenceList.Count; i++)
                {
                    int threeNumber = 0;
                    for (int k = 0; k < airWallLines.Count; k++)
                    {
                        Line overlappingLine = JtLine.GetOverlappingLine(WallCorrespondenceList[i].wallCurve.GetLine(), airWallLines[k]);
                        if (overlappingLine != null)
                        {
                            if (WallCorrespondenceList[i].wallCurve.GetLine().Length != airWallLines[k].Length)
                            {
                                threeNumber++;
                            }
                        }
                    }

                    if (threeNumber > 0)
                    {

                        WallCorrespondenceList.Remove(WallCorrespondenceList[i]);
                        i = -1;
                    }


                    else
                    {
                        continue;
                    }
                }


                //处理找不到位置的线,找不到为线相交不闭合，拿到出来的线往跟其最近的线 拉长
                bool chendAreaEen = true;

                List<WallCorrespondenceEntity> WallCorrespondenceList12 = new List<WallCorrespondenceEntity>();
                // ExactValue rounds all three coordinates again to two decimals and drops lines
                // that collapse to a point.
                WallCorrespondenceList12 = ExactValue(WallCorrespondenceList);



                //直接转回线后去重
                List<WallCorrespondenceEntity> wallCorrelist1 = new List<WallCorrespondenceEntity>();
                foreach (var item in WallCorrespondenceList12)
                {
                    Line line = item.wallCurve.GetLine();

                    // Every line is flattened to zValue, so the grouping and the open-end search
                    // below run in one plane.
                    Line overLine = line.UniteZ(zValue);

                    WallCorrespondenceEntity kkk = new WallCorrespondenceEntity();

                    kkk.wallCurve = overLine;
                    kkk.door = item.door;
                    kkk.elementId = item.elementId;
                    kkk.isCrack = item.isCrack;
                    kkk.distance = item.distance;

                    wallCorrelist1.Add(kkk);
                }



                // Lines with open ends are bridged to their nearest open partner, which closes
                // small gaps left by the splitting.
                List<WallCorrespondenceEntity> WallList = ClosedArea(wallCorrelist1);



                List<Line> linelIST = new List<Line>();

                foreach (var ijinj in WallList)
                {
                    linelIST.Add(ijinj.wallCurve.GetLine());
                }


                // The bridged lines are grouped, and LineGroupSorting runs on each group. Each
                // iteration overwrites IsFinshSorting, so the check after the loop reflects the
                // group sorted last.
                var ActuallyRoomLines = linelIST.CombinationLine();

                bool IsFinshSorting = true;

                foreach (var item in ActuallyRoomLines)
                {
                    List<Curve> Curves = new List<Curve>();

                    foreach (var item1 in item)
                    {
                        Curves.Add(item1);
                    }

                    IsFinshSorting = Curves.LineGroupSorting(null, 0.001);
                }

                //重新组织过后的宽度和长度与第一次数组发生变化，需要添加到数组的逻辑 不包含的线放后边
                    for(int s = 0; s < WallList.Count; s++)
                    {
                        // For each entity, the lines collinear with it from the same element are
                        // gathered and passed to HandleCurves, and the first resulting curve
                        // becomes the entity's line.
                        List<Curve> curveInOneRoom = new List<Curve>();
                        bool isAdress = false;
                        // Crack entities are passed through unchanged, so their door, gap distance
                        // and exact line reach GetRoomLines as they are.
                        if (WallList[s].isCrack)
                        {
                            WallCorrespondenceList2.Add(WallList[s]);
                            continue;
                        }

                        ElementId elementId = WallList[s].elementId;

                        Line lineWallListS = WallList[s].wallCurve.GetLine();

                        curveInOneRoom.Add(lineWallListS);
                        for (int ss = 0; ss < WallList.Count; ss++)
                        {
                            Line lineWallListSS = WallList[ss].wallCurve.GetLine();

                            // Only other lines of the same element that are collinear with this
                            // one and differ from it by more than 0.01 join the set.
                            if (WallList[ss].elementId == elementId && !lineWallListSS.IsEqual(lineWallListS, 0.01) && lineWallListSS.IsCollinear(lineWallListS))
                            {
                                curveInOneRoom.Add(lineWallListSS);
                            }
                        }
                        foreach (var addedEntity in WallCorrespondenceList2)
                        {
                            // An entity is skipped when one already added matches it in crack
                            // flag, element id, distance and door id. The match needs both doors
                            // to be non-null.
                            if (addedEntity.isCrack == WallList[s].isCrack && addedEntity.elementId == WallList[s].elementId && addedEntity.distance == WallList[s].distance)
                            {
                                if (addedEntity.door != null && WallList[s].door != null && addedEntity.door.Id == WallList[s].door.Id)
                                {
                                    isAdress = true;
                                    break;
                                }
                            }
                        }

                        if (!isAdress)
                        {
                            SplitRectangle.HandleCurves(curveInOneRoom);

                            WallCorrespondenceEntity entity = new WallCorrespondenceEntity();

                            entity.elementId = WallList[s].elementId;
                            entity.distance = WallList[s].distance;
                            entity.door = WallList[s].door;
                            entity.isCrack = WallList[s].isCrack;
                            entity.wallCurve = curveInOneRoom.First();

                            WallCorrespondenceList2.Add(entity);
                        }

                        
                    } 

                // A failed sort returns null instead of the list and adds a user message.
                if (!IsFinshSorting)
                {
                    userMessage.AddLine("处理房间线失败,未能形成闭合区域!");
                    return null;
                }
                
            }
            catch (Exception ex)
            {
                // On an exception, a user message and the exception text are recorded, and the
                // entities collected in WallCorrespondenceList2 so far are returned.
                userMessage.AddLine("处理房间线失败");

                catchMessage.AddLine(JtException.ExceptionMessage(ex));
            }

            return WallCorrespondenceList2;
        }




        /// <summary>
        /// 两曲线，判断是否重复，不管方向
        /// </summary> 
        public static bool isDoesItMatter(Line line1, Line line2)
        {
            // Returns true when each end of line1 matches an end of line2 within 0.001, whichever
            // way round. Example: (0,0)-(1,0) and (1,0)-(0,0) match.
            bool Isok = true;
            XYZ line1Start = line1.GetEndPoint(0);
            XYZ line1End = line1.GetEndPoint(1);
            XYZ line2Start = line2.GetEndPoint(0);
            XYZ line2End = line2.GetEndPoint(1);


            if ((line1Start.IsEqual(line2Start, 0.001) || line1Start.IsEqual(line2End, 0.001)) && (line1End.IsEqual(line2Start, 0.001) || line1End.IsEqual(line2End, 0.001)))
            {

            }
            else
            {
                Isok = false;
            }

            return Isok;
        }


        //analysis 闭合区域ok
        public static List<WallCorrespondenceEntity> ClosedArea(List<WallCorrespondenceEntity> WallCorrespondenceList)
        {
            // Finds endpoints that no other line shares and joins each one to its nearest such
            // endpoint when they are less than 5 apart. The input entities are returned together
            // with the new joining lines, which copy their other fields from the entity nearest to
            // the point.
            List<WallCorrespondenceEntity> WallCorrespondenceList1 = new List<WallCorrespondenceEntity>();
            WallCorrespondenceList1.AddRange(WallCorrespondenceList);


            List<XYZ> lonelyXYZs = new List<XYZ>();
            //填出多余闭合线
            Dictionary<XYZ, List<XYZ>> pointsDictionary = new Dictionary<XYZ, List<XYZ>>();

            foreach (var item in WallCorrespondenceList)
            {
                Curve curve = item.wallCurve;

                XYZ start = curve.GetEndPoint(0);

                XYZ end = curve.GetEndPoint(1);

                bool IsContainsKey = true;
                bool IsSave = true;

                // Endpoints are clustered under the first point seen within 0.001. A cluster that
                // ends up with a single point is an end touched by only one line.
                foreach (var dic in pointsDictionary)
                {
                    if (dic.Key.DistanceTo(start) < 0.001)
                    {
                        dic.Value.Add(start);
                        IsSave = false;
                        break;
                    }
                }
                if (IsSave)
                {
                    List<XYZ> xyzs = new List<XYZ>();
                    xyzs.Add(start);

                    pointsDictionary.Add(start, xyzs);
                }
                bool IsContainsKey1 = true;
                bool IsSave1 = true;

                foreach (var item1 in pointsDictionary)
                {
                    if (item1.Key.DistanceTo(end) < 0.001)
                    {
                        item1.Value.Add(end);
                        IsSave1 = false;
                        break;
                    }
                }

                if (IsSave1)
                {
                    List<XYZ> xyzs = new List<XYZ>();
                    xyzs.Add(end);

                    pointsDictionary.Add(end, xyzs);
                }
            }


            //重复点过滤完毕开始找只存在一 两个的值

            foreach (var item in pointsDictionary)
            {
                if (item.Value.Count == 1)
                {
                    lonelyXYZs.Add(item.Key);
                }

            }

            //查询出单点后组线  一个点就会有两次操作， 所以要过滤
            List<XYZ> oneTimePoints = new List<XYZ>();
            foreach (var item in lonelyXYZs)
            {
                // A point already used as the partner of an earlier join is skipped, so each pair
                // is joined only once.
                if (oneTimePoints.Contains(item))
                {
                    continue;
                }


                XYZ distancePoint = new XYZ();
                double distance = double.MaxValue;

                // Points within 0.001 of the current one are ignored, and the nearest remaining
                // lonely point becomes the partner.
                foreach (var item1 in lonelyXYZs)
                {
                    if (item.DistanceTo(item1) < 0.001)
                    {
                        continue;
                    }
                    else if (item.DistanceTo(item1) < distance)
                    {
                        distance = item.DistanceTo(item1);
                        distancePoint = item1;
                        continue;
                    }
                }

                Line lineOfItem = Line.CreateBound(item, distancePoint);

                // Only gaps shorter than 5 are bridged; a longer gap leaves both ends open.
                if (lineOfItem.Length < 5)
                {
                    oneTimePoints.Add(distancePoint);
                    WallCorrespondenceEntity result = null;

                    double close = double.MaxValue;
                    // The entity whose curve lies closest to the open point supplies the door, id,
                    // crack flag and distance. The line that ends at that point has distance 0, so
                    // it is usually the one chosen.
                    foreach (var wallCorrelation in WallCorrespondenceList1)
                    {

                        if (wallCorrelation.wallCurve.Distance(item) < close)
                        {
                            close = wallCorrelation.wallCurve.Distance(item);
                            result = wallCorrelation;
                        }

                        else
                        {
                            continue;
                        }
                    }

                    WallCorrespondenceEntity wallCorrespondence = new WallCorrespondenceEntity();

                    wallCorrespondence.wallCurve = lineOfItem;

                    wallCorrespondence.door = result.door;
                    wallCorrespondence.elementId = result.elementId;
                    wallCorrespondence.isCrack = result.isCrack;
                    wallCorrespondence.distance = result.distance;

                    WallCorrespondenceList1.Add(wallCorrespondence);
                }


            }

            return WallCorrespondenceList1;
        }







        /// <summary>
        /// Reads the room's boundary with default options and maps each bounding element to one
        /// boundary curve. Returns an empty dictionary for a null room.
        /// </summary>
        public static Dictionary<Element, Curve> GetBoundsIsWallAndCurve2(Room room, Document Doc)
        {
            Dictionary<Element, Curve> ElementLines = new Dictionary<Element, Curve>();
            if (room != null)
            {
                SpatialElementBoundaryOptions spatialOptions = new SpatialElementBoundaryOptions();
                IList<IList<BoundarySegment>> boundaries = room.GetBoundarySegments(spatialOptions);
                foreach (IList<BoundarySegment> boundary in boundaries)
                {
                    Dictionary<Element, Curve> dic = new Dictionary<Element, Curve>();
                    foreach (BoundarySegment segment in boundary)
                    {
                        // An ElementId of −1 is the invalid id, so segments without a bounding
                        // element are skipped.
                        if (segment.ElementId.IntegerValue == -1)
                        {
                            continue;
                        }
                        Element element = Doc.GetElement(segment.ElementId);
                        Curve curve = segment.GetCurve();

                        // Only the first segment of each element is kept. A wall that bounds the
                        // room along two segments contributes one curve.
                        if (ElementLines.ContainsKey(element))
                        {
                            continue;
                        }
                        else
                        {
                            ElementLines.Add(element, curve);

                        }

                    }

                }

            }
            return ElementLines;
        }





        //对象精确值
        public static List<WallCorrespondenceEntity> ExactValue(List<WallCorrespondenceEntity> WallCorrespondenceList)
        {
            // Rebuilds each entity with its ends rounded to two decimals in X, Y and Z, and keeps
            // all other fields. Entities whose rounded ends are 0.001 or less apart are dropped.
            // Example: (2.004, 3.996, 0) becomes (2.0, 4.0, 0).
            List<WallCorrespondenceEntity> WallCorrespondenceList1 = new List<WallCorrespondenceEntity>();
            foreach (var item in WallCorrespondenceList)
            {

                Curve curve = item.wallCurve;

                XYZ start = curve.GetEndPoint(0);
                XYZ end = curve.GetEndPoint(1);


                XYZ start1 = new XYZ(Math.Round(start.X, 2), Math.Round(start.Y, 2), Math.Round(start.Z, 2));
                XYZ end1 = new XYZ(Math.Round(end.X, 2), Math.Round(end.Y, 2), Math.Round(end.Z, 2));

                Curve curve1 = null;
                if (start1.DistanceTo(end1) > 0.001)
                {
                    curve1 = Line.CreateBound(start1, end1);
                }

                if (curve1 != null)
                {
                    WallCorrespondenceEntity wallCorrespondence = new WallCorrespondenceEntity();
                    wallCorrespondence.wallCurve = curve1;
                    wallCorrespondence.door = item.door;
                    wallCorrespondence.elementId = item.elementId;
                    wallCorrespondence.isCrack = item.isCrack;
                    wallCorrespondence.distance = item.distance;

                    WallCorrespondenceList1.Add(wallCorrespondence);

                }


            }

            return WallCorrespondenceList1;
        }
    }
}
