/*
 * Tube-well-to-household command: it generates pipes from the well to each household inside one
 * transaction group, then retypes the created pipes. Two builders split the output: msb collects
 * detail for the debug log, and strErro collects user-facing failures shown in a dialog. Only an
 * exception from the generation step adds to strErro and so skips the retyping. Messages that
 * generation returns go only to the log. The group is assimilated, so generation and retyping undo
 * as a single step.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.ResidentialWaterMonomer.BuildPath;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    [Transaction(TransactionMode.Manual)]
    public class TubeWellToIndoor: YjBaseCommand
    {
        /// <summary>
        /// 井到户
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        /// <returns></returns>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var debugLog = new ObnoRex.RevitCommon.LogHelper.DebugLog("井到户", ObnoRex.RevitCommon.LogHelper.SoftWareType.Arch);
            var msb = new StringBuilder();
            var strErro = new StringBuilder();
            using (var tg = new TransactionGroup(Doc, "井到户"))
            {
                tg.Start();
                List<ElementId> elementIds=new List<ElementId>();
                try
                {
                    // Path of the progress executable under the program folder; it is passed to
                    // the generator.
                    var progressValue = BPath.ProgramPath + "\\ProgressUtil\\app\\YJMsgApp.exe";
                    StringBuilder stringBuilder;
                    elementIds = WellToHouse.Fromwelltohousehold(Doc, WaterHeating.Solar, progressValue, true, out stringBuilder);
                    // A non-empty message builder is logged but not treated as a failure, so the
                    // retyping below still runs on the returned ids.
                    if (stringBuilder.Length != 0)
                    {
                        msb.AddLine(stringBuilder);
                    }
                    else
                    {
                        try
                        {
                            // Only on a clean generation does the code switch to the named plan
                            // view of the active view's level; a failure there is logged but does
                            // not block retyping.
                            var lev = Doc.ActiveView.GenLevel;
                            var viewPlan =lev.GetViewPlan(Doc, null, "给排水建模平面");
                            UIDoc.ActiveView = viewPlan;
                        }
                        catch (Exception ex)
                        {
                            msb.AddLine(ex.ExceptionMessage());
                        }
                    }
                }
                catch (Exception e)
                {
                    strErro.AddLine("创建管道失败");
                    msb.AddLine(e.ExceptionMessage());
                }

                //修改管道类型
                if (strErro.Length==0)
                {
                    // Reached only when generation threw nothing, so elementIds holds the
                    // generator's result.
                    try
                    {
                        using (var tran = new Transaction(Doc, "更换类型"))
                        {
                            tran.Start();
                            var cjhq = WaterPipe.GetMepSystemTypeByName(Doc, "家用冷水");
                            var pipeType = WaterPipe.GetMEPCurveTypeByName(Doc, "管道类型", "PP-R");
                            // Non-pipe ids returned by the generator are skipped.
                            foreach (var elementId in elementIds)
                            {
                                if (Doc.GetElement(elementId) is Pipe)
                                {
                                    var p = Doc.GetElement(elementId) as Pipe;
                                    p.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(cjhq.Id);
                                    p.PipeType =pipeType as PipeType;
                                    // Every created pipe is set to a fixed 20 mm diameter,
                                    // converted to feet because Revit stores lengths in feet.
                                    WaterPipe.UpdateMepCurveDiameter(p, JtUnitConversion.MmToFoot(20));
                                }
                            }
                            tran.Commit();
                        }

                    }
                    catch (Exception e)
                    {
                        msb.AddLine(e.ExceptionMessage());
                        strErro.AddLine("修改管道类型失败");
                    }

                }

                // Assimilate runs even after failures, merging whichever inner transactions
                // committed into one undo entry.
                tg.Assimilate();
            }
            if (msb.Length > 0)
            {
                debugLog.Error(msb.ToString());
            }

            if (strErro.Length>0)
            {
                JtTaskDialog.Show(TaskDialog, strErro.ToString());
            }

            // The command reports success even when errors were logged or shown.
            return Result.Succeeded;
        }
    }
}
