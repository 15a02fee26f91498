// Stand-in for the Revit API (Autodesk.Revit.DB): Group, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A group of elements; its box holds its members' boxes.</summary>
    public class Group : Element
    {
        internal readonly List<ElementId> MemberIds = new List<ElementId>();

        protected internal Group() { CategoryValue = BuiltInCategory.OST_IOSModelGroups; }

        public IList<ElementId> GetMemberIds() => MemberIds.ToList();

        protected internal override BoundingBoxXYZ GetBox()
        {
            var boxes = MemberIds.Select(id => Document.GetElement(id)?.get_BoundingBox(null)).Where(b => b != null).ToList();
            if (boxes.Count == 0) return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(boxes.Min(b => b.Min.X), boxes.Min(b => b.Min.Y), boxes.Min(b => b.Min.Z)),
                Max = new XYZ(boxes.Max(b => b.Max.X), boxes.Max(b => b.Max.Y), boxes.Max(b => b.Max.Z))
            };
        }

        protected internal override void Read(JObject o)
        {
            base.Read(o);
            MemberIds.Clear();
            foreach (var id in (o["members"] as JArray) ?? new JArray()) MemberIds.Add(new ElementId((int)id));
        }

        protected internal override void Write(JObject o)
        {
            base.Write(o);
            o["members"] = new JArray(MemberIds.Select(i => i.IntegerValue));
        }
    }
}
