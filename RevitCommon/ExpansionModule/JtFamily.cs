using System;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtFamily
    {
        /// <summary>
        /// The family of that name, loaded from the file (in its own transaction) when the document
        /// does not hold it yet; a failure is written to message and gives null.
        /// </summary>
        public static Family Load(Document document, string familyName, string path, out StringBuilder message)
        {
            message = new StringBuilder();
            var family = new FilteredElementCollector(document).OfClass(typeof(Family)).Cast<Family>().FirstOrDefault(f => f.Name == familyName);
            if (family != null) return family;
            try
            {
                using (var t = new Transaction(document, "载入族"))
                {
                    t.Start();
                    if (!document.LoadFamily(path, out family)) message.AppendLine("族载入失败: " + path);
                    t.Commit();
                }
            }
            catch (Exception e)
            {
                message.AppendLine(e.ExceptionMessage());
            }
            return family;
        }
    }
}
