using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterFamilyInstance
    {
        /// <summary>An instance of the type at the point on the level (the type is activated first).</summary>
        public static FamilyInstance CreateInstance(Document document, XYZ point, FamilySymbol symbol, Level level)
        {
            if (!symbol.IsActive) symbol.Activate();
            return document.Create.NewFamilyInstance(point, symbol, level, StructuralType.NonStructural);
        }

        /// <summary>The instance's connector of that number (1 for the first), or null.</summary>
        public static Connector GetInstanceConnector(FamilyInstance instance, int number) =>
            instance.MEPModel?.ConnectorManager.Connectors.Cast<Connector>().Skip(number - 1).FirstOrDefault();

        /// <summary>As CreateInstance; the callers' last value (0 or -1) changes nothing here.</summary>
        public static FamilyInstance CreateInstance(Document document, XYZ point, FamilySymbol symbol, Level level, int flag) =>
            CreateInstance(document, point, symbol, level);
    }
}
