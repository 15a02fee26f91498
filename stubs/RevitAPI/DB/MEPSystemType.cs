// Stand-in for the Revit API (Autodesk.Revit.DB): MEPSystemType, plain, for running the add-in outside Revit.
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Keeps a piping or duct system type's abbreviation and line colour in the JSON model file,
    /// and exposes the abbreviation as a writable built-in parameter.
    /// </summary>
    public class MEPSystemType : ElementType
    {
        protected internal MEPSystemType() { }

        public string Abbreviation { get; set; } = "";
        public Color LineColor { get; set; } = new Color(0, 0, 0);

        protected internal override void Read(JObject o)
        {
            base.Read(o);
            Abbreviation = (string)o["abbreviation"] ?? "";
            if (o["color"] is JArray c) LineColor = new Color((byte)c[0], (byte)c[1], (byte)c[2]);
        }

        protected internal override void Write(JObject o)
        {
            base.Write(o);
            if (Abbreviation != "") o["abbreviation"] = Abbreviation;
            o["color"] = new JArray(LineColor.Red, LineColor.Green, LineColor.Blue);
        }

        protected internal override void AddBuiltInParameters(System.Collections.Generic.List<Parameter> list)
        {
            base.AddBuiltInParameters(list);
            list.Add(new Parameter(this, BuiltInParameter.RBS_DUCT_PIPE_SYSTEM_ABBREVIATION_PARAM, "缩写", StorageType.String, () => Abbreviation, v => Abbreviation = (string)v));
        }
    }
}
