using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.RegionSplit.Entity
{
    /// <summary>A side of a region block: its curve, whether it lies on the room's boundary (a wall), its number.</summary>
    public class RecBoundInfo
    {
        public Curve Curve { get; set; }

        public bool IsBoundElement { get; set; }

        public int Id { get; set; }
    }
}
