/*
 * Draws a rainwater riser diagram in the active view for every pipe accessory whose family name
 * contains 雨水斗. Each one gets its own vertical detail line with a top symbol, a bottom symbol,
 * symbols at connected fittings whose family names contain 检查口, and rotated labels along long
 * vertical pipes. Model elevation becomes the view's vertical coordinate, and the shared counter i
 * moves each accessory's column along X. All elements are created in one transaction, and
 * textNoteType must be assigned before the call.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.entity;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.service;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObnoRex.ResidentialWaterMonomer.SystemDiagram.Cmd
{
    public partial class SystemDiagramCmd : YjBaseCommand
    {
        private DebugLog errorLog = new DebugLog("系统图", SoftWareType.Revit);

        private StringBuilder errorMessage = new StringBuilder();

        private StringBuilder userMessage = new StringBuilder();

        private List<Level> levelList = null;

        /// <summary>
        /// Must be assigned before CreateRainwaterRiser runs, because its Id is passed to every
        /// label's TextNote.Create call.
        /// </summary>
        private TextNoteType textNoteType = null;
        /// <summary>
        /// Column counter that grows by 5 for each accessory and is never reset here, so 200 mm
        /// steps put columns 1000 mm apart, continuing across repeated calls.
        /// </summary>
        private int i = 0;

        private List<Room> plumbingWell = new List<Room>();

        public void CreateRainwaterRiser()
        {
            List<FamilyInstance> vstpipe = Doc.GetElementsByClassAndCategory<FamilyInstance>(BuiltInCategory.OST_PipeAccessory, null).Where(x => x.Symbol.FamilyName.Contains("雨水斗")).ToList();
            // The out argument replaces the errorMessage field with the builder that AddParameter
            // returns.
            CommonUtil.AddParameter(Doc, UIDoc, vstpipe, "雨水", out errorMessage);

            //加载族
            Family family = null;
            Family family1 = null;
            Family family2 = null;
            StringBuilder loadMessage;
            family = JtFamily.Load(Doc, "雨水斗-注释族-DF", BPath.ProgramPath + @"\FamilyLib\2018\SystemDiagramFamily\雨水斗-注释族-DF.rfa", out loadMessage);
            StringBuilder loadMessage1;
            family1 = JtFamily.Load(Doc, "立式检查口-注释族", BPath.ProgramPath + @"\FamilyLib\2018\SystemDiagramFamily\立式检查口-注释族.rfa", out loadMessage1);
            StringBuilder loadMessage2;
            family2 = JtFamily.Load(Doc, "管道延伸波浪线-注释族-DF", BPath.ProgramPath + @"\FamilyLib\2018\SystemDiagramFamily\管道延伸波浪线-注释族-DF.rfa", out loadMessage2);
            // Only the first symbol of each loaded family is placed.
            FamilySymbol fs = Doc.GetElement(family.GetFamilySymbolIds().First()) as FamilySymbol;
            FamilySymbol fs1 = Doc.GetElement(family1.GetFamilySymbolIds().First()) as FamilySymbol;
            FamilySymbol fs2 = Doc.GetElement(family2.GetFamilySymbolIds().First()) as FamilySymbol;
            using (Transaction trans = new Transaction(Doc, "开启"))
            {
                trans.Start();
                foreach (FamilyInstance f in vstpipe)
                {
                    this.i = this.i + 5;
                    // For the first accessory, i = 5, so X = -79 + 5 × 200 mm ≈ -79 + 3.28 ft =
                    // -75.72 ft, and the second lands near -72.44 ft.
                    double hieg = -79 + this.i * JtUnitConversion.MmToFoot(200);
                    XYZ point = f.GetPoint();
                    // Axes are swapped here: model elevation Z becomes the line's Y so the riser
                    // runs vertically in the view, and model Y is carried in Z. The bottom end is
                    // fixed at -500 mm whatever the accessory's height.
                    XYZ sp = new XYZ(hieg, point.Z, point.Y);
                    XYZ ep = new XYZ(hieg, 0 - JtUnitConversion.MmToFoot(500), point.Y);
                    JtDetailCurve.SetLineColor(Doc.Create.NewDetailCurve(Doc.ActiveView, Line.CreateBound(sp, ep)), Doc, "4", new Color(0, 255, 255));
                    Doc.Create.NewFamilyInstance(sp, fs, Doc.ActiveView);
                    Doc.Create.NewFamilyInstance(ep, fs2, Doc.ActiveView);
                    // Traversal starts from the accessory's first connector only, and the pipes
                    // and fittings collected from it drive both loops below.
                    Connector cnnis = f.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList().First();
                    List<ParentPipe> pPipes = CommonUtil.MainGetConnectorPipe(cnnis, new List<ParentPipe>());
                    List<ElementId> eles = new List<ElementId>();
                    List<FamilyInstance> fis = new List<FamilyInstance>();
                    List<ElementId> eleid = new List<ElementId>();
                    List<Pipe> pipss = new List<Pipe>();
                    foreach (ParentPipe pp in pPipes)
                    {
                        FamilyInstance fc = pp.Element as FamilyInstance;
                        if (fc != null)
                        {
                            if (fc.Symbol.FamilyName.Contains("检查口"))
                            {
                                // A fitting reached more than once keeps a single Id, so it gets
                                // only one symbol.
                                if (!eles.Contains(fc.Id))
                                {
                                    eles.Add(fc.Id);
                                }
                            }
                        }
                        Pipe pipe = pp.Element as Pipe;
                        if (pipe != null)
                        {
                            // Only pipes aligned with Z within 0.01 and longer than 1600 mm are
                            // treated as risers to label.
                            if (pipe.GetCurve().GetLine().Direction.IsVectorsEqual(XYZ.BasisZ, false, 0.01))
                            {
                                if (JtUnitConversion.FootToMm(pipe.GetCurve().GetLine().Length) > 1600)
                                {
                                    if (!eleid.Contains(pipe.Id))
                                    {
                                        eleid.Add(pipe.Id);
                                    }
                                }
                            }
                        }
                    }
                    foreach (ElementId id in eleid)
                    {
                        pipss.Add(Doc.GetElement(id) as Pipe);
                    }
                    foreach (ElementId id in eles)
                    {
                        fis.Add(Doc.GetElement(id) as FamilyInstance);
                    }
                    foreach (FamilyInstance fi in fis)
                    {
                        XYZ po = fi.GetPoint();
                        XYZ spo = new XYZ(hieg, po.Z, po.Y);
                        // The fitting symbol sits at the fitting's own elevation on this
                        // accessory's column.
                        Doc.Create.NewFamilyInstance(spo, fs1, Doc.ActiveView);
                    }
                    //遍历立管，获得楼层信息
                    foreach (Pipe ps in pipss)
                    {
                        string sex = ps.GetParameter("系统缩写").AsString();
                        // Label count is floor(length / 2000) − 1. A 7000 mm riser gives 3 − 1 = 2
                        // labels, at 3500 and 5500 mm, and any riser under 4000 mm gives none.
                        double heightmm = Math.Floor(JtUnitConversion.FootToMm(ps.GetCurve().GetLine().Length) / 2000) - 1;
                        for (int k = 1; k <= heightmm; k++)
                        {
                            // Heights are measured from the view origin, not from the pipe's
                            // bottom. Z reuses sp.Z, which is the accessory's model Y.
                            var labelPoint = new XYZ(hieg, JtUnitConversion.MmToFoot(1500 + 2000 * k), sp.Z);
                            //偏移处理
                            XYZ po = labelPoint.GetExtendPoint(new XYZ(-1, 0, 0), JtUnitConversion.MmToFoot(100));
                            TextNote tx = null;
                            tx = TextNote.Create(Doc, Doc.ActiveView.Id, po, sex, textNoteType.Id);
                            // These parameters are set on the note's type, so they change every
                            // note of that type, not just this one.
                            tx.Symbol.LookupParameter("显示边框").Set(0);
                            tx.Symbol.LookupParameter("背景").Set(1);
                            tx.Symbol.GetParameter("颜色").Set(16777215);
                            //文字旋转
                            Line leg = Line.CreateBound(po, po.GetExtendPoint(XYZ.BasisZ, 1));
                            double angleDegree = 90;
                            // Rotating 90° about an axis through the label point along Z turns the
                            // text so it runs beside the vertical riser line.
                            ElementTransformUtils.RotateElement(Doc, tx.Id, leg, angleDegree.AngleToRadian());
                        }
                    }
                }

                // One commit covers all accessories. An exception before this point leaves the
                // using block with the transaction uncommitted, so it is rolled back and nothing
                // is kept.
                trans.Commit();
            }
        }

    }
}
