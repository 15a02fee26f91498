// Stand-in for the Revit API (Autodesk.Revit.DB.Plumbing): PipingSystemType, plain, for running the add-in outside Revit.
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB.Plumbing
{
    public class PipingSystemType : MEPSystemType
    {
        protected internal PipingSystemType() { CategoryValue = BuiltInCategory.OST_PipingSystem; }

        /// <summary>What kind of system this is (cold water, waste, vent…).</summary>
        public PipeSystemType SystemClassification { get; internal set; } = PipeSystemType.OtherPipe;

        protected internal override void Read(JObject o) { base.Read(o); SystemClassification = ModelJson.Enum(o["classification"], PipeSystemType.OtherPipe); }
        protected internal override void Write(JObject o) { base.Write(o); o["classification"] = SystemClassification.ToString(); }
    }
}
