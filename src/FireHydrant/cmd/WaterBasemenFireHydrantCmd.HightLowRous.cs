/*
 * Lays out two pipe runs between two walls. From one chosen end of each wall, it places two inlet
 * points, moves them inside the room outline, and routes lines between the inlets in both possible
 * pairings. HightLowRous scores the straight pairing and the crossed pairing with FightCount,
 * after AdjustOverlapLine has reshaped each. It then builds G and D pipes from the lower-scoring
 * pairing, with end pipes at each wall. GetInletPoint places the inlets and GetLines runs the path
 * search. All methods share the instance fields Doc, routClass, gMEPSystemType, mEPSystemType and
 * mEPCurveType.
 */
#region Namespaces

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using DesignTaskBook2018;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.ExpansionModule.Csharp;
using ObnoRex.RevitCommon.ExpansionModule.Revit;
using ObnoRex.RevitCommon.ExpansionModule.SharedParameter;
using ObnoRex.RevitCommon.FunctionalModule.Filter;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.GeometricTopology;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.ToolSelect;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.FunctionalModule.SharedParameter;
using ObnoRex.RevitCommon.Tools;

using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Utils;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.WaterModeLSelect;

using ObnoRex.ResidentialWaterMonomer;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.uis;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.model;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.utils;
using ObnoRex.ResidentialWaterMonomer.utils;
using ObnoRex.InterLayer.Interface.Revit;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric.SelectMode;

using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows;
using System.Data;
#endregion
namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    public partial class WaterBasemenFireHydrantCmd : YjBaseCommand
    {
        public void HightLowRous(Wall getWall1, Wall getWall2, RoutClass routClass, List<Pipe> GPipes, List<Pipe> DPipes, out List<Line> dLines, out List<Line> gLines, out List<Pipe> allDPipe)
        {
            // The outputs are created empty first so every path assigns them. dLines and gLines
            // later receive the chosen line sets after PipeToLinesRou, and allDPipe receives only
            // the D-system pipes.
            dLines = new List<Line>();
            gLines = new List<Line>();
            allDPipe = new List<Pipe>();
            Line wall1Line1 = getWall1.GetCurve().GetLine();
            XYZ base1Point = wall1Line1.GetEndPoint(0);
            Line wall2Line1 = getWall2.GetCurve().GetLine();
            // Tessellating a Revit Line yields its two endpoints, so base2Point is the end of
            // wall2 that GetFarPointByPoint picks relative to wall1's start. base1Point1 is the
            // end of wall1 picked relative to base2Point, and inlets are measured from these two
            // ends.
            XYZ base2Point = base1Point.GetFarPointByPoint(wall2Line1.Tessellate().ToList());
            XYZ base1Point1 = base2Point.GetFarPointByPoint(wall1Line1.Tessellate().ToList());
            XYZ inlet1Point1, inlet1Point2;
            GetInletPoint(wall1Line1, base1Point1, out inlet1Point1, out inlet1Point2);
            XYZ inlet2Point1, inlet2Point2;
            GetInletPoint(wall2Line1, base2Point, out inlet2Point1, out inlet2Point2);
            // The inlets lie on the wall lines, so each is moved inside routClass.newRoomCurves
            // before path search. The unmoved points are still passed to GetLines for the route's
            // end points.
            XYZ inlet1Point1Move = SafePath.MoveInBounds(routClass.newRoomCurves, inlet1Point1);
            XYZ inlet1Point2Move = SafePath.MoveInBounds(routClass.newRoomCurves, inlet1Point2);
            XYZ inlet2Point1Move = SafePath.MoveInBounds(routClass.newRoomCurves, inlet2Point1);
            XYZ inlet2Point2Move = SafePath.MoveInBounds(routClass.newRoomCurves, inlet2Point2);
            // Straight pairing: wall1's first inlet joins wall2's first inlet, and second joins
            // second. AdjustOverlapLine then reworks set A by reference against set B, using
            // wall2's first inlet.
            List<Line> dLinesA = GetLines(inlet1Point1Move, inlet2Point1Move, inlet1Point1, inlet2Point1, getWall1, getWall2, wall1Line1, wall2Line1);
            List<Line> dLinesB = GetLines(inlet1Point2Move, inlet2Point2Move, inlet1Point2, inlet2Point2, getWall1, getWall2, wall1Line1, wall2Line1);
            AdjustOverlapLine(ref dLinesA, routClass.wallLevelz, dLinesB, routClass.newRoomCurves, inlet2Point1, routClass.wallViewPlan);
            // Crossed pairing: wall1's first inlet joins wall2's second inlet and vice versa. It
            // is adjusted the same way, with wall2's second inlet as the reference point.
            List<Line> gLinesA = GetLines(inlet1Point1Move, inlet2Point2Move, inlet1Point1, inlet2Point2, getWall1, getWall2, wall1Line1, wall2Line1);
            List<Line> gLinesB = GetLines(inlet1Point2Move, inlet2Point1Move, inlet1Point2, inlet2Point1, getWall1, getWall2, wall1Line1, wall2Line1);
            AdjustOverlapLine(ref gLinesA, routClass.wallLevelz, gLinesB, routClass.newRoomCurves, inlet2Point2, routClass.wallViewPlan);
            int dLinesFightCount = FightCount(dLinesA, dLinesB);
            int gLinesFightCount = FightCount(gLinesA, gLinesB);
            // The pairing with the smaller FightCount is built. For example, straight 3 against
            // crossed 1 enters this branch with the crossed sets, while a tie such as 2 against 2
            // falls to the else branch with the straight sets.
            if (dLinesFightCount > gLinesFightCount)
            {
                Line gfLine = gLinesA.FirstOrDefault();
                Line glLine = gLinesA.LastOrDefault();
                // This drops the first and last segments, and any segment equal to either within
                // 0.01, because the ends at the walls are handled by GetOutPipe from the first and
                // last created pipes.
                List<Line> gLinesC = gLinesA.Where(x => !x.IsEqual(gfLine, 0.01) && !x.IsEqual(glLine, 0.01)).ToList();
                // Set A becomes pipes of gMEPSystemType and set B below becomes pipes of
                // mEPSystemType, both placed at routClass.pipeLevel and routClass.offset.
                List<Pipe> gpipesC = FireHydrantUtil.CreatePipes(Doc, gLinesC, gMEPSystemType, mEPCurveType, routClass.pipeLevel, routClass.offset);
                Pipe gpipes1 = gpipesC.FirstOrDefault();
                Pipe gpipesN = gpipesC.LastOrDefault();
                Pipe gpipes0, gpipes11;
                // The start pipe is passed with wall1 and true, the end pipe with wall2 and false.
                // Any extra pipe returned through out is added to the run so that PipeToLinesRou
                // sees it.
                gpipes0 = GetOutPipe(Doc, gpipes1, getWall1, out gpipes11, true);
                Pipe gpipesN0, gpipesN1;
                gpipesN0 = GetOutPipe(Doc, gpipesN, getWall2, out gpipesN1, false);
                if (gpipes11 != null)
                {
                    gpipesC.Add(gpipes11);
                }
                if (gpipesN1 != null)
                {
                    gpipesC.Add(gpipesN1);
                }
                // Each end pipe's connector 1 origin goes to SetPipeConOrign with
                // routClass.wallLevelz. At the wall2 end, the direction comes from the last inner
                // pipe gpipesN rather than from gpipesN0.
                SetPipeConOrign(gpipes0, MEPCurveLinkUtils.GetMepCurveConnector(gpipes0, 1).Origin, routClass.wallLevelz, gpipes0.GetCurve().GetLine().Direction);
                SetPipeConOrign(gpipesN0, MEPCurveLinkUtils.GetMepCurveConnector(gpipesN0, 1).Origin, routClass.wallLevelz, gpipesN.GetCurve().GetLine().Direction);

                Line dfLine = gLinesB.FirstOrDefault();
                Line dlLine = gLinesB.LastOrDefault();
                List<Line> dLinesC = gLinesB.Where(x => !x.IsEqual(dfLine, 0.01) && !x.IsEqual(dlLine, 0.01)).ToList();
                List<Pipe> dpipesC = FireHydrantUtil.CreatePipes(Doc, dLinesC, mEPSystemType, mEPCurveType, routClass.pipeLevel, routClass.offset);
                Pipe dpipes1 = dpipesC.FirstOrDefault();
                Pipe dpipesN = dpipesC.LastOrDefault();
                Pipe dpipes0, dpipes11;
                dpipes0 = GetOutPipe(Doc, dpipes1, getWall1, out dpipes11, true);
                Pipe dpipesN0, dpipesN1;
                dpipesN0 = GetOutPipe(Doc, dpipesN, getWall2, out dpipesN1, false);
                if (dpipes11 != null)
                {
                    dpipesC.Add(dpipes11);
                }
                if (dpipesN1 != null)
                {
                    dpipesC.Add(dpipesN1);
                }
                SetPipeConOrign(dpipes0, MEPCurveLinkUtils.GetMepCurveConnector(dpipes0, 1).Origin, routClass.wallLevelz, dpipes0.GetCurve().GetLine().Direction);
                SetPipeConOrign(dpipesN0, MEPCurveLinkUtils.GetMepCurveConnector(dpipesN0, 1).Origin, routClass.wallLevelz, dpipesN.GetCurve().GetLine().Direction);
                // PipeToLinesRou takes a copy of the pipe list and may change both that list and
                // the line set by reference, so the outputs below read the updated sets.
                List<Pipe> gpipesA = new List<Pipe>();
                gpipesA.AddRange(gpipesC);
                PipeToLinesRou(GPipes, ref gLinesA, routClass, ref gpipesA, gMEPSystemType);
                List<Pipe> dpipesA = new List<Pipe>();
                dpipesA.AddRange(dpipesC);
                PipeToLinesRou(DPipes, ref gLinesB, routClass, ref dpipesA, mEPSystemType);

                // In this branch the crossed sets are returned: set B as dLines and set A as
                // gLines.
                dLines.AddRange(gLinesB);
                gLines.AddRange(gLinesA);
                allDPipe.AddRange(dpipesA);
            }
            else
            {
                // These are the same steps as the first branch, but on the straight sets: dLinesA
                // feeds the G system and dLinesB the D system.
                Line gfLine = dLinesA.FirstOrDefault();
                Line glLine = dLinesA.LastOrDefault();
                List<Line> gLinesC = dLinesA.Where(x => !x.IsEqual(gfLine, 0.01) && !x.IsEqual(glLine, 0.01)).ToList();
                List<Pipe> gpipesC = FireHydrantUtil.CreatePipes(Doc, gLinesC, gMEPSystemType, mEPCurveType, routClass.pipeLevel, routClass.offset);
                Pipe gpipes1 = gpipesC.FirstOrDefault();
                Pipe gpipesN = gpipesC.LastOrDefault();
                Pipe gpipes0, gpipes11;
                gpipes0 = GetOutPipe(Doc, gpipes1, getWall1, out gpipes11, true);
                Pipe gpipesN0, gpipesN1;
                gpipesN0 = GetOutPipe(Doc, gpipesN, getWall2, out gpipesN1, false);
                if (gpipes11 != null)
                {
                    gpipesC.Add(gpipes11);
                }
                if (gpipesN1 != null)
                {
                    gpipesC.Add(gpipesN1);
                }
                SetPipeConOrign(gpipes0, MEPCurveLinkUtils.GetMepCurveConnector(gpipes0, 1).Origin, routClass.wallLevelz, gpipes0.GetCurve().GetLine().Direction);
                SetPipeConOrign(gpipesN0, MEPCurveLinkUtils.GetMepCurveConnector(gpipesN0, 1).Origin, routClass.wallLevelz, gpipesN.GetCurve().GetLine().Direction);

                Line dfLine = dLinesB.FirstOrDefault();
                Line dlLine = dLinesB.LastOrDefault();
                List<Line> dLinesC = dLinesB.Where(x => !x.IsEqual(dfLine, 0.01) && !x.IsEqual(dlLine, 0.01)).ToList();
                List<Pipe> dpipesC = FireHydrantUtil.CreatePipes(Doc, dLinesC, mEPSystemType, mEPCurveType, routClass.pipeLevel, routClass.offset);
                Pipe dpipes1 = dpipesC.FirstOrDefault();
                Pipe dpipesN = dpipesC.LastOrDefault();
                Pipe dpipes0, dpipes11;
                dpipes0 = GetOutPipe(Doc, dpipes1, getWall1, out dpipes11, true);
                Pipe dpipesN0, dpipesN1;
                dpipesN0 = GetOutPipe(Doc, dpipesN, getWall2, out dpipesN1, false);
                if (dpipes11 != null)
                {
                    dpipesC.Add(dpipes11);
                }
                if (dpipesN1 != null)
                {
                    dpipesC.Add(dpipesN1);
                }
                SetPipeConOrign(dpipes0, MEPCurveLinkUtils.GetMepCurveConnector(dpipes0, 1).Origin, routClass.wallLevelz, dpipes0.GetCurve().GetLine().Direction);
                SetPipeConOrign(dpipesN0, MEPCurveLinkUtils.GetMepCurveConnector(dpipesN0, 1).Origin, routClass.wallLevelz, dpipesN.GetCurve().GetLine().Direction);

                List<Pipe> gpipesA = new List<Pipe>();
                gpipesA.AddRange(gpipesC);
                PipeToLinesRou(GPipes, ref dLinesA, routClass, ref gpipesA, gMEPSystemType);
                List<Pipe> dpipesA = new List<Pipe>();
                dpipesA.AddRange(dpipesC);
                PipeToLinesRou(DPipes, ref dLinesB, routClass, ref dpipesA, mEPSystemType);

                // The straight sets are returned: B as dLines and A as gLines.
                dLines.AddRange(dLinesB);
                gLines.AddRange(dLinesA);
                allDPipe.AddRange(dpipesA);
            }
        }
        /// <summary>
        /// 获取供排水流线集合
        /// </summary>
        /// <param name="inlet1Point1Move"></param>
        /// <param name="inlet2Point1Move"></param>
        /// <param name="inlet1Point1"></param>
        /// <param name="inlet2Point1"></param>
        /// <param name="getWall1"></param>
        /// <param name="getWall2"></param>
        /// <param name="wall1Line1"></param>
        /// <param name="wall2Line1"></param>
        /// <returns></returns>
        public List<Line> GetLines(XYZ inlet1Point1Move, XYZ inlet2Point1Move, XYZ inlet1Point1, XYZ inlet2Point1, Wall getWall1, Wall getWall2, Line wall1Line1, Line wall2Line1)
        {
            // The search reads the instance field routClass, not an argument, for pointGroups1 and
            // minClearWidth, so that field must be set before the call. The path runs between the
            // moved inlets.
            List<AstirsLine> astirsLines1 = SafePath.GetPath(Doc, inlet1Point1Move, inlet2Point1Move, routClass.pointGroups1, routClass.minClearWidth);
            List<Line> dLines1 = FireHydrantUtil.GetNewLines(astirsLines1);
            // The path's end points are set using the unmoved inlets on the wall lines.
            WaterLine.SetLinesFirstAndlast(ref dLines1, inlet1Point1, inlet2Point1);
            // When the first segment runs in the same normalized direction as wall1, SetLines
            // reworks the set against wall1 at its inlet. The last segment is checked against
            // wall2 in the same way.
            if (JtXYZ.IsVectorsEqual(dLines1.First().Direction.GetNormal(), wall1Line1.Direction.GetNormal()))
                SetLines(getWall1, wall1Line1, inlet1Point1, ref dLines1);
            if (JtXYZ.IsVectorsEqual(dLines1.Last().Direction.GetNormal(), wall2Line1.Direction.GetNormal()))
                SetLines(getWall2, wall2Line1, inlet2Point1, ref dLines1);
            return dLines1;
        }

        /// <summary>
        /// 去点两个接入点
        /// </summary>
        /// <param name="wall1Line1"></param>
        /// <param name="basePoint"></param>
        /// <param name="inlet1Point1"></param>
        /// <param name="inlet1Point2"></param>
        public void GetInletPoint(Line wall1Line1, XYZ basePoint, out XYZ inlet1Point1, out XYZ inlet1Point2)
        {
            inlet1Point1 = null;
            inlet1Point2 = null;
            XYZ point0 = wall1Line1.GetEndPoint(0);
            XYZ vector1 = JtXYZ.GetNormal(wall1Line1.Direction);
            // If basePoint is the wall line's start within 0.001, the points step forward along
            // the line. Otherwise basePoint is treated as the other end and the points step
            // backward.
            if (basePoint.IsEqual(point0, 0.001))
            {
                // Inlets sit 250 mm from the base end and 200 mm apart, converted to feet. For
                // example, from a start at the origin on a line along +X, inlet1Point1 lands at
                // 250 mm and inlet1Point2 at 450 mm.
                inlet1Point1 = JtXYZ.GetExtendPoint(basePoint, vector1, JtUnitConversion.MmToFoot(250));
                inlet1Point2 = JtXYZ.GetExtendPoint(inlet1Point1, vector1, JtUnitConversion.MmToFoot(200));
            }
            else
            {
                // Measured from the end of that same line, the points land 250 mm and 450 mm back
                // from it, so in both cases they step from the base end toward the other end.
                inlet1Point1 = JtXYZ.GetExtendPoint(basePoint, vector1.Negate(), JtUnitConversion.MmToFoot(250));
                inlet1Point2 = JtXYZ.GetExtendPoint(inlet1Point1, vector1.Negate(), JtUnitConversion.MmToFoot(200));
            }
        }
    }
}
