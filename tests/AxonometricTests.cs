using System.Linq;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class AxonometricTests
    {
        private const double F = 304.8;

        [Fact]
        public void FireAxonometricDrawsTheMainFromThePumpAdapterAndItsRiser()
        {
            var r = AddIn.Host.Run(AddIn.Model("axonometric.json"), "AxonometricDrawing");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Empty(r.Dialogs);
            var fire = r.Added.Single(e => (string)e["class"] == "ViewDrafting" && (string)e["name"] == "消防管道轴测图");
            var lines = r.Added.Where(e => ((string)e["class"] == "DetailCurve" || (string)e["class"] == "DetailLine") && (int)e["ownerView"] == (int)fire["id"])
                .Select(e => e["curve"]["line"]).ToList();
            // The walk starts at the pump adapter (mechanical equipment), which heads it with its pipe:
            // the 2900 mm main (plus the elbow) runs along X from it, the 3100 mm riser up the sheet.
            Assert.Contains(lines, l => System.Math.Round(((double)l[1][0] - (double)l[0][0]) * F) == 3000 && (double)l[0][1] == (double)l[1][1]);
            Assert.Contains(lines, l => System.Math.Round(((double)l[1][1] - (double)l[0][1]) * F) == 3100);
            Assert.Contains(r.Added, e => (string)e["class"] == "AnnotationSymbol" && (string)e["name"] == "水泵接合器注释族");
            Assert.Equal(2, r.Added.Count(e => (string)e["class"] == "TextNote" && ((string)e["text"]).StartsWith("DN100")));
        }

        [Fact]
        public void AWasteTeeWhoseStraightOutletComesThirdHandsTheRunAndTheBranchTheirOwnEnds()
        {
            // axonometric-drain-tee.json: a B1 floor drain, 1900 mm of pipe to a tee, 1 m on straight along X
            // and 500 mm of branch along Y; the branch outlet is nearer the inlet, so it is the tee's second.
            var r = AddIn.Host.Run(AddIn.Model("axonometric-drain-tee.json"), "AxonometricDrawing");

            Assert.Equal(Result.Succeeded, r.Result);
            var lines = r.Added.Where(e => (string)e["class"] == "DetailCurve" || (string)e["class"] == "DetailLine")
                .Select(e => e["curve"]["line"]).ToList();
            // The tee is drawn 200 mm along X to (2100, 0), its branch 100 mm at 45° from (2000, 0) to (1929, 71):
            // the straight pipe goes on from the first, the branch pipe from the second.
            Assert.Contains(lines, l => System.Math.Round((double)l[0][0] * F) == 2100 && System.Math.Round((double)l[0][1] * F) == 0
                && System.Math.Round(((double)l[1][0] - (double)l[0][0]) * F) == 1000);
            Assert.Contains(lines, l => System.Math.Round((double)l[0][0] * F) == 1929 && System.Math.Round((double)l[0][1] * F) == 71
                && System.Math.Round(((double)l[1][0] - (double)l[0][0]) * F) == -354);
        }

        [Fact]
        public void AFloorDrainTeedIntoTheShaftMainGetsItsSymbolAndTheShaftItsElevationMark()
        {
            // axonometric-shaft-tee.json: shaft marker 118 tags the 900 mm main 120, whose tee takes a floor drain's drop.
            var r = AddIn.Host.Run(AddIn.Model("axonometric-shaft-tee.json"), "AxonometricDrawing");

            Assert.Equal(Result.Succeeded, r.Result);
            var drain = r.Added.Single(e => (string)e["class"] == "AnnotationSymbol" && (string)e["name"] == "地漏-注释族");
            // The main is drawn six times its length (5400 mm), the drain's symbol at the tee's far end (its box 152 mm wide).
            Assert.Equal(5552, System.Math.Round((double)drain["point"][0] * F));
            Assert.Contains(r.Added, e => (string)e["class"] == "AnnotationSymbol" && (string)e["name"] == "室外高程点族");
        }

        [Fact]
        public void RunFromTheDraftingViewALastRunLeftActiveTheShaftStillGetsItsDrainSymbol()
        {
            // A run that draws a fire main leaves its drafting view (消防管道轴测图) active; the next run starts there.
            var model = AddIn.ModelWith("axonometric-shaft-tee.json", o =>
            {
                ((JArray)o["elements"]).Add(JObject.FromObject(new { @class = "ViewDrafting", name = "消防管道轴测图", viewType = "DraftingView", scale = 100, id = 106 }));
                o["activeView"] = 106;
            });
            var r = AddIn.Host.Run(model, "AxonometricDrawing");

            Assert.Single(r.Added, e => (string)e["class"] == "AnnotationSymbol" && (string)e["name"] == "地漏-注释族");
            Assert.Contains(r.Added, e => (string)e["class"] == "AnnotationSymbol" && (string)e["name"] == "室外高程点族");
        }
    }
}
