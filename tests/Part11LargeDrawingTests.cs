using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    /// <summary>
    /// LargeApartmentCmd draws the drainage detail of each unit, then the water-supply detail, whose
    /// step may ask a WPF question (MessageBox): that step cannot load under Mono, so the command stops
    /// there and the test reads the drainage detail drawn before it.
    /// </summary>
    public class Part11LargeDrawingTests
    {
        [Fact]
        public void EachUnitGetsACroppedDrainageDetailOfItsPlan()
        {
            // p11-large.json: the 2F drawing plan with unit 1单元 (a bathroom and a kitchen between
            // grids 1–2 / A–B), a toilet, a sewage riser under a vent cap and a supply riser.
            var name = AddIn.Host.Commands.First(c => c.EndsWith(".LargeApartmentCmd"));
            var asm = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == "ObnoRex.ResidentialWaterMonomer");
            var uiapp = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());
            var uidoc = uiapp.OpenAndActivateDocument(AddIn.Model("p11-large.json"));
            TaskDialog.Answers.Clear();
            var shown = TaskDialog.Shown.Count;
            var cmd = (IExternalCommand)Activator.CreateInstance(asm.GetType(name, true));
            string message = "";
            var ex = Assert.ThrowsAny<Exception>(() => cmd.Execute(new ExternalCommandData(uiapp), ref message, new ElementSet()));
            Assert.Contains("PresentationFramework", ex.Message);

            var doc = uidoc.Document;
            Assert.Empty(TaskDialog.Shown.Skip(shown));
            var view = new FilteredElementCollector(doc).OfClass(typeof(ViewPlan)).Cast<ViewPlan>().Single(v => v.Name == "标准层2F1单元排水大样图");
            Assert.Equal(view.Id, uidoc.ActiveView.Id);
            Assert.Equal(50, view.Scale);
            Assert.Equal("03给排水设计", view.LookupParameter("视图-父").AsString());
            Assert.True(view.CropBoxActive);
            var curves = new FilteredElementCollector(doc).OfClass(typeof(CurveElement)).Where(c => c.OwnerViewId == view.Id).ToList();
            var dims = new FilteredElementCollector(doc).OfClass(typeof(Dimension)).Where(c => c.OwnerViewId == view.Id).ToList();
            // The two risers are drawn as circles of their diameter and hidden; the sewage riser
            // under the vent cap (通气帽) is named W污水L1 on a two-segment leader.
            Assert.Equal(2, curves.Cast<DetailCurve>().Count(c => c.GeometryCurve is Arc));
            Assert.Equal(2, curves.OfType<DetailLine>().Count());
            Assert.Equal("W污水L1", new FilteredElementCollector(doc).OfClass(typeof(TextNote)).Cast<TextNote>().Single(t => t.OwnerViewId == view.Id).Text);
            Assert.All(new FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.Plumbing.Pipe)).ToElementIds(), id => Assert.True(view.IsHidden(id)));
            // The title (DF-图名标注) names the view at 1:50.
            var title = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Single(i => i.OwnerViewId == view.Id);
            Assert.Equal(view.Name, title.LookupParameter("图名").AsString());
            Assert.Equal("1:50", title.LookupParameter("比例").AsString());
            // The grids are dimensioned in two rows: 4000 mm across (1–2) and 6000 mm up (A–B).
            Assert.Equal(new[] { 4000, 4000, 6000, 6000 }, dims.Select(d => (int)Math.Round(((Dimension)d).Value.Value * 304.8)).OrderBy(v => v));
        }
    }
}
