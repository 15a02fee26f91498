using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.UI;
using Example;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class Part7BasementTests
    {
        private const string Model = "p7-basement.json";
        // Element ids of p7-basement.json: the basement level, the ground floor's two risers and the
        // basement corridor's south and north walls (the inlet walls picked).
        private const int B1 = 101, Riser1 = 119, Riser2 = 120;
        private static readonly string[] InletWalls = { "122", "124" };

        /// <summary>Runs the job (whole-building ring) with OBNOREX_REVITSTORE pointed at a new folder.</summary>
        private static RunResult Run(string model, string[] walls, out string store)
        {
            store = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Environment.SetEnvironmentVariable("OBNOREX_REVITSTORE", store);
            try
            {
                return AddIn.Host.Run(model, "WaterBasemenFireHydrantCmd", walls, new[] { TaskDialogResult.CommandLink2 });
            }
            finally
            {
                Environment.SetEnvironmentVariable("OBNOREX_REVITSTORE", null);
            }
        }

        [Fact]
        public void WholeBuildingRingRebuildsTheStoredBasementLayoutAndItsInletRoutes()
        {
            var r = Run(AddIn.Model(Model), InletWalls, out var store);

            Assert.Equal(Result.Succeeded, r.Result);
            // The two stored cabinets stand again on B1, and one riser per stored riser point,
            // numbered as the layout ("立管-1", "立管-2").
            Assert.Equal(2, r.Added.Count(e => (string)e["name"] == "消火栓箱" && (int)e["level"] == B1));
            var risers = r.Added.Where(e => (string)e["class"] == "Pipe" && (int)e["level"] == B1).ToList();
            Assert.Equal(new[] { 1, 2 }, risers.Select(e => (int)e["parameters"]["消火栓id"]["value"]).OrderBy(v => v));
            // The ground floor's risers come down to the ring, 400 mm below the ground floor,
            // where tees join them to the routes from the inlet walls.
            foreach (var id in new[] { Riser1, Riser2 })
            {
                var start = r.Changed.Single(e => (int)e["id"] == id)["curve"]["line"][0];
                Assert.Equal(-400 / 304.8, (double)start[2], 6);
            }
            Assert.Equal(2, r.Added.Count(e => (string)e["name"] == "三通"));
            Assert.True(r.Added.Count(e => (string)e["name"] == "弯头") >= 4);
            // The route map is kept for the later routing jobs, in the RevitStore folder.
            var map = XElement.Load(Path.Combine(store, "baseMapDataInfo.xml"));
            Assert.Equal((int)map.Attribute("Row"), map.Elements("Row").Count());
            Assert.Contains('1', map.Elements("Row").First(row => row.Value.Contains('1')).Value);
        }
    }
}
