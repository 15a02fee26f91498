using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterFamilySymbol
    {
        /// <summary>The family type of the category with that type (or family) name, or null.</summary>
        public static FamilySymbol GetSymbolByCategory(Document document, BuiltInCategory category, string name) =>
            new FilteredElementCollector(document).OfClass(typeof(FamilySymbol)).OfCategory(category).Cast<FamilySymbol>()
                .FirstOrDefault(s => s.Name == name || s.FamilyName == name);
    }
}


