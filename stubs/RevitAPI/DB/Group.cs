// Stand-in for the Revit API (Autodesk.Revit.DB): Group, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A group of elements; its box holds its members' boxes.</summary>
    public class Group : Element
    {
        internal List<ElementId> members = new List<ElementId>();

        protected internal Group() { CategoryValue = BuiltInCategory.OST_IOSModelGroups; }

        public IList<ElementId> GetMemberIds() => members.ToList();

        /// <summary>
        /// Read-only here, while Revit also lets GroupType be set to change the group's type.
        /// </summary>
        public GroupType GroupType => Document.GetElement(TypeId) as GroupType;

        protected internal override void Read(JObject o) { base.Read(o); members = ((o["members"] as JArray) ?? new JArray()).Select(i => new ElementId((int)i)).ToList(); }
        protected internal override void Write(JObject o) { base.Write(o); o["members"] = new JArray(members.Select(i => i.IntegerValue)); }

        protected internal override BoundingBoxXYZ GetBox()
        {
            var boxes = members.Select(id => Document.GetElement(id)?.get_BoundingBox(null)).Where(b => b != null).ToList();
            if (boxes.Count == 0) return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(boxes.Min(b => b.Min.X), boxes.Min(b => b.Min.Y), boxes.Min(b => b.Min.Z)),
                Max = new XYZ(boxes.Max(b => b.Max.X), boxes.Max(b => b.Max.Y), boxes.Max(b => b.Max.Z))
            };
        }
    }
}

