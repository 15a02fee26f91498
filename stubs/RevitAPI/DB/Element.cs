// Stand-in for the Revit API (Autodesk.Revit.DB): Element, plain, for running the add-in outside Revit.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// An element of an in-memory document. Subclasses keep their own state and read and write it
    /// in the model file through Read and Write; every change goes through Touch so that a
    /// transaction can roll it back.
    /// </summary>
    public class Element : IDisposable
    {
        private string name = "";
        private ElementId levelId = ElementId.InvalidElementId;
        internal readonly List<Parameter> stored = new List<Parameter>();
        internal readonly Dictionary<Guid, JObject> entities = new Dictionary<Guid, JObject>();
        private List<Parameter> builtIns;

        protected internal Element() { }

        public Document Document { get; internal set; }
        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public string UniqueId => "stub-" + Id.IntegerValue.ToString("x8");
        public bool IsValidObject => Document != null && Document.GetElement(Id) == this;

        public virtual string Name
        {
            get => name;
            set { Touch(); name = value; }
        }

        internal BuiltInCategory CategoryValue { get; set; } = BuiltInCategory.INVALID;
        public Category Category => Category.Of(CategoryValue);

        public virtual ElementId LevelId { get => levelId; internal set { Touch(); levelId = value ?? ElementId.InvalidElementId; } }

        public Location Location { get; internal set; }

        internal ElementId TypeId { get; set; } = ElementId.InvalidElementId;
        public ElementId GetTypeId() => TypeId;
        public void ChangeTypeId(ElementId typeId) { Touch(); TypeId = typeId; }

        public ElementId OwnerViewId { get; internal set; } = ElementId.InvalidElementId;
        public bool ViewSpecific => OwnerViewId != ElementId.InvalidElementId;
        public ElementId GroupId => ElementId.InvalidElementId;
        public bool Pinned { get; set; }

        // ---- parameters ----

        /// <summary>Parameters that read and write this element's own state; subclasses add theirs.</summary>
        protected internal virtual void AddBuiltInParameters(List<Parameter> list)
        {
            list.Add(new Parameter(this, BuiltInParameter.ELEM_TYPE_PARAM, "类型", StorageType.ElementId, () => TypeId, v => TypeId = (ElementId)v));
            list.Add(new Parameter(this, BuiltInParameter.SYMBOL_ID_PARAM, "类型 ID", StorageType.ElementId, () => TypeId));
        }

        private IEnumerable<Parameter> AllParameters()
        {
            if (builtIns == null) { builtIns = new List<Parameter>(); AddBuiltInParameters(builtIns); }
            Document?.ParameterBindings.AddBoundParameters(this);
            return builtIns.Concat(stored);
        }

        public ParameterSet Parameters => new ParameterSet(AllParameters());

        public IList<Parameter> GetParameters(string name) => AllParameters().Where(p => p.Definition.Name == name).ToList();

        public Parameter LookupParameter(string name) => AllParameters().FirstOrDefault(p => p.Definition.Name == name);

        public Parameter get_Parameter(BuiltInParameter parameterId) =>
            AllParameters().FirstOrDefault(p => p.BuiltIn == parameterId) ?? AllParameters().FirstOrDefault(p => p.Definition.Name == parameterId.ToString());

        /// <summary>Adds a stored parameter, as the model file or a shared parameter binding would.</summary>
        internal Parameter AddParameter(string name, StorageType type, object value)
        {
            var p = new Parameter(this, name, type, value);
            stored.Add(p);
            return p;
        }

        // ---- geometry ----

        /// <summary>The element's extent in model space, or null for elements without geometry.</summary>
        protected internal virtual BoundingBoxXYZ GetBox() => null;

        /// <summary>The element's box; null in a drafting view the element is not drawn in, as Revit gives for an element not visible in the view.</summary>
        public BoundingBoxXYZ get_BoundingBox(View view) => view is ViewDrafting && OwnerViewId != view.Id ? null : GetBox();

        // ---- extensible storage ----

        public Entity GetEntity(Schema schema) => entities.TryGetValue(schema.GUID, out var o) ? new Entity(schema, o) : new Entity();

        public void SetEntity(Entity entity)
        {
            Touch();
            entities[entity.Schema.GUID] = (JObject)entity.Data.DeepClone();
        }

        public bool DeleteEntity(Schema schema) { Touch(); return entities.Remove(schema.GUID); }

        public IList<Guid> GetEntitySchemaGUIDs() => entities.Keys.ToList();

        // ---- changes and the model file ----

        /// <summary>Called before every change, so the open transaction can record the state.</summary>
        protected internal void Touch() => Document?.BeforeChange(this);

        /// <summary>Drops cached built-in parameters after the element's state was replaced.</summary>
        internal void ResetParameters() => builtIns = null;

        /// <summary>Reads the element's state from its JSON object in the model file.</summary>
        protected internal virtual void Read(JObject o)
        {
            name = (string)o["name"] ?? "";
            CategoryValue = ModelJson.Enum(o["category"], CategoryValue);
            levelId = ModelJson.Id(o["level"]);
            TypeId = ModelJson.Id(o["type"]);
            OwnerViewId = ModelJson.Id(o["ownerView"]);
            if (o["point"] != null)
            {
                var lp = new LocationPoint(this, ModelJson.Point(o["point"]), (double?)o["rotation"] ?? 0);
                // An element turned about a horizontal axis keeps its axes as "basis" (X, Y, Z).
                if (o["basis"] is JArray basis && basis.Count == 3)
                    lp.SetBasis(ModelJson.Point(basis[0]), ModelJson.Point(basis[1]), ModelJson.Point(basis[2]));
                Location = lp;
            }
            else if (o["curve"] != null) Location = new LocationCurve(this, ModelJson.Curve(o["curve"]));
            stored.Clear();
            if (o["parameters"] is JObject ps)
                foreach (var p in ps.Properties())
                    stored.Add(ReadParameter(p.Name, p.Value));
            entities.Clear();
            if (o["storage"] is JObject st)
                foreach (var p in st.Properties()) entities[Guid.Parse(p.Name)] = (JObject)p.Value.DeepClone();
            ResetParameters();
        }

        private Parameter ReadParameter(string name, JToken v)
        {
            if (v is JObject typed)
            {
                var type = ModelJson.Enum(typed["storage"], StorageType.Double);
                var raw = typed["value"];
                object value = type == StorageType.ElementId ? ModelJson.Id(raw) : type == StorageType.Integer ? (int)raw
                    : type == StorageType.String ? (string)raw : (double)raw;
                return new Parameter(this, name, type, value) { IsLength = (bool?)typed["length"] ?? false };
            }
            switch (v.Type)
            {
                case JTokenType.String: return new Parameter(this, name, StorageType.String, (string)v);
                case JTokenType.Boolean: return new Parameter(this, name, StorageType.Integer, (bool)v ? 1 : 0);
                case JTokenType.Integer:
                case JTokenType.Float: return new Parameter(this, name, StorageType.Double, (double)v);
                default: return new Parameter(this, name, StorageType.String, null);
            }
        }

        /// <summary>Writes the element's state as its JSON object in the model file.</summary>
        protected internal virtual void Write(JObject o)
        {
            o["id"] = Id.IntegerValue;
            o["class"] = GetType().Name;
            if (!string.IsNullOrEmpty(name)) o["name"] = name;
            if (CategoryValue != BuiltInCategory.INVALID) o["category"] = CategoryValue.ToString();
            if (levelId != ElementId.InvalidElementId) o["level"] = levelId.IntegerValue;
            if (TypeId != ElementId.InvalidElementId) o["type"] = TypeId.IntegerValue;
            if (OwnerViewId != ElementId.InvalidElementId) o["ownerView"] = OwnerViewId.IntegerValue;
            if (Location is LocationPoint lp)
            {
                o["point"] = ModelJson.Write(lp.Point);
                if (lp.Rotation != 0) o["rotation"] = lp.Rotation;
                if (lp.TiltedBasis is XYZ[] basis) o["basis"] = new JArray(basis.Select(b => (object)ModelJson.Write(b)));
            }
            else if (Location is LocationCurve lc) o["curve"] = ModelJson.Write(lc.Curve);
            if (stored.Count > 0)
            {
                var ps = new JObject();
                foreach (var p in stored)
                {
                    var val = p.Value;
                    if (p.StorageType == StorageType.String) ps[p.Definition.Name] = (string)val;
                    else if (p.StorageType == StorageType.Double && !p.IsLength) ps[p.Definition.Name] = Convert.ToDouble(val);
                    else ps[p.Definition.Name] = new JObject
                    {
                        ["storage"] = p.StorageType.ToString(),
                        ["value"] = val is ElementId id ? new JValue(id.IntegerValue) : JToken.FromObject(val ?? 0),
                        ["length"] = p.IsLength
                    };
                }
                o["parameters"] = ps;
            }
            if (entities.Count > 0)
            {
                var st = new JObject();
                foreach (var e in entities) st[e.Key.ToString()] = e.Value.DeepClone();
                o["storage"] = st;
            }
        }

        /// <summary>Called before the element is deleted; returns the elements deleted with it.</summary>
        internal virtual IEnumerable<Element> OnDeleting() => Enumerable.Empty<Element>();

        public void Dispose() { }

        /// <summary>Adds stored parameters given as in the model file (name to value), as a new family instance gets its family's instance parameters.</summary>
        internal void AddStoredParameters(JObject parameters)
        {
            foreach (var p in parameters.Properties()) stored.Add(ReadParameter(p.Name, p.Value));
            ResetParameters();
        }

        public override string ToString() => GetType().Name + " " + Id + (string.IsNullOrEmpty(name) ? "" : " \"" + name + "\"");

        // ---- geometry objects ----

        public GeometryElement get_Geometry(Options options) => new GeometryElement(GetGeometry(options));

        /// <summary>
        /// The element's geometry: its location curve, if it has one, then (but for lines drawn as
        /// curve elements) one solid, the box of its extent, whose faces refer to the element.
        /// </summary>
        protected internal virtual IEnumerable<GeometryObject> GetGeometry(Options options)
        {
            // With references computed (as Revit gives them), the curve is a copy that refers to the element.
            if (Location is LocationCurve lc) yield return options != null && options.ComputeReferences ? WithReference(lc.Curve.Clone(), this) : lc.Curve;
            if (this is CurveElement) yield break;
            var box = GetBox();
            if (box != null) yield return Solid.Box(box.Min, box.Max, this);
        }

        private static Curve WithReference(Curve curve, Element element) { curve.Reference = new Reference(element); return curve; }

        /// <summary>Whether the element can be hidden in a view (what the view shows, but views and types).</summary>
        public bool CanBeHidden(View view) => !(this is View) && !(this is ElementType);

        public bool IsHidden(View view) => view.IsHidden(Id);
    }
}





