// Stand-in for the Revit API (Autodesk.Revit.DB): ConnectorManager, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ConnectorManager
    {
        private readonly List<Connector> connectors;
        internal ConnectorManager(Element owner, List<Connector> connectors) { Owner = owner; this.connectors = connectors; }
        public Element Owner { get; }
        public ConnectorSet Connectors => new ConnectorSet(connectors);
        public ConnectorSet UnusedConnectors => new ConnectorSet(connectors.Where(c => !c.IsConnected));
        public Connector Lookup(int index) => connectors.FirstOrDefault(c => c.Id == index);
    }
}
