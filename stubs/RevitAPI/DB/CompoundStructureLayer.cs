// Stand-in for the Revit API (Autodesk.Revit.DB): CompoundStructureLayer, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public class CompoundStructureLayer
    {
        public CompoundStructureLayer(double width, MaterialFunctionAssignment function) { Width = width; Function = function; }
        public double Width { get; set; }
        public MaterialFunctionAssignment Function { get; set; }
        public ElementId MaterialId { get; set; } = ElementId.InvalidElementId;
    }
}
