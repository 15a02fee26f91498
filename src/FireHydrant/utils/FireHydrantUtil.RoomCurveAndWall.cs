/*
 * Analyses room boundaries for fire hydrant placement. FillRoomCurveAndWallEntity turns a room's
 * boundary into RoomCurveAndWallEntity records. Each record groups the collinear boundary segments
 * along one wall run with their walls, doors and windows, the run cut by opening extents, and its
 * longest piece. The GetPublicRooms overloads pick public-area rooms either by room type or by
 * unit name in room parameters. GetFireRoom then chooses among those rooms the one a point belongs
 * to, found through the wall the point lies in or is nearest. IsMinWidth checks the clearance in
 * front of a placement point against the entities' lines, while PipelineRange and GetnearLine are
 * standalone geometry helpers; the methods share no state.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.entity;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.UI;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.utils
{
    public static partial class FireHydrantUtil
    {
        /// <summary>
        /// 填充房间曲线实体
        /// </summary>
        /// <param name="room">房间</param>
        /// <param name="getDoorWindows">门窗集合</param>
        /// <param name="liftWalls">电梯井墙</param>
        /// <param name="Z">标高</param>
        public static List<RoomCurveAndWallEntity> FillRoomCurveAndWallEntity(
            Document Doc, Room room, List<FamilyInstance> getDoorWindows, List<ElementId> liftWalls, double Z)
        {
            // One entity per wall group; later iterations search it to skip walls that already
            // belong to a group.
            List<RoomCurveAndWallEntity> collects = new List<RoomCurveAndWallEntity>();

            // Each dictionary pairs boundary segments with their walls. Lift-wall entries are
            // removed from these dictionaries below, so the grouping loops only see segments of
            // other walls.
            List<Dictionary<Curve, Wall>> roomBoundCurve = room.GetCurveAndWall(Doc);

            // Curves kept as match candidates, meaning every boundary curve not backed by a lift
            // wall.
            List<Curve> allBoundCurves = new List<Curve>();
            // Integer ids of lift walls actually met on this room's boundary.
            List<int> ints = new List<int>();
            //加辅助线
            if (liftWalls != null && liftWalls.Count > 0)
            {
                #region 判断哪些边线是不需要的，然后放在集合里面

                foreach (Dictionary<Curve, Wall> dictionaryLine in roomBoundCurve)
                {
                    foreach (KeyValuePair<Curve, Wall> keyValuePair in dictionaryLine)
                    {
                        bool b = false;
                        foreach (ElementId liftWall in liftWalls)
                        {
                            if (keyValuePair.Value.Id == liftWall)
                            {
                                ints.Add(keyValuePair.Value.Id.IntegerValue);
                                b = true;
                                break;
                            }
                        }

                        if (!b)
                        {
                            allBoundCurves.Add(keyValuePair.Key);
                        }
                    }
                }

                // Curves are gathered first and removed afterwards, because a dictionary cannot be
                // modified while it is being enumerated.
                List<Curve> deleteLines = new List<Curve>();
                for (int i = 0; i < roomBoundCurve.Count; i++)
                {
                    foreach (KeyValuePair<Curve, Wall> keyValuePair in roomBoundCurve[i])
                    {
                        if (ints.Contains(keyValuePair.Value.Id.IntegerValue))
                        {
                            deleteLines.Add(keyValuePair.Key);
                        }
                    }
                }

                // Each lift-wall curve is removed from every loop's dictionary; Remove on a
                // dictionary lacking that key simply returns false.
                foreach (Curve deleteLine in deleteLines)
                {
                    for (int i = 0; i < roomBoundCurve.Count; i++)
                    {
                        roomBoundCurve[i].Remove(deleteLine);
                    }
                }

                #endregion
            }
            else
            {
                // Without lift walls every boundary curve becomes a match candidate.
                foreach (Dictionary<Curve, Wall> dictionaryLine in roomBoundCurve)
                {
                    foreach (KeyValuePair<Curve, Wall> keyValuePair in dictionaryLine)
                    {
                        allBoundCurves.Add(keyValuePair.Key);
                    }
                }
            }

            // HandleCurves is given the candidate list that the matching loop below searches.
            SplitRectangle.HandleCurves(allBoundCurves);


            // referenLine receives the reference line of a group whose walls intersect liftWalls
            // and stays null otherwise. message is passed by ref to GetNointersectLines.
            Line referenLine = null;
            StringBuilder message = null;
            foreach (Dictionary<Curve, Wall> dictionaryLine in roomBoundCurve)
            {
                foreach (KeyValuePair<Curve, Wall> keyValuePair in dictionaryLine)
                {
                    // A wall can bound several segments. Once a wall belongs to an entity, its
                    // other segments are skipped, so each wall appears in at most one entity.
                    bool alreadyCollected = false;
                    foreach (RoomCurveAndWallEntity collected in collects)
                    {
                        if (collected.Walls != null)
                        {
                            if (collected.Walls.Contains(keyValuePair.Value.Id))
                            {
                                alreadyCollected = true;
                                break;
                            }
                        }
                    }

                    if (alreadyCollected)
                    {
                        continue;
                    }

                    // The first candidate parallel to this segment that holds one of its
                    // endpoints; it bounds how far the collinear group may extend.
                    Curve matchCurve = null;
                    foreach (Curve curve in allBoundCurves)
                    {
                        if ((keyValuePair.Key.GetEndPoint(0).IsInLine(curve, true) ||
                             keyValuePair.Key.GetEndPoint(1).IsInLine(curve, true)) && keyValuePair.Key.GetLine()
                                .IsParallel(curve.GetLine()))
                        {
                            matchCurve = curve;
                            break;
                        }
                    }

                    List<ElementId> elementIds = new List<ElementId>();
                    List<ElementId> cwallIds = new List<ElementId>();

                    List<Curve> curves = new List<Curve>();

                    // A segment joins the group when it lies on the same infinite line within the
                    // tolerance and has an endpoint on matchCurve. The segment being processed
                    // meets both tests itself, since matchCurve was chosen by its endpoints.
                    foreach (Dictionary<Curve, Wall> dictionaryLine1 in roomBoundCurve)
                    {
                        foreach (KeyValuePair<Curve, Wall> keyValuePair1 in dictionaryLine1)
                        {
                            if (keyValuePair.Key.GetLine().IsCollinear(keyValuePair1.Key.GetLine(),
                                    0.0022965879265091863) &&
                                (keyValuePair1.Key.GetEndPoint(0).IsInLine(matchCurve, true) ||
                                 keyValuePair1.Key.GetEndPoint(1).IsInLine(matchCurve, true)))
                            {
                                // Doors and windows hosted on this segment's wall, taken from
                                // getDoorWindows, are recorded for splitting.
                                List<FamilyInstance> gl =
                                    WaterWall.GetDoorWindowsDoorByWall(keyValuePair1.Value,
                                        getDoorWindows);
                                if (gl != null && gl.Count != 0)
                                {
                                    gl.ForEach(x => elementIds.Add(x.Id));
                                }

                                // cwallIds can list one wall more than once when it has several
                                // segments; the merge below joins their curves.
                                cwallIds.Add(keyValuePair1.Value.Id);
                                curves.Add(keyValuePair1.Key);
                            }
                        }
                    }

                    // Touching collinear pieces are joined with tolerance 0.001; the first merged
                    // curve becomes referenLine1, the room-side line of the run.
                    JtCurve.Merge(ref curves, 0.001);

                    Line referenLine1 = curves.First().GetLine();
                    List<Curve> merageWallLines = new List<Curve>();

                    // referenLine2 is built the same way from the curves GetCurve returns for the
                    // group's walls rather than from the boundary segments.
                    cwallIds.ForEach(x =>
                        merageWallLines.Add((Doc.GetElement(x) as Wall).GetCurve()));
                    JtCurve.Merge(ref merageWallLines, 0.001);
                    Line referenLine2 = merageWallLines.First().GetLine();


                    List<Curve> splitLines = new List<Curve>();
                    if (elementIds != null && elementIds.Count != 0)
                    {
                        // Current pieces of referenLine1, starting with the whole line; each
                        // opening cuts the piece under its start point.
                        List<Line> currentLines = new List<Line>();
                        currentLines.Add(referenLine1);
                        foreach (ElementId elementId in elementIds)
                        {
                            if (Doc.GetElement(elementId) is FamilyInstance inst)
                            {
                                // The category picks the helper that yields the opening's line:
                                // doors use GetDoorLine, windows GetWinDoorLine.
                                BuiltInCategory builtInCategory =
                                    (BuiltInCategory) inst.Category.Id.IntegerValue;
                                Line uniteLine = null;
                                if (builtInCategory == BuiltInCategory.OST_Doors)
                                {
                                    uniteLine = WaterFamilyInstance.GetDoorLine(inst);
                                }
                                else if (builtInCategory == BuiltInCategory.OST_Windows)
                                {
                                    uniteLine = inst.GetWinDoorLine();
                                }

                                // Projecting both ends onto referenLine1 places the opening on the
                                // same line as the pieces, so the cut is computed along a single
                                // line.
                                XYZ tail = uniteLine.GetEndPoint(0).GetProject(referenLine1);
                                XYZ head = uniteLine.GetEndPoint(1).GetProject(referenLine1);
                                Line newLine = Line.CreateBound(tail, head);

                                Line intersectLine = null;
                                // Only the piece containing the projected tail is cut; an opening
                                // whose tail lies on no piece is ignored.
                                foreach (Line item in currentLines)
                                {
                                    if (tail.IsInLine(item, false))
                                    {
                                        intersectLine = item;
                                        break;
                                    }
                                }

                                if (intersectLine != null)
                                {
                                    List<Curve> noIntersectLines =
                                        WaterLine.GetNointersectLines(intersectLine, newLine, ref message);

                                    // Replacement happens only when message comes back empty. The
                                    // cut piece is removed from both lists, matched with IsEqual
                                    // at tolerance 0.01, and the returned pieces are added. With
                                    // one door, currentLines starts as [referenLine1] and
                                    // splitLines is empty, so nothing is removed there and both
                                    // lists end holding the returned pieces. If openings exist but
                                    // none is applied, splitLines stays empty.
                                    if (message.Length == 0)
                                    {
                                        for (int i = 0; i < splitLines.Count; i++)
                                        {
                                            if (splitLines[i].IsEqual(intersectLine, 0.01))
                                            {
                                                splitLines.RemoveAt(i);
                                                break;
                                            }
                                        }

                                        for (int i = 0; i < currentLines.Count; i++)
                                        {
                                            if (currentLines[i].IsEqual(intersectLine, 0.01))
                                            {
                                                currentLines.RemoveAt(i);
                                                break;
                                            }
                                        }

                                        currentLines.AddRange(WaterLine.GetLinesByCurves(noIntersectLines));
                                        splitLines.AddRange(noIntersectLines);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no openings the whole reference line is the single piece.
                        splitLines.Add(referenLine1);
                    }

                    bool b = false;
                    List<ElementId> intersectIds = null;
                    if (liftWalls != null)
                    {
                        // b marks a group sharing a wall with liftWalls, and referenLine takes
                        // that group's referenLine1; when several groups qualify, the last one
                        // wins.
                        intersectIds = liftWalls.GetIntersectionIds(cwallIds);
                    }

                    if (intersectIds != null && intersectIds.Count != 0)
                    {
                        b = true;
                        referenLine = referenLine1;
                    }


                    // The longest piece in splitLines; for example pieces of 2.0 and 3.5 give 3.5,
                    // and an empty list leaves 0.
                    double maxLength = 0;

                    #region 取跨度最大的边的长度

                    double curMaxLength = double.MinValue;
                    foreach (Curve curve in splitLines)
                    {
                        double curveLength = curve.Length;
                        if (curveLength > curMaxLength)
                        {
                            curMaxLength = curveLength;
                            maxLength = curveLength;
                        }
                    }

                    #endregion

                    // Both lists are moved to elevation Z before being stored; referenLine1 and
                    // referenLine2 were taken from them earlier.
                    WaterLine.SetCurvesZ(curves, Z);
                    WaterLine.SetCurvesZ(splitLines, Z);

                    RoomCurveAndWallEntity roomCurveAndWallEntity = new RoomCurveAndWallEntity(cwallIds,
                        curves, referenLine1, referenLine2, elementIds, splitLines, b, false, maxLength);
                    collects.Add(roomCurveAndWallEntity);
                }
            }

            // After all groups exist, every entity whose Line is parallel to referenLine is
            // flagged IsParOrVer; with referenLine null no entity is flagged.
            foreach (RoomCurveAndWallEntity RoomCurveAndWallEntity in collects)
            {
                if (referenLine != null)
                {
                    if (RoomCurveAndWallEntity.Line.IsParallel(referenLine))
                    {
                        RoomCurveAndWallEntity.IsParOrVer = true;
                    }
                }
            }

            return collects;
        }

        /// <summary>
        /// 获取点所在的公区房间
        /// </summary>
        public static Room GetFireRoom(Document Doc, List<Room> publicRooms, XYZ xYZ,
            ExternalCommandData commandData)
        {
            Room room = null;

            // Maps each public room to the ids of its bounding walls. Dictionary.Add throws if
            // publicRooms lists the same room twice.
            Dictionary<Room, List<ElementId>> RoomAndWalls =
                new Dictionary<Room, List<ElementId>>();

            foreach (Room publicRoom in publicRooms)
            {
                List<ElementId> wallIds = new List<ElementId>();
                publicRoom.GetBoundsIsWall(Doc)
                    .MergeCollection().ForEach(x => wallIds.Add(x.Id));
                RoomAndWalls.Add(publicRoom, wallIds);
            }

            // First pass: the point, moved to the height of each wall's bounding-box lines, is
            // tested inside that outline. The first wall containing it wins and the search stops.
            ElementId foundWallId = null;
            foreach (KeyValuePair<Room, List<ElementId>> keyValuePair in RoomAndWalls)
            {
                bool found = false;
                foreach (ElementId elementId in keyValuePair.Value)
                {
                    List<Line> boxLines = (Doc.GetElement(elementId) as Wall)
                        .GetBoundingBoxLines(commandData, Doc).ToList();
                    if (xYZ.UniteZ(boxLines.First().GetEvaluate().Z)
                        .IsInPolygon(WaterLine.GetCurvesByLines(boxLines), false))
                    {
                        foundWallId = elementId;
                        found = true;
                        break;
                    }
                }

                if (found)
                {
                    break;
                }
            }

            // Otherwise the wall nearest the point is used. If there are no walls at all, foundWallId
            // stays null and no room is matched.
            if (foundWallId == null)
            {
                double dis = double.MaxValue;
                foreach (KeyValuePair<Room, List<ElementId>> RoomAndWall in RoomAndWalls)
                {
                    foreach (ElementId elementId in RoomAndWall.Value)
                    {
                        double curDis = Doc.GetElement(elementId).GetCurve().Distance(xYZ);
                        if (curDis < dis)
                        {
                            dis = curDis;
                            foundWallId = elementId;
                        }
                    }
                }
            }

            // Every public room bounded by the found wall, so a wall shared by two rooms yields
            // both.
            Dictionary<Room, List<ElementId>> fj_Unit =
                new Dictionary<Room, List<ElementId>>();

            foreach (KeyValuePair<Room, List<ElementId>> keyValuePair in RoomAndWalls)
            {
                if (keyValuePair.Value.Contains(foundWallId))
                {
                    fj_Unit.Add(keyValuePair.Key, keyValuePair.Value);
                }
            }

            // When a plumbing well is among them, a staircase is preferred, then any room that is
            // not a plumbing well. A wall shared by a plumbing well and a staircase therefore
            // gives the staircase.
            bool isPlum = false;
            foreach (KeyValuePair<Room, List<ElementId>> keyValuePair in fj_Unit)
            {
                if (keyValuePair.Key.IsPlumbingWell())
                {
                    isPlum = true;
                    break;
                }
            }

            if (isPlum)
            {
                foreach (KeyValuePair<Room, List<ElementId>> keyValuePair in fj_Unit)
                {
                    if (keyValuePair.Key.IsStaircase())
                    {
                        room = keyValuePair.Key;
                        break;
                    }
                }

                if (room == null)
                {
                    foreach (KeyValuePair<Room, List<ElementId>> keyValuePair in fj_Unit)
                    {
                        if (!keyValuePair.Key.IsPlumbingWell())
                        {
                            room = keyValuePair.Key;
                            break;
                        }
                    }
                }
            }
            else
            {
                // Without a plumbing well, the first room of a qualifying type wins and staircases
                // are excluded. A wall shared by a staircase and a corridor gives the corridor,
                // and null is returned if no room qualifies.
                foreach (KeyValuePair<Room, List<ElementId>> keyValuePair in fj_Unit)
                {
                    if (!keyValuePair.Key.IsStaircase() && (keyValuePair.Key.IsCorridor() ||
                                                            keyValuePair.Key.IsLobby() ||
                                                            keyValuePair.Key.IsElevatorHall() ||
                                                            keyValuePair.Key.IsFrontRoom()))
                    {
                        room = keyValuePair.Key;
                        break;
                    }
                }
            }

            return room;
        }

        /// <summary>
        /// 获取公区与户内的距离最近线
        /// </summary>
        public static Line GetnearLine(List<Line> boxLines, List<Line> wallLines)
        {
            // Only parallel pairs are compared. The result is the wall line, not the box line,
            // closest to any box line; ties keep the first pair found, and null comes back when no
            // pair is parallel or either list is empty.
            Line nearLine = null;
            double minDistance = double.MaxValue;
            foreach (Line boxLine in boxLines)
            {
                foreach (Line wallLine in wallLines)
                {
                    if (boxLine.IsParallel(wallLine))
                    {
                        double dis = wallLine.GetDistance(boxLine);
                        if (dis < minDistance)
                        {
                            minDistance = dis;
                            nearLine = wallLine;
                        }
                    }
                }
            }

            return nearLine;
        }

        public static List<Curve> PipelineRange(double radiu, XYZ point)
        {
            List<Curve> curves = new List<Curve>();
            // radiu is given in millimetres and converted to feet; the result is a square of side
            // 2×radiu centred on point, so 500 gives a 1000 mm square.
            radiu = radiu.MmToFoot();
            XYZ up = point.GetExtendPoint(XYZ.BasisY, radiu);
            XYZ down = point.GetExtendPoint(-XYZ.BasisY, radiu);
            XYZ left = point.GetExtendPoint(-XYZ.BasisX, radiu);
            XYZ right = point.GetExtendPoint(XYZ.BasisX, radiu);
            // Corners are built with Z 0 whatever point.Z is.
            XYZ leftUp = new XYZ(left.X, up.Y, 0);
            XYZ leftDown = new XYZ(left.X, down.Y, 0);
            XYZ rightUp = new XYZ(right.X, up.Y, 0);
            XYZ rightDown = new XYZ(right.X, down.Y, 0);

            // The edges come back in the order top, bottom, left, right. Top and bottom run left
            // to right and the sides run top to bottom, so they do not form a head-to-tail loop.
            Line up1 = Line.CreateBound(leftUp, rightUp);
            Line down1 = Line.CreateBound(leftDown, rightDown);
            Line left1 = Line.CreateBound(leftUp, leftDown);
            Line right1 = Line.CreateBound(rightUp, rightDown);
            curves.Add(up1);
            curves.Add(down1);
            curves.Add(left1);
            curves.Add(right1);
            return curves;
        }


        /// <summary>
        /// 判断这个字符串是否存在于这个集合中
        /// </summary>
        public static bool IsEquals(string name, List<string> unitNames)
        {
            // string.Equals compares exact, case-sensitive characters; an empty list returns
            // false.
            bool b = false;
            foreach (string unitName in unitNames)
            {
                if (unitName.Equals(name))
                {
                    b = true;
                    break;
                }
            }

            return b;
        }


        public static bool IsMinWidth(XYZ placeXyz, XYZ correctDire,
            List<RoomCurveAndWallEntity> roomCurveAndWallEntities,
            double width, RoomCurveAndWallEntity roomCurveAndWallEntity, double DouDis)
        {
            bool b = false;
            // A probe line of length 50 runs from placeXyz opposite correctDire, with its start
            // moved to the end's Z so the line stays flat.
            XYZ xyz = placeXyz.GetExtendPoint(correctDire.Negate(), 50);

            Line line = Line.CreateBound(placeXyz.UniteZ(xyz.Z), xyz);

            XYZ matchPoint = null;
            double disM = double.MaxValue;
            foreach (RoomCurveAndWallEntity roomCurveAndWallEntity1 in roomCurveAndWallEntities)
            {
                // The entity the point sits on is skipped, identified by having an equal wall
                // list.
                if (roomCurveAndWallEntity.Walls.IsEquals(roomCurveAndWallEntity1.Walls))
                {
                    continue;
                }

                // The nearest crossing with another entity's Line is kept, measured horizontally
                // from placeXyz.
                XYZ xyz1 = line.GetInterPoint(roomCurveAndWallEntity1.Line.UniteZ(xyz.Z), false);
                if (xyz1 != null)
                {
                    double Dis = xyz1.UniteZ(placeXyz.Z).DistanceTo(placeXyz);
                    if (Dis < disM)
                    {
                        disM = Dis;
                        matchPoint = xyz1;
                    }
                }
            }

            // The result is true when the clearance beyond half the width is below DouDis. For
            // example, disM 3, width 2 and DouDis 2.5 give 3 − 1 = 2 < 2.5, so true. With no
            // crossing the result is false.
            if (matchPoint != null)
            {
                if ((disM - (width / 2)) < DouDis)
                {
                    b = true;
                }
            }

            return b;
        }

        /// <summary>
        ///  根据楼层和户型名称获取公区
        /// </summary>
        public static List<Room>
            GetPublicRooms(Document Doc, ViewPlan viewPlan, string unitName)
        {
            List<Room> rooms = new List<Room>();

            // Rooms visible in the given plan view.
            List<Room> roomList = new FilteredElementCollector(Doc, viewPlan.Id)
                .OfCategory(BuiltInCategory.OST_Rooms).Cast<Room>().ToList();

            foreach (Room room in roomList)
            {
                string str;

                // Only rooms whose 户型信息 value is null are treated as public. Both parameters are
                // read without checking LookupParameter's result, so every room must carry them.
                str = room.LookupParameter("户型信息").AsString();

                if (str == null)
                {
                    string str1 = room.LookupParameter("单元信息").AsString();

                    // Rooms with no 单元信息 value cannot belong to any unit and are skipped.
                    if (str1 == "" || str1 == null)
                    {
                        continue;
                    }
                    else
                    {
                        // 单元信息 holds comma-separated unit names, matched by whole name. A room is
                        // added at most once.
                        string[] str2 = str1.Split(',');
                        // Split does not trim, so "A, B" yields " B", which does not equal "B".
                        foreach (string s in str2)
                        {
                            if (s == unitName)
                            {
                                rooms.Add(room);
                                break;
                            }
                        }
                    }
                }
            }


            return rooms;
        }

        /// <summary>
        /// 根据楼层和户型名获取公区
        /// </summary>
        public static List<Room> GetPublicRooms(List<Room> rooms, string unitName)
        {
            // Applies the same 户型信息 / 单元信息 filter as the view-based overload, but to a supplied
            // list instead of the rooms in a view.
            List<Room> nrooms = new List<Room>();

            foreach (Room room in rooms)
            {
                string str = room.LookupParameter("户型信息").AsString();

                if (str == null)
                {
                    string str1 = room.LookupParameter("单元信息").AsString();

                    if (str1 == "" || str1 == null)
                    {
                        continue;
                    }
                    else
                    {
                        string[] str2 = str1.Split(',');
                        foreach (string s in str2)
                        {
                            if (s == unitName)
                            {
                                nrooms.Add(room);
                                break;
                            }
                        }
                    }
                }
            }

            return nrooms;
        }

        /// <summary>
        /// 根据楼层获取公区
        /// </summary>
        public static List<Room> GetPublicRooms(Document Doc, ViewPlan viewPlan)
        {
            List<Room> rooms = new List<Room>();
            // Rooms in the plan view, fetched through GetElementsByClassAndCategory.
            List<Room> roomList = Doc.GetElementsByClassAndCategory<SpatialElement>(
                BuiltInCategory.OST_Rooms,
                viewPlan.Id).Cast<Room>().ToList();

            foreach (Room room in roomList)
            {
                // Selection here is by room type alone, with no unit parameter check. Electric
                // rooms and electric wells are excluded even when another type test matches.
                if ((room.IsCorridor() ||
                     room.IsStaircase() || room.IsLobby() ||
                     room.IsElevatorHall() || room.IsFrontRoom() || room.IsTubeWell()) &&
                    !room.IsElectricRooms() && !room.IsElectricWells())
                {
                    rooms.Add(room);
                }
            }


            return rooms;
        }
    }
}
