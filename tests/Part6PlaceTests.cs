using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    /// <summary>
    /// Part 6b: WaterFireHydrantCmd rebuilds hydrants and pipes from the layout SaveFireHydrantInfo
    /// stored in p6-waterfire.json (1F lobby, 2F~3F typical floors, RF with the test hydrant; two
    /// hydrant risers 立管-1/立管-2 and the test hydrant's pipe point).
    /// </summary>
    public class Part6PlaceTests
    {
        private const string WaterFire = "p6-waterfire.json";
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
    }
}
