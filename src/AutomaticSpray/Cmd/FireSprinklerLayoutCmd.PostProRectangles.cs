/*
 * Recursively collects, into postRegionBlocks, the blocks in a region tree whose area differs from
 * sonRegionBlock's and which share an overlapping collinear edge with it. Each block's
 * post-processing children are visited before the block itself, so descendants land in the list
 * ahead of their ancestors.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Entity;
using System;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Cmd
{
    public partial class FireSprinklerLayoutCmd : YjBaseCommand
    {
        public void PostProRectangles(SprayRegionBlock regionBlock, SprayRegionBlock sonRegionBlock, ref List<SprayRegionBlock> postRegionBlocks)
        {
            if (regionBlock.ChildrenRegionBlockPostProBound.Count > 0)
            {
                foreach (KeyValuePair<SprayRegionBlock, Curve> item in regionBlock.ChildrenRegionBlockPostProBound)
                {
                    PostProRectangles(item.Key, sonRegionBlock, ref postRegionBlocks);
                }
            }
            // Comparing areas rounded to five decimals means a block whose area matches
            // sonRegionBlock's, including sonRegionBlock itself, is never added.
            if (Math.Round(regionBlock.Area, 5) != Math.Round(sonRegionBlock.Area, 5))
            {
                foreach (Curve curve1 in regionBlock.Curves)
                {
                    bool result = true;
                    foreach (Curve curve2 in sonRegionBlock.Curves)
                    {
                        // Collinearity alone is not enough: two edges on the same line must also
                        // share a segment.
                        if (curve1.GetLine().IsCollinear(curve2.GetLine(), 0.0022965879265091863) && curve1.GetLine().GetOverlappingLine(curve2.GetLine()) != null)
                        {
                            postRegionBlocks.Add(regionBlock);
                            result = false;
                            break;
                        }
                    }
                    // Clearing result stops the outer loop too, so one call adds regionBlock at
                    // most once.
                    if (!result) { break; }
                }
            }
        }
    }
}
