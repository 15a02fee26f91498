/*
 * Draws a water-tank section annotation in the active section view. DoWork only registers an
 * external event and opens a modeless WaterTankForm, handing it this command, the document and
 * that event, then returns. The drawing work happens later in LeadLabel. LeadLabel places a title
 * block, then finds the tank, draws green detail lines at fixed heights above the tank bottom,
 * dimensions them, and adds leader lines with text. It then follows the tank's connectors to label
 * a flowmeter, a ball valve, wastewater pipes and an elevation point. Failures are collected in
 * two shared StringBuilders, which ExportMessage logs or shows and then clears.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.ResidentialWaterMonomer.AidedMark.FireWaterTank.Entity;
using ObnoRex.ResidentialWaterMonomer.AidedMark.FireWaterTank.Form;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.entity;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.RevitCommon.ParentWindowHandle;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.FireWaterTank.Cmd
{
    //高位消防水箱剖面图

    [Transaction(TransactionMode.Manual)]
    public class FireWaterTankCmd : YjBaseCommand
    {
        //日志
        DebugLog errorLog = new DebugLog("高位消防水箱剖面图", SoftWareType.RasService);
        /// <summary>
        /// Holds technical error text for the log. LeadLabel reassigns this field through an out
        /// argument, so any earlier content is replaced before new errors are appended.
        /// </summary>
        private StringBuilder errorMessage = new StringBuilder();
        /// <summary>
        /// Holds the short message shown to the user. ExportMessage empties it after displaying it.
        /// </summary>
        private StringBuilder userMessage = new StringBuilder();

        /// <summary>
        /// Set on every DoWork call and exposed read-only through CmdData.
        /// </summary>
        private ExternalCommandData cmdData = null;
        public ExternalCommandData CmdData { get => cmdData; }
        //其他准备工作
        private ExternalEventUtil eventLayoutFurniture;

        /// <summary>
        /// Registers the external event before building the form, because the form receives that
        /// instance. Show makes the window modeless, so this method returns Succeeded while the
        /// window stays open.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            eventLayoutFurniture = new ExternalEventUtil();
            eventLayoutFurniture.RegisterEvent();

            cmdData = commandData;

            WaterTankForm window = new WaterTankForm(this, Doc, eventLayoutFurniture);
            window.SetWinOwner();
            // Manual placement is required, otherwise Left and Top are ignored; the window opens
            // 20 by 180 from the screen origin.
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = 20;
            window.Top = 180;
            window.Show();
            return Result.Succeeded;
        }

        /// <summary>
        /// 切换指定图元的隐藏状态
        /// </summary>
        /// <param name="viewSection">剖面视图</param>
        /// <param name="elements">图元</param>
        public void HiddenElement(ViewSection viewSection, List<Element> elements)
        {
            // Elements are toggled one by one, so a list that mixes hidden and visible elements
            // flips each element's own state. Elements that cannot be hidden in this view are
            // skipped. HideElements and UnhideElements change the model, so the caller must
            // already have an open transaction.
            foreach (Element element in elements)
            {
                if (element.CanBeHidden(viewSection))
                {
                    List<ElementId> ids = new List<ElementId>();
                    ids.Add(element.Id);
                    if (element.IsHidden(viewSection))
                    {
                        viewSection.UnhideElements(ids);
                    }
                    else
                    {
                        viewSection.HideElements(ids);
                    }
                }
            }
        }


        /// <summary>
        /// 引线标注
        /// </summary>
        public void LeadLabel()
        {
            // The title annotation is created in its own transaction before the group starts. It
            // therefore stays in the model even when no tank is found below.
            try
            {
                FigureNameAnnotation();
                using (TransactionGroup transGroup = new TransactionGroup(Doc, "创建"))
                {
                    transGroup.Start();

                    // The out argument replaces the errorMessage field with the builder returned
                    // by JtText.DFTextNode.
                    TextNoteType textNoteType = JtText.DFTextNode(Doc, out errorMessage, 0.5, FontType.Little);

                    StringBuilder dimensionMessage;
                    DimensionType dimensionType = JtDimension.DFDimensionType(Doc, out dimensionMessage);

                    ViewSection viewSection = Doc.ActiveView as ViewSection;
                    // Takes the first fire-alarm-category family instance visible in this view
                    // whose family name contains "消防水箱". Any others are ignored.
                    FamilyInstance waterTank = JtFilter.GetElementsByClassAndCategory<FamilyInstance>(Doc, BuiltInCategory.OST_FireAlarmDevices, viewSection.Id).Where(x => x.Symbol.FamilyName.Contains("消防水箱")).FirstOrDefault();

                    if (waterTank == null)
                    {
                        JtTaskDialog.Show(TaskDialog, "视图中不存在水箱");
                        // Returning here disposes the unfinished transaction group, which Revit
                        // rolls back. It also skips the ExportMessage call at the end of the
                        // method.
                        return;
                    }

                    // The tank's "偏移" parameter, in Revit internal feet. It is subtracted from
                    // every label height below.
                    double offsetZ = waterTank.GetParameter("偏移").AsDouble();

                    XYZ minPoint = waterTank.get_BoundingBox(viewSection).Min;//最低点

                    // The max corner is dropped to the min Z, so the line runs horizontally along
                    // the tank bottom.
                    XYZ maxPoint = JtXYZ.UniteZ(waterTank.get_BoundingBox(viewSection).Max, minPoint.Z);//最高点

                    // The coordinate along the view depth is zeroed: Y for north/south views, X
                    // for east/west views. Views in any other direction keep the bounding-box
                    // values.
                    if (JtView.IsNorth(viewSection) || JtView.IsSouth(viewSection))
                    {
                        maxPoint = new XYZ(maxPoint.X, 0, minPoint.Z);

                        minPoint = new XYZ(minPoint.X, 0, minPoint.Z);
                    }
                    else if (JtView.IsWest(viewSection) || JtView.IsEast(viewSection))
                    {
                        maxPoint = new XYZ(0, maxPoint.Y, minPoint.Z);

                        minPoint = new XYZ(0, minPoint.Y, minPoint.Z);
                    }




                    Line line = Line.CreateBound(minPoint, maxPoint);


                    // The subtraction is done in feet and the result is converted back to
                    // millimetres, the same unit as the plain 350 passed for ifoLine. For example,
                    // an offset of 500 mm places baseLine 2150 - 500 = 1650 mm above the bottom
                    // line.
                    Line baseLine = JtCurve.GetLine(JtCurve.OffsetCurve(line, XYZ.BasisZ, JtUnitConversion.FootToMm(JtUnitConversion.MmToFoot(2150) - offsetZ)));


                    Line topLine = JtCurve.GetLine(JtCurve.OffsetCurve(line, XYZ.BasisZ, JtUnitConversion.FootToMm(JtUnitConversion.MmToFoot(2200) - offsetZ)));
                    Line superHighLine = JtCurve.GetLine(JtCurve.OffsetCurve(line, XYZ.BasisZ, JtUnitConversion.FootToMm(JtUnitConversion.MmToFoot(2250) - offsetZ)));

                    Line lowLine = JtCurve.GetLine(JtCurve.OffsetCurve(line, XYZ.BasisZ, JtUnitConversion.FootToMm(JtUnitConversion.MmToFoot(2300) - offsetZ)));

                    // Unlike the four level lines, this line is not corrected by the tank offset.
                    Line ifoLine = JtCurve.GetLine(JtCurve.OffsetCurve(line, XYZ.BasisZ, 350));

                    //创建底部线参照线
                    JtDocument.CreateCurveByLines(Doc, baseLine, viewSection, "高位水箱", new Autodesk.Revit.DB.Color(0, 255, 0), -1);

                    //创建溢水管参照线
                    DetailCurve overFlowRefLine = JtDocument.CreateCurveByLines(Doc, topLine, viewSection, "高位水箱", new Autodesk.Revit.DB.Color(0, 255, 0), -1);

                    //创建报警水位参照线
                    JtDocument.CreateCurveByLines(Doc, superHighLine, viewSection, "高位水箱", new Autodesk.Revit.DB.Color(0, 255, 0), -1);

                    //创建高度线参照线
                    DetailCurve higLine = JtDocument.CreateCurveByLines(Doc, lowLine, viewSection, "高位水箱", new Autodesk.Revit.DB.Color(0, 255, 0), -1);


                    //创建有效水深指示线参照线
                    DetailCurve enableRefLine = JtDocument.CreateCurveByLines(Doc, ifoLine, viewSection, "高位水箱", new Autodesk.Revit.DB.Color(0, 255, 0), -1);

                    // First dimension string: the tank's bottom and overflow references from its
                    // family, plus the 350 line.
                    ReferenceArray referenceArray = new ReferenceArray();
                    Reference reference1 = waterTank.GetReferenceByName("底部参照线");

                    Reference overFlowLine = waterTank.GetReferenceByName("溢水管参照线");
                    referenceArray.Append(reference1);
                    referenceArray.Append(overFlowLine);
                    referenceArray.Append(new Reference(enableRefLine));

                    // Second string: from the 350 line to the 2200 line.
                    ReferenceArray referenceArray1 = new ReferenceArray();
                    referenceArray1.Append(new Reference(enableRefLine));
                    referenceArray1.Append(new Reference(overFlowRefLine));

                    // Third string: from the 2300 line to the tank's "顶部参照线" reference.
                    ReferenceArray referenceArray2 = new ReferenceArray();
                    referenceArray2.Append(new Reference(higLine));
                    Reference superHighRef = waterTank.GetReferenceByName("顶部参照线");
                    referenceArray2.Append(superHighRef);

                    // Both points are pushed one unit off the start of their lines, so the
                    // diagonal leader below starts outside the tank outline.
                    XYZ extendPoint1 = JtXYZ.GetExtendPoint(ifoLine.GetEndPoint(0), JtXYZ.GetNormal(ifoLine.Direction), 1);

                    XYZ extendPoint = JtXYZ.GetExtendPoint(baseLine.GetEndPoint(0), JtXYZ.GetNormal(baseLine.Direction), 1);

                    XYZ parPoint = JtCurve.GetEvaluate(Line.CreateBound(extendPoint1, extendPoint));

                    // The leader goes one unit up and one unit back against the line direction.
                    // parLine1 then continues one more unit horizontally as the tail that carries
                    // the text.
                    Line parLine = Line.CreateBound(parPoint, JtXYZ.GetExtendPoint(JtXYZ.GetExtendPoint(parPoint, XYZ.BasisZ, 1), JtXYZ.GetNormal(ifoLine.Direction).Negate(), 1));
                    Line parLine1 = Line.CreateBound(parLine.GetEndPoint(1), JtXYZ.GetExtendPoint(parLine.GetEndPoint(1), JtXYZ.GetNormal(ifoLine.Direction).Negate(), 1));

                    //创建垂直线段参照线
                    JtDocument.CreateCurveByLines(Doc, parLine, viewSection, "高位水箱", new Autodesk.Revit.DB.Color(0, 255, 0), -1);
                    JtDocument.CreateCurveByLines(Doc, parLine1, viewSection, "高位水箱", new Autodesk.Revit.DB.Color(0, 255, 0), -1);

                    //水深文字
                    JtText.CreateCenterTextNode(Doc, JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(parLine1), XYZ.BasisZ, 0.3), "有效水位", viewSection, textNoteType);

                    // NewDimension is the one call here wrapped in an explicit transaction. The
                    // three dimension lines are vertical and sit at different horizontal
                    // positions, so the strings do not overlap.
                    using (Transaction trans = new Transaction(Doc, "创建"))
                    {
                        trans.Start();
                        Doc.Create.NewDimension(viewSection, Line.CreateBound(JtXYZ.GetExtendPoint(ifoLine.GetEndPoint(1), JtXYZ.GetNormal(ifoLine.Direction).Negate(), 1), JtXYZ.GetExtendPoint(ifoLine.GetEndPoint(1), XYZ.BasisZ, 1)), referenceArray, dimensionType);
                        Doc.Create.NewDimension(viewSection, Line.CreateBound(extendPoint1, JtXYZ.GetExtendPoint(extendPoint1, XYZ.BasisZ, 1)), referenceArray1, dimensionType);
                        Doc.Create.NewDimension(viewSection, Line.CreateBound(JtXYZ.GetExtendPoint(extendPoint1, JtXYZ.GetNormal(ifoLine.Direction), 0.5), JtXYZ.GetExtendPoint(JtXYZ.GetExtendPoint(extendPoint1, JtXYZ.GetNormal(ifoLine.Direction), 0.5), XYZ.BasisZ, 1)), referenceArray2, dimensionType);
                        trans.Commit();
                    }

                    // The two outer levels (2300 and 2150) get leaders of length 1.5, and the two
                    // inner levels get length 1. The upper pair rises and the lower pair drops, so
                    // the four tails end at different heights.
                    Line waterLine = GetWaterMarkLine(lowLine, XYZ.BasisZ, 1.5, viewSection);//选中的线，方向，大小，视图
                    //水深文字
                    JtText.CreateCenterTextNode(Doc, JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(waterLine), XYZ.BasisZ, 0.3), "溢流水位", viewSection, textNoteType);

                    // The height text sits 0.01 below the tail, and the level name 0.3 above it.
                    JtText.CreateCenterTextNode(Doc, JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(waterLine), -XYZ.BasisZ, 0.01), "h+2.30", viewSection, textNoteType);

                    Line waterLine1 = GetWaterMarkLine(superHighLine, XYZ.BasisZ, 1, viewSection);//选中的线，方向，大小，视图

                    //水深文字
                    JtText.CreateCenterTextNode(Doc, JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(waterLine1), XYZ.BasisZ, 0.3), "最高报警水位", viewSection, textNoteType);
                    JtText.CreateCenterTextNode(Doc, JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(waterLine1), -XYZ.BasisZ, 0.01), "h+2.25", viewSection, textNoteType);

                    Line waterLine2 = GetWaterMarkLine(topLine, -XYZ.BasisZ, 1, viewSection);//选中的线，方向，大小，视图
                    //水深文字
                    JtText.CreateCenterTextNode(Doc, JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(waterLine2), XYZ.BasisZ, 0.3), "正常水位", viewSection, textNoteType);

                    JtText.CreateCenterTextNode(Doc, JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(waterLine2), -XYZ.BasisZ, 0.01), "h+2.20", viewSection, textNoteType);

                    Line waterLine3 = GetWaterMarkLine(baseLine, -XYZ.BasisZ, 1.5, viewSection);//选中的线，方向，大小，视图
                    //水深文字
                    JtText.CreateCenterTextNode(Doc, JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(waterLine3), XYZ.BasisZ, 0.3), "最低报警水位", viewSection, textNoteType);

                    JtText.CreateCenterTextNode(Doc, JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(waterLine3), -XYZ.BasisZ, 0.01), "h+2.15", viewSection, textNoteType);

                    // Each connector is traced separately. The search below keeps at most one
                    // match per connector because every branch ends with break.
                    List<Connector> connectors = waterTank.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList();

                    FamilyInstance Flowmeter = null;

                    FamilyInstance valve = null;

                    List<HighWaterTank> highWaterTanks = new List<HighWaterTank>();
                    XYZ onPoint = null;
                    string offsetText = "";
                    foreach (Connector connector in connectors)
                    {
                        List<ParentPipe> parentPipes = CommonUtil.MainGetConnectorPipe(connector, new List<ParentPipe>());
                        // Scans the traced chain from its last entry backward, so the match
                        // farthest along the chain is found first.
                        for (int i = parentPipes.Count - 1; i > -1; i--)
                        {
                            // If several connectors reach a flowmeter or a valve, the last
                            // connector processed sets the variable.
                            if (parentPipes[i].Element is FamilyInstance && (parentPipes[i].Element as FamilyInstance).Symbol.FamilyName.Contains("流量计"))
                            {
                                Flowmeter = parentPipes[i].Element as FamilyInstance;
                                break;
                            }
                            else if (parentPipes[i].Element is FamilyInstance && (parentPipes[i].Element as FamilyInstance).Symbol.FamilyName.Contains("球阀") && (parentPipes[i].Element as FamilyInstance).GetParameter("系统类型").AsValueString().Contains("给水"))
                            {
                                valve = (parentPipes[i].Element as FamilyInstance);

                                // Horizontal pipes are taken from the whole chain, not only from
                                // the part already scanned.
                                List<ParentPipe> parentPipes1 = parentPipes.Where(x => x.Element is Pipe && JtXYZ.GetNormal(JtCurve.GetLine(JtElement.GetCurve(x.Element)).Direction).Z == 0).ToList();
                                if (parentPipes1.Count > 0)
                                {
                                    // A pipe qualifies only if its evaluated point lies strictly
                                    // between 1000 and 1500 mm from the valve's point.
                                    parentPipes1 = parentPipes1.Where(x => JtCurve.GetEvaluate(JtElement.GetCurve(x.Element)).DistanceTo(JtElement.GetPoint(valve)) > JtUnitConversion.MmToFoot(1000) && JtCurve.GetEvaluate(JtElement.GetCurve(x.Element)).DistanceTo(JtElement.GetPoint(valve)) < JtUnitConversion.MmToFoot(1500)).ToList();
                                    if (parentPipes1.Count > 0)
                                    {
                                        onPoint = JtCurve.GetEvaluate(JtElement.GetCurve(parentPipes1[0].Element));
                                        // The pipe offset is converted to metres as text. For
                                        // example, 3500 mm becomes "3.5", which is later written
                                        // into the elevation marker.
                                        offsetText = (JtUnitConversion.FootToMm(JtElement.GetParameter(parentPipes1[0].Element, "偏移").AsDouble()) / 1000).ToString();
                                    }

                                }

                                break;
                            }
                            else if (parentPipes[i].Element is Pipe && JtElement.GetParameter(parentPipes[i].Element, "系统类型").AsValueString().Contains("废水"))
                            {
                                HighWaterTank highWaterTank = new HighWaterTank();
                                Pipe pipe = parentPipes[i].Element as Pipe;
                                highWaterTank.Pipe = pipe;
                                // The diameter text with "mm" removed, for example "100 mm"
                                // becomes "100", later shown as "DN100".
                                highWaterTank.PName = JtElement.GetParameter(pipe, "直径").AsValueString().Replace("mm", "").Trim();
                                highWaterTank.point = JtCurve.GetEvaluate(JtElement.GetCurve(pipe));
                                highWaterTank.OpPoint = JtElement.GetCurve(pipe).GetEndPoint(0);
                                highWaterTank.EnPoint = JtElement.GetCurve(pipe).GetEndPoint(1);
                                highWaterTanks.Add(highWaterTank);
                                break;
                            }
                        }
                    }



                    // These two endpoints set which way the horizontal label tails point. They are
                    // reordered separately for the flowmeter and for each pipe.
                    List<XYZ> beARefLine = new List<XYZ>() { ifoLine.GetEndPoint(0), ifoLine.GetEndPoint(1) };
                    if (Flowmeter != null)
                    {


                        // Puts the endpoint farther from the flowmeter first, so the tail follows
                        // the vector between the two endpoints in that order. The valve block
                        // below reuses this order, or the original order when there is no
                        // flowmeter.
                        beARefLine = beARefLine.OrderByDescending(x => JtElement.GetPoint(Flowmeter).DistanceTo(x)).ToList();
                        Line waterLine5 = Line.CreateBound(JtElement.GetPoint(Flowmeter), JtXYZ.GetExtendPoint(JtElement.GetPoint(Flowmeter), XYZ.BasisZ, 1));//选中的线，方向，大小，视图
                        Line waterLine6 = Line.CreateBound(waterLine5.GetEndPoint(1), JtXYZ.GetExtendPoint(waterLine5.GetEndPoint(1), JtXYZ.GetNormal(JtXYZ.GetVector(beARefLine[0], beARefLine[1])), 1));//选中的线，方向，大小，视图

                        JtDocument.CreateCurveByLines(Doc, waterLine5, viewSection, "高位水箱", new Autodesk.Revit.DB.Color(0, 255, 0), -1);
                        JtDocument.CreateCurveByLines(Doc, waterLine6, viewSection, "高位水箱", new Autodesk.Revit.DB.Color(0, 255, 0), -1);

                        JtText.CreateCenterTextNode(Doc, JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(waterLine6), XYZ.BasisZ, 0.3), "流量开关", viewSection, textNoteType);

                    }
                    if (valve != null)
                    {
                        Line waterLine7 = Line.CreateBound(JtElement.GetPoint(valve), JtXYZ.GetExtendPoint(JtElement.GetPoint(valve), XYZ.BasisZ, 1));//选中的线，方向，大小，视图
                        Line waterLine8 = Line.CreateBound(waterLine7.GetEndPoint(1), JtXYZ.GetExtendPoint(waterLine7.GetEndPoint(1), JtXYZ.GetNormal(JtXYZ.GetVector(beARefLine[0], beARefLine[1])), 1));//选中的线，方向，大小，视图

                        JtDocument.CreateCurveByLines(Doc, waterLine7, viewSection, "高位水箱", new Autodesk.Revit.DB.Color(0, 255, 0), -1);
                        JtDocument.CreateCurveByLines(Doc, waterLine8, viewSection, "高位水箱", new Autodesk.Revit.DB.Color(0, 255, 0), -1);

                        JtText.CreateCenterTextNode(Doc, JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(waterLine8), XYZ.BasisZ, 0.3), "浮球式液压水位控制阀", viewSection, textNoteType);

                    }



                    if (highWaterTanks.Count > 0)
                    {
                        // Sorting by height makes the highest wastewater pipe the first entry.
                        // Only that entry is labelled "溢水管"; every lower one is labelled "泄水管".
                        highWaterTanks = highWaterTanks.OrderByDescending(x => x.point.Z).ToList();
                    }
                    for (int i = 0; i < highWaterTanks.Count; i++)
                    {
                        List<XYZ> xYZs = new List<XYZ>() { highWaterTanks[i].EnPoint, highWaterTanks[i].OpPoint };
                        string name = "";
                        if (i == 0)
                        {
                            name = "溢水管";
                            // For the top pipe, the endpoint nearer the 350 line's evaluated point
                            // ends up at index 1. For the other pipes the sort is reversed, so the
                            // farther endpoint ends up at index 1. The leader starts at index 1
                            // either way.
                            xYZs = xYZs.OrderByDescending(x => JtCurve.GetEvaluate(ifoLine).DistanceTo(x)).ToList();
                        }
                        else
                        {

                            xYZs = xYZs.OrderBy(x => JtCurve.GetEvaluate(ifoLine).DistanceTo(x)).ToList();
                            name = "泄水管";
                        }
                        // Reordering here also changes beARefLine for later iterations, but each
                        // pass sorts it again before use.
                        beARefLine = beARefLine.OrderByDescending(x => x.DistanceTo(xYZs[1])).ToList();

                        Line waterLine9 = Line.CreateBound(xYZs[1], JtXYZ.GetExtendPoint(xYZs[1], -XYZ.BasisZ, 1));//选中的线，方向，大小，视图
                        Line waterLine4 = Line.CreateBound(waterLine9.GetEndPoint(1), JtXYZ.GetExtendPoint(waterLine9.GetEndPoint(1), JtXYZ.GetNormal(JtXYZ.GetVector(beARefLine[0], beARefLine[1])), 1));//选中的线，方向，大小，视图

                        JtDocument.CreateCurveByLines(Doc, waterLine9, viewSection, "高位水箱", new Autodesk.Revit.DB.Color(0, 255, 0), -1);
                        JtDocument.CreateCurveByLines(Doc, waterLine4, viewSection, "高位水箱", new Autodesk.Revit.DB.Color(0, 255, 0), -1);

                        JtText.CreateCenterTextNode(Doc, JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(waterLine4), XYZ.BasisZ, 0.3), "DN" + highWaterTanks[i].PName + name, viewSection, textNoteType);

                        JtText.CreateCenterTextNode(Doc, JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(waterLine4), -XYZ.BasisZ, 0.01), "带防虫网", viewSection, textNoteType);
                    }

                    // Runs only if a valve with a qualifying horizontal pipe was found. The marker
                    // is a view-specific instance placed at that pipe's evaluated point.
                    if (onPoint != null)
                    {
                        FamilySymbol familySymbol = LoadAnnotationFamily(Doc, "室外高程点族", "SystemDiagramFamily");
                        using (Transaction transaction = new Transaction(Doc, "高程点"))
                        {

                            transaction.Start();
                            FamilyInstance instance = Doc.Create.NewFamilyInstance(onPoint, familySymbol, viewSection);

                            instance.GetParameter("文字").Set(offsetText);
                            transaction.Commit();
                        }
                    }

                    // Merges every transaction run inside the group into a single undo entry.
                    transGroup.Assimilate();
                }



            }
            catch (Exception ex)
            {
                // Only the exception text goes to the log. The user sees a generic failure
                // message.
                errorMessage.AddLine(ex.ExceptionMessage());
                userMessage.AddLine("水箱标注失败");

            }
            ExportMessage();

        }

        public void FigureNameAnnotation()
        {
            ViewSection viewSection = Doc.ActiveView as ViewSection;
            // Takes the first loop of the crop shape and casts every curve to a line. A crop
            // boundary containing any non-line curve throws here.
            List<Autodesk.Revit.DB.Line> lines = viewSection.GetCropRegionShapeManager().GetCropShape().First().Cast<Autodesk.Revit.DB.Line>().ToList();


            // Uses the fourth curve of the loop. Which side of the crop box this is depends on the
            // loop order Revit returns.
            Autodesk.Revit.DB.Line line = lines[3];


            // Four units below that edge's evaluated point, outside the crop region.
            XYZ beA = JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(line), -XYZ.BasisZ, 4);

            FamilySymbol familySymbol = LoadAnnotationFamily(Doc, "DF-图名标注", "WaterHeater");
            using (Transaction transaction = new Transaction(Doc, "图名标注"))
            {

                transaction.Start();
                FamilyInstance instance = Doc.Create.NewFamilyInstance(beA, familySymbol, viewSection);

                instance.GetParameter("图名").Set("水箱剖面示意图");
                // Writes the scale as "1:" followed by the view's own scale value, for example
                // "1:50".
                instance.GetParameter("比例").Set("1:" + viewSection.GetParameter("比例值 1:").AsValueString());
                transaction.Commit();
            }

        }
        /// <summary>
        /// Builds the path ProgramPath\FamilyLib\2018\{folder}\{name}.rfa. The version folder is
        /// fixed, whatever Revit version is running.
        /// </summary>
        public static FamilySymbol LoadAnnotationFamily(Document Doc, string name, string path = "SystemDiagramFamily")
        {
            string version = "2018";
            string path1 = string.Format(BPath.ProgramPath + "\\FamilyLib\\{0}\\{1}\\{2}.rfa", version, path, name);

            StringBuilder loadMessage;
            Autodesk.Revit.DB.Family Family = JtFamily.Load(Doc, name, path1, out loadMessage);
            // Returns the first type of the loaded family and ignores any other types it has.
            FamilySymbol familySymbol = Doc.GetElement(Family.GetFamilySymbolIds().FirstOrDefault()) as FamilySymbol;
            return familySymbol;

        }
        /// <summary>
        /// 绘制水位标注引线
        /// </summary>
        /// <param name="line4">选中的线</param>
        /// <param name="xYZ">方向</param>
        /// <param name="size">大小</param>
        /// <param name="view">视图</param>
        /// <returns>引线的水平段</returns>
        public Autodesk.Revit.DB.Line GetWaterMarkLine(Autodesk.Revit.DB.Line line4, XYZ xYZ, double size, View view)
        {
            // The elbow point is size units along xYZ from the line's end point 1, then one unit
            // along the line direction. The horizontal segment continues 1.5 units further. The
            // returned segment is what callers use to place the text.
            XYZ extendPoint2 = JtXYZ.GetExtendPoint(JtXYZ.GetExtendPoint(line4.GetEndPoint(1), xYZ, size), JtXYZ.GetNormal(line4.Direction), 1);
            XYZ extendPoint3 = JtXYZ.GetExtendPoint(extendPoint2, JtXYZ.GetNormal(line4.Direction), 1.5);
            Autodesk.Revit.DB.Line line1 = Autodesk.Revit.DB.Line.CreateBound(line4.GetEndPoint(1), extendPoint2);
            Autodesk.Revit.DB.Line line2 = Autodesk.Revit.DB.Line.CreateBound(extendPoint2, extendPoint3);

            JtDocument.CreateCurveByLines(Doc, line1, view, "高位水箱", new Autodesk.Revit.DB.Color(0, 255, 0), -1);
            JtDocument.CreateCurveByLines(Doc, line2, view, "高位水箱", new Autodesk.Revit.DB.Color(0, 255, 0), -1);
            return line2;
        }
        /// <summary>
        /// 曝出错误信息，以及提示信息
        /// </summary>
        public void ExportMessage()
        {
            // Each builder is cleared after use, so the next call reports only new messages.
            if (errorMessage.Length > 0)
            {
                errorLog.Error(errorMessage.ToString());
                errorMessage.Clear();
            }
            if (userMessage.Length > 0)
            {
                JtTaskDialog.Show(TaskDialog, userMessage.ToString());
                userMessage.Clear();
            }
        }

    }
}
