using System.Linq;
using Autodesk.Revit.UI;
using Example;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    /// <summary>
    /// The connection jobs (they use CreateHorizontalSewagePipeCmd, GenerationComponentsCmd, SewageVentRiserCmd
    /// and TestClass1): fixtures and hydrants joined to their mains.
    /// </summary>
    public class FixtureAndHydrantConnectionTests
    {
        private const double F = 304.8;

        private static string Points(RunResult r) =>
            string.Join(" ", r.Added.Where(e => (string)e["category"] == "OST_PipeFitting")
                .Select(f => string.Join(",", f["point"].Select(v => System.Math.Round((double)v * F))) + "/" + ((JArray)f["connectors"]).Count));

        [Fact]
        public void ComponentConnectionDropsEachTapToTheMainAndTeesItIn()
        {
            var r = AddIn.Host.Run(AddIn.Model("component-connection.json"), "ComponentConCmd", new[] { "115" });

            Assert.Equal(Result.Succeeded, r.Result);
            // Each tap: 80 mm to the wall, down to the main, across to it; the nearer tap is teed in,
            // the farther one takes the main's free end with an elbow.
            Assert.Equal("2500,1780,1000/2 2500,1780,200/2 1000,1780,1000/2 1000,1780,200/2 2500,1000,200/3 1000,1000,200/2", Points(r));
            var main = r.Changed.First(e => (int)e["id"] == 123);
            Assert.Equal(new[] { 1000.0, 2500 }, main["curve"]["line"].Select(p => System.Math.Round((double)p[0] * F)));
        }

        [Fact]
        public void ComponentConnectionTeesTheTapInFrontOfTheDoorIntoAMainRunningOnPastIt()
        {
            var r = AddIn.Host.Run(AddIn.Model("component-connection-v.json"), "ComponentConCmd", new[] { "115" });

            Assert.Equal(Result.Succeeded, r.Result);
            // Three taps on one main, the middle one (2200) in front of the door: the two nearer the
            // supply end are teed in, the farthest takes the main's free end; the main's pieces meet end to end.
            Assert.EndsWith("3600,1400,300/3 2200,1400,300/3 800,1400,300/2", Points(r));
            var main = r.Added.Concat(r.Changed).Where(e => (string)e["class"] == "Pipe" && e["curve"]["line"].All(p => System.Math.Round((double)p[1] * F) == 1400))
                .Select(e => string.Join("-", e["curve"]["line"].Select(p => System.Math.Round((double)p[0] * F))));
            Assert.Equal("2200-3600 3600-4100 800-2200", string.Join(" ", main.OrderBy(s => s)));
        }

        [Fact]
        public void TapsWithAColdAndAHotInletStillGetTheirColdSupply()
        {
            // A mixer tap: a hot inlet 150 mm beside the cold one. The room has no hot main, so only the cold inlets are joined.
            var model = AddIn.ModelWith("component-connection.json", m =>
            {
                var cold = (JObject)AddIn.Element(m, 120)["connectors"][0];
                var hot = (JObject)cold.DeepClone();
                hot["origin"] = new JArray(150 / F, 0, 0); hot["systemType"] = "DomesticHotWater";
                ((JArray)AddIn.Element(m, 120)["connectors"]).Add(hot);
            });
            var r = AddIn.Host.Run(model, "ComponentConCmd", new[] { "115" });

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.EndsWith("2500,1000,200/3 1000,1000,200/2", Points(r));
        }

        [Fact]
        public void TapBesideAMainEndingAtTheDoorLineIsTeedSquareIntoIt()
        {
            // One tap facing along the wall, in front of the door; the main runs from the door line (its
            // end there is the tap's projection on the door line) into the room past the tap.
            var model = AddIn.ModelWith("component-connection.json", m =>
            {
                ((JArray)m["elements"]).Remove(AddIn.Element(m, 121));
                AddIn.Element(m, 120)["connectors"][0]["direction"] = new JArray(1, 0, 0);
                AddIn.Element(m, 122)["point"] = new JArray(1300 / F, 1700 / F, 1000 / F);
                AddIn.Element(m, 123)["curve"]["line"] = new JArray(new JArray(1300 / F, 0, 200 / F), new JArray(1300 / F, 1900 / F, 200 / F));
            });
            var r = AddIn.Host.Run(model, "ComponentConCmd", new[] { "115" });

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Equal("1380,1700,1000/2 1300,1700,200/3", Points(r));
        }

        [Fact]
        public void HydrantsAreTeedIntoTheirZonesRiserOrElbowedOntoItsFreeEnd()
        {
            var r = AddIn.Host.Run(AddIn.Model("hydrant-connection.json"), "FireHydrantConnectionCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Empty(r.Dialogs);
            // Below 54 m the DXHS riser gets a tee at the cabinet's height; above, the GXHS riser's
            // bottom end (100 mm off) is brought to the cabinet and elbowed.
            Assert.Equal("0,0,1100/3 0,0,57100/2", Points(r));
        }

        [Fact]
        public void WithoutAHighZoneRiserHighHydrantsShareTheLowZoneRisers()
        {
            // The riser above 54 m is a DXHS one too: with no GXHS riser, both zones use the DXHS risers.
            var model = AddIn.ModelWith("hydrant-connection.json", m => AddIn.Element(m, 113)["system"] = 104);
            var r = AddIn.Host.Run(model, "FireHydrantConnectionCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Equal("0,0,1100/3 0,0,57100/2", Points(r));
        }

        [Fact]
        public void MopSinkIsJoinedByItsOwnDropToTheSewageMain()
        {
            // A mop sink needs no trap: the drop starts at its outlet, so the sink is part of the system.
            var model = AddIn.ModelWith("sewage-connection.json", m => AddIn.Element(m, 118)["name"] = "拖布池");
            var r = AddIn.Host.Run(model, "ConnectionSewagePipeCmd", new[] { "114" });

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Equal("1000,1500,-300/2 1000,1000,-300/3", Points(r));
            var sink = r.Changed.Single(e => (int)e["id"] == 120);
            Assert.NotEmpty(sink["connectors"][0]["links"]);
        }

        [Fact]
        public void FloorDrainGetsATrapAndIsTeedIntoTheSewageMain()
        {
            var r = AddIn.Host.Run(AddIn.Model("sewage-connection.json"), "ConnectionSewagePipeCmd", new[] { "114" });

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Empty(r.Dialogs);
            // A 50 mm drop, the S-trap (turned to face the main) at its foot, down from the trap's
            // outlet to the main's height, an elbow, across to the main and a tee there.
            var trap = r.Added.Single(e => (string)e["class"] == "FamilyInstance" && (string)e["category"] == "OST_PipeAccessory");
            Assert.Equal("1000,1500,-50", string.Join(",", trap["point"].Select(v => System.Math.Round((double)v * F))));
            Assert.Equal(50, System.Math.Round((double)trap["parameters"]["公称直径"]["value"] * F));
            Assert.Equal("1000,1600,-300/2 1000,1000,-300/3", Points(r));
        }
    }
}
