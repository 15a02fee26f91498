namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.TaskBook
{
    /// <summary>A design-task-book entry: the sump pit (length, width, depth in mm) that rooms of a name get.</summary>
    public class RelatedEntityClass
    {
        public string roomName { get; set; }
        public double length { get; set; }
        public double width { get; set; }
        public double depth { get; set; }
    }
}
