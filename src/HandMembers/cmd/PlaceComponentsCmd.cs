/*
 * Command that opens the component placement window on a floor plan. It loads one family from the
 * program's library folder, stops unless the active view is a ViewPlan, registers an external
 * event and passes the Revit handles to a PlaceComponentsMethod, which the window later drives
 * through that event. The window is modeless, so DoWork returns while it stays open.
 */
using System;
using System.Text;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Command;
using ObnoRex.ResidentialWaterMonomer.HandMembers.common;
using ObnoRex.ResidentialWaterMonomer.HandMembers.form;
using ObnoRex.RevitCommon.ExpansionModule;
using System.Collections.Generic;
using ObnoRex.RevitCommon.ParentWindowHandle;
using ObnoRex.RevitCommon.ExternalEventHelper;
using Autodesk.Revit.ApplicationServices;
using ObnoRex.RevitCommon.ShareClass;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.ResidentialWaterMonomer.BuildPath;

namespace ObnoRex.ResidentialWaterMonomer.HandMembers.cmd
{
    /// <summary>
    /// 放置组件命令
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class PlaceComPonentsCmd : YjBaseCommand
    {
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            DebugLog myLog = new DebugLog("PlaceComPonents.log", SoftWareType.Revit);
            StringBuilder errorMessage = new StringBuilder();
            StringBuilder userMessage = new StringBuilder();
            // Runs before the view check, so the family is loaded even when the command then stops
            // for a non-plan view.
            JtFamily.Load(Doc, "截止阀", BPath.ProgramPath + "\\FamilyLib\\2018\\",out errorMessage);
            Autodesk.Revit.ApplicationServices.Application app = UIApp.Application;
            try
            {
                View view = UIDoc.ActiveView;
                // Placement and the view-based intersection check need a plan view. Any other view
                // ends the command with a prompt and still reports Succeeded.
                if(!(view is ViewPlan))
                {
                    JtString.AddLine(userMessage,"请切换到楼层平面");
                    JtTaskDialog.Show(TaskDialog,userMessage.ToString());
                    return Result.Succeeded;
                }
                // The window's button handlers cannot call the Revit API directly, so they use
                // this registered event to queue work that Revit runs in API context.
                ExternalEventUtil externalEventLayout = new ExternalEventUtil(Doc);
                externalEventLayout.RegisterEvent();

                // Category labels that become top-level tree nodes. Each label must match a name
                // InitTreeView checks for.
                List<string> accessories = new List<string>();
                accessories.Add("卫浴");
                accessories.Add("管道附件");

                PlaceComponentsMethod layoutCmd = new PlaceComponentsMethod();
                layoutCmd.commandData = commandData;
                layoutCmd.app = app;
                layoutCmd.uidoc = UIDoc;
                layoutCmd.doc = Doc;


                ShowPlaceComponentsForm(commandData, externalEventLayout, layoutCmd, accessories, out errorMessage, out userMessage);
                
            }
            catch(Exception ex) {
                JtString.AddLine(errorMessage,JtException.ExceptionMessage(ex));
            }
            // Show returns at once, so these checks see only what was recorded before the window
            // opened. Later messages go to the builders the form holds.
            if(errorMessage.Length > 0)
            {
                myLog.Error(errorMessage.ToString());
                JtTaskDialog.Show(TaskDialog,errorMessage.ToString());
            }
            if(userMessage.Length > 0)
            {
                JtTaskDialog.Show(TaskDialog,userMessage.ToString());
            }
            return Result.Succeeded;
        }

        /// <summary>Shows the window (a method of its own, so DoWork runs where WPF cannot).</summary>
        private static void ShowPlaceComponentsForm(ExternalCommandData commandData, ExternalEventUtil externalEventLayout, PlaceComponentsMethod layoutCmd, List<string> accessories, out StringBuilder errorMessage, out StringBuilder userMessage)
        {
            PlaceComponentsForm form;
            form = new PlaceComponentsForm(commandData, externalEventLayout, layoutCmd, accessories, out errorMessage, out userMessage);
            layoutCmd.form = form;
            ParentWPFOwner.SetWinOwner(form); //设置父窗口
            form.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual; //窗口位置人工设置
            form.Left = 225;
            form.Top = 150;
            form.Show();
        }
    }
}
