using System.Linq;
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

        /// <summary>
        /// Places the family type at the point on the level and sets its offset from the level
        /// (偏移, feet); an offset of -1 keeps the height of the point.
        /// </summary>
        public static FamilyInstance CreateInstance(Document document, XYZ point, FamilySymbol symbol, Level level, double offset)
        {
            var instance = CreateInstance(document, point, symbol, level);
            if (offset != -1) instance.get_Parameter(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM).Set(offset);
            return instance;
        }

        /// <summary>The instance's connector with that id, or null.</summary>
        public static Connector GetInstanceConnector(this FamilyInstance instance, int id) =>
            instance.MEPModel?.ConnectorManager.Connectors.Cast<Connector>().FirstOrDefault(c => c.Id == id);

        /// <summary>
        /// Places the family type at the point, hosted by the element (a pipe) on the level, and sets
        /// its offset from the level (偏移, feet); an offset of -1 keeps the height of the point.
        /// </summary>
        public static FamilyInstance CreateFamilyInstance(Document document, XYZ point, FamilySymbol symbol, Element host, Level level, double offset)
        {
            if (!symbol.IsActive) symbol.Activate();
            var instance = document.Create.NewFamilyInstance(point, symbol, host, level, StructuralType.NonStructural);
            if (offset != -1) instance.get_Parameter(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM).Set(offset);
            return instance;
        }
    }
}
