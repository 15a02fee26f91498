using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterFamilyInstance
    {
        /// <summary>Places the type at the point on the level, turned by angle (radians) about the vertical through the point.</summary>
        public static FamilyInstance CreateInstance(Document document, XYZ point, FamilySymbol symbol, Level level, double angle)
        {
            if (!symbol.IsActive) symbol.Activate();
            var instance = document.Create.NewFamilyInstance(point, symbol, level, StructuralType.NonStructural);
            if (angle != 0) instance.Location.Rotate(Line.CreateBound(point, point + XYZ.BasisZ), angle);
            return instance;
        }
    }
}
