using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    /// <summary>The annotation commands of AidedMark that need no window.</summary>
    public class AidedMarkTests
    {
        private static IEnumerable<JObject> OfClass(Example.RunResult r, string cls) => r.Added.Where(e => (string)e["class"] == cls);

        private static List<double> Mm(JObject dimension) => dimension["values"].Select(v => System.Math.Round((double)v * 304.8)).ToList();

        [Fact]
        public void PipeDiameterMarkingLabelsEachPickedPipeAndDimensionsTheirSpacing()
        {
            var r = AddIn.Host.Run(AddIn.Model("pipe-marking.json"), "PipeDiameterMarking", new[] { "201", "202" });

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Empty(r.Dialogs);
            Assert.Equal(new[] { "DN50 2800 mm", "DN32 2700 mm" }, OfClass(r, "TextNote").Select(t => (string)t["text"]));
            var dimension = Assert.Single(OfClass(r, "Dimension"));
            Assert.Equal(new[] { 201, 202 }, dimension["references"].Select(i => (int)i));
            Assert.Equal(new[] { 300.0 }, Mm(dimension));
            // Two 45° ticks, two leaders and the spine, all in the diameter line style.
            Assert.Equal(5, OfClass(r, "DetailLine").Count());
        }

        [Fact]
        public void PipeDiameterMarkingLabelsASinglePickedPipe()
        {
            var r = AddIn.Host.Run(AddIn.Model("pipe-marking.json"), "PipeDiameterMarking", new[] { "201" });

            // One pipe has no spacing to dimension: it is labelled, and nothing fails.
            Assert.Empty(r.Dialogs);
            Assert.Equal(new[] { "DN50 2800 mm" }, OfClass(r, "TextNote").Select(t => (string)t["text"]));
            Assert.Empty(OfClass(r, "Dimension"));
        }

        [Fact]
        public void TubeWellsLabelNumbersOnAfterATagOfNeitherSeries()
        {
            // The model's earlier tag reads "1": it was placed for a pipe whose system is neither WS nor YS.
            var r = AddIn.Host.Run(AddIn.Model("tubewells-label-bare.json"), "TubeWellsLabel", new[] { "201", "202" });

            var tag = Assert.Single(OfClass(r, "AnnotationSymbol"));
            Assert.Equal("W1", (string)tag["parameters"]["图集编号"]);
        }

        [Fact]
        public void TubeWellsLabelNumbersTheTagAfterTheLastOneAndRecordsItOnThePipes()
        {
            var r = AddIn.Host.Run(AddIn.Model("tubewells-label.json"), "TubeWellsLabel", new[] { "201", "202" });

            var tag = Assert.Single(OfClass(r, "AnnotationSymbol"));
            Assert.Equal("W2", (string)tag["parameters"]["图集编号"]);
            Assert.Equal(2, OfClass(r, "DetailLine").Count());
            var pipes = r.Changed.Where(e => (string)e["class"] == "Pipe").ToDictionary(e => (int)e["id"], e => (string)e["parameters"]["管井标注"]);
            Assert.Equal((string)tag["id"], pipes[201]);
            Assert.Equal((string)tag["id"], pipes[202]);
            Assert.Null(pipes[203]);
        }

        [Fact]
        public void TubeWellsLabelTakesNoRiserEvenOnePointingDown()
        {
            var r = AddIn.Host.Run(AddIn.Model("tubewells-label.json"), "TubeWellsLabel", new[] { "203" });

            Assert.Empty(r.Added);
            Assert.Empty(r.Changed);
        }

        [Fact]
        public void SprayPositioningMarkDimensionsHeadsToTheOuterWallFace()
        {
            var r = AddIn.Host.Run(AddIn.Model("spray-positioning.json"), "SprayPositioningMark");

            var dims = OfClass(r, "Dimension").Select(Mm).ToList();
            // Heads at x 1500 and 4500, the right wall's outer face at 6100; in y 1000, 3000 and 4100.
            Assert.Contains(new List<double> { 3000, 1600 }, dims);
            Assert.Contains(new List<double> { 2000, 1100 }, dims);
            // The trial dimensions that find coincident heads are rolled back.
            Assert.Equal(2, dims.Count);
        }

        [Fact]
        public void SprayPositioningMarkDimensionsInTheBasementPlanWhileAnotherPlanIsActive()
        {
            // The ground-floor plan is active; the heads are in the basement plan.
            var r = AddIn.Host.Run(AddIn.Model("spray-positioning-1f.json"), "SprayPositioningMark");

            var dims = OfClass(r, "Dimension").ToList();
            Assert.Equal(2, dims.Count);
            Assert.All(dims, d => Assert.Equal(102, (int)d["ownerView"]));
        }

        [Fact]
        public void WaterSupplyAndDrainageDimensionsTheGridsOfEachStoreyToTheOuterWalls()
        {
            var r = AddIn.Host.Run(AddIn.Model("grids.json"), "WaterSupplyAndDrainage");

            var dims = OfClass(r, "Dimension").ToList();
            Assert.All(dims, d => Assert.Equal(0, (int)d["leader"]));
            var mm = dims.Select(Mm).ToList();
            Assert.Equal(2, mm.Count(d => d.SequenceEqual(new[] { 12200.0 })));
            Assert.Equal(2, mm.Count(d => d.SequenceEqual(new[] { 100.0, 6000, 6000, 100 })));
            Assert.Equal(2, mm.Count(d => d.SequenceEqual(new[] { 9200.0 })));
            Assert.Equal(2, mm.Count(d => d.SequenceEqual(new[] { 100.0, 9000, 100 })));
        }

        [Fact]
        public void WaterSupplyAndDrainageFindsAnOuterWallDrawnAgainstItsGrid()
        {
            // grids-v.json: 240 mm walls drawn as a loop, so the north and west walls run against grids C and 1.
            var mm = OfClass(AddIn.Host.Run(AddIn.Model("grids-v.json"), "WaterSupplyAndDrainage"), "Dimension").Select(Mm).ToList();

            Assert.Equal(4, mm.Count(d => d.SequenceEqual(new[] { 120.0, 3600, 4200, 3600, 120 })));
            Assert.Equal(4, mm.Count(d => d.SequenceEqual(new[] { 120.0, 4500, 4500, 120 })));
        }
            [Fact]
        public void RiserMarkNamesTheStackUnderItsVentCapOnEveryPlanAndLabelsTheCap()
        {
            var r = AddIn.Host.Run(AddIn.Model("riser-mark.json"), "RiserMarkMain");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Empty(r.Dialogs);
            // The stack the cap stands on (two storeys) is numbered after its system and named on both plans.
            Assert.All(r.Changed.Where(e => (string)e["class"] == "Pipe"), p => Assert.Equal("W污水L1", (string)p["parameters"]["管道名称"]));
            var notes = r.Added.Where(e => (string)e["class"] == "TextNote").ToList();
            Assert.Equal(new[] { "W污水L1", "W污水L1", "通气帽", "引用图集" }, notes.Select(n => (string)n["text"]));
            Assert.Equal(2, notes.Select(n => (int)n["ownerView"]).Take(2).Distinct().Count());
            // Each name sits over a leader that leaves the riser (1000, 1000) at 45°.
            var leader = (JArray)r.Added.First(e => (string)e["class"] == "DetailLine")["curve"]["line"];
            Assert.Equal(new double[] { 1000, 1000, 1431, 1431 }, leader.SelectMany(p => new[] { (double)p[0], (double)p[1] }).Select(v => System.Math.Round(v * 304.8)));
        }
    }
}
