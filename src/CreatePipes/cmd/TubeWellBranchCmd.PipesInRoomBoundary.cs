/*
 * Geometric helpers for the tube-well branch command: picking the line nearest a point, gathering
 * elements whose bounding boxes overlap a room's box, and testing whether two curves intersect.
 * The room queries differ only in how far they stretch the room's box vertically and in which
 * elements they keep. The fields at the end hold the selected house-type and room-partition data,
 * a pipe distance, a level id and a pair of levels for the rest of the partial class.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Application = Autodesk.Revit.ApplicationServices.Application;
using ComboBox = System.Windows.Forms.ComboBox;
using DataGridView = System.Windows.Forms.DataGridView;
using Document = Autodesk.Revit.DB.Document;
using RibbonPanel = Autodesk.Revit.UI.RibbonPanel;
using TextBox = System.Windows.Forms.TextBox;
using UIDocument = Autodesk.Revit.UI.UIDocument;
using File = System.IO.File;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.ResidentialWaterMonomer.FormWindow.Form;
using ObnoRex.ResidentialWaterMonomer.PipeLayout;
using View = Autodesk.Revit.DB.View;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    public partial class TubeWellBranchCmd : YjBaseCommand
    {
        public Line GetNearLine(XYZ point, List<Line> Lines)
        {
            Line line = null;
            // Starting at Double.MaxValue means the first line always wins the first comparison,
            // so a null result happens only for an empty list.
            double nearestDistance = Double.MaxValue;
            foreach (Line l in Lines)
            {
                // The comparison is strict, so on equal distances the earliest line in the list is
                // kept.
                if (l.Distance(point) < nearestDistance)
                {
                    line = l;
                    nearestDistance =  l.Distance(point);
                }
            }
            return line;
        }

        /// <summary>
        /// Plain data holder pairing two strings, with no logic of its own.
        /// </summary>
        public class Huxingadanyuan
        {
            public string huxing { get; set; }
            public string danyuan { get; set; }
        }

        public static List<Element> PipeInsideTheRoomBoundary(Room room, Autodesk.Revit.DB.Document Doc)
        {
            var bb = room.get_BoundingBox(Doc.ActiveView);
            // Revit's internal length unit is the foot, so the box is widened 3 ft below and 3 ft
            // above the room, catching elements just outside its floor and ceiling.
            var xyz1 = new XYZ(bb.Min.X, bb.Min.Y, bb.Min.Z-3);
            var xyz2 = new XYZ(bb.Max.X, bb.Max.Y, bb.Max.Z+3);
            var outline = new Outline(xyz1, xyz2);
            var filter = new BoundingBoxIntersectsFilter(outline);
            var collector = new FilteredElementCollector(Doc);
            // No category or class filter is applied, so every element type whose box meets the
            // outline is returned, not only pipes.
            var eles = collector.WherePasses(filter).ToList();
            return eles;

        }

        public static List<Element> PipeInsideTheRoomBoundary3(Room room, Autodesk.Revit.DB.Document Doc)
        {
            var bb = room.get_BoundingBox(Doc.ActiveView);
            // Unlike the first overload, the lower bound stays at the room's minimum Z and only
            // the top is raised by 3 ft.
            var xyz1 = new XYZ(bb.Min.X, bb.Min.Y,  bb.Min.Z);
            var xyz2 = new XYZ(bb.Max.X, bb.Max.Y, bb.Max.Z + 3);
            var outline = new Outline(xyz1, xyz2);
            var filter = new BoundingBoxIntersectsFilter(outline);
            var collector = new FilteredElementCollector(Doc);
            var eles = collector.WherePasses(filter).ToList();
            return eles;

        }

        public static List<Element> PipeInsideTheRoomBoundary(Room room, Autodesk.Revit.DB.Document Doc, View view)
        {
            var bb = room.get_BoundingBox(view);
            var generalLevel = view.GenLevel;
            // The height comes from the named parameter on the view's level; the view must have a
            // level, since GenLevel is used directly.
            var levelH = generalLevel.GetParameter("立面").AsDouble();
            // The Z band is the level elevation ±1 ft; for example, a level at 10 ft gives a band
            // of 9 to 11 ft, regardless of the room's own height.
            var xyz1 = new XYZ(bb.Min.X, bb.Min.Y, levelH - 1);
            var xyz2 = new XYZ(bb.Max.X, bb.Max.Y, levelH + 1);
            var outline = new Outline(xyz1, xyz2);
            var filter = new BoundingBoxIntersectsFilter(outline);
            // Passing the view id limits the collection to elements visible in that view.
            var collector = new FilteredElementCollector(Doc, view.Id);
            // Here the results, unlike those of the other two queries, are narrowed to Pipe
            // instances.
            var eles = collector.WherePasses(filter).Where(x=>x is Pipe).ToList();
            return eles;

        }


        public static bool IsInster(Curve c1, Curve c2)
        {
            IntersectionResultArray r;
            var result = c1.Intersect(c2, out r);
            // Only Overlap counts as a hit; every other comparison result gives false.
            if (result != SetComparisonResult.Overlap)
                return false;
            if (r == null)
                return false;

            return true;

        }


        public List<DFWaterHouseTypeInfo> selectWaterHouseTypeInfos = new List<DFWaterHouseTypeInfo>();
        public List<DFWaterRoomPartitionInfo> selectWaterRoomPartitionInfos = new List<DFWaterRoomPartitionInfo>();
        /// <summary>
        /// Starts at zero and is private to this partial class.
        /// </summary>
        private double pipeDistance = 0;
        public ElementId zhuInLevelId = null;
        public List<Level> twoLevel = null;
    }

}
