// Stand-in for the Revit API (Autodesk.Revit.DB): ViewFamily, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public enum ViewFamily { Invalid, ThreeDimensional, Walkthrough, ImageView, Schedule, CostReport, LoadsReport, PressureLossReport, PanelSchedule, GraphicalColumnSchedule, StructuralPlanAreaSchedule, Legend, SystemsAnalysisReport, FloorPlan, CeilingPlan, AreaPlan, StructuralPlan, Section, Detail, Elevation, Drafting, Sheet }
}
