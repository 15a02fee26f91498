using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.TubWellMarkingCmd.Entity
{
    public class Filter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            //是否为Null[非图元]
            if (elem.Category == null) return false;

            var builtInCategory = (BuiltInCategory)elem.Category.Id.IntegerValue;

            //判断管道
            if (builtInCategory == BuiltInCategory.OST_PipeCurves)
            {
                if (elem is Pipe pipe)
                {
                    //判断方向是否竖直方向
                    var line = pipe.GetCurve().GetLine();
                    // Any line that is not vertical (up or down) passes; GetLine is assumed to
                    // yield a Line for the pipe curve.
                    if (System.Math.Abs(line.Direction.Z) < 1) return true;
                }
            }
            return false;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            // Rejecting every reference restricts picking to whole elements.
            return false;
        }
    }
}
