/*
 * Gathers the curves of a spray region block and of all its nested child blocks into one
 * caller-supplied list, walking the tree depth first.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.ResidentialWaterMonomer.AutomaticSpray.AlgorithmCore;
using ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Components;
using ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Constant;
using ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Entity;
using ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Utils;
using ObnoRex.ResidentialWaterMonomer.Utils.HelpUtils;
using ObnoRex.RevitCommon.Command;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Cmd
{
    public partial class FireSprinklerLayoutCmd : YjBaseCommand
    {
        /// <summary>
        /// Appends to the list rather than replacing it, so earlier contents stay, and each block's
        /// curves come before its children's.
        /// </summary>
        public void ConnectionLines(SprayRegionBlock sprayRegionBlock, ref List<Curve> curves)
        {
            curves.AddRange(sprayRegionBlock.Curves);
            if (sprayRegionBlock.ChildrenRegionBlockPostProBound.Count != 0)
            {
                foreach (var item in sprayRegionBlock.ChildrenRegionBlockPostProBound)
                {
                    // Only the keys (the child blocks) are followed, and each call adds that
                    // child's curves and then its descendants'.
                    ConnectionLines(item.Key, ref curves);
                }
            }
        }
    }
}
