using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.InfoCheck.Residential.Entity
{
    /// <summary>One problem a check found: the element(s) concerned and what is wrong.</summary>
    public class ListViewInfo_Model
    {
        /// <summary>The element's name.</summary>
        public string Name { get; set; }
        /// <summary>The name of the element's level.</summary>
        public string LevelName { get; set; }
        /// <summary>What is wrong.</summary>
        public string Info { get; set; }
        /// <summary>The element concerned (null when the problem is the model's).</summary>
        public ElementId ElementId { get; set; }
        /// <summary>The elements concerned, when there are several.</summary>
        public List<ElementId> ElementIds { get; set; }
    }
}
