using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.Entity.RevitEnum;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    /// <summary>Which way a section or elevation looks: its ViewDirection points back at the viewer (east: +X).</summary>
    public static class JtView
    {
        public static bool IsEast(this View view) => view.ViewDirection.IsAlmostEqualTo(XYZ.BasisX, 1e-3);
        public static bool IsWest(this View view) => view.ViewDirection.IsAlmostEqualTo(-XYZ.BasisX, 1e-3);
        public static bool IsNorth(this View view) => view.ViewDirection.IsAlmostEqualTo(XYZ.BasisY, 1e-3);
        public static bool IsSouth(this View view) => view.ViewDirection.IsAlmostEqualTo(-XYZ.BasisY, 1e-3);

        /// <summary>
        /// The plane a section looks at: YOZ for east/west facing views (left: seen from the east),
        /// XOZ for north/south ones (right: seen from the north); Faced_One for a plan, Faced_Error otherwise.
        /// </summary>
        public static FacadeDirectionType IsFaced(this View view)
        {
            if (view.ViewDirection.IsAlmostEqualTo(XYZ.BasisZ, 1e-3)) return FacadeDirectionType.Faced_One;
            if (view.IsEast()) return FacadeDirectionType.Faced_YOZ_Left;
            if (view.IsWest()) return FacadeDirectionType.Faced_YOZ_Right;
            if (view.IsNorth()) return FacadeDirectionType.Faced_XOZ_Right;
            if (view.IsSouth()) return FacadeDirectionType.Faced_XOZ_Left;
            return FacadeDirectionType.Faced_Error;
        }

        /// <summary>
        /// Gives the view a work plane through its origin, facing the viewer (in a transaction of its own
        /// when none is open); dump tells what was set.
        /// </summary>
        public static void SetSketchPlane(this View view, Document document, out System.Text.StringBuilder dump)
        {
            dump = new System.Text.StringBuilder();
            Transaction t = document.IsModifiable ? null : new Transaction(document, "设置工作平面");
            t?.Start();
            view.SketchPlane = SketchPlane.Create(document, Plane.CreateByNormalAndOrigin(view.ViewDirection, view.Origin));
            t?.Commit();
            dump.AppendLine("视图" + view.Name + "工作平面：原点" + view.Origin + "，法向" + view.ViewDirection);
        }

        /// <summary>Whether the view is a plan whose name holds the given text.</summary>
        public static bool IsNeedViewPlan(View view, string name) => view is ViewPlan && !view.IsTemplate && view.Name.Contains(name);

        /// <summary>All plan views of the document (templates left out).</summary>
        public static System.Collections.Generic.List<ViewPlan> GetAllViewPlan(Document document) =>
            System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(System.Linq.Enumerable.Cast<ViewPlan>(new FilteredElementCollector(document).OfClass(typeof(ViewPlan))), v => !v.IsTemplate));

        /// <summary>The elements of the class drawn in the view (owned by it): in a fire-compartment area plan, its filled regions.</summary>
        public static List<T> GetAllFireZoneByView<T>(this View view) where T : Element =>
            new FilteredElementCollector(view.Document, view.Id).OfClass(typeof(T)).Cast<T>().Where(e => e.OwnerViewId == view.Id).ToList();
    }
}
