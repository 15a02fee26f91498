using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class Part10SewageTreatmentTests
    {
        private const double F = 304.8;

        private static double[] Mm(JToken p) => p.Select(v => System.Math.Round((double)v * F)).ToArray();

        [Fact]
        public void SewageRiserInTheCorridorIsLedStraightThroughTheNearestOutsideWall()
        {
            var r = AddIn.Host.Run(AddIn.Model("p10-sewage.json"), "WaterSewageTreatmentCmdTest");

            Assert.Equal(Result.Succeeded, r.Result);
            // Only the timing dialog: no error was collected.
            Assert.Single(r.Dialogs);
            Assert.Contains("共用时长", r.Dialogs[0]);
            // The cleanout family is loaded for the run.
            Assert.Contains(r.Added, e => (string)e["class"] == "Family" && (string)e["name"] == "普通清扫口");
            // The riser's foot (3000, 1500, -500) in the B1 corridor is led square to the south
            // outside wall (y = 0) and 300 mm beyond it, DN100, joined by an elbow.
            var pipe = r.Added.Single(e => (string)e["class"] == "Pipe");
            var line = (JArray)pipe["curve"]["line"];
            Assert.Equal(new[] { 3000.0, 1500, -500 }, Mm(line[0]));
            Assert.Equal(new[] { 3000.0, -300, -500 }, Mm(line[1]));
            Assert.Equal(100, System.Math.Round((double)pipe["diameter"] * F));
            var elbow = r.Added.Single(e => (string)e["class"] == "FamilyInstance");
            Assert.Equal("OST_PipeFitting", (string)elbow["category"]);
            Assert.Equal(new[] { 119 }, r.Changed.Select(e => (int)e["id"]));
        }
    
        [Fact]
        public void ArcSewageLeadsTheRiserOutListsTheBasementRoomsOnTheWayAndItsWindowDeletesAll()
        {
            // DoWork builds the window (WPF, not loadable here): the test runs the work before it,
            // as DoWork does, then the window's Delete.
            var asm = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == "ObnoRex.ResidentialWaterMonomer");
            var uiapp = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());
            var doc = uiapp.OpenAndActivateDocument(AddIn.Model("p10-arcsewage.json")).Document;
            TaskDialog.Answers.Clear();
            var cmd = (IExternalCommand)Activator.CreateInstance(asm.GetType(AddIn.Host.Commands.First(c => c.EndsWith(".ArcSewageTreatmentCmd")), true));
            string message = "";
            var ex = Assert.ThrowsAny<Exception>(() => cmd.Execute(new ExternalCommandData(uiapp), ref message, new ElementSet()));
            Assert.Contains("PresentationFramework", ex.Message);
            var before = new FilteredElementCollector(doc).Select(e => e.Id.IntegerValue).ToList();

            // DoWork hands on the rooms of the F2 plan and the basement plan (B1).
            var rooms2 = new FilteredElementCollector(doc, new ElementId(115)).WherePasses(new RoomFilter()).Cast<Room>().ToList();
            var args = new object[] { doc, rooms2, doc.GetElement(new ElementId(111)), null, null, null };
            var list = (IList)cmd.GetType().GetMethod("ArcSewageTreatmentMethod").Invoke(cmd, args);
            Assert.Equal("", args[3].ToString());
            var all = (List<Element>)args[5];

            // The basement riser is led out of the corridor through the south wall (pipe and elbow);
            // the F2 bathroom gets its DN110 riser (in the pump room's footprint).
            var pipes = all.OfType<Pipe>().ToList();
            Assert.Equal(2, pipes.Count);
            var outPipe = (Line)((LocationCurve)pipes.Single(p => p.LevelId.IntegerValue == 112).Location).Curve;
            Assert.True(outPipe.GetEndPoint(1).IsAlmostEqualTo(new XYZ(3000 / F, -300 / F, -500 / F)));
            var riser = (Line)((LocationCurve)pipes.Single(p => p.LevelId.IntegerValue == 114).Location).Curve;
            Assert.True(riser.GetEndPoint(0).IsAlmostEqualTo(new XYZ(3700 / F, 6700 / F, 3000 / F)));
            Assert.Equal(110, Math.Round(pipes.Single(p => p.LevelId.IntegerValue == 114).Diameter * F));
            Assert.Single(all.OfType<FamilyInstance>());
            // One entity: the basement rooms the new work stands in or crosses, the corridor and the
            // pump room, not the plant room.
            var entity = list.Cast<object>().Single();
            var ids = (List<ElementId>)entity.GetType().GetProperty("roomIdList").GetValue(entity);
            Assert.Equal(new[] { 122, 123 }, ids.Select(i => i.IntegerValue).OrderBy(i => i));

            // The window's Delete removes everything the run made.
            cmd.GetType().GetMethod("Delete").Invoke(cmd, new object[] { all });
            Assert.Equal(before, new FilteredElementCollector(doc).Select(e => e.Id.IntegerValue).ToList().Where(i => before.Contains(i)).ToList());
            Assert.All(all, e => Assert.Null(doc.GetElement(e.Id)));
        }
}
}
