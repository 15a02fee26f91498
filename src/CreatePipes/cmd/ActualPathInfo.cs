/*
 * Revit data holders for pipe routing: OutwardInfo pairs an original curve with its offset
 * replacement and can nest further offset records, while ActualPathInfo ties a curve to a wall by
 * integer id.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    public class PipelineData
    {
        public string id { get; set; }
    }
    /// <summary>
    /// 外偏信息
    /// </summary>
    public class OutwardInfo
    {
        
        public int id { get; set; }//  Id
        public Curve oldLine { get; set; }
        public Curve newLine { get; set; }
        public XYZ direction { get; set; }//方向
        /// <summary>
        /// Starts as an empty list so child records can be added without a null check; each child
        /// is itself an OutwardInfo, so the records can form a tree.
        /// </summary>
        public List<OutwardInfo> ofInfo = new List<OutwardInfo>();//偏移信息
    }
    public class ActualPathInfo
    {
        public int wallId { get; set; }
        public Curve curve { get; set; }
        public XYZ intersection { get; set; }//交点
        public XYZ direction { get; set; }//方向
        public int type { get; set; }//0穿外墙，1穿内墙
        public ActualPathInfo()
        {

        }
        /// <summary>
        /// Type keeps its default 0, so this record reads as an outer-wall crossing unless type is
        /// set later.
        /// </summary>
        public ActualPathInfo(int wallId, Curve curve)
        {
            this.wallId = wallId;
            this.curve = curve;
        }
        public ActualPathInfo(int wallId, Curve curve, int type)
        {
            this.type = type;
            this.curve = curve;
            this.wallId = wallId;
        }
        /// <summary>
        /// Type also stays 0 here, and direction stays null.
        /// </summary>
        public ActualPathInfo(int wallId, Curve curve, XYZ intersection)
        {
            this.wallId = wallId;
            this.curve = curve;
            this.intersection = intersection;
        }
    }
}
