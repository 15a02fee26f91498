/*
 * Builds a detail view for a sprinkler-system drawing and lets the user add leader labels to it in
 * Revit. DoWork loads the annotation family, then AddView duplicates a plan view with
 * CopyViewSetValue, places and crops around one family instance with ObtainLine, and hides
 * everything else. It then opens a modeless form that gets this command and an external event. The
 * fields carry state between these steps, most of all familySymbol and familyInstance. Each stage
 * writes its failures into two shared buffers and flushes them with ExportMessage before the next
 * stage runs.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using ObnoRex.ResidentialWaterMonomer.AidedMark.SprinklerSystem.Form;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.RevitCommon.ParentWindowHandle;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.RevitCommon.Entity.RevitEnum;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.SprinklerSystem.Cmd
{
    /// <summary>
    /// Manual mode is required because every change here is made inside the command's own
    /// explicitly started transactions.
    /// </summary>
    [Transaction(TransactionMode.Manual)]

    public class SprinkSystemCmd : YjBaseCommand
    {
        #region 绑定

        /// <summary>
        /// Set by DoWork from the first symbol of the loaded family; ObtainLine uses it to place
        /// the instance, so it stays null if loading fails.
        /// </summary>
        Autodesk.Revit.DB.FamilySymbol familySymbol = null;
        /// <summary>
        /// Holds the duplicated view's template id, read just before the template is cleared from
        /// that view.
        /// </summary>
        Autodesk.Revit.DB.ElementId viewPlanID = null;
        /// <summary>
        /// The annotation instance placed by ObtainLine; AddView keeps it visible while hiding
        /// everything else in the view.
        /// </summary>
        Autodesk.Revit.DB.FamilyInstance familyInstance = null;
        // 日志记录工具类
        DebugLog errorLog = new DebugLog("喷淋系统末端试水装置详图", SoftWareType.Residential_MonomerBlueBook);
        /// <summary>
        /// Technical details for the log and short messages for the user, gathered by each stage
        /// and cleared by ExportMessage.
        /// </summary>
        StringBuilder errorMessage = new StringBuilder();
        StringBuilder userMessage = new StringBuilder();

        /// <summary>
        /// 注释1
        /// </summary>
        public string label1 = "";
        /// <summary>
        /// 注释2
        /// </summary>
        public string lable2 = "";
        /// <summary>
        /// Not read by the shown methods; CopyViewSetValue sets the view name from its own literal.
        /// </summary>
        string viewName = "喷淋系统末端试水装置详图";
        /// <summary>
        /// Filled by AddView from the new view's "视图比例" parameter as display text, and only when
        /// the view was created.
        /// </summary>
        string viewScale = "";
        ExternalEventUtil eventLayoutFurniture;
        #endregion
        /// <summary>
        /// 绑定窗体主要方法
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="revitElements"></param>
        /// <returns></returns>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet revitElements)
        {
            // The external event is registered before the form is built so the form gets a usable
            // event to raise.
            eventLayoutFurniture = new
          ExternalEventUtil();
            eventLayoutFurniture.RegisterEvent();
            #region 调用族
            // Any failure here is reported, but DoWork goes on; familySymbol then stays null and
            // instance placement fails later.
            try
            {
                string familyPath = "";
                familyPath = BPath.ProgramPath + @"\FamilyLib\2018\SprinklerFamily\喷淋系统末端试水装置详图.rfa";

                var tempFamily = JtFamily.Load(Doc, "喷淋系统末端试水装置详图", familyPath, out StringBuilder log);//载入族
                // Takes only the first symbol id; if the family has none, GetElement gets null and
                // familySymbol stays null.
                familySymbol = Doc.GetElement(tempFamily.GetFamilySymbolIds().FirstOrDefault()) as FamilySymbol;
            }
            catch (Exception e)
            {
                errorMessage.AddLine(e.ExceptionMessage());
                userMessage.AddLine("载入失败");
            }
            // Flushes the load errors right away so they are not mixed with the view-creation
            // messages.
            ExportMessage();
            #endregion
            // 新建视图 并赋值
            this.AddView();
            //界面弹出
            LeadLabelForm frm = new LeadLabelForm(this, eventLayoutFurniture);
            // The form is shown modeless, so DoWork returns Succeeded at once, even when earlier
            // stages failed.
            ParentWPFOwner.SetWinOwner(frm);
            frm.WindowStartupLocation = WindowStartupLocation.Manual;
            frm.Show();
            return Result.Succeeded;
        }
        /// <summary>
        /// 添加视图
        /// </summary>
        public void AddView()
        {
            //视图比例
            Autodesk.Revit.DB.View view = CopyViewSetValue();
            // A null view means CopyViewSetValue failed and has already reported it, so no crop or
            // hiding is tried.
            if (view == null)
            {
                return;
            }
            viewScale = view.GetParameter("视图比例").AsValueString();
            //剖切
            List<Autodesk.Revit.DB.Curve> curves = ObtainLine(view);
            //要隐藏的对象
            List<Element> elements = new FilteredElementCollector(Doc, view.Id).WhereElementIsNotElementType().Where(x => x.Category != null && !x.Name.Contains("详图")
                    && !x.Name.Contains("剖面")).ToList();

            List<ElementId> hideIds = new List<ElementId>();
            foreach (Element eles in elements)
            {
                // Ids are compared by IntegerValue; when no instance was placed, every collected
                // element is hidden.
                if (familyInstance == null || !eles.Id.IntegerValue.Equals(familyInstance.Id.IntegerValue))
                {
                    hideIds.Add(eles.Id);
                }
            }
            //隐藏              
            using (Transaction transAppendMark3 = new Transaction(Doc, "显示与隐藏"))
            {
                // Any exception from HideElements is swallowed and the transaction still commits,
                // so the earlier changes stay.
                transAppendMark3.Start();
                try
                {
                    view.HideElements(hideIds);
                }
                catch (Exception)
                {
                }
                transAppendMark3.Commit();
            }
        }
        /// <summary>
        /// 复制视图赋值
        /// </summary>
        /// <returns></returns>
        public View CopyViewSetValue()
        {
            // Stays null unless every step below succeeds, because it is assigned only at the end
            // of the last transaction.
            View view = null;
            try
            {
                // First() throws when no plan view name contains both substrings; the catch then
                // reports it and null is returned.
                View baseView = JtFilter.GetElementsByClassAndCategory<ViewPlan>(Doc, BuiltInCategory.OST_Views, null).Where(x => x.Name.Contains("建筑建模") && x.Name.Contains("平面")).First();
                View baseViewTemp = baseView;

                ElementId id = null;
                using (Transaction viewDradt = new Transaction(Doc, "复制视图"))
                {
                    viewDradt.Start();
                    // The duplicate is committed on its own, so it stays in the document even if a
                    // later step throws.
                    id = baseViewTemp.Duplicate(Autodesk.Revit.DB.ViewDuplicateOption.WithDetailing);
                    Autodesk.Revit.DB.Element element = Doc.GetElement(id);                    
                    element.Name = "喷淋系统末端试水装置详图";
                    element.get_Parameter(BuiltInParameter.VIEW_DETAIL_LEVEL).Set(1);
                    element.get_Parameter(BuiltInParameter.VIEW_PARTS_VISIBILITY).Set(1);
                    viewDradt.Commit();
                }
                View newView = Doc.GetElement(id) as View;
                // The current template id is kept before the template is set to invalid in the
                // next transaction.
                viewPlanID = newView.GetParameter(BuiltInParameter.VIEW_TEMPLATE).AsElementId();
                using (Transaction trans3 = new Transaction(Doc, "修改视图样板"))
                {
                    trans3.Start();
                    newView.GetParameter(BuiltInParameter.VIEW_TEMPLATE).Set(ElementId.InvalidElementId);
                    trans3.Commit();
                }
                // The duplicate becomes the active view, so the crop-box switch below and later
                // Doc.ActiveView calls in LeadLabel act on it.
                UIDoc.ActiveView = newView;
                using (Transaction trans2 = new Transaction(Doc, "移动"))
                {
                    trans2.Start();
                    var elementId = newView.ViewTemplateId;
                    // Each First() throws if the project has no parameter of that name; the catch
                    // then returns null.
                    var parameterFather = newView.GetParameters("视图-父").First();
                    var parameterChild = newView.GetParameters("视图-子").First();
                    var parameterNode = newView.GetParameters("子节点").First();
                    parameterFather.Set("03给排水设计");
                    parameterChild.Set("02出图");
                    parameterNode.Set("给排水大样图");           
                    UIDoc.ActiveView.CropBoxActive = true;
                    view = newView;
                    trans2.Commit();
                }
            }
            catch (Exception e)
            {
                errorMessage.AddLine(e.ExceptionMessage());
                userMessage.AddLine("视图创建失败");
            }
            // Reports view errors on their own before AddView goes on to cropping.
            ExportMessage();
            return view;
        }
        /// <summary>
        /// 剖切
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        public List<Autodesk.Revit.DB.Curve> ObtainLine(View view)
        {
            // Returned empty if anything below throws before the four edges are built.
            List<Autodesk.Revit.DB.Curve> curves = new List<Autodesk.Revit.DB.Curve>();
            try
            {
                List<ElementId> elementIds = new List<ElementId>();
                //创建注释族
                using (Transaction transAppendMark = new Transaction(Doc, "放置注释族"))
                {
                    transAppendMark.Start();
                    // Placed at a fixed model point in the new view; a null familySymbol makes
                    // this call fail and the catch reports it.
                    familyInstance = Doc.Create.NewFamilyInstance(new XYZ(500, 500, 0), this.familySymbol, view);
                    elementIds.Add(familyInstance.Id);
                    transAppendMark.Commit();
                }
                //显示族
                JtElementId.ShowElements(elementIds, UIDoc, "建筑建模平面");
                // The crop is sized from this instance's box in the view, so the crop follows
                // wherever the instance ended up.
                BoundingBoxXYZ box = familyInstance.get_BoundingBox(view);//当前的注释族
                XYZ pointMin = box.Min;//族实体范围的min和max有所变动                   
                // Each corner goes through GetExtendPoint twice with a distance of 10, using its
                // own pair of directions.
                pointMin = pointMin.GetExtendPoint(new XYZ(0, -1, 0), 10);
                pointMin = pointMin.GetExtendPoint(new XYZ(-1, 0, -1), 10);
                // pointMax takes pointMin's Z so all four corners lie at one elevation, which a
                // planar crop loop needs.
                XYZ pointMax = box.Max.UniteZ(pointMin.Z);
                pointMax = pointMax.GetExtendPoint(new XYZ(1, 0, 0), 10);
                pointMax = pointMax.GetExtendPoint(new XYZ(0, 1, 0), 10);
                // point3 combines min X with max Y and point4 max X with min Y, so the edges run
                // pointMin, point3, pointMax, point4 and back, making a closed loop.
                XYZ point3 = new XYZ(pointMin.X, pointMax.Y, pointMin.Z);
                point3 = point3.GetExtendPoint(new XYZ(0, 1, 0), 10);
                point3 = point3.GetExtendPoint(new XYZ(-1, 0, 0), 10);
                XYZ point4 = new XYZ(pointMax.X, pointMin.Y, pointMin.Z);
                point4 = point4.GetExtendPoint(new XYZ(1, 0, 0), 10);
                point4 = point4.GetExtendPoint(new XYZ(0, -1, 0), 10);
                Autodesk.Revit.DB.Line line = Autodesk.Revit.DB.Line.CreateBound(pointMin, point3);
                Autodesk.Revit.DB.Line line1 = Autodesk.Revit.DB.Line.CreateBound(point3, pointMax);
                Autodesk.Revit.DB.Line line2 = Autodesk.Revit.DB.Line.CreateBound(pointMax, point4);
                Autodesk.Revit.DB.Line line3 = Autodesk.Revit.DB.Line.CreateBound(point4, pointMin);
                curves = new List<Autodesk.Revit.DB.Curve>() { line, line1, line2, line3 };//剖切面的尺寸要稍微大一点，这样就可以呈现完整的注释族实体
                CurveLoop curveLoop = CurveLoop.Create(curves);
                ViewCropRegionShapeManager shapeMgr = view.GetCropRegionShapeManager();
                bool isValid = shapeMgr.IsCropRegionShapeValid(curveLoop);
                // If Revit rejects the loop, the crop is left as it was and no error is reported,
                // but the curves are still returned.
                if (isValid)
                {
                    using (Transaction trans3 = new Transaction(Doc, "剖切生成"))
                    {
                        trans3.Start();
                        shapeMgr.SetCropShape(curveLoop);//剖切完成
                        view.get_Parameter(BuiltInParameter.VIEW_PARTS_VISIBILITY).Set(0);//关闭拆分图元(可见)
                        trans3.Commit();
                    }
                }
            }
            catch (Exception e)
            {
                errorMessage.AddLine(e.ExceptionMessage());
                userMessage.AddLine("剖切失败");
            }
            // Flushes the crop errors before AddView hides elements.
            ExportMessage();
            return curves;
        }
        /// <summary>
        /// 添加注释
        /// </summary>
        public void LeadLabel()
        {
            try
            {
                // Width is 200 mm per character of the longer label. Example: "ABC" and "" give 3
                // × 200 = 600 mm and the empty label becomes " ".
                double updateWide = 200.MmToFoot();
                //如果标注1比标注2长，按标注1长度计算
                if (label1.Length > lable2.Length)
                {
                    updateWide = label1.Length * 200.MmToFoot();
                    //如果标注1有内容标注2为空赋值为没内容
                    if (lable2 == null || lable2.Equals(""))
                    {
                        lable2 = " ";
                    }
                }
                else if (label1 == null || (label1.Equals("") && lable2.Equals("")) || lable2 == null)//两行注释都为空
                {
                    updateWide = 800.MmToFoot();
                    label1 = " ";
                    lable2 = " ";
                }
                else
                {
                    // Example: "AB" and "AB" have equal lengths, so this branch runs and gives 2 ×
                    // 200 = 400 mm.
                    updateWide = lable2.Length * 200.MmToFoot();
                    //如果标注2有内容标注1为空
                    if (label1 == null || label1.Equals(""))
                    {
                        label1 = " ";
                    }
                }
                // Two picks, in order: the leader start, then the elbow point.
                XYZ point1 = UIDoc.Selection.PickPoint();
                XYZ point2 = UIDoc.Selection.PickPoint();
                // line4 is horizontal, so its Direction is +X or −X depending on which side the
                // second pick lies. If both picks share an X, CreateBound throws and the catch
                // reports it.
                XYZ pfxLineEndPt1 = new XYZ(point2.X, point1.Y, point1.Z);
                Autodesk.Revit.DB.Line line4 = Autodesk.Revit.DB.Line.CreateBound(point1, pfxLineEndPt1);
                // The horizontal shelf starts at the elbow and runs updateWide further in line4's
                // direction.
                XYZ pfxLineEndPt2 = point2.GetExtendPoint(line4.Direction, updateWide);
                Autodesk.Revit.DB.Line line5 = Autodesk.Revit.DB.Line.CreateBound(point1, point2);
                Autodesk.Revit.DB.Line line6 = Autodesk.Revit.DB.Line.CreateBound(point2, pfxLineEndPt2);
                XYZ textPzX = null;//文字横坐标
                XYZ textPzY = null;//文字纵坐标
                // For a shelf running in +X the text is anchored at its start point, otherwise at
                // its end. The upper note is 350 mm above the anchor and the lower one 10 mm
                // below.
                if (line6.Direction.IsEqual(new XYZ(1, 0, 0), 0.001))//end和endpoint1的x同正负
                {
                    textPzX = line6.GetEndPoint(0).GetExtendPoint(new XYZ(0, 1, 0), 350.MmToFoot());
                    textPzY = line6.GetEndPoint(0).GetExtendPoint(new XYZ(0, -1, 0), 10.MmToFoot());
                }
                else
                {
                    //x不同正负
                    textPzX = line6.GetEndPoint(1).GetExtendPoint(new XYZ(0, 1, 0), 350.MmToFoot());
                    textPzY = line6.GetEndPoint(1).GetExtendPoint(new XYZ(0, -1, 0), 10.MmToFoot());
                }
                // The group holds the leader, text and grouping transactions, which Assimilate
                // merges into one undo step.
                using (TransactionGroup transactionGroup = new TransactionGroup(Doc, "引线标注"))
                {
                    transactionGroup.Start();
                    List<ElementId> attachmentids = new List<ElementId>();
                    using (Transaction middleTransaction = new Transaction(Doc, "引线"))
                    {
                        middleTransaction.Start();
                        // Both detail curves are drawn in the active view, which CopyViewSetValue
                        // set to the duplicated view.
                        DetailCurve dtlCurve1 = Doc.Create.NewDetailCurve(Doc.ActiveView, line5).SetLineColor(Doc, "引线", new Color(0, 238, 0)) as DetailCurve;//设置线形颜色
                        DetailCurve dtlCurveHead = Doc.Create.NewDetailCurve(Doc.ActiveView, line6).SetLineColor(Doc, "引线", new Color(0, 238, 0)) as DetailCurve;
                        attachmentids.Add(dtlCurve1.Id);
                        attachmentids.Add(dtlCurveHead.Id);
                        middleTransaction.Commit();
                    }
                    //创建引线文字                   
                    TextNoteType textNoteType = JtText.DFTextNode(Doc, out StringBuilder testTypeLogOut, 2, FontType.WORD);
                    using (Transaction planTransaction = new Transaction(Doc, "创建文字"))
                    {
                        planTransaction.Start();
                        TextNote textNote1 = TextNote.Create(Doc, Doc.ActiveView.Id, textPzX, label1, textNoteType.Id);
                        // These settings go on the text type, which both notes share, not on each
                        // note.
                        textNote1.Symbol.GetParameter("显示边框").Set(0);
                        textNote1.Symbol.GetParameter("背景").Set(1);
                        textNote1.Symbol.GetParameter("颜色").Set(65280);
                        textNote1.Symbol.GetParameter("文字大小").Set(1);
                        TextNote textNote2 = TextNote.Create(Doc, Doc.ActiveView.Id, textPzY, lable2, textNoteType.Id);
                        textNote2.Symbol.GetParameter("显示边框").Set(0);
                        textNote2.Symbol.GetParameter("背景").Set(1);
                        textNote2.Symbol.GetParameter("颜色").Set(65280);
                        textNote2.Symbol.GetParameter("文字大小").Set(1.MmToFoot());
                        attachmentids.Add(textNote1.Id);
                        attachmentids.Add(textNote2.Id);
                        planTransaction.Commit();
                    }
                    using (Transaction groupTransaction = new Transaction(Doc, "成组"))
                    {
                        groupTransaction.Start();
                        // The two curves and two notes are grouped so they move as one label.
                        Group group = Doc.Create.NewGroup(attachmentids);
                        // Adding the new group's id makes each group type name unique.
                        group.GroupType.Name = $"引线标注-{group.Id}";//成组后绑定成果组名  引线标注-id
                        groupTransaction.Commit();
                    }
                    transactionGroup.Assimilate();
                }
            }
            catch (Exception e)
            {
                errorMessage.AddLine(e.ExceptionMessage());
                userMessage.AddLine("引线标注放置失败");
            }
            ExportMessage();
        }

        /// <summary>
        /// Writes errors to the log, shows any user message in one dialog, then clears both
        /// buffers. Each call therefore reports only what happened since the last call.
        /// </summary>
        public void ExportMessage()
        {
            if (errorMessage.Length > 0)
            {
                errorLog.Error(errorMessage.ToString());
            }
            if (userMessage.Length > 0)
            {
                JtTaskDialog.Show(TaskDialog, userMessage.ToString());
            }
            //清空错误和提示信息
            errorMessage.Clear();
            userMessage.Clear();
        }
    }
}
