using System.Linq;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class Part10SewageTreatmentTests
    {
        private const double F = 304.8;

        private static double[] Mm(JToken p) => p.Select(v => System.Math.Round((double)v * F)).ToArray();

        [Fact]
        public void SewageRiserInTheCorridorIsLedStraightThroughTheNearestOutsideWall()
        {
            var r = AddIn.Host.Run(AddIn.Model("p10-sewage.json"), "WaterSewageTreatmentCmdTest");

            Assert.Equal(Result.Succeeded, r.Result);
            // Only the timing dialog: no error was collected.
            Assert.Single(r.Dialogs);
            Assert.Contains("共用时长", r.Dialogs[0]);
            // The cleanout family is loaded for the run.
            Assert.Contains(r.Added, e => (string)e["class"] == "Family" && (string)e["name"] == "普通清扫口");
            // The riser's foot (3000, 1500, -500) in the B1 corridor is led square to the south
            // outside wall (y = 0) and 300 mm beyond it, DN100, joined by an elbow.
            var pipe = r.Added.Single(e => (string)e["class"] == "Pipe");
            var line = (JArray)pipe["curve"]["line"];
            Assert.Equal(new[] { 3000.0, 1500, -500 }, Mm(line[0]));
            Assert.Equal(new[] { 3000.0, -300, -500 }, Mm(line[1]));
            Assert.Equal(100, System.Math.Round((double)pipe["diameter"] * F));
            var elbow = r.Added.Single(e => (string)e["class"] == "FamilyInstance");
            Assert.Equal("OST_PipeFitting", (string)elbow["category"]);
            Assert.Equal(new[] { 119 }, r.Changed.Select(e => (int)e["id"]));
        }
    }
}
