using System.Linq;
using Autodesk.Revit.UI;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class Part11PitAndPumpTests
    {
        private const string WaitsForParts2And4 =
            "CreatePitCmd and CreatePumpCmd stay out of the build until part 4's PipeWellRiserBranchCmd and part 2's TestClass1 are in it";

        [Fact(Skip = WaitsForParts2And4)]
        public void PitGoesIntoTheHeatMeterRoomsCornerAndIsStoredForThePumps()
        {
            var r = AddIn.Host.Run(AddIn.Model("p11-pit.json"), "CreatePitCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            // No fire-lift room in the model: the rule is reported, the pit is still made.
            Assert.Contains(r.Dialogs, d => d.Contains("该模型没有消防电梯/消防电梯没有放置集水坑,不符合规范!!"));
            var pit = Assert.Single(r.Added, e => (string)e["class"] == "FamilyInstance");
            Assert.Equal("集水坑", (string)pit["name"]);
            // 1800 x 1800 mm, 1200 mm deep, moved from the middle of the 3000 x 2500 mm room into
            // its corner at x 3000, y 0: its centre at (2100, 900) mm.
            Assert.Equal(1800, (double)pit["parameters"]["长度"]["value"] * 304.8, 3);
            Assert.Equal(1200, (double)pit["parameters"]["深度"]["value"] * 304.8, 3);
            Assert.Equal(2100, (double)pit["point"][0] * 304.8, 3);
            Assert.Equal(900, (double)pit["point"][1] * 304.8, 3);
            var stored = (string)r.Changed.Single(e => (int)e["id"] == 49504)["storage"].First.First["Data"];
            Assert.Contains("<DateToStore>" + (int)pit["id"] + "</DateToStore>", stored);
            Assert.Contains("<DateToStore>109</DateToStore>", stored);
        }
    }
}
