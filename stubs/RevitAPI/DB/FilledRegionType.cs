// Stand-in for the Revit API (Autodesk.Revit.DB): FilledRegionType, plain, for running the add-in outside Revit.
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A type of filled regions: its fill colour.</summary>
    public class FilledRegionType : ElementType
    {
        private Color color = new Color(0, 0, 0);

        protected internal FilledRegionType() { CategoryValue = BuiltInCategory.OST_DetailComponents; }

        public Color Color { get => color; set { Touch(); color = value; } }

        protected internal override void Read(JObject o)
        {
            base.Read(o);
            if (o["color"] is JArray c) color = new Color((byte)c[0], (byte)c[1], (byte)c[2]);
        }

        protected internal override void Write(JObject o)
        {
            base.Write(o);
            o["color"] = new JArray(color.Red, color.Green, color.Blue);
        }
    }
}
