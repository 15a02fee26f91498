/*
 * Plain data holders for a nesting of entrance, level, house type and id. An EntranceInfo holds
 * levels, each level holds house types, and each house type holds ids with their integer room ids.
 * RestRoom records one room flat, carrying the same entrance, house type, id and level.
 */
using ObnoRex.RevitCommon.LogHelper;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.Pretreat.pojo
{
    public class EntranceInfo
    {
        public string entranceName { get; set; }

        public List<LevelHouseTypeInfo> levelHouseTypes { get; set; }
    }

    // 入口不同层，户型信息
    public class LevelHouseTypeInfo
    {
        public int level { get; set; }

        public List<HouseTypeInfo> houseTypes { get; set; }
    }

    //不同户型下，ID和房间列表
    public class HouseTypeInfo
    {
        public string houseTypeName { get; set; }

        public List<HouseTypeIdRooms> houseTypeIdRooms { get; set; }
    }

    //一户下的不同ID和房间列表
    public class HouseTypeIdRooms
    {
        public string id { get; set; }

        public List<int> roomIds { get; set; }
    }

    //每户信息
    public class RestRoom
    {
        public int roomId { get; set; }

        //入口
        public string entrance { get; set; }
        //户型名称
        public string houseType { get; set; }
        //展开方式编号
        public string houseTypeId { get; set; }
        //层数
        public int level { get; set; }

    }
}
