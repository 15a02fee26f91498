using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.RevitCommon.Entity.RevitEnum;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.TubeWellPipes
{
    public static class TubePipes
    {
        /// <summary>The curve types of the trade (pipe types for water).</summary>
        public static List<MEPCurveType> AllPipeType(ProfessionType profession, Document document) =>
            new FilteredElementCollector(document).OfClass(typeof(PipeType)).Cast<MEPCurveType>().ToList();

        /// <summary>The system types of the family (cold and hot domestic water for supply).</summary>
        public static List<MEPSystemType> AllSystemType(WaterSystemType systemType, Document document) =>
            new FilteredElementCollector(document).OfClass(typeof(PipingSystemType)).Cast<PipingSystemType>()
                .Where(t => t.SystemClassification == PipeSystemType.DomesticColdWater || t.SystemClassification == PipeSystemType.DomesticHotWater)
                .Cast<MEPSystemType>().ToList();

        /// <summary>The line nearest the point in plan.</summary>
        public static Line GetNearLine(XYZ point, List<Line> lines) =>
            lines.OrderBy(l => l.Distance(new XYZ(point.X, point.Y, l.GetEndPoint(0).Z))).FirstOrDefault();
    }
}
