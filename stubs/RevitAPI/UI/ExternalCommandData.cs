// Stand-in for the Revit API (Autodesk.Revit.UI): ExternalCommandData, plain, for running the add-in outside Revit; the host makes it.
namespace Autodesk.Revit.UI
{
    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
        public DB.View View => Application.ActiveUIDocument?.ActiveView;
    }
}
