/*
 * Collects the pipes in a view whose bounding boxes intersect a box made from a room's plan extent
 * and a band of one unit above and below the view's level elevation.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.RevitCommon.ExpansionModule;
using System.Collections.Generic;
using System.Linq;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.utils
{
    public class PipeInsideTheRoomBoundaryUtil
    {
        /// <summary>
        /// 获取室内空间内的所有管道
        /// </summary>
        /// <param name="room"></param>
        /// <returns></returns>
        public static List<Element> PipeInsideTheRoomBoundary(Element room, Document Doc, View view)
        {
            // Only the X and Y of the room box are used. GenLevel must be non-null, so the view
            // needs an associated level.
            BoundingBoxXYZ bb = room.get_BoundingBox(view);
            Level level = view.GenLevel;
            double elevation = level.GetParameter("立面").AsDouble();
            // Elevation is in Revit internal feet, so a level at 10 gives Z from 9 to 11. Pipes
            // that only cross the room's rectangular box also match.
            XYZ minXYZ = new XYZ(bb.Min.X, bb.Min.Y, elevation - 1);
            XYZ maxXYZ = new XYZ(bb.Max.X, bb.Max.Y, elevation + 1);
            Outline outline = new Outline(minXYZ, maxXYZ);
            BoundingBoxIntersectsFilter bbif = new BoundingBoxIntersectsFilter(outline);
            FilteredElementCollector collector = new FilteredElementCollector(Doc, view.Id);
            List<Element> elementList = collector.WherePasses(bbif).Where(x => x is Pipe).ToList();
            return elementList;
        }
    }
}
