/*
 * Places pipe-well index symbols and links the picked pipes to them, one pass after another until
 * an exception ends the loop. Each pass reads the numbers on the index annotations already in the
 * document and lets the user pick pipes. The first picked pipe's system type chooses the W or Y
 * series. A new symbol with the next free number goes near the longest pipe's end, then each
 * picked pipe gets a green leader line and the symbol's id in its 管井标注 parameter. Cancelling the
 * pick throws in Revit, so it ends the loop through the empty catch.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ObnoRex.ResidentialWaterMonomer.AidedMark.TubWellMarkingCmd.Entity;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.ExternalEventHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LogHelper = ObnoRex.RevitCommon.LogHelper;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.TubWellMarkingCmd.Cmd
{
    [Transaction(TransactionMode.Manual)]
    public class TubeWellsLabel : YjBaseCommand
    {
        ExternalEventUtil eventLayoutFurniture;
        LogHelper.DebugLog debugLog = new LogHelper.DebugLog("管径标注");
        StringBuilder ErrorMessage = new StringBuilder();
        StringBuilder UserMessage = new StringBuilder();
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            eventLayoutFurniture = new ExternalEventUtil();
            eventLayoutFurniture.RegisterEvent();
            Label();
            return Result.Succeeded;
        }
        public void Label()
        {
            string familyFilePath = "";
            familyFilePath = BPath.ProgramPath + "\\FamilyLib\\2018\\TubeWellIndex\\管井索引.rfa";
            Family family = JtFamily.Load(Doc, "管井索引", familyFilePath, out StringBuilder loadMessage);
            // The first symbol type of the loaded family is used for every index placed in every
            // pass.
            FamilySymbol markFs = Doc.GetElement(family.GetFamilySymbolIds().FirstOrDefault()) as FamilySymbol;
            try
            {
                while (true)
                {
                    // Restarts at 1 each pass, so a series with no existing tags is numbered from
                    // 1.
                    var Jj = 1;//管井编号
                    // Maps a series letter to every number already used in it; it is rebuilt each
                    // pass, so symbols placed in earlier passes are counted.
                    Dictionary<string, List<int>> keyValuePairs = new Dictionary<string, List<int>>();
                    // Existing index symbols are found as generic annotation instances named 管井索引.
                    List<FamilyInstance> valveInstances = Doc.GetElementsByClassAndCategory<FamilyInstance>(BuiltInCategory.OST_GenericAnnotation).Where(x => x.Name.Equals("管井索引")).ToList();
                    foreach (var valveFamily in valveInstances)
                    {
                        // Tag numbers are read as "letter + integer", e.g. "W12" gives 12; a tag of
                        // neither series is skipped, and a W/Y tag whose number does not parse ends
                        // the whole command through the catch.
                        string tagText = valveFamily.GetParameter("图集编号").AsString();
                        if (!tagText.Contains("W") && !tagText.Contains("Y")) continue;
                        int jishu = int.Parse(tagText.Substring(1));
                        // W is tested before Y, so a tag containing both letters is counted in the
                        // W series.
                        if (valveFamily.GetParameter("图集编号").AsString().Contains("W")) 
                        {
                            if (keyValuePairs.ContainsKey("W"))
                            {
                                keyValuePairs["W"].Add(jishu);
                            }
                            else
                            {
                                keyValuePairs.Add("W", new List<int>() { jishu });
                            }
                        }
                        else if (valveFamily.GetParameter("图集编号").AsString().Contains("Y"))
                        {
                            if (keyValuePairs.ContainsKey("Y"))
                            {
                                keyValuePairs["Y"].Add(jishu);
                            }
                            else
                            {
                                keyValuePairs.Add("Y", new List<int>() { jishu });
                            }
                        }
                    }
                    // The first picked element decides the series; all picked elements get a
                    // leader.
                    List<Pipe> pipes = UIDoc.Selection.PickObjects(ObjectType.Element, new Filter(), "请选择横管").Select(x=> Doc.GetElement(x) as Pipe).ToList();
                    Pipe pipe = pipes.First();
                    string name = pipe.GetParameter("系统类型").AsValueString();
                    string jsname = "";
                    List<int> ints = new List<int>();
                    // A system type containing WS selects W and YS selects Y; any other leaves
                    // jsname empty, so the tag is just the number, e.g. "1".
                    if (name.Contains("WS"))
                    {
                        if (keyValuePairs.ContainsKey("W"))
                        {
                            // The highest used number plus one, e.g. existing W3 and W7 give 8 and
                            // the tag "W8".
                            Jj = keyValuePairs["W"].OrderByDescending(x => x).ToList().FirstOrDefault() + 1;
                        }
                        jsname = "W";
                    }
                    else if (name.Contains("YS"))
                    {
                        if (keyValuePairs.ContainsKey("Y"))
                        {
                            Jj = keyValuePairs["Y"].OrderByDescending(x => x).ToList().FirstOrDefault() + 1;
                        }
                        jsname = "Y";
                    }
                    // The longest picked pipe comes first, and its end 1 anchors the symbol.
                    pipes = pipes.OrderByDescending(x => x.GetCurve().Length).ToList();
                    XYZ xYZ1 = pipes.First().GetCurve().GetEndPoint(1);
                    // The symbol point is derived from that end, the pipe's unit direction and a
                    // distance of 3 in Revit internal units (feet).
                    XYZ point = xYZ1.GetExtendPoint(pipes.First().GetCurve().GetLine().Direction.GetNormal(), 3);
                    FamilyInstance JJ_symbol = null;
                    using (var TransGroup = new Transaction(Doc, "创建"))
                    {
                        TransGroup.Start();
                        // Placed in the active view, because annotation symbols belong to a single
                        // view.
                        JJ_symbol = Doc.Create.NewFamilyInstance(point, markFs, Doc.ActiveView) as AnnotationSymbol;
                        JJ_symbol.GetParameter("图集编号").Set(jsname + Jj);
                        TransGroup.Commit();
                    }
                    foreach (Pipe p in pipes)
                    {
                        // The shared text parameter is created only for a pipe that lacks it,
                        // before the write below needs it.
                        if(p.GetParameter("管井标注") == null)
                        {
                            JtParameter.CreateSharInfo(UIDoc.Application.Application, Doc, "管井标注", new BuiltInCategory[] { BuiltInCategory.OST_PipeCurves }, ParameterType.Text, BuiltInParameterGroup.INVALID, LogHelper.SoftWareType.RWaterMonomer, out ErrorMessage);
                        }
                        // Each pipe gets its own transaction, so pipes handled before a failure
                        // keep their leader and parameter.
                        using (var TransGroup = new Transaction(Doc, "创建"))
                        {
                            TransGroup.Start();
                            var xyzs = new List<XYZ>() { p.GetCurve().GetEndPoint(0), p.GetCurve().GetEndPoint(1) };
                            // After sorting, xyzs[0] is the pipe end nearer the symbol and xyzs[1]
                            // the farther end.
                            xyzs = xyzs.OrderBy(x => x.DistanceTo(point)).ToList();
                            // The leader runs from the pipe's near end to a point 320 mm from the
                            // symbol along the near-to-far pipe direction; the millimetres are
                            // converted because Revit works in feet.
                            Doc.Create.NewDetailCurve(Doc.ActiveView, Line.CreateBound(xyzs.FirstOrDefault(), point.GetExtendPoint(xyzs[0].GetVector(xyzs[1]), JtUnitConversion.MmToFoot(320)))).SetLineColor(Doc, "管井索引", new Color(0, 255, 0));
                            // The symbol's element id is stored as text, linking the pipe to its
                            // index.
                            p.GetParameter("管井标注").Set(JJ_symbol.Id.ToString());
                            TransGroup.Commit();
                        }
                    }
                    Jj++;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
