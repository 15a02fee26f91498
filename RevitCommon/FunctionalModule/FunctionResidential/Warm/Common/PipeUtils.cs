using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common
{
    public static class PipeUtils
    {
        /// <summary>The pipe's first connector that is connected to nothing, or null.</summary>
        public static Connector GetNoConnectedCon(MEPCurve pipe) =>
            pipe.ConnectorManager.Connectors.Cast<Connector>().FirstOrDefault(c => !c.IsConnected);
    }
}
