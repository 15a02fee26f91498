using Autodesk.Revit.DB.Architecture;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric
{
    public static class ElectricRoom
    {
        /// <summary>Whether the room is an electrical room (power or low-voltage shaft, switch room).</summary>
        public static bool IsElectricalRoom(Room room) =>
            room.Name.Contains("电井") || room.Name.Contains("强电") || room.Name.Contains("弱电") || room.Name.Contains("配电") || room.Name.Contains("电气");
    }
}
