/*
 * Two plain data holders for hydrant layout. UndergroundBusinessRoom groups levels under a custom
 * block name and maps lists of element ids to door family instances. FireHydrantClass carries one
 * placed hydrant: its instance and type, the room it sits in and the rooms along its riser, the
 * two points where it meets the riser pipework, the level, and several flags for riser linking.
 * Both types only store values; no member computes anything.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.entity
{
    public class UndergroundBusinessRoom
    {
        /// <summary>
        /// 自定义块名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 块包含层
        /// </summary>
        public List<Level> BusinessLevels { get; set; }

        /// <summary>
        /// 块对应完整层
        /// </summary>
        public List<Level> CompleteLevels { get; set; }

        /// <summary>
        /// Keyed by List&lt;ElementId&gt;, and Dictionary compares list keys by reference, so a
        /// lookup finds an entry only with the same list object used when adding it, not with
        /// another list holding the same ids.
        /// </summary>
        public Dictionary<List<ElementId>, List<FamilyInstance>> doorRoom { get; set; }


    }
    /// <summary>
    /// One instance per hydrant; callers fill it either through the full constructor or property by
    /// property after the empty one.
    /// </summary>
    public class FireHydrantClass
    {
        /// <summary>
        /// 消火栓表
        /// </summary>
        public FamilyInstance familyInstance { get; set; }


        /// <summary>
        /// Id is not a constructor parameter, so it stays 0 unless assigned after construction.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 房间曲线
        /// </summary>
        public List<Line> InstanceLines { get; set; }


        /// <summary>
        /// true  单栓  false双栓
        /// </summary>
        public bool symbolType { get; set; }

        /// <summary>
        /// 放置房间
        /// </summary>
        public Room InstanceRoom { get; set; }

        /// <summary>
        /// 消火栓桩所在的房间
        /// </summary>
        public List<Room> VerticalRooms { get; set; }

        /// <summary>
        /// 消火栓与栈管线交点
        /// </summary>
        public XYZ PipeXyz { get; set; }

        /// <summary>
        /// 消火栓与栈管线交点
        /// </summary>
        public XYZ LoopingPipeXyz { get; set; }

        /// <summary>
        /// 是否转换 用于栈管连接
        /// </summary>
        public bool IsTransfer { get; set; }

        public bool IsFireFront { get; set; }

        public FamilySymbol FamilySymbol { get; set; }

        /// <summary>
        /// Set from its own argument, separately from the bool symbolType; the constructor does not
        /// derive one from the other.
        /// </summary>
        public int SingleOrDoube { get; set; }

        public bool IsWellPlacePipe { get; set; }

        public Level Level { get; set; }

        /// <summary>
        /// Sets every property except Id; isTransfer comes last even though IsTransfer is declared
        /// before IsFireFront.
        /// </summary>
        public FireHydrantClass(
            FamilyInstance familyInstance,
           List<Line> instanceLines,
           bool symbolType,
           Room instanceRoom,
           List<Room> verticalRooms,
           XYZ pipeXyz,
           XYZ loopingPipeXyz,
           bool isFireFront,
           FamilySymbol familySymbol,
           int singleOrDoube,
           bool isWellPlacePipe,
           Level level,
           bool isTransfer
            )
        {
            // this. is needed here and for symbolType because those parameters share the property
            // names exactly.
            this.familyInstance = familyInstance;
            InstanceLines = instanceLines;
            this.symbolType = symbolType;
            InstanceRoom = instanceRoom;
            VerticalRooms = verticalRooms;
            PipeXyz = pipeXyz;
            LoopingPipeXyz = loopingPipeXyz;
            IsFireFront = isFireFront;
            FamilySymbol = familySymbol;
            SingleOrDoube = singleOrDoube;
            IsWellPlacePipe = isWellPlacePipe;
            Level = level;
            IsTransfer = isTransfer;
        }

        public FireHydrantClass()
        {
        }
    }
}
