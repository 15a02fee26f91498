using System.Linq;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class Part6RoutingTests
    {
        private const string Routing = "p6-routing.json";
        // Element ids of p6-routing.json: the shop risers stored with their cabinets (front-wall ones 125, 129),
        // the two main risers that feed the loop, the pipe and system types.
        private const int Riser1 = 123, Riser2 = 125, Riser3 = 127, Riser4 = 129, Main1 = 130, Main2 = 131, PipeType = 105, System = 106;
        private const double Ft = 304.8;

        private static string Category(JObject e) => (string)e["category"];

        [Fact]
        public void RoutingLaysTheHydrantLoopAtTheCeilingAndTeesItIntoTheFrontRisers()
        {
            var r = AddIn.Host.Run(AddIn.Model(Routing), "FireHydrantRoutingCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Contains(r.Dialogs, d => d.Contains("共用时长"));
            // The loop: 100 mm pipes of the risers' type and system, level, 3550 mm above the floor.
            var loop = r.Added.Where(e => (string)e["class"] == "Pipe" && (double)e["curve"]["line"][0][2] == (double)e["curve"]["line"][1][2]).ToList();
            Assert.Equal(5, loop.Count);
            Assert.All(loop, p =>
            {
                Assert.Equal(3550, (double)p["curve"]["line"][0][2] * Ft, 1);
                Assert.Equal(100, (double)p["diameter"] * Ft, 1);
                Assert.Equal(PipeType, (int)p["type"]);
                Assert.Equal(System, (int)p["system"]);
            });
            // It closes on itself: four elbows at its corners, each end of each pipe linked.
            Assert.Equal(4, r.Added.Count(e => Category(e) == "OST_PipeFitting" && (string)e["name"] == "弯头"));
            Assert.All(loop, p => Assert.All((JArray)p["connectors"], c => Assert.Single((JArray)c["links"])));
            // The two front-wall risers the loop passes over are cut at it and teed in; the cut-off tops are new pipes.
            var tees = r.Added.Where(e => Category(e) == "OST_PipeFitting" && (string)e["name"] == "三通").ToList();
            Assert.Equal(2, tees.Count);
            foreach (var id in new[] { Riser2, Riser4 })
            {
                var riser = r.Changed.Single(e => (int)e["id"] == id);
                Assert.Equal(3550, (double)riser["curve"]["line"][1][2] * Ft, 1);
                Assert.Contains(tees, t => t["connectors"].Any(c => (int)c["links"][0][0] == id));
            }
            Assert.DoesNotContain(r.Changed, e => new[] { Riser1, Riser3, Main1, Main2 }.Contains((int)e["id"]));
            // The window placed to find the wall the loop leaves from is gone again.
            Assert.DoesNotContain(r.Added, e => Category(e) == "OST_Windows");
        }

        [Fact]
        public void RoutingWithoutAMainRiserStopsAndLeavesTheModelAsItWas()
        {
            // With no hydrant pipe in the plan other than the stored shop risers, there is nothing to route from.
            var model = AddIn.ModelWith(Routing, o => ((JArray)o["elements"]).Where(e => new[] { Main1, Main2 }.Contains((int)e["id"])).ToList().ForEach(e => e.Remove()));

            var r = AddIn.Host.Run(model, "FireHydrantRoutingCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Contains(r.Dialogs, d => d.Contains("Sequence contains no elements"));
            Assert.Empty(r.Added);
            Assert.Empty(r.Deleted);
        }
    }
}
