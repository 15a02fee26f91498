/*
 * Filters the candidate lines in place, keeping only those that lie in a corridor room on the
 * given plan view and sit more than 200 mm from the first parallel corridor wall that runs
 * alongside them. Each line is tested against every corridor room, and at the end the kept lines
 * replace the list's contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Cmd
{
    
    /// <summary>
    /// 自动喷淋管布置命令
    /// </summary>
    public partial class FireSprinklerLayoutCmd : YjBaseCommand
    {
        /// <summary>
        /// 处理线段
        /// </summary>
        public void ProcessingLine(ref List<Line> lines, ViewPlan viewPlan)
        {
            var entrys = new List<Line>();
            var rooms = JtFilter.GetElementsByClassAndCategory<SpatialElement>(Doc, BuiltInCategory.OST_Rooms, viewPlan.Id)
                .Where(x => (x as Room).IsCorridor()).Cast<Room>().ToList();//获取走廊
            foreach (var line in lines)
            {
                foreach (var room in rooms)
                {
                    // A line counts as inside a corridor only when both ends and its evaluated
                    // point pass IsPointInRoomZ.
                    if (room.IsPointInRoomZ(line.GetEndPoint(0)) &&
                        room.IsPointInRoomZ(line.GetEndPoint(1)) &&
                        room.IsPointInRoomZ(line.GetEvaluate()))
                    {
                        var curves = room.GetCurve().MergeCollection();//获取走廊墙体
                        // Walls are ordered by the distance from each wall's evaluated point to
                        // its projection on the line, so the closest walls are tested first.
                        curves = curves.OrderBy(x => x.GetEvaluate().GetProject(line).DistanceTo(x.GetEvaluate()))
                            .ToList();
                        foreach (var curve in curves)
                        {
                            if (curve.GetLine().Direction.GetNormal().IsVectorsEqual(line.Direction.GetNormal(), false))
                            {
                                var distance = curve.GetLine().GetDistance(line);
                                var curveLline = curve.GetLine().ToLineVector(line);
                                // The wall is shifted toward the line by their separation; a
                                // non-null overlap means the wall actually runs alongside the
                                // line.
                                var line1 = curve.GetLine().Move(curveLline, distance);
                                var line2 = line1.GetOverlappingLine(line);
                                if (line2 != null)
                                {
                                    if (distance > 200.MmToFoot())
                                    {
                                        // A line lying in more than one corridor can reach this
                                        // point again, so the check keeps it from being added
                                        // twice.
                                        if (!entrys.Contains(line))
                                        {
                                            entrys.Add(line);
                                        }
                                    }
                                    // Only the first parallel, overlapping wall decides: with a
                                    // wall 150 mm away, the line is not kept and farther walls are
                                    // never checked.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // Lines outside every corridor, or too close to their wall, are dropped here.
            lines.Clear();
            lines.AddRange(entrys);
        }
    }
}
