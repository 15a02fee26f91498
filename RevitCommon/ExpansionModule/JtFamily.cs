using System.Linq;
using System.Text;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtFamily
    {
        /// <summary>
        /// The family of that name in the document, loaded from the file when it is not there yet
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
                message.AddLine(e.ExceptionMessage("载入族" + familyName + "失败"));
            }
            return family;
        }
    }
}
