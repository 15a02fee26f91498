// Stand-in for the Revit API (Autodesk.Revit.DB): Connector, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Plumbing;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// A piping end of an element. Its place comes from its owner (a pipe's curve end, or a family
    /// connector moved by the instance's placement); links to other connectors are kept on both sides.
    /// </summary>
    public class Connector
    {
        internal readonly List<(int owner, int index)> links = new List<(int, int)>();

        internal Connector(Element owner, int index) { Owner = owner; Id = index; }

        public Element Owner { get; }
        public int Id { get; }
        public ConnectorType ConnectorType => ConnectorType.End;
        public ConnectorManager ConnectorManager => Owner is MEPCurve c ? c.ConnectorManager : (Owner as FamilyInstance)?.MEPModel?.ConnectorManager;
        public bool IsValidObject => Owner.IsValidObject;

        /// <summary>Position and direction in the family's own coordinates (family instances only).</summary>
        internal XYZ LocalOrigin { get; set; } = XYZ.Zero;
        internal XYZ LocalDirection { get; set; } = XYZ.BasisZ;
        internal double LocalRadius { get; set; } = 20 / 304.8 / 2;
        internal PipeSystemType LocalSystemType { get; set; } = PipeSystemType.UndefinedSystemType;
        /// <summary>For a connector of a family's array: the integer parameter that counts the array and the count from which this connector is there.</summary>
        internal (string parameter, int count)? ShownFrom { get; set; }
        public FlowDirectionType Direction { get; internal set; } = FlowDirectionType.Bidirectional;

        public XYZ Origin
        {
            get => Owner is MEPCurve c ? c.ConnectorOrigin(Id) : ((FamilyInstance)Owner).GetTransform().OfPoint(LocalOrigin);
            set { if (Owner is MEPCurve c) c.SetConnectorOrigin(Id, value); else throw new Exceptions.InvalidOperationException("Only a curve's connector can be moved."); }
        }

        /// <summary>BasisZ points out of the element, along the flow leaving it.</summary>
        public Transform CoordinateSystem
        {
            get
            {
                var z = (Owner is MEPCurve c ? c.ConnectorDirection(Id) : ((FamilyInstance)Owner).GetTransform().OfVector(LocalDirection)).Normalize();
                var x = System.Math.Abs(z.Z) > 0.9 ? XYZ.BasisX : XYZ.BasisZ.CrossProduct(z).Normalize();
                var t = Transform.Identity;
                t.Origin = Origin; t.BasisZ = z; t.BasisX = x; t.BasisY = z.CrossProduct(x);
                return t;
            }
        }

        public double Radius
        {
            get => Owner is MEPCurve c ? c.Diameter / 2 : LocalRadius;
            set { Owner.Touch(); if (Owner is MEPCurve c) c.Diameter = value * 2; else LocalRadius = value; }
        }

        public ConnectorProfileType Shape => ConnectorProfileType.Round;
        public Domain Domain => Domain.DomainPiping;

        public PipeSystemType PipeSystemType =>
            Owner is MEPCurve c ? (c.Document.GetElement(c.SystemTypeId) as PipingSystemType)?.SystemClassification ?? PipeSystemType.UndefinedSystemType
            // A fitting's end that has no system of its own is in the system of the pipe it joins, as in Revit.
            : LocalSystemType != PipeSystemType.UndefinedSystemType ? LocalSystemType
            : Linked().Where(l => l.Owner is MEPCurve).Select(l => l.PipeSystemType).DefaultIfEmpty(PipeSystemType.UndefinedSystemType).First();

        public MEPSystem MEPSystem => (Owner as MEPCurve)?.MEPSystem;

        // ---- connections ----

        private IEnumerable<Connector> Linked() =>
            links.Select(l => (Owner.Document.GetElement(new ElementId(l.owner)) as IConnectorOwner)?.GetConnector(l.index)).Where(c => c != null);

        public bool IsConnected => Linked().Any();

        public ConnectorSet AllRefs => new ConnectorSet(Linked());

        public bool IsConnectedTo(Connector other) => links.Contains((other.Owner.Id.IntegerValue, other.Id));

        public void ConnectTo(Connector other)
        {
            if (IsConnectedTo(other)) throw new Exceptions.InvalidOperationException("The connectors are already connected.");
            Owner.Touch(); other.Owner.Touch();
            links.Add((other.Owner.Id.IntegerValue, other.Id));
            other.links.Add((Owner.Id.IntegerValue, Id));
        }

        public void DisconnectFrom(Connector other)
        {
            Owner.Touch(); other.Owner.Touch();
            links.Remove((other.Owner.Id.IntegerValue, other.Id));
            other.links.Remove((Owner.Id.IntegerValue, Id));
        }

        internal void ReadLinks(JToken t)
        {
            links.Clear();
            foreach (JArray l in (t as JArray) ?? new JArray()) links.Add(((int)l[0], (int)l[1]));
        }

        internal JArray WriteLinks() => new JArray(links.Select(l => new JArray(l.owner, l.index)));
    }
}


