/*
 * A Revit command that first sets the default dimension type's text size to 2 mm and then lets the
 * user pick pipes over and over until the pick is cancelled or fails. Each pick is split by
 * PipeGrouping into sets of parallel horizontal pipes. For each set it draws a green leader line,
 * a 45° tick on each pipe, a shelf line and a rotated "DN" text note per pipe, and a dimension
 * when the set has at least two pipes. All the work after the text-size change runs inside one
 * transaction group. Errors go to the debug log, and a message is shown to the user at the end.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.ResidentialWaterMonomer.AidedMark.BranchDark.Cmd;
using System;
using ObnoRex.RevitCommon.LogHelper;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.CentralizedAnnotation.Cmd
{
    [TransactionAttribute(TransactionMode.Manual)]
    public class PipeDiameterMarking : YjBaseCommand
    {
        private DebugLog errorLog = new DebugLog("管道和尺寸集中标注", SoftWareType.RVT16);
        //报错信息
        private StringBuilder ErrorMessage = new StringBuilder();
        //用户信息
        private StringBuilder UserMessage = new StringBuilder();

        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            DimensionType dimensionType = JtDimension.DFDimensionType(Doc, out ErrorMessage);
            using (Transaction dimtrans = new Transaction(Doc, "缩小尺寸"))
            {
                dimtrans.Start();
                // Revit stores lengths internally in feet, so the 2 mm size is converted before it
                // is set. This runs in its own committed transaction, before the group starts.
                JtElement.GetParameter(dimensionType, "文字大小").Set(JtUnitConversion.MmToFoot(2));
                dimtrans.Commit();
            }
            using (TransactionGroup transg = new TransactionGroup(Doc, "创建"))
            {
                transg.Start();
                TextNoteType textType = JtText.DFTextNode(Doc, out ErrorMessage, 1, FontType.FangSong);
                try
                {
                    // The only way out of this loop is an exception from PickObjects, such as the
                    // cancellation Revit raises when the user presses Esc. An exception anywhere
                    // else is caught by the outer catch and also ends the loop.
                    while (true)
                    {
                        List<Pipe> selectPipes = new List<Pipe>();
                        try
                        {
                            // The SelectPipe filter only accepts pipes, so the "as Pipe" cast
                            // yields a Pipe for each picked element.
                            selectPipes = ObnoRex.RevitCommon.Command.YjBaseCommand.UIDoc.Selection.PickObjects(ObjectType.Element, new SelectPipe()).Select(x => Doc.GetElement(x) as Pipe).ToList();
                        }
                        catch (System.Exception)
                        {
                            break;
                        }
                        List<List<Pipe>> pipesLine = PipeGrouping(selectPipes);
                        foreach (List<Pipe> pipes in pipesLine)
                        {
                            //相同标注的管道字典
                            Dictionary<XYZ, Pipe> keyValues = new Dictionary<XYZ, Pipe>();
                            //选取最长的管道作为标注来源
                            Pipe formerPipe = pipes.OrderByDescending(x => x.GetCurve().Length).ToList()[0];
                            //取最长管道的端点，往管道反方向延伸0.5作为标注点
                            XYZ firstPoint = formerPipe.GetCurve().GetEndPoint(1).GetExtendPoint(formerPipe.GetCurve().GetLine().Direction.Negate(), 0.5);
                            //标注的垂直向量
                            var normal = formerPipe.GetCurve().GetLine().Direction.GetNormal();
                            //添加第一根标管道
                            keyValues.Add(firstPoint, formerPipe);
                            for (int i = 0; i < pipes.Count; i++)
                            {
                                if (pipes[i].Id.IsEquals(formerPipe.Id)) continue;
                                // Each other pipe gets the point where firstPoint projects onto
                                // its line, with Z forced to firstPoint's Z. The key points
                                // therefore lie in one horizontal plane across the parallel pipes.
                                keyValues.Add(firstPoint.GetProject(pipes[i].GetCurve().GetLine()).UniteZ(firstPoint.Z), pipes[i]);
                            }
                            // Sorting by X and then Y, rounded to 4 decimals, orders the points
                            // along the crossing line, so First and Last are the two outer pipes.
                            // For pipes that run along Y, the points share X up to rounding, and Y
                            // decides the order.
                            keyValues = keyValues.OrderBy(x => Math.Round(x.Key.X, 4)).ThenBy(v => Math.Round(v.Key.Y, 4)).ToDictionary(x => x.Key, v => v.Value);
                            XYZ standardVector = null;
                            Line vectorZ = null;
                            // With one pipe there is no second point to give a direction, so the
                            // leader runs perpendicular to the pipe with length 1*2+3 = 5. With
                            // three pipes, the leader runs from the first point to 3 units past
                            // the last one.
                            if (keyValues.Count == 1)
                            {
                                standardVector = formerPipe.GetCurve().GetLine().Direction.GetNormal().GetVertical()[0];
                                vectorZ = Line.CreateBound(keyValues.First().Key, keyValues.First().Key.GetExtendPoint(standardVector, keyValues.Count * 2 + 3));
                            }
                            else
                            {
                                standardVector = keyValues.First().Key.GetVector(keyValues.Last().Key).GetNormal();
                                vectorZ = Line.CreateBound(keyValues.First().Key, keyValues.Last().Key.GetExtendPoint(standardVector, keyValues.Count));
                            }
                            var graph = ObnoRex.RevitCommon.ExpansionModule.JtDocument.CreateCurveByLines(Doc, vectorZ, Doc.ActiveView, "管径标注", new Color(0, 255, 0), -1);
                            var plumbingLocationPoint = keyValues.Last().Key.GetExtendPoint(standardVector, 1);
                            var referenceArray = new ReferenceArray();
                            foreach (var r1 in keyValues)
                            {
                                referenceArray.Append(new Reference(r1.Value));
                                // 0.785398… is π/4. The pipe direction rotated by 45° gives the
                                // slash tick, 1 unit long and centred on the pipe's key point.
                                var vector = r1.Value.GetCurve().GetLine().Direction.GetRoteOration(0.7853981633974483, false);
                                var oblique = Line.CreateBound(r1.Key.GetExtendPoint(vector, 0.5), r1.Key.GetExtendPoint(vector.Negate(), 0.5));
                                JtDocument.CreateCurveByLines(Doc, oblique, Doc.ActiveView, "管径标注", new Color(0, 255, 0), -1);
                                var l3 = Line.CreateBound(plumbingLocationPoint, plumbingLocationPoint.GetExtendPoint(formerPipe.GetCurve().GetLine().Direction, 2));
                                JtDocument.CreateCurveByLines(Doc, l3, Doc.ActiveView, "管径标注", new Color(0, 255, 0), -1);
                                plumbingLocationPoint = plumbingLocationPoint.GetExtendPoint(standardVector, 1);
                                // The diameter's display string has "mm" removed, and the offset's
                                // display string is appended to it, so a diameter showing "25mm"
                                // gives a label that starts "DN25".
                                var parameterValue = r1.Value.GetParameter("直径").AsValueString().Replace("mm", "");
                                var parameterValue1 = r1.Value.GetParameter("偏移").AsValueString();
                                var location = l3.GetEndPoint(0).GetExtendPoint(normal, 1.5).GetExtendPoint(standardVector.Negate(), 0.5);
                                var textNodeType = JtText.CreateCenterTextNode(Doc, location, $"DN{parameterValue}{parameterValue1}", Doc.ActiveView, textType);
                                using (Transaction ts = new Transaction(Doc, "创建"))
                                {
                                    ts.Start();
                                    // The text is turned about the vertical axis through its
                                    // location by the angle between its base direction and normal.
                                    // GetAngle's result goes through AngleToRadian because
                                    // RotateElement takes radians.
                                    var vertexLine = Line.CreateBound(location, location.GetExtendPoint(textNodeType.BaseDirection.GetNormal(), 1));
                                    var parameterLine = Line.CreateBound(location, location.GetExtendPoint(normal.GetNormal(), 1));
                                    ElementTransformUtils.RotateElement(Doc, textNodeType.Id, Line.CreateBound(location, location + XYZ.BasisZ), vertexLine.GetAngle(parameterLine).AngleToRadian());
                                    ts.Commit();
                                }
                            }
                            // A dimension needs at least two references, so single-pipe sets get
                            // only the text labels. The dimension line starts 1 unit along normal
                            // from the first pipe's end point and runs along the leader direction.
                            if (referenceArray.Size > 1)
                            using (Transaction r2 = new Transaction(Doc, "创建标注"))
                            {
                                r2.Start();
                                Doc.Create.NewDimension(Doc.ActiveView, Line.CreateBound(keyValues.Values.First().GetCurve().GetEndPoint(1).GetExtendPoint(normal, 1), keyValues.Values.First().GetCurve().GetEndPoint(1).GetExtendPoint(normal, 1).GetExtendPoint(standardVector, 1)), referenceArray, dimensionType);
                                r2.Commit();
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ErrorMessage.AddLine(ex.ExceptionMessage()); 
                    UserMessage.AddLine("标注失败");
                }
                transg.Assimilate();
            };
            if (ErrorMessage.Length > 0)
            {
                errorLog.Error(ErrorMessage.ToString());
            }
            if (UserMessage.Length > 0)
            {
                ObnoRex.RevitCommon.ExpansionModule.JtTaskDialog.Show(TaskDialog, UserMessage.ToString());
            }
            // The command reports success even when it failed; failures show up only through the
            // log and the dialog.
            return Result.Succeeded;
        }

        /// <summary>
        /// Lets only pipe elements be picked. AllowReference refusing everything has no effect on
        /// picks of whole elements.
        /// </summary>
        public class SelectPipe : ISelectionFilter
        {
            public bool AllowElement(Element elem)
            {
                if ((elem as Pipe) != null)
                {
                    return true;
                }
                return false;
            }

            public bool AllowReference(Reference reference, XYZ position)
            {
                return false;
            }
        }

        /// <summary>
        /// Groups the pipes by direction, and it empties the list it is given. Each horizontal pipe
        /// still in the list seeds a group with every other pipe parallel to it. The whole group is
        /// then removed, and i is stepped back to rescan the shifted index. Example: for [A along
        /// X, B along Y, C along X], the first group is {A, C}, leaving [B], and the second is {B}.
        /// Non-horizontal pipes stay in the list and form no group.
        /// </summary>
        public List<List<Pipe>> PipeGrouping(List<Pipe> allGrids)
        {
            List<List<Pipe>> pipesLine = new List<List<Pipe>>();
            for (int i = 0; i < allGrids.Count; i++)
            {
                var select = allGrids[i];
                //判断管道是否水平，不是就跳过
                if (Math.Abs(select.GetCurve().GetLine().Direction.GetNormal().Z) > 0) continue;
                List<Pipe> oneGroup = new List<Pipe>();
                //添加自己
                oneGroup.Add(select);
                for (int j = 0; j < allGrids.Count; j++)
                {
                    //筛选自己
                    if (i == j) continue;
                    var selectMore = allGrids[j];
                    //平行的筛选出来添加
                    if (select.GetCurve().GetLine().IsParallel(selectMore.GetCurve().GetLine()))
                    {
                        oneGroup.Add(selectMore);
                    }
                }
                //添加到此次所有的组合组里面 
                pipesLine.Add(oneGroup);
                //删除已经标记过的线数
                foreach (var x in oneGroup)
                {
                    allGrids.Remove(x);
                }
                // The seed at index i has just been removed and later items have shifted down, so
                // stepping back makes the next pass look at the same index again.
                i--;
            }
            return pipesLine;
        }

    }
}
