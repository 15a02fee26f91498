/*
 * Places cold-water and hot-water angle valve family instances at the supply connectors of
 * plumbing fixtures in a Revit document and records which fixture and connector each valve serves.
 * The Document/fixture overload checks existing valves and passes room groups of fixtures to
 * CreateInstanceCom. The Document/Room overload sets the static level, plan view, elevation and
 * helper, then calls the static CreateInstancesByPoint for each fixture connector. That method
 * casts a ray to find a host wall, falls back to side walls through IsSideAppro and IsCorrect when
 * IsWallAccord rejects a wall, shifts the point away from wall ends and nearby equipment, then
 * creates and rotates the valve.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.ResidentialWaterMonomer.FormUtil.entity;
using ObnoRex.ResidentialWaterMonomer.InDoorFunction.Common;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;

namespace ObnoRex.ResidentialWaterMonomer.InDoorFunction.utils
{
    /// <summary>
    /// 创建角阀
    /// </summary>
    public static class CreateAngleValueUtil
    {
        /// <summary>
        /// Helper that supplies GetInterWallAndPoint to CreateInstancesByPoint and IsSideAppro.
        /// Only the room-based overload assigns it, so those two methods depend on that overload
        /// having run first.
        /// </summary>
        private static CreateInstanceCom createInstanceCom = null;

        /// <summary>
        /// Plan view found by the room-based overload on the first room's level; it is used to
        /// collect doors and windows and is passed on to IsWallAccord.
        /// </summary>
        private static ViewPlan viewPlan = null;

        /// <summary>
        /// Level of the first room passed to the room-based overload; CreateInstancesByPoint hosts
        /// every new valve on it, and equipment on other levels is left out of the obstacle map.
        /// </summary>
        private static Level roomLevel = null;

        /// <summary>
        /// 创建角阀
        /// </summary>
        /// <param name="familyInstances">添加角阀的设备</param>
        /// <param name="angleValueLists">已添加角阀的设备</param>
        /// <param name="cathMessage">后台错误日志</param>
        /// <param name="userMessage">前台错误日志</param>
        public static void CreateAngleValuesInstance(Document Doc, List<FamilyInstance> familyInstances, List<FamilyInstance> angleValueLists, out StringBuilder cathMessage, out StringBuilder userMessage, out List<Elemente> els)
        {
            // The out values are created before the try block, so callers always receive non-null
            // builders and a list, even when an exception is caught.
            els = new List<Elemente>();
            cathMessage = new StringBuilder();
            userMessage = new StringBuilder();
            try
            {
                // The group gathers the symbol activations and every creation transaction into one
                // undo step when Assimilate is called at the end.
                using (TransactionGroup transactionGroup = new TransactionGroup(Doc, "创建"))
                {
                    transactionGroup.Start();
                    // Both the cold and the hot valve symbols must exist before anything is
                    // placed; if either is missing, a user message is added and the method returns
                    // without creating any valves.
                    FamilySymbol waterSymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "角阀-冷水");
                    if (waterSymbol == null)
                    {
                        JtString.AddLine(userMessage, "请查看,项目中是否包含角阀-冷水的族");
                        // Returning here leaves the group unassimilated, so disposing it at the
                        // end of the using block rolls back the group rather than keeping its
                        // changes.
                        return;
                    }
                    // A family symbol must be active before instances of it can be placed, and
                    // activation needs its own transaction inside the group.
                    if (!waterSymbol.IsActive)
                    {
                        using (Transaction transaction = new Transaction(Doc, "激活族"))
                        {
                            transaction.Start();
                            waterSymbol.Activate();
                            transaction.Commit();
                        }
                    }
                    FamilySymbol hotWaterSymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "角阀-热水");
                    if (hotWaterSymbol == null)
                    {
                        JtString.AddLine(userMessage, "请查看,项目中是否包含角阀-热水的族");
                        return;
                    }
                    if (!hotWaterSymbol.IsActive)
                    {
                        using (Transaction transaction = new Transaction(Doc, "激活族"))
                        {
                            transaction.Start();
                            hotWaterSymbol.Activate();
                            transaction.Commit();
                        }
                    }
                    // Each fixture is handled twice: once for connector 1 with the cold symbol and
                    // once for connector 2 with the hot symbol, and the two passes follow the same
                    // steps.
                    foreach (FamilyInstance instance in familyInstances)
                    {
                        double offset = GetAngleValueOffet(instance);
                        // A fixture without a connector 1 is skipped for cold water but still goes
                        // through the hot-water pass below.
                        Connector waterCon = WaterFamilyInstance.GetInstanceConnector(instance, 1);
                        if (waterCon != null)
                        {
                            bool isExist = false;
                            // A valve counts as already placed when its stored record names this
                            // fixture as MemberId and this connector's id as MemberConId, the same
                            // pair that the room-based overload writes after it creates a valve.
                            foreach (FamilyInstance angleValue in angleValueLists)
                            {
                                DFAngleValueInfoEntity dFAngleValueInfoEntity = new DFAngleValueInfoEntity();
                                StoreDateInfoRepair.RevitDateGet(Doc, angleValue.Id, dFAngleValueInfoEntity);
                                if (dFAngleValueInfoEntity != null)
                                {
                                    // MemberId is stored as text, so it is parsed back to an
                                    // integer id; text that is not numeric throws, and the outer
                                    // catch records the exception.
                                    ElementId memberId = new ElementId(Convert.ToInt32(dFAngleValueInfoEntity.MemberId));
                                    if (memberId == instance.Id && dFAngleValueInfoEntity.MemberConId == waterCon.Id.ToString())
                                    {
                                        isExist = true;
                                        break;
                                    }
                                }
                            }
                            // Fixtures are regrouped by room for every connector. Fixtures with no
                            // room are grouped under an invalid id.
                            Dictionary<ElementId, List<FamilyInstance>> keyValues = new Dictionary<ElementId, List<FamilyInstance>>();
                            foreach (FamilyInstance c in familyInstances)
                            {
                                ElementId room = c.Room != null ? c.Room.Id : ElementId.InvalidElementId;
                                FamilyInstance fInstance = c;
                                if (!keyValues.Keys.Contains(room))
                                {
                                    keyValues.Add(room, new List<FamilyInstance>() { fInstance });
                                }
                                else
                                {
                                    keyValues[room].Add(fInstance);
                                }
                            }
                            // Creation runs only when no recorded valve matched, so a connector
                            // that already has a valve gets no second one.
                            if (!isExist)
                            {
                                bool isOk = isExist;
                                foreach (KeyValuePair<ElementId, List<FamilyInstance>> pair in keyValues)
                                {
                                    // Each room group is passed with this fixture's connector and
                                    // its origin, so the connector location is the same for every
                                    // group.
                                    isOk = new CreateInstanceCom().CreateInstancesByPoint(Doc, pair.Value, waterSymbol, out var catchmessge,
                                        out var usermessage, out List<Elemente> elses, waterCon, waterCon.Origin);
                                    // Elements reported by every group call are added to the
                                    // caller's list, whether or not that call succeeded.
                                    if (elses != null && elses.Count > 0)
                                    {
                                        foreach (var ele in elses)
                                        {
                                            els.Add(ele);
                                        }
                                    }
                                    // Messages from a room group are copied into the caller's
                                    // builders only when that group's call returned true.
                                    if (isOk)
                                    {
                                        JtString.AddLine(cathMessage, catchmessge);
                                        JtString.AddLine(userMessage, usermessage);
                                    }
                                }
                            }
                        }
                        // The hot-water pass repeats the cold-water steps with connector 2 and the
                        // hot symbol, and its duplicate check is separate from the cold one.
                        Connector hotWaterCon = WaterFamilyInstance.GetInstanceConnector(instance, 2);
                        if (hotWaterCon != null)
                        {
                            bool isExist = false;
                            foreach (FamilyInstance angleValue in angleValueLists)
                            {
                                DFAngleValueInfoEntity dFAngleValueInfoEntity = new DFAngleValueInfoEntity();
                                StoreDateInfoRepair.RevitDateGet(Doc, angleValue.Id, dFAngleValueInfoEntity);
                                if (dFAngleValueInfoEntity != null)
                                {
                                    ElementId memberId = new ElementId(Convert.ToInt32(dFAngleValueInfoEntity.MemberId));
                                    if (memberId == instance.Id && dFAngleValueInfoEntity.MemberConId == hotWaterCon.Id.ToString())
                                    {
                                        isExist = true;
                                        break;
                                    }
                                }
                            }
                            Dictionary<ElementId, List<FamilyInstance>> keyValues = new Dictionary<ElementId, List<FamilyInstance>>();
                            foreach (FamilyInstance c in familyInstances)
                            {
                                ElementId room = c.Room != null ? c.Room.Id : ElementId.InvalidElementId;
                                FamilyInstance fInstance = c;
                                if (!keyValues.Keys.Contains(room))
                                {
                                    keyValues.Add(room, new List<FamilyInstance>() { fInstance });
                                }
                                else
                                {
                                    keyValues[room].Add(fInstance);
                                }
                            }
                            // As in the cold pass, an existing record for this fixture and
                            // connector skips creation for every room group.
                            if (!isExist)
                            {
                                foreach (KeyValuePair<ElementId, List<FamilyInstance>> pair in keyValues)
                                {
                                    bool isOk = new CreateInstanceCom().CreateInstancesByPoint(Doc, pair.Value, hotWaterSymbol, out var catchmessge,
                                        out var usermessage, out List<Elemente> elses, hotWaterCon, hotWaterCon.Origin);
                                    if (elses != null && elses.Count > 0)
                                    {
                                        foreach (var ele in elses)
                                        {
                                            els.Add(ele);
                                        }
                                    }
                                    if (isOk)
                                    {
                                        JtString.AddLine(cathMessage, catchmessge);
                                        JtString.AddLine(userMessage, usermessage);
                                    }
                                }
                            }
                        }
                    }
                    // Assimilate merges the committed inner transactions into a single undo entry
                    // named by the group.
                    transactionGroup.Assimilate();
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from a failed lookup above, ends up in the back-end
                // log; userMessage keeps only what was added before the failure.
                JtString.AddLine(cathMessage, JtException.ExceptionMessage(ex));
            }
        }
        /// <summary>
        /// 创建角阀
        /// </summary>
        /// <param name="rooms">添加角阀的房间</param>
        public static void CreateAngleValuesInstance(Document Doc, List<Room> rooms, out StringBuilder cathMessage, out StringBuilder userMessage, out List<Elemente> elses)
        {
            cathMessage = new StringBuilder();
            userMessage = new StringBuilder();
            elses = new List<Elemente>();
            try
            {
                // Everything below, including activations and one transaction for each created
                // valve, is merged into one undo step by Assimilate at the end.
                using (TransactionGroup transactionGroup = new TransactionGroup(Doc, "创建"))
                {
                    transactionGroup.Start();
                    // The fresh helper is stored in the static field because
                    // CreateInstancesByPoint and IsSideAppro read it from there rather than from a
                    // parameter.
                    createInstanceCom = new CreateInstanceCom();
                    FamilySymbol waterSymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "角阀-冷水");
                    if (waterSymbol == null)
                    {
                        JtString.AddLine(userMessage, "请查看,项目中是否包含角阀-冷水的族");
                        return;
                    }
                    if (!waterSymbol.IsActive)
                    {
                        using (Transaction transaction = new Transaction(Doc, "激活族"))
                        {
                            transaction.Start();
                            waterSymbol.Activate();
                            transaction.Commit();
                        }
                    }
                    FamilySymbol hotWaterSymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "角阀-热水");
                    if (hotWaterSymbol == null)
                    {
                        JtString.AddLine(userMessage, "请查看,项目中是否包含角阀-热水的族");
                        return;
                    }
                    if (!hotWaterSymbol.IsActive)
                    {
                        using (Transaction transaction = new Transaction(Doc, "激活族"))
                        {
                            transaction.Start();
                            hotWaterSymbol.Activate();
                            transaction.Commit();
                        }
                    }
                    // Every room is treated as lying on the first room's level; an empty list
                    // makes First throw, and the outer catch records the exception before anything
                    // is placed.
                    roomLevel = rooms.First().Level;
                    // Doors and windows are collected from the plan view this call returns, so
                    // openings missing from that view are ignored in the wall checks.
                    viewPlan = JtElement.GetViewPlan(roomLevel, Doc,null, "给排水建模平面");
                    // The shared z is the level elevation; all rays and wall intersections in the
                    // placement methods are flattened to this height.
                    z = roomLevel.Elevation;
                    BuiltInCategory[] catrgories = { BuiltInCategory.OST_Windows, BuiltInCategory.OST_Doors };
                    List<FamilyInstance> winInstances = JtFilter.GetFilter(Doc, catrgories, viewPlan.Id).Cast<FamilyInstance>().ToList();
                    foreach (Room room in rooms)
                    {
                        // Only bathrooms, washrooms, balconies and rooms whose name contains 厨 but
                        // not 西 receive valves; other rooms are skipped entirely.
                        if (JtRoom.IsBathroom(room) || JtRoom.IsWashRoom(room) || JtRoom.IsBalcony(room) || (JtRoom.GetName(room).Contains("厨") && !JtRoom.GetName(room).Contains("西")))
                        {
                            List<FamilyInstance> angleValues = new List<FamilyInstance>();
                            List<ElementId> elementIds = JtRoom.GetAllElements(room, Doc);
                            List<ElementId> equipments = new List<ElementId>();
                            foreach (var elementId in elementIds)
                            {
                                // Elements of category -2008049 and families whose name contains
                                // 厨房台面 are left out of the equipment list, so they never push a
                                // valve aside in the obstacle step.
                                if (!(Doc.GetElement(elementId).Category.Id.IntegerValue == -2008049 ||
                                    (Doc.GetElement(elementId) as FamilyInstance).Symbol.FamilyName.Contains("厨房台面")))
                                {
                                    equipments.Add(elementId);
                                }
                            }
                            if (elementIds != null)
                            {
                                // The map links each equipment id to the outline curves of its
                                // bounding box; CreateInstancesByPoint uses these outlines to move
                                // a valve out of another element's footprint.
                                Dictionary<ElementId, List<Curve>> keyValuePairs = new Dictionary<ElementId, List<Curve>>();
                                foreach (var elementId in equipments)
                                {
                                    Element element = Doc.GetElement(elementId);
                                    if (!element.IsValid(Doc))
                                    {
                                        continue;
                                    }
                                    // Equipment whose LevelId differs from the shared level is
                                    // skipped; a null LevelId passes this check and is kept.
                                    ElementId id = element.LevelId;
                                    if (id != null)
                                    {
                                        if (roomLevel.Id != id)
                                        {
                                            continue;
                                        }
                                    }
                                    // Duplicate ids in the room's element list are added to the
                                    // map only once.
                                    if (keyValuePairs.Keys.Contains(elementId))
                                    {
                                        continue;
                                    }
                                    List<Line> lines = JtFamilyInstance.GetBoxLines(element as FamilyInstance, Doc);
                                    keyValuePairs.Add(elementId, lines.GetCurvesByLines());
                                }
                                // Wall and curve pairs of this room are the only candidates
                                // searched for a host wall.
                                List<Dictionary<Wall, Curve>> wallCurves = JtRoom.GetWallAndCurve(room, Doc);
                                foreach (var elementId in elementIds)
                                {
                                    FamilyInstance instance = Doc.GetElement(elementId) as FamilyInstance;
                                    // Valves already in the room are collected by family name so
                                    // that CreateInstancesByPoint can match their stored records
                                    // against each fixture connector.
                                    if (instance.Symbol.FamilyName.Contains("角阀"))
                                    {
                                        angleValues.Add(instance);
                                    }
                                }
                                foreach (var elementId in elementIds)
                                {
                                    FamilyInstance instance = Doc.GetElement(elementId) as FamilyInstance;
                                    string familyName = instance.Symbol.FamilyName;
                                    // Valves are placed only for fixtures whose family name
                                    // contains one of these six substrings; other fixtures in the
                                    // room get none.
                                    if (familyName.Contains("坐便器") || familyName.Contains("蹲便器") || familyName.Contains("洗面器") ||
                                    familyName.Contains("集热器水箱-立式") || familyName.Contains("集热器水箱-卧式")
                                    || familyName.Contains("厨房水槽"))
                                    {
                                        // The mounting height depends on the fixture family; see
                                        // GetAngleValueOffet for the values in millimetres.
                                        double offset = GetAngleValueOffet(instance);
                                        Connector waterCon = WaterFamilyInstance.GetInstanceConnector(instance, 1);
                                        if (waterCon != null)
                                        {
                                            // The cold valve uses connector 1; isExist comes back
                                            // true when a stored record already links a valve to
                                            // this fixture and connector.
                                            FamilyInstance instance1 = CreateInstancesByPoint(Doc, instance, angleValues, waterCon, wallCurves, winInstances, room, keyValuePairs, waterSymbol,
                                                out var userMess, out var catchMess, offset, out bool isExist);
                                            if (instance1 != null)
                                            {
                                                try
                                                {
                                                    Connector con = WaterFamilyInstance.GetInstanceConnector(instance, 1);
                                                    DFAngleValueInfoEntity dFAngleValueInfo = new DFAngleValueInfoEntity();
                                                    dFAngleValueInfo.ElementId = instance1.Id.ToString();
                                                    dFAngleValueInfo.MemberId = instance.Id.ToString();
                                                    dFAngleValueInfo.MemberConId = con.Id.ToString();
                                                    // Recording the valve id, fixture id and connector
                                                    // id on the new valve is what lets later runs of
                                                    // either overload detect it and skip the connector.
                                                    StoreDateInfoRepair.RevitDateSet(Doc, instance1.Id, dFAngleValueInfo);

                                                }
                                                catch (Exception ex)
                                                {
                                                    JtString.AddLine(cathMessage, JtException.ExceptionMessage(ex));
                                                }
                                            }
                                            else if (instance1 == null && !isExist)
                                            {
                                                // A null result without an existing valve is treated
                                                // as a failure: the messages are logged and the
                                                // fixture is added to the output list with its id
                                                // and family name.
                                                JtString.AddLine(cathMessage, userMess);
                                                JtString.AddLine(userMessage, instance.Id + "冷水角阀创建失败:");
                                                Elemente ele = new Elemente();
                                                ele.Id = instance.Id.IntegerValue;
                                                // The family name is read through the parameter
                                                // named 族; a fixture without that parameter would
                                                // throw and be caught by the outer handler.
                                                ele.Name = instance.GetParameter("族").AsValueString();
                                                elses.Add(ele);
                                                JtString.AddLine(userMessage, catchMess);
                                            }
                                        }
                                        // The hot valve follows the same steps with connector 2,
                                        // so a fixture can end up with one, both or neither valve.
                                        Connector hotWaterCon = WaterFamilyInstance.GetInstanceConnector(instance, 2);
                                        if (hotWaterCon != null)
                                        {
                                            FamilyInstance instance1 = CreateInstancesByPoint(Doc, instance, angleValues, hotWaterCon, wallCurves, winInstances, room, keyValuePairs, hotWaterSymbol,
                                                out var userMess, out var catchMess, offset, out bool isExist);
                                            if (instance1 != null)
                                            {
                                                try
                                                {
                                                    Connector con = WaterFamilyInstance.GetInstanceConnector(instance, 2);
                                                    DFAngleValueInfoEntity dFAngleValueInfo = new DFAngleValueInfoEntity();
                                                    dFAngleValueInfo.ElementId = instance1.Id.ToString();
                                                    dFAngleValueInfo.MemberId = instance.Id.ToString();
                                                    dFAngleValueInfo.MemberConId = con.Id.ToString();
                                                    StoreDateInfoRepair.RevitDateSet(Doc, instance1.Id, dFAngleValueInfo);
                                                }
                                                catch (Exception ex)
                                                {
                                                    JtString.AddLine(cathMessage, JtException.ExceptionMessage(ex));
                                                }
                                            }
                                            else if (instance1 == null && !isExist)
                                            {
                                                JtString.AddLine(cathMessage, userMess);
                                                JtString.AddLine(userMessage, instance.Id + "热水角阀创建失败:");
                                                Elemente ele = new Elemente();
                                                ele.Id = instance.Id.IntegerValue;
                                                ele.Name = instance.GetParameter("族").AsValueString();
                                                elses.Add(ele);
                                                JtString.AddLine(userMessage, catchMess);
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                    // Assimilate runs only when the loop finishes; an exception before this point
                    // reaches the catch and the group is disposed without being assimilated.
                    transactionGroup.Assimilate();
                }
            }
            catch (Exception exception)
            {
                // Exceptions from the whole pass, including room and element lookups, are logged
                // to the back-end builder only.
                JtString.AddLine(cathMessage, JtException.ExceptionMessage(exception));
            }
        }

        /// <summary>
        /// Working elevation in internal units; it stays at -1 until the room-based overload sets
        /// it to the level elevation, and the placement methods flatten points to it.
        /// </summary>
        public static double z = -1;
        /// <summary>
        /// 创建角阀
        /// </summary>
        public static FamilyInstance CreateInstancesByPoint(Document Doc, FamilyInstance baseInstance, List<FamilyInstance> angleValueLists, Connector con, List<Dictionary<Wall, Curve>> outWallsCurves, List<FamilyInstance> winDoorInstances, Room room, Dictionary<ElementId, List<Curve>> keyValuePairs, FamilySymbol needSymbol
            , out StringBuilder cathMessage, out StringBuilder userMessage, double offset, out bool isExist)
        {
            FamilyInstance instance = null;
            cathMessage = new StringBuilder();
            userMessage = new StringBuilder();
            isExist = false;
            try
            {
                // Same duplicate check as in the fixture overload: a stored record with this
                // fixture id and this connector id means the connector already has a valve.
                bool isDuandian = false;
                foreach (FamilyInstance angleValue in angleValueLists)
                {
                    DFAngleValueInfoEntity dFAngleValueInfoEntity = new DFAngleValueInfoEntity();
                    StoreDateInfoRepair.RevitDateGet(Doc, angleValue.Id, dFAngleValueInfoEntity);
                    if (dFAngleValueInfoEntity != null)
                    {
                        ElementId memberId = new ElementId(Convert.ToInt32(dFAngleValueInfoEntity.MemberId));
                        if (memberId == baseInstance.Id && dFAngleValueInfoEntity.MemberConId == con.Id.ToString())
                        {
                            isDuandian = true;
                            break;
                        }
                    }
                }
                // When a valve exists nothing is created, and isExist is set to true in the else
                // branch so the caller does not report a failure.
                if (!isDuandian)
                {
                    Wall wall1 = null;
                    Wall wall2 = null;
                    XYZ placePoint = null;
                    // Placement starts by casting a ray from the connector origin along the
                    // fixture's facing direction to find the wall in front of it.
                    XYZ instanceVector = baseInstance.FacingOrientation.GetNormal();
                    XYZ referPoint = con.Origin;
                    // The ray is 10 internal units long and lies at the shared height z, so walls
                    // are found only when their curves meet it at that height.
                    Line line = Line.CreateBound(referPoint.UniteZ(z), referPoint.GetExtendPoint(instanceVector, 10).UniteZ(z));
                    createInstanceCom.GetInterWallAndPoint(outWallsCurves, line, ref placePoint, ref wall1);
                    // A missing wall only adds a message; the method goes on, and a later failure
                    // is left to the outer catch.
                    if (wall1 == null)
                    {
                        JtString.AddLine(userMessage, "请查看,未找到放置墙");
                    }

                    // The first wall is kept when no door or window opening on it contains the hit
                    // point below the valve height; otherwise the side walls are searched.
                    bool isAccord = IsWallAccord(Doc, winDoorInstances, wall1, viewPlan, placePoint, offset);
                    if (!isAccord)
                    {
                        // IsSideAppro may replace wall1 and placePoint with a side wall and its
                        // hit point, and it replaces userMessage with its own messages.
                        IsSideAppro(Doc, instanceVector, referPoint, outWallsCurves, winDoorInstances, viewPlan, offset, out userMessage, ref wall1, ref placePoint);
                    }
                    else
                    {
                        // wall2 is set only when the facing wall was accepted; later it serves as
                        // the flag for the toilet adjustment.
                        wall2 = wall1;
                    }
                    Curve wallCurve = null;
                    // The curve paired with the chosen wall is looked up in the room's wall map;
                    // the search stops at the first match.
                    foreach (var keyValue in outWallsCurves)
                    {
                        bool yon = false;
                        foreach (var keyPair in keyValue)
                        {
                            if (keyPair.Key.Id == wall1.Id)
                            {
                                wallCurve = keyPair.Value;
                                yon = true;
                                break;
                            }
                        }
                        if (yon)
                        {
                            break;
                        }
                    }

                    // Curves collinear with the host wall within 0.7 mm, other than the wall's own
                    // curve, are gathered with it, so HandleCurves works on the whole straight run
                    // of wall.
                    List<Curve> isCurves = new List<Curve>();
                    foreach (var items in outWallsCurves)
                    {
                        foreach (var keyValue in items)
                        {
                            if (keyValue.Value.IsEqual(wallCurve, 0.01))
                            {
                                continue;
                            }
                            if (keyValue.Value.GetLine().IsCollinear(wallCurve.GetLine(), 0.7 / 304.8))
                            {
                                isCurves.Add(keyValue.Value);
                            }
                        }
                    }
                    isCurves.Add(wallCurve);
                    StringBuilder catchMess = null;
                    // The first curve left after HandleCurves becomes the reference line used for
                    // the end-distance check below.
                    isCurves.HandleCurves(ref catchMess);
                    wallCurve = isCurves.First();

                    // proPoint is the tessellated point of the wall curve nearest to the placement
                    // point.
                    XYZ proPoint = null;
                    double max = double.MaxValue;
                    foreach (var point in wallCurve.Tessellate())
                    {
                        double distance = point.DistanceTo(placePoint);
                        if (distance < max)
                        {
                            max = distance;
                            proPoint = point;
                        }
                    }
                    // proPoint1 is the first tessellated point that differs from proPoint, so
                    // line1 points along the wall away from the nearest point.
                    XYZ proPoint1 = null;
                    foreach (var point in wallCurve.Tessellate())
                    {
                        if (!point.IsEqual(proPoint, 0.001))
                        {
                            proPoint1 = point;
                            break;
                        }
                    }
                    Line line1 = Line.CreateBound(proPoint, proPoint1);
                    // A point within 40 mm of the nearest wall point is moved 50 mm along line1;
                    // for example, a point 30 mm from that point ends up about 80 mm from it.
                    if (placePoint.DistanceTo(proPoint.UniteZ(placePoint.Z)) < 40.0 / 304.8)
                    {
                        placePoint = placePoint + line1.Direction * 50.0 / 304.8;
                    }
                    // Each piece of equipment other than the fixture itself is checked once, in
                    // dictionary order, and each hit moves the point 100 mm along line1.
                    foreach (var keyValue in keyValuePairs)
                    {
                        if (baseInstance.Id.IsEquals(keyValue.Key))
                        {
                            continue;
                        }
                        Element element = Doc.GetElement(keyValue.Key);
                        // The equipment's location is flattened to the placement height, so only
                        // the plan distance counts.
                        XYZ point = element.GetPoint().UniteZ(placePoint.Z);
                        double distance = point.DistanceTo(placePoint);
                        // Equipment whose location is within 40 mm of the point always pushes the
                        // valve along the wall, whatever its height.
                        if (distance < 40.0 / 304.8)
                        {
                            placePoint = placePoint + line1.Direction * 100.0 / 304.8;
                        }
                        else if (placePoint.IsInPolygon(keyValue.Value))
                        {
                            // When the point lies inside the equipment's box outline, it moves
                            // only if the equipment's offset is below the valve height; for
                            // example, a 300 mm valve inside an outline with offset 0 moves 100
                            // mm.
                            if (element.GetElementOffset() < offset)
                            {
                                placePoint = placePoint + line1.Direction * 100.0 / 304.8;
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
                    // The toilet adjustment applies only when the facing wall was accepted, not
                    // when a side wall was chosen.
                    if (wall2 != null)
                    {
                        string name = baseInstance.Symbol.FamilyName;
                        // Toilet families are recognised by 马桶, 坐便 or 蹲便 in the family name, which
                        // is broader than the fixture filter in the room-based overload.
                        if (name.Contains("马桶") || name.Contains("坐便") || name.Contains("蹲便"))
                        {
                            XYZ point = baseInstance.GetPoint();
                            // The fixture location and the connector are both projected onto the
                            // wall line; line3 runs from the fixture's projection toward the
                            // connector's projection, giving the side of the fixture that the
                            // connector is on.
                            Line line2 = wall1.GetCurve().GetLine();
                            XYZ intersection = line2.Project(point).XYZPoint;
                            XYZ referPoint1 = line2.Project(referPoint).XYZPoint.UniteZ(intersection.Z);
                            Line line3 = Line.CreateBound(intersection, referPoint1);
                            // The first choice is 100 mm further along line3, away from the
                            // fixture centre, accepted only if that point lies in the room.
                            XYZ curveComparePoint1 = placePoint + line3.Direction * 100 / 304.8;
                            if (room.IsPointInRoom(curveComparePoint1.UniteZ(room.GetPoint().Z)))
                            {
                                // If the candidate lands within 20 mm of the nearest wall point,
                                // the valve goes to the other side instead, 100 mm plus twice the
                                // length of line3 back along line3.
                                if (proPoint.UniteZ(curveComparePoint1.Z).DistanceTo(curveComparePoint1) < JtUnitConversion.MmToFoot(20))
                                {
                                    placePoint = placePoint + line3.Direction.Negate() * (JtUnitConversion.MmToFoot(100) + line3.Length * 2);
                                }
                                else
                                {
                                    placePoint = curveComparePoint1;
                                }
                            }
                            else
                            {
                                // A candidate outside the room also sends the valve to the
                                // opposite side by the same distance.
                                placePoint = placePoint + line3.Direction.Negate() * (JtUnitConversion.MmToFoot(100) + line3.Length * 2);
                            }
                        }
                    }
                    // Creation and rotation share one transaction so that a failure in either step
                    // rolls back both.
                    using (Transaction transaction = new Transaction(Doc, "创建"))
                    {
                        transaction.Start();
                        try
                        {
                            using (SubTransaction subTransaction = new SubTransaction(Doc))
                            {
                                subTransaction.Start();
                                // The valve is hosted on wall1 at the shared level with the
                                // fixture's offset as its height.
                                instance = WaterFamilyInstance.CreateFamilyInstance(Doc, placePoint, needSymbol, wall1, roomLevel, offset);
                                subTransaction.Commit();
                            }

                            using (SubTransaction subTransaction = new SubTransaction(Doc))
                            {
                                subTransaction.Start();
                                XYZ faceNormal = instance.FacingOrientation.GetNormal();
                                placePoint = placePoint.UniteZ(z);
                                XYZ projectPoint1 = placePoint.GetProject(wall1.GetCurve().GetLine());
                                // The wall normal is taken from the point's projection on the wall
                                // line toward the point itself, flattened to z, so it points into
                                // the room side where the valve sits.
                                XYZ wallNormal = Line.CreateBound(projectPoint1, placePoint).Direction.GetNormal();
                                double angle;
                                // GetAngle's result is passed through AngleToRadian before
                                // rotation; a result of -1 is treated as no rotation.
                                angle = faceNormal.GetAngle(wallNormal, false);
                                if (angle == -1)
                                {
                                    angle = 0;
                                }
                                Line axisLine = placePoint.GetAxisRotation(XYZ.BasisZ);
                                // The valve is turned about a vertical axis through the placement
                                // point so that its facing matches the wall normal.
                                ElementTransformUtils.RotateElement(Doc, instance.Id, axisLine, angle.AngleToRadian());

                                subTransaction.Commit();
                            }
                        }
                        catch (Exception ex)
                        {
                            JtString.AddLine(cathMessage, JtException.ExceptionMessage(ex));
                        }
                        // Any message logged by the catch above rolls back the transaction, which
                        // removes the created instance, and the method returns null.
                        if (cathMessage.Length > 0)
                        {
                            transaction.RollBack();
                            instance = null;
                        }
                        else
                        {
                            transaction.Commit();
                        }
                    }
                }
                else
                {
                    // Reporting an existing valve lets the caller tell a skipped connector from a
                    // failed placement, since both return null.
                    isExist = true;
                }
            }
            catch (Exception ex)
            {
                JtString.AddLine(cathMessage, JtException.ExceptionMessage(ex));
            }
            // Null is returned when a valve already exists, when creation or rotation failed, or
            // when an earlier step threw.
            return instance;
        }
        /// <summary>
        /// Maps a fixture family name to its valve mounting height, converting millimetres to
        /// internal units. The first substring that matches wins, and an unmatched name returns -1.
        /// </summary>
        public static double GetAngleValueOffet(FamilyInstance instance)
        {
            double offset;
            string familyName = instance.Symbol.FamilyName;
            // Vertical collector tanks get 1200 mm and horizontal ones 1800 mm; sinks, basins,
            // toilets and tubs, showers and washing machines follow with their own heights.
            if (familyName.Contains("集热器水箱-立式"))
            {
                offset = JtUnitConversion.MmToFoot(1200);
            }
            else if (familyName.Contains("集热器水箱-卧式"))
            {
                offset = JtUnitConversion.MmToFoot(1800);
            }
            else if (familyName.Contains("厨房水槽"))
            {
                offset = JtUnitConversion.MmToFoot(400);
            }
            else if (familyName.Contains("洗面器"))
            {
                offset = JtUnitConversion.MmToFoot(450);
            }else if(familyName.Contains("坐便器")|| familyName.Contains("蹲便器") || familyName.Contains("浴盆"))
            {
                offset = JtUnitConversion.MmToFoot(300);
            }else if(familyName.Contains("淋浴器"))
            {
                offset = JtUnitConversion.MmToFoot(1100);
            }else if(familyName.Contains("洗衣机"))
            {
                offset = JtUnitConversion.MmToFoot(1000);
            }
            else
            {
                // The -1 result is passed through to placement as the offset; in IsWallAccord no
                // opening elevation can be below it, so no opening rejects the wall.
                offset = -1;
            }
            return offset;
        }
        /// <summary>
        /// 判断这面墙是否通用
        /// </summary>
        public static bool IsWallAccord(Document Doc, List<FamilyInstance> winInstances, Wall wall, ViewPlan viewPlan, XYZ projectPoint, double offset)
        {
            // A wall is usable unless an opening on it contains the point or touches it with an
            // edge while sitting lower than the valve height; a wall with no openings, or a null
            // list, is usable.
            bool isAccord = true;
            List<FamilyInstance> doorWindows = WaterWall.GetDoorWindowsDoorByWall(wall, winInstances);
            if (doorWindows != null)
            {
                foreach (FamilyInstance instance in doorWindows)
                {
                    List<Line> boxLines = JtFamilyInstance.GetBoxLines(instance, Doc);
                    List<Curve> curves = new List<Curve>();
                    boxLines.ForEach(x => { curves.Add(x); });
                    bool isCurve = false;
                    // The opening's bounding box outline is tested first for containment, then
                    // each edge for the point lying on it.
                    if (projectPoint.IsInPolygon(curves))
                    {
                        isCurve = true;
                    }
                    else
                    {
                        foreach (var curve in curves)
                        {
                            if (projectPoint.IsInLine(curve))
                            {
                                isCurve = true;
                                break;
                            }
                        }
                    }
                    if (isCurve)
                    {
                        // Only openings whose elevation is below the valve height block it; for
                        // example, a door at 0 blocks a 400 mm sink valve, while a window at 900
                        // mm does not.
                        if (instance.get_Parameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM).AsDouble() < offset)
                        {
                            isAccord = false;
                            break;
                        }
                    }
                }
            }
            return isAccord;
        }
        /// <summary>
        /// 当墙不可用的时候启动对其周围墙的筛查
        /// </summary>
        public static void IsSideAppro(Document Doc, XYZ instanceVector, XYZ referPoint, List<Dictionary<Wall, Curve>> outWallsCurves, List<FamilyInstance> winInstances, ViewPlan viewPlan
            , double offset, out StringBuilder userMessage, ref Wall wall, ref XYZ projectPoint)
        {
            userMessage = new StringBuilder();
            // The side search turns the facing direction by a quarter turn one way, and its
            // opposite by the same turn, giving rays to the left and right of the fixture.
            double angle = Math.PI / 2;
            XYZ vector1 = instanceVector.GetRoteOration(angle, false);
            XYZ vector2 = instanceVector.Negate().GetRoteOration(angle, false);
            // Both rays start at the connector, are 10 internal units long and are flattened to z,
            // like the facing ray in CreateInstancesByPoint.
            Line leftLine = Line.CreateBound(referPoint.UniteZ(z), (referPoint + vector1 * 10).UniteZ(z));
            Line rightLine = Line.CreateBound(referPoint.UniteZ(z), (referPoint + vector2 * 10).UniteZ(z));
            XYZ point1 = null;
            XYZ point2 = null;
            Wall wall1 = null;
            Wall wall2 = null;

            createInstanceCom.GetInterWallAndPoint(outWallsCurves, leftLine, ref point1, ref wall1);
            createInstanceCom.GetInterWallAndPoint(outWallsCurves, rightLine, ref point2, ref wall2);
            // With walls on both sides, the one whose line is nearer the connector is tried first;
            // for example, distances 0.5 and 1.2 pick the first wall, and on a tie the first wall
            // wins.
            if (wall1 != null && wall2 != null)
            {
                Wall leastWall = null;
                XYZ leastPoint = null;
                Wall otherWall = null;
                XYZ otherPoint = null;
                double dis1 = (wall1.GetCurve().GetLine() as Curve).Distance(referPoint);
                double dis2 = (wall2.GetCurve().GetLine() as Curve).Distance(referPoint);
                if (dis1 > dis2)
                {
                    leastWall = wall2;
                    leastPoint = point2;
                    otherWall = wall1;
                    otherPoint = point1;
                }
                else
                {
                    leastWall = wall1;
                    leastPoint = point1;
                    otherWall = wall2;
                    otherPoint = point2;
                }
                // If the nearer wall is rejected, IsCorrect checks the other side and writes back
                // only if that wall passes.
                bool isAccord = IsWallAccord(Doc, winInstances, leastWall, viewPlan, leastPoint, offset);
                if (!isAccord)
                {
                    IsCorrect(Doc, winInstances, otherWall, otherPoint, viewPlan, offset, out userMessage, ref wall, ref projectPoint);
                }
                else
                {
                    wall = leastWall;
                    projectPoint = leastPoint;
                }
            }
            else if (wall1 != null && wall2 == null)
            {
                // With a wall on only one side, that wall is the only candidate.
                IsCorrect(Doc, winInstances, wall1, point1, viewPlan, offset, out userMessage, ref wall, ref projectPoint);
            }
            else if (wall2 != null && wall1 == null)
            {
                IsCorrect(Doc, winInstances, wall2, point2, viewPlan, offset, out userMessage, ref wall, ref projectPoint);
            }
            else
            {
                // When neither ray hits a wall, wall and projectPoint are left as the caller
                // passed them, and only a message is returned.
                JtString.AddLine(userMessage, "找不到合适位置放置构建");
            }
        }
        /// <summary>
        /// Checks one candidate wall with IsWallAccord and, if it passes, writes the wall and its
        /// hit point into the caller's references; on rejection those references stay unchanged and
        /// userMessage carries the failure note.
        /// </summary>
        public static void IsCorrect(Document Doc, List<FamilyInstance> winInstances, Wall wall1, XYZ placePoint, ViewPlan viewPlan,
            double offset, out StringBuilder userMessage, ref Wall wall, ref XYZ projectPoint)
        {
            userMessage = new StringBuilder();
            bool isAccord = IsWallAccord(Doc, winInstances, wall1, viewPlan, placePoint, offset);
            if (!isAccord)
            {
                JtString.AddLine(userMessage, "找不到合适位置放置构建");
            }
            else
            {
                wall = wall1;
                projectPoint = placePoint;
            }
        }
    }
}
