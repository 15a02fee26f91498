using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.Entity.RevitEnum;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtFamilyInstance
    {
        /// <summary>The instance's reference of a kind (its family's left, bottom... plane); null, with a note in message, when it has none.</summary>
        public static Reference GetSpecialFamilyReference(Document document, FamilyInstance instance, SpecialReferenceType type, ref StringBuilder message)
        {
            var kind = (FamilyInstanceReferenceType)System.Enum.Parse(typeof(FamilyInstanceReferenceType), type.ToString());
            var reference = instance.GetReferences(kind).FirstOrDefault();
            if (reference == null) (message ?? (message = new StringBuilder())).AppendLine("族实例" + instance.Id + "没有参照" + type);
            return reference;
        }
    }
}
