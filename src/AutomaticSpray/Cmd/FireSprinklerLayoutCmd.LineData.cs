#region 标注归属关系说明
/*==================================
 * 文件名称：
 * 
 * 相关概述：
 * 
 * 关系说明：
 * -----ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Cmd.FireSprinklerLayoutCmd  【BIM工程师在项目模块】
 * 
 *==================================*/
#endregion

#region 引用命名
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using ObnoRex.ResidentialWaterMonomer.Apartment.DesignTaskBook;
using ObnoRex.ResidentialWaterMonomer.AutomaticSpray.BLL;
using ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Common;
using ObnoRex.ResidentialWaterMonomer.AutomaticSpray.DAL;
using ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Entity;
using ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Utils;
using ObnoRex.ResidentialWaterMonomer.Common.Utils;
using ObnoRex.ResidentialWaterMonomer.DAL;
using ObnoRex.ResidentialWaterMonomer.Entity;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using Spire.Doc;
using Document = Spire.Doc.Document;
using View = Autodesk.Revit.DB.View;
#endregion


namespace ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Cmd
{
    /// <summary>
    /// 【功能描述：外部命令功能】
    /// </summary>
    public partial class FireSprinklerLayoutCmd : YjBaseCommand
    {
    }

    /// <summary>
    /// 标记信息
    /// </summary>
    public class TextData
    {
        /// <summary>
        /// 转折最小线集合
        /// </summary>
        public List<Line> TurnMinLines { get; set; }

        /// <summary>
        /// 起点
        /// </summary>
        public XYZ StartPoint { get; set; }

        /// <summary>
        /// 短点
        /// </summary>
        public XYZ EndPoint { get; set; }
    }
    /// <summary>
    /// 移动线集合
    /// </summary>
    public class MoveLinesData
    {
        /// <summary>
        /// 原始线
        /// </summary>
        public Line OriginalLine { get; set; }

        /// <summary>
        /// 相交线
        /// </summary>
        public List<Line> IntersectLine { get; set; }
    }

    /// <summary>
    /// Groups one dry-pipe line with its DryPipe, its start and end points, a list of dry-pipe
    /// lines and a move line. Every member is a plain auto-property with no default value and no
    /// checks, so DryPipeLines and all the geometry stay null until a caller assigns them. Nothing
    /// here ties StartPoint and EndPoint to Line's own endpoints, so a caller that needs them to
    /// match must set them together.
    /// </summary>
    public class LineConnectData
    {
        /// <summary>
        /// 干管线
        /// </summary>
        public Line Line { get; set; }

        /// <summary>
        /// 干管
        /// </summary>
        public DryPipe dryPipe { get; set; }

        /// <summary>
        /// 起点
        /// </summary>
        public XYZ StartPoint { get; set; }

        /// <summary>
        /// 短点
        /// </summary>
        public XYZ EndPoint { get; set; }

        /// <summary>
        /// 干管线集合
        /// </summary>
        public List<Line> DryPipeLines { get; set; }

        /// <summary>
        /// 移动线
        /// </summary>
        public Line MoveLine { get; set; }
    }
}
