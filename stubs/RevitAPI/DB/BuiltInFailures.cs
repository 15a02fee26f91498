// Stand-in for the Revit API (Autodesk.Revit.DB): BuiltInFailures, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public static class BuiltInFailures
    {
        public static class RoomFailures
        {
            public static FailureDefinitionId RoomNotEnclosed { get; } = new FailureDefinitionId();
        }
    }
}
