// Stand-in for the Revit API (Autodesk.Revit.DB): ElementType, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>A type of elements; instances name it by their type id.</summary>
    public class ElementType : Element
    {
        protected internal ElementType() { }

        public virtual string FamilyName => familyName ?? GetType().Name;

        /// <summary>Makes a copy of this type under a new name.</summary>
        public ElementType Duplicate(string name)
        {
            var copy = (ElementType)ModelFiles.NewElement(GetType().Name);
            var o = new Newtonsoft.Json.Linq.JObject();
            Write(o);
            copy.Read(o);
            Document.AddElement(copy);
            copy.Name = name;
            return copy;
        }

        /// <summary>The family name a model file gives a system type (e.g. 视口 for viewport types).</summary>
        private string familyName;

        protected internal override void Read(Newtonsoft.Json.Linq.JObject o) { base.Read(o); familyName = (string)o["familyName"]; }

        protected internal override void Write(Newtonsoft.Json.Linq.JObject o) { base.Write(o); if (familyName != null) o["familyName"] = familyName; }
    }
}
