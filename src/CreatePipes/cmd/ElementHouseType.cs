/*
 * Plain property holders that link Revit elements (rooms, pipes, flexible pipes, fixtures) to an
 * entrance door, with distances and directions to it. HouseTypeClass groups these per house type.
 * None of the classes sets defaults, so every list and element reference is null until a caller
 * assigns it.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    /// <summary>
    /// Pairs any element with a point; nothing here ties the point to the element's location.
    /// </summary>
    public class ElementClass
    {
        public Element element { get; set; }
        public XYZ point { get; set; }
    }
    public class HouseTypeClass
    {
        public string HouseType { get; set; }//当前判断的户型
        public FamilyInstance door { set; get; }//门图元
        public Pipe HousetypePipe { set; get; }//立管
        public List<Room> AllRooms { get; set; }//所有房间图元
        public List<PipeClass> PipeClassList { get; set; }//管道集合
        public List<FamilyInstanceClass> FixtureClassList { get; set; }//设备集合
        public List<FlexPipeClass> flexPipeClassList { get; set; }//软管集合
        public List<FamilyInstance> familyInstance { get; set; }//图元集合去除了软管，只做计算
        /// <summary>
        /// Holds other instances of the same class, so callers walking this list must expect nested
        /// lists and null entries.
        /// </summary>
        public List<HouseTypeClass> ElseHouseTypeList { get; set; }//其他户型集合
    }
    public class PipeClass
    {
        public Pipe pipe { set; get; }//管道图元
        public FamilyInstance door { set; get; }//门图元
        public XYZ qiDian { set; get; }//缝合管起点
        public XYZ zhongDian { set; get; }//缝合管终点
        public double startToDoor { get; set; }//管道起点到门的距离
        public XYZ startDirDoor { get; set; }//管道起点到门的方向
        public double endToDoor { get; set; }//管道终点到门的距离
        public XYZ endDirDoor { get; set; }//管道终点到门的方向
        /// <summary>
        /// Bool properties default to false and the int ids below default to 0 when a caller leaves
        /// them unset.
        /// </summary>
        public bool isConnSupervisor { get; set; }//是否带有主管
        public int connId1 { get; set; }//枚举值
        public int connId2 { get; set; }//枚举值
        public bool isWellToHome { get; set; }//是否井到户,默认false
    }
    public class FamilyInstanceClass
    {
        public FamilyInstance FamilyInstance { set; get; }//设备图元
        public FamilyInstance door { set; get; }//门图元
        public double DistanceToDoor { get; set; }//设备到入户门的长度
        public XYZ DirToDoor { get; set; }//设备指向入户门的方向
        public XYZ InstanceDir { get; set; }
    }
    /// <summary>
    /// Mirrors the start and end door fields of PipeClass, for flexible pipes.
    /// </summary>
    public class FlexPipeClass
    {
        public FlexPipe flexPipe { get; set; }//软管图元
        public FamilyInstance door { set; get; }//门图元
        public double startToDoor { get; set; }//软管起点到门的距离
        public XYZ startDirDoor { get; set; }//软管起点到门的方向
        public double endToDoor { get; set; }//软管终点到门的距离
        public XYZ endDirDoor { get; set; }//软管终点到门的方向
    }
}
