/*
 * Builds a solar water-supply schematic drawing view and opens a modeless form for it. The command
 * loads the schematic annotation family, duplicates an architectural plan into a new view, places
 * one family instance there, crops the view around it and hides every other qualifying element.
 * LabelText and LeadLabel place a view title under the instance and a grouped two-line leader
 * label. They share familySymbol, familyInstance and the two message builders, so the instance
 * must be placed before the hiding step or the title step. Each step catches its own exceptions,
 * queues messages, and ExportMessage reports and clears them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.Command;
using System.IO;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.RevitCommon.ParentWindowHandle;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.ResidentialWaterMonomer.AidedMark.WaterHeater.Form;
using ObnoRex.RevitApplication.Visitor;
using ObnoRex.ResidentialWaterMonomer.AidedMark.DrawingName.Form;
using ObnoRex.ResidentialWaterMonomer.AidedMark.SolarSupply.Form;
using Autodesk.Revit.UI;
using Autodesk.Revit.Creation;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.ResidentialWaterMonomer.AidedMark.DrawingName.Algorithm;
using ObnoRex.ResidentialWaterMonomer.ApplicationCommon;
using ObnoRex.ResidentialWaterMonomer.DynamicLabel;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.ResidentialWaterMonomer.DynamicLabel.Algorithm;
using ObnoRex.ResidentialWaterMonomer.AidedMark.SolarWaterHeater.Form;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.SolarSupply.Cmd
{
    /// <summary>
    /// Manual mode means the Revit API does not open a transaction for the command, so every model
    /// change below opens and commits its own Transaction or TransactionGroup.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    public class SolarDrainageCmd : YjBaseCommand
    {
        /// <summary>
        /// Type loaded in DoWork. ObtainLine uses it to place the schematic, and it stays null if
        /// loading failed.
        /// </summary>
        FamilySymbol familySymbol = null;
        /// <summary>
        /// Holds the view template id that the duplicated view had before CopyViewSetValue cleared
        /// it.
        /// </summary>
        ElementId viewPlanID = null;
        /// <summary>
        /// Schematic instance placed by ObtainLine. AddView and LabelText both depend on it being
        /// set first.
        /// </summary>
        FamilyInstance familyInstance = null;
        DebugLog errorLog = new DebugLog("太阳能给水原理", SoftWareType.Revit);
        /// <summary>
        /// errorMessage collects technical text for the log and userMessage collects short text for
        /// a dialog. ExportMessage empties both after each step.
        /// </summary>
        StringBuilder errorMessage = new StringBuilder();
        StringBuilder userMessage = new StringBuilder();
        /// <summary>
        /// LeadLabel reads these as the upper and lower text of the leader label.
        /// </summary>
        public string label1 = "";
        public string lable2 = "";
        /// <summary>
        /// Title text written by LabelText. Its character count also sets the title line length.
        /// </summary>
        string viewName = "太阳能给水原理图";
        string viewScale = "";
        ExternalEventUtil eventLayoutFurniture;
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            //初始化外部事件
            eventLayoutFurniture = new ExternalEventUtil();
            eventLayoutFurniture.RegisterEvent();
            #region 创建或修改草图
            // The family is loaded before the duplicate-view check, so it is loaded even when the
            // command returns early. The first symbol id of the family becomes the type used for
            // placement.
            try
            {
                string targetPath = "";
                targetPath = BPath.ProgramPath + @"\FamilyLib\2018\SolarDrainage\DF-阳台壁挂式太阳能热水给水原理图.rfa";
                StringBuilder famileMess;
                Family family = JtFamily.Load(Doc, "DF-阳台壁挂式太阳能热水给水原理图", targetPath, out famileMess);
                familySymbol = Doc.GetElement(family.GetFamilySymbolIds().FirstOrDefault()) as FamilySymbol;
            }
            catch (Exception ex)
            {
                errorMessage.AddLine(JtException.ExceptionMessage(ex));
                userMessage.AddLine("载入失败");
            }
            ExportMessage();
            #endregion          
            // Finds an existing plan view with the fixed schematic name. Finding one ends the
            // command as Succeeded after a notice, so the view is never created twice.
            ViewPlan viewDrawingSheet = JtFilter.GetElementsByClassAndCategory<ViewPlan>(Doc, BuiltInCategory.OST_Views).Where(x => x.Name.Equals("太阳能给水原理图")).FirstOrDefault();

            if (viewDrawingSheet != null)
            {
                JtTaskDialog.Show(TaskDialog, "当前模型已有“太阳能给水原理图”");
                return Result.Succeeded;
            }
            // AddView runs to completion before the form opens, so the new view is active and
            // already set up when the user sees the form.
            AddView();
            SolarSupplyForm waterHeaterView = new SolarSupplyForm(this, eventLayoutFurniture);
            // The form is owned by the Revit window, placed at a fixed screen offset and shown
            // modelessly with Show. DoWork then returns while the form stays open.
            ParentWPFOwner.SetWinOwner(waterHeaterView);
            waterHeaterView.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            waterHeaterView.Left = 20;
            waterHeaterView.Top = 180;
            waterHeaterView.Show();
            return Result.Succeeded;
        }
        /// <summary>
        /// 添加视图
        /// </summary>
        public void AddView()
        {
            // If CopyViewSetValue fails it returns null after reporting, and the view setup stops
            // here.
            View tagViewPlan = CopyViewSetValue();
            // CopyViewSetValue returns null only when the failure happened before the duplicate
            // was created, for example when no source plan matches. Its messages have already been
            // reported.
            if (tagViewPlan == null)
            {
                return;
            }
            // Stores the displayed scale text of the new view, which is "1:1" after
            // CopyViewSetValue sets the scale to 1.
            viewScale = JtElement.GetParameter(tagViewPlan, "视图比例").AsValueString();
            List<Curve> curves = ObtainLine(tagViewPlan);
            // ObtainLine leaves familyInstance null when placement fails, and hiding is then
            // skipped entirely.
            if (familyInstance == null)
            {
                return;
            }
            // Collects the model and annotation instances in the new view that have a category.
            // Names containing "详图" or "剖面" are left out, so those elements keep their visibility.
            List<Element> allContainer = new FilteredElementCollector(Doc, tagViewPlan.Id).WhereElementIsNotElementType().Where(x => x.Category != null && !x.Name.Contains("详图") && !x.Name.Contains("剖面")).ToList();
            List<ElementId> hideEle = new List<ElementId>();
            foreach (Element element in allContainer)
            {
                // This compares integer ids, so the schematic instance placed by ObtainLine is the
                // one element left visible. ObtainLine must run before this loop so that
                // familyInstance is set.
                if (!element.Id.IntegerValue.Equals(familyInstance.Id.IntegerValue))
                {
                    hideEle.Add(element.Id);
                }
            }
            // Any exception from HideElements is discarded and the transaction still commits, so a
            // failed hide leaves the view as it was with no message.
            using (Transaction transaction = new Transaction(Doc, "显示与隐藏"))
            {
                transaction.Start();
                try
                {
                    tagViewPlan.HideElements(hideEle);
                }
                catch (Exception ex)
                {
                }
                transaction.Commit();
            }
        }
        /// <summary>
        /// 复制视图并内部参数调整
        /// </summary>
        /// <returns></returns>
        public View CopyViewSetValue()
        {
            View tagViewPlan = null;
            try
            {
                #region 复制视图         
                // First throws when no plan view name contains both "建筑建模" and "平面". The catch
                // below then reports "视图创建失败" and the method returns null.
                View sourceView = JtFilter.GetElementsByClassAndCategory<ViewPlan>(Doc, BuiltInCategory.OST_Views).Where(x => x.Name.Contains("建筑建模") && x.Name.Contains("平面")).First();
                View duplicteView = sourceView;
                ElementId tagViewPlanID = null;
                using (Transaction transaction = new Transaction(Doc, "复制视图"))
                {
                    transaction.Start();
                    // WithDetailing copies the view together with its view-specific annotation.
                    // The new view is renamed, set to scale 1 (1:1) and gets a visible crop region
                    // in the same transaction.
                    tagViewPlanID = duplicteView.Duplicate(ViewDuplicateOption.WithDetailing);
                    Element elem = Doc.GetElement(tagViewPlanID);
                    elem.get_Parameter(BuiltInParameter.VIEW_NAME).Set("太阳能给水原理图");
                    elem.get_Parameter(BuiltInParameter.VIEW_SCALE).Set(1);
                    elem.get_Parameter(BuiltInParameter.VIEWER_CROP_REGION_VISIBLE).Set(1);
                    transaction.Commit();
                }
                #endregion
                tagViewPlan = Doc.GetElement(tagViewPlanID) as View;
                // The template id is read before it is cleared, so viewPlanID keeps the original
                // value.
                viewPlanID = JtElement.GetParameter(tagViewPlan, BuiltInParameter.VIEW_TEMPLATE).AsElementId();
                #region 修改视图样板
                using (Transaction transaction = new Transaction(Doc, "修改视图样板"))
                {
                    transaction.Start();
                    // Setting InvalidElementId detaches the view template, which can otherwise
                    // control view properties such as the crop settings changed later.
                    JtElement.GetParameter(tagViewPlan, BuiltInParameter.VIEW_TEMPLATE).Set(ElementId.InvalidElementId);
                    transaction.Commit();
                }
                #endregion
                // Revit does not allow the active view to change while a transaction is open, so
                // this assignment sits between two transactions.
                UIDoc.ActiveView = tagViewPlan;
                #region 移动
                using (Transaction transaction = new Transaction(Doc, "移动"))
                {
                    transaction.Start();
                  
                    //获取视图样板集合名称
                    ElementId viewTemplateCollection = tagViewPlan.ViewTemplateId;
                    // First throws if the view lacks any of these three shared parameters. The
                    // exception is caught below, and the view is still returned with only its
                    // earlier settings applied.
                    Parameter VIEW_DEPARTMENT = tagViewPlan.GetParameters("视图-父").First();
                    Parameter Parameter_VIEW_DEPARTMENT = tagViewPlan.GetParameters("视图-子").First();
                    Parameter PARAM_ASSOCIATED_TAG_NAME = tagViewPlan.GetParameters("子节点").First();
                    //修改部门参数
                    VIEW_DEPARTMENT.Set("03给排水设计");
                    //修改生产阶段参数
                    Parameter_VIEW_DEPARTMENT.Set("02出图");
                    //修改子节点参数
                    PARAM_ASSOCIATED_TAG_NAME.Set("给排水大样图");
                    // UIDoc.ActiveView is tagViewPlan at this point, so this turns on cropping for
                    // the new view.
                    UIDoc.ActiveView.CropBoxActive = true;
                    sourceView = tagViewPlan;
                    transaction.Commit();
                }
                #endregion
            }
            catch (Exception ex)
            {
                errorMessage.AddLine(JtException.ExceptionMessage(ex));
                userMessage.AddLine("视图创建失败");
            }
            ExportMessage();
            return tagViewPlan;
        }
        /// <summary>
        /// 依据插入的族获取剖切线
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        public List<Curve> ObtainLine(View view)
        {
            List<Curve> curve = new List<Curve>();
            try
            {
                // Places the annotation family at (500, 500, 0) in internal feet as a
                // view-specific instance. A null familySymbol makes this throw, which leaves
                // familyInstance unset.
                using (Transaction transaction = new Transaction(Doc, "放置注释族"))
                {
                    transaction.Start();
                    familyInstance = Doc.Create.NewFamilyInstance(new XYZ(500, 500, 0), familySymbol, view);
                    transaction.Commit();
                }
                JtSelection.SelectionElements(familyInstance, UIDoc, true);
                //构件的XYZ范围
                BoundingBoxXYZ box1 = familyInstance.get_BoundingBox(view);
                //最低点
                XYZ minPoint = box1.Min;
                // Each corner is pushed outward by 10 along its own directions, so the loop
                // encloses the instance with a margin on every side. Because point3 and point4
                // receive extra offsets of their own, the loop is a quadrilateral rather than a
                // strict rectangle.
                minPoint = JtXYZ.GetExtendPoint(minPoint, new XYZ(0, -1, 0), 10);
                minPoint = JtXYZ.GetExtendPoint(minPoint, new XYZ(-1, 0, -1), 10);
                //最高点
                XYZ maxPoint = JtXYZ.UniteZ(box1.Max, minPoint.Z);
                maxPoint = JtXYZ.GetExtendPoint(maxPoint, new XYZ(1, 0, 0), 10);
                maxPoint = JtXYZ.GetExtendPoint(maxPoint, new XYZ(0, 1, 0), 10);
                //左上点
                XYZ point3 = new XYZ(minPoint.X, maxPoint.Y, minPoint.Z);
                point3 = JtXYZ.GetExtendPoint(point3, new XYZ(0, 1, 0), 10);
                point3 = JtXYZ.GetExtendPoint(point3, new XYZ(-1, 0, 0), 10);
                //右下点
                XYZ point4 = new XYZ(maxPoint.X, minPoint.Y, minPoint.Z);
                point4 = JtXYZ.GetExtendPoint(point4, new XYZ(1, 0, 0), 10);
                point4 = JtXYZ.GetExtendPoint(point4, new XYZ(0, -1, 0), 10);
                //构造线
                Line line1 = Line.CreateBound(minPoint, point3);
                Line line2 = Line.CreateBound(point3, maxPoint);
                Line line3 = Line.CreateBound(maxPoint, point4);
                Line line4 = Line.CreateBound(point4, minPoint);
                curve = new List<Curve>() { line1, line2, line3, line4 };
                CurveLoop curveLoop = CurveLoop.Create(curve);
                ViewCropRegionShapeManager cropRegionShapeManager = view.GetCropRegionShapeManager();
                bool valid = cropRegionShapeManager.IsCropRegionShapeValid(curveLoop);
                // If Revit rejects the shape, the crop region stays as duplicated and no message
                // is produced.
                if (valid)
                {
                    using (Transaction transaction = new Transaction(Doc, "剖切生成"))
                    {
                        transaction.Start();
                        cropRegionShapeManager.SetCropShape(curveLoop);
                        // Turning off crop-region visibility after applying the shape hides the
                        // crop boundary in the finished drawing.
                        JtElement.GetParameter(view, BuiltInParameter.VIEWER_CROP_REGION_VISIBLE).Set(0);
                        transaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                errorMessage.AddLine(JtException.ExceptionMessage(ex));
                userMessage.AddLine("剖切失败");
            }
            ExportMessage();
            // Returns the four edges, or an empty list if an exception happened before they were
            // built.
            return curve;
        }
        /// <summary>
        /// 添加文本
        /// </summary>
        public void LabelText()
        {
            XYZ textSitePoint = (familyInstance.Location as LocationPoint).Point;
            // The title anchor sits 6000 mm below the schematic's insertion point, converted to
            // feet.
            textSitePoint = JtXYZ.GetExtendPoint(textSitePoint, new XYZ(0, -1, 0), JtUnitConversion.MmToFoot(6000));
            Family labelFamily = null;
            // The tag family is looked up by name first and loaded from disk only when no family
            // of that name is present. The lookup and the load sit outside the try block below.
            List<Family> inspectionFamilyList = new FilteredElementCollector(Doc).OfClass(typeof(Family)).OfCategory(BuiltInCategory.OST_Tags).Cast<Family>().Where(x => x.Name.Equals(@"图名标注")).ToList();
            if (inspectionFamilyList.Count > 0)
            {
                labelFamily = inspectionFamilyList.First();
            }
            else
            {
                string familyPath = null;
                familyPath = BPath.ProgramPath + @"\FamilyLib\2018\WaterHeater\DF-图名标注.rfa";
                StringBuilder familyMess;
                labelFamily = JtFamily.Load(Doc, "DF-图名标注", familyPath, out familyMess);
            }
            try
            {
                // The group merges activation, placement and parameter edits into a single undo
                // entry through Assimilate at the end.
                using (TransactionGroup transaction = new TransactionGroup(Doc, "图名标注"))
                {
                    transaction.Start();
                    ElementId inspectionFamilySymbol = (labelFamily.GetFamilySymbolIds().First());
                    FamilySymbol familySymbol = Doc.GetElement(inspectionFamilySymbol) as FamilySymbol;
                    // A symbol must be active before an instance of it can be created.
                    if (!familySymbol.IsActive)
                    {
                        using (Transaction activate = new Transaction(Doc, "激活族")) { activate.Start(); familySymbol.Activate(); activate.Commit(); }
                    }
                    //根据长度计算线型长度
                    double littleLength = viewName.Length * 5;
                    FamilyInstance labelFamilyInstance = null;
                    using (Transaction subTransaction = new Transaction(Doc, "布置"))
                    {
                        subTransaction.Start();
                        labelFamilyInstance = Doc.Create.NewFamilyInstance(textSitePoint, familySymbol, Doc.ActiveView);
                        subTransaction.Commit();
                    }
                    using (Transaction subTransaction = new Transaction(Doc, "修改"))
                    {
                        subTransaction.Start();
                        labelFamilyInstance.GetParameters("图名").First().Set(viewName);
                        labelFamilyInstance.GetParameters("标注类型").First().Set(0);
                        JtElement.GetParameter(labelFamilyInstance, "线长").Set(JtUnitConversion.MmToFoot(littleLength));
                        //改线颜色
                        JtElement.SetColor(labelFamilyInstance.Id, new Autodesk.Revit.DB.Color(0, 238, 0), Doc.ActiveView);
                        subTransaction.Commit();
                    }
                    //查找更新后的族实例位置
                    JtSelection.SelectionElements(labelFamilyInstance, UIDoc);
                    // The bounding box is read after the parameter transaction has committed, so
                    // it reflects the updated title length.
                    BoundingBoxXYZ box1 = labelFamilyInstance.get_BoundingBox(Doc.ActiveView);
                    XYZ maxPoint = box1.Max;
                    XYZ minPoint = box1.Min;
                    double z = minPoint.Z;
                    XYZ minPoint1 = new XYZ(minPoint.X, minPoint.Y, z);
                    XYZ maxPoint2 = new XYZ(maxPoint.X, minPoint.Y, z);
                    //获取族中心点位置
                    Line line = Line.CreateBound(minPoint1, maxPoint2);
                    XYZ startPoint = line.GetEndPoint(0);
                    XYZ endPoint = line.GetEndPoint(1);
                    XYZ textPoint = null;
                    XYZ dPoint = null;
                    dPoint = line.Direction;
                    // The point lies 220 mm along the bottom edge of the box, measured from its
                    // minimum-X end.
                    textPoint = JtXYZ.GetExtendPoint(startPoint, dPoint, JtUnitConversion.MmToFoot(220));
                    transaction.Assimilate();
                }
            }
            catch (Exception ex)
            {
                errorMessage.AddLine(JtException.ExceptionMessage(ex));
                userMessage.AddLine("图名标注放置失败");
            }
            ExportMessage();
        }
        /// <summary>
        /// 添加引线标注
        /// </summary>
        public void LeadLabel()
        {
            try
            {
                // Example: label1 "DN20" with an empty lable2 gives 4 × 200 mm = 800 mm of
                // shoulder. Labels of equal non-zero length use lable2's length.
                double textLehgth = JtUnitConversion.MmToFoot(200);
                if (label1.Length > lable2.Length)
                {
                    textLehgth = label1.Length * JtUnitConversion.MmToFoot(200);
                }
                else if (label1 == null || (label1.Equals("") && lable2.Equals("")) || lable2 == null)
                {
                    textLehgth = JtUnitConversion.MmToFoot(200) * 4;
                    label1 = " ";
                    lable2 = " ";
                }
                else
                {
                    textLehgth = lable2.Length * JtUnitConversion.MmToFoot(200);
                }
                //点取点
                XYZ firstPiont = UIDoc.Selection.PickPoint();
                XYZ secondPoint = UIDoc.Selection.PickPoint();
                // thirdPoint shares the first point's Y, so the line's direction is +X or −X
                // toward the second point's side. CreateBound throws if both picks share the same
                // X.
                XYZ thirdPoint = new XYZ(secondPoint.X, firstPiont.Y, firstPiont.Z);
                Line line = Line.CreateBound(firstPiont, thirdPoint);
                // The horizontal shoulder runs from the second pick outward by the text length,
                // continuing away from the first pick.
                XYZ forthPolnt = JtXYZ.GetExtendPoint(secondPoint, line.Direction, textLehgth);
                Line lineOne = Line.CreateBound(firstPiont, secondPoint);
                Line lineTwo = Line.CreateBound(secondPoint, forthPolnt);
                //构造线的起始点
                XYZ textStartPoint = null;
                XYZ textTwoPoint = null;
                //依据线方向定义text起始点
                if (JtXYZ.IsEqual(lineTwo.Direction, new XYZ(1, 0, 0), 0.001))
                {
                    textStartPoint = JtXYZ.GetExtendPoint(lineTwo.GetEndPoint(0), new XYZ(0, 1, 0), JtUnitConversion.MmToFoot(350));
                    textTwoPoint = JtXYZ.GetExtendPoint(lineTwo.GetEndPoint(0), new XYZ(0, -1, 0), JtUnitConversion.MmToFoot(10));
                }
                else
                {
                    textStartPoint = JtXYZ.GetExtendPoint(lineTwo.GetEndPoint(1), new XYZ(0, 1, 0), JtUnitConversion.MmToFoot(350));
                    textTwoPoint = JtXYZ.GetExtendPoint(lineTwo.GetEndPoint(1), new XYZ(0, -1, 0), JtUnitConversion.MmToFoot(10));
                }
                using (TransactionGroup transaction = new TransactionGroup(Doc, "引线标注"))
                {
                    transaction.Start();
                    List<ElementId> ids = new List<ElementId>();
                    using (Transaction subTransaction = new Transaction(Doc, "引线"))
                    {
                        subTransaction.Start();
                        // Both leader segments become detail curves in the active view, styled
                        // with the "引线" line style in green, and their ids are collected for
                        // grouping.
                        DetailCurve detailCurveOne = JtDetailCurve.SetLineColor(Doc.Create.NewDetailCurve(Doc.ActiveView, lineOne), Doc, "引线", new Autodesk.Revit.DB.Color(0, 238, 0)) as DetailCurve;
                        DetailCurve detailCurveTwo = JtDetailCurve.SetLineColor(Doc.Create.NewDetailCurve(Doc.ActiveView, lineTwo), Doc, "引线", new Autodesk.Revit.DB.Color(0, 238, 0)) as DetailCurve;
                        ids.Add(detailCurveOne.Id);
                        ids.Add(detailCurveTwo.Id);
                        subTransaction.Commit();
                    }
                    //创建文字类型
                    StringBuilder message = new StringBuilder();
                    // One text type serves both notes, so textOne.Symbol and textTwo.Symbol are
                    // the same element. Each Set below changes the shared type, and the later size
                    // value replaces the earlier one.
                    TextNoteType textType = JtText.DFTextNode(Doc, out message, 2, FontType.HEIGI);
                    using (Transaction subTransaction = new Transaction(Doc, "创建文字"))
                    {
                        subTransaction.Start();
                        //创建文字1
                        TextNote textOne = TextNote.Create(Doc, Doc.ActiveView.Id, textStartPoint, label1, textType.Id);
                        JtElement.GetParameter(textOne.Symbol, "显示边框").Set(0);
                        JtElement.GetParameter(textOne.Symbol, "背景").Set(1);
                        // 65280 is 255 × 256, which in Revit's integer colour encoding (red +
                        // green×256 + blue×65536) is pure green.
                        JtElement.GetParameter(textOne.Symbol, "颜色").Set(65280);
                        JtElement.GetParameter(textOne.Symbol, "文字大小").Set(1);
                        //创建文字2
                        TextNote textTwo = TextNote.Create(Doc, Doc.ActiveView.Id, textTwoPoint, lable2, textType.Id);
                        JtElement.GetParameter(textTwo.Symbol, "显示边框").Set(0);
                        JtElement.GetParameter(textTwo.Symbol, "背景").Set(1);
                        JtElement.GetParameter(textTwo.Symbol, "颜色").Set(65280);
                        JtElement.GetParameter(textTwo.Symbol, "文字大小").Set(JtUnitConversion.MmToFoot(1));
                        ids.Add(textOne.Id);
                        ids.Add(textTwo.Id);
                        subTransaction.Commit();
                    }
                    using (Transaction subTransaction = new Transaction(Doc, "成组"))
                    {
                        subTransaction.Start();
                        // Groups the two curves and two notes together. Appending the group's own
                        // id to the type name keeps each new group type name unique.
                        Autodesk.Revit.DB.Group typeGroup = Doc.Create.NewGroup(ids);
                        typeGroup.GroupType.Name = "引线标注-" + typeGroup.Id.ToString();
                        subTransaction.Commit();
                    }
                    // Assimilate merges the three transactions into one undo step.
                    transaction.Assimilate();
                }
            }
            catch (Exception ex)
            {
                errorMessage.AddLine(JtException.ExceptionMessage(ex));
                userMessage.AddLine("引线标注放置失败");
            }
            ExportMessage();
        }
        /// <summary>
        /// 导出问题族信息至用户
        /// </summary>
        public void ExportMessage()
        {
            // Errors go to the log and user text goes to a dialog. Both are then cleared, so each
            // call reports only what was queued since the previous call, and nothing is shown when
            // both are empty.
            if (errorMessage.Length > 0)
            {
                errorLog.Error(errorMessage.ToString());
            }
            if (userMessage.Length > 0)
            {
                JtTaskDialog.Show(TaskDialog, userMessage.ToString());
            }
            errorMessage.Clear();
            userMessage.Clear();
        }
    }
}
