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
        }

        /// <summary>The work plane of a plan: horizontal at its level; null for views without a level.</summary>
        public SketchPlane SketchPlane => GenLevel == null ? null : new SketchPlane { Document = Document, LevelId = LevelId };
    }
}
