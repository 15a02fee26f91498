// Stand-in for the Revit API (Autodesk.Revit.DB): GraphicsStyle, plain, for running the add-in outside Revit.
using Newtonsoft.Json.Linq;
namespace Autodesk.Revit.DB
{
    /// <summary>A line style (its name is the style's name).</summary>
    public class GraphicsStyle : Element
    {
        protected internal GraphicsStyle() { }

        public Category GraphicsStyleCategory => Category;
        private Color lineColor = new Color(0, 0, 0);
        private int lineWeight = 1;

        internal Color LineColor { get => lineColor; set { Touch(); lineColor = value; } }
        internal int LineWeight { get => lineWeight; set { Touch(); lineWeight = value; } }

        /// <summary>
        /// Always Projection in this stub; in Revit a cut line style reports Cut.
        /// </summary>
        public GraphicsStyleType GraphicsStyleType => GraphicsStyleType.Projection;

        protected internal override void Read(JObject o)
        {
            base.Read(o);
            var c = o["color"] as JArray;
            lineColor = c == null ? new Color(0, 0, 0) : new Color((byte)(int)c[0], (byte)(int)c[1], (byte)(int)c[2]);
            lineWeight = (int?)o["weight"] ?? 1;
        }

        protected internal override void Write(JObject o)
        {
            base.Write(o);
            o["color"] = new JArray(LineColor.Red, LineColor.Green, LineColor.Blue);
            o["weight"] = LineWeight;
        }
    }
}



