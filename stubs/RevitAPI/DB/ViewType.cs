// Stand-in for the Revit API (Autodesk.Revit.DB): ViewType, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public enum ViewType { Undefined, FloorPlan, CeilingPlan, Elevation, ThreeD, Schedule, DrawingSheet, DraftingView, Legend, EngineeringPlan, AreaPlan, Section, Detail, Rendering, Internal, ProjectBrowser, SystemBrowser, CostReport, LoadsReport, PresureLossReport, ColumnSchedule, PanelSchedule, Walkthrough, Report }
}
