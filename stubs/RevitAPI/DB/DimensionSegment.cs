// Stand-in for the Revit API (Autodesk.Revit.DB): DimensionSegment, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>One segment of a multi-segment dimension.</summary>
    public class DimensionSegment
    {
        internal DimensionSegment(double value) { Value = value; }
        public double? Value { get; }
        public string ValueString => System.Math.Round(Value.Value * 304.8).ToString();
    }
}
