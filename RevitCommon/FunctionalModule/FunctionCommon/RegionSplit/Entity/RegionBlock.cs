using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.RegionSplit.Entity
{
    /// <summary>
    /// A rectangular block of a room's plan: its sides, its parent block and the child blocks attached
    /// to it, each with the side of this block it sits on.
    /// </summary>
    public class RegionBlock
    {
        public string Id { get; set; }

        public List<Curve> Curves { get; set; } = new List<Curve>();

        /// <summary>The block's sides, each telling whether it lies on the room's boundary.</summary>
        public List<RecBoundInfo> GroupBounds { get; set; } = new List<RecBoundInfo>();

        public RegionBlock ParentRegionBlock { get; set; }

        public Dictionary<RegionBlock, Curve> ChildrenRegionBlockPostProBound { get; set; } = new Dictionary<RegionBlock, Curve>();

        /// <summary>Square feet.</summary>
        public double Area { get; set; }
    }
}
