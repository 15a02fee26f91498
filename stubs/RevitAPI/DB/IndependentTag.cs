// Stand-in for the Revit API (Autodesk.Revit.DB): IndependentTag, plain, for running the add-in outside Revit.
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A tag in a view on one element of the model ("tagged" in the model file).</summary>
    public class IndependentTag : Element
    {
        private ElementId tagged = ElementId.InvalidElementId;

        protected internal IndependentTag() { }

        public ElementId TaggedLocalElementId => tagged;

        protected internal override void Read(JObject o)
        {
            base.Read(o);
            tagged = ModelJson.Id(o["tagged"]);
        }

        protected internal override void Write(JObject o)
        {
            base.Write(o);
            if (tagged != ElementId.InvalidElementId) o["tagged"] = tagged.IntegerValue;
        }
    }
}
