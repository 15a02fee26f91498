using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    /// <summary>
    /// AutoPlaceFireHydrantCmd lays the hydrants out on hydrant-autoplace.json (a 24 m building:
    /// 1F~3F typical, 屋面; per floor a stair, a shared front room 合用前室, a corridor and a flat).
    /// Its review window cannot be built under Mono, so the test runs the window's confirm: the
    /// external event with SaveFireHydrantInfo.IsOk, on the command's zones, as Button_Click does.
    /// </summary>
    public class HydrantAutoPlaceTests
    {
        private const string Model = "hydrant-autoplace.json";

        private static FamilyInstance[] Hydrants(Document doc) =>
            new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_FireAlarmDevices).OfClass(typeof(FamilyInstance))
                .Cast<FamilyInstance>().OrderBy(h => ((LocationPoint)h.Location).Point.Z).ToArray();

        [Fact]
        public void AutoPlaceLaysOneHydrantPerFloorAndTheWindowsConfirmStoresTheLayout()
        {
            var shown = TaskDialog.Shown.Count;
            var (cmd, uidoc) = AddIn.Start(Model, "AutoPlaceFireHydrantCmd");
            var doc = uidoc.Document;
            // No unit was left without a place (that would be a dialog, and stop the copying).
            Assert.Equal(shown, TaskDialog.Shown.Count);

            // The typical floor's cabinet goes against the front room's outer wall (face at y 100 mm),
            // at its middle (x 4500 mm), and is copied to every floor; the roof, a floor of its own, gets a
            // cabinet that doubles as the test hydrant, in the same place (its outline is the family's
            // 大风_单双栓专用线 lines, checked against the roof's rooms and doors).
            var hydrants = Hydrants(doc);
            Assert.Equal(new[] { "1F", "2F", "3F", "屋面" }, hydrants.Select(h => doc.GetElement(h.LevelId).Name));
            Assert.Equal(new[] { "单栓带灭火器箱组合式消防柜", "单栓带灭火器箱组合式消防柜", "单栓带灭火器箱组合式消防柜", "消火栓兼做试验消火栓" },
                hydrants.Select(h => h.Symbol.FamilyName));
            foreach (var h in hydrants)
            {
                var p = ((LocationPoint)h.Location).Point;
                Assert.Equal(4500, Math.Round(p.X * 304.8));
                Assert.Equal(450, Math.Round(p.Y * 304.8));
            }
            // Each floor is marked with its riser and ring-main points.
            var marks = new FilteredElementCollector(doc).OfClass(typeof(ModelArc)).Cast<ModelArc>().Select(a => a.LineStyle.Name).ToList();
            var id = hydrants[0].LookupParameter("id").AsInteger();
            Assert.Equal(3, marks.Count(n => n == "立管-" + id));
            Assert.Equal(3, marks.Count(n => n == "环管-" + id));
            Assert.Equal(1, marks.Count(n => n == "试验消火栓管道"));

            // The window's confirm: its handler runs SaveFireHydrantInfo.IsOk on the zones the command made.
            var partition = (Dictionary<string, List<Level>>)cmd.GetType().GetField("levelPartition").GetValue(cmd);
            // The floors whose hydrants and pipe points repeat make one zone, which the window lists; the roof is one of its own.
            Assert.Equal(new[] { "1F---3F", "屋面---屋面" }, partition.Keys);
            var save = Activator.CreateInstance(AddIn.Type("ObnoRex.ResidentialWaterMonomer.FireHydrant.utils.SaveFireHydrantInfo"), doc, partition);
            save.GetType().GetField("typeCmd").SetValue(save, 1);
            ExternalEventHandlerBase handler = new ExternalEventUtil(doc);
            handler.RegisterEvent();
            AddIn.Press(uidoc.Application, handler, save, "IsOk");

            Assert.Contains("1: \n数据保存成功", TaskDialog.Shown.Skip(shown));
            var stored = new List<AutoPlaceFireHydrantEntity>();
            StoreDateInfoRepair.RevitDateGet(doc, stored);
            Assert.Equal(new[] { "1F", "2F", "3F", "屋面" }, stored.Select(s => doc.GetElement(s.LevelId).Name).OrderBy(n => n));
            Assert.All(stored, s => Assert.Single(s.XyzsAndType));
            // The drawn layout goes once its data is kept.
            Assert.Empty(Hydrants(doc));
        }
    
        [Fact]
        public void ACabinetWhoseSideOutletsAreBothBlockedByDoorsIsTriedAgainFromTheOtherEndOfTheStairWall()
        {
            // After a run, the stair's half-space placement on 2F along its south wall (face at y 100 mm, x 100 to 2900 mm):
            // the first try puts the cabinet 630 mm in from the west end (x 730 mm). A door outline 200 mm beside each side
            // outlet (x 180 mm and 1280 mm) leaves no side for the supply pipe, so the cabinet goes 630 mm in from the east end.
            var (cmd, uidoc) = AddIn.Start(Model, "AutoPlaceFireHydrantCmd");
            var doc = uidoc.Document;
            var type = cmd.GetType();
            var room = (Autodesk.Revit.DB.Architecture.Room)doc.GetElement(new ElementId(141));
            var level = (Level)doc.GetElement(room.LevelId);
            type.GetField("Z").SetValue(null, level.Elevation);
            var doors = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Doors).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().ToList();
            var entity = new object[] { room, level, doors, null, null, null };
            type.GetMethod("GetPlaceEntity").Invoke(null, entity);
            var cabinet = new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>().First(s => s.FamilyName.Contains("消防柜"));
            Func<double, double, List<Line>> door = (x0, x1) =>
            {
                XYZ a = new XYZ(x0, 0.33, level.Elevation), b = new XYZ(x1, 0.33, level.Elevation), c = new XYZ(x1, 2, level.Elevation), d = new XYZ(x0, 2, level.Elevation);
                return new List<Line> { Line.CreateBound(a, b), Line.CreateBound(b, c), Line.CreateBound(c, d), Line.CreateBound(d, a) };
            };
            var doorLines = door(0.4, 180 / 304.8).Concat(door(1280 / 304.8, 5)).ToList();
            var args = new object[] { ((System.Collections.IList)entity[5])[0], null, true, 1, null, doorLines, cabinet, entity[3], null, entity[5], room,
                doors, new List<ElementId>(), new List<ElementId>(), new List<ElementId>() };

            type.GetMethod("HalfSpaceOpen").Invoke(null, args);

            dynamic placed = args[8];
            Assert.Equal(2270, Math.Round(((LocationPoint)((FamilyInstance)placed.familyInstance).Location).Point.X * 304.8));
            Assert.NotNull((XYZ)placed.PipeXyz);
        }

        [Fact]
        public void AtMost21MetresHighTheUserMayLeaveTheHydrantsOut()
        {
            // The roof at 18 m: each unit asks whether to lay hydrants out at all.
            var low = AddIn.ModelWith(Model, m => m["elements"].First(e => (string)e["name"] == "屋面")["elevation"] = 18000 / 304.8);
            const string ask = "云帆提示: 本项目建筑高度≤21m，可不设置室内消火栓，是否继续布置消火栓？";

            var no = AddIn.Host.Run(low, "AutoPlaceFireHydrantCmd", null, new[] { TaskDialogResult.CommandLink2 });
            Assert.Contains(no.Dialogs, d => d.StartsWith(ask));
            Assert.DoesNotContain(no.Added, e => (string)e["category"] == "OST_FireAlarmDevices" && (string)e["class"] == "FamilyInstance");

            var yes = AddIn.Host.Run(low, "AutoPlaceFireHydrantCmd", null, new[] { TaskDialogResult.CommandLink1 });
            Assert.Contains(yes.Dialogs, d => d.StartsWith(ask));
            Assert.Contains(yes.Added, e => (string)e["category"] == "OST_FireAlarmDevices" && (string)e["class"] == "FamilyInstance");
        }

        [Fact]
        public void Above54MetresEachUnitGetsTwoHydrantsOnLowAndHighZonePipes()
        {
            var high = AddIn.ModelWith(Model, m => m["elements"].First(e => (string)e["name"] == "屋面")["elevation"] = 60000 / 304.8);
            var r = AddIn.Host.Run(high, "AutoPlaceFireHydrantCmd");

            // 1F: the cabinet in the shared front room and a hydrant box in the corridor.
            var firstFloor = r.Added.Where(e => (string)e["class"] == "FamilyInstance" && (int)e["level"] == 101).ToList();
            Assert.Equal(new[] { "700x1800x240", "650x800x240" }, firstFloor.Select(e => (string)e["name"]));
            var marks = r.Added.Where(e => (string)e["class"] == "ModelArc").Select(e => ((string)e["name"]).Split('-')[0]).Distinct();
            Assert.Equal(new[] { "低区管", "高区管" }, marks);
        }

        [Fact]
        public void TheRoomArrangementProgramRunsTheAutoPlaceLayout()
        {
            var r = AddIn.Host.Run(AddIn.Model(Model), "FireHydrantRoomArrangementProgram2018.Command");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Equal(4, r.Added.Count(e => (string)e["category"] == "OST_FireAlarmDevices" && (string)e["class"] == "FamilyInstance"));
        }
    }
}
