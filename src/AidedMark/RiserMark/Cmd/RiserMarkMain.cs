/*
 * Labels vertical pipes and vent accessories on plan views. DoWork collects accessory instances by
 * family or type name and gathers the pipes reached from their connectors into allIds. It then
 * calls RiserMark for one filtered plan view per level, once for those risers and once for the
 * vents in that view. Before that, FireRiser walks from each exhaust valve or fire tank down to
 * its first tee, groups the downward pipes below each remaining tee branch and writes a numbered
 * "管道名称" value into them, which RiserMark later prints as label text. RiserMark clusters nearby
 * elements and tries leader directions in order, rejecting one that crosses a line it already
 * drew, except for the last direction. Failures end up in ErrorMessage and UserMessage, which
 * ExportMessage reports at the end.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.entity;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.RiserMark.Cmd
{
    [Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class RiserMarkMain : YjBaseCommand
    {
        /// <summary>
        /// Log sink used by ExportMessage; it is written only when ErrorMessage has content at the
        /// end of DoWork.
        /// </summary>
        private DebugLog errorLog = new DebugLog("立管标注", SoftWareType.RSTLCHK);
        /// <summary>
        /// Reassigned by every helper call that takes it as an out argument, so at ExportMessage
        /// time it holds the builder returned by the last such call, the shared-parameter creation
        /// in FireRiser.
        /// </summary>
        private StringBuilder ErrorMessage = new StringBuilder();
        /// <summary>
        /// Holds at most one user-facing line per run, because DoWork appends only while the
        /// builder is still empty.
        /// </summary>
        private StringBuilder UserMessage = new StringBuilder();

        /// <summary>
        /// 立管标注
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        /// <returns></returns>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Candidate views whose name contains "给排水建模"; later one of them is picked per level
            // through GetViewPlan, and a level with no match gets no labels.
            var viewPlans = Doc.GetElementsByClassAndCategory<ViewPlan>(BuiltInCategory.OST_Views).Where(x => x.Name.Contains("给排水建模")).ToList();
            var textNoteType = JtText.DFTextNode(Doc, out ErrorMessage,0.8);
            var vents = Doc.GetElementsByClassAndCategory<FamilyInstance>(BuiltInCategory.OST_PipeAccessory).Where(x => x.Symbol.FamilyName.Contains("通气帽") || x.Name.Contains("通气帽")).ToList();
            var panels = Doc.GetElementsByClassAndCategory<FamilyInstance>(BuiltInCategory.OST_PipeAccessory).Where(x => x.Symbol.FamilyName.Contains("雨水斗") || x.Name.Contains("雨水斗")).ToList();
            // Exhaust valves whose "系统类型" value contains "XHS", plus any instance whose family
            // name contains "消防水箱"; the null check drops valves without that parameter instead of
            // letting AsValueString fail. Fire tanks match both this list and tanks.
            var exhausts = Doc.GetElementsByClassAndCategory<FamilyInstance>(BuiltInCategory.INVALID).Where(x => ((x.Symbol.FamilyName.Contains("排气阀") || x.Name.Contains("排气阀")) && x.GetParameter("系统类型") != null && x.GetParameter("系统类型").AsValueString().Contains("XHS")) || x.Symbol.FamilyName.Contains("消防水箱")).ToList();
            var tanks = Doc.GetElementsByClassAndCategory<FamilyInstance>(BuiltInCategory.INVALID).Where(x => ((x.Symbol.FamilyName.Contains("排气阀") || x.Name.Contains("排气阀")) && x.GetParameter("系统类型") != null && x.GetParameter("系统类型").AsValueString().Contains("给水")) || x.Symbol.FamilyName.Contains("消防水箱")).ToList();
            // Each collected list is passed to CommonUtil.AddParameter with a system label; vents
            // go through twice, first with "污水" and then with "废水".
            ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util.CommonUtil.AddParameter(Doc, UIDoc, tanks,"给水", out ErrorMessage);
            ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util.CommonUtil.AddParameter(Doc, UIDoc, panels, "雨水", out ErrorMessage);
            ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util.CommonUtil.AddParameter(Doc, UIDoc, vents, "污水", out ErrorMessage);
            ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util.CommonUtil.AddParameter(Doc, UIDoc, vents, "废水", out ErrorMessage);
            // Runs before the transaction group and commits its own transaction, so the "管道名称"
            // values it writes already exist when RiserMark reads them for label text.
            FireRiser(exhausts);
            // Groups the label-creation work so that Assimilate at the end merges it into one
            // undoable operation.
            using (TransactionGroup tsGroup = new TransactionGroup(Doc, "创建"))
            {
                tsGroup.Start();
                // Ids of pipes and other connected elements reached from the collected
                // accessories; only pipes in this list are labelled later. Duplicates do no harm
                // because the list is only queried with Contains.
                List<int> allIds = new List<int>();
                var families =new List<FamilyInstance>() ;
                families.AddRange(vents);
                families.AddRange(panels);
                families.AddRange(exhausts);
                // Fire tanks sit in both exhausts and tanks, so their connectors are traced twice.
                families.AddRange(tanks);

                foreach (var item in families)
                {
                    var connectors = item.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList();
                    foreach (var connector in connectors)
                    {
                        var getPipes = ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util.CommonUtil.MainGetConnectorPipe(connector, new List<ParentPipe>());
                        foreach (var getPipe in getPipes)
                        {
                            // A pipe whose system type contains "WS" counts only when its
                            // evaluation point lies on both the connector and the instance point
                            // in plan (XY compared with Z set to 0, tolerance 0.001), meaning the
                            // riser sits directly on the accessory.
                            if (getPipe.Element is Pipe pipe && pipe.GetParameter("系统类型").AsValueString().Contains("WS"))
                            {
                                if ((connector.Origin.UniteZ(0)).IsEqual((pipe.GetCurve().GetEvaluate().UniteZ(0)), 0.001))
                                {
                                    if (pipe.GetCurve().GetEvaluate().UniteZ(0).IsEqual((item.GetPoint().UniteZ(0)), 0.001))
                                        allIds.Add(getPipe.Element.Id.IntegerValue);
                                }
                            }
                            else
                            {
                                // Other pipes only need to line up with the connector in plan;
                                // non-pipe elements of the chain are added without any check.
                                if (getPipe.Element is Pipe p)
                                {
                                    if (connector.Origin.UniteZ(0).IsEqual(p.GetCurve().GetEvaluate().UniteZ(0), 0.001))
                                    {
                                        allIds.Add(getPipe.Element.Id.IntegerValue);
                                    }
                                    else if (item.GetParameter("族").AsValueString().Contains("水箱"))
                                    {
                                        var Pipes = ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util.CommonUtil.MainGetConnectorPipe(connector, new List<ParentPipe>());
                                        foreach (var item1 in Pipes)
                                        {
                                            if (item1.Element is Pipe)
                                            {
                                                allIds.Add(getPipe.Element.Id.IntegerValue);
                                            }
                                        }
                                    }
                                }
                                else
                                    allIds.Add(getPipe.Element.Id.IntegerValue);
                            }
                        }
                    }
                }
                // Four diagonal leader directions: BasisY turned by π/4 each way, plus their
                // negations. The list order is the order in which RiserMark tries them, so the
                // first free direction wins.
                XYZ Vector45_1 = JtXYZ.GetRoteOration(XYZ.BasisY, Math.PI / 4.0, true);
                XYZ Vector45_2 = JtXYZ.GetRoteOration(XYZ.BasisY, Math.PI / 4.0, false);
                XYZ Vector135_1 = Vector45_2.Negate();
                XYZ Vector135_2 = Vector45_1.Negate();
                List<XYZ> VectorGroup = new List<XYZ>() { Vector45_1, Vector135_1, Vector45_2, Vector135_2 };

                List<ViewPlan> DFViewPlans = new List<ViewPlan>();
                var Levels = Doc.GetEntityLevels();
                // Takes the first entry of each level bucket and resolves its plan among the
                // filtered views; a level without a matching view is skipped.
                foreach (var item in Levels.Values)
                {
                    var viewPlan = item[0] .GetViewPlan(Doc, viewPlans); ;
                    if (viewPlan == null) continue;
                    DFViewPlans.Add(viewPlan);
                }
                foreach (var item in DFViewPlans)
                {
                    // Riser candidates in this view are pipes whose direction has a non-zero Z
                    // (anything not exactly horizontal), that are longer than 2 internal units
                    // (feet) and that were reached from an accessory above.
                    var pipes = Doc.GetElementsByClassAndCategory<Pipe>(BuiltInCategory.OST_PipeCurves, item.Id).Where(x => x.GetCurve().GetLine().Direction.GetNormal().Z != 0 && x.GetCurve().GetLine().Length > 2 && allIds.Contains(x.Id.IntegerValue)).ToList();
                    // Sorting by plan X and then Y fixes the order in which RiserMark walks the
                    // pipes, and that order decides which pipe anchors each cluster.
                    pipes = pipes.OrderBy(x => x.GetCurve().GetEvaluate().UniteZ(0).X).ThenBy(y => y.GetCurve().GetEvaluate().UniteZ(0).Y).ToList();
                    RiserMark(pipes.Cast<Element>().ToList(), item, VectorGroup, textNoteType, out StringBuilder cahRiserMark);
                    // Only the first failure of the whole run is reported, because a line is added
                    // only while UserMessage is empty.
                    if (cahRiserMark.Length > 0 && UserMessage.Length==0)
                    {
                        UserMessage.AddLine("立管标注创建存在失败");
                    }
                    var ventsBy =Doc.GetElementsByClassAndCategory<FamilyInstance>(BuiltInCategory.OST_PipeAccessory,item.Id).Where(x => x.Symbol.FamilyName.Contains("通气帽") || x.Name.Contains("通气帽")).ToList();
                    // Vents get three of the four directions, starting with Vector135_1;
                    // Vector45_1 is never tried for them.
                    RiserMark(ventsBy.Cast<Element>().ToList(), item, new List<XYZ>() { Vector135_1, Vector45_2, Vector135_2 }, textNoteType, out StringBuilder cahRiserMarkv);
                    if (cahRiserMarkv.Length > 0 && UserMessage.Length == 0)
                    {
                        UserMessage.AddLine("通气帽标注创建存在失败");
                    }
                }
                tsGroup.Assimilate();
            }
            ExportMessage();
            return Result.Succeeded;
        }


        /// <summary>
        /// 将三通各分支下方的立管分组并为立管添加管道名称参数
        /// </summary>
        /// <param name="Vent"></param>
        public void FireRiser(List<FamilyInstance> Vent)
        {
            // One list of downward pipes per tee branch, across all instances. The list index plus
            // one becomes the riser number, so numbering carries on from one instance to the next.
            List<List<Element>> groups = new List<List<Element>>();
            foreach (var panel in Vent)
            {
                Connector connector = null;
                if (panel.Symbol.FamilyName.Contains("消防水箱"))
                {
                    // For a fire tank, the wet fire-protection connector that reaches the most
                    // elements is chosen. A tank with no such connector is skipped.
                    var dic = new Dictionary<Connector, int>();
                    var connectors = panel.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Where(x=>x.PipeSystemType==PipeSystemType.FireProtectWet).ToList();
                    foreach (var item in connectors)
                    {
                        var getPipes = ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util.CommonUtil.MainGetConnectorPipe(item, new List<ParentPipe>());
                        dic.Add(item, getPipes.Count);
                    }
                    if (dic.Count == 0) continue;
                    connector = dic.OrderByDescending(x => x.Value).ToDictionary(k => k.Key, v => v.Value).First().Key;
                }
                else
                {
                    // Other instances are traced only from their first connector in enumeration
                    // order.
                    connector = panel.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList()[0];
                }
                var getPipess = ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util.CommonUtil.MainGetConnectorPipe(connector, new List<ParentPipe>());
                FamilyInstance Tee = null;
                List<Pipe> pipes = new List<Pipe>();
                // Walks the traced chain, collecting pipes until the first fitting whose family
                // name contains "三通"; pipes past that tee are not collected.
                foreach (var item in getPipess)
                {
                    if (item.Element is Pipe pipe)
                    {
                        pipes.Add(pipe);
                    }
                    if (item.Element is FamilyInstance familyInstance)
                    {
                        if (familyInstance.Symbol.FamilyName.Contains("三通"))
                        {
                            Tee = familyInstance;
                            break;
                        }
                    }
                }
                // An instance without a tee, or without a pipe before it, contributes no groups.
                if (Tee == null || pipes.Count == 0) continue;
                var defaultpoint = Tee.GetPoint();
                // The end of the last collected pipe that lies nearest the tee point marks the
                // tee's inlet side.
                var newTeePoint = pipes.Last().ConnectorManager.Connectors.Cast<Connector>().OrderBy(x => x.Origin.DistanceTo(Tee.GetPoint())).ToList()[0].Origin;
                var Connectors = Tee.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList();
                // Sorting the tee connectors by distance to that point and dropping the nearest
                // removes the inlet, leaving only branch connectors; a three-connector tee leaves
                // two branches.
                Connectors = Connectors.OrderBy(x => x.Origin.DistanceTo(newTeePoint)).ToList();
                Connectors.RemoveAt(0);

                foreach (var connectorT in Connectors)
                {
                    // Each branch restarts its walk from the tee's own point.
                    newTeePoint = defaultpoint;
                    List<Element> group = new List<Element>();
                    var getPipe = ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util.CommonUtil.MainGetConnectorPipe(connectorT, new List<ParentPipe>());
                    foreach (var gpipe in getPipe)
                    {
                        if (gpipe.Element is Pipe pipe)
                        {
                            // Only pipes that are not horizontal and are longer than 1 mm are
                            // examined; horizontal pipes and fittings are passed over without
                            // ending the walk.
                            if (Math.Abs(pipe.GetCurve().GetLine().Direction.GetNormal().Z) > 0 && pipe.GetCurve().Length > 1.MmToFoot())
                            {
                                List<XYZ> xyzs = new List<XYZ>() { pipe.GetCurve().GetEndPoint(0), pipe.GetCurve().GetEndPoint(1) };
                                // The endpoint nearer the current point is taken as the top. The
                                // pipe joins the group only if it runs straight down from there,
                                // and the walk then continues from its lower end. The first
                                // examined pipe that does not point straight down ends the branch.
                                xyzs = xyzs.OrderBy(x => x.DistanceTo(newTeePoint)).ToList();
                                XYZ normal = xyzs[0].GetVector(xyzs[1]).GetNormal();
                                if (normal.IsEqual(-XYZ.BasisZ, 0.001))
                                {
                                    group.Add(pipe);
                                    newTeePoint = xyzs[1];
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                    // Added even when empty, so an empty branch still uses up a number.
                    groups.Add(group);
                }
            }
            var application = UIDoc.Application.Application;
            // Binds a text shared parameter "管道名称" to pipe curves before values are written; its
            // out argument replaces ErrorMessage.
            JtParameter.CreateSharInfo(application,Doc, "管道名称",  new BuiltInCategory[] { BuiltInCategory.OST_PipeCurves },
                   ParameterType.Text, BuiltInParameterGroup.INVALID, SoftWareType.RWaterMonomer, out ErrorMessage);
            using (Transaction createT = new Transaction(Doc, "管道名称"))
            {
                createT.Start();
                for (int i = 0; i < groups.Count; i++)
                {
                    foreach (var item in groups[i])
                    {
                        // The value is the pipe's system abbreviation, then "L-", then the group
                        // number. Example: abbreviation "J" in the third group (i = 2) gives
                        // "JL-3"; a null abbreviation concatenates as empty and gives "L-3".
                        var PipeName = item.GetParameter(BuiltInParameter.RBS_DUCT_PIPE_SYSTEM_ABBREVIATION_PARAM).AsString() + "L-" + (i + 1).ToString();
                        item.GetParameter("管道名称").Set(PipeName);
                    }
                }
                createT.Commit();
            }
        }

        /// <summary>
        /// 立管标注
        /// </summary>
        /// <param name="pipes"></param>
        /// <param name="viewPlan"></param>
        /// <param name="VectorGroup"></param>
        /// <param name="textNoteType"></param>
        /// <param name="cahRiserMark"></param>
        public void RiserMark(List<Element> pipes, ViewPlan viewPlan, List<XYZ> VectorGroup, TextNoteType textNoteType, out StringBuilder cahRiserMark)
        {
            // Exceptions are caught per element and appended here, so one failed label does not
            // stop the rest of the list.
            cahRiserMark = new StringBuilder();
            // Every leader and shelf drawn in this call, across all clusters; a new leader that
            // intersects any of them is rejected unless it uses the last direction.
            List<Line> exportLine = new List<Line>();
            List<List<Element>> Totalelements = new List<List<Element>>();
            List<int> excIds = new List<int>();
            // Plan positions already taken by a cluster; a pipe whose evaluation point matches one
            // of them in XY is skipped.
            List<XYZ> allpipes = new List<XYZ>();
            XYZ position = null;
            foreach (var element in pipes)
            {
                if (element is Pipe)
                {
                    // Pipes whose system type contains "家用" are never labelled.
                    if (element.GetParameter("系统类型").AsValueString().Contains("家用"))
                    {
                        continue;
                    }
                }
                if (excIds.Contains(element.Id.IntegerValue)) continue;

                bool isbool = false;
                foreach (var item in allpipes)
                {
                    if (element.GetCurve().GetEvaluate().UniteZ(0).IsEqual(item.UniteZ(0), 0.001))
                    {
                        isbool = true;
                        break;
                    }
                }
                if (isbool) continue;
                excIds.Add(element.Id.IntegerValue);
                position = null;
                if (element is Pipe pipe)
                {
                    // Positions are moved to the view level's elevation so that the square and the
                    // in-polygon test all work in that plane.
                    position = pipe.GetCurve().GetEvaluate().UniteZ(viewPlan.GenLevel.Elevation);
                    allpipes.Add(element.GetCurve().GetEvaluate());
                }
                else
                {
                    position = element.GetPoint().UniteZ(viewPlan.GenLevel.Elevation);
                }
                // Builds a square 1200 mm on a side centred on the position (600 mm each way in X
                // and Y); other elements inside it join this cluster and are labelled together
                // with the anchor.
                XYZ xyzy_T = position.GetExtendPoint(XYZ.BasisY, 600.MmToFoot());
                XYZ xyzy_B = position.GetExtendPoint(-XYZ.BasisY, 600.MmToFoot());
                XYZ xyzx_R_T = xyzy_T.GetExtendPoint(XYZ.BasisX, 600.MmToFoot());
                XYZ xyzx_L_T = xyzy_T.GetExtendPoint(-XYZ.BasisX, 600.MmToFoot());
                XYZ xyzx_R_B = xyzy_B.GetExtendPoint(XYZ.BasisX, 600.MmToFoot());
                XYZ xyzx_L_B = xyzy_B.GetExtendPoint(-XYZ.BasisX, 600.MmToFoot());
                Line line1 = Line.CreateBound(xyzx_R_T, xyzx_L_T);
                Line line2 = Line.CreateBound(xyzx_L_T, xyzx_L_B);
                Line line3 = Line.CreateBound(xyzx_L_B, xyzx_R_B);
                Line line4 = Line.CreateBound(xyzx_R_B, xyzx_R_T);
                List<Curve> curves = new List<Curve> { line1, line2, line3, line4 };
                List<Element> elements = new List<Element>();
                elements.Add(element);
                foreach (var item in pipes)
                {
                    if (item.Id.IntegerValue == element.Id.IntegerValue)
                    {
                        continue;
                    }
                    bool isb = false;
                    foreach (var item1 in allpipes)
                    {
                        // This compares item's position against the positions already taken.
                        XYZ eleP = item.GetCurve().GetEvaluate().UniteZ(0);
                        XYZ eleP1 = item1.UniteZ(0);
                        if (eleP1.IsEqual(eleP, 0.001))
                        {
                            isb = true;
                            break;
                        }
                    }
                    if (isb) { continue; }
                    if (item is Pipe)
                    {
                        if (item.GetCurve().GetEvaluate().UniteZ(viewPlan.GenLevel.Elevation).IsInPolygon(curves, false))
                        {
                            elements.Add(item);
                            excIds.Add(item.Id.IntegerValue);
                            allpipes.Add(element.GetCurve().GetEvaluate());
                        }
                    }
                    else
                    {
                        if (item.GetPoint().UniteZ(viewPlan.GenLevel.Elevation).IsInPolygon(curves, false))
                        {
                            elements.Add(item);
                            excIds.Add(item.Id.IntegerValue);
                        }

                    }
                }
                // Removes later members whose plan position equals an earlier member's, keeping
                // one label per XY point; j runs downward so removals do not shift indices still
                // to be visited.
                for (int i = 0; i < elements.Count; i++)
                {
                    for (int j = elements.Count - 1; j > i; j--)
                    {
                        if (elements[i] is Pipe)
                        {
                            if ((elements[i].GetCurve().GetEvaluate().UniteZ(0)).IsEqual((elements[j].GetCurve().GetEvaluate().UniteZ(0)), 0.001))
                                elements.RemoveAt(j);
                        }
                        else
                        {
                            if ((elements[i].GetPoint().UniteZ(0)).IsEqual((elements[j].GetPoint().UniteZ(0)), 0.001))
                                elements.RemoveAt(j);
                        }
                    }
                }
                if (elements.Count > 0)
                {
                    Totalelements.Add(elements);
                }
            }
            foreach (var eles in Totalelements)
            {
                List<Line> lines = new List<Line>();
                var Turple = eles;
                if (eles.First() is Pipe)
                {
                    // Members are labelled in plan X then Y order; the first member's type decides
                    // whether positions come from curves or from points.
                    Turple = eles.OrderBy(x => x.GetCurve().GetEvaluate().UniteZ(0).X).ThenBy(t => t.GetCurve().GetEvaluate().UniteZ(0).Y).ToList();
                }
                else
                {
                    Turple = eles.OrderBy(x => x.GetPoint().UniteZ(0).X).ThenBy(t => t.GetPoint().UniteZ(0).Y).ToList();
                }
                // Per cluster, maps a direction's ToString to a counter that lengthens later
                // leaders in the same direction.
                Dictionary<string, int> xy = new Dictionary<string, int>();
                for (int i = 0; i < Turple.Count; i++)
                {
                    try
                    {
                        XYZ position_Ini = null;
                        if (Turple[i] is Pipe)
                        {
                            position_Ini = Turple[i].GetCurve().GetEvaluate().UniteZ(viewPlan.GenLevel.Elevation);
                        }
                        else
                        {
                            position_Ini = Turple[i].GetPoint().UniteZ(viewPlan.GenLevel.Elevation);
                        }
                        // Shelves point to -X for the first two directions and flip to +X once the
                        // second direction has been rejected.
                        XYZ HorizontalLine = -XYZ.BasisX;
                        for (int j = 0; j < VectorGroup.Count; j++)
                        {
                            bool yNum = true;
                            Line PLine = null;
                            // The leader is 2 internal units long, or (counter + 1) * 2 once this
                            // direction has been used in the cluster. Example: counter 2 gives a
                            // leader 6 units long.
                            if (xy.ContainsKey(VectorGroup[j].ToString()))
                            {
                                PLine = Line.CreateBound(position_Ini, position_Ini.GetExtendPoint(VectorGroup[j], (xy[VectorGroup[j].ToString()] + 1) * 2));
                            }
                            else
                            {
                                PLine = Line.CreateBound(position_Ini, position_Ini.GetExtendPoint(VectorGroup[j], 2));
                            }
                            // For later members, when the cluster already has a leader in this
                            // direction, the new leader ends at the projection of the most recent
                            // such leader's end point onto it, so that the bends line up.
                            if (i !=0)
                            {
                                    var fil=lines.Where(x => x.Direction.GetNormal().IsEqual(VectorGroup[j].GetNormal(), 0.001));
                                    if(fil.Count()!=0)
                                {
                                    XYZ s = fil.Last().GetEndPoint(1).GetProject(PLine);
                                    PLine = Line.CreateBound(position_Ini, s);
                                }
                            }
                            // The shelf runs 1 internal unit from the leader's end in the current
                            // horizontal direction.
                            Line HLine = Line.CreateBound(PLine.GetEndPoint(1), PLine.GetEndPoint(1).GetExtendPoint(HorizontalLine, 1));

                            // When an earlier shelf in the same direction lies closer than 90 mm,
                            // the new shelf is pushed away from it by the shortfall and the leader
                            // is re-ended at the shelf's new start. Example: a 30 mm gap moves the
                            // shelf a further 60 mm away.
                            if (i != 0)
                            {
                                
                                var fil = lines.Where(x => x.Direction.GetNormal().IsEqual(HorizontalLine.GetNormal(), 0.001));
                                if (fil.Count()!=0)
                                {
                                    foreach (var item in fil)
                                    {
                                        double dis_LL = HLine.GetLine().GetDistance(item);
                                        if (dis_LL < 90.MmToFoot())
                                        {
                                            XYZ normal1 = HLine.GetLine().GetEvaluate().GetVector(HLine.GetLine().GetEvaluate().GetProject(item)).GetNormal();
                                            HLine = Line.CreateBound(HLine.GetEndPoint(0).GetExtendPoint(normal1.Negate(), 90.MmToFoot() - dis_LL), HLine.GetEndPoint(1).GetExtendPoint(normal1.Negate(), 90.MmToFoot() - dis_LL));
                                            PLine = Line.CreateBound(position_Ini, HLine.GetEndPoint(0));
                                        }
                                    }
                                }
                            }
                            
                        
                                // Any intersection of the leader or the shelf with a line already
                                // drawn in this call rejects the direction.
                                foreach (var l in exportLine)
                                    {
                                        var InterP1 = l.GetIntersectionPoint(PLine, 0);
                                        var InterP2 = l.GetIntersectionPoint(HLine.GetLine(), 0);
                                        if (InterP1 != null || InterP2 != null  )
                                        {
                                            yNum = false;
                                            break;
                                        }
                                    }

                            	// A direction is accepted when it is free, or on the last
                            	// direction regardless, so each member gets a label even if it
                            	// overlaps another.
                            	if (yNum || j == VectorGroup.Count - 1)
                            {
                                // The counter starts at the member index i rather than at zero and
                                // increments with each further use. Example: a direction first
                                // taken by member 2 stores 2, so the next member that uses it gets
                                // a (2 + 1) * 2 = 6 unit leader, and the one after gets 8.
                                if (xy.ContainsKey(VectorGroup[j].ToString()))
                                {
                                    xy[VectorGroup[j].ToString()] = xy[VectorGroup[j].ToString()] + 1;
                                }
                                else
                                {
                                    xy.Add(VectorGroup[j].ToString(), i);
                                }
                                if (Turple[i] is Pipe)
                                {
              
                                    // Pipe labels show the "管道名称" value that FireRiser wrote,
                                    // centred 0.3 units above the shelf's evaluation point.
                                    var pipename = Turple[i].GetParameter("管道名称").AsString();
                                    JtText.CreateCenterTextNode(Doc, HLine.GetEvaluate().GetExtendPoint(XYZ.BasisY, 0.3), pipename, viewPlan, textNoteType);
                                }
                                else
                                {
                                    // Non-pipe members get two texts, 0.3 units above and below
                                    // the shelf's evaluation point.
                                    JtText.CreateCenterTextNode(Doc, HLine.GetEvaluate().GetExtendPoint(XYZ.BasisY, 0.3), "通气帽", viewPlan, textNoteType);
                                    JtText.CreateCenterTextNode(Doc, HLine.GetEvaluate().GetExtendPoint(-XYZ.BasisY, 0.3), "引用图集", viewPlan, textNoteType);
                                }
                                // Leader and shelf are drawn as green detail lines under the name
                                // "立管标注". They are recorded in exportLine for collision checks
                                // across the call and in lines for alignment within this cluster.
                                JtDocument.CreateCurveByLines(Doc, PLine, viewPlan, "立管标注", new Autodesk.Revit.DB.Color(0, 255, 0), -1);
                                JtDocument.CreateCurveByLines(Doc, HLine, viewPlan, "立管标注", new Autodesk.Revit.DB.Color(0, 255, 0), -1);
                                exportLine.Add(PLine);
                                exportLine.Add(HLine);
                                lines.Add(PLine);
                                lines.Add(HLine);
                                break;
                            }
                            // Runs only after the direction at index 1 has been rejected, because
                            // an accepted direction breaks out of the loop first.
                            if (j == 1) HorizontalLine = HorizontalLine.Negate();

                        }
                    }
                    catch (Exception e)
                    {
                        cahRiserMark.AddLine(e.ExceptionMessage());
                    }
                }
            }
        }


        /// <summary>
        /// 导出log日志以及提示框
        /// </summary>
        public void ExportMessage()
        {
            // Errors go only to errorLog; the user sees a dialog only when UserMessage has text.
            if (ErrorMessage.Length > 0)
            {
                errorLog.Error(ErrorMessage.ToString());
            }
            if (UserMessage.Length > 0)
            {
                JtTaskDialog.Show(TaskDialog, UserMessage.ToString());
            }
        }

    }
}
