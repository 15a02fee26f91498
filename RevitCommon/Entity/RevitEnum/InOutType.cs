namespace ObnoRex.RevitCommon.Entity.RevitEnum
{
    /// <summary>Which side of a wall or door, seen from a room: inside (内侧, the face toward the room: 内侧面) or outside (外侧, 外侧面).</summary>
    public enum InOutType
    {
        In,
        IN = In,
        InnerFace = In,
        内侧 = In,
        内侧面 = In,
        FromRoom = In,
        OutFace,
        外侧 = OutFace,
        外侧面 = OutFace,
        ToRoom = OutFace,
        UnEquals
    }
}
