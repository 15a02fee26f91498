/*
 * Lets the user pick rooms in the active Revit document, passes them to ComponentConnection, and
 * shows the two text reports it fills in a single dialog. Any exception, including cancelling the
 * pick, is caught and shown in a dialog instead.
 */
#region 头文件
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;


using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.LogHelper;


using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.RevitCommon.ExceptionAndLog;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.BaseClass;
using static ObnoRex.ResidentialWaterMonomer.ConnectionMembers.handle.ComponentConHandle;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using Autodesk.Revit.UI;
#endregion
namespace ObnoRex.ResidentialWaterMonomer.ConnectionMembers.cmd
{
    /// <summary>
    /// 构件连接
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public partial class ComponentConCmd : YjBaseCommand
    {
        /// <summary>
        /// 操作入口
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        /// <returns></returns>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {

            var log = new DebugLog("构件连接", SoftWareType.ResidentialWaterMonomer);
            //日志字符串
            StringBuilder txtRecord = new StringBuilder();
            StringBuilder allDicRecord = new StringBuilder();   //所有构件字典信息
            try
            {
                //拾取检测的房间
                List<Room> rooms = UIDoc.Selection.PickObjects(ObjectType.Element,JtFilter.GetSelectFilter(FilterType.Room)).Select(x => Doc.GetElement(x) as Room).ToList();
                // Both builders are out parameters, so whatever ComponentConnection assigns
                // replaces the empty instances created above.
                ComponentConnection(rooms, out txtRecord, out allDicRecord);
                // The null-conditional calls turn a null builder into empty text, so the dialog
                // still shows the other report.
                TaskDialog.Show("1", txtRecord?.ToString() + "\n" + allDicRecord?.ToString());
            }
            catch (Exception e)
            {
                // Pressing Escape during PickObjects throws in the Revit API, so a cancelled pick
                // also ends up here.
                TaskDialog.Show("1", JtException.ExceptionMessage(e, null));
                
            }
            // Succeeded is returned on both paths, so failures are reported only through the
            // dialog.
            return Result.Succeeded;
        }


    }
}
