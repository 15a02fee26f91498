// Stand-in for the Revit API (Autodesk.Revit.DB): MEPCurveType, plain, for running the add-in outside Revit.
using Newtonsoft.Json.Linq;
namespace Autodesk.Revit.DB
{
    public class MEPCurveType : ElementType
    {
        protected internal MEPCurveType() { }

        private ElementId elbowId = ElementId.InvalidElementId;

        /// <summary>The elbow family type that joins two runs of this type.</summary>
        public FamilySymbol Elbow
        {
            get => Document?.GetElement(elbowId) as FamilySymbol;
            set { Touch(); elbowId = value?.Id ?? ElementId.InvalidElementId; }
        }

        protected internal override void Read(JObject o) { base.Read(o); elbowId = ModelJson.Id(o["elbow"]); }
        protected internal override void Write(JObject o) { base.Write(o); if (elbowId != ElementId.InvalidElementId) o["elbow"] = elbowId.IntegerValue; }
    }
}
