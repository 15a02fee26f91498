using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class SprinklerLayoutTests
    {
        private const double F = 304.8;

        /// <summary>The sprinkler heads the run added, by their point in mm ("x,y,z"), in order.</summary>
        private static IEnumerable<string> Heads(Example.RunResult r) =>
            r.Added.Where(e => (string)e["category"] == "OST_Sprinklers" && (string)e["class"] == "FamilyInstance")
                .Select(e => string.Join(",", e["point"].Select(v => System.Math.Round((double)v * F)))).OrderBy(s => s);

        [Fact]
        public void RectangularBasementRoomGetsAGridOfHeadsUnderTheSlabAbove()
        {
            var r = AddIn.Host.Run(AddIn.Model("sprinkler.json"), "FireSprinklerLayoutCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            // A 6000 x 4000 mm garage on B1 (-3600): a 2 x 2 grid; the heads hang at 1F (0) less the
            // 150 mm slab and 100 mm cover, i.e. 3350 mm above B1.
            var heads = Heads(r);
            Assert.Equal(new[] { "1800,1000,-250", "1800,2950,-250", "4200,1000,-250", "4200,2950,-250" }, heads);
        }

        [Fact]
        public void IrregularRoomIsSplitIntoBlocksAndEachBlockGetsItsHeads()
        {
            // An L-shaped room goes through the region split: the 7500 x 4000 mm block below (7500: two
            // gaps of 1950 from 1800 off the walls; 4000: 1100 off the walls, 1800 apart) and the 3000 x
            // 5500 mm wing on its side (3000: one head at the middle; 5500: 1800 off the walls, 1900
            // apart), all at the same mounting height as a rectangular room's.
            var r = AddIn.Host.Run(AddIn.Model("sprinkler-l.json"), "FireSprinklerLayoutCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            var heads = Heads(r);
            Assert.Equal(new[] { "1500,5800,-250", "1500,7700,-250", "1800,1100,-250", "1800,2900,-250",
                "3750,1100,-250", "3750,2900,-250", "5700,1100,-250", "5700,2900,-250" }, heads);
        }

        [Fact]
        public void SymmetricLShapedRoomWithEqualGapsBetweenItsBlocksGetsHeadsInBoth()
        {
            // Two arms 4000 mm wide and 7500 mm long: the wing (0-4000 x 0-7500) and the block beside it
            // (4000-7500 x 0-4000) face each other across two edge pairs 7500 mm apart, which the audit
            // keys on; the first pair is kept (the second added the same key and failed the run).
            var r = AddIn.Host.Run(AddIn.Model("sprinkler-lsym.json"), "FireSprinklerLayoutCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Equal(new[] { "1100,1800,-250", "1100,3750,-250", "1100,5700,-250", "2900,1800,-250", "2900,3750,-250",
                "2900,5700,-250", "5750,1100,-250", "5750,2900,-250" }, Heads(r));
        }

        private static System.Type LineConnectData => AddIn.Type("ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Cmd.LineConnectData");

        /// <summary>A point on B1 (-3600), given in mm.</summary>
        private static XYZ P(double x, double y) => new XYZ(x, y, -3600) / F;

        /// <summary>A run of the connection step: its line, ends, dry-pipe mark and the mains through its route end.</summary>
        private static object Run(XYZ start, XYZ end, string mark, params Line[] mains)
        {
            var data = System.Activator.CreateInstance(LineConnectData);
            LineConnectData.GetProperty("Line").SetValue(data, Line.CreateBound(start, end));
            LineConnectData.GetProperty("StartPoint").SetValue(data, start);
            LineConnectData.GetProperty("EndPoint").SetValue(data, end);
            LineConnectData.GetProperty("dryPipe").SetValue(data, System.Enum.Parse(AddIn.Type("ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Cmd.DryPipe"), mark));
            LineConnectData.GetProperty("DryPipeLines").SetValue(data, mains.ToList());
            return data;
        }

        private static object Get(object run, string property) => LineConnectData.GetProperty(property).GetValue(run);

        /// <summary>A line's ends in mm on the plan ("x,y>x,y").</summary>
        private static string Ends(Line line) => string.Join(">", new[] { line.GetEndPoint(0), line.GetEndPoint(1) }
            .Select(p => System.Math.Round(p.X * F) + "," + System.Math.Round(p.Y * F)));

        /// <summary>The connection step's PointToLine on the runs, in B1's plan (103) of the started command; the list it leaves.</summary>
        private static IList PointToLine(object cmd, UIDocument uidoc, params object[] runs)
        {
            var list = (IList)System.Activator.CreateInstance(typeof(List<>).MakeGenericType(LineConnectData));
            foreach (var run in runs)
                list.Add(run);
            var args = new object[] { list, uidoc.Document.GetElement(new ElementId(103)) };
            cmd.GetType().GetMethod("PointToLine").Invoke(cmd, args);
            return (IList)args[0];
        }

        [Fact]
        public void ShortRunFromAHeadMovesTheRunAcrossItsEndAndBridgesItOnlyWhereItLeavesItsOwnMain()
        {
            // The garage's heads placed, the connection step's PointToLine on three runs on B1: a far run with no
            // main through its route end (first in the list: the index the short run has among the short runs),
            // a 100 mm run from the head at 1800,1000, and a run across its end (y 1100) whose start, its route end,
            // is on a main along y at x 1000. The crossing run moves 150 mm away from the head; its start stays on
            // its own main, so no bridge is added and it keeps its dry-pipe mark.
            var (cmd, uidoc) = AddIn.Start("sprinkler.json", "FireSprinklerLayoutCmd");
            var crossing = Run(P(1000, 1100), P(3000, 1100), "spoint", Line.CreateBound(P(1000, 0), P(1000, 3000)));
            var list = PointToLine(cmd, uidoc, Run(P(5000, 5000), P(6000, 5000), "contain"), Run(P(1800, 1000), P(1800, 1100), "contain"), crossing);

            Assert.Equal(3, list.Count);
            Assert.Equal("1000,1250>3000,1250", Ends((Line)Get(crossing, "MoveLine")));
            Assert.Equal("spoint", Get(crossing, "dryPipe").ToString());
        }

        [Fact]
        public void ShortRunFromAHeadBridgesTheMovedRunFromItsRouteEndOnAMainAlongItToItsMovedEnd()
        {
            // The garage's heads placed, PointToLine on a 100 mm run from the head at 1800,1000 (the head at either
            // end of it) and a run across its end (y 1100) whose route end, at 1000,1100 (its start, spoint, or its
            // end, epoint), is on a main along x. The crossing run moves 150 mm away from the head, off its main, so a
            // bridge from its route end to its moved end is added; the bridge keeps its line and the run is contain.
            var (cmd, uidoc) = AddIn.Start("sprinkler.json", "FireSprinklerLayoutCmd");
            foreach (var headAtStart in new[] { true, false })
            {
                foreach (var mark in new[] { "spoint", "epoint" })
                {
                    var shortRun = headAtStart ? Run(P(1800, 1000), P(1800, 1100), "contain") : Run(P(1800, 1100), P(1800, 1000), "contain");
                    var main = Line.CreateBound(P(0, 1100), P(1000, 1100));
                    var crossing = mark == "spoint" ? Run(P(1000, 1100), P(3000, 1100), mark, main) : Run(P(3000, 1100), P(1000, 1100), mark, main);
                    var list = PointToLine(cmd, uidoc, shortRun, crossing);

                    Assert.Equal(3, list.Count);
                    Assert.Equal(mark == "spoint" ? "1000,1250>3000,1250" : "3000,1250>1000,1250", Ends((Line)Get(crossing, "MoveLine")));
                    Assert.Equal("contain", Get(crossing, "dryPipe").ToString());
                    var bridge = list[2];
                    Assert.Equal(mark, Get(bridge, "dryPipe").ToString());
                    Assert.Equal("1000,1100>1000,1250", Ends((Line)Get(bridge, "Line")));
                    var bridgeMoved = (Line)Get(bridge, "MoveLine");
                    Assert.Equal("1000,1100>1000,1250", bridgeMoved == null ? "none" : Ends(bridgeMoved));
                }
            }
        }

        [Fact]
        public void RunJoinedToTheEndOfAMovedRunIsStretchedFromItsFarEndWhicheverWayItIsDrawn()
        {
            // The garage's heads placed, the connection step's PointToLine on four runs on B1: a 100 mm run from the
            // head at 1800,1000, a run across its end (y 1100, no main) that moves 150 mm away from the head, and two
            // runs along x 3000 off that run's end at 3000,1100: one drawn up to it (its end 1), one drawn from it
            // (its end 0). Each keeps its far end and is rejoined to the moved run's end at 3000,1250.
            var (cmd, uidoc) = AddIn.Start("sprinkler.json", "FireSprinklerLayoutCmd");
            var crossing = Run(P(1000, 1100), P(3000, 1100), "none");
            var up = Run(P(3000, 0), P(3000, 1100), "none");
            var away = Run(P(3000, 1100), P(3000, 2000), "none");
            PointToLine(cmd, uidoc, Run(P(1800, 1000), P(1800, 1100), "none"), crossing, up, away);

            Assert.Equal("1000,1250>3000,1250", Ends((Line)Get(crossing, "MoveLine")));
            Assert.Equal("3000,0>3000,1250", Ends((Line)Get(up, "MoveLine")));
            Assert.Equal("3000,2000>3000,1250", Ends((Line)Get(away, "MoveLine")));
        }

        [Fact]
        public void EachShortRunFromAHeadMovesItsRunWhenTheOneBeforeItWasRejoinedToItsOwnMovedRun()
        {
            // The garage's heads placed, PointToLine on two 100 mm runs up from the heads at 1800,1000 and 1800,2950,
            // each with a run along x starting at its end. The first run's move rejoins that short run itself to
            // the moved run; the second short run is still handled and its run moves too.
            var (cmd, uidoc) = AddIn.Start("sprinkler.json", "FireSprinklerLayoutCmd");
            var second = Run(P(1800, 2950), P(1800, 3050), "none");
            var crossing = Run(P(1800, 3050), P(3000, 3050), "none");
            PointToLine(cmd, uidoc, Run(P(1800, 1000), P(1800, 1100), "none"), Run(P(1800, 1100), P(3000, 1100), "none"), second, crossing);

            Assert.Equal("1800,3200>3000,3200", Get(crossing, "MoveLine") is Line moved ? Ends(moved) : "none");
            Assert.Equal("1800,2950>1800,3200", Ends((Line)Get(second, "MoveLine")));
        }

        [Fact]
        public void EveryLineOfANetworkOfMoreThanFiftyLinesIsSized()
        {
            // The garage's heads placed, the pipe sizing on a comb of 60 lines on B1: a main of 30 runs of 200 mm
            // along y 5000 and a 300 mm branch up from each run's far end. Each line is sized; the last branch,
            // a line of its own head, takes 25 mm.
            var (cmd, uidoc) = AddIn.Start("sprinkler.json", "FireSprinklerLayoutCmd");
            var lines = new List<Line>();
            for (int i = 0; i < 30; i++)
            {
                lines.Add(Line.CreateBound(P(200 * i, 5000), P(200 * i + 200, 5000)));
                lines.Add(Line.CreateBound(P(200 * i + 200, 5000), P(200 * i + 200, 5300)));
            }
            var sizes = (Dictionary<Line, double>)cmd.GetType().GetMethod("CalculatePipe").Invoke(cmd, new object[] { lines, lines[0] });

            Assert.Equal(60, sizes.Count);
            Assert.Equal(25, sizes[lines[59]]);
        }

        [Fact]
        public void CorridorBoundedOnlyByRoomSeparationLinesIsRoutedFromTheRiserToItsBranch()
        {
            // The garage as a corridor (走道) drawn by room-separation lines, its walls still in the plan: the
            // corridor route takes the clearance of the plan's thinnest wall (200 mm), offsets the branch at
            // y 1000 by 300 mm and runs to it from the riser at 150,150.
            var model = AddIn.ModelWith("sprinkler.json", m =>
            {
                AddIn.Element(m, 106)["parameters"]["CONSTRUCTION_TYPE_THICKNESS"] = 200 / F;
                var room = AddIn.Element(m, 111);
                room["name"] = "走道";
                foreach (var seg in room["boundary"][0]) ((Newtonsoft.Json.Linq.JObject)seg).Remove("wall");
            });
            var (cmd, uidoc) = AddIn.Start(model, "FireSprinklerLayoutCmd");
            var view = uidoc.Document.GetElement(new ElementId(103));
            var branch = Line.CreateBound(P(1800, 1000), P(4200, 1000));
            var map = cmd.GetType().GetMethod("ObtainMaxBorderLine").Invoke(cmd, new object[] { view, P(150, 150) });
            var route = (List<Line>)cmd.GetType().GetMethod("CorridorPipeRoute").Invoke(cmd,
                new object[] { P(150, 150), view, new List<List<Line>> { new List<Line> { branch } }, new List<Line> { branch }, map });

            Assert.Equal(new[] { "1800,1300>4200,1300", "150,150>1725,150", "1725,150>1725,1300", "1725,1300>1800,1300" }, route.Select(Ends));
        }
    }
}
