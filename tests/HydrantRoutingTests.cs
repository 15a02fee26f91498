using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class HydrantRoutingTests
    {
        private const string Routing = "hydrant-routing.json";
        // Element ids of hydrant-routing.json: the shop risers stored with their cabinets (front-wall ones 125, 129),
        // the two main risers that feed the loop, the pipe and system types.
        private const int Riser1 = 123, Riser2 = 125, Riser3 = 127, Riser4 = 129, Main1 = 130, Main2 = 131, PipeType = 105, System = 106;
        private const double Ft = 304.8;

        private static string Category(JObject e) => (string)e["category"];

        /// <summary>The loop: the level pipes the run added.</summary>
        private static List<JObject> Loop(Example.RunResult r) =>
            r.Added.Where(e => (string)e["class"] == "Pipe" && (double)e["curve"]["line"][0][2] == (double)e["curve"]["line"][1][2]).ToList();

        private static List<JObject> Tees(Example.RunResult r) => r.Added.Where(e => Category(e) == "OST_PipeFitting" && (string)e["name"] == "三通").ToList();

        [Fact]
        public void RoutingLaysTheHydrantLoopAtTheCeilingAndTeesItIntoTheFrontRisers()
        {
            var r = AddIn.Host.Run(AddIn.Model(Routing), "FireHydrantRoutingCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Contains(r.Dialogs, d => d.Contains("共用时长"));
            // The loop: 100 mm pipes of the risers' type and system, level, 3550 mm above the floor.
            var loop = Loop(r);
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
            var tees = Tees(r);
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
        public void RoutingOnAWiderShopJoinsEveryEndOfTheLoop()
        {
            // hydrant-routing-v.json: the shop 30 m x 9 m, each cabinet and its riser moved with it. The third riser's route
            // is shorter to the front riser 125, so the loop branches to it: a 110 mm run joins that branch to the riser
            // (the route's lines are split before the pipes are drawn, at the lines' height, which is not a length).
            var r = AddIn.Host.Run(AddIn.Model("hydrant-routing-v.json"), "FireHydrantRoutingCmd");

            Assert.Contains("共用时长", Assert.Single(r.Dialogs));
            var loop = Loop(r);
            Assert.All(loop, p => Assert.All((JArray)p["connectors"], c => Assert.Single((JArray)c["links"])));
            var tees = Tees(r);
            Assert.Contains(tees, t => t["connectors"].Any(c => (int)c["links"][0][0] == Riser2));
        }

        [Fact]
        public void RoutingOnADeeperShopClosesTheLoopThroughTheFrontRisers()
        {
            // hydrant-routing-y.json: the shop 1 m deeper. The first route, riser 125 to riser 123, has two L shapes of one length;
            // it runs along the front first, so riser 127's route meets riser 123 and not a corner between them.
            var r = AddIn.Host.Run(AddIn.Model("hydrant-routing-y.json"), "FireHydrantRoutingCmd");

            Assert.Contains("共用时长", Assert.Single(r.Dialogs));
            var loop = Loop(r);
            Assert.NotEmpty(loop);
            Assert.All(loop, p => Assert.All((JArray)p["connectors"], c => Assert.Single((JArray)c["links"])));
            var tees = Tees(r);
            Assert.Equal(2, tees.Count);
            foreach (var id in new[] { Riser2, Riser4 })
                Assert.Contains(tees, t => t["connectors"].Any(c => (int)c["links"][0][0] == id));
        }

        [Fact]
        public void RoutingWithAMainRiserRightBelowACornerOfTheFirstRouteStillLaysTheLoop()
        {
            // Main riser 130 moved to x 11.81 ft, the line of the first route's run up to riser 123: the main's leg
            // meets that route at its corner, the very end of the run it lands on.
            var model = AddIn.ModelWith(Routing, o =>
            {
                foreach (JArray p in ((JArray)o["elements"]).Single(e => (int)e["id"] == Main1)["curve"]["line"])
                    p[0] = 11.81;
            });

            var r = AddIn.Host.Run(model, "FireHydrantRoutingCmd");

            Assert.Contains("共用时长", Assert.Single(r.Dialogs));
            var loop = Loop(r);
            Assert.Equal(5, loop.Count);
            Assert.All(loop, p => Assert.All((JArray)p["connectors"], c => Assert.Single((JArray)c["links"])));
            Assert.Equal(2, Tees(r).Count);
        }

        [Fact]
        public void RoutingReadsTheStoredRisersFromTheProjectInformationWhateverItsId()
        {
            // The project information element's id differs from one document to another (here 150, as in
            // apartment.json); the stored hydrant-riser pairs are read from it all the same.
            var model = AddIn.ModelWith(Routing, o => ((JArray)o["elements"]).Single(e => (string)e["class"] == "ProjectInfo")["id"] = 150);

            var r = AddIn.Host.Run(model, "FireHydrantRoutingCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Contains("共用时长", Assert.Single(r.Dialogs));
            Assert.Equal(5, Loop(r).Count);
            Assert.Equal(2, Tees(r).Count);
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

        // hydrant-basement.json: a 20 m x 12 m garage on B1 and B2 (one fire compartment, drawn in the area plan B1-防火分区);
        // the typical floor's stored layout: two hydrant boxes, at the south wall (x 6000) and the north wall (x 14000).
        private const string Basement = "hydrant-basement.json";

        private static string[] Hydrants(Document doc, string level) =>
            new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_FireAlarmDevices).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                .Where(h => doc.GetElement(h.LevelId).Name == level)
                .Select(h => h.Symbol.Name + "@" + Math.Round(((LocationPoint)h.Location).Point.X * Ft) + "," + Math.Round(((LocationPoint)h.Location).Point.Y * Ft))
                .OrderBy(h => h).ToArray();

        [Fact]
        public void BasementTakesTheStoredLayoutOverBothBasementsAndTheWindowsConfirmStoresIt()
        {
            var (_, uidoc) = AddIn.Start(Basement, "BasemenFireHydrantCmd");
            var doc = uidoc.Document;

            // The top basement takes the boxes where they stand on the typical floor (both on a wall of the garage);
            // the two of them cover the whole compartment twice over, so none is added, and B2 gets cabinets there.
            Assert.Equal(new[] { "消火栓箱@14000,11980", "消火栓箱@6000,220" }, Hydrants(doc, "B1"));
            Assert.Equal(new[] { "700x1800x240@14000,11980", "700x1800x240@6000,220" }, Hydrants(doc, "B2"));
            // Each is marked with its riser (a 55 mm circle at the stored riser point, on the plan of its level).
            var risers = new FilteredElementCollector(doc).OfClass(typeof(ModelArc)).Cast<ModelArc>().Where(a => a.LineStyle.Name.StartsWith("立管-")).ToList();
            Assert.Equal(4, risers.Count);
            Assert.Contains(risers, a => Math.Round(((Arc)a.GeometryCurve).Center.X * Ft) == 6500 && Math.Round(((Arc)a.GeometryCurve).Center.Y * Ft) == 420);
            Assert.All(risers, a => Assert.Equal(55, ((Arc)a.GeometryCurve).Radius * Ft, 3));

            // The window's confirm (typeCmd 2): the handler runs SaveFireHydrantInfo.IsOk, which keeps the basements'
            // layout with the stored one and removes the drawing.
            var save = Activator.CreateInstance(AddIn.Type("ObnoRex.ResidentialWaterMonomer.FireHydrant.utils.SaveFireHydrantInfo"));
            save.GetType().GetField("Doc").SetValue(save, doc);
            save.GetType().GetField("typeCmd").SetValue(save, 2);
            ExternalEventHandlerBase handler = new ExternalEventUtil(doc);
            handler.RegisterEvent();
            var shown = TaskDialog.Shown.Count;
            AddIn.Press(uidoc.Application, handler, save, "IsOk");

            Assert.Contains("1: \n数据保存成功", TaskDialog.Shown.Skip(shown));
            var stored = new List<AutoPlaceFireHydrantEntity>();
            StoreDateInfoRepair.RevitDateGet(doc, stored);
            Assert.Equal(new[] { "1F", "B1", "B2" }, stored.Select(e => doc.GetElement(e.LevelId).Name).OrderBy(n => n));
            Assert.All(stored, e => Assert.Equal(2, e.XyzsAndType.Count));
            Assert.Empty(Hydrants(doc, "B1").Concat(Hydrants(doc, "B2")));
        }

        [Fact]
        public void BasementCoveredOnlyOnceKeepsTheBoxesOfAGarageWithoutAUnitAndCopiesThemToTheLowerBasement()
        {
            // hydrant-basement-long.json: the garage made 32 m long, its rooms' 单元信息 empty. The two boxes reach all of it but
            // not all of it twice, so GetFillUpPoint fills up per unit (单元信息): with no unit it adds none, and the two
            // boxes, which stay on B1, are handed on, so B2 gets its two cabinets under them.
            var r = AddIn.Host.Run(AddIn.Model("hydrant-basement-long.json"), "BasemenFireHydrantCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.DoesNotContain(r.Dialogs, d => d.Contains("补充点位失败") || d.Contains("映射到其余楼层失败"));
            string At(JObject e) => (string)e["name"] + "@" + e["level"] + ":" + Math.Round((double)e["point"][0] * Ft) + "," + Math.Round((double)e["point"][1] * Ft);
            Assert.Equal(new[] { "700x1800x240@101:14000,11980", "700x1800x240@101:6000,220", "消火栓箱@102:14000,11980", "消火栓箱@102:6000,220" },
                r.Added.Where(e => Category(e) == "OST_FireAlarmDevices").Select(At).OrderBy(h => h, StringComparer.Ordinal));
        }

        [Fact]
        public void BasementWithoutAFireCompartmentPlanPlacesNothing()
        {
            // The coverage is checked per fire compartment, read from the level's area plan named 防火: without it the
            // command stops before placing anything.
            var model = AddIn.ModelWith(Basement, o => ((JArray)o["elements"]).Where(e => (string)e["class"] == "FilledRegion" || (string)e["name"] == "B1-防火分区").ToList().ForEach(e => e.Remove()));

            var r = AddIn.Host.Run(model, "BasemenFireHydrantCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Contains(r.Dialogs, d => d.Contains("获取防火分区失败"));
            Assert.DoesNotContain(r.Added, e => (string)e["category"] == "OST_FireAlarmDevices" || (string)e["class"] == "ModelArc");
        }
    }
}
