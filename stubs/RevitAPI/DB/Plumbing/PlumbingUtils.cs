// Stand-in for the Revit API (Autodesk.Revit.DB.Plumbing): PlumbingUtils, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB.Plumbing
{
    public static class PlumbingUtils
    {
        /// <summary>
        /// Breaks the pipe at the point: the pipe keeps the part from its start to the point, and a
        /// new pipe of the same type, system, level and size takes the rest with the end's connections.
        /// Returns the new pipe's id.
        /// </summary>
        public static ElementId BreakCurve(Document document, ElementId pipeId, XYZ ptBreak)
        {
            var pipe = (Pipe)document.GetElement(pipeId);
            var line = (LocationCurve)pipe.Location;
            XYZ start = line.Curve.GetEndPoint(0), end = line.Curve.GetEndPoint(1);
            var end1 = pipe.ConnectorManager.Lookup(1);
            var links = new System.Collections.Generic.List<Connector>();
            foreach (Connector c in end1.AllRefs) { links.Add(c); end1.DisconnectFrom(c); }
            var second = Pipe.Create(document, pipe.SystemTypeId, pipe.GetTypeId(), pipe.LevelId, ptBreak, end);
            second.Diameter = pipe.Diameter;
            line.Curve = Line.CreateBound(start, ptBreak);
            foreach (var c in links) second.ConnectorManager.Lookup(1).ConnectTo(c);
            return second.Id;
        }
    }
}
