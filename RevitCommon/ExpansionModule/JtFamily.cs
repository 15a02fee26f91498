using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtFamily
    {
        /// <summary>
        /// The family of that name in the document; loaded from the file (in a transaction of its
        /// own when none is open) when the document has none. Null, with the reason in message, when it cannot be loaded.
        /// </summary>
        public static Family Load(this Document document, string familyName, string path, out StringBuilder message)
        {
            message = new StringBuilder();
            var family = new FilteredElementCollector(document).OfClass(typeof(Family)).Cast<Family>().FirstOrDefault(f => f.Name == familyName);
            if (family != null) return family;
            if (!File.Exists(path) && !File.Exists(path.Replace('\\', '/')))
            {
                message.AppendLine("族文件不存在：" + path);
                return null;
            }
            if (document.IsModifiable) document.LoadFamily(path, out family);
            else
                using (var t = new Transaction(document, "载入族"))
                {
                    t.Start();
                    document.LoadFamily(path, out family);
                    t.Commit();
                }
            if (family == null) message.AppendLine("族载入失败：" + path);
            return family;
        }
    }
}
