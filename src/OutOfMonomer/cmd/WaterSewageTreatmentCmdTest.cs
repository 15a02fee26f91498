/*
 * Runs a Revit command that loads and activates a pipe-accessory family, then runs the sewage-pipe
 * routine WaterSewageTreatmentMethod inside one transaction group. Family-load errors, routine
 * errors and caught exceptions all go into errStr, and success text goes into sucStr. After the
 * group ends, success text is shown, errors are logged and shown, and the time measured by
 * StopWatchUtil is reported last.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.ResidentialWaterMonomer.Common;
using ObnoRex.ResidentialWaterMonomer.Common.CZ;
using ObnoRex.ResidentialWaterMonomer.headertitle;
using ObnoRex.ResidentialWaterMonomer.ModelingSetting;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.OTHER;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.service;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.SITE.handler;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.SITE.method;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.header;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.header.DN75To100;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Model;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.LogHelper;
using System;
using System.Collections.Generic;
using System.Text;

namespace ObnoRex.ResidentialWaterMonomer.OutOfMonomer.cmd
{
    [Transaction(TransactionMode.Manual)]
    public partial class WaterSewageTreatmentCmdTest : YjBaseCommand
    {
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {

            // Timing starts before the family load, so the reported duration includes loading,
            // activation and processing.
            StopWatchUtil.Start();
            DebugLog log = new DebugLog("排水管道出单体-给排水", SoftWareType.RevitAR);
            StringBuilder errStr = new StringBuilder();
            StringBuilder sucStr = new StringBuilder();
            StringBuilder loadfamilyErr;
            #region 族加载
            // Load reports problems through loadfamilyErr instead of stopping the command; that
            // text is merged into errStr.
            JtFamily.Load(Doc, "普通清扫口", BPath.ProgramPath + @"\FamilyLib\2018\WaterSewageTreatmenFamily\普通清扫口.rfa", out loadfamilyErr);
            if (loadfamilyErr.Length > 0)
            {
                errStr.AddLine(loadfamilyErr);
            }
            // The symbol is found by category and family name after the load; it can be null, and
            // the activation step below skips it then.
            cleanoutSymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "普通清扫口");
            // Activation gets its own committed transaction, so the symbol is active before the
            // routine runs.
            using (var t99 = new Transaction(Doc, "激活族"))
            {
                t99.Start();
                if (cleanoutSymbol != null && !cleanoutSymbol.IsActive)
                    cleanoutSymbol.Activate();
                t99.Commit();
            }
            #endregion
            try
            {
                // Assimilate merges the routine's transactions into one undo step; if an exception
                // skips it, disposing the started group rolls them back.
                using (var tran = new TransactionGroup(Doc, "排水立管出单体"))
                {
                    tran.Start();

                    //自动化出单体
                    #region 排水管道出单体
                    bool ExportPipeInPipe = false;
                    WaterSewageTreatmentMethod(Doc, cleanoutSymbol, out StringBuilder errInfo, out StringBuilder sucInfo, out List<Element> ChangeList, ExportPipeInPipe);
                    if (errInfo.Length > 0)
                    {
                        errStr.AddLine(errInfo);
                    }
                    if (sucInfo.Length > 0)
                    {
                        sucStr.AddLine(sucInfo);
                    }
                    #endregion

                    tran.Assimilate();
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is kept for the log; ShowExceptionMessage presents the
                // exception to the user.
                errStr.AddLine(ex.StackTrace);
                ex.ShowExceptionMessage();
            }
            if (sucStr.Length > 1)
            {
                JtTaskDialog.Show(TaskDialog, sucStr.ToString());
            }
            if (errStr.Length > 1)
            {
                log.Error(errStr.ToString());
                Autodesk.Revit.UI.TaskDialog.Show("a", errStr.ToString());
            }

            StopWatchUtil.Stop();
            JtTaskDialog.Show(TaskDialog, StopWatchUtil.ShowTime().ToString() + "共用时长");
            // Succeeded is returned even when errors were collected or an exception was caught, so
            // failures surface only through the dialogs and the log.
            return Result.Succeeded;
        }
    }
}
