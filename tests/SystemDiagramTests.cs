using System.IO;
using System.Linq;
using Autodesk.Revit.UI;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class SystemDiagramTests
    {
        private const double F = 304.8;

        [Fact]
        public void SystemDiagramDrawsLevelsRisersAndTheBranchValvesInADraftingView()
        {
            var r = AddIn.Host.Run(AddIn.Model("system-diagram.json"), "SystemDiagramCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Empty(r.Dialogs);
            var view = r.Added.Single(e => (string)e["class"] == "ViewDrafting");
            Assert.Equal("管道系统图", (string)view["name"]);
            var texts = r.Added.Where(e => (string)e["class"] == "TextNote").Select(e => (string)e["text"]).ToList();
            // Level marks, the supply riser's two pipes (size and system), the vent notes.
            Assert.Equal(new[] { "0.000", "  (1F)", "3.000", "  (2F)", "6.000", "  (3F)", "9.000", "  (屋面)" }, texts.Take(8));
            Assert.Equal(2, texts.Count(t => t == "DN50"));
            Assert.Equal(2, texts.Count(t => t == "J1"));
            Assert.Contains("排气阀,余同", texts);
            Assert.Contains("通气帽,余同", texts);
            // The rain riser is reached from its roof drain through the shared walk (system Y1, not a
            // supply system): one label per full 2 m of its 9.5 m, less one.
            Assert.Equal(3, texts.Count(t => t == "Y1"));
            // The tee's branch carries a stop valve and a water meter: drawn 100 and 450 mm along it.
            var symbols = r.Added.Where(e => (string)e["class"] == "AnnotationSymbol").ToList();
            var stop = symbols.Single(e => (string)e["name"] == "截止阀-注释族-DF");
            var meter = symbols.Single(e => (string)e["name"] == "水表-注释族-DF");
            Assert.Equal(350, System.Math.Round(((double)meter["point"][0] - (double)stop["point"][0]) * F));
            Assert.Equal(0.2, (double)stop["parameters"]["缩放比例"]);
            Assert.All(symbols, s => Assert.Equal((int)view["id"], (int)s["ownerView"]));
            // Each system's risers are named in turn: the waste stacks under the two vent caps left to
            // right, then the rain riser under its drain.
            var names = r.Changed.Where(e => (string)e["class"] == "Pipe").ToDictionary(e => (int)e["id"], e => (string)e["parameters"]["管道名称"]);
            Assert.Equal("W1污水系统L1", names[140]);
            Assert.Equal("W1污水系统L2", names[142]);
            Assert.Equal("Y1雨水系统L1", names[138]);
        }

        [Fact]
        public void AShaftWithAColumnIsDrawnOnceAndAStackDrawnDownwardsIsLabelledAsARiser()
        {
            var model = AddIn.ModelWith("system-diagram.json", o =>
            {
                // A column inside the shaft (a second boundary loop), and the waste stack under its vent cap drawn from the top.
                var pts = new[] { new[] { 2.0, 0.4 }, new[] { 2.0, 1.0 }, new[] { 2.6, 1.0 }, new[] { 2.6, 0.4 } };
                ((Newtonsoft.Json.Linq.JArray)AddIn.Element(o, 112)["boundary"]).Add(Newtonsoft.Json.Linq.JArray.FromObject(
                    Enumerable.Range(0, 4).Select(k => new { line = new[] { new[] { pts[k][0], pts[k][1], 0 }, new[] { pts[(k + 1) % 4][0], pts[(k + 1) % 4][1], 0 } } })));
                var stack = AddIn.Element(o, 140);
                stack["curve"]["line"] = new Newtonsoft.Json.Linq.JArray(stack["curve"]["line"].Reverse());
                stack["connectors"] = new Newtonsoft.Json.Linq.JArray(stack["connectors"].Reverse());
                AddIn.Element(o, 139)["connectors"][0]["links"][0][1] = 0;
            });
            var r = AddIn.Host.Run(model, "SystemDiagramCmd");

            var texts = r.Added.Where(e => (string)e["class"] == "TextNote").Select(e => (string)e["text"]).ToList();
            Assert.Equal(2, texts.Count(t => t == "J1"));
            Assert.Single(texts, t => t == "W1");
            Assert.Single(texts, t => t == "DN100");
            Assert.DoesNotContain(r.Added, e => (string)e["class"] == "AnnotationSymbol" && (string)e["name"] == "地漏-注释族");
        }

        [Fact]
        public void AFloorDrainOnABranchSlopingAlongYEndsTheObliqueBranchOfTheWasteDiagram()
        {
            // waste-branch.json: the kitchen stack (outside the shaft) takes a branch along Y, sloping 2 %,
            // up to an elbow and a floor drain.
            var r = AddIn.Host.Run(AddIn.Model("waste-branch.json"), "SystemDiagramCmd");

            Assert.Single(r.Added, e => (string)e["class"] == "AnnotationSymbol" && (string)e["name"] == "地漏-注释族");
            // As for a level branch: from 150 mm left of the stack's column, at 45° up to the left.
            var lines = r.Added.Where(e => (string)e["class"] == "DetailCurve" || (string)e["class"] == "DetailLine").Select(e => e["curve"]["line"]);
            Assert.Contains(lines, l => System.Math.Round((double)l[0][0] * F) == -150 && System.Math.Round(((double)l[1][0] - (double)l[0][0]) * F) == -490 && System.Math.Round(((double)l[1][1] - (double)l[0][1]) * F) == 490);
        }

        [Fact]
        public void TheSharedWalkFollowsADrainageStackWhoseSystemAbbreviationHasNoJ()
        {
            // drainage-calculation's vent system is "TJ"; as "TL" the walk from each vent cap must still reach
            // the stack below it, so the sheet lists the same lowest risers.
            var model = AddIn.ModelWith("drainage-calculation.json", o => AddIn.Element(o, 102)["abbreviation"] = "TL");
            var path = AddIn.Desktop("排水计算书.docx");
            File.Delete(path);
            var r = AddIn.Host.Run(model, "DrainageCalculationCmd");

            Assert.Equal(new[] { "温馨提示: 排水计算书已生成到桌面!" }, r.Dialogs);
            Assert.Contains("|WS|2.56|立管|12|100|PVC-U|WS|1.2|立管|4.5|75|PVC-U|", AddIn.DocxText(path));
        }

        [Fact]
        public void AFireRiserWithNoHydrantCabinetIsDrawnWithoutHydrantsAndTheRestOfTheDiagramIsKept()
        {
            // The supply riser under the shaft's vent valve made a fire riser: its network holds no 消防柜 cabinet.
            var model = AddIn.ModelWith("system-diagram.json", o =>
            {
                AddIn.Element(o, 123)["parameters"]["系统分类"] = "消防给水";
                AddIn.Element(o, 124)["parameters"]["系统分类"] = "消防给水";
            });
            var r = AddIn.Host.Run(model, "SystemDiagramCmd");

            Assert.Empty(r.Dialogs);
            var texts = r.Added.Where(e => (string)e["class"] == "TextNote").Select(e => (string)e["text"]).ToList();
            Assert.Contains("XHS", texts);
            Assert.Contains("通气帽,余同", texts);
            Assert.DoesNotContain(r.Added, e => (string)e["class"] == "AnnotationSymbol" && (string)e["name"] == "消火栓-注释族");
        }

        [Fact]
        public void TheDocumentsOwnTextTypeKeepsItsStyle()
        {
            // Text type 101 (3.5mm 宋体) is the model's first: the diagram's text types are made from it, it stays as it is.
            var r = AddIn.Host.Run(AddIn.Model("system-diagram.json"), "SystemDiagramCmd");

            Assert.Contains(r.Added, e => (string)e["class"] == "TextNoteType" && (string)e["name"] == "DF-古典明细表字体-1mm");
            Assert.DoesNotContain(r.Changed, e => (int)e["id"] == 101);
        }

        [Fact]
        public void AModelWhoseRoofLevelIsNamedRFStillGetsItsDiagram()
        {
            // No level is named 屋面, 屋顶, 机房 or 跃层 (drainage-calculation.json's roof is RF too).
            var model = AddIn.ModelWith("system-diagram.json", o => AddIn.Element(o, 110)["name"] = "RF");
            var r = AddIn.Host.Run(model, "SystemDiagramCmd");

            Assert.Empty(r.Dialogs);
            var texts = r.Added.Where(e => (string)e["class"] == "TextNote").Select(e => (string)e["text"]).ToList();
            Assert.Contains("排气阀,余同", texts);
            Assert.Contains("通气帽,余同", texts);
        }
    }
}
