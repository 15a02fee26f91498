// Stand-in for the Revit API (Autodesk.Revit.DB): FilledRegion, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
namespace Autodesk.Revit.DB
{
    /// <summary>A filled region drawn in a view (fire compartments are drawn as such).</summary>
    public class FilledRegion : Element
    {
        private List<List<Curve>> loops = new List<List<Curve>>();

        protected internal FilledRegion() { CategoryValue = BuiltInCategory.OST_DetailComponents; }

        public static FilledRegion Create(Document document, ElementId typeId, ElementId viewId, IList<CurveLoop> boundaries)
        {
            var region = new FilledRegion { TypeId = typeId, OwnerViewId = viewId };
            region.loops = boundaries.Select(l => l.ToList()).ToList();
            return document.AddElement(region);
        }

        public IList<CurveLoop> GetBoundaries() => loops.Select(l => { var c = new CurveLoop(); foreach (var x in l) c.Append(x); return c; }).ToList();

        protected internal override void Read(JObject o)
        {
            base.Read(o);
            loops = ((o["loops"] as JArray) ?? new JArray()).Select(l => l.Select(ModelJson.Curve).ToList()).ToList();
        }

        protected internal override void Write(JObject o)
        {
            base.Write(o);
            o["loops"] = new JArray(loops.Select(l => new JArray(l.Select(ModelJson.Write))));
        }
    }
}

