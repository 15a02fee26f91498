using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.GlobeValue
{
    /// <summary>Where a dwelling's stop valve goes: its point and its turn about Z (degrees from +X).</summary>
    public class GlobeValueEntity
    {
        public XYZ PlaceXyz { get; set; }
        public double RotationAngle { get; set; }
    }
}
