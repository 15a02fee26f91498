using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterFamilySymbol
    {
        /// <summary>The first type of the category whose family name holds the name (or whose own name does), or null.</summary>
        public static FamilySymbol GetSymbolByCategory(Document document, BuiltInCategory category, string familyName)
        {
            var symbols = new FilteredElementCollector(document).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>()
                .Where(s => s.Category?.Id.IntegerValue == (int)category).ToList();
            return symbols.FirstOrDefault(s => s.FamilyName.Contains(familyName)) ?? symbols.FirstOrDefault(s => s.Name.Contains(familyName));
        }
    }
}
