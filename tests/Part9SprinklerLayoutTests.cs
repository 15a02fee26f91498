using System.Linq;
using Autodesk.Revit.UI;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class Part9SprinklerLayoutTests
    {
        private const double F = 304.8;

        [Fact]
        public void RectangularBasementRoomGetsAGridOfHeadsUnderTheSlabAbove()
        {
            var r = AddIn.Host.Run(AddIn.Model("p9-sprinkler.json"), "FireSprinklerLayoutCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            // A 6000 x 4000 mm garage on B1 (-3600): a 2 x 2 grid; the heads hang at 1F (0) less the
            // 150 mm slab and 100 mm cover, i.e. 3350 mm above B1.
            var heads = r.Added.Where(e => (string)e["category"] == "OST_Sprinklers" && (string)e["class"] == "FamilyInstance")
                .Select(e => string.Join(",", e["point"].Select(v => System.Math.Round((double)v * F)))).OrderBy(s => s);
            Assert.Equal(new[] { "1800,1000,-250", "1800,2950,-250", "4200,1000,-250", "4200,2950,-250" }, heads);
        }

        [Fact]
        public void IrregularRoomIsSplitIntoBlocksAndItsHeadsHangAtTheSameHeight()
        {
            // An L-shaped room goes through the region split; its heads are set to the same mounting
            // height as a rectangular room's (the offset parameter sprinklers do not have was read).
            var r = AddIn.Host.Run(AddIn.Model("p9-sprinkler-l.json"), "FireSprinklerLayoutCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            var heads = r.Added.Where(e => (string)e["category"] == "OST_Sprinklers" && (string)e["class"] == "FamilyInstance").ToList();
            Assert.NotEmpty(heads);
            Assert.All(heads, h => Assert.Equal(-250, System.Math.Round((double)h["point"][2] * F)));
        }
    }
}
