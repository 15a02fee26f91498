/*
 * Runs each requested check on the active document and gathers the problem rows per check type.
 * InfoCheck starts an optional progress process, calls Check once for each distinct type, and then
 * tries to stop the process even when a check throws. Check collects rooms, placed rooms and
 * levels sorted by elevation, then switches on the type. The name predicates (IsShaft,
 * IsDrainRoom, IsRoof) classify elements by substring. Row turns an element and a message into a
 * ListViewInfo_Model that carries the element's level name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.InfoCheck.Residential.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.InfoCheck.Residential.Enum;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.InfoCheck.Residential.Core
{
    /// <summary>
    /// Checks a residential architecture model for what the water design reads from it, and
    /// lists the problems found per check, in the order the checks are asked for.
    /// </summary>
    public static class InfoCheckResidential
    {
        /// <summary>
        /// Fragments are matched with case-sensitive Contains, which is why both letter cases of
        /// the short form are listed; a room matching any fragment counts as a shaft.
        /// </summary>
        private static readonly string[] ShaftNames = { "暖井", "水井", "水暖", "SJ", "sj" };
        private static readonly string[] RoofNames = { "屋顶", "屋面", "机房" };
        /// <summary>
        /// A placed, non-shaft room must hold each of these as a non-empty string; a parameter that
        /// is absent counts the same as an empty one.
        /// </summary>
        private static readonly string[] RoomInfoNames = { "单元信息", "户型信息", "户型ID" };

        /// <summary>
        /// Runs the checks on the active document. progressApp is the progress window program
        /// shown while they run (left out when it is not installed).
        /// </summary>
        public static Dictionary<InfoCheckType, List<ListViewInfo_Model>> InfoCheck(ExternalCommandData commandData, List<InfoCheckType> infoCheckTypes, string progressApp)
        {
            var document = commandData.Application.ActiveUIDocument.Document;
            var result = new Dictionary<InfoCheckType, List<ListViewInfo_Model>>();
            Process progress = null;
            try
            {
                // Starting the progress window is best effort: a missing file or a failed start
                // leaves progress null, and the checks still run.
                if (File.Exists(progressApp)) progress = Process.Start(progressApp);
            }
            catch (Exception) { }
            try
            {
                // A type listed twice is run only once, because the first result already holds its
                // key.
                foreach (var type in infoCheckTypes)
                    if (!result.ContainsKey(type)) result.Add(type, Check(document, type));
            }
            finally
            {
                // This runs whether or not a check throws, so the progress window does not outlive
                // the checks; an exception from a check still reaches the caller afterwards.
                try { if (progress != null && !progress.HasExited) progress.Kill(); } catch (Exception) { }
            }
            return result;
        }

        private static List<ListViewInfo_Model> Check(Document doc, InfoCheckType type)
        {
            // Rooms are collected afresh on every call, so n requested types scan the model n
            // times; rooms with area 0 are unplaced or unbounded and stay in this list for the
            // checks that report them.
            var rooms = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Rooms).OfType<Room>().ToList();
            var placed = rooms.Where(r => r.Area > 0).ToList();
            // Levels are sorted by ascending elevation: the shaft check takes the first level
            // above from this order, and SameElevations compares only neighbouring levels.
            var levels = new FilteredElementCollector(doc).OfClass(typeof(Level)).Cast<Level>().OrderBy(l => l.Elevation).ToList();
            var rows = new List<ListViewInfo_Model>();
            switch (type)
            {
                case InfoCheckType.RoomArea:
                    foreach (var r in rooms.Where(r => r.Area <= 0)) rows.Add(Row(r, "房间未放置或不闭合，面积为0"));
                    break;
                case InfoCheckType.RoomInfoCheck:
                    foreach (var r in placed.Where(r => !IsShaft(r)))
                    {
                        // A room without the parameter gives null, which IsNullOrEmpty treats as
                        // missing; a room with only the first name filled gets one row listing the
                        // other two.
                        var missing = RoomInfoNames.Where(n => string.IsNullOrEmpty(r.LookupParameter(n)?.AsString())).ToList();
                        if (missing.Count > 0) rows.Add(Row(r, "房间缺少" + string.Join("、", missing)));
                    }
                    break;
                case InfoCheckType.FloorDrainCheck:
                    {
                        var drains = FloorDrains(doc);
                        foreach (var r in placed.Where(r => r.Name.Contains("卫生间") || r.Name.Contains("阳台")))
                            if (!drains.Any(d => r.IsPointInRoom(Point(d)))) rows.Add(Row(r, "房间内没有布置地漏"));
                    }
                    break;
                case InfoCheckType.FloorDrainCheckDrainageService:
                    foreach (var d in FloorDrains(doc))
                        if (!placed.Any(r => r.IsPointInRoom(Point(d)))) rows.Add(Row(d, "地漏不在任何房间内，无法确定服务的房间"));
                    break;
                case InfoCheckType.DrainArea:
                    // Shafts are matched by level id only, not by position, so one shaft anywhere
                    // on the level satisfies every drain room on that level.
                    foreach (var r in placed.Where(IsDrainRoom))
                        if (!placed.Any(s => IsShaft(s) && s.LevelId == r.LevelId)) rows.Add(Row(r, "本层没有管井，排水无法接入立管"));
                    break;
                case InfoCheckType.ReVent:
                case InfoCheckType.CHECKLAYERS:
                    // This problem belongs to the model rather than an element, so ElementId and
                    // LevelName stay null.
                    if (!levels.Any(IsRoof)) rows.Add(new ListViewInfo_Model { Name = "标高", Info = "没有屋顶层、屋面层或机房层标高，无法确定通气管伸顶高度" });
                    if (type == InfoCheckType.CHECKLAYERS) rows.AddRange(SameElevations(levels));
                    break;
                case InfoCheckType.CHECKROOMINFO:
                    foreach (var r in rooms)
                    {
                        if (r.Area <= 0) rows.Add(Row(r, "房间未放置或不闭合"));
                        else if (string.IsNullOrWhiteSpace(r.Name) || r.Name == "房间") rows.Add(Row(r, "房间没有命名"));
                    }
                    break;
                case InfoCheckType.CHECKMUIDINGINFO:
                    {
                        var info = doc.ProjectInformation;
                        if (info == null) rows.Add(new ListViewInfo_Model { Name = "项目信息", Info = "模型没有项目信息" });
                        else if (string.IsNullOrEmpty(info.Number)) rows.Add(Row(info, "项目信息没有填写单体名称(项目编号)"));
                    }
                    break;
                case InfoCheckType.CHECKCOLLAPSESHAFT:
                    {
                        var shafts = placed.Where(IsShaft).ToList();
                        foreach (var s in shafts)
                        {
                            var level = s.Level;
                            if (level == null) continue;
                            // Takes the lowest level strictly above this one from the sorted list;
                            // the 1e-6 tolerance keeps a level at the same height from being
                            // chosen.
                            var above = levels.FirstOrDefault(l => l.Elevation > level.Elevation + 1e-6);
                            // The shaft stops at the highest level that has one.
                            if (above == null || !shafts.Any(x => x.Level != null && x.Level.Elevation > level.Elevation + 1e-6)) continue;
                            // The shaft must overlap, in plan, a shaft on the very next level up.
                            // For example, with shafts at elevations 0, 3 and 9 and a bare level
                            // at 6, the shaft at 3 finds level 6 above it, finds no shaft there,
                            // and is reported.
                            if (!shafts.Any(x => x.LevelId == above.Id && OverlapInPlan(x, s))) rows.Add(Row(s, "上一层(" + above.Name + ")没有与之对齐的管井"));
                        }
                    }
                    break;
                case InfoCheckType.CHECKNAMINGLEGAL:
                    {
                        var plans = new FilteredElementCollector(doc).OfClass(typeof(ViewPlan)).Cast<ViewPlan>().Where(v => !v.IsTemplate).ToList();
                        // A level passes when any non-template plan generated from it has the
                        // required fragment in its name, so a level with no plan at all is
                        // reported.
                        foreach (var l in levels.Where(l => !plans.Any(v => v.GenLevel != null && v.GenLevel.Id == l.Id && v.Name.Contains("建筑建模"))))
                            rows.Add(Row(l, "标高没有名称含\"建筑建模\"的平面视图"));
                    }
                    break;
                case InfoCheckType.CHECKDOORINFO:
                    foreach (var d in new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Doors).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>())
                    {
                        var houseDoor = d.LookupParameter("户型门");
                        if (houseDoor == null) rows.Add(Row(d, "门没有\"户型门\"参数"));
                        else if (houseDoor.AsInteger() == 1)
                        {
                            var missing = new[] { "所属户型", "所属户型ID" }.Where(n => string.IsNullOrEmpty(d.LookupParameter(n)?.AsString())).ToList();
                            if (missing.Count > 0) rows.Add(Row(d, "户型门缺少" + string.Join("、", missing)));
                        }
                    }
                    break;
                case InfoCheckType.CHECKSETPANTILEHOLD:
                    foreach (var r in placed.Where(r => r.Name.Contains("卫生间")))
                    {
                        var p = r.LookupParameter("降板");
                        // The drop may be stored as text or as a number: text passes when it is
                        // non-empty, and a number passes only when it is positive.
                        if (p == null || (p.StorageType == StorageType.String ? string.IsNullOrEmpty(p.AsString()) : p.AsDouble() <= 0))
                            rows.Add(Row(r, "卫生间没有设置降板(参数\"降板\")"));
                    }
                    break;
                case InfoCheckType.CHECKWALL:
                    foreach (var w in new FilteredElementCollector(doc).OfClass(typeof(Wall)).Cast<Wall>())
                    {
                        // The width test runs only for walls whose LevelId resolves to a Level, so
                        // each wall gets at most one row.
                        if (!(doc.GetElement(w.LevelId) is Level)) rows.Add(Row(w, "墙没有所在标高"));
                        else if (w.Width <= 0) rows.Add(Row(w, "墙厚为0"));
                    }
                    break;
            }
            return rows;
        }

        private static bool IsShaft(Room room) => ShaftNames.Any(n => room.Name.Contains(n));

        /// <summary>
        /// Shafts are excluded first, so a name that matches both a shaft fragment and a room-type
        /// fragment is not a drain room.
        /// </summary>
        private static bool IsDrainRoom(Room room) => !IsShaft(room) && (room.Name.Contains("卫生间") || room.Name.Contains("厨房") || room.Name.Contains("阳台"));

        private static bool IsRoof(Level level) => RoofNames.Any(n => level.Name.Contains(n));

        private static List<FamilyInstance> FloorDrains(Document doc) =>
            new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                .Where(i => i.Name.Contains("地漏") || (i.Symbol != null && i.Symbol.FamilyName.Contains("地漏"))).ToList();

        /// <summary>
        /// An instance without a point location gets XYZ.Zero, and the room-containment tests then
        /// use that origin as its position.
        /// </summary>
        private static XYZ Point(FamilyInstance instance) => (instance.Location as LocationPoint)?.Point ?? XYZ.Zero;

        private static bool OverlapInPlan(Element a, Element b)
        {
            // The boxes are compared in X and Y only, so shafts on different levels can overlap.
            // Because the inequalities are strict, boxes that merely touch do not count, and a
            // null box on either side gives false.
            BoundingBoxXYZ x = a.get_BoundingBox(null), y = b.get_BoundingBox(null);
            return x != null && y != null && x.Min.X < y.Max.X && y.Min.X < x.Max.X && x.Min.Y < y.Max.Y && y.Min.Y < x.Max.Y;
        }

        /// <summary>
        /// Each level is compared with its predecessor, so in a run of equal elevations all but the
        /// first are reported; elevations 0, 3, 3, 3 give two rows.
        /// </summary>
        private static IEnumerable<ListViewInfo_Model> SameElevations(List<Level> levels) =>
            levels.Where((l, i) => i > 0 && Math.Abs(l.Elevation - levels[i - 1].Elevation) < 1e-6)
                .Select(l => Row(l, "与其他标高的高程相同"));

        /// <summary>
        /// A Level names itself as LevelName; any other element's level is looked up by LevelId,
        /// and a missing level leaves LevelName null. ElementIds is never set here.
        /// </summary>
        private static ListViewInfo_Model Row(Element element, string info) => new ListViewInfo_Model
        {
            Name = element.Name,
            LevelName = (element is Level ? element : element.Document.GetElement(element.LevelId))?.Name,
            Info = info,
            ElementId = element.Id
        };
    }
}
