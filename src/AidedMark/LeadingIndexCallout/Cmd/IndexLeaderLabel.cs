/*
 * A Revit command that gathers family instances in the active view into keyword groups, shows them
 * in a modeless WPF form, and places leader label annotations for them. DoWork must run first,
 * because it loads the two label families into nameAndFamily and builds the form, which is given
 * this command and the external event helper. The public methods SelectInstance, AutomaticLabeling
 * and FreeAnnotation read the form and the shared indexLeaderEntity, then call CreateLabel for
 * each label. The instructions field chooses which family and which text fields are used.
 * ErrorMessage and UserMessage collect messages across calls, and ErrOutinfo reports and empties
 * them at the end of each action.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ObnoRex.ResidentialWaterMonomer.AidedMark.LeadingIndexCallout.Entity;
using ObnoRex.ResidentialWaterMonomer.AidedMark.LeadingIndexCallout.Form;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.RevitCommon.ParentWindowHandle;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.LeadingIndexCallout.Cmd
{
    /// <summary>
    /// Manual mode means Revit opens no transaction for the command, so CreateLabel starts one of
    /// its own for each label.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class IndexLeaderLabel : YjBaseCommand
    {
        /// <summary>
        /// Only ErrorMessage text goes to this log; the user sees UserMessage text instead.
        /// </summary>
        DebugLog errorLog = new DebugLog("索引引线标注", SoftWareType.LauRevitAndSetup);
        /// <summary>
        /// 错误信息
        /// </summary>
        private StringBuilder ErrorMessage = new StringBuilder();
        /// <summary>
        /// 用户提示
        /// </summary>
        private StringBuilder UserMessage = new StringBuilder();
        /// <summary>
        /// 家族
        /// </summary>
        public Dictionary<string, Autodesk.Revit.DB.Family> nameAndFamily = new Dictionary<string, Autodesk.Revit.DB.Family>();
        /// <summary>
        /// 外部事件帮助
        /// </summary>
        private ExternalEventUtil eventLayoutFurniture;
        /// <summary>
        /// 索引标注窗体
        /// </summary>
        private dynamic indexLabelForm; // dynamic: a field of a WPF type keeps the command from loading outside Revit
        /// <summary>
        /// 标注说明
        /// </summary>
        public string instructions = "索引族";
        /// <summary>
        /// 实体
        /// </summary>
        public IndexLeaderEntity indexLeaderEntity;


        /// <summary>
        /// 引导
        /// <para>使用前加载索引族</para>
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        /// <returns></returns>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            //引入外部事件
            eventLayoutFurniture = new ExternalEventUtil();
            // The helper is registered before the form is built, because the form receives it in
            // its constructor.
            eventLayoutFurniture.RegisterEvent();

            //加载索引族
            LoadFamily(new List<string> { "引线族", "索引族" });



            //数据输入
            var serviceObjects = DataInput(Doc.ActiveView, out this.ErrorMessage);
            // The length is nonzero only when DataInput caught an exception.
            if (this.ErrorMessage.Length > 0)
            {
                ErrOutinfo();
                // Succeeded is returned even on failure; the problem is reported through
                // ErrOutinfo, not through Revit's result.
                return Result.Succeeded;
            }


            //获取窗体
            indexLabelForm = new IndexLabelForm(this, eventLayoutFurniture);

            // Only groups that matched at least one instance reach the list.
            indexLabelForm.listview.ItemsSource = serviceObjects;

            ParentWPFOwner.SetWinOwner(indexLabelForm);
            // Show is modeless, so DoWork returns while the form stays open, and later work goes
            // through this object's public methods.
            indexLabelForm.Show();

            return Result.Succeeded;
        }

        /// <summary>
        /// 加载家族
        /// </summary>
        public void LoadFamily(List<string> famNmaes)
        {
            foreach (var item in famNmaes)
            {
                string famPaths = "";
                // The path is the program folder, a fixed subfolder and the name plus ".rfa"; for
                // example, "索引族" becomes ...\IndexLeader\索引族.rfa.
                famPaths=BPath.ProgramPath + "\\FamilyLib\\2018\\IndexLeader\\"+ item+".rfa";
                var fam = JtFamily.Load(Doc, item, famPaths, out StringBuilder cahtLoadFamily);
                // Dictionary.Add throws ArgumentException for a name already present, and nothing
                // here catches it, so loading the same name twice fails.
                nameAndFamily.Add(item, fam);
            }
        }


        /// <summary>
        /// 数据输入
        /// </summary>
        /// <param name="view"></param>
        /// <param name="cahtDataInput"></param>
        /// <returns></returns>
        public List<IndexLeaderEntity> DataInput(View view, out StringBuilder cahtDataInput)
        {
            cahtDataInput = new StringBuilder();

            var serviceObjects = new List<IndexLeaderEntity>();

            try
            {
                var typeNames = new List<string> { "侧墙地漏", "软管标注", "水泵接合器", "试验消火栓", "套管", "信号阀", "水表", "球阀", "电磁阀", "泄水阀", "末端试水装置" ,"末端试水阀"};
                // One group is made per keyword, and each starts with an empty element list;
                // TypeName is the substring matched below.
                serviceObjects.Add(new IndexLeaderEntity("侧墙地漏", new List<Element>(), "侧墙地漏", "", "", "", "", "", ""));
                serviceObjects.Add(new IndexLeaderEntity("软管标注", new List<Element>(), "软管标注", "", "", "", "", "", ""));
                serviceObjects.Add(new IndexLeaderEntity("水泵接合器", new List<Element>(), "水泵接合器", "", "", "", "", "", ""));
                serviceObjects.Add(new IndexLeaderEntity("试验消火栓", new List<Element>(), "试验消火栓", "", "", "", "", "", ""));
                serviceObjects.Add(new IndexLeaderEntity("套管", new List<Element>(), "套管", "", "", "", "", "", ""));
                serviceObjects.Add(new IndexLeaderEntity("信号阀", new List<Element>(), "信号阀", "", "", "", "", "", ""));
                serviceObjects.Add(new IndexLeaderEntity("水表", new List<Element>(), "水表", "", "", "", "", "", ""));
                serviceObjects.Add(new IndexLeaderEntity("球阀", new List<Element>(), "球阀", "", "", "", "", "", ""));
                serviceObjects.Add(new IndexLeaderEntity("电磁阀", new List<Element>(), "电磁阀", "", "", "", "", "", ""));
                serviceObjects.Add(new IndexLeaderEntity("泄水阀", new List<Element>(), "泄水阀", "", "", "", "", "", ""));
                serviceObjects.Add(new IndexLeaderEntity("末端试水装置", new List<Element>(), "末端试水装置", "", "", "", "", "", ""));
                serviceObjects.Add(new IndexLeaderEntity("末端试水阀", new List<Element>(), "末端试水阀", "", "", "", "", "", ""));


                // This default set is replaced below for section and elevation views.
                var eles = JtFilter.GetElementsByClassAndCategory<FamilyInstance>(Doc, BuiltInCategory.INVALID, view.Id);

                if (view.ViewType == ViewType.Section || view.ViewType == ViewType.Elevation)
                {
                    var CurveArrayArrays = view.GetCropRegionShapeManager().GetCropShape().ToList();
                    // Only the first loop of the crop shape is used.
                    var curves = CurveArrayArrays.First();
                    var xyzs = new List<XYZ>();
                    foreach (var curve in curves)
                    {
                        //如果是线
                        if (curve is Line)
                        {
                            // A line adds only its start point, because its end is the next
                            // curve's start; a rectangular crop of four lines gives exactly four
                            // corners.
                            xyzs.Add(curve.GetEndPoint(0));
                        }
                        else
                        {
                            var temp = curve.Tessellate().ToList();
                            // The last tessellated point is dropped for the same reason: it
                            // repeats the next curve's start.
                            temp.RemoveAt(temp.Count - 1);
                            xyzs.AddRange(temp);
                        }
                    }

                    if (xyzs.Count < 4)
                    {
                        // With fewer than four crop points, this returns null rather than a list
                        // and adds no message, so the caller's error check does not stop.
                        return null;
                    }

                    // The outline grows to enclose the first four points only; any later points
                    // are ignored.
                    var outline = new Outline(xyzs[0], xyzs[1]);

                    outline.AddPoint(xyzs[2]);
                    outline.AddPoint(xyzs[3]);
                    BoundingBoxIntersectsFilter boundingBoxIntersectsFilter
                       = new BoundingBoxIntersectsFilter(outline);
                    // The collector is scoped to the view and keeps view-independent, non-type
                    // elements, so view-specific annotations such as placed labels are left out.
                    var elementIds = new FilteredElementCollector(Doc, view.Id)
                                                 .WhereElementIsNotElementType()
                                                 .WhereElementIsViewIndependent()
                                                 .WherePasses(boundingBoxIntersectsFilter).ToList();
                    eles = elementIds.Where(x => x is FamilyInstance).Cast<FamilyInstance>().ToList();
                }

                foreach (var ele in eles)
                {
                    var famName = ele.Symbol.FamilyName;
                    var name = ele.Symbol.Name;
                    var eleName = ele.Name;
                    foreach (var item in serviceObjects)
                    {
                        // The test is a substring match on three names, so one element joins every
                        // group whose keyword it contains; a type named 末端试水阀 matches that group
                        // but not 末端试水装置.
                        if (famName.Contains(item.TypeName) || name.Contains(item.TypeName) || eleName.Contains(item.TypeName))
                        {
                            item.elements.Add(ele);
                        }
                        else
                        {
                            continue;
                        }
                    }

                }

                // Groups with no matches are dropped.
                serviceObjects = serviceObjects.Where(x => x.elements.Count != 0).ToList();
            }
            catch (Exception ex)
            {
                // On an exception, whatever list was built so far is still returned, and the
                // message goes to both builders.
                cahtDataInput.AddLine(ex.ExceptionMessage());
                UserMessage.AddLine("填充数据失败");
            }
            return serviceObjects;
        }


        #region 选中图元
        /// <summary>
        /// 选中图元
        /// </summary>
        public void SelectInstance()
        {
            try
            {
                // The as cast yields null when nothing is selected; the next line then throws, and
                // the catch reports 操作失败.
                this.indexLeaderEntity = this.indexLabelForm.listview.SelectedItem as IndexLeaderEntity;
                indexLeaderEntity.elements.SelectionElements(UIDoc, true);
                // Only the exact string "索引族" selects index mode with five fields; any other value
                // uses lead mode, whose two texts reuse the first two text boxes.
                if (this.instructions.Equals("索引族"))
                {
                    this.indexLabelForm.Txt_MapName.Text = this.indexLeaderEntity.MapName;
                    this.indexLabelForm.Txt_MethodName.Text = this.indexLeaderEntity.PracticeName;
                    this.indexLabelForm.Txt_Page.Text = this.indexLeaderEntity.Page;
                    this.indexLabelForm.Txt_MapNum.Text = this.indexLeaderEntity.Number;
                    this.indexLabelForm.MapPractice.Text = this.indexLeaderEntity.MapPractice;
                }
                else
                {
                    this.indexLabelForm.Txt_MapName.Text = this.indexLeaderEntity.UpText;
                    this.indexLabelForm.Txt_MethodName.Text = this.indexLeaderEntity.DownText;
                }

            }
            catch (Exception ex)
            {
                ErrorMessage.AddLine(ex.ExceptionMessage());
                UserMessage.AddLine("操作失败");
            }
            // Messages are shown and cleared at the end of each call.
            ErrOutinfo();
        }

        #endregion
        #region 自动标注
        /// <summary>
        /// 自动标注
        /// </summary>
        public void AutomaticLabeling()
        {
            try
            {
                View view = Doc.ActiveView;
                // Selection.PickPoint needs a work plane in the view, so one is set first when the
                // view has none.
                if (Doc.ActiveView.SketchPlane == null)
                {
                   view.SetSketchPlane(Doc, out  StringBuilder cahtSketch);
                }
                // The group is read again from the list, and the form text is then written into
                // it, so the same texts go on every label in the loop.
                this.indexLeaderEntity = this.indexLabelForm.listview.SelectedItem as IndexLeaderEntity;
                if (this.instructions.Equals("索引族"))
                {
                    this.indexLeaderEntity.MapName = this.indexLabelForm.Txt_MapName.Text;
                    this.indexLeaderEntity.PracticeName = this.indexLabelForm.Txt_MethodName.Text;
                    this.indexLeaderEntity.Page = this.indexLabelForm.Txt_Page.Text;
                    this.indexLeaderEntity.Number = this.indexLabelForm.Txt_MapNum.Text;
                    this.indexLeaderEntity.MapPractice = this.indexLabelForm.MapPractice.Text;
                }
                else
                {
                    this.indexLeaderEntity.UpText = this.indexLabelForm.Txt_MapName.Text;
                    this.indexLeaderEntity.DownText = this.indexLabelForm.Txt_MethodName.Text;
                }

                foreach (var item in this.indexLeaderEntity.elements)
                {
                    // Elements already flagged by CreateLabel are skipped, so running this again
                    // labels only new ones.
                    if (item.GetParameter("索引引线标注").AsInteger()==1)
                    {
                        continue;
                    }

                    // Each element is selected and zoomed to before the user picks the leader end.
                    // Cancelling a pick throws and ends the loop through the catch, but labels
                    // made before that stay, as each was committed on its own.
                    UIDoc.Selection.SetElementIds(new List<ElementId> { item.Id });
                    UIDoc.ShowElements(new List<ElementId> { item.Id });
                    var selePoint = UIDoc.Selection.PickPoint();
                    XYZ center = null;
                    if (view.ViewType == ViewType.Section || view.ViewType == ViewType.Elevation)
                    {
                        // In sections the anchor comes from GetEvaluate on the line from the box
                        // maximum to its minimum; in plans the box centre is taken at the picked
                        // point's Z.
                        var max = item.get_BoundingBox(Doc.ActiveView).Max;
                        var min = item.get_BoundingBox(Doc.ActiveView).Min;
                        center = Line.CreateBound(max, min).GetEvaluate();
                    }
                    else
                    {
                         center = item.get_BoundingBox(Doc.ActiveView).GetCenterPoint(selePoint.Z);
                    }
                    // Passing the element links the label to it and flags it.
                    CreateLabel(view, selePoint, center, item);
                }
                // This shows even if a label failed, because CreateLabel only logs its errors.
                JtTaskDialog.Show(TaskDialog, "自动标注完成");
            }
            catch (Exception ex)
            {
                ErrorMessage.AddLine(ex.ExceptionMessage());
                UserMessage.AddLine("自动标注失败");
            }
            ErrOutinfo();
        }
        #endregion
        #region 自由标注
        /// <summary>
        /// 自由标注
        /// </summary>
        public void FreeAnnotation()
        {
            try
            {
                // This uses the group left by the last SelectInstance or AutomaticLabeling, not
                // the current list selection; with neither run yet it is null and the catch
                // reports the failure.
                if (instructions.Equals("索引族"))
                {
                    this.indexLeaderEntity.MapName = this.indexLabelForm.Txt_MapName.Text;
                    this.indexLeaderEntity.PracticeName = this.indexLabelForm.Txt_MethodName.Text;
                    this.indexLeaderEntity.Page = this.indexLabelForm.Txt_Page.Text;
                    this.indexLeaderEntity.Number = this.indexLabelForm.Txt_MapNum.Text;
                    this.indexLeaderEntity.MapPractice = this.indexLabelForm.MapPractice.Text;
                }
                else
                {
                    this.indexLeaderEntity.UpText = this.indexLabelForm.Txt_MapName.Text;
                    this.indexLeaderEntity.DownText = this.indexLabelForm.Txt_MethodName.Text;
                }
                if (Doc.ActiveView.SketchPlane == null)
                {
                    Doc.ActiveView.SetSketchPlane(Doc, out  StringBuilder cahtSketch);
                }
                // The first pick is the anchor where the annotation is placed, and the second is
                // the leader's far end.
                var centetPoint = UIDoc.Selection.PickPoint("拾取一个点");
                var selePoint = UIDoc.Selection.PickPoint("拾取一个点");
                // No element is passed, so this label links to nothing and flags nothing.
                CreateLabel(Doc.ActiveView, selePoint, centetPoint);
            }
            catch (Exception ex)
            {
                ErrorMessage.AddLine(ex.ExceptionMessage());
                UserMessage.AddLine("自由标注");
            }
            ErrOutinfo();
        }
        #endregion

        #region 创建标注
        /// <summary>
        /// 创建标注
        /// </summary>
        /// <returns></returns>
        public void CreateLabel(View view, XYZ selePoint, XYZ centetPoint, Element element = null)
        {
            try
            {
                // This leader line runs from the far end to the anchor, and its length feeds L1.
                var line = Line.CreateBound(selePoint, centetPoint);
                // This is the horizontal reference for the plan-view angle.
                var lineUp = Line.CreateBound(centetPoint, centetPoint + XYZ.BasisX);//水平方向的线
                var angle = 0.0;//旋转角度
                if (view.ViewType == ViewType.Section || view.ViewType == ViewType.Elevation)
                {
                    var v = view as ViewSection;
                    // UniteSectionPoint returns null for the Faced_Error and Faced_One cases;
                    // Line.CreateBound then throws, and the catch leaves no label.
                    var cp = UniteSectionPoint(v, selePoint);
                    XYZ center = UniteSectionPoint(v, centetPoint);


                    var normal = v.RightDirection.GetNormal();
                    var point = centetPoint + normal;
                    var viewLine = Line.CreateBound(centetPoint, point);
                    // The angle is measured on the picked line, against the view's right
                    // direction, before that line is replaced.
                    angle = line.GetAngle(viewLine, true, v);
                    // The line is rebuilt from the converted points, so L1 uses their length.
                    line = Line.CreateBound(cp, center);
                }
                else
                {
                    angle = line.GetAngle(lineUp);
                }
                var size = 0.0;
                FamilySymbol famSymbol = null;
                if (instructions.Equals("索引族"))
                {
                    // The first type of the loaded family is used.
                    famSymbol = Doc.GetElement(this.nameAndFamily["索引族"].GetFamilySymbolIds().First()) as FamilySymbol;
                    // The width comes from the longer of the two texts: lengths 2 and 5 give
                    // (5+4)*178 = 1602 before MmToFoot, and equal lengths take the else branch.
                    if (this.indexLeaderEntity.MapName.Length > this.indexLeaderEntity.PracticeName.Length)
                    {
                        size = ((this.indexLeaderEntity.MapName.Length + 4) * 178).MmToFoot();
                    }
                    else
                    {
                        size = ((this.indexLeaderEntity.PracticeName.Length + 4) * 178).MmToFoot();
                    }
                }
                else
                {
                    famSymbol = Doc.GetElement(this.nameAndFamily["引线族"].GetFamilySymbolIds().First()) as FamilySymbol;
                    if (this.indexLeaderEntity.UpText.Length > this.indexLeaderEntity.DownText.Length)
                    {
                        size = ((this.indexLeaderEntity.UpText.Length + 4) * 178).MmToFoot();
                    }
                    else
                    {
                        size = ((this.indexLeaderEntity.DownText.Length + 4) * 178).MmToFoot();
                    }
                }
                // Each label has its own transaction; if something throws before Commit, disposing
                // it rolls back, so no half-set annotation or flag is left.
                using (Transaction trans = new Transaction(Doc, "标注"))
                {
                    trans.Start();
                    // The annotation is placed at the anchor as a view-specific instance in the
                    // active view.
                    var fs = Doc.Create.NewFamilyInstance( centetPoint, famSymbol, Doc.ActiveView) as AnnotationSymbol;
                    // Both lengths are divided by 100 before they are written.
                    fs.GetParameter("L1").Set(line.Length / 100);
                    fs.GetParameter("L2").Set(size / 100);
                    // The angle is converted by AngleToRadian before it is stored.
                    fs.GetParameter("角度").Set(angle.AngleToRadian());
                    if (instructions.Equals("索引族"))
                    {
                        fs.GetParameter("图集编号").Set(this.indexLeaderEntity.Number);
                        fs.GetParameter("图集页码").Set(this.indexLeaderEntity.Page);
                        fs.GetParameter("X").Set(this.indexLeaderEntity.MapName);
                        fs.GetParameter("Y").Set(this.indexLeaderEntity.PracticeName);
                    }
                    else
                    {
                        fs.GetParameter("X").Set(this.indexLeaderEntity.UpText);
                        fs.GetParameter("Y").Set(this.indexLeaderEntity.DownText);
                    }
                    if (element != null)
                    {
                        // The host's id is stored as text on the label, and the host is flagged in
                        // the same transaction, so the two are committed together.
                        fs.GetParameter("索引引线标记").Set(element.Id.IntegerValue.ToString());
                        element.GetParameter("索引引线标注").Set(1);
                    }
                    trans.Commit();
                }
            }
            catch (Exception ex)
            {
                // Only ErrorMessage is filled here, so a failed label is logged but the user is
                // not told.
                ErrorMessage.AddLine(ex.ExceptionMessage());
            }

        }
        #endregion

        #region 获取视图在当前视图的方向
        /// <summary>
        /// 获取视图在当前视图的方向
        /// </summary>
        /// <param name="view"></param>
        /// <param name="point"></param>
        public XYZ UniteSectionPoint(ViewSection view, XYZ point)
        {
            XYZ yLine = null;//反向
            // IsFaced sorts the view's facing into the cases below.
            FacadeDirectionType facadeDirectionType = view.IsFaced();
            switch (facadeDirectionType)
            {
                // The error and Faced_One cases both leave the result null.
                case FacadeDirectionType.Faced_Error:
                    yLine = null;
                    break;
                case FacadeDirectionType.Faced_One:
                    break;
                // Left and right variants make the same call; the YOZ cases pass X and the XOZ
                // cases pass Y.
                case FacadeDirectionType.Faced_YOZ_Left:
                    yLine = point.UniteX(point.X);
                    break;
                case FacadeDirectionType.Faced_XOZ_Right:
                    yLine = point.UniteX(point.Y);
                    break;
                case FacadeDirectionType.Faced_YOZ_Right:
                    yLine = point.UniteX(point.X);
                    break;
                case FacadeDirectionType.Faced_XOZ_Left:
                    yLine = point.UniteX(point.Y);
                    break;
                default:
                    break;
            }
            // Null is returned for any case not handled above.
            return yLine;
        }

        #endregion

        #region outPut
        /// <summary>
        /// 输出错误
        /// </summary>
        public void ErrOutinfo()
        {
            // ErrorMessage goes to the log and UserMessage to a dialog. Both are then cleared
            // every time, so the next action starts empty and nothing is shown twice.
            if (ErrorMessage.Length > 0)
            {
                this.errorLog.Error(ErrorMessage.ToString());
            }
            if (UserMessage.Length > 0)
            {
                JtTaskDialog.Show(TaskDialog, UserMessage.ToString());
            }
            ErrorMessage.Clear();
            UserMessage.Clear();
        }
        #endregion

    }
}
