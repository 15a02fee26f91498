using System.Linq;
using System.Text;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtDimension
    {
        /// <summary>
        /// The drawing dimension type "DF-尺寸标注": made, when missing, as a copy of the document's
        /// first dimension type (in a transaction of its own when none is open). Null, with the reason in message, when the document has none.
        /// </summary>
        public static DimensionType DFDimensionType(this Document document, out StringBuilder message)
        {
            message = new StringBuilder();
            const string name = "DF-尺寸标注";
            var types = new FilteredElementCollector(document).OfClass(typeof(DimensionType)).Cast<DimensionType>().ToList();
            var type = types.FirstOrDefault(t => t.Name == name);
            if (type != null) return type;
            if (types.Count == 0)
            {
                message.AppendLine("文档中没有尺寸标注类型");
                return null;
            }
            Transaction t0 = document.IsModifiable ? null : new Transaction(document, "创建尺寸标注类型");
            t0?.Start();
            type = (DimensionType)types[0].Duplicate(name);
            t0?.Commit();
            return type;
        }
    }
}

