// Stand-in for the Revit API (Autodesk.Revit.DB): ViewPlan, plain, for running the add-in outside Revit.
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A plan of one level; it shows what stands between its level and the next level up.</summary>
    public class ViewPlan : View
    {
        protected internal ViewPlan() { }

        public static ViewPlan Create(Document document, ElementId viewFamilyTypeId, ElementId levelId)
        {
            var level = (Level)document.GetElement(levelId);
            var view = document.AddElement(new ViewPlan());
            view.LevelId = levelId;
            view.Name = level.Name;
            return view;
        }

        internal override bool Shows(Element e)
        {
            if (!base.Shows(e)) return false;
            var level = GenLevel;
            if (level == null || e.ViewSpecific) return true;
            if (e.LevelId == level.Id) return true;
            var box = e.GetBox();
            if (box == null) return false;
            var top = Document.Elements.OfType<Level>().Select(l => l.Elevation).Where(z => z > level.Elevation + 1e-6).DefaultIfEmpty(level.Elevation + 10).Min();
            // Overlaps the storey; what only touches the level from below is left out.
            var flat = box.Max.Z - box.Min.Z < 1e-6;
            return box.Min.Z < top - 1e-6 && (flat ? box.Max.Z >= level.Elevation - 1e-6 : box.Max.Z > level.Elevation + 1e-6);
        }
    }
}
