using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterFamilyInstance
    {
        /// <summary>
        /// Places an instance of the type at the point on the level; with an offset (feet, -1 for
        /// none) its height above the level is set to it. Must run in a transaction.
        /// </summary>
        public static FamilyInstance CreateInstance(Document document, XYZ point, FamilySymbol symbol, Level level, double offset = -1)
        {
            var instance = document.Create.NewFamilyInstance(point, symbol, level, StructuralType.NonStructural);
            SetOffset(instance, offset);
            return instance;
        }

        /// <summary>As CreateInstance, hosted by the element (a wall, a pipe).</summary>
        public static FamilyInstance CreateFamilyInstance(Document document, XYZ point, FamilySymbol symbol, Element host, Level level, double offset = -1)
        {
            var instance = document.Create.NewFamilyInstance(point, symbol, host, level, StructuralType.NonStructural);
            SetOffset(instance, offset);
            return instance;
        }

        /// <summary>The instance's connector with that id (see JtFamilyInstance.GetInstanceConnector).</summary>
        public static Connector GetInstanceConnector(FamilyInstance instance, int index) => instance.GetInstanceConnector(index);

        private static void SetOffset(FamilyInstance instance, double offset)
        {
            if (offset != -1) instance.get_Parameter(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM)?.Set(offset);
        }
    }
}
