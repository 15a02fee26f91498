using System;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    /// <summary>WaterHeaterCmd's window buttons, each raised through the command's external event as the window does.</summary>
    public partial class WindowJobsTests
    {
        /// <summary>
        /// Does what DoWork does before the window (it keeps the plan it starts in, takes the sleeve symbol, already
        /// in this model, and registers its event); returns a press of a window button, which runs once Revit is idle.
        /// </summary>
        private static (UIDocument uidoc, Action<string> press) Heater()
        {
            var (cmd, uidoc) = AddIn.StartUpToWindow("water-heater.json", "WaterHeaterCmd");
            var doc = uidoc.Document;
            Set(cmd, "view", doc.GetElement(new ElementId(103)));
            Set(cmd, "instanceSymbol", doc.GetElement(new ElementId(122)));
            var field = cmd.GetType().GetField("eventLayoutFurniture", BindingFlags.NonPublic | BindingFlags.Instance);
            var handler = Activator.CreateInstance(field.FieldType);
            Call(handler, "RegisterEvent");
            field.SetValue(cmd, handler);
            var trigger = field.FieldType.GetMethods().Single(m => m.Name == "TriggerExecute" && m.GetParameters().Length == 1);
            return (uidoc, button =>
            {
                trigger.Invoke(handler, new object[] { Delegate.CreateDelegate(trigger.GetParameters()[0].ParameterType, cmd, button) });
                ExternalEvent.RunPending(uidoc.Application);
            });
        }

        private static string Line(Curve c) => string.Join(">", new[] { c.GetEndPoint(0), c.GetEndPoint(1) }.Select(p => string.Join(",", new[] { p.X, p.Y, p.Z }.Select(v => Math.Round(v * 304.8, 1)))));

        [Fact]
        public void WaterHeaterConnectionDropsFromTheTankThroughThePlacedSleeveToTheCollectorsUnderside()
        {
            var (uidoc, press) = Heater();
            var doc = uidoc.Document;
            var shown = TaskDialog.Shown.Count;
            // The connection button, then two sleeves placed in the wall's section, at 1500 and 2000 mm.
            uidoc.Selection.Picks.Enqueue(new XYZ(0, 0, 1500) / 304.8);
            uidoc.Selection.Picks.Enqueue(new XYZ(0, 0, 2000) / 304.8);
            press("ConnInstance");

            Assert.Equal(new[] { "提示: 请在合适位置放置套管" }, TaskDialog.Shown.Skip(shown));
            Assert.Equal(2, All<AnnotationSymbol>(doc).Count(a => a.Symbol.Id.IntegerValue == 122));
            // Only the first placement is connected (the handler is then taken off): from 30 and 100 mm along the
            // tank's diameter (its centre at y 1200, radius 250) down to the sleeve's bore at 3/4 and 1/4 (bore 90 mm
            // from 1455), then across to the collector's underside (rising at 45 degrees, z = y + 3000).
            Assert.Equal(new[] { "0,980,2400>0,980,1522.5", "0,1050,2400>0,1050,1477.5", "0,980,1522.5>0,-1477.5,1522.5", "0,1050,1477.5>0,-1522.5,1477.5" },
                All<DetailLine>(doc).Select(l => Line(l.GeometryCurve)));
        }

        [Fact]
        public void WaterHeaterConnectionRepeatedGoesThroughTheNewSleeve()
        {
            var (uidoc, press) = Heater();
            var doc = uidoc.Document;
            // The connection button twice: a sleeve at 1500 mm, then another at 2000 mm.
            uidoc.Selection.Picks.Enqueue(new XYZ(0, 0, 1500) / 304.8);
            press("ConnInstance");
            uidoc.Selection.Picks.Enqueue(new XYZ(0, 0, 2000) / 304.8);
            press("ConnInstance");

            // The second connection drops to the new sleeve's bore (90 mm from 1955), at 3/4 and 1/4.
            Assert.Equal(new[] { "0,980,2400>0,980,2022.5", "0,1050,2400>0,1050,1977.5", "0,980,2022.5>0,-977.5,2022.5", "0,1050,1977.5>0,-1022.5,1977.5" },
                All<DetailLine>(doc).Skip(4).Select(l => Line(l.GeometryCurve)));
        }

        [Fact]
        public void WaterHeaterConnectionIsNotRaisedByAnotherElementAddedAfterTheSleevePlacementIsCancelled()
        {
            var (uidoc, press) = Heater();
            var doc = uidoc.Document;
            // The connection button, its sleeve placement cancelled (no point given), then the user places a tank.
            press("ConnInstance");
            var shown = TaskDialog.Shown.Count;
            uidoc.Selection.Picks.Enqueue(new XYZ(0, 3000, 0) / 304.8);
            Assert.Throws<Autodesk.Revit.Exceptions.OperationCanceledException>(() => uidoc.PromptForFamilyInstancePlacement((FamilySymbol)doc.GetElement(new ElementId(111))));
            ExternalEvent.RunPending(uidoc.Application);

            Assert.Equal(new string[0], TaskDialog.Shown.Skip(shown));
            Assert.Empty(All<DetailLine>(doc));
        }

        [Fact]
        public void WaterHeaterTitleGoesUnderTheSectionsLevelsWithAnUnderlineOf5MmACharacter()
        {
            var (uidoc, press) = Heater();
            var doc = uidoc.Document;
            var shown = TaskDialog.Shown.Count;
            // The window's title button, in the section.
            press("FigureAnnotation");

            Assert.Equal(new string[0], TaskDialog.Shown.Skip(shown));
            var title = All<AnnotationSymbol>(doc).Single();
            Assert.Equal("DF-图名标注", title.Symbol.FamilyName);
            Assert.Equal("太阳能热水器安装示意图", title.LookupParameter("图名").AsString());
            Assert.Equal(55, Math.Round(title.LookupParameter("线长").AsDouble() * 304.8));
            // 500 mm under the middle of the levels' left edge (their lines span y -3000 to 3000 mm at 0 and 3000);
            // the group that measured them is rolled back.
            Assert.Equal("0,0,-500", string.Join(",", Mm(((LocationPoint)title.Location).Point)));
            Assert.Empty(All<Group>(doc));
        }
    }
}
