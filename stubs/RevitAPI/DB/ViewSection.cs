// Stand-in for the Revit API (Autodesk.Revit.DB): ViewSection, plain, for running the add-in outside Revit.
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A section or elevation view; its crop box (in the view's right/up coordinates, feet) gives its extent.</summary>
    public class ViewSection : View
    {
        protected internal ViewSection() { ViewType = ViewType.Section; }

        protected internal override void Read(JObject o)
        {
            base.Read(o);
            if (o["cropBox"] is JArray c) CropBox = new BoundingBoxXYZ { Min = ModelJson.Point(c[0]), Max = ModelJson.Point(c[1]) };
        }

        protected internal override void Write(JObject o)
        {
            base.Write(o);
            if (CropBox != null) o["cropBox"] = new JArray(ModelJson.Write(CropBox.Min), ModelJson.Write(CropBox.Max));
        }
    }
}
