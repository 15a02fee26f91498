/*
 * Draws annotations for the detail view of a household main-valve pipe connection into the active
 * Revit view. DoWork opens a modeless form and gives it this command and an external-event helper
 * that is already registered. LeadLabel, Dimensioning and PlaceTextAnnotation each read the pipes,
 * floor or pipe accessories visible in the active view and add detail lines, text notes,
 * dimensions or a title family instance. They share the errorMessage and userMessage buffers, and
 * each ends by calling ExportMessage, which logs and shows the buffers and then empties them.
 * Related transactions sit inside a TransactionGroup that is assimilated, so each batch is one
 * undo step.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.ResidentialWaterMonomer.AidedMark.TotalValveHome.Form;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Definition;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.RevitCommon.SelectionFilter;
using Spire.Doc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.TotalValveHome.Cmd
{

    /// <summary>
    /// 说明 ：入户总阀门接管大样图/入户总阀门接管大样图
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class TotalValveCmd : YjBaseCommand
    {
        // 日志帮助类
        private DebugLog errorLog = new DebugLog("入户总阀门接管大样图", SoftWareType.CIVIL);
        /// <summary>
        /// 输出错误报告信息
        /// </summary>
        private StringBuilder errorMessage = new StringBuilder();
        /// <summary>
        /// 输出弹窗提醒消息
        /// </summary>
        private StringBuilder userMessage = new StringBuilder();
        // 执行器
        ExternalEventUtil eventLayoutFurniture;

        /// <summary>
        /// Exposes the command data saved by DoWork; it stays null until DoWork has run.
        /// </summary>
        public ExternalCommandData CmdData
        {
            get { return cmdData; }
        }

        private ExternalCommandData cmdData = null;

        //视图名称
        public string viewName = "入户总阀门接管大样图";

        //视图比例
        public List<string> ratios = new List<string>();
        /// <summary>
        /// Filled by PlaceTextAnnotation as "1:" plus the active view's scale text. It is also used
        /// to work out the length of the title line.
        /// </summary>
        public string viewScale = "";

        /// <summary>
        /// Returns Succeeded as soon as the form is shown. Because the window is modeless, the
        /// annotation methods run later, once Revit has regained control.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {

            cmdData = commandData;
            // The candidate scale strings are rebuilt on every run, so an earlier run's list is
            // replaced.
            ratios = new List<string>() { "1:5", "1:10", "1:20", "1:50", "1:100", "1:200", "1:500" };
            eventLayoutFurniture = new ExternalEventUtil();
            // Registration happens before the form is built, so the form gets a ready helper. A
            // modeless window cannot change the document directly; Revit requires such edits to go
            // through an external event.
            eventLayoutFurniture.RegisterEvent();//注册

            TotalValveForm window = new TotalValveForm(this, eventLayoutFurniture);

            ObnoRex.RevitCommon.ParentWindowHandle.ParentWPFOwner.SetWinOwner(window);//获取revit窗口句柄，设置为弹出窗体owner
            // Manual startup location makes WPF honor the Left and Top values set below, placing
            // the window 20 px from the left and 180 px from the top.
            window.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            //对象初始化                                                                           
            window.Left = 20;
            window.Top = 180;
            window.Show();
            return Result.Succeeded;
        }

        /// <summary>
        /// 引线标注
        /// </summary>
        public void LeadLabel()
        {
            // Every step runs inside this try, so any exception is added to the message buffers
            // instead of escaping. For example, First() throws on a view with no vertical pipe or
            // no floor.
            try
            {

                // curView is null when the active view is not a section view; it is passed on
                // unchanged to GetInterPoint.
                ViewSection curView = Doc.ActiveView as ViewSection;
                XYZ viewDirection = Doc.ActiveView.ViewDirection;
                //获取视图垂直方向
                List<XYZ> verticalVec = viewDirection.GetVertical();
                //管道排序
                List<Pipe> pipes = Doc.GetElementsByClassAndCategory<Pipe>(BuiltInCategory.OST_PipeCurves, Doc.ActiveView.Id)
                    .Where(x => !x.GetCurve().GetLine().Direction.GetNormal().IsVectorsEqual(new XYZ(0, 0, 1)))
                    .OrderBy(x => x.GetCurve().GetLine().GetEvaluate().Z)
                    .ToList();
                // pipeLines holds the pipes whose normalized direction compares equal to (0,0,1)
                // (the risers). pipes holds the others, sorted by midpoint Z, so pipes.First() is
                // the lowest horizontal pipe.
                List<Pipe> pipeLines = Doc.GetElementsByClassAndCategory<Pipe>(BuiltInCategory.OST_PipeCurves, Doc.ActiveView.Id)
                    .Where(x => x.GetCurve().GetLine().Direction.GetNormal().IsVectorsEqual(new XYZ(0, 0, 1))).ToList();
                // The label text is the name of the pipe type read from the first riser's "类型 ID"
                // parameter.
                string pipeTypeName = Doc.GetElement(pipeLines.First().GetParameter("类型 ID").AsElementId()).Name;
                // The horizontal leader length is 50 mm per character. For example, a 6-character
                // type name gives 300 mm, converted to feet.
                double textLength = pipeTypeName.Length * 50.MmToFoot();//50mm 文字高度
                //2条交点线
                XYZ pipeMidPoint = pipeLines.First().GetCurve().GetLine().GetEvaluate();

                // Despite its name, intersectPoint holds a direction. It ends up as one of the two
                // directions from GetVertical.
                XYZ intersectPoint = null;
                //交点线
                Line line1 = Line.CreateBound(pipeMidPoint, pipeMidPoint.GetExtendPoint(verticalVec[0], 10));
                //交点线
                Line line2 = Line.CreateBound(pipeMidPoint, pipeMidPoint.GetExtendPoint(verticalVec[1], 10));
                //最后一根管道
                Line LastPipeLine = pipeLines.Last().GetCurve().GetLine();
                // Two probes run 10 feet from the first riser's midpoint, one along each
                // perpendicular direction, and each is tested against the last riser.
                XYZ linePoint = line1.GetInterPoint(LastPipeLine, false, curView);
                XYZ linePoint2 = line2.GetInterPoint(LastPipeLine, false, curView);
                //检查交点线，连接位置
                if (linePoint != null)
                {
                    // If the probe along verticalVec[0] meets the last riser, the leader runs the
                    // other way (verticalVec[1]). If the second probe meets it, the leader runs
                    // along verticalVec[0]. When both hit, the second check wins; when neither
                    // hits, intersectPoint stays null.
                    intersectPoint = verticalVec[1];
                }
                if (linePoint2 != null)
                {
                    intersectPoint = verticalVec[0];
                }
                //获取线端点
                XYZ endPoint = pipeMidPoint.GetExtendPoint(intersectPoint, 100.MmToFoot())
                    .GetExtendPoint(new XYZ(0, 0, 1), 100.MmToFoot());

                //文本
                XYZ textPoint = endPoint.GetExtendPoint(intersectPoint, textLength);
                //线
                Line endPointLine = Line.CreateBound(pipeMidPoint, endPoint);
                //线
                Line endPointLine2 = Line.CreateBound(endPoint, textPoint);



                //文字
                //获取二维文字类型
                TextNoteType noteType = Doc.DFTextNode(out StringBuilder _, textHeight: 2.0, fontType: FontType.Type_chinese_fs);

                // The two transactions below are merged by Assimilate into one undo step named
                // 引线标注.
                using (TransactionGroup trans = new TransactionGroup(Doc, "引线标注"))
                {
                    trans.Start();
                    using (Transaction transaction = new Transaction(Doc, "引线"))
                    {
                        transaction.Start();
                        //引线
                        Doc.Create.NewDetailCurve(Doc.ActiveView, endPointLine)
                            .SetLineColor(Doc, "引线", new Color(0, 238, 0));
                        Doc.Create.NewDetailCurve(Doc.ActiveView, endPointLine2)
                            .SetLineColor(Doc, "引线", new Color(0, 238, 0));
                        transaction.Commit();
                    }

                    // 创建
                    XYZ textPoint2 = null;
                    // When the leader runs along verticalVec[0], the text anchor sits 125 mm above
                    // the elbow point. Otherwise it sits 125 mm above the far end of the
                    // horizontal segment.
                    if (intersectPoint.IsEqual(verticalVec[0], 0.001))
                    {
                        textPoint2 = endPoint.GetExtendPoint(new XYZ(0, 0, 1), 125.MmToFoot());
                    }
                    else
                    {
                        textPoint2 = textPoint.GetExtendPoint(new XYZ(0, 0, 1), 125.MmToFoot());
                    }
                    using (Transaction transaction = new Transaction(Doc, "创建文字"))
                    {
                        transaction.Start();
                        TextNote textNote = TextNote.Create(Doc, Doc.ActiveView.Id, textPoint2
                        , pipeTypeName, noteType.Id);
                        // These calls change the shared TextNoteType through Symbol, not the
                        // single note. The same noteType is used again for the 垫层 and 结构层 notes
                        // further down. The first two values set yes/no parameters, and the text
                        // size is set to 1.5 mm.
                        textNote.Symbol.GetParameter("显示边框").Set(0);
                        textNote.Symbol.GetParameter("背景").Set(1);
                        textNote.Symbol.GetParameter("颜色").Set(65280);
                        textNote.Symbol.GetParameter("文字大小").Set(1.5.MmToFoot());
                        transaction.Commit();
                    }
                    trans.Assimilate();
                }

                //楼板层标注
                List<Floor> floors = Doc.GetElementsByClassAndCategory<Floor>(BuiltInCategory.OST_Floors, Doc.ActiveView.Id).ToList();
                // Only the first floor found in the view is annotated.
                Floor floor = floors.First();
                //楼板整体厚度
                double totalWidth = floor.GetParameter("厚度").AsDouble();
                FloorType ftype = floor.FloorType;
                CompoundStructure compoundStructure = ftype.GetCompoundStructure();
                IList<CompoundStructureLayer> layers = compoundStructure.GetLayers();
                // The loop breaks after one pass, so this holds the width of the first layer in
                // the compound structure. It stays 0 if there are no layers.
                double lastLayerWidth = 0.0;//第一层的厚度
                foreach (CompoundStructureLayer note in layers)
                {
                    lastLayerWidth = note.Width;
                    break;
                }
                // The break leaves only the inner face loop, so a later solid with an
                // upward-facing face replaces topLine from an earlier one.
                Line topLine = null;
                foreach (GeometryObject gobj in floor.get_Geometry(JtOptions.SetOptions(true, true, ViewDetailLevel.Undefined, Doc.ActiveView)))
                {
                    Solid solid = gobj as Solid;
                    if (solid != null)
                    {
                        foreach (PlanarFace face in solid.Faces)
                        {
                            if (face.FaceNormal.IsEqual(new XYZ(0, 0, 1), 0.001))
                            {
                                topLine = face.GetCurve().GetLine();
                                break;
                            }

                        }
                    }
                }
                // The lowest horizontal pipe's midpoint is projected onto the floor's top line to
                // get the floor-top Z. X and Y are then replaced by the center of the floor's
                // bounding box.
                XYZ linePoint3 = pipes.First().GetCurve().GetLine().GetEvaluate();
                linePoint3 = topLine.Project(linePoint3).XYZPoint;
                var boundingBoxs = floor.get_BoundingBox(Doc.ActiveView);
                //获取楼板中点
                var midPoint = Line.CreateBound(boundingBoxs.Min, boundingBoxs.Max).GetEvaluate();
                linePoint3 = new XYZ(midPoint.X, midPoint.Y, linePoint3.Z);
                //再检查交点线，连接位置
                line1 = Line.CreateBound(linePoint3, pipeMidPoint.GetExtendPoint(verticalVec[0], 10));
                //交点线
                line2 = Line.CreateBound(linePoint3, pipeMidPoint.GetExtendPoint(verticalVec[1], 10));
                intersectPoint = null;
                // The same direction rule as for the pipe label is applied again, now probing from
                // the floor point and passing true to GetInterPoint.
                linePoint = line1.GetInterPoint(LastPipeLine, true, curView);
                linePoint2 = line2.GetInterPoint(LastPipeLine, true, curView);
                //检查交点线，连接位置
                if (linePoint != null)
                {
                    intersectPoint = verticalVec[1];
                }
                if (linePoint2 != null)
                {
                    intersectPoint = verticalVec[0];
                }
                //层线在底下 第二层为结构层，属于参照层，直接到楼板面
                linePoint3 = linePoint3.GetExtendPoint(new XYZ(0, 0, -1), lastLayerWidth / 2);
                //运算 上部文字
                linePoint3 = linePoint3.GetExtendPoint(verticalVec[0], 100.MmToFoot());
                // The upper leader rises 200 mm and then runs 200 mm along the chosen direction;
                // its text is 垫层.
                XYZ middleText = linePoint3.GetExtendPoint(new XYZ(0, 0, 1), 200.MmToFoot());
                XYZ middleText2 = middleText.GetExtendPoint(intersectPoint, 200.MmToFoot());
                //线 
                Line topPoint = Line.CreateBound(linePoint3, middleText);
                Line topPoint2 = Line.CreateBound(middleText, middleText2);

                //垫层尺寸标注
                linePoint3 = linePoint3.GetExtendPoint(new XYZ(0, 0, -1), (totalWidth - lastLayerWidth) / 2 + lastLayerWidth);
                XYZ middleText3 = linePoint3.GetExtendPoint(new XYZ(0, 0, -1), (totalWidth - lastLayerWidth) / 2 + 100.MmToFoot());
                XYZ middleText4 = middleText3.GetExtendPoint(intersectPoint, 200.MmToFoot());
                Line topPoint3 = Line.CreateBound(linePoint3, middleText3);
                Line topPoint4 = Line.CreateBound(middleText3, middleText4);

                //文本位置
                XYZ bottomText = null;
                XYZ bottomText2 = null;
                // As with the pipe label, the direction decides the anchors. For verticalVec[0],
                // 垫层 sits 125 mm above the upper elbow and 结构层 10 mm below the lower elbow.
                // Otherwise both anchor at the ends of the horizontal segments.
                if (intersectPoint.IsEqual(verticalVec[0], 0.001))
                {
                    bottomText = middleText.GetExtendPoint(new XYZ(0, 0, 1), 125.MmToFoot());
                    bottomText2 = middleText3.GetExtendPoint(new XYZ(0, 0, -1), 10.MmToFoot());
                }
                else
                {
                    bottomText = middleText2.GetExtendPoint(new XYZ(0, 0, 1), 125.MmToFoot());
                    bottomText2 = middleText4.GetExtendPoint(new XYZ(0, 0, -1), 10.MmToFoot());
                }

                string cushion = "垫层";
                string structure = "结构层";
                using (TransactionGroup trans = new TransactionGroup(Doc, "引线标注"))
                {
                    trans.Start();
                    using (Transaction transaction = new Transaction(Doc, "创建文字"))
                    {
                        transaction.Start();
                        //创建文字
                        TextNote textNote2 = TextNote.Create(Doc, Doc.ActiveView.Id, bottomText
                        , cushion, noteType.Id);

                        // These set the same type parameters on the same noteType that the first
                        // label already changed.
                        textNote2.Symbol.GetParameter("显示边框").Set(0);
                        textNote2.Symbol.GetParameter("背景").Set(1);
                        textNote2.Symbol.GetParameter("颜色").Set(65280);
                        textNote2.Symbol.GetParameter("文字大小").Set(1.5.MmToFoot());

                        TextNote textNote3 = TextNote.Create(Doc, Doc.ActiveView.Id, bottomText2
                        , structure, noteType.Id);

                        textNote3.Symbol.GetParameter("显示边框").Set(0);
                        textNote3.Symbol.GetParameter("背景").Set(1);
                        textNote3.Symbol.GetParameter("颜色").Set(65280);
                        textNote3.Symbol.GetParameter("文字大小").Set(1.5.MmToFoot());
                        transaction.Commit();
                    }
                    using (Transaction transaction = new Transaction(Doc, "引线"))
                    {
                        transaction.Start();

                        //引线
                        Doc.Create.NewDetailCurve(Doc.ActiveView, topPoint)
                            .SetLineColor(Doc, "引线", new Color(0, 238, 0));
                        Doc.Create.NewDetailCurve(Doc.ActiveView, topPoint2)
                            .SetLineColor(Doc, "引线", new Color(0, 238, 0));
                        Doc.Create.NewDetailCurve(Doc.ActiveView, topPoint3)
                           .SetLineColor(Doc, "引线", new Color(0, 238, 0));
                        Doc.Create.NewDetailCurve(Doc.ActiveView, topPoint4)
                            .SetLineColor(Doc, "引线", new Color(0, 238, 0));
                        transaction.Commit();
                    }
                    trans.Assimilate();

                }
            }
            catch (Exception ex)
            {
                // The full exception text goes to the error log and a short failure notice goes to
                // the user. ExportMessage below runs on success too and does nothing when both
                // buffers are empty.
                errorMessage.AddLine(ex.ExceptionMessage());
                userMessage.AddLine("引线标注失败");
            }
            this.ExportMessage();
        }


        /// <summary>
        /// 尺寸标注
        /// </summary>
        public void Dimensioning()
        {

            try
            {
                XYZ viewDirection = Doc.ActiveView.ViewDirection;
                //获取视图垂直方向
                List<XYZ> verticalVec = viewDirection.GetVertical();

                List<FamilyInstance> valves = Doc.GetElementsByClassAndCategory<FamilyInstance>(BuiltInCategory.OST_PipeAccessory, Doc.ActiveView.Id);
                // With no pipe accessory in the view, no dimension is made; only the dialog is
                // shown.
                if (valves.Count != 0)
                {
                    //找到任意属于管道支路的阀门
                    FamilyInstance firstValve = valves.First();
                    //找点位,找到阀门的中心点
                    XYZ valveCenterPoint = (firstValve.Location as LocationPoint).Point;
                    //获取楼板
                    Floor floor = Doc.GetElementsByClassAndCategory<Floor>(BuiltInCategory.OST_Floors, Doc.ActiveView.Id).First();

                    //获取在同一根立管下的管道
                    List<Pipe> vaildPipe = Doc.GetElementsByClassAndCategory<Pipe>(BuiltInCategory.OST_PipeCurves, Doc.ActiveView.Id)
                    .Where(x => x.GetCurve().GetLine().Direction.GetNormal().IsVectorsEqual(new XYZ(0, 0, 1))).ToList();
                    //获取非竖向的管道并按高度排序
                    List<Pipe> orderPipe = Doc.GetElementsByClassAndCategory<Pipe>(BuiltInCategory.OST_PipeCurves, Doc.ActiveView.Id)
                    .Where(x => !x.GetCurve().GetLine().Direction.GetNormal().IsVectorsEqual(new XYZ(0, 0, 1)))
                    .OrderBy(x => x.GetCurve().GetLine().GetEvaluate().Z)
                    .ToList();
                    //取Z轴值最小的支路线,创建尺寸标注
                    //尺寸标注1 楼板顶面到支管
                    Line horDimentLine = Line.CreateBound(orderPipe.First().GetCurve().GetLine().GetEvaluate(),
                    orderPipe.First().GetCurve().GetLine().GetEvaluate().GetExtendPoint(new XYZ(0, 0, 1), 1));
                    //判断Z轴一样的管道
                    double midNumber = Math.Round((valveCenterPoint.Z), 5);
                    // A horizontal pipe is picked when its midpoint Z, rounded to 5 decimals,
                    // equals the valve center Z. If none matches, dimentPipe stays null and only
                    // the floor face is referenced.
                    Pipe dimentPipe = null;//尺寸标注找到的管道
                    foreach (Pipe pipe in orderPipe)
                    {
                        if (Math.Round(pipe.GetCurve().GetLine().GetEvaluate().Z, 5).Equals(midNumber))
                        {
                            dimentPipe = pipe;
                            break;
                        }
                    }
                    //引用
                    ReferenceArray references = new ReferenceArray();
                    //引用管道与楼板顶面
                    if (dimentPipe != null)
                        references.Append(new Reference(dimentPipe));
                    // The first top-face reference of the floor is the second reference of the
                    // floor-to-pipe dimension. The dimension's line is the vertical 1-foot line
                    // from the lowest horizontal pipe's midpoint.
                    IList<Reference> faceRefs = HostObjectUtils.GetTopFaces(floor);
                    references.Append(faceRefs.First());
                    //获取尺寸标注类型
                    DimensionType dimensionType = Doc.DFDimensionType(out StringBuilder sb);
                    // Messages reported while getting the dimension type are shown to the user
                    // before any dimension is created.
                    if (sb.Length > 0)
                        JtTaskDialog.Show(TaskDialog, sb.ToString());//输出弹窗
                    //2个引用尺寸标注
                    if (references.Size >= 2)
                    {
                        using (Transaction transaction = new Transaction(Doc, "尺寸标注"))
                        {
                            transaction.Start();
                            Doc.Create.NewDimension(Doc.ActiveView, horDimentLine, references, dimensionType);
                            transaction.Commit();
                        }
                    }
                    //尺寸标注2
                    valveCenterPoint = valveCenterPoint.GetExtendPoint(new XYZ(0, 0, 1), 150.MmToFoot());
                    // The second dimension line starts 150 mm above the valve center and runs 1
                    // foot along verticalVec[0]. It measures between the first and last riser.
                    Line dimentLine = Line.CreateBound(valveCenterPoint, valveCenterPoint.GetExtendPoint(verticalVec[0], 1));
                    ReferenceArray references2 = new ReferenceArray();
                    //引用
                    references2.Append(new Reference(vaildPipe.First()));
                    // With only one riser, both references point to the same pipe.
                    references2.Append(new Reference(vaildPipe.Last()));
                    if (references2.Size >= 2)
                    {
                        using (Transaction transaction = new Transaction(Doc, "尺寸标注"))
                        {
                            transaction.Start();
                            Doc.Create.NewDimension(Doc.ActiveView, dimentLine, references2, dimensionType);
                            transaction.Commit();
                        }
                    }
                }
                else
                {
                    TaskDialog.Show("温馨提示", "没有阀门无法创建尺寸标注");
                }

            }
            catch (Exception ex)
            {
                errorMessage.AddLine(ex.ExceptionMessage());
                userMessage.AddLine("尺寸标注失败");
            }
            this.ExportMessage();
        }

        /// <summary>
        /// 图名标注放置
        /// </summary>
        public void PlaceTextAnnotation()
        {
            //找到任意属于管道支路的阀门
            FamilyInstance firstValve = Doc.GetElementsByClassAndCategory<FamilyInstance>(BuiltInCategory.OST_PipeAccessory, Doc.ActiveView.Id).FirstOrDefault();
            // This early return happens before the try, so ExportMessage is not called. The family
            // lookup and load below are also outside the try.
            if (firstValve == null)
            {
                TaskDialog.Show("温馨提示", "没有阀门无法放置图名标注");
                return;
            }
            //找点位,找到阀门的中心点
            XYZ valveCenterPoint = (firstValve.Location as LocationPoint).Point;
            // Example: a VIEW_SCALE value text of "50" gives "1:50".
            this.viewScale = "1:" + Doc.ActiveView.GetParameter(BuiltInParameter.VIEW_SCALE).AsValueString();
            //标题点
            XYZ labelPoint = valveCenterPoint.GetExtendPoint(new XYZ(0, 0, -1), 1500.MmToFoot());
            //获取文字族
            Family txtFamily = null;
            //布置标签
            List<Family> markFamilies = Doc.GetElementsByClassAndCategory<Family>(BuiltInCategory.INVALID, null)
                .Where(x => x.Name.Equals("图名标注")).ToList();
            // A family already in the document named exactly 图名标注 is reused. Otherwise the .rfa
            // file under the program's FamilyLib folder is loaded.
            if (markFamilies.Count > 0)//里面有族就用已有的
            {
                txtFamily = markFamilies.First();
            }
            else//如果没有从族库文件夹中读取
            {
                string rfaPath = null;
                rfaPath = $"{BPath.ProgramPath}\\FamilyLib\\2018\\WaterHeater\\DF-图名标注.rfa";
                //载入族 获取族对象
                txtFamily = Doc.Load("DF-图名标注", rfaPath, out StringBuilder sb);
            }
            try
            {
                using (TransactionGroup transGroup = new TransactionGroup(Doc, "图名标注"))
                {
                    transGroup.Start();
                    //prepare variables
                    ElementId symbolId = txtFamily.GetFamilySymbolIds().First();
                    FamilySymbol txtSymbol = Doc.GetElement(symbolId) as FamilySymbol;

                    // Example: a 10-character view name and "1:50" give 10×5 + 4×5 = 70. This is
                    // then treated as millimetres for the line length.
                    double TextAnnotationLength = viewName.Length * 5 + viewScale.Length * 5;

                    //prepare method 'NewFamilyInstance', placement based on a host and on a line of element
                    FamilyInstance ins = null;
                    using (Transaction transaction = new Transaction(Doc, "布置"))
                    {
                        transaction.Start();
                        // Revit requires a symbol to be activated before an instance of it can be
                        // placed.
                        if (!txtSymbol.IsActive)
                        {
                            txtSymbol.Activate();
                        }
                        // Passing the view makes the title a view-specific annotation, placed 1500
                        // mm below the valve center.
                        ins = Doc.Create.NewFamilyInstance(labelPoint, txtSymbol, Doc.ActiveView);
                        transaction.Commit();
                    }
                    using (Transaction transaction = new Transaction(Doc, "修改"))
                    {
                        transaction.Start();
                        //修改属性
                        ins.GetParameters("图名").First().Set(viewName);
                        ins.GetParameters("比例").First().Set(viewScale);
                        ins.GetParameters("标注类型").First().Set(0);
                        ins.GetParameter("线长").Set(TextAnnotationLength.MmToFoot());
                        // The green color is applied as an override in the active view only.
                        ins.Id.SetColor(new Color(0, 238, 0), Doc.ActiveView);

                        transaction.Commit();
                    }
                    transGroup.Assimilate();
                }
            }
            catch (Exception ex)
            {
                errorMessage.AddLine(ex.ExceptionMessage());
                userMessage.AddLine("图名标注放置失败");
            }
            this.ExportMessage();
        }

        /// <summary>
        /// 导出消息
        /// </summary>
        public void ExportMessage()
        {
            //输出错误日志
            if (errorMessage.Length > 0)
            {
                // Collected exception texts go to the log created for this command.
                errorLog.Error(errorMessage.ToString());
            }
            //输出反馈信息
            if (userMessage.Length > 0)
            {
                JtTaskDialog.Show(TaskDialog, userMessage.ToString());
            }
            // Both buffers are cleared after each export, so the next annotation method reports
            // only its own messages.
            errorMessage.Clear();
            userMessage.Clear();
        }

    }
}
