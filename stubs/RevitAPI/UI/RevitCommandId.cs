// Stand-in for the Revit API (Autodesk.Revit.UI): RevitCommandId, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.UI
{
    public class RevitCommandId
    {
        private RevitCommandId(PostableCommand command) { Command = command; Name = "ID_" + command; }
        internal PostableCommand Command { get; }
        public string Name { get; }
        public int Id => (int)Command;
        public static RevitCommandId LookupPostableCommandId(PostableCommand postableCommand) => new RevitCommandId(postableCommand);
    }
}
