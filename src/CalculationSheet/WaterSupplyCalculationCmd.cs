/*
 * Builds a residential water-supply calculation sheet and saves it as a Word file on the desktop.
 * DoWork calls Get_CalculationSheet, which first checks the stored partition data and then walks
 * the levels from lowest to highest. For each level it sums one pipe's 给水当量 per matching room into
 * a Unit, then derives the cumulative load, the simultaneous outflow probability and the flow. The
 * Unit list goes to OutputCalculationSheet, which writes the formulas and a nine-column table with
 * one row per Unit. Notices come back through two out StringBuilders, while each worker method
 * catches and shows its own exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.LogHelper;
using Spire.Doc;
using Spire.Doc.Documents;
using Spire.Doc.Fields.OMath;
using Architecture = Autodesk.Revit.DB.Architecture;
using Plumbing = Autodesk.Revit.DB.Plumbing;

namespace ObnoRex.ResidentialWaterMonomer.CalculationSheet
{
    [Transaction(TransactionMode.Manual)]
    public class WaterSupplyCalculationCmd : YjBaseCommand
    {



        /// <summary>
        /// Always returns Result.Succeeded. Problems surface only as dialogs, either from the
        /// merged builders here or from the exception handlers inside the two worker methods.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            DebugLog log = new DebugLog("给水计算书",SoftWareType.RevitArchitecture);

            // 用于catch出来的错误处理
            var catchMessage = new System.Text.StringBuilder();
            // 用于用户显示的信息
            var userMessage = new System.Text.StringBuilder();

            // These values and the optional T go into Get_CalculationSheet, where the per-floor
            // figures are computed from each floor's equivalents, not from these arguments.
            double qL = 250;
            double m = 3.2;
            double Kh = 2.5;
            System.Text.StringBuilder sheetCatchMessage, sheetUserMessage;
            // Get_CalculationSheet creates both out builders before its try block, so they are
            // never null here, even when it fails.
            Get_CalculationSheet( qL,  m,  Kh, out sheetCatchMessage, out sheetUserMessage);
            if (sheetCatchMessage.Length > 0)
            {
                catchMessage.AddLine(sheetCatchMessage);
            }
            if (sheetUserMessage.Length > 0)
            {
                userMessage.AddLine(sheetUserMessage);
            }



            // The only text Get_CalculationSheet writes to its builders is the missing-partition
            // notice, which goes into both, so that notice appears in two dialogs one after the
            // other.
            if (catchMessage.Length > 0)
            {
                TaskDialog.Show("a", catchMessage.ToString());
            }
            if (userMessage.Length > 0)
            {
                TaskDialog.Show("a", userMessage.ToString());
            }

            return Result.Succeeded;
        }


        /// <summary>
        /// Fills one Unit per level at or above elevation zero and passes the list to
        /// OutputCalculationSheet. With no partition setup it returns early with a notice in both
        /// builders. Any exception is shown through JtException, and then no sheet is written.
        /// </summary>
        public void Get_CalculationSheet(double qL, double m, double Kh, out System.Text.StringBuilder catchMessage, out System.Text.StringBuilder userMessage,double T = 24)
        {
            catchMessage = new System.Text.StringBuilder();
            userMessage = new System.Text.StringBuilder();
            try
            {
                string name = "";

                // The project info is taken from the document's own project information element.
                ProjectInfo projec = Doc.ProjectInformation;
                // The project number becomes the first part of every row label. The label part
                // stays empty when the parameter is missing or is not a string.
                var pc = projec.get_Parameter(BuiltInParameter.PROJECT_NUMBER);
                if (pc != null && pc.StorageType == StorageType.String)
                {
                    name = pc.AsString();
                }

                List<DFWaterRoomPartitionInfo> partitionInfos = new List<DFWaterRoomPartitionInfo>();

                // RevitDateGet fills the list passed in. Here its contents serve only as a gate:
                // with no partitions, no sheet is made.
                StoreDateInfoRepair.RevitDateGet(Doc, partitionInfos);
                if (partitionInfos == null || partitionInfos.Count == 0)
                {
                    catchMessage.AddLine( "没有设置分区信息，请检查");
                    userMessage.AddLine( "没有设置分区信息，请检查");
                    return;
                }
                // 第一步，计算出流和同时出流概率
                // 存储所有单元
                List<Unit> units = new List<Unit>();
                int NoWaterStop = 2;

                List<Element> levelss = JtLevel.GetLevels(Doc);
                List<Level> levels = new List<Level>();
                foreach (Element element in levelss)
                {
                    Level level = element as Level;
                    levels.Add(level);
                }
                // Ascending elevation makes the rows run from bottom to top and lets StartIndex
                // below count the levels at or under the current one.
                levels = levels.OrderBy(x => x.Elevation).ToList();
                foreach (Level level in levels)
                {
                    
                    // A level below zero gets no row, but it stays in levels and still counts
                    // toward StartIndex for the levels above it.
                    if (level.Elevation < 000)
                    {
                        continue;
                    }
                    // Rooms are collected from the level's plan view, which comes from
                    // JtElement.GetViewPlan with the 给排水建模 name.
                    ViewPlan v = JtElement.GetViewPlan(level, Doc,null,"给排水建模");
                    // Only rooms whose name contains 水, s or S are scanned. String.Contains is
                    // case-sensitive, which is why both s and S are listed.
                    List<Architecture.Room> roomss = JtRoom.GetRooms(Doc, v).Where(
                        x=>x.Name.Contains("水")||x.Name.Contains("s")||x.Name.Contains("S")).ToList();

                    Unit unit = new Unit();
                    unit.ProjectName = name;
                    // Unit and partition names are fixed single characters, so every row label has
                    // the same middle part between the project number and the floor name.
                    unit.UnitName = ";";
                    unit.PartitionName = " ";
                    unit.FloorName = level.Name;

                    // Equivalent starts at zero for each level and gains one pipe value per
                    // matching room that has a qualifying pipe.
                    double Equivalent=0;

                    foreach (var room in roomss)
                    {

                        View view1 = JtElement.GetViewPlan(room, Doc,null,"给排水建模");
                        List<Element> pipes = WaterPipe.GetRoomPipes(room, Doc, view1, 0);
                        


                        List<Plumbing.Pipe> pipess = new List<Plumbing.Pipe>();


                        foreach (var b in pipes)
                        {
                            if (b is Plumbing.Pipe)
                            {
                                Plumbing.Pipe aa = b as Plumbing.Pipe;
                                // Keeps only pipes that IsHorizontal_Kz does not report as
                                // horizontal. Horizontal runs are dropped before grouping.
                                if (!MepCurveCheck.IsHorizontal_Kz(aa))
                                {
                                    pipess.Add(aa);

                                }
                            }
                        }
                        // Groups pipes by plan position. A point from each pipe's curve is
                        // flattened to Z = 0 and X and Y are rounded to whole internal units, so
                        // pipes stacked at one spot share a key. Example: points (10.4, 5.2, 3)
                        // and (9.6, 4.8, 12) both key to (10, 5). Math.Round rounds halves to
                        // even, so 2.5 gives 2 and 3.5 gives 4.
                        var curveDic = new Dictionary<Tuple<double, double>, List<Plumbing.Pipe>>();
                        foreach (var pset in pipess)
                        {

                            XYZ p = JtCurve.GetEvaluate(JtElement.GetCurve(pset));
                            p = JtXYZ.UniteZ(p, 0);
                            var p1 = Tuple.Create(Math.Round(p.X, 0), Math.Round(p.Y, 0));

                            if (curveDic.ContainsKey(p1))
                            {
                                curveDic[p1].Add(pset);
                            }
                            else
                            {
                                curveDic.Add(p1, new List<Plumbing.Pipe>() { pset });
                            }
                        }
                        // Sorting by group size puts the group with the fewest pipes first, and
                        // that group is the one this room draws its value from.
                        curveDic = curveDic.OrderBy(o => o.Value.Count).ToDictionary(o => o.Key, p => p.Value);
                        // A room with no qualifying pipe adds nothing to the floor's Equivalent.
                        if (curveDic == null || curveDic.Count == 0) continue;

                        var pipeList = curveDic.First().Value;

                        // Within the chosen group the pipe whose evaluated point has the lowest Z
                        // is taken, so each room contributes exactly one 给水当量 value.
                        pipeList = pipeList.OrderBy(x => JtCurve.GetEvaluate(JtElement.GetCurve(x)).Z).ToList();
                        // 取最低的那个
                        Plumbing.Pipe pipe = pipeList.First();


                        // The value is read from that one pipe only. Other pipes in the same
                        // group, or in other groups of the room, add nothing.
                        Equivalent += pipe.GetParameter("给水当量").AsDouble();


                    }
                    
                       
                    double StartEquivalent = 0;
                    unit.Equivalent = Equivalent;
                    // StartIndex counts every level whose elevation is at or below this one,
                    // including this level itself and any below-zero levels.
                    int StartIndex = 0;
                    foreach (var otherLevel in levels)
                    {
                        if (otherLevel.Elevation <= level.Elevation)
                            StartIndex++;
                    }
                    // EquivalentAnd treats every counted level as carrying this floor's load.
                    // Example: a floor with Equivalent 3.5 that is the third level from the bottom
                    // gets 3.5 × 3 = 10.5.
                    unit.EquivalentAnd = Equivalent * StartIndex;
                    // Ng is the row's total equivalent (the ∑Ng column). With StartEquivalent (αc)
                    // = 0 this gives U1 = 1/√Ng: for Ng = 11, U1 ≈ 0.30 and Flow1 = 0.2 × 0.30 × 11
                    // ≈ 0.66. A floor with no load gets 0 for both.
                    double U1 = unit.EquivalentAnd > 0 ? (1 + StartEquivalent * Math.Pow(unit.EquivalentAnd - 1, 0.49)) / Math.Sqrt(unit.EquivalentAnd) : 0;
                    // U1 is kept as a fraction (0.30, not 30), so the U column of the table shows
                    // fractions even though the printed formula multiplies by 100.
                    double Flow1 = 0.2 * U1 * unit.EquivalentAnd;
                    // Rounding happens only for storage, and Flow1 was already computed from the
                    // unrounded U1. Example: U1 = 0.3015 is stored as 0.3.
                    unit.Probability = Math.Round(U1, 2);
                    unit.Flow = Math.Round(Flow1, 2);
                    // Diameter is fixed at 70, and velocity, slope and loss at -1, for every row.
                    // The table prints these values as they stand.
                    unit.PipeDiameter = 70.0;
                    double VelocityOfFlow = -1.0;
                    unit.VelocityOfFlow = Math.Round(VelocityOfFlow, 2);
                    double Slope = -1.0;
                    double Loss = -1.0;
                    unit.Slope = Math.Round(Slope, 3);
                    unit.Loss = Math.Round(Loss, 3);
                    // gaodu keeps the raw level elevation. OutputCalculationSheet does not print
                    // it.
                    unit.gaodu = level.Elevation;
                    units.Add(unit);
                }

                // Units are in ascending elevation order, and that order becomes the row order of
                // the table.
                OutputCalculationSheet(units);

                TaskDialog.Show("提示", "计算书已生成到桌面");
            }
            catch (Exception ex)
            {
                JtException.ShowExceptionMessage(ex, null);
            }
        }



        /// <summary>
        /// Writes a landscape A4 Word document: one paragraph holds the three formulas with their
        /// legends, followed by a table with a header row and one row per Unit in list order. An
        /// empty list still gives all the text and a header-only table. Exceptions are caught and
        /// shown, and then no file is saved.
        /// </summary>
        public void OutputCalculationSheet(List<Unit> units)
        {
            try
            {


                //1、创建Document类的对象document.
                Spire.Doc.Document document = new Spire.Doc.Document();
                //2、定义Section对象section、Paragraph对象paragraph及相关变量.
                Spire.Doc.Section section = document.AddSection();
                section.PageSetup.PageSize = Spire.Doc.Documents.PageSize.A4;
                section.PageSetup.Orientation = PageOrientation.Landscape;
                section.PageSetup.Margins.Top = 30.0f;
                section.PageSetup.Margins.Left = 80.0f;
                section.PageSetup.Margins.Bottom = 30.0f;
                section.PageSetup.Margins.Right = 80.0f;

                Spire.Doc.Documents.Paragraph paragraph = section.AddParagraph();

                //3、向Section对象中添加段落，并设置段落内容及样式.
                paragraph.AppendText("按照建筑给水排水设计规范 （GB 50015-2003）（2009年版）进行计算");
                paragraph.AppendBreak(BreakType.LineBreak);
                paragraph.AppendText("计算公式：");
                paragraph.AppendBreak(BreakType.LineBreak);
                paragraph.AppendText("1:计算最大用水时卫生器具给水当量平均出流概率：");

                paragraph.AppendBreak(BreakType.LineBreak);
                paragraph.AppendBreak(BreakType.LineBreak);

                OfficeMath math1 = new OfficeMath(document);
                paragraph.Items.Add(math1);
                // The formula is inserted as an OfficeMath object parsed from LaTeX, so it renders
                // as an equation rather than as text. The backslashes are doubled only for C#
                // string escaping.
                math1.FromLatexMathCode("U_{0}=\\frac{100 q_{L} m K_{h}}{0.2 \\bullet N_{g} \\bullet T \\bullet 3600}(\\%)");
                paragraph.AppendBreak(BreakType.LineBreak);
                paragraph.AppendBreak(BreakType.LineBreak);


                paragraph.AppendText("式中：U");
                //设置下标
                paragraph.AppendText("0").CharacterFormat.SubSuperScript = SubSuperScript.SubScript;
                paragraph.AppendText("-- 生活给水管道的最大用水时卫生器具给水当量平均出流概率（%）；");
                paragraph.AppendBreak(BreakType.LineBreak);
                paragraph.AppendText("      q");
                //设置下标
                paragraph.AppendText("L").CharacterFormat.SubSuperScript = SubSuperScript.SubScript;
                paragraph.AppendText("-- 最高用水日的用水定额；");
                paragraph.AppendBreak(BreakType.LineBreak);
                paragraph.AppendText("      m -- 每户用水人数；");
                paragraph.AppendBreak(BreakType.LineBreak);
                paragraph.AppendText("      K");
                //设置下标
                paragraph.AppendText("h").CharacterFormat.SubSuperScript = SubSuperScript.SubScript;
                paragraph.AppendText("-- 小时变化系数；");
                paragraph.AppendBreak(BreakType.LineBreak);
                paragraph.AppendText("      N");
                //设置下标
                paragraph.AppendText("g").CharacterFormat.SubSuperScript = SubSuperScript.SubScript;
                paragraph.AppendText("-- 每户设置的卫生器具给水当量数；");
                paragraph.AppendBreak(BreakType.LineBreak);
                paragraph.AppendText("      T -- 用水时数（h）；");
                paragraph.AppendBreak(BreakType.LineBreak);
                paragraph.AppendText("      0.2 -- 一个卫生器具给水当量的额定流量（L/s）；");

                paragraph.AppendBreak(BreakType.LineBreak);
                paragraph.AppendBreak(BreakType.LineBreak);

                paragraph.AppendText("2:计算卫生器具给水当量的同时出流概率：");

                paragraph.AppendBreak(BreakType.LineBreak);
                paragraph.AppendBreak(BreakType.LineBreak);

                OfficeMath math2 = new OfficeMath(document);
                paragraph.Items.Add(math2);
                // The printed formula keeps αc as a symbol, but the calculation in
                // Get_CalculationSheet holds it at 0.
                math2.FromLatexMathCode("U=100 \\frac{1+\\alpha_{c}\\left(N_{g}-1\\right)^{0.49}}{\\sqrt{N_{g}}}(\\%)");
                paragraph.AppendBreak(BreakType.LineBreak);
                paragraph.AppendBreak(BreakType.LineBreak);

                paragraph.AppendText("式中：U -- 计算管段的卫生器具给水当量同时出流概率（%）；");
                paragraph.AppendBreak(BreakType.LineBreak);
                paragraph.AppendText("      α");
                // 下标
                paragraph.AppendText("c").CharacterFormat.SubSuperScript = SubSuperScript.SubScript;
                paragraph.AppendText("-- 对应于不同U");
                // 下标
                paragraph.AppendText("0").CharacterFormat.SubSuperScript = SubSuperScript.SubScript;
                paragraph.AppendText("的系数；");
                paragraph.AppendBreak(BreakType.LineBreak);
                paragraph.AppendText("      N");
                //下标
                paragraph.AppendText("g").CharacterFormat.SubSuperScript = SubSuperScript.SubScript;
                paragraph.AppendText("-- 计算管段的卫生器具给水当量总数；");
                paragraph.AppendBreak(BreakType.LineBreak);
                paragraph.AppendBreak(BreakType.LineBreak);

                paragraph.AppendText("3:计算管段的设计秒流量：");

                paragraph.AppendBreak(BreakType.LineBreak);
                paragraph.AppendBreak(BreakType.LineBreak);

                OfficeMath math3 = new OfficeMath(document);
                paragraph.Items.Add(math3);
                math3.FromLatexMathCode("q_{g}=0.2 \\bullet U \\bullet N_{g}");
                paragraph.AppendBreak(BreakType.LineBreak);
                paragraph.AppendBreak(BreakType.LineBreak);


                paragraph.AppendText("式中：q");
                //下标
                paragraph.AppendText("g").CharacterFormat.SubSuperScript = SubSuperScript.SubScript;
                paragraph.AppendText("-- 计算管段的设计秒流量（L/s）；");
                paragraph.AppendBreak(BreakType.LineBreak);

                paragraph.AppendText("      U -- 计算管段的卫生器具给水当量同时出流概率（%）；");
                paragraph.AppendBreak(BreakType.LineBreak);
                paragraph.AppendText("      N");
                //下标
                paragraph.AppendText("g").CharacterFormat.SubSuperScript = SubSuperScript.SubScript;
                paragraph.AppendText("-- 计算管段的卫生器具给水当量总数；");
                paragraph.AppendBreak(BreakType.LineBreak);

                // The heading stays in the same paragraph. The table is added to the section
                // afterwards, so it follows all of the formula text.
                paragraph.AppendText("各楼层计算结果如下:");

                paragraph.AppendBreak(BreakType.LineBreak);
                paragraph.AppendBreak(BreakType.LineBreak);


                paragraph.AppendBreak(BreakType.LineBreak);
                paragraph.AppendBreak(BreakType.LineBreak);


                int n = units.Count;
                Spire.Doc.Table table = section.AddTable(true);
                // The table has n data rows plus one header row. The nine columns match the nine
                // header cells and the nine Unit fields written per row.
                table.ResetCells(n + 1, 9);
                table.Rows[0].Height = 31;
                // Only data rows get the smaller height. Row 0 keeps the taller header height set
                // just above.
                for (int i = 1; i < n + 1; i++)
                    table.Rows[i].Height = 17;
                table.Rows[0].Cells[0].Width = 180;
                table.AutoFit(AutoFitBehaviorType.AutoFitToContents);
                table[0, 0].AddParagraph().AppendText("                 楼  层");
                table[0, 1].AddParagraph().AppendText("本层当量");
                table[0, 2].AddParagraph().AppendText("总当量∑Ng");
                table[0, 3].AddParagraph().AppendText("同时出流概率U");
                table[0, 4].AddParagraph().AppendText("流量(l/s)");
                table[0, 5].AddParagraph().AppendText("立管管径");
                table[0, 6].AddParagraph().AppendText("流速m/s");
                table[0, 7].AddParagraph().AppendText("水力坡降i");
                table[0, 8].AddParagraph().AppendText("沿程损失mH2O");

                for (int i = 0; i < n; i++)
                {
                    // The label joins four fields with hyphens. With the fixed unit and partition
                    // names, project number A1 and level L2 give "A1-;- -L2".
                    table[i + 1, 0].AddParagraph().AppendText(units[i].ProjectName + "-" + units[i].UnitName + "-" + units[i].PartitionName + "-" + units[i].FloorName);
                    // Doubles go through ToString with the current culture, so the decimal
                    // separator follows the machine's settings, and the fixed values print as -1
                    // and 70.
                    table[i + 1, 1].AddParagraph().AppendText(units[i].Equivalent.ToString());
                    table[i + 1, 2].AddParagraph().AppendText(units[i].EquivalentAnd.ToString());
                    table[i + 1, 3].AddParagraph().AppendText(units[i].Probability.ToString());
                    table[i + 1, 4].AddParagraph().AppendText(units[i].Flow.ToString());
                    table[i + 1, 5].AddParagraph().AppendText(units[i].PipeDiameter.ToString());
                    table[i + 1, 6].AddParagraph().AppendText(units[i].VelocityOfFlow.ToString());
                    table[i + 1, 7].AddParagraph().AppendText(units[i].Slope.ToString());
                    table[i + 1, 8].AddParagraph().AppendText(units[i].Loss.ToString());
                }


                //4、将文档保存到指定路径下的 Word 文件.
                string path = Environment.GetFolderPath((Environment.SpecialFolder.DesktopDirectory)) + "\\建筑给水设计书.docx";
                document.SaveToFile(path);


            }
            catch (Exception ex)
            {
                JtException.ShowExceptionMessage(ex, null);
            }
        }

       

    }

    /// <summary>
    /// One table row per level. The four names form the row label, Equivalent and EquivalentAnd
    /// hold the floor and cumulative loads, and the other doubles are the already rounded values as
    /// printed.
    /// </summary>
    public class Unit
    {
        public string ProjectName { get; set; }
        public string UnitName { get; set; }
        public string PartitionName { get; set; }
        public string FloorName { get; set; }
        public double Equivalent { get; set; }
        public double EquivalentAnd { get; set; }
        public double Probability { get; set; }
        public double Flow { get; set; }
        public double PipeDiameter { get; set; }
        public double VelocityOfFlow { get; set; }
        public double Slope { get; set; }
        public double Loss { get; set; }

        public double gaodu { get; set; }
    }
}
