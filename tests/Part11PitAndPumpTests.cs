using System.Linq;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class Part11PitAndPumpTests
    {
        private const string WaitsForParts2And4 =
            "CreatePitCmd and CreatePumpCmd stay out of the build until part 4's PipeWellRiserBranchCmd and part 2's TestClass1 are in it";

        private static double Mm(JToken feet) => (double)feet * 304.8;

        [Fact(Skip = WaitsForParts2And4)]
        public void PitsGoIntoTheStairAndHeatMeterRoomsAndTheFireLiftLobbyDrainsToTheStairPit()
        {
            var r = AddIn.Host.Run(AddIn.Model("p11-pit.json"), "CreatePitCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Empty(r.Dialogs);
            var pits = r.Added.Where(e => (string)e["name"] == "集水坑" && (string)e["class"] == "FamilyInstance").ToList();
            Assert.Equal(2, pits.Count);
            // 1800 x 1800 mm pits pushed into a corner of each room: the heat-meter room's
            // (x 12000, y 3100) and, in the stair room, the corner beyond the turning stair (2900, 6000).
            Assert.Contains(pits, p => System.Math.Abs(Mm(p["point"][0]) - 11100) < 1 && System.Math.Abs(Mm(p["point"][1]) - 4000) < 1);
            var stairPit = pits.Single(p => System.Math.Abs(Mm(p["point"][0]) - 2000) < 1 && System.Math.Abs(Mm(p["point"][1]) - 5100) < 1);
            Assert.All(pits, p => Assert.Equal(1200, Mm(p["parameters"]["深度"]["value"]), 3));

            // The fire-lift lobby drains (YF, PP-R) from its middle to the stair pit, round the
            // walls in two runs joined by an elbow.
            var pipes = r.Added.Where(e => (string)e["class"] == "Pipe").ToList();
            Assert.Equal(2, pipes.Count);
            Assert.All(pipes, p => Assert.Equal(106, (int)p["system"]));
            var ends = pipes.SelectMany(p => p["curve"]["line"]).Select(q => (Mm(q[0]), Mm(q[1]))).ToList();
            Assert.Contains(ends, e => System.Math.Abs(e.Item1 - 10550) < 1 && System.Math.Abs(e.Item2 - 1450) < 1);
            Assert.Contains(ends, e => System.Math.Abs(e.Item1 - 2000) < 1 && System.Math.Abs(e.Item2 - 5100) < 1);
            Assert.Single(r.Added, e => (string)e["name"] == "弯头" && (string)e["class"] == "FamilyInstance");

            // The heat-meter pit gets a floor drain whose flexible pipe runs into it.
            var drain = Assert.Single(r.Added, e => (string)e["name"] == "地漏" && (string)e["class"] == "FamilyInstance");
            var hose = Assert.Single(r.Added, e => (string)e["class"] == "FlexPipe");
            Assert.Equal((int)drain["id"], (int)hose["connectors"][0]["links"][0][0]);

            // Both pits are stored for the pump command, with their rooms.
            var stored = (string)r.Changed.Single(e => (int)e["id"] == 49504)["storage"].First.First["Data"];
            Assert.Contains("<DateToStore>" + (int)stairPit["id"] + "</DateToStore>", stored);
            Assert.Contains("<DateToStore>117</DateToStore>", stored);
            Assert.Contains("<DateToStore>122</DateToStore>", stored);
        }
    }
}
