/*
 * Holds per-command state for the tube-well large-sample command, plus two helpers. IsView sets
 * isok according to whether the active view is a section view, then calls Positioning.
 * ExportMessage flushes the two text buffers: error text goes to the debug log and user text goes
 * to a task dialog. Both buffers are emptied afterwards, so repeated calls never repeat earlier
 * output.
 */
#region

using System.Collections.Generic;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.ResidentialWaterMonomer.Common;
using ElementId = Autodesk.Revit.DB.ElementId;

#endregion

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.TubeWellLargeSample.Cmd
{
    public partial class TubeWellCmd : YjBaseCommand
    {
        ///  <summary>
        /// 是否可以执行
        ///  </summary>
        public void IsView()
        {
            // The `as` cast yields null for any non-section view, and also when ActiveView is
            // null, so isok is true then. It is false only for a ViewSection.
            if ((Doc.ActiveView as ViewSection) == null)
            {
                isok = true;
            }
            else
            {
                isok = false;
            }
            // Positioning runs whichever way isok was set.
            Positioning();

        }

        #region 需要重置变量


        public List<Reference> SurvivalReference = new List<Reference>(); //记录选择
        public List<Reference> SurvivalReferences = new List<Reference>(); //记录选择

        ExternalCommandData cmdData = null;
        DebugLog errorLog = new DebugLog("管井大样图辅助设计", SoftWareType.Revit);
        /// <summary>
        /// errorMessage is written to errorLog and userMessage is shown to the user, both by
        /// ExportMessage.
        /// </summary>
        StringBuilder errorMessage = new StringBuilder();
        StringBuilder userMessage = new StringBuilder();


        public string viewName = "";
        public bool isok = true;
        public bool isck = true;
        public List<FamilyInstance> lableValues = new List<FamilyInstance>();
        public  List<string> valveName= new List<string>();
        public List<string> valueNames = new List<string>();
        #endregion

        #region  载入族

        FamilySymbol familySymbol1 = null;
        FamilySymbol familySymbol2 = null;

        FamilySymbol familySymbol3 = null;



        #endregion

        #region  获取视图比例

        public string ViewScale = "";
        public List<string> ratios = new List<string>();
        public List<string> tb_ann = new List<string>();
        public string casingTextUp = "";
        public string casingTextDown = "";
        #endregion

        #region 集体动作函数

        public void ExportMessage()
        {

            // Each buffer produces output only when it holds text, so flushing empty buffers does
            // nothing.
            if (errorMessage.Length > 0)
            {
                errorLog.Error(errorMessage.ToString());
            }

            if (userMessage.Length > 0)
            {
                JtTaskDialog.Show(TaskDialog, userMessage.ToString());
            }
            // Clearing both buffers here means a later call without newly appended text writes and
            // shows nothing.
            errorMessage.Clear();
            userMessage.Clear();
        }
        #endregion
    }

}
