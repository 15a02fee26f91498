using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ObnoRex.FunctionCommon.SplitRectangle
{
    /// <summary>The rectangle split under its short namespace; the work is done by the library's SplitRectangle.</summary>
    public static class SplitRectangle
    {
        public static void HandleCurves(List<Curve> curves) =>
            RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle.SplitRectangle.HandleCurves(curves);
    }
}
