/*
 * Runs the routing step FireHydrantRouting inside one transaction group, then deletes the
 * instances listed in needDeteleInstance in a separate transaction, times the whole run and merges
 * it into one undo entry. The two message builders that routing returns are copied while the group
 * is open and shown only after it closes, so the dialogs appear once the model changes are
 * committed.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.DataTypes.Element;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.core;
using System;
using System.Text;
using Autodesk.Revit.Attributes;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.DataTypes.Flow;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.FireHydrant;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.Flow;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.RevitCommon.Terminal;
using ObnoRex.ResidentialWaterMonomer.FireHydrantAndComponent;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    /// <summary>
    /// 消火栓布管命令
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    public partial class FireHydrantRoutingCmd : YjBaseCommand
    {
        /// <summary>
        /// 生成消火栓路由
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                DebugLog debugLog = new DebugLog("底商消火栓的布置", SoftWareType.Mono);
                var firehydrantstring = new StringBuilder();
                var firehydrantRouteString = new StringBuilder();

                // If an exception escapes before Assimilate, leaving this using block disposes the
                // still-started group, which rolls back every change made inside it.
                using (TransactionGroup trans = new TransactionGroup(Doc, "底商消火栓路由"))
                {
                    trans.Start();
                    StopWatchUtil.Start();
                    FireHydrantRouting(Doc, out StringBuilder FireHydrantString, out StringBuilder RouteString);
                    if (FireHydrantString.Length > 0)
                    {
                        JtString.AddLine(firehydrantstring, FireHydrantString);
                    }
                    if (RouteString.Length > 0)
                    {
                        JtString.AddLine(firehydrantRouteString, RouteString);
                    }
                    // Deletion runs after routing so it covers whatever routing added to the list;
                    // the null check handles a list that was never filled.
                    if (needDeteleInstance != null && needDeteleInstance.Count > 0)
                    {
                        using (Transaction t = new Transaction(Doc, "删除"))
                        {
                            t.Start();
                            for (int i = 0; i < needDeteleInstance.Count; i++)
                            {
                                Doc.Delete(needDeteleInstance[i].Id);
                            }
                            t.Commit();
                        }
                    }
                    StopWatchUtil.Stop();
                    JtTaskDialog.Show(TaskDialog, StopWatchUtil.ShowTime() + "共用时长");
                    // Merges the routing and deletion transactions into a single undo entry named
                    // by the group.
                    trans.Assimilate();
                }
                if (firehydrantstring.Length > 0)
                {
                    TaskDialog.Show("a", firehydrantstring.ToString());
                }
                if (firehydrantRouteString.Length > 0)
                {
                    TaskDialog.Show("a", firehydrantRouteString.ToString());
                }
            }
            catch (Exception e)
            {
                JtException.ShowExceptionMessage(e, null);
            }
            // Succeeded is returned even after a caught exception, so Revit sees no failure and
            // the user learns of the error only from the message shown in the catch.
            return Result.Succeeded;
        }
    }
}
