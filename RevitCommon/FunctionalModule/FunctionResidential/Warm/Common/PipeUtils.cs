using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common
{
    public static class PipeUtils
    {
        /// <summary>The pipe's first end that is not connected, or null.</summary>
        public static Connector GetNoConnectedCon(MEPCurve pipe) => pipe.ConnectorManager.Connectors.Cast<Connector>().FirstOrDefault(c => !c.IsConnected);

        /// <summary>The pipe type new heating pipes take: the first pipe type of the document.</summary>
        public static Autodesk.Revit.DB.Plumbing.PipeType GetDefaultPipeType(Document document) =>
            new FilteredElementCollector(document).OfClass(typeof(Autodesk.Revit.DB.Plumbing.PipeType)).Cast<Autodesk.Revit.DB.Plumbing.PipeType>().FirstOrDefault();

        /// <summary>
        /// Cuts the valve (a family instance with two connectors, placed on the pipe) into the pipe: the pipe is
        /// cut at the valve's connectors, its first part joined to the connector nearer its start, a new pipe (of
        /// the same type, system and size) from the other connector to the old end joined to the other. Returns the
        /// new pipe. connectEnds false leaves the parts unconnected.
        /// </summary>
        public static MEPCurve InsertHPipeValve(this MEPCurve pipe, Document document, FamilyInstance valve, bool connectEnds)
        {
            var curve = ((LocationCurve)pipe.Location).Curve;
            XYZ a = curve.GetEndPoint(0), b = curve.GetEndPoint(1);
            var ends = valve.MEPModel.ConnectorManager.Connectors.Cast<Connector>().OrderBy(c => c.Origin.DistanceTo(a)).ToList();
            var far = pipe.ConnectorManager.Lookup(1);
            var outer = far.AllRefs.Cast<Connector>().ToList();
            foreach (var o in outer) far.DisconnectFrom(o);
            var plumbingPipe = (Autodesk.Revit.DB.Plumbing.Pipe)pipe;
            var rest = Autodesk.Revit.DB.Plumbing.Pipe.Create(document, pipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).AsElementId(),
                plumbingPipe.PipeType.Id, pipe.LevelId, ends[ends.Count - 1].Origin, b);
            rest.Diameter = pipe.Diameter;
            ((LocationCurve)pipe.Location).Curve = Line.CreateBound(a, ends[0].Origin);
            foreach (var o in outer) rest.ConnectorManager.Lookup(1).ConnectTo(o);
            if (connectEnds)
            {
                pipe.ConnectorManager.Lookup(1).ConnectTo(ends[0]);
                rest.ConnectorManager.Lookup(0).ConnectTo(ends[ends.Count - 1]);
            }
            return rest;
        }
        /// <summary>The id of the pipe's piping system type.</summary>
        public static ElementId GetPipingSystemType(Pipe pipe) => pipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).AsElementId();

        /// <summary>Sets the pipe's diameter (feet).</summary>
        public static void SetPipeDiameter(MEPCurve pipe, double diameter) => pipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(diameter);
        /// <summary>
        /// Draws each vertical pipe seen in the plan as a circle of its diameter at its top end, in
        /// the line style named prefix + its piping system (made in the system's colour, kept in
        /// styles by name), and hides the vertical pipes in the plan.
        /// </summary>
        public static void VPipeHideAndCreateDiameterDetailCurve(ViewPlan viewPlan, Document document, ref System.Collections.Generic.Dictionary<string, GraphicsStyle> styles, string prefix)
        {
            var hidden = new System.Collections.Generic.List<ElementId>();
            Transaction t = document.IsModifiable ? null : new Transaction(document, "隐藏立管");
            t?.Start();
            foreach (Pipe pipe in new FilteredElementCollector(document, viewPlan.Id).OfClass(typeof(Pipe)).Cast<Pipe>().ToList())
            {
                if (!pipe.IsZMepCurve()) continue;
                double diameter = pipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).AsDouble();
                XYZ a = pipe.GetCurve().GetEndPoint(0), b = pipe.GetCurve().GetEndPoint(1);
                XYZ top = a.Z > b.Z ? a : b;
                DetailCurve curve = document.Create.NewDetailCurve(viewPlan, JtArc.CreateRound(top, diameter / 2));
                var system = document.GetElement(GetPipingSystemType(pipe)) as PipingSystemType;
                if (system != null)
                {
                    string name = prefix + system.Name;
                    if (!styles.TryGetValue(name, out GraphicsStyle style))
                    {
                        style = TagHelp.GetOrCreateGraphicsStyle(document, name, system.LineColor);
                        styles.Add(name, style);
                    }
                    curve.LineStyle = style;
                }
                hidden.Add(pipe.Id);
            }
            if (hidden.Count > 0) viewPlan.HideElements(hidden);
            t?.Commit();
        }

        /// <summary>The pipe's end connector at its other end from the connector.</summary>
        public static Connector GetOtherCon(MEPCurve pipe, Connector connector) =>
            pipe.ConnectorManager.Connectors.Cast<Connector>().Where(c => c.ConnectorType == ConnectorType.End && !c.Origin.IsAlmostEqualTo(connector.Origin)).OrderByDescending(c => c.Origin.DistanceTo(connector.Origin)).First();

        /// <summary>
        /// What is joined at the pipe's connector: the id of the fitting there, then the ids of the
        /// other elements that fitting joins (the pipe itself left out). Empty when nothing is joined.
        /// </summary>
        public static System.Collections.Generic.List<ElementId> GetConIdsByOnePipe(MEPCurve pipe, Connector connector)
        {
            var ids = new System.Collections.Generic.List<ElementId>();
            var fitting = connector.AllRefs.Cast<Connector>().Select(c => c.Owner).FirstOrDefault(o => o != null && o.Id != pipe.Id);
            if (fitting == null) return ids;
            ids.Add(fitting.Id);
            if (fitting is FamilyInstance instance && instance.MEPModel?.ConnectorManager != null)
                foreach (Connector c in instance.MEPModel.ConnectorManager.Connectors)
                    foreach (Connector r in c.AllRefs)
                        if (r.Owner != null && r.Owner.Id != pipe.Id && r.Owner.Id != fitting.Id && !ids.Contains(r.Owner.Id)) ids.Add(r.Owner.Id);
            return ids;
        }
    }
}
