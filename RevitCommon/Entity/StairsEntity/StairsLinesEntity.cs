using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.Entity.StairsEntity
{
    /// <summary>The entrance lines of a stair's runs (run id to line), with the kind of stair they belong to.</summary>
    public class StairsLinesEntity
    {
        public StairsLineType StairsLineType { get; set; }
        public Dictionary<ElementId, Line> LandingAndLine { get; set; } = new Dictionary<ElementId, Line>();
    }
}
