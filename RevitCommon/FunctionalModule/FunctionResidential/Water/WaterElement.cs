using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterElement
    {
        /// <summary>The element's height above its level (feet): a pipe's start, or an instance's point.</summary>
        public static double GetElementOffset(this Element element)
        {
            var level = element.Document.GetElement(element.LevelId) as Level;
            var z = element.Location is LocationCurve c ? c.Curve.GetEndPoint(0).Z : ((LocationPoint)element.Location).Point.Z;
            return z - (level?.Elevation ?? 0);
        }
    }
}
