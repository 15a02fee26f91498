using System.Linq;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class Part2TestFunctionTests
    {
        private static double[] Mm(JObject element) => ((JArray)element["point"]).Select(v => System.Math.Round((double)v * 304.8)).ToArray();

        [Fact]
        public void CleanoutGoes350mmFromTheToiletDrainTowardAFarWall()
        {
            var r = AddIn.Host.Run(AddIn.Model("p2-cleanout.json"), "CreateCleanoutL", new[] { "301" });

            Assert.Equal(Result.Succeeded, r.Result);
            var cleanout = Assert.Single(r.Added, e => (string)e["class"] == "FamilyInstance");
            Assert.Equal("立式清扫口", (string)cleanout["name"]);
            Assert.Equal("OST_PipeAccessory", (string)cleanout["category"]);
            // Toilet drain at (1200, 300); the only wall running its way, 1200 mm off, is x = 2400.
            Assert.Equal(new double[] { 1550, 300, 0 }, Mm(cleanout));
        }
    }
}
