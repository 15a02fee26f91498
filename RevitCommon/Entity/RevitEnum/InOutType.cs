namespace ObnoRex.RevitCommon.Entity.RevitEnum
{
    /// <summary>Which side of a wall or door, seen from a room: inside (内侧) or outside (外侧).</summary>
    public enum InOutType
    {
        In,
        IN = In,
        InnerFace = In,
        内侧 = In,
        FromRoom = In,
        OutFace,
        外侧 = OutFace,
        外侧面 = OutFace,
        ToRoom = OutFace,
        UnEquals
,内侧面    }
}

