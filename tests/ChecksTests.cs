/*
 * Tests for the information checks, the pre-treatment partition data and hand placing. Each test
 * runs a command either to its end with AddIn.Host.Run or up to its window with AddIn.Start, and
 * then calls the command's own members by reflection through Call and Get. Infos flattens the
 * command's infos dictionary into (element id, problem) rows so they can be compared directly.
 * Models are JSON files that AddIn.ModelWith edits per test. Dialog answers are queued in
 * TaskDialog.Answers before a call, and the text shown is read back from TaskDialog.Shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    /// <summary>
    /// The information checks, the pre-treatment data and hand placing. The windows cannot
    /// be built here (no WPF under Mono), so after the command runs up to its window, the work the
    /// window raises is called on the command with the values the window would hand on.
    /// </summary>
    public class ChecksTests
    {
        /// <summary>
        /// Model files: the first is used by the leak, room, review and house-type tests, the
        /// second by the placing tests.
        /// </summary>
        private const string Checks = "checks.json";
        private const string Place = "place-components.json";

        /// <summary>
        /// The method is looked up by name only, so an overloaded name would make GetMethod throw.
        /// Anything the invoked method throws comes back wrapped in a TargetInvocationException.
        /// </summary>
        private static object Call(object o, string method, params object[] args) =>
            o.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);

        /// <summary>
        /// A public or non-public instance field is tried first, then a public property. A field
        /// that exists but holds null also falls through to the property lookup, and the result is
        /// null when neither is found.
        /// </summary>
        private static object Get(object o, string member)
        {
            var t = o.GetType();
            return t.GetField(member, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(o)
                ?? t.GetProperty(member)?.GetValue(o);
        }

        /// <summary>The check results: check name to (element id, problem) rows.</summary>
        private static Dictionary<string, List<(int id, string info)>> Infos(object cmd)
        {
            // Keys are added in the order the command's dictionary enumerates them, and the
            // key-order assertion in the room check test relies on that.
            var result = new Dictionary<string, List<(int, string)>>();
            // A row whose ElementId is null gets id -1, which is how the ReVent row without an
            // element is matched.
            foreach (DictionaryEntry e in (IDictionary)Get(cmd, "infos"))
                result[e.Key.ToString()] = ((IEnumerable)e.Value).Cast<object>()
                    .Select(r => (((ElementId)Get(r, "ElementId"))?.IntegerValue ?? -1, (string)Get(r, "Info"))).ToList();
            return result;
        }

        [Fact]
        public void LeakCheckListsWhatTheModelProvides()
        {
            // With the model unchanged, exactly one dialog is expected: the no-missing-information
            // message, which still lists the items it found, such as item 6.
            var r = AddIn.Host.Run(AddIn.Model(Checks), "JSLeakFillingCmd");
            Assert.Single(r.Dialogs);
            Assert.StartsWith("提示: 给排水系统不漏缺信息!", r.Dialogs[0]);
            Assert.Contains("6、设置了屋顶层或者屋面层或者机房层所在标高", r.Dialogs[0]);
        }

        [Fact]
        public void LeakCheckNumbersEachMissingItem()
        {
            // The door's whole parameters object is replaced by one holding only 户型门, and level
            // 103 is renamed 3F. Items 1 to 3 must then be reported in that numbering.
            var model = AddIn.ModelWith(Checks, m =>
            {
                AddIn.Element(m, 121)["parameters"] = new Newtonsoft.Json.Linq.JObject { ["户型门"] = 1 };
                AddIn.Element(m, 103)["name"] = "3F";
            });
            var r = AddIn.Host.Run(model, "JSLeakFillingCmd");
            var text = r.Dialogs.Single();
            Assert.Contains("1、请在户型的门上设置\"所属户型\"项目参数!", text);
            Assert.Contains("2、请在户型的门上设置\"所属户型ID\"项目参数!", text);
            Assert.Contains("3、请设置屋顶层或者屋面层或者机房层所在标高", text);
            // Once anything is missing, the no-missing wording must be absent from the text.
            Assert.DoesNotContain("不漏缺", text);
        }

        [Fact]
        public void CheckInfoRoomCheckFindsRoomAndFloorDrainProblems()
        {
            // Start runs the command up to its window and returns the command object and its
            // UIDocument.
            var (cmd, _) = AddIn.Start(AddIn.Model(Checks), "CheckInfoCmd");
            Call(cmd, "CheckRoomInfo");
            var infos = Infos(cmd);
            // Every check category is present even when its list is empty, and the categories
            // appear in this order.
            Assert.Equal(new[] { "RoomArea", "RoomInfoCheck", "FloorDrainCheck", "FloorDrainCheckDrainageService", "DrainArea", "ReVent" }, infos.Keys);
            Assert.Equal(new[] { 114 }, infos["RoomArea"].Select(x => x.id));
            Assert.Equal((113, "房间缺少户型ID"), infos["RoomInfoCheck"].Single());
            // The balcony of 1F and the bathroom of 2F have no floor drain; the 1F bathroom has one.
            Assert.Equal(new[] { 110, 113 }, infos["FloorDrainCheck"].Select(x => x.id));
            Assert.Equal(new[] { 118 }, infos["FloorDrainCheckDrainageService"].Select(x => x.id));
            Assert.Empty(infos["DrainArea"]);
            Assert.Empty(infos["ReVent"]);
        }

        [Fact]
        public void RoomCheckWithoutShaftOrRoofFlagsDrainRoomsAndVent()
        {
            // With element 112 removed and level 103 renamed 3F, DrainArea flags room 113. ReVent
            // gets a single row with no element.
            var model = AddIn.ModelWith(Checks, m =>
            {
                AddIn.Element(m, 112).Remove();
                AddIn.Element(m, 103)["name"] = "3F";
            });
            var (cmd, _) = AddIn.Start(model, "CheckInfoCmd");
            Call(cmd, "CheckRoomInfo");
            var infos = Infos(cmd);
            Assert.Equal(new[] { 113 }, infos["DrainArea"].Select(x => x.id));
            Assert.Equal(-1, infos["ReVent"].Single().id);
        }

        [Fact]
        public void ArchitectureReviewFindsShaftDoorNamingAndSlabProblems()
        {
            // This command fills its results during Start itself, so no extra call is made before
            // Infos.
            var (cmd, _) = AddIn.Start(AddIn.Model(Checks), "ReviewRAchInfoCmd");
            var infos = Infos(cmd);
            Assert.Equal(new[] { 114 }, infos["CHECKROOMINFO"].Select(x => x.id));
            Assert.Empty(infos["CHECKMUIDINGINFO"]);
            // The review reports the problem text together with the level name it found above.
            Assert.Equal((107, "上一层(2F)没有与之对齐的管井"), infos["CHECKCOLLAPSESHAFT"].Single());
            Assert.Equal(new[] { 103 }, infos["CHECKNAMINGLEGAL"].Select(x => x.id));
            Assert.Equal((121, "户型门缺少所属户型ID"), infos["CHECKDOORINFO"].Single());
            Assert.Empty(infos["CHECKLAYERS"]);
            Assert.Equal(new[] { 113 }, infos["CHECKSETPANTILEHOLD"].Select(x => x.id));
            Assert.Empty(infos["CHECKWALL"]);
            // The results are there, but the window that shows them cannot be built here.
            Assert.EndsWith("信息检测失败！\n", TaskDialog.Shown.Last().Replace("\r", ""));
        }

        [Fact]
        public void HouseTypesWithSeveralIdsOnALevelAreSplitByIdAndRoomsWithoutIdLeftOut()
        {
            var (cmd, uidoc) = AddIn.Start(AddIn.Model(Checks), "CheckInfoCmd");
            // The result maps a unit name to house-type names, and each house type to its room
            // ids.
            var result = (Dictionary<string, Dictionary<string, List<int>>>)Call(cmd, "GetEntranceAndHouseType", uidoc.Document);
            var unit = Assert.Single(result);
            Assert.Equal("1单元", unit.Key);
            Assert.Equal(new[] { "A-1", "A-2" }, unit.Value.Keys);
            Assert.Equal(new[] { 108, 109, 110 }, unit.Value["A-1"]);
            Assert.Equal(new[] { 111 }, unit.Value["A-2"]);
        }

        [Fact]
        public void AHouseTypeWhoseNameIsInsideAnEarlierOnesIsKept()
        {
            // Rooms 108 to 110 are given the house type "A1". The later type "A", whose name is
            // contained in "A1", must still get its own entry, holding only room 111.
            var model = AddIn.ModelWith(Checks, m => { foreach (var id in new[] { 108, 109, 110 }) AddIn.Element(m, id)["parameters"]["户型信息"] = "A1"; });
            var (cmd, uidoc) = AddIn.Start(model, "CheckInfoCmd");
            var result = (Dictionary<string, Dictionary<string, List<int>>>)Call(cmd, "GetEntranceAndHouseType", uidoc.Document);
            var unit = Assert.Single(result).Value;
            Assert.Equal(new[] { "A1", "A" }, unit.Keys);
            Assert.Equal(new[] { 111 }, unit["A"]);
        }

        [Fact]
        public void LevelTreeForPartitionsLeavesOutGroundAndBasementLevelsAndSortsTheRest()
        {
            var model = AddIn.ModelWith(Checks, m =>
            {
                // A B1 level at -3000 mm and an outdoor-ground level at 0 are added. Level 101 is
                // raised to 4500 mm and 102 set to 0, all in feet, as elevations are stored.
                var els = (Newtonsoft.Json.Linq.JArray)m["elements"];
                els.Add(new Newtonsoft.Json.Linq.JObject { ["id"] = 900, ["class"] = "Level", ["name"] = "B1", ["elevation"] = -3000 / 304.8 });
                els.Add(new Newtonsoft.Json.Linq.JObject { ["id"] = 901, ["class"] = "Level", ["name"] = "室外地坪", ["elevation"] = 0 });
                AddIn.Element(m, 101)["elevation"] = 4500 / 304.8;
                AddIn.Element(m, 102)["elevation"] = 0.0;
            });
            var (cmd, uidoc) = AddIn.Start(model, "CheckInfoCmd");
            // The tree has a single 全楼 root. Only the three expected levels are its children, in
            // the asserted order, and only the first is selected.
            var roots = ((IEnumerable)Call(cmd, "GetLevelPropertyNodeItems", uidoc.Document)).Cast<object>().ToList();
            var root = Assert.Single(roots);
            Assert.Equal("全楼", Get(root, "Name"));
            var children = ((IEnumerable)Get(root, "Children")).Cast<object>().ToList();
            Assert.Equal(new[] { "2F", "1F", "屋面" }, children.Select(c => (string)Get(c, "Name")));
            Assert.Equal(new[] { true, false, false }, children.Select(c => (bool)Get(c, "IsSelected")));
        }

        [Fact]
        public void KeepInfoStoresThePartitionsTheWindowHandsOnAndEmptiesTheList()
        {
            var (cmd, uidoc) = AddIn.Start(AddIn.Model(Checks), "CheckInfoCmd");
            var list = (IList)Get(cmd, "selectWaterRoomPartitionInfos");
            // The record type is taken from the list's generic argument, so the test needs no
            // reference to it. The three properties are set as the window would set them.
            var record = Activator.CreateInstance(list.GetType().GetGenericArguments()[0]);
            record.GetType().GetProperty("waterRoomId").SetValue(record, 107);
            record.GetType().GetProperty("supplyMode").SetValue(record, "市政直供");
            record.GetType().GetProperty("systemLevels").SetValue(record, new List<int> { 101, 102 });
            list.Add(record);
            // KeepInfo must store the records, count the run in i and empty the list.
            Call(cmd, "KeepInfo");

            Assert.Equal(1, Get(cmd, "i"));
            Assert.Empty((IList)Get(cmd, "selectWaterRoomPartitionInfos"));
            var info = uidoc.Document.ProjectInformation;
            // Exactly one extensible-storage schema is expected on ProjectInformation. Its Data
            // string holds the records serialized as XML.
            var xml = info.GetEntitySchemaGUIDs().Select(g => info.GetEntity(Autodesk.Revit.DB.ExtensibleStorage.Schema.Lookup(g)).Get<string>("Data")).Single();
            Assert.Contains("<waterRoomId>107</waterRoomId>", xml);
            Assert.Contains("<supplyMode>市政直供</supplyMode>", xml);
            Assert.Contains("<int>102</int>", xml);
        }

        [Fact]
        public void PlaceComponentsLoadsTheStopValveBeforeItsWindow()
        {
            var r = AddIn.Host.Run(AddIn.Model(Place), "PlaceComPonentsCmd");
            Assert.Equal(Result.Succeeded, r.Result);
            // Before its window, the command loads the stop valve and its DN25 type, and nothing
            // else is added.
            Assert.Equal(new[] { "截止阀", "DN25" }, r.Added.Select(e => (string)e["name"]));
            Assert.Equal("OST_PipeAccessory", (string)r.Added[1]["category"]);
        }

        [Fact]
        public void PlacingDeletesTheClashingFixtureOnRequestAndRaisesTheOthersByTheOffset()
        {
            // The two points are given in mm and converted to feet. They lie 2000 mm apart along Y
            // at x 2500 mm.
            var (cmd, uidoc) = AddIn.Start(AddIn.Model(Place), "PlaceComPonentsCmd", new XYZ(2500 / 304.8, 0, 0), new XYZ(2500 / 304.8, 2000 / 304.8, 0));
            var doc = uidoc.Document;
            // What the window hands on: the fixture type chosen in its tree and the offset typed (mm).
            var method = Activator.CreateInstance(cmd.GetType().Assembly.GetType("ObnoRex.ResidentialWaterMonomer.HandMembers.common.PlaceComponentsMethod"));
            method.GetType().GetField("uidoc").SetValue(method, uidoc);
            method.GetType().GetField("doc").SetValue(method, doc);
            method.GetType().GetField("app").SetValue(method, doc.Application);
            // Element 104 is the fixture type picked in the tree.
            method.GetType().GetProperty("Symbol").SetValue(method, doc.GetElement(new ElementId(104)));
            // The form field gets an ExpandoObject whose offset member carries Text "300", the
            // offset in mm.
            IDictionary<string, object> form = new ExpandoObject(), offset = new ExpandoObject();
            offset["Text"] = "300";
            form["offset"] = offset;
            method.GetType().GetField("form").SetValue(method, form);
            // The delete answer is queued before the call, so the clash prompt removes the
            // clashing fixture. The current dialog count is kept so that only new dialogs are
            // compared.
            TaskDialog.Answers.Enqueue(TaskDialogResult.CommandLink1);
            var shown = TaskDialog.Shown.Count;

            // FreePlacement is invoked with two null arguments.
            var args = new object[] { null, null };
            var ex = Assert.Throws<TargetInvocationException>(() => method.GetType().GetMethod("FreePlacement").Invoke(method, args));
            // Last, the window is to be shown again, which cannot be done without WPF.
            Assert.Contains("PresentationCore", ex.InnerException.Message);

            // Exactly one new dialog, the clash prompt with its two choices, is expected.
            Assert.Equal(new[] { "星河提示: 卫生器具相交\n[CommandLink1] 删除\n[CommandLink2] 取消" }, TaskDialog.Shown.Skip(shown));
            var placed = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().ToList();
            // Only the newly placed fixture remains. It stands at y 2000 mm with an elevation of
            // 300 mm, the typed offset.
            var kept = Assert.Single(placed);
            Assert.Equal(2000 / 304.8, ((LocationPoint)kept.Location).Point.Y, 6);
            Assert.Equal(300 / 304.8, kept.get_Parameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM).AsDouble(), 6);
        }
    }
}
