/*
 * Holds the data gathered for one fire hydrant: the family instance, its room, its boundary curve
 * loops, a placement point, the door-swing lines, a removal flag, a symbol orientation flag and a
 * water supply point. It has no behaviour of its own, so the code that fills it decides whether
 * these values agree with each other.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    public class BaseMenFireEntity
    {

        /// <summary>
        /// All reference properties stay null and both flags stay false, so every value must be set
        /// through the property setters before use.
        /// </summary>
        public BaseMenFireEntity() { }


        public BaseMenFireEntity(FamilyInstance familyInstance,Room room,List<List<Curve>> instanceBounds,bool isCancle,XYZ instancePoint,List<Line> instanceLines,bool symbolType,XYZ pipePoint)
        {
            FamilyInstance = familyInstance;
            Room = room;
            // The caller's lists are stored by reference rather than copied, so later changes to
            // those lists also show up here.
            InstanceBounds = instanceBounds;
            IsCancle = isCancle;
            InstancePoint = instancePoint;
            InstanceLines = instanceLines;
            SymbolType = symbolType;
            PipePoint = pipePoint;
        }



        /// <summary>
        /// 拿到消火栓对象
        /// </summary>
        public FamilyInstance FamilyInstance { get; set; }

        /// <summary>
        /// 拿到每个消火栓的房间
        /// </summary>
        public Room Room { get; set; }

        /// <summary>
        /// 消火栓边界
        /// </summary>
        public List<List<Curve>> InstanceBounds { get; set; }

        

        /// <summary>
        /// 是否需要删除
        /// </summary>
        public bool IsCancle { get; set; }

        /// <summary>
        /// 消火栓的定位点
        /// </summary>
        public XYZ InstancePoint { get; set; }

        /// <summary>
        /// 消火栓的九条门开线
        /// </summary>
        public List<Line>InstanceLines { get; set; }

        /// <summary>
        /// symbol类型 0向里，1向外
        /// </summary>
        public bool SymbolType { get; set; }


        /// <summary>
        /// 给水点位置
        /// </summary>
        public XYZ PipePoint { get; set; }

    }
}
