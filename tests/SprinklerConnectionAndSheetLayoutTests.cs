/*
 * Runs two commands through the test host and checks their records: sprinkler heads joined into
 * the nearest horizontal branch, and views laid out on sheets with title blocks. Each test loads a
 * JSON model, sometimes edited first with ModelWith, runs the named command and reads the added,
 * changed and deleted element records along with any dialogs. Model coordinates are in feet and
 * are compared as whole millimetres.
 */
using System.Linq;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using Example;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class SprinklerConnectionAndSheetLayoutTests
    {
        /// <summary>
        /// Feet to millimetres, since 1 ft is 304.8 mm.
        /// </summary>
        private const double F = 304.8;

        /// <summary>
        /// A null category matches any category, so only the class is filtered.
        /// </summary>
        private static JObject[] Of(RunResult r, string cls, string category = null) =>
            r.Added.Where(e => (string)e["class"] == cls && (category == null || (string)e["category"] == category)).ToArray();

        /// <summary>
        /// Rounding to whole millimetres lets floating-point noise, such as 1999.9999, compare
        /// equal to 2000.
        /// </summary>
        private static double Mm(JToken v) => System.Math.Round((double)v * F);

        [Fact]
        public void SprinklerHeadsAreTeedIntoTheNearestBranch()
        {
            var r = AddIn.Host.Run(AddIn.Model("spray-connection.json"), "SprayTheConnectionLCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Empty(r.Dialogs);
            var fittings = Of(r, "FamilyInstance", "OST_PipeFitting");
            // The head over the branch: one drop and a tee at x=2000; the head 1200 mm aside: a drop,
            // an elbow and a branch to a tee at x=4000.
            Assert.Equal(new[] { "2000,0,-1000", "4000,1200,-1000", "4000,0,-1000" },
                fittings.Select(f => string.Join(",", f["point"].Select(Mm))));
            // Three connectors mean a tee and two an elbow, so the offset head's bend is an elbow
            // between its two tees.
            Assert.Equal(new[] { 3, 2, 3 }, fittings.Select(f => ((JArray)f["connectors"]).Count));
            // The branch is split at both tees; the offset head's branch takes the branch's 25 mm.
            var main = r.Changed.First(e => (int)e["id"] == 111);
            // After the split, the original branch 111 keeps only the stretch from x=0 to the
            // first tee at x=2000.
            Assert.Equal(new[] { 0.0, 2000 }, main["curve"]["line"].Select(p => Mm(p[0])));
            Assert.Equal(25, Mm(r.Added.First(e => (int)e["id"] == 118)["diameter"]));
            // A link on the first connector of each changed head shows that every head was
            // connected.
            Assert.All(r.Changed.Where(e => (string)e["category"] == "OST_Sprinklers"), h => Assert.NotEmpty(h["connectors"][0]["links"]));
        }

        [Fact]
        public void SprinklerConnectionPassesOverShortAndVerticalPipes()
        {
            // A 200 mm stub right under the head and a riser beside it are not branches: the head
            // still goes to the 6 m branch.
            var model = AddIn.ModelWith("spray-connection.json", m =>
            {
                var els = (JArray)m["elements"];
                var branch = AddIn.Element(m, 111);
                // The clones keep branch 111's other properties, so only their length or direction
                // tells them apart from a branch: a 200 mm level stub at y=1200 and a vertical
                // pipe from -3000 to 0.
                var stub = (JObject)branch.DeepClone(); stub["id"] = 900;
                stub["curve"]["line"] = new JArray(new JArray(3900 / F, 1200 / F, -1000 / F), new JArray(4100 / F, 1200 / F, -1000 / F));
                var riser = (JObject)branch.DeepClone(); riser["id"] = 901;
                riser["curve"]["line"] = new JArray(new JArray(4000 / F, 1300 / F, -3000 / F), new JArray(4000 / F, 1300 / F, 0));
                els.Add(stub); els.Add(riser);
            });
            var r = AddIn.Host.Run(model, "SprayTheConnectionLCmd");

            Assert.Equal(new[] { "2000,0,-1000", "4000,1200,-1000", "4000,0,-1000" },
                Of(r, "FamilyInstance", "OST_PipeFitting").Select(f => string.Join(",", f["point"].Select(Mm))));
            // Neither clone is split or otherwise changed, and the fittings are the same as in the
            // plain model.
            Assert.DoesNotContain(r.Changed, e => (int)e["id"] == 900 || (int)e["id"] == 901);
        }

        [Fact]
        public void SprinklerConnectionWithoutBranchesReportsTheFailure()
        {
            // With element 104 renamed, the test expects only the failure dialog and no added
            // elements.
            var model = AddIn.ModelWith("spray-connection.json", m => AddIn.Element(m, 104)["name"] = "J1给水");
            var r = AddIn.Host.Run(model, "SprayTheConnectionLCmd");

            // The dialog text ends in a newline, which is part of the exact match.
            Assert.Equal(new[] { "标题: 循环喷头出错" + System.Environment.NewLine }, r.Dialogs);
            Assert.Empty(r.Added);
        }

        [Fact]
        public void LayoutPutsEachPlanAndSectionOnItsSheetAndBothElevationsOnOne()
        {
            var r = AddIn.Host.Run(AddIn.Model("sheet-layout.json"), "AutomaticLayoutMain");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Equal(new[] { 133 }, r.Deleted);
            var sheets = Of(r, "ViewSheet");
            // Each sheet number ends in a space, and the elevation sheet comes first under its own
            // prefix.
            Assert.Equal(new[] { "水施 - 06 ", "建施 - 01 ", "建施 - 02 ", "建施 - 03 ", "建施 - 04 ", "建施 - 05 " }, sheets.Select(s => (string)s["sheetNumber"]));
            Assert.Equal(new[] { "东西立面", "1F-消防出图", "1F-给排水出图", "2F-消防出图", "2F-给排水出图", "1-1剖面图" }, sheets.Select(s => (string)s["name"]));
            Assert.Equal("建施", (string)sheets[1]["parameters"]["图别"]);
            // Two 300 mm elevations with 50 mm gaps need 700 mm: an A1; the others fit an A2.
            var blocks = Of(r, "FamilyInstance", "OST_TitleBlocks");
            Assert.Equal(new[] { "A1 - 建筑", "A2 - 建筑", "A2 - 建筑", "A2 - 建筑", "A2 - 建筑", "A2 - 建筑" }, blocks.Select(b => (string)b["name"]));
            var east = Of(r, "Viewport").Where(v => (int)v["ownerView"] == (int)sheets[0]["id"]).ToArray();
            // The two elevation viewports are centred 400 mm apart, symmetric about x=0 on their
            // sheet.
            Assert.Equal(new[] { -200.0, 200 }, east.Select(v => Mm(v["center"][0])));
        }

        [Fact]
        public void LayoutTurnsTheTitleBlockForATallSection()
        {
            // 10 m x 45 m at 1:100 is 100 x 450 mm: no block takes it upright, an A2 turned does.
            var model = AddIn.ModelWith("sheet-layout.json", m =>
                AddIn.Element(m, 129)["cropBox"] = new JArray(new JArray(0, 0, 0), new JArray(10000 / F, 45000 / F, 0)));
            var r = AddIn.Host.Run(model, "AutomaticLayoutMain");

            // The last title block is the section's, matching its place as the last sheet.
            var block = Of(r, "FamilyInstance", "OST_TitleBlocks").Last();
            Assert.Equal("A2 - 建筑", (string)block["name"]);
            // Rotation is stored in radians, so 3π/2 rounds to 270 degrees.
            Assert.Equal(270, System.Math.Round((double)block["rotation"] * 180 / System.Math.PI));
        }
    }
}
