using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common
{
    public static class PipeUtils
    {
        /// <summary>The id of the pipe's piping system type.</summary>
        public static ElementId GetPipingSystemType(Pipe pipe) => pipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).AsElementId();

        /// <summary>
        /// Inserts the valve into the pipe: the pipe is cut at the valve's two connectors, the pipe keeps
        /// the part before the valve, a copy takes the part after it, and with connect the valve's
        /// connectors are joined to both. Returns the copy (the part after the valve).
        /// </summary>
        public static Pipe InsertHPipeValve(Pipe pipe, Document document, FamilyInstance valve, bool connect)
        {
            var line = (Line)((LocationCurve)pipe.Location).Curve;
            XYZ start = line.GetEndPoint(0), end = line.GetEndPoint(1), d = line.Direction;
            var ends = valve.MEPModel.ConnectorManager.Connectors.Cast<Connector>().OrderBy(c => (c.Origin - start).DotProduct(d)).ToList();
            Connector first = ends.First(), last = ends.Last();
            XYZ cut0 = start + d * (first.Origin - start).DotProduct(d), cut1 = start + d * (last.Origin - start).DotProduct(d);
            var copy = (Pipe)document.GetElement(ElementTransformUtils.CopyElement(document, pipe.Id, XYZ.Zero).First());
            ((LocationCurve)pipe.Location).Curve = Line.CreateBound(start, cut0);
            ((LocationCurve)copy.Location).Curve = Line.CreateBound(cut1, end);
            if (connect)
            {
                pipe.ConnectorManager.Connectors.Cast<Connector>().OrderBy(c => c.Origin.DistanceTo(cut0)).First().ConnectTo(first);
                copy.ConnectorManager.Connectors.Cast<Connector>().OrderBy(c => c.Origin.DistanceTo(cut1)).First().ConnectTo(last);
            }
            return copy;
        }
    }
}
