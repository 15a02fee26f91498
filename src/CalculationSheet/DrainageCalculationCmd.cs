/*
 * Builds a drainage calculation report from a Revit model by finding vent-cap plumbing fixtures,
 * following each fixture connector to the pipes linked to it, and keeping the lowest
 * non-horizontal pipe found for each connector. DoWork reads flow, equivalent count, diameter and
 * pipe type from each kept pipe into DrainageCalculationEntity records held in the shared
 * drainageCalculationEntities list. It then calls CalculationBook, which only reads that list, so
 * the list must be filled before that call. CalculationBook uses Spire.Doc to write a landscape A4
 * Word document to the desktop with the equivalent-method formula, its symbol legend and a
 * six-column results table.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.entity;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util;
using Spire.Doc;
using Spire.Doc.Documents;
using Spire.Doc.Fields.OMath;
using Spire.Doc.Interface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObnoRex.ResidentialWaterMonomer.CalculationSheet
{
    /// <summary>
    /// 计算书
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class DrainageCalculationCmd : YjBaseCommand
    {
        /// <summary>
        /// 排水计算书实体集
        /// </summary>
        public List<DrainageCalculationEntity> drainageCalculationEntities = new List<DrainageCalculationEntity>();


        /// <summary>
        /// 外部命令入口(可输出计算明细)
        /// </summary>
        /// <param name="commandData">运行空间的引用,如doc等</param>
        /// <param name="message">如果命令失败,可从这里返回信息进行提示</param>
        /// <param name="elements">以此作为操作目标</param>
        /// <returns></returns>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {

          

            // Keeps plumbing fixtures whose family name contains the given text and whose first
            // connector belongs to a vent system; other connectors do not affect the filter.
            var allp = new FilteredElementCollector(Doc).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_PlumbingFixtures).Cast<FamilyInstance>().Where(x => x.Symbol.FamilyName.Contains("通气帽") && x.MEPModel.ConnectorManager.Connectors.Cast<Connector>().First().PipeSystemType == PipeSystemType.Vent).ToList();
            // Sorting by the X coordinate of the insertion point fixes the row order of the
            // report, from lowest X to highest.
            allp = allp.OrderBy(x => (x.Location as LocationPoint).Point.X).ToList();

            var pipelist = new List<Pipe>();

            foreach (var item in allp)
            {
                // Each connector of a cap is traced on its own, so one cap can add more than one
                // pipe to pipelist.
                foreach (Connector itemcn in item.MEPModel.ConnectorManager.Connectors)
                {
                    var allparent = new List<ParentPipe>();

                    // The helper fills and returns the list of elements reached from this
                    // connector; the result is checked for null before use.
                    allparent = CommonUtil.MainGetConnectorPipe(itemcn, allparent);


                    if (allparent != null && allparent.Count > 0)
                    {
                        var par = new List<Pipe>();
                        foreach (var itemc in allparent)
                        {
                            // Only entries of pipe type are considered; fittings and other parent
                            // kinds are skipped.
                            if (itemc.ParentType == ParentType.Pipe)
                            {
                                var itemp = itemc.Element as Pipe;
                                // Horizontal pipes, as judged by IsHorizontal_Kz, are dropped, so
                                // only risers can be chosen below.
                                if (!MepCurveCheck.IsHorizontal_Kz(itemp))
                                {
                                    par.Add(itemp);
                                }
                            }

                        }
                        // The vertical pipes are sorted by the Z of their curve evaluation and the
                        // lowest one is taken. Nothing is taken if no vertical pipe was found on
                        // this connector, which can happen even when allparent is not empty.
                        par = par.OrderBy(x => x.GetCurve().GetEvaluate().Z).ToList();
                        var lowestPipe = par.FirstOrDefault();
                        if (lowestPipe != null)
                        {
                            pipelist.Add(lowestPipe);
                        }
                    }


                }
            }

            #region 排水流量计算
            // Each chosen riser becomes one report row; the name "WS" and the type text are
            // constants, not read from the model.
            foreach (var itemp in pipelist)
            {
                
                string PipeSectionName  = "WS";
                // Flow and equivalent are taken from the first parameter with each name and are
                // not computed here from the formula written in the report.
                double PipelineFlow     =itemp.GetParameters("排水流量").First().AsDouble();
                string PipeType         = "立管";
                double CumulativeEquivalent= itemp.GetParameters("排水当量").First().AsDouble();
                // Revit stores lengths in feet, so multiplying by 304.8 gives millimetres; a
                // 0.328084 ft diameter becomes 100.0 mm.
                double NominalDiameter  = itemp.GetParameters("直径").First().AsDouble()*304.8;
                string PipeMaterial     = itemp.PipeType.Name;

                // Rows are appended to the shared list, which is not cleared in this method.
                drainageCalculationEntities.Add(new DrainageCalculationEntity(PipeSectionName, PipelineFlow, PipeType, CumulativeEquivalent, NominalDiameter, PipeMaterial));

            }
            
            #endregion

            // CalculationBook catches its own exceptions, so the dialog and the Succeeded result
            // follow whether or not the file was written.
            CalculationBook();
            TaskDialog.Show("温馨提示", "排水计算书已生成到桌面!");
            return Result.Succeeded;
        }

        /// <summary>
        /// 生成计算书
        /// </summary>
        public void CalculationBook()
        {
            try
            {
                // One section holds everything; all text and formulas go into a single paragraph
                // separated by line breaks, and the table follows it.
                Spire.Doc.Document word =new Spire.Doc.Document();
                //默认添加一个section和paragraph，一般文本数据添加到paragraph中
                Spire.Doc.Section section = word.AddSection();
                Spire.Doc.Documents.Paragraph paragraph = section.AddParagraph();
                
                //设置页面大小
                section.PageSetup.PageSize = Spire.Doc.Documents.PageSize.A4;
                //设置页面方向为横向
                section.PageSetup.Orientation = Spire.Doc.Documents.PageOrientation.Landscape;
                //设置页边距
                section.PageSetup.Margins.Top = (float)30.0;
                section.PageSetup.Margins.Left = (float)80.0;
                section.PageSetup.Margins.Bottom = (float)30.0;
                section.PageSetup.Margins.Right = (float)80.0;
               
                //向段落添加文本
                paragraph.AppendText("采用当量法计算");
                paragraph.AppendBreak(Spire.Doc.Documents.BreakType.LineBreak);
                paragraph.AppendText("计算原理参照《建筑给水排水设计规范GB50015-2003》（2009年版），采用公共建筑、采用当量法");
                paragraph.AppendBreak(Spire.Doc.Documents.BreakType.LineBreak);
                paragraph.AppendText("基本计算公式");
                paragraph.AppendBreak(Spire.Doc.Documents.BreakType.LineBreak);

                //向段落插入公式
                paragraph.AppendBreak(Spire.Doc.Documents.BreakType.LineBreak);

                //创建OfficeMath实例对象
                Spire.Doc.Fields.OMath.OfficeMath officeMath = new OfficeMath(word);
                // The math object is added to the paragraph items before its content is set, so it
                // sits after the text already appended and before what comes next.
                paragraph.Items.Add(officeMath);
                // Report formula only; for example with alpha 1.5, Np 100 and qmax 1.5 L/s it
                // gives 0.12 × 1.5 × 10 + 1.5 = 3.3 L/s.
                officeMath.FromLatexMathCode(@"q_{p}=0.12\alpha\sqrt{N_{p}}+q_{max}");
                paragraph.AppendBreak(Spire.Doc.Documents.BreakType.LineBreak);
                paragraph.AppendBreak(Spire.Doc.Documents.BreakType.LineBreak);
                paragraph.AppendText("式中：");

                // Each legend line follows the same pattern: an inline math symbol, then its
                // description text, then a line break.
                Spire.Doc.Fields.OMath.OfficeMath officeMath0 = new OfficeMath(word);
                paragraph.Items.Add(officeMath0);
                officeMath0.FromLatexMathCode(@"q_{p}");
                paragraph.AppendText("——计算管段的排水设计秒流量（L/s）");
                paragraph.AppendBreak(Spire.Doc.Documents.BreakType.LineBreak);

                Spire.Doc.Fields.OMath.OfficeMath officeMath1 = new OfficeMath(word);
                paragraph.Items.Add(officeMath1);
                officeMath1.FromLatexMathCode(@"N_{p}");
                paragraph.AppendText("——计算管段的卫生器具排水当量总数");
                paragraph.AppendBreak(Spire.Doc.Documents.BreakType.LineBreak);

                Spire.Doc.Fields.OMath.OfficeMath officeMath2 = new OfficeMath(word);
                paragraph.Items.Add(officeMath2);
                officeMath2.FromLatexMathCode(@"q_{max}");
                paragraph.AppendText("——计算管段上最大一个卫生器具的排水量（L/s）");
                paragraph.AppendBreak(Spire.Doc.Documents.BreakType.LineBreak);

                Spire.Doc.Fields.OMath.OfficeMath officeMath3 = new OfficeMath(word);
                paragraph.Items.Add(officeMath3);
                officeMath3.FromLatexMathCode(@"\alpha");
                // The coefficient 1.5 appears only as report text and is not used in any
                // calculation here.
                paragraph.AppendText("——根据建筑物用途而定的系数：1.5");
                paragraph.AppendBreak(Spire.Doc.Documents.BreakType.LineBreak);

                //向段落添加文本
                paragraph.AppendText("计算结果");
                paragraph.AppendBreak(Spire.Doc.Documents.BreakType.LineBreak);
                //-----------------------------------------------------------------------

                //创建表格，表格宽度根据窗口自动调整
                int c = this.drainageCalculationEntities.Count;
                // Added to the section after the paragraph, so the table appears below the
                // formulas and legend.
                Spire.Doc.Table table = section.AddTable(true);
                
                //定义表格行数和列数
                table.ResetCells(c + 1, 6);
                //为第一行单元格设置高度
                table.Rows[0].Height = (float)31;
                // Data rows start at index 1 because row 0 is the header.
                for (int i = 1; i < c + 1; i++)
                {
                    //为第n行单元格设置高度
                    table.Rows[i].Height = (float)17;
                }
                
                //列宽自动调整
                table.AutoFit(Spire.Doc.AutoFitBehaviorType.AutoFitToWindow);

                // Header text order must match the column order used when filling data rows below.
                table[0, 0].AddParagraph().AppendText("管道名称");
                table[0, 1].AddParagraph().AppendText("管道流量L/s");
                table[0, 2].AddParagraph().AppendText("管道类型");
                table[0, 3].AddParagraph().AppendText("当量数");
                table[0, 4].AddParagraph().AppendText("公称直径");
                table[0, 5].AddParagraph().AppendText("管材");

                //循环填写各管段数据
                int j = 1;
                // j starts at 1 to skip the header and advances once per entity, so row j holds
                // the j-th entity in list order.
                foreach (var item in this.drainageCalculationEntities)
                {
                    table[j, 0].AddParagraph().AppendText(item.PipeSectionName);
                    // Numbers are written with default double formatting and no rounding, so
                    // values such as millimetre diameters may show long fractions.
                    table[j, 1].AddParagraph().AppendText(item.PipelineFlow.ToString());
                    table[j, 2].AddParagraph().AppendText(item.PipeType);
                    table[j, 3].AddParagraph().AppendText(item.CumulativeEquivalent.ToString());
                    table[j, 4].AddParagraph().AppendText(item.NominalDiameter.ToString());
                    table[j, 5].AddParagraph().AppendText(item.PipeMaterial);
                    j++;
                }
                //存放桌面
                string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory)
                        + @"\排水计算书.docx";
                // Saves to a fixed file name on the desktop, so each run targets the same path.
                word.SaveToFile(path);

                //向段落添加文本
                paragraph.AppendBreak(Spire.Doc.Documents.BreakType.LineBreak);
                paragraph.AppendBreak(Spire.Doc.Documents.BreakType.LineBreak);
            }
            catch (Exception exception)
            {
                // The exception is shown to the user and not rethrown, so the caller continues
                // normally.
                JtException.ShowExceptionMessage(exception);
            }
        }
    }

    /// <summary>
    /// 计算书实体
    /// </summary>
    public class DrainageCalculationEntity
    {
        #region 属性
        /// <summary>
        /// 管道名称
        /// </summary>
        public string PipeSectionName { get; set; }

        /// <summary>
        /// 管道流量
        /// </summary>
        public double PipelineFlow { get; set; }

        /// <summary>
        /// 管道类型
        /// </summary>
        public string PipeType { get; set; }

        /// <summary>
        /// 当量数
        /// </summary>
        public double CumulativeEquivalent { get; set; }

        /// <summary>
        /// 公称直径
        /// </summary>
        public double NominalDiameter { get; set; }

        /// <summary>
        /// 管材
        /// </summary>
        public string PipeMaterial { get; set; }
        #endregion

        /// <summary>
        /// 排水计算书实体构造函数
        /// </summary>
        /// <param name="pipeSectionName">管道名称</param>
        /// <param name="pipelineFlow">管道流量</param>
        /// <param name="pipeType">管道类型</param>
        /// <param name="cumulativeEquivalent">当量数</param>
        /// <param name="nominalDiameter">公称直径</param>
        /// <param name="pipeMaterial">管材</param>
        public DrainageCalculationEntity(string pipeSectionName, double pipelineFlow, string pipeType, double cumulativeEquivalent, double nominalDiameter, string pipeMaterial)
        {
            // The constructor copies its arguments into the properties without checks; null
            // strings and any double values are stored as given.
            this.PipeSectionName = pipeSectionName;
            this.PipelineFlow = pipelineFlow;
            this.PipeType = pipeType;
            this.CumulativeEquivalent = cumulativeEquivalent;
            this.NominalDiameter = nominalDiameter;
            this.PipeMaterial = pipeMaterial;
        }
    }
}
