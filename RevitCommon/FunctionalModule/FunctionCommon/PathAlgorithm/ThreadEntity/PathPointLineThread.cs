using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.ThreadEntity
{
    /// <summary>
    /// One route search of a batch (SafePath.GetPathThread): from StartPoint to the nearest of the target
    /// lines (AlwaysPathLines) over the map; PathLines is the route found and EndPoint where it arrives.
    /// </summary>
    public class PathPointLineThread
    {
        public PathPointLineThread(string id, Document document, XYZ startPoint, List<Curve> alwaysPathLines, MapDataInfo mapDataInfo,
            int clearWidth, int reachWidth, SearchType searchType)
        {
            Id = id;
            Document = document;
            StartPoint = startPoint;
            AlwaysPathLines = alwaysPathLines;
            MapDataInfo = mapDataInfo;
            ClearWidth = clearWidth;
            ReachWidth = reachWidth;
            SearchType = searchType;
        }

        public string Id { get; }
        public Document Document { get; }
        public XYZ StartPoint { get; }
        public List<Curve> AlwaysPathLines { get; }
        public MapDataInfo MapDataInfo { get; }
        /// <summary>Clear width (mm) the route keeps from obstacles.</summary>
        public int ClearWidth { get; }
        /// <summary>How near (mm) a target line the route may stop.</summary>
        public int ReachWidth { get; }
        public SearchType SearchType { get; }

        /// <summary>The route's straight runs (empty when none was found).</summary>
        public List<Line> PathLines { get; set; } = new List<Line>();
        public XYZ EndPoint { get; set; }

        /// <summary>Runs the search and keeps its result.</summary>
        public void Run()
        {
            var path = Document.GetPath(StartPoint, AlwaysPathLines, MapDataInfo, out var end, ClearWidth, ReachWidth, SearchType);
            EndPoint = end;
            PathLines = path == null ? new List<Line>() : path.GetNewLines();
        }
    }
}
