using System;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtFamily
    {
        /// <summary>
        /// The family of that name, loaded from the file when the document does not hold it yet.
        /// The file is a family file, or a folder holding "&lt;name&gt;.rfa"; a name given as a
        /// file path names the family after the file. The load runs in its own transaction unless
        /// one is open. Null, with the reason in message, when it cannot be loaded.
        /// </summary>
        public static Family Load(this Document document, string familyName, string path, out StringBuilder message)
        {
            message = new StringBuilder();
            var name = familyName.EndsWith(".rfa", StringComparison.OrdinalIgnoreCase) ? Path.GetFileNameWithoutExtension(familyName.Replace('\\', '/')) : familyName;
            var family = new FilteredElementCollector(document).OfClass(typeof(Family)).Cast<Family>().FirstOrDefault(f => f.Name == name);
            if (family != null) return family;
            var file = Local(path);
            if (Directory.Exists(file)) file = Path.Combine(file, Local(familyName).EndsWith(".rfa", StringComparison.OrdinalIgnoreCase) ? Local(familyName) : familyName + ".rfa");
            if (!File.Exists(file))
            {
                message.AppendLine("族文件不存在：" + file);
                return null;
            }
            try
            {
                if (document.IsModifiable) document.LoadFamily(file, out family);
                else
                    using (var transaction = new Transaction(document, "载入族" + name))
                    {
                        transaction.Start();
                        document.LoadFamily(file, out family);
                        transaction.Commit();
                    }
            }
            catch (Exception ex)
            {
                message.AppendLine("载入族" + name + "失败：" + ex.Message);
            }
            return family;
        }

        /// <summary>A path written with Windows separators, made usable on this machine.</summary>
        private static string Local(string path) => Path.DirectorySeparatorChar == '\\' ? path : path.Replace('\\', Path.DirectorySeparatorChar);
    }
}







