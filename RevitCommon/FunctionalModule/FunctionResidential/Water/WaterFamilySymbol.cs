using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterFamilySymbol
    {
        /// <summary>The first type of the named family in a category (null when the document has none).</summary>
        public static FamilySymbol GetSymbolByCategory(Document document, BuiltInCategory category, string familyName) =>
            new FilteredElementCollector(document).OfClass(typeof(FamilySymbol)).OfCategory(category).Cast<FamilySymbol>()
                .FirstOrDefault(s => s.FamilyName == familyName);
    }
}
