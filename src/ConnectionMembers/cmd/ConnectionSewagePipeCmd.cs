using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd;
using ObnoRex.ResidentialWaterMonomer.TestFunction;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace ObnoRex.ResidentialWaterMonomer.ConnectionMembers.cmd
{
    /// <summary>
    /// Manual transaction mode leaves every document change to this class, which is why each edit
    /// below opens its own Transaction, SubTransaction or TransactionGroup. The class derives from
    /// YjBaseCommand, whose Doc and UIDoc members are used in DoWork and whose static Doc is read
    /// directly by CreateFourLinks and TheNearestPipe instead of a document parameter.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class ConnectionSewagePipeCmd : YjBaseCommand
    {
        /// <summary>
        /// 连接污水管道到卫生洁具
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        /// <returns></returns>
        public override Autodesk.Revit.UI.Result DoWork(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            // Entry point: the user picks one element, which is passed as a one-room list to
            // PipingEquipmentConnection, and the two collected message builders are shown in
            // separate dialogs. Any exception, including the one PickObject raises when the user
            // cancels the pick, is caught and handed to JtException.ShowExceptionMessage, and the
            // command still returns Succeeded.
            try
            {
                // The picked element is cast with as, so an element that is not a Room becomes
                // null and is still placed in the list passed on; "房间" is the prompt shown while
                // picking.
                Autodesk.Revit.DB.Architecture.Room room = Doc.GetElement(UIDoc.Selection.PickObject(ObjectType.Element, "房间")) as Autodesk.Revit.DB.Architecture.Room;
                // Both builders come back non-null: cathMessage holds load errors, missing-pipe
                // and missing-fixture notes and diagnostics from helpers, userMessage holds the
                // user notes forwarded from the search and fitting helpers.
                PipingEquipmentConnection(Doc, new List<Autodesk.Revit.DB.Architecture.Room>() { room }, out StringBuilder cathMessage, out StringBuilder userMessage);//管道连接卫生洁具
                // Each non-empty builder gets its own dialog with the caption "a", so a run shows
                // zero, one or two dialogs.
                if (cathMessage.Length > 0)
                {
                    TaskDialog.Show("a", cathMessage.ToString());
                }
                if (userMessage.Length > 0)
                {
                    TaskDialog.Show("a", userMessage.ToString());
                }
            }
            catch (Exception ex)
            {
                // An exception thrown inside PipingEquipmentConnection leaves its transaction
                // group unassimilated; the family load and the symbol activation happen before
                // that group starts.
                ObnoRex.RevitCommon.ExpansionModule.JtException.ShowExceptionMessage(ex);
            }
            return Autodesk.Revit.UI.Result.Succeeded;
        }

        /// <summary>
        /// 连接污水管道到卫生洁具
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="rooms"></param>
        /// <param name="cathMessage"></param>
        /// <param name="userMessage"></param>
        public void PipingEquipmentConnection(Autodesk.Revit.DB.Document Doc, List<Autodesk.Revit.DB.Architecture.Room> rooms, out StringBuilder cathMessage, out StringBuilder userMessage)
        {
            // Counter passed by reference to MEPCurveLinkUtils.NewTeeFittingAuto in the fallback
            // route of the retry step. It starts at 0 once per call and keeps whatever that helper
            // leaves in it across every room and fixture handled in the same call.
            int factorAdjustment = 0;
            // Both builders are created before any other step so every later branch, including the
            // family load, can append to them.
            cathMessage = new StringBuilder();
            userMessage = new StringBuilder();
            // The plan view is resolved from the first room only and reused for every room's pipe
            // search, so rooms must hold at least one element (First throws on an empty list) and
            // all rooms are searched through what that one view shows.
            View view = ObnoRex.RevitCommon.ExpansionModule.JtElement.GetViewPlan(rooms.First(), Doc, null, "给排水建模", null);
            FamilySymbol familySymbol = null;
            // The 180° S-trap family is loaded from the program folder before any transaction of
            // this method opens. A load failure is only appended to cathMessage; the run continues
            // to the symbol lookup below.
            ObnoRex.RevitCommon.ExpansionModule.JtFamily.Load(Doc, "180°S型存水弯", BPath.ProgramPath + "\\FamilyLib\\2018\\ConnectionSewagePipeFamily\\180°S型存水弯.rfa", out StringBuilder loadFamilyerr);
            if (loadFamilyerr.Length > 0)
            {
                JtString.AddLine(cathMessage, loadFamilyerr);
            }
            // The trap symbol is looked up by category OST_PipeAccessory and the name "180°S型存水弯";
            // every trap placed later in this method, in the main pass and in the retry step, is
            // an instance of this one symbol.
            familySymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "180°S型存水弯");
            // Activation runs in its own committed transaction, ahead of and outside the
            // transaction group, because a family symbol has to be active before instances of it
            // are placed; an already active symbol is left as is and the transaction commits with
            // no change.
            using (Autodesk.Revit.DB.Transaction transaction = new Transaction(Doc, "激活族"))
            {
                transaction.Start();
                if (!familySymbol.IsActive) familySymbol.Activate();
                transaction.Commit();
            }
            // All per-room work runs inside this group; Assimilate at the end merges the many
            // inner transactions into one undo step named "管道与设备连接".
            using (Autodesk.Revit.DB.TransactionGroup transactionGroup = new Autodesk.Revit.DB.TransactionGroup(Doc, "管道与设备连接"))
            {
                transactionGroup.Start();
                foreach (Autodesk.Revit.DB.Architecture.Room room in rooms)
                {
                    // Holds the last horizontal sewer pipe found in a bathroom among the rooms
                    // gathered below; when set, it is the reference for reordering fixtures before
                    // the main pass.
                    Autodesk.Revit.DB.Plumbing.Pipe bathLevelpipe = null;//卫生间内的污水横管
                    // The room name is read once here and used only for the "西厨" test on the next
                    // line.
                    string roomName = room.Name;
                    // Because && binds tighter than ||, the test reads (not named with "西厨" and a
                    // kitchen) or a balcony or a bathroom, so a room named with "西厨" is skipped
                    // only when it is neither a balcony nor a bathroom. Rooms that fail go to the
                    // continue at the end of the loop.
                    if (!roomName.Contains("西厨") && JtRoom.IsKitchen(room) || JtRoom.IsBalcony(room) || JtRoom.IsBathroom(room))//厨房、阳台或者卫生间
                    {
                        // Starts with the candidate horizontal sewer pipes and, from the first
                        // pass on, also receives every pipe and split piece created for this room,
                        // so fixtures handled later can attach to pipes created for earlier ones.
                        List<Autodesk.Revit.DB.Plumbing.Pipe> pipes = new List<Autodesk.Revit.DB.Plumbing.Pipe>();//用于存储与设备一同连接的污水横管
                        // The room's own level filters fixtures and pipes and is the level of
                        // every pipe created for this room, including pipes that serve fixtures in
                        // neighbouring rooms.
                        Autodesk.Revit.DB.Level level = room.Level;// 房间标高
                        List<Autodesk.Revit.DB.Architecture.Room> commonRooms = new List<Autodesk.Revit.DB.Architecture.Room>();//找到相邻的卫生间与该房间一同考虑
                        // The room itself is always first in commonRooms, so its fixtures and
                        // pipes are scanned before those of any neighbour.
                        commonRooms.Add(room);
                        // A room with no door is taken alone.
                        FamilyInstance door = JtRoom.GetDoors(room, Doc).FirstOrDefault();//该房间的第一扇门
                        // Only the first door returned by JtRoom.GetDoors is inspected; its ToRoom
                        // side and its FromRoom side are each added when JtRoom.IsWashRoom accepts
                        // them, so at most two rooms join the main one.
                        if (door != null && door.ToRoom != null && door.ToRoom.Id != ElementId.InvalidElementId)
                        {
                            Autodesk.Revit.DB.Architecture.Room oneSideRoom = door.ToRoom;
                            if (JtRoom.IsWashRoom(oneSideRoom))
                            {
                                commonRooms.Add(oneSideRoom);
                            }
                        }
                        if (door != null && door.FromRoom != null && door.FromRoom.Id != ElementId.InvalidElementId)
                        {
                            Autodesk.Revit.DB.Architecture.Room otherSideRoom = door.FromRoom;
                            if (JtRoom.IsWashRoom(otherSideRoom))
                            {
                                commonRooms.Add(otherSideRoom);
                            }
                        }
                        // Fixtures gathered from the room and its neighbours; filtered here by
                        // family name and level, and later possibly reordered by distance to
                        // bathLevelpipe.
                        List<FamilyInstance> equipments = new List<FamilyInstance>();//该房间内所有有水设备
                        // Fixtures whose connection in the main pass was undone, because the pipe
                        // end nearer to them was already connected, both pipe ends were taken, or
                        // the branch would be too far away; they are routed again in the retry
                        // transaction.
                        List<FamilyInstance> dea_equipments = new List<FamilyInstance>();//连接失败需要重新连接的设备
                        foreach (Autodesk.Revit.DB.Architecture.Room commonRoom in commonRooms)//所有需要排水的房间内的设备
                        {
                            // Element ids come from JtRoom.GetAllElements for each gathered room
                            // in turn; anything that is not a FamilyInstance is skipped on the
                            // next lines.
                            List<ElementId> roomElementIds = JtRoom.GetAllElements(commonRoom, Doc);//房间内所有图元
                            foreach (ElementId elementId in roomElementIds)//查询房间内的有水设备
                            {
                                Element element = Doc.GetElement(elementId);//该图元
                                FamilyInstance familyInstance = element as FamilyInstance;//该图元为实例
                                if (familyInstance == null) continue;
                                // The display value of the "族" parameter is the family name as
                                // text; the filter below matches substrings of it, so any family
                                // whose name contains one of the listed words is treated as a
                                // sanitary fixture.
                                string familyType = JtElement.GetParameter(familyInstance, "族").AsValueString();
                                // Accepted names contain 地漏 (floor drain), 清扫口 (cleanout), 面器, 便器,
                                // 拖布池 (mop sink), 浴盆 (bathtub) or 水槽 (sink). The later passes
                                // branch on the same substrings, so a fixture matched only by 拖布池
                                // or 浴盆 falls to the generic drop-and-branch route.
                                if (familyType.Contains("地漏") || familyType.Contains("清扫口") || familyType.Contains("面器") || familyType.Contains("便器") || familyType.Contains("拖布池") || familyType.Contains("浴盆") || familyType.Contains("水槽"))//筛选卫生洁具
                                {
                                    //只考虑在该房间相同标高内的有水洁具
                                    if (familyInstance.LevelId == room.LevelId)
                                    {
                                        equipments.Add(familyInstance);
                                    }
                                }
                            }
                            //房间内的污水横管
                            List<Element> pipesInsideRoom = PipeInsideTheRoomBoundary(commonRoom, Doc, view);
                            foreach (Element element in pipesInsideRoom)//筛选污水横管
                            {
                                // PipeInsideTheRoomBoundary returns only Pipe instances, so this
                                // cast always yields a pipe.
                                Autodesk.Revit.DB.Plumbing.Pipe pipe = element as Autodesk.Revit.DB.Plumbing.Pipe;
                                // A pipe counts as sewer when the display text of its "系统类型"
                                // parameter contains W in either case; the parameter is read once
                                // per letter case.
                                if (JtElement.GetParameter(pipe, "系统类型").AsValueString().Contains("W") || JtElement.GetParameter(pipe, "系统类型").AsValueString().Contains("w"))//筛选污水管道
                                {
                                    // The "参照标高" parameter gives the pipe's reference level; only
                                    // horizontal pipes on the main room's level are kept, which
                                    // drops risers and pipes serving other floors.
                                    ElementId elementId = JtElement.GetParameter(pipe, "参照标高").AsElementId();
                                    bool ishorzonal = MepCurveCheck.IsHorizontal(pipe);
                                    if (elementId == level.Id && ishorzonal)//筛选当前标高污水横管
                                    {
                                        pipes.Add(pipe);
                                        // When several bathroom pipes qualify, the last one
                                        // enumerated becomes bathLevelpipe.
                                        if (JtRoom.IsBathroom(commonRoom))
                                        {
                                            bathLevelpipe = pipe;
                                        }
                                    }
                                }
                            }
                        }

                        //为找到的污水横管与设备建立连接
                        if (equipments != null && equipments.Count > 0)
                        {
                            if (pipes != null && pipes.Count > 0)
                            {
                                // Pipe type and system type come from the first entry of pipes,
                                // the first qualifying pipe found, and every pipe created for this
                                // room reuses them. Despite its name, pipeLevel holds a piping
                                // system type id, which is why it is written into
                                // RBS_PIPING_SYSTEM_TYPE_PARAM and passed as the system argument
                                // of Pipe.Create.
                                ElementId pipeType = WaterPipe.GetMEPCurveType(pipes.First(), Doc).Id;//管道类型
                                ElementId pipeLevel = WaterPipe.GetMepSystemType(pipes.First(), Doc).Id;//管道系统类型
                                // Records cleanouts left unconnected in the first pass, either
                                // because the nearest pipe is 300 mm or more away or because the
                                // tee point would fall within 170 mm of a pipe end.
                                List<FamilyInstance> manyPipePorts = new List<FamilyInstance>();
                                // First pass: cleanouts only, each in its own transaction so a
                                // rollback discards just that cleanout's pipe move, cleanout move
                                // and new pipes. Because this pass runs first, any pipe ends it
                                // moves and pipes it adds are already in place when drains and
                                // other fixtures choose their pipes.
                                foreach (FamilyInstance equipment in equipments)
                                {
                                    // The sewer connector is the first connector whose
                                    // PipeSystemType is Sanitary; see SewageConnector.
                                    Connector equiment_connector = this.SewageConnector(equipment);//设备对应的管道接口
                                    string familyName = JtElement.GetParameter(equipment, "族").AsValueString();
                                    if (familyName.Contains("清扫口"))
                                    {
                                        using (Transaction transaction = new Transaction(Doc, "Create"))
                                        {
                                            transaction.Start();
                                            // The nearest horizontal pipe is chosen in plan from
                                            // the current pipes list; its two message builders are
                                            // merged into the method's builders.
                                            Autodesk.Revit.DB.Plumbing.Pipe pipeBelow = this.TheNearestPipe(equiment_connector, pipes, out StringBuilder catchMessage, out StringBuilder userMessageNearest);
                                            if (catchMessage.Length > 0)
                                            {
                                                JtString.AddLine(cathMessage, catchMessage);
                                            }
                                            if (userMessageNearest.Length > 0)
                                            {
                                                JtString.AddLine(userMessage, userMessageNearest);
                                            }
                                            // The pipe's location curve is turned into a Line so
                                            // its endpoints, projection and Evaluate are
                                            // available; the same values are read again after a
                                            // possible stretch.
                                            Line prittyPipeLevelCurve = JtCurve.GetLine(JtElement.GetCurve(pipeBelow));//横管管线
                                            XYZ firstpoint = (prittyPipeLevelCurve as Curve).GetEndPoint(0);
                                            XYZ secondpoint = (prittyPipeLevelCurve as Curve).GetEndPoint(1);
                                            // The cleanout origin is the start of every distance
                                            // below; only its X and Y survive the height change on
                                            // the next lines.
                                            XYZ orignPoint = equiment_connector.Origin;//清扫口的原点
                                            //取清扫口的原点的管道的高度进行计算
                                            XYZ equiment_connectorPointLevel = orignPoint;
                                            // The origin keeps its X and Y but takes the Z of the
                                            // pipe's midpoint (normalized parameter 0.5), so the
                                            // distances below are measured at pipe height,
                                            // effectively in plan.
                                            equiment_connectorPointLevel = JtXYZ.UniteZ(equiment_connectorPointLevel, prittyPipeLevelCurve.Evaluate(0.5, true).Z);
                                            //清扫口的原点投影到最近的横管上的点
                                            XYZ equiment_connectorPoint = JtXYZ.GetProject(equiment_connectorPointLevel, prittyPipeLevelCurve);
                                            // Distance from the cleanout, at pipe height, to its
                                            // projection on the pipe line, as returned by
                                            // JtXYZ.GetProject.
                                            double distance = equiment_connectorPoint.DistanceTo(equiment_connectorPointLevel);//清扫口的原点与投影点的距离
                                            // 300 mm is converted to feet (about 0.984 ft) because
                                            // Revit stores lengths in feet; a cleanout at this
                                            // distance or beyond is only recorded in
                                            // manyPipePorts.
                                            if (distance < JtUnitConversion.MmToFoot(300))//清扫口距横管小于300mm
                                            {
                                                XYZ prittyPoint = null;
                                                // Picks the pipe end nearer to the projection; on a
                                                // tie the second end is taken.
                                                if (equiment_connectorPoint.DistanceTo(firstpoint) < equiment_connectorPoint.DistanceTo(secondpoint))
                                                {
                                                    prittyPoint = firstpoint;
                                                }
                                                else
                                                {
                                                    prittyPoint = secondpoint;
                                                }
                                                // The nearer end is moved onto the projection in two
                                                // cases: the projection lies off the pipe more than
                                                // 100 mm past it, lengthening the pipe, or lies on
                                                // the pipe within 100 mm of it, shortening the pipe.
                                                // Example with ends at 0 and 2000 mm: projections at
                                                // 2150 mm or 1950 mm move that end; 2050 mm or 1800
                                                // mm leave the pipe unchanged.
                                                if ((!JtXYZ.IsInLine(equiment_connectorPoint, prittyPipeLevelCurve) && prittyPoint.DistanceTo(equiment_connectorPoint) > JtUnitConversion.MmToFoot(100))
                                                    || (JtXYZ.IsInLine(equiment_connectorPoint, prittyPipeLevelCurve) && prittyPoint.DistanceTo(equiment_connectorPoint) < JtUnitConversion.MmToFoot(100)))
                                                {
                                                    // The end move runs in a SubTransaction nested
                                                    // inside the cleanout's transaction, so it is
                                                    // discarded with it on rollback.
                                                    using (SubTransaction subTransaction = new SubTransaction(Doc))
                                                    {
                                                        subTransaction.Start();
                                                        //将横管最近的端点移动到投影点上
                                                        WaterPipe.MovePipeCon(pipeBelow, prittyPoint, equiment_connectorPoint);
                                                        subTransaction.Commit();
                                                    }
                                                }
                                                // Regenerate makes the moved pipe's geometry current
                                                // before the line and both endpoints are read again
                                                // below.
                                                Doc.Regenerate();
                                                prittyPipeLevelCurve = JtCurve.GetLine(JtElement.GetCurve(pipeBelow));
                                                firstpoint = (prittyPipeLevelCurve as Curve).GetEndPoint(0);
                                                secondpoint = (prittyPipeLevelCurve as Curve).GetEndPoint(1);
                                                // When the projection differs from the origin at
                                                // pipe height by more than the 0.001 tolerance given
                                                // to JtXYZ.IsEqual, the cleanout itself is moved
                                                // horizontally by exactly that offset so its
                                                // connector ends up over the pipe line.
                                                if (!JtXYZ.IsEqual(equiment_connectorPoint, equiment_connectorPointLevel, 0.001))//连接的点与清扫口的原点不在一个水平面需移动清扫口
                                                {
                                                    //移动清扫口的距离
                                                    Line moveLine = Line.CreateBound(equiment_connectorPointLevel, equiment_connectorPoint);
                                                    // The bound line from origin to projection gives a
                                                    // unit direction and a length; their product is the
                                                    // full displacement applied to the cleanout.
                                                    XYZ moveXYZ = moveLine.Direction;
                                                    double moveDistance = moveLine.Length;
                                                    using (SubTransaction subTransaction = new SubTransaction(Doc))
                                                    {
                                                        subTransaction.Start();
                                                        // The move shifts the whole cleanout instance,
                                                        // connectors included.
                                                        ElementTransformUtils.MoveElement(Doc, equipment.Id, moveDistance * moveXYZ);
                                                        subTransaction.Commit();
                                                    }
                                                    // The connector is fetched again after the move and
                                                    // its origin brought back to pipe height, since the
                                                    // position read before the move no longer applies.
                                                    equiment_connector = this.SewageConnector(equipment);//重新获取清扫口原点
                                                    orignPoint = equiment_connector.Origin;
                                                    equiment_connectorPointLevel = orignPoint;
                                                    equiment_connectorPointLevel = JtXYZ.UniteZ(equiment_connectorPointLevel, prittyPipeLevelCurve.Evaluate(0.5, true).Z);//重新获取清扫口原点的投影点
                                                    //创建横管，连接清扫口与横管
                                                    Autodesk.Revit.DB.Plumbing.Pipe engagedPipe = Autodesk.Revit.DB.Plumbing.Pipe.Create(Doc, pipeType, level.Id, equiment_connector, equiment_connectorPointLevel);
                                                    // The drop is set to 75 mm, converted with
                                                    // UnitConversion.ToFoot, independent of the cleanout
                                                    // connector size.
                                                    engagedPipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common.UnitConversion.ToFoot(75d));
                                                    pipes.Add(engagedPipe);
                                                    // After the move the drop foot should lie on the
                                                    // pipe or at one of its ends; when neither holds, no
                                                    // fitting is made, the cleanout id is reported and
                                                    // the drop pipe stays when the transaction commits.
                                                    if (JtXYZ.IsInLine(equiment_connectorPointLevel, prittyPipeLevelCurve) || JtXYZ.IsEqual(firstpoint, equiment_connectorPointLevel, 0.001) || JtXYZ.IsEqual(secondpoint, equiment_connectorPointLevel, 0.001))
                                                    {
                                                        // Foot at a pipe end: an elbow from
                                                        // WaterPipe.CreateElbowInstance joins the horizontal
                                                        // pipe and the drop.
                                                        if (JtXYZ.IsEqual(firstpoint, equiment_connectorPointLevel, 0.001) || JtXYZ.IsEqual(secondpoint, equiment_connectorPointLevel, 0.001))//两端的情况
                                                        {
                                                            WaterPipe.CreateElbowInstance(Doc, pipeBelow, engagedPipe, out StringBuilder cathMessagefitting, out StringBuilder userMessagefitting);
                                                            if (cathMessagefitting.Length > 0)
                                                            {
                                                                JtString.AddLine(cathMessage, cathMessagefitting);
                                                            }
                                                            if (userMessagefitting.Length > 0)
                                                            {
                                                                JtString.AddLine(userMessage, userMessagefitting);
                                                            }
                                                        }
                                                        else if (equiment_connectorPointLevel.DistanceTo(firstpoint) > JtUnitConversion.MmToFoot(170) && equiment_connectorPointLevel.DistanceTo(secondpoint) > JtUnitConversion.MmToFoot(170))//线间距必须大于170
                                                        {
                                                            MEPCurve newMepcurve = null;
                                                            MEPCurve pipeBelowNew = pipeBelow;
                                                            MEPCurve engagedPipeNew = engagedPipe;
                                                            TestClass1.NewTeeFitting(Doc, ref pipeBelowNew, engagedPipeNew, ref newMepcurve, equiment_connectorPointLevel);
                                                            pipes.Add(newMepcurve as Autodesk.Revit.DB.Plumbing.Pipe);
                                                        }
                                                        else//线间距小于170
                                                        {
                                                            // Foot within 170 mm of an end: the cleanout is
                                                            // recorded and its whole transaction is rolled back,
                                                            // undoing the pipe-end move, the cleanout move and
                                                            // the drop.
                                                            manyPipePorts.Add(equipment);
                                                            transaction.RollBack();//回滚取消扫口连接
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // The message asks to check the cleanout position
                                                        // and ends with the cleanout's element id.
                                                        JtString.AddLine(cathMessage, "清扫口没有在合适位置请检查" + equipment.Id.ToString());
                                                    }
                                                }
                                                else
                                                {//清扫口的原点正好在最近横管上
                                                    // Origin already at the projection: the drop starts
                                                    // from the first connector in the cleanout's
                                                    // connector set rather than the Sanitary one found
                                                    // above, runs to the projection, and an elbow joins
                                                    // it to the horizontal pipe.
                                                    Connector firstConnector = null;
                                                    foreach (Connector connector in equipment.MEPModel.ConnectorManager.Connectors)
                                                    {
                                                        firstConnector = connector;
                                                        break;
                                                    }
                                                    Autodesk.Revit.DB.Plumbing.Pipe engagedPipe = Autodesk.Revit.DB.Plumbing.Pipe.Create(Doc, pipeType, level.Id, firstConnector, equiment_connectorPoint);
                                                    pipes.Add(engagedPipe);
                                                    WaterPipe.CreateElbowInstance(Doc, pipeBelow, engagedPipe, out StringBuilder cathMessagefitting, out StringBuilder userMessagefitting);
                                                    if (cathMessagefitting.Length > 0)
                                                    {
                                                        JtString.AddLine(cathMessage, cathMessagefitting);
                                                    }
                                                    if (userMessagefitting.Length > 0)
                                                    {
                                                        JtString.AddLine(userMessage, userMessagefitting);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // A cleanout 300 mm or more from its pipe is only
                                                // recorded; its transaction commits with no change.
                                                manyPipePorts.Add(equipment);
                                            }
                                            // Some branches above have already rolled back; the
                                            // status check keeps Commit from being called on a
                                            // transaction that is no longer started.
                                            if (transaction.GetStatus() == TransactionStatus.Started)
                                            {
                                                transaction.Commit();
                                            }
                                        }
                                    }
                                }
                                // Second pass: floor drains only. Each drain is shifted along its
                                // pipe, or the pipe is lengthened, so the drain can later be
                                // joined away from the pipe ends; each change runs in its own
                                // transaction.
                                foreach (FamilyInstance equipment in equipments)
                                {
                                    string familyName = JtElement.GetParameter(equipment, "族").AsValueString();
                                    if (familyName.Contains("地漏"))
                                    {
                                        Connector equiment_connector = this.SewageConnector(equipment);//设备对应的管道接口
                                        // The nearest pipe is chosen from the pipes list as it
                                        // stands after the cleanout pass.
                                        Autodesk.Revit.DB.Plumbing.Pipe pipeBelow = this.TheNearestPipe(equiment_connector, pipes, out StringBuilder catchMessage, out StringBuilder userMessageNearest);
                                        if (catchMessage.Length > 0)
                                        {
                                            JtString.AddLine(cathMessage, catchMessage);
                                        }
                                        if (userMessageNearest.Length > 0)
                                        {
                                            JtString.AddLine(userMessage, userMessageNearest);
                                        }
                                        pipes.Add(pipeBelow);
                                        // All adjustments apply only when a valid pipe was found.
                                        if (pipeBelow != null && pipeBelow.Id != ElementId.InvalidElementId)
                                        {
                                            // The pipe line and endpoints used for the tests below
                                            // are read once, before any change to this drain.
                                            Line JingPipelLine = JtCurve.GetLine(JtElement.GetCurve(pipeBelow));
                                            XYZ firstpoint = (JingPipelLine as Curve).GetEndPoint(0);
                                            XYZ secondpoint = (JingPipelLine as Curve).GetEndPoint(1);
                                            XYZ orignpoint = equiment_connector.Origin;
                                            // The drain origin is brought to the height of the
                                            // pipe's second endpoint so the distance test below is
                                            // effectively in plan.
                                            XYZ orignPointLevel = new XYZ(orignpoint.X, orignpoint.Y, secondpoint.Z);
                                            // Drains 600 mm or more from the pipe segment are left
                                            // untouched in this pass.
                                            if ((JingPipelLine as Curve).Distance(orignPointLevel) < JtUnitConversion.MmToFoot(600))
                                            {
                                                // A drain already over the pipe segment, or over its
                                                // first endpoint, needs no change.
                                                if (JtXYZ.IsInLine(orignPointLevel, JingPipelLine) || JtXYZ.IsEqual(orignPointLevel, firstpoint, 0.001))//在横管的范围内或者在横管起点上
                                                {

                                                }
                                                else
                                                {
                                                    // Otherwise the drain's projection on the pipe line
                                                    // decides between three cases: leave as is, move the
                                                    // drain, or lengthen the pipe.
                                                    XYZ proPoint = JtXYZ.GetProject(orignPointLevel, JingPipelLine);
                                                    // Projection on the segment with more than 250 mm to
                                                    // both ends needs no change.
                                                    if (JtXYZ.IsInLine(proPoint, JingPipelLine) && (proPoint.DistanceTo(firstpoint) > JtUnitConversion.MmToFoot(250) && proPoint.DistanceTo(secondpoint) > JtUnitConversion.MmToFoot(250)))
                                                    {//正交投影在横管上且在端点250mm之外

                                                    }
                                                    else if ((JtXYZ.IsEqual(proPoint, firstpoint, 0.001) || JtXYZ.IsEqual(proPoint, secondpoint, 0.001)) || (proPoint.DistanceTo(firstpoint) < JtUnitConversion.MmToFoot(250)) || proPoint.DistanceTo(secondpoint) < JtUnitConversion.MmToFoot(250))//正交投影在横管的端点处
                                                    {
                                                        // Projection at or within 250 mm of an end: the
                                                        // drain is shifted along the pipe, away from that
                                                        // end. Line.Direction points from the first endpoint
                                                        // to the second, so near the first end the drain
                                                        // moves along it and near the second end against it.
                                                        // Example: a projection 100 mm in from the first end
                                                        // gives a shift of 250 − 100 = 150 mm; exactly at
                                                        // the end gives the full 250 mm.
                                                        XYZ moveXYZ = null;
                                                        double moveDistance = 0;
                                                        if (JtXYZ.IsEqual(proPoint, firstpoint, 0.001) || proPoint.DistanceTo(firstpoint) < JtUnitConversion.MmToFoot(250))
                                                        {
                                                            moveXYZ = JingPipelLine.Direction;
                                                            if (JtXYZ.IsEqual(proPoint, firstpoint, 0.001))
                                                            {
                                                                moveDistance = JtUnitConversion.MmToFoot(250);
                                                            }
                                                            else
                                                            {
                                                                moveDistance = JtUnitConversion.MmToFoot(250) - proPoint.DistanceTo(firstpoint);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            moveXYZ = JingPipelLine.Direction.Negate();
                                                            if (JtXYZ.IsEqual(proPoint, secondpoint, 0.001))
                                                            {
                                                                moveDistance = JtUnitConversion.MmToFoot(250);
                                                            }
                                                            else
                                                            {
                                                                moveDistance = JtUnitConversion.MmToFoot(250) - proPoint.DistanceTo(secondpoint);
                                                            }
                                                        }
                                                        // The drain shift is committed in its own
                                                        // transaction, so the main pass reads the moved
                                                        // connector.
                                                        using (Transaction transaction = new Transaction(Doc, "Create"))
                                                        {
                                                            transaction.Start();
                                                            ElementTransformUtils.MoveElement(Doc, equipment.Id, moveDistance * moveXYZ);
                                                            transaction.Commit();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        //延长管道
                                                        using (Transaction transaction = new Transaction(Doc, "延长管道"))
                                                        {
                                                            // Projection off the pipe and at least 250 mm beyond
                                                            // both ends: the pipe is lengthened instead of
                                                            // moving the drain.
                                                            transaction.Start();
                                                            // Projection beyond the pipe: the nearer end of the
                                                            // pipe is stretched to the projection point.
                                                            WaterPipe.MovePipeCon(pipeBelow, proPoint.DistanceTo(firstpoint) < proPoint.DistanceTo(secondpoint) ? firstpoint : secondpoint, proPoint);
                                                            transaction.Commit();
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                //按与卫生间横管的距离对设备排序
                                if (bathLevelpipe != null && bathLevelpipe.Id != ElementId.InvalidElementId)
                                {
                                    // Reference point is the first endpoint of the bathroom pipe;
                                    // each fixture's point, taken to that height, gets its plan
                                    // distance to it. Example: a fixture 1.2 m away sorts before
                                    // one 2.5 m away, so the nearer fixture is connected first in
                                    // the main pass.
                                    XYZ bathLevelLinePoint = JtElement.GetCurve(bathLevelpipe).GetEndPoint(0);
                                    // Fixtures are the keys, one entry per fixture in equipments.
                                    Dictionary<FamilyInstance, double> pairs = new Dictionary<FamilyInstance, double>();
                                    foreach (FamilyInstance equipment in equipments)
                                    {
                                        XYZ equipmentPoint = JtElement.GetPoint(equipment);
                                        equipmentPoint = JtXYZ.UniteZ(equipmentPoint, bathLevelLinePoint.Z);
                                        pairs.Add(equipment, equipmentPoint.DistanceTo(bathLevelLinePoint));
                                    }
                                    // OrderBy is stable, so fixtures at equal distance keep their
                                    // earlier relative order; the ordered fixtures are copied back
                                    // into equipments.
                                    pairs = pairs.OrderBy(o => o.Value).ToDictionary(o => o.Key, p => p.Value);
                                    equipments.Clear();
                                    foreach (KeyValuePair<FamilyInstance, double> kp in pairs)
                                    {
                                        equipments.Add(kp.Key);
                                    }
                                }
                                // Main pass over all fixtures except cleanouts, in the possibly
                                // reordered list. Floor drains, names with 面器 and sinks get a
                                // drop, an S-trap and a route to the pipe; names with 便器 get a
                                // drop with a tee or elbow and a fallback that changes an outlet
                                // parameter; all other fixtures get a drop plus branch. Each
                                // fixture uses its own transaction.
                                foreach (FamilyInstance equipment in equipments)
                                {
                                    Connector equiment_connector = this.SewageConnector(equipment);//设备对应的管道接口
                                    string familyName = JtElement.GetParameter(equipment, "族").AsValueString();
                                    if (familyName.Contains("清扫口"))
                                    {
                                        // Cleanouts were handled in the first pass and are handled
                                        // again in the retry step.
                                        continue;
                                    }
                                    // Because pipes now includes pipes made for earlier fixtures,
                                    // a fixture may attach to one of those rather than to an
                                    // original horizontal pipe.
                                    Autodesk.Revit.DB.Plumbing.Pipe pipeBelow = this.TheNearestPipe(equiment_connector, pipes, out StringBuilder catchMessage, out StringBuilder userMessageNearest);
                                    if (catchMessage.Length > 0)
                                    {
                                        JtString.AddLine(cathMessage, catchMessage);
                                    }
                                    if (userMessageNearest.Length > 0)
                                    {
                                        JtString.AddLine(userMessage, userMessageNearest);
                                    }
                                    // Fixtures without a valid nearest pipe are skipped without a
                                    // message of their own.
                                    if (pipeBelow != null && pipeBelow.Id != ElementId.InvalidElementId)
                                    {
                                        // The target pipe's first and last connectors are captured
                                        // before any edit; later they tell whether the pipe end
                                        // nearer the fixture is already connected, which decides
                                        // between a new elbow and a retry.
                                        List<Connector> prittyLevelForCoonnectors = pipeBelow.ConnectorManager.Connectors.Cast<Connector>().ToList();
                                        Connector connector_pipe0 = prittyLevelForCoonnectors.First();
                                        Connector connector_pipe1 = prittyLevelForCoonnectors.Last();
                                        Line prittyPipeLevelCurve = JtCurve.GetLine(JtElement.GetCurve(pipeBelow));
                                        XYZ firstpoint = (prittyPipeLevelCurve as Curve).GetEndPoint(0);
                                        XYZ secondpoint = (prittyPipeLevelCurve as Curve).GetEndPoint(1);
                                        XYZ orignpoint = equiment_connector.Origin;
                                        XYZ orignPointLevel = orignpoint;
                                        // orignPointLevel is the outlet's X and Y at the pipe's
                                        // mid height, the point used for the end-distance and
                                        // reach tests in the branches below.
                                        orignPointLevel = JtXYZ.UniteZ(orignPointLevel, prittyPipeLevelCurve.Evaluate(0.5, true).Z);
                                        // Floor drains, 面器 fixtures and sinks: a 50 mm drop from
                                        // the outlet, a trap at its foot, then pipes from the trap
                                        // outlet to the horizontal pipe.
                                        if (familyName.Contains("地漏") || familyName.Contains("面器") || familyName.Contains("水槽"))//排出管向下移动
                                        {
                                            Autodesk.Revit.DB.Plumbing.Pipe engagedPipe = null;
                                            // The drop foot keeps the outlet's X and Y and lies 50
                                            // mm below the outlet's own height, not at pipe
                                            // height.
                                            XYZ engagedPipeEndpoint = new XYZ(orignPointLevel.X, orignPointLevel.Y, orignpoint.Z - JtUnitConversion.MmToFoot(50));

                                            using (Transaction transaction = new Transaction(Doc, "Create"))
                                            {
                                                transaction.Start();
                                                // The drop starts at and is joined to the fixture
                                                // connector; its system type is set to the one taken
                                                // from the first room pipe.
                                                engagedPipe = Autodesk.Revit.DB.Plumbing.Pipe.Create(Doc, pipeType, level.Id, equiment_connector, engagedPipeEndpoint);
                                                engagedPipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pipeLevel);
                                                pipes.Add(engagedPipe);
                                                // The drop's lower connector is found by matching
                                                // its origin to the drop foot within 0.001.
                                                Connector engagedPipeConnector = null;
                                                foreach (Connector connector in engagedPipe.ConnectorManager.Connectors)
                                                {
                                                    if (JtXYZ.IsEqual(connector.Origin, engagedPipeEndpoint, 0.001))
                                                    {
                                                        engagedPipeConnector = connector;
                                                        break;
                                                    }
                                                }
                                                //新建存水弯
                                                double Z = level.Elevation;
                                                // The trap point keeps the drop foot's X and Y but
                                                // subtracts the level elevation from Z, so the value
                                                // passed with the level to
                                                // WaterFamilyInstance.CreateInstance is a height
                                                // above that level. Example: a drop foot at Z 10.5
                                                // ft on a level at 9.84 ft gives Z 0.66 ft.
                                                XYZ createPoint = new XYZ(engagedPipeEndpoint.X, engagedPipeEndpoint.Y, engagedPipeEndpoint.Z - Z);
                                                FamilyInstance newfamily = null;
                                                using (SubTransaction subTransaction = new SubTransaction(Doc))
                                                {
                                                    subTransaction.Start();
                                                    // Placement and setting the nominal diameter
                                                    // ("公称直径") to the outlet diameter, twice the
                                                    // connector radius, share one sub-transaction.
                                                    newfamily = WaterFamilyInstance.CreateInstance(Doc, createPoint, familySymbol, level, -1);
                                                    (JtElement.GetParameter(newfamily, "公称直径")).Set(equiment_connector.Radius * 2);
                                                    subTransaction.Commit();
                                                }
                                                // Regenerate so the trap's connectors report
                                                // positions for the new size before they are
                                                // matched.
                                                Doc.Regenerate();
                                                foreach (Connector connector in newfamily.MEPModel.ConnectorManager.Connectors)
                                                {
                                                    // The trap connector whose plan position equals the
                                                    // trap point, rounded to 0.01 ft (about 3 mm), is
                                                    // joined to the drop's lower connector; only X and Y
                                                    // are compared.
                                                    if (Math.Round(connector.Origin.X, 2) == Math.Round(createPoint.X, 2) && Math.Round(connector.Origin.Y, 2) == Math.Round(createPoint.Y, 2))
                                                    {
                                                        connector.ConnectTo(engagedPipeConnector);
                                                        break;
                                                    }
                                                }
                                                // Regenerate again so the connection and connector
                                                // positions are current before distances are
                                                // measured.
                                                Doc.Regenerate();
                                                // The first and last trap connectors are taken as
                                                // its two ends; both are brought to pipe height, so
                                                // the distance between them is the trap's plan
                                                // offset, used as the search radius.
                                                List<Connector> connectors = newfamily.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList();
                                                Connector connectorzero = connectors.First();
                                                Connector connectorFI = connectors.Last();
                                                XYZ connectorzeroLevel = connectorzero.Origin;
                                                connectorzeroLevel = JtXYZ.UniteZ(connectorzeroLevel, orignPointLevel.Z);
                                                XYZ connectorFILevel = connectorFI.Origin;
                                                connectorFILevel = JtXYZ.UniteZ(connectorFILevel, orignPointLevel.Z);
                                                // Example: ends 0.25 ft apart in plan give a circle
                                                // of radius 0.25 ft around the inlet.
                                                double radius = connectorzeroLevel.DistanceTo(connectorFILevel);
                                                XYZ elbowInstanceMEPCurveCenter = null;
                                                // The centre is whichever trap end sits over the
                                                // outlet in plan (rounded to 0.01 ft), the inlet;
                                                // the other end marks where the trap outlet lies at
                                                // present.
                                                if (Math.Round(connectorFILevel.X, 2) == Math.Round(orignPointLevel.X, 2) && Math.Round(connectorFILevel.Y, 2) == Math.Round(orignPointLevel.Y, 2))
                                                {
                                                    elbowInstanceMEPCurveCenter = connectorFILevel;
                                                }
                                                else
                                                {
                                                    elbowInstanceMEPCurveCenter = connectorzeroLevel;
                                                }
                                                // A full circle from JtArc.CreateRound is
                                                // intersected with the pipe line; each crossing is a
                                                // spot on the pipe that the trap outlet would reach
                                                // if the trap were turned about its inlet.
                                                Autodesk.Revit.DB.Arc arc = JtArc.CreateRound(elbowInstanceMEPCurveCenter, radius);
                                                IntersectionResultArray results = null;
                                                SetComparisonResult setComparisonResult = prittyPipeLevelCurve.Intersect(arc, out results);
                                                // A null result array is treated as no crossing and
                                                // handled by the final else, which turns the trap
                                                // toward or away from the pipe without a crossing
                                                // point.
                                                if (results != null)
                                                {
                                                    bool IsPortInArcStartOrEnd = false;
                                                    XYZ interSectionPoint = results[0].XYZPoint;
                                                    // The first crossing is accepted when it lies more
                                                    // than 160 mm from both pipe ends, or in any
                                                    // kitchen; otherwise, with two or more crossings,
                                                    // the first one clearing 160 mm at both ends is
                                                    // taken.
                                                    if (interSectionPoint.DistanceTo(firstpoint) > JtUnitConversion.MmToFoot(160) && interSectionPoint.DistanceTo(secondpoint) > JtUnitConversion.MmToFoot(160) || JtRoom.IsKitchen(room))
                                                    {
                                                        interSectionPoint = results[0].XYZPoint;
                                                        IsPortInArcStartOrEnd = true;
                                                    }
                                                    else
                                                    {
                                                        // With a single crossing that fails the end test,
                                                        // interSectionPoint stays at that crossing but the
                                                        // flag stays false.
                                                        int size = results.Size;
                                                        if (size > 1)
                                                        {
                                                            for (int i = 0; i < results.Size; i++)
                                                            {
                                                                interSectionPoint = results[i].XYZPoint;
                                                                if (interSectionPoint.DistanceTo(firstpoint) > JtUnitConversion.MmToFoot(160) && interSectionPoint.DistanceTo(secondpoint) > JtUnitConversion.MmToFoot(160))
                                                                {
                                                                    IsPortInArcStartOrEnd = true;
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    // No usable crossing: the trap is turned so its
                                                    // outlet sits as far from the pipe as one of two
                                                    // orientations allows, then joined through a
                                                    // vertical piece and, when needed, a horizontal
                                                    // branch.
                                                    if (!IsPortInArcStartOrEnd)//没有距横管端点足够远的交点
                                                    {
                                                        // The trap outlet is the first trap connector not at
                                                        // the drop foot.
                                                        Connector newFaminlyConnector = null;
                                                        foreach (Connector connector in newfamily.MEPModel.ConnectorManager.Connectors)
                                                        {
                                                            if (JtXYZ.IsEqual(connector.Origin, engagedPipeEndpoint, 0.001))
                                                            {
                                                                continue;
                                                            }
                                                            else
                                                            {
                                                                newFaminlyConnector = connector;
                                                                break;
                                                            }
                                                        }
                                                        //旋转存水弯，使出口接口离横管最远
                                                        XYZ oldConnectorPoint = new XYZ(newFaminlyConnector.Origin.X, newFaminlyConnector.Origin.Y, newFaminlyConnector.Origin.Z);
                                                        using (SubTransaction st = new SubTransaction(Doc))
                                                        {
                                                            st.Start();
                                                            double rotationangle = 180;
                                                            // The trap is turned 180 degrees about a vertical
                                                            // axis through the trap point.
                                                            ElementTransformUtils.RotateElement(Doc, newfamily.Id, Line.CreateBound(createPoint, new XYZ(createPoint.X, createPoint.Y, createPoint.Z + 1)), JtUnitConversion.AngleToRadian(rotationangle));
                                                            Doc.Regenerate();
                                                            Connector newConnetor = null;
                                                            // The first trap connector whose origin differs from
                                                            // the trap point is read as the turned outlet.
                                                            foreach (Connector connector in newfamily.MEPModel.ConnectorManager.Connectors)
                                                            {
                                                                if (JtXYZ.IsEqual(connector.Origin, createPoint, 0.001))
                                                                {
                                                                    continue;
                                                                }
                                                                else
                                                                {
                                                                    newConnetor = connector;
                                                                    break;
                                                                }
                                                            }
                                                            var newDistance = (prittyPipeLevelCurve as Curve).Distance(newConnetor.Origin);
                                                            var oldDistance = (prittyPipeLevelCurve as Curve).Distance(oldConnectorPoint);
                                                            // The turn is kept when it moved the outlet farther
                                                            // from the pipe line; otherwise a second 180-degree
                                                            // turn restores the original orientation and the
                                                            // earlier outlet connector is kept.
                                                            if (newDistance > oldDistance)
                                                            {
                                                                newFaminlyConnector = newConnetor;
                                                            }
                                                            else
                                                            {
                                                                ElementTransformUtils.RotateElement(Doc, newfamily.Id, Line.CreateBound(createPoint, new XYZ(createPoint.X, createPoint.Y, createPoint.Z + 1)), JtUnitConversion.AngleToRadian(rotationangle));
                                                            }
                                                            st.Commit();
                                                        }
                                                        // Point below or above the trap outlet at pipe mid
                                                        // height; pipePortion runs from the outlet to it
                                                        // with the room's system type and the outlet
                                                        // diameter.
                                                        XYZ newinterSectionPoint = new XYZ(newFaminlyConnector.Origin.X, newFaminlyConnector.Origin.Y, prittyPipeLevelCurve.Evaluate(0.5, true).Z);
                                                        Autodesk.Revit.DB.Plumbing.Pipe pipePortion = Autodesk.Revit.DB.Plumbing.Pipe.Create(Doc, pipeType, level.Id, newFaminlyConnector, newinterSectionPoint);
                                                        pipePortion.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pipeLevel);
                                                        pipePortion.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(equiment_connector.Radius * 2);
                                                        pipes.Add(pipePortion);
                                                        //横管上的投影点
                                                        XYZ prityPipeProjecPoint = JtXYZ.GetProject(newinterSectionPoint, prittyPipeLevelCurve);
                                                        // Under 90 mm the vertical piece joins the
                                                        // horizontal pipe directly: a tee when the
                                                        // projection lies on the pipe, an elbow otherwise.
                                                        if (newinterSectionPoint.DistanceTo(prityPipeProjecPoint) < JtUnitConversion.MmToFoot(90))//竖管已接近横管，不用另建排出管
                                                        {
                                                            if (JtXYZ.IsInLine(prityPipeProjecPoint, prittyPipeLevelCurve))
                                                            {
                                                                MEPCurve newMepcurve = null;
                                                                MEPCurve pipeBelowNew = pipeBelow;
                                                                MEPCurve pipePortionNew = pipePortion;
                                                                TestClass1.NewTeeFitting(Doc, ref pipeBelowNew, pipePortionNew, ref newMepcurve, prityPipeProjecPoint);
                                                                pipes.Add(newMepcurve as Autodesk.Revit.DB.Plumbing.Pipe);
                                                            }
                                                            else
                                                            {
                                                                WaterPipe.CreateElbowInstance(Doc, pipeBelow, pipePortion, out StringBuilder cathMessagefitting, out StringBuilder userMessagefitting);
                                                                if (cathMessagefitting.Length > 0)
                                                                {
                                                                    JtString.AddLine(cathMessage, cathMessagefitting);
                                                                }
                                                                if (userMessagefitting.Length > 0)
                                                                {
                                                                    JtString.AddLine(userMessage, userMessagefitting);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            //创建排出管
                                                            Autodesk.Revit.DB.Plumbing.Pipe branchPipe = Autodesk.Revit.DB.Plumbing.Pipe.Create(Doc, pipeLevel, pipeType, level.Id, newinterSectionPoint, prityPipeProjecPoint);
                                                            branchPipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pipeLevel);
                                                            branchPipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(equiment_connector.Radius * 2);
                                                            pipes.Add(branchPipe);
                                                            WaterPipe.CreateElbowInstance(Doc, pipePortion, branchPipe, out StringBuilder cathMessagefitting, out StringBuilder userMessagefitting);
                                                            if (cathMessagefitting.Length > 0)
                                                            {
                                                                JtString.AddLine(cathMessage, cathMessagefitting);
                                                            }
                                                            if (userMessagefitting.Length > 0)
                                                            {
                                                                JtString.AddLine(userMessage, userMessagefitting);
                                                            }
                                                            if (JtXYZ.IsInLine(prityPipeProjecPoint, prittyPipeLevelCurve))
                                                            {
                                                                MEPCurve newMepcurve = null;
                                                                MEPCurve pipeBelowNew = pipeBelow;
                                                                MEPCurve branchPipeNew = branchPipe;
                                                                TestClass1.NewTeeFitting(Doc, ref pipeBelowNew, branchPipeNew, ref newMepcurve, prityPipeProjecPoint);
                                                                pipes.Add(newMepcurve as Autodesk.Revit.DB.Plumbing.Pipe);
                                                            }
                                                            else
                                                            {
                                                                WaterPipe.CreateElbowInstance(Doc, pipeBelow, branchPipe, out StringBuilder cathMessagefitting2, out StringBuilder userMessagefitting2);
                                                                if (cathMessagefitting2.Length > 0)
                                                                {
                                                                    JtString.AddLine(cathMessage, cathMessagefitting2);
                                                                }
                                                                if (userMessagefitting2.Length > 0)
                                                                {
                                                                    JtString.AddLine(userMessage, userMessagefitting2);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {//交点距横管端点足够远
                                                        //根据交点方向旋转存水弯
                                                        XYZ normalXYZ = JtXYZ.GetNormal(Line.CreateBound(elbowInstanceMEPCurveCenter, interSectionPoint).Direction);
                                                        double neworientation = JtXYZ.GetAngle(normalXYZ, newfamily.HandOrientation, true);
                                                        XYZ newoldOrigin = null;
                                                        // Current trap outlet: the first trap connector not
                                                        // at the drop foot.
                                                        foreach (Connector connector in newfamily.MEPModel.ConnectorManager.Connectors)
                                                        {
                                                            if (!JtXYZ.IsEqual(connector.Origin, engagedPipeEndpoint, 0.001))
                                                            { newoldOrigin = connector.Origin; break; }
                                                        }
                                                        // change starts as the computed angle, in degrees,
                                                        // and may gain 180 below.
                                                        double change = neworientation;
                                                        //判断是否厨房
                                                        if (JtRoom.IsKitchen(room) && !room.Name.Contains("西厨"))
                                                        {
                                                            // In a kitchen not named with "西厨", the angle gains
                                                            // 180 degrees when the crossing is nearer the pipe
                                                            // line than the outlet taken to the crossing's
                                                            // height; since the crossing lies on the pipe line,
                                                            // this holds whenever the outlet is off it.
                                                            newoldOrigin = JtXYZ.UniteZ(newoldOrigin, interSectionPoint.Z);
                                                            if (prittyPipeLevelCurve.Distance(interSectionPoint) < prittyPipeLevelCurve.Distance(newoldOrigin))
                                                            {
                                                                change += 180;
                                                            }
                                                        }
                                                        // Rotation is about a vertical axis through the
                                                        // drop's lower connector, which is also the trap
                                                        // inlet, so the inlet stays joined while the outlet
                                                        // swings.
                                                        ElementTransformUtils.RotateElement(Doc, newfamily.Id, Line.CreateBound(engagedPipeConnector.Origin, new XYZ(engagedPipeConnector.Origin.X, engagedPipeConnector.Origin.Y, engagedPipeConnector.Origin.Z + 1)), JtUnitConversion.AngleToRadian(change));
                                                        Doc.Regenerate();
                                                        // After regenerating, the outlet is the trap
                                                        // connector not at the drop's lower connector: the
                                                        // first one unless it matches, then the last.
                                                        connectors = newfamily.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList();
                                                        XYZ secondConnectorPoint = connectors.First().Origin;
                                                        Connector changeFamilyConnector = null;
                                                        if (!JtXYZ.IsEqual(secondConnectorPoint, engagedPipeConnector.Origin, 0.001))
                                                        {
                                                            changeFamilyConnector = connectors.First();
                                                        }
                                                        else
                                                        {
                                                            changeFamilyConnector = connectors.Last();
                                                        }
                                                        // createPoint is reused for the point below the
                                                        // turned outlet at pipe mid height; the vertical
                                                        // pipe runs from the outlet to it with the room's
                                                        // system type and the outlet diameter.
                                                        createPoint = new XYZ(changeFamilyConnector.Origin.X, changeFamilyConnector.Origin.Y, prittyPipeLevelCurve.Evaluate(0.5, true).Z);
                                                        Autodesk.Revit.DB.Plumbing.Pipe pipe = Autodesk.Revit.DB.Plumbing.Pipe.Create(Doc, pipeType, level.Id, changeFamilyConnector, createPoint);

                                                        pipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pipeLevel);
                                                        pipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(equiment_connector.Radius * 2);
                                                        pipes.Add(pipe);
                                                        // Floor drains in balconies and in kitchens other
                                                        // than "西厨" pull the pipe's nearer end to the outlet
                                                        // drop and join with an elbow instead of a tee.
                                                        if (familyName.Contains("地漏") && (JtRoom.IsBalcony(room) || (JtRoom.IsKitchen(room) && !room.Name.Contains("西厨"))))
                                                        {
                                                            // The pipe end nearer to createPoint is chosen by
                                                            // comparing distances to both endpoints, the first
                                                            // endpoint winning ties; it is moved onto
                                                            // createPoint unless already within 0.001, and the
                                                            // geometry regenerated before the elbow is placed.
                                                            XYZ originPoint = JtElement.GetCurve(pipeBelow).GetEndPoint(0);
                                                            if (createPoint.DistanceTo(JtElement.GetCurve(pipeBelow).GetEndPoint(1)) < createPoint.DistanceTo(originPoint)) originPoint = JtElement.GetCurve(pipeBelow).GetEndPoint(1);
                                                            if (!JtXYZ.IsEqual(originPoint, createPoint, 0.001))
                                                            {
                                                                WaterPipe.MovePipeCon(pipeBelow, originPoint, createPoint);
                                                            }
                                                            Doc.Regenerate();
                                                            WaterPipe.CreateElbowInstance(Doc, pipeBelow as MEPCurve, pipe as MEPCurve, out StringBuilder cathMessagefitting, out StringBuilder userMessagefitting);
                                                            if (cathMessagefitting.Length > 0)
                                                            {
                                                                JtString.AddLine(cathMessage, cathMessagefitting);
                                                            }
                                                            if (userMessagefitting.Length > 0)
                                                            {
                                                                JtString.AddLine(userMessage, userMessagefitting);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Other fixtures: when createPoint is on the pipe
                                                            // line, or its projection is on the pipe within 10
                                                            // mm, a tee is placed if it is more than 150 mm from
                                                            // both ends; otherwise an elbow is tried at the end
                                                            // nearer the outlet.
                                                            XYZ proPoint = JtXYZ.GetProject(createPoint, prittyPipeLevelCurve);
                                                            if (JtXYZ.IsInLine(createPoint, prittyPipeLevelCurve) || (JtXYZ.IsInLine(proPoint, prittyPipeLevelCurve) && proPoint.DistanceTo(createPoint) < JtUnitConversion.MmToFoot(10)))
                                                            {
                                                                if (createPoint.DistanceTo(firstpoint) > JtUnitConversion.MmToFoot(150) && createPoint.DistanceTo(secondpoint) > JtUnitConversion.MmToFoot(150))
                                                                {
                                                                    MEPCurve newMepcurve = null;
                                                                    MEPCurve pipeBelowNew = pipeBelow;
                                                                    MEPCurve pipeNew = pipe;
                                                                    TestClass1.NewTeeFitting(Doc, ref pipeBelowNew, pipeNew, ref newMepcurve, createPoint);
                                                                    pipes.Add(newMepcurve as Autodesk.Revit.DB.Plumbing.Pipe);
                                                                }
                                                                else
                                                                {
                                                                    // The elbow is placed only when the captured
                                                                    // connector of the nearer end, judged from the
                                                                    // outlet's point at pipe height, is still free; if
                                                                    // it is taken, the fixture goes to dea_equipments
                                                                    // and its transaction is rolled back so no trap or
                                                                    // pipe of this attempt remains.
                                                                    bool isNewFitting = true;
                                                                    if (orignPointLevel.DistanceTo(firstpoint) < orignPointLevel.DistanceTo(secondpoint))
                                                                    {
                                                                        if (connector_pipe0.IsConnected)
                                                                        { isNewFitting = false; }
                                                                    }
                                                                    else
                                                                    {
                                                                        if (connector_pipe1.IsConnected)
                                                                        { isNewFitting = false; }
                                                                    }
                                                                    if (isNewFitting)
                                                                    {
                                                                        WaterPipe.CreateElbowInstance(Doc, pipeBelow, pipe, out StringBuilder cathMessagefitting, out StringBuilder userMessagefitting);
                                                                        if (cathMessagefitting.Length > 0)
                                                                        {
                                                                            JtString.AddLine(cathMessage, cathMessagefitting);
                                                                        }
                                                                        if (userMessagefitting.Length > 0)
                                                                        {
                                                                            JtString.AddLine(userMessage, userMessagefitting);
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        dea_equipments.Add(equipment);
                                                                        transaction.RollBack();
                                                                    }
                                                                }
                                                            }
                                                            else if (JtXYZ.IsEqual(orignpoint, firstpoint, 0.001) || JtXYZ.IsEqual(orignpoint, secondpoint, 0.001))
                                                            {
                                                                // Outlet origin at a pipe end within 0.001 in all
                                                                // three axes: an elbow joins the horizontal pipe and
                                                                // the vertical pipe.
                                                                WaterPipe.CreateElbowInstance(Doc, pipeBelow, pipe, out StringBuilder cathMessagefitting, out StringBuilder userMessagefitting);
                                                                if (cathMessagefitting.Length > 0)
                                                                {
                                                                    JtString.AddLine(cathMessage, cathMessagefitting);
                                                                }
                                                                if (userMessagefitting.Length > 0)
                                                                {
                                                                    JtString.AddLine(userMessage, userMessagefitting);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Anything else: the pipe end nearer to createPoint
                                                                // is moved onto it, then an elbow joins the vertical
                                                                // pipe to the horizontal one.
                                                                XYZ originPoint = JtElement.GetCurve(pipeBelow).GetEndPoint(0);
                                                                XYZ endPoint = JtElement.GetCurve(pipeBelow).GetEndPoint(1);
                                                                XYZ changePoint = null;
                                                                if (createPoint.DistanceTo(originPoint) < createPoint.DistanceTo(endPoint))
                                                                {
                                                                    changePoint = originPoint;
                                                                }
                                                                else
                                                                {
                                                                    changePoint = endPoint;
                                                                }
                                                                WaterPipe.MovePipeCon(pipeBelow, changePoint, createPoint);
                                                                WaterPipe.CreateElbowInstance(Doc, pipe, pipeBelow, out StringBuilder cathMessagefitting, out StringBuilder userMessagefitting);
                                                                if (cathMessagefitting.Length > 0)
                                                                {
                                                                    JtString.AddLine(cathMessage, cathMessagefitting);
                                                                }
                                                                if (userMessagefitting.Length > 0)
                                                                {
                                                                    JtString.AddLine(userMessage, userMessagefitting);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    //没有交点，根据横管方向调整存水弯朝向
                                                    XYZ handOrientation = newfamily.HandOrientation;
                                                    // No crossing: the trap point and the pipe normal
                                                    // feed the choice below, which depends on
                                                    // JtXYZ.IsVertical applied to the pipe normal and
                                                    // the trap's HandOrientation.
                                                    XYZ familyPoint = JtElement.GetPoint(newfamily);
                                                    XYZ pipeNormal = JtXYZ.GetNormal(prittyPipeLevelCurve.Direction);
                                                    // In that case the trap end over the drop foot
                                                    // (matched in plan to 0.01 ft) is the near point and
                                                    // the other end the far point; when the near point
                                                    // is farther from the pipe line than the far one,
                                                    // the trap is turned 180 degrees about the point
                                                    // JtElement.GetPoint gives for it.
                                                    if (JtXYZ.IsVertical(pipeNormal, handOrientation))
                                                    {
                                                        XYZ nearPoint = null;
                                                        XYZ farPoint = null;
                                                        if (Math.Round(connectorzeroLevel.X, 2) == Math.Round(engagedPipeEndpoint.X, 2) && Math.Round(connectorzeroLevel.Y, 2) == Math.Round(engagedPipeEndpoint.Y, 2))
                                                        {
                                                            nearPoint = connectorzeroLevel;
                                                            farPoint = connectorFILevel;
                                                        }
                                                        else
                                                        {
                                                            nearPoint = connectorFILevel;
                                                            farPoint = connectorzeroLevel;
                                                        }
                                                        if (prittyPipeLevelCurve.Distance(nearPoint) > prittyPipeLevelCurve.Distance(farPoint))
                                                        {
                                                            double rotationangle = 180;
                                                            ElementTransformUtils.RotateElement(Doc, newfamily.Id, Line.CreateBound(familyPoint, new XYZ(familyPoint.X, familyPoint.Y, familyPoint.Z + 1)), JtUnitConversion.AngleToRadian(rotationangle));
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Otherwise the trap is turned 90 degrees about the
                                                        // drop's lower connector; if that brought the outlet
                                                        // closer to the pipe line than before, it is turned
                                                        // 180 more, 270 degrees in all.
                                                        XYZ beforePoint = null;
                                                        foreach (Connector connector in newfamily.MEPModel.ConnectorManager.Connectors)
                                                        {
                                                            if (!JtXYZ.IsEqual(connector.Origin, engagedPipeEndpoint, 0.001))
                                                            { beforePoint = connector.Origin; break; }
                                                        }
                                                        double rotationangle = 90;
                                                        ElementTransformUtils.RotateElement(Doc, newfamily.Id, Line.CreateBound(engagedPipeConnector.Origin, new XYZ(engagedPipeConnector.Origin.X, engagedPipeConnector.Origin.Y, engagedPipeConnector.Origin.Z + 1)), JtUnitConversion.AngleToRadian(rotationangle));
                                                        Doc.Regenerate();
                                                        XYZ afterPoint = null;
                                                        foreach (Connector connector in newfamily.MEPModel.ConnectorManager.Connectors)
                                                        {
                                                            if (!JtXYZ.IsEqual(connector.Origin, engagedPipeEndpoint, 0.001))
                                                            { afterPoint = connector.Origin; break; }
                                                        }
                                                        if (prittyPipeLevelCurve.Distance(beforePoint) > prittyPipeLevelCurve.Distance(afterPoint))
                                                        {
                                                            rotationangle = 180;
                                                            ElementTransformUtils.RotateElement(Doc, newfamily.Id, Line.CreateBound(engagedPipeConnector.Origin, new XYZ(engagedPipeConnector.Origin.X, engagedPipeConnector.Origin.Y, engagedPipeConnector.Origin.Z + 1)), JtUnitConversion.AngleToRadian(rotationangle));
                                                        }
                                                    }
                                                    // The outlet is the first trap connector not at the
                                                    // drop's lower connector.
                                                    Connector outletConnector = null;
                                                    foreach (Connector connector in newfamily.MEPModel.ConnectorManager.Connectors)
                                                    {
                                                        if (JtXYZ.IsEqual(connector.Origin, engagedPipeConnector.Origin, 0.001))
                                                        {
                                                            continue;
                                                        }
                                                        else
                                                        {
                                                            outletConnector = connector;
                                                            break;
                                                        }
                                                    }
                                                    // outletPipe runs from the trap outlet to pipe
                                                    // height; branchPipe then runs from there to the
                                                    // projection on the pipe line with the outlet
                                                    // diameter, and an elbow joins the two.
                                                    XYZ outletPoint = new XYZ(outletConnector.Origin.X, outletConnector.Origin.Y, orignPointLevel.Z);
                                                    Autodesk.Revit.DB.Plumbing.Pipe outletPipe = Autodesk.Revit.DB.Plumbing.Pipe.Create(Doc, pipeType, level.Id, outletConnector, outletPoint);
                                                    outletPipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pipeLevel);
                                                    pipes.Add(outletPipe);
                                                    XYZ projectPoint = JtXYZ.GetProject(outletPoint, prittyPipeLevelCurve);
                                                    Autodesk.Revit.DB.Plumbing.Pipe branchPipe = Autodesk.Revit.DB.Plumbing.Pipe.Create(Doc, pipeLevel, pipeType, level.Id, outletPoint, projectPoint);
                                                    branchPipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pipeLevel);
                                                    branchPipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(equiment_connector.Radius * 2);
                                                    pipes.Add(branchPipe);
                                                    WaterPipe.CreateElbowInstance(Doc, outletPipe, branchPipe, out StringBuilder cathMessagefitting, out StringBuilder userMessagefitting);
                                                    if (cathMessagefitting.Length > 0)
                                                    {
                                                        JtString.AddLine(cathMessage, cathMessagefitting);
                                                    }
                                                    if (userMessagefitting.Length > 0)
                                                    {
                                                        JtString.AddLine(userMessage, userMessagefitting);
                                                    }
                                                    // Projection on the pipe: a tee more than 150 mm
                                                    // from both ends; otherwise an elbow at the nearer
                                                    // end only when its captured connector is free, else
                                                    // the fixture is recorded and rolled back.
                                                    if (JtXYZ.IsInLine(projectPoint, prittyPipeLevelCurve))
                                                    {
                                                        if (projectPoint.DistanceTo(firstpoint) > JtUnitConversion.MmToFoot(150) && projectPoint.DistanceTo(secondpoint) > JtUnitConversion.MmToFoot(150))
                                                        {
                                                            MEPCurve newMepcurve = null;
                                                            MEPCurve pipeBelowNew = pipeBelow;
                                                            MEPCurve branchPipeNew = branchPipe;
                                                            TestClass1.NewTeeFitting(Doc, ref pipeBelowNew, branchPipeNew, ref newMepcurve, projectPoint);
                                                            pipes.Add(newMepcurve as Autodesk.Revit.DB.Plumbing.Pipe);
                                                        }
                                                        else
                                                        {
                                                            bool isNewFitting = true;
                                                            if (orignPointLevel.DistanceTo(firstpoint) < orignPointLevel.DistanceTo(secondpoint))
                                                            {
                                                                if (connector_pipe0.IsConnected)
                                                                { isNewFitting = false; }
                                                            }
                                                            else
                                                            {
                                                                if (connector_pipe1.IsConnected)
                                                                { isNewFitting = false; }
                                                            }
                                                            if (isNewFitting)
                                                            {
                                                                WaterPipe.CreateElbowInstance(Doc, branchPipe, pipeBelow, out StringBuilder cathMessagefitting2, out StringBuilder userMessagefitting2);
                                                                if (cathMessagefitting2.Length > 0)
                                                                {
                                                                    JtString.AddLine(cathMessage, cathMessagefitting2);
                                                                }
                                                                if (userMessagefitting2.Length > 0)
                                                                {
                                                                    JtString.AddLine(userMessage, userMessagefitting2);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                dea_equipments.Add(equipment);
                                                                transaction.RollBack();
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Projection off the pipe: an elbow joins branch and
                                                        // pipe when the outlet's point at pipe height is
                                                        // within 500 mm of the pipe; farther fixtures are
                                                        // recorded, rolled back and the loop moves on to the
                                                        // next fixture.
                                                        if (prittyPipeLevelCurve.Distance(orignPointLevel) < JtUnitConversion.MmToFoot(500))
                                                        {
                                                            WaterPipe.CreateElbowInstance(Doc, branchPipe, pipeBelow, out StringBuilder cathMessagefitting2, out StringBuilder userMessagefitting2);
                                                            if (cathMessagefitting2.Length > 0)
                                                            {
                                                                JtString.AddLine(cathMessage, cathMessagefitting2);
                                                            }
                                                            if (userMessagefitting2.Length > 0)
                                                            {
                                                                JtString.AddLine(userMessage, userMessagefitting2);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            dea_equipments.Add(equipment);
                                                            transaction.RollBack();
                                                            continue;
                                                        }
                                                    }
                                                }
                                                // Commit only if no branch above has rolled back
                                                // this fixture's transaction.
                                                if (transaction.GetStatus() == TransactionStatus.Started)
                                                {
                                                    transaction.Commit();
                                                }
                                            }
                                        }
                                        else if (familyName.Contains("便器"))
                                        {
                                            // Toilet-type fixtures (names with 便器) in their own
                                            // transaction; the drop is 75 mm unless the fallback
                                            // further down is taken.
                                            using (Transaction transaction = new Transaction(Doc, "Create"))
                                            {
                                                transaction.Start();
                                                // The connector is re-read inside the transaction
                                                // and its origin brought to pipe mid height for the
                                                // tests below.
                                                Connector equiment_connector1 = this.SewageConnector(equipment);//设备对应的管道接口
                                                XYZ equiment_connector1Origin = equiment_connector1.Origin;
                                                XYZ originPointLevel = equiment_connector1Origin;
                                                originPointLevel = JtXYZ.UniteZ(originPointLevel, prittyPipeLevelCurve.Evaluate(0.5, true).Z);
                                                // Outlet over the pipe segment: the drop runs
                                                // straight down to that point; a tee follows when it
                                                // is more than 150 mm from both ends, else the
                                                // nearer-end rule decides between an elbow and a
                                                // retry.
                                                if (JtXYZ.IsInLine(originPointLevel, prittyPipeLevelCurve))
                                                {
                                                    Autodesk.Revit.DB.Plumbing.Pipe engagedPipe = Autodesk.Revit.DB.Plumbing.Pipe.Create(Doc, pipeType, level.Id, equiment_connector1, originPointLevel);
                                                    engagedPipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pipeLevel);
                                                    engagedPipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common.UnitConversion.ToFoot(75d));
                                                    pipes.Add(engagedPipe);
                                                    if (originPointLevel.DistanceTo(firstpoint) > JtUnitConversion.MmToFoot(150) && originPointLevel.DistanceTo(secondpoint) > JtUnitConversion.MmToFoot(150))
                                                    {
                                                        MEPCurve newMepcurve = null;
                                                        MEPCurve pipeBelowNew = pipeBelow;
                                                        MEPCurve engagedPipeNew = engagedPipe;
                                                        TestClass1.NewTeeFitting(Doc, ref pipeBelowNew, engagedPipeNew, ref newMepcurve, originPointLevel);
                                                        pipes.Add(newMepcurve as Autodesk.Revit.DB.Plumbing.Pipe);
                                                    }
                                                    else
                                                    {
                                                        bool isNewFitting = true;
                                                        if (orignPointLevel.DistanceTo(firstpoint) < orignPointLevel.DistanceTo(secondpoint))
                                                        {
                                                            if (connector_pipe0.IsConnected)
                                                            { isNewFitting = false; }
                                                        }
                                                        else
                                                        {
                                                            if (connector_pipe1.IsConnected)
                                                            { isNewFitting = false; }
                                                        }
                                                        if (isNewFitting)
                                                        {
                                                            WaterPipe.CreateElbowInstance(Doc, pipeBelow, engagedPipe, out StringBuilder cathMessagefitting, out StringBuilder userMessagefitting);
                                                            if (cathMessagefitting.Length > 0)
                                                            {
                                                                JtString.AddLine(cathMessage, cathMessagefitting);
                                                            }
                                                            if (userMessagefitting.Length > 0)
                                                            {
                                                                JtString.AddLine(userMessage, userMessagefitting);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            dea_equipments.Add(equipment);
                                                            transaction.RollBack();
                                                        }
                                                    }
                                                }
                                                else if (JtXYZ.IsEqual(firstpoint, originPointLevel, 0.001) || JtXYZ.IsEqual(secondpoint, originPointLevel, 0.001))
                                                {
                                                    // Outlet over a pipe end: drop and elbow, no tee.
                                                    Autodesk.Revit.DB.Plumbing.Pipe engagedPipe = Autodesk.Revit.DB.Plumbing.Pipe.Create(Doc, pipeType, level.Id, equiment_connector1, originPointLevel);
                                                    engagedPipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pipeLevel);
                                                    engagedPipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common.UnitConversion.ToFoot(75d));
                                                    pipes.Add(engagedPipe);
                                                    WaterPipe.CreateElbowInstance(Doc, pipeBelow, engagedPipe, out StringBuilder cathMessagefitting, out StringBuilder userMessagefitting);
                                                    if (cathMessagefitting.Length > 0)
                                                    {
                                                        JtString.AddLine(cathMessage, cathMessagefitting);
                                                    }
                                                    if (userMessagefitting.Length > 0)
                                                    {
                                                        JtString.AddLine(userMessage, userMessagefitting);
                                                    }
                                                }
                                                else
                                                {
                                                    // Otherwise the "污水出口到墙" parameter, read as a length
                                                    // in feet, is changed when the outlet's point at
                                                    // pipe height is within 100 internal length units of
                                                    // the pipe: 200 mm becomes 400 mm, 400 mm becomes
                                                    // 200 mm and 350 mm becomes 200 mm. The tests are
                                                    // exact double equality against the converted
                                                    // values; any other value is left as is and no pipe
                                                    // is created.
                                                    double worldWaterToWall = JtElement.GetParameter(equipment, "污水出口到墙").AsDouble();
                                                    if ((prittyPipeLevelCurve as Curve).Distance(originPointLevel) < 100)
                                                    {
                                                        if (worldWaterToWall == JtUnitConversion.MmToFoot(200))//把200mm改为400mm
                                                        {
                                                            JtElement.GetParameter(equipment, "污水出口到墙").Set(JtUnitConversion.MmToFoot(400));
                                                        }
                                                        else if (worldWaterToWall == JtUnitConversion.MmToFoot(400))//400mm改为200mm
                                                        {
                                                            JtElement.GetParameter(equipment, "污水出口到墙").Set(JtUnitConversion.MmToFoot(200));
                                                        }
                                                        else if (worldWaterToWall == JtUnitConversion.MmToFoot(350))//有些设备使用350
                                                        {
                                                            JtElement.GetParameter(equipment, "污水出口到墙").Set(JtUnitConversion.MmToFoot(200));
                                                        }
                                                        // The parameter change can move the outlet, so the
                                                        // connector and its point at pipe height are read
                                                        // again.
                                                        equiment_connector1 = this.SewageConnector(equipment);
                                                        equiment_connector1Origin = equiment_connector1.Origin;
                                                        originPointLevel = equiment_connector1Origin;
                                                        originPointLevel = JtXYZ.UniteZ(originPointLevel, prittyPipeLevelCurve.Evaluate(0.5, true).Z);

                                                        // Here the drop is 120 mm deep and 100 mm in
                                                        // diameter, followed by a horizontal 100 mm pipe
                                                        // from its foot to the foot of the perpendicular on
                                                        // the pipe line, joined by an elbow.
                                                        XYZ engagedPipeEndpoint = new XYZ(equiment_connector1Origin.X, equiment_connector1Origin.Y, equiment_connector1Origin.Z - JtUnitConversion.MmToFoot(120));//排出管向下120mm
                                                        Autodesk.Revit.DB.Plumbing.Pipe engagedPipe = Autodesk.Revit.DB.Plumbing.Pipe.Create(Doc, pipeType, level.Id, equiment_connector1, engagedPipeEndpoint);
                                                        engagedPipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pipeLevel);
                                                        engagedPipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common.UnitConversion.ToFoot(100d));
                                                        pipes.Add(engagedPipe);

                                                        XYZ interSectionPoint = JtXYZ.GetProject(engagedPipeEndpoint, prittyPipeLevelCurve);//计算垂足
                                                        Autodesk.Revit.DB.Plumbing.Pipe pipePortion = Autodesk.Revit.DB.Plumbing.Pipe.Create(Doc, pipeLevel, pipeType, level.Id, engagedPipeEndpoint, interSectionPoint);
                                                        pipePortion.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pipeLevel); pipePortion.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common.UnitConversion.ToFoot(100d));
                                                        pipes.Add(pipePortion);
                                                        WaterPipe.CreateElbowInstance(Doc, engagedPipe, pipePortion, out StringBuilder cathMessagefitting, out StringBuilder userMessagefitting);
                                                        if (cathMessagefitting.Length > 0)
                                                        {
                                                            JtString.AddLine(cathMessage, cathMessagefitting);
                                                        }
                                                        if (userMessagefitting.Length > 0)
                                                        {
                                                            JtString.AddLine(userMessage, userMessagefitting);
                                                        }
                                                        // If that foot lies on the pipe, the tee or
                                                        // nearer-end elbow rule applies; if it is within 0.1
                                                        // ft (about 30 mm) of an end, an elbow is used; in
                                                        // any other position the new pieces stay unjoined to
                                                        // the pipe.
                                                        if (JtXYZ.IsInLine(interSectionPoint, prittyPipeLevelCurve))
                                                        {
                                                            //插入管接入到横管

                                                            if (interSectionPoint.DistanceTo(firstpoint) > JtUnitConversion.MmToFoot(150) && interSectionPoint.DistanceTo(secondpoint) > JtUnitConversion.MmToFoot(150))
                                                            {
                                                                MEPCurve newMepcurve = null;
                                                                MEPCurve pipeBelowNew = pipeBelow;
                                                                MEPCurve pipePortionNew = pipePortion;
                                                                TestClass1.NewTeeFitting(Doc, ref pipeBelowNew, pipePortionNew, ref newMepcurve, interSectionPoint);
                                                                pipes.Add(newMepcurve as Autodesk.Revit.DB.Plumbing.Pipe);
                                                            }
                                                            else
                                                            {
                                                                bool isNewFitting = true;
                                                                if (orignPointLevel.DistanceTo(firstpoint) < orignPointLevel.DistanceTo(secondpoint))
                                                                {
                                                                    if (connector_pipe0.IsConnected)
                                                                    { isNewFitting = false; }
                                                                }
                                                                else
                                                                {
                                                                    if (connector_pipe1.IsConnected)
                                                                    { isNewFitting = false; }
                                                                }
                                                                if (isNewFitting)
                                                                {
                                                                    WaterPipe.CreateElbowInstance(Doc, pipeBelow, pipePortion, out StringBuilder cathMessagefitting2, out StringBuilder userMessagefitting2);
                                                                    if (cathMessagefitting2.Length > 0)
                                                                    {
                                                                        JtString.AddLine(cathMessage, cathMessagefitting2);
                                                                    }
                                                                    if (userMessagefitting2.Length > 0)
                                                                    {
                                                                        JtString.AddLine(userMessage, userMessagefitting2);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    dea_equipments.Add(equipment);
                                                                    transaction.RollBack();
                                                                }
                                                            }
                                                        }
                                                        else if (JtXYZ.IsEqual(firstpoint, interSectionPoint, 0.1) || JtXYZ.IsEqual(secondpoint, interSectionPoint, 0.1))
                                                        {
                                                            WaterPipe.CreateElbowInstance(Doc, pipeBelow, pipePortion, out StringBuilder cathMessagefitting2, out StringBuilder userMessagefitting2);
                                                            if (cathMessagefitting2.Length > 0)
                                                            {
                                                                JtString.AddLine(cathMessage, cathMessagefitting2);
                                                            }
                                                            if (userMessagefitting2.Length > 0)
                                                            {
                                                                JtString.AddLine(userMessage, userMessagefitting2);
                                                            }
                                                        }
                                                    }
                                                }
                                                // Commit unless this toilet's transaction was rolled
                                                // back.
                                                if (transaction.GetStatus() == TransactionStatus.Started)
                                                {
                                                    transaction.Commit();
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // All remaining fixture types: a vertical pipe from
                                            // the outlet to pipe height and a horizontal pipe to
                                            // the projection on the pipe line, joined by an elbow.
                                            using (Transaction transaction = new Transaction(Doc, "Create"))
                                            {
                                                transaction.Start();
                                                Connector equiment_connector1 = this.SewageConnector(equipment);//设备对应的管道接口
                                                XYZ equiment_connector1Origin = equiment_connector1.Origin;
                                                XYZ originPointLevel = equiment_connector1Origin;
                                                originPointLevel = JtXYZ.UniteZ(originPointLevel, prittyPipeLevelCurve.Evaluate(0.5, true).Z);
                                                //判断是否在管道上
                                                XYZ projectPoint = JtXYZ.GetProject(originPointLevel, prittyPipeLevelCurve);
                                                // With the projection on the pipe and more than 150
                                                // mm from both ends, the horizontal piece is teed
                                                // into the pipe; the tee point passed is
                                                // originPointLevel.
                                                if (JtXYZ.IsInLine(projectPoint, prittyPipeLevelCurve) && (projectPoint.DistanceTo(firstpoint) > JtUnitConversion.MmToFoot(150) && projectPoint.DistanceTo(secondpoint) > JtUnitConversion.MmToFoot(150)))
                                                {
                                                    Autodesk.Revit.DB.Plumbing.Pipe engagedPipe1 = Autodesk.Revit.DB.Plumbing.Pipe.Create(Doc, pipeType, level.Id, equiment_connector1, originPointLevel);
                                                    engagedPipe1.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pipeLevel);
                                                    pipes.Add(engagedPipe1);
                                                    Autodesk.Revit.DB.Plumbing.Pipe engagedPipe = Autodesk.Revit.DB.Plumbing.Pipe.Create(Doc, pipeLevel, pipeType, level.Id, originPointLevel, projectPoint);
                                                    engagedPipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pipeLevel);
                                                    pipes.Add(engagedPipe);
                                                    WaterPipe.CreateElbowInstance(Doc, engagedPipe1, engagedPipe, out StringBuilder cathMessagefitting, out StringBuilder userMessagefitting);
                                                    if (cathMessagefitting.Length > 0)
                                                    {
                                                        JtString.AddLine(cathMessage, cathMessagefitting);
                                                    }
                                                    if (userMessagefitting.Length > 0)
                                                    {
                                                        JtString.AddLine(userMessage, userMessagefitting);
                                                    }
                                                    MEPCurve newMepcurve1 = null;
                                                    MEPCurve pipeBelowNew1 = pipeBelow;
                                                    MEPCurve engagedPipeNew1 = engagedPipe;
                                                    TestClass1.NewTeeFitting(Doc, ref pipeBelowNew1, engagedPipeNew1, ref newMepcurve1, originPointLevel);
                                                    pipes.Add(newMepcurve1 as Autodesk.Revit.DB.Plumbing.Pipe);
                                                }
                                                else
                                                {
                                                    // Otherwise the route is built only when at least
                                                    // one end of the pipe is free, with a second elbow
                                                    // joining the horizontal piece to the pipe; with
                                                    // both ends connected the fixture is recorded and
                                                    // rolled back.
                                                    var connectors1 = pipeBelow.ConnectorManager.Connectors.Cast<Connector>().ToList();
                                                    Connector conn1 = connectors1.First();
                                                    Connector conn2 = connectors1.Last();
                                                    if (!conn1.IsConnected || !conn2.IsConnected)
                                                    {//两端至少存在一个未连接的管段
                                                        Autodesk.Revit.DB.Plumbing.Pipe engagedPipe1 = Autodesk.Revit.DB.Plumbing.Pipe.Create(Doc, pipeType, level.Id, equiment_connector1, originPointLevel);
                                                        engagedPipe1.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pipeLevel);
                                                        pipes.Add(engagedPipe1);
                                                        Autodesk.Revit.DB.Plumbing.Pipe engagedPipe = Autodesk.Revit.DB.Plumbing.Pipe.Create(Doc, pipeLevel, pipeType, level.Id, originPointLevel, projectPoint);
                                                        engagedPipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pipeLevel);
                                                        pipes.Add(engagedPipe);

                                                        WaterPipe.CreateElbowInstance(Doc, engagedPipe1, engagedPipe, out StringBuilder cathMessagefitting1, out StringBuilder userMessagefitting1);
                                                        if (cathMessagefitting1.Length > 0)
                                                        {
                                                            JtString.AddLine(cathMessage, cathMessagefitting1);
                                                        }
                                                        if (userMessagefitting1.Length > 0)
                                                        {
                                                            JtString.AddLine(userMessage, userMessagefitting1);
                                                        }
                                                        WaterPipe.CreateElbowInstance(Doc, engagedPipe, pipeBelow, out StringBuilder cathMessagefitting2, out StringBuilder userMessagefitting2);
                                                        if (cathMessagefitting2.Length > 0)
                                                        {
                                                            JtString.AddLine(cathMessage, cathMessagefitting2);
                                                        }
                                                        if (userMessagefitting2.Length > 0)
                                                        {
                                                            JtString.AddLine(userMessage, userMessagefitting2);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        dea_equipments.Add(equipment);
                                                        transaction.RollBack();
                                                    }
                                                }
                                                if (transaction.GetStatus() == TransactionStatus.Started)
                                                {
                                                    transaction.Commit();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // The message asks to check for horizontal sewer pipes in the room
                                // and carries the room's id.
                                JtString.AddLine(cathMessage, "没有找到该房间内的污水管道横管，请检查" + room.Id.ToString());
                            }
                        }
                        else
                        {
                            // Balconies without fixtures are not reported.
                            if (!JtRoom.IsBalcony(room))
                            {
                                JtString.AddLine(cathMessage, "没有找到给房间内的有水设备，请检查" + room.Id.ToString());
                            }
                        }
                        //重新连接之前连接失败的设备，并连接清扫口
                        using (Transaction transaction = new Transaction(Doc, "连接"))
                        {
                            transaction.Start();
                            if (pipes != null && pipes.Count > 0)
                            {
                                //获取房间内的管道类型
                                ElementId pipeType = WaterPipe.GetMEPCurveType(pipes.First(), Doc).Id;//管道类型
                                // Pipe type and system type are read again from the first entry of
                                // pipes, as in the main pass.
                                ElementId pipeLevel = WaterPipe.GetMepSystemType(pipes.First(), Doc).Id;//管道系统类型
                                if (dea_equipments != null && dea_equipments.Count > 0)
                                {
                                    foreach (FamilyInstance equipment in dea_equipments)
                                    {
                                        string familyName = JtElement.GetParameter(equipment, "族").AsValueString();
                                        Connector equiment_connector = this.SewageConnector(equipment);//设备对应的管道接口
                                        XYZ orignpoint = equiment_connector.Origin;
                                        // z is the height of the point JtCurve.GetEvaluate returns
                                        // for the first pipe in the list; every retried fixture is
                                        // routed at that height.
                                        double z = JtCurve.GetEvaluate(JtElement.GetCurve(pipes.First())).Z;
                                        XYZ orignPointLevel = orignpoint;
                                        orignPointLevel = JtXYZ.UniteZ(orignPointLevel, z);
                                        //面器、水槽或地漏需先接出存水弯
                                        if (familyName.Contains("水槽") || familyName.Contains("面器") || familyName.Contains("地漏"))
                                        {
                                            // Sinks, 面器 fixtures and floor drains first get a 100
                                            // mm drop and a trap on the level returned by
                                            // JtLevel.GetBottomLevel; the trap's free end then
                                            // replaces the fixture connector as the start of the
                                            // route.
                                            XYZ createPoint = new XYZ(orignpoint.X, orignpoint.Y, orignpoint.Z - JtUnitConversion.MmToFoot(100));
                                            Autodesk.Revit.DB.Plumbing.Pipe newPipe = Autodesk.Revit.DB.Plumbing.Pipe.Create(Doc, pipeType, level.Id, equiment_connector, createPoint);
                                            newPipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pipeLevel);
                                            newPipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(equiment_connector.Radius * 2);
                                            Connector newPipeOldConnector = null;
                                            Connector newPipeNewConnector = null;
                                            // Both connectors end up as the drop's lower end in
                                            // either enumeration order: the upper end equals
                                            // orignpoint and is skipped, the lower end equals
                                            // createPoint, is stored in both and ends the loop.
                                            foreach (Connector connector in newPipe.ConnectorManager.Connectors)//找到新建管道的连接点
                                            {
                                                if (JtXYZ.IsEqual(createPoint, connector.Origin, 0.001))
                                                {
                                                    newPipeNewConnector = connector;
                                                }
                                                if (!JtXYZ.IsEqual(connector.Origin, orignpoint, 0.001))
                                                {
                                                    newPipeOldConnector = connector;
                                                    break;
                                                }
                                            }
                                            FamilyInstance newInstance = WaterFamilyInstance.CreateInstance(Doc, newPipeOldConnector.Origin, familySymbol, JtLevel.GetBottomLevel(level, Doc), -1);//新建存水弯
                                            (JtElement.GetParameter(newInstance, "公称直径")).Set(equiment_connector.Radius * 2);
                                            Doc.Regenerate();
                                            Connector newInstanceConnector = null;
                                            Connector newInstanceOldConnector = null;
                                            // The trap connector at the drop foot is joined to the
                                            // drop right away; the other becomes the start of the
                                            // route.
                                            foreach (Connector connector in newInstance.MEPModel.ConnectorManager.Connectors)
                                            {
                                                if (!JtXYZ.IsEqual(connector.Origin, newPipeOldConnector.Origin, 0.001))
                                                {
                                                    newInstanceConnector = connector;
                                                }
                                                else
                                                {
                                                    newInstanceOldConnector = connector;
                                                    newPipeNewConnector.ConnectTo(connector);
                                                }
                                            }
                                            // When both ends are known, the route starts from the
                                            // trap's far connector, either after a join if neither
                                            // side was connected yet or after rescanning the trap
                                            // for the connector away from the drop foot, and the
                                            // drop is added to pipes. Without a trap connector at
                                            // the drop foot the drop is deleted and the fixture
                                            // connector stays the start.
                                            if (newInstanceOldConnector != null && newPipeOldConnector != null)
                                            {
                                                if (!newInstanceOldConnector.IsConnected && !newPipeOldConnector.IsConnected)//双方都未连接
                                                {
                                                    newInstanceOldConnector.ConnectTo(newPipeOldConnector);
                                                    equiment_connector = newInstanceConnector;
                                                    orignpoint = equiment_connector.Origin;
                                                    orignPointLevel = orignpoint;
                                                    orignPointLevel = JtXYZ.UniteZ(orignPointLevel, z);
                                                }
                                                else
                                                {
                                                    foreach (Connector connector in newInstance.MEPModel.ConnectorManager.Connectors)
                                                    {
                                                        if (!JtXYZ.IsEqual(connector.Origin, newPipeOldConnector.Origin, 0.001))
                                                        {
                                                            equiment_connector = connector;
                                                            orignpoint = equiment_connector.Origin;
                                                            orignPointLevel = orignpoint;
                                                            orignPointLevel = JtXYZ.UniteZ(orignPointLevel, z);
                                                        }
                                                    }
                                                }
                                                pipes.Add(newPipe);
                                            }
                                            else
                                            {
                                                Doc.Delete(newPipe.Id);
                                                Doc.Regenerate();
                                            }
                                        }
                                        // Candidates are valid horizontal pipes longer than 200
                                        // mm; the first whose segment contains the projection of
                                        // the route start decides.
                                        List<Autodesk.Revit.DB.Plumbing.Pipe> interPipes = new List<Autodesk.Revit.DB.Plumbing.Pipe>();//存储符合条件的最近横管
                                        bool isadd = false;
                                        for (int i = 0; i < pipes.Count; i++)
                                        {
                                            if (WaterPipe.IsValid(pipes[i], Doc) && MepCurveCheck.IsHorizontal_Kz(pipes[i]))//只考虑有效的横管
                                            {
                                                Line pipeLocationLine = JtCurve.GetLine(JtElement.GetCurve(pipes[i]));//获取管道曲线
                                                XYZ firstpoint = (pipeLocationLine as Curve).GetEndPoint(0);
                                                XYZ secondpoint = (pipeLocationLine as Curve).GetEndPoint(1);
                                                if ((pipeLocationLine as Curve).Length > JtUnitConversion.MmToFoot(200))
                                                {
                                                    interPipes.Add(pipes[i]);
                                                    XYZ mainCurveinspect = JtXYZ.GetProject(orignPointLevel, pipeLocationLine);
                                                    // Projections that fall off a pipe send the search
                                                    // on to the next candidate.
                                                    if (JtXYZ.IsInLine(mainCurveinspect, pipeLocationLine))
                                                    {
                                                        // Projection more than 160 mm from both ends: drop,
                                                        // branch and tee are built on this pipe. The loop
                                                        // then stops.
                                                        if (mainCurveinspect.DistanceTo(firstpoint) > JtUnitConversion.MmToFoot(160) && mainCurveinspect.DistanceTo(secondpoint) > JtUnitConversion.MmToFoot(160))//投影点在起点和终点160mm范围外
                                                        {
                                                            // Route on that pipe: vertical pipe from the
                                                            // connector to height z, horizontal pipe to the
                                                            // projection, an elbow between them, then a tee into
                                                            // the horizontal pipe whose extra curve is added to
                                                            // pipes.
                                                            isadd = true;
                                                            //设备接口到横管高度的竖管
                                                            Autodesk.Revit.DB.Plumbing.Pipe newPipe = Autodesk.Revit.DB.Plumbing.Pipe.Create(Doc, pipeType, level.Id, equiment_connector, orignPointLevel);
                                                            newPipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pipeLevel);
                                                            newPipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(equiment_connector.Radius * 2);
                                                            pipes.Add(newPipe);
                                                            //接到横管投影点的支管
                                                            Autodesk.Revit.DB.Plumbing.Pipe newpipe = Autodesk.Revit.DB.Plumbing.Pipe.Create(Doc, pipeLevel, pipeType, level.Id, orignPointLevel, mainCurveinspect);
                                                            newpipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pipeLevel);
                                                            newpipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(equiment_connector.Radius * 2);
                                                            pipes.Add(newpipe);
                                                            WaterPipe.CreateElbowInstance(Doc, newPipe, newpipe, out StringBuilder cathMessagefitting, out StringBuilder userMessagefitting);
                                                            if (cathMessagefitting.Length > 0)
                                                            {
                                                                JtString.AddLine(cathMessage, cathMessagefitting);
                                                            }
                                                            if (userMessagefitting.Length > 0)
                                                            {
                                                                JtString.AddLine(userMessage, userMessagefitting);
                                                            }
                                                            //将支管接入横管
                                                            MEPCurve pipecurveold = null;
                                                            MEPCurve inPipe = pipes[i];
                                                            MEPCurve outpipeName = newpipe;
                                                            TestClass1.NewTeeFitting(Doc, ref inPipe, outpipeName, ref pipecurveold, mainCurveinspect);
                                                            pipes.Add(pipecurveold as Autodesk.Revit.DB.Plumbing.Pipe);
                                                            break;
                                                        }
                                                        //当投影点在起点和终点160mm范围内
                                                        else
                                                        {
                                                            // A projection within 160 mm of an end stops the
                                                            // search with isadd still false, so the fallback
                                                            // route below is built.
                                                            interPipes.Clear();
                                                            interPipes.Add(pipes[i]);
                                                            break;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        continue;
                                                    }

                                                }
                                            }
                                        }
                                        //没有找到可以直接接入的横管
                                        if (!isadd)
                                        {
                                            // Fallback: the nearest pipe is looked up again and
                                            // its ends ordered so mainfirstpoint is the end
                                            // farther from the route start and the line runs
                                            // toward the nearer end.
                                            Autodesk.Revit.DB.Plumbing.Pipe gndPipe = this.TheNearestPipe(equiment_connector, pipes, out StringBuilder catchMessage, out StringBuilder userMessageNearest);
                                            Line mainPipeLocationLine = JtCurve.GetLine(JtElement.GetCurve(gndPipe));//获取管道曲线
                                            XYZ mainfirstpoint = (mainPipeLocationLine as Curve).GetEndPoint(0);
                                            XYZ mainsecondpoint = (mainPipeLocationLine as Curve).GetEndPoint(1);
                                            if (orignPointLevel.DistanceTo(mainfirstpoint) < orignPointLevel.DistanceTo(mainsecondpoint))
                                            {
                                                mainPipeLocationLine = Line.CreateBound(mainsecondpoint, mainfirstpoint);
                                                XYZ fintPoint = null;
                                                fintPoint = mainfirstpoint;
                                                mainfirstpoint = mainsecondpoint;
                                                mainsecondpoint = fintPoint;
                                            }
                                            XYZ mainlineDir = mainPipeLocationLine.Direction;
                                            // mainlineClose lies 160 mm from that far end along
                                            // the pipe and is where the branch joins. Example: on
                                            // a 2 m pipe it sits 1.84 m from the end nearer the
                                            // fixture.
                                            XYZ mainlineClose = mainfirstpoint + JtUnitConversion.MmToFoot(160) * mainlineDir;
                                            // A direction from JtXYZ.GetVertical, the first of its
                                            // results, defines a long line through mainlineClose
                                            // (2000 units out, then passed through JtLine.Extend);
                                            // projecting the route start onto it shows on which
                                            // side of the pipe the fixture lies.
                                            XYZ refVerticalDir = JtXYZ.GetVertical(mainPipeLocationLine.Direction).First();
                                            XYZ end = mainlineClose + 2000 * refVerticalDir;
                                            Line verticalLineLine1 = Line.CreateBound(mainlineClose, end);
                                            Line verticalLineLine = JtLine.Extend(verticalLineLine1, 10, 0);
                                            // newpipe1 drops from the route start to height z.
                                            Autodesk.Revit.DB.Plumbing.Pipe newpipe1 = Autodesk.Revit.DB.Plumbing.Pipe.Create(Doc, pipeType, level.Id, equiment_connector, orignPointLevel);
                                            newpipe1.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pipeLevel);
                                            newpipe1.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(equiment_connector.Radius * 2);
                                            pipes.Add(newpipe1);
                                            XYZ mainPipeProjectPoint = JtXYZ.GetProject(orignPointLevel, verticalLineLine);
                                            XYZ mainlineClose1 = Line.CreateBound(mainlineClose, mainPipeProjectPoint).Direction;
                                            // end1 lies 300 mm from mainlineClose toward the
                                            // fixture's side; newpipe2 runs from the foot of the
                                            // drop to end1 and newpipe3 from end1 to
                                            // mainlineClose, each pair joined by an elbow.
                                            XYZ end1 = mainlineClose + JtUnitConversion.MmToFoot(300) * mainlineClose1;
                                            Autodesk.Revit.DB.Plumbing.Pipe newpipe2 = Autodesk.Revit.DB.Plumbing.Pipe.Create(Doc, pipeLevel, pipeType, level.Id, orignPointLevel, end1);
                                            newpipe2.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pipeLevel);
                                            newpipe2.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(equiment_connector.Radius * 2);
                                            pipes.Add(newpipe2);
                                            WaterPipe.CreateElbowInstance(Doc, newpipe1, newpipe2, out StringBuilder cathMessagefitting1, out StringBuilder userMessagefitting1);
                                            if (cathMessagefitting1.Length > 0)
                                            {
                                                JtString.AddLine(cathMessage, cathMessagefitting1);
                                            }
                                            if (userMessagefitting1.Length > 0)
                                            {
                                                JtString.AddLine(userMessage, userMessagefitting1);
                                            }
                                            Autodesk.Revit.DB.Plumbing.Pipe newpipe3 = Autodesk.Revit.DB.Plumbing.Pipe.Create(Doc, pipeLevel, pipeType, level.Id, end1, mainlineClose);
                                            newpipe3.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pipeLevel);
                                            newpipe3.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(equiment_connector.Radius * 2);
                                            pipes.Add(newpipe3);
                                            FamilyInstance elbowInstance = WaterPipe.CreateElbowInstance(Doc, newpipe2, newpipe3, out StringBuilder cathMessagefitting2, out StringBuilder userMessagefitting2);
                                            if (cathMessagefitting2.Length > 0)
                                            {
                                                JtString.AddLine(cathMessage, cathMessagefitting2);
                                            }
                                            if (userMessagefitting2.Length > 0)
                                            {
                                                JtString.AddLine(userMessage, userMessagefitting2);
                                            }
                                            // If the second elbow fails, newpipe3 is deleted,
                                            // newpipe2 is stretched from end1 to mainlineClose and
                                            // a tee is tried with NewTeeFittingAuto, then with
                                            // MEPCurveLinkUtils.NewTeeFitting while the branch
                                            // still has a free connector. A fully connected branch
                                            // ends this fixture; otherwise the pipe is split at
                                            // mainlineClose and ConnectTwoDuctsWithElbow builds a
                                            // tee between its halves and the branch.
                                            if (elbowInstance == null || elbowInstance.Id == ElementId.InvalidElementId)
                                            {
                                                //弯头创建失败，延长支管直接接入横管
                                                Doc.Delete(newpipe3.Id);
                                                WaterPipe.MovePipeCon(newpipe2, end1, mainlineClose);
                                                newpipe3 = newpipe2;
                                                MEPCurve newMepcurve = null;
                                                MEPCurve mainCurve = gndPipe;
                                                MEPCurve branchCurve = newpipe3;
                                                MEPCurveLinkUtils.NewTeeFittingAuto(Doc, ref mainCurve, ref branchCurve, ref newMepcurve, ref factorAdjustment);
                                                if (!branchCurve.ConnectorManager.Connectors.Cast<Connector>().All(con => con.IsConnected))
                                                {
                                                    MEPCurveLinkUtils.NewTeeFitting(Doc, ref mainCurve, branchCurve, ref newMepcurve);
                                                }
                                                pipes.Add(newMepcurve as Autodesk.Revit.DB.Plumbing.Pipe);
                                                if (branchCurve.ConnectorManager.Connectors.Cast<Connector>().All(con => con.IsConnected))
                                                {
                                                    continue;
                                                }
                                                // PlumbingUtils.BreakCurve splits the pipe at the
                                                // point and returns the id of the new piece.
                                                ElementId breakId = PlumbingUtils.BreakCurve(Doc, gndPipe.Id, mainlineClose);
                                                MEPCurve breakCurve = Doc.GetElement(breakId) as MEPCurve;
                                                ConnectTwoDuctsWithElbow(Doc, gndPipe, breakCurve, branchCurve);
                                            }
                                            else
                                            {
                                                // With both elbows in place, the last piece is teed
                                                // into the pipe at mainlineClose.
                                                MEPCurve newMepcurve = null;
                                                MEPCurve mainCurve = gndPipe;
                                                MEPCurve branchCurve = newpipe3;
                                                TestClass1.NewTeeFitting(Doc, ref mainCurve, branchCurve, ref newMepcurve, mainlineClose);
                                                pipes.Add(newMepcurve as Autodesk.Revit.DB.Plumbing.Pipe);
                                            }
                                        }
                                    }
                                }
                                // Cleanout pass: every cleanout with at least one unconnected
                                // connector, including one joined in the first pass that still has
                                // a free connector, gets a 100 mm drop, a trap and a route to its
                                // nearest pipe.
                                foreach (FamilyInstance equipment in equipments)
                                {
                                    string familyName = JtElement.GetParameter(equipment, "族").AsValueString();
                                    if (familyName.Contains("清扫口"))
                                    {
                                        bool isEivIdConnector = true;
                                        Connector time = null;
                                        // time ends up as the last unconnected connector
                                        // enumerated.
                                        foreach (Connector connector in equipment.MEPModel.ConnectorManager.Connectors)
                                        {
                                            if (!connector.IsConnected)
                                            {
                                                time = connector;
                                                isEivIdConnector = false;
                                            }
                                        }
                                        if (!isEivIdConnector)
                                        {
                                            Autodesk.Revit.DB.Plumbing.Pipe pipeBelow = this.TheNearestPipe(time, pipes, out StringBuilder catchMessage, out StringBuilder userMessageNearest);
                                            XYZ createPoin = new XYZ(time.Origin.X, time.Origin.Y, time.Origin.Z - JtUnitConversion.MmToFoot(100));
                                            // The drop starts at the free connector and ends 100
                                            // mm below it; connector5 is its end at that point.
                                            Autodesk.Revit.DB.Plumbing.Pipe engagedPipe1 = Autodesk.Revit.DB.Plumbing.Pipe.Create(Doc, pipeType, level.Id, time, createPoin);
                                            engagedPipe1.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pipeLevel);
                                            engagedPipe1.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(time.Radius * 2);
                                            Connector connector5 = null;
                                            foreach (Connector connector in engagedPipe1.ConnectorManager.Connectors)
                                            {
                                                if (JtXYZ.IsEqual(createPoin, connector.Origin, 0.001))
                                                {
                                                    connector5 = connector;
                                                }
                                            }
                                            // The trap goes at the drop foot on the level from
                                            // JtLevel.GetBottomLevel, sized to the connector
                                            // diameter; connector6 is its end at the drop foot and
                                            // connector7 the other end.
                                            FamilyInstance newInstance = WaterFamilyInstance.CreateInstance(Doc, connector5.Origin, familySymbol, JtLevel.GetBottomLevel(level, Doc), -1);//新建存水弯
                                            (JtElement.GetParameter(newInstance, "公称直径")).Set(time.Radius * 2);
                                            Connector connector6 = null;
                                            Connector connector7 = null;
                                            foreach (Connector connector in newInstance.MEPModel.ConnectorManager.Connectors)
                                            {
                                                if (JtXYZ.IsEqual(connector.Origin, connector5.Origin, 0.001))
                                                {
                                                    connector6 = connector;
                                                }
                                                else
                                                {
                                                    connector7 = connector;
                                                }
                                            }
                                            Connector connector8 = null;
                                            // connector8 is found the same way as connector5 and
                                            // is the drop connector joined to connector6 when both
                                            // are present.
                                            foreach (Connector connector in engagedPipe1.ConnectorManager.Connectors)
                                            {
                                                if (JtXYZ.IsEqual(connector.Origin, connector5.Origin, 0.001))
                                                {
                                                    connector8 = connector;
                                                    break;
                                                }
                                            }
                                            if (connector6 != null && connector6.Origin != null && connector8 != null && connector8.Origin != null)
                                            {
                                                connector6.ConnectTo(connector8);
                                            }
                                            // orgnClean is the height of the point
                                            // JtCurve.GetEvaluate gives for the nearest pipe; the
                                            // route from connector7 drops to that height.
                                            double orgnClean = JtCurve.GetEvaluate(JtElement.GetCurve(pipeBelow)).Z;//获取管子的Z
                                            XYZ connectPort = new XYZ(connector7.Origin.X, connector7.Origin.Y, orgnClean);
                                            Autodesk.Revit.DB.Plumbing.Pipe engagedPipe = Autodesk.Revit.DB.Plumbing.Pipe.Create(Doc, pipeType, level.Id, connector7, connectPort);
                                            engagedPipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pipeLevel);
                                            engagedPipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(time.Radius * 2);
                                            XYZ pipeDirection = JtCurve.GetLine(JtElement.GetCurve(pipeBelow)).Direction;
                                            // From the foot of that drop a 300 mm offset runs
                                            // along the pipe's direction, then a branch goes to
                                            // the offset point's projection on the pipe line, with
                                            // elbows between the pieces and a tee into the pipe at
                                            // the projection. Example: for a pipe running along
                                            // +X, the offset goes 300 mm in +X before the branch
                                            // turns toward the pipe.
                                            XYZ offsetPoint = connectPort + JtUnitConversion.MmToFoot(300) * pipeDirection;
                                            Autodesk.Revit.DB.Plumbing.Pipe offsetPipe = Autodesk.Revit.DB.Plumbing.Pipe.Create(Doc, pipeLevel, pipeType, level.Id, connectPort, offsetPoint);
                                            offsetPipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pipeLevel);
                                            offsetPipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(time.Radius * 2);
                                            WaterPipe.CreateElbowInstance(Doc, engagedPipe, offsetPipe, out StringBuilder cathMessage1, out StringBuilder userMessage1);
                                            if (cathMessage1.Length > 0)
                                            {
                                                JtString.AddLine(cathMessage, cathMessage1);
                                            }
                                            if (userMessage1.Length > 0)
                                            {
                                                JtString.AddLine(userMessage, userMessage1);
                                            }
                                            XYZ projectPoint = JtXYZ.GetProject(offsetPoint, JtCurve.GetLine(JtElement.GetCurve(pipeBelow)));
                                            Autodesk.Revit.DB.Plumbing.Pipe newpipe = Autodesk.Revit.DB.Plumbing.Pipe.Create(Doc, pipeLevel, pipeType, level.Id, offsetPoint, projectPoint);
                                            newpipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pipeLevel);
                                            newpipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(time.Radius * 2);
                                            WaterPipe.CreateElbowInstance(Doc, offsetPipe, newpipe, out StringBuilder cathMessage2, out StringBuilder userMessage2);
                                            if (cathMessage2.Length > 0)
                                            {
                                                JtString.AddLine(cathMessage, cathMessage2);
                                            }
                                            if (userMessage2.Length > 0)
                                            {
                                                JtString.AddLine(userMessage, userMessage2);
                                            }
                                            MEPCurve pipeNew = pipeBelow;
                                            MEPCurve newPipe2 = newpipe;
                                            MEPCurve newPipe = null;
                                            TestClass1.NewTeeFitting(Doc, ref pipeNew, newPipe2, ref newPipe, projectPoint);
                                            pipes.Add(newPipe as Autodesk.Revit.DB.Plumbing.Pipe);
                                        }
                                    }
                                }
                            }
                            // One commit covers the retries and cleanout routes of this room.
                            transaction.Commit();
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
                // Assimilate merges every committed transaction of the run into one undo entry.
                transactionGroup.Assimilate();
            }
        }
        /// <summary>
        /// 在三根管道之间创建三通
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="duct1"></param>
        /// <param name="duct2"></param>
        /// <param name="duct3"></param>
        public static void ConnectTwoDuctsWithElbow(Autodesk.Revit.DB.Document doc, MEPCurve duct1, MEPCurve duct2, MEPCurve duct3)
        {
            // Builds a tee where duct1 and duct2 meet and duct3 joins. Every pairing of a duct1
            // connector with a duct2 connector is checked and the closest pair kept, ties keeping
            // the first pair found.
            double minDistance = double.MaxValue;
            Connector connector1 = null;
            Connector connector2 = null;
            Connector connector3 = null;
            foreach (Connector con1 in duct1.ConnectorManager.Connectors)
            {
                foreach (Connector con2 in duct2.ConnectorManager.Connectors)
                {
                    double distance = con1.Origin.DistanceTo(con2.Origin);
                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        connector1 = con1;
                        connector2 = con2;
                    }
                }
            }
            // Then the duct3 connector nearest connector1 is chosen. Example: after a pipe is
            // split at a point, both halves have connectors at that point at distance 0, and the
            // branch end stretched to the same point is picked.
            minDistance = double.MaxValue;
            foreach (Connector con3 in duct3.ConnectorManager.Connectors)
            {
                double distance = con3.Origin.DistanceTo(connector1.Origin);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    connector3 = con3;
                }
            }
            // The tee is requested only when all three connectors were found.
            if (connector1 != null && connector2 != null && connector3 != null)
            {
                doc.Create.NewTeeFitting(connector1, connector2, connector3);
            }
        }
        /// <summary>
        /// 获取设备的污水接口
        /// </summary>
        /// <param name="familyInstance"></param>
        /// <returns></returns>
        public Connector SewageConnector(FamilyInstance familyInstance)
        {
            // Returns the first connector with PipeSystemType.Sanitary, or null when the instance
            // has none; callers read Origin and Radius from the result.
            Connector result = null;
            foreach (Connector connector in familyInstance.MEPModel.ConnectorManager.Connectors)
            {
                if (connector.PipeSystemType == PipeSystemType.Sanitary)
                {
                    result = connector;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// 根据房间内的污水立管连接户内污水横管
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="rooms"></param>
        /// <param name="cathMessage"></param>
        /// <param name="userMessage"></param>
        /// <param name="truepipe"></param>
        public void HorizontalRiserConnection(Autodesk.Revit.DB.Document Doc, List<Autodesk.Revit.DB.Architecture.Room> rooms, out StringBuilder cathMessage, out StringBuilder userMessage, Autodesk.Revit.DB.Plumbing.Pipe truepipe = null)
        {
            // Joins horizontal pipes to a riser in each room that passes the same kitchen, balcony
            // and bathroom test as PipingEquipmentConnection. The riser id comes from
            // SewageVentRiserCmd.RevitDateGet; when it does not resolve to a pipe, rooms stacked
            // at the room's point are searched for one. Pipes are gathered through the active
            // view.
            cathMessage = new StringBuilder();
            userMessage = new StringBuilder();
            // The active view feeds PipeInsideTheRoomBoundary, so the pipe search depends on what
            // that view is and shows, and it must have a GenLevel.
            View view = Doc.ActiveView;
            // The vertical cross family "立式四通" is loaded from the program folder; a load failure
            // is recorded and the run goes on.
            ObnoRex.RevitCommon.ExpansionModule.JtFamily.Load(Doc, "立式四通", BPath.ProgramPath + "\\FamilyLib\\2018\\DrainageApplicationFamily\\立式四通.rfa", out StringBuilder loadFamilyerr);
            if (loadFamilyerr.Length > 0)
            {
                JtString.AddLine(cathMessage, loadFamilyerr);
            }
            // All rooms share one transaction group, assimilated into a single undo step at the
            // end.
            using (Autodesk.Revit.DB.TransactionGroup transactionGroup = new Autodesk.Revit.DB.TransactionGroup(Doc, "户内横立管连接"))
            {
                transactionGroup.Start();
                foreach (Autodesk.Revit.DB.Architecture.Room room in rooms)
                {
                    string roomName = room.Name;
                    // The same precedence applies as in PipingEquipmentConnection: (not "西厨" and
                    // kitchen) or balcony or bathroom.
                    if (!roomName.Contains("西厨") && JtRoom.IsKitchen(room) || JtRoom.IsBalcony(room) || JtRoom.IsBathroom(room))
                    {
                        List<Autodesk.Revit.DB.Plumbing.Pipe> horizontalPipes = new List<Autodesk.Revit.DB.Plumbing.Pipe>();//当前标高的横管
                        SewageVentRiserCmd.RoomPipingInformation pipingInformation = new SewageVentRiserCmd.RoomPipingInformation();
                        // Fills pipingInformation with the room's stored piping data, including
                        // pipeId as text.
                        SewageVentRiserCmd.RevitDateGet(Doc, room.Id, pipingInformation);
                        // A null pipeId, or one that parses to 1, sends the room to the message
                        // branch, which stays silent for rooms named with "阳台".
                        if (pipingInformation.pipeId != null && int.Parse(pipingInformation.pipeId) != 1)
                        {
                            // Each pass of the loop either connects with a resolved riser and
                            // breaks, finds an id in a stacked room and goes round again, or gives
                            // up with a message.
                            while (true)
                            {
                                Autodesk.Revit.DB.Plumbing.Pipe riser = Doc.GetElement(new ElementId(int.Parse(pipingInformation.pipeId))) as Autodesk.Revit.DB.Plumbing.Pipe;
                                if (riser != null && riser.Id != ElementId.InvalidElementId)
                                {
                                    Line riserLine = JtCurve.GetLine(JtElement.GetCurve(riser));
                                    // The riser's midpoint from JtCurve.GetEvaluate is compared in
                                    // plan with other non-horizontal pipes.
                                    XYZ riserMiddle = JtCurve.GetEvaluate(riserLine);
                                    Autodesk.Revit.DB.Level level = room.Level;
                                    // Pipes near the room's bounding box and the active view's
                                    // level.
                                    List<Element> pipesInsideRoom = PipeInsideTheRoomBoundary(room, Doc, view);
                                    List<Autodesk.Revit.DB.Plumbing.Pipe> verticalPipes = new List<Autodesk.Revit.DB.Plumbing.Pipe>();//与主立管同一位置的立管
                                    foreach (Element element in pipesInsideRoom)
                                    {
                                        if (element is Autodesk.Revit.DB.Plumbing.Pipe)
                                        {
                                            Autodesk.Revit.DB.Plumbing.Pipe pipe = element as Autodesk.Revit.DB.Plumbing.Pipe;
                                            Line pipeLine = JtCurve.GetLine(JtElement.GetCurve(pipe));
                                            bool ishorzonal = MepCurveCheck.IsHorizontal(pipe);
                                            if (ishorzonal)
                                            {
                                                // Horizontal pipes count only when their "参照标高" is
                                                // the room's level.
                                                ElementId levelId = JtElement.GetParameter(pipe, "参照标高").AsElementId();
                                                if (level.Id == levelId)
                                                {
                                                    horizontalPipes.Add(pipe);
                                                }
                                            }
                                            else
                                            {
                                                XYZ pipeMiddle = JtCurve.GetEvaluate(pipeLine);
                                                // Non-horizontal pipes whose midpoint matches the
                                                // riser's midpoint in plan to 0.01 ft are taken as
                                                // segments of the same riser.
                                                if (Math.Round(pipeMiddle.X, 2) == Math.Round(riserMiddle.X, 2) && Math.Round(pipeMiddle.Y, 2) == Math.Round(riserMiddle.Y, 2))
                                                {
                                                    verticalPipes.Add(pipe);
                                                }
                                            }
                                        }
                                    }
                                    // All connection steps for the room share one transaction,
                                    // committed even when only messages were produced.
                                    using (Transaction transaction = new Transaction(Doc, "连接"))
                                    {
                                        transaction.Start();
                                        if (horizontalPipes == null || horizontalPipes.Count == 0)
                                        {
                                            JtString.AddLine(cathMessage, "请检查该房间内是否存在横管" + room.Id.ToString());
                                        }
                                        else if (verticalPipes == null || verticalPipes.Count == 0)
                                        {
                                            JtString.AddLine(cathMessage, "请检查该房间内是否存在立管" + room.Id.ToString());
                                        }
                                        else
                                        {
                                            // Maps each vertical segment to the horizontal pipes
                                            // that will be joined to it.
                                            Dictionary<Autodesk.Revit.DB.Plumbing.Pipe, List<Autodesk.Revit.DB.Plumbing.Pipe>> riserPipes = new Dictionary<Autodesk.Revit.DB.Plumbing.Pipe, List<Autodesk.Revit.DB.Plumbing.Pipe>>();//立管与需要连接的横管
                                            foreach (Autodesk.Revit.DB.Plumbing.Pipe verticalPipe in verticalPipes)
                                            {
                                                // A horizontal pipe qualifies for a segment when its
                                                // second endpoint matches the segment's second
                                                // endpoint in plan to 0.01 ft and its height lies
                                                // strictly between the segment's end heights.
                                                // Example: a segment from Z 0 to 3 m and a pipe end
                                                // at 0.5 m qualifies; a pipe end equal to either
                                                // segment end is reported instead.
                                                Line verticalLine = JtCurve.GetLine(JtElement.GetCurve(verticalPipe));
                                                XYZ startPoint = (verticalLine as Curve).GetEndPoint(0);
                                                XYZ endPoint = (verticalLine as Curve).GetEndPoint(1);
                                                double startZ = startPoint.Z;
                                                double endZ = endPoint.Z;
                                                List<Autodesk.Revit.DB.Plumbing.Pipe> linkPipes = new List<Autodesk.Revit.DB.Plumbing.Pipe>();
                                                foreach (Autodesk.Revit.DB.Plumbing.Pipe horizontalPipe in horizontalPipes)
                                                {
                                                    Line horizontalLine = JtCurve.GetLine(JtElement.GetCurve(horizontalPipe));
                                                    XYZ horizontalEnd = (horizontalLine as Curve).GetEndPoint(1);
                                                    double horizontalZ = horizontalEnd.Z;
                                                    if (Math.Round(horizontalEnd.X, 2) == Math.Round(endPoint.X, 2) && Math.Round(horizontalEnd.Y, 2) == Math.Round(endPoint.Y, 2))
                                                    {
                                                        if ((horizontalZ > startZ && horizontalZ < endZ) || (horizontalZ < startZ && horizontalZ > endZ))
                                                        {
                                                            linkPipes.Add(horizontalPipe);
                                                        }
                                                        else if (JtXYZ.IsEqual(horizontalEnd, startPoint, 0.001) || JtXYZ.IsEqual(horizontalEnd, endPoint, 0.001))
                                                        {
                                                            JtString.AddLine(cathMessage, "请检查该立管或者是最近横管的偏移量是否存在问题" + verticalPipe.Id.ToString());
                                                        }
                                                    }
                                                    else if (horizontalPipes.Count == 1)
                                                    {
                                                        // With only one horizontal pipe and no plan match, a
                                                        // pipe height inside the segment leads to a cross
                                                        // fitting between riser and pipe when the riser
                                                        // midpoint, taken to the pipe's height, lies on the
                                                        // pipe; this is evaluated once per vertical segment.
                                                        if ((horizontalZ > startZ && horizontalZ < endZ) || (horizontalZ < startZ && horizontalZ > endZ))
                                                        {
                                                            Line firstLine = JtCurve.GetLine(JtElement.GetCurve(horizontalPipes.First()));
                                                            XYZ crossPoint = riserMiddle;
                                                            crossPoint = JtXYZ.UniteZ(crossPoint, JtCurve.GetEvaluate(firstLine).Z);
                                                            if (JtXYZ.IsInLine(crossPoint, firstLine))
                                                            {
                                                                MEPCurve riserCurve = riser;
                                                                MEPCurve horizontalCurve = horizontalPipes.First();
                                                                MEPCurveLinkUtils.NewCrossFitting(Doc, riserCurve, horizontalCurve);
                                                            }
                                                        }
                                                    }
                                                }
                                                if (linkPipes != null && linkPipes.Count > 0)
                                                {
                                                    riserPipes.Add(verticalPipe, linkPipes);
                                                }
                                            }
                                            foreach (KeyValuePair<Autodesk.Revit.DB.Plumbing.Pipe, List<Autodesk.Revit.DB.Plumbing.Pipe>> kp in riserPipes)
                                            {
                                                List<Autodesk.Revit.DB.Plumbing.Pipe> linkPipes = kp.Value;
                                                // One linked pipe gets a tee with the segment as
                                                // main and no explicit point; two are handled only
                                                // in kitchens; three or more are reported with the
                                                // segment's id.
                                                if (linkPipes.Count == 1)
                                                {
                                                    MEPCurve newMepcurve = null;
                                                    MEPCurve verticalCurve = kp.Key;
                                                    MEPCurve branchCurve = linkPipes.First();
                                                    TestClass1.NewTeeFitting(Doc, ref verticalCurve, branchCurve, ref newMepcurve, null);
                                                }
                                                else if (linkPipes.Count == 2)
                                                {
                                                    // Kitchen case: mainPipes starts with the segment.
                                                    // Each branch is teed onto the first main whose
                                                    // height range spans one of its ends (IsItOnline);
                                                    // the main returned by reference and any new piece
                                                    // are added, so the second branch can land on a
                                                    // piece produced by the first tee.
                                                    if (JtRoom.IsKitchen(room))
                                                    {
                                                        List<Autodesk.Revit.DB.Plumbing.Pipe> mainPipes = new List<Autodesk.Revit.DB.Plumbing.Pipe>();
                                                        mainPipes.Add(kp.Key);
                                                        foreach (Autodesk.Revit.DB.Plumbing.Pipe branchPipe in linkPipes)
                                                        {
                                                            Autodesk.Revit.DB.Plumbing.Pipe mainPipe = null;
                                                            foreach (Autodesk.Revit.DB.Plumbing.Pipe candidate in mainPipes)
                                                            {
                                                                if (IsItOnline(candidate, branchPipe))
                                                                {
                                                                    mainPipe = candidate;
                                                                    break;
                                                                }
                                                            }
                                                            if (mainPipe != null)
                                                            {
                                                                MEPCurve newMepcurve = null;
                                                                MEPCurve mainCurve = mainPipe;
                                                                MEPCurve branchCurve = branchPipe;
                                                                TestClass1.NewTeeFitting(Doc, ref mainCurve, branchCurve, ref newMepcurve, null);
                                                                if (!mainPipes.Contains(mainCurve as Autodesk.Revit.DB.Plumbing.Pipe))
                                                                {
                                                                    mainPipes.Add(mainCurve as Autodesk.Revit.DB.Plumbing.Pipe);
                                                                }
                                                                if (newMepcurve is Autodesk.Revit.DB.Plumbing.Pipe && !mainPipes.Contains(newMepcurve as Autodesk.Revit.DB.Plumbing.Pipe))
                                                                {
                                                                    mainPipes.Add(newMepcurve as Autodesk.Revit.DB.Plumbing.Pipe);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    JtString.AddLine(cathMessage, "立管需要连接的横管过多" + kp.Key.Id.ToString());
                                                }
                                            }
                                        }
                                        // Commit, then the break ends the while loop for this
                                        // room.
                                        transaction.Commit();
                                    }
                                    break;
                                }
                                //在上下层同位置的房间中查找主立管
                                XYZ roomPoint = JtElement.GetPoint(room);
                                // Rooms from JtRoom.GetVerticalRooms at the room's point are read
                                // in order, and the first whose id resolves to a pipe stops the
                                // search; pipingInformation then holds that room's data, so the
                                // next pass fetches the same riser.
                                List<Autodesk.Revit.DB.Architecture.Room> verticalRooms = JtRoom.GetVerticalRooms(Doc, roomPoint);
                                if (verticalRooms != null && verticalRooms.Count > 0)
                                {
                                    foreach (Autodesk.Revit.DB.Architecture.Room verticalRoom in verticalRooms)
                                    {
                                        pipingInformation = new SewageVentRiserCmd.RoomPipingInformation();
                                        SewageVentRiserCmd.RevitDateGet(Doc, verticalRoom.Id, pipingInformation);
                                        if (pipingInformation.pipeId != null)
                                        {
                                            int pipeId = int.Parse(pipingInformation.pipeId);
                                            Element element = Doc.GetElement(new ElementId(pipeId));
                                            riser = element as Autodesk.Revit.DB.Plumbing.Pipe;
                                            if (riser != null && riser.Id != ElementId.InvalidElementId)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                                // No resolvable riser in any stacked room ends the loop with a
                                // message naming the room.
                                if (riser == null || riser.Id == ElementId.InvalidElementId)
                                {
                                    JtString.AddLine(cathMessage, "没有找到厨房内的主立管，请检查该房间" + room.Id.ToString());
                                    break;
                                }
                            }
                        }
                        else
                        {
                            if (!roomName.Contains("阳台"))
                            {
                                JtString.AddLine(cathMessage, "请检查该房间是否存在污水立管" + room.Id.ToString());
                            }
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
                transactionGroup.Assimilate();
            }
        }
        /// <summary>
        /// 判断两个横管是否处于同一条线上
        /// </summary>
        /// <param name="mainPipe"></param>
        /// <param name="branchPipe"></param>
        /// <returns></returns>
        public bool IsItOnline(Autodesk.Revit.DB.Plumbing.Pipe mainPipe, Autodesk.Revit.DB.Plumbing.Pipe branchPipe)
        {
            // Returns true when either end of branchPipe has a height strictly between the heights
            // of mainPipe's ends; plan position is not checked. Example: a main from Z 0 to 3 and
            // a branch with an end at Z 1.2 gives true; a branch at Z 3 exactly gives false.
            bool isOk = false;
            XYZ n1 = JtElement.GetCurve(mainPipe).GetEndPoint(0);
            XYZ n2 = JtElement.GetCurve(mainPipe).GetEndPoint(1);
            XYZ n3 = JtElement.GetCurve(branchPipe).GetEndPoint(0);
            XYZ n4 = JtElement.GetCurve(branchPipe).GetEndPoint(1);
            if ((n1.Z > n3.Z && n2.Z < n3.Z) || (n1.Z < n3.Z && n2.Z > n3.Z))
            {
                isOk = true;
            }
            else if ((n1.Z > n4.Z && n2.Z < n4.Z) || (n1.Z < n4.Z && n2.Z > n4.Z))
            {
                isOk = true;
            }
            return isOk;
        }
        /// <summary>
        ///创建四通将污水横干管接入四通并连接管道与四通
        /// </summary>
        /// <param name="pipeZhu"></param>
        /// <param name="pipe1"></param>
        /// <param name="pipe2"></param>
        /// <param name="level"></param>
        /// <param name="catchMessage"></param>
        /// <returns></returns>
        public static MEPCurve CreateFourLinks(Autodesk.Revit.DB.Plumbing.Pipe pipeZhu, Autodesk.Revit.DB.Plumbing.Pipe pipe1, Autodesk.Revit.DB.Plumbing.Pipe pipe2, Level level, out StringBuilder catchMessage)
        {
            // Places a vertical cross at the middle of pipeZhu, turns it so its horizontal ports
            // line up with pipe1 and pipe2, inserts it into pipeZhu through
            // GenerationComponentsCmd.InsertVPipeValve, then pulls each horizontal pipe's second
            // end onto a port and joins them. It changes YjBaseCommand.Doc directly, so the caller
            // must have a transaction open.
            catchMessage = new StringBuilder();
            MEPCurve resultPipe = null;
            // The symbol is found by category OST_PipeFitting and name, activated if needed, and
            // the document regenerated before placement.
            FamilySymbol FourLinks = WaterFamilySymbol.GetSymbolByCategory(YjBaseCommand.Doc, BuiltInCategory.OST_PipeFitting, "立式四通");
            if (!FourLinks.IsActive) FourLinks.Activate();
            YjBaseCommand.Doc.Regenerate();
            // Insertion point: midpoint of pipeZhu in plan, with Z set to the raw value of pipe1's
            // "偏移" parameter.
            XYZ newPoint = JtCurve.GetEvaluate(JtElement.GetCurve(pipeZhu));//建立四通的插入点
            newPoint = JtXYZ.UniteZ(newPoint, JtElement.GetParameter(pipe1, "偏移").AsDouble());
            FamilyInstance instance = WaterFamilyInstance.CreateInstance(YjBaseCommand.Doc, newPoint, FourLinks, level, -1);
            Line lineStartLine = null;
            Line lineEndLine = null;
            foreach (Connector connector in instance.MEPModel.ConnectorManager.Connectors)
            {
                // Every port's radius is set to 50 mm before its direction is read.
                connector.Radius = JtUnitConversion.MmToFoot(50);
                XYZ originPoint = connector.Origin;
                originPoint = JtXYZ.UniteZ(originPoint, newPoint.Z);
                // Ports whose BasisZ has zero Z point horizontally; the first two such ports give
                // lines from the insertion point to their positions at that height.
                if (connector.CoordinateSystem.BasisZ.Z == 0)
                {
                    if (lineStartLine == null)
                    {
                        lineStartLine = Line.CreateBound(newPoint, originPoint);
                    }
                    else
                    {
                        lineEndLine = Line.CreateBound(newPoint, originPoint);
                    }
                }
            }
            // With two horizontal ports, the vector WaterXyz.GetVectorByLines gives for them is
            // compared with the one for the two pipe lines, after JtLine.UniteInsterLine adjusts
            // those lines, and the cross is turned about the vertical through newPoint by the
            // angle between them.
            if (lineStartLine != null && lineEndLine != null)
            {
                XYZ vector = WaterXyz.GetVectorByLines(lineStartLine, lineEndLine);
                Line line1 = JtCurve.GetLine(JtElement.GetCurve(pipe1));
                Line line2 = JtCurve.GetLine(JtElement.GetCurve(pipe2));
                JtLine.UniteInsterLine(ref line1, ref line2);
                XYZ vector2 = WaterXyz.GetVectorByLines(line1, line2);
                double rotationangle = JtXYZ.GetAngle(vector, vector2, false);
                YjBaseCommand.Doc.Regenerate();
                using (SubTransaction st = new SubTransaction(YjBaseCommand.Doc))
                {
                    st.Start();
                    ElementTransformUtils.RotateElement(YjBaseCommand.Doc, instance.Id, Line.CreateBound(newPoint, new XYZ(newPoint.X, newPoint.Y, newPoint.Z + 1)), JtUnitConversion.AngleToRadian(rotationangle));
                    st.Commit();
                }
                // Ports are split into horizontal (connectorfalse) and the rest (connectortrue);
                // the first and last of the rest go to InsertVPipeValve with pipeZhu, and the
                // curve it returns is the method's result.
                List<Connector> connectortrue = new List<Connector>();
                List<Connector> connectorfalse = new List<Connector>();
                foreach (Connector connector in instance.MEPModel.ConnectorManager.Connectors)
                {
                    if (connector.CoordinateSystem.BasisZ.Z == 0)
                    { connectorfalse.Add(connector); }
                    else
                    { connectortrue.Add(connector); }
                }
                resultPipe = GenerationComponentsCmd.InsertVPipeValve(pipeZhu, YjBaseCommand.Doc, connectortrue.First(), connectortrue.Last());
                // For each horizontal port, pipe1 is tried first: if the port lies on its line or
                // within 10 mm, the pipe's second endpoint is moved onto the port and the pipe
                // connector there, matched to 0.01 ft on all axes, is joined to it. Otherwise
                // pipe2 gets the same treatment. Lines are re-read per port because the previous
                // port may have moved a pipe.
                foreach (Connector connector2 in connectorfalse)
                {
                    XYZ connectorPoint = connector2.Origin;
                    Connector connecter = null;
                    line1 = JtCurve.GetLine(JtElement.GetCurve(pipe1));
                    line2 = JtCurve.GetLine(JtElement.GetCurve(pipe2));
                    if (JtXYZ.IsInLine(connectorPoint, line1) || line1.Distance(connectorPoint) < JtUnitConversion.MmToFoot(10))
                    {
                        WaterPipe.MovePipeCon(pipe1, line1.GetEndPoint(1), connectorPoint);
                        foreach (Connector connector3 in pipe1.ConnectorManager.Connectors)
                        {
                            XYZ connectorPointLevel = connector3.Origin;
                            if (Math.Round(connectorPointLevel.X, 2) == Math.Round(connectorPoint.X, 2) &&
                                Math.Round(connectorPointLevel.Y, 2) == Math.Round(connectorPoint.Y, 2) &&
                                Math.Round(connectorPointLevel.Z, 2) == Math.Round(connectorPoint.Z, 2))
                            {
                                connecter = connector3;
                                break;
                            }
                        }

                    }
                    else if (JtXYZ.IsInLine(connectorPoint, line2) || line2.Distance(connectorPoint) < JtUnitConversion.MmToFoot(10))
                    {
                        WaterPipe.MovePipeCon(pipe2, line2.GetEndPoint(1), connectorPoint);
                        foreach (Connector connector3 in pipe2.ConnectorManager.Connectors)
                        {
                            XYZ connectorPointLevel = connector3.Origin;
                            if (Math.Round(connectorPointLevel.X, 2) == Math.Round(connectorPoint.X, 2) &&
                                Math.Round(connectorPointLevel.Y, 2) == Math.Round(connectorPoint.Y, 2) &&
                                Math.Round(connectorPointLevel.Z, 2) == Math.Round(connectorPoint.Z, 2))
                            {
                                connecter = connector3;
                                break;
                            }
                        }
                    }
                    if (connecter != null)
                    {
                        connector2.ConnectTo(connecter);
                    }
                }

            }
            else
            {
                // Fewer than two horizontal ports: the cross is left unturned and unconnected, the
                // message is recorded and null is returned.
                JtString.AddLine(catchMessage, "请检查该四通是否正确");
            }
            return resultPipe;
        }
        /// <summary>
        /// 功能函数：获取该设备连接到哪个管道上，根据设备最近的横管
        /// </summary>
        /// <param name="connector">设备的接口</param>
        /// <param name="pipeList">候选的横管</param>
        /// <param name="catchMessage"></param>
        /// <param name="userMessage"></param>
        /// <returns>最近的横管</returns>
        public Autodesk.Revit.DB.Plumbing.Pipe TheNearestPipe(Connector connector, List<Autodesk.Revit.DB.Plumbing.Pipe> pipeList, out StringBuilder catchMessage, out StringBuilder userMessage)
        {
            // Finds the horizontal pipe a connector should drain into, judged in plan. Both
            // message builders are created empty and nothing is appended to them here. With a null
            // connector or origin the result is null.
            Autodesk.Revit.DB.Plumbing.Pipe result = null;
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            // Z 0 is the common plane: the connector and, in the first search, every pipe line are
            // flattened to it, so pipe heights do not affect that search.
            double z = 0;
            if (connector != null && connector.Origin != null)
            {
                XYZ connectorPoint = connector.Origin;
                connectorPoint = JtXYZ.UniteZ(connectorPoint, z);
                double distance = double.MaxValue;
                foreach (Autodesk.Revit.DB.Plumbing.Pipe pipe in pipeList)
                {
                    // Candidates must pass WaterPipe.IsValid and MepCurveCheck.IsHorizontal_Kz and
                    // be at least 100 mm long.
                    if (WaterPipe.IsValid(pipe, YjBaseCommand.Doc))
                    {
                        if (pipe != null && pipe.Id != ElementId.InvalidElementId)
                        {
                            bool isHorzontal = MepCurveCheck.IsHorizontal_Kz(pipe);
                            if (isHorzontal)
                            {
                                Line line = JtCurve.GetLine(JtElement.GetCurve(pipe));
                                if ((line as Curve).Length < JtUnitConversion.MmToFoot(100))
                                {
                                    continue;
                                }
                                line = JtLine.UniteZ(line, z);//实际高度不影响在水平面的投影
                                XYZ nearPoint = JtXYZ.GetProject(connectorPoint, line);
                                // First search: only pipes whose segment contains the flattened
                                // connector's projection, or has it at an end within 0.001, count;
                                // the smallest plan distance wins, ties keeping the earlier pipe.
                                // Example: a connector 0.4 m beside one pipe and 0.9 m beside
                                // another picks the first.
                                if (JtXYZ.IsInLine(nearPoint, line as Curve, true) || JtXYZ.IsEqual(nearPoint, (line as Curve).GetEndPoint(0), 0.001) || JtXYZ.IsEqual(nearPoint, (line as Curve).GetEndPoint(1), 0.001))
                                {
                                    //在横管上或者横管的起点，终点上
                                    if (connectorPoint.DistanceTo(nearPoint) < distance)
                                    {
                                        distance = connectorPoint.DistanceTo(nearPoint);
                                        result = pipe;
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
                    else
                    {
                        continue;
                    }
                }
                // Second search, only when the first finds nothing: valid horizontal pipes at
                // least 300 mm long are ranked by Curve.Distance from the flattened point to the
                // pipe's own curve, which is not flattened here, so the height difference adds to
                // the distance.
                double distanceGnd = double.MaxValue;
                if (result == null || result.Id == ElementId.InvalidElementId)
                {
                    foreach (Autodesk.Revit.DB.Plumbing.Pipe pipe in pipeList)
                    {
                        if (WaterPipe.IsValid(pipe, YjBaseCommand.Doc) && MepCurveCheck.IsHorizontal_Kz(pipe))
                        {
                            Line line = JtCurve.GetLine(JtElement.GetCurve(pipe));
                            if ((line as Curve).Length < JtUnitConversion.MmToFoot(300))
                            {
                                continue;
                            }
                            if ((line as Curve).Distance(connectorPoint) < distanceGnd)
                            {
                                result = pipe;
                                distanceGnd = (line as Curve).Distance(connectorPoint);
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
            }
            // null when no pipe qualifies in either search.
            return result;
        }
        /// <summary>
        /// 功能函数，获取房间范围内的管道
        /// </summary>
        /// <param name="room">房间图元</param>
        /// <param name="Doc">Doc文档</param>
        /// <param name="view">视图</param>
        /// <returns>房间内的管道</returns>
        public static List<Element> PipeInsideTheRoomBoundary(Autodesk.Revit.DB.Element room, Autodesk.Revit.DB.Document Doc, View view)
        {
            // Returns every Pipe visible in the view whose bounding box meets a box spanning the
            // room's plan extent in that view and 3 ft above and below the view's level. Example:
            // a level at 30 ft searches Z from 27 to 33 ft, whatever the room's own height.
            List<Autodesk.Revit.DB.Element> pipelsitRw = new List<Autodesk.Revit.DB.Element>();
            BoundingBoxXYZ roomBox = room.get_BoundingBox(view);
            // The level comes from view.GenLevel, so the view must be tied to a level; its "立面"
            // parameter gives the elevation in feet.
            Level level = view.GenLevel;
            double elevation = JtElement.GetParameter(level, "立面").AsDouble();
            XYZ min_rw = new XYZ(roomBox.Min.X, roomBox.Min.Y, elevation - 3);
            XYZ max_rw = new XYZ(roomBox.Max.X, roomBox.Max.Y, elevation + 3);
            Outline outline_rw = new Outline(min_rw, max_rw);
            BoundingBoxIntersectsFilter boxFilter = new BoundingBoxIntersectsFilter(outline_rw);
            // The collector is limited to elements visible in the view, then to pipe curves
            // meeting the outline; the final Where keeps Pipe instances only.
            FilteredElementCollector viewrw = new FilteredElementCollector(Doc, view.Id);
            viewrw = viewrw.WherePasses(boxFilter);
            viewrw.OfCategory(BuiltInCategory.OST_PipeCurves);
            List<Autodesk.Revit.DB.Element> elesrw = viewrw.Where(x => x is Autodesk.Revit.DB.Plumbing.Pipe).ToList();
            pipelsitRw.AddRange(elesrw);
            return pipelsitRw;
        }


    }
}
