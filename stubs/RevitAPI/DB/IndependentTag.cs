// Stand-in for the Revit API (Autodesk.Revit.DB): IndependentTag, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A tag of one element, shown in one view at its head position.</summary>
    public class IndependentTag : Element
    {
        private XYZ head = XYZ.Zero;
        private bool hasLeader;
        private LeaderEndCondition leaderEnd = LeaderEndCondition.Attached;

        protected internal IndependentTag() { }

        public ElementId TaggedLocalElementId { get; private set; } = ElementId.InvalidElementId;
        public XYZ TagHeadPosition { get => head; set { Touch(); head = value; } }
        public bool HasLeader { get => hasLeader; set { Touch(); hasLeader = value; } }
        public LeaderEndCondition LeaderEndCondition { get => leaderEnd; set { Touch(); leaderEnd = value; } }

        /// <summary>Tags the referenced element in the view (by category: a tag of the element's category tags).</summary>
        public static IndependentTag Create(Document document, ElementId ownerDBViewId, Reference referenceToTag, bool addLeader, TagMode tagMode, TagOrientation tagOrientation, XYZ pnt)
        {
            // tagMode and tagOrientation are ignored here; in Revit they choose how the tag is
            // picked and which way it reads.
            var tagged = document.GetElement(referenceToTag.ElementId);
            var tag = new IndependentTag { head = pnt, hasLeader = addLeader, TaggedLocalElementId = tagged.Id };
            // Only pipes get pipe tags here, and everything else is Generic Model; in Revit the
            // tag's category follows the tagged element's category.
            tag.CategoryValue = tagged.CategoryValue == BuiltInCategory.OST_PipeCurves ? BuiltInCategory.OST_PipeTags : BuiltInCategory.OST_GenericModel;
            tag.OwnerViewId = ownerDBViewId;
            return document.AddElement(tag);
        }

        protected internal override void AddBuiltInParameters(List<Parameter> list)
        {
            list.Add(new Parameter(this, BuiltInParameter.SYMBOL_ID_PARAM, "类型", StorageType.ElementId, () => TypeId, v => TypeId = (ElementId)v));
            base.AddBuiltInParameters(list);
        }

        protected internal override void Read(JObject o)
        {
            base.Read(o);
            TaggedLocalElementId = ModelJson.Id(o["tagged"]);
            head = ModelJson.Point(o["head"]) ?? XYZ.Zero;
            hasLeader = (bool?)o["leader"] ?? false;
        }

        protected internal override void Write(JObject o)
        {
            base.Write(o);
            o["tagged"] = TaggedLocalElementId.IntegerValue;
            o["head"] = ModelJson.Write(head);
            if (hasLeader) o["leader"] = true;
        }
        private ElementId tagged = ElementId.InvalidElementId;
    }
}

