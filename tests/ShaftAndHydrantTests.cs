using System.Linq;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class ShaftAndHydrantTests
    {
        private static double[] Mm(JToken point) => ((JArray)point).Select(v => System.Math.Round((double)v * 304.8)).ToArray();

        private static double[][] Ends(JObject element) => ((JArray)element["curve"]["line"]).Select(Mm).ToArray();

        private static double[] Plan(double[] point) => point.Take(2).ToArray();

        private static System.Collections.Generic.IEnumerable<JObject> Instances(Example.RunResult r, string name) =>
            r.Added.Where(e => (string)e["class"] == "FamilyInstance" && (string)e["name"] == name);

        [Fact]
        public void TubeWellRisersLineTheShaftWallsFromTheFixedReferencePoints()
        {
            var r = AddIn.Host.Run(AddIn.Model("tubewell-riser-l.json"), "CreateTubeWellRiserLCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.DoesNotContain(r.Dialogs, d => d.Contains("出错"));
            // Every riser starts 500 mm below ±0; the waste riser's first piece ends at the lowest tee.
            var risers = r.Added.Where(e => (string)e["class"] == "Pipe" && Ends(e)[0][2] == -500).ToList();
            // Door on the long side: the J1 riser stands at the fixed point's projection (it is on the path
            // line), J2 and the waste riser go on 170 mm pitches after the 180 mm clearance.
            // Door on the short side: the first riser is 600 mm along the side wall from the fixed point.
            var expected = new[]
            {
                (x: 20421.0, y: 20296.0, system: 114, top: 5200.0), (x: 20421, y: 19946, system: 115, top: 8200), (x: 20421, y: 19646, system: 118, top: -400),
                (x: 6925.0, y: 11755.0, system: 114, top: 5200.0), (x: 6925, y: 11585, system: 115, top: 8200), (x: 6925, y: 11415, system: 118, top: -400),
            };
            Assert.Equal(expected.Length, risers.Count);
            foreach (var e in expected)
            {
                var riser = Assert.Single(risers, p => Plan(Ends(p)[0]).SequenceEqual(new[] { e.x, e.y }));
                Assert.Equal(e.system, (int)riser["system"]);
                Assert.Equal(e.top, Ends(riser)[1][2]);
            }
            // Supply risers end in an air valve, the waste riser 2200 mm above the roof in a vent cap.
            Assert.Equal(4, Instances(r, "DN25").Count());
            var caps = Instances(r, "通气帽").Select(e => Mm(e["point"])).ToList();
            Assert.Equal(new[] { new[] { 20421.0, 19646, 11200 }, new[] { 6925.0, 11415, 11200 } }, caps);
            // A floor drain on each storey of each shaft, and one trial drain on the lowest basement.
            var drains = Instances(r, "DN75").Select(e => (int)e["level"]).OrderBy(l => l);
            Assert.Equal(new[] { 101, 101, 103, 103, 104, 104, 105, 105 }, drains);
        }

        [Fact]
        public void TubeWellRisersNeedTheStoredShaftOutline()
        {
            var model = AddIn.ModelWith("tubewell-riser-l.json", o =>
            {
                var storage = (JObject)AddIn.Element(o, 49504)["storage"];
                storage.Remove(storage.Properties().Last().Name);
            });

            var r = AddIn.Host.Run(model, "CreateTubeWellRiserLCmd");

            Assert.Contains(r.Dialogs, d => d.Contains("推算管道路径 出错") && d.Contains("长边水暖井创建 出错") && d.Contains("短边水暖井创建 出错"));
            Assert.DoesNotContain(r.Added, e => (string)e["class"] == "Pipe");
        }

        [Fact]
        public void WithoutAPlumbingPlanOfTheFirstFloorTheShaftJobReportsItsStartFailed()
        {
            var model = AddIn.ModelWith("tubewell-riser-l.json", o => AddIn.Element(o, 109)["name"] = "1F-建筑平面");

            var r = AddIn.Host.Run(model, "CreateTubeWellRiserLCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Contains(r.Dialogs, d => d.Contains("初始化获取标高出错"));
            Assert.Empty(r.Added);
        }

        [Fact]
        public void TheFrontRoomCabinetGoesOnTheWallSharedWithTheCorridorAndIsCopiedToTheStairPlan()
        {
            var r = AddIn.Host.Run(AddIn.Model("firehydrant-m.json"), "CreateFirehydrantM");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Equal(new[] { "提示: 1F", "提示: 前室" }, r.Dialogs);
            // The corridor wall's free stretch west of its door, on the front room's face.
            var guide = Assert.Single(r.Added, e => (string)e["class"] == "DetailLine");
            Assert.Equal(new[] { new double[] { 4700, 2500, 0 }, new double[] { 2900, 2500, 0 } }, Ends(guide));
            // The cabinet (700 wide) 400 mm in from that end, 1100 mm up, half its width towards the wall;
            // the copy in the level's stair plan (楼梯平面) stands at the same place.
            var cabinets = Instances(r, "700x1800x240").ToList();
            Assert.Equal(2, cabinets.Count);
            Assert.All(cabinets, c => Assert.Equal(new double[] { 4300, 2850, 1100 }, Mm(c["point"])));
        }

        [Fact]
        public void TheCabinetIsCopiedToTheStairPlanOfItsLevelWhateverThatPlansId()
        {
            var model = AddIn.ModelWith("firehydrant-m.json", o => AddIn.Element(o, 3415122)["id"] = 140);

            var r = AddIn.Host.Run(model, "CreateFirehydrantM");

            Assert.Equal(Result.Succeeded, r.Result);
            var cabinets = Instances(r, "700x1800x240").ToList();
            Assert.Equal(2, cabinets.Count);
            Assert.All(cabinets, c => Assert.Equal(new double[] { 4300, 2850, 1100 }, Mm(c["point"])));
        }

        [Fact]
        public void WithoutACorridorTheCabinetGoesOnTheStairWallClearOfTheRun()
        {
            var model = AddIn.ModelWith("firehydrant-m.json", o => AddIn.Element(o, 123).Remove());

            var r = AddIn.Host.Run(model, "CreateFirehydrantM");

            Assert.Equal(new[] { "提示: 1F", "提示: 前室" }, r.Dialogs);
            // The run's edge beside the stair wall is the line the cabinet is checked against.
            var lines = r.Added.Where(e => (string)e["class"] == "DetailLine").ToList();
            var runEdge = new[] { new double[] { 2700, 4400, 0 }, new double[] { 2700, 600, 0 } };
            Assert.Equal(2, lines.Count(l => Ends(l).SelectMany(p => p).SequenceEqual(runEdge.SelectMany(p => p))));
            // Each of the cabinet's four outline lines (its family's 大风_单双栓专用线) is checked against both
            // doors, and the code draws each door's swing (two legs and the arc) at each check.
            Assert.Equal(4 * 2 * 2, lines.Count - 2);
            Assert.Equal(4 * 2, r.Added.Count(e => (string)e["class"] == "DetailCurve"));
            Assert.Equal(new[] { "1800,500", "2800,1500", "4700,3600", "5700,2600" },
                lines.Where(l => Ends(l)[0][2] != 0).Select(l => Ends(l)[1][0] + "," + Ends(l)[1][1]).Distinct().OrderBy(k => k));
            var cabinets = Instances(r, "700x1800x240").ToList();
            Assert.Equal(2, cabinets.Count);
            Assert.All(cabinets, c =>
            {
                Assert.Equal(new double[] { 3250, 2100, 1100 }, Mm(c["point"]));
                Assert.Equal(System.Math.PI / 2, (double)c["rotation"], 6);
            });
        }

        [Fact]
        public void WithoutACorridorAOneRunStairStillGetsTheCabinetOnItsWall()
        {
            var model = AddIn.ModelWith("firehydrant-m.json", o =>
            {
                AddIn.Element(o, 123).Remove();
                AddIn.Element(o, 129).Remove();
                AddIn.Element(o, 131)["runs"] = new JArray(128);
            });

            var r = AddIn.Host.Run(model, "CreateFirehydrantM");

            Assert.Equal(Result.Succeeded, r.Result);
            // On the front room's face of the stair wall, 400 mm from its north end, half its width towards the wall.
            var cabinets = Instances(r, "700x1800x240").ToList();
            Assert.Equal(2, cabinets.Count);
            Assert.All(cabinets, c => Assert.Equal(new double[] { 2550, 2100, 1100 }, Mm(c["point"])));
        }

        [Fact]
        public void AboveFiftyFourMetresTheUnitGetsASecondCabinetThePlainHydrantBox()
        {
            var model = AddIn.ModelWith("firehydrant-m.json", o => AddIn.Element(o, 105)["elevation"] = 60000 / 304.8);

            var r = AddIn.Host.Run(model, "CreateFirehydrantM");

            Assert.Equal(new[] { "提示: 1F", "提示: 前室", "提示: 前室" }, r.Dialogs);
            Assert.Equal(2, Instances(r, "700x1800x240").Count());
            // The second one, the project's 消火栓箱, goes on the corridor side of the same wall, 400 mm from
            // its west end, facing the other way (opposite cabinets are not spaced against each other).
            var boxes = Instances(r, "消火栓箱").ToList();
            Assert.Equal(2, boxes.Count);
            Assert.All(boxes, b =>
            {
                Assert.Equal(new double[] { 3300, 2350, 1100 }, Mm(b["point"]));
                Assert.Equal(System.Math.PI, (double)b["rotation"], 6);
            });
        }

        [Fact]
        public void TestClassZRunsNothing()
        {
            var r = AddIn.Host.Run(AddIn.Model("testz.json"), "TestClassZ");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Empty(r.Added);
            Assert.Empty(r.Changed);
            Assert.Empty(r.Dialogs);
        }
    }
}
