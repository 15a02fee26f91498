/*
 * Loads a detail-diagram annotation family, duplicates an architectural floor plan into a new
 * detail view, places the diagram in that view, crops the view around it, hides the other
 * elements, and then opens a modeless form. DoWork runs the setup in a fixed order. It loads the
 * family into familySymbol, then calls AddView, which calls CopyViewSetValue and then ObtainLine;
 * ObtainLine sets familyInstance. The public LabelText and LeadLabel place a title and a grouped
 * leader note in the active view. LabelText reads familyInstance and viewName, so it needs AddView
 * to have placed the diagram first, and LeadLabel reads the public label1/lable2 fields. Each step
 * writes its errors into errorMessage and userMessage, and ExportMessage flushes and clears both
 * after that step.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.RevitCommon.ParentWindowHandle;
using ObnoRex.ResidentialWaterMonomer.AidedMark.BranchDark.Form;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Autodesk.Revit.Exceptions;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.BranchDark.Cmd
{
    ///<summary>
    /// 卫生间给水
    ///</summary>
    [Transaction(TransactionMode.Manual)]
    public class WaterDistributionCmd : YjBaseCommand
    {
        /// <summary>
        /// Set by DoWork from the loaded family. It stays null if loading fails, and then
        /// NewFamilyInstance in ObtainLine throws inside that method's try.
        /// </summary>
        Autodesk.Revit.DB.FamilySymbol familySymbol = null;
        #region 外部事件
        /// <summary>
        /// 外部事件
        /// </summary>
        ExternalEventUtil eventLayoutFurniture;

        #endregion
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            #region 处理外部事件

            // The event is created and registered before the form is built, because the same
            // instance is handed to BranchShadingForm below.
            this.eventLayoutFurniture = new ExternalEventUtil();
            this.eventLayoutFurniture.RegisterEvent();
            #endregion

            //7002视口放置族（2018新特性）
            try
            {         
                string path = "";
                path = BPath.ProgramPath + @"\FamilyLib\2018\WaterDistribution\DF-给水配水支管暗敷安装示意图.rfa";
                StringBuilder msg = new StringBuilder();
                // The msg output from JtFamily.Load is not read afterwards. A null family makes
                // the next line throw, and the catch below records it.
                Autodesk.Revit.DB.Family family = JtFamily.Load(Doc,"DF-给水配水支管暗敷安装示意图", path, out msg);
                // The family's first type becomes the symbol that ObtainLine places in the new
                // view.
                this.familySymbol = Doc.GetElement(family.GetFamilySymbolIds().FirstOrDefault()) as Autodesk.Revit.DB.FamilySymbol;
            }
            catch (Exception ex)
            {
                errorMessage.AddLine(JtException.ExceptionMessage(ex));
                userMessage.AddLine("载入失败");
            }
            // Flushes any load failure as its own dialog before view creation starts. AddView
            // still runs after a failed load.
            ExportMessage();
            #region 添加视图
            // Runs synchronously inside the command, so the view duplication, placement, cropping
            // and hiding all finish before the form appears.
            AddView();          
            #endregion
            // The form receives this command instance and the registered external event.
            BranchShadingForm branchShadingForm = new BranchShadingForm(this, eventLayoutFurniture);
            ParentWPFOwner.SetWinOwner(branchShadingForm);                       
            branchShadingForm.WindowStartupLocation = WindowStartupLocation.Manual;
            branchShadingForm.Left = 20;
            branchShadingForm.Top = 180;
            // Show is modeless, so DoWork returns Succeeded at once while the form stays open at
            // the fixed screen position 20,180.
            branchShadingForm.Show();                                          
            return Result.Succeeded;
        }

        #region 拷贝视图设置视图参数
        /// <summary>
        /// 添加视图
        /// </summary>
        public void AddView()
        {
            Autodesk.Revit.DB.View view = CopyViewSetValue();
            // A null view means CopyViewSetValue caught an exception. Nothing is placed or hidden,
            // and familyInstance keeps its earlier value.
            if (view == null)
            {
                return;
            }

            // ObtainLine, called next, places the diagram and sets familyInstance. The hiding loop
            // below depends on that.
            this.viewScale = view.GetParameter("视图比例").AsValueString();

            //放置注释族
            List<Curve> curveLoop = ObtainLine(view);

            //显示以外构件
            List<Element> elements = new FilteredElementCollector(Doc, view.Id)
              .WhereElementIsNotElementType()
              .Where(x => x.Category != null && !x.Name.Contains("详图") && !x.Name.Contains("剖面"))
           .ToList();

            // The elements gathered above have a category and a Name containing neither "详图" nor
            // "剖面". Those names are left visible. The ids collected here are the ones to hide.
            List<ElementId> ids = new List<ElementId>();
            foreach (Element element in elements)
            {
                // Integer ids are compared so the placed diagram symbol stays visible. If
                // ObtainLine did not set familyInstance, every element is hidden.
                if (this.familyInstance == null || !element.Id.IntegerValue.Equals(this.familyInstance.Id.IntegerValue))
                {
                    ids.Add(element.Id);
                }
            }

            // Any exception from HideElements is swallowed, so the commit still runs and the view
            // keeps whatever visibility it had.
            using (Transaction transaction = new Transaction(Doc, "显示与隐藏"))
            {
                transaction.Start();
                try
                {
                    view.HideElements(ids);
                }
                catch (Exception)
                {
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// 卫生间大样-拷贝视图
        /// </summary>
        /// <returns></returns> 
        public Autodesk.Revit.DB.View CopyViewSetValue()
        {
            Autodesk.Revit.DB.View view = null;
            try
            {
                // Takes the first ViewPlan whose name contains both "建筑建模" and "平面". If none
                // matches, First throws, the catch runs, and the method returns null.
                Autodesk.Revit.DB.View activeView =
                    JtFilter.GetElementsByClassAndCategory<ViewPlan>(Doc, BuiltInCategory.OST_Views, null)
                    .Where(x => x.Name.Contains("建筑建模") && x.Name.Contains("平面")).First();                
                Autodesk.Revit.DB.View copyView = activeView;           
                Autodesk.Revit.DB.ElementId elementId = null;
                //2018复制视图 
                using (Transaction transaction = new Transaction(Doc, "复制视图"))
                {
                    transaction.Start();
                    // WithDetailing copies the plan together with its detail elements. The copy is
                    // renamed to viewName inside the same transaction. If that name is already
                    // taken, the setter throws and the uncommitted transaction is rolled back by
                    // its using block.
                    elementId = copyView.Duplicate(ViewDuplicateOption.WithDetailing);
                    Element element = Doc.GetElement(elementId);
                    element.Name = viewName;
                    //修改\隐藏裁剪边框
                    element.get_Parameter(BuiltInParameter.VIEWER_CROP_REGION).Set(1);
                    element.get_Parameter(BuiltInParameter.VIEWER_CROP_REGION_VISIBLE).Set(1);
                    transaction.Commit();
                }
                Autodesk.Revit.DB.View view_Temp = Doc.GetElement(elementId) as Autodesk.Revit.DB.View;
                // The template id is kept in viewPlanID before it is cleared, so that the view's
                // own parameters can be changed by the steps that follow.
                this.viewPlanID = view_Temp.GetParameter(BuiltInParameter.VIEW_TEMPLATE).AsElementId();
               
                using (Transaction trans = new Transaction(Doc, "修改视图样板"))
                {
                    trans.Start();
                    view_Temp.GetParameter(BuiltInParameter.VIEW_TEMPLATE).Set(ElementId.InvalidElementId);
                    trans.Commit();
                }
                // The active view is switched outside any transaction, because Revit does not
                // allow UIDocument.ActiveView to change while a transaction is open.
                UIDoc.ActiveView = view_Temp;
                //2018视图位置调整
                using (Transaction transaction = new Transaction(Doc, "移动"))
                {
                    transaction.Start();           
                    ElementId elementIdTemplate = view_Temp.ViewTemplateId;
                    // The three named parameters must exist on the view. First throws if any is
                    // missing, and the catch then reports "视图创建失败".
                    Parameter parameterFater = view_Temp.GetParameters("视图-父").First();
                    Parameter parameterSon = view_Temp.GetParameters("视图-子").First();
                    Parameter parameterChild = view_Temp.GetParameters("子节点").First();
                    parameterFater.Set("03给排水设计");
                    parameterSon.Set("02出图");
                    parameterChild.Set("给排水大样图");
                    // At this point ActiveView is view_Temp, so this turns cropping on for the new
                    // view. view is only assigned on success.
                    UIDoc.ActiveView.CropBoxActive = true;                  
                    view = view_Temp;
                    transaction.Commit();
                }
            }           
            catch (Exception ex)
            {
                errorMessage.AddLine(JtException.ExceptionMessage(ex));
                userMessage.AddLine("视图创建失败");
            }
            ExportMessage();
            return view;
        }
        /// <summary>
        /// 放置视口族
        /// </summary>
        public List<Curve> ObtainLine(Autodesk.Revit.DB.View view)
        {
            List<Curve> curveLoop = new List<Curve>();
            try
            {                             
                //放置族
                using (Transaction transaction = new Transaction(Doc, "放置注释族"))
                {
                    transaction.Start();
                    // The diagram is placed at (0,100,0) in internal units (feet) as a
                    // view-specific instance. The field is read later by AddView and LabelText.
                    familyInstance = Doc.Create.NewFamilyInstance(new XYZ(0, 100, 0), this.familySymbol, view);
                    transaction.Commit();
                }
                JtSelection.SelectionElements(this.familyInstance, UIDoc);
                //得到最大外边界框线
                BoundingBoxXYZ box = this.familyInstance.get_BoundingBox(view);
                // The corners come from the instance's bounding box in this view. Each corner is
                // then passed through JtXYZ.GetExtendPoint along unit X/Y directions with a
                // distance of 10, pushing it outward from box.Min and box.Max.
                XYZ min = box.Min;
                //延伸边际线线
                min = JtXYZ.GetExtendPoint(min, new XYZ(0, -1, 0), 10);
                min = JtXYZ.GetExtendPoint(min, new XYZ(-1, 0, 0), 10);
                XYZ point1 = JtXYZ.UniteZ(box.Max, min.Z);
                point1 = JtXYZ.GetExtendPoint(point1, new XYZ(1, 0, 0), 10);
                point1 = JtXYZ.GetExtendPoint(point1, new XYZ(0, 1, 0), 10);


                // point2 starts at the X of min and the Y of point1. point3 below starts at the X
                // of point1 and the Y of min. Each is then extended twice more.
                XYZ point2 = new XYZ(min.X, point1.Y, min.Z);
                point2 = JtXYZ.GetExtendPoint(point2,new XYZ(0,1,0),10);
                point2 =JtXYZ.GetExtendPoint(point2,new XYZ(-1,0,0),10);

                XYZ point3 = new XYZ(point1.X, min.Y, min.Z);
                point3 = JtXYZ.GetExtendPoint(point3,new XYZ(1,0,0),10);
                point3 = JtXYZ.GetExtendPoint(point3,new XYZ(0,-1,0),10);

                //最大外边界框线  

                Line line1 = Line.CreateBound(min, point2);
                // The lines are ordered min→point2→point1→point3→min, so each one starts where the
                // previous one ends. CurveLoop.Create needs that closed, contiguous chain.
                Line line2 = Line.CreateBound(point2, point1);
                Line line3 = Line.CreateBound(point1, point3);
                Line line4 = Line.CreateBound(point3, min);

                curveLoop = new List<Curve> { line1, line2, line3, line4 };
                CurveLoop curves = CurveLoop.Create(curveLoop);

                //剖切生成
                ViewCropRegionShapeManager mager = view.GetCropRegionShapeManager();
                // If Revit rejects the loop as a crop shape, the crop is left unchanged and no
                // message is produced.
                bool flag = mager.IsCropRegionShapeValid(curves);
                if (flag)
                {
                    using (Transaction transaction = new Transaction(Doc, "剖切生成"))
                    {
                        transaction.Start();
                        mager.SetCropShape(curves);
                        // Hides the crop boundary that CopyViewSetValue made visible.
                        view.get_Parameter(BuiltInParameter.VIEWER_CROP_REGION_VISIBLE).Set(0);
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
            // Returns the four lines even when the crop was not applied, and an empty list if an
            // exception came before they were built.
            return curveLoop;
        }
        #endregion

        #region 图名标注
        /// <summary>
        /// 图名标注
        /// </summary>
        public void LabelText()
        {
       
            //放置图纸标题
            LocationPoint location = this.familyInstance.Location as LocationPoint;
            // These lookups run before the try. A null familyInstance or a failed family load
            // therefore raises to the caller instead of reaching errorMessage.
            XYZ point = location.Point;
            // The title point is 6000 mm below the diagram's insertion point, converted to feet
            // because Revit works in internal feet.
            point = JtXYZ.GetExtendPoint(point, new XYZ(0, -1, 0), JtUnitConversion.MmToFoot(6000));

            Family family = null;
            // An already loaded family named "图名标注" is reused. Otherwise "DF-图名标注" is loaded from
            // the program folder.
            List<Family> families = JtFilter.GetElementsByClassAndCategory<Family>(Doc, BuiltInCategory.INVALID, null)
         .Where(x => x.Name.Equals("图名标注")).ToList();
            if (families.Count > 0)
            {
                family = families.First();
            }
            else
            {
                string path = null;
                path = BPath.ProgramPath + @"\FamilyLib\2018\WaterHeater\DF-图名标注.rfa";
                StringBuilder msg = new StringBuilder();
                family = JtFamily.Load(Doc, "DF-图名标注", path, out msg);
            }
            try
            {
                // Assimilate merges the inner transactions into one undo entry named "图名标注".
                using(TransactionGroup transactionGroup = new TransactionGroup(Doc, "图名标注"))
                {
                    transactionGroup.Start();
                    ElementId elementId = family.GetFamilySymbolIds().First();
                    Autodesk.Revit.DB.FamilySymbol familysymbol = Doc.GetElement(elementId) as Autodesk.Revit.DB.FamilySymbol;
                    // Revit requires a symbol to be active before an instance of it can be placed,
                    // so activation gets its own transaction.
                    if (!familysymbol.IsActive)
                    {
                        using (Transaction activate = new Transaction(Doc, "激活族")) { activate.Start(); familysymbol.Activate(); activate.Commit(); }
                    }
                    // The line length is 5 mm per character of viewName. The 13-character default
                    // name gives 65 mm, which is converted to feet at the "线长" assignment.
                    double length = this.viewName.Length * 5;
                    //布置视图标题
                    FamilyInstance instance = null;
                    using (Transaction transaction = new Transaction(Doc, "布置"))
                    {
                        transaction.Start();
                        // Placed in the current active view, which is the duplicated view if
                        // CopyViewSetValue succeeded.
                        instance = Doc.Create.NewFamilyInstance(point, familysymbol, Doc.ActiveView);
                        transaction.Commit();
                    }

                    using (Transaction transaction = new Transaction(Doc, "修改"))
                    {
                        transaction.Start();
                        instance.GetParameters("图名").First().Set(this.viewName);
                        instance.GetParameters("标注类型").First().Set(0);
                        instance.GetParameter("线长").Set(JtUnitConversion.MmToFoot(length));
                        JtElement.SetColor(instance.Id, new Autodesk.Revit.DB.Color(0, 238, 0), Doc.ActiveView);                        
                        transaction.Commit();
                    }
                    JtSelection.SelectionElements(instance, UIDoc, false);
                    //得到图名最大包围框
                    BoundingBoxXYZ boxXYZ = instance.get_BoundingBox(Doc.ActiveView);
                    XYZ maxPoint = boxXYZ.Max;
                    XYZ minPoint = boxXYZ.Min;

                    //计算点
                    double z = minPoint.Z;
                    XYZ startPoint = new XYZ(minPoint.X, minPoint.Y, z);
                    XYZ endPoint = new XYZ(maxPoint.X, minPoint.Y, z);

                    //包围框底边直线
                    Line line = Line.CreateBound(startPoint, endPoint);
                    XYZ point1 = line.GetEndPoint(0);
                    XYZ point2 = line.GetEndPoint(1);
                    XYZ point3 = null;
                    XYZ vactor = null;//方向
                    vactor = line.Direction;
                    point3 = JtXYZ.GetExtendPoint(point1, vactor, JtUnitConversion.MmToFoot(220));
                    transactionGroup.Assimilate();
                   
                }
            }
            catch (Exception ex)
            {
                errorMessage.AddLine(JtException.ExceptionMessage(ex));
                userMessage.AddLine("图名标注放置失败");
            }
            ExportMessage();          
        }
        #endregion

        #region 引线标注
        /// <summary>
        /// 引线标注
        /// 
        /// </summary>
        public void LeadLabel()
        {
       
            try
            {
                double length = JtUnitConversion.MmToFoot(200);
                // Example: label1 "DN20" (4 chars) and lable2 "" give 4 × 200 mm = 800 mm. Two
                // 3-character labels fall through to the second branch and give 600 mm. Two empty
                // labels reach the else branch: 800 mm, and both labels become a single space.
                if (label1.Length > lable2.Length)
                {
                    length = label1.Length * JtUnitConversion.MmToFoot(200);
                }
                else if (label1 != null && (!label1.Equals("") || !lable2.Equals("")) && lable2 != null)
                {

                    length = lable2.Length * JtUnitConversion.MmToFoot(200);
                }
                else
                {
                    length = JtUnitConversion.MmToFoot(800);
                    label1 = " ";
                    lable2 = " ";
                }

                // The user picks the leader start and then the end. Pressing Escape raises an
                // exception, which the catch reports as "引线标注放置失败".
                XYZ startPoint = UIDoc.Selection.PickPoint();
                XYZ endPoint = UIDoc.Selection.PickPoint();

                // point1 takes its X from endPoint and its Y from startPoint, so hLine is
                // horizontal and points toward the end's side. Equal X values make the line too
                // short, so CreateBound throws.
                XYZ point1 = new XYZ(endPoint.X, startPoint.Y, startPoint.Z);

                Line hLine = Line.CreateBound(startPoint, point1);

                //引线标注长度    
                XYZ point4 = JtXYZ.GetExtendPoint(endPoint, hLine.Direction, length);

                // line1 is the sloped leader. line2 is the horizontal shoulder, running from
                // endPoint by length in hLine's direction.
                Line line1 = Line.CreateBound(startPoint, endPoint);

                Line line2 = Line.CreateBound(endPoint, point4);

                XYZ point2 = null;
                XYZ point3 = null;

                //放置文字
                if (JtXYZ.IsEqual(line2.Direction, new XYZ(1, 0, 0), 0.001))
                {
                    // For a rightward shoulder the text is anchored at endPoint. Otherwise it is
                    // anchored at the far end, so the text sits at the shoulder's left end either
                    // way. label1 goes 350 mm above and lable2 10 mm below.
                    point2 = JtXYZ.GetExtendPoint(line2.GetEndPoint(0), new XYZ(0, 1, 0), JtUnitConversion.MmToFoot(350));

                    point3 = JtXYZ.GetExtendPoint(line2.GetEndPoint(0), new XYZ(0, -1, 0), JtUnitConversion.MmToFoot(10));
                }
                else
                {
                    point2 = JtXYZ.GetExtendPoint(line2.GetEndPoint(1), new XYZ(0, 1, 0), JtUnitConversion.MmToFoot(350));

                    point3 = JtXYZ.GetExtendPoint(line2.GetEndPoint(1), new XYZ(0, -1, 0), JtUnitConversion.MmToFoot(10));
                }
                using (TransactionGroup transactionGroup = new TransactionGroup(Doc, "引线标注"))
                {
                    transactionGroup.Start();
                    List<ElementId> elementIds = new List<ElementId>();
                    using (Transaction transaction = new Transaction(Doc, "引线"))
                    {
                        transaction.Start();
                        // Both detail curves get the "引线" line style in colour (0,238,0). Their
                        // ids go into the group list.
                        DetailCurve detailCurve1 = JtDetailCurve.SetLineColor(Doc.Create.
                            NewDetailCurve(Doc.ActiveView, line1), Doc, "引线",new Autodesk.Revit.DB.Color(0, 238, 0)) as DetailCurve;
                        DetailCurve detailCurve2 = JtDetailCurve.SetLineColor(Doc.Create.
                            NewDetailCurve(Doc.ActiveView, line2), Doc, "引线", new Autodesk.Revit.DB.Color(0, 238, 0)) as DetailCurve;
                        elementIds.Add(detailCurve1.Id);
                        elementIds.Add(detailCurve2.Id);
                        transaction.Commit();
                    }
                    StringBuilder errMsg = null;
                    // The errMsg output from DFTextNode is not read.
                    TextNoteType textType = JtText.DFTextNode(Doc, out errMsg, 2, FontType.HZXHJT);

                    using (Transaction transaction = new Transaction(Doc, "创建文字"))
                    {
                        transaction.Start();
                        // text1 and text2 are both created with textType, so their Symbol is the
                        // same type element. The "文字大小" value set for text2 is the one left on it.
                        Autodesk.Revit.DB.TextNote text1 = Autodesk.Revit.DB.TextNote.Create(Doc, Doc.ActiveView.Id, point2, label1, textType.Id);
                        text1.Symbol.GetParameter("显示边框").Set(0);
                        text1.Symbol.GetParameter("背景").Set(1);
                        text1.Symbol.GetParameter("颜色").Set(65280); //显示绿色 
                        text1.Symbol.GetParameter("文字大小").Set(1);
                        Autodesk.Revit.DB.TextNote text2 = Autodesk.Revit.DB.TextNote.Create(Doc, Doc.ActiveView.Id, point3, lable2, textType.Id);
                        text2.Symbol.GetParameter("显示边框").Set(0);
                        text2.Symbol.GetParameter("背景").Set(1);
                        text2.Symbol.GetParameter("颜色").Set(65280); //显示绿色 
                        text2.Symbol.GetParameter("文字大小").Set(JtUnitConversion.MmToFoot(1));

                        elementIds.Add(text1.Id);
                        elementIds.Add(text2.Id);
                        transaction.Commit();
                    }
                    using (Transaction transaction = new Transaction(Doc, "成组"))
                    {
                        transaction.Start();
                        // The two curves and two notes become one group. Its type name gets the
                        // group id appended, because group type names must be unique in the
                        // document.
                        Group group = Doc.Create.NewGroup(elementIds);
                        group.GroupType.Name = "引线标注-" + group.Id.ToString();
                        transaction.Commit();
                    }
                    transactionGroup.Assimilate();
                }
            }
            catch (Exception ex)
            {
                errorMessage.AddLine(JtException.ExceptionMessage(ex));
                userMessage.AddLine("引线标注放置失败");
            }
            ExportMessage();
        }
        #endregion

        #region 输出结果
        /// <summary>
        /// 输出错误
        /// </summary>
        public void ExportMessage()
        {
            // Logs the technical text, shows the user text in a task dialog, and then clears both.
            // Because every step calls this, each dialog covers only the step just run.
            if (errorMessage.Length > 0)
            {
                errorLog.Error(errorMessage.ToString());
            }
            if (userMessage.Length > 0)
            {
                JtTaskDialog.Show(YjBaseCommand.TaskDialog, userMessage.ToString());

            }
            errorMessage.Clear();
            userMessage.Clear();
        }

        #endregion

        #region 全局变量

        //debug 日志 
        DebugLog errorLog = new DebugLog("给水配水支管暗敷安装示意图", SoftWareType.HydropowerPlumbing);
        /// <summary>
        /// Holds exception details for the debug log. userMessage below holds the short text shown
        /// to the user.
        /// </summary>
        StringBuilder errorMessage = new StringBuilder();
        StringBuilder userMessage = new StringBuilder();
        /// <summary>
        /// Read by LeadLabel, which may overwrite both with a single space when both are empty.
        /// </summary>
        public string label1 = "";
        public string lable2 = "";
        /// <summary>
        /// 视图样板编号
        /// </summary>
        Autodesk.Revit.DB.ElementId viewPlanID = null;
        /// <summary>
        /// Used both as the duplicated view's name and as the title text. It is fixed, so every run
        /// asks for the same view name.
        /// </summary>
        string viewName = "给水配水支管暗敷安装示意图";
        string viewScale = "";
        /// <summary>
        /// Set by ObtainLine. AddView keeps it visible, and LabelText positions the title from its
        /// location.
        /// </summary>
        Autodesk.Revit.DB.FamilyInstance familyInstance = null;
        #endregion
    }
}
