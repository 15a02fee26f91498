using Autodesk.Revit.DB;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.entity;
using ObnoRex.ResidentialWaterMonomer.TestFunction;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util
{
    /// <summary>
    /// Helpers shared by the pipe-size and calculation-sheet commands.
    /// </summary>
    public static partial class CommonUtil
    {
        /// <summary>
        /// Collects the network reachable from the connector into parentPipes (no pipe list to
        /// stop at).
        /// </summary>
        public static List<ParentPipe> MainGetConnectorPipe(Connector connector, List<ParentPipe> parentPipes)
        {
            return TestClass1.MainGetConnectorPipe(connector, parentPipes, null);
        }

        /// <summary>Collects the network reachable from the connector into parentPipes, stopping at the pipes of pipeList.</summary>
        public static List<ParentPipe> MainGetConnectorPipe(Connector connector, List<ParentPipe> parentPipes, List<Autodesk.Revit.DB.Plumbing.Pipe> pipeList)
        {
            return TestClass1.MainGetConnectorPipe(connector, parentPipes, pipeList);
        }
    }
}
