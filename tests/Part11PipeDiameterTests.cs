using System.Linq;
using Autodesk.Revit.UI;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class Part11PipeDiameterTests
    {
        [Fact]
        public void TheRiserFromThePumpRoomAndItsBranchCarryTheBasinsLoadAndAreSizedFromIt()
        {
            // p11-diameter.json: a J riser from -500 mm in the basement water room (水泵房) up into
            // the room above on F1, an elbow, a branch and a basin (给水当量 0.75, 额定流量 0.15), all DN50.
            var r = AddIn.Host.Run(AddIn.Model("p11-diameter.json"), "CalculationPipeDiameter");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Empty(r.Dialogs);
            var pipes = r.Changed.Where(e => (string)e["class"] == "Pipe").ToList();
            Assert.Equal(new[] { 113, 115 }, pipes.Select(p => (int)p["id"]).OrderBy(i => i));
            Assert.All(pipes, p =>
            {
                // Each pipe gets the load below it under its own name: equivalents and flow.
                Assert.Equal(0.75, (double)p["parameters"]["给水当量"], 6);
                Assert.Equal(0.15, (double)p["parameters"]["额定流量"], 6);
                Assert.Equal(15, (double)p["parameters"]["新管径"]);
                Assert.Equal(15, (double)p["diameter"] * 304.8, 3);
            });
        }
    }
}
