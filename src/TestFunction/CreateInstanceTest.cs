/*
 * Revit external command that sorts the user's picked elements into family instances and rooms,
 * places water taps for the matching instances through CreateWaterTapUtil, and then reports the
 * outcome. The steps run in a fixed order: pick elements, place taps, gather room boundary lines,
 * pick a point, and only then report. Problem elements from tap placement go to a modeless element
 * window, error text is logged and shown in a dialog, and the tap summary appears in a second
 * dialog.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.RevitCommon.ParentWindowHandle;
using ObnoRex.ResidentialWaterMonomer.FormUtil.entity;
using ObnoRex.ResidentialWaterMonomer.InDoorFunction.utils;
using ObnoRex.ResidentialWaterMonomer.FormUtil.form;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    /// <summary>
    /// 创建水龙头实例
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CreateInstanceTest : YjBaseCommand
    {
        /// <summary>
        /// Results go into three collectors: lstWarn holds elements for the window, sbWarn holds
        /// error text, and sbx holds the summary. Any exception is shown to the user, and the
        /// method still returns Succeeded.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            DebugLog logDebug = new DebugLog("CreateInstanceTest");
            StringBuilder sbWarn = new StringBuilder();
            StringBuilder sbx = new StringBuilder();
            List<Elemente> lstWarn = new List<Elemente>();
            try
            {
                // If the user cancels this pick, the outer catch handles it, so nothing is placed
                // or reported.
                var references = UIDoc.Selection.PickObjects(ObjectType.Element).ToList();
                List<FamilyInstance> Filter_faucetoff = new List<FamilyInstance>();
                List<FamilyInstance> Filter_Rece = new List<FamilyInstance>();
                List<Room> Filter_Room = new List<Room>();
                foreach (var referenceWithContext in references)
                {
                    var element = Doc.GetElement(referenceWithContext.ElementId);
                    if (element is FamilyInstance)
                    {
                        FamilyInstance fi = element as FamilyInstance;
                        string FamilyName = fi.Symbol.FamilyName;
                        // An instance gets a tap only if it matches both the category id and the
                        // family-name keyword. The two tests below are independent, so one
                        // instance can land in both lists.
                        if (fi.Category.Id.IntegerValue == -2001040&& FamilyName.Contains("洗衣机"))
                        {
                            Filter_faucetoff.Add(fi);
                        }
                        if (FamilyName.Contains("坐便") || FamilyName.Contains("面") || FamilyName.Contains("热水器") || FamilyName.Contains("厨房水槽") || FamilyName.Contains("马桶"))
                        {
                            Filter_Rece.Add(fi);
                        }
                    }
                    // A Room is never a FamilyInstance, so an element reaches at most one of these
                    // branches.
                    if (element is Room)
                    {
                        Filter_Room.Add(element as Room);
                    }
                }
                //放置洗涤水龙头
                CreateWaterTapUtil.CreateWaterDrangesInstances(Doc, Filter_faucetoff, out var sbError, out var sbTree, out var lstWarn1);
                // Problem elements from tap placement are copied into the shared list, which is
                // shown later by ShowWarnings.
                if (lstWarn1 != null && lstWarn1.Count > 0)
                {
                    foreach (var entity in lstWarn1)
                    {
                        lstWarn.Add(entity);
                    }
                }
                if (sbTree.Length > 0)
                {
                    // The tap summary gets its own heading line before it is appended to the
                    // summary text.
                    JtString.AddLine(sbx, "水龙头:\n"+sbTree?.ToString());
                }
                if (sbError.Length > 0)
                {
                    sbWarn.Append(sbError);
                }

                
                // Boundary lines are gathered after taps are placed; if no room was picked, the
                // list passed in is empty.
                var roomline = WaterGetRoomCurves.GetRoomLineList(Filter_Room, Doc, 0, out StringBuilder ss, out StringBuilder aass);
                // Cancelling this pick is caught here, so the problem-element window, warnings and
                // placement summary are still shown after faucets were placed.
                XYZ uu = null;
                try
                {
                    uu = UIDoc.Selection.PickPoint();
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                }
                // Reporting order is the element window first, then the error dialog, which is
                // also logged, then the summary dialog.
                if (lstWarn != null && lstWarn.Count > 0)
                {
                    ShowWarnings(lstWarn);
                }
                if (sbWarn.Length > 0)
                {
                    logDebug.Error(sbWarn.ToString());
                    JtTaskDialog.Show(TaskDialog, sbWarn.ToString());
                }
                if (sbx.Length > 0)
                {
                    JtTaskDialog.Show(TaskDialog, sbx.ToString());
                }

            }
            catch (Exception ex)
            {
                ex.ShowExceptionMessage();
            }
            return Result.Succeeded;
        }

        /// <summary>Lists the fixtures that got no tap in the modeless element window.</summary>
        private void ShowWarnings(List<Elemente> lstWarn)
        {
            // An external event tied to the active document is registered before the window opens.
            ExternalEventUtil exEventUtil = new ExternalEventUtil();
            exEventUtil = new ExternalEventUtil(UIDoc.Document);
            exEventUtil.RegisterEvent();
            ShowElement frm = new ShowElement(UIDoc, lstWarn);
            ParentWPFOwner.SetWinOwner(frm);
            // With Manual startup location, WPF uses the Left and Top values set below.
            frm.WindowStartupLocation = WindowStartupLocation.Manual;
            frm.Left = 250;
            frm.Top = 170;
            // Show returns at once, so DoWork goes on to its dialogs while this window stays open.
            frm.Show();
        }
    }
}
