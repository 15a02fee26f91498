/*
 * Draws, in one plan view, an outline and a filled region at the higher end of each pipe that
 * MepCurveCheck.IsZMepCurve accepts, then hides those pipes in that view. DoWork fetches the view,
 * starts an empty line-style cache, gathers the detail-component filled region types, and calls
 * VPipeHideAndCreateDiameterDetailCurve with the "waterV" prefix. Line styles and fill types are
 * chosen per piping system type and created on first use. Each new style or fill type is added to
 * the caller's dictionary or list, so later pipes and later calls reuse it. Each detail curve gets
 * its own transaction, and all hiding happens in one final transaction.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common.ErrorScreen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    [Transaction(TransactionMode.Manual)]
    public class TestClassM : YjBaseCommand
    {
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The target view is fixed by element id, so this command only works in a document
            // that holds that plan view.
            ViewPlan viewPlan = Doc.GetElement(new ElementId(2767074)) as ViewPlan;
            Dictionary<string, GraphicsStyle> keyValues = new Dictionary<string, GraphicsStyle>();
            List<FilledRegionType> filledRegionTypes = Doc.GetElementsByClassAndCategory<FilledRegionType>(BuiltInCategory.OST_DetailComponents).ToList();
            VPipeHideAndCreateDiameterDetailCurve(viewPlan, Doc, ref keyValues, ref filledRegionTypes, "waterV");
            return Result.Succeeded;
        }
        /// <summary>
        /// 隐藏立管
        /// </summary>
        public void VPipeHideAndCreateDiameterDetailCurve(ViewPlan viewPlan, Document document, ref Dictionary<string, GraphicsStyle> keyValues, ref List<FilledRegionType> filledRegionTypes, string str = "warmV")
        {
            // Scoping the collector to the view's id limits it to pipes visible in that view.
            FilteredElementCollector colle = new FilteredElementCollector(document, viewPlan.Id);
            List<Element> pipes = colle.OfClass(typeof(Pipe)).ToList();
            List<ElementId> elementIds = new List<ElementId>();
            StringBuilder regionMessage = null;
            StringBuilder typeMessage = null;
            foreach (Element ele in pipes)
            {

                Pipe pipe = ele as Pipe;
                if (MepCurveCheck.IsZMepCurve(pipe))
                {
                    /*获取管道直径参数*/
                    double instanceVaule = pipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).AsDouble();
                    XYZ startPime = pipe.GetCurve().GetEndPoint(0);
                    XYZ endPoint = pipe.GetCurve().GetEndPoint(1);
                    XYZ extendPoint = endPoint;
                    // Picks the higher endpoint: start Z 10 and end Z 3 gives the start point.
                    // Equal heights keep the end point.
                    if (startPime.Z > endPoint.Z)
                    {
                        extendPoint = startPime;
                    }
                    // The radius is half the diameter parameter, so a 0.1 ft pipe gives a 0.05 ft
                    // circle.
                    Arc arc = JtArc.CreateRound(extendPoint, instanceVaule / 2);
                    DetailCurve detailCurve = null;
                    /*设置管道立视图视图详细线的线样式*/
                    PipingSystemType systemType = null;
                    using (Transaction tran = new Transaction(document, "tran"))
                    {
                        tran.Start();
                        RevitWarSall.HandleError(tran);
                        detailCurve = document.Create.NewDetailCurve(viewPlan, arc);
                        ElementId ids = PipeUtils.GetPipingSystemType(pipe);
                        systemType = document.GetElement(ids) as PipingSystemType;
                        // The style is keyed by prefix plus system type name, e.g. "waterV"
                        // followed by the system's name. Pipes of the same system therefore share
                        // one line style.
                        string styleName = str + systemType.Name;
                        GraphicsStyle graphicsStyle = null;
                        // The cache is checked first, so GetOrCreateGraphicsStyle runs once per
                        // style name across all pipes sharing this dictionary.
                        if (keyValues.ContainsKey(styleName))
                        {
                            graphicsStyle = keyValues[styleName];
                        }
                        else
                        {
                            graphicsStyle = TagHelp.GetOrCreateGraphicsStyle(document, styleName, systemType.LineColor);
                            keyValues.Add(styleName, graphicsStyle);
                        }
                        detailCurve.LineStyle = graphicsStyle;
                        tran.Commit();
                    }
                    string fillRegionName = systemType.Name + "管道填充区域";
                    // Fill types are matched by exact name, one per system type.
                    List<FilledRegionType> filledRegionTypesL = filledRegionTypes.Cast<FilledRegionType>().Where(x=>x.Name.Equals(fillRegionName)).ToList();
                    FilledRegionType filledRegionType = null;
                    if (filledRegionTypesL!=null&&filledRegionTypesL.Count>0)
                    {
                        filledRegionType = filledRegionTypesL[0];
                    }
                    else
                    {
                        /*根据系统类型创建颜色固定的填充类型*/
                        filledRegionType = JtFilledRegion.CreateFilledRegionType(Doc, systemType.LineColor, fillRegionName, ref typeMessage);
                        // Adding the new type to the shared list lets the next pipe of the same
                        // system find it instead of creating it again.
                        filledRegionTypes.Add(filledRegionType);
                    }
                    XYZ start = extendPoint.GetExtendPoint(XYZ.BasisY, instanceVaule / 2);
                    XYZ end = extendPoint.GetExtendPoint(-XYZ.BasisY, instanceVaule / 2);
                    List<XYZ> xYZs = XYZ.BasisY.GetVertical();
                    List<Curve> curveLoop = new List<Curve>();
                    // Each direction returned by GetVertical gives one arc from start to end
                    // through a point one radius along it. Together these arcs form the boundary
                    // passed to CreateFilledRegion.
                    foreach (XYZ xYZ in xYZs)
                    {
                        XYZ mid = extendPoint.GetExtendPoint(xYZ, instanceVaule / 2);
                        Arc arcy = Arc.Create(start, end, mid);
                        curveLoop.Add(arcy);
                    }
                    FilledRegion filledRegion = JtFilledRegion.CreateFilledRegion<Curve>(Doc, viewPlan, curveLoop, filledRegionType, ref regionMessage);
                    // Only pipes that received annotations are collected for hiding.
                    elementIds.Add(ele.Id);
                }

            }
            // The hiding transaction is opened only when at least one pipe was processed.
            if (elementIds.Count > 0)
            {
                using (Transaction tran = new Transaction(Doc, "隐藏立管"))
                {
                    tran.Start();
                    viewPlan.HideElements(elementIds);
                    tran.Commit();
                }
            }
        }
    }
}
