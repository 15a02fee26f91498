// Stand-in for the Revit API (Autodesk.Revit.DB): ViewFamilyType, plain, for running the add-in outside Revit.
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public class ViewFamilyType : ElementType
    {
        protected internal ViewFamilyType() { }
        public ViewFamily ViewFamily { get; internal set; } = ViewFamily.FloorPlan;
        protected internal override void Read(JObject o) { base.Read(o); ViewFamily = ModelJson.Enum(o["viewFamily"], ViewFamily.FloorPlan); }
        protected internal override void Write(JObject o) { base.Write(o); o["viewFamily"] = ViewFamily.ToString(); }
    }
}
