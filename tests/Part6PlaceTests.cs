using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    /// <summary>
    /// Part 6b: FireHydranPlaceCmd places the hydrant cabinets and risers of the ground-floor shops
    /// of p6-place.json (a 12 m x 10 m 商业 room, 120 m², one street door, one fire compartment).
    /// WaterFireHydrantCmd rebuilds hydrants and pipes from the layout SaveFireHydrantInfo
    /// stored in p6-waterfire.json (1F lobby, 2F~3F typical floors, RF with the test hydrant; two
    /// hydrant risers 立管-1/立管-2 and the test hydrant's pipe point).
    /// </summary>
    public class Part6PlaceTests
    {
        private const string Place = "p6-place.json", WaterFire = "p6-waterfire.json";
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
    }
}
