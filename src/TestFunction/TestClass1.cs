/*
 * Declares part of a Revit command that runs in manual transaction mode and holds one shared flag.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Command;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public partial class TestClass1 : YjBaseCommand
    {
        /// <summary>
        /// Being static, the value is shared by every instance and starts false.
        /// </summary>
        public static bool isRoomCreateWarming = false;
    }
}
