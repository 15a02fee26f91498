using System.Linq;
using System.Text;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtFamily
    {
        /// <summary>
        /// The family of that name: the one already in the model, else loaded from the family file
        /// (in a transaction of its own when none is open). Null, with the reason in message, when
        /// it cannot be loaded.
        /// </summary>
        public static Family Load(Document document, string familyName, string path, out StringBuilder message)
        {
            message = new StringBuilder();
            var family = new FilteredElementCollector(document).OfClass(typeof(Family)).Cast<Family>().FirstOrDefault(f => f.Name == familyName);
            if (family != null) return family;
            try
            {
                if (document.IsModifiable) document.LoadFamily(path, out family);
                else
                    using (var transaction = new Transaction(document, "载入族"))
                    {
                        transaction.Start();
                        document.LoadFamily(path, out family);
                        transaction.Commit();
                    }
            }
            catch (System.Exception e)
            {
                message.AppendLine("族" + familyName + "载入失败: " + e.Message);
            }
            return family;
        }
    }
}
