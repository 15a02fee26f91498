using System.Collections.Generic;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo.pojo
{
    /// <summary>The dwellings of one type (户型).</summary>
    public class UnitTypeSum
    {
        public string unitTypeName { get; set; }
        public List<UnitType> unitTypes { get; set; } = new List<UnitType>();
    }
}
