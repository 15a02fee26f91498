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

        [Fact]
        public void ShortRunFromAHeadMovesTheRunAcrossItsEndAndBridgesItOnlyWhereItLeavesItsOwnMain()
        {
            // The garage's heads placed, the connection step's PointToLine on three runs on B1: a far run with no
            // main through its route end (first in the list: the index the short run has among the short runs),
            // a 100 mm run from the head at 1800,1000, and a run across its end (y 1100) whose start, its route end,
            // is on a main along y at x 1000. The crossing run moves 150 mm away from the head; its start stays on
            // its own main, so no bridge is added and it keeps its dry-pipe mark.
            var (cmd, uidoc) = AddIn.Start("sprinkler.json", "FireSprinklerLayoutCmd");
            var doc = uidoc.Document;
            var dataType = AddIn.Type("ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Cmd.LineConnectData");
            var dryPipe = AddIn.Type("ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Cmd.DryPipe");
            XYZ P(double x, double y) => new XYZ(x, y, -3600) / F;
            object Data(XYZ start, XYZ end, string mark, params Line[] mains)
            {
                var data = System.Activator.CreateInstance(dataType);
                dataType.GetProperty("Line").SetValue(data, Line.CreateBound(start, end));
                dataType.GetProperty("StartPoint").SetValue(data, start);
                dataType.GetProperty("EndPoint").SetValue(data, end);
                dataType.GetProperty("dryPipe").SetValue(data, System.Enum.Parse(dryPipe, mark));
                dataType.GetProperty("DryPipeLines").SetValue(data, mains.ToList());
                return data;
            }
            var list = (IList)System.Activator.CreateInstance(typeof(List<>).MakeGenericType(dataType));
            list.Add(Data(P(5000, 5000), P(6000, 5000), "contain"));
            list.Add(Data(P(1800, 1000), P(1800, 1100), "contain"));
            var crossing = Data(P(1000, 1100), P(3000, 1100), "spoint", Line.CreateBound(P(1000, 0), P(1000, 3000)));
            list.Add(crossing);
            var args = new object[] { list, doc.GetElement(new ElementId(103)) };
            cmd.GetType().GetMethod("PointToLine").Invoke(cmd, args);

            list = (IList)args[0];
            Assert.Equal(3, list.Count);
            var moved = (Line)dataType.GetProperty("MoveLine").GetValue(crossing);
            Assert.Equal("1000,1250>3000,1250", string.Join(">", new[] { moved.GetEndPoint(0), moved.GetEndPoint(1) }
                .Select(p => System.Math.Round(p.X * F) + "," + System.Math.Round(p.Y * F))));
            Assert.Equal("spoint", dataType.GetProperty("dryPipe").GetValue(crossing).ToString());
        }

        [Fact]
        public void ShortRunFromAHeadBridgesTheMovedRunFromItsRouteEndOnAMainAlongItToItsMovedEnd()
        {
            // The garage's heads placed, PointToLine on a 100 mm run from the head at 1800,1000 (the head at either
            // end of it) and a run across its end (y 1100) whose route end, at 1000,1100 (its start, spoint, or its
            // end, epoint), is on a main along x. The crossing run moves 150 mm away from the head, off its main, so a
            // bridge from its route end to its moved end is added; the bridge keeps its line and the run is contain.
            var (cmd, uidoc) = AddIn.Start("sprinkler.json", "FireSprinklerLayoutCmd");
            var doc = uidoc.Document;
            var dataType = AddIn.Type("ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Cmd.LineConnectData");
            var dryPipe = AddIn.Type("ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Cmd.DryPipe");
            XYZ P(double x, double y) => new XYZ(x, y, -3600) / F;
            object Data(XYZ start, XYZ end, string mark, params Line[] mains)
            {
                var data = System.Activator.CreateInstance(dataType);
                dataType.GetProperty("Line").SetValue(data, Line.CreateBound(start, end));
                dataType.GetProperty("StartPoint").SetValue(data, start);
                dataType.GetProperty("EndPoint").SetValue(data, end);
                dataType.GetProperty("dryPipe").SetValue(data, System.Enum.Parse(dryPipe, mark));
                dataType.GetProperty("DryPipeLines").SetValue(data, mains.ToList());
                return data;
            }
            string Ends(Line line) => string.Join(">", new[] { line.GetEndPoint(0), line.GetEndPoint(1) }
                .Select(p => System.Math.Round(p.X * F) + "," + System.Math.Round(p.Y * F)));
            foreach (var headAtStart in new[] { true, false })
            {
                foreach (var mark in new[] { "spoint", "epoint" })
                {
                    var list = (IList)System.Activator.CreateInstance(typeof(List<>).MakeGenericType(dataType));
                    list.Add(headAtStart ? Data(P(1800, 1000), P(1800, 1100), "contain") : Data(P(1800, 1100), P(1800, 1000), "contain"));
                    var main = Line.CreateBound(P(0, 1100), P(1000, 1100));
                    var crossing = mark == "spoint" ? Data(P(1000, 1100), P(3000, 1100), mark, main) : Data(P(3000, 1100), P(1000, 1100), mark, main);
                    list.Add(crossing);
                    var args = new object[] { list, doc.GetElement(new ElementId(103)) };
                    cmd.GetType().GetMethod("PointToLine").Invoke(cmd, args);

                    list = (IList)args[0];
                    Assert.Equal(3, list.Count);
                    Assert.Equal(mark == "spoint" ? "1000,1250>3000,1250" : "3000,1250>1000,1250", Ends((Line)dataType.GetProperty("MoveLine").GetValue(crossing)));
                    Assert.Equal("contain", dataType.GetProperty("dryPipe").GetValue(crossing).ToString());
                    var bridge = list[2];
                    Assert.Equal(mark, dataType.GetProperty("dryPipe").GetValue(bridge).ToString());
                    Assert.Equal("1000,1100>1000,1250", Ends((Line)dataType.GetProperty("Line").GetValue(bridge)));
                    var bridgeMoved = (Line)dataType.GetProperty("MoveLine").GetValue(bridge);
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
            var doc = uidoc.Document;
            var dataType = AddIn.Type("ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Cmd.LineConnectData");
            var dryPipe = AddIn.Type("ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Cmd.DryPipe");
            XYZ P(double x, double y) => new XYZ(x, y, -3600) / F;
            object Data(XYZ start, XYZ end)
            {
                var data = System.Activator.CreateInstance(dataType);
                dataType.GetProperty("Line").SetValue(data, Line.CreateBound(start, end));
                dataType.GetProperty("StartPoint").SetValue(data, start);
                dataType.GetProperty("EndPoint").SetValue(data, end);
                dataType.GetProperty("dryPipe").SetValue(data, System.Enum.Parse(dryPipe, "none"));
                dataType.GetProperty("DryPipeLines").SetValue(data, new List<Line>());
                return data;
            }
            string Moved(object data)
            {
                var line = (Line)dataType.GetProperty("MoveLine").GetValue(data);
                return string.Join(">", new[] { line.GetEndPoint(0), line.GetEndPoint(1) }
                    .Select(p => System.Math.Round(p.X * F) + "," + System.Math.Round(p.Y * F)));
            }
            var list = (IList)System.Activator.CreateInstance(typeof(List<>).MakeGenericType(dataType));
            list.Add(Data(P(1800, 1000), P(1800, 1100)));
            var crossing = Data(P(1000, 1100), P(3000, 1100));
            list.Add(crossing);
            var up = Data(P(3000, 0), P(3000, 1100));
            list.Add(up);
            var away = Data(P(3000, 1100), P(3000, 2000));
            list.Add(away);
            var args = new object[] { list, doc.GetElement(new ElementId(103)) };
            cmd.GetType().GetMethod("PointToLine").Invoke(cmd, args);

            Assert.Equal("1000,1250>3000,1250", Moved(crossing));
            Assert.Equal("3000,0>3000,1250", Moved(up));
            Assert.Equal("3000,2000>3000,1250", Moved(away));
        }
    }
}
