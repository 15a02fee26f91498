/*
 * Sizes horizontal drainage pipes in the picked wet rooms by walking the pipe network out from
 * each room's riser, setting each pipe to 100 mm or 75 mm from the fixtures found downstream of
 * it. DoWork lets the user pick one room and passes it to MainMethodOfCalculation. Inside one
 * transaction group, that method finds the riser from an override pipe, from the room's stored
 * riser id, or from the rooms JtRoom.GetVerticalRooms returns. It then locates tee, cross or elbow
 * fittings at the riser's start point and expands each fitting's outgoing connector into a
 * ParentPipe list through CommonUtil.MainGetConnectorPipe. Two passes over that list set diameters
 * and tag untagged horizontal pipes, and the later pass decides the final size.
 * PipeInsideTheRoomBoundary supplies the elements near a room at the active view's level, and
 * problems are reported as text lines in catchMessage.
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
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.entity;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd;
using ObnoRex.ResidentialWaterMonomer.TestFunction;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;

namespace ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.cmd
{
    /// <summary>
    /// Manual mode means Revit opens no transaction for this command, so MainMethodOfCalculation
    /// opens its own transaction group and per-room transactions before changing any pipe.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class SewagePipelineCalculationCmd : YjBaseCommand
    {
        /// <summary>
        /// Test entry point: the user picks one room. No horizontal pipe override is passed, so
        /// the room's own stored riser is looked up.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                // The picked element is cast with as, so any element other than a Room arrives
                // here as null. If the user cancels the pick, Revit throws, and the catch below
                // shows that exception as a message.
                Room rooms = Doc.GetElement(UIDoc.Selection.PickObject(Autodesk.Revit.UI.Selection.ObjectType.Element, "房间")) as Room;
                // A null pipe leaves the horizontalPipe override unused, so the riser is read from
                // the data stored for the picked room.
                Pipe pipe = null;
                StringBuilder catchMessage, userMessage;
                this.MainMethodOfCalculation(Doc, new List<Room>() { rooms }, out catchMessage, out userMessage, pipe);
                // Each line in catchMessage reports a room-level problem, such as a missing riser,
                // missing fittings or a missing connector. An empty builder means no such problem
                // was reported.
                if (catchMessage.Length > 0)
                {
                    TaskDialog.Show("a", catchMessage.ToString());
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
            // Succeeded is returned even after an exception, because the catch only displays it. A
            // transaction group left unassimilated by an escaping exception is rolled back when
            // its using block disposes it.
            return Result.Succeeded;
        }
        /// <summary>
        /// 排水主算法，
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="rooms"></param>
        /// <param name="catchMessage"></param>
        /// <param name="userMessage"></param>
        public void MainMethodOfCalculation(Document Doc, List<Room> rooms, out StringBuilder catchMessage, out StringBuilder userMessage, Pipe horizontalPipe = null)
        {
            // Both builders are assigned before any step that could throw, so the out parameters
            // are set on every normal return, including when rooms is empty.
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            // The timer brackets the whole run, transaction group included; Stop is reached only
            // when no exception escapes the group.
            StopWatchUtil.Start();
            // Every per-room transaction below runs inside this group, and Assimilate at the end
            // merges them into a single undo step.
            using (TransactionGroup transactionGroup = new TransactionGroup(Doc, "室内管井推算"))
            {
                transactionGroup.Start();
                //第一步循环寻找排水管道
                foreach (Room item in rooms)
                {
                    string roomName = item.Name;
                    // The test keeps a room when it is a bathroom, a balcony, or a kitchen whose
                    // name lacks 西厨; any other room goes to the else branch and is skipped.
                    // Example: for a kitchen named 厨房, the name check is false and !IsKitchen is
                    // false, so the inner conjunction is false and its negation is true. A
                    // non-bathroom, non-balcony kitchen named 西厨 makes the conjunction true and is
                    // skipped.
                    if (!((roomName.Contains("西厨") || !item.IsKitchen()) && !item.IsBalcony()) || item.IsBathroom())
                    {
                        Pipe pipe = null;
                        // An explicit horizontalPipe replaces the stored lookup for every room in
                        // the list, so several rooms passed with one override are all sized from
                        // that same pipe.
                        if (horizontalPipe != null)
                        {
                            pipe = horizontalPipe;
                        }
                        else
                        {
                            SewageVentRiserCmd.RoomPipingInformation roomPipingInfor = new SewageVentRiserCmd.RoomPipingInformation();
                            // RevitDateGet fills roomPipingInfor from data stored for this room
                            // id. pipeId is text, and a null value is treated as no riser.
                            SewageVentRiserCmd.RevitDateGet(Doc, item.Id, roomPipingInfor);
                            //这个房间所有参数（排水之类都是总共的）
                            if (roomPipingInfor.pipeId != null && int.Parse(roomPipingInfor.pipeId) != 1)
                            {
                                // A stored id of 1 is passed over by the test above. Any other id
                                // is resolved here, and the as cast leaves pipe null when no
                                // element exists or the element is not a Pipe.
                                pipe = Doc.GetElement(new ElementId(int.Parse(roomPipingInfor.pipeId))) as Pipe;
                            }
                        }
                        // This loop runs at most twice. Every path ends in a break except the
                        // continue after a riser is borrowed from another room, which reruns the
                        // first branch with that riser.
                        while (true)
                        {
                            if (pipe != null && pipe.Id != null)
                            {
                                // End point 0 of the riser's curve is the single reference point
                                // that every fitting and pipe position below is matched against.
                                XYZ pipeEndPoint = pipe.GetCurve().GetEndPoint(0);
                                List<Pipe> startPipes = new List<Pipe>();

                                //统计本房间已绘制的立管
                                var activeView = Doc.ActiveView;
                                // The active view's GenLevel sets the height band in
                                // PipeInsideTheRoomBoundary and also filters tees and crosses to
                                // those hosted on this level, so the active view needs a
                                // generating level.
                                Level level = activeView.GenLevel;
                                List<Element> list_pipeInfo = PipeInsideTheRoomBoundary(item, Doc, activeView);
                                if (list_pipeInfo != null && list_pipeInfo.Count > 0)
                                {
                                    foreach (Element info in list_pipeInfo)
                                    {
                                        if (info is Pipe)
                                        {
                                            Pipe pipe3 = info as Pipe;
                                            Line line1 = pipe3.GetCurve().GetLine();
                                            XYZ endPoint1 = line1.GetEndPoint(0);
                                            // X and Y are compared after rounding to two decimals
                                            // of Revit's internal feet, and Z is ignored. Example:
                                            // 12.3449 and 12.3351 both round to 12.34, so points
                                            // about 3 mm apart in plan match. 12.346 and 12.344
                                            // round to 12.35 and 12.34, so those two points, which
                                            // are closer together, do not match.
                                            if (Math.Round(endPoint1.X, 2) == Math.Round(pipeEndPoint.X, 2)
                                                && Math.Round(endPoint1.Y, 2) == Math.Round(pipeEndPoint.Y, 2))
                                            {
                                                startPipes.Add(pipe3);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // If nothing at all is found near the room at this level, the
                                    // room id is reported and the break ends work on this room.
                                    catchMessage.AddLine("该有水房间内不存在污水管道，请检查" + item.Id);
                                    break;
                                }

                                // The same search runs again with identical arguments; from this
                                // result only the family instances are examined, for fittings.
                                List<Element> list_DeviceInfo = PipeInsideTheRoomBoundary(item, Doc, activeView);
                                if (list_DeviceInfo == null || list_DeviceInfo.Count == 0)
                                {
                                    catchMessage.AddLine("没有找到有水设备，请检查");
                                }
                                else
                                {
                                    List<FamilyInstance> list_familyInstance = new List<FamilyInstance>();
                                    foreach (Element element in list_DeviceInfo)
                                    {
                                        if (element is FamilyInstance)
                                        {
                                            FamilyInstance familyInstance = element as FamilyInstance;
                                            // The family name is read through the parameter named
                                            // 族 and matched by substring, so any family whose name
                                            // contains one of the fitting words is treated as that
                                            // fitting.
                                            string familyName = familyInstance.GetParameter("族").AsValueString();


                                            // Tees (三通) and crosses (四通) must be hosted on the
                                            // view's level, and their insertion point must match
                                            // the riser end in plan. Elbows (弯头) are matched
                                            // instead by any connector within 0.001 ft of the
                                            // riser end point; that test also compares Z.
                                            if (familyName.Contains("三通") || familyName.Contains("四通"))
                                            {
                                                if (familyInstance.LevelId == level.Id)
                                                {
                                                    XYZ point = familyInstance.GetPoint();
                                                    if (Math.Round(pipeEndPoint.X, 2) == Math.Round(point.X, 2) &&
                                                        Math.Round(pipeEndPoint.Y, 2) == Math.Round(point.Y, 2))
                                                    {
                                                        list_familyInstance.Add(familyInstance);
                                                    }
                                                }
                                            }
                                            else if (familyName.Contains("弯头"))
                                            {
                                                foreach (Connector connector in familyInstance.MEPModel.ConnectorManager.Connectors)
                                                {
                                                    if (connector.Origin.IsEqual(pipeEndPoint, 0.001))
                                                    {
                                                        list_familyInstance.Add(familyInstance);
                                                        // Stopping at the first matching connector adds each
                                                        // elbow to the list only once.
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // An exception in the sizing below is shown and swallowed, so
                                    // later rooms still run. A transaction started but left
                                    // uncommitted by such an exception is rolled back when its
                                    // using block disposes it.
                                    try
                                    {
                                        if (list_familyInstance != null && list_familyInstance.Count > 0)
                                        {
                                            List<Connector> list_connector = new List<Connector>();
                                            foreach (FamilyInstance item1 in list_familyInstance)
                                            {
                                                Connector boundConnector = null;
                                                string familyName = item1.GetParameter("族").AsValueString();
                                                // For an elbow, the outgoing connector is the first
                                                // one not at the riser end point, that is, the
                                                // elbow's far end. For tees and crosses, the
                                                // connector whose direction has exactly zero Z is
                                                // kept, meaning it faces sideways; if several
                                                // qualify, the last one enumerated wins. A Z of,
                                                // say, 1e-9 is not treated as zero.
                                                if (familyName.Contains("弯头"))
                                                {
                                                    foreach (Connector connector in item1.MEPModel.ConnectorManager.Connectors)
                                                    {
                                                        if (!connector.Origin.IsEqual(pipeEndPoint, 0.001))
                                                        {
                                                            boundConnector = connector;
                                                            break;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    foreach (Connector item2 in item1.MEPModel.ConnectorManager.Connectors)
                                                    {
                                                        if (item2.CoordinateSystem.BasisZ.Z == 0)
                                                        {
                                                            boundConnector = item2;
                                                        }
                                                    }
                                                }
                                                if (boundConnector != null)
                                                {
                                                    list_connector.Add(boundConnector);
                                                }
                                                else
                                                {
                                                    // A fitting without a usable connector is reported
                                                    // by its id and left out, while the other fittings
                                                    // still proceed.
                                                    catchMessage.AddLine("没有找到推算管径的连接口，请检查族" + item1.Id);
                                                }
                                            }

                                            // All diameter changes and new tags for this room go
                                            // into one transaction, which is committed only after
                                            // every collected connector has been processed.
                                            using (Transaction transaction = new Transaction(Doc, "修改管径"))
                                            {
                                                transaction.Start();
                                                if (list_connector != null && list_connector.Count > 0)
                                                {
                                                    foreach (var item1 in list_connector)
                                                    {
                                                        // CommonUtil.MainGetConnectorPipe expands the
                                                        // connector into a flat ParentPipe list. Both passes
                                                        // below read only this list and treat each entry's
                                                        // SubParentPipes as the entries that follow it
                                                        // downstream.
                                                        List<ParentPipe> parentPipeList = CommonUtil.MainGetConnectorPipe(item1, new List<ParentPipe>());
                                                        // Builds back links. For every entry named in
                                                        // another entry's SubParentPipes, NotParentPipes is
                                                        // replaced by a one-item list holding the entry that
                                                        // names it. Matching is by element id, and a later
                                                        // namer overwrites an earlier one, so each entry
                                                        // keeps at most one back link. Example: if A lists B
                                                        // and C, then B and C both get NotParentPipes = [A].
                                                        for (int i = 0; i < parentPipeList.Count; i++)
                                                        {
                                                            List<ParentPipe> pipeList = parentPipeList[i].SubParentPipes;
                                                            if (pipeList != null && pipeList.Count > 0)
                                                            {
                                                                for (int j = 0; j < pipeList.Count; j++)
                                                                {
                                                                    for (int k = 0; k < parentPipeList.Count; k++)
                                                                    {
                                                                        if (pipeList[j].Element.Id == parentPipeList[k].Element.Id)
                                                                        {
                                                                            parentPipeList[k].NotParentPipes = new List<ParentPipe>();
                                                                            parentPipeList[k].NotParentPipes.Add(parentPipeList[i]);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }

                                                        bool isHaveToilet;
                                                        int lastPosition;
                                                        // First pass: from each non-fitting entry, follow
                                                        // the back links to collect one downstream chain,
                                                        // then count the fixtures on that chain.
                                                        foreach (var item2 in parentPipeList)
                                                        {
                                                            FatherAndSon fatherAndSon = new FatherAndSon();
                                                            if (item2.Element is FamilyInstance)
                                                            {
                                                                continue;
                                                            }
                                                            else
                                                            {
                                                                // The counters reset for each starting entry, so
                                                                // each pipe is judged only by its own chain.
                                                                isHaveToilet = false;
                                                                lastPosition = 0;
                                                                List<ParentPipe> parentPipe = new List<ParentPipe>();
                                                                ParentPipe parentPipeItems = item2;
                                                                // The scan searches for an entry whose back link
                                                                // points at the current element. On a hit it appends
                                                                // that entry, makes it current, and sets i to -1 so
                                                                // the loop increment restarts the scan at 0. Only
                                                                // the first hit is followed at each step, so at a
                                                                // branch the chain takes one side. Example: with
                                                                // links B→A and C→B, starting from A gives the chain
                                                                // [B, C].
                                                                for (int i = 0; i < parentPipeList.Count; i++)
                                                                {
                                                                    if (parentPipeList[i].NotParentPipes != null && parentPipeList[i].NotParentPipes.Count > 0)
                                                                    {
                                                                        ParentPipe parentPipe3 = parentPipeList[i].NotParentPipes.First();
                                                                        if (parentPipe3.Element == parentPipeItems.Element)
                                                                        {
                                                                            parentPipe.Add(parentPipeList[i]);
                                                                            parentPipeItems = parentPipeList[i];
                                                                            i = -1;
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

                                                                if (parentPipe != null && parentPipe.Count > 0)
                                                                {
                                                                    // On the chain, a family name containing 便器 sets the
                                                                    // toilet flag and adds one. Names containing 面器, 地漏,
                                                                    // 清扫口 or 水槽 add one. Other families and all
                                                                    // non-family elements add nothing.
                                                                    foreach (var bound in parentPipe)
                                                                    {
                                                                        if (bound.Element is FamilyInstance)
                                                                        {
                                                                            FamilyInstance familyInstance = bound.Element as FamilyInstance;
                                                                            string toiletName = familyInstance.GetParameter("族").AsValueString();
                                                                            if (toiletName.Contains("便器"))
                                                                            {
                                                                                isHaveToilet = true;
                                                                                lastPosition++;
                                                                            }
                                                                            else if (toiletName.Contains("面器") || toiletName.Contains("地漏") || toiletName.Contains("清扫口") || toiletName.Contains("水槽"))
                                                                            {
                                                                                lastPosition++;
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
                                                                // Only entries that are pipes and pass
                                                                // IsHorizontal_Kz are resized and tagged; other
                                                                // entries keep their diameter.
                                                                if (item2.Element is Pipe)
                                                                {
                                                                    Pipe pipe2 = item2.Element as Pipe;
                                                                    if (pipe2.IsHorizontal_Kz())
                                                                    {
                                                                        // Chain rule: a toilet, or more than two counted
                                                                        // fixtures, gives 100 mm; otherwise the pipe gets 75
                                                                        // mm. Example: a basin, a floor drain and a cleanout
                                                                        // count 3, and 3 > 2 selects 100 mm; two counted
                                                                        // fixtures give 75 mm. The millimetre value is
                                                                        // converted before it is written to the 直径
                                                                        // parameter.
                                                                        if (lastPosition > 2 | isHaveToilet)
                                                                        {
                                                                            //修改管径
                                                                            pipe2.GetParameter("直径").Set(JtUnitConversion.MmToFoot(100));
                                                                        }
                                                                        else
                                                                        {
                                                                            //修改管径
                                                                            pipe2.GetParameter("直径").Set(JtUnitConversion.MmToFoot(75));
                                                                        }
                                                                        // Searches every pipe tag in the document for one
                                                                        // attached to this pipe, so a pipe that already
                                                                        // carries a tag gets no second one from this code.
                                                                        IndependentTag independentTag = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_PipeTags)
                                                                        .OfClass(typeof(IndependentTag)).Cast<IndependentTag>().Where(i => i.TaggedLocalElementId == pipe2.Id).FirstOrDefault();
                                                                        if (independentTag == null)
                                                                        {
                                                                            // The tag is not placed in the active view. The
                                                                            // pipe, the view GetViewPlan returns for the name
                                                                            // 给排水出图, and the tag type name 管道尺寸标记-0.8 are handed
                                                                            // to TestClass2.createLabel.
                                                                            View view3 = pipe2.GetViewPlan(Doc, null, "给排水出图");
                                                                            TestClass2.createLabel(pipe2, "管道尺寸标记-0.8", view3, Doc);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }

                                                        // Second pass: it runs after the first for the same
                                                        // connector and sets the diameter of every
                                                        // horizontal pipe entry again. Its rule therefore
                                                        // decides the final size, while the tags are what
                                                        // remains from the first pass.
                                                        if (parentPipeList == null || parentPipeList.Count == 0)
                                                        {
                                                            // item1.Owner is the fitting that owns the
                                                            // connector, so the message names that fitting.
                                                            catchMessage.AddLine("没有找到有此族连接的设备，请检查" + item1.Owner.Id);
                                                        }
                                                        else
                                                        {
                                                            //此项管道连接的管道
                                                            Dictionary<ParentPipe, List<ParentPipe>> dict_PipeAndConn = new Dictionary<ParentPipe, List<ParentPipe>>();
                                                            // For each entry, outerPipeList collects all
                                                            // descendants level by level. It starts from the
                                                            // direct SubParentPipes, then looks up each
                                                            // current-level entry in parentPipeList by element
                                                            // id and takes that entry's SubParentPipes as the
                                                            // next level, stopping when a level comes back
                                                            // empty. Example: A has [B], B has [C, D], and C and
                                                            // D have none, so A maps to [B, C, D]. An entry with
                                                            // no SubParentPipes maps to an empty list.
                                                            foreach (var item2 in parentPipeList)
                                                            {
                                                                var outerPipeList = new List<ParentPipe>();
                                                                if (item2.SubParentPipes != null && item2.SubParentPipes.Count > 0)
                                                                {
                                                                    var pipeList = item2.SubParentPipes;
                                                                    outerPipeList.AddRange(pipeList);
                                                                    List<ParentPipe> list_subParentPipe = new List<ParentPipe>();
                                                                    while (true)
                                                                    {
                                                                        list_subParentPipe.Clear();
                                                                        for (int i = 0; i < pipeList.Count; i++)
                                                                        {
                                                                            foreach (var bound in parentPipeList)
                                                                            {
                                                                                if (pipeList[i].Element.Id == bound.Element.Id)
                                                                                {
                                                                                    if (bound.SubParentPipes != null && bound.SubParentPipes.Count > 0)
                                                                                    {
                                                                                        list_subParentPipe.AddRange(bound.SubParentPipes);
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        continue;
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                        if (list_subParentPipe != null && list_subParentPipe.Count > 0)
                                                                        {
                                                                            foreach (var bound in list_subParentPipe)
                                                                            {
                                                                                outerPipeList.Add(bound);
                                                                            }
                                                                            pipeList.Clear();
                                                                            foreach (var bound in list_subParentPipe)
                                                                            {
                                                                                pipeList.Add(bound);
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            break;
                                                                        }
                                                                    }
                                                                    dict_PipeAndConn.Add(item2, outerPipeList);
                                                                }
                                                                else
                                                                {
                                                                    dict_PipeAndConn.Add(item2, outerPipeList);
                                                                }
                                                            }
                                                            StringBuilder stringBuilder = new StringBuilder();
                                                            // Second-pass rule: while scanning a horizontal
                                                            // pipe's descendants, the first family whose name
                                                            // contains 便器 forces 100 mm and ends the scan. Names
                                                            // with 面器 or 水槽 add one; floor drains and cleanouts
                                                            // are not counted here, unlike in the first pass.
                                                            // Three or more counted fixtures also give 100 mm.
                                                            // Example: two 面器 and one 水槽 give a count of 3, so
                                                            // 100 mm; two 面器 alone give 75 mm.
                                                            foreach (var item2 in dict_PipeAndConn)
                                                            {
                                                                if (item2.Key.Element is Pipe)
                                                                {
                                                                    Pipe pipe2 = item2.Key.Element as Pipe;
                                                                    if (pipe2.IsHorizontal_Kz())
                                                                    {
                                                                        bool haveToilet = false;
                                                                        int position = 0;
                                                                        if (item2.Value != null && item2.Value.Count > 0)
                                                                        {
                                                                            foreach (var bound in item2.Value)
                                                                            {
                                                                                if (bound.Element is FamilyInstance)
                                                                                {
                                                                                    FamilyInstance familyInstance = bound.Element as FamilyInstance;
                                                                                    string toiletName = familyInstance.GetParameter("族").AsValueString();
                                                                                    if (toiletName.Contains("便器"))
                                                                                    {
                                                                                        haveToilet = true;
                                                                                        break;
                                                                                    }
                                                                                    else if (toiletName.Contains("面器") || toiletName.Contains("水槽"))
                                                                                    {
                                                                                        position++;
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                        if (haveToilet || position >= 3)
                                                                        {
                                                                            //修改管径
                                                                            pipe2.GetParameter("直径").Set(JtUnitConversion.MmToFoot(100));
                                                                            stringBuilder.Append(((pipe2.Id))+";");
                                                                        }
                                                                        else
                                                                        {
                                                                            //修改管径
                                                                            pipe2.GetParameter("直径").Set(JtUnitConversion.MmToFoot(75));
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
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // Reached when no fitting yielded a connector; the
                                                    // transaction, which holds no changes, is still
                                                    // committed.
                                                    catchMessage.AddLine("没有找到推算管径的连接口");
                                                }
                                                transaction.Commit();
                                            }
                                        }
                                    }
                                    catch (Exception exception)
                                    {
                                        exception.ShowExceptionMessage();
                                    }
                                }
                            }
                            else
                            {
                                // Without a riser, a balcony ends here with no message. Any other
                                // room borrows a riser from the rooms that JtRoom.GetVerticalRooms
                                // returns for its point.
                                if (!item.IsBalcony())
                                {
                                    //寻找本房间的立管
                                    XYZ LowPisition = item.GetPoint();
                                    List<Room> roomsAll = JtRoom.GetVerticalRooms(Doc, LowPisition);
                                    foreach (var bound in roomsAll)
                                    {
                                        SewageVentRiserCmd.RoomPipingInformation roomPipingInfor = new SewageVentRiserCmd.RoomPipingInformation();
                                        SewageVentRiserCmd.RevitDateGet(Doc, bound.Id, roomPipingInfor);
                                        // The first of those rooms whose stored id resolves to a
                                        // Pipe ends the search, and that pipe becomes this room's
                                        // riser.
                                        if (roomPipingInfor.pipeId != null)
                                        {
                                            pipe = Doc.GetElement(new ElementId(int.Parse(roomPipingInfor.pipeId))) as Pipe;
                                            if (pipe != null && pipe.Id != null)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    if (pipe != null && pipe.Id != null)
                                    {
                                        // continue reruns the while loop, which now takes the
                                        // first branch with the borrowed riser.
                                        continue;
                                    }
                                    // Reached only when none of the returned rooms yields a pipe;
                                    // the room is then reported by its id.
                                    catchMessage.AddLine("该房间内没有立管，请检查" + item.Id);
                                }
                            }
                            // Ends work on this room after the sizing branch or after a riser
                            // search that found nothing.
                            break;
                        }
                    }
                    else
                    {
                        // Rooms outside the wet-room filter are left untouched.
                        continue;
                    }
                }
                // Assimilate merges the per-room transactions committed above into one undo entry
                // under the group's name.
                transactionGroup.Assimilate();
            }
            StopWatchUtil.Stop();

        }
        /// <summary>
        /// 获取房间内的污水管、管道
        /// </summary>
        /// <param name="room"></param>
        /// <returns></returns>
        public static List<Element> PipeInsideTheRoomBoundary(Element room, Document Doc, View view)
        {
            // Only the plan extents of the room's bounding box in this view are used; the height
            // of the search comes from the view's level instead.
            BoundingBoxXYZ roomBoundingBoxXyz = room.get_BoundingBox(view);
            Level level = view.GenLevel;
            // The level elevation is read, in internal feet, through the parameter named 立面.
            var maxZ = level.GetParameter("立面").AsDouble();
            // The band spans 3 ft below to 3 ft above the level. Example: an elevation of 9.84 ft
            // gives Z from 6.84 to 12.84 ft, about 0.9 m on each side.
            XYZ minPoint = new XYZ(roomBoundingBoxXyz.Min.X, roomBoundingBoxXyz.Min.Y, maxZ - 3); //最低Z值
            XYZ maxPoint = new XYZ(roomBoundingBoxXyz.Max.X, roomBoundingBoxXyz.Max.Y, maxZ + 3); //最高Z值
            Outline outline = new Outline(minPoint, maxPoint);
            var boundingBoxIntersectsFilter = new BoundingBoxIntersectsFilter(outline);
            // Collecting with the view id limits the result to elements visible in that view. The
            // filter keeps every element whose bounding box touches the outline, whatever its
            // category, so callers pick out the pipes and family instances themselves.
            FilteredElementCollector collector = new FilteredElementCollector(Doc, view.Id);
            List<Element> list_result = collector.WherePasses(boundingBoxIntersectsFilter).ToList();
            return list_result;
        }
    }

    /// <summary>
    /// Plain data holder with no behavior: a ParentPipe, an integer count and a toilet flag, all
    /// stored as auto-properties.
    /// </summary>
    public class FatherAndSon
    {
        public FatherAndSon()
        {
        }
        public ParentPipe parentPipe { get; set; }
        public int number { get; set; }
        public bool isHaveToilet { get; set; }

    }
}
