using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common
{
    public static class ConnectorUtil
    {
        /// <summary>The two end connectors, one of each pipe, that lie nearest each other: [first's, second's].</summary>
        public static Connector[] GetMinCon(MEPCurve first, MEPCurve second) =>
            (from a in first.ConnectorManager.Connectors.Cast<Connector>().Where(c => c.ConnectorType == ConnectorType.End)
             from b in second.ConnectorManager.Connectors.Cast<Connector>().Where(c => c.ConnectorType == ConnectorType.End)
             orderby a.Origin.DistanceTo(b.Origin)
             select new[] { a, b }).First();
    }
}
