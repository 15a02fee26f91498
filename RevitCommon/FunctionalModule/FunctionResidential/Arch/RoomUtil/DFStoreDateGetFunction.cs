using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Arch.RoomUtil
{
    public static class DFStoreDateGetFunction
    {
        /// <summary>Fills the record (DFSingleIndexInfo and the like) with what the project stores of its type.</summary>
        public static void RevitDateGet<T>(Document document, T record) => StoreDateInfoRepair.RevitDateGet(document, record);
    }
}
