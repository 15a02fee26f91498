using Autodesk.Revit.DB.Architecture;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class RoomUtil
    {
        /// <summary>Whether the room is a kitchen (厨房, chufang).</summary>
        public static bool IsCf(Room room) => room.Name.Contains("厨");
        /// <summary>Whether the room is a WC (a bathroom: its name holds "卫").</summary>
        public static bool IsWc(Room room) => room.Name.IsBathroom();
        /// <summary>Whether the room is a wash-up room (盥洗室).</summary>
        public static bool IsGxs(Room room) => JtRoom.IsGxs(room);

        /// <summary>Whether the room is a water shaft (水井, SJ).</summary>
        public static bool IsSj(Room room) => room.Name.Contains("水井") || room.Name.Contains("水管井") || room.Name.ToUpper().Contains("SJ");
    }
}

