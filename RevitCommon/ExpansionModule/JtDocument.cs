using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.RevitCommon.Entity.RevitEnum;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtDocument
    {
        /// <summary>
        /// A detail line in a view, in the named line style and colour (lineWeight -1: the style's
        /// own), made in a transaction of its own when none is open.
        /// </summary>
        public static DetailCurve CreateCurveByLines(Document document, Line line, View view, string lineStyleName, Color color, int lineWeight)
        {
            Transaction t = document.IsModifiable ? null : new Transaction(document, "创建详图线");
            t?.Start();
            var curve = document.Create.NewDetailCurve(view, line).SetLineColor(document, lineStyleName, color);
            t?.Commit();
            return curve;
        }

        /// <summary>The drawing text type of a height (mm) and font (see JtText.DFTextNode).</summary>
        public static TextNoteType DFTextNode(this Document document, out StringBuilder message, double textHeight = 3.5, FontType fontType = FontType.宋体) =>
            JtText.DFTextNode(document, out message, textHeight, fontType);

        /// <summary>The placed rooms a plan shows.</summary>
        public static List<Room> GetRooms(this Document document, ViewPlan viewPlan) => JtRoom.GetRooms(document, viewPlan);

        /// <summary>The storeys: levels at the same elevation together, lowest first, by the first one's name.</summary>
        public static Dictionary<string, List<Level>> GetEntityLevels(this Document document) => JtLevel.GetEntityLevels(document);
    }
}
