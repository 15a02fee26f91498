using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.Entity.StairsEntity
{
    /// <summary>The lines of one kind of a stair, by the run or landing they belong to.</summary>
    public class StairsLineEntity
    {
        public StairsLineEntity(StairsLineType stairsLineType, Dictionary<ElementId, Line> landingAndLine)
        {
            StairsLineType = stairsLineType;
            LandingAndLine = landingAndLine;
        }

        public StairsLineType StairsLineType { get; set; }

        /// <summary>Run or landing id to its line.</summary>
        public Dictionary<ElementId, Line> LandingAndLine { get; set; }
    }
}
