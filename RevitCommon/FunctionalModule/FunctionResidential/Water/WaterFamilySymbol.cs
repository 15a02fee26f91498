using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterFamilySymbol
    {
        /// <summary>The first type of the category whose family name holds the name, or null.</summary>
        public static FamilySymbol GetSymbolByCategory(Document document, BuiltInCategory category, string familyName) =>
            new FilteredElementCollector(document).OfCategory(category).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>().FirstOrDefault(s => s.FamilyName.Contains(familyName));
    }
}
