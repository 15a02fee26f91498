using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using Example;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class SewageTreatmentTests
    {
        private const double F = 304.8;

        private static double[] Mm(JToken p) => p.Select(v => Math.Round((double)v * F)).ToArray();

        private static JArray Line(JObject e) => (JArray)e["curve"]["line"];

        private static JObject PipeFrom(RunResult r, double x, double y, double z) =>
            r.Added.Single(e => (string)e["class"] == "Pipe" && Mm(Line(e)[0]).SequenceEqual(new[] { x, y, z }));

        private static JObject Model(JObject m, string cls, string name) =>
            ((JArray)m["elements"]).Cast<JObject>().First(e => (string)e["class"] == cls && (string)e["name"] == name);

        /// <summary>The model without house-typed wet rooms on F1 (its two balconies become studies).</summary>
        private static void NoWetRooms(JObject m)
        {
            Model(m, "Room", "阳台")["name"] = "书房";
            Model(m, "Room", "生活阳台")["name"] = "书房";
        }

        [Fact]
        public void SewageRisersOfTheBalconiesAreLedOutUnderTheFloorAndTheBalconiesDrainIntoThem()
        {
            var r = AddIn.Host.Run(AddIn.Model("sewage-treatment.json"), "WaterSewageTreatmentCmdTest");

            Assert.Equal(Result.Succeeded, r.Result);
            // Only the timing dialog: no error was collected.
            Assert.Single(r.Dialogs);
            Assert.Contains("共用时长", r.Dialogs[0]);
            // The first riser's foot projects inside its nearest outside wall (the 4 m one, y = 0): a
            // DN100 pipe at -900 runs from the riser square through it, 900 mm beyond, joined by an
            // elbow, and the riser is brought down to it.
            var outlet = PipeFrom(r, 3000, 1500, -900);
            Assert.Equal(new[] { 3000.0, -900, -900 }, Mm(Line(outlet)[1]));
            Assert.Equal(100, Math.Round((double)outlet["diameter"] * F));
            Assert.Equal(new[] { 3000.0, 1500, -900 }, Mm(Line(r.Changed.Single(e => (int)e["id"] == 139))[0]));
            // The balcony's own UL pipe starts 300 mm along the wall, inside the balcony, and leaves
            // parallel to it; its riser comes down from 400 mm under the floor.
            Assert.Equal(new[] { 3300.0, -900, -900 }, Mm(Line(PipeFrom(r, 3300, 1500, -900))[1]));
            Assert.Equal(new[] { 3300.0, 1500, -900 }, Mm(Line(PipeFrom(r, 3300, 1500, -400))[1]));
            // The follow-up puts a floor drain in each balcony with its S-trap, tied to that balcony's riser.
            var drains = r.Added.Where(e => (string)e["class"] == "FamilyInstance" && (string)e["name"] == "地漏");
            Assert.Equal(new[] { new[] { 3650.0, 1500, 0 }, new[] { 5150.0, 1500, 0 } }, drains.Select(e => Mm(e["point"])));
            Assert.Contains(r.Added, e => (string)e["class"] == "Family" && (string)e["name"] == "180°S型存水弯");
            Assert.Equal(new[] { 3300.0, 1500, -400 }, Mm(Line(PipeFrom(r, 3750, 1500, -400))[1]));

            // The second riser's nearest outside wall is the 8 m one (y = 0, 1500 mm off; the 4 m wall's
            // nearest point, its end, is 1581 mm off): its foot falls within it, so it is led out square
            // through it as the first, and its balcony's own UL pipe and drain follow the same way.
            Assert.Equal(new[] { 4500.0, 1500, -900 }, Mm(Line(r.Changed.Single(e => (int)e["id"] == 140))[0]));
            Assert.Equal(new[] { 4500.0, -900, -900 }, Mm(Line(PipeFrom(r, 4500, 1500, -900))[1]));
            Assert.Equal(new[] { 4800.0, -900, -900 }, Mm(Line(PipeFrom(r, 4800, 1500, -900))[1]));
            Assert.Equal(new[] { 4800.0, 1500, -900 }, Mm(Line(PipeFrom(r, 4800, 1500, -400))[1]));
            Assert.Equal(new[] { 4800.0, 1500, -400 }, Mm(Line(PipeFrom(r, 5250, 1500, -400))[1]));
            Assert.DoesNotContain(r.Added, e => (string)e["name"] == "普通清扫口" && (string)e["class"] == "FamilyInstance");
        }

        [Fact]
        public void ASecondRunInTheSessionStillLeadsTheRiserThroughTheNearestWall()
        {
            // The walls already used are kept in a static list; a new run must not inherit them.
            AddIn.Host.Run(AddIn.Model("sewage-treatment.json"), "WaterSewageTreatmentCmdTest");
            var r = AddIn.Host.Run(AddIn.Model("sewage-treatment.json"), "WaterSewageTreatmentCmdTest");

            Assert.Single(r.Dialogs);
            Assert.Equal(new[] { 3000.0, -900, -900 }, Mm(Line(PipeFrom(r, 3000, 1500, -900))[1]));
        }

        [Fact]
        public void WithoutHouseTypedWetRoomsOnF1TheRisersAreLedThroughTheOutsideWallsOfTheBasementCorridor()
        {
            var r = AddIn.Host.Run(AddIn.ModelWith("sewage-treatment.json", NoWetRooms), "WaterSewageTreatmentCmdTest");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Single(r.Dialogs);
            // Each riser's foot (at -500) in the B1 corridor is led square to the nearest outside wall
            // that bounds no other room (y = 0), 300 mm beyond it, DN100, joined by an elbow.
            var pipes = r.Added.Where(e => (string)e["class"] == "Pipe").OrderBy(e => (double)Line(e)[0][0]).ToList();
            Assert.Equal(new[] { new[] { 3000.0, 1500, -500 }, new[] { 3000.0, -300, -500 } }, Line(pipes[0]).Select(Mm));
            Assert.Equal(new[] { new[] { 4500.0, 1500, -500 }, new[] { 4500.0, -300, -500 } }, Line(pipes[1]).Select(Mm));
            Assert.All(pipes, p => Assert.Equal(100, Math.Round((double)p["diameter"] * F)));
            Assert.Equal(2, r.Added.Count(e => (string)e["category"] == "OST_PipeFitting"));
            Assert.Equal(new[] { 139, 140 }, r.Changed.Select(e => (int)e["id"]).OrderBy(i => i));
        }

        [Fact]
        public void TwoRisersInOneBalconyAreBothLedOutAndTheBalconyDrainsOnce()
        {
            // The second riser stands in the first balcony, 1500 mm from the first.
            var model = AddIn.ModelWith("sewage-treatment.json", m =>
            {
                foreach (var p in AddIn.Element(m, 140)["curve"]["line"]) p[0] = 1500 / F;
            });
            var r = AddIn.Host.Run(model, "WaterSewageTreatmentCmdTest");

            Assert.Single(r.Dialogs);
            Assert.Equal(new[] { 3000.0, -900, -900 }, Mm(Line(PipeFrom(r, 3000, 1500, -900))[1]));
            Assert.Equal(new[] { 1500.0, -900, -900 }, Mm(Line(PipeFrom(r, 1500, 1500, -900))[1]));
            var drains = r.Added.Where(e => (string)e["class"] == "FamilyInstance" && (string)e["name"] == "地漏");
            Assert.Equal(new[] { 3650.0, 1500, 0 }, Mm(drains.Single()["point"]));
        }

        [Fact]
        public void ABalconyWithoutADoorStillGetsItsFloorDrain()
        {
            // The first balcony has no door.
            var r = AddIn.Host.Run(AddIn.ModelWith("sewage-treatment.json", m => AddIn.Element(m, 137).Remove()), "WaterSewageTreatmentCmdTest");

            Assert.Single(r.Dialogs);
            var drains = r.Added.Where(e => (string)e["class"] == "FamilyInstance" && (string)e["name"] == "地漏");
            Assert.Equal(new[] { new[] { 3650.0, 1500, 0 }, new[] { 5150.0, 1500, 0 } }, drains.Select(e => Mm(e["point"])));
        }

        [Fact]
        public void WithoutTheCleanoutFamilyFileTheRisersAreStillLedOutAndTheLoadErrorIsShown()
        {
            var file = System.IO.Path.Combine(AddIn.Folder, "FamilyLib", "2018", "WaterSewageTreatmenFamily", "普通清扫口.rfa");
            System.IO.File.Move(file, file + ".away");
            try
            {
                var r = AddIn.Host.Run(AddIn.Model("sewage-treatment.json"), "WaterSewageTreatmentCmdTest");

                Assert.Equal(Result.Succeeded, r.Result);
                Assert.Contains(r.Dialogs, d => d.Contains("族文件不存在"));
                Assert.Equal(new[] { 3000.0, -900, -900 }, Mm(Line(PipeFrom(r, 3000, 1500, -900))[1]));
            }
            finally
            {
                System.IO.File.Move(file + ".away", file);
            }
        }

        [Theory]
        [InlineData("该模型没有找到通气帽，请检查是否存在污水立管")]
        [InlineData("没有找到该模型中的符合出单体的污水立管，请检查")]
        public void NothingIsLedOutWhenTheModelLacksWhatTheRoutingNeeds(string told)
        {
            var model = AddIn.ModelWith("sewage-treatment.json", m =>
            {
                if (told.Contains("通气帽")) { Model(m, "FamilyInstance", "通气帽").Remove(); return; }
                // No house-typed wet room, and the risers stop 100 mm above the junction height.
                NoWetRooms(m);
                foreach (var id in new[] { 139, 140 }) ((JArray)AddIn.Element(m, id)["curve"]["line"][0])[2] = -600 / F;
            });
            var r = AddIn.Host.Run(model, "WaterSewageTreatmentCmdTest");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Contains(r.Dialogs, d => d.Contains(told));
            Assert.DoesNotContain(r.Added, e => (string)e["class"] == "Pipe" || (string)e["class"] == "FamilyInstance");
        }

        [Fact]
        public void TwoRisersLedOutTogetherFromARoomThatIsNotWetAreEachPassedOverAndTheRunEnds()
        {
            // The balcony 阳台 becomes a study holding both risers, and a pump room under the strip south
            // of it (x 0..4000, y -3000..0) makes wall 118 an inner wall: the risers' nearest outside
            // wall is 119, which their feet miss, so they are led out together, with no start point.
            var model = AddIn.ModelWith("sewage-treatment.json", m =>
            {
                Model(m, "Room", "阳台")["name"] = "书房";
                foreach (var p in AddIn.Element(m, 140)["curve"]["line"]) { p[0] = 3500 / F; p[1] = 2500 / F; }
                JArray P(double x, double y) => new JArray(x / F, y / F, -3000 / F);
                JArray Loop(params double[] c) => new JArray(Enumerable.Range(0, 4).Select(i =>
                    new JObject { ["line"] = new JArray(P(c[2 * i], c[2 * i + 1]), P(c[(2 * i + 2) % 8], c[(2 * i + 3) % 8])) }));
                var walls = Loop(0, 0, 0, -3000, 4000, -3000, 4000, 0);
                for (var i = 0; i < 3; i++)
                {
                    var wall = (JObject)AddIn.Element(m, 118).DeepClone();
                    wall["id"] = 150 + i;
                    wall["curve"] = walls[i];
                    ((JArray)m["elements"]).Add(wall);
                }
                var room = (JObject)AddIn.Element(m, 130).DeepClone();
                room["id"] = 153;
                room["name"] = "水泵房";
                room["point"] = P(2000, -1500);
                room["boundary"] = new JArray { Loop(100, -2900, 3900, -2900, 3900, -100, 100, -100) };
                ((JArray)m["elements"]).Add(room);
            });
            var r = AddIn.Host.Run(model, "WaterSewageTreatmentCmdTest");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Equal(new[] { "a: bug", "a: 有问题", "a: bug", "a: 有问题" }, r.Dialogs.Take(4));
            Assert.Contains("共用时长", r.Dialogs[4]);
            Assert.DoesNotContain(r.Added, e => (string)e["class"] == "Pipe");
        }

        /// <summary>
        /// Runs ArcSewageTreatmentCmd as the host does: its DoWork builds the window (WPF, not loadable
        /// here), so it stops there; then the work DoWork runs before the window, with what it hands
        /// on: the rooms of the F2 plan and the basement plan (B1).
        /// </summary>
        private static (object cmd, Document doc, IList entities, object[] args) RunArc(string model)
        {
            Assert.NotNull(AddIn.Host);  // the host loads the add-in
            var (cmd, uidoc) = AddIn.StartUpToWindow(model, "ArcSewageTreatmentCmd");
            var doc = uidoc.Document;
            var rooms2 = new FilteredElementCollector(doc, new ElementId(117)).WherePasses(new RoomFilter()).Cast<Room>().ToList();
            var args = new object[] { doc, rooms2, doc.GetElement(new ElementId(113)), null, null, null };
            var list = (IList)cmd.GetType().GetMethod("ArcSewageTreatmentMethod").Invoke(cmd, args);
            return (cmd, doc, list, args);
        }

        [Fact]
        public void ArcSewageLeadsTheRiserOutListsTheBasementRoomsOnTheWayAndItsWindowDeletesAll()
        {
            var before = new FilteredElementCollector(new UIApplication(new Autodesk.Revit.ApplicationServices.Application())
                .OpenAndActivateDocument(AddIn.Model("arc-sewage.json")).Document).Select(e => e.Id.IntegerValue).ToList();
            var (cmd, doc, list, args) = RunArc(AddIn.Model("arc-sewage.json"));
            Assert.Equal("", args[3].ToString());
            var all = (List<Element>)args[5];
            // The balcony riser is led out under the floor (isIn): the walls of the basement's other
            // rooms may be crossed, so the nearer west wall (it bounds the pump room) is no exit and
            // the pipe leaves south, 900 mm past the wall, with an elbow; the UL pipe beside it gets
            // no follow-up. The F2 bathroom gets its DN110 riser (above the pump room).
            var pipes = all.OfType<Pipe>().Select(p => (p, l: (Line)((LocationCurve)p.Location).Curve)).ToList();
            Assert.Equal(3, pipes.Count);
            Assert.Contains(pipes, p => p.l.GetEndPoint(0).IsAlmostEqualTo(new XYZ(1000 / F, 1500 / F, -900 / F)) && p.l.GetEndPoint(1).IsAlmostEqualTo(new XYZ(1000 / F, -900 / F, -900 / F)));
            Assert.Contains(pipes, p => p.l.GetEndPoint(0).IsAlmostEqualTo(new XYZ(1300 / F, 1500 / F, -900 / F)) && p.l.GetEndPoint(1).IsAlmostEqualTo(new XYZ(1300 / F, -900 / F, -900 / F)));
            var riser = pipes.Single(p => p.p.LevelId.IntegerValue == 116);
            Assert.True(riser.l.GetEndPoint(0).IsAlmostEqualTo(new XYZ(3700 / F, 6700 / F, 3000 / F)));
            Assert.Equal(110, Math.Round(riser.p.Diameter * F));
            Assert.Single(all.OfType<FamilyInstance>());
            // One entity: the basement rooms the new work stands in or crosses, the corridor and the
            // pump room, not the plant room.
            var entity = list.Cast<object>().Single();
            var ids = (List<ElementId>)entity.GetType().GetProperty("roomIdList").GetValue(entity);
            Assert.Equal(new[] { 124, 125 }, ids.Select(i => i.IntegerValue).OrderBy(i => i));

            // The window's Delete removes everything the run made.
            cmd.GetType().GetMethod("Delete").Invoke(cmd, new object[] { all });
            Assert.Equal(before, new FilteredElementCollector(doc).Select(e => e.Id.IntegerValue).ToList().Where(i => before.Contains(i)).ToList());
            Assert.All(all, e => Assert.Null(doc.GetElement(e.Id)));
        }

        [Fact]
        public void ArcSewageDoesNothingInABuildingWithAMezzanine()
        {
            var model = AddIn.ModelWith("arc-sewage.json", m => AddIn.Element(m, 116)["name"] = "F2夹层");
            var (cmd, doc, list, args) = RunArc(model);

            Assert.Null(list);
            Assert.Empty((List<Element>)args[5]);
            Assert.Empty(new FilteredElementCollector(doc).OfClass(typeof(Pipe)).Cast<Pipe>().Where(p => p.Id.IntegerValue != 140));
        }
    }
}
