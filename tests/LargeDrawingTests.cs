using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    /// <summary>
    /// LargeApartmentCmd draws the drainage detail of each unit, then the water-supply detail, whose
    /// step may ask a WPF question (MessageBox): that step cannot load under Mono, so the command fails
    /// there: the first test reads the drainage detail drawn before it, the second runs the water-supply step's work.
    /// </summary>
    public class LargeDrawingTests
    {
        [Fact]
        public void EachUnitGetsACroppedDrainageDetailOfItsPlan()
        {
            // large-apartment.json: the 2F drawing plan with unit 1单元 (a bathroom and a kitchen between
            // grids 1–2 / A–B), a toilet, a sewage riser under a vent cap and a supply riser.
            // The host ends the command as Revit does: failed, the missing assembly shown, the detail kept.
            var r = AddIn.Host.Run(AddIn.Model("large-apartment.json"), "LargeApartmentCmd");
            Assert.Equal(Result.Failed, r.Result);
            Assert.Contains("PresentationFramework", Assert.Single(r.Dialogs));

            var doc = r.Document;
            var view = new FilteredElementCollector(doc).OfClass(typeof(ViewPlan)).Cast<ViewPlan>().Single(v => v.Name == "标准层2F1单元排水大样图");
            Assert.Equal(view.Id, doc.ActiveView.Id);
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

        [Fact]
        public void AfterTheQuestionTheWaterSupplyDetailOfTheUnitIsACroppedCopyWithItsRisersGridsAndTitle()
        {
            // The command runs up to the water-supply step (WaterSupplyLargeDrawing.CreateLargeDrawing), whose WPF
            // question (delete the existing 给水大样图?) cannot load under Mono. With no such view in the model the
            // question is not asked: the step's work for the unit 1单元 on the 2F drawing plan is run here, in its order.
            var (_, uidoc) = AddIn.StartUpToWindow("large-apartment.json", "LargeApartmentCmd");
            var doc = uidoc.Document;
            var step = AddIn.Type("ObnoRex.ResidentialWaterMonomer.LargeDrawing.Cmd.WaterSupplyLargeDrawing");
            object[] Call(string method, params object[] args) { step.GetMethod(method).Invoke(null, args); return args; }
            string Messages(object[] args) => string.Concat(args.OfType<System.Text.StringBuilder>()).Trim();

            var plan = (ViewPlan)doc.GetElement(new ElementId(102));
            var rooms = ObnoRex.RevitCommon.ExpansionModule.JtRoom.GetRooms(doc, plan).Where(r => r.LookupParameter("单元信息").AsString() == "1单元").ToList();
            var viewName = "标准层2F1单元给水大样图";
            var copy = new object[] { doc, uidoc, rooms, viewName, null, null };
            var view = (ViewPlan)step.GetMethod("CopyView").Invoke(null, copy);
            Assert.Equal("", Messages(copy));
            Assert.Equal("", Messages(Call("CropView", doc, rooms.Select(r => r.Id).ToList(), view, viewName, null, null)));
            var styles = new System.Collections.Generic.Dictionary<string, GraphicsStyle>();
            ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common.PipeUtils.VPipeHideAndCreateDiameterDetailCurve(view, doc, ref styles, "Water-V");
            var dimensionType = ObnoRex.RevitCommon.ExpansionModule.JtDimension.DFDimensionType(doc, out _);
            ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Arch.GridUtil.RArchGridUtil.CretateGridMark(doc, view, dimensionType,
                new System.Collections.Generic.List<ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Arch.GridUtil.Entity.LabelingLevelType>
                { ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Arch.GridUtil.Entity.LabelingLevelType.Grading_First, ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Arch.GridUtil.Entity.LabelingLevelType.Grading_Second }, out _);
            var crop = view.GetCropRegionShapeManager().GetCropShape().First().ToList();
            Assert.Equal("", Messages(Call("FigureNameAnnotation", doc, crop, view, null, null)));
            Assert.Equal("", Messages(Call("SolarEnergyAndCasing", doc, view, null, null)));
            Call("CreateLabel", doc, view, crop);
            Assert.Equal("", Messages(Call("PositioningAndSize", doc, new ExternalCommandData(uidoc.Application), rooms, view, null)));

            // A 1:50 copy of the drawing plan, filed under 03给排水设计 / 02出图, made active and cropped.
            Assert.Equal(view.Id, uidoc.ActiveView.Id);
            Assert.Equal(viewName, view.Name);
            Assert.Equal(50, view.Scale);
            Assert.Equal("02出图", view.LookupParameter("视图-子").AsString());
            Assert.True(view.CropBoxActive);
            // The two risers as circles in a line style per system (Water-V + the system's name); the grids
            // dimensioned in two rows; the title names the view.
            var curves = new FilteredElementCollector(doc).OfClass(typeof(CurveElement)).Cast<DetailCurve>().Where(c => c.OwnerViewId == view.Id).ToList();
            Assert.Equal(new[] { "Water-VJ给水", "Water-VW污水" }, curves.Where(c => c.GeometryCurve is Arc).Select(c => c.LineStyle.Name).OrderBy(n => n));
            var dims = new FilteredElementCollector(doc).OfClass(typeof(Dimension)).Cast<Dimension>().Where(d => d.OwnerViewId == view.Id);
            Assert.Equal(new[] { 4000, 4000, 6000, 6000 }, dims.Select(d => (int)Math.Round(d.Value.Value * 304.8)).OrderBy(v => v));
            var title = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Single(i => i.OwnerViewId == view.Id);
            Assert.Equal(viewName, title.LookupParameter("图名").AsString());
        }
    }
}
