using System.Linq;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class PitAndPumpTests
    {
        private static double Mm(JToken feet) => (double)feet * 304.8;

        [Fact]
        public void PitsGoIntoTheStairAndHeatMeterRoomsAndTheFireLiftLobbyDrainsToTheStairPit()
        {
            var r = AddIn.Host.Run(AddIn.Model("pit.json"), "CreatePitCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            // The closing message box is shown even when there is nothing to tell.
            Assert.Equal(new[] { "提示: " }, r.Dialogs);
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

            // The heat-meter pit gets a floor drain whose flexible pipe runs into it; the drain
            // stands 300 mm inside the corner of the fire-lift lobby (x 9100..12000, y 0..2900) nearest the pit.
            var drain = Assert.Single(r.Added, e => (string)e["name"] == "地漏" && (string)e["class"] == "FamilyInstance");
            Assert.Equal(11700, Mm(drain["point"][0]), 0);
            Assert.Equal(2600, Mm(drain["point"][1]), 0);
            var hose = Assert.Single(r.Added, e => (string)e["class"] == "FlexPipe");
            Assert.Equal((int)drain["id"], (int)hose["connectors"][0]["links"][0][0]);

            // Both pits are stored for the pump command, with their rooms.
            var stored = (string)r.Changed.Single(e => (int)e["id"] == 49504)["storage"].First.First["Data"];
            Assert.Contains("<DateToStore>" + (int)stairPit["id"] + "</DateToStore>", stored);
            Assert.Contains("<DateToStore>117</DateToStore>", stored);
            Assert.Contains("<DateToStore>122</DateToStore>", stored);
            // The heat-meter pit's connection point is the room's corner 300 mm in, (11700, 3400), inside the pit.
            Assert.Contains("<DateToStore>(38.385826771, 11.154855644, 0.000000000)</DateToStore>", stored);
        }
        [Fact]
        public void AStairRoomWithNoStairGetsNoPitAndTheOtherRoomsStillGetTheirs()
        {
            // pit.json without its stair: the stair room gets no pit, so the fire-lift lobby has no stair pit to drain to.
            var r = AddIn.Host.Run(AddIn.ModelWith("pit.json", m => { foreach (var id in new[] { 119, 120, 121 }) AddIn.Element(m, id).Remove(); }), "CreatePitCmd");

            Assert.Equal(new[] { "提示: " }, r.Dialogs);
            var pit = Assert.Single(r.Added, e => (string)e["name"] == "集水坑" && (string)e["class"] == "FamilyInstance");
            Assert.Equal(11100, Mm(pit["point"][0]), 0);
            Assert.Single(r.Added, e => (string)e["name"] == "地漏" && (string)e["class"] == "FamilyInstance");
            Assert.DoesNotContain(r.Added, e => (string)e["class"] == "Pipe");
        }
        [Fact]
        public void EveryRoomOfATypeGetsAPit()
        {
            // pit.json with the corridor named as a second heat-meter room.
            var r = AddIn.Host.Run(AddIn.ModelWith("pit.json", m => AddIn.Element(m, 118)["name"] = "热表间"), "CreatePitCmd");

            var pits = r.Added.Where(e => (string)e["name"] == "集水坑" && (string)e["class"] == "FamilyInstance").ToList();
            Assert.Equal(3, pits.Count);
            // One in the corridor (x 3100..8900 mm) besides those of the heat-meter and stair rooms.
            Assert.Contains(pits, p => Mm(p["point"][0]) > 3100 && Mm(p["point"][0]) < 8900);
        }
        [Fact]
        public void TwoPumpsGoIntoTheStoredStairPitWithTheirValvesAndTheDischargeLeavesThroughTheOuterWall()
        {
            // pit-pump.json is pit.json after CreatePitCmd, storing the stair pit only.
            var r = AddIn.Host.Run(AddIn.Model("pit-pump.json"), "CreatePumpCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Empty(r.Dialogs);
            var instances = r.Added.Where(e => (string)e["class"] == "FamilyInstance").ToList();
            // Two pumps 600 mm apart at the stored connection point of the stair pit, 1000 mm down.
            var pumps = instances.Where(e => (string)e["name"] == "潜污泵").ToList();
            Assert.Equal(2, pumps.Count);
            Assert.All(pumps, p => Assert.Equal(-1000, Mm(p["point"][2]), 0));
            Assert.Equal(600, System.Math.Abs(Mm(pumps[0]["point"][1]) - Mm(pumps[1]["point"][1])), 0);

            // On each riser a stop valve, a check valve and a gauge at the pipe size minus 400, 800
            // and 1300 mm from the level (set through the instances' offset).
            foreach (var (name, height) in new[] { ("DN20", -300.0), ("止回阀", -700.0), ("压力表", -1200.0) })
            {
                var valves = instances.Where(e => (string)e["name"] == name).ToList();
                Assert.Equal(2, valves.Count);
                Assert.All(valves, v => Assert.Equal(height, Mm(v["point"][2]), 0));
            }
            // The risers meet in a tee; the discharge runs on through elbows beyond the north wall (outer face at y 6200).
            Assert.Single(instances, e => (string)e["name"] == "三通");
            var pipes = r.Added.Where(e => (string)e["class"] == "Pipe").ToList();
            Assert.All(pipes, p => Assert.Equal(106, (int)p["system"]));
            Assert.Contains(pipes, p => p["curve"]["line"].Any(q => Mm(q[1]) > 6200 && System.Math.Abs(Mm(q[2]) + 800) < 1));
        }
        [Fact]
        public void EveryStoredPitGetsBothPumps()
        {
            // pit-pump-v.json is ../shared/repro/p11-pit-v.json after CreatePitCmd: the stair, heat-meter and 热力小室 pits stored.
            var model = AddIn.Model("pit-pump-v.json");
            var r = AddIn.Host.Run(model, "CreatePumpCmd");

            Assert.Empty(r.Dialogs);
            var pits = JObject.Parse(System.IO.File.ReadAllText(model))["elements"].Where(e => (string)e["name"] == "集水坑" && (string)e["class"] == "FamilyInstance").ToList();
            var pumps = r.Added.Where(e => (string)e["name"] == "潜污泵" && (string)e["class"] == "FamilyInstance").ToList();
            Assert.Equal(3, pits.Count);
            Assert.Equal(6, pumps.Count);
            // Two pumps in each 1800 x 1800 mm pit.
            Assert.All(pits, pit => Assert.Equal(2, pumps.Count(p => System.Math.Abs(Mm(p["point"][0]) - Mm(pit["point"][0])) <= 900 && System.Math.Abs(Mm(p["point"][1]) - Mm(pit["point"][1])) <= 900)));
        }
        [Fact]
        public void APitStoredWithNoConnectionPointForAProblemUpstairsGetsBothPumpsAtItsOwnPoint()
        {
            // pit-pump.json with the stair pit's connection point stored as the marker "Null".
            var model = AddIn.ModelWith("pit-pump.json", m =>
            {
                var data = AddIn.Element(m, 49504)["storage"].First.First["Data"];
                data.Replace(((string)data).Replace("(7.890502800, 18.061106474, 0.000000000)", "Null"));
            });
            var r = AddIn.Host.Run(model, "CreatePumpCmd");

            Assert.Equal(new[] { "提示: 该房间上层存在问题，请检查117\n" }, r.Dialogs);
            var pumps = r.Added.Where(e => (string)e["name"] == "潜污泵" && (string)e["class"] == "FamilyInstance").ToList();
            // The first at the pit's point (2000, 5100), the second 600 mm from it, both inside the 1800 x 1800 mm pit.
            Assert.Equal(2, pumps.Count);
            Assert.Contains(pumps, p => System.Math.Abs(Mm(p["point"][0]) - 2000) < 1 && System.Math.Abs(Mm(p["point"][1]) - 5100) < 1);
            Assert.All(pumps, p => Assert.True(System.Math.Abs(Mm(p["point"][0]) - 2000) <= 900 && System.Math.Abs(Mm(p["point"][1]) - 5100) <= 900));
        }
        [Fact]
        public void OnATransferLayerWithThePumpAtTheCornerTheNearerRiserRunsUpAndTheOtherJoinsItLevel()
        {
            // pit-pump.json with the stair pit stored as on a transfer layer, its connection point the stair
            // room's corner 300 mm in, and the stair room drawn again on F1: the first pump stands at that corner.
            var model = AddIn.ModelWith("pit-pump.json", m =>
            {
                var data = AddIn.Element(m, 49504)["storage"].First.First["Data"];
                data.Replace(((string)data).Replace("<DateToStore>False</DateToStore>", "<DateToStore>True</DateToStore>")
                    .Replace("(7.890502800, 18.061106474, 0.000000000)", "(8.530183727, 18.700787401, 0.000000000)"));
                var room = (JObject)AddIn.Element(m, 117).DeepClone();
                room["id"] = 126;
                room["level"] = 103;
                foreach (var q in room["boundary"].SelectTokens("$..line[*]").Append(room["point"])) q[2] = 9.84251968503937;
                ((JArray)m["elements"]).Add(room);
            });
            var r = AddIn.Host.Run(model, "CreatePumpCmd");

            var pumps = r.Added.Where(e => (string)e["name"] == "潜污泵" && (string)e["class"] == "FamilyInstance").ToList();
            Assert.Equal(2, pumps.Count);
            // Both risers stay on their pumps; the one at the corner runs up to 500 mm under F1, and the
            // bridge from the other riser's top to it is level.
            Assert.All(pumps, p => Assert.NotEmpty(p["connectors"][0]["links"]));
            var pipes = r.Added.Where(e => (string)e["class"] == "Pipe").Select(p => p["curve"]["line"]).ToList();
            Assert.Contains(pipes, l => l.Any(q => System.Math.Abs(Mm(q[2]) - 2500) < 1) && Mm(l[0][0]) == Mm(l[1][0]) && Mm(l[0][1]) == Mm(l[1][1]));
            Assert.All(pipes, l => Assert.True(Mm(l[0][2]) == Mm(l[1][2]) || (Mm(l[0][0]) == Mm(l[1][0]) && Mm(l[0][1]) == Mm(l[1][1]))));
        }
    }
}
