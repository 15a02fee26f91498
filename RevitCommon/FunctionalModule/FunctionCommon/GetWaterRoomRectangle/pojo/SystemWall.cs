using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.GetWaterRoomRectangle.pojo
{
    /// <summary>The shaft wall a supply system's risers stand against (system J1 ... J4).</summary>
    public class SystemWall
    {
        public SystemWall(string system, Wall wall) { }
    }
}
