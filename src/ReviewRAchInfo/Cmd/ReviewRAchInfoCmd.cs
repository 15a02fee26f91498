/*
 * An external command that runs a fixed set of residential model checks and keeps the results
 * keyed by check type. It opens a modeless review window only when at least one check produced
 * entries. The window reads the results through IReviewInfoSource.Infos and, on a double click,
 * has ShowElement run through a registered external event to show the selected item's elements.
 * Exceptions are caught, logged and reported in a task dialog, and the command returns Succeeded
 * either way.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.ResidentialWaterMonomer.ReviewRAchInfo.Form;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.InfoCheck.Residential.Core;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.InfoCheck.Residential.Enum;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.InfoCheck.Residential.Entity;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Text;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.RevitCommon.FunctionalModule.BasicElement;

namespace ObnoRex.ResidentialWaterMonomer.ReviewRAchInfo.Cmd
{

    [Transaction(TransactionMode.Manual)]
    public class ReviewRAchInfoCmd : YjBaseCommand, IReviewInfoSource
    {
        //定义错误日志
        private DebugLog errorLog = new DebugLog("信息检测", SoftWareType.ApartmentDesignToolKit);
        //收集异常信息
        private StringBuilder errorMessage = new StringBuilder();
        //收集用户应用信息
        private StringBuilder userMessage = new StringBuilder();

        /// <summary>
        /// Filled by DoWork; the explicit IReviewInfoSource.Infos property returns this same
        /// dictionary to the form.
        /// </summary>
        public Dictionary<InfoCheckType, List<ListViewInfo_Model>> infos = new Dictionary<InfoCheckType, List<ListViewInfo_Model>>();
        Dictionary<InfoCheckType, List<ListViewInfo_Model>> IReviewInfoSource.Infos => infos;

        private ExternalEventUtil externalEventPro;
        
        /// <summary>
        /// Typed dynamic, so DATA_GRID in ShowElement is resolved at run time; it stays null until
        /// ShowResult has run.
        /// </summary>
        private dynamic reviewRAchInfoForm;

        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {        
            try
            {
                // Eight check types are requested. The third argument to InfoCheck is the path of
                // MsgApp.exe, built by appending a relative path to BPath.ProgramPath.
                List<InfoCheckType> infocheckType = new List<InfoCheckType>();
                infocheckType.Add(InfoCheckType.CHECKROOMINFO);
                infocheckType.Add(InfoCheckType.CHECKMUIDINGINFO);
                infocheckType.Add(InfoCheckType.CHECKCOLLAPSESHAFT);
                infocheckType.Add(InfoCheckType.CHECKNAMINGLEGAL);              
                infocheckType.Add(InfoCheckType.CHECKDOORINFO);
                infocheckType.Add(InfoCheckType.CHECKLAYERS);
                infocheckType.Add(InfoCheckType.CHECKSETPANTILEHOLD);
                infocheckType.Add(InfoCheckType.CHECKWALL);

                infos = InfoCheckResidential.InfoCheck(commandData, infocheckType, BPath.ProgramPath + "\\ProgressUtil\\app\\MsgApp.exe");

                //只有在有检测项结果生成阅读窗口，否则不打开窗口
                if (infos.Any(x => x.Value.Count > 0))
                {
                    ShowResult();
                }               
            }
            catch (Exception e)
            {
                // A failure anywhere in the try block, including InfoCheck or opening the window,
                // goes to the error log and becomes one user message shown by ExportMessage; the
                // command still returns Succeeded.
                errorMessage.AddLine(e.ExceptionMessage(null));
                userMessage.AddLine("信息检测失败！");
            }
            ExportMessage();
            return Result.Succeeded;            
        }

        //双击选中CAD图元
        public void ShowElement()
        {
            // The selected row is cast with as, so no selection, or an item that is not a
            // ListViewInfo_Model, ends the method without action.
            ListViewInfo_Model chooseListitem = reviewRAchInfoForm.DATA_GRID.SelectedItem as ListViewInfo_Model;
            if (chooseListitem == null)
            {
                return;
            }
            // ElementIds wins when both it and ElementId are set; both branches pass the same view
            // name.
            if (chooseListitem.ElementIds != null)
            {
                JtElementId.ShowElements(chooseListitem.ElementIds, UIDoc ,"建筑建模平面");
            }
            else if(chooseListitem.ElementId != null)
            {
                JtElementId.ShowElement(chooseListitem.ElementId, UIDoc, "建筑建模平面");
            }
            else
            {
                return;
            }
        }

        //校审结果弹窗
        public void ShowResult()
        {
            // Each call creates and registers a new ExternalEventUtil and passes it to the form
            // with this command, so the form's double clicks reach ShowElement through that event.
            externalEventPro = new ExternalEventUtil(Doc, null);
            externalEventPro.RegisterEvent();
            reviewRAchInfoForm = new ReviewRAchInfoForm(this, externalEventPro);
            reviewRAchInfoForm.Show();
        }



        private void ExportMessage()
        {
            // Only non-empty buffers produce output, so a run with no exception writes no log
            // entry and shows no dialog.
            if (errorMessage.Length > 0)
            {
                errorLog.Error(errorMessage.ToString());
            }
            if (userMessage.Length > 0)
            {
                JtTaskDialog.Show(TaskDialog, userMessage.ToString());
            }
        }

    }
}
