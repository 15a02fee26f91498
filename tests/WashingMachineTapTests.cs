using System.Linq;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class WashingMachineTapTests
    {
        // The washing machine (401) and the balcony (301), then the point the command asks for.
        private static readonly string[] Picks = { "401", "301", "|", "1,1,0" };

        private static double[] Mm(JObject element) => ((JArray)element["point"]).Select(v => System.Math.Round((double)v * 304.8)).ToArray();

        [Fact]
        public void TheWashingMachineGetsItsTapOnTheWallBehindIt()
        {
            // instance.json: a balcony 100-1900 x 100-2900 mm inside 200 mm walls; the washing machine at (600,2550)
            // faces the north wall (106).
            var r = AddIn.Host.Run(AddIn.Model("instance.json"), "CreateInstanceTest", Picks);

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Empty(r.Dialogs);
            var tap = Assert.Single(r.Added);
            Assert.Equal("洗衣机水龙头", (string)tap["name"]);
            // On the wall's room face, 1000 mm up (a washing machine's tap height), turned to face the room.
            Assert.Equal(new double[] { 600, 2900, 1000 }, Mm(tap));
            Assert.Equal(106, (int)tap["host"]);
            Assert.Equal(System.Math.PI, (double)tap["rotation"], 6);
            Assert.Contains("<MemberId>401</MemberId>", (string)((JProperty)tap["storage"].First).Value["Data"]);
        }

        [Fact]
        public void TwoMachinesInOneRoomEachGetTheirTapBehindThem()
        {
            // instance-v.json: the second balcony (302), 3000-5600 x 0-2100 mm, with two machines facing its north wall (116).
            var r = AddIn.Host.Run(AddIn.Model("instance-v.json"), "CreateInstanceTest", new[] { "403", "404", "302", "|", "1,1,0" });

            Assert.Equal(new[] { new double[] { 3500, 2000, 1000 }, new double[] { 4900, 2000, 1000 } }, r.Added.Select(Mm));
            Assert.All(r.Added, tap => Assert.Equal(116, (int)tap["host"]));
        }

        [Fact]
        public void AMachineOutsideAnyRoomIsReportedAndTheOneInTheBalconyStillGetsItsTap()
        {
            // A second washing machine (402) east of the balcony's walls, in no room.
            var model = AddIn.ModelWith("instance.json", m =>
            {
                var els = (JArray)m["elements"];
                var outside = (JObject)els.First(e => (int?)e["id"] == 401).DeepClone();
                outside["id"] = 402;
                outside["point"] = new JArray(13.0, 5.0, 0.0);
                els.Add(outside);
            });
            var r = AddIn.Host.Run(model, "CreateInstanceTest", new[] { "401", "402", "301", "|", "1,1,0" });

            var tap = Assert.Single(r.Added);
            Assert.Equal(new double[] { 600, 2900, 1000 }, Mm(tap));
            Assert.Contains(r.Dialogs, d => d.Contains("请查看,该元素是否在房间内"));
        }

        [Fact]
        public void AMachineFacingNoWallIsReportedAndTheNextMachineStillGetsItsTap()
        {
            // instance-v.json with the second balcony's north side a room separation line (no wall): 403 faces it,
            // 404 is turned to face the east wall (115).
            var model = AddIn.ModelWith("instance-v.json", m =>
            {
                ((JObject)AddIn.Element(m, 302)["boundary"][0][2]).Remove("wall");
                AddIn.Element(m, 404)["rotation"] = -System.Math.PI / 2;
            });
            var r = AddIn.Host.Run(model, "CreateInstanceTest", new[] { "403", "404", "302", "|", "1,1,0" });

            var tap = Assert.Single(r.Added);
            Assert.Equal(new double[] { 5500, 1650, 1000 }, Mm(tap));
            Assert.Equal(115, (int)tap["host"]);
            Assert.Contains(r.Dialogs, d => d.Contains("请查看,未找到放置墙"));
        }

        [Fact]
        public void AMachineWhoseTapFailsDoesNotCostTheNextMachineItsTap()
        {
            // instance-v.json with the second balcony's east wall (115) drawn on its room face: 403, turned to face it,
            // cannot have its tap turned (its point is on the wall's line); 404 still gets its tap on the north wall.
            var model = AddIn.ModelWith("instance-v.json", m =>
            {
                AddIn.Element(m, 115)["curve"] = JObject.Parse("{'line': [[18.04461942257218, 0.0, 0], [18.04461942257218, 6.889763779527558, 0]]}");
                AddIn.Element(m, 403)["rotation"] = -System.Math.PI / 2;
            });
            var r = AddIn.Host.Run(model, "CreateInstanceTest", new[] { "403", "404", "302", "|", "1,1,0" });

            var tap = Assert.Single(r.Added);
            Assert.Equal(new double[] { 4900, 2000, 1000 }, Mm(tap));
            Assert.Equal(116, (int)tap["host"]);
        }

        [Fact]
        public void AnOpeningBelowTheTapOnThatWallSendsItToTheNearerSideWall()
        {
            JObject Opening(int id, string category, int z) => new JObject(
                new JProperty("id", id), new JProperty("class", "FamilyInstance"), new JProperty("category", category),
                new JProperty("type", id + 1), new JProperty("level", 101), new JProperty("host", 106),
                new JProperty("point", new JArray(600 / 304.8, 3000 / 304.8, z / 304.8)));
            string With(string category, int z) => AddIn.ModelWith("instance.json", m =>
            {
                var els = (JArray)m["elements"];
                els.Add(new JObject(new JProperty("id", 500), new JProperty("class", "Family"), new JProperty("name", "洞口"), new JProperty("category", category)));
                els.Add(new JObject(new JProperty("id", 502), new JProperty("class", "FamilySymbol"), new JProperty("name", "900"),
                    new JProperty("category", category), new JProperty("family", 500),
                    new JProperty("parameters", new JObject(new JProperty("宽度", 900 / 304.8), new JProperty("深度", 240 / 304.8)))));
                els.Add(Opening(501, category, z));
            });

            // A door (sill 0) where the tap would go: the west wall (107), 600 mm off, is nearer than the east.
            var tap = Assert.Single(AddIn.Host.Run(With("OST_Doors", 0), "CreateInstanceTest", Picks).Added);
            Assert.Equal(new double[] { 100, 2550, 1000 }, Mm(tap));
            Assert.Equal(107, (int)tap["host"]);
            Assert.Equal(-System.Math.PI / 2, (double)tap["rotation"], 6);
            // A window whose sill (1200 mm) is above the tap leaves it on the north wall.
            tap = Assert.Single(AddIn.Host.Run(With("OST_Windows", 1200), "CreateInstanceTest", Picks).Added);
            Assert.Equal(new double[] { 600, 2900, 1000 }, Mm(tap));
        }

        [Fact]
        public void ADoorBehindTheMachineAndOnBothSideWallsLeavesItWithoutATapAndIsReported()
        {
            // instance.json with a door (sill 0) on the north wall (106) where the tap would go and one on each side wall
            // (west 107, east 105) in line with the machine: no wall is left for the tap.
            var model = AddIn.ModelWith("instance.json", m =>
            {
                var els = (JArray)m["elements"];
                els.Add(JObject.Parse("{'id': 500, 'class': 'Family', 'name': '单扇门', 'category': 'OST_Doors'}"));
                els.Add(JObject.Parse("{'id': 502, 'class': 'FamilySymbol', 'name': '900', 'category': 'OST_Doors', 'family': 500, 'parameters': {'宽度': 2.953, '深度': 0.787}}"));
                foreach (var (id, host, x, y, turn) in new[] { (501, 106, 1.969, 9.843, 0.0), (503, 107, 0.0, 8.366, 1.5708), (504, 105, 6.562, 8.366, 1.5708) })
                    els.Add(JObject.Parse("{'id': " + id + ", 'class': 'FamilyInstance', 'category': 'OST_Doors', 'type': 502, 'level': 101, 'host': " + host + ", 'point': [" + x + ", " + y + ", 0], 'rotation': " + turn + "}"));
            });
            var r = AddIn.Host.Run(model, "CreateInstanceTest", Picks);

            Assert.Empty(r.Added);
            Assert.Contains(r.Dialogs, d => d.Contains("找不到合适位置放置构建"));
        }

        [Fact]
        public void AMachineFacingNoWallIsStillReportedWhenTheNextOneGoesToASideWall()
        {
            // instance.json with the balcony's south side a room separation line, a second machine (402) facing it, and a
            // door (sill 0) where 401's tap would go, which sends 401's tap to the west wall (107).
            var model = AddIn.ModelWith("instance.json", m =>
            {
                ((JObject)AddIn.Element(m, 301)["boundary"][0][0]).Remove("wall");
                var els = (JArray)m["elements"];
                var machine = (JObject)AddIn.Element(m, 401).DeepClone();
                machine["id"] = 402;
                machine["point"] = new JArray(1500 / 304.8, 1000 / 304.8, 0.0);
                machine["rotation"] = System.Math.PI;
                els.Add(machine);
                els.Add(JObject.Parse("{'id': 500, 'class': 'Family', 'name': '单扇门', 'category': 'OST_Doors'}"));
                els.Add(JObject.Parse("{'id': 502, 'class': 'FamilySymbol', 'name': '900', 'category': 'OST_Doors', 'family': 500, 'parameters': {'宽度': 2.953, '深度': 0.787}}"));
                els.Add(JObject.Parse("{'id': 501, 'class': 'FamilyInstance', 'category': 'OST_Doors', 'type': 502, 'level': 101, 'host': 106, 'point': [1.969, 9.843, 0]}"));
            });
            var r = AddIn.Host.Run(model, "CreateInstanceTest", new[] { "402", "401", "301", "|", "1,1,0" });

            Assert.Equal(107, (int)Assert.Single(r.Added)["host"]);
            Assert.Contains(r.Dialogs, d => d.Contains("请查看,未找到放置墙"));
        }

        [Fact]
        public void AToiletGivenNoPointIsPlacedBehindItWithoutTheSidewaysStep()
        {
            // CreateInstanceCom called, as the tap placer calls it, with no point: the fixture in the balcony is a toilet.
            var model = AddIn.ModelWith("instance.json", m => AddIn.Element(m, 108)["name"] = "坐便器");
            var uidoc = new UIApplication(new Autodesk.Revit.ApplicationServices.Application()).OpenAndActivateDocument(model);
            var doc = uidoc.Document;
            var toilet = (Autodesk.Revit.DB.FamilyInstance)doc.GetElement(new Autodesk.Revit.DB.ElementId(401));
            var tapSymbol = (Autodesk.Revit.DB.FamilySymbol)doc.GetElement(new Autodesk.Revit.DB.ElementId(111));
            var com = System.Activator.CreateInstance(AddIn.Type("ObnoRex.ResidentialWaterMonomer.InDoorFunction.Common.CreateInstanceCom"));
            var args = new object[] { doc, new System.Collections.Generic.List<Autodesk.Revit.DB.FamilyInstance> { toilet }, tapSymbol, null, null, null, null, null };
            using (var t = new Autodesk.Revit.DB.Transaction(doc, "activate")) { t.Start(); tapSymbol.Activate(); t.Commit(); }

            Assert.True((bool)com.GetType().GetMethod("CreateInstancesByPoint").Invoke(com, args));
            Assert.Equal("", args[3].ToString());
            // On the wall it faces, in line with it.
            var placed = new Autodesk.Revit.DB.FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.FamilyInstance))
                .Cast<Autodesk.Revit.DB.FamilyInstance>().Single(i => i.Symbol.Id.IntegerValue == 111);
            var at = ((Autodesk.Revit.DB.LocationPoint)placed.Location).Point;
            Assert.Equal(new double[] { 600, 2900 }, new[] { at.X, at.Y }.Select(v => System.Math.Round(v * 304.8)));
        }
    }
}
