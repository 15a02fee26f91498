/*
 * Adjusts the sprinkler branch lines on a plan, then picks a pipe diameter for each line.
 * PointToLine finds lines shorter than 150 mm that end on a sprinkler and shifts the crossing line
 * at their far end 150 mm further from the sprinkler. When that shifted line joins a dry pipe, it
 * adds a bridge line, then calls DealWithParallel to drag the lines joined to its ends along with
 * it. CalculatePipe walks the network from a start line with GetCurve into a map of each line to
 * the lines it newly reaches. For each line, judge collects everything downstream, the sprinklers
 * touching it are counted, and PipeDiameter turns the count into a size. SprayUpHeight gives the
 * vertical run from a level to just under the next floor slab.
 */
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.Command;
using System;
using System.Collections.Generic;
using System.Linq;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Model;
using ObnoRex.RevitCommon;
using ObnoRex.RevitCommon.Entity;
using Autodesk.Revit.UI;

namespace ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Cmd {
    public partial class FireSprinklerLayoutCmd : YjBaseCommand {

        #region 添加方法
        

        /// <summary>
        /// 将喷头连接线端点与长度大于指定值的所有线链接起来
        /// </summary>
        /// <param name="lineConnectDatas">喷头之间用于喷淋的线</param>
        /// <param name="viewPlan">平面视图</param>
        public void PointToLine(ref List<LineConnectData> lineConnectDatas, ViewPlan viewPlan)
        {
            //挑选出长度小于150mm的线条
            List<LineConnectData> lineShortDatas = new List<LineConnectData>();
            // Only lines under 150 mm are candidates; lengths are compared in Revit internal feet,
            // so the limit is about 0.492 ft.
            foreach (var item in lineConnectDatas)
            {
                if (item.Line.Length < JtUnitConversion.MmToFoot(150))
                {
                    lineShortDatas.Add(item);
                }
            }
            // Sprinklers on the plan's level. Their points are later compared with Z set to the
            // tested end's Z, so only plan position decides a match.
            List<FamilyInstance> teeses = Doc.GetElementsByClassAndCategory<FamilyInstance>(BuiltInCategory.OST_Sprinklers)
               .Where(x => x.LevelId.IntegerValue == viewPlan.GenLevel.Id.IntegerValue).ToList();
            // DealWithParallel takes the short lines it handles off this pending copy. The loop runs
            // over the whole list and skips them, so a removal at or before i shifts no line past it.
            List<LineConnectData> pendingShortDatas = new List<LineConnectData>(lineShortDatas);
            for (int i = 0; i < lineShortDatas.Count; i++)
            {
                if (!pendingShortDatas.Contains(lineShortDatas[i]))
                {
                    continue;
                }
                XYZ pointStart = lineShortDatas[i].StartPoint;
                XYZ pointEnd = lineShortDatas[i].EndPoint;
                bool isStart = true;
                bool isEnd = true;
                // The scan stops at the first sprinkler matching either end, so at most one of
                // isStart and isEnd turns false. If both ends sit on sprinklers, the sprinkler
                // earlier in the list decides which end is used.
                foreach (var tee in teeses)
                {
                    //端点与链接点坐标相同，不操作
                    if (JtXYZ.IsEqual(JtXYZ.UniteZ(tee.GetPoint(), pointStart.Z), pointStart))
                    {
                        isStart = false;
                        break;
                    }
                    if (JtXYZ.IsEqual(JtXYZ.UniteZ(tee.GetPoint(), pointEnd.Z), pointEnd))
                    {
                        isEnd = false;
                        break;
                    }
                }
                // The start sits on a sprinkler, so the line to shift is one passing through the
                // short line's far end.
                if (!isStart)
                {
                    for (int j = 0; j < lineConnectDatas.Count; j++)
                    {
                        // The short line lies on its own end point, so it is skipped by geometric
                        // comparison.
                        if (JtCurve.IsEqual(lineConnectDatas[j].Line, lineShortDatas[i].Line))
                        {
                            continue;
                        }
                        if (JtXYZ.IsInLine(pointEnd, lineConnectDatas[j].Line, true))
                        {
                            // Lines parallel to the short line are left in place; only a crossing
                            // line is shifted.
                            if (!JtXYZ.IsVectorsEqual(JtXYZ.GetNormal(lineConnectDatas[j].Line.Direction), JtXYZ.GetNormal(lineShortDatas[i].Line.Direction), false, 0.01))
                            {
                                // The shift is 150 mm along the short line's unit direction, which
                                // points away from the sprinkler. Example: a short line from a
                                // sprinkler at (0,0) to (0,0.3 ft) crossing a line along X gives
                                // that line a new position at y = 0.3 + 0.492 = 0.792 ft.
                                Line moveLine = JtLine.Move(lineConnectDatas[j].Line, JtXYZ.GetNormal(lineShortDatas[i].Line.Direction),JtUnitConversion.MmToFoot(150));
                                #region 干管处处理
                                //移动后，后喷头间干管没了，需重新生成干管
                                if (lineConnectDatas[j].dryPipe != DryPipe.none)
                                {
                                    // The spoint case works on line j's StartPoint and the moved
                                    // end point 0. Every other dry-pipe value except none falls to
                                    // default and works on EndPoint and the moved end point 1.
                                    switch (lineConnectDatas[j].dryPipe)
                                    {
                                        case DryPipe.spoint:
                                            bool isThroughs = true;
                                            // The moved line's own dry-pipe lines are read,
                                            // the same ones the bridge below is handed.
                                            foreach (Line line2 in lineConnectDatas[j].DryPipeLines)
                                            {
                                                //端点相交
                                                if (JtXYZ.IsInLine(moveLine.GetEndPoint(0), line2, true))
                                                {
                                                    isThroughs = false;
                                                    break;
                                                }
                                            }
                                            // A bridge is added only when the moved end no longer
                                            // lies on any of line j's dry-pipe lines.
                                            if (isThroughs)
                                            {
                                                LineConnectData lineConnectDataDry = new LineConnectData();
                                                lineConnectDataDry.Line = Line.CreateBound(lineConnectDatas[j].StartPoint, moveLine.GetEndPoint(0));
                                                // The bridge already joins the route end to the moved end, so it is given its
                                                // MoveLine and DealWithParallel, which stretches only lines without one, leaves it.
                                                lineConnectDataDry.MoveLine = lineConnectDataDry.Line;
                                                // Line j is now marked contain, so if it is shifted
                                                // again it takes the default branch and works on its
                                                // end.
                                                lineConnectDatas[j].dryPipe = DryPipe.contain;
                                                lineConnectDataDry.dryPipe = DryPipe.spoint;
                                                lineConnectDataDry.StartPoint = lineConnectDatas[j].StartPoint;
                                                lineConnectDataDry.EndPoint = moveLine.GetEndPoint(0);
                                                lineConnectDataDry.DryPipeLines = lineConnectDatas[j].DryPipeLines;
                                                // The bridge is appended to the list being scanned.
                                                // This loop breaks right after, but later outer
                                                // passes and DealWithParallel see it.
                                                lineConnectDatas.Add(lineConnectDataDry);
                                            }
                                            break; 
                                        default:
                                            // isThroughs was declared in the spoint section;
                                            // switch sections share one scope, so default only
                                            // reassigns it.
                                            isThroughs = true;
                                            foreach (Line line2 in lineConnectDatas[j].DryPipeLines)
                                            {
                                                //端点相交
                                                if (JtXYZ.IsInLine(moveLine.GetEndPoint(1), line2, true))
                                                {
                                                    isThroughs = false;
                                                    break;
                                                }
                                            }
                                            if (isThroughs)
                                            {
                                                LineConnectData lineConnectDataDry = new LineConnectData();
                                                // This is the mirror of the spoint bridge: it runs
                                                // from line j's EndPoint to the moved end point 1
                                                // and is marked epoint.
                                                lineConnectDataDry.Line = Line.CreateBound(lineConnectDatas[j].EndPoint, moveLine.GetEndPoint(1));
                                                lineConnectDataDry.MoveLine = lineConnectDataDry.Line;
                                                lineConnectDatas[j].dryPipe = DryPipe.contain;
                                                lineConnectDataDry.dryPipe = DryPipe.epoint;
                                                lineConnectDataDry.StartPoint = lineConnectDatas[j].EndPoint;
                                                lineConnectDataDry.EndPoint = moveLine.GetEndPoint(1);
                                                lineConnectDataDry.DryPipeLines = lineConnectDatas[j].DryPipeLines;
                                                lineConnectDatas.Add(lineConnectDataDry);
                                            }
                                            break;
                                    }
                                }
                                #endregion
                                // MoveLine must be set before DealWithParallel, which reads it to
                                // place the neighbouring lines.
                                lineConnectDatas[j].MoveLine = moveLine;
                                #region 处理与此平移线平行的所有点的连接线
                                DealWithParallel(ref lineConnectDatas, ref pendingShortDatas, lineConnectDatas[j]);
                                #endregion

                                // Only the first crossing line found is shifted for each short
                                // line end.
                                break;
                            }
                        }
                    }
                }
                // The end sits on a sprinkler, so the line through the start is shifted instead.
                if (!isEnd)
                {
                    for (int j = 0; j < lineConnectDatas.Count; j++)
                    {
                        if (JtCurve.IsEqual(lineConnectDatas[j].Line, lineShortDatas[i].Line))
                        {
                            continue;
                        }
                        if (JtXYZ.IsInLine(pointStart, lineConnectDatas[j].Line, true))
                        {
                            if (!JtXYZ.IsVectorsEqual(JtXYZ.GetNormal(lineConnectDatas[j].Line.Direction), JtXYZ.GetNormal(lineShortDatas[i].Line.Direction), false, 0.01))
                            {
                                // The short line's direction now points toward the sprinkler, so
                                // it is negated to keep the shift away from it. Example: a short
                                // line from (0,0.3 ft) to a sprinkler at (0,0) moves the crossing
                                // line to y = 0.3 + 0.492 = 0.792 ft.
                                Line moveLine = JtLine.Move(lineConnectDatas[j].Line, JtXYZ.GetNormal(lineShortDatas[i].Line.Direction).Negate(), JtUnitConversion.MmToFoot(150));//反向向量
                                #region 干管处处理
                                //移动后，后喷头间干管没了，需重新生成干管
                                if (lineConnectDatas[j].dryPipe != DryPipe.none)
                                {
                                    switch (lineConnectDatas[j].dryPipe)
                                    {
                                        case DryPipe.spoint:
                                            bool isThroughs = true;
                                            foreach (Line line2 in lineConnectDatas[j].DryPipeLines)
                                            {
                                                //端点相交
                                                if (JtXYZ.IsInLine(moveLine.GetEndPoint(0), line2, true))
                                                {
                                                    isThroughs = false;
                                                    break;
                                                }
                                            }
                                            if (isThroughs)
                                            {
                                                LineConnectData lineConnectDataDry = new LineConnectData();
                                                lineConnectDataDry.Line = Line.CreateBound(lineConnectDatas[j].StartPoint, moveLine.GetEndPoint(0));
                                                lineConnectDataDry.MoveLine = lineConnectDataDry.Line;
                                                lineConnectDatas[j].dryPipe = DryPipe.contain;
                                                lineConnectDataDry.dryPipe = DryPipe.spoint;
                                                lineConnectDataDry.StartPoint = lineConnectDatas[j].StartPoint;
                                                lineConnectDataDry.EndPoint = moveLine.GetEndPoint(0);
                                                lineConnectDataDry.DryPipeLines = lineConnectDatas[j].DryPipeLines;
                                                lineConnectDatas.Add(lineConnectDataDry);
                                            }
                                            break;
                                        default:
                                            isThroughs = true;
                                            foreach (Line line2 in lineConnectDatas[j].DryPipeLines)
                                            {
                                                //端点相交
                                                if (JtXYZ.IsInLine(moveLine.GetEndPoint(1), line2, true))
                                                {
                                                    isThroughs = false;
                                                    break;
                                                }
                                            }
                                            if (isThroughs)
                                            {
                                                LineConnectData lineConnectDataDry = new LineConnectData();
                                                lineConnectDataDry.Line = Line.CreateBound(lineConnectDatas[j].EndPoint, moveLine.GetEndPoint(1));
                                                lineConnectDataDry.MoveLine = lineConnectDataDry.Line;
                                                lineConnectDatas[j].dryPipe = DryPipe.contain;
                                                lineConnectDataDry.dryPipe = DryPipe.epoint;
                                                lineConnectDataDry.StartPoint = lineConnectDatas[j].EndPoint;
                                                lineConnectDataDry.EndPoint = moveLine.GetEndPoint(1);
                                                lineConnectDataDry.DryPipeLines = lineConnectDatas[j].DryPipeLines;
                                                lineConnectDatas.Add(lineConnectDataDry);
                                            }
                                            break;
                                    }
                                }
                                #endregion
                                lineConnectDatas[j].MoveLine = moveLine;
                                #region 处理与此平移线平行的某些点的连接线
                                // The neighbours of the line just shifted are dragged along, and
                                // the short lines they reach leave the pending list.
                                DealWithParallel(ref lineConnectDatas, ref pendingShortDatas, lineConnectDatas[j]);
                                #endregion

                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 处理移动线条后与其平行的线条
        /// </summary>
        /// <param name="lineConnectDatas">所有要进行喷淋的线条</param>
        /// <param name="lineShortDatas">待处理的短线条</param>
        /// <param name="lineConnectData">移动后的线条</param>
        public void DealWithParallel(ref List<LineConnectData> lineConnectDatas, ref List<LineConnectData> lineShortDatas, LineConnectData lineConnectData)
        {
            //原有线条的起点和终点
            XYZ pointStart = lineConnectData.StartPoint;
            // The moved line's stored end points, still at their old place, are used to find
            // neighbours by their Line end points.
            XYZ pointEnd = lineConnectData.EndPoint;
            for (int i = 0; i < lineConnectDatas.Count; i++)
            {
                // The moved line itself is skipped by geometric comparison.
                if (JtCurve.IsEqual(lineConnectDatas[i].Line, lineConnectData.Line))
                {
                    continue;
                }
                if (JtXYZ.IsEqual(pointStart, lineConnectDatas[i].Line.GetEndPoint(0)) || JtXYZ.IsEqual(pointStart, lineConnectDatas[i].Line.GetEndPoint(1)))
                {
                    // Lines that already have a MoveLine are left alone, including shifted lines
                    // and bridges. This also ends the recursion: each recursive call follows a
                    // line whose MoveLine was just set, so no line is followed twice.
                    if (lineConnectDatas[i].MoveLine == null)
                    {
                        // A parallel neighbour is carried across onto the moved line. The vector
                        // and distance run from its end point 1 to that point's projection on
                        // MoveLine. Example: a neighbour at y = 0.3 ft beside a line moved to y =
                        // 0.792 ft moves 0.492 ft in +Y. The recursion then drags that neighbour's
                        // own neighbours.
                        if (JtXYZ.IsVectorsEqual(JtXYZ.GetNormal(lineConnectDatas[i].Line.Direction), JtXYZ.GetNormal(lineConnectData.Line.Direction), false, 0.01))
                        {
                            //求此线点与移动后线的垂直向量
                            XYZ vector = JtXYZ.GetVector(lineConnectDatas[i].Line.GetEndPoint(1), JtXYZ.GetProject(lineConnectDatas[i].Line.GetEndPoint(1), lineConnectData.MoveLine));
                            //求出大小
                            double distance = lineConnectDatas[i].Line.GetEndPoint(1).DistanceTo(JtXYZ.GetProject(lineConnectDatas[i].Line.GetEndPoint(1), lineConnectData.MoveLine));
                            lineConnectDatas[i].MoveLine = JtLine.Move(lineConnectDatas[i].Line, vector, distance);
                            DealWithParallel(ref lineConnectDatas, ref lineShortDatas, lineConnectDatas[i]);
                        }
                        else
                        {
                            // A crossing neighbour keeps its end away from pointStart and is
                            // stretched to MoveLine's end point 0, so a branch that met the old
                            // start now meets the shifted start.
                            if (JtXYZ.IsEqual(lineConnectDatas[i].Line.GetEndPoint(0), pointStart))
                            {
                                lineConnectDatas[i].MoveLine = Line.CreateBound(lineConnectDatas[i].Line.GetEndPoint(1), lineConnectData.MoveLine.GetEndPoint(0));
                            }
                            else
                            {
                                lineConnectDatas[i].MoveLine = Line.CreateBound(lineConnectDatas[i].Line.GetEndPoint(0), lineConnectData.MoveLine.GetEndPoint(0));
                            }
                        }
                        #region 从集合中剔除需要操作的点
                        // Short lines equal to this neighbour are dropped from the pending list,
                        // so PointToLine does not process them again.
                        for (int j = 0; j < lineShortDatas.Count; j++)
                        {
                            if (JtCurve.IsEqual(lineShortDatas[j].Line, lineConnectDatas[i].Line))
                            {
                                lineShortDatas.RemoveAt(j);
                            }
                        }
                        #endregion
                    }
                }
                // This check is separate from the start-side one. A neighbour touching both ends
                // is handled only on the start side, because its MoveLine is set by then.
                if (JtXYZ.IsEqual(pointEnd, lineConnectDatas[i].Line.GetEndPoint(0)) || JtXYZ.IsEqual(pointEnd, lineConnectDatas[i].Line.GetEndPoint(1)))
                {
                    if (lineConnectDatas[i].MoveLine == null)
                    {
                        // This is the same parallel carry as on the start side, measured from the
                        // neighbour's end point 1 to its projection on MoveLine.
                        if (JtXYZ.IsVectorsEqual(JtXYZ.GetNormal(lineConnectDatas[i].Line.Direction), JtXYZ.GetNormal(lineConnectData.Line.Direction), false, 0.01))
                        {
                            //求此线点与移动后线的垂直向量
                            XYZ vector = JtXYZ.GetVector(lineConnectDatas[i].Line.GetEndPoint(1), JtXYZ.GetProject(lineConnectDatas[i].Line.GetEndPoint(1), lineConnectData.MoveLine));
                            //求出大小
                            double distance = lineConnectDatas[i].Line.GetEndPoint(1).DistanceTo(JtXYZ.GetProject(lineConnectDatas[i].Line.GetEndPoint(1), lineConnectData.MoveLine));
                            lineConnectDatas[i].MoveLine = JtLine.Move(lineConnectDatas[i].Line, vector, distance);
                            DealWithParallel(ref lineConnectDatas, ref lineShortDatas, lineConnectDatas[i]);
                        }
                        else
                        {
                            // The neighbour keeps its end away from pointEnd and is rejoined to
                            // MoveLine's end point 1.
                            if (JtXYZ.IsEqual(lineConnectDatas[i].Line.GetEndPoint(1), pointEnd))
                            {
                                lineConnectDatas[i].MoveLine = Line.CreateBound(lineConnectDatas[i].Line.GetEndPoint(0), lineConnectData.MoveLine.GetEndPoint(1));
                            }
                            else
                            {
                                lineConnectDatas[i].MoveLine = Line.CreateBound(lineConnectDatas[i].Line.GetEndPoint(1), lineConnectData.MoveLine.GetEndPoint(1));
                            }
                        }
                        //从集合中剔除需要操作的点
                        for (int j = 0; j < lineShortDatas.Count; j++)
                        {
                            if (JtCurve.IsEqual(lineShortDatas[j].Line, lineConnectDatas[i].Line))
                            {
                                lineShortDatas.RemoveAt(j);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 配管
        /// </summary>
        /// <param name="curves">所有喷淋线</param>
        /// <param name="curve">起始线</param>
        /// <returns>各线对应的管径</returns>
        public Dictionary<Line, double> CalculatePipe(List<Line> curves,Line curve)
        {
            // The map is returned on failure too, holding whatever lines were sized before the
            // exception.
            Dictionary<Line, double> lineAndDiameters = new Dictionary<Line, double>();
            try
            {
                List<XYZ> points = new List<XYZ>();
                List<Line> insertCurves = new List<Line>();
                int num22 = 0;
                int num = 0;
                Dictionary<Line, List<Line>> keys = new Dictionary<Line, List<Line>>();
                //获取各喷头处线数量
                Dictionary<Line, int> lineAndNums = new Dictionary<Line, int>();
                // Sprinklers are taken from the active view's level, not from a plan passed in.
                List<FamilyInstance> teeses = Doc.GetElementsByClassAndCategory<FamilyInstance>(BuiltInCategory.OST_Sprinklers)
                .Where(x => x.LevelId.IntegerValue == Doc.ActiveView.GenLevel.Id.IntegerValue).ToList();
                // GetCurve fills keys with each reached line and the lines it newly reaches. The
                // other ref arguments are its walking state.
                GetCurve(curve, curves, ref points, ref insertCurves, ref num22, ref num, ref keys);
                foreach (KeyValuePair<Line, List<Line>> kvp in keys)
                {
                    List<Line> forLines = new List<Line>();
                    List<Line> throughs = new List<Line>();
                    // The key's direct children seed judge; a line with no children leaves
                    // throughs empty.
                    if (kvp.Value != null && kvp.Value.Count > 0)
                    {
                        throughs.AddRange(kvp.Value);
                    }
                    // judge adds the children and every later generation to forLines, so forLines
                    // holds all lines downstream of the key but not the key itself.
                    judge(throughs, ref forLines, ref keys);
                    int num4 = 0;
                    //终端喷淋
                    if (forLines != null && forLines.Count > 0)
                    {
                        // Each sprinkler is counted at most once, because of the break when its
                        // connector matches an end point of any downstream line.
                        foreach (FamilyInstance tee in teeses)
                        {
                            ConnectorSet set = tee.MEPModel.ConnectorManager.Connectors;
                            Connector connector = null;
                            // After the loop, connector holds the last connector in the set.
                            foreach (object obj2 in set)
                            {
                                connector = obj2 as Connector;
                            }
                            // The connector origin and the lines are both flattened to Z = 0, so
                            // height does not affect the match; a tolerance of 1 is passed to
                            // IsEqual.
                            XYZ pp = JtXYZ.UniteZ(connector.Origin, 0);
                            foreach (Line line in forLines)
                            {
                                //检查喷头
                                if (JtXYZ.IsEqual(pp, JtCurve.UniteCurveZ(line, 0).GetEndPoint(0),1) ||
                                    JtXYZ.IsEqual(pp, JtCurve.UniteCurveZ(line, 0).GetEndPoint(1),1))
                                {
                                    num4++;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        //喷头到自身
                        num4++;
                    }

                    // A line with nothing downstream counts as feeding one sprinkler. A line whose
                    // downstream lines touch no sprinkler stays at 0.
                    lineAndNums.Add(kvp.Key, num4);
                }
                foreach (KeyValuePair<Line, int> kvp in lineAndNums)
                {
                    // Only the level 0 table is used. Example: 1 sprinkler gives 25, 4 give 40, 12
                    // give 65, and a count of 0 gives 0.
                    double d = PipeDiameter(0, kvp.Value);
                    lineAndDiameters.Add(kvp.Key, d);
                }
                return lineAndDiameters;
            }
            catch (Exception ex)
            {

                // The error is logged for the developer, and a message is shown to the user. The
                // partly filled map is returned below.
                errorMessage.AddLine(ex.ExceptionMessage());
                userMessage.AddLine("推算管径出错");
            }
            return lineAndDiameters;
        }


        /// <summary>
        /// 获取所有和这些线直接或者间接联通的线
        /// key:线，values：直接与它联通的线
        /// </summary>
        /// <param name="curves2">联通的线</param>
        /// <param name="allCurve">所有进入方法的线</param>
        /// <param name="keys">对应上面所述</param>
        public void judge(List<Line> curves2, ref List<Line> allCurve, ref Dictionary<Line, List<Line>> keys)
        {
            try
            {
                // The current generation is recorded before the next generation is looked up.
                foreach (Line line in curves2)
                {
                    allCurve.Add(line);
                }
                List<Line> curves3 = new List<Line>();
                foreach (Line line in curves2)
                {
                    // Children are matched by JtCurve.IsEqual over every key rather than by
                    // dictionary lookup, so a geometrically equal Line object also matches.
                    foreach (KeyValuePair<Line, List<Line>> kvp in keys)
                    {
                        if (JtCurve.IsEqual(kvp.Key, line))
                        {
                            if (kvp.Value!=null&&kvp.Value.Count>0)
                            {
                                curves3.AddRange(kvp.Value);
                            }
                        }
                    }
                }
                // The recursion ends at a generation with no children; the lists GetCurve stores
                // for dead-end lines are empty.
                if (curves3 != null && curves3.Count > 0)
                {
                    curves2 = curves3;
                    judge(curves2, ref allCurve, ref keys);
                }
            }
            catch (Exception ex)
            {
                // A failure stops the search at this depth; allCurve keeps the lines already
                // added.
                errorMessage.AddLine(ex.ExceptionMessage());
                userMessage.AddLine("递归找线出错");
            }
        }

        /// <summary>
        /// 获取直接联通的线
        /// </summary>
        /// <param name="line">当前线条</param>
        /// <param name="curves">在此线条下的所有线</param>
        /// <param name="notUse">已用过的或不能用的线</param>
        /// <param name="resultCurves">获取的线</param>
        public void GetCurve(Curve line, List<Line> curves,
            ref List<XYZ> notUse, ref List<Line> resultCurves,
            ref int whileNums, ref int conNum, ref Dictionary<Line, List<Line>> keys)
        {
            try
            {
                List<XYZ> takeUs = new List<XYZ>();
                List<Line> curves2 = new List<Line>();
                // whileNums counts calls across the whole walk through ref. Each call after the
                // first enters a line at a joint not used before, so a line is entered at most once
                // from each line it meets; the cap, lines squared, cuts no walk of the network.
                whileNums++;
                // Once the cap is passed, the call returns without adding a key, so that line and
                // anything past it get no size.
                if (whileNums > curves.Count * curves.Count)
                {
                    return;
                }
                foreach (var item in curves)
                {
                    // This is a reference comparison, so the current line object is skipped.
                    if (item != line)
                    {
                        //求交点
                        var points = JtCurve.GetInsterPoint(line, item, false);
                        if (points != null && points.Count > 0)
                        {
                            bool isFind = true;
                            if (notUse != null && notUse.Count > 0)
                            {
                                foreach (XYZ point in notUse)
                                {
                                    // Only the first intersection point is used. A line is taken
                                    // unless that point matches a joint already used, within
                                    // 0.001.
                                    if (JtXYZ.IsEqual(point, points.First(), 0.001))
                                    {
                                        isFind = false;
                                        break;
                                    }
                                }
                            }
                            if (isFind)
                            {
                                takeUs.Add(points.First());
                                curves2.Add(item);
                                resultCurves.Add(item);
                            }
                        }
                    }
                }
                // Joints are registered only after the scan. So several lines meeting the current
                // one at the same point, as at a tee, are all taken. After that the point is
                // blocked, so none of them walks back to its parent or siblings through it.
                notUse.AddRange(takeUs);
                takeUs.Clear();
                // Dictionary.Add throws if an equal key is already present; the catch below then
                // logs it and this call stops.
                keys.Add(JtCurve.GetLine(line), curves2);
                if (curves2 != null && curves2.Count > 0)
                {
                    foreach (var item in curves2)
                    {
                        // The walk is depth-first, so one branch is followed to its dead ends
                        // before the next child.
                        GetCurve(item, curves, ref notUse, ref resultCurves, ref whileNums, ref conNum, ref keys);
                    }
                }
                else
                {
                    // conNum counts dead-end lines that reach no new line.
                    conNum++;
                }
            }
            catch (Exception ex)
            {
                errorMessage.AddLine(ex.ExceptionMessage());
                userMessage.AddLine("线排序出错");
            }
        }

        /// <summary>
        /// 获取管径
        /// </summary>
        /// <param name="level">计算类型</param>
        /// <param name="num">喷头数量</param>
        /// <returns>管径</returns>
        public double PipeDiameter(int level, int num)
        {
            // The result stays 0 when no band matches: num at 0 or below, or a level other than 0
            // or 1.
            double diameter = 0;
            // 通过level标识是喷淋管径的计算
            if (level == 0)
            {
                // The level 0 bands are: 1 → 25, 2–3 → 32, 4–5 → 40, 6–10 → 50, 11–47 → 65, and 48
                // or more → 80.
                if (num == 1)
                {
                    diameter = 25;////自动喷淋加这个
                }
                else if (num > 1 && num <= 3)
                {
                    diameter = 32;
                }
                else if (num > 3 && num <= 5)
                {
                    diameter = 40;
                }
                else if (num > 5 && num <= 10)
                {
                    diameter = 50;
                }
                else if (num > 10 && num < 48)
                {
                    diameter = 65;
                }
                else if (num >= 48)
                {
                    diameter = 80;
                }
            }
            else if (level == 1)
            {
                // The level 1 bands are: 1–2 → 25, 3 → 32, 4–7 → 50, 8–11 → 65, 12–31 → 80, and 32
                // or more → 100.
                if (num >= 1 && num < 3)
                {
                    diameter = 25;
                }
                else if (num >= 3 && num < 4)
                {
                    diameter = 32;
                }
                else if (num >= 4 && num < 8)
                {
                    diameter = 50;
                }
                else if (num >= 8 && num < 12)
                {
                    diameter = 65;
                }
                else if (num >= 12 && num < 32)
                {
                    diameter = 80;
                }
                else if (num >= 32)
                {
                    diameter = 100;
                }
            }
            return diameter;
        }

        /// <summary>
        /// 计算喷淋向上长度
        /// </summary>
        /// <param name="level">当前楼层标高</param>
        /// <returns>向上长度</returns>
        public double SprayUpHeight(Level level)
        {
            // 获取上一楼层
            Level uplevel = level.GetTopLevel(Doc);
            // A level whose name contains the outdoor ground text is skipped once, moving up one
            // more level.
            if (uplevel.Name.Contains("室外地坪"))
            {
                //指向上一个楼层对象
                uplevel = uplevel.GetTopLevel(Doc);
            }
            // The first floor found on the upper level supplies the slab thickness.
            Floor upfloor = Doc.GetElementsByClassAndCategory<Floor>(BuiltInCategory.OST_Floors)
                .Where(x => x.LevelId.IntegerValue == uplevel.Id.IntegerValue).FirstOrDefault();
            //上一层的结构底板高度
            double upfloorThickness = upfloor.GetParameter(BuiltInParameter.STRUCTURAL_FLOOR_CORE_THICKNESS).AsDouble();
            //向上高度=本楼层高度 - 上一楼层结构高度 - 管道保护层厚度 - 标高
            double height = uplevel.Elevation - upfloorThickness - JtUnitConversion.MmToFoot(100) - level.Elevation;
            return height;
        }
        #endregion
    }
}
