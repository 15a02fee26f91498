/*
 * Holds five Revit Connector references, each in a settable property named for a pipe role; none
 * is checked or assigned here, so an unset one reads as null.
 */
using Autodesk.Revit.DB;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    public class ConnectorClass
    {
        public Connector dischargeConnector
        {
            get;
            set;
        }

        public Connector OverflowConnector
        {
            get;
            set;
        }

        public Connector fireControlConnector
        {
            get;
            set;
        }

        public Connector sprayConnector
        {
            get;
            set;
        }

        public Connector waterSupplyConnector
        {
            get;
            set;
        }
    }
}
