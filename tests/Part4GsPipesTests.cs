using System;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo.pojo;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class Part4GsPipesTests
    {
        /// <summary>Runs GsPipesCmd (its DoWork sets the command's document), then the unit's cold-water routing GsPipes.</summary>
        private static (Document doc, string[] dialogs) RunGsPipes(string model)
        {
            var r = AddIn.Host.Run(AddIn.Model(model), "GsPipesCmd", new[] { "122", "118", "119" });
            Assert.Equal(Result.Succeeded, r.Result);
            var doc = r.Document;
            var unit = new UnitType
            {
                door = (FamilyInstance)doc.GetElement(new ElementId(122)),
                level = (Level)doc.GetElement(new ElementId(103)),
                rooms = new[] { 118, 119 }.Select(i => (Room)doc.GetElement(new ElementId(i))).ToList(),
            };
            var shown = TaskDialog.Shown.Count;
            var type = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == "ObnoRex.ResidentialWaterMonomer")
                .GetType("ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd.GsPipesCmd", true);
            type.GetMethod("GsPipes", BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { doc, unit });
            return (doc, TaskDialog.Shown.Skip(shown).ToArray());
        }

        [Fact]
        public void GsPipesRunsTheBathroomColdPipeFromItsDoorToTheShowerAndReportsTheFailedPublicRoute()
        {
            var (doc, dialogs) = RunGsPipes("p4-gspipes.json");
            var pipes = new FilteredElementCollector(doc).OfClass(typeof(Pipe)).Cast<Pipe>().Where(p => p.Id.IntegerValue != 127).ToList();
            // The bathroom's run: from 300 mm inside the living room, through its door (x=1200), to the shower's height on the far side,
            // 20 mm, at the entry pipe's offset, type and system.
            var lines = pipes.Select(p => ((LocationCurve)p.Location).Curve).Select(c => new[] { c.GetEndPoint(0), c.GetEndPoint(1) }
                .SelectMany(q => new[] { q.X, q.Y, q.Z }).Select(v => (int)Math.Round(v * 304.8)).ToArray()).ToArray();
            Assert.Equal(new[] { new[] { 1200, 3700, 300, 1200, 5600, 300 } }, lines);
            var pipe = pipes.Single();
            Assert.Equal(20, (int)Math.Round(pipe.Diameter * 304.8));
            Assert.Equal("家用冷水", pipe.LookupParameter("系统类型").AsValueString());
            // The public route from the entry pipe (which ends 300 mm inside the unit) to that run folds onto the entry pipe's line:
            // the user is told the public cold route failed.
            Assert.Equal(new[] { "提示: 公区冷水处理线失败" }, dialogs.Select(d => d.Trim()).ToArray());
        }
    }
}
