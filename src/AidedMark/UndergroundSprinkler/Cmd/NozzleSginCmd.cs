/*
 * Builds a sprinkler installation detail drawing in Revit. DoWork loads the annotation family,
 * then AddView creates a dedicated plan view around one placed instance, then a non-blocking form
 * is opened that receives this command and an external event. AddView relies on CopyViewSetValue
 * for the view and on ObtainLine to place the instance and crop around it; the stages share state
 * through the familySymbol and familyInstance fields. LeadLabel draws a two-segment leader with
 * two text notes taken from label1 and lable2 and groups them. Each stage catches its own
 * exceptions into two message buffers, and ExportMessage flushes them after that stage.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DesignTaskBook.Lib;
using ObnoRex.ResidentialWaterMonomer.AidedMark.UndergroundSprinkler.Cmd.ViewModel;
using ObnoRex.ResidentialWaterMonomer.AidedMark.UndergroundSprinkler.Form;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.RevitCommon.ParentWindowHandle;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.UndergroundSprinkler.Cmd
{
    /// <summary>
    /// Manual mode is needed because every step opens and commits its own transactions.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class NozzleSginCmd : YjBaseCommand
    {
        /// <summary>
        /// Set in DoWork from the loaded family's first type. If loading failed it stays null, and
        /// placement in ObtainLine then throws and is reported as a crop failure.
        /// </summary>
        FamilySymbol familySymbol = null; //注释族
        ElementId viewPlanID = null; //楼层平面视图ID
        /// <summary>
        /// The single annotation instance placed by ObtainLine. AddView stops when it is null and
        /// leaves it as the one visible element.
        /// </summary>
        FamilyInstance familyInstance = null; //类型名称
                                              /// <summary>
                                              /// 错误日志输出类
                                              /// </summary>
        DebugLog errorLog = new DebugLog("地下直立型标准喷头安装示意图");
        /// <summary>
        /// 错误提示
        /// </summary>
        StringBuilder errorMessage = new StringBuilder();
        /// <summary>
        /// 用户提示
        /// </summary>
        StringBuilder userMessage = new StringBuilder();
        /// <summary>
        /// 事件
        /// </summary>
        private ExternalEventUtil eventLayoutFurniture;

        /// <summary>
        /// Public, so the form that receives this command can set them before LeadLabel reads them.
        /// </summary>
        public string label1 = ""; //第一个标注值
        public string lable2 = ""; //第二个标注值
        string viewName = "地下直立型标准喷头安装示意图"; //视图名称
        /// <summary>
        /// Filled in AddView with the scale's display string, not its numeric value.
        /// </summary>
        string viewScale = "";//原始视图比例
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Created and registered before the form is built, because the form receives it in its
            // constructor.
            eventLayoutFurniture = new ExternalEventUtil();
            eventLayoutFurniture.RegisterEvent();
            try
            {
                string familyPath = "";
                familyPath = BPath.ProgramPath + "\\FamilyLib\\2018\\SprinklerFamily\\地下直立型标准喷头安装示意图.rfa";
                Family family = JtFamily.Load(Doc, "地下直立型标准喷头安装示意图", familyPath, out StringBuilder a);
                // Takes the first type id of the loaded family as the symbol to place.
                familySymbol = Doc.GetElement(family.GetFamilySymbolIds().ToList().FirstOrDefault()) as FamilySymbol;
            }
            catch (Exception error)
            {
                errorMessage.AddLine(error.ExceptionMessage());
                userMessage.AddLine("载入失败");
            }
            // Flushes load errors now, so they are reported separately from the view-creation
            // messages.
            ExportMessage();

            //4、生成视图 AddView()
            AddView();

            //6、引线标注
            LeadLabelForm leadLabelForm = new LeadLabelForm(this, eventLayoutFurniture);
            ParentWPFOwner.SetWinOwner(leadLabelForm);
            leadLabelForm.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            // Show does not block, so DoWork returns Succeeded while the form stays open.
            leadLabelForm.Show();
            return Result.Succeeded;
        }

        /// <summary>
        /// 生成视图
        /// </summary>
        public void AddView()
        {
            // Null means duplication failed and was already reported, so nothing else is
            // attempted.
            View view = CopyViewSetValue();
            if (view == null)
                return;
            viewScale = view.GetParameter("视图比例").AsValueString();
            List<Curve> curves = ObtainLine(view);
            if (familyInstance == null)
                return;
            //隔离地下直立型标准喷头安装示意图图元
            List<Element> deleteElements = new FilteredElementCollector(Doc, view.Id).WhereElementIsNotElementType().Where(x => x.Category != null && !x.Name.Contains("详图") && !x.Name.Contains("剖面")).ToList();
            List<ElementId> deleteIds = new List<ElementId>();
            foreach (var item in deleteElements)
            {
                // Everything the collector kept is hidden except the placed instance, compared by
                // integer id.
                if (!item.Id.IntegerValue.Equals(familyInstance.Id.IntegerValue))
                {
                    deleteIds.Add(item.Id);
                }
            }
            using (Transaction ts = new Transaction(Doc, "显示与隐藏"))
            {
                ts.Start();
                try
                {
                    // A failure here is swallowed and the transaction still commits, so the view
                    // keeps the crop already set by ObtainLine.
                    view.HideElements(deleteIds);
                }
                catch (Exception)
                {
                    
                }
                ts.Commit();
            }
        }
        /// <summary>
        /// 复制视图
        /// </summary>
        /// <returns></returns>
        public View CopyViewSetValue()
        {
            View view = null;
            try
            {
                // First throws when no plan view name contains both substrings. That exception is
                // caught below and the method returns null.
                ViewPlan viewPlan = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_Views).OfClass(typeof(ViewPlan)).
                    Cast<ViewPlan>().Where(x => x.Name.Contains("建筑建模") && x.Name.Contains("平面")).First();
                View sourceView = viewPlan;              
                //复制并修改新视图
                ElementId eId = null;
                using (Transaction ts = new Transaction(Doc, "复制视图"))
                {
                    ts.Start();
                    // WithDetailing copies the source view's detail elements too. AddView later
                    // hides them unless their names contain the excluded words.
                    eId = sourceView.Duplicate(ViewDuplicateOption.WithDetailing);
                    Element element = Doc.GetElement(eId);
                    // Renaming throws if a view with this name already exists, for example on a
                    // second run. The using block then disposes the uncommitted transaction, and
                    // the duplicate is rolled back.
                    element.Name = "地下直立型标准喷头安装示意图";
                    element.get_Parameter(BuiltInParameter.VIEWER_CROP_REGION).Set(1);
                    element.get_Parameter(BuiltInParameter.VIEWER_CROP_REGION_VISIBLE).Set(1);
                    ts.Commit();
                }

                View newView = Doc.GetElement(eId) as View;
                // Reads the template id before it is cleared on the next step.
                viewPlanID = newView.GetParameter(BuiltInParameter.VIEW_TEMPLATE).AsElementId();//保存视图样板id，用于恢复
                using (Transaction ts = new Transaction(Doc, "修改视图样板"))
                {
                    ts.Start();
                    // Removing the template keeps the crop settings made later from being governed
                    // by it.
                    newView.GetParameter(BuiltInParameter.VIEW_TEMPLATE).Set(ElementId.InvalidElementId);
                    ts.Commit();
                }
                // Switching the active view happens outside any transaction and must precede the
                // CropBoxActive call, which goes through UIDoc.ActiveView.
                UIDoc.ActiveView = newView;
                using (Transaction ts = new Transaction(Doc, "移动"))
                {
                    ts.Start();
                    ElementId templateId = newView.ViewTemplateId;
                    // First throws if the view lacks these parameters. By then the two earlier
                    // transactions have committed, so a renamed, template-free view remains but
                    // null is returned.
                    Parameter viewParent = newView.GetParameters("视图-父").First();
                    Parameter viewSun = newView.GetParameters("视图-子").First();
                    Parameter subnote = newView.GetParameters("子节点").First();
                    viewParent.Set("03给排水设计");
                    viewSun.Set("02出图");
                    subnote.Set("给排水大样图");
                    UIDoc.ActiveView.CropBoxActive = true;
                    // The view is only returned when every step above succeeded.
                    view = newView;
                    ts.Commit();
                }
            }
            catch (Exception e)
            {
                errorMessage.AddLine(e.ExceptionMessage());
                userMessage.AddLine("视图创建失败");
            }
            ExportMessage();
            return view;
        }

        /// <summary>
        /// 获取线
        /// </summary>
        public List<Curve> ObtainLine(View view)
        {
            List<Curve> lines = new List<Curve>();
            try
            {
                List<ElementId> elementIds = new List<ElementId>();
                using (Transaction ts = new Transaction(Doc, "放置注释族"))
                {
                    ts.Start();
                    // Places a view-specific instance at a fixed point in the new view.
                    familyInstance = Doc.Create.NewFamilyInstance(new XYZ(500, 500, 0), familySymbol, view);
                    elementIds.Add(familyInstance.Id);
                    ts.Commit();
                }
                elementIds.ShowElements(UIDoc, "建筑建模平面");
                //获取族的边界
                BoundingBoxXYZ box = familyInstance.get_BoundingBox(view);
                XYZ min = box.Min;
                //设置方向向左下延10
                min = min.GetExtendPoint(new XYZ(0, -1, 0), 10);
                min = min.GetExtendPoint(new XYZ(-1, 0, -1), 10);

                XYZ max = box.Max.UniteZ(min.Z);
                //设置方向向右上延10
                max = max.GetExtendPoint(new XYZ(1, 0, 0), 10);
                max = max.GetExtendPoint(new XYZ(0, 1, 0), 10);

                // The upper-left corner is built from min.X and max.Y and then pushed a further 10
                // up and left. pt2, the lower-right corner, is pushed further right and down.
                XYZ pt1 = new XYZ(min.X, max.Y, min.Z);
                pt1 = pt1.GetExtendPoint(new XYZ(0, 1, 0), 10);
                pt1 = pt1.GetExtendPoint(new XYZ(-1, 0, 0), 10);

                XYZ pt2 = new XYZ(max.X, min.Y, min.Z);
                pt2 = pt2.GetExtendPoint(new XYZ(1, 0, 0), 10);
                pt2 = pt2.GetExtendPoint(new XYZ(0, -1, 0), 10);
                // The order min, pt1, max, pt2, back to min makes the curves end to end, which
                // CurveLoop.Create needs for a closed loop.
                Line line1 = Autodesk.Revit.DB.Line.CreateBound(min, pt1);
                Line line2 = Autodesk.Revit.DB.Line.CreateBound(pt1, max);
                Line line3 = Autodesk.Revit.DB.Line.CreateBound(max, pt2);
                Line line4 = Autodesk.Revit.DB.Line.CreateBound(pt2, min);
                lines = new List<Curve> { line1, line2, line3, line4 };
                CurveLoop cr = CurveLoop.Create(lines);
                ViewCropRegionShapeManager CropRegionShapeMgr = view.GetCropRegionShapeManager();

                // When the shape is rejected, the crop is left unchanged with no message, and the
                // four lines are still returned.
                bool isValid = CropRegionShapeMgr.IsCropRegionShapeValid(cr);

                if (isValid)
                {
                    using (Transaction ts = new Transaction(Doc, "剖切生成"))
                    {
                        ts.Start();
                        CropRegionShapeMgr.SetCropShape(cr);
                        // Hides the crop border once the custom shape is applied.
                        view.GetParameter(BuiltInParameter.VIEWER_CROP_REGION_VISIBLE).Set(0);
                        ts.Commit();
                    }

                }

            }
            catch (Exception e)
            {
                errorMessage.AddLine(e.ExceptionMessage());
                userMessage.AddLine("剖切失败");
            }
            ExportMessage();
            // Returns the four lines, or an empty list if an exception came before they were
            // built.
            return lines;
        }

        /// <summary>
        /// 引线标注放置
        /// </summary>
        public void LeadLabel()
        {
            try
            {
                // Each character of the longer label adds 200 mm of shelf. For example, "DN25"
                // against "H=3.0" gives 5 × 200 = 1000 mm.
                double lineLen = 200.MmToFoot();//判断最长的文字
                if (label1.Length > lable2.Length)
                {
                    lineLen = label1.Length * 200.MmToFoot();
                    if (lable2 == null || lable2.Equals(""))
                        lable2 = " ";
                }
                else if (!(label1 != null && (!label1.Equals("") || !lable2.Equals("")) && lable2 != null))
                {
                    lineLen = 800.MmToFoot();
                    label1 = " ";
                    lable2 = " ";
                }
                else
                {
                    // Here lable2 is the longer or equal non-empty label, so it sets the shelf
                    // length, and a blank label1 becomes a space.
                    lineLen = lable2.Length*200.MmToFoot();
                    if (label1 == null || label1.Equals(""))
                        label1 = " ";
                }
                // The user picks the leader start, then the elbow. Cancelling a pick throws and is
                // reported as a placement failure.
                XYZ basePoint = UIDoc.Selection.PickPoint();
                XYZ endPoint = UIDoc.Selection.PickPoint();
                // line1 only supplies the horizontal direction from the start toward the elbow. If
                // both picks share the same X it is too short to create, and the method fails.
                XYZ endPointLine1 = new XYZ(endPoint.X, basePoint.Y, basePoint.Z);
                Line line1 = Autodesk.Revit.DB.Line.CreateBound(basePoint, endPointLine1);

                // The shelf runs from the elbow in that horizontal direction by lineLen.
                XYZ endPointLine2 = endPoint.GetExtendPoint(line1.Direction, lineLen);
                Line line2 = Autodesk.Revit.DB.Line.CreateBound(basePoint, endPoint);
                Line line3 = Autodesk.Revit.DB.Line.CreateBound(endPoint, endPointLine2);

                XYZ lab1 = null;
                XYZ lab2 = null;
                // Anchors the text at the shelf's left end: its start when the shelf points to +X,
                // otherwise its far end. Label 1 sits 350 mm above and label 2 10 mm below.
                if (line3.Direction.IsEqual(new XYZ(1, 0, 0), 0.001))
                {
                    lab1 = line3.GetEndPoint(0).GetExtendPoint(new XYZ(0, 1, 0), 350.MmToFoot()); //文字的位置
                    lab2 = line3.GetEndPoint(0).GetExtendPoint(new XYZ(0, -1, 0), 10.MmToFoot());//文字的位置
                }
                else
                {
                    lab1 = line3.GetEndPoint(1).GetExtendPoint(new XYZ(0, 1, 0), 350.MmToFoot()); //文字的位置
                    lab2 = line3.GetEndPoint(1).GetExtendPoint(new XYZ(0, -1, 0), 10.MmToFoot());//文字的位置
                }

                // The group is assimilated at the end, so the lines, texts and group form a single
                // undo step.
                using (TransactionGroup tran = new TransactionGroup(Doc, "引线标注"))
                {
                    tran.Start();
                    List<ElementId> ids = new List<ElementId>();
                    using (Transaction ts = new Transaction(Doc, "引线"))
                    {
                        ts.Start();
                        var detailLine1 = Doc.Create.NewDetailCurve(Doc.ActiveView, line2).SetLineColor(Doc, "引线", new Color(0, 238, 0), -1) as DetailCurve;
                        var detailLine2 = Doc.Create.NewDetailCurve(Doc.ActiveView, line3).SetLineColor(Doc, "引线", new Color(0, 238, 0), -1) as DetailCurve;
                        ids.Add(detailLine1.Id);
                        ids.Add(detailLine2.Id);
                        ts.Commit();
                    }

                    TextNoteType txt = Doc.DFTextNode(out StringBuilder s1, 2, RevitCommon.Entity.RevitEnum.FontType.Arial);
                    using (Transaction ts = new Transaction(Doc, "创建文字"))
                    {
                        ts.Start();
                        TextNote note1 = TextNote.Create(Doc, Doc.ActiveView.Id, lab1, label1, txt.Id);
                        // Both notes use the type txt, so these settings edit one shared type. The
                        // text size set for note2 is the value that remains.
                        note1.Symbol.GetParameter("显示边框").Set(0);
                        note1.Symbol.GetParameter("背景").Set(1);
                        note1.Symbol.GetParameter("颜色").Set(65280);
                        note1.Symbol.GetParameter("文字大小").Set(1);
                        TextNote note2 = TextNote.Create(Doc, Doc.ActiveView.Id, lab2, lable2, txt.Id);
                        note2.Symbol.GetParameter("显示边框").Set(0);
                        note2.Symbol.GetParameter("背景").Set(1);
                        note2.Symbol.GetParameter("颜色").Set(65280);
                        note2.Symbol.GetParameter("文字大小").Set(1.MmToFoot());
                        ids.Add(note1.Id);
                        ids.Add(note2.Id);
                        ts.Commit();
                    }
                    using (Transaction ts = new Transaction(Doc, "成组"))
                    {
                        ts.Start();
                        Group g = Doc.Create.NewGroup(ids);
                        // Appending the group's id gives each leader group a distinct type name.
                        g.GroupType.Name = "引线标注-" + g.Id;
                        ts.Commit();
                    }
                    tran.Assimilate();
                }
            }
            catch (Exception error)
            {
                errorMessage.AddLine(error.ExceptionMessage());
                userMessage.AddLine("引线标注放置失败");
            }
            ExportMessage();
        }
        /// <summary>
        /// 导出所有提示信息
        /// </summary>
        public void ExportMessage()
        {
            // Errors go to the log file and user text goes to a dialog, and both are optional.
            if (errorMessage.Length > 0)
            {
                errorLog.Error(errorMessage.ToString());
            }
            if (userMessage.Length > 0)
            {
                JtTaskDialog.Show(TaskDialog, userMessage.ToString());
            }
            // Clearing both buffers keeps the next stage from repeating these messages.
            errorMessage.Clear();
            userMessage.Clear();
        }
    }
}
