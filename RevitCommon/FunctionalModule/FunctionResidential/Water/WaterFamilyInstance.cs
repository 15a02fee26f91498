using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterFamilyInstance
    {
        /// <summary>Places the family type (activated first when needed) at the point on the level.</summary>
        public static FamilyInstance CreateInstance(Document document, XYZ point, FamilySymbol symbol, Level level)
        {
            if (!symbol.IsActive) symbol.Activate();
            return document.Create.NewFamilyInstance(point, symbol, level, StructuralType.NonStructural);
        }
    }
}
