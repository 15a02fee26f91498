using ObnoRex.RevitCommon.Global;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Util;
using ObnoRex.RevitCommon.Data;
using ObnoRex.ResidentialWaterMonomer.Global;
using ObnoRex.RevitCommon.Network;
using kea.ost.DFM;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    [Transaction(TransactionMode.Manual)]
    public partial class WaterBasemenFireHydrantCmd : YjBaseCommand
    {
    }
}
