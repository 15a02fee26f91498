using System.Linq;
using System.Text;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtDimension
    {
        /// <summary>The add-in's linear dimension type "DF_尺寸标注", made from the first dimension type when missing.</summary>
        public static DimensionType DFDimensionType(Document document, out StringBuilder message)
        {
            message = new StringBuilder();
            var types = new FilteredElementCollector(document).OfClass(typeof(DimensionType)).Cast<DimensionType>().ToList();
            var type = types.FirstOrDefault(t => t.Name == "DF_尺寸标注");
            if (type != null) return type;
            if (types.Count == 0)
            {
                message.AppendLine("文档中没有尺寸标注类型");
                return null;
            }
            // Opens its own transaction when called outside one.
            var transaction = document.IsModifiable ? null : new Transaction(document, "创建尺寸标注类型");
            transaction?.Start();
            type = (DimensionType)types[0].Duplicate("DF_尺寸标注");
            transaction?.Commit();
            return type;
        }
    }
}
