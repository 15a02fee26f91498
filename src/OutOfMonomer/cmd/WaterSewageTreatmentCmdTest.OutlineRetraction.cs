/*
 * Offsets the largest connected group of lines from the given curves by a distance in millimetres,
 * and returns that offset outline together with the other groups' lines unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule;
using ObnoRex.ResidentialWaterMonomer.UI;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.Residential;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle;
using ObnoRex.RevitCommon.ExpansionModule.JtRevitCustomClass;

namespace ObnoRex.ResidentialWaterMonomer.OutOfMonomer.cmd
{
    public partial class WaterSewageTreatmentCmdTest : YjBaseCommand
    {
        /// <summary>
        /// 收进方法
        /// </summary>
        public static List<Curve> RetractionMethod(double value, List<Curve> curves,double zValue)
        {
            List<Line> lines = WaterLine.GetLinesByCurves(curves);
            List<List<Line>> rvConnectingLines = JtLine.CombinationLine(lines);
            // Sorted ascending by count, so Last() is the group with the most lines; among equal
            // counts the later group wins because OrderBy is stable.
            rvConnectingLines = rvConnectingLines.OrderBy(x => x.Count).ToList();
            List<Curve> outCurves = WaterLine.GetCurvesByLines(rvConnectingLines.Last());
            SplitRectangle.HandleCurves(outCurves);
            // End-to-end order matters because CurveLoop.Append throws if a curve does not start
            // where the previous one ended.
            JtCurve.LineGroupSorting(outCurves, null, 0.001);
            CurveLoop outCurveLoop = new CurveLoop();
            outCurves.ForEach(x => outCurveLoop.Append(x));
            // The offset is given in millimetres, so 100 becomes about 0.328 feet; the -Z normal
            // decides which side the loop moves toward.
            List<Curve> outCurvesnew = CurveLoop.CreateViaOffset(outCurveLoop, JtUnitConversion.MmToFoot(value), XYZ.BasisZ.Negate()).ToList();
            foreach (List<Line> ls in rvConnectingLines)
            {
                // Groups equal to the largest one are skipped, since its offset version replaces
                // it.
                if (JtLine.IsEqual(ls, rvConnectingLines.Last()))
                {
                }
                else
                {
                    outCurvesnew.AddRange(ls);
                }
            }
            return outCurvesnew;
        }
    }
}
