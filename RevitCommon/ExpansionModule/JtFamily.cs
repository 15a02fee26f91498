using System.Linq;
using System.Text;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtFamily
    {
        /// <summary>
        /// Loads the family from the file unless a family of that name is already loaded; what goes
        /// wrong is written to message (empty when all is well).
        /// </summary>
        public static Family Load(Document document, string familyName, string path, out StringBuilder message)
        {
            message = new StringBuilder();
            var family = new FilteredElementCollector(document).OfClass(typeof(Family)).Cast<Family>().FirstOrDefault(f => f.Name == familyName);
            if (family != null) return family;
            using (var transaction = new Transaction(document, "载入族"))
            {
                try
                {
                    if (!document.IsModifiable) transaction.Start();
                    document.LoadFamily(path, out family);
                    if (transaction.HasStarted()) transaction.Commit();
                }
                catch (System.Exception ex)
                {
                    message.AppendLine("族载入失败：" + path + " " + ex.Message);
                }
            }
            return family;
        }
    }
}
