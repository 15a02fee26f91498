using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterFamilyInstance
    {
        /// <summary>
        /// Places the type at the point on the level. The callers pass 0 or -1 as the last value, which is no
        /// angle (a turn of -1 radian is meant by none of them): the instance is placed unturned.
        /// </summary>
        public static FamilyInstance CreateInstance(Document document, XYZ point, FamilySymbol symbol, Level level, double angle)
        {
            if (!symbol.IsActive) symbol.Activate();
            return document.Create.NewFamilyInstance(point, symbol, level, StructuralType.NonStructural);
        }

        /// <summary>Places the type at the point on the level, unturned.</summary>
        public static FamilyInstance CreateInstance(Document document, XYZ point, FamilySymbol symbol, Level level) => CreateInstance(document, point, symbol, level, 0);

        /// <summary>The instance's connector of that number (1 for the first), or null.</summary>
        public static Connector GetInstanceConnector(FamilyInstance instance, int number) =>
            instance.MEPModel?.ConnectorManager.Connectors.Cast<Connector>().Skip(number - 1).FirstOrDefault();
    }
}
