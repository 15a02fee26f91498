/*
 * Runs the RainwaterOutOfMonomer command on rainwater.json and two altered copies, then checks the
 * result, dialogs, and added and changed elements. Model coordinates come back in feet and are
 * converted to millimetres with F before comparing. The first case expects one horizontal pipe and
 * an elbow. The other two expect only a message and nothing added.
 */
using System.Linq;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class RainwaterOutOfMonomerTests
    {
        /// <summary>
        /// Millimetres per foot; for example, a riser foot stored at about 1.9685 ft becomes 600
        /// mm.
        /// </summary>
        private const double F = 304.8;

        [Fact]
        public void RainwaterRiserInABalconyIsLedPastTheNearestOutsideWall()
        {
            var r = AddIn.Host.Run(AddIn.Model("rainwater.json"), "RainwaterOutOfMonomer");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Empty(r.Dialogs);
            // One horizontal pipe from the balcony riser's foot (1000, 600, -300) to 500 mm beyond
            // the nearest outside wall (y = 0), joined to the riser by an elbow.
            var pipe = r.Added.Single(e => (string)e["class"] == "Pipe");
            var line = (JArray)pipe["curve"]["line"];
            // Rounding to whole millimetres absorbs floating-point error from the
            // foot-to-millimetre conversion.
            Assert.Equal(new[] { 1000.0, 600, -300 }, line[0].Select(v => System.Math.Round((double)v * F)));
            Assert.Equal(new[] { 1000.0, -500, -300 }, line[1].Select(v => System.Math.Round((double)v * F)));
            // The diameter is also stored in feet, so 100 mm is about 0.328 ft.
            Assert.Equal(100, System.Math.Round((double)pipe["diameter"] * F));
            var elbow = r.Added.Single(e => (string)e["class"] == "FamilyInstance");
            Assert.Equal("OST_PipeFitting", (string)elbow["category"]);
            // Only the balcony riser was joined; the living-room riser is left as it was.
            Assert.Equal(new[] { 116 }, r.Changed.Select(e => (int)e["id"]));
        }

        [Fact]
        public void RainwaterWithNoRiserInABalconyOnlyTellsTheUser()
        {
            // Renaming room 114 leaves no room with a balcony name holding a riser, so the command
            // reports that.
            var model = AddIn.ModelWith("rainwater.json", m => AddIn.Element(m, 114)["name"] = "卧室");
            var r = AddIn.Host.Run(model, "RainwaterOutOfMonomer");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Single(r.Dialogs);
            Assert.Contains("阳台内不存在雨水管道", r.Dialogs[0]);
            Assert.Empty(r.Added);
        }

        [Fact]
        public void RainwaterWithoutRainwaterPipesOnlyTellsTheUser()
        {
            var model = AddIn.ModelWith("rainwater.json", m =>
            {
                // Every piping system type gets a sewage-system name, so no rainwater system
                // remains in the model.
                foreach (var e in ((JArray)m["elements"]).Cast<JObject>().Where(e => (string)e["class"] == "PipingSystemType")) e["name"] = "W1污水系统";
            });
            var r = AddIn.Host.Run(model, "RainwaterOutOfMonomer");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Single(r.Dialogs);
            Assert.Contains("该模型中不存在雨水管道", r.Dialogs[0]);
            Assert.Empty(r.Added);
        }
    }
}
