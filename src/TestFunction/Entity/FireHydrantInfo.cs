/*
 * Links one fire hydrant element id to a list of pipe ids; PipeList stays null until set.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction.Entity
{
    internal class FireHydrantInfo
    {
        public ElementId FireHydrantId { get; set; }
        public List<ElementId> PipeList { get; set; }
    }
}
