/*
 * Labels the horizontal pipes of one plumbing system in the active view with text notes that carry
 * the system's abbreviation, spaced along each pipe at a distance the user sets. DoWork only
 * registers an external event and shows a modeless form, and the form's button later sets Label as
 * that event's delegate and raises it. Label reads the spacing from the form, asks the user to
 * pick a pipe, and walks the connected pipes from whichever end finds more of them. It then places
 * notes along each of those pipes inside one transaction group. Failures go into the two message
 * buffers, which are logged and shown once at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ObnoRex.ResidentialWaterMonomer.AidedMark.SystemTypeLabel.Form;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.entity;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.RevitCommon.ParentWindowHandle;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.SystemTypeLabel.Cmd
{
    [Transaction(TransactionMode.Manual)]
    public class SystemAnnotation : YjBaseCommand
    {
        private DebugLog errorLog = new DebugLog("系统类型标注", SoftWareType.独立);
        //错误日志
        private StringBuilder ErrorMessage = new StringBuilder();

        //用户提示
        private StringBuilder UserMessage = new StringBuilder();

        /// <summary>
        /// Created and registered in DoWork and handed to the form, whose button points it at Label
        /// and raises it.
        /// </summary>
        private ExternalEventUtil eventLayoutFurniture;

        /// <summary>
        /// Label reads size.Text from this form.
        /// </summary>
        private dynamic systemAnnotation; // dynamic: a field of a WPF type keeps the command from loading outside Revit

        /// <summary>
        /// Returns Succeeded as soon as the modeless form is shown; the labeling itself happens
        /// later, when the form raises the event.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            eventLayoutFurniture = new ExternalEventUtil();
            eventLayoutFurniture.RegisterEvent();
            systemAnnotation = new SystemAnnotationForm(this, eventLayoutFurniture);
            systemAnnotation.SetWinOwner();
            systemAnnotation.Show();
            return Result.Succeeded;
        }

        public void Label()
        {
            // Only UserMessage is cleared here, because ErrorMessage is replaced through the out
            // argument of JtText.DFTextNode below.
            UserMessage.Clear();
            try
            {
                // The group holds the per-note move transactions and Assimilate merges them into
                // one undo step. An exception skips Assimilate, so the group is rolled back when
                // it is disposed.
                using (TransactionGroup group = new TransactionGroup(Doc, "创建"))
                {
                    group.Start();
                    TextNoteType textNodeType =
                        JtText.DFTextNode(Doc, out ErrorMessage, 1.5, FontType.宋体_仿宋_GB2312);
                    // Spacing in millimetres taken from the form. Non-numeric text throws here and
                    // ends in the catch block.
                    double size = double.Parse(systemAnnotation.size.Text);
                    // Waits for the user to pick an element. Cancelling the pick throws, which
                    // also lands in the catch block.
                    Pipe Pipe = Doc.GetElement(UIDoc.Selection.PickObject(ObjectType.Element)) as Pipe;
                    string SystemAbbreviation = Pipe.GetParameter("系统缩写").AsString();
                    // Keeps the ids of horizontal pipes in the active view with the same system
                    // abbreviation; a pipe with no value for the parameter is skipped.
                    List<int> elements = Doc.GetElementsByClassAndCategory<Pipe>(BuiltInCategory.OST_PipeCurves, Doc.ActiveView.Id)
                        .Where(x => x.GetParameter("系统缩写") != null)
                        .Where(x => x.GetParameter("系统缩写").AsString() != null &&
                                    x.GetParameter("系统缩写").AsString().Equals(SystemAbbreviation) &&
                                    x.GetCurve().GetLine().Direction.GetNormal().Z == 0)
                        .Select(x => x.Id.IntegerValue).ToList();
                    // The picked pipe's connector ends; each one is the start of a separate search
                    // for connected pipes.
                    List<Connector> Connectors = Pipe.ConnectorManager.Connectors.Cast<Connector>().ToList();
                    List<ParentPipe> parentPipes1 = CommonUtil.MainGetConnectorPipe(Connectors[0], new List<ParentPipe>());
                    List<ParentPipe> parentPipes2 = CommonUtil.MainGetConnectorPipe(Connectors[1], new List<ParentPipe>());
                    XYZ LegalPoint = null;
                    List<ParentPipe> parentPipes = new List<ParentPipe>();
                    // The end whose search finds more pipes wins, and its origin becomes the
                    // reference point. On a tie the second end is used; for example, 3 pipes from
                    // end 0 and 5 from end 1 picks end 1.
                    if (parentPipes1.Count > parentPipes2.Count)
                    {
                        parentPipes = parentPipes1;
                        LegalPoint = Connectors[0].Origin;
                    }
                    else
                    {
                        parentPipes = parentPipes2;
                        LegalPoint = Connectors[1].Origin;
                    }
                    // Keeps only the found pipes that are in the filtered set above, in the order
                    // the search returned them.
                    parentPipes = parentPipes.Where(x => elements.Contains(x.Element.Id.IntegerValue)).ToList();
                    for (int i = 0; i < parentPipes.Count; i++)
                    {
                        Line curve = parentPipes[i].Element.GetCurve().GetLine();
                        List<XYZ> xyz12 = new List<XYZ> { curve.GetEndPoint(0), curve.GetEndPoint(1) };
                        // After sorting, xyz12[0] is the end farther from LegalPoint.
                        xyz12 = xyz12.OrderByDescending(x => x.DistanceTo(LegalPoint)).ToList();
                        XYZ direction = xyz12[0].GetVector(xyz12[1]).GetNormal();
                        // Every pipe after the first uses the opposite of the first pipe's end
                        // ordering for its direction.
                        if (i != 0)
                        {
                            direction = xyz12[1].GetVector(xyz12[0]).GetNormal();
                        }
                        XYZ startPoint = null;
                        // The walk starts at end 0 when the curve already runs in that direction,
                        // otherwise at end 1.
                        if (curve.Direction.GetNormal().IsEqual(direction))
                        {
                            startPoint = curve.GetEndPoint(0);
                        }
                        else
                        {
                            startPoint = curve.GetEndPoint(1);
                        }
                        // Number of steps is the curve length converted from feet to millimetres,
                        // divided by the spacing and truncated. For example, a 10 ft pipe is 3048
                        // mm, so at 1000 mm spacing there are 3 steps.
                        int count = (int)(curve.Length * 304.8 / size);
                        for (int i1 = 0; i1 < count; i1++)
                        {
                            startPoint = startPoint.GetExtendPoint(direction, size.MmToFoot());
                            // A step that leaves the curve, or lands exactly on one of its ends,
                            // gets no note.
                            if (!startPoint.IsInLine(curve)) continue;
                            if (startPoint.IsEqual(curve.GetEndPoint(0)) || startPoint.IsEqual(curve.GetEndPoint(1))) continue;
                            TextNote textNode = Doc.CreateCenterTextNode(startPoint, SystemAbbreviation, Doc.ActiveView, textNodeType);
                            // The box's max is flattened to the min's Z, and the point taken from
                            // the line between them sets the offset for the move below.
                            XYZ min = textNode.get_BoundingBox(Doc.ActiveView).Min;
                            XYZ max = textNode.get_BoundingBox(Doc.ActiveView).Max.UniteZ(min.Z);
                            XYZ deviation = Line.CreateBound(min, max).GetEvaluate();
                            // Each note is moved in its own transaction inside the group.
                            using (Transaction transaction = new Transaction(Doc, "移动"))
                            {
                                transaction.Start();
                                ElementTransformUtils.MoveElement(Doc, textNode.Id, startPoint - deviation);
                                transaction.Commit();
                            }
                        }
                        // The last stepped point becomes the reference for ordering the next
                        // pipe's ends.
                        LegalPoint = startPoint;
                    }
                    group.Assimilate();
                }
            }
            catch (Exception e)
            {
                // Any failure, including a bad spacing value or a cancelled pick, fills both
                // buffers, and the notes already created are rolled back with the group.
                ErrorMessage.AddLine(e.ExceptionMessage());
                UserMessage.AddLine("系统标注失败");
            }
            //输出错误日志
            if (ErrorMessage.Length > 0)
            {
                // Logged only when there is text, whether it came from the helper's out value or
                // from an exception.
                errorLog.Error(ErrorMessage.ToString());
            }
            //提示用户
            if (UserMessage.Length > 0)
            {
                JtTaskDialog.Show(TaskDialog, UserMessage.ToString());
            }
        }
    }
}
