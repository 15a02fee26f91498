/*
 * Opens a modeless drainage-modelling window for residential unit types and then serves as the
 * object that window calls back into. DoWork reads grouped room information from the document and
 * keeps only unit types on levels above elevation zero. It sorts the kept ones by floor and door
 * position and collects the groups that still have entries. It then registers an external event
 * and shows the form, passing itself so the form can reach the shared fields. Jump switches to the
 * selected unit's plan and selects its rooms. The other public methods each hand that unit's rooms
 * to a separate generator or connection command, then report the collected error and user messages
 * through the debug log and task dialogs.
 */
#region
using System;

using System.Collections.Generic;
using System.Linq;
using System.Text;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;

using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.cmd;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.form;
using ObnoRex.ResidentialWaterMonomer.TestFunction;
using ObnoRex.ResidentialWaterMonomer.TestFunction.application;
using ObnoRex.RevitCommon;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.CurveApplication;
using ObnoRex.RevitCommon.DimensionCommon.dimensionCreation;
using ObnoRex.RevitCommon.ElementExpansion;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.RoomAnalysis;
using ObnoRex.RevitCommon.ExtensibleStorages.tool;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo;
using DesignTaskBook2015.ExtensibleStorages;
using ObnoRex.RevitCommon.FunctionalModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo.pojo;

using Element = Autodesk.Revit.DB.Element;
using UnitType = ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo.pojo.UnitType;

#endregion

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    [Transaction(TransactionMode.Manual)]
    public class DrainageApplicationCmd : YjBaseCommand
    {
        // The window is held in DoWork only: a field of a WPF type keeps the command from loading outside Revit.
        private ExternalEventHandlerBase externalEventLayout = null;        //外部事件

        /// <summary>
        /// Groups from sumUnitTypes that kept at least one unit type after DoWork's elevation
        /// filter. They are the same objects as in sumUnitTypes, not copies, and SewageRiser is the
        /// only method here that passes this list on.
        /// </summary>
        public List<UnitTypeSum> trueSumUnitTypes = new List<UnitTypeSum>();
        /// <summary>
        /// Every group returned by GetRoomInfo. DoWork replaces each group's unitTypes with the
        /// filtered, sorted list, so a group with nothing above elevation zero stays here with an
        /// empty list. CreateCheckpointAndConnector passes this full list rather than
        /// trueSumUnitTypes.
        /// </summary>
        public List<UnitTypeSum> sumUnitTypes;

        /// <summary>
        /// Jump and every action method read unitTypeReturn.rooms, and SewageRiser also reads
        /// unitTypeReturn.door. Each of these reads sits outside any try block, so this must be
        /// assigned before any of them runs.
        /// </summary>
        public UnitType unitTypeReturn = null; //选中的房间对应的UnitType
        public UnitTypeSum unit = null;        //选中的房间对应的UnitType
        public List<Room> rooms = new List<Room>(); //选中的多个room
        public FamilyInstance door = null;           //选中门
        /// <summary>
        /// Jump uses this to find the plan view, and CreateAcleaningPort and FloorDrainGeneration
        /// pass it as their target level. WastewaterHorizontalPipe takes the active view's level
        /// instead.
        /// </summary>
        public Level level;   //生成构建的标高



        /// <summary>
        /// Entry point of the Revit command: it only prepares data and opens the form, so it
        /// returns right after Show while the window stays open.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            DebugLog debugLog = new DebugLog("排水应用户型窗体", SoftWareType.USE);
            var errorMessage = new StringBuilder();
            var userMessage = new StringBuilder();
            try
            {
                // The groups returned here are modified in place below, so afterwards sumUnitTypes
                // holds the filtered state.
                sumUnitTypes = UseRoomInfoUtil.GetRoomInfo(Doc);

                foreach (var sumUnitType in sumUnitTypes)
                {
                    List<UnitType> returnTypes = new List<UnitType>();
                    foreach (var unitType in sumUnitType.unitTypes)
                    {
                        // The test is strictly greater than zero, so a unit type on a level at
                        // elevation 0 or below is dropped. For example, levels at -3, 0 and 3
                        // (Revit internal units) keep only the one at 3.
                        if (unitType.level.Elevation > 0)
                        {
                            returnTypes.Add(unitType);
                        }
                    }
                    // Sorts by floor, then by the X coordinate of the door's insertion point. For
                    // example, entries (floor 2, X 5), (1, 3) and (2, 1) become (1, 3), (2, 1),
                    // (2, 5). Every kept unit type needs a door whose Location is a LocationPoint;
                    // otherwise the cast yields null, the sort throws, and control lands in the
                    // catch below.
                    returnTypes = returnTypes.OrderBy(x => x.floor).ThenBy(x => (x.door.Location as LocationPoint).Point.X).ToList();
                    // A fresh list replaces the old one instead of clearing it, so the group now
                    // refers only to the filtered entries while the previous list object is left
                    // unchanged.
                    sumUnitType.unitTypes = new List<UnitType>();
                    sumUnitType.unitTypes.AddRange(returnTypes);

                    // Only groups with at least one remaining unit type are added, so
                    // trueSumUnitTypes can be shorter than sumUnitTypes.
                    if (returnTypes != null && returnTypes.Count > 0)
                    {
                        trueSumUnitTypes.Add(sumUnitType);
                    }
                }

                // Revit allows document changes from a modeless window only through a registered
                // external event. The handler is therefore created on this document and registered
                // before the form receives it.
                externalEventLayout = new ExternalEventUtil(Doc);
                externalEventLayout.RegisterEvent();
                // The form receives this command instance, which gives it access to the public
                // fields and the action methods below.
                var form = new DrainageApplicationForm(commandData, externalEventLayout, this);
                ParentWindowHandle.ParentWPFOwner.SetWinOwner(form);
                // WPF honours Left and Top only when WindowStartupLocation is Manual. 225 and 150
                // are device-independent units measured from the top-left of the screen.
                form.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                form.Left = 225;
                form.Top = 150;
                // Show rather than ShowDialog: the call does not block, and DoWork finishes while
                // the window remains open.
                form.Show();
            }
            catch (Exception e)
            {
                // Only the stack trace text is appended, so the log and the dialog show the call
                // chain of whatever threw while loading rooms or opening the form.
                errorMessage.AddLine(e.StackTrace);
            }
            
            // Loading errors are written to the log at Error level and then shown to the user in
            // one dialog.
            if (errorMessage.Length > 0)
            {
                debugLog.Error(errorMessage.ToString());
                JtTaskDialog.Show(TaskDialog, errorMessage.ToString());
            }
            if (userMessage.Length > 0)
            {
                JtTaskDialog.Show(TaskDialog, userMessage.ToString());
            }
            // Succeeded is returned on every path, including after a caught exception, so problems
            // surface only through the dialog and the log.
            return Result.Succeeded;
        }


        /// <summary>
        /// 跳转
        /// </summary>
        public void Jump()
        {
            // Looks up the plan view on the level field by the given view name, so level must be
            // set before Jump is called.
            View view = level.GetViewPlan(Doc, null, "给排水建模平面");
            // Switching the active view matters later to WastewaterHorizontalPipe, which takes its
            // level from Doc.ActiveView.GenLevel.
            commandData.Application.ActiveUIDocument.ActiveView = view;

            List<ElementId> eles = new List<ElementId>();
            unitTypeReturn.rooms.ForEach(x => eles.Add(x.Id));
            // The rooms field now refers to the same list object as unitTypeReturn.rooms, not a
            // copy.
            rooms = unitTypeReturn.rooms;// 获取图中的房间
            // ShowElements zooms the view to the unit's rooms, and SetElementIds then replaces the
            // current selection with them.
            UIDoc.ShowElements(eles);
            UIDoc.Selection.SetElementIds(eles);
        }

        /// <summary>
        /// 生成污水立管
        /// </summary>
        public void SewageRiser()
        {
            DebugLog debugLog = new DebugLog("创建污水立管", SoftWareType.USE);
            var errorMessage = new StringBuilder();
            var userMessage = new StringBuilder();
            var rooms = unitTypeReturn.rooms;
            try
            {
                StringBuilder errorMsg;
                StringBuilder userMsg;
                // Uses the selected unit's door together with trueSumUnitTypes, so DoWork's
                // filtered and sorted groups feed riser placement. The helper reports back through
                // its own out builders.
                new SewageVentRiserCmd().SewageRiserList(unitTypeReturn.rooms, unitTypeReturn.door, trueSumUnitTypes, out errorMsg, out userMsg);
                // The helper's messages are merged into this method's builders. A run therefore
                // shows at most one error dialog followed by at most one user-message dialog.
                if (errorMsg.Length > 0)
                {
                    errorMessage.AddLine(errorMsg);
                }
                if (userMsg.Length > 0)
                {
                    userMessage.AddLine(userMsg);
                }
            }
            catch (Exception e)
            {
                // A helper exception is reduced to its stack trace and joins the helper's own
                // errors in the same dialog.
                errorMessage.AddLine(e.StackTrace);
            }
            
            if (new SewageVentRiserCmd().errorMessage.Length > 0)
            {
                errorMessage.AddLine(new SewageVentRiserCmd().errorMessage);
            }
            if (new SewageVentRiserCmd().userMessage.Length > 0)
            {
                errorMessage.AddLine(new SewageVentRiserCmd().userMessage);
            }
            // Errors are logged here at Debug level, unlike DoWork's Error level, and shown before
            // any user message.
            if (errorMessage.Length > 0)
            {
                debugLog.Debug(errorMessage.ToString());
                JtTaskDialog.Show(TaskDialog, errorMessage.ToString());
            }
            if (userMessage.Length > 0)
            {
                JtTaskDialog.Show(TaskDialog, userMessage.ToString());
            }


        }
        /// <summary>
        /// 生成污水横管
        /// </summary>
        public void WastewaterHorizontalPipe()
        {
            DebugLog debugLog = new DebugLog("创建污水横管", SoftWareType.USE);
            var errorMessage = new StringBuilder();
            var userMessage = new StringBuilder();
            var rooms = unitTypeReturn.rooms;
            try
            {
                // The level comes from the active view, not the level field, so the view made
                // active by Jump, or whatever view is active, decides where the horizontal pipes
                // are built.
                StringBuilder errorMsg;
                StringBuilder userMsg;
                //创建污水横管
                new CreateHorizontalSewagePipeCmd().HorizontalPipeMethod(Doc, rooms, Doc.ActiveView.GenLevel, out errorMsg, out userMsg);
                if (errorMsg.Length > 0)
                {
                    errorMessage.AddLine(errorMsg);
                }
                if (userMsg.Length > 0)
                {
                    userMessage.AddLine(userMsg);
                }
            }
            catch (Exception e)
            {
                errorMessage.AddLine(e.StackTrace);
            }
            if (new SewageVentRiserCmd().errorMessage.Length > 0)
            {
                errorMessage.AddLine(new SewageVentRiserCmd().errorMessage);
            }
            if (new SewageVentRiserCmd().userMessage.Length > 0)
            {
                errorMessage.AddLine(new SewageVentRiserCmd().userMessage);
            }
            if (errorMessage.Length > 0)
            {
                debugLog.Debug(errorMessage.ToString());
                JtTaskDialog.Show(TaskDialog, errorMessage.ToString());
            }
            if (userMessage.Length > 0)
            {
                JtTaskDialog.Show(TaskDialog, userMessage.ToString());
            }



        }
        /// <summary>
        /// 生成立式清扫口
        /// </summary>
        public void CreateAcleaningPort()
        {
            DebugLog debugLog = new DebugLog("创建立式清扫口", SoftWareType.USE);
            var errorMessage = new StringBuilder();
            var userMessage = new StringBuilder();
            var rooms = unitTypeReturn.rooms;
            try
            {
                // Unlike the horizontal-pipe step, the cleanout helper receives the level field
                // explicitly.
                StringBuilder errorMsg;
                StringBuilder userMsg;
                //创建立式清扫口
                new CreateCleanoutL().CreateCleanoutMethod(Doc, rooms, this.level, out errorMsg, out userMsg);
                if (errorMsg.Length > 0)
                {
                    errorMessage.AddLine(errorMsg);
                }
                if (userMsg.Length > 0)
                {
                    userMessage.AddLine(userMsg);
                }
            }
            catch (Exception e)
            {
                errorMessage.AddLine(e.StackTrace);
            }
            if (new SewageVentRiserCmd().errorMessage.Length > 0)
            {
                errorMessage.AddLine(new SewageVentRiserCmd().errorMessage);
            }
            if (new SewageVentRiserCmd().userMessage.Length > 0)
            {
                errorMessage.AddLine(new SewageVentRiserCmd().userMessage);
            }
            if (errorMessage.Length > 0)
            {
                debugLog.Debug(errorMessage.ToString());
                JtTaskDialog.Show(TaskDialog, errorMessage.ToString());
            }
            if (userMessage.Length > 0)
            {
                JtTaskDialog.Show(TaskDialog, userMessage.ToString());
            }


        }
        /// <summary>
        /// 地漏生成
        /// </summary>
        public void FloorDrainGeneration()
        {
            // The helper's own transactions run inside this group, and Assimilate merges them into
            // a single undo entry carrying the group's name. If an exception escapes before
            // Assimilate, for example from the unitTypeReturn read, disposing the started group
            // rolls back everything done inside it.
            using (TransactionGroup transactionGroup = new TransactionGroup(Doc, "地漏生成"))
            {
                transactionGroup.Start();
                DebugLog debugLog = new DebugLog("地漏生成", SoftWareType.USE);
                var errorMessage = new StringBuilder();
                var userMessage = new StringBuilder();
                var rooms = unitTypeReturn.rooms;
                try
                {
                    StringBuilder errorMsg;
                    StringBuilder userMsg;
                    //创建地漏
                    new CreateFloorDrainCmd().CreateFloorDrainMethod(Doc, rooms, level, out errorMsg, out userMsg);
                    if (errorMsg.Length > 0)
                    {
                        errorMessage.AddLine(errorMsg);
                    }
                    if (userMsg.Length > 0)
                    {
                        userMessage.AddLine(userMsg);
                    }
                }
                catch (Exception e)
                {
                    errorMessage.AddLine(e.StackTrace);
                }
                if (new SewageVentRiserCmd().errorMessage.Length > 0)
                {
                    errorMessage.AddLine(new SewageVentRiserCmd().errorMessage);
                }
                if (new SewageVentRiserCmd().userMessage.Length > 0)
                {
                    errorMessage.AddLine(new SewageVentRiserCmd().userMessage);
                }
                if (errorMessage.Length > 0)
                {
                    debugLog.Debug(errorMessage.ToString());
                    JtTaskDialog.Show(TaskDialog, errorMessage.ToString());
                }
                if (userMessage.Length > 0)
                {
                    JtTaskDialog.Show(TaskDialog, userMessage.ToString());
                }

                // Helper exceptions are caught above, so Assimilate is reached even when errors
                // were collected, and partial results are kept as one undoable step.
                transactionGroup.Assimilate();
            }
           
        }


        /// <summary>
        /// 构件连接
        /// </summary>
        public void ComponentConnection()
        {
            // Same grouping as FloorDrainGeneration: every transaction from the connection helper
            // becomes one undo entry.
            using (TransactionGroup transactionGroup = new TransactionGroup(Doc, "构件连接"))
            {
                transactionGroup.Start();

                DebugLog debugLog = new DebugLog("构件连接", SoftWareType.USE);
                var errorMessage = new StringBuilder();
                var userMessage = new StringBuilder();
                var rooms = unitTypeReturn.rooms;
                try
                {

                    StringBuilder errorMsg;
                    StringBuilder userMsg;
                    // Connects piping to equipment using only the document and the unit's rooms;
                    // no level is passed.
                    new ResidentialWaterMonomer.ConnectionMembers.cmd.ConnectionSewagePipeCmd().PipingEquipmentConnection(Doc, rooms, out errorMsg, out userMsg);
                    if (errorMsg.Length > 0)
                    {
                        errorMessage.AddLine(errorMsg);
                    }
                    if (userMsg.Length > 0)
                    {
                        userMessage.AddLine(userMsg);
                    }

                }
                catch (Exception e)
                {
                    errorMessage.AddLine(e.StackTrace);
                }
                if (new SewageVentRiserCmd().errorMessage.Length > 0)
                {
                    errorMessage.AddLine(new SewageVentRiserCmd().errorMessage);
                }
                if (new SewageVentRiserCmd().userMessage.Length > 0)
                {
                    errorMessage.AddLine(new SewageVentRiserCmd().userMessage);
                }
                if (errorMessage.Length > 0)
                {
                    debugLog.Debug(errorMessage.ToString());
                    JtTaskDialog.Show(TaskDialog, errorMessage.ToString());
                }
                if (userMessage.Length > 0)
                {
                    JtTaskDialog.Show(TaskDialog, userMessage.ToString());
                }

                // Assimilate runs after the dialogs close, so the user sees the messages before
                // the merged transaction is committed.
                transactionGroup.Assimilate();
            }
        }
        /// <summary>
        /// 横立管连接
        /// </summary>
        public void HorizontalRiserConnection()
        {
            // Same transaction-group pattern, wrapped around the horizontal-to-riser connection
            // step of the same helper class.
            using (TransactionGroup transactionGroup = new TransactionGroup(Doc, "横立管连接"))
            {
                transactionGroup.Start();

                DebugLog debugLog = new DebugLog("横立管连接", SoftWareType.USE);
                var errorMessage = new StringBuilder();
                var userMessage = new StringBuilder();
                var rooms = unitTypeReturn.rooms;
                try
                {

                    StringBuilder errorMsg;
                    StringBuilder userMsg;
                    new ResidentialWaterMonomer.ConnectionMembers.cmd.ConnectionSewagePipeCmd().HorizontalRiserConnection(Doc, rooms, out errorMsg, out userMsg);
                    if (errorMsg.Length > 0)
                    {
                        errorMessage.AddLine(errorMsg);
                    }
                    if (userMsg.Length > 0)
                    {
                        userMessage.AddLine(userMsg);
                    }

                }
                catch (Exception e)
                {
                    errorMessage.AddLine(e.StackTrace);
                }
                if (new SewageVentRiserCmd().errorMessage.Length > 0)
                {
                    errorMessage.AddLine(new SewageVentRiserCmd().errorMessage);
                }
                if (new SewageVentRiserCmd().userMessage.Length > 0)
                {
                    errorMessage.AddLine(new SewageVentRiserCmd().userMessage);
                }
                if (errorMessage.Length > 0)
                {
                    debugLog.Debug(errorMessage.ToString());
                    JtTaskDialog.Show(TaskDialog, errorMessage.ToString());
                }
                if (userMessage.Length > 0)
                {
                    JtTaskDialog.Show(TaskDialog, userMessage.ToString());
                }


                // Merges the connection transactions into one undo entry even if errors were
                // reported above.
                transactionGroup.Assimilate();
            }
            
        }
        /// <summary>
        /// 生成立管构件
        /// </summary>
        public void CreateCheckpointAndConnector()
        {
            DebugLog debugLog = new DebugLog("立管构件生成", SoftWareType.USE);
            var errorMessage = new StringBuilder();
            var userMessage = new StringBuilder();
            var rooms = unitTypeReturn.rooms;
            try
            {
                StringBuilder errorMsg;
                StringBuilder userMsg;
                // Passes sumUnitTypes, which also contains groups left empty by DoWork's elevation
                // filter, not just the non-empty trueSumUnitTypes.
                new GenerationComponentsCmd().CreateCheckpoints(Doc, rooms, sumUnitTypes, out errorMsg, out userMsg);
                if (errorMsg.Length > 0)
                {
                    errorMessage.AddLine(errorMsg);
                }
                if (userMsg.Length > 0)
                {
                    userMessage.AddLine(userMsg);
                }
            }
            catch (Exception e)
            {
                errorMessage.AddLine(e.StackTrace);
            }
            if (new SewageVentRiserCmd().errorMessage.Length > 0)
            {
                errorMessage.AddLine(new SewageVentRiserCmd().errorMessage);
            }
            if (new SewageVentRiserCmd().userMessage.Length > 0)
            {
                errorMessage.AddLine(new SewageVentRiserCmd().userMessage);
            }
            if (errorMessage.Length > 0)
            {
                debugLog.Debug(errorMessage.ToString());
                JtTaskDialog.Show(TaskDialog, errorMessage.ToString());
            }
            if (userMessage.Length > 0)
            {
                JtTaskDialog.Show(TaskDialog, userMessage.ToString());
            }

        }
        /// <summary>
        /// 管径推算
        /// </summary>
        public void Calculation()
        {
            DebugLog debugLog = new DebugLog("管径推算", SoftWareType.USE);
            var errorMessage = new StringBuilder();
            var userMessage = new StringBuilder();
            var rooms = unitTypeReturn.rooms;
            try
            {
                // The diameter calculation takes only the document and the unit's rooms, so
                // neither level nor the active view affects it.
                StringBuilder errorMsg;
                StringBuilder userMsg;
                //创建管径推算
                new SewagePipelineCalculationCmd().MainMethodOfCalculation(Doc, rooms, out errorMsg, out userMsg);
                if (errorMsg.Length > 0)
                {
                    errorMessage.AddLine(errorMsg);
                }
                if (userMsg.Length > 0)
                {
                    userMessage.AddLine(userMsg);
                }
            }
            catch (Exception e)
            {
                errorMessage.AddLine(e.StackTrace);
            }
            if (new SewageVentRiserCmd().errorMessage.Length > 0)
            {
                errorMessage.AddLine(new SewageVentRiserCmd().errorMessage);
            }
            if (new SewageVentRiserCmd().userMessage.Length > 0)
            {
                errorMessage.AddLine(new SewageVentRiserCmd().userMessage);
            }
            if (errorMessage.Length > 0)
            {
                debugLog.Debug(errorMessage.ToString());
                JtTaskDialog.Show(TaskDialog, errorMessage.ToString());
            }
            if (userMessage.Length > 0)
            {
                JtTaskDialog.Show(TaskDialog, userMessage.ToString());
            }


        }
    }
}
