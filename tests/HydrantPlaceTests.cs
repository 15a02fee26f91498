using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    /// <summary>
    /// FireHydranPlaceCmd places the hydrant cabinets and risers of the ground-floor shops
    /// of shop-hydrants.json (a 12 m x 10 m 商业 room, 120 m², one street door, one fire compartment).
    /// WaterFireHydrantCmd rebuilds hydrants and pipes from the layout SaveFireHydrantInfo
    /// stored in waterfire.json (1F lobby, 2F~3F typical floors, RF with the test hydrant; two
    /// hydrant risers 立管-1/立管-2 and the test hydrant's pipe point). waterfire-ring.json has a flat on 1F and
    /// walls, so the vertical ring and riser-transfer stages run.
    /// </summary>
    public class HydrantPlaceTests
    {
        private const string Place = "shop-hydrants.json", WaterFire = "waterfire.json", WaterFireRing = "waterfire-ring.json";
        private const int PlaceF1 = 107;
        private const int F1 = 115, F2 = 117, F3 = 119, RF = 121, XHS = 102;
        private const double Ft = 304.8;

        private static Pipe[] Risers(Document doc) =>
            new FilteredElementCollector(doc).OfClass(typeof(Pipe)).Cast<Pipe>()
                .Where(p => p.LookupParameter("消火栓id") != null && ((LocationCurve)p.Location).Curve.GetEndPoint(0).Z < ((LocationCurve)p.Location).Curve.GetEndPoint(1).Z - 1)
                .OrderBy(p => p.LookupParameter("消火栓id").AsInteger()).ToArray();

        [Fact]
        public void WaterFireHydrantRebuildsTheStoredHydrantsRisersAndTestHydrantValves()
        {
            var r = AddIn.Host.Run(AddIn.Model(WaterFire), "WaterFireHydrantCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Empty(r.Dialogs);
            var hydrants = r.Added.Where(e => (string)e["category"] == "OST_FireAlarmDevices").ToList();
            Assert.Equal(new[] { F1, F1, F2, F2, F3, F3, RF }, hydrants.Select(h => (int)h["level"]).OrderBy(l => l));
            Assert.Equal("试验消火栓", (string)hydrants.Single(h => (int)h["level"] == RF)["name"]);
            // One 100 mm riser per stored riser point, from 1F up to the level above 3F (RF, 10.5 m).
            var risers = Risers(r.Document).Where(p => ((LocationCurve)p.Location).Curve.GetEndPoint(0).Z < 1e-6).ToArray();
            Assert.Equal(new[] { 1, 2 }, risers.Select(p => p.LookupParameter("消火栓id").AsInteger()));
            foreach (var riser in risers)
            {
                Assert.Equal(10500 / Ft, ((LocationCurve)riser.Location).Curve.GetEndPoint(1).Z, 6);
                Assert.Equal(100 / Ft, riser.Diameter, 6);
                Assert.Equal(XHS, riser.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).AsElementId().IntegerValue);
            }
            // The test hydrant's pipe gets the air valve, pressure gauge, drain valve and butterfly valve.
            var valves = new FilteredElementCollector(r.Document).OfCategory(BuiltInCategory.OST_PipeAccessory).OfClass(typeof(FamilyInstance))
                .Cast<FamilyInstance>().Select(i => i.Symbol.FamilyName).OrderBy(n => n).ToArray();
            Assert.Equal(new[] { "压力表", "排气阀 - 自动 - 螺纹", "泄水阀 - 螺纹", "蝶阀" }.OrderBy(n => n), valves);
        }

        /// <summary>
        /// waterfire-ring.json: a flat on every floor from 1F, walls round the corridors; riser 1 stands at
        /// (3.3 m, 0.4 m) on 1F and at (5.3 m, 1.6 m) from 2F up, with the test hydrant's pipe over it on RF;
        /// riser 2 at (15.3 m, 0.4 m).
        /// </summary>
        [Fact]
        public void WithAFlatOn1FTheRisersCloseARingUnderRfAndRiser1TransfersAt2F()
        {
            var r = AddIn.Host.Run(AddIn.Model(WaterFireRing), "WaterFireHydrantCmd");

            Assert.Empty(r.Dialogs);
            var pipes = new FilteredElementCollector(r.Document).OfClass(typeof(Pipe)).Cast<Pipe>().ToList();
            Curve CurveOf(Pipe p) => ((LocationCurve)p.Location).Curve;
            double RunLength(double z) => pipes.Select(CurveOf).Where(c => System.Math.Abs(c.GetEndPoint(0).Z - z / Ft) < 1e-6 && System.Math.Abs(c.GetEndPoint(1).Z - z / Ft) < 1e-6).Sum(c => c.Length) * Ft;
            var fittings = new FilteredElementCollector(r.Document).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                .Where(i => i.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting || i.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeAccessory)
                .Select(i => (i.Symbol.FamilyName, p: ((LocationPoint)i.Location).Point * Ft)).ToList();
            bool Has(string family, double x, double y, double z) => fittings.Any(f => f.FamilyName == family && f.p.DistanceTo(new XYZ(x, y, z)) < 30);
            // (Runs start and end on the route grid's 50 mm cells, so their lengths are within a cell or so.)
            // Vertical ring: a 100 mm run 500 mm under RF (10.0 m) from riser 1 to riser 2 (10 m + 1.2 m square),
            // teed into riser 1 (it goes on up to the test hydrant) and turned down riser 2; a butterfly valve 150 mm under each top.
            Assert.InRange(RunLength(10000), 11200 - 60, 11200 + 60);
            Assert.True(Has("三通-常规", 5300, 1600, 10000) && Has("弯头-常规", 15300, 400, 10000));
            Assert.True(Has("蝶阀", 5300, 1600, 9850) && Has("蝶阀", 15300, 400, 9850));
            // Riser transfer at 2F: the 1F riser 1 rises to 2F + 2.5 m (7.0 m), runs over (2 m + 1.2 m) and tees into
            // the riser above, whose foot is raised to 1100 mm over 2F.
            var riser1 = pipes.Where(p => p.LookupParameter("消火栓id")?.AsInteger() == 1).Select(CurveOf).OrderBy(c => c.GetEndPoint(0).Z).ToArray();
            Assert.Equal(new[] { 0.0, 7000 }, new[] { riser1[0].GetEndPoint(0).Z * Ft, riser1[0].GetEndPoint(1).Z * Ft }, new Tol());
            Assert.Equal(5600, riser1[1].GetEndPoint(0).Z * Ft, 3);
            Assert.InRange(RunLength(7000), 3200 - 60, 3200 + 60);
            Assert.True(Has("三通-常规", 5300, 1600, 7000));
        }

        private class Tol : System.Collections.Generic.IEqualityComparer<double>
        {
            public bool Equals(double a, double b) => System.Math.Abs(a - b) < 1e-3;
            public int GetHashCode(double d) => 0;
        }

        /// <summary>Scales every point of the model in plan (x by fx, y by fy).</summary>
        private static void Stretch(JToken t, double fx, double fy)
        {
            if (t is JArray a && a.Count == 3 && a.All(v => v.Type == JTokenType.Float || v.Type == JTokenType.Integer))
            {
                a[0] = (double)a[0] * fx;
                a[1] = (double)a[1] * fy;
            }
            else
                foreach (var c in t.Children().ToList()) Stretch(c is JProperty p ? p.Value : c, fx, fy);
        }

        [Fact]
        public void AShopOf300M2OrMoreWithWideShortSidesIsHalvedAlongItsLengthAndEachHalfGetsItsCabinets()
        {
            // shop-hydrants stretched to 30 m x 16 m (480 m²): twice the short side (32 m) reaches 27 m, so the shop is
            // split along the line joining its short sides' midpoints (y = 8 m) and each half is laid out.
            var model = AddIn.ModelWith(Place, m =>
            {
                Stretch(m["elements"], 2.5, 1.6);
                AddIn.Element(m, 119)["parameters"]["面积"] = "480";
            });
            var r = AddIn.Host.Run(model, "FireHydranPlaceCmd");

            Assert.Empty(r.Dialogs);
            var at = r.Added.Where(e => (string)e["category"] == "OST_FireAlarmDevices" && (string)e["class"] == "FamilyInstance")
                .Select(e => e["point"].Select(v => (double)v * Ft).ToArray()).ToList();
            // Two halves, not eight copies of one: the cabinets stand at one place in the south half and one in the
            // north half (each half's two steps meet the same wall point).
            var places = at.Select(p => (System.Math.Round(p[0]), System.Math.Round(p[1]))).Distinct().ToList();
            Assert.Equal(2, places.Count);
            Assert.Single(places, p => p.Item2 < 8000);
            Assert.Single(places, p => p.Item2 > 8000);
        }

        /// <summary>The records FireHydranPlaceCmd stored (FireControlPipingInformation), as name to value per DoorInfo.</summary>
        private static System.Collections.Generic.Dictionary<string, string>[] Stored(Example.RunResult r)
        {
            var info = r.Changed.Single(e => (int)e["id"] == 49504);
            var xml = ((JObject)info["storage"]).Properties().Select(p => (string)p.Value["Data"]).Single(d => d.Contains("DoorInfo"));
            return System.Xml.Linq.XDocument.Parse(xml).Root.Elements("ModelData")
                .Select(d => d.Element("SubModelDatas").Elements().ToDictionary(x => (string)x.Element("ParameterName"), x => (string)x.Element("DateToStore"))).ToArray();
        }

        [Fact]
        public void ShopGetsOneCabinetAndRiserAndTheirIdsAreStored()
        {
            var r = AddIn.Host.Run(AddIn.Model(Place), "FireHydranPlaceCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Empty(r.Dialogs);
            // Under 300 m² one single-hose cabinet (the 700 消防柜) covers the shop: it stands by a wall, 1100 mm up.
            var cabinet = r.Added.Single(e => (string)e["category"] == "OST_FireAlarmDevices" && (string)e["class"] == "FamilyInstance");
            Assert.Equal(PlaceF1, (int)cabinet["level"]);
            var at = cabinet["point"].Select(v => (double)v).ToArray();
            Assert.True(at[0] > 0 && at[0] < 12000 / Ft && at[1] > 0 && at[1] < 10000 / Ft);
            Assert.Equal(1100 / Ft, at[2], 6);
            // Its 100 mm fire riser runs from the cabinet up to 500 mm under 2F (5.1 m).
            var riser = (Pipe)r.Document.GetElement(new ElementId((int)r.Added.Single(e => (string)e["class"] == "Pipe")["id"]));
            var line = ((LocationCurve)riser.Location).Curve;
            Assert.Equal(1100 / Ft, line.GetEndPoint(0).Z, 6);
            Assert.Equal(4600 / Ft, line.GetEndPoint(1).Z, 6);
            Assert.Equal(100 / Ft, riser.Diameter, 6);
            var stored = Stored(r).Single();
            Assert.Equal(PlaceF1.ToString(), stored["levelId"]);
            Assert.Equal(riser.Id.IntegerValue.ToString(), stored["pipeId"]);
            Assert.Equal(((int)cabinet["id"]).ToString(), stored["familyInstanceId"]);
        }

        [Fact]
        public void ATwoStoreyShopWhoseStairDistanceIsNotFoundGetsACabinetOnEachStorey()
        {
            // shop-hydrants-two-storey.json: a 9 m x 6 m shop on 1F and on 2F (4.5 m), joined by a stair room
            // (3 m x 6 m) with no stair drawn in it, so the route to the stair is not found: each storey is laid out on its own.
            var r = AddIn.Host.Run(AddIn.Model("shop-hydrants-two-storey.json"), "FireHydranPlaceCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            var cabinets = r.Added.Where(e => (string)e["category"] == "OST_FireAlarmDevices" && (string)e["class"] == "FamilyInstance");
            Assert.Equal(new[] { PlaceF1, 109 }, cabinets.Select(e => (int)e["level"]).OrderBy(l => l));
        }

        [Fact]
        public void ACabinetAtTheDoorIsReCreatedOnAnotherWallLineAndGetsItsRiser()
        {
            // The street door moved to 11.73 m, by the south-east corner: the first cabinet, at the foot of the east wall,
            // clashes with it, so JudgeTheFight deletes it and re-creates it on the nearest other wall line, the south
            // wall's stretch west of the door, where it stands clear.
            var model = AddIn.ModelWith(Place, m => AddIn.Element(m, 120)["point"][0] = 11730 / Ft);
            var r = AddIn.Host.Run(model, "FireHydranPlaceCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            var cabinet = r.Added.Single(e => (string)e["category"] == "OST_FireAlarmDevices" && (string)e["class"] == "FamilyInstance");
            var at = cabinet["point"].Select(v => System.Math.Round((double)v * Ft)).ToArray();
            Assert.Equal(new[] { 350.0, 130.0, 1100.0 }, at);
            var riser = r.Added.Single(e => (string)e["class"] == "Pipe");
            var stored = Stored(r).Single();
            Assert.Equal(((int)riser["id"]).ToString(), stored["pipeId"]);
            Assert.Equal(((int)cabinet["id"]).ToString(), stored["familyInstanceId"]);
        }

        [Fact]
        public void AResidentialProjectHasNoShopHydrantsToPlace()
        {
            var model = AddIn.ModelWith(Place, m =>
            {
                var info = (JObject)AddIn.Element(m, 49504)["storage"];
                var entry = info.Properties().First().Value;
                entry["Data"] = ((string)entry["Data"]).Replace("商住", "居住");
            });
            var r = AddIn.Host.Run(model, "FireHydranPlaceCmd");

            Assert.Contains("a: 该模型属于居民楼，无需运行此功能\n", r.Dialogs.Select(d => d.Replace("\r", "")));
            Assert.DoesNotContain(r.Added, e => (string)e["class"] == "Pipe" || (string)e["category"] == "OST_FireAlarmDevices" && (string)e["class"] == "FamilyInstance");
        }

        /// <summary>FireHydrantUtil.BusinessRoom(doc, true) on the model: its shop groups, as room names to unit-door ids.</summary>
        private static string[] ShopGroups(string model)
        {
            var uiapp = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());
            var doc = uiapp.OpenAndActivateDocument(model).Document;
            var util = AddIn.Type("ObnoRex.ResidentialWaterMonomer.FireHydrant.utils.FireHydrantUtil");
            var venue = util.GetMethod("BusinessRoom").Invoke(null, new object[] { doc, true });
            var groups = (System.Collections.IDictionary)venue.GetType().GetProperty("doorRoom").GetValue(venue);
            return groups.Keys.Cast<System.Collections.Generic.List<ElementId>>().Select(k =>
                string.Join("+", k.Select(id => id.IntegerValue).OrderBy(id => id)) + ":" +
                string.Join("+", ((System.Collections.Generic.List<FamilyInstance>)groups[k]).Select(d => d.Id.IntegerValue).OrderBy(id => id))).ToArray();
        }

        [Fact]
        public void ARouteWhoseFirstLegCrossesAPipeBoxIsJoinedToItsStartByADrop()
        {
            // FireHydrantUtil.SetRoute, as WaterFireHydrantCmd's GetRouts calls it: the route's second line crosses a pipe box
            // once (FightCount 0), so its copy is not clash-free and the start is joined by a drop, not taken as it lies.
            XYZ P(double x, double y) => new XYZ(x, y, 0);
            var lines = new System.Collections.Generic.List<Line> { Line.CreateBound(P(0, 0), P(0, 10)), Line.CreateBound(P(0, 10), P(10, 10)) };
            var args = new object[] { Line.CreateBound(P(1, 0), P(0, 0)), Line.CreateBound(P(10, 10), P(10, 11)), P(1, 0), P(10, 11),
                new System.Collections.Generic.Dictionary<ElementId, System.Collections.Generic.List<Line>>(),
                new System.Collections.Generic.List<Line> { Line.CreateBound(P(5, 9), P(5, 11)) }, lines };
            AddIn.Type("ObnoRex.ResidentialWaterMonomer.FireHydrant.utils.FireHydrantUtil").GetMethod("SetRoute").Invoke(null, args);

            var route = (System.Collections.Generic.List<Line>)args[6];
            Assert.True(route.First().GetEndPoint(0).IsAlmostEqualTo(P(1, 0)));
            Assert.True(route.Last().GetEndPoint(1).IsAlmostEqualTo(P(10, 11)));
        }

        private static JObject Element(string json) => JObject.Parse(json);

        private static string Box(double x0, double y0, double x1, double y1) =>
            "[[" + string.Join(",", new[] { (x0, y0, x1, y0), (x1, y0, x1, y1), (x1, y1, x0, y1), (x0, y1, x0, y0) }
                .Select(l => "{'line':[[" + l.Item1 / Ft + "," + l.Item2 / Ft + ",0],[" + l.Item3 / Ft + "," + l.Item4 / Ft + ",0]]}")) + "]]";

        /// <summary>shop-hydrants with a second shop east of the first (x 12~20 m), joined to it by an inner door and with its own street door.</summary>
        private static void TwoShops(JObject m)
        {
            var els = (JArray)m["elements"];
            els.Add(Element("{'id':201,'class':'Room','name':'商业','level':107,'height':" + 4500 / Ft + ",'point':[" + 16000 / Ft + "," + 5000 / Ft + ",0],'boundary':" + Box(12000, 0, 20000, 10000) + ",'parameters':{'户型信息':'','面积':'80'}}"));
            els.Add(Element("{'id':202,'class':'FamilyInstance','type':106,'category':'OST_Doors','level':107,'point':[" + 12000 / Ft + "," + 5000 / Ft + ",0],'rotation':" + System.Math.PI / 2 + ",'parameters':{'单元门':'否'}}"));
            els.Add(Element("{'id':203,'class':'FamilyInstance','type':106,'category':'OST_Doors','level':107,'point':[" + 16000 / Ft + ",0,0],'parameters':{'单元门':'是'}}"));
        }

        [Fact]
        public void ShopsJoinedByAnInnerDoorAreOneGroupWithBothStreetDoors()
        {
            Assert.Equal(new[] { "119:120" }, ShopGroups(AddIn.Model(Place)));
            Assert.Equal(new[] { "119+201:120+203" }, ShopGroups(AddIn.ModelWith(Place, TwoShops)));
        }

        [Fact]
        public void AShopGroupThatReachesAShaftGetsNoHydrant()
        {
            var model = AddIn.ModelWith(Place, m =>
            {
                TwoShops(m);
                var els = (JArray)m["elements"];
                els.Add(Element("{'id':204,'class':'Room','name':'风井','level':107,'height':" + 4500 / Ft + ",'point':[" + 20500 / Ft + "," + 1000 / Ft + ",0],'boundary':" + Box(20000, 0, 21000, 2000) + ",'parameters':{'户型信息':''}}"));
                els.Add(Element("{'id':205,'class':'FamilyInstance','type':106,'category':'OST_Doors','level':107,'point':[" + 20000 / Ft + "," + 1000 / Ft + ",0],'rotation':" + (-System.Math.PI / 2) + ",'parameters':{'单元门':'否'}}"));
            });
            Assert.Empty(ShopGroups(model));
        }

        [Fact]
        public void RoomTestReadsTheShopGroupsAndChangesNothing()
        {
            var r = AddIn.Host.Run(AddIn.Model(Place), "RoomTest");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Empty(r.Added);
            Assert.Empty(r.Changed);
            Assert.Empty(r.Deleted);
        }

        [Fact]
        public void AZonedLayoutPutsTheLowRiserOnDxhsAndTheHighAndTestRisersOnGxhs()
        {
            var model = AddIn.ModelWith(WaterFire, m =>
            {
                var entry = ((JObject)AddIn.Element(m, 49504)["storage"]).Properties().Select(p => p.Value).Single(v => ((string)v["Data"]).Contains("XyzAndSystem"));
                entry["Data"] = ((string)entry["Data"]).Replace("<Type>立管-1</Type>", "<Type>低区管-1</Type>").Replace("<Type>立管-2</Type>", "<Type>高区管-2</Type>");
                var els = (JArray)m["elements"];
                els.Add(Element("{'id':901,'class':'PipingSystemType','name':'DXHS消火栓','classification':'FireProtectWet','abbreviation':'DXHS'}"));
                els.Add(Element("{'id':902,'class':'PipingSystemType','name':'GXHS消火栓','classification':'FireProtectWet','abbreviation':'GXHS'}"));
            });
            var r = AddIn.Host.Run(model, "WaterFireHydrantCmd");

            Assert.Empty(r.Dialogs);
            int SystemOf(Pipe p) => p.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).AsElementId().IntegerValue;
            var risers = Risers(r.Document);
            Assert.Equal(901, SystemOf(risers.Single(p => p.LookupParameter("消火栓id").AsInteger() == 1)));
            Assert.Equal(902, SystemOf(risers.Single(p => p.LookupParameter("消火栓id").AsInteger() == 2)));
            Assert.All(risers.Where(p => p.LookupParameter("消火栓id").AsInteger() == 0), p => Assert.Equal(902, SystemOf(p)));
        }

        [Fact]
        public void WithoutAGalvanisedSteelPipeTypeNothingIsBuilt()
        {
            var model = AddIn.ModelWith(WaterFire, m => AddIn.Element(m, 101)["name"] = "PP-R");
            var r = AddIn.Host.Run(model, "WaterFireHydrantCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Contains(r.Dialogs, d => d.Contains("没有热浸镀锌钢管管材,请添加"));
            Assert.Empty(r.Added);
        }
    }
}
