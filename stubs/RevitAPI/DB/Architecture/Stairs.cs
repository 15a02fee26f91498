// Stand-in for the Revit API (Autodesk.Revit.DB.Architecture): Stairs, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB.Architecture
{
    public class Stairs : Element
    {
        protected internal Stairs() { CategoryValue = BuiltInCategory.OST_Stairs; }

        /// <summary>The ids of the stair's runs.</summary>
        public ICollection<ElementId> GetStairsRuns() => Document.Elements.OfType<StairsRun>().Where(r => r.StairsId == Id).Select(r => r.Id).ToList();
        private readonly List<ElementId> runs = new List<ElementId>();

        protected internal override void AddBuiltInParameters(List<Parameter> list)
        {
            base.AddBuiltInParameters(list);
            list.Add(new Parameter(this, BuiltInParameter.STAIRS_BASE_LEVEL_PARAM, "底部标高", StorageType.ElementId, () => LevelId));
        }

        protected internal override BoundingBoxXYZ GetBox()
        {
            var boxes = runs.Select(id => Document.GetElement(id)?.GetBox()).Where(b => b != null).ToList();
            if (boxes.Count == 0) return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(boxes.Min(b => b.Min.X), boxes.Min(b => b.Min.Y), boxes.Min(b => b.Min.Z)),
                Max = new XYZ(boxes.Max(b => b.Max.X), boxes.Max(b => b.Max.Y), boxes.Max(b => b.Max.Z)),
            };
        }

        protected internal override void Read(JObject o)
        {
            base.Read(o);
            runs.Clear();
            foreach (var id in (o["runs"] as JArray) ?? new JArray()) runs.Add(new ElementId((int)id));
        }

        protected internal override void Write(JObject o)
        {
            base.Write(o);
            if (runs.Count > 0) o["runs"] = new JArray(runs.Select(r => r.IntegerValue));
        }
    }
}

