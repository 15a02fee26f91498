using System.Linq;
using System.Text;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtFamily
    {
        /// <summary>
        /// Loads the family file unless a family of that name is in the document already; what goes wrong is
        /// written to message.
        /// </summary>
        public static Family Load(Document document, string familyName, string path, out StringBuilder message)
        {
            message = new StringBuilder();
            var family = new FilteredElementCollector(document).OfClass(typeof(Family)).Cast<Family>().FirstOrDefault(f => f.Name == familyName);
            if (family != null) return family;
            try
            {
                if (document.IsModifiable)
                {
                    document.LoadFamily(path, out family);
                    return family;
                }
                using (var transaction = new Transaction(document, "载入族"))
                {
                    transaction.Start();
                    document.LoadFamily(path, out family);
                    transaction.Commit();
                }
            }
            catch (System.Exception e)
            {
                message.AppendLine("载入族" + familyName + "失败:" + e.Message);
            }
            return family;
        }
    }
}
