using ObnoRex.Family;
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
        /// <summary>
        /// Static field: one value is shared by every instance of this command and stays set
        /// between runs until assigned again.
        /// </summary>
        public static Autodesk.Revit.ApplicationServices.Application app;
    }
}
