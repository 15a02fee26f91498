using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.NearestRoute.Entity
{
    /// <summary>The rooms a walking route may cross (see NearPath) and the route map laid over their joint outline.</summary>
    public class NearPathSearchRooms
    {
        public List<Room> Rooms { get; set; } = new List<Room>();
        public List<Curve> Outline { get; set; } = new List<Curve>();
        public MapDataInfo MapData { get; set; }
    }
}
