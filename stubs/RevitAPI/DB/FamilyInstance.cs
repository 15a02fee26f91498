// Stand-in for the Revit API (Autodesk.Revit.DB): FamilyInstance, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// A placed family type: a point, a turn (about Z, or any axis), flips, an optional host, and the
    /// connectors of its family moved by that placement.
    /// </summary>
    public class FamilyInstance : Element, IConnectorOwner
    {
        private readonly List<Connector> connectors = new List<Connector>();
        private bool facingFlipped, handFlipped;

        protected internal FamilyInstance() { }

        public FamilySymbol Symbol
        {
            get => Document.GetElement(TypeId) as FamilySymbol;
            set => ChangeTypeId(value.Id);
        }

        public Element Host => Document.GetElement(HostId);
        internal ElementId HostId { get; set; } = ElementId.InvalidElementId;

        public MEPModel MEPModel => connectors.Count == 0 ? null : new MEPModel(new ConnectorManager(this, connectors.Where(Shown).ToList()));

        /// <summary>A connector of an array (as a manifold's outlets) is there while the instance's count parameter reaches its place.</summary>
        private bool Shown(Connector c) => c.ShownFrom == null || (LookupParameter(c.ShownFrom.Value.parameter)?.AsInteger() ?? 0) >= c.ShownFrom.Value.count;

        /// <summary>From the family's axes to the model's: the instance's turn (about any axis), before its flips.</summary>
        private Transform Orientation => (Location as LocationPoint)?.Orientation ?? Transform.Identity;
        internal XYZ Point => (Location as LocationPoint)?.Point ?? XYZ.Zero;

        public bool FacingFlipped => facingFlipped;
        public bool HandFlipped => handFlipped;
        public bool flipFacing() { Touch(); facingFlipped = !facingFlipped; return true; }
        public bool flipHand() { Touch(); handFlipped = !handFlipped; return true; }
        public bool CanFlipFacing => true;
        public bool CanFlipHand => true;

        public XYZ HandOrientation => Orientation.OfVector(handFlipped ? XYZ.BasisX.Negate() : XYZ.BasisX);
        public XYZ FacingOrientation => Orientation.OfVector(facingFlipped ? XYZ.BasisY.Negate() : XYZ.BasisY);

        /// <summary>From family coordinates to the model: flips, the turn (about any axis), then the point.</summary>
        public Transform GetTransform()
        {
            var t = Transform.Identity;
            t.Origin = Point;
            t.BasisX = HandOrientation;
            t.BasisY = FacingOrientation;
            t.BasisZ = Orientation.BasisZ;
            return t;
        }

        /// <summary>The room this instance stands in.</summary>
        public Room Room => RoomAt(Point);
        /// <summary>For a door: the room on the side it faces away from, and the room it faces.</summary>
        public Room FromRoom => RoomAt(Point - FacingOrientation);
        public Room ToRoom => RoomAt(Point + FacingOrientation);

        private Room RoomAt(XYZ p) => Document.Elements.OfType<Room>().FirstOrDefault(r => r.IsPointInRoom(p));

        Connector IConnectorOwner.GetConnector(int index) => connectors.FirstOrDefault(c => c.Id == index);

        /// <summary>Copies the connectors of the type's family onto this instance.</summary>
        internal void MakeConnectors(JArray definitions)
        {
            connectors.Clear();
            for (int i = 0; i < definitions.Count; i++)
            {
                var d = (JObject)definitions[i];
                connectors.Add(new Connector(this, (int?)d["id"] ?? i)
                {
                    LocalOrigin = ModelJson.Point(d["origin"]) ?? XYZ.Zero,
                    LocalDirection = ModelJson.Point(d["direction"]) ?? XYZ.BasisZ,
                    LocalRadius = (double?)d["radius"] ?? 20 / 304.8 / 2,
                    LocalSystemType = ModelJson.Enum(d["systemType"], PipeSystemType.UndefinedSystemType),
                    Direction = ModelJson.Enum(d["flow"], FlowDirectionType.Bidirectional),
                    ShownFrom = d["shownFrom"] is JObject f && f.Properties().FirstOrDefault() is JProperty p ? (p.Name, (int)p.Value) : ((string, int)?)null
                });
                connectors[i].ReadLinks(d["links"]);
            }
        }

        protected internal override BoundingBoxXYZ GetBox()
        {
            var s = (Symbol?.LookupParameter("尺寸")?.AsDouble() ?? 0.5) / 2;
            // A type that gives its 宽度 (along its hand) and 深度 (along its facing) is that rectangle, turned as the instance is.
            Parameter width = Symbol?.LookupParameter("宽度"), depth = Symbol?.LookupParameter("深度");
            if (width != null && depth != null)
            {
                XYZ hand = HandOrientation * (width.AsDouble() / 2), facing = FacingOrientation * (depth.AsDouble() / 2);
                var half = new XYZ(System.Math.Abs(hand.X) + System.Math.Abs(facing.X), System.Math.Abs(hand.Y) + System.Math.Abs(facing.Y), 0);
                return new BoundingBoxXYZ { Min = Point - half, Max = Point + half + new XYZ(0, 0, 2 * s) };
            }
            return new BoundingBoxXYZ { Min = Point - new XYZ(s, s, 0), Max = Point + new XYZ(s, s, 2 * s) };
        }

        protected internal override void AddBuiltInParameters(List<Parameter> list)
        {
            base.AddBuiltInParameters(list);
            list.Add(new Parameter(this, BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM, "族与类型", StorageType.ElementId, () => TypeId, v => TypeId = (ElementId)v));
            list.Add(new Parameter(this, BuiltInParameter.SYMBOL_ID_PARAM, "族类型", StorageType.ElementId, () => TypeId));
            list.Add(new Parameter(this, BuiltInParameter.ELEM_FAMILY_PARAM, "族", StorageType.ElementId, () => (Document.GetElement(TypeId) as FamilySymbol)?.FamilyId ?? ElementId.InvalidElementId));
            list.Add(new Parameter(this, BuiltInParameter.INSTANCE_ELEVATION_PARAM, "标高中的高程", StorageType.Double, () => Point.Z - ((Document.GetElement(LevelId) as Level)?.Elevation ?? 0),
                v => ((LocationPoint)Location).Point = new XYZ(Point.X, Point.Y, (double)v + ((Document.GetElement(LevelId) as Level)?.Elevation ?? 0))) { IsLength = true });
            list.Add(new Parameter(this, BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM, "偏移", StorageType.Double, () => Point.Z - ((Document.GetElement(LevelId) as Level)?.Elevation ?? 0),
                v => ((LocationPoint)Location).Point = new XYZ(Point.X, Point.Y, (double)v + ((Document.GetElement(LevelId) as Level)?.Elevation ?? 0))) { IsLength = true });
            list.Add(new Parameter(this, BuiltInParameter.INVALID, "标高", StorageType.ElementId, () => LevelId));
        }

        protected internal override void Read(JObject o)
        {
            base.Read(o);
            HostId = ModelJson.Id(o["host"]);
            facingFlipped = (bool?)o["facingFlipped"] ?? false;
            handFlipped = (bool?)o["handFlipped"] ?? false;
            var defs = o["connectors"] as JArray ?? (Document.GetElement(TypeId) as FamilySymbol)?.ConnectorDefinitions ?? new JArray();
            MakeConnectors(defs);
        }

        protected internal override void Write(JObject o)
        {
            base.Write(o);
            if (HostId != ElementId.InvalidElementId) o["host"] = HostId.IntegerValue;
            if (facingFlipped) o["facingFlipped"] = true;
            if (handFlipped) o["handFlipped"] = true;
            if (connectors.Count > 0)
                o["connectors"] = new JArray(connectors.Select(c =>
                {
                    var d = new JObject
                    {
                        ["origin"] = ModelJson.Write(c.LocalOrigin), ["direction"] = ModelJson.Write(c.LocalDirection), ["radius"] = c.LocalRadius,
                        ["systemType"] = c.LocalSystemType.ToString(), ["flow"] = c.Direction.ToString(), ["links"] = c.WriteLinks()
                    };
                    if (c.ShownFrom != null) d["shownFrom"] = new JObject { [c.ShownFrom.Value.parameter] = c.ShownFrom.Value.count };
                    return d;
                }));
        }

        internal override IEnumerable<Element> OnDeleting()
        {
            foreach (var c in connectors) foreach (Connector other in c.AllRefs) c.DisconnectFrom(other);
            return Document.Elements.OfType<FamilyInstance>().Where(i => i.HostId == Id).ToList();
        }
    
        /// <summary>
        /// The symbol's geometry (the family's drawn lines, with their line styles) placed by the instance's
        /// transform; the placed geometry also holds the box of the instance's extent, as a solid.
        /// </summary>
        protected internal override IEnumerable<GeometryObject> GetGeometry(Options options)
        {
            var box = GetBox();
            var placed = box == null ? new List<GeometryObject>() : new List<GeometryObject> { Solid.Box(box.Min, box.Max, this) };
            // A family that gives its faces is that solid, placed, in place of the box.
            if (Symbol?.FaceDefinitions.Count > 0) placed = new List<GeometryObject> { Symbol.GetSolid(GetTransform(), this) };
            yield return new GeometryInstance(Symbol?.GetDrawnLines() ?? new List<Curve>(), GetTransform(), placed);
        }

        /// <summary>
        /// A named reference plane of the family, through its point placed by the instance; the
        /// centre planes pass through the instance's point when the family names no point for them.
        /// </summary>
        public Reference GetReferenceByName(string name)
        {
            var defs = Symbol?.ReferenceDefinitions;
            var local = defs?[name] != null ? ModelJson.Point(defs[name]) : name.StartsWith("中心") || name == "参照标高" ? XYZ.Zero : null;
            return local == null ? null : new Reference(Id, GetTransform().OfPoint(local));
        }

        public IList<Reference> GetReferences(FamilyInstanceReferenceType referenceType)
        {
            var names = new Dictionary<FamilyInstanceReferenceType, string>
            {
                [FamilyInstanceReferenceType.Left] = "左", [FamilyInstanceReferenceType.Right] = "右",
                [FamilyInstanceReferenceType.Front] = "前", [FamilyInstanceReferenceType.Back] = "后",
                [FamilyInstanceReferenceType.Top] = "顶", [FamilyInstanceReferenceType.Bottom] = "底",
                [FamilyInstanceReferenceType.CenterLeftRight] = "中心(左/右)", [FamilyInstanceReferenceType.CenterFrontBack] = "中心(前/后)",
                [FamilyInstanceReferenceType.CenterElevation] = "参照标高",
            };
            var r = names.TryGetValue(referenceType, out var n) ? GetReferenceByName(n) : null;
            return r == null ? new List<Reference>() : new List<Reference> { r };
        }
    }
}




