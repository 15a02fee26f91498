#region Namespaces

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.ResidentialWaterMonomer.VersionConvert.ModelCommon;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using Document = Autodesk.Revit.DB.Document;
using ModelCommon = ObnoRex.ResidentialWaterMonomer.AutomaticSpray.ModelCommon.ModelCommon;

#endregion

namespace ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Cmd
{
    [Transaction(TransactionMode.Manual)]
    public partial class FireSprinklerLayoutCmd : YjBaseCommand
    {
        /// <summary>
        /// The family is loaded in its own transaction, committed before the views are scanned, so
        /// symbol is already set when SprayPlaces runs.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData,
            ref string message, ElementSet elements)
        {
            StopWatchUtil.Start();
            using (var trans = new Transaction(Doc, "载入族"))
            {
                trans.Start();

                // The family name must match exactly; a family already in the document is reused
                // instead of being loaded from disk.
                var families =
                    Doc.GetElementsByClassAndCategory<Family>(BuiltInCategory.INVALID, null)
                        .Where(x => x.Name.Equals("喷头-闭式-直立型-DF"))
                        .ToList();
                Family family = null;
                if (families.Count > 0)
                {
                    family = families.First(); //获取族类型
                }
                else
                {
                    // The file is read from the FamilyLib folder under the program path, and
                    // LoadFamily hands the loaded family back through the out parameter.
                    var path = BPath.ProgramPath + @"\FamilyLib\2018\SprayFamily\喷头-闭式-直立型-DF.rfa";
                    Doc.LoadFamily(path, out family);//载入族类型
                }
                // Only the first type of the family is used, whatever other types it holds.
                symbol = Doc.GetElement(family.GetFamilySymbolIds().First()) as FamilySymbol;
                trans.Commit();
            }

            //获取地下楼层的消防建模平面图
            var planList = Doc.GetElementsByClassAndCategory<ViewPlan>(BuiltInCategory.OST_Views, null)
                .Where(x => x.Name.Contains("消防建模平面") && x.GenLevel != null && x.GenLevel.Elevation < 0).ToList();
            // Views were chosen by a name fragment and a level below zero elevation (internal
            // units, feet); views with no level are dropped before Elevation is read.
            foreach (var viewPlan in planList)
            {
                var sprayPlaces = SprayPlaces(viewPlan);
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// Returns one line per input line, in input order, each shifted 300 mm (about 0.984 ft) to
        /// one side and then extended or trimmed to where it meets its originally intersecting
        /// neighbours. On any exception the text is shown in a dialog and an empty list comes back,
        /// since results are gathered only at the very end.
        /// </summary>
        public List<Line> OffsetLines(List<Line> lines)
        {
            var originalAndvertical = new List<Line>();
            try
            {
                // First pass: for each line, record the other lines that intersect it and are not
                // collinear with it; lines equal to it within 0.01 are skipped and duplicates are
                // kept out.
                var ll = new List<MoveLinesData>();
                foreach (var oLine in lines)
                {
                    var data = new MoveLinesData();
                    data.OriginalLine = oLine;
                    var inter = new List<Line>();
                    //查找封闭图形的线段
                    foreach (var line in lines)
                    {
                        if (line.IsEqual(oLine, 0.01))
                        {
                            continue;
                        }
                        if (line.GetInterPoint(oLine, false, null) != null &&
                            !line.IsCollinear(oLine, 0.0022965879265091863))
                        {
                            if (!inter.Contains(line))
                            {
                                inter.Add(line);
                            }
                        }
                    }
                    data.IntersectLine = inter;
                    ll.Add(data);
                }

                //列表去除平行重复的线段
                var lineList = new List<Line>();
                foreach (var line in lines)
                {
                    lineList.Add(line);
                }
                // Maps each original line to its shifted copy. Parallel lines later in the list
                // are moved along the first line's perpendicular, so a parallel group all moves
                // the same way, and are removed so they are not visited again as i. Dictionary.Add
                // throws if the same line object appears twice.
                var lineDic = new Dictionary<Line, Line>();
                for (int i = 0; i < lineList.Count; i++)
                {
                    // The offset direction is the first vector GetVertical returns for the unit
                    // direction; the 300 mm distance is converted to feet.
                    var newLine = lineList[i].Move(lineList[i].Direction.GetNormal().GetVertical()[0],
                        JtUnitConversion.MmToFoot(300));
                    lineDic.Add(lineList[i], newLine);
                    // Walking j downward keeps RemoveAt(j) from shifting entries still to be
                    // checked.
                    for (int j = lineList.Count - 1; j > i; j--)
                    {
                        if (lineList[i].Direction.GetNormal()
                            .IsVectorsEqual(lineList[j].Direction.GetNormal(), false,
                                0.01))
                        {
                            if (lineList[i].Direction.GetNormal()
                                .IsVectorsEqual(lineList[j].Direction.GetNormal(), false,
                                    0.01))
                            {
                                var newLine1 = lineList[j].Move(lineList[i].Direction.GetNormal().GetVertical()[0],
                                    JtUnitConversion.MmToFoot(300));
                                lineDic.Add(lineList[j], newLine1); ;
                                lineList.RemoveAt(j);
                            }
                        }
                    }
                }

                // Swaps each original line in the records, as OriginalLine and inside every
                // IntersectLine list, for its shifted copy, matching with IsEqual at a 0.01
                // tolerance.
                foreach (var old in lineDic)
                {
                    for (int i = 0; i < ll.Count; i++)
                    {
                        if (ll[i].OriginalLine.IsEqual(old.Key, 0.01))
                        {
                            ll[i].OriginalLine = old.Value;
                        }
                        for (int j = 0; j < ll.Count; j++)
                        {
                            for (int k = 0; k < ll[j].IntersectLine.Count; k++)
                            {
                                if (old.Key.IsEqual(ll[j].IntersectLine[k], 0.01))
                                {
                                    ll[j].IntersectLine[k] = old.Value;
                                }
                            }
                        }
                    }
                }

                // Records are handled in order and each finished line is written back into the
                // others' IntersectLine lists, so later lines are trimmed against already adjusted
                // neighbours and the result depends on input order.
                for (int i = 0; i < ll.Count; i++)
                {
                    //用一个新的线段与相交线处理，最后使用新的线替换原线段
                    var oldLine = ll[i].OriginalLine;
                    var newLine = ll[i].OriginalLine;
                    foreach (var line in ll[i].IntersectLine)
                    {
                        //获取相交点
                        var point = JtLine.GetIntersectionPoint(newLine, line, 0, true);
                        // The endpoint nearer the intersection is replaced by it. Example: line
                        // (0,0)-(10,0) and point (-1,0) give distances 1 and 11, so the new line
                        // is (-1,0)-(10,0). When end 1 is nearer, the new line runs from the point
                        // back to end 0, reversing its direction.
                        if (point.DistanceTo(newLine.GetEndPoint(0)) < point.DistanceTo(newLine.GetEndPoint(1)))
                        {
                            newLine = Line.CreateBound(point, newLine.GetEndPoint(1));
                        }
                        else
                        {
                            newLine = Line.CreateBound(point, newLine.GetEndPoint(0));
                        }
                    }
                    if (newLine != null)
                    {
                        ll[i].OriginalLine = newLine;
                        //循环替换原始线段
                        for (int j = 0; j < ll.Count; j++)
                        {
                            // Matching uses oldLine, the shifted line before this trim, because
                            // that is what the other records hold now.
                            for (int k = 0; k < ll[j].IntersectLine.Count; k++)
                            {
                                if (oldLine.IsEqual(ll[j].IntersectLine[k], 0.01))
                                {
                                    ll[j].IntersectLine[k] = newLine;
                                }
                            }
                        }
                    }
                }

                foreach (var item in ll)
                {
                    originalAndvertical.Add(item.OriginalLine);
                }
            }
            catch (Exception ex)
            {
                // Only the exception text is reported; the method still returns normally.
                JtTaskDialog.Show(TaskDialog, ex.ToString());
            }
            return originalAndvertical;
        }

        /// <summary>
        /// CalculatePipe's result maps each pipe centre line to the diameter set on it; the pipes
        /// are created on the plan's level and joined afterwards in a separate transaction.
        /// </summary>
        public void CreatePipes(ViewPlan viewPlan, List<Line> lines, Line line)
        {
            //处理管径数据
            var dict = CalculatePipe(lines, line);
            //标高
            var genlevelid = viewPlan.GenLevel.Id;
            //创建管道集合
            var pipelist = new List<Pipe>();

            using (var trans = new Transaction(Doc, "创建管道"))
            {
                //开始事物
                trans.Start();
                JtTransaction.HandleError(trans);
                foreach (var item in dict)
                {
                    // Both lookups run once per pipe and return the same type each time; a null
                    // type stops pipe creation here.
                    var pipeSystemType = GetPipingSystemType(); //systemtype
                    var pipeType = GetPipeType(); // pipetype
                    if (pipeSystemType == null || pipeType == null)
                    {
                        trans.RollBack();
                        return;
                    }
                    // Each pipe runs from the key line's start to its end, so its connectors sit
                    // on the line endpoints that the joining pass compares.
                    var pipe = Pipe.Create(Doc, pipeSystemType.Id, pipeType.Id, genlevelid, item.Key.GetEndPoint(0),
                        item.Key.GetEndPoint(1)); //创建管道
                    PipeUtils.SetPipeDiameter(pipe, item.Value); //设置管道管径
                    pipelist.Add(pipe);
                }
                // The completion message appears before Commit, while the transaction is still
                // open.
                JtTaskDialog.Show(TaskDialog, "创建完成");
                trans.Commit();
            }

            //连接管道
            using (var trans = new Transaction(Doc, "连接管道"))
            {
                trans.Start();
                JtTransaction.HandleError(trans);
                // For each free connector, every other pipe with a free connector at the same
                // point within 0.001 ft is collected, so result counts the other pipe ends meeting
                // there.
                for (var i = 0; i < pipelist.Count; i++)
                {
                    var connectorPipe = pipelist[i].ConnectorManager.Connectors.Cast<Connector>().ToList();
                    foreach (var con in connectorPipe) //遍历管道连接件
                    {
                        var result = new List<Pipe>(); //存储找到的属于该族的管道
                        // Connectors joined by fittings made earlier in this loop report as
                        // connected and are skipped, so a junction fitted from one pipe is not
                        // fitted again from another.
                        if (!con.IsConnected)
                        {
                            for (var j = 0; j < pipelist.Count; j++)
                            {
                                if (i == j) continue;
                                var connectorOther = pipelist[j].ConnectorManager.Connectors.Cast<Connector>().ToList();
                                foreach (var conn in connectorOther)
                                {
                                    if (!conn.IsConnected)
                                    {
                                        if (con.Origin.IsEqual(conn.Origin, 0.001))
                                        {
                                            result.Add(pipelist[j]);
                                        }
                                    }
                                }
                            }
                        }
                        if (result.Count == 0)
                        {
                            continue;
                        }
                        // One other end gives a two-pipe joint; two give a tee with this pipe as
                        // the first argument.
                        if (result.Count == 1)
                        {
                            MEPCurveLinkUtils.ElowOrMerge(pipelist[i], result.First(), false);
                        }
                        else if (result.Count == 2)
                        {
                            MEPCurveLinkUtils.NewTeeFittingAuto(pipelist[i], result.FirstOrDefault(),
                                result.LastOrDefault());
                        }
                        else
                        {
                            // With three or more, neighbours are split by whether their direction
                            // matches this pipe's within 0.01, then ordered as this pipe, the
                            // non-parallel ones, then the parallel ones. Example: a pipe along X
                            // meeting one X pipe and two Y pipes gives [this, Y1, Y2, X2], so
                            // entries 0 and 3 form the straight run passed by ref and 1 and 2 the
                            // branches. Only the first four entries are used.
                            var parllist = new List<Pipe>();
                            var verlist = new List<Pipe>();
                            var newlist = new List<Pipe>(4);
                            //分类平行管段与正交管段
                            foreach (var item in result)
                            {
                                if (item.GetCurve().GetLine().Direction.GetNormal()
                                    .IsVectorsEqual(pipelist[i].GetCurve().GetLine().Direction.GetNormal(), false,
                                        0.01))
                                {
                                    parllist.Add(item);
                                }
                                else
                                {
                                    verlist.Add(item);
                                }
                            }
                            newlist.Add(pipelist[i]);
                            newlist.AddRange(verlist);
                            newlist.AddRange(parllist);
                            MEPCurve pipe = newlist[0];
                            MEPCurve pipe2 = newlist[3];
                            MEPCurveLinkUtils.NewCrossFitting(Doc, ref pipe, newlist[1], newlist[2], ref pipe2);
                        }

                    }
                }
                trans.Commit();
            }
        }


        /// <summary>
        /// Returns the first piping system type whose name contains name, which has a default, or
        /// null when none matches; among several matches the collector's order decides.
        /// </summary>
        public PipingSystemType GetPipingSystemType(string name = "喷淋")
        {
            PipingSystemType pipesystype = null;
            var systemFilter = new FilteredElementCollector(Doc);
            pipesystype = systemFilter.OfClass(typeof(PipingSystemType))
                    .Where(x => x.Name.Contains(name)).FirstOrDefault() as PipingSystemType;
            return pipesystype;
        }

        /// <summary>
        /// 获取管段类型
        /// </summary>
        /// <returns></returns>
        public PipeType GetPipeType()
        {
            PipeType pipetype = null;
            var pipetypeFilter = new FilteredElementCollector(Doc);
            // No name filter is applied: the first pipe type the collector yields is taken, or
            // null if the document has none.
            pipetype = pipetypeFilter.OfClass(typeof(PipeType)).FirstOrDefault() as PipeType;
            return pipetype;
        }
    }
}
