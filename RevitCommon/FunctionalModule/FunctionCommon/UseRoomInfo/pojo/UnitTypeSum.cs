using System.Collections.Generic;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo.pojo
{
    /// <summary>A house type of a building unit ("单元信息" and "户型信息") with its dwellings on every floor.</summary>
    public class UnitTypeSum
    {
        public string unitTypeName { get; set; }
        public List<UnitType> unitTypes { get; set; } = new List<UnitType>();

        public override string ToString() => unitTypeName;
    }
}

