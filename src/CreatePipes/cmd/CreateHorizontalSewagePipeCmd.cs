/*
 * Lays out horizontal sanitary drain pipes for residential rooms. The command asks the user to
 * pick one room and passes it, with the active view's level, to HorizontalPipeMethod. That method
 * walks the rooms inside one transaction group: balconies go to BalconyAndKitchen, bathrooms go to
 * ToiletOperation, and kitchens are handled inline. For a kitchen with exactly one sink, it finds
 * a riser and draws 75 mm pipes from the sink's and floor drain's waste connectors to the riser's
 * axis. Messages from every branch are gathered into two builders that the caller shows. The riser
 * is held in the static oneselfPipe, so one value is shared by all rooms, calls and command
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.FunctionalModule.GenericModel;
using ObnoRex.ResidentialWaterMonomer.TestFunction;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    /// <summary>
    /// 创建横管
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public partial class CreateHorizontalSewagePipeCmd: YjBaseCommand
    {
        /// <summary>
        /// 修改排水立管，方便外部管线链接
        /// </summary>
        private static Pipe oneselfPipe;
        /// <summary>
        /// Runs the whole flow for a single picked room and reports through dialogs; any exception
        /// is shown by ShowExceptionMessage, and the method still returns Succeeded.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                // The picked element is cast with as, so picking something that is not a Room
                // gives null here.
                Room rooms = Doc.GetElement(UIDoc.Selection.PickObject(ObjectType.Element, "房间")) as Room;
                // No riser is passed in: each room looks its own riser up from stored room data.
                Pipe pipe = null;
                // Both builders are assigned by HorizontalPipeMethod as out parameters, so they
                // are never null afterwards.
                StringBuilder cathMessage, userMessage;

                // The room list always has one entry here; GenLevel is the level the active view
                // is generated from, and it supplies both elevations and the level id of new
                // pipes.
                HorizontalPipeMethod(Doc, new List<Room>() { rooms }, Doc.ActiveView.GenLevel, out cathMessage, out userMessage, pipe);
                // The builders are shown in separate dialogs, and an empty builder shows nothing.
                if (cathMessage.Length > 0)
                {
                    TaskDialog.Show("a", cathMessage.ToString());
                }
                if (userMessage.Length > 0)
                {
                    TaskDialog.Show("a", userMessage.ToString());
                }
            }
            catch (Exception exception)
            {
                exception.ShowExceptionMessage();
            }
            return Result.Succeeded;
        }
        
        /// <summary>
        /// 横管方法
        /// </summary>
        public List<Curve> HorizontalPipeMethod(Document Doc, List<Room> rooms, Level level, out StringBuilder cathMessage1, out StringBuilder userMessage1, Pipe truePipe = null)
        {
            // The builders are created before the try so the out parameters are assigned even when
            // an exception is caught below.
            cathMessage1 = new StringBuilder();
            userMessage1 = new StringBuilder();
            // Level.Elevation is in feet, so every millimetre offset is converted first; for
            // example, an elevation of 10 ft gives baseHeight = 10 - 400/304.8 ≈ 8.688 ft.
            double height = level.Elevation;
            double baseHeight = height - JtUnitConversion.MmToFoot(400);//切记毫米和英尺的转换，标高是英尺哦，baseHeight一定是要比height减去大于立管半径的
            // oneselfPipe is static; each kitchen sets it back to truePipe before looking up its
            // own riser.
            oneselfPipe = truePipe;   //排水立管获取
            try
            {
                // Every inner transaction made for all rooms is merged into one undo step by
                // Assimilate at the end; if an exception skips Assimilate, the group is disposed
                // unassimilated.
                using (TransactionGroup transactionGroup = new TransactionGroup(Doc, "创建户内排水横管"))
                {
                    transactionGroup.Start();
                    foreach (Room room in rooms)
                    {
                        // Each room falls into at most one branch, tested in order: balcony, then
                        // bathroom, then kitchen; any other room is skipped.
                        string roomName = room.Name;
                        //排水阳台------------------------------------------------------
                        if (JtRoom.IsBalcony(room))
                        {
                            StringBuilder cathMessage, userMessage;
                            // Balconies get the absolute baseHeight, while the bathroom and
                            // kitchen fallbacks pass a relative offset instead.
                            BalconyAndKitchen(room, baseHeight, level,out cathMessage,out userMessage, truePipe);
                            if (cathMessage.Length > 0)
                            {
                                JtString.AddLine(cathMessage1, cathMessage);
                            }
                            if (userMessage.Length > 0)
                            {
                                JtString.AddLine(userMessage1, userMessage);
                            }
                        }
                        //卫生间----------------------------------------------------------
                        else if (JtRoom.IsBathroom(room))
                        {
                            // publicRooms is set to the full list before ToiletOperation runs, so
                            // that method can see every room of this call.
                            publicRooms = rooms;
                            StringBuilder cathMessage, userMessage;
                            // The bathroom offset is -400 mm in feet (≈ -1.312 ft), unlike the
                            // +300 mm used for the kitchen fallback below.
                            ToiletOperation(room, -JtUnitConversion.MmToFoot(400), level, out cathMessage, out userMessage, truePipe);

                            if (cathMessage.Length > 0)
                            {
                                JtString.AddLine(cathMessage1, cathMessage);
                            }
                            if (userMessage.Length > 0)
                            {
                                JtString.AddLine(userMessage1, userMessage);
                            }
                        }
                        //厨房--------------------------------------------------
                        else if (JtRoom.IsKitchen(room) && !roomName.Contains("西厨"))
                        {
                            // Only looks up the room's own stored riser when none was passed in.
                            oneselfPipe = truePipe;
                            // A riser id stored on the room is only read when truePipe is null or
                            // has no id.
                            if(oneselfPipe == null || oneselfPipe.Id == null)
                            {
                                SewageVentRiserCmd.RoomPipingInformation roomPipingInformation = new SewageVentRiserCmd.RoomPipingInformation();
                                // RevitDateGet fills roomPipingInformation from data stored for
                                // this room; pipeId stays null when nothing is stored.
                                SewageVentRiserCmd.RevitDateGet(Doc, room.Id, roomPipingInformation);
                                if(roomPipingInformation.pipeId != null)
                                {
                                    // pipeId is held as a string; a non-numeric value throws here
                                    // and is caught by the outer handler.
                                    int pipeId = int.Parse(roomPipingInformation.pipeId);
                                    Element pipe1 = Doc.GetElement(new Autodesk.Revit.DB.ElementId(pipeId));
                                    // The as cast leaves oneselfPipe null when the id does not
                                    // refer to a Pipe, which sends the loop below into its search
                                    // branch.
                                    oneselfPipe = pipe1 as Pipe;
                                }
                            }
                            ViewPlan viewPlan = JtElement.GetViewPlan(room, Doc);
                            // Collects the room's elements in its plan view using a 2000 mm
                            // extent.
                            List<Element> elements = TestClass1.GetRoomElems(room, Doc, viewPlan, JtUnitConversion.MmToFoot(2000));//获取厨房中的构建
                             List<FamilyInstance> destinationElements = new List<FamilyInstance>();//实例化对象，厨房中族实例化
                            foreach (Element item in elements)   //找出厨房内是否有水槽
                            {
                                if (item is FamilyInstance)
                                {
                                    FamilyInstance f = item as FamilyInstance;
                                    string fammil = JtElement.GetParameter(f, "族").AsValueString();
                                    // A family instance counts as a sink when its "族" parameter
                                    // value contains the text 水槽.
                                    if (fammil.Contains("水槽"))
                                    {
                                        destinationElements.Add(f);
                                    }
                                    else
                                    {
                                    }
                                }
                                else
                                {
                                }
                            }
                            // Only a kitchen with exactly one sink is piped here; zero sinks or
                            // two or more sinks take the else branch.
                            if (destinationElements != null && destinationElements.Count == 1)//对厨房内是否存在水盆，进行管网连接
                            {
                                // Runs at most twice: the first pass may only search for a riser,
                                // and the second pass either creates the pipes or reports failure,
                                // and every exit is a break.
                                for (; ; )
                                {
                                    if (oneselfPipe != null && oneselfPipe.Id != null)
                                    {
                                        FamilyInstance pen = null, drain = null;  //分别表示洗涤盆，地漏
                                        // Second scan over the same elements: if several instances
                                        // match, the last sink and the last instance whose family
                                        // contains 地漏 are kept.
                                        foreach (Element descr in elements)   //找出厨房内是否有盆和地漏
                                        {
                                            if (descr is FamilyInstance)
                                            {
                                                FamilyInstance f = descr as FamilyInstance;
                                                string fammil = JtElement.GetParameter(f, "族").AsValueString();
                                                if (fammil.Contains("水槽"))
                                                {
                                                    pen = f;
                                                }
                                                else if (fammil.Contains("地漏"))
                                                {
                                                    drain = f;
                                                }
                                                else
                                                {
                                                }
                                            }
                                            else
                                            {
                                            }
                                        }
                                        // One transaction creates both the sink and drain pipes,
                                        // so they commit together.
                                        using (Transaction tran = new Transaction(Doc, "创建"))
                                        {
                                            tran.Start();
                                            if (pen != null)
                                            {
                                                // The sink pipe runs 150 mm above the level, for
                                                // example 10 ft + 0.492 ft = 10.492 ft.
                                                double heightNow = level.Elevation + JtUnitConversion.MmToFoot(150);   //带转换高度，不然会图纸底部
                                                Connector connectorNowHorizantal = null;   //排水点
                                                // Takes the first connector whose system type is
                                                // SanitaryWaste and ignores any others.
                                                foreach (Connector connectorPipeConnection in pen.MEPModel.ConnectorManager.Connectors)   //依次对面盆或者地漏进行管线连接，一般是一个连接口
                                                {
                                                    if (connectorPipeConnection.PipeSystemType == PipeSystemType.SanitaryWaste)
                                                    {
                                                        connectorNowHorizantal = connectorPipeConnection;
                                                        break;
                                                    }
                                                }
                                                // Only X and Y of the riser curve's start point are
                                                // used, so the new pipe ends on the riser's vertical
                                                // axis at heightNow.
                                                XYZ pointStart1 = JtCurve.GetLine(JtElement.GetCurve(oneselfPipe)).GetEndPoint(0);
                                                // connectorNowHorizantal stays null if the fixture
                                                // has no SanitaryWaste connector; no sink pipe is
                                                // created then.
                                                if (connectorNowHorizantal != null)
                                                {
                                                XYZ pointStartNew = new XYZ(connectorNowHorizantal.Origin.X, connectorNowHorizantal.Origin.Y, heightNow);
                                                XYZ pointEndNew = new XYZ(pointStart1.X, pointStart1.Y, heightNow);
                                                // The new pipe copies the riser's pipe type and
                                                // system type.
                                                ElementId typeId = oneselfPipe.GetMEPCurveType(Doc).Id;
                                                ElementId sysId = oneselfPipe.GetMepSystemType(Doc).Id;
                                                Pipe hpipe = Pipe.Create(Doc, sysId, typeId, level.Id, pointStartNew, pointEndNew);
                                                // The diameter is forced to 75 mm, about 0.246 ft.
                                                hpipe.UpdateMepCurveDiameter(JtUnitConversion.MmToFoot(75));
                                                }
                                            }
                                            if (drain != null)
                                            {
                                                // The drain pipe runs 400 mm below the level, the
                                                // same drop used for baseHeight.
                                                double heightNow = level.Elevation - JtUnitConversion.MmToFoot(400);   //带转换高度，不然会图纸底部
                                                Connector connectorNowHorizantal = null;   //排水点
                                                foreach (Connector connectorPipeConnection in drain.MEPModel.ConnectorManager.Connectors)   //依次对面盆或者地漏进行管线连接，一般是一个连接口
                                                {
                                                    if (connectorPipeConnection.PipeSystemType == PipeSystemType.SanitaryWaste)
                                                    {
                                                        connectorNowHorizantal = connectorPipeConnection;
                                                        break;
                                                    }
                                                }
                                                XYZ pointStart1 = JtCurve.GetLine(JtElement.GetCurve(oneselfPipe)).GetEndPoint(0);
                                                // Unlike the sink branch, this branch does no null
                                                // check on the connector before reading Origin.
                                                XYZ pointStartNew = new XYZ(connectorNowHorizantal.Origin.X, connectorNowHorizantal.Origin.Y, heightNow);
                                                XYZ pointEndNew = new XYZ(pointStart1.X, pointStart1.Y, heightNow);
                                                ElementId typeId = oneselfPipe.GetMEPCurveType(Doc).Id;
                                                ElementId sysId = oneselfPipe.GetMepSystemType(Doc).Id;
                                                Pipe hpipe = Pipe.Create(Doc, sysId, typeId, level.Id, pointStartNew, pointEndNew);
                                                hpipe.UpdateMepCurveDiameter(JtUnitConversion.MmToFoot(75));
                                            }
                                            tran.Commit();
                                        }
                                        // Leaves the loop after a single creation pass.
                                        break;// 否则会陷入死循环，只会执行一次
                                    }
                                    else
                                    {
                                        // Fallback: rooms returned for this room's location point
                                        // are checked one by one for a stored riser id.
                                        XYZ pointLocation = JtElement.GetPoint(room);
                                        List<Room> roomSame = JtRoom.GetVerticalRooms(Doc, pointLocation);
                                        if (roomSame!=null&& roomSame.Count>0)
                                        {
                                            foreach (Room item in roomSame)
                                            {
                                                SewageVentRiserCmd.RoomPipingInformation roomPipingInformation = new SewageVentRiserCmd.RoomPipingInformation();
                                                SewageVentRiserCmd.RevitDateGet(Doc, item.Id, roomPipingInformation);
                                                if (roomPipingInformation.pipeId != null)
                                                {
                                                    int pipeId = int.Parse(roomPipingInformation.pipeId);
                                                    Element pipe1 = Doc.GetElement(new Autodesk.Revit.DB.ElementId(pipeId));
                                                    oneselfPipe = pipe1 as Pipe;
                                                    if (oneselfPipe != null && oneselfPipe.Id != null)
                                                    {
                                                        // The first room whose stored id resolves to a Pipe
                                                        // wins; the loop then repeats, and the creation
                                                        // branch runs on the next pass.
                                                        break;
                                                    }
                                                }
                                            }
                                            
                                        }
                                        // When no riser is found, the message names the room id
                                        // and the kitchen is left without pipes.
                                        if (oneselfPipe == null || oneselfPipe.Id == null)
                                        {
                                            JtString.AddLine(cathMessage1, "没有找到厨房内的主立管，请检查该房间" + room.Id?.ToString());
                                            break;// 不能再往下查找了，否则会陷入死循环，
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //厨房中水槽不是一个，按照公共浴室来操作
                                StringBuilder cathMessage, userMessage;
                                // Passes a +300 mm offset converted to feet (≈ 0.984 ft) to the
                                // shared bathroom routine.
                                ToiletOperation(room, JtUnitConversion.MmToFoot(300), level, out cathMessage, out userMessage, truePipe);

                                if (cathMessage.Length > 0)
                                {
                                    JtString.AddLine(cathMessage1, cathMessage);
                                }
                                if (userMessage.Length > 0)
                                {
                                    JtString.AddLine(userMessage1, userMessage);
                                }
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }
                    // Assimilate merges the inner transactions; it is reached only when no
                    // exception occurred.
                    transactionGroup.Assimilate();
                }
            }
            catch (Exception exc)
            {
                // Exceptions are shown rather than rethrown, so the caller still receives the
                // message builders filled so far.
                exc.ShowExceptionMessage();
            }
            return pipeCurves;
        }
    }
}
