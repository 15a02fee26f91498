using System.Linq;
using System.Text;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtFamily
    {
        /// <summary>
        /// The family of that name: the loaded one, else loaded from the file. Null, with the
        /// reason in message, when the file cannot be loaded.
        /// </summary>
        public static Family Load(Document document, string familyName, string path, out StringBuilder message)
        {
            message = new StringBuilder();
            var family = new FilteredElementCollector(document).OfClass(typeof(Family)).Cast<Family>().FirstOrDefault(f => f.Name == familyName);
            if (family != null) return family;
            // Opens its own transaction when called outside one.
            var transaction = document.IsModifiable ? null : new Transaction(document, "载入族");
            transaction?.Start();
            try
            {
                document.LoadFamily(path, out family);
                transaction?.Commit();
            }
            catch (System.Exception e)
            {
                transaction?.RollBack();
                message.AppendLine("族" + familyName + "载入失败：" + e.Message);
            }
            return family;
        }
    }
}
