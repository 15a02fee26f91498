/*
 * Runs the hydrant-saving commands through the test host on hydrant-layouts.json and checks the
 * XML layout each run leaves in the storage of element 49504. Stored parses that XML into one
 * entry per level id, and Hydrants and Markers flatten a level's hydrant and marker lists into
 * comparable strings. The last test copies the storage from a first run into the model before a
 * second run, so the second run starts from the stored levels.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.UI;
using Example;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class HydrantLayoutSavingTests
    {
        private const string Model = "hydrant-layouts.json";
        // Element ids of hydrant-layouts.json.
        private const int B1 = 101, F1 = 103, F2 = 105, F3 = 107, F4 = 109, RF = 111;

        /// <summary>The hydrant layouts the run stored on the project information, by level id.</summary>
        private static Dictionary<int, XElement> Stored(RunResult r)
        {
            // Single throws unless the run changed exactly one element with this id.
            var info = r.Changed.Single(e => (int)e["id"] == 49504);
            // The element must hold exactly one storage entry, and its Data value is the XML text.
            var xml = (string)((JObject)info["storage"]).Properties().Single().Value["Data"];
            // ToDictionary throws if two entries name the same level, so each level may be stored
            // only once.
            return XDocument.Parse(xml).Root.Elements("AutoPlaceFireHydrantEntity").ToDictionary(e => (int)e.Element("Level"));
        }

        /// <summary>
        /// Each hydrant becomes "Type#InstancId", for example "familySymbol#1".
        /// </summary>
        private static string[] Hydrants(XElement level) =>
            level.Element("XyzsAndType").Elements().Select(h => (string)h.Element("Type") + "#" + (string)h.Element("InstancId")).ToArray();

        private static string[] Markers(XElement level) =>
            level.Element("XyzAndSystem").Elements().Select(h => (string)h.Element("Type")).ToArray();

        [Fact]
        public void SaveHydrantDataStoresTheBasementLayoutAndRemovesItsDrawing()
        {
            var r = AddIn.Host.Run(AddIn.Model(Model), "SetFireHyDrantCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Contains("1: \n数据保存成功", r.Dialogs);
            var stored = Stored(r);
            Assert.Equal(new[] { B1 }, stored.Keys);
            // Two basement hydrants, listed in stored order.
            Assert.Equal(new[] { "familySymbol#1", "familySymbol#2" }, Hydrants(stored[B1]));
            Assert.Equal(new[] { "立管-1", "立管-2" }, Markers(stored[B1]));
            // The two basement hydrants and their two riser circles.
            Assert.Equal(4, r.Deleted.Count);
        }

        [Fact]
        public void ExistingHydrantRoomsStoreEveryFloorGroupThroughTheExternalEvent()
        {
            var r = AddIn.Host.Run(AddIn.Model(Model), "FireHydrantRoomExistProgram2018.Command");

            Assert.Equal(Result.Succeeded, r.Result);
            var stored = Stored(r);
            Assert.Equal(new[] { B1, F1, F2, F3, F4, RF }, stored.Keys.OrderBy(k => k));
            Assert.Equal(new[] { "familySymbolTest#4" }, Hydrants(stored[RF]));
            Assert.Equal(new[] { "环管-3" }, Markers(stored[F1]));
            // 3F and 4F repeat 2F: its hydrants, and its riser points at their own heights.
            Assert.Equal(Hydrants(stored[F2]), Hydrants(stored[F4]));
            // The last child of Point is taken as z. Distinct leaves one value if every marker on
            // 3F sits at the same height.
            var z = stored[F3].Element("XyzAndSystem").Elements().Select(h => (double)h.Element("Point").Elements().Last()).Distinct();
            // Rounding to 6 places and the tolerant comparer keep floating-point error in the feet
            // value 7500 / 304.8 from failing the check.
            Assert.Equal(new[] { 7500 / 304.8 }, z.Select(v => System.Math.Round(v, 6)), new DoubleTolerance());
            // Every drawn hydrant and circle goes once its data is kept.
            Assert.Equal(20, r.Deleted.Count);
        }

        [Fact]
        public void ARepeatedFloorWithoutAWaterPlanStillGetsTheGroupsLayout()
        {
            // 3F has only its architectural plan: it is stored as a copy of 2F, as 4F is.
            var model = AddIn.ModelWith(Model, m => AddIn.Element(m, 108)["name"] = "3F-建筑平面");
            var r = AddIn.Host.Run(model, "FireHydrantRoomExistProgram2018.Command");

            Assert.Equal(Result.Succeeded, r.Result);
            var stored = Stored(r);
            Assert.Equal(new[] { B1, F1, F2, F3, F4, RF }, stored.Keys.OrderBy(k => k));
            Assert.Equal(Hydrants(stored[F2]), Hydrants(stored[F3]));
            Assert.NotEmpty(r.Deleted);
        }

        [Fact]
        public void SavingAgainKeepsANewBasementBesideTheStoredLevels()
        {
            // The layout of every level is stored; then a second basement B2 is drawn.
            var first = AddIn.Host.Run(AddIn.Model(Model), "FireHydrantRoomExistProgram2018.Command");
            var storage = first.Changed.Single(e => (int)e["id"] == 49504)["storage"];
            var model = AddIn.ModelWith(Model, m =>
            {
                // Puts the first run's stored layout into the model, so this run sees every level
                // as already saved.
                AddIn.Element(m, 49504)["storage"] = storage.DeepClone();
                var els = (JArray)m["elements"];
                // The elevation is in feet: -6000 / 304.8 sets B2 6 m below zero.
                els.Add(JObject.Parse("{'id':900,'class':'Level','name':'B2','elevation':" + (-6000 / 304.8) + "}"));
                els.Add(JObject.Parse("{'id':901,'class':'ViewPlan','name':'B2-给排水建模平面','level':900,'viewType':'FloorPlan'}"));
                // Its id parameter 7 is what later appears as "familySymbol#7".
                els.Add(JObject.Parse("{'id':902,'class':'FamilyInstance','type':114,'category':'OST_FireAlarmDevices','level':900,'point':[5,5," + (-4900 / 304.8) + "],'parameters':{'id':{'storage':'Integer','value':7}}}"));
            });
            var r = AddIn.Host.Run(model, "SetFireHyDrantCmd");

            var stored = Stored(r);
            // Sorting maps 900 to int.MaxValue, so the new level comes after the others, which
            // stay in ascending order.
            Assert.Equal(new[] { B1, F1, F2, F3, F4, RF, 900 }, stored.Keys.OrderBy(k => k == 900 ? int.MaxValue : k));
            Assert.Equal(new[] { "familySymbol#7" }, Hydrants(stored[900]));
            Assert.Contains(902, r.Deleted);
        }

        private class DoubleTolerance : IEqualityComparer<double>
        {
            public bool Equals(double a, double b) => System.Math.Abs(a - b) < 1e-6;
            /// <summary>
            /// Every value gets the same hash, so lookups fall through to Equals. Tolerant equality
            /// cannot give close values matching hashes any other way.
            /// </summary>
            public int GetHashCode(double v) => 0;
        }
    }
}
