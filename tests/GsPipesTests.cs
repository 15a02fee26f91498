using System;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo.pojo;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class GsPipesTests
    {
        /// <summary>Runs GsPipesCmd: the entry door (122) and the unit's rooms picked, it routes and lays the unit's cold pipes
        /// (GsPipes); OBNOREX_REVITSTORE names the folder of the map it reads (baseMapDataInfo.xml).</summary>
        private static (Document doc, string[] dialogs) RunGsPipes(string model, params int[] roomIds)
        {
            roomIds = roomIds.Length == 0 ? new[] { 118, 119 } : roomIds;
            Environment.SetEnvironmentVariable("OBNOREX_REVITSTORE", AddIn.Model("gspipes-store"));
            try
            {
                var r = AddIn.Host.Run(AddIn.Model(model), "GsPipesCmd", new[] { "122" }.Concat(roomIds.Select(i => i.ToString())).ToArray());
                Assert.Equal(Result.Succeeded, r.Result);
                return (r.Document, r.Dialogs.ToArray());
            }
            finally
            {
                Environment.SetEnvironmentVariable("OBNOREX_REVITSTORE", null);
            }
        }

        private static Type GsPipesCmd => AddIn.Type("ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd.GsPipesCmd");

        /// <summary>The pipes laid: all but the entry pipe (127).</summary>
        private static Pipe[] Laid(Document doc) => new FilteredElementCollector(doc).OfClass(typeof(Pipe)).Cast<Pipe>().Where(p => p.Id.IntegerValue != 127).ToArray();

        /// <summary>A pipe's two ends in mm: x, y, z of each (x, y in plan).</summary>
        private static int[] Ends(Pipe p, bool plan = false)
        {
            var c = ((LocationCurve)p.Location).Curve;
            return new[] { c.GetEndPoint(0), c.GetEndPoint(1) }.SelectMany(q => plan ? new[] { q.X, q.Y } : new[] { q.X, q.Y, q.Z }).Select(v => (int)Math.Round(v * 304.8)).ToArray();
        }

        /// <summary>The pipe fittings' families, by their point in plan ("x,y" in mm).</summary>
        private static System.Collections.Generic.Dictionary<string, string> Fittings(Document doc) =>
            new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                .Where(i => i.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting)
                .ToDictionary(i => { var q = ((LocationPoint)i.Location).Point; return (int)Math.Round(q.X * 304.8) + "," + (int)Math.Round(q.Y * 304.8); }, i => i.Symbol.FamilyName);

        [Fact]
        public void GsPipesLaysTheWholeColdRunFromTheEntryPipeThroughTheLivingRoomToTheBathroomShower()
        {
            var (doc, dialogs) = RunGsPipes("gspipes.json");
            var pipes = Laid(doc);
            // The public route leaves the entry pipe's end (3000,1000) square across the living room to the bathroom's
            // line (x=1200), which runs on through its door to the shower's height: 20 mm, at the entry pipe's offset,
            // type and system. It keeps clear of the entry pipe's own line (no fold onto it) and nothing is reported.
            var lines = pipes.Select(p => Ends(p)).ToArray();
            Assert.Equal(new[] { new[] { 3000, 1000, 300, 1200, 1000, 300 }, new[] { 1200, 1000, 300, 1200, 5600, 300 } }, lines);
            Assert.All(pipes, p => Assert.Equal(20, (int)Math.Round(p.Diameter * 304.8)));
            Assert.All(pipes, p => Assert.Equal("家用冷水", p.LookupParameter("系统类型").AsValueString()));
            Assert.Empty(dialogs);
            // An elbow at each bend joins the run into one network with the entry pipe.
            var elbows = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                .Where(i => i.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting).ToList();
            Assert.Equal(new[] { "3000,1000", "1200,1000" }, elbows.Select(e => ((LocationPoint)e.Location).Point)
                .Select(q => (int)Math.Round(q.X * 304.8) + "," + (int)Math.Round(q.Y * 304.8)).OrderByDescending(x => x));
            Assert.All(elbows, e => Assert.All(e.MEPModel.ConnectorManager.Connectors.Cast<Connector>(), c => Assert.True(c.IsConnected)));
        }

        [Fact]
        public void GSCreatePipesDrawsThePickedRoomsOutlineAndTheRouteFromThePickedPointToTheEndPipe()
        {
            // Rooms: the living room; "|" ends that pick, then the end pipes and the start pipes (the entry pipe both
            // times); then the start point, on the entry pipe's line 3500 mm up the living room.
            var r = AddIn.Host.Run(AddIn.Model("gspipes.json"), "GSCreatePipesCmd",
                new[] { "118", "|", "127", "|", "127", (3000 / 304.8) + "," + (3500 / 304.8) + ",0" });

            Assert.Equal(Result.Succeeded, r.Result);
            int[] Ends(Newtonsoft.Json.Linq.JToken o) => o["curve"]["line"].SelectMany(q => q.Take(2)).Select(v => (int)Math.Round((double)v * 304.8)).ToArray();
            var lines = r.Added.Where(o => (string)o["class"] == "DetailLine").ToList();
            // The outline, in the line style 房间路线: the living room's five walls (the top one split at the bathroom).
            Assert.Equal(new[] { 0, 0, 6000, 0 }, Ends(lines.First(o => (string)o["name"] == "房间路线")));
            Assert.Equal(5, lines.Count(o => (string)o["name"] == "房间路线"));
            // The route: straight down to where the entry pipe ends in the room.
            Assert.Equal(new[] { new[] { 3000, 3500, 3000, 1000 } }, lines.Where(o => o["name"] == null).Select(Ends));
        }

        [Fact]
        public void HotPipesAfterTheColdRunOfAUnitWithoutACollectorTankLaysNothingAndSaysSo()
        {
            // ApplyToApartmentCmd's window runs GsPipes, then HotPipes on the state GsPipes left (the window's class holds
            // a WPF field, so Mono cannot load it: the statics are run here as its buttons run them).
            var (doc, _) = RunGsPipes("gspipes.json");
            var shown = TaskDialog.Shown.Count;
            GsPipesCmd.GetMethod("HotPipes", BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { doc });

            Assert.Equal(3, new FilteredElementCollector(doc).OfClass(typeof(Pipe)).Count());
            Assert.Equal(new[] { "提示: 此户型没有热水器,无热水路由" }, TaskDialog.Shown.Skip(shown).Select(d => d.Trim()).ToArray());
        }

        [Fact]
        public void WithASecondBathroomTheSecondRouteRunsSquareFromTheFirstBranchAndJoinsItThroughATee()
        {
            // gspipes-two.json: a second bathroom (卫生间2, 3600-6000 x 4000-6400, door at x=4800) beside the first.
            var (doc, dialogs) = RunGsPipes("gspipes-two.json", 118, 119, 135);

            Assert.Empty(dialogs);
            var lines = Laid(doc).Select(p => Ends(p, plan: true)).ToArray();
            // The second bathroom's route leaves the first bathroom's line at 300 mm inside the living room, level
            // (not drifting by the path grid's half cell), to its own line through its door.
            Assert.Equal(new[]
            {
                new[] { 3000, 1000, 1200, 1000 }, new[] { 1200, 1000, 1200, 3700 }, new[] { 1200, 3700, 4800, 3700 },
                new[] { 1200, 3700, 1200, 5600 }, new[] { 4800, 3700, 4800, 5600 },
            }, lines);
            // Where the two bathroom lines meet the first one's run, which is already in two pieces: a tee joins the
            // three (the run is not cut again); elbows at the three bends.
            var fittings = Fittings(doc);
            Assert.Equal("三通", fittings["1200,3700"]);
            Assert.Equal(new[] { "1200,1000", "3000,1000", "4800,3700" }, fittings.Where(f => f.Value == "弯头").Select(f => f.Key).OrderBy(k => k));
            Assert.All(new FilteredElementCollector(doc).OfClass(typeof(Pipe)).Cast<Pipe>(),
                p => Assert.All(p.ConnectorManager.Connectors.Cast<Connector>().Where(c => c.Origin.Y * 304.8 < 5590 && c.Origin.Y * 304.8 > -990), c => Assert.True(c.IsConnected)));
        }

        [Fact]
        public void HotPipesRunTheHotLineBesideTheColdFromTheCollectorTanksBathroomToTheOtherBathroom()
        {
            // gspipes-hot.json: gspipes-two with a collector tank (集热器水箱-立式) in the first bathroom.
            var (doc, _) = RunGsPipes("gspipes-hot.json", 118, 119, 135);
            var shown = TaskDialog.Shown.Count;
            GsPipesCmd.GetMethod("HotPipes", BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { doc });

            Assert.Empty(TaskDialog.Shown.Skip(shown));
            var hot = new FilteredElementCollector(doc).OfClass(typeof(Pipe)).Cast<Pipe>().Where(p => p.LookupParameter("系统类型").AsValueString() == "家用热水")
                .Select(p => Ends(p)).ToArray();
            // Each bathroom's hot line 100 mm to the left of its cold line, pulled back 150 mm more at the door; the
            // public hot line joins them from the tank's bathroom, 150 mm short of the cold one, at the same height.
            Assert.Equal(new[]
            {
                new[] { 1100, 3550, 300, 4700, 3550, 300 }, new[] { 1100, 3550, 300, 1100, 5600, 300 }, new[] { 4700, 3550, 300, 4700, 5600, 300 },
            }, hot);
            // Joined by elbows at its two corners.
            var corners = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                .Where(i => i.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting)
                .Select(i => ((LocationPoint)i.Location).Point).Select(q => (int)Math.Round(q.X * 304.8) + "," + (int)Math.Round(q.Y * 304.8)).ToList();
            Assert.Contains("1100,3550", corners);
            Assert.Contains("4700,3550", corners);
        }

        [Fact]
        public void GsPipesForAUnitWhoseRoomsHoldNoneOfTheModelsColdAngleValvesLaysNothingAndSaysSo()
        {
            // gspipes with a cold angle valve (角阀-冷水) in the corridor (117), outside the unit.
            var model = AddIn.ModelWith("gspipes.json", m =>
            {
                var elements = (Newtonsoft.Json.Linq.JArray)m["elements"];
                elements.Add(Newtonsoft.Json.Linq.JObject.FromObject(new { @class = "Family", name = "角阀", category = "OST_PipeAccessory", id = 900 }));
                elements.Add(Newtonsoft.Json.Linq.JObject.FromObject(new { @class = "FamilySymbol", name = "角阀-冷水", category = "OST_PipeAccessory", family = 900, id = 901 }));
                elements.Add(Newtonsoft.Json.Linq.JObject.FromObject(new { @class = "FamilyInstance", name = "角阀-冷水", category = "OST_PipeAccessory", type = 901, level = 103, point = new[] { 9.842519685, -3.280839895, 0.0 }, id = 902 }));
            });
            var (doc, dialogs) = RunGsPipes(model);

            Assert.Empty(Laid(doc));
            Assert.Equal(new[] { "提示: 请检查此户型是否包含角阀" }, dialogs.Select(d => d.Trim()).ToArray());
        }

        [Fact]
        public void HotPipesWithTheCollectorTankInARoomWithoutARouteStillLayTheBathroomsHotLinesAndSaySo()
        {
            // gspipes-hot with the collector tank (141) standing in the living room (118), which has no route of its own.
            var model = AddIn.ModelWith("gspipes-hot.json", m => AddIn.Element(m, 141)["point"] = new Newtonsoft.Json.Linq.JArray(9.842519685, 7.874015748, 0.0));
            var (doc, _) = RunGsPipes(model, 118, 119, 135);
            var shown = TaskDialog.Shown.Count;
            GsPipesCmd.GetMethod("HotPipes", BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { doc });

            // No heater room line: the public hot line is not routed and the user is told; each bathroom's hot line is laid.
            Assert.StartsWith("提示: 公区热水处理线失败", Assert.Single(TaskDialog.Shown.Skip(shown)).Trim());
            var hot = new FilteredElementCollector(doc).OfClass(typeof(Pipe)).Cast<Pipe>().Where(p => p.LookupParameter("系统类型").AsValueString() == "家用热水")
                .Select(p => Ends(p)).ToArray();
            Assert.Equal(new[] { new[] { 1100, 3550, 300, 1100, 5600, 300 }, new[] { 4700, 3550, 300, 4700, 5600, 300 } }, hot);
        }

        [Fact]
        public void ARouteSegmentWithNoColdPipeAlongsideIsNotTakenForAnOverlap()
        {
            // publicRout shifts a segment off a cold pipe while the nearest parallel overlapping cold pipe is closer than
            // 10 mm (a while(true) that ends only when none is): with none alongside there must be no near line and no
            // small distance, else every segment counts as overlapping and the shifting never ends.
            Assert.NotNull(AddIn.Host);
            Line L(double x0, double y0, double x1, double y1) => Line.CreateBound(new XYZ(x0 / 304.8, y0 / 304.8, 0), new XYZ(x1 / 304.8, y1 / 304.8, 0));
            var segment = L(1200, 3700, 4800, 3700);
            var cold = new System.Collections.Generic.List<Line> { L(3000, -1000, 3000, 1000), L(0, 1000, 1000, 1000) };
            var alongside = (System.Collections.Generic.List<Line>)GsPipesCmd.GetMethod("GetParLines").Invoke(null, new object[] { segment, cold });
            Assert.Empty(alongside);
            double d = 0;
            Assert.Null(ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.WaterLine.GetNearLineByLine(segment, alongside, ref d));
            Assert.True(d > 10 / 304.8);
            // A cold pipe 5 mm beside it over most of its length is one.
            cold.Add(L(1500, 3705, 4500, 3705));
            alongside = (System.Collections.Generic.List<Line>)GsPipesCmd.GetMethod("GetParLines").Invoke(null, new object[] { segment, cold });
            Assert.Equal(cold[2], ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.WaterLine.GetNearLineByLine(segment, alongside, ref d));
            Assert.Equal(5, d * 304.8, 3);
        }

        [Fact]
        public void AHotRunBesideAPackedChainOfColdPipesIsMovedPastTheChainIntoTheFirstWideGap()
        {
            // A hot run 60 mm right of a cold pipe; more cold pipes lie further right, packed 150 and 150 mm apart, then
            // 300 mm to the next: the run goes 100 mm past the packed chain (x = 240 mm), not into the 150 mm gap.
            Assert.NotNull(AddIn.Host);
            Line L(double x0, double y0, double x1, double y1) => Line.CreateBound(new XYZ(x0 / 304.8, y0 / 304.8, 0), new XYZ(x1 / 304.8, y1 / 304.8, 0));
            var hot = L(0, 0, 0, 3000);
            var cold = new System.Collections.Generic.List<Line> { L(-60, -500, -60, 3500), L(90, -500, 90, 3500), L(240, -500, 240, 3500), L(540, -500, 540, 3500) };
            var args = new object[] { cold, XYZ.BasisY, hot, new System.Collections.Generic.List<Curve>(), hot.GetEndPoint(0), hot.GetEndPoint(1), XYZ.BasisX, 0,
                new System.Collections.Generic.List<Line> { hot } };
            GsPipesCmd.GetMethod("MoveLines", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
            var moved = Assert.Single((System.Collections.Generic.List<Line>)args[8]);
            Assert.Equal(new[] { 340, 0, 340, 3000 }, new[] { moved.GetEndPoint(0), moved.GetEndPoint(1) }.SelectMany(q => new[] { q.X, q.Y }).Select(v => (int)Math.Round(v * 304.8)));
        }

        [Fact]
        public void ABalconyWithAWashingMachineTapGetsItsOwnRouteTeedOffTheEntryPipesEnd()
        {
            // gspipes-balcony.json: gspipes with a balcony (阳台, 6000-7500 x 0-4000) off the living room, door at
            // (6000,2000), and a washing machine tap (洗衣机水龙头) at (7000,3850).
            var (doc, dialogs) = RunGsPipes("gspipes-balcony.json", 118, 119, 135);

            Assert.Empty(dialogs);
            var lines = Laid(doc).Select(p => string.Join(",", Ends(p, plan: true))).OrderBy(x => x).ToArray();
            // The bathroom's route as before; the balcony's runs straight through its door to the tap's depth, and the
            // public route carries the entry pipe's line on to it.
            Assert.Equal(new[] { "1200,1000,1200,5600", "3000,1000,1200,1000", "3000,1000,3000,2000", "3000,2000,7000,2000" }, lines);
            var fittings = Fittings(doc);
            Assert.Equal("三通", fittings["3000,1000"]);
            Assert.Equal("弯头", fittings["1200,1000"]);
            Assert.Equal("弯头", fittings["3000,2000"]);
        }
            [Fact]
        public void ABalconyTapOnTheWallOppositeTheDoorIsReachedThroughTheDoorAndAlongThatWall()
        {
            // gspipes-balcony-far.json: gspipes-balcony with the washing machine tap on the balcony's far wall
            // (x=7500), at (7350,3000), across from the door at (6000,2000). The path map is the rooms' walls with the
            // doors between them open: the balcony is reached through its door, not through the wall beside it.
            var (doc, dialogs) = RunGsPipes("gspipes-balcony-far.json", 118, 119, 135);

            Assert.Empty(dialogs);
            var lines = Laid(doc).Select(p => string.Join(",", Ends(p, plan: true))).OrderBy(x => x).ToArray();
            // The bathroom's route as before; the public route carries the entry pipe's line on through the balcony
            // door to the far wall's line, which runs along it to the tap.
            Assert.Equal(new[] { "1200,1000,1200,5600", "3000,1000,1200,1000", "3000,1000,3000,2000", "3000,2000,7350,2000", "7350,2000,7350,3000" }, lines);
            var fittings = Fittings(doc);
            Assert.Equal("三通", fittings["3000,1000"]);
            Assert.Equal("弯头", fittings["7350,2000"]);
            Assert.Equal(4, fittings.Count);
        }

        [Fact]
        public void TheSecondUnitRoutedInASessionIsRoutedOnItsOwnPathMap()
        {
            // gspipes-two-units.json: gspipes-balcony-far's unit, and a copy of it 10000 mm to the right (ids +100).
            // ApplyToApartmentCmd runs GsPipes once a unit; the second unit gets the first one's routes, moved over.
            var (doc, _) = RunGsPipes("gspipes-two-units.json", 118, 119, 135);
            string[] Lines(Func<double, bool> inUnit) => new FilteredElementCollector(doc).OfClass(typeof(Pipe)).Cast<Pipe>()
                .Where(p => p.Id.IntegerValue != 127 && p.Id.IntegerValue != 227)
                .Select(p => ((LocationCurve)p.Location).Curve).Where(c => inUnit(c.GetEndPoint(0).X * 304.8))
                .Select(c => string.Join(",", new[] { c.GetEndPoint(0), c.GetEndPoint(1) }.SelectMany(q => new[] { q.X * 304.8 % 10000, q.Y * 304.8 })
                .Select(v => (int)Math.Round(v)))).OrderBy(x => x).ToArray();
            var first = Lines(x => x < 9000);
            Assert.Equal(5, first.Length);
            var shown = TaskDialog.Shown.Count;
            var unit = new UnitType
            {
                door = (FamilyInstance)doc.GetElement(new ElementId(222)),
                level = (Level)doc.GetElement(new ElementId(103)),
                rooms = new[] { 218, 219, 235 }.Select(i => (Room)doc.GetElement(new ElementId(i))).ToList(),
            };
            GsPipesCmd.GetMethod("GsPipes", BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { doc, unit });

            Assert.Empty(TaskDialog.Shown.Skip(shown));
            Assert.Equal(first, Lines(x => x > 9000));
        }

    }
}
