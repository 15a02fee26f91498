using System.Linq;
using Autodesk.Revit.UI;
using Example;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class Part5DrainageTests
    {
        private static double[] Mm(JObject element) => ((JArray)element["point"]).Select(v => System.Math.Round((double)v * 304.8)).ToArray();

        [Fact]
        public void TheCleanoutStandsBesideTheToiletOffTheSideWall()
        {
            var r = AddIn.Host.Run(AddIn.Model("p5-cleanout.json"), "CreateACleanoutCmd", new[] { "301" });

            Assert.Equal(Result.Succeeded, r.Result);
            var cleanout = Assert.Single(r.Added, e => (string)e["class"] == "FamilyInstance");
            Assert.Equal("立式清扫口", (string)cleanout["name"]);
            // The toilet's drain is 700 mm from the west wall (200 mm thick): 200 mm + half the wall from its line.
            Assert.Equal(new double[] { 300, 400, 0 }, Mm(cleanout));
        }

        [Fact]
        public void ABathroomWithNoStoredRiserGetsNoCleanout()
        {
            var model = AddIn.ModelWith("p5-cleanout.json", m => AddIn.Element(m, 301).Remove("storage"));
            var r = AddIn.Host.Run(model, "CreateACleanoutCmd", new[] { "301" });

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.DoesNotContain(r.Added, e => (string)e["class"] == "FamilyInstance");
        }
    }
}
