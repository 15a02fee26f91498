using System.Linq;
using Autodesk.Revit.UI;
using Example;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class OutlineAndCleanoutLTests
    {
        private static double[] Mm(JObject element) => ((JArray)element["point"]).Select(v => System.Math.Round((double)v * 304.8)).ToArray();

        [Fact]
        public void CleanoutGoes350mmFromTheToiletDrainTowardAFarWall()
        {
            var r = AddIn.Host.Run(AddIn.Model("cleanout-l.json"), "CreateCleanoutL", new[] { "301" });

            Assert.Equal(Result.Succeeded, r.Result);
            var cleanout = Assert.Single(r.Added, e => (string)e["class"] == "FamilyInstance");
            Assert.Equal("立式清扫口", (string)cleanout["name"]);
            Assert.Equal("OST_PipeAccessory", (string)cleanout["category"]);
            // Toilet drain at (1200, 300); the only wall running its way, 1200 mm off, is x = 2400.
            Assert.Equal(new double[] { 1550, 300, 0 }, Mm(cleanout));
        }

        private static double[][] Lines(RunResult r, string name) => r.Added
            .Where(e => ((string)e["class"] == "DetailCurve" || (string)e["class"] == "DetailLine") && (string)e["name"] == name)
            .Select(e => ((JArray)e["curve"]["line"]).SelectMany(p => ((JArray)p).Take(2).Select(v => System.Math.Round((double)v * 304.8 / 10) * 10)).ToArray())
            .ToArray();

        [Fact]
        public void RoomOutlinesOfTheThirteenRoomsAreDrawn()
        {
            var r = AddIn.Host.Run(AddIn.Model("rooms13.json"), "TestClass1");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Equal(new[] { "a: 弹id" }, r.Dialogs);
            var outline = Lines(r, "aa");
            // Thirteen separate 3000 mm rooms, 4000 mm apart: four closed edges each, on the room faces.
            Assert.Equal(52, outline.Length);
            Assert.Contains(new double[] { 100, 100, 3100, 100 }, outline);
            Assert.Contains(new double[] { 48100, 3100, 48100, 100 }, outline);
        }

        [Fact]
        public void BothDoorOpeningsOfOneWallAreInTheOutline()
        {
            var model = AddIn.ModelWith("rooms13.json", m =>
            {
                foreach (var e in JArray.Parse("[{\"class\":\"Family\",\"name\":\"单扇门\",\"category\":\"OST_Doors\",\"id\":5040},"
                    + "{\"class\":\"FamilySymbol\",\"name\":\"M0921\",\"category\":\"OST_Doors\",\"family\":5040,\"parameters\":{\"宽度\":2.952755905511811},\"id\":5041},"
                    + "{\"class\":\"FamilyInstance\",\"name\":\"M0921\",\"category\":\"OST_Doors\",\"type\":5041,\"level\":1001,\"host\":1004,\"point\":[2.0,0.164041995,0],\"id\":5042},"
                    + "{\"class\":\"FamilyInstance\",\"name\":\"M0921\",\"category\":\"OST_Doors\",\"type\":5041,\"level\":1001,\"host\":1004,\"point\":[8.3,0.164041995,0],\"id\":5043}]"))
                    ((JArray)m["elements"]).Add(e);
            });
            var r = AddIn.Host.Run(model, "TestClass1");

            var outline = Lines(r, "aa");
            // Two 900 mm doors in the first room's bottom wall: the outline runs through each opening on the wall's centre line.
            Assert.Contains(new double[] { 160, 50, 1060, 50 }, outline);
            Assert.Contains(new double[] { 1060, 100, 2080, 100 }, outline);
            Assert.Contains(new double[] { 2080, 50, 2980, 50 }, outline);
        }

        [Fact]
        public void AnOutlineLeftOpenInAnEarlierRoomIsNotTakenAsClosed()
        {
            var model = AddIn.ModelWith("rooms13.json", m =>
            {
                foreach (var e in JArray.Parse("[{\"class\":\"Family\",\"name\":\"单扇门\",\"category\":\"OST_Doors\",\"id\":5040},"
                    + "{\"class\":\"FamilySymbol\",\"name\":\"M0921\",\"category\":\"OST_Doors\",\"family\":5040,\"parameters\":{\"宽度\":2.952755905511811},\"id\":5041},"
                    + "{\"class\":\"FamilyInstance\",\"name\":\"M0921\",\"category\":\"OST_Doors\",\"type\":5041,\"level\":1001,\"host\":1004,\"point\":[1.804461942,0.164041995,0],\"id\":5042}]"))
                    ((JArray)m["elements"]).Add(e);
            });
            var r = AddIn.Host.Run(model, "TestClass1");

            // A door flush with the first room's corner leaves the rest of its wall out, so that room's outline is open.
            Assert.NotEqual(Result.Succeeded, r.Result);
            Assert.Empty(Lines(r, "aa"));
        }

        [Fact]
        public void TheLivingRoomOutlineIsDrawn200mmInside()
        {
            var r = AddIn.Host.Run(AddIn.Model("rooms9.json"), "WallCorrespondenceClass");

            Assert.Equal(Result.Succeeded, r.Result);
            var outline = Lines(r, "aa");
            Assert.Equal(36, outline.Length);
            // 客厅 (100..3100 mm) moves 200 mm in; the other rooms keep their faces.
            Assert.Contains(new double[] { 300, 300, 2900, 300 }, outline);
            Assert.Contains(new double[] { 2900, 300, 2900, 2900 }, outline);
            Assert.DoesNotContain(outline, l => l[0] == 100 || l[2] == 100);
            Assert.Contains(new double[] { 4100, 100, 7100, 100 }, outline);
        }

        [Fact]
        public void TheLivingRoomOutlineIsDrawn200mmInsideOnAStoreyAbove0()
        {
            var model = AddIn.ModelWith("rooms9.json", m =>
            {
                // The storey raised to 3000 mm: its level and every point of its walls and rooms.
                foreach (var level in m["elements"].Where(e => (string)e["class"] == "Level"))
                    level["elevation"] = 9.842519685;
                foreach (var p in m.Descendants().OfType<JArray>().Where(a => a.Count == 3 && a.All(v => v.Type != JTokenType.Array)).ToList())
                    p[2] = (double)p[2] + 9.842519685;
            });
            var r = AddIn.Host.Run(model, "WallCorrespondenceClass");

            var outline = Lines(r, "aa");
            Assert.Equal(36, outline.Length);
            Assert.Contains(new double[] { 300, 300, 2900, 300 }, outline);
            Assert.Contains(new double[] { 300, 2900, 300, 300 }, outline);
        }

        [Fact]
        public void AFlueOnTheToiletSpotSendsTheCleanoutBesideTheWashbasin()
        {
            var model = AddIn.ModelWith("cleanout-l.json", m => ((JArray)m["elements"]).Add(JObject.Parse(
                "{\"id\":332,\"class\":\"FamilyInstance\",\"name\":\"烟气道\",\"category\":\"OST_GenericModel\",\"type\":331,\"level\":103,\"point\":[5.0853,0.9843,0]}")));
            var r = AddIn.Host.Run(model, "CreateCleanoutL", new[] { "301" });

            var cleanout = Assert.Single(r.Added, e => (string)e["class"] == "FamilyInstance");
            // Basin drain at (1200, 1700): 200 mm along the line to the wall x = 2400, on the side away from the riser.
            Assert.Equal(new double[] { 1400, 1700, 0 }, Mm(cleanout));
        }

        [Fact]
        public void WithoutASewageRiserTheCleanoutStillGoes350mmFromTheToiletDrain()
        {
            var model = AddIn.ModelWith("cleanout-l.json", m => AddIn.Element(m, 321).Remove());
            var r = AddIn.Host.Run(model, "CreateCleanoutL", new[] { "301" });

            Assert.Equal(Result.Succeeded, r.Result);
            var cleanout = Assert.Single(r.Added, e => (string)e["class"] == "FamilyInstance");
            Assert.Equal(new double[] { 1550, 300, 0 }, Mm(cleanout));
        }

        [Fact]
        public void AToiletWithNoWall550mmAwaySendsTheCleanoutBesideTheWashbasin()
        {
            // The toilet turned 45°: no room edge runs along its facing.
            var model = AddIn.ModelWith("cleanout-l.json", m => AddIn.Element(m, 311)["rotation"] = System.Math.PI / 4);
            var r = AddIn.Host.Run(model, "CreateCleanoutL", new[] { "301" });

            Assert.Equal(Result.Succeeded, r.Result);
            var cleanout = Assert.Single(r.Added, e => (string)e["class"] == "FamilyInstance");
            // Basin drain at (1200, 1700): 200 mm along the line to the wall x = 2400, on the side away from the riser.
            Assert.Equal(new double[] { 1400, 1700, 0 }, Mm(cleanout));
        }

        [Fact]
        public void AWallRunningAgainstTheToiletFacingIsACandidateToo()
        {
            // The toilet turned to face -y: the wall x = 2400 runs +y around the room, 1200 mm off.
            var model = AddIn.ModelWith("cleanout-l.json", m => AddIn.Element(m, 311)["rotation"] = System.Math.PI);
            var r = AddIn.Host.Run(model, "CreateCleanoutL", new[] { "301" });

            var cleanout = Assert.Single(r.Added, e => (string)e["class"] == "FamilyInstance");
            Assert.Equal(new double[] { 1550, 300, 0 }, Mm(cleanout));
        }

        [Fact]
        public void ABathroomLeftWithoutACleanoutIsReported()
        {
            // No room edge along the toilet turned 45° and no sewage riser: the wash-basin rule has no riser to keep away from.
            var model = AddIn.ModelWith("cleanout-l.json", m =>
            {
                AddIn.Element(m, 311)["rotation"] = System.Math.PI / 4;
                AddIn.Element(m, 321).Remove();
            });
            var r = AddIn.Host.Run(model, "CreateCleanoutL", new[] { "301" });

            Assert.DoesNotContain(r.Added, e => (string)e["class"] == "FamilyInstance");
            Assert.Contains(r.Dialogs, d => d.Contains("创建清扫口失败"));
        }

        [Fact]
        public void APickedLoopIsOffset110mmAndDrawn()
        {
            var r = AddIn.Host.Run(AddIn.Model("offset-loop.json"), "TestClass2", new[] { "201", "202", "203", "204" });

            Assert.Equal(Result.Succeeded, r.Result);
            // The 2000 x 1000 mm counter-clockwise outline, offset 110 mm against the normal -Z.
            Assert.Equal(new[]
            {
                new double[] { 110, 110, 1890, 110 }, new double[] { 1890, 110, 1890, 890 },
                new double[] { 1890, 890, 110, 890 }, new double[] { 110, 890, 110, 110 },
            }, Lines(r, "配电箱扩线"));
        }
    }
}
