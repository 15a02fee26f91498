using Autodesk.Revit.DB.Architecture;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class RoomUtil
    {
        /// <summary>Whether the room is a kitchen (厨房, chufang).</summary>
        public static bool IsCf(Room room) => room.Name.Contains("厨");
    }
}
