/*
 * Places a vertical cleanout pipe-accessory instance in each bathroom it is given, choosing the
 * spot from the drainage riser, the toilet and the fixtures around them. DoWork lets the user pick
 * one room and passes it, with the active view's level, to MainMethodOfCreatingCleanout. That
 * method loads and activates the family symbol once. For each bathroom it then finds a riser pipe
 * and collects fixtures, walls and outlines from the room and from neighbouring rooms that pass
 * RoomUtil.IsGxs, and it ranks the fixtures on the toilet's wall by their distance from the pipe
 * in FamilyAndWall records. Candidate points are tried in that order: each must lie inside a room
 * outline and outside every toilet and bathtub outline, and a point beside the toilet along its
 * wall is the fallback. TheNearestWallToTheFamily supplies the wall used to group fixtures, and
 * each placement runs in its own transaction.
 */
namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using ObnoRex.RevitCommon.Command;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using ObnoRex.RevitCommon.ExpansionModule;
    using ObnoRex.RevitCommon.ModuleUtil;
    using Autodesk.Revit.UI.Selection;
    using Autodesk.Revit.DB.Plumbing;
    using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
    using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
    using ObnoRex.ResidentialWaterMonomer.BuildPath;
    using System.Linq;
    using System.Text;
    using Autodesk.Revit.UI;
    using WaterRoom = ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.WaterRoom;
    /// <summary>
    /// Manual mode means Revit opens no transaction for the command, so every model change below,
    /// including symbol activation and each placement, opens and commits its own Transaction.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CreateACleanoutCmd : YjBaseCommand
    {
        /// <summary>
        /// Entry point for the single-room case: the user picks one element, which is cast to Room,
        /// and the active view's level becomes the level the cleanout is placed on.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {

                // PickObject waits for the user to click an element; the cast yields null when the
                // picked element is not a Room.
                Room room = Doc.GetElement(UIDoc.Selection.PickObject(ObjectType.Element).ElementId) as Room;
            
            MainMethodOfCreatingCleanout(Doc, new List<Room>() { room }, Doc.ActiveView.GenLevel,out StringBuilder cathMessage1,out StringBuilder userMessage1);

            }
            catch (Exception ex)
            {
                // Any exception from picking or placement, including the one PickObject raises
                // when the user cancels the selection, is reported through ShowExceptionMessage
                // instead of propagating to Revit.
                ex.ShowExceptionMessage();
            }
            // The result is Succeeded on every path, including after an exception has been shown.
            return Result.Succeeded;
        }
        /// <summary>
        /// 该方法用于生成清扫口
        /// </summary>
        public void MainMethodOfCreatingCleanout(Document Doc, List<Room> rooms, Level level, out System.Text.StringBuilder cathMessage1, out System.Text.StringBuilder userMessage1, Pipe pipe = null)
        {
            // Both builders are created first, so callers always receive non-null objects even
            // when the family load or every room fails.
            cathMessage1 = new System.Text.StringBuilder();
            userMessage1 = new System.Text.StringBuilder();
            //加载立式清扫口族
            FamilySymbol familySymbol;
            System.Text.StringBuilder todo1Message;
            JtFamily.Load(Doc, "立式清扫口", BPath.ProgramPath + @"\FamilyLib\2018\CreateACleanoutFamily\立式清扫口.rfa", out todo1Message);
            if (todo1Message.Length > 0)
            {
                cathMessage1.AddLine(todo1Message);
            }
            // Looks the symbol up by name among pipe accessories. The activation step below
            // dereferences it, so the family must be present in the document by this point.
            familySymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "立式清扫口");

            // Revit requires a symbol to be active before instances of it can be placed, and
            // activation changes the document, so it runs in a short transaction of its own before
            // any room is processed.
            using (Transaction transaction = new Transaction(Doc, "激活族"))
            {
                transaction.Start();
                if (!familySymbol.IsActive)
                    familySymbol.Activate();
                transaction.Commit();
            }

            // Each room is handled on its own; the only state carried between rooms is the loaded
            // symbol, the level, the optional pipe and the message builders.
            foreach (Room room in rooms)
            {
                // Only rooms that JtRoom.IsBathroom accepts get a cleanout; all others fall
                // through to the continue at the end of the loop.
                if (JtRoom.IsBathroom(room))
                {
                    Pipe p = null;


                    // A caller-supplied pipe takes priority over any lookup and is reused for each
                    // room in the list.
                    if (pipe != null && pipe.Id != null)
                    {
                        p = pipe;
                    }
                    else
                    {
                        //房间内的管道是否标记 ，标记的话则利用标记实现查找 加载管道
                        SewageVentRiserCmd.RoomPipingInformation roomPipingInformation = new SewageVentRiserCmd.RoomPipingInformation();
                        // RevitDateGet fills the freshly created roomPipingInformation for this
                        // room; a room without a riser leaves pipeId null and is reported and
                        // skipped.
                        SewageVentRiserCmd.RevitDateGet(Doc, room.Id, roomPipingInformation);
                        if (roomPipingInformation == null)
                        {
                            cathMessage1.AddLine("该房间内没有污水管道，请检查" + room.Id);
                            continue;
                        }
                        if (roomPipingInformation.pipeId == null)
                        {
                            cathMessage1.AddLine(room.Id + "房间内没有排水立管，请检查是否正确");
                            continue;
                        }
                        // pipeId is stored as text and parsed into an integer ElementId. A
                        // non-numeric value throws FormatException and stops the whole method. An
                        // id that belongs to an element other than a Pipe leaves p null, which
                        // sends the loop below into the search of other rooms.
                        p = Doc.GetElement(new ElementId(int.Parse(roomPipingInformation.pipeId))) as Pipe;
                    }



                    // The loop runs at most twice. A first pass with no pipe may find one in
                    // another room and restart with continue; every other path reaches a break,
                    // either inside the body or the one at its end.
                    while (true)//配合break
                    {
                        if (p == null)
                        {
                            // With no pipe, the room's point is used to fetch rooms from
                            // JtRoom.GetVerticalRooms, and the first of them whose piping
                            // information carries a pipe id supplies the riser.
                            XYZ point = room.GetPoint();
                            //查找左右两侧的房间，将该房间内的管线取出，进行筛选 根据管线的距离进行排序
                            List<Room> roomsV = JtRoom.GetVerticalRooms(Doc, point);
                            foreach (Room roomtemp in roomsV)
                            {
                                SewageVentRiserCmd.RoomPipingInformation roomPipingInformation = new SewageVentRiserCmd.RoomPipingInformation();
                                SewageVentRiserCmd.RevitDateGet(Doc, roomtemp.Id, roomPipingInformation);
                                if (roomPipingInformation.pipeId != null)
                                {
                                    p = Doc.GetElement(new ElementId(int.Parse(roomPipingInformation.pipeId))) as Pipe;
                                    break;
                                }
                            }
                            if (p != null && p.Id != null)
                            {
                                // Restarting the loop sends the found pipe through the placement
                                // branch below.
                                continue;
                            }







                            // No pipe was found in this room or in any of the rooms searched; the
                            // message is recorded, and the break at the end of the loop moves on
                            // to the next room.
                            cathMessage1.AddLine("没有管道" + room.Id);
                        }

                        else
                        {
                            // Set only when a cleanout is actually placed; the two fallback blocks
                            // further down check it to decide whether they still need to place
                            // one.
                            FamilyInstance familyIns = null;

                            // Holds the toilet and the fixtures that share its nearest wall, each
                            // with its distances. The toilet's record is added first, so the list
                            // is never empty once it has been filled.
                            List<FamilyAndWall> familyAndWalls = new List<FamilyAndWall>();


                            //获取房间内的墙创建的线

                            List<Wall> wallsRoom = JtElementId.MergeCollection(JtRoom.GetBoundsIsWall(room, Doc));
                            // Outlines of bathtubs and toilets in the bathroom; a candidate point
                            // that falls inside any of them is not placed.
                            List<List<Line>> boundinBoxLines = new List<List<Line>>();
                            // Fixtures of interest: bathtubs, washbasins and toilets from the
                            // bathroom, plus the toilets, showers and washbasins that qualifying
                            // neighbour rooms add later.
                            List<FamilyInstance> familyInstancesSketch1 = new List<FamilyInstance>();

                            // Starts as the bathroom's walls and grows with the walls of each
                            // qualifying neighbour; the wall search for the farthest candidate
                            // runs over this list.
                            List<Wall> wall = new List<Wall>();
                            wall.AddRange(wallsRoom);
                            // The bathroom's toilet; if several are found, the last one listed
                            // wins. Without one, no cleanout is placed in this room.
                            FamilyInstance seat = null;
                            List<Connector> connectorsSketch1 = new List<Connector>();

                            List<ElementId> elementsRoom = JtRoom.GetAllElements(room, Doc);
                            foreach (ElementId elementId in elementsRoom)
                            {
                                Element ele = Doc.GetElement(elementId);
                                if (ele is FamilyInstance)
                                {
                                    var fa = ele as FamilyInstance;
                                    // The family name is read from the value string of the 族
                                    // parameter, and the tests below match substrings, so any
                                    // family name containing the keyword counts. The bathtub test
                                    // runs first, so a name that matches several keywords is
                                    // treated as a bathtub.
                                    string name1 = fa.GetParameter("族").AsValueString();
                                    if (name1.Contains("浴盆"))
                                    {
                                        familyInstancesSketch1.Add(fa);
                                        var a = JtFamilyInstance.GetBoxLines(fa, Doc);
                                        // Bathtub outlines become obstacles. Washbasins below are
                                        // collected as fixtures but add no outline, so a point
                                        // inside a washbasin's box is not rejected on that
                                        // account.
                                        boundinBoxLines.Add(a);
                                    }
                                    else if (name1.Contains("洗面器") || name1.Contains("洗面器"))
                                    {
                                        familyInstancesSketch1.Add(fa);
                                    }
                                    else if (name1.Contains("便器"))
                                    {
                                        // A toilet is both the reference fixture and an obstacle.
                                        seat = fa;
                                        var a = JtFamilyInstance.GetBoxLines(fa, Doc);
                                        boundinBoxLines.Add(a);
                                        familyInstancesSketch1.Add(fa);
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



                            // Records the first sanitary drainage connector of each collected
                            // fixture; fixtures with no connectors are passed over.
                            foreach (FamilyInstance fa in familyInstancesSketch1)
                            {
                                var connectors = fa.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList();
                                if (connectors != null && connectors.Count > 0)
                                {
                                    foreach (var con in connectors)
                                    {
                                        if (con.PipeSystemType == PipeSystemType.SanitaryDrainage)
                                        {
                                            connectorsSketch1.Add(con);
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    continue;
                                }
                            }

                            //取出房间周围的墙是否含有洗面器，浴盆等用水设施

                            List<List<Line>> boundingBox = new List<List<Line>>();
                            // boundingBox holds room outlines: the bathroom's comes first, then
                            // one for each qualifying neighbour. A candidate point must lie inside
                            // at least one of them.
                            boundingBox.Add(WaterLine.GetLinesByCurves(JtElementId.MergeCollection(JtRoom.GetCurve(room))));
                            //取出浴室周围的房间

                            List<ElementId> wallIds = new List<ElementId>();
                            wallsRoom.ForEach(x => wallIds.Add(x.Id));
                            List<ElementId> roomIds = new List<ElementId>();
                            rooms.ForEach(x => roomIds.Add(x.Id));
                            // GetNearRoom receives the ids of every room in this batch and of the
                            // bathroom's walls, and the ids it returns are turned back into Room
                            // objects.
                            List<ElementId> elementIds1 = WaterRoom.GetNearRoom(room, Doc, roomIds, wallIds);
                            List<Room> nearRooms = new List<Room>();
                            elementIds1.ForEach(x => nearRooms.Add(Doc.GetElement(x) as Room));
                            // Walls the bathroom shares with a qualifying neighbour; they are set
                            // aside and tried only when no other suitable wall is found for the
                            // farthest candidate.
                            List<Wall> wallsNot = new List<Wall>();

                            //循环取出房间
                            if (nearRooms != null && nearRooms.Count > 0)
                            {
                                foreach (Room room1 in nearRooms)
                                {
                                    // Only neighbours for which RoomUtil.IsGxs returns true
                                    // contribute walls, outlines and fixtures; the rest are
                                    // ignored.
                                    if (RoomUtil.IsGxs(room1))
                                    {
                                        var walls2 = JtElementId.MergeCollection(JtRoom.GetBoundsIsWall(room1, Doc));

                                        //比对相同的墙，将相同的墙赋值给一个链表
                                        foreach (Wall wall3 in walls2)
                                        {
                                            // count becomes nonzero when this neighbour wall is
                                            // already in wall. At this point wall holds the
                                            // bathroom's walls and those of the neighbours handled
                                            // before, so a wall shared with an earlier neighbour
                                            // is marked as well.
                                            int count = 0;
                                            foreach (Wall wall4 in wall)
                                            {
                                                if (wall3.Id == wall4.Id)
                                                {
                                                    count++;
                                                    break;
                                                }
                                            }
                                            if (count > 0)
                                            {
                                                wallsNot.Add(wall3);
                                            }
                                            else
                                            {
                                                continue;
                                            }


                                        }
                                        // All of the neighbour's walls join the search list, so
                                        // shared walls appear in it twice; the wallsNot filter
                                        // keeps them out of the first search pass.
                                        wall.AddRange(walls2);
                                        // The neighbour's outline widens the area in which the
                                        // cleanout may stand.
                                        boundingBox.Add(WaterLine.GetLinesByCurves(JtElementId.MergeCollection(JtRoom.GetCurve(room1))));
                                        //如若存在则将该族赋值链表
                                        var eles = JtRoom.GetAllElements(room1, Doc);
                                        foreach (ElementId elementId in eles)
                                        {
                                            Element ele = Doc.GetElement(elementId);
                                            if (ele is FamilyInstance)
                                            {
                                                var fa = ele as FamilyInstance;
                                                string name2 = fa.GetParameter("族").AsValueString();
                                                // Neighbour toilets, showers and washbasins become
                                                // candidate fixtures, but they add no obstacle
                                                // outline and do not replace seat.
                                                if (name2.Contains("便器") || name2.Contains("淋浴器") || name2.Contains("洗面器") || name2.Contains("洗面器") || name2.Contains("便器"))
                                                {
                                                    familyInstancesSketch1.Add(fa);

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
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }

                            }
                            //查找距离便器秽气最近的墙将所有族赋值链表？（极差小于100mm,重边则默认其为最近的墙）
                            if (seat != null)
                            {
                                StringBuilder strResult;
                                // The toilet's wall anchors the grouping: only fixtures whose own
                                // nearest wall is this same wall are compared with the toilet.
                                // strResult collects any lookup errors from this search and from
                                // later ones.
                                Wall wall3 = TheNearestWallToTheFamily(wallsRoom, seat, out strResult);
                                if (wall3 != null && wall3.Id != null)
                                {
                                    FamilyAndWall helper = new FamilyAndWall();

                                    var curveP = JtElement.GetCurve(p);
                                    // The pipe point keeps its own height while the fixture points
                                    // are flattened to Z 0, so distances to it include that
                                    // vertical offset.
                                    var pPoint = curveP.GetEvaluate();
                                    helper.familyInstance = seat;
                                    var seatPoint = JtElement.GetPoint(seat);
                                    seatPoint = seatPoint.UniteZ(0);
                                    // The toilet's distance to itself is zero; distanceByPipe is
                                    // the key used later to order the records.
                                    helper.distance = 0;
                                    helper.wall = wall3;
                                    var seatP = pPoint.DistanceTo(seatPoint);
                                    helper.distanceByPipe = seatP;
                                    familyAndWalls.Add(helper);
                                    //通过比对两个极差的关系
                                    foreach (FamilyInstance familyIns1 in familyInstancesSketch1)
                                    {
                                        // This test reads the instance Name, which for a
                                        // FamilyInstance is its type name, rather than the 族
                                        // parameter used elsewhere; fixtures it matches are not
                                        // compared again.
                                        string name1 = familyIns1.Name;
                                        if (name1.Contains("便器"))
                                        {
                                            continue;
                                        }
                                        var p1 = JtElement.GetPoint(familyIns1);
                                        p1 = p1.UniteZ(0);
                                        // Fixtures closer to the pipe point than the toilet are
                                        // dropped. Example: with the toilet 1.2 ft from the pipe
                                        // point, a washbasin 0.8 ft away and a bathtub 2.5 ft
                                        // away, only the bathtub goes on.
                                        if (pPoint.DistanceTo(p1) < seatP)
                                        {
                                            continue;
                                        }
                                        //判断是否在同一条墙线上
                                        var wall1 = TheNearestWallToTheFamily(wallsRoom, familyIns1, out StringBuilder stringBuilder);
                                        if (wall1 != null && wall1.Id != null && wall3 != null && wall3.Id != null)
                                        {
                                            if (wall1.Id == wall3.Id)
                                            {
                                                FamilyAndWall helper1 = new FamilyAndWall();
                                                helper1.familyInstance = familyIns1;
                                                helper1.wall = wall1;
                                                helper1.distance = seatPoint.DistanceTo(p1);
                                                helper1.distanceByPipe = pPoint.DistanceTo(p1);
                                                //去重
                                                bool flag2 = false;
                                                // A record is added only when no record with the
                                                // same instance id exists yet.
                                                foreach (FamilyAndWall fh in familyAndWalls)
                                                {
                                                    if (fh.familyInstance.Id == familyIns1.Id)
                                                    {
                                                        flag2 = true;
                                                    }
                                                    else
                                                    {
                                                        continue;
                                                    }
                                                }
                                                if (!flag2)
                                                {
                                                    familyAndWalls.Add(helper1);
                                                }

                                                //赋值链表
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
                                    //经过判断，便器，浴盆，淋浴器 存在的房间与立管 会在同一堵墙上，
                                    //按照立管线的向量方向取出排序后的族
                                    double distance = JtUnitConversion.MmToFoot(300);
                                    {
                                        if (familyAndWalls != null && familyAndWalls.Count > 0)
                                        {
                                            //排序
                                            familyAndWalls = familyAndWalls.OrderByDescending(x => x.distanceByPipe).ToList();
                                            //取出收集的族
                                            //一共五种场景（浴盆 淋浴器，坐便器+浴盆(或淋浴器)，洗面器+浴盆,单体卫生间，错位洗漱池）
                                            //取出被收集的便器族
                                            Connector seatC = null;
                                            // The toilet's drainage connector. The facing-line
                                            // attempt measures from it, so a toilet without one
                                            // gets no facing-line placement.
                                            foreach (Connector con in seat.MEPModel.ConnectorManager.Connectors)
                                            {
                                                if (con.PipeSystemType == PipeSystemType.SanitaryDrainage)
                                                {
                                                    seatC = con;
                                                    break;
                                                }
                                            }
                                            //获取该椅子到墙体的距离
                                            var d2 = JtUnitConversion.MmToFoot(50);
                                            foreach (FamilyAndWall fh in familyAndWalls)
                                            {
                                                //比对第一个
                                                if (fh.familyInstance.Id == familyAndWalls.First().familyInstance.Id)
                                                {
                                                    //查找放置族距离墙的距离
                                                    var v2 = fh.familyInstance.FacingOrientation.GetNormal();
                                                    var familyInsX = fh.familyInstance;
                                                    Connector seatCX = null;
                                                    foreach (Connector con in familyInsX.MEPModel.ConnectorManager.Connectors)
                                                    {
                                                        if (con.PipeSystemType == PipeSystemType.SanitaryDrainage)
                                                        {
                                                            seatCX = con;
                                                            break;
                                                        }
                                                    }
                                                    //找到离用水设备最近的墙体
                                                    var p1 = JtElement.GetPoint(fh.familyInstance);
                                                    Wall wallX = null;
                                                    double distanceX = double.MaxValue;

                                                    //第一棒
                                                    foreach (Wall wall1 in wall)
                                                    {
                                                        //取出合适的墙体 得赋值多个墙体
                                                        if (wallsNot.Exists(x => x.Id == wall1.Id))
                                                        {
                                                            continue;
                                                        }
                                                        else
                                                        {
                                                            var line = JtCurve.GetLine(JtElement.GetCurve(wall1));

                                                            //判断向量方向是否一致
                                                            var wallDir = line.Direction.GetNormal();
                                                            //加一个判断

                                                            if (JtXYZ.IsEqual(wallDir, v2, 0.001) || JtXYZ.IsEqual((wallDir), (v2).Negate(), 0.001))
                                                            {

                                                                if (line.Distance(p1) < distanceX)
                                                                {
                                                                    distanceX = line.Distance(p1);
                                                                    wallX = wall1;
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
                                                    }

                                                    //第二棒
                                                    if (wallX == null || wallX.Id == null)
                                                    {
                                                        foreach (Wall wall1 in wallsNot)
                                                        {
                                                            //取出合适的墙体 得赋值多个墙体

                                                            var line = JtCurve.GetLine(JtElement.GetCurve(wall1));

                                                            //判断向量方向是否一致
                                                            var wallDir = line.Direction.GetNormal();
                                                            //加一个判断

                                                            if (JtXYZ.IsEqual(wallDir, v2, 0.001) || JtXYZ.IsEqual((wallDir), (v2).Negate(), 0.001))
                                                            {
                                                                if (line.Distance(p1) < distanceX)
                                                                {
                                                                    distanceX = line.Distance(p1);
                                                                    wallX = wall1;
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
                                                    }

                                                    if (wallX != null)
                                                    {
                                                        // Wall.Width is in feet, so d2 becomes half the wall
                                                        // thickness in the same unit as the offsets it is
                                                        // added to.
                                                        d2 = wallX.Width / 2;
                                                    }
                                                    //判断该点到用水设备墙体边缘点的距离
                                                    //查找用水设备的中心线

                                                    if (wallX != null)
                                                    {
                                                        var curveLine = JtCurve.GetLine(JtElement.GetCurve(wallX));
                                                        Autodesk.Revit.DB.XYZ p2 = null;
                                                        // The drainage connector's origin is the measuring
                                                        // point when the fixture has one; otherwise the
                                                        // instance's location point is used.
                                                        if (seatCX != null)
                                                        {
                                                            p2 = seatCX.Origin;
                                                        }
                                                        else
                                                        {
                                                            p2 = JtElement.GetPoint(familyInsX);
                                                        }
                                                        // Moving the wall line to the measuring point's
                                                        // height keeps the projection and the distance in
                                                        // plan.
                                                        curveLine = JtLine.UniteZ(curveLine, p2.Z);
                                                        // pro1 is the foot of the perpendicular from the
                                                        // measuring point onto the wall line, and line1
                                                        // points from there toward the fixture.
                                                        var pro1 = curveLine.Project(p2).XYZPoint;
                                                        var line1 = Autodesk.Revit.DB.Line.CreateBound(pro1, p2);
                                                        var distance1 = curveLine.Distance(p2);

                                                        // distance1 is the measuring point's distance from
                                                        // the wall centreline. Above 500 mm + d2, or
                                                        // strictly between 300 mm + d2 and 500 mm + d2, the
                                                        // offset is 200 mm + d2. Any other value, including
                                                        // exactly 500 mm + d2, skips to the next record.
                                                        // Example: a 200 mm wall gives d2 = 100 mm; a
                                                        // distance1 of 450 mm lies between 400 and 600 mm,
                                                        // so the point goes 300 mm from the centreline, 200
                                                        // mm clear of the wall face.
                                                        if (distance1 > JtUnitConversion.MmToFoot(500) + d2)
                                                        {
                                                            distance = JtUnitConversion.MmToFoot(200) + d2;

                                                        }
                                                        else if (distance1 < JtUnitConversion.MmToFoot(500) + d2 && distance1 > JtUnitConversion.MmToFoot(300) + d2)
                                                        {
                                                            distance = JtUnitConversion.MmToFoot(200) + d2;
                                                        }
                                                        else
                                                        {
                                                            continue;
                                                        }

                                                        // The candidate sits on the perpendicular from the
                                                        // wall toward the fixture and is flattened to Z 0
                                                        // for the outline tests.
                                                        var v3 = pro1 + distance * line1.Direction.GetNormal();
                                                        v3 = v3.UniteZ(0);
                                                        // Start point of the pipe's curve, in plan; a
                                                        // candidate within 300 mm of it is moved away.
                                                        var sP = JtElement.GetCurve(p).GetEndPoint(0);
                                                        sP = sP.UniteZ(0);
                                                        if (v3.DistanceTo(sP) < JtUnitConversion.MmToFoot(300))
                                                        {
                                                            FamilyInstance familyInstance = null;
                                                            // The first collected fixture whose family name
                                                            // contains 面器 is the washbasin used for the
                                                            // relocation; without one, the point is mirrored
                                                            // across the wall line instead.
                                                            foreach (var famC in familyInstancesSketch1)
                                                            {
                                                                var name2 = famC.GetParameter("族").AsValueString();
                                                                if (name2.Contains("面器"))
                                                                {
                                                                    familyInstance = famC;
                                                                    break;
                                                                }
                                                            }

                                                            if (familyInstance != null)
                                                            {
                                                                //洗面器的连接管线的协调性比较复杂，提取出该管线，将原点偏下300mm的点作为主点
                                                                Connector connect1 = null;
                                                                foreach (Connector con in familyInstance.MEPModel.ConnectorManager.Connectors)
                                                                {
                                                                    if (con.PipeSystemType == PipeSystemType.SanitaryDrainage)
                                                                    {
                                                                        if (con.PipeSystemType == PipeSystemType.SanitaryDrainage)
                                                                        {
                                                                            connect1 = con;
                                                                            break;
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        continue;
                                                                    }
                                                                }
                                                                // The wall found here gives the two relocation
                                                                // directions; its lookup errors are appended to
                                                                // strResult.
                                                                var wallTemp = TheNearestWallToTheFamily(wallsRoom, familyInstance, out StringBuilder errorMessage);
                                                                if (errorMessage.Length > 0)
                                                                {
                                                                    strResult.AddLine(errorMessage);
                                                                }
                                                                Autodesk.Revit.DB.XYZ point5 = null;
                                                                if (connect1 != null && wallTemp != null)
                                                                {
                                                                    var curve = JtCurve.GetLine(JtElement.GetCurve(wallTemp));
                                                                    var vDir = curve.Direction;


                                                                    // Two points 300 mm either way along that wall from
                                                                    // the washbasin's drainage connector, both flattened
                                                                    // to Z 0.
                                                                    var p0 = connect1.Origin + JtUnitConversion.MmToFoot(300) * (vDir.GetNormal().Negate());
                                                                    p0 = p0.UniteZ(0);
                                                                    var p01 = connect1.Origin + JtUnitConversion.MmToFoot(300) * (vDir.GetNormal());
                                                                    p01 = p01.UniteZ(0);
                                                                    //查找将所有cuvver投影到某一固定的z值
                                                                    var curves1 = WaterLine.GetCurvesByLines(JtElementId.MergeCollection(boundingBox));
                                                                    WaterLine.SetCurvesZ(curves1, p0.Z);
                                                                    if (p0.DistanceTo(sP) > JtUnitConversion.MmToFoot(300) && JtXYZ.IsInPolygon(p0, curves1, false))
                                                                    {
                                                                        point5 = p0;
                                                                    }
                                                                    else if (p01.DistanceTo(sP) > JtUnitConversion.MmToFoot(300) && JtXYZ.IsInPolygon(p01, curves1, false))
                                                                    {
                                                                        point5 = p01;
                                                                    }
                                                                }
                                                                // A relocation point replaces the candidate.
                                                                // Otherwise the candidate is mirrored to the far
                                                                // side of the wall line: the same offset from pro1,
                                                                // but pointing away from the fixture. Example: with
                                                                // an offset of 300 mm, the point moves from 300 mm
                                                                // on the fixture side of the centreline to 300 mm on
                                                                // the other side.
                                                                if (point5 != null)
                                                                {
                                                                    v3 = point5;
                                                                }
                                                                else
                                                                {
                                                                    v3 = pro1 + distance * Autodesk.Revit.DB.Line.CreateBound(pro1, p2).Direction.GetNormal().Negate();
                                                                    v3 = v3.UniteZ(0);
                                                                }

                                                            }
                                                            else
                                                            {
                                                                // No washbasin was found, so the point gets the same
                                                                // mirroring as above.
                                                                v3 = pro1 + distance * Autodesk.Revit.DB.Line.CreateBound(pro1, p2).Direction.GetNormal().Negate();
                                                                v3 = v3.UniteZ(0);
                                                            }
                                                        }
                                                        // The candidate must lie inside the bathroom outline
                                                        // or a qualifying neighbour's outline; otherwise the
                                                        // whole record is skipped. Each outline's lines are
                                                        // copied into a new list before SetCurvesZ, so
                                                        // boundingBox keeps its own entries.
                                                        bool flag2Exit = false;
                                                        foreach (List<Autodesk.Revit.DB.Line> boundingBoxS in boundingBox)
                                                        {
                                                            var boundingBoxCurves = new List<Autodesk.Revit.DB.Line>();
                                                            boundingBoxCurves.AddRange(boundingBoxS);
                                                            WaterLine.SetCurvesZ(boundingBoxCurves, 0);
                                                            if (JtXYZ.IsInPolygon(v3, WaterLine.GetCurvesByLines(boundingBoxCurves), false))
                                                            {
                                                                flag2Exit = true;
                                                                break;
                                                            }
                                                        }
                                                        if (!flag2Exit)
                                                        {
                                                            continue;
                                                        }
                                                        // A candidate inside a toilet or bathtub outline is
                                                        // not placed here. Control then falls through to the
                                                        // facing-line attempt for this same record instead
                                                        // of skipping it.
                                                        bool flag4 = false;
                                                        foreach (List<Autodesk.Revit.DB.Line> line2 in boundinBoxLines)
                                                        {
                                                            List<Autodesk.Revit.DB.Curve> boundingBox4 = WaterLine.GetCurvesByLines(line2);
                                                            WaterLine.SetCurvesZ(boundingBox4, v3.Z);
                                                            if (JtXYZ.IsInPolygon(v3, boundingBox4, false))
                                                            {
                                                                flag4 = true;
                                                                break;
                                                            }
                                                        }
                                                        if (!flag4)
                                                        {
                                                            v3 = v3.UniteZ(0);
                                                            // The cleanout is placed at Z 0 on the given level,
                                                            // and the break leaves the record loop, so no
                                                            // further candidate is tried.
                                                            using (Autodesk.Revit.DB.Transaction ts = new Autodesk.Revit.DB.Transaction(Doc, "创建清扫口"))
                                                            {
                                                                ts.Start();
                                                                familyIns = WaterFamilyInstance.CreateInstance(Doc, v3, familySymbol, level);
                                                                ts.Commit();
                                                            }
                                                            break;
                                                        }
                                                    }
                                                }
                                                // Facing-line attempt, run for every record that
                                                // reaches this point: a line from the fixture point
                                                // 250 mm along its facing, passed to JtLine.Extend
                                                // with 2000 mm.
                                                var familyIns3 = fh.familyInstance;
                                                var familyFace = familyIns3.FacingOrientation.GetNormal();
                                                var p13 = JtElement.GetPoint(familyIns3) + JtUnitConversion.MmToFoot(250) * familyFace;
                                                var line3 = Autodesk.Revit.DB.Line.CreateBound(JtElement.GetPoint(familyIns3), p13);
                                                JtLine.Extend(line3, JtUnitConversion.MmToFoot(2000), 0);
                                                // This attempt needs the toilet's drainage
                                                // connector; without it, nothing is placed here for
                                                // any record.
                                                if (seatC != null)
                                                {
                                                    var pPoint1 = seatC.Origin;
                                                    line3 = JtLine.UniteZ(line3, pPoint1.Z);
                                                    // The toilet connector is projected onto the
                                                    // fixture's facing line at the connector's height.
                                                    // distance1 is the connector's offset from that
                                                    // line, and line1 points from the line toward the
                                                    // connector.
                                                    var pro1 = line3.Project(pPoint1).XYZPoint;
                                                    var line1 = Autodesk.Revit.DB.Line.CreateBound(pro1, pPoint1);
                                                    var distance1 = line3.Distance(pPoint1);

                                                    // The offset is 300 mm + d2 when the connector lies
                                                    // more than 500 mm + d2 from the line, and 100 mm +
                                                    // d2 when it lies strictly between 300 mm + d2 and
                                                    // 500 mm + d2; any other distance moves on to the
                                                    // next record. Example: d2 = 100 mm and distance1 =
                                                    // 700 mm give a point 400 mm from the line toward
                                                    // the toilet; distance1 = 450 mm gives 200 mm.
                                                    if (distance1 > JtUnitConversion.MmToFoot(500) + d2)
                                                    {
                                                        distance = JtUnitConversion.MmToFoot(300) + d2;
                                                    }
                                                    else if (distance1 < JtUnitConversion.MmToFoot(500) + d2 && distance1 > JtUnitConversion.MmToFoot(300) + d2)
                                                    {
                                                        distance = JtUnitConversion.MmToFoot(100) + d2;
                                                    }
                                                    else
                                                    {
                                                        continue;
                                                    }
                                                    var v3 = pro1 + distance * line1.Direction.GetNormal();
                                                    v3 = v3.UniteZ(0);
                                                    // The same inside-an-outline test as in the
                                                    // wall-based attempt; failing it moves on to the
                                                    // next record.
                                                    bool falgYY = false;
                                                    foreach (List<Autodesk.Revit.DB.Line> boundingBoxS in boundingBox)
                                                    {
                                                        var boundingBoxCurves = new List<Autodesk.Revit.DB.Line>();
                                                        boundingBoxCurves.AddRange(boundingBoxS);
                                                        WaterLine.SetCurvesZ(boundingBoxCurves, 0);
                                                        if (JtXYZ.IsInPolygon(v3, WaterLine.GetCurvesByLines(boundingBoxCurves), false))
                                                        {
                                                            falgYY = true;
                                                            break;
                                                        }
                                                    }
                                                    if (!falgYY)
                                                    {
                                                        continue;
                                                    }
                                                    // Only a point outside every toilet and bathtub
                                                    // outline is placed.
                                                    bool flag5 = false;
                                                    foreach (List<Autodesk.Revit.DB.Line> line2 in boundinBoxLines)
                                                    {
                                                        if (JtXYZ.IsInPolygon(v3, WaterLine.GetCurvesByLines(line2), false))
                                                        {
                                                            flag5 = true;
                                                            break;
                                                        }
                                                    }
                                                    if (!flag5)
                                                    {
                                                        v3 = v3.UniteZ(JtUnitConversion.MmToFoot(0));
                                                        using (Autodesk.Revit.DB.Transaction ts = new Autodesk.Revit.DB.Transaction(Doc, "创建清扫口"))
                                                        {
                                                            ts.Start();
                                                            // The cleanout is placed at Z 0, and the break ends
                                                            // the record loop.
                                                            familyIns = WaterFamilyInstance.CreateInstance(Doc, v3, familySymbol, level);
                                                            ts.Commit();
                                                        }
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        // Builds one text line per record holding the instance id,
                                        // the wall id, the distance from the toilet and the
                                        // distance from the pipe point; the builder is local to
                                        // this block.
                                        if (familyAndWalls != null && familyAndWalls.Count > 0)
                                        {
                                            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                                            foreach (FamilyAndWall familyAndWall in familyAndWalls)
                                            {
                                                stringBuilder.Append(familyAndWall.familyInstance.Id + ";" + familyAndWall.wall.Id + ";" + familyAndWall.distance.ToString() + ";" + familyAndWall.distanceByPipe.ToString() + "\n");
                                            }
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // When no wall matches the toilet, this break leaves the while
                                    // loop, so the fallback placement below is not attempted.
                                    break;
                                }
                            }
                            else
                            {
                                // A bathroom with no toilet is reported and left without a
                                // cleanout.
                                cathMessage1.AddLine("该房间内没有坐便器，请检查该卫生间" + room.Id);
                                break;
                            }
                            // Fallback when no candidate was placed, built from the toilet's
                            // record and its wall. The toilet's drainage connector is projected
                            // onto the wall line at the connector's height, and two points are
                            // taken 250 mm either way along the wall.
                            if (familyIns == null || familyIns.Id == null)
                            {
                                FamilyInstance familySketch = null;
                                Wall wallSketch = null;
                                foreach (FamilyAndWall familyAndWall in familyAndWalls)
                                {
                                    FamilyInstance familyInstance = familyAndWall.familyInstance;
                                    string name1 = familyInstance.GetParameter("族").AsValueString();
                                    if (name1.Contains("便器"))
                                    {
                                        // wallSketch is the nearest wall stored in the toilet's
                                        // record.
                                        familySketch = familyInstance;
                                        wallSketch = familyAndWall.wall;
                                        break;
                                    }
                                }
                                if (familySketch == null)
                                {
                                    cathMessage1.AddLine("没有在房间内找到创建清扫口的合适位置，请检查" + room.Id);
                                }
                                else
                                {
                                    Connector connector = null;
                                    foreach (Connector con in familySketch.MEPModel.ConnectorManager.Connectors)
                                    {
                                        if (con.PipeSystemType == PipeSystemType.SanitaryDrainage)
                                        {
                                            connector = con;
                                            break;
                                        }
                                    }
                                    var line = JtCurve.GetLine(JtElement.GetCurve(wallSketch));
                                    line = line.UniteZ(connector.Origin.Z);
                                    var point2 = connector.Origin.GetProject(line);
                                    var sP = line.GetEndPoint(0);
                                    var eP = line.GetEndPoint(1);
                                    var v1 = Autodesk.Revit.DB.Line.CreateBound(point2, sP).Direction;
                                    var v2 = Autodesk.Revit.DB.Line.CreateBound(point2, eP).Direction;
                                    var p1 = point2 + JtUnitConversion.MmToFoot(250) * v1;
                                    var p2 = point2 + JtUnitConversion.MmToFoot(250) * v2;
                                    var v3 = JtCurve.GetEvaluate(JtElement.GetCurve(p));
                                    var line1 = Autodesk.Revit.DB.Line.CreateBound(point2, connector.Origin);
                                    var v4 = line1.Direction;
                                    var distance = line1.Length;
                                    // Only p2 is moved off the wall line, by the connector's
                                    // distance from the wall and toward the connector, so it sits
                                    // level with the toilet outlet while p1 stays on the wall
                                    // line.
                                    p2 = p2 + distance * v4;
                                    // v3 here is a point on the pipe curve from GetEvaluate. The
                                    // point farther from it wins: when p1 is nearer, the cleanout
                                    // goes at p2; otherwise, ties included, it goes at p1.
                                    // Example: with p1 0.5 ft and p2 1.8 ft from the pipe point,
                                    // the cleanout is placed at p2.
                                    if (p1.DistanceTo(v3) < p2.DistanceTo(v3))
                                    {
                                        using (Autodesk.Revit.DB.Transaction ts = new Autodesk.Revit.DB.Transaction(Doc, "创建清扫口"))
                                        {
                                            ts.Start();
                                            p2 = p2.UniteZ(0);
                                            familyIns = WaterFamilyInstance.CreateInstance(Doc, p2, familySymbol, level);
                                            ts.Commit();
                                        }
                                    }
                                    else
                                    {
                                        using (Autodesk.Revit.DB.Transaction ts = new Autodesk.Revit.DB.Transaction(Doc, "创建清扫口"))
                                        {
                                            ts.Start();
                                            p1 = p1.UniteZ(0);
                                            familyIns = WaterFamilyInstance.CreateInstance(Doc, p1, familySymbol, level);
                                            ts.Commit();
                                        }
                                    }

                                }
                            }
                            // If familyIns is still unset after the block above, the same
                            // toilet-wall placement runs again with identical steps.
                            if (familyIns == null || familyIns.Id == null)
                            {
                                FamilyInstance familySketch = null;
                                Wall wallSketch = null;
                                foreach (FamilyAndWall familyAndWall in familyAndWalls)
                                {
                                    FamilyInstance familyInstance = familyAndWall.familyInstance;
                                    string name1 = familyInstance.GetParameter("族").AsValueString();
                                    if (name1.Contains("便器"))
                                    {
                                        familySketch = familyInstance;
                                        wallSketch = familyAndWall.wall;
                                        break;
                                    }
                                }
                                if (familySketch == null)
                                {
                                    cathMessage1.AddLine("没有在房间内找到创建清扫口的合适位置，请检查" + room.Id);
                                }
                                else
                                {
                                    Connector connector = null;
                                    foreach (Connector con in familySketch.MEPModel.ConnectorManager.Connectors)
                                    {
                                        if (con.PipeSystemType == PipeSystemType.SanitaryDrainage)
                                        {
                                            connector = con;
                                            break;
                                        }
                                    }
                                    var line = JtCurve.GetLine(JtElement.GetCurve(wallSketch));
                                    line = line.UniteZ(connector.Origin.Z);
                                    var point2 = connector.Origin.GetProject(line);
                                    var sP = line.GetEndPoint(0);
                                    var eP = line.GetEndPoint(1);
                                    var v1 = Autodesk.Revit.DB.Line.CreateBound(point2, sP).Direction;
                                    var v2 = Autodesk.Revit.DB.Line.CreateBound(point2, eP).Direction;
                                    var p1 = point2 + JtUnitConversion.MmToFoot(250) * v1;
                                    var p2 = point2 + JtUnitConversion.MmToFoot(250) * v2;
                                    var v3 = JtCurve.GetEvaluate(JtElement.GetCurve(p));
                                    var line1 = Autodesk.Revit.DB.Line.CreateBound(point2, connector.Origin);
                                    var v4 = line1.Direction;
                                    var distance = line1.Length;
                                    p2 = p2 + distance * v4;
                                    if (p1.DistanceTo(v3) < p2.DistanceTo(v3))
                                    {
                                        using (Autodesk.Revit.DB.Transaction ts = new Autodesk.Revit.DB.Transaction(Doc, "创建清扫口"))
                                        {
                                            ts.Start();
                                            p2 = p2.UniteZ(0);
                                            familyIns = WaterFamilyInstance.CreateInstance(Doc, p2, familySymbol, level);
                                            ts.Commit();
                                        }
                                    }
                                    else
                                    {
                                        using (Autodesk.Revit.DB.Transaction ts = new Autodesk.Revit.DB.Transaction(Doc, "创建清扫口"))
                                        {
                                            ts.Start();
                                            p1 = p1.UniteZ(0);
                                            familyIns = WaterFamilyInstance.CreateInstance(Doc, p1, familySymbol, level);
                                            ts.Commit();
                                        }
                                    }
                                }
                            }
                        }
                        // Ends the while loop after one pass through the placement branch,
                        // whatever its outcome.
                        break;//配合while
                    }

                }
                else
                {
                    continue;
                }
            }
        }

        /// <summary>
        /// 查找与族朝向垂直且距离族最近的墙
        /// </summary>
        public static Wall TheNearestWallToTheFamily(List<Wall> walls, FamilyInstance familyInstance, out StringBuilder errorMessage)
        {
            // The error builder is always returned, and it stays empty when a wall is found.
            errorMessage = new StringBuilder();
            Wall nearestWall = null;
            // The facing is normalised, and the family point is flattened to Z 0 before any
            // distance is measured.
            XYZ facing = familyInstance.FacingOrientation.GetNormal();
            double minDistance = double.MaxValue;
            XYZ familyPoint = JtElement.GetPoint(familyInstance);
            familyPoint = familyPoint.UniteZ(0);
            // Scans every wall. A wall qualifies when JtXYZ.IsVertical accepts its direction
            // against the facing, and the nearest qualifying wall by line distance wins; because
            // the test is strict, equal distances keep the earlier wall.
            foreach (Wall wallItem in walls)
            {
                Line wallLine = JtCurve.GetLine(JtElement.GetCurve(wallItem));
                // The wall line is passed to JtLine.Extend with 2000 mm before it is tested.
                JtLine.Extend(wallLine, JtUnitConversion.MmToFoot(2000), 0);
                if (JtXYZ.IsVertical(wallLine.Direction.GetNormal(), facing) && wallLine.Distance(familyPoint) < minDistance)
                {
                    minDistance = wallLine.Distance(familyPoint);
                    nearestWall = wallItem;
                }
                else
                {
                    continue;
                }
            }
            // An empty list, or one with no qualifying wall, returns null together with a message
            // naming the instance id.
            if (nearestWall == null || nearestWall.Id == null)
            {
                errorMessage.AddLine("该族没有找到最近的墙，请检查族的放置方向是否有偏差" + familyInstance.Id);
            }
            return nearestWall;
        }

        /// <summary>
        /// Candidate record: a fixture and the wall it shares with the toilet, plus the two
        /// distances used to compare and order the candidates.
        /// </summary>
        public class FamilyAndWall
        {
            public FamilyInstance familyInstance { get; set; }
            public Wall wall { get; set; }
            /// <summary>
            /// Plan distance from the toilet point; zero for the toilet's own record.
            /// </summary>
            public double distance { get; set; }
            /// <summary>
            /// Distance from the pipe point; the records are sorted on it, largest first.
            /// </summary>
            public double distanceByPipe { get; set; }
        }
    }
}
