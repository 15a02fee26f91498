// Stand-in for the Revit API (Autodesk.Revit.DB): ViewSection, plain, for running the add-in outside Revit.
using Newtonsoft.Json.Linq;
namespace Autodesk.Revit.DB
{
    /// <summary>A section view: looks along ViewDirection from its Origin.</summary>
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

