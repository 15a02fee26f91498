// Stand-in for the Revit API (Autodesk.Revit.DB): Settings, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>The document's settings: its categories.</summary>
    public class Settings
    {
        internal Settings(Document document) { Categories = new Categories(document); }

        public Categories Categories { get; }
    }
}


