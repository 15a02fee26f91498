// Stand-in for the Revit API (Autodesk.Revit.DB): Viewport, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A view placed on a sheet: its box is the view's crop box at the view's scale, about the box centre.</summary>
    public class Viewport : Element
    {
        private XYZ center = XYZ.Zero;

        protected internal Viewport() { CategoryValue = BuiltInCategory.OST_Viewports; }

        public ElementId SheetId => OwnerViewId;
        public ElementId ViewId { get; private set; } = ElementId.InvalidElementId;

        public XYZ GetBoxCenter() => center;
        public void SetBoxCenter(XYZ point) { Touch(); center = point; }

        public static Viewport Create(Document document, ElementId viewSheetId, ElementId viewId, XYZ point)
        {
            if (!(document.GetElement(viewSheetId) is ViewSheet)) throw new Exceptions.ArgumentException("viewSheetId is not a sheet.");
            if (!(document.GetElement(viewId) is View)) throw new Exceptions.ArgumentException("viewId is not a view.");
            // Only the types of the two ids are checked, so this stub places a view that is
            // already on a sheet again, unlike Revit, which throws an ArgumentException when the
            // view cannot be added to the sheet.
            var viewport = new Viewport { ViewId = viewId, center = point, OwnerViewId = viewSheetId };
            return document.AddElement(viewport);
        }

        protected internal override BoundingBoxXYZ GetBox()
        {
            var view = (View)Document.GetElement(ViewId);
            var crop = view?.CropBox;
            if (crop == null) return new BoundingBoxXYZ { Min = center, Max = center };
            var half = new XYZ((crop.Max.X - crop.Min.X) / view.Scale / 2, (crop.Max.Y - crop.Min.Y) / view.Scale / 2, 0);
            return new BoundingBoxXYZ { Min = center - half, Max = center + half };
        }

        protected internal override void AddBuiltInParameters(List<Parameter> list)
        {
            base.AddBuiltInParameters(list);
            list.Add(new Parameter(this, BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM, "族与类型", StorageType.ElementId, () => TypeId, v => TypeId = (ElementId)v));
        }

        protected internal override void Read(JObject o)
        {
            base.Read(o);
            ViewId = ModelJson.Id(o["view"]);
            center = ModelJson.Point(o["center"]) ?? XYZ.Zero;
        }

        protected internal override void Write(JObject o)
        {
            base.Write(o);
            o["view"] = ModelJson.Write(ViewId);
            o["center"] = ModelJson.Write(center);
        }
    }
}
