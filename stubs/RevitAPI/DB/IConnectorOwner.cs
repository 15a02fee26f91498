// Stand-in for the Revit API (Autodesk.Revit.DB): IConnectorOwner, how the stand-in finds a connector of an element by its index.
namespace Autodesk.Revit.DB
{
    internal interface IConnectorOwner
    {
        Connector GetConnector(int index);
    }
}
