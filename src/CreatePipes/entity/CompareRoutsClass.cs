/*
 * A tree node that pairs a base and a sub routing-pipe entity with one candidate line path for
 * each. Nodes link up through ParentRoomAndRoutClass and down through SubCompareRoutsClass.
 * Neither link is set automatically from the other, so callers must keep both directions
 * consistent.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.entity
{
    public class CompareRoutsClass
    {
        public CompareRoutsClass()
        {
        }

        /// <summary>
        /// Stores every argument by reference with no copying or null checks. AlwarysPath is not
        /// among the parameters, so it stays null until assigned separately.
        /// </summary>
        public CompareRoutsClass(CompareRoutsClass parentRoomAndRoutClass, RoutingPipesEntity routingPipesEntity1, RoutingPipesEntity routingPipesEntity2 , List<Line> path1, List<Line> path2 ,List<CompareRoutsClass> subCompareRoutsClass)
        {
            ParentRoomAndRoutClass = parentRoomAndRoutClass;
            BaseRoutingPipe = routingPipesEntity1;
            SubRoutingPipe = routingPipesEntity2;
            Path1 = path1;
            Path2 = path2;
            SubCompareRoutsClass = subCompareRoutsClass;
        }

        public CompareRoutsClass ParentRoomAndRoutClass { get; set; }

        public RoutingPipesEntity BaseRoutingPipe { get; set; }

        public List<Line> AlwarysPath { get; set; }

        public RoutingPipesEntity SubRoutingPipe { get; set; }

        public List<Line> Path1 { get; set; }

        public List<Line> Path2 { get; set; }

        public List<CompareRoutsClass> SubCompareRoutsClass { get; set; }
    }
}
