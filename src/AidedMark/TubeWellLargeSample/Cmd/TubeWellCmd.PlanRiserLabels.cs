/*
 * Labels vertical water risers in the active plan view with a green leader line and a rotated text
 * note showing each riser's system name. FigureAnnotation collects the vertical pipes and the
 * walls returned for the view, groups pipes that share a plan position, and keeps at most one
 * qualifying pipe per group. For each kept pipe it finds the nearest wall, draws a leader through
 * it and places the text. The isck flag chooses between two near-identical paths that differ in
 * which system types qualify, the leader length and where the text is inserted. All edits run in
 * separate transactions inside one transaction group, and errors are gathered into errorMessage
 * and userMessage before ExportMessage reports them.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using System.Linq;
using System.Text;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using ObnoRex.RevitCommon.Entity.RevitEnum;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.TubeWellLargeSample.Cmd
{
    public partial class TubeWellCmd : YjBaseCommand
    {
        /// <summary>
        /// Expects an active view with a generating level. A section view is refused before any
        /// change is made, and any exception thrown during the work is caught so the message export
        /// still runs.
        /// </summary>
        public void FigureAnnotation()
        {
            // The as cast gives null for every view that is not a ViewSection, so only section
            // views trigger the early return below.
            ViewSection viewSection = Doc.ActiveView as ViewSection;//截面
            try
            {
                //当前视图是剖面则提示不可标注
                if (viewSection != null)
                {
                    JtTaskDialog.Show(TaskDialog, "当前视图不可进行管道名称标注");
                    // Returning from inside the try leaves the method before ExportMessage, so the
                    // dialog is the only feedback in this case.
                    return;
                }
                // isck selects the branch: true tags pipes whose system type contains "给水", false
                // tags those containing "供水" or "回水". The true branch draws a 200 mm leader and
                // places the text by leader direction, while the false branch uses 80 mm and puts
                // the text at textStart.
                if (isck)
                {
                    // The group collects the per-pipe transactions below and Assimilate merges
                    // them into one undo step. If an exception leaves the group unfinished,
                    // disposing it at the end of the using block rolls it back.
                    using (TransactionGroup transG = new TransactionGroup(Doc, "名称标注"))
                    {
                        transG.Start();
                        //所有管道和墙
                        List<Pipe> templist = JtFilter.GetElementsByClassAndCategory<Pipe>(Doc, BuiltInCategory.OST_PipeCurves, Doc.ActiveView.Id).Where(x => JtXYZ.IsVectorsEqual(JtXYZ.GetNormal(JtCurve.GetLine(JtElement.GetCurve(x)).Direction), new XYZ(0, 0, 1), false, 0.01)).ToList();
                        // Only pipes whose curve direction matches +Z within 0.01 were kept above,
                        // so horizontal and sloped runs are ignored. If the wall list is empty,
                        // allwalllist[0] further down throws and control goes to the catch.
                        List<Wall> allwalllist = JtFilter.GetElementsByClassAndCategory<Wall>(Doc, BuiltInCategory.OST_Walls, Doc.ActiveView.Id);//立管所在墙
                        List<Pipe> tagcompipe = new List<Pipe>();//需要标注的组合
                        Dictionary<string, List<Pipe>> pipeall = new Dictionary<string, List<Pipe>>();
                        //相同位置同一立管上的管道放入一组
                        foreach (var item in templist)
                        {
                            // The key is the curve point flattened to Z = 0 and turned into a
                            // string, so segments stacked at one plan point on different floors
                            // share a group. Points that differ even slightly in X or Y give
                            // different strings and therefore separate groups.
                            XYZ key = JtXYZ.UniteZ(JtCurve.GetEvaluate(JtCurve.GetLine(JtElement.GetCurve(item))), 0);
                            if (pipeall.ContainsKey(key.ToString()))
                            {
                                pipeall[key.ToString()].Add(item);
                            }
                            else
                            {
                                pipeall.Add(key.ToString(), new List<Pipe>() { item });
                            }
                        }
                        //寻找大于32 系统类型为给水的管道
                        foreach (var item in pipeall)
                        {
                            // The break stops at the first qualifying pipe, so each group
                            // contributes at most one tag even when several of its segments
                            // qualify.
                            foreach (var item2 in item.Value)
                            {
                                // AsDouble gives the diameter in Revit internal feet, hence the
                                // comparison against 32 mm converted to feet. The test is strict:
                                // a 32 mm pipe is skipped and a 40 mm one passes.
                                double dn = JtElement.GetParameter(item2, "直径").AsDouble();
                                if (dn > JtUnitConversion.MmToFoot(32))
                                {
                                    // Contains is a substring match, so any system type name that
                                    // includes this text qualifies.
                                    if (JtElement.GetParameter(item2, "系统类型").AsValueString().Contains("给水"))
                                    {
                                        tagcompipe.Add(item2);//需要标注的管道
                                        break;
                                    }
                                }
                            }
                        }
                        // The riser point is moved to this level elevation so the leader and text
                        // lie on the view's level. A view without a generating level makes
                        // GenLevel null, which throws here and ends in the catch.
                        double z = Doc.ActiveView.GenLevel.Elevation;//当前视图标高
                        foreach (Pipe pipe in tagcompipe)
                        {
                            XYZ pipeStart = JtXYZ.UniteZ(JtCurve.GetEvaluate(JtCurve.GetLine(JtElement.GetCurve(pipe))), z);//立管底部 
                            Wall beginWall = allwalllist[0];//立管对应的墙,默认为第一面墙
                            double beginwalldis = Line.CreateBound(pipeStart, JtXYZ.GetProject(pipeStart, JtCurve.GetLine(JtElement.GetCurve(allwalllist[0])))).Length;//立管距离第一面墙的距离
                            // Distance is measured from the riser point to its projection onto
                            // each wall's location line. The strict less-than keeps the earlier
                            // wall on ties, so of two equally distant walls the one listed first
                            // wins.
                            for (int index = 1; index < allwalllist.Count; index++)
                            {
                                double tmpdis = Line.CreateBound(pipeStart, JtXYZ.GetProject(pipeStart, JtCurve.GetLine(JtElement.GetCurve(allwalllist[index])))).Length;
                                if (tmpdis < beginwalldis)
                                {
                                    beginwalldis = tmpdis;
                                    beginWall = allwalllist[index];
                                }
                            }
                            XYZ pipeUL = JtXYZ.GetProject(pipeStart, JtCurve.GetLine(JtElement.GetCurve(beginWall)));
                            // The leader is extended past the projected wall point by 200 mm in
                            // the riser-to-wall direction, so it starts at the riser and crosses
                            // the wall line.
                            XYZ evaluatePipe = JtXYZ.GetExtendPoint(pipeUL, JtXYZ.GetVector(pipeStart, pipeUL), 200.MmToFoot());//垂直墙角的交叉点
                            Line lineAnnotation = Line.CreateBound(pipeStart, evaluatePipe);
                            //创建线标注
                            using (Transaction ts = new Transaction(Doc, "创建标注"))
                            {
                                ts.Start();
                                // Each leader is committed in its own transaction inside the
                                // group, using the "管道标注" line style settings and the RGB colour
                                // (0, 238, 0).
                                JtDetailCurve.SetLineColor(Doc.Create.NewDetailCurve(Doc.ActiveView, lineAnnotation), Doc, "管道标注", new Color(0, 238, 0), -1);
                                ts.Commit();
                            }
                            List<XYZ> pipevertical = JtXYZ.GetVertical(lineAnnotation.Direction);
                            XYZ p1 = null;
                            // Picks the perpendicular used to offset the text. The first candidate
                            // with positive Y wins, and meeting a candidate with Y exactly 0 first
                            // forces +Y instead. If every candidate has negative Y, p1 stays null.
                            for (int index = 0; index < pipevertical.Count; index++)
                            {
                                if (pipevertical[index].Y > 0)
                                {
                                    p1 = pipevertical[index];
                                    break;
                                }
                                else if (pipevertical[index].Y == 0)
                                {
                                    p1 = new XYZ(0, 1, 0);
                                    break;
                                }
                            }
                            // In this branch textStart only anchors the rotation axis, because the
                            // note itself is placed at pTs.
                            XYZ textStart = JtXYZ.GetExtendPoint(pipeUL, p1, 40.MmToFoot());//文字创建起点
                            XYZ pTs = null;
                            //非正交的时候，能保证文字读取方向正确
                            if (JtXYZ.IsEqual(-XYZ.BasisX, JtXYZ.GetNormal(lineAnnotation.Direction), 0.001))
                            {
                                // The direction tests compare the normalised leader direction with
                                // a 0.001 tolerance, so only axis-aligned leaders reach the first
                                // three cases. A leader pointing along -X puts the text 10 mm
                                // above the leader's end point.
                                pTs = lineAnnotation.GetEndPoint(1) + 10.MmToFoot() * XYZ.BasisY;
                            }
                            else if (JtXYZ.IsEqual(XYZ.BasisX, JtXYZ.GetNormal(lineAnnotation.Direction), 0.001))
                            {
                                // For a +X leader the text sits 10 mm above the point GetEvaluate
                                // returns on the leader.
                                pTs = JtCurve.GetEvaluate(lineAnnotation) + 10.MmToFoot() * XYZ.BasisY;
                            }
                            else if (JtXYZ.IsEqual(XYZ.BasisY, JtXYZ.GetNormal(lineAnnotation.Direction), 0.001))
                            {
                                pTs = JtCurve.GetEvaluate(lineAnnotation) + 10.MmToFoot() * -XYZ.BasisY;
                                // The 0.5 is in internal feet, not converted from millimetres, so
                                // a +Y leader shifts the text about 152 mm toward -X as well as 10
                                // mm down.
                                pTs += 0.5 * -XYZ.BasisX;
                            }
                            else
                            {
                                // Every other direction, including -Y and all diagonal leaders,
                                // gets a 10 mm shift along +X.
                                pTs = JtCurve.GetEvaluate(lineAnnotation) + 10.MmToFoot() * XYZ.BasisX;
                            }
                            string pipename = JtElement.GetParameter(pipe, "系统名称").AsString();//文字内容
                            Line r = Line.CreateBound(pipeUL, evaluatePipe);
                            Line r1 = Line.CreateBound(pipeUL, JtXYZ.GetExtendPoint(pipeUL, new XYZ(1, 0, 0), 30.MmToFoot()));
                            // r1 is a 30 mm horizontal reference toward +X, or toward -X when r
                            // points left. The angle is therefore measured from the horizontal on
                            // the same side as the leader.
                            if (JtXYZ.GetNormal(r.Direction).X < 0)
                            {
                                r1 = Line.CreateBound(pipeUL, JtXYZ.GetExtendPoint(pipeUL, new XYZ(-1, 0, 0), 30.MmToFoot()));
                            }
                            double angle = JtLine.GetAngle(r, r1, false, null);
                            // The rotation axis is a 1 ft vertical line through textStart, so the
                            // note turns in plan around that point.
                            Line axis = Line.CreateBound(textStart, JtXYZ.GetExtendPoint(textStart, new XYZ(0, 0, 1), 1));
                            //创建文字
                            StringBuilder textMessage;
                            TextNoteType textType = JtText.DFTextNode(Doc, out textMessage, 2, FontType.Simsun);
                            using (Transaction ts = new Transaction(Doc, "创建文字"))
                            {
                                ts.Start();
                                TextNote txn = TextNote.Create(Doc, Doc.ActiveView.Id, pTs, pipename, textType.Id);
                                // These parameters belong to the note's type, not the note, so
                                // every note using this type takes on these border, background and
                                // colour values. LookupParameter returns null when a name is
                                // absent, and the Set call would then throw into the catch.
                                txn.Symbol.LookupParameter("显示边框").Set(0);
                                txn.Symbol.LookupParameter("背景").Set(1);
                                JtElement.GetParameter(txn.Symbol, "颜色").Set(65280);
                                // GetAngle's result is converted with AngleToRadian because
                                // RotateElement takes the angle in radians.
                                ElementTransformUtils.RotateElement(Doc, txn.Id, axis, angle.AngleToRadian());
                                ts.Commit();
                            }
                        }
                        // Assimilate folds all the inner leader and text transactions into the
                        // group's single undo entry.
                        transG.Assimilate();
                    }
                }
                else
                {
                    using (TransactionGroup transG = new TransactionGroup(Doc, "名称标注"))
                    {
                        transG.Start();
                        //所有管道和墙
                        List<Pipe> templist = JtFilter.GetElementsByClassAndCategory<Pipe>(Doc, BuiltInCategory.OST_PipeCurves, Doc.ActiveView.Id).Where(x => JtXYZ.IsVectorsEqual(JtXYZ.GetNormal(JtCurve.GetLine(JtElement.GetCurve(x)).Direction), new XYZ(0, 0, 1), false, 0.01)).ToList();
                        List<Wall> allwalllist = JtFilter.GetElementsByClassAndCategory<Wall>(Doc, BuiltInCategory.OST_Walls, Doc.ActiveView.Id);//立管所在墙
                        List<Pipe> tagcompipe = new List<Pipe>();//需要标注的
                        Dictionary<string, List<Pipe>> pipeall = new Dictionary<string, List<Pipe>>();
                        //相同位置同一立管上的管道放入一组
                        foreach (var item in templist)
                        {
                            XYZ key = JtXYZ.UniteZ(JtCurve.GetEvaluate(JtCurve.GetLine(JtElement.GetCurve(item))), 0);
                            if (pipeall.ContainsKey(key.ToString()))
                            {
                                pipeall[key.ToString()].Add(item);
                            }
                            else
                            {
                                pipeall.Add(key.ToString(), new List<Pipe>() { item });
                            }
                        }
                        //寻找大于32 系统类型为供水和回水的管道
                        foreach (var item in pipeall)
                        {
                            foreach (var item2 in item.Value)
                            {
                                double dn = JtElement.GetParameter(item2, "直径").AsDouble();
                                if (dn > JtUnitConversion.MmToFoot(32))
                                {
                                    // Either "供水" or "回水" in the system type qualifies; the
                                    // parameter is read once for each test.
                                    if (JtElement.GetParameter(item2, "系统类型").AsValueString().Contains("供水") || JtElement.GetParameter(item2, "系统类型").AsValueString().Contains("回水"))
                                    {
                                        tagcompipe.Add(item2);//需要标注的管道
                                        break;
                                    }
                                }
                            }
                        }
                        //找最近的墙，距离
                        double z = Doc.ActiveView.GenLevel.Elevation;//当前视图标高
                        foreach (Pipe pipe in tagcompipe)
                        {
                            XYZ pipeStart = JtXYZ.UniteZ(JtCurve.GetEvaluate(JtCurve.GetLine(JtElement.GetCurve(pipe))), z);//立管底部
                            Wall beginWall = allwalllist[0];//立管对应的墙,默认为第一面墙
                            double beginwalldis = Line.CreateBound(pipeStart, JtXYZ.GetProject(pipeStart, JtCurve.GetLine(JtElement.GetCurve(allwalllist[0])))).Length;//立管距离第一面墙的距离
                            for (int index = 1; index < allwalllist.Count; index++)
                            {
                                double tmpdis = Line.CreateBound(pipeStart, JtXYZ.GetProject(pipeStart, JtCurve.GetLine(JtElement.GetCurve(allwalllist[index])))).Length;
                                if (tmpdis < beginwalldis)
                                {
                                    beginwalldis = tmpdis;
                                    beginWall = allwalllist[index];
                                }
                            }
                            XYZ pipeUL = JtXYZ.GetProject(pipeStart, JtCurve.GetLine(JtElement.GetCurve(beginWall)));
                            // This branch ends the leader 80 mm past the wall point instead of 200
                            // mm.
                            XYZ evaluatePipe = JtXYZ.GetExtendPoint(pipeUL, JtXYZ.GetVector(pipeStart, pipeUL), 80.MmToFoot());//垂直墙角的交叉点
                            Line lineAnnotation = Line.CreateBound(pipeStart, evaluatePipe);
                            //创建线标注


                            using (Transaction ts = new Transaction(Doc, "创建标注"))
                            {
                                ts.Start();
                                JtDetailCurve.SetLineColor(Doc.Create.NewDetailCurve(Doc.ActiveView, lineAnnotation), Doc, "管道标注", new Color(0, 238, 0), -1);
                                ts.Commit();
                            }
                            List<XYZ> pipevertical = JtXYZ.GetVertical(lineAnnotation.Direction);
                            XYZ p1 = null;
                            for (int index = 0; index < pipevertical.Count; index++)
                            {
                                if (pipevertical[index].Y > 0)
                                {
                                    p1 = pipevertical[index];
                                    break;
                                }
                                else if (pipevertical[index].Y == 0)
                                {
                                    p1 = new XYZ(0, 1, 0);
                                    break;
                                }
                            }
                            // Here textStart is both the note's insertion point and the centre of
                            // rotation, so the text turns about the point where it is placed.
                            XYZ textStart = JtXYZ.GetExtendPoint(pipeUL, p1, 40.MmToFoot());//文字创建起点
                            string pipename = JtElement.GetParameter(pipe, "系统名称").AsString();//文字内容

                            Line r = Line.CreateBound(pipeUL, evaluatePipe);
                            Line r1 = Line.CreateBound(pipeUL, JtXYZ.GetExtendPoint(pipeUL, new XYZ(1, 0, 0), 30.MmToFoot()));

                            if (JtXYZ.GetNormal(r.Direction).X < 0)
                            {
                                r1 = Line.CreateBound(pipeUL, JtXYZ.GetExtendPoint(pipeUL, new XYZ(-1, 0, 0), 30.MmToFoot()));
                            }
                            double angle = JtLine.GetAngle(r, r1, false, null);
                            Line axis = Line.CreateBound(textStart, JtXYZ.GetExtendPoint(textStart, new XYZ(0, 0, 1), 1));

                            //创建文字

                            StringBuilder textMessage;
                            TextNoteType textType = JtText.DFTextNode(Doc, out textMessage, 2, FontType.Simsun);
                            using (Transaction ts = new Transaction(Doc, "创建文字"))
                            {
                                ts.Start();
                                TextNote txn = TextNote.Create(Doc, Doc.ActiveView.Id, textStart, pipename, textType.Id);
                                txn.Symbol.LookupParameter("显示边框").Set(0);
                                txn.Symbol.LookupParameter("背景").Set(1);
                                JtElement.GetParameter(txn.Symbol, "颜色").Set(65280);
                                ElementTransformUtils.RotateElement(Doc, txn.Id, axis, angle.AngleToRadian());
                                ts.Commit();
                            }
                        }
                        // As in the other branch, every transaction above becomes one undo step.
                        transG.Assimilate();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure inside either branch lands here: the exception text goes to
                // errorMessage and a generic failure line to userMessage, and the unfinished group
                // is rolled back on dispose.
                errorMessage.AddLine(ex.ExceptionMessage());
                userMessage.AddLine("标注失败");
            }
            // Reports the collected messages after both success and a caught failure, but it is
            // not reached after the section-view return.
            ExportMessage();
        }
    }
}
