/*
 * Pick kinds, numbered from zero in declaration order.
 */
namespace ObnoRex.RevitCommon.Entity.RevitEnum
{
    /// <summary>What a pick may select.</summary>
    public enum FilterType
    {
        Room,
        Curve,
        /// <summary>
        /// Pipes is 2, WallFilter 3, DetailLineFilter 4.
        /// </summary>
        Pipes    ,        WallFilter,        DetailLineFilter,
        JtRoomSelectionFilter,
        房间边界墙
    }
}





