using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Example;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class BasementHydrantRingTests
    {
        private const string Model = "basement-ring.json";
        // Element ids of basement-ring.json: the basement level, the ground floor's two risers and the
        // basement corridor's west and east walls (the inlet walls picked).
        private const int B1 = 101, Riser1 = 119, Riser2 = 120;
        private static readonly string[] InletWalls = { "125", "123" };

        /// <summary>Runs the job (whole-building ring) with OBNOREX_REVITSTORE pointed at a new folder.</summary>
        private static RunResult Run(string model, string[] walls, out string store)
        {
            store = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Environment.SetEnvironmentVariable("OBNOREX_REVITSTORE", store);
            try
            {
                return AddIn.Host.Run(model, "WaterBasemenFireHydrantCmd", walls, new[] { TaskDialogResult.CommandLink2 });
            }
            finally
            {
                Environment.SetEnvironmentVariable("OBNOREX_REVITSTORE", null);
            }
        }

        [Fact]
        public void WholeBuildingRingRebuildsTheStoredBasementLayoutAndJoinsTheInletsToTheRisers()
        {
            var r = Run(AddIn.Model(Model), InletWalls, out var store);

            Assert.Equal(Result.Succeeded, r.Result);
            // The two stored cabinets stand again on B1, and one riser per stored riser point,
            // numbered as the layout ("立管-1", "立管-2").
            Assert.Equal(2, r.Added.Count(e => (string)e["name"] == "消火栓箱" && (int)e["level"] == B1));
            var risers = r.Added.Where(e => (string)e["class"] == "Pipe" && (int)e["level"] == B1).ToList();
            Assert.Equal(new[] { 1, 2 }, risers.Select(e => (int)e["parameters"]["消火栓id"]["value"]).OrderBy(v => v));
            // The ground floor's risers come down to the ring, 400 mm below the ground floor.
            foreach (var id in new[] { Riser1, Riser2 })
            {
                var start = r.Changed.Single(e => (int)e["id"] == id)["curve"]["line"][0];
                Assert.Equal(-400 / 304.8, (double)start[2], 6);
            }
            // Each inlet runs from outside its wall (900 mm down) to a riser, and the shortest one-turn run
            // closes the ring between the two risers, teed into the east inlet's pipe 260 mm short of its
            // riser and run 8000 mm west (not along the south side, 600 mm longer): three tees join them.
            var ring = r.Added.Where(e => (string)e["class"] == "Pipe" && (int)e["level"] != B1)
                .Select(e => e["curve"]["line"].Select(p => p.Select(v => Math.Round((double)v * 304.8)).ToArray()).ToArray()).ToList();
            Assert.Contains(ring, l => l.Any(p => p[0] < -100 && p[2] == -900));
            Assert.Contains(ring, l => l.Any(p => p[0] > 12100 && p[2] == -900));
            Assert.Contains(ring, l => l[0][1] == 740 && l[1][1] == 740 && Math.Abs(l[0][0] - l[1][0]) == 8000);
            Assert.Equal(3, r.Added.Count(e => (string)e["name"] == "三通"));
            Assert.DoesNotContain(r.Dialogs, d => d.Contains("失败"));
            // The route map is kept for the later routing jobs, in the RevitStore folder.
            var map = XElement.Load(Path.Combine(store, "baseMapDataInfo.xml"));
            Assert.Equal((int)map.Attribute("Row"), map.Elements("Row").Count());
            Assert.Contains('1', map.Elements("Row").First(row => row.Value.Contains('1')).Value);
        }

        [Fact]
        public void AnUpperBasementRiserOfItsOwnIsJoinedToTheRingBelow()
        {
            // basement-ring.json with a B2 under B1, its inlet walls picked (west 225, east 223), and a
            // third B1 cabinet midway between the two under the ground floor's risers. The B1 risers
            // under those are deleted (the ground floor's risers come down through B1 to the ring);
            // the third one comes down to the ring and is joined to it.
            var r = Run(AddIn.Model("basement-ring-two-levels.json"), new[] { "225", "223" }, out _);

            Assert.Equal(Result.Succeeded, r.Result);
            var riser3 = r.Added.Single(e => (string)e["class"] == "Pipe" && (int?)e["parameters"]?["消火栓id"]?["value"] == 3);
            var ringZ = (double)r.Changed.Single(e => (int)e["id"] == Riser1)["curve"]["line"][0][2];
            Assert.Equal(ringZ, (double)riser3["curve"]["line"][0][2], 6);
            Assert.NotEmpty(riser3["connectors"][0]["links"]);
            foreach (var id in new[] { Riser1, Riser2 })
                Assert.NotEmpty(r.Changed.Single(e => (int)e["id"] == id)["connectors"][0]["links"]);
            // Its leg meets the ring 4000 mm from either end and is teed into it there: every pipe along the ring's level
            // is joined at both ends (the east inlet's too), each to a fitting standing at that end.
            var ends = new FilteredElementCollector(r.Document).OfClass(typeof(Pipe)).Cast<Pipe>()
                .Where(p => Math.Abs(((LocationCurve)p.Location).Curve.GetEndPoint(0).Z - ringZ) < 1e-6 && Math.Abs(((LocationCurve)p.Location).Curve.GetEndPoint(1).Z - ringZ) < 1e-6)
                .SelectMany(p => p.ConnectorManager.Connectors.Cast<Connector>()).ToList();
            Assert.All(ends, c => Assert.NotEmpty(c.AllRefs.Cast<Connector>()));
            Assert.All(ends.SelectMany(c => c.AllRefs.Cast<Connector>().Select(o => (c.Origin, o.Owner as FamilyInstance))).Where(j => j.Item2 != null),
                j => Assert.True(((LocationPoint)j.Item2.Location).Point.IsAlmostEqualTo(j.Origin)));
        }

        [Fact]
        public void ARouteOnAnotherOutsideTheWallIsKeptWhenNeitherSideIsFree()
        {
            // After a run, a route whose last run lies on an existing line 1 m outside the west wall:
            // both 300 mm offsets stay outside the corridor, so the route is kept as it is.
            Environment.SetEnvironmentVariable("OBNOREX_REVITSTORE", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            var (cmd, _) = AddIn.Start(Model, "WaterBasemenFireHydrantCmd", new ElementId(125), new ElementId(123));
            Environment.SetEnvironmentVariable("OBNOREX_REVITSTORE", null);
            dynamic routClass = cmd.GetType().GetField("routClass", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cmd);
            double z = routClass.wallLevelz, x = -1000 / 304.8;
            var existing = new List<Line> { Line.CreateBound(new XYZ(x, 2, z), new XYZ(x, 18, z)) };
            var route = new List<Line> { Line.CreateBound(new XYZ(5, 10, z), new XYZ(x, 10, z)), Line.CreateBound(new XYZ(x, 10, z), new XYZ(x, 15, z)) };
            var args = new object[] { route, z, existing, routClass.newRoomCurves, new XYZ(x, 15, z), routClass.wallViewPlan };

            cmd.GetType().GetMethod("AdjustOverlapLine").Invoke(cmd, args);

            var kept = (List<Line>)args[0];
            Assert.Equal(2, kept.Count);
            Assert.True(kept[1].GetEndPoint(1).IsAlmostEqualTo(new XYZ(x, 15, z)));
        }

        [Fact]
        public void ARunEndingOnAPipeWithNoMainBeyondInLineIsTeedIntoIt()
        {
            // After a run, a new run comes from the north onto the east inlet's top pipe (x 10000 to 12942 mm, y 140 mm),
            // 1442 mm from its elbow down to the inlet (a vertical pipe); beyond the tee at its other end the ring goes on
            // along x, across the new run, so the new run is teed into the inlet pipe where it ends.
            var doc = Run(AddIn.Model(Model), InletWalls, out _).Document;
            var pipes = new FilteredElementCollector(doc).OfClass(typeof(Pipe)).Cast<Pipe>().ToList();
            var inlet = pipes.Single(p => ((LocationCurve)p.Location).Curve.GetEndPoint(1).DistanceTo(new XYZ(12942 / 304.8, 140 / 304.8, -400 / 304.8)) < 0.01);
            var end = new XYZ(11500 / 304.8, 140 / 304.8, -400 / 304.8);
            Pipe run;
            using (var t = new Transaction(doc, "run"))
            {
                t.Start();
                run = Pipe.Create(doc, inlet.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).AsElementId(), inlet.GetTypeId(), inlet.ReferenceLevel.Id, new XYZ(end.X, 2000 / 304.8, end.Z), end);
                t.Commit();
            }
            var cmd = Activator.CreateInstance(AddIn.Type("ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd.WaterBasemenFireHydrantCmd"));

            cmd.GetType().GetMethod("GetPipeCon").Invoke(cmd, new object[] { new List<Pipe> { run }, end, pipes, end.Z });

            var joined = run.ConnectorManager.Connectors.Cast<Connector>().Single(c => c.Origin.IsAlmostEqualTo(end)).AllRefs.Cast<Connector>();
            Assert.Contains(joined, c => c.Owner is FamilyInstance f && f.Symbol.FamilyName == "三通");
        }

        [Fact]
        public void ARouteWhoseLastLegCrossesAPipeBoxIsNotTakenAsClashFree()
        {
            // The command's own SetLastLine: the route's last line crosses a pipe box once (FightCount 0).
            XYZ P(double x, double y) => new XYZ(x, y, 0);
            var lines = new List<Line> { Line.CreateBound(P(0, 0), P(0, 10)), Line.CreateBound(P(0, 10), P(10, 10)) };
            var args = new object[] { lines, P(10, 10), new Dictionary<ElementId, List<Line>>(), new List<Line> { Line.CreateBound(P(5, 9), P(5, 11)) }, null,
                new UIApplication(new Autodesk.Revit.ApplicationServices.Application()).OpenAndActivateDocument(AddIn.Model(Model)).Document };
            var cmd = Activator.CreateInstance(AddIn.Type("ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd.WaterBasemenFireHydrantCmd"));

            Assert.False((bool)cmd.GetType().GetMethod("SetLastLine").Invoke(cmd, args));
        }

        [Fact]
        public void AOneLineRouteClashingBothWaysKeepsItsLineBetweenTheTwoConnectors()
        {
            // The command's own SetRoute: the route's one line crosses a pipe box whichever way it runs, so the connectors
            // from the start and to the end are added at its ends, and all three lines are kept, end to end.
            XYZ P(double x, double y) => new XYZ(x, y, 0);
            var args = new object[] { Line.CreateBound(P(0, 0), P(0, 5)), Line.CreateBound(P(10, 5), P(10, 10)), P(0, 0), P(10, 10),
                new Dictionary<ElementId, List<Line>>(), new List<Line> { Line.CreateBound(P(5, 4), P(5, 6)) },
                new List<Line> { Line.CreateBound(P(0, 5), P(10, 5)) }, false };
            var cmd = Activator.CreateInstance(AddIn.Type("ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd.WaterBasemenFireHydrantCmd"));

            cmd.GetType().GetMethod("SetRoute").Invoke(cmd, args);

            var route = (List<Line>)args[6];
            Assert.Equal(3, route.Count);
            for (int i = 1; i < route.Count; i++)
                Assert.True(route[i - 1].GetEndPoint(1).IsAlmostEqualTo(route[i].GetEndPoint(0)));
        }

        [Fact]
        public void AFailedInletRouteIsReportedAndTheRestOfTheBasementStays()
        {
            // South and north inlets: the two routes meet the risers on one line, so the run that
            // would join them into a ring is not found.
            var r = Run(AddIn.Model(Model), new[] { "122", "124" }, out _);

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Contains(r.Dialogs, d => d.Contains("进单体位置与地上立管之间的路由连接失败"));
            Assert.Equal(2, r.Added.Count(e => (string)e["name"] == "消火栓箱"));
            Assert.Equal(2, r.Added.Count(e => (string)e["class"] == "Pipe" && (int)e["level"] == B1));
        }
    }
}
