// Stand-in for the Revit API (Autodesk.Revit.DB): Stairs, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB.Architecture
{
    /// <summary>A stair from its base level to its top level, made of runs and landings (their ids in the model file).</summary>
    public class Stairs : Element
    {
        private ElementId baseLevelId = ElementId.InvalidElementId, topLevelId = ElementId.InvalidElementId;
        private List<ElementId> runs = new List<ElementId>(), landings = new List<ElementId>();

        protected internal Stairs() { CategoryValue = BuiltInCategory.OST_Stairs; }

        /// <summary>The runs the stair lists, and those that name the stair as theirs.</summary>
        public ICollection<ElementId> GetStairsRuns() =>
            runs.Union(Document.Elements.OfType<StairsRun>().Where(r => r.StairsId == Id).Select(r => r.Id)).ToList();
        public ICollection<ElementId> GetStairsLandings() => landings.ToList();

        protected internal override void AddBuiltInParameters(List<Parameter> list)
        {
            base.AddBuiltInParameters(list);
            list.Add(new Parameter(this, BuiltInParameter.STAIRS_BASE_LEVEL_PARAM, "底部标高", StorageType.ElementId, () => baseLevelId, v => baseLevelId = (ElementId)v));
            list.Add(new Parameter(this, BuiltInParameter.STAIRS_TOP_LEVEL_PARAM, "顶部标高", StorageType.ElementId, () => topLevelId, v => topLevelId = (ElementId)v));
        }

        /// <summary>
        /// The box spans only the runs' boxes and leaves out landings, unlike Revit, whose stair
        /// bounding box covers the whole stair; with no run that has a box it gives null.
        /// </summary>
        protected internal override BoundingBoxXYZ GetBox()
        {
            var boxes = GetStairsRuns().Select(id => Document.GetElement(id)?.GetBox()).Where(b => b != null).ToList();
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
            baseLevelId = ModelJson.Id(o["baseLevel"]);
            topLevelId = ModelJson.Id(o["topLevel"]);
            runs = (o["runs"] as JArray)?.Select(ModelJson.Id).ToList() ?? new List<ElementId>();
            landings = (o["landings"] as JArray)?.Select(ModelJson.Id).ToList() ?? new List<ElementId>();
        }

        protected internal override void Write(JObject o)
        {
            base.Write(o);
            o["baseLevel"] = ModelJson.Write(baseLevelId);
            o["topLevel"] = ModelJson.Write(topLevelId);
            o["runs"] = new JArray(runs.Select(i => i.IntegerValue));
            o["landings"] = new JArray(landings.Select(i => i.IntegerValue));
        }
    }
}
