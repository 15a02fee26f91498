using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.InfoCheck.Residential.Enum
{
    /// <summary>The checks InfoCheckResidential runs on a residential model; the remark is the category shown with the results.</summary>
    public enum InfoCheckType
    {
        [Remark("房间面积")] RoomArea,
        [Remark("房间信息")] RoomInfoCheck,
        [Remark("地漏信息")] FloorDrainCheck,
        [Remark("地漏服务房间")] FloorDrainCheckDrainageService,
        [Remark("排水区域")] DrainArea,
        [Remark("通气信息")] ReVent,
        [Remark("房间信息")] CHECKROOMINFO,
        [Remark("单体信息")] CHECKMUIDINGINFO,
        [Remark("管井对齐")] CHECKCOLLAPSESHAFT,
        [Remark("命名规范")] CHECKNAMINGLEGAL,
        [Remark("门信息")] CHECKDOORINFO,
        [Remark("楼层信息")] CHECKLAYERS,
        [Remark("卫生间降板")] CHECKSETPANTILEHOLD,
        [Remark("墙体信息")] CHECKWALL
    }
}
