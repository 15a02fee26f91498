using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class CreatePipesTests
    {

        private static int[][] PipeLines(Example.RunResult r) =>
            r.Added.Where(o => (string)o["class"] == "Pipe")
                .Select(o => o["curve"]["line"].SelectMany(p => p.Select(v => (int)System.Math.Round((double)v * 304.8))).ToArray()).ToArray();

        [Fact]
        public void TubeWellToIndoorRoutesOneColdBranchFromTheShaftRiserToEachEntryDoor()
        {
            var r = AddIn.Host.Run(AddIn.Model("tubewell-to-indoor.json"), "TubeWellToIndoor");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Empty(r.Dialogs);
            // Riser at (400,400), out through the shaft door at x=750, along the corridor at y=1700, into door A
            // (x=2000) at 300 mm and door B (x=6000) one branch spacing higher.
            Assert.Equal(new[]
            {
                new[] { 400, 400, 300, 400, 900, 300 }, new[] { 400, 900, 300, 750, 900, 300 }, new[] { 750, 900, 300, 750, 1700, 300 },
                new[] { 750, 1700, 300, 2000, 1700, 300 }, new[] { 2000, 1700, 300, 2000, 3100, 300 },
                new[] { 400, 400, 400, 400, 900, 400 }, new[] { 400, 900, 400, 750, 900, 400 }, new[] { 750, 900, 400, 750, 1700, 400 },
                new[] { 750, 1700, 400, 6000, 1700, 400 }, new[] { 6000, 1700, 400, 6000, 3100, 400 },
            }, PipeLines(r));
            var pipes = r.Added.Where(o => (string)o["class"] == "Pipe").ToList();
            Assert.All(pipes, p => Assert.Equal(20, (int)System.Math.Round((double)p["diameter"] * 304.8)));
            Assert.All(pipes, p => Assert.Equal("PP-R", r.Document.GetElement(new ElementId((int)p["type"])).Name));
            Assert.All(pipes, p => Assert.Equal("家用冷水", r.Document.GetElement(new ElementId((int)p["system"])).Name));
            // An elbow at each of the four bends of each branch, joined to both pipes.
            var elbows = r.Added.Where(o => (string)o["category"] == "OST_PipeFitting").ToList();
            Assert.Equal(8, elbows.Count);
            Assert.All(elbows, e => Assert.All(e["connectors"], c => Assert.Single(c["links"])));
        }

        [Fact]
        public void TubeWellToIndoorWithoutARiserInTheShaftCreatesNothing()
        {
            var model = AddIn.ModelWith("tubewell-to-indoor.json", m => ((JArray)m["elements"]).Cast<JObject>().First(e => (string)e["class"] == "Pipe").Remove());
            var r = AddIn.Host.Run(model, "TubeWellToIndoor");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Empty(r.Added);
        }

        private static List<Curve> Loop(params double[] xy)
        {
            var points = Enumerable.Range(0, xy.Length / 2).Select(k => new XYZ(xy[2 * k] / 304.8, xy[2 * k + 1] / 304.8, 0)).ToList();
            return points.Select((p, k) => (Curve)Line.CreateBound(p, points[(k + 1) % points.Count])).ToList();
        }

        [Fact]
        public void SafePathGoesRoundTheCornerOfAnLShapedRoomKeepingClearOfTheWalls()
        {
            // An L: a 2000 x 1000 strip along X with a 1000 x 2000 arm up at its right end.
            var map = SafePath.GetMapData(null, null, Loop(0, 0, 2000, 0, 2000, 3000, 1000, 3000, 1000, 1000, 0, 1000), 200);
            var path = SafePath.GetPath(null, new XYZ(200 / 304.8, 500 / 304.8, 0), new XYZ(1500 / 304.8, 2800 / 304.8, 0), map, 200);

            var corners = new[] { path[0].Start }.Concat(path.Select(l => l.End)).Select(p => new[] { (int)System.Math.Round(p.X * 304.8), (int)System.Math.Round(p.Y * 304.8) }).ToArray();
            Assert.Equal(new[] { new[] { 200, 500 }, new[] { 1500, 500 }, new[] { 1500, 2800 } }, corners);
            // Start and end out of reach of the grid (the wall clearance): no route.
            var split = SafePath.GetMapData(null, null, Loop(0, 0, 1000, 0, 1000, 1000, 0, 1000).Concat(Loop(3000, 0, 4000, 0, 4000, 1000, 3000, 1000)).ToList(), 200);
            Assert.Null(SafePath.GetPath(null, new XYZ(500 / 304.8, 500 / 304.8, 0), new XYZ(3500 / 304.8, 500 / 304.8, 0), split, 200));
        }

        [Fact]
        public void PipeWellRiserBranchBuildsAZoneRiserEachWithAnAirValveAndAVentedWasteRiserWithAFloorDrainPerStorey()
        {
            var r = AddIn.Host.Run(AddIn.Model("pipewell-riser.json"), "PipeWellRiserBranchCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.DoesNotContain(r.Dialogs, d => d.StartsWith("a:"));
            string SystemOf(JObject p) => r.Document.GetElement(new ElementId((int)p["system"])).Name;
            int Mm(JToken v) => (int)System.Math.Round((double)v * 304.8);
            var pipes = r.Added.Where(o => (string)o["class"] == "Pipe").ToList();
            // Risers (vertical pipes) by system, bottom and top in mm: the mains zone (1F-2F) stops 500 below 3F,
            // the pumped zone (3F) 500 below the roof, the waste riser 2200 above the roof.
            var risers = pipes.Where(p => Mm(p["curve"]["line"][0][0]) == Mm(p["curve"]["line"][1][0]) && Mm(p["curve"]["line"][0][1]) == Mm(p["curve"]["line"][1][1]))
                .GroupBy(SystemOf).ToDictionary(g => g.Key, g => new[] { g.Min(p => Mm(p["curve"]["line"][0][2])), g.Max(p => Mm(p["curve"]["line"][1][2])) });
            Assert.Equal(new[] { -500, 5500 }, risers["J1区给水"]);
            Assert.Equal(new[] { -500, 8500 }, risers["J2区给水"]);
            Assert.Equal(new[] { -500, 11200 }, risers["FS废水"]);
            var accessories = r.Added.Where(o => (string)o["class"] == "FamilyInstance" && (string)o["category"] == "OST_PipeAccessory").ToList();
            var families = r.Added.Where(o => (string)o["class"] == "Family").ToDictionary(o => (int)o["id"], o => (string)o["name"]);
            var symbols = r.Added.Where(o => (string)o["class"] == "FamilySymbol").ToDictionary(o => (int)o["id"], o => families[(int)o["family"]]);
            string FamilyOf(JObject o) => symbols[(int)o["type"]];
            Assert.Equal(new[] { 5500, 8500 }, accessories.Where(o => FamilyOf(o) == "排气阀").Select(o => Mm(o["point"][2])).OrderBy(z => z));
            Assert.Equal(new[] { 11200 }, accessories.Where(o => FamilyOf(o) == "通气帽").Select(o => Mm(o["point"][2])));
            Assert.Equal(new[] { 0, 3000, 6000 }, accessories.Where(o => FamilyOf(o) == "地漏").Select(o => Mm(o["point"][2])).OrderBy(z => z));
            // Each drain's branch joins the waste riser through a tee.
            var fittings = r.Added.Where(o => (string)o["category"] == "OST_PipeFitting").Select(o => ((FamilySymbol)r.Document.GetElement(new ElementId((int)o["type"]))).FamilyName).ToList();
            Assert.Equal(3, fittings.Count(f => f == "三通"));
            Assert.Equal(3, fittings.Count(f => f == "弯头"));
        }

        [Fact]
        public void PipeWellRiserBranchWithoutStoredPartitionsOnlyReportsIt()
        {
            var model = AddIn.ModelWith("pipewell-riser.json", m => AddIn.Element(m, 49504).Remove("storage"));
            var r = AddIn.Host.Run(model, "PipeWellRiserBranchCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Contains(r.Dialogs, d => d.StartsWith("a: 没有获得分区信息，请检查"));
            Assert.DoesNotContain(r.Added, o => (string)o["class"] == "Pipe");
        }

        [Fact]
        public void UnitProductionFromTubeWellRisesASupplyAndAReturnHeatingRiserThroughTheOneZoneAndStoresTheZone()
        {
            var r = AddIn.Host.Run(AddIn.Model("unit-riser.json"), "UnitProductionFromTubeWellCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Empty(r.Dialogs);
            // One zone 1F-3F (the roof level is dropped): risers from 1F to 1000 above 3F, 32 mm, 300 apart in the shaft.
            string[] Risers(Example.RunResult run) => run.Added.Where(o => (string)o["class"] == "Pipe").Select(p =>
                run.Document.GetElement(new ElementId((int)p["system"])).Name + ":" + string.Join(",", p["curve"]["line"].SelectMany(q => q).Select(v => (int)System.Math.Round((double)v * 304.8)))
                + ":" + (int)System.Math.Round((double)p["diameter"] * 304.8)).OrderBy(x => x).ToArray();
            Assert.Equal(new[] { "采暖热供水:450,400,0,450,400,7000:32", "采暖热回水:750,400,0,750,400,7000:32" }, Risers(r));
            // The zone generated from the levels is stored; a second run reads it back and lays out the same risers.
            var saved = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid() + "-unit-riser.json");
            r.Document.SaveAs(saved);
            var again = AddIn.Host.Run(saved, "UnitProductionFromTubeWellCmd");
            Assert.Equal(Risers(r), Risers(again));
            Assert.DoesNotContain(again.Changed, o => (string)o["class"] == "ProjectInfo");
        }

        [Fact]
        public void ApplyToHouseTypeCopiesTheReferenceUnitsColdRunOntoTheUnitAboveAndJoinsItToThatUnitsEntryPipe()
        {
            // housetype.json: unit 1单元A on 1F (laid out: entry pipe 127, two pipes and two elbows to the bathroom)
            // and on 2F (3000 above: only its entry pipe 156, through its entrance door 153).
            var r = AddIn.Host.Run(AddIn.Model("housetype.json"), "ApplyToHouseTypeCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Empty(r.Dialogs);
            // The run is copied up a storey; the copy of the entry pipe is dropped and 2F's own entry pipe takes its place.
            int[][] Lines(System.Collections.Generic.IEnumerable<JObject> pipes) => pipes.Select(o => o["curve"]["line"].SelectMany(p => p.Select(v => (int)System.Math.Round((double)v * 304.8))).ToArray()).ToArray();
            Assert.Equal(new[] { new[] { 3000, 1000, 3300, 1200, 1000, 3300 }, new[] { 1200, 1000, 3300, 1200, 5600, 3300 } },
                Lines(r.Added.Where(o => (string)o["class"] == "Pipe")));
            Assert.All(r.Added.Where(o => (string)o["class"] == "Pipe"), p => Assert.Equal(137, (int)p["level"]));
            // Two elbows: one at the bend, one joining the run to the entry pipe 156 (which is the only element changed).
            var elbows = r.Added.Where(o => (string)o["category"] == "OST_PipeFitting").ToList();
            Assert.Equal(2, elbows.Count);
            Assert.Equal(new[] { 156 }, r.Changed.Select(o => (int)o["id"]));
            Assert.Contains(elbows, e => e["connectors"].Any(c => c["links"].Any(l => (int)l[0] == 156)));
            Assert.Empty(r.Deleted);
        }

        [Fact]
        public void TubeWellBranchTeesEachStoreysBranchOffTheZoneRiserWithAStopValveAndAMeterDownToTheDoorPipe()
        {
            // tubewell-branch.json: the shaft of pipewell-riser (2400 x 1000, door at x=1200 in its y=1000 wall), its
            // zone risers J1 (1F-2F, municipal) and J2, a unit 1单元A on 1F and 2F (entrance door 所属户型 A, stored house
            // type info for the shaft) and on each of those storeys the door pipe (x=1200, 300 above the level) out of the shaft.
            var r = AddIn.Host.Run(AddIn.Model("tubewell-branch.json"), "TubeWellBranchCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Empty(r.Dialogs);
            int Mm(JToken v) => (int)System.Math.Round((double)v * 304.8);
            string FamilyOf(JObject o) => ((FamilySymbol)r.Document.GetElement(new ElementId((int)o["type"]))).FamilyName;
            var instances = r.Added.Where(o => (string)o["class"] == "FamilyInstance").ToList();
            foreach (var level in new[] { 0, 3000 })
            {
                string[] At(string family) => instances.Where(o => FamilyOf(o) == family && Mm(o["point"][2]) == level + 700)
                    .Select(o => Mm(o["point"][0]) + "," + Mm(o["point"][1])).OrderBy(x => x).ToArray();
                // 700 above the storey: a tee on the J1 riser, then along the shaft's line 132 mm in from the door wall a
                // stop valve and a water meter (no pressure-reducing valve on municipal storeys).
                Assert.Equal(new[] { "122,878" }, At("三通"));
                Assert.Equal(new[] { "312,868" }, At("截止阀"));
                Assert.Equal(new[] { "552,868" }, At("水表"));
                Assert.Empty(At("减压阀"));
                // The branch turns down past the door (elbows) to the door pipe, which now starts on the shaft's line.
                Assert.Equal(4, instances.Count(o => FamilyOf(o) == "弯头" && Mm(o["point"][2]) >= level + 300 && Mm(o["point"][2]) <= level + 700));
            }
            var doorPipes = r.Changed.Where(o => (int)o["id"] == 139 || (int)o["id"] == 140)
                .Select(o => string.Join(",", o["curve"]["line"].SelectMany(q => q).Select(Mm))).OrderBy(x => x);
            Assert.Equal(new[] { "1200,868,300,1200,2400,300", "1200,868,3300,1200,2400,3300" }, doorPipes);
            Assert.All(r.Added.Where(o => (string)o["class"] == "Pipe"), p => Assert.Equal("J1区给水", r.Document.GetElement(new ElementId((int)p["system"])).Name));
        }

        [Fact]
        public void TubeWellBranchStillTeesTheBranchesWhenADoorLacksTheHouseTypeParameter()
        {
            // The shaft door 126 without the 所属户型 parameter at all, as a door of a family that has none.
            var model = AddIn.ModelWith("tubewell-branch.json", m => ((JObject)AddIn.Element(m, 126)["parameters"]).Remove("所属户型"));
            var r = AddIn.Host.Run(model, "TubeWellBranchCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Empty(r.Dialogs);
            var doorPipes = r.Changed.Where(o => (int)o["id"] == 139 || (int)o["id"] == 140)
                .Select(o => string.Join(",", o["curve"]["line"].SelectMany(q => q).Select(v => (int)System.Math.Round((double)v * 304.8)))).OrderBy(x => x);
            Assert.Equal(new[] { "1200,868,300,1200,2400,300", "1200,868,3300,1200,2400,3300" }, doorPipes);
        }

        [Fact]
        public void TubeWellBranchReportsAndSkipsAShaftWhoseRisersAreAllJ4()
        {
            // Both risers of tubewell-branch.json on the J4 system (116): no J1-J3 riser gives the shaft's main wall.
            var model = AddIn.ModelWith("tubewell-branch.json", m => { AddIn.Element(m, 133)["system"] = 116; AddIn.Element(m, 134)["system"] = 116; });
            var r = AddIn.Host.Run(model, "TubeWellBranchCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Contains("没有找到J1、J2或J3主立管", Assert.Single(r.Dialogs));
            Assert.DoesNotContain(r.Added, o => (string)o["class"] == "Pipe");
        }
    }
}
