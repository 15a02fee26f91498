/*
 * Builds the outline lines of a set of Revit rooms at a given height, with gaps cut in wall lines
 * where door instances sit. GetRoomLineList gathers each room's bounding elements and curves and
 * splits the wall curves around each door, adding short connectors to the door line. It then keeps
 * the curves of walls without doors, and keeps non-wall curves only when their element is not
 * counted more often across rooms than within one room. After that it strips duplicated and
 * overlapped lines, closes and merges what is left, and returns the result only when every merged
 * group chains; otherwise it returns null and fills the two message builders. isDoesItMatter is
 * its endpoint test that ignores direction, and PipelineRange separately builds an outline around
 * a point or a segment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;
using ObnoRex.RevitCommon.CommonModule;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.LinkingClass.Bean;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.MatchOperation;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.MepElement;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.Pipeline;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.ExpandFunc;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.RevitClass;
using ObnoRex.RevitCommon.WindowsModule;
using ObnoRex.RevitCommon.Utils;
using ObnoRex.ResidentialWaterMonomer.ExpandFunc;
using ObnoRex.ResidentialWaterMonomer.Resource.App.Properties;
using ObnoRex.ResidentialWaterMonomer.Util;
using Document = Autodesk.Revit.DB.Document;
using Enum = System.Enum;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.ExpandFunc.AddRise;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    public partial class TestClass1 : YjBaseCommand
    {
        /// <summary>
        /// With no point2 the result is the single curve JtArc.CreateRound gives for point1 and the
        /// fixed offset. With point2 the segment is extended, and for each perpendicular direction
        /// from GetVertical three sides of an offset band are added, then ordered by
        /// SplitRectangle.HandleCurves. If point1 equals point2, Line.CreateBound throws, because
        /// Revit rejects a zero-length line.
        /// </summary>
        public static List<Curve> PipelineRange(double length, XYZ point1, XYZ point2 = null)
        {
            List<Curve> curveList = new List<Curve>();
            // 偏移距离 
            double offsetLength = UnitConversion.ToFoot((50)); 
            if (point2 == null)
            {
                var arc1 = JtArc.CreateRound(point1, offsetLength);
                curveList.Add(arc1);
                return curveList;
            }
            else
            {
                //构造两点的直线，包含了方向          
                Line line1 = Line.CreateBound(point1, point2);
                // The extended line, not the two input points, supplies sp and ep, so the band
                // reaches past both points by whatever Extend adds.
                line1 = line1.Extend(offsetLength);

                //得到直线的端点          
                XYZ sp = line1.GetEndPoint(0);
                XYZ ep = line1.GetEndPoint(1);

                //得到偏移的方向  
                List<XYZ> offsetDirList = line1.Direction.GetVertical();

                //构造出偏移后的另外的六条直线  
                foreach (XYZ offsetDir in offsetDirList)
                {
                    // Each perpendicular direction gives one offset copy sp1–ep1 at offsetLength.
                    // left and right join that copy back to the extended ends, so each direction
                    // adds exactly three lines.
                    XYZ sp1 = sp + offsetLength * offsetDir;
                    XYZ ep1 = ep + offsetLength * offsetDir;
                    Line left = Line.CreateBound(sp, sp1);
                    Line top = Line.CreateBound(sp1, ep1);
                    Line right = Line.CreateBound(ep, ep1);
                    curveList.Add(right);
                    curveList.Add(left);
                    curveList.Add(top);
                }

                //顺序排序  
                SplitRectangle.HandleCurves(curveList);
                return curveList;
            }
        }

        /// <summary>
        /// Returns the merged outline at zValue, or null when anything throws or when the merged
        /// groups do not all chain. catchMessage collects technical detail and userMessage collects
        /// the text meant for the user. The work runs in a fixed order: collect boundaries, cut
        /// door walls, add door-free walls, add non-wall curves, remove repeats and overlaps, close
        /// and merge.
        /// </summary>
        public static List<Curve> GetRoomLineList(Document Doc,List<Room> roomsAnd, double zValue, out StringBuilder catchMessage, out StringBuilder userMessage)
        {
            // Both builders are created before the try, so callers get non-null builders even when
            // the method returns null.
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            List<Curve> roomLineList = new List<Curve>();
            try
            {
                List<TestClass1.RoomLineEntity> roomLineEntitys = new List<RoomLineEntity>();
                //获取所有房间的线集合对应墙的信息
                Dictionary<Element, Curve> selsOneToOneCurve = new Dictionary<Element, Curve>();
                List<Curve> roomSelsCurve = new List<Curve>();
                // Every room's boundary entries go into one map and one flat list. roomSelsCurve
                // is later used to tell an untouched boundary curve from a piece cut around a
                // door, and selsOneToOneCurve drives the door, wall and non-wall passes.
                foreach (Room item in roomsAnd)
                {
                    Dictionary<Element, Curve> elementAndLine = GetBoundsIsWallAndCurve2(item, Doc);
                    if (elementAndLine != null)
                    {
                        foreach (var element in elementAndLine)
                        {
                            bool isWork = true;

                            ElementId id = element.Key.Id;
                            if (isWork)
                            {
                                selsOneToOneCurve.Add(element.Key, element.Value);
                                roomSelsCurve.Add(element.Value);
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                }
                List<ElementId> modelIdLit = new List<ElementId>();
                foreach (Room item in roomsAnd)
                {
                    modelIdLit.Add(item.Id);
                }
                //封装方法
                foreach (var item in roomsAnd)
                {
                    var elementAndLine = GetBoundsIsWallAndCurve2(item, Doc);
                    // For each room this records how many boundary entries carry each element Id,
                    // counting over the whole room map. For example, a room whose map holds two
                    // entries with one Id stores 2 for that Id. Only the first sight of an Id is
                    // stored, since a later entry with the same Id gets the same count.
                    Dictionary<ElementId, int> elemIdAndCount = new Dictionary<ElementId, int>();
                    foreach (KeyValuePair<Element, Curve> keyValuePair in elementAndLine)
                    {
                        var checkId = keyValuePair.Key.Id;
                        int n = 0;
                        foreach (KeyValuePair<Element, Curve> keyValuePair2 in elementAndLine)
                        {

                            var element1Id = keyValuePair2.Key.Id;
                            if (checkId == element1Id)
                            {
                                n++;
                            }
                        }
                        //处理过的数据不在加入
                        if (elemIdAndCount.ContainsKey(checkId))
                        {
                        }
                        else
                        {
                            elemIdAndCount.Add(checkId, n);
                        }
                    }
                    JtReadElement.GetParamValue(item, "房间名");
                    //这个是房间的线，墙的信息类
                    RoomLineEntity roomLineEntity = new RoomLineEntity(item, elementAndLine, elemIdAndCount);
                    // Each entity keeps the room's map and counts so the non-wall pass can compare
                    // per-room counts with totals across rooms.
                    roomLineEntitys.Add(roomLineEntity);
                }
                //获取所有门窗信息点的线
                //房间内所有门的方向向量线
                List<Line> doorDirection = new List<Line>();
                //门
                Dictionary<FamilyInstance, Wall> windoors = new Dictionary<FamilyInstance, Wall>();
                //所有门
                List<FamilyInstance> doorSsWindows = new List<FamilyInstance>();
                // Door instances are collected room by room and mapped to their host wall. An
                // instance already listed from an earlier room is skipped by Id.
                foreach (Room room in roomsAnd)
                {
                    List<FamilyInstance> doors = room.GetDoors(Doc);

                    foreach (var famiList1 in doors)
                    {
                        bool isAdd = true;
                        foreach (FamilyInstance familyInstance in doorSsWindows)
                        {
                            if (famiList1.Id == familyInstance.Id)
                            {
                                isAdd = false;
                                break;
                            }
                        }
                        if (isAdd)
                        {
                            windoors.Add(famiList1, famiList1.Host as Wall);
                        }
                        else
                        {
                            continue;
                        }
                    }
                    // doorSsWindows is extended only after a room's loop, so the Id check above
                    // only compares against doors from earlier rooms.
                    doorSsWindows.AddRange(doors);
                }
                // walls ends up holding each door host wall once, deduplicated by Id.
                List<Wall> walls = new List<Wall>();
                foreach (KeyValuePair<FamilyInstance, Wall> orderedPair in windoors)
                {
                    bool isAdd = true;
                    foreach (Wall orderedPairValue1 in walls)
                    {
                        //这里筛选一下是必要的
                        if (orderedPair.Value.Id == orderedPairValue1.Id)
                        {
                            isAdd = false;
                            break;
                        }
                    }
                    if (isAdd)
                    {
                        walls.Add(orderedPair.Value);
                    }
                }
                //存放有门窗的墙信息，在这里判断哪面墙上不存在门窗，然后用线将之绘制出来
                Dictionary<Wall, List<FamilyInstance>> famiTypeOnOne = new Dictionary<Wall, List<FamilyInstance>>();
                // Groups the doors by host wall Id. Only walls that have at least one door get an
                // entry.
                foreach (Wall e5 in walls)
                {
                    List<FamilyInstance> values = new List<FamilyInstance>();
                    foreach (var orderedPair in windoors)
                    {
                        if (e5.Id == orderedPair.Value.Id)
                        {
                            values.Add(orderedPair.Key);
                        }
                    }
                    if (values != null && values.Count > 0)
                    {
                        famiTypeOnOne.Add(e5, values);
                    }
                }
                //选中的墙
                Dictionary<Wall, List<Curve>> famiTypeOnOne2 = new Dictionary<Wall, List<Curve>>();
                // For each door-hosting wall, collects every boundary curve whose wall key has the
                // same Id, so one wall can bring several curves. A host wall that bounds none of
                // the rooms gets no entry here.
                foreach (Wall wall in walls)
                {
                    List<Curve> variableSsWalls = new List<Curve>();
                    //获取选中的所有墙，然后获取其对应墙的线
                    foreach (var selsOneVsCurve in selsOneToOneCurve)
                    {
                        if (selsOneVsCurve.Key is Wall)
                        {
                            Wall keyType = selsOneVsCurve.Key as Wall;
                            Line line = selsOneVsCurve.Value.GetLine();
                            //门窗墙的ID等于，对应墙的Id
                            if (wall.Id == keyType.Id)
                            {
                                variableSsWalls.Add(selsOneVsCurve.Value);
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
                    if (variableSsWalls != null && variableSsWalls.Count > 0)
                    {
                        famiTypeOnOne2.Add(wall, variableSsWalls);
                    }
                }
                //获取存在门窗的墙，更改线后向集合中添加
                //foreach的线对应门集合的选由出线
                foreach (var keyValue in famiTypeOnOne)
                {
                    // addLine holds the pieces left after the current door, and stubLine collects
                    // short lines across the wall's thickness at door ends.
                    List<Curve> addLine = new List<Curve>();
                    List<Curve> stubLine = new List<Curve>();
                    List<FamilyInstance> winDoor = keyValue.Value; //门窗的值
                    List<Curve> anArray = new List<Curve>();
                    // Takes the first wall entry with a matching Id. If there is none, anArray
                    // stays empty and this wall adds only stubs, which in that case are also none.
                    foreach (var keyValue1 in famiTypeOnOne2)
                    {
                        if (keyValue.Key.Id == keyValue1.Key.Id)
                        {
                            anArray.AddRange(keyValue1.Value);
                            break;
                        }
                    }
                    var doorWindowLines = new List<Curve>();    //门窗处理后的线

                    doorWindowLines.AddRange(anArray);
                    //根据门窗信息进行判断，将一根变成多跟
                    foreach (var item in winDoor)
                    {
                        //在这一步可以判断有几个门窗判断
                        addLine.Clear();
                        // Each door splits whatever pieces the previous door left in anArray. p0
                        // and p1 are the ends of the line GetWinDoorLine returns for the door, and
                        // they are projected onto each piece below.
                        Line line = item.GetWinDoorLine();
                        XYZ p0 = line.GetEndPoint(0);
                        XYZ p1 = line.GetEndPoint(1);
                        //从这里重新添加所有的线
                        anArray.HandleCurves();
                        foreach (Curve curve in anArray)
                        {

                            Line line1 = curve.GetLine();
                            XYZ startPoint = line1.GetEndPoint(0);
                            XYZ endPoint = line1.GetEndPoint(1);
                            // pp0 and pp1 are the door ends dropped onto the piece's line. Whether
                            // they fall within the piece decides between cutting the piece and
                            // keeping it whole.
                            XYZ pp0 = p0.GetProject(line1);
                            XYZ pp1 = p1.GetProject(line1);
                            // A piece left by an earlier door that does not hold this door stays whole.
                            if (item != winDoor.First() && !(pp0.IsInLine(line1) && pp1.IsInLine(line1)))
                            {
                                addLine.Add(curve);
                                continue;
                            }
                            try
                            {
                                // When both projections lie on the piece, the door sits over it
                                // and the piece is cut into its two outer parts.
                                if (pp0.IsInLine(line1, true) && pp1.IsInLine(line1, true))
                                {
                                    // These connectors go straight into roomLineList, bypassing
                                    // the roomSelsCurve filter, and join the cut wall line to the
                                    // two ends of the door line.
                                    roomLineList.Add(Line.CreateBound(pp0, p0));
                                    roomLineList.Add(Line.CreateBound(pp1, p1));
                                    bool isOper = true;

                                    // Example: piece (0,0)-(10,0), pp0 (4,0), pp1 (6,0). The start
                                    // distances are 4 < 6 and both exceed 0.1, so (4,0)-(0,0) and
                                    // (6,0)-(10,0) are kept, leaving the gap 4..6. Parts of 0.003
                                    // or less are skipped so that CreateBound is never asked for a
                                    // near-zero line.
                                    if (startPoint.DistanceTo(pp0) < startPoint.DistanceTo(pp1) && startPoint.DistanceTo(pp0) > 0.1 && startPoint.DistanceTo(pp1) > 0.1)
                                    {
                                        if (pp0.DistanceTo(startPoint) > 0.003)
                                        {
                                            addLine.Add(Line.CreateBound(pp0, startPoint));
                                        }
                                        if (pp1.DistanceTo(endPoint) > 0.003)
                                        {
                                            addLine.Add(Line.CreateBound(pp1, endPoint));
                                        }
                                    }
                                    else if (startPoint.DistanceTo(pp0) > startPoint.DistanceTo(pp1) && startPoint.DistanceTo(pp0) > 0.1 && startPoint.DistanceTo(pp1) > 0.1)
                                    {
                                        // This is the mirrored case. With pp0 (6,0) and pp1 (4,0)
                                        // on the same piece, it again keeps (4,0)-(0,0) and
                                        // (6,0)-(10,0). If neither branch matches, for example
                                        // when the start distances are equal or a projection lies
                                        // within 0.1 of the start, nothing from this piece is kept
                                        // in addLine.
                                        if (pp1.DistanceTo(startPoint) > 0.003 && pp1.DistanceTo(endPoint) > 0.1)
                                        {
                                            addLine.Add(Line.CreateBound(pp1, startPoint));
                                        }
                                        if (pp0.DistanceTo(endPoint) > 0.003 && pp0.DistanceTo(startPoint) > 0.1)
                                        {
                                            addLine.Add(Line.CreateBound(pp0, endPoint));
                                        }
                                    }
                                }
                                else
                                {
                                    // The door does not sit over this piece, so the piece is kept
                                    // whole. Stubs of half the wall's 厚度 value are drawn from p0
                                    // and p1 in each direction perpendicular to the door line; a
                                    // thickness of 0.6 gives stubs of 0.3 on each side.
                                    bool isLw = true; //变厚
                                    addLine.Add(curve);
                                    Wall wall = item.Host as Wall;
                                    double hou = wall.WallType.GetParameters("厚度").FirstOrDefault().AsDouble() / 2;
                                    List<XYZ> xyzList = line.Direction.GetVertical();
                                    foreach (XYZ xyz in xyzList)
                                    {
                                        XYZ p0Vertical = p0 + hou * xyz;
                                        stubLine.Add(Line.CreateBound(p0, p0Vertical));
                                        XYZ p1Vertical = p1 + hou * xyz;
                                        stubLine.Add(Line.CreateBound(p1, p1Vertical));
                                    }
                                    continue;
                                }
                            }
                            catch (Exception e)
                            {
                                // An exception on one piece is shown and the loop goes on to the
                                // next piece. The failing piece is not carried into addLine.
                                e.ShowExceptionMessage();
                            }
                        }

                        //这里是判断有角的地方的问题
                        //这里是关键点
                        doorWindowLines.Clear();
                        doorWindowLines.AddRange(addLine);
                        // A copy is needed because addLine is cleared when the next door starts;
                        // sharing the list would empty anArray before that door is processed.
                        anArray = new List<Curve>(addLine);
                    }
                    // Stubs are added after all doors, so later doors never split them.
                    addLine.AddRange(stubLine);
                    //向其中添加主墙上去除门窗位置的线
                    foreach (Curve curve in addLine)
                    {
                        // A curve is added only if it differs from every original boundary curve,
                        // ignoring direction. A boundary curve left whole by every door is
                        // therefore not added here, and the door-free wall pass skips it too,
                        // because its wall is in walls.
                        bool isAdd = false;
                        foreach (Curve curve1 in roomSelsCurve)
                        {
                            //判断出来的线完全一样就跳出

                            if (isDoesItMatter(curve1.GetLine(), curve.GetLine()))
                            {
                                isAdd = true;
                                break;
                            }
                        }
                        if (!isAdd)
                        {
                            roomLineList.Add(curve);
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
                //在这里想选中线后没有选中好的墙要添加到集合中
                //另一个失败的情况
                foreach (var keyValuePair in selsOneToOneCurve)
                {
                    // Boundary curves of walls that host no door are added unchanged.
                    if (keyValuePair.Key is Wall)
                    {
                        bool isAdd = true;
                        foreach (Wall variable in walls)
                        {
                            if (variable.Id == keyValuePair.Key.Id)
                            {
                                isAdd = false;
                                break;
                            }
                        }
                        if (isAdd)
                        {
                            roomLineList.Add(keyValuePair.Value);
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
                //在这里添加因为刚才的错误而估计失误的线
                
                bool isOper1 = true;
               
                // Non-wall boundary entries are kept or dropped by comparing two counts.
                // selectionId counts matching non-wall entries across all rooms. jishu takes the
                // count from the last room entity that lists the Id, because the break leaves only
                // the inner loop. Example: an element bounding two rooms once each gives 2 > 1 and
                // is skipped at both of its entries. An element bounding one room once gives 1 vs
                // 1 and is added.
                foreach (var keyValuePair in selsOneToOneCurve)
                {
                    if (keyValuePair.Key is Wall)
                    {
                        continue;
                    }
                    else
                    {
                        //判断这个遍历到的房间有几个，然后删除几个相同的
                        int selectionId = 0;
                        int jishu = 0;
                        foreach (TestClass1.RoomLineEntity roomLineEntity in roomLineEntitys)
                        {
                            foreach (var roomElemCurve in roomLineEntity.elemAndCurve)
                            {
                                if (roomElemCurve.Key is Wall)
                                {
                                    continue;
                                }
                                else
                                {
                                    if (keyValuePair.Key.Id==roomElemCurve.Key.Id)
                                    {
                                        selectionId++;
                                    }
                                }
                            }
                        }
                        foreach (RoomLineEntity roomLineEntity in roomLineEntitys)
                        {
                            foreach (var elemIdAndCountA in roomLineEntity.elemIdAndCount)
                            {
                                if (elemIdAndCountA.Key==keyValuePair.Key.Id)
                                {
                                    jishu = elemIdAndCountA.Value;
                                    break;
                                }
                            }
                        }

                        if (selectionId>jishu)
                        {
                            continue;
                        }
                        else
                        {
                            roomLineList.Add(keyValuePair.Value);
                        }
                    }
                }
                
                // Curves are put through HandleCurves before the endpoint comparisons below, which
                // depend on each line's start and end.
                roomLineList.HandleCurves();
                //这里是移除房间完整线的过程
                bool isRm = true;
                List<Line> repeatLine = new List<Line>();
                // ns counts the line itself, so a value above 1 means another line has the same
                // start and the same end within 0.001; a reversed copy does not count. Example:
                // two copies of (0,0)-(5,0) are both removed and one is remembered in repeatLine.
                // The scan then restarts from index 0, because removing items shifts the indexes.
                for (int n = 0; n < roomLineList.Count; n++)
                {
                    XYZ curveOneStart = roomLineList[n].GetEndPoint(0);
                    XYZ curveOneEnd = roomLineList[n].GetEndPoint(1);
                    int ns = 0;
                    for (int n2 = 0; n2 < roomLineList.Count; n2++)
                    {
                        XYZ theCurveStart = roomLineList[n2].GetEndPoint(0);
                        XYZ theCurveEnd = roomLineList[n2].GetEndPoint(1);
                        if (curveOneStart.IsEqual(theCurveStart,0.001) && curveOneEnd.IsEqual(theCurveEnd,0.001))
                        {
                            ns++;
                        }
                    }
                    if (ns>1)
                    {
                        repeatLine.Add(roomLineList[n].GetLine());
                        roomLineList.RemoveAll(c => curveOneStart.IsEqual(c.GetEndPoint(0), 0.001) && curveOneEnd.IsEqual(c.GetEndPoint(1), 0.001));
                        n = -1;
                    }
                    else
                        continue;
                }
                //在这里首先判断线的长度，在开启合并
                //这里是关键的一步了
                bool isCombine = true;
                // Any line that GetOverlappingLine reports as overlapping a removed repeat, with a
                // different length, is removed as well, and the scan restarts. Example: if
                // (0,0)-(5,0) was a repeat, (0,0)-(8,0) goes too. Lengths are compared exactly.
                for (int i = 0; i < roomLineList.Count; i++)
                {
                    int jI = 0;
                    for (int j = 0; j < repeatLine.Count; j++)
                    {
                        Line overlappingLine = roomLineList[i].GetLine().GetOverlappingLine(repeatLine[j]);
                        if (overlappingLine != null && roomLineList[i].GetLine().Length != repeatLine[j].Length)
                        {
                            jI++;
                        }
                    }
                    if (jI > 0)
                    {
                        roomLineList.Remove(roomLineList[i]);
                        i = -1;
                    }
                    else
                        continue;
                }
                
                //合并线
                List<Curve> resetRoomLineList = new List<Curve>();
                bool isClosed = true;
                List<Curve> createCurve = new List<Curve>();
                roomLineList.HandleCurves();
                createCurve.AddRange(roomLineList);
                List<Curve> setZCurve = new List<Curve>();
                // Every curve is flattened to zValue before ClosedArea, so the overlap tests below
                // compare lines in one plane.
                foreach (var item in createCurve)
                {
                    Line theLine = item.GetLine();
                    setZCurve.Add(theLine.UniteZ(zValue));

                }
                // The result here is what the overlap pass works on. It is also what the method
                // returns if the merge step throws before it clears the list.
                resetRoomLineList =  ClosedArea(setZCurve);
                bool isHandle = true;
                resetRoomLineList.HandleCurves();

                bool isBack = true;
                List<Line> lines = new List<Line>();
                //在这里开启简化，将重合的处理 单元test
                foreach (Curve roomCurve in resetRoomLineList)
                {
                    lines.Add(roomCurve.GetLine());
                }
                lines.SetCurvesZ(zValue);

                //用来处理那些重合但长度不同的线，保留较长的一条
                try
                {
                    // When two lines overlap and differ in length, the shorter one is removed.
                    // Example: with (0,0)-(10,0) and (2,0)-(5,0), the second goes. After each
                    // removal the scan restarts from the first line. Lines of equal length are
                    // both kept. If anything throws, the pass stops and lines keeps what it holds
                    // at that point.
                    for (int i = 0; i < lines.Count; i++)
                    {
                        Line ln = lines[i];

                        for (int j = i; j < lines.Count; j++)
                        {
                            if (i == j)
                            {
                            }
                            else
                            {
                                Line overlappingLine = lines[i].GetOverlappingLine(lines[j]);
                                double siz = 0;
                                siz = lines[i].Length;
                                double syz = lines[j].Length;
                                if (overlappingLine != null && siz != syz)
                                {
                                    if (lines[i].Length > lines[j].Length)
                                    {
                                        lines.Remove(lines[j]);
                                    }
                                    else
                                    {
                                        lines.Remove(lines[i]);
                                    }
                                    i = -1;
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                lines.GetCurvesByLines().HandleCurves();

                List<Curve> jt = new List<Curve>();
                // jt is the reduced line set as curves, and it is the input to both drawing and
                // grouping.
                jt.AddRange(lines);
                jt.HandleCurves();

                //这里是合并相同的线
                try
                {
                    // Draws the intermediate lines in green as detail curves in Doc.
                    ElectricCreateClass.CreateDetailCurve(Doc, jt, "可以连", new Autodesk.Revit.DB.Color(0, 255, 0), false, true);
                    // Lines are grouped, and each group is merged using a 700 mm tolerance.
                    // isClosed stays true only if LineGroupSorting chains every group.
                    List<List<Line>> lin = JtCurve.CombinationGrouping(jt.GetLinesByCurves(), JtUnitConversion.MmToFoot(700));
                    resetRoomLineList.Clear();
                    for (int n = 0; n < lin.Count; n++)
                    {
                        var l = lin[n];
                        JtCurve.Merge(ref l, JtUnitConversion.MmToFoot(700));
                        isClosed &= l.LineGroupSorting();
                        lin[n] = l;
                        resetRoomLineList.AddRange(l);
                    }
                }
                catch (Exception e)
                {
                    // If the drawing or grouping call throws before Clear, resetRoomLineList still
                    // holds the ClosedArea result and isClosed is still true, so that result is
                    // returned. If it throws later, only the groups merged so far are returned.
                    catchMessage.AddLine(e.StackTrace);
                }


                bool isF = true;
                // isClosed is cleared only by a group that LineGroupSorting fails to chain.
                if (isClosed)
                {
                    resetRoomLineList.SetCurvesZ(zValue);
                    return resetRoomLineList;
                }
                else
                {
                    userMessage.AddLine("处理房间线失败,未能形成闭合区域!");
                    return null;
                }
            }
            catch (Exception e)
            {
                // Any failure in the steps above ends here: the user gets a general failure
                // message and the caller gets null.
                userMessage.AddLine("处理房间线失败");
                catchMessage.AddLine(e.ExceptionMessage());
            }
            return null;

        }

        //在这里判断两条线是否完全相同
        public static bool isDoesItMatter(Line line1, Line line2)
        {
            // Returns true when each end of line1 lies within 0.001 of either end of line2, so
            // direction is ignored. Example: (0,0)-(5,0) and (5,0)-(0,0) match, while (0,0)-(5,0)
            // and (0,0)-(6,0) do not.
            bool isIs = true;
            XYZ curveStart = line1.GetEndPoint(0);
            XYZ curveEnd = line1.GetEndPoint(1);
            XYZ theCurveStart = line2.GetEndPoint(0);
            XYZ theCurveEnd = line2.GetEndPoint(1);
            if ((curveStart.IsEqual(theCurveStart, 0.001) || curveStart.IsEqual(theCurveEnd, 0.001)) && (curveEnd.IsEqual(theCurveStart, 0.001) || curveEnd.IsEqual(theCurveEnd, 0.001)))
            {

            }
            else
            {
                isIs = false;
            }
            return isIs;
        }
    }
}
