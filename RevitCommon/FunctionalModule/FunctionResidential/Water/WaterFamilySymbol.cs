using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterFamilySymbol
    {
        /// <summary>The family type of the category with that type (or family) name, else the first whose names hold it, or null.</summary>
        public static FamilySymbol GetSymbolByCategory(Document document, BuiltInCategory category, string name) =>
            new FilteredElementCollector(document).OfClass(typeof(FamilySymbol)).OfCategory(category).Cast<FamilySymbol>()
                .FirstOrDefault(s => s.Name == name || s.FamilyName == name)
            ?? GetSymbolByCategoryByName(document, category, name);

        /// <summary>The first type of the category whose family or type name holds every one of the names (null when none).</summary>
        public static FamilySymbol GetSymbolByCategoryByName(Document document, BuiltInCategory category, params string[] names) =>
            new FilteredElementCollector(document).OfCategory(category).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>()
                .FirstOrDefault(s => names.All(n => s.FamilyName.Contains(n) || s.Name.Contains(n)));
    }
}





