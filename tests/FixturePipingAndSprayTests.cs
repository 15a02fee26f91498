using System.Linq;
using Autodesk.Revit.UI;
using Example;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class FixturePipingAndSprayTests
    {
        private static double[] Mm(JObject element) => ((JArray)element["point"]).Select(v => System.Math.Round((double)v * 304.8)).ToArray();

        private static double[][] Ends(JObject element) => ((JArray)element["curve"]["line"])
            .Select(p => ((JArray)p).Select(v => System.Math.Round((double)v * 304.8)).ToArray()).ToArray();

        // The placed heads' plan points in mm, "x,y", in order.
        private static IOrderedEnumerable<string> Heads(RunResult r) => r.Added.Where(e => (string)e["class"] == "FamilyInstance")
            .Select(h => string.Join(",", Mm(h).Take(2))).OrderBy(x => x);

        private static JObject Named(RunResult r, string name) => Assert.Single(r.Added, e => (string)e["name"] == name);

        [Fact]
        public void EachRiserOfTheFixedViewGetsItsDiameterCircleAndFillAndIsHidden()
        {
            var r = AddIn.Host.Run(AddIn.Model("riser-fill.json"), "TestClassM");

            Assert.Equal(Result.Succeeded, r.Result);
            var circle = Assert.Single(r.Added, e => (string)e["class"] == "DetailCurve");
            Assert.Equal("waterVJ1区给水", (string)circle["name"]);
            Assert.NotNull(circle["curve"]["arc"]);
            var fillType = Named(r, "J1区给水管道填充区域");
            Assert.Equal(new[] { 0, 128, 255 }, fillType["color"].Select(v => (int)v));
            var region = Assert.Single(r.Added, e => (string)e["class"] == "FilledRegion");
            Assert.Equal((int)fillType["id"], (int)region["type"]);
            Assert.Equal(2, region["loops"][0].Count());
            // Only the riser (301) is hidden, not the level branch (302).
            var view = Assert.Single(r.Changed, e => (int)e["id"] == 2767074);
            Assert.Equal(new[] { 301 }, view["hidden"].Select(v => (int)v));
        }

        [Fact]
        public void TheRoomOutlineIsCutAtItsDoorAndWindow()
        {
            var r = AddIn.Host.Run(AddIn.Model("roomline.json"), "RoomLineLCmd", new[] { "301" });

            Assert.Equal(Result.Succeeded, r.Result);
            var lines = r.Added.Where(e => (string)e["name"] == "族线").Select(e => Ends(e).SelectMany(p => p.Take(2)).ToArray()).ToList();
            Assert.Equal(6, lines.Count);
            // The 900 mm door at x = 1500 in the south wall, the 1200 mm window at y = 2000 in the east wall.
            Assert.Contains(new double[] { 0, 0, 1050, 0 }, lines);
            Assert.Contains(new double[] { 1950, 0, 3000, 0 }, lines);
            Assert.Contains(new double[] { 3000, 0, 3000, 1400 }, lines);
            Assert.Contains(new double[] { 3000, 2600, 3000, 4000 }, lines);
        }

        [Fact]
        public void PickingSomethingOtherThanARoomDrawsNothingAndShowsTheError()
        {
            var r = AddIn.Host.Run(AddIn.Model("roomline.json"), "RoomLineLCmd", new[] { "104" });

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.StartsWith("标题: NullReferenceException", Assert.Single(r.Dialogs));
            Assert.Empty(r.Added);
        }

        [Fact]
        public void TheBasinDrainDropsThroughATrapAndTeesIntoTheDrain()
        {
            var r = AddIn.Host.Run(AddIn.Model("dscon.json"), "DsConCmd", new[] { "311" });

            Assert.Equal(Result.Succeeded, r.Result);
            var pipes = r.Added.Where(e => (string)e["class"] == "Pipe").ToList();
            // 150 mm down from the outlet to the trap, then from the trap's outlet down to the drain.
            Assert.Contains(pipes, p => Ends(p).SequenceEqual(new[] { new double[] { 1000, 1000, 500 }, new double[] { 1000, 1000, 350 } }, new Same()));
            Assert.Contains(pipes, p => Ends(p).SequenceEqual(new[] { new double[] { 1000, 1150, 250 }, new double[] { 1000, 1150, -500 } }, new Same()));
            var trap = Named(r, "S型存水弯");
            Assert.Equal(new double[] { 1000, 1000, 350 }, Mm(trap));
            Assert.Equal(50, System.Math.Round((double)trap["parameters"]["公称直径"] * 304.8));
            var tee = Named(r, "三通");
            Assert.Equal(new double[] { 1000, 1150, -500 }, Mm(tee));
            // The drain is cut at the tee: its first half ends there, a copy runs on to its old end.
            var drain = Assert.Single(r.Changed, e => (int)e["id"] == 321);
            Assert.Equal(new double[] { 1000, 1150, -500 }, Ends(drain)[1]);
            Assert.Contains(pipes, p => Ends(p).SequenceEqual(new[] { new double[] { 1000, 1150, -500 }, new double[] { 2800, 1150, -500 } }, new Same()));
        }

        [Fact]
        public void AProjectWithoutTheTrapFamilyGetsItLoadedAndTheTrapPlaced()
        {
            var model = AddIn.ModelWith("dscon.json", m =>
            {
                AddIn.Element(m, 109).Remove();
                AddIn.Element(m, 4031907).Remove();
                ((JArray)m["elements"]).Add(JObject.Parse("{'id':112,'class':'Family','name':'弯头','category':'OST_PipeFitting'}"));
                ((JArray)m["elements"]).Add(JObject.Parse("{'id':113,'class':'FamilySymbol','name':'弯头','category':'OST_PipeFitting','family':112}"));
            });
            var r = AddIn.Host.Run(model, "DsConCmd", new[] { "311" });

            Assert.Equal(Result.Succeeded, r.Result);
            var family = Assert.Single(r.Added, e => (string)e["class"] == "Family" && (string)e["name"] == "180°S型存水弯");
            var symbol = Assert.Single(r.Added, e => (string)e["class"] == "FamilySymbol" && (int)e["family"] == (int)family["id"]);
            var trap = Assert.Single(r.Added, e => (string)e["class"] == "FamilyInstance" && (int)e["type"] == (int)symbol["id"]);
            // 150 mm down from the basin outlet (1000, 1000, 500), as with the project's own trap.
            Assert.Equal(new double[] { 1000, 1000, 350 }, Mm(trap));
            Assert.Single(r.Added, e => (string)e["name"] == "三通");
        }

        [Fact]
        public void ATrapWhoseOutletDropsIsTurnedSoThatItsOutletPipeFallsStraightOntoTheDrain()
        {
            // The library's trap: outlet 100 mm along its X axis and 150 mm down; the drain runs 50 mm from the basin drain in plan.
            var model = AddIn.ModelWith("dscon.json", m =>
            {
                AddIn.Element(m, 109).Remove();
                AddIn.Element(m, 4031907).Remove();
                foreach (var p in AddIn.Element(m, 321)["curve"]["line"]) p[1] = 1050 / 304.8;
            });
            var r = AddIn.Host.Run(model, "DsConCmd", new[] { "311" });

            Assert.Equal(Result.Succeeded, r.Result);
            var pipes = r.Added.Where(e => (string)e["class"] == "Pipe").ToList();
            // The outlet swings 100 mm round the inlet (1000, 1000) onto the drain's line y = 1050, and drops from 200 to it.
            Assert.Contains(pipes, p => Ends(p).SequenceEqual(new[] { new double[] { 1087, 1050, 200 }, new double[] { 1087, 1050, -500 } }, new Same()));
            Assert.Equal(new double[] { 1087, 1050, -500 }, Ends(Assert.Single(r.Changed, e => (int)e["id"] == 321))[1]);
        }

        [Fact]
        public void ADrainEndingShortOfTheBasinIsRunOnToItAndTheTrapTurnedClearOfIt()
        {
            // The drain starts at x = 1500, so nothing runs under the basin (x = 1000); a stack stands nearer, at (700, 700).
            var model = AddIn.ModelWith("dscon.json", m =>
            {
                var els = (JArray)m["elements"];
                AddIn.Element(m, 321)["curve"]["line"][0][0] = 1500 / 304.8;
                els.Add(JObject.Parse("{'id':112,'class':'Family','name':'弯头','category':'OST_PipeFitting'}"));
                els.Add(JObject.Parse("{'id':113,'class':'FamilySymbol','name':'弯头','category':'OST_PipeFitting','family':112}"));
                els.Add(JObject.Parse("{'id':322,'class':'Pipe','type':101,'system':102,'level':103,'diameter':0.328,'curve':{'line':[[2.2966,2.2966,-9.8425],[2.2966,2.2966,9.8425]]}}"));
            });
            var r = AddIn.Host.Run(model, "DsConCmd", new[] { "311" });

            Assert.Equal(Result.Succeeded, r.Result);
            // The trap's outlet stood over the drain's line: the trap is turned 180°, and the drain runs on to under the basin.
            Assert.Equal(System.Math.PI, (double)Named(r, "S型存水弯")["rotation"], 6);
            Assert.Equal(new double[] { 1000, 1150, -500 }, Ends(Assert.Single(r.Changed, e => (int)e["id"] == 321))[0]);
            Assert.DoesNotContain(r.Changed, e => (int)e["id"] == 322);
        }

        [Fact]
        public void TheWaterHeaterIsPipedThroughValvesToTheAngleValvesAndTheMains()
        {
            var r = AddIn.Host.Run(AddIn.Model("gscon.json"), "GsConCmd", new[] { "311" });

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Single(r.Dialogs);
            // Check valve 50 mm and shut-off valve 140 mm below the cold inlet (1400, 2800, 1200); shut-off valve 50 mm below the hot one.
            Assert.Equal(new double[] { 1400, 2800, 1150 }, Mm(Named(r, "止回阀")));
            var shutOff = r.Added.Where(e => (string)e["name"] == "截止阀").Select(Mm).ToList();
            Assert.Contains(new double[] { 1400, 2800, 1060 }, shutOff);
            Assert.Contains(new double[] { 1600, 2800, 1150 }, shutOff);
            Assert.Equal(10, r.Added.Count(e => (string)e["name"] == "弯头"));
            // The wall risers come down from 60 mm beside the angle valves to the mains' height and turn onto them.
            var pipes = r.Added.Where(e => (string)e["class"] == "Pipe").Select(Ends).ToList();
            Assert.Contains(new[] { new double[] { 890, 2900, 300 }, new double[] { 500, 2900, 300 } }, pipes, new SameLine());
            Assert.Contains(new[] { new double[] { 2110, 2900, 300 }, new double[] { 2500, 2900, 300 } }, pipes, new SameLine());
        }

        [Fact]
        public void TheHeaterJobsHotPipesAreInTheHotWaterSystem()
        {
            var r = AddIn.Host.Run(AddIn.Model("gscon.json"), "GsConCmd", new[] { "311" });

            // Hot side lies at x > 1500 mm (hot inlet 1600, hot main 2500): RJ热水 (103); the cold side J冷水 (102).
            var pipes = r.Added.Where(e => (string)e["class"] == "Pipe").ToList();
            Assert.Equal(15, pipes.Count);
            Assert.All(pipes, p => Assert.Equal(Ends(p).All(q => q[0] > 1500) ? 103 : 102, (int)p["system"]));
        }

        [Fact]
        public void MainsDrawnFromTheHeaterEndAreJoinedAtThatEndAndKeepTheirLength()
        {
            // Both mains (1400 mm, so both their ends are within 10 ft of the joint) drawn from y = 2900 to 1500.
            var model = AddIn.ModelWith("gscon.json", m => ((JArray)m["elements"]).Where(e => (int)e["id"] == 331 || (int)e["id"] == 332).ToList()
                .ForEach(e => e["curve"]["line"] = new JArray(((JArray)e["curve"]["line"]).Reverse())));
            var r = AddIn.Host.Run(model, "GsConCmd", new[] { "311" });

            Assert.Single(r.Dialogs);
            Assert.Equal(new[] { new double[] { 500, 2900, 300 }, new double[] { 500, 1500, 300 } }, Ends(Assert.Single(r.Changed, e => (int)e["id"] == 331)));
            Assert.Equal(new[] { new double[] { 2500, 2900, 300 }, new double[] { 2500, 1500, 300 } }, Ends(Assert.Single(r.Changed, e => (int)e["id"] == 332)));
        }

        [Fact]
        public void WithoutItsFixedRoomTheHeaterJobReportsEachStageThatFailed()
        {
            var model = AddIn.ModelWith("gscon.json", m => ((JArray)m["elements"]).Where(e => (int)e["id"] == 3483682).ToList().ForEach(e => e.Remove()));
            var r = AddIn.Host.Run(model, "GsConCmd", new[] { "311" });

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Equal("标题: 初始化出错创建阀门管道出错创建小横竖管弯头出错创建墙内立管弯头出错创建主连接热冷管和弯头出错", r.Dialogs.Last());
            Assert.Empty(r.Added);
        }

        [Fact]
        public void AFlueOnOneSideOfTheToiletLeavesTheCleanoutOnTheOther()
        {
            var r = AddIn.Host.Run(AddIn.Model("cleanout-m.json"), "CreateCleanoutM", new[] { "301" });

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Contains("与房间内烟气道有碰撞", r.Dialogs.First());
            var cleanout = Assert.Single(r.Added, e => (string)e["class"] == "FamilyInstance");
            Assert.Equal("立式清扫口", (string)cleanout["name"]);
            Assert.Equal(new double[] { 1550, 300, 0 }, Mm(cleanout));
        }

        [Fact]
        public void OfTwoFreeCleanoutSpotsTheOneFartherFromTheStackIsTaken()
        {
            // Without the flue both spots 350 mm beside the toilet are free; the stack moves to the east corner.
            var model = AddIn.ModelWith("cleanout-m.json", m =>
            {
                var elements = (JArray)m["elements"];
                elements.Where(e => (int)e["id"] == 312).ToList().ForEach(e => e.Remove());
                var stack = elements.Single(e => (int)e["id"] == 321);
                stack["curve"]["line"][0][0] = stack["curve"]["line"][1][0] = 2200 / 304.8;
            });
            var r = AddIn.Host.Run(model, "CreateCleanoutM", new[] { "301" });

            Assert.Single(r.Dialogs);
            var cleanout = Assert.Single(r.Added, e => (string)e["class"] == "FamilyInstance");
            Assert.Equal(new double[] { 850, 300, 0 }, Mm(cleanout));
        }

        [Fact]
        public void ABathroomWithNeitherToiletNorBasinGetsNoCleanout()
        {
            var model = AddIn.ModelWith("cleanout-m.json", m => AddIn.Element(m, 311).Remove());
            var r = AddIn.Host.Run(model, "CreateCleanoutM", new[] { "301" });

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.DoesNotContain(r.Added, e => (string)e["class"] == "FamilyInstance");
        }

        [Fact]
        public void ARectangularRoomGetsAGridOfHeadsKeptFromItsWalls()
        {
            var r = AddIn.Host.Run(AddIn.Model("fire-spray.json"), "FireSprayCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Equal(new[] { "提示: 创建成功" }, r.Dialogs);
            var heads = r.Added.Where(e => (string)e["class"] == "FamilyInstance").ToList();
            Assert.All(heads, h => Assert.Equal("喷头-闭式-直立型-DF", (string)h["name"]));
            // 6000 mm: one 2800 gap, 1600 from each wall; 4800 mm: 1600 from the walls leaves under 1800, so 1500.
            // The pipe shaft beside it gets none.
            Assert.Equal(new[] { "1600,1500", "1600,3300", "4400,1500", "4400,3300" },
                heads.Select(h => string.Join(",", Mm(h).Take(2))).OrderBy(x => x));
        }

        [Fact]
        public void AnLShapedRoomIsSplitIntoItsLargestRectangleAndTheBlockBesideIt()
        {
            var r = AddIn.Host.Run(AddIn.Model("fire-spray-l.json"), "FireSprayCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            // The block edges are drawn: the 9000 x 3600 mm rectangle, then the 3300 x 2700 mm block on its side.
            var edges = r.Added.Where(e => (string)e["class"] == "DetailCurve" || (string)e["class"] == "DetailLine").Select(e => string.Join(",", Ends(e).SelectMany(p => p.Take(2)))).ToList();
            Assert.Equal(new[] { "0,0,9000,0", "9000,0,9000,3600", "9000,3600,0,3600", "0,3600,0,0",
                "0,3600,3300,3600", "3300,3600,3300,6300", "3300,6300,0,6300", "0,6300,0,3600" }, edges);
            var heads = Heads(r);
            // The block beside it (3300 x 2700, each side under 3600) gets one head at its middle.
            Assert.Equal(new[] { "1600,2700", "1600,900", "1650,4950", "4500,2700", "4500,900", "7400,2700", "7400,900" }, heads);
        }

        [Fact]
        public void ATShapedRoomWhoseWingHeadIsEquallyFarFromTwoHeadsGetsItsHeads()
        {
            // A 7000 x 4000 mm shop with a 3000 x 2700 mm wing on the middle of its long side: the wing's head
            // is as far from (1600, 2900) as from (5400, 2900); the audit kept the first (the second failed the run).
            var r = AddIn.Host.Run(AddIn.Model("fire-spray-t.json"), "FireSprayCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            var heads = Heads(r);
            Assert.Equal(new[] { "1600,1100", "1600,2900", "3500,1100", "3500,2900", "3500,5350", "5400,1100", "5400,2900" }, heads);
        }

        [Fact]
        public void ASymmetricLShapedRoomWhoseBlocksFaceAcrossTwoEqualGapsGetsHeadsInBoth()
        {
            // The wing (0-4000 x 0-7500) and the block beside it (4000-7500 x 0-4000) face each other across two
            // edge pairs 7500 mm apart, which the audit keys on; the first pair is kept (the second failed the run).
            var r = AddIn.Host.Run(AddIn.Model("sprinkler-lsym.json"), "FireSprayCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            var heads = Heads(r);
            Assert.Equal(new[] { "1100,1600", "1100,3750", "1100,5900", "2900,1600", "2900,3750", "2900,5900", "5750,1100", "5750,2900" }, heads);
        }

        private class Same : System.Collections.Generic.IEqualityComparer<double[]>
        {
            public bool Equals(double[] a, double[] b) => a.SequenceEqual(b);
            public int GetHashCode(double[] a) => 0;
        }

        private class SameLine : System.Collections.Generic.IEqualityComparer<double[][]>
        {
            public bool Equals(double[][] a, double[][] b) => a.Length == b.Length && a.Zip(b, (x, y) => x.SequenceEqual(y)).All(t => t);
            public int GetHashCode(double[][] a) => 0;
        }
    }
}
