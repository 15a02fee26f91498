using System.Linq;
using Autodesk.Revit.UI;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class SewageDiameterTests
    {
        // sewage-diameter.json: a bathroom (301) storing its riser 201; the riser's tee (206) 400 mm below
        // the floor sends A (203) west to a second tee, which branches to a toilet (B, 204) and a
        // basin (C, 205). All pipes start at DN50.
        private static int Mm(Newtonsoft.Json.Linq.JToken pipe) => (int)System.Math.Round((double)pipe["diameter"] * 304.8);

        [Fact]
        public void TheDrainsBelowTheBathroomAreSizedByToiletAndTaggedInTheDrawingPlan()
        {
            var r = AddIn.Host.Run(AddIn.Model("sewage-diameter.json"), "SewagePipelineCalculationCmd", new[] { "301" });

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Empty(r.Dialogs);
            var pipes = r.Changed.Where(e => (string)e["class"] == "Pipe").ToDictionary(p => (int)p["id"], Mm);
            Assert.Equal(new[] { 203, 204, 205 }, pipes.Keys.OrderBy(i => i));
            Assert.Equal(new[] { 100, 100, 75 }, new[] { pipes[203], pipes[204], pipes[205] });
            var tags = r.Added.Where(e => (string)e["class"] == "IndependentTag").ToList();
            Assert.Equal(new[] { 203, 204, 205 }, tags.Select(t => (int)t["tagged"]).OrderBy(i => i));
            // In the 给排水出图 plan (103), with the tag type 管道尺寸标记-0.8 (107).
            Assert.All(tags, t => { Assert.Equal(103, (int)t["ownerView"]); Assert.Equal(107, (int)t["type"]); });
        }

        [Fact]
        public void AWesternKitchenIsLeftAloneWhileAKitchenIsSized()
        {
            foreach (var (name, changed) in new[] { ("西厨", 0), ("厨房", 3) })
            {
                var model = AddIn.ModelWith("sewage-diameter.json", m => AddIn.Element(m, 301)["name"] = name);
                var r = AddIn.Host.Run(model, "SewagePipelineCalculationCmd", new[] { "301" });
                Assert.Equal(changed, r.Changed.Count(e => (string)e["class"] == "Pipe"));
            }
        }

        [Fact]
        public void TheBranchesFromTheRiserTeeAreSizedByTheirFixtureLoad()
        {
            // Toilet 3, basin 1: A carries 4 and B 3 (100 mm), C 1 (75 mm); the riser stays.
            var r = AddIn.Host.Run(AddIn.Model("sewage-diameter.json"), "DiameterCalculationToWMCmd", new[] { "301" });

            Assert.Equal(Result.Succeeded, r.Result);
            var pipes = r.Changed.Where(e => (string)e["class"] == "Pipe").ToDictionary(p => (int)p["id"], Mm);
            Assert.Equal(new[] { 203, 204, 205 }, pipes.Keys.OrderBy(i => i));
            Assert.Equal(new[] { 100, 100, 75 }, new[] { pipes[203], pipes[204], pipes[205] });
        }
    }
}
