/*
 * Adds sprinkler positioning dimensions to the plan views whose name contains 消防建模 and whose level
 * elevation is below zero. DoWork first shrinks the text of the shared dimension type. For each
 * view it assigns every sprinkler head to the first room that contains it, then splits each room's
 * heads into groups that face one another without a room wall between them. SprayMark then runs
 * twice per room, once per reference name, and builds one dimension per group. It relies on
 * reartreatment to drop coinciding references and on GetWall to find the nearest boundary wall.
 * Problems collect in two shared StringBuilders, which ExportMessage logs or shows and then
 * clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using ObnoRex.RevitApplication.AidedMark.VentilationModerMark.Cmd;
using ObnoRex.RevitApplication.LotModeler.MathLib;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.ExpansionModule.Assembly;
using ObnoRex.RevitCommon.ExpansionModule.Assembly.CadList;
using ObnoRex.RevitCommon.ExpansionModule.Assembly.Color;
using ObnoRex.RevitCommon.ExpansionModule.Assembly.Functional;
using ObnoRex.RevitCommon.ExpansionModule.Assembly.ModelLine;
using ObnoRex.RevitCommon.ExpansionModule.Assembly.PlaneLine;
using ObnoRex.RevitCommon.ExpansionModule.Assembly.XYZ;
using ObnoRex.RevitCommon.LogHelper;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Exceptions;
using Floor = Autodesk.Revit.DB.Floor;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.SprayMark.Cmd
{
    [Autodesk.Revit.Attributes.TransactionAttribute(TransactionMode.Manual)]
    public class SprayPositioningMark : YjBaseCommand
    {
        /// <summary>
        /// Receives errorMessage through ExportMessage; the first argument is the log name used for
        /// this command.
        /// </summary>
        DebugLog errorLog = new DebugLog("喷淋尺寸标注", SoftWareType.RevitInternal);
        StringBuilder errorMessage = new StringBuilder();
        //用户
        StringBuilder userMessage = new StringBuilder();
        /// <summary>
        /// Set to the plan view being processed in DoWork; SprayMark and reartreatment fall back to
        /// the active view only while it is still null.
        /// </summary>
        ViewPlan markView;
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            //设置标注类型 文字大小
            var tyep = Doc.DFDimensionType(out StringBuilder typeMessage);
            // The text-size change is committed on its own before any dimension is made, so every
            // dimension created later uses the smaller text.
            using (Transaction t = new Transaction(Doc, "缩小字体"))
            {
                t.Start();
                // The size is given in millimetres and converted to feet because Revit parameters
                // store lengths in feet.
                tyep.GetParameter("文字大小").Set(JtUnitConversion.MmToFoot(1.5));
                t.Commit();
            }
            //找出之下的平面视图
            var levels = Doc.GetElementsByClassAndCategory<ViewPlan>(BuiltInCategory.OST_Views).Where(x => x.Name.Contains("消防建模") && x.GenLevel.Elevation < 0).ToList();
            // Each matching view is processed independently: the rooms and sprinklers below are
            // collected from that view only.
            foreach (var level in levels)
            {
                markView = level;
                //获取位置视图下的房间
                var rooms = Doc.GetElementsByClassAndCategory<SpatialElement>(BuiltInCategory.OST_Rooms, level.Id).Cast<Room>().ToList();
                //获取位置视图下的所有喷头
                var sprays = Doc.GetElementsByClassAndCategory<FamilyInstance>(BuiltInCategory.OST_Sprinklers, level.Id).Where(x => x.Symbol.FamilyName.Contains("喷头")).ToList();
                // Maps a room's integer id to the heads inside it; a head that no room contains
                // never reaches this dictionary and is not dimensioned.
                var sprayDic = new Dictionary<int, List<FamilyInstance>>();
                foreach (var spray in sprays)
                {
                    // A head belongs to the first room in the list whose volume contains its
                    // point, so overlapping rooms never share a head.
                    Room roomTemp = null;
                    foreach (var room in rooms)
                    {
                        if (room.IsPointInRoomZ(spray.GetPoint()))
                        {
                            roomTemp = room;
                            break;
                        }
                    }
                    if (roomTemp == null) continue;
                    if (sprayDic.ContainsKey(roomTemp.Id.IntegerValue)) sprayDic[roomTemp.Id.IntegerValue].Add(spray);
                    else sprayDic.Add(roomTemp.Id.IntegerValue, new List<FamilyInstance> { spray });
                }

                // The group merges the per-dimension transactions into one undo step for the view
                // when Assimilate is called.
                using (TransactionGroup tg = new TransactionGroup(Doc, "创建喷淋"))
                {
                    tg.Start();
                    //遍历存在喷头的房间
                    foreach (var spray in sprayDic)
                    {
                        // Each inner list becomes one dimension. Ids records the heads already
                        // placed so that no head appears in two groups.
                        var dictTemp = new List<List<FamilyInstance>>();
                        var Ids = new List<int>();
                        var roomTemp = Doc.GetElement(new ElementId(spray.Key)) as Room;
                        // Only these boundary walls are used to decide whether two heads can be
                        // grouped and where a dimension line is placed.
                        var wallsTemp = roomTemp.GetBoundsIsWall(Doc).MergeCollection();
                        //每个房间都有自己的喷头范围

                        foreach (var spr in spray.Value)
                        {
                            // Every head not yet grouped starts a new group; its own candidate
                            // pass always adds itself, because its projection onto its own line is
                            // itself.
                            if (Ids.Contains(spr.Id.IntegerValue)) continue;//判断是否在使用中
                            var dictTemp2 = new List<FamilyInstance>();
                            // A one-foot line through the head along its facing direction is the
                            // reference axis; every candidate is measured against it.
                            var wLine1 = Line.CreateBound(spr.GetPoint(), spr.GetPoint().GetExtendPoint(spr.FacingOrientation.GetNormal(), 1));
                            foreach (var candidateSpray in spray.Value)
                            {
                                try
                                {
                                    if (Ids.Contains(candidateSpray.Id.IntegerValue)) continue;
                                    var p1 = candidateSpray.GetPoint();
                                    // The candidate is projected onto the axis and kept at its own
                                    // height, so only the plan offset from the axis counts.
                                    var p2 = candidateSpray.GetPoint().GetProject(wLine1).UniteZ(p1.Z);
                                    // A candidate lying on the axis within 0.001 ft joins
                                    // directly. This also avoids building a zero-length segment,
                                    // which Line.CreateBound rejects.
                                    if (p1.IsEqual(p2,0.001))
                                    {
                                        Ids.Add(candidateSpray.Id.IntegerValue);
                                        dictTemp2.Add(candidateSpray);
                                        continue;
                                    }
                                    // The perpendicular segment from the candidate to the axis is
                                    // tested against each wall; the first intersection found ends
                                    // the search.
                                    var wLine2 = Line.CreateBound(p1, p2);
                                    XYZ xyz = null;
                                    foreach (var wll in wallsTemp)
                                    {
                                        xyz = wll.GetCurve().GetLine().GetInterPoint(wLine2);
                                        if (xyz != null) break;
                                    }
                                    // No wall crosses the segment, so the candidate sees the axis
                                    // head across open space and joins its group.
                                    if (xyz == null)
                                    {
                                        Ids.Add(candidateSpray.Id.IntegerValue);
                                        dictTemp2.Add(candidateSpray);
                                    }
                                }
                                catch (Exception e)
                                {
                                    // A candidate that throws is reported by id in a dialog and
                                    // left ungrouped, so a later head can still pick it up.
                                    JtTaskDialog.Show(YjBaseCommand.TaskDialog,candidateSpray.Id.ToString());
                                   continue;
                                }
                            }
                            dictTemp.Add(dictTemp2);
                        }
                        // The same groups are dimensioned twice, once along each head reference,
                        // giving one dimension per direction.
                        SprayMark(dictTemp, wallsTemp, tyep, "中心(左/右)", roomTemp, out StringBuilder cahtSB1);
                        SprayMark(dictTemp, wallsTemp, tyep, "中心(前/后)", roomTemp, out StringBuilder cahtSB2);
                        errorMessage.AddLine(cahtSB1);
                        errorMessage.AddLine(cahtSB2);
                    }
                    tg.Assimilate();
                }
                // This check reads errorMessage after the SprayMark calls, which already clear it
                // through ExportMessage. Any line added here is shown by the next ExportMessage
                // call.
                if (errorMessage.Length > 0) userMessage.AddLine(level.Name + "存在标注失败");
            }
            return Result.Succeeded;
        }
        /// <summary>
        /// For each group, SprayMark picks the head with the most heads on a line through it,
        /// gathers each head's reference named name, and removes coinciding references. It then
        /// adds the nearest wall's exterior face ahead and places the dimension next to the nearest
        /// wall on the side. The first exception stops the remaining groups and is written to
        /// errorMessage.
        /// </summary>
        public void SprayMark(List<List<FamilyInstance>> SprayGroups, List<Wall> walls, DimensionType dimensionType, string name, Room room, out StringBuilder caht)
        {
            caht = new StringBuilder();
            try
            {
                //每个喷淋组
                foreach (var SprayGroup in SprayGroups)
                {
                    //获取当前视图方向的喷头直线
                    XYZ temp = null;
                    //获取每个喷头头与设置方向相匹配的标注范围
                    if (name.Equals("中心(前/后)")) temp = SprayGroup[0].FacingOrientation.GetNormal();
                    else temp = SprayGroup[0].HandOrientation.GetNormal();

                    // For each head, lists the group heads that lie on a line through it in the
                    // chosen direction, reaching 999 ft each way.
                    var spraysDic = new Dictionary<FamilyInstance, List<FamilyInstance>>();
                    //遍历组内的每个喷头，获取指定方向
                    foreach (var spray in SprayGroup)
                    {
                        var sprayDic2 = new List<FamilyInstance>();
                        //获取当前视图方向的喷头直线
                        var wLine = Line.CreateBound(spray.GetPoint().GetExtendPoint(temp, 999), spray.GetPoint().GetExtendPoint(temp.Negate(), 999));
                        foreach (var spray2 in SprayGroup)
                        {
                            //获取与当前直线相交的喷头
                            if (spray2.GetPoint().UniteZ(wLine.GetEndPoint(0).Z).IsInLine(wLine, true)) sprayDic2.Add(spray2);
                        }

                        //取范围最大的喷头
                        spraysDic.Add(spray, sprayDic2);
                    }
                    // The sort is stable, so ties keep group order. For example, with A and B on
                    // one line and C off it, A:2, B:2 and C:1 puts A first.
                    spraysDic = spraysDic.OrderByDescending(x => x.Value.Count).ToDictionary(s => s.Key, v => v.Value);
                    // The dimension direction starts at the best-aligned head; this one-foot line
                    // is also the dimension line when no side wall is found.
                    var line = Line.CreateBound(spraysDic.First().Key.GetPoint(), spraysDic.First().Key.GetPoint().GetExtendPoint(temp, 1));
                    var ra = new ReferenceArray();
                    foreach (var spray in SprayGroup)
                    {
                        // A head without a reference of this name makes the code throw, which
                        // aborts the remaining groups for this call.
                        var reference = spray.GetReferenceByName(name);
                        ra.Append(reference);
                    }
                    // Rays of 1000 ft from the chosen head in both directions look for the nearest
                    // wall ahead of and behind the head.
                    var Yline = Line.CreateBound(line.GetEndPoint(0), line.GetEndPoint(0).GetExtendPoint(line.Direction, 1000));
                    var NYLine = Line.CreateBound(line.GetEndPoint(0), line.GetEndPoint(0).GetExtendPoint(line.Direction.Negate(), 1000));
                    var wall1 = GetWall(walls, Yline).Key;
                    var wall2 = GetWall(walls, NYLine).Key;
                    //处理增加喷头参考
                    ra = reartreatment(ra, line, markView ?? (Doc.ActiveView as ViewPlan));
                    // The wall face nearest in the positive direction closes the dimension chain,
                    // so the heads are measured up to that wall.
                    if (wall1 != null) ra.Append(wall1.GetInOutFace(commandData, room, InOutType.外侧面).Reference);
                    var wallDic = new Dictionary<Wall, double>();
                    foreach (var spray in SprayGroup)
                    {
                        // The sideways direction is recomputed from the first head of the group,
                        // so it is the same for every head in the loop.
                        if (name.Equals("中心(前/后)")) temp = SprayGroup[0].HandOrientation.GetNormal();
                        else temp = SprayGroup[0].FacingOrientation.GetNormal().Negate();
                        // Each head casts a 99999 ft ray sideways. Each wall it hits is kept once,
                        // with its distance from the first head that found it.
                        var wall4 = GetWall(walls, Line.CreateBound(spray.GetPoint(), spray.GetPoint().GetExtendPoint(temp, 99999)));
                        if (wall4.Key != null && !wallDic.ContainsKey(wall4.Key))wallDic.Add(wall4.Key, wall4.Value);
                    }

                    // After sorting by distance, the wall closest to any head places the dimension
                    // line.
                    wallDic = wallDic.OrderBy(x => x.Value).ToDictionary(x=>x.Key,v=>v.Value);

                    // The wall's curve is offset back toward the heads by its width, converted to
                    // millimetres, plus 2, so the line runs beside the wall.
                    if(wallDic.Count>0)
                        line = wallDic.First().Key.GetCurve().OffsetCurve(temp.Negate(), wallDic.First().Key.Width.FootToMm() + 2).GetLine();
                    using (Transaction t = new Transaction(Doc, "创建标注"))
                    {
                        t.Start();
                        // Each group's dimension is committed in its own transaction, so a failure
                        // in a later group leaves the earlier dimensions in place.
                        Doc.Create.NewDimension(markView ?? Doc.ActiveView, line, ra, dimensionType);
                        t.Commit();
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are reported only through the error log and do not change the command's
                // result.
                errorMessage.AddLine(e.ExceptionMessage());
            }
            // Runs after every SprayMark call, so the log gets one entry per call and both buffers
            // start empty for the next call.
            ExportMessage();
        }
        /// <summary>
        /// 两个喷头已标注的,只保留其一
        /// </summary>
        /// <param name="refArray"></param>
        /// <param name="l"></param>
        /// <param name="vp"></param>
        /// <returns></returns>
        public ReferenceArray reartreatment(ReferenceArray refArray, Line l, ViewPlan vp)
        {
            // reartreatment returns a new array with one reference kept from each set of
            // coinciding ones, or null if anything outside the per-pair check throws.
            try
            {
                var f = new ReferenceArray();
                var references = new List<Reference>();

                foreach (Reference r in refArray)
                {
                    references.Add(r);
                }

                using (TransactionGroup tg = new TransactionGroup(Doc, "处理"))
                {
                    tg.Start();
                    using (Transaction t = new Transaction(Doc, "测试"))
                    {
                        t.Start();

                        // Pairs are compared in order, so the first reference of each coinciding
                        // set is the one kept.
                        for (int i = 0; i < references.Count; i++)
                        {
                            // j runs from the end down to i + 1, so removing references[j] never
                            // shifts an index still to be checked.
                            for (int j = references.Count - 1; j > i; j--)
                            {
                                ReferenceArray r = new ReferenceArray();
                                r.Append(references[i]);
                                r.Append(references[j]);
                                // Each pair of references gets a temporary dimension to read their
                                // distance. A value of 0 means the two heads sit on the same
                                // dimension line position, so the later one is dropped and only
                                // one of them is kept. When the text has units or a prefix the
                                // numeric Value is used, and a pair that cannot be dimensioned is kept.
                                double s;
                                try
                                {
                                    Dimension pairDim = Doc.Create.NewDimension(vp, l, r);
                                    if (!double.TryParse(pairDim.ValueString, out s)) s = pairDim.Value ?? 1;
                                }
                                catch (Exception)
                                {
                                    continue;
                                }
                                // A distance of exactly 0 means the two references fall at the
                                // same point on line l, so the later one is removed.
                                if (s == 0) references.RemoveAt(j);
                            }
                        }
                        t.Commit();
                    }
                    // Rolling back the group discards every temporary dimension, so the model is
                    // left unchanged; only the filtered list survives.
                    tg.RollBack();
                }

                foreach (var reference in references)
                {
                    f.Append(reference);
                }

                return f;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the wall whose curve crosses the given line nearest to the line's start, paired
        /// with that distance. When no wall is hit it returns the default pair, with a null wall
        /// and zero, which callers test through Key.
        /// </summary>
        public KeyValuePair<Wall, double> GetWall(List<Wall> walls, Line wLine1)
        {
            var distanceByWall = new Dictionary<Wall, double>();
            foreach (var wll in walls)
            {
                // Each wall is reduced to the line of its location curve before the intersection
                // test.
                var xyz = wll.GetCurve().GetLine().GetIntersectionPoint(wLine1);
                if (xyz == null) continue;
                if (!distanceByWall.ContainsKey(wll)) distanceByWall.Add(wll, wLine1.GetEndPoint(0).DistanceTo(xyz));
            }
            if (distanceByWall.Count > 0)
            {
                distanceByWall = distanceByWall.OrderBy(x => x.Value).ToDictionary(x => x.Key, v => v.Value);
                return distanceByWall.First();
            }
            return new KeyValuePair<Wall, double>();
        }
        /// <summary>
        /// 导出信息
        /// </summary>
        public void ExportMessage()
        {
            // Errors go only to the log file; only userMessage is shown to the user in a dialog.
            if (errorMessage.Length > 0)
            {
                errorLog.Error(errorMessage.ToString());
            }
            if (userMessage.Length > 0)
            {
                JtTaskDialog.Show(YjBaseCommand.TaskDialog, userMessage.ToString());
            }
            // Both buffers are cleared after every export, so each message is reported once.
            errorMessage.Clear();
            userMessage.Clear();
        }
    }
}
