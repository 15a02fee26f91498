using System.Text;
using Autodesk.Revit.DB;

namespace DesignTaskBook.Warm
{
    /// <summary>
    /// The heating part of the design task book (a separate product that keeps a project's design data). A
    /// document is tied to a task book by the id stored in its project information parameter "设计任务书".
    /// </summary>
    public static class WarmDTBUtil
    {
        private static int taskBookId = -1;

        /// <summary>Takes the document's task book id; -1 when the document is tied to none.</summary>
        public static int SetDesginTaskBookId(Document document)
        {
            var text = document.ProjectInformation?.LookupParameter("设计任务书")?.AsString();
            taskBookId = int.TryParse(text, out var id) ? id : -1;
            return taskBookId;
        }

        /// <summary>
        /// The heating zoning of the task book taken by SetDesginTaskBookId. The task book is not reachable
        /// outside its own program, so an empty zoning is returned and the reason noted in message.
        /// </summary>
        public static HeatingSystemZoning GetHeatingSystemZoning(ref StringBuilder message)
        {
            message = message ?? new StringBuilder();
            message.AppendLine("设计任务书" + taskBookId + "无法读取");
            return new HeatingSystemZoning();
        }
    }
}
