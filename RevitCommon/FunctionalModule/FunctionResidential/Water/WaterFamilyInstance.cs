using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using ObnoRex.RevitCommon.ExpansionModule;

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


        /// <summary>As CreateInstance, hosted by the element (a wall, a pipe).</summary>
        public static FamilyInstance CreateFamilyInstance(Document document, XYZ point, FamilySymbol symbol, Element host, Level level, double offset = -1)
        {
            var instance = document.Create.NewFamilyInstance(point, symbol, host, level, StructuralType.NonStructural);
            SetOffset(instance, offset);
            return instance;
        }

        private static void SetOffset(FamilyInstance instance, double offset)
        {
            if (offset != -1) instance.get_Parameter(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM)?.Set(offset);
        }
        /// <summary>The opening of a door in its wall: a line across the door's width (门宽度, else 宽度) through its point.</summary>
        public static Line GetDoorLine(FamilyInstance door)
        {
            var width = door.LookupParameter("门宽度")?.AsDouble() ?? door.Symbol?.LookupParameter("门宽度")?.AsDouble();
            if (width == null) return door.GetWinDoorLine();
            var point = ((LocationPoint)door.Location).Point;
            var half = door.HandOrientation.Normalize() * (width.Value / 2);
            return Line.CreateBound(point - half, point + half);
        }

        /// <summary>The instance's connector of that index.</summary>
        public static Connector GetInstanceConnector(FamilyInstance instance, int index) => instance.GetInstanceConnector(index);
    }
}





