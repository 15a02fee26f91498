using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common
{
    public static class PipeUtils
    {
        /// <summary>The pipe's first end that is not connected, or null.</summary>
        public static Connector GetNoConnectedCon(MEPCurve pipe) => pipe.ConnectorManager.Connectors.Cast<Connector>().FirstOrDefault(c => !c.IsConnected);

        /// <summary>The pipe type new heating pipes take: the first pipe type of the document.</summary>
        public static Autodesk.Revit.DB.Plumbing.PipeType GetDefaultPipeType(Document document) =>
            new FilteredElementCollector(document).OfClass(typeof(Autodesk.Revit.DB.Plumbing.PipeType)).Cast<Autodesk.Revit.DB.Plumbing.PipeType>().FirstOrDefault();
    }
}
