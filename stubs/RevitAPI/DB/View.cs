// Stand-in for the Revit API (Autodesk.Revit.DB): View, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A view: its type, scale, level and the elements hidden in it.</summary>
    public class View : Element
    {
        private readonly HashSet<int> hidden = new HashSet<int>();
        private int scale = 100;

        protected internal View() { CategoryValue = BuiltInCategory.OST_Views; }

        public ViewType ViewType { get; internal set; } = ViewType.FloorPlan;
        public bool IsTemplate { get; internal set; }
        public ElementId ViewTemplateId { get; set; } = ElementId.InvalidElementId;
        public int Scale { get => scale; set { Touch(); scale = value; } }
        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Coarse;
        public DisplayStyle DisplayStyle { get; set; } = DisplayStyle.Wireframe;

        /// <summary>The level a plan view shows; null for other views.</summary>
        public Level GenLevel => Document?.GetElement(LevelId) as Level;

        public XYZ ViewDirection => ViewType == ViewType.Section || ViewType == ViewType.Elevation ? RightDirection.CrossProduct(XYZ.BasisZ) : XYZ.BasisZ;
        public XYZ RightDirection { get; internal set; } = XYZ.BasisX;
        public XYZ UpDirection => ViewDirection.CrossProduct(RightDirection).Negate();
        public XYZ Origin { get; internal set; } = XYZ.Zero;

        public bool IsHidden(ElementId id) => hidden.Contains(id.IntegerValue);

        public void HideElements(ICollection<ElementId> ids) { Touch(); foreach (var id in ids) hidden.Add(id.IntegerValue); }

        public void UnhideElements(ICollection<ElementId> ids) { Touch(); foreach (var id in ids) hidden.Remove(id.IntegerValue); }

        /// <summary>Whether an element shows in this view: not hidden, owned by no other view, and for a plan at the plan's level.</summary>
        internal virtual bool Shows(Element e)
        {
            if (hidden.Contains(e.Id.IntegerValue) || e is ElementType) return false;
            if (e.ViewSpecific) return e.OwnerViewId == Id;
            return !(e is View);
        }

        protected internal override void AddBuiltInParameters(List<Parameter> list)
        {
            base.AddBuiltInParameters(list);
            list.Add(new Parameter(this, BuiltInParameter.VIEW_NAME, "视图名称", StorageType.String, () => Name, v => Name = (string)v));
            list.Add(new Parameter(this, BuiltInParameter.VIEW_SCALE, "视图比例", StorageType.Integer, () => scale, v => scale = (int)v));
            list.Add(new Parameter(this, BuiltInParameter.VIEW_TEMPLATE, "视图样板", StorageType.ElementId, () => ViewTemplateId, v => ViewTemplateId = (ElementId)v));
            list.Add(new Parameter(this, BuiltInParameter.VIEWER_CROP_REGION, "裁剪视图", StorageType.Integer, () => cropBoxActive ? 1 : 0, v => cropBoxActive = (int)v != 0));
            list.Add(new Parameter(this, BuiltInParameter.VIEWER_CROP_REGION_VISIBLE, "裁剪区域可见", StorageType.Integer, () => CropBoxVisible ? 1 : 0, v => CropBoxVisible = (int)v != 0));
            list.Add(new Parameter(this, BuiltInParameter.VIEW_MODEL_DISPLAY_MODE, "视觉样式", StorageType.Integer, () => modelDisplayMode, v => modelDisplayMode = (int)v));
            list.Add(new Parameter(this, BuiltInParameter.VIEW_DETAIL_LEVEL, "详细程度", StorageType.Integer, () => (int)DetailLevel, v => DetailLevel = (ViewDetailLevel)(int)v));
            list.Add(new Parameter(this, BuiltInParameter.VIEW_PARTS_VISIBILITY, "零件可见性", StorageType.Integer, () => partsVisibility, v => partsVisibility = (int)v));
        }

        protected internal override void Read(JObject o)
        {
            base.Read(o);
            ViewType = ModelJson.Enum(o["viewType"], ViewType);
            scale = (int?)o["scale"] ?? 100;
            IsTemplate = (bool?)o["template"] ?? false;
            if (o["right"] != null) RightDirection = ModelJson.Point(o["right"]);
            if (o["origin"] != null) Origin = ModelJson.Point(o["origin"]);
            hidden.Clear();
            foreach (var id in (o["hidden"] as JArray) ?? new JArray()) hidden.Add((int)id);
            cropBox = o["crop"] is JArray c ? new BoundingBoxXYZ { Min = ModelJson.Point(c[0]), Max = ModelJson.Point(c[1]) } : null;
            cropBoxActive = (bool?)o["cropActive"] ?? false;
            overrides.Clear();
            if (o["overrides"] is JObject ov) foreach (var p in ov.Properties()) overrides[int.Parse(p.Name)] = ModelJson.Point(p.Value);
        }

        protected internal override void Write(JObject o)
        {
            base.Write(o);
            o["viewType"] = ViewType.ToString();
            o["scale"] = scale;
            if (IsTemplate) o["template"] = true;
            if (!RightDirection.IsAlmostEqualTo(XYZ.BasisX)) o["right"] = ModelJson.Write(RightDirection);
            if (!Origin.IsZeroLength()) o["origin"] = ModelJson.Write(Origin);
            if (hidden.Count > 0) o["hidden"] = new JArray(hidden.OrderBy(i => i));
            if (cropBox != null) o["crop"] = new JArray(ModelJson.Write(cropBox.Min), ModelJson.Write(cropBox.Max));
            if (cropBoxActive) o["cropActive"] = true;
            if (overrides.Count > 0) { var ov = new JObject(); foreach (var p in overrides) ov[p.Key.ToString()] = ModelJson.Write(p.Value); o["overrides"] = ov; }
        }

        /// <summary>The plane lines are sketched in: horizontal at the view's level.</summary>
        private SketchPlane sketchPlane;
        /// <summary>The view's work plane: the one set, else the plane of its level.</summary>
        public SketchPlane SketchPlane
        {
            get => sketchPlane ?? new SketchPlane { Plane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, GenLevel?.Elevation ?? 0)) };
            set { Touch(); sketchPlane = value; }
        }

        // ---- crop box, copies, graphic overrides ----

        private BoundingBoxXYZ cropBox;
        private bool cropBoxActive;
        private int partsVisibility;
        private readonly Dictionary<int, XYZ> overrides = new Dictionary<int, XYZ>();

        /// <summary>The crop box (in the view's coordinates; here plan views use model X and Y).</summary>
        public BoundingBoxXYZ CropBox
        {
            get => cropBox ?? new BoundingBoxXYZ { Min = new XYZ(-1000, -1000, -1000), Max = new XYZ(1000, 1000, 1000) };
            set { Touch(); cropBox = new BoundingBoxXYZ { Min = value.Min, Max = value.Max }; }
        }

        public bool CropBoxActive { get => cropBoxActive; set { Touch(); cropBoxActive = value; } }
        public bool CropBoxVisible { get; set; } = true;

        public ViewCropRegionShapeManager GetCropRegionShapeManager() => new ViewCropRegionShapeManager(this);

        /// <summary>Copies the view under the name "name 副本 n"; with detailing, the elements drawn in it are copied too.</summary>
        public ElementId Duplicate(ViewDuplicateOption duplicateOption)
        {
            var copy = (View)ModelFiles.NewElement(GetType().Name);
            var o = new JObject();
            Write(o);
            o.Remove("hidden");
            copy.Read(o);
            Document.AddElement(copy);
            int n = 1;
            while (Document.Elements.OfType<View>().Any(v => v.Name == Name + " 副本 " + n)) n++;
            copy.Name = Name + " 副本 " + n;
            if (duplicateOption == ViewDuplicateOption.WithDetailing)
                foreach (var e in Document.Elements.Where(e => e.OwnerViewId == Id).ToList())
                {
                    var c = ModelFiles.NewElement(e.GetType().Name);
                    var eo = new JObject();
                    e.Write(eo);
                    c.Read(eo);
                    Document.AddElement(c);
                    c.OwnerViewId = copy.Id;
                }
            return copy.Id;
        }

        public void SetElementOverrides(ElementId elementId, OverrideGraphicSettings overrideGraphicSettings)
        {
            Touch();
            var c = overrideGraphicSettings.ProjectionLineColor;
            if (c == null) overrides.Remove(elementId.IntegerValue);
            else overrides[elementId.IntegerValue] = new XYZ(c.Red, c.Green, c.Blue);
        }

        public OverrideGraphicSettings GetElementOverrides(ElementId elementId)
        {
            var s = new OverrideGraphicSettings();
            if (overrides.TryGetValue(elementId.IntegerValue, out var c)) s.SetProjectionLineColor(new Color((byte)c.X, (byte)c.Y, (byte)c.Z));
            return s;
        }
        private ElementId sketchPlaneId = ElementId.InvalidElementId;

        /// <summary>The view's name (the older name of Name).</summary>
        public string ViewName => Name;

        /// <summary>The view's model display mode, as its "视觉样式" parameter holds it.</summary>
        private int modelDisplayMode;
    }
}




