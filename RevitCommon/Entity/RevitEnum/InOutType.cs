namespace ObnoRex.RevitCommon.Entity.RevitEnum
{
    /// <summary>Which side face of a wall, seen from a room: the one facing the room (内侧面) or the one away from it (外侧面).</summary>
    public enum InOutType { 内侧面, 外侧面 }
}
