using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtFilledRegion
    {
        /// <summary>
        /// A new filled-region type of that name and colour, copied from the document's first one (in a
        /// transaction of its own when none is open); null, with the reason in message, when there is none.
        /// </summary>
        public static FilledRegionType CreateFilledRegionType(Document document, Color color, string name, ref StringBuilder message)
        {
            var source = new FilteredElementCollector(document).OfClass(typeof(FilledRegionType)).Cast<FilledRegionType>().FirstOrDefault();
            if (source == null) { (message = message ?? new StringBuilder()).AppendLine("没有填充区域类型"); return null; }
            Transaction t = document.IsModifiable ? null : new Transaction(document, "创建填充区域类型");
            t?.Start();
            var type = (FilledRegionType)source.Duplicate(name);
            type.Color = color;
            t?.Commit();
            return type;
        }

        /// <summary>
        /// A filled region of the type in the view, bounded by the curves as one loop, each curve turned to
        /// start where the one before ends (in a transaction
        /// of its own when none is open); null, with the reason in message, when it cannot be made.
        /// </summary>
        public static FilledRegion CreateFilledRegion<T>(Document document, View view, List<T> curves, FilledRegionType type, ref StringBuilder message) where T : Curve
        {
            Transaction t = document.IsModifiable ? null : new Transaction(document, "创建填充区域");
            t?.Start();
            try
            {
                var loop = new CurveLoop();
                foreach (Curve c in curves)
                    loop.Append(loop.NumberOfCurves() > 0 && !loop.Last().GetEndPoint(1).IsAlmostEqualTo(c.GetEndPoint(0)) ? c.CreateReversed() : c);
                var region = FilledRegion.Create(document, type.Id, view.Id, new List<CurveLoop> { loop });
                t?.Commit();
                return region;
            }
            catch (System.Exception e)
            {
                (message = message ?? new StringBuilder()).AppendLine(e.Message);
                t?.RollBack();
                return null;
            }
        }
    }
}
