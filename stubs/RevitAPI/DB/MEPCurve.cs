// Stand-in for the Revit API (Autodesk.Revit.DB): MEPCurve, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A straight run (pipe) along its location line, with a connector at each end.</summary>
    public class MEPCurve : Element, IConnectorOwner
    {
        private double diameter = 20 / 304.8;
        private ElementId systemTypeId = ElementId.InvalidElementId;
        private readonly List<Connector> ends;

        protected internal MEPCurve()
        {
            ends = new List<Connector> { new Connector(this, 0), new Connector(this, 1) };
            ConnectorManager = new ConnectorManager(this, ends);
        }

        public ConnectorManager ConnectorManager { get; }
        internal Curve Curve => ((LocationCurve)Location).Curve;

        /// <summary>Inner diameter in feet.</summary>
        public double Diameter { get => diameter; set { Touch(); diameter = value; } }
        public double Width => diameter;
        public double Height => diameter;

        public Level ReferenceLevel { get => Document.GetElement(LevelId) as Level; set => LevelId = value.Id; }
        public double LevelOffset => Curve.GetEndPoint(0).Z - (ReferenceLevel?.Elevation ?? 0);

        internal ElementId SystemTypeId { get => systemTypeId; set { Touch(); systemTypeId = value; } }
        /// <summary>The system the curve belongs to: one per system type, typed by it (none without a system type).</summary>
        public MEPSystem MEPSystem => systemTypeId == ElementId.InvalidElementId ? null : new MEPSystem { TypeId = systemTypeId, Document = Document };

        Connector IConnectorOwner.GetConnector(int index) => index >= 0 && index < ends.Count ? ends[index] : null;

        internal XYZ ConnectorOrigin(int index) => Curve.GetEndPoint(index);

        internal XYZ ConnectorDirection(int index)
        {
            var d = (Curve.GetEndPoint(1) - Curve.GetEndPoint(0)).Normalize();
            return index == 0 ? d.Negate() : d;
        }

        protected internal override BoundingBoxXYZ GetBox()
        {
            // The box is widened by the radius only in X and Y, so a horizontal pipe gets a box of
            // zero height; Revit's box holds the pipe's whole solid.
            XYZ a = Curve.GetEndPoint(0), b = Curve.GetEndPoint(1), r = new XYZ(diameter / 2, diameter / 2, 0);
            return new BoundingBoxXYZ
            {
                Min = new XYZ(System.Math.Min(a.X, b.X), System.Math.Min(a.Y, b.Y), System.Math.Min(a.Z, b.Z)) - r,
                Max = new XYZ(System.Math.Max(a.X, b.X), System.Math.Max(a.Y, b.Y), System.Math.Max(a.Z, b.Z)) + r
            };
        }

        protected internal override void AddBuiltInParameters(List<Parameter> list)
        {
            base.AddBuiltInParameters(list);
            list.Add(new Parameter(this, BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, "直径", StorageType.Double, () => diameter, v => diameter = (double)v) { IsLength = true });
            list.Add(new Parameter(this, BuiltInParameter.RBS_CURVE_DIAMETER_PARAM, "管径", StorageType.Double, () => diameter, v => diameter = (double)v) { IsLength = true });
            // Outer diameter is a fixed 1.2 times the inner one here and cannot be set; in Revit
            // it follows the pipe segment's sizes.
            list.Add(new Parameter(this, BuiltInParameter.RBS_PIPE_OUTER_DIAMETER, "外径", StorageType.Double, () => diameter * 1.2) { IsLength = true });
            list.Add(new Parameter(this, BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM, "系统类型", StorageType.ElementId, () => systemTypeId, v => systemTypeId = (ElementId)v));
            // Gives the system type's name here; in Revit this parameter holds the name of the
            // system the pipe belongs to.
            list.Add(new Parameter(this, BuiltInParameter.RBS_SYSTEM_NAME_PARAM, "系统名称", StorageType.String, () => Document?.GetElement(systemTypeId)?.Name));
            list.Add(new Parameter(this, BuiltInParameter.RBS_DUCT_PIPE_SYSTEM_ABBREVIATION_PARAM, "系统缩写", StorageType.String, () => (Document?.GetElement(systemTypeId) as MEPSystemType)?.Abbreviation));
            list.Add(new Parameter(this, BuiltInParameter.RBS_START_LEVEL_PARAM, "参照标高", StorageType.ElementId, () => LevelId, v => LevelId = (ElementId)v));
            list.Add(new Parameter(this, BuiltInParameter.RBS_OFFSET_PARAM, "偏移", StorageType.Double, () => LevelOffset, v =>
            {
                var dz = (double)v - LevelOffset;
                ((LocationCurve)Location).Curve = Curve.CreateTransformed(Transform.CreateTranslation(new XYZ(0, 0, dz)));
            }) { IsLength = true });
            list.Add(new Parameter(this, BuiltInParameter.CURVE_ELEM_LENGTH, "长度", StorageType.Double, () => Curve.Length) { IsLength = true });
            list.Add(new Parameter(this, BuiltInParameter.ELEM_FAMILY_PARAM, "族", StorageType.String, () => this is Plumbing.Pipe ? "管道类型" : "系统族"));
        }

        protected internal override void Read(JObject o)
        {
            base.Read(o);
            diameter = (double?)o["diameter"] ?? diameter;
            systemTypeId = ModelJson.Id(o["system"]);
            var cs = o["connectors"] as JArray;
            for (int i = 0; i < ends.Count; i++) ends[i].ReadLinks(cs?[i]?["links"]);
        }

        protected internal override void Write(JObject o)
        {
            base.Write(o);
            o["diameter"] = diameter;
            if (systemTypeId != ElementId.InvalidElementId) o["system"] = systemTypeId.IntegerValue;
            if (ends.Exists(c => c.links.Count > 0))
                o["connectors"] = new JArray(ends.ConvertAll(c => new JObject { ["links"] = c.WriteLinks() }));
        }

        internal override IEnumerable<Element> OnDeleting()
        {
            foreach (var c in ends) foreach (Connector other in c.AllRefs) c.DisconnectFrom(other);
            return base.OnDeleting();
        }

        /// <summary>Moves one end of the curve (the end the connector stands at).</summary>
        internal void SetConnectorOrigin(int index, XYZ point)
        {
            XYZ a = index == 0 ? point : Curve.GetEndPoint(0), b = index == 1 ? point : Curve.GetEndPoint(1);
            ((LocationCurve)Location).Curve = Line.CreateBound(a, b);
        }
    }
}
