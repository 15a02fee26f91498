// Stand-in for the Revit API (Autodesk.Revit.DB): GeometryObject, plain geometry for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>Base of every piece of geometry (curves, solids, instances).</summary>
    public abstract class GeometryObject
    {
        /// <summary>The line style / graphics style of the object; InvalidElementId when it has none.</summary>
        public ElementId GraphicsStyleId { get; set; } = ElementId.InvalidElementId;
    }
}
