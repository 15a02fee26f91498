// Stand-in for the Revit API (Autodesk.Revit.DB): FamilySymbol, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A family type; it also holds the family's connectors, which its instances copy.</summary>
    public class FamilySymbol : ElementType
    {
        private bool active;

        protected internal FamilySymbol() { }

        internal ElementId FamilyId { get; set; } = ElementId.InvalidElementId;
        /// <summary>The family's connectors, as in the family file.</summary>
        internal JArray ConnectorDefinitions { get; set; } = new JArray();

        public Family Family => Document.GetElement(FamilyId) as Family;
        public override string FamilyName => Family?.Name ?? "";
        public bool IsActive => active;
        public void Activate() { Touch(); active = true; }

        protected internal override void Read(JObject o)
        {
            base.Read(o);
            FamilyId = ModelJson.Id(o["family"]);
            ConnectorDefinitions = (JArray)(o["connectors"] as JArray)?.DeepClone() ?? new JArray();
            active = (bool?)o["active"] ?? false;
            ReferenceDefinitions = (JObject)(o["references"] as JObject)?.DeepClone() ?? new JObject();
            InstanceParameters = (JObject)(o["instanceParameters"] as JObject)?.DeepClone() ?? new JObject();
            LineDefinitions = (JArray)(o["lines"] as JArray)?.DeepClone() ?? new JArray();
            FaceDefinitions = (JArray)(o["faces"] as JArray)?.DeepClone() ?? new JArray();
        }

        protected internal override void Write(JObject o)
        {
            base.Write(o);
            o["family"] = FamilyId.IntegerValue;
            if (ConnectorDefinitions.Count > 0) o["connectors"] = ConnectorDefinitions.DeepClone();
            if (active) o["active"] = true;
            if (ReferenceDefinitions.Count > 0) o["references"] = ReferenceDefinitions.DeepClone();
            if (InstanceParameters.Count > 0) o["instanceParameters"] = InstanceParameters.DeepClone();
            if (LineDefinitions.Count > 0) o["lines"] = LineDefinitions.DeepClone();
            if (FaceDefinitions.Count > 0) o["faces"] = FaceDefinitions.DeepClone();
        }

        /// <summary>The type's preview picture; the placeholder family files hold none.</summary>
        public System.Drawing.Bitmap GetPreviewImage(System.Drawing.Size size) => null;

        /// <summary>The instance parameters of the family, with the values a new instance starts with.</summary>
        internal JObject InstanceParameters { get; set; } = new JObject();

        /// <summary>The family's named reference planes: a point on each, in family coordinates ("references" in the family file).</summary>
        internal JObject ReferenceDefinitions { get; set; } = new JObject();

        /// <summary>The family's drawn lines, in family coordinates: {"style": line style name, "line": [p0, p1]} ("lines" in the family file).</summary>
        internal JArray LineDefinitions { get; set; } = new JArray();

        /// <summary>
        /// The drawn lines as curves, each carrying its line style: the graphics style of that name in the
        /// family's category (loaded with the family), else any of that name; none when the document has none.
        /// </summary>
        internal List<Curve> GetDrawnLines()
        {
            var curves = new List<Curve>();
            foreach (JObject d in LineDefinitions)
            {
                var ends = (JArray)d["line"];
                var line = Line.CreateBound(ModelJson.Point(ends[0]), ModelJson.Point(ends[1]));
                var name = (string)d["style"];
                var styles = Document.Elements.OfType<GraphicsStyle>().Where(s => s.Name == name).ToList();
                var style = styles.FirstOrDefault(s => s.CategoryValue == CategoryValue) ?? styles.FirstOrDefault();
                line.GraphicsStyleId = style?.Id ?? ElementId.InvalidElementId;
                curves.Add(line);
            }
            return curves;
        }

        /// <summary>The family's solid, as its flat faces, in family coordinates: each a loop of corners, turning counter-clockwise seen from outside ("faces" in the family file).</summary>
        internal JArray FaceDefinitions { get; set; } = new JArray();

        /// <summary>The solid of the faces, placed by a transform, its faces referring to the instance.</summary>
        internal Solid GetSolid(Transform transform, Element instance)
        {
            var solid = new Solid();
            foreach (JArray loop in FaceDefinitions)
            {
                var corners = loop.Select(p => transform.OfPoint(ModelJson.Point(p))).ToList();
                XYZ sum = XYZ.Zero, origin = XYZ.Zero;
                for (int i = 0; i < corners.Count; i++) { sum += corners[i].CrossProduct(corners[(i + 1) % corners.Count]); origin += corners[i]; }
                origin /= corners.Count;
                solid.Faces.items.Add(new PlanarFace(origin, sum.Normalize(), new Reference(instance.Id, origin), sum.GetLength() / 2) { Corners = corners });
            }
            return solid;
        }
    }
}






