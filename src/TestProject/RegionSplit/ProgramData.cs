/*
 * Holds the settings for one pipe-layout option: a distance and a point for each of the left and
 * right guard walls, plus the straight-line spacing between sprinklers. It does no validation.
 */
using Autodesk.Revit.DB;

namespace TestProject.RegionSplit
{
    /// <summary>
    /// 作为布管方式的参数
    /// </summary>
    public class ProgramData
    {
        /// <summary>
        /// 左护墙距离
        /// </summary>
        public double LeftWallDistance { get; set; }

        /// <summary>
        /// 左护墙点
        /// </summary>
        public XYZ LeftWallPoint { get; set; }

        /// <summary>
        /// 右护墙距离
        /// </summary>
        public double RightWallDistance { get; set; }

        /// <summary>
        /// 右护墙点
        /// </summary>
        public XYZ RightWallPoint { get; set; }

        /// <summary>
        /// 喷头直线间距
        /// </summary>
        public double BaseSprinklerDistance { get; set; }

        /// <summary>
        /// Assigns each argument to its matching property. XYZ is a reference type, so the points
        /// are stored by reference, not copied.
        /// </summary>
        public ProgramData(double leftWallDistance, XYZ leftWallPoint, double rightWallDistance, XYZ rightWallPoint, double baseSprinklerDistance)
        {
            LeftWallDistance = leftWallDistance;
            LeftWallPoint = leftWallPoint;
            RightWallDistance = rightWallDistance;
            RightWallPoint = rightWallPoint;
            BaseSprinklerDistance = baseSprinklerDistance;
        }

        /// <summary>
        /// Leaves both distances and the spacing at 0 and both points null until they are set.
        /// </summary>
        public ProgramData()
        {
        }
    }
}
