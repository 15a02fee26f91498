/*
 * One candidate pipe path held as a list of lines, with the branch rooms it serves and two integer
 * distance measures attached.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.entity
{
    public class RoutPath
    {
        public RoutPath()
        {
        }
        public RoutPath(List<Line> path, List<RoutingPipesEntity> routingPipes,int kichDis, int otherDis)
        {
            Path = path;
            RoutingPipes = routingPipes;
            KichDis = kichDis;
            OtherDis = otherDis;
        }
        /// <summary>
        /// Sets only Path. RoutingPipes and Point stay null and both distances stay zero, so code
        /// that reads those members must handle the defaults.
        /// </summary>
        public RoutPath(List<Line> Path)
        {
            this.Path = Path;
        }

        public List<Line> Path { get; set; }

        /// <summary>
        /// A free-form string that no constructor sets, so it is null until assigned.
        /// </summary>
        public string attribute { get; set; }
        
        /// <summary>
        /// 左右分支房间
        /// </summary>
        public List<RoutingPipesEntity> RoutingPipes { get; set; }
        
        /// <summary>
        /// 厨房与卫生间距离差
        /// </summary>
        public int KichDis { get; set; }
        /// <summary>
        /// 其它房间距离和
        /// </summary>
        public int OtherDis { get; set; }

        /// <summary>
        /// Explicitly initialised to null, which is also the default value; no constructor assigns
        /// it.
        /// </summary>
        public XYZ Point { get; set; } = null;
    }
}
