/*
 * Lays out 100 mm horizontal sanitary pipes in a kitchen or balcony room, running from the room's
 * riser pipe to the sink-type fixture and the floor drain found on the given level.
 * BalconyAndKitchen takes the riser from its argument or from the room's stored piping
 * information, then sorts the room's family instances by family name. It branches on whether one
 * or both fixtures exist and on where they sit relative to the riser and a nearby wall. Floor
 * drains may be moved to keep clearances, then pipes are created at the offset height inside
 * transactions and joined with elbows or tees. Segmented copies of new run lines go to the shared
 * pipeCurves list, tee results go to pipes, and problems go to catchMessage and userMessage.
 */
using ObnoRex.ResidentialWaterMonomer.TestFunction;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.GetWaterRoomRectangle.cmd;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    /// <summary>
    /// 创建横管命令
    /// </summary>
    public partial class CreateHorizontalSewagePipeCmd : YjBaseCommand
    {
        /// <summary>
        /// Parameters: offset is the height handed to UniteZ for every new run's endpoints, and
        /// level supplies the level id for new pipes and filters which fixtures count. A non-null
        /// truePipe is used as the riser in place of the stored lookup. liPipe is only used in the
        /// final branch, where it is moved onto the drain and joined by a tee. Each Transaction is
        /// opened and committed inside its own branch, so several commits can happen in one call.
        /// </summary>
        public void BalconyAndKitchen(Room room, double offset, Level level, out StringBuilder catchMessage, out StringBuilder userMessage, Pipe truePipe = null, Pipe liPipe = null)
        {

            #region 功能实现

            // Both builders are created before any check. Every path, including the no-riser path,
            // therefore returns non-null builders that callers can test by Length.
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();

            Pipe mPipe = null;

            string roomName = room.Name;
            SewageVentRiserCmd.RoomPipingInformation rPipingInformation = new
                SewageVentRiserCmd.RoomPipingInformation();

            // RevitDateGet fills rPipingInformation for this room's id; only its pipeId string is
            // read below.
            SewageVentRiserCmd.RevitDateGet(Doc, room.Id, rPipingInformation);
            // A supplied truePipe takes priority and is also stored in the oneselfPipe field. The
            // stored-id path leaves oneselfPipe holding whatever value the field already had.
            if (truePipe != null)
            {
                mPipe = truePipe;
                oneselfPipe = mPipe;
            }
            else
            {
                if (rPipingInformation.pipeId != null)
                {
                    // int.Parse throws FormatException when pipeId is not a whole number. An
                    // element that is not a Pipe yields null through the as cast, which sends
                    // control to the no-riser branch at the end.
                    int id = int.Parse(rPipingInformation.pipeId);
                    Element element = Doc.GetElement(new ElementId(id));
                    mPipe = element as Pipe;
                }
            }
            //此时就开始干针对阳台或是厨房的事了

            if (mPipe != null)
            {
                #region 横管创建前信息提取


                //管道类型，管道系统类型
                ElementId mepCurveTypeId = WaterPipe.GetMEPCurveType(mPipe, Doc).Id;
                // The new pipes reuse the riser's pipe type and piping system type, so each
                // created run matches the riser's system.
                ElementId pipeSystemTypeId = WaterPipe.GetMepSystemType(mPipe, Doc).Id;

                FamilyInstance startFamily = null;
                FamilyInstance endFamily = null;
                Autodesk.Revit.DB.ElementId levelId = level.Id;
                // The view lookup uses the name string shown. GetRoomElems receives that view and
                // 2000 mm converted to feet, about 6.56 ft, because Revit stores lengths
                // internally in feet.
                ViewPlan viewPlan = JtElement.GetViewPlan(room, Doc, null, "给排水建模");

                List<Element> levelElems2 = TestClass1.GetRoomElems(room, Doc, viewPlan, JtUnitConversion.MmToFoot(2000), 0);

                // Only FamilyInstances whose LevelId equals the requested level are classified.
                // Because each match overwrites the variable, the last matching sink-type instance
                // and the last matching drain in enumeration order are the ones used.
                foreach (var e in levelElems2)
                {
                    if (e is FamilyInstance)
                    {
                        FamilyInstance instance = e as FamilyInstance;

                        if (instance.LevelId != null)
                        {
                            if (instance.LevelId == level.Id)
                            {

                                // The family is identified by substring tests on the value string
                                // of the "族" parameter, not by category.
                                string family = JtElement.GetParameter(instance, "族").AsValueString();

                                // Any family name containing one of these four sink or basin
                                // keywords becomes the start fixture; a name containing "地漏"
                                // becomes the drain. Other instances are skipped.
                                if (family.Contains("拖把池") || family.Contains("拖布池") || family.Contains("水槽") || family.Contains("面器"))
                                {
                                    startFamily = instance;
                                }
                                else if (family.Contains("地漏"))
                                {
                                    endFamily = instance;
                                }
                                else { continue; }
                            }
                            else
                            { continue; }
                        }
                        else
                        { continue; }
                    }
                }
                // Nothing is built when neither fixture was found; the method then returns with
                // empty messages.
                if (startFamily != null || endFamily != null)
                {
                    // This branch handles exactly one fixture, whichever it is. It runs a single
                    // straight run from that fixture's sanitary connector to the riser's first
                    // endpoint.
                    if ((startFamily != null && endFamily == null) || (startFamily == null && endFamily != null))
                    {
                        // Given the condition above, exactly one of the two assignments below
                        // runs, so endInstance is non-null whenever the else branch is reached.
                        FamilyInstance endInstance = null;
                        if (startFamily != null && endFamily == null)
                        {
                            endInstance = startFamily;
                        }
                        else if (startFamily == null && endFamily != null)
                        {
                            endInstance = endFamily;
                        }
                        if (endInstance == null)
                        { catchMessage.Append("赋值时出现问题"); }
                        else
                        {
                            XYZ end = null;
                            // The first connector whose PipeSystemType is Sanitary is taken. When
                            // the fixture has none, end stays null and the "空的" note is written
                            // instead of a pipe.
                            foreach (Connector c in endInstance.MEPModel.ConnectorManager.Connectors)
                            {
                                if (c.PipeSystemType == PipeSystemType.Sanitary)
                                {
                                    end = c.Origin;
                                    break;
                                }
                            }
                            if (end != null)
                            {
                                // The riser's endpoint 0 is the connection point. Both points pass
                                // through UniteZ with the same offset, so the new run lies at one
                                // elevation.
                                XYZ start = mPipe.GetCurve().GetEndPoint(0);
                                start = start.UniteZ(offset);
                                end = end.UniteZ(offset);
                                using (Transaction t = new Transaction(Doc, "创建横管"))
                                {
                                    t.Start();
                                    // Runs of 300 mm or less (about 0.984 ft) are not created. The
                                    // transaction still commits, with no changes.
                                    if (end.DistanceTo(start) > JtUnitConversion.MmToFoot(300))
                                    {
                                        // The run is drawn from the fixture to the riser point and
                                        // then forced to a 100 mm diameter.
                                        Pipe pipe1 = Pipe.Create(Doc, pipeSystemTypeId, mepCurveTypeId,
                                            levelId, end, start);
                                        WaterPipe.UpdateMepCurveDiameter(pipe1, JtUnitConversion.MmToFoot(100));

                                        Line line1 = Line.CreateBound(end, start);

                                        // SegmentationUtil receives only a copy of the run's line
                                        // with the value 60, and the merged result is appended to
                                        // the shared pipeCurves list. The Pipe element itself is
                                        // not passed.
                                        List<Curve> curves1 = SegmentationUtil.GetNewCurves(new List<Curve> { line1 }, 60).MergeCollection();
                                        pipeCurves.AddRange(curves1);
                                        if (oneselfPipe != null)
                                        {
                                            // Heights are compared after rounding feet to two
                                            // decimals. For example, 1.231 and 1.234 both become
                                            // 1.23 and count as equal, while 1.234 and 1.2351
                                            // become 1.23 and 1.24 and do not.
                                            XYZ evaluate = oneselfPipe.GetCurve().GetEvaluate();
                                            if (Math.Round(evaluate.Z, 2) == Math.Round(end.Z, 2))
                                            {
                                                // When the heights match, the existing riser and the
                                                // new run are joined at start through
                                                // ConnectingOrCreatingElbows.
                                                ConnectingOrCreatingElbows(oneselfPipe, pipe1, start, out _, out _);
                                            }
                                            else
                                            {
                                                // With differing heights, a joint is only attempted
                                                // when the room's level elevation is below 300 mm.
                                                // Otherwise pipe1 is left without a fitting to
                                                // oneselfPipe.
                                                if (room.Level.Elevation < JtUnitConversion.MmToFoot(300))
                                                {
                                                    // A gap over 0.01 ft means the offset moved start
                                                    // away from the riser's own endpoint. A bridging
                                                    // pipe2 then spans that gap and is elbowed to both
                                                    // the riser and pipe1.
                                                    if (start.DistanceTo(mPipe.GetCurve().GetEndPoint(0)) > 0.01)
                                                    {
                                                        Pipe pipe2 = Pipe.Create(Doc, pipeSystemTypeId, mepCurveTypeId,
                                                            levelId, mPipe.GetCurve().GetEndPoint(0), start);
                                                        WaterPipe.UpdateMepCurveDiameter(pipe2, JtUnitConversion.MmToFoot(100));

                                                        // Fitting errors and user notes from each
                                                        // CreateElbowInstance call are copied into this
                                                        // method's builders only when non-empty.
                                                        WaterPipe.CreateElbowInstance(Doc, oneselfPipe, pipe2, out StringBuilder cs1, out StringBuilder s2);
                                                        if (cs1.Length > 0)
                                                        {
                                                            catchMessage.AddLine(cs1);
                                                        }
                                                        if (s2.Length > 0)
                                                        {
                                                            userMessage.AddLine(s2);
                                                        }
                                                        //连接立管与横管
                                                        WaterPipe.CreateElbowInstance(Doc, pipe1, pipe2, out StringBuilder cs3, out StringBuilder cs2);
                                                        if (cs3.Length > 0)
                                                        {
                                                            catchMessage.AddLine(cs3);
                                                        }
                                                        if (cs2.Length > 0)
                                                        {
                                                            userMessage.AddLine(cs2);
                                                        }

                                                    }
                                                    else
                                                    {
                                                        // When start coincides with the riser endpoint,
                                                        // pipe1 is elbowed straight to oneselfPipe with no
                                                        // bridge.
                                                        WaterPipe.CreateElbowInstance(Doc, pipe1, oneselfPipe, out StringBuilder cs4, out StringBuilder cs5);
                                                        if (cs4.Length > 0)
                                                        {
                                                            catchMessage.AddLine(cs4);
                                                        }
                                                        if (cs5.Length > 0)
                                                        {
                                                            userMessage.AddLine(cs5);
                                                        }
                                                    }
                                                }
                                            }


                                        }
                                    }
                                    t.Commit();
                                }
                            }
                            else { catchMessage.AddLine("空的"); }
                        }
                    }
                    else
                    {
                        // Both fixtures exist here. This branch requires a sanitary connector on
                        // each one, because s and e are read below without checks.
                        Connector s = null;
                        foreach (Connector c in endFamily.MEPModel.ConnectorManager.Connectors)
                        {
                            if (c.PipeSystemType == PipeSystemType.Sanitary)
                            {
                                s = c;
                                break;
                            }
                        }
                        // Both connector points are given Z 0 so the distance and projection tests
                        // below are made in plan.
                        XYZ start = s.Origin;
                        start = start.UniteZ(0);
                        Connector e = null;
                        foreach (Connector c in startFamily.MEPModel.ConnectorManager.Connectors)
                        {
                            if (c.PipeSystemType == PipeSystemType.Sanitary)
                            {
                                e = c;
                                break;
                            }
                        }
                        XYZ end = e.Origin;
                        end = end.UniteZ(0);
                        // The drain clearance check runs only when IsHorizontal_Kz reports the
                        // riser pipe as horizontal.
                        if (MepCurveCheck.IsHorizontal_Kz(mPipe))
                        {
                            Line line2 = mPipe.GetCurve().GetLine();
                            line2 = line2.UniteZ(0);
                            // dis is the plan distance from the drain to the riser's line. A drain
                            // within 250 mm of that line is pushed away.
                            XYZ pt = start.GetProject(line2);
                            double dis = pt.DistanceTo(start);
                            if (dis < JtUnitConversion.MmToFoot(250))
                            {
                                var pt1 = end.GetProject(line2);
                                Line line1 = Line.CreateBound(pt1, end);
                                XYZ line1Dir = line1.Direction;
                                double line1Len1 = line1.Length;
                                // The drain is moved along the direction from the sink's foot on
                                // the riser line toward the sink. For example, with the sink 800
                                // mm from the line and the drain 100 mm from it, n = 800 − 100 +
                                // 300 = 1000 mm.
                                double n = line1Len1 - dis + JtUnitConversion.MmToFoot(300);
                                using (Transaction t = new Transaction(Doc, "移动地漏"))
                                {
                                    t.Start();
                                    ElementTransformUtils.MoveElement(Doc, endFamily.Id, n * line1Dir);
                                    // Regenerate runs before commit so the drain's connector
                                    // origins, read again below, reflect the move.
                                    Doc.Regenerate();
                                    t.Commit();
                                }
                            }
                        }
                        // WallToRelyOn picks a wall for the sink, and any message it returns is
                        // copied into catchMessage. The wall's line direction is what orients the
                        // riser ray below.
                        Wall wall = WallToRelyOn(room, startFamily, out StringBuilder wallMessage);
                        if (wallMessage.Length > 0)
                        {
                            catchMessage.AddLine(wallMessage);
                        }
                        //立管连接点
                        XYZ start1 = endFamily.GetPoint();
                        // n1 is the wall's line direction; the test ray from the riser runs
                        // parallel to the wall.
                        Autodesk.Revit.DB.XYZ n1 = wall.GetCurve().GetLine().Direction;
                        XYZ end1 = null;
                        foreach (Connector c in startFamily.MEPModel.ConnectorManager.Connectors)
                        {
                            if (c.PipeSystemType == PipeSystemType.Sanitary)
                            {
                                end1 = c.Origin;
                                break;
                            }
                        }
                        // end1 is the sink's sanitary connector at the offset height. Some
                        // branches below later reuse end1 for the drain.
                        end1 = end1.UniteZ(offset);

                        XYZ start2 = mPipe.GetCurve().GetEndPoint(0);
                        start2 = start2.UniteZ(offset);
                        // end2 lies 5 internal units, that is 5 ft or about 1524 mm, from the
                        // riser point along the wall direction.
                        XYZ end2 = start2 + 5 * n1;

                        Line riserRay = Line.CreateBound(start2, end2);
                        // Extend is called with 2000 mm and 0, lengthening the test ray. The sink
                        // alignment test then covers more than the 5 ft segment.
                        Line extendedRiserRay = riserRay.Extend(JtUnitConversion.MmToFoot(2000), 0);

                        XYZ end3 = null;
                        // end3 holds the drain's sanitary connector at the offset height and is
                        // refreshed after each drain move.
                        foreach (Connector c in endFamily.MEPModel.ConnectorManager.Connectors)
                        {
                            if (c.PipeSystemType == PipeSystemType.Sanitary)
                            {
                                end3 = c.Origin;
                                end3 = end3.UniteZ(offset);
                                break;
                            }
                        }

                        // A sink lying on the wall-parallel ray through the riser means sink and
                        // riser are aligned. The main run can then go straight from the sink to
                        // the riser.
                        if (end1.IsInLine(extendedRiserRay, false))
                        {
                            // l3 runs from the sink (endpoint 0, s2) to the riser (endpoint 1,
                            // e2), so l3.Direction points from the sink toward the riser.
                            Line l3 = Line.CreateBound(end1, start2);
                            //获取交点坐标
                            XYZ ptIn = end3.GetProject(l3);
                            XYZ s2 = l3.GetEndPoint(0);
                            XYZ e2 = l3.GetEndPoint(1);
                            // When the drain's foot ptIn falls within the sink–riser segment, the
                            // drain may branch onto the main run at that foot.
                            if (ptIn.IsInLine(l3, false))//有交点
                            {
                                // Feet at least 240 mm from both ends need no move; the empty
                                // block leaves the drain where it is. A foot exactly 240 mm from
                                // an end, or within 240 mm of both ends, matches none of the three
                                // tests and is also left unmoved.
                                if (ptIn.DistanceTo(s2) > JtUnitConversion.MmToFoot(240) && ptIn.DistanceTo(e2) > JtUnitConversion.MmToFoot(240))
                                {
                                }
                                else if (ptIn.DistanceTo(s2) < JtUnitConversion.MmToFoot(240) && ptIn.DistanceTo(e2) > JtUnitConversion.MmToFoot(240))
                                {
                                    using (Transaction t = new Transaction(Doc, "创建横管"))
                                    {
                                        t.Start();
                                        // With the foot near the sink end, the drain is moved
                                        // toward the riser by the shortfall. For example, a foot
                                        // 100 mm from the sink is moved 140 mm, leaving it 240 mm
                                        // from that end.
                                        double n2 = JtUnitConversion.MmToFoot(240) - ptIn.DistanceTo(end1);
                                        ElementTransformUtils.MoveElement(Doc, endFamily.Id, n2 * l3.Direction);
                                        t.Commit();
                                    }
                                    //立管连接点
                                    foreach (Connector c in endFamily.MEPModel.ConnectorManager.Connectors)
                                    {
                                        if (c.PipeSystemType == PipeSystemType.Sanitary)
                                        {
                                            end3 = c.Origin;
                                            end3 = end3.UniteZ(offset);
                                            break;
                                        }
                                    }
                                    // The drain's foot is projected again after the move, so the
                                    // length tests and the branch pipe use its new position.
                                    ptIn = end3.GetProject(l3);

                                }
                                else if (ptIn.DistanceTo(s2) > JtUnitConversion.MmToFoot(240) && ptIn.DistanceTo(e2) < JtUnitConversion.MmToFoot(240))
                                {
                                    // This mirrors the sink-end case: the shortfall from 240 mm at
                                    // the riser end is applied along the negated direction, back
                                    // toward the sink.
                                    using (Transaction t = new Transaction(Doc, "创建横管"))
                                    {
                                        t.Start();
                                        double n2 = JtUnitConversion.MmToFoot(240) - ptIn.DistanceTo(e2);
                                        ElementTransformUtils.MoveElement(Doc, endFamily.Id, n2 * l3.Direction.Negate());
                                        t.Commit();
                                    }
                                    //立管连接点
                                    foreach (Connector c in endFamily.MEPModel.ConnectorManager.Connectors)
                                    {
                                        if (c.PipeSystemType == PipeSystemType.Sanitary)
                                        {
                                            end3 = c.Origin;
                                            end3 = end3.UniteZ(offset);
                                            break;
                                        }
                                    }
                                    ptIn = end3.GetProject(l3);
                                }
                                // The main sink-to-riser run and the drain's branch are built in
                                // one transaction. Nothing is created when the sink is within 300
                                // mm of the riser.
                                using (Transaction t = new Transaction(Doc, "创建横管"))
                                {
                                    t.Start();
                                    if (end1.DistanceTo(start2) > JtUnitConversion.MmToFoot(300))
                                    {
                                        Pipe pipe1 = Pipe.Create(Doc, pipeSystemTypeId, mepCurveTypeId,
                                            levelId, end1, start2);
                                        WaterPipe.UpdateMepCurveDiameter(pipe1, JtUnitConversion.MmToFoot(100));
                                        Line pipeLine = Line.CreateBound(end1, start2);
                                        List<Curve> curves1 = SegmentationUtil.
                                            GetNewCurves(new List<Curve> { pipeLine }, 60).MergeCollection();
                                        pipeCurves.AddRange(curves1);

                                        Pipe pipe2 = null;
                                        // A direct branch is drawn only when its foot is over 300
                                        // mm from the riser and the drain is over 300 mm from its
                                        // foot. Otherwise the fallback below is used.
                                        if (ptIn.DistanceTo(start2) > JtUnitConversion.MmToFoot(300) && ptIn.DistanceTo(end3) > JtUnitConversion.MmToFoot(300))
                                        {
                                            pipe2 = Pipe.Create(Doc, pipeSystemTypeId, mepCurveTypeId,
                                               levelId, end3, ptIn);
                                            WaterPipe.UpdateMepCurveDiameter(pipe2, JtUnitConversion.MmToFoot(100));
                                            Line pipeLine2 = Line.CreateBound(end3, ptIn);
                                            List<Curve> curves2 = SegmentationUtil.
                                                GetNewCurves(new List<Curve> { pipeLine2 }, 60).MergeCollection();
                                            pipeCurves.AddRange(curves2);
                                        }
                                        else
                                        {
                                            // Fallback when the branch would be too short. The
                                            // drain and a new run are carried twice the main
                                            // length past the riser, then joined back with an
                                            // elbow. The new run continues the main run past the
                                            // riser, so the two are merged into one.
                                            XYZ n2 = l3.Direction;
                                            // Example: an l3 of 3 ft gives dis = 6 ft. ptIn2 then
                                            // lies 6 ft past the riser along the sink-to-riser
                                            // direction, and the drain is moved by that same
                                            // vector.
                                            double dis = l3.Length * 2;
                                            XYZ ptIn2 = start2 + dis * n2;
                                            ElementTransformUtils.MoveElement(Doc, endFamily.Id, dis * n2);
                                            Pipe pipe3 = Pipe.Create(Doc, pipeSystemTypeId, mepCurveTypeId,
                                                                                                 levelId, start2, ptIn2);
                                            WaterPipe.UpdateMepCurveDiameter(pipe3, JtUnitConversion.MmToFoot(100));
                                            Line pipeLine3 = Line.CreateBound(start2, ptIn2);
                                            List<Curve> curves2 = SegmentationUtil.
                                                GetNewCurves(new List<Curve> { pipeLine3 }, 60).MergeCollection();
                                            pipeCurves.AddRange(curves2);

                                            // end1 now holds the moved drain's connector at the
                                            // offset height. The sink point is no longer needed
                                            // once pipe1 exists.
                                            foreach (Connector c in endFamily.MEPModel.ConnectorManager.Connectors)
                                            {
                                                if (c.PipeSystemType == PipeSystemType.Sanitary)
                                                {
                                                    end1 = c.Origin;
                                                    end1 = end1.UniteZ(offset);
                                                    break;
                                                }
                                            }
                                            // The return run from the far point to the drain is
                                            // only drawn when it exceeds 300 mm. Otherwise pipe3
                                            // stays in place without an elbow or merge.
                                            if (ptIn2.DistanceTo(end1) > JtUnitConversion.MmToFoot(300))
                                            {
                                                Pipe pipe4 = Pipe.Create(Doc, pipeSystemTypeId, mepCurveTypeId,
                                                                                              levelId, ptIn2, end1);
                                                WaterPipe.UpdateMepCurveDiameter(pipe4, JtUnitConversion.MmToFoot(100));
                                                Line pipeLine4 = Line.CreateBound(ptIn2, end1);
                                                List<Curve> curves3 = SegmentationUtil.
                                                    GetNewCurves(new List<Curve> { pipeLine4 }, 60).MergeCollection();
                                                pipeCurves.AddRange(curves3);

                                                FamilyInstance e1 = WaterPipe.CreateElbowInstance(Doc,
                                                   pipe3, pipe4, out StringBuilder cs, out StringBuilder cs1);
                                                MEPCurveLinkUtils.ElowOrMerge(pipe1, pipe3);
                                            }
                                        }
                                    }
                                    t.Commit();
                                }
                            }
                            else
                            {
                                // The drain's foot falls outside the sink–riser segment here. A
                                // helper line starts at the point GetEvaluate returns on l3 and
                                // runs along the first direction GetVertical returns for l3's
                                // direction; Extend lengthens it by 2000 mm.
                                XYZ end2Evaluate = l3.GetEvaluate();
                                XYZ ptUp = l3.Direction.GetVertical().First();
                                XYZ pt1 = end2Evaluate + 5 * ptUp;
                                Line line0 = Line.CreateBound(end2Evaluate, pt1);
                                Line extendLine = line0.Extend(JtUnitConversion.MmToFoot(2000), 0);
                                // end3Line is the drain's foot on that helper line, and end4Line
                                // is that point taken back onto l3. Together they form a two-leg
                                // route from the drain to the main run.
                                XYZ end3Line = end3.GetProject(extendLine);
                                XYZ end4Line = end3Line.GetProject(l3);
                                using (Transaction t = new Transaction(Doc, "创建管道"))
                                {
                                    t.Start();
                                    // All of these runs, including the sink-to-riser run, are
                                    // created only when the drain is over 300 mm from the helper
                                    // line.
                                    if (end3.DistanceTo(end3Line) > JtUnitConversion.MmToFoot(300))
                                    {
                                        Pipe pipe1 = Pipe.Create(Doc, pipeSystemTypeId, mepCurveTypeId,
                                            levelId, end3, end3Line);
                                        WaterPipe.UpdateMepCurveDiameter(pipe1, JtUnitConversion.MmToFoot(100));
                                        Line pipeLine = Line.CreateBound(end3, end3Line);
                                        List<Curve> curves1 = SegmentationUtil.
                                            GetNewCurves(new List<Curve> { pipeLine }, 60).MergeCollection();
                                        pipeCurves.AddRange(curves1);

                                        Pipe pipe2 = Pipe.Create(Doc, pipeSystemTypeId, mepCurveTypeId,
                                                                                              levelId, end3Line, end4Line);
                                        WaterPipe.UpdateMepCurveDiameter(pipe2, JtUnitConversion.MmToFoot(100));
                                        Line pipeLine2 = Line.CreateBound(end3Line, end4Line);
                                        List<Curve> curves2 = SegmentationUtil.
                                            GetNewCurves(new List<Curve> { pipeLine2 }, 60).MergeCollection();
                                        pipeCurves.AddRange(curves2);
                                        //立管  横管连接
                                        FamilyInstance e1 = WaterPipe.CreateElbowInstance(Doc,
                                           pipe1, pipe2, out StringBuilder cs, out StringBuilder cs1);

                                        // pipe3 is the main run from sink to riser. The tee joins
                                        // pipe2's end into it.
                                        Pipe pipe3 = Pipe.Create(Doc, pipeSystemTypeId, mepCurveTypeId,
                                                                                              levelId, end1, start2);
                                        WaterPipe.UpdateMepCurveDiameter(pipe3, JtUnitConversion.MmToFoot(100));
                                        Line pipeLine3 = Line.CreateBound(end1, start2);
                                        List<Curve> curves3 = SegmentationUtil.
                                            GetNewCurves(new List<Curve> { pipeLine3 }, 60).MergeCollection();
                                        pipeCurves.AddRange(curves3);

                                        MEPCurve n4 = null;
                                        MEPCurve pipe6 = pipe3;
                                        MEPCurve pipe7 = pipe2;
                                        // NewTeeFitting takes pipe6 by ref and fills n4. The as
                                        // cast yields null when n4 is not a Pipe, and that null
                                        // would then be added to pipes.
                                        TestClass1.NewTeeFitting(Doc, ref pipe6, pipe7, ref n4, null);
                                        pipes.Add(n4 as Pipe);
                                    }
                                    t.Commit();
                                }
                            }
                        }
                        else
                        {
                            // The sink is off the wall-parallel ray here. pt is the sink's foot on
                            // the ray, and the run from pt to the riser, line3, becomes the main
                            // line; the sink then joins at pt.
                            XYZ pt = end1.GetProject(extendedRiserRay);
                            Line line3 = Line.CreateBound(pt, start2);
                            Line line5 = line3;
                            // ptPipe5 is the drain's foot on the pt-to-riser line. end2Line is pt
                            // (endpoint 0) and endEnd2 is the riser point (endpoint 1).
                            XYZ ptPipe5 = end3.GetProject(line5);
                            //获取起点与垂面的交点，中点，与终点
                            XYZ end2Line = line5.GetEndPoint(0);
                            XYZ endEnd2 = line5.GetEndPoint(1);

                            // The clearance and tee layout applies only when that main line
                            // exceeds 500 mm and room.IsCf() holds. Other cases fall to the final
                            // branch, which reshapes a single run.
                            if (line5.Length > JtUnitConversion.MmToFoot(500) && room.IsCf())
                            {
                                // A foot inside the segment lets the drain tee into the
                                // pt-to-riser run. The clearance is 240 mm at the pt end and 140
                                // mm at the riser end.
                                if (ptPipe5.IsInLine(line5, false))
                                {
                                    //创建加两根管道
                                    if (ptPipe5.DistanceTo(end2Line) > JtUnitConversion.MmToFoot(240) && ptPipe5.DistanceTo(endEnd2) > JtUnitConversion.MmToFoot(140))
                                    {
                                    }
                                    else if (ptPipe5.DistanceTo(end2Line) < JtUnitConversion.MmToFoot(240) && ptPipe5.DistanceTo(endEnd2) > JtUnitConversion.MmToFoot(140))
                                    {
                                        using (Transaction t = new Transaction(Doc, "创建横管"))
                                        {
                                            t.Start();
                                            // Example: a foot 90 mm from pt gives n5 = 150 mm
                                            // toward the riser. ptPipe5 is recomputed from the
                                            // moved drain, but end3 is left unchanged; the fresh
                                            // position is read into n0 below.
                                            double n5 = JtUnitConversion.MmToFoot(240) - ptPipe5.DistanceTo(end2Line);
                                            ElementTransformUtils.MoveElement(Doc, endFamily.Id, n5 * line5.Direction);
                                            t.Commit();
                                        }
                                        //立管连接点
                                        foreach (Connector c in endFamily.MEPModel.ConnectorManager.Connectors)
                                        {
                                            if (c.PipeSystemType == PipeSystemType.Sanitary)
                                            {
                                                XYZ end5 = c.Origin;
                                                end5 = end5.UniteZ(offset);
                                                ptPipe5 = end5.GetProject(line5);
                                                break;
                                            }
                                        }
                                    }
                                    else if (ptPipe5.DistanceTo(end2Line) > JtUnitConversion.MmToFoot(140) && ptPipe5.DistanceTo(endEnd2) < JtUnitConversion.MmToFoot(140))
                                    {
                                        // When too close to the riser end, the drain moves back
                                        // toward end2Line until it is 140 mm from the riser end.
                                        double n5 = JtUnitConversion.MmToFoot(140) - ptPipe5.DistanceTo(endEnd2);
                                        using (Transaction t = new Transaction(Doc, "移动元素"))
                                        {
                                            t.Start();
                                            ElementTransformUtils.MoveElement(Doc, endFamily.Id, n5 * line5.Direction.Negate());
                                            t.Commit();
                                        }
                                        //立管连接点
                                        foreach (Connector c in endFamily.MEPModel.ConnectorManager.Connectors)
                                        {
                                            if (c.PipeSystemType == PipeSystemType.Sanitary)
                                            {
                                                XYZ end5 = c.Origin;
                                                end5 = end5.UniteZ(offset);
                                                ptPipe5 = end5.GetProject(line5);
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Cases that fit none of the tests reach this note,
                                        // including both ends too close or a distance exactly at a
                                        // limit. The note does not stop the pipes from being
                                        // created below.
                                        catchMessage.AddLine("存在问题该房间" + room.Id?.ToString());
                                    }
                                    using (Transaction t = new Transaction(Doc, "创建横管"))
                                    {
                                        t.Start();
                                        XYZ n0 = null;
                                        // n0 is read from the drain after any move and becomes the
                                        // drain end of the branch pipe.
                                        foreach (Connector c in endFamily.MEPModel.ConnectorManager.Connectors)
                                        {
                                            if (c.PipeSystemType == PipeSystemType.Sanitary)
                                            {
                                                n0 = c.Origin;
                                                n0 = n0.UniteZ(offset);
                                                break;
                                            }
                                        }
                                        //横管
                                        Line line5Line = Line.CreateBound(end1, end2Line);
                                        // Only the sink-to-pt line is recorded here; the
                                        // pt-to-riser pipe5 created next is not added to
                                        // pipeCurves in this branch.
                                        List<Curve> curves1 = SegmentationUtil.
                                            GetNewCurves(new List<Curve> { line5Line }, 60).MergeCollection();
                                        pipeCurves.AddRange(curves1);
                                        Pipe pipe5 = Pipe.Create(Doc, pipeSystemTypeId, mepCurveTypeId,
                                            levelId, end2Line, endEnd2);
                                        WaterPipe.UpdateMepCurveDiameter(pipe5, JtUnitConversion.MmToFoot(100));
                                        // pipe4 carries the sink to pt, and the elbow turns it
                                        // onto pipe5, which runs along the main line to the riser.
                                        Pipe pipe4 = Pipe.Create(Doc, pipeSystemTypeId, mepCurveTypeId,
                                            levelId, end1, end2Line);
                                        WaterPipe.UpdateMepCurveDiameter(pipe4, JtUnitConversion.MmToFoot(100));
                                        WaterPipe.CreateElbowInstance(Doc, pipe4, pipe5, out StringBuilder cs8, out StringBuilder cs9);

                                        // pipe6 is the drain branch from n0 to its foot ptPipe5.
                                        // The tee below joins it into pipe5, and the tee result is
                                        // stored in pipes.
                                        Pipe pipe6 = Pipe.Create(Doc, pipeSystemTypeId, mepCurveTypeId,
                                            levelId, n0, ptPipe5);
                                        WaterPipe.UpdateMepCurveDiameter(pipe6, JtUnitConversion.MmToFoot(100));

                                        Line line6Line = Line.CreateBound(n0, ptPipe5);
                                        List<Curve> curves2 = SegmentationUtil.
                                            GetNewCurves(new List<Curve> { line6Line }, 60).MergeCollection();
                                        pipeCurves.AddRange(curves2);
                                        MEPCurve n7 = null;
                                        MEPCurve pipe7 = pipe5;
                                        MEPCurve pipe8 = pipe6;
                                        TestClass1.NewTeeFitting(Doc, ref pipe7, pipe8, ref n7, null);
                                        pipes.Add(n7 as Pipe);
                                        t.Commit();
                                    }
                                }
                                else
                                {
                                    // The foot lies outside the segment, beyond one of its ends.
                                    // Nearer to pt means beyond the pt end; nearer to the riser
                                    // means beyond the riser end. Equal distances match neither
                                    // test and build nothing.
                                    if (ptPipe5.DistanceTo(end2Line) < ptPipe5.DistanceTo(endEnd2))
                                    {
                                        XYZ xyz6 = null;
                                        XYZ xyz7 = null;
                                        // A foot more than 240 mm beyond pt lets the main line
                                        // start at the foot itself. line5 is line3 passed through
                                        // Extend with 0 and 1, and its endpoints xyz6 and xyz7
                                        // define the run toward the riser.
                                        if (ptPipe5.DistanceTo(pt) > JtUnitConversion.MmToFoot(240))
                                        {
                                            line3 = Line.CreateBound(ptPipe5, start2);
                                            line5 = line3.Extend(0, 1);
                                            xyz6 = line5.GetEndPoint(0);
                                            xyz7 = line5.GetEndPoint(1);
                                        }
                                        else
                                        {
                                            // With the foot within 240 mm of pt, the drain is
                                            // moved along the direction from pt toward the foot by
                                            // the shortfall. For example, 100 mm becomes a 140 mm
                                            // move.
                                            double n5 = JtUnitConversion.MmToFoot(240) - ptPipe5.DistanceTo(pt);
                                            XYZ n6 = Line.CreateBound(pt, ptPipe5).Direction;
                                            using (Transaction t = new Transaction(Doc, "移动元素"))
                                            {
                                                t.Start();
                                                ElementTransformUtils.MoveElement(Doc, endFamily.Id, n5 * n6);
                                                t.Commit();
                                            }
                                            //立管连接点
                                            foreach (Connector c in endFamily.MEPModel.ConnectorManager.Connectors)
                                            {
                                                // This loop has no break, so when several sanitary
                                                // connectors exist, end3 ends up with the last one's
                                                // origin.
                                                if (c.PipeSystemType == PipeSystemType.Sanitary)
                                                {
                                                    end3 = c.Origin;
                                                    end3 = end3.UniteZ(offset);
                                                }
                                                else
                                                { continue; }
                                            }
                                            // The line is rebuilt from the moved drain's foot on
                                            // the old line3 to the riser, then passed through
                                            // Extend with −100 mm and 1 before its endpoints are
                                            // taken.
                                            line3 = Line.CreateBound(end3.GetProject(line3), start2);
                                            line5 = line3.Extend(-JtUnitConversion.MmToFoot(100), 1);
                                            xyz6 = line5.GetEndPoint(0);
                                            xyz7 = line5.GetEndPoint(1);
                                        }
                                        using (Transaction t = new Transaction(Doc, "创建横管"))
                                        {
                                            t.Start();
                                            //横管
                                            if (end3.DistanceTo(xyz6) > JtUnitConversion.MmToFoot(300))
                                            {
                                                Pipe pipe5 = Pipe.Create(Doc, pipeSystemTypeId, mepCurveTypeId,
                                                    levelId, end3, xyz6);
                                                WaterPipe.UpdateMepCurveDiameter(pipe5, JtUnitConversion.MmToFoot(100));
                                                Line line5Line = Line.CreateBound(end3, xyz6);
                                                List<Curve> curves1 = SegmentationUtil.
                                                    GetNewCurves(new List<Curve> { line5Line }, 60).MergeCollection();
                                                pipeCurves.AddRange(curves1);
                                                //斜管
                                                if (xyz6.DistanceTo(xyz7) > JtUnitConversion.MmToFoot(300))
                                                {
                                                    Pipe pipe6 = Pipe.Create(Doc, pipeSystemTypeId, mepCurveTypeId,
                                                        levelId, xyz6, xyz7);
                                                    WaterPipe.UpdateMepCurveDiameter(pipe6, JtUnitConversion.MmToFoot(100));
                                                    Line line6Line = Line.CreateBound(xyz6, xyz7);
                                                    List<Curve> curves2 = SegmentationUtil.
                                                        GetNewCurves(new List<Curve> { line6Line }, 60).MergeCollection();
                                                    pipeCurves.AddRange(curves2);
                                                    FamilyInstance e1;
                                                    e1 = WaterPipe.CreateElbowInstance(Doc,
                                                        pipe5, pipe6, out StringBuilder cs, out StringBuilder cs1);
                                                    // The sink leg from end1 to pt is only added over
                                                    // 300 mm. The tee then joins it into the main leg
                                                    // pipe6, and the result goes to pipes.
                                                    if (end1.DistanceTo(pt) > JtUnitConversion.MmToFoot(300))
                                                    {
                                                        Pipe pipe10 = Pipe.Create(Doc, pipeSystemTypeId, mepCurveTypeId,
                                                            levelId, end1, pt);
                                                        WaterPipe.UpdateMepCurveDiameter(pipe10, JtUnitConversion.MmToFoot(100));
                                                        Line line7Line = Line.CreateBound(end1, pt);
                                                        List<Curve> curves3 = SegmentationUtil.
                                                            GetNewCurves(new List<Curve> { line7Line }, 60).MergeCollection();
                                                        pipeCurves.AddRange(curves3);
                                                        MEPCurve pipe7 = pipe6;
                                                        MEPCurve pipe8 = pipe10;
                                                        MEPCurve pipe9 = null;
                                                        TestClass1.NewTeeFitting(Doc, ref pipe7, pipe8, ref pipe9, null);
                                                        pipes.Add(pipe9 as Pipe);
                                                    }
                                                }
                                            }
                                            // Commit is guarded on the Started status; a
                                            // transaction in which no leg passed its length test
                                            // still commits with no changes.
                                            if (t.GetStatus() == TransactionStatus.Started)
                                            {
                                                t.Commit();
                                            }
                                        }
                                    }
                                    else if (ptPipe5.DistanceTo(end2Line) > ptPipe5.DistanceTo(endEnd2))
                                    {
                                        // Beyond the riser end, a 3000 mm-extended helper line is
                                        // built from the riser point along the first direction
                                        // GetVertical returns for the wall's direction. nLine21 is
                                        // the drain's foot on it.
                                        List<XYZ> pt1list = wall.GetCurve().GetLine().Direction.GetVertical();
                                        XYZ n0Add5 = start2 + 5 * pt1list.First();
                                        Line line4 = Line.CreateBound(start2, n0Add5);
                                        Line extendLine1 = line4.Extend(JtUnitConversion.MmToFoot(3000), 0);

                                        XYZ nLine21 = end3.GetProject(extendLine1);
                                        if (nLine21.DistanceTo(end3) < JtUnitConversion.MmToFoot(200))
                                        {
                                            // A drain within 200 mm of the helper line is moved
                                            // along the direction from the drain toward that line
                                            // by the shortfall. For example, a drain 50 mm away is
                                            // moved 150 mm.
                                            double n3 = JtUnitConversion.MmToFoot(200) - nLine21.DistanceTo(end3);
                                            XYZ moveDir = Line.CreateBound(end3, nLine21).Direction;
                                            using (Transaction t = new Transaction(Doc, "移动元素"))
                                            {
                                                t.Start();
                                                ElementTransformUtils.MoveElement(Doc, endFamily.Id, n3 * moveDir);
                                                t.Commit();
                                            }
                                            //立管连接点
                                            foreach (Connector c in endFamily.MEPModel.ConnectorManager.Connectors)
                                            {
                                                if (c.PipeSystemType == PipeSystemType.Sanitary)
                                                {
                                                    end3 = c.Origin;
                                                    end3 = end3.UniteZ(offset);
                                                    break;
                                                }
                                            }
                                            using (Transaction t = new Transaction(Doc, "创建管道"))
                                            {
                                                t.Start();
                                                // After the move, the drain is joined straight to
                                                // the riser point by one run, with no length check
                                                // or fitting at either end.
                                                Pipe pipe5 = Pipe.Create(Doc, pipeSystemTypeId, mepCurveTypeId,
                                              levelId, start2, end3);
                                                WaterPipe.UpdateMepCurveDiameter(pipe5, JtUnitConversion.MmToFoot(100));
                                                Line line5Line = Line.CreateBound(start2, end3);
                                                List<Curve> curves1 = SegmentationUtil.
                                                    GetNewCurves(new List<Curve> { line5Line }, 60).MergeCollection();
                                                pipeCurves.AddRange(curves1);
                                                t.Commit();
                                            }
                                            // The sink leg to pt and the pt-to-riser main leg are
                                            // then created in a separate transaction and joined by
                                            // an elbow.
                                            using (Transaction t = new Transaction(Doc, "创建横管"))
                                            {
                                                t.Start();
                                                //横管
                                                Pipe pipe6 = Pipe.Create(Doc, pipeSystemTypeId, mepCurveTypeId,
                                              levelId, end1, end2Line);
                                                WaterPipe.UpdateMepCurveDiameter(pipe6, JtUnitConversion.MmToFoot(100));
                                                Line line6Line = Line.CreateBound(end1, end2Line);
                                                List<Curve> curves2 = SegmentationUtil.
                                                    GetNewCurves(new List<Curve> { line6Line }, 60).MergeCollection();
                                                pipeCurves.AddRange(curves2);
                                                Pipe pipe7 = Pipe.Create(Doc, pipeSystemTypeId, mepCurveTypeId,
                                                    levelId, end2Line, endEnd2);
                                                WaterPipe.UpdateMepCurveDiameter(pipe7, JtUnitConversion.MmToFoot(100));
                                                Line line7Line = Line.CreateBound(end2Line, endEnd2);
                                                List<Curve> curves3 = SegmentationUtil.
                                                    GetNewCurves(new List<Curve> { line7Line }, 60).MergeCollection();
                                                pipeCurves.AddRange(curves3);
                                                FamilyInstance e1;
                                                e1 = WaterPipe.CreateElbowInstance(Doc,
                                                    pipe6, pipe7, out StringBuilder cs, out StringBuilder cs1);
                                                t.Commit();
                                            }
                                        }
                                        else
                                        {
                                            // With at least 200 mm clearance, the line from the
                                            // drain's foot to the riser goes through Extend with
                                            // −100 mm and 1. Its endpoint 0, LastPt, becomes the
                                            // bend where the drain leg turns toward the riser.
                                            Line lineLast = Line.CreateBound(nLine21, start2);
                                            Line LastLine = lineLast.Extend(-JtUnitConversion.MmToFoot(100), 1);
                                            XYZ LastPt = LastLine.GetEndPoint(0);
                                            using (Transaction t = new Transaction(Doc, "创建管道"))
                                            {
                                                t.Start();
                                                Pipe pipe5 = Pipe.Create(Doc, pipeSystemTypeId, mepCurveTypeId,
                                              levelId, end3, LastPt);
                                                WaterPipe.UpdateMepCurveDiameter(pipe5, JtUnitConversion.MmToFoot(100));
                                                Line line5Line = Line.CreateBound(end3, LastPt);
                                                List<Curve> curves1 = SegmentationUtil.
                                                    GetNewCurves(new List<Curve> { line5Line }, 60).MergeCollection();
                                                pipeCurves.AddRange(curves1);
                                                Pipe pipe6 = Pipe.Create(Doc, pipeSystemTypeId, mepCurveTypeId,
                                                 levelId, LastPt, start2);
                                                WaterPipe.UpdateMepCurveDiameter(pipe6, JtUnitConversion.MmToFoot(100));
                                                Line line6Line = Line.CreateBound(LastPt, start2);
                                                List<Curve> curves2 = SegmentationUtil.
                                                    GetNewCurves(new List<Curve> { line6Line }, 60).MergeCollection();
                                                pipeCurves.AddRange(curves2);
                                                FamilyInstance e1;
                                                e1 = WaterPipe.CreateElbowInstance(Doc,
                                                    pipe5, pipe6, out StringBuilder cs, out StringBuilder cs1);
                                                t.Commit();
                                            }
                                            // As in the other sub-case, the sink-to-pt and
                                            // pt-to-riser legs are created after the drain legs
                                            // and joined by an elbow.
                                            using (Transaction t = new Transaction(Doc, "创建横管"))
                                            {
                                                t.Start();
                                                //横管
                                                Pipe pipe5 = Pipe.Create(Doc, pipeSystemTypeId, mepCurveTypeId,
                                              levelId, end1, end2Line);
                                                WaterPipe.UpdateMepCurveDiameter(pipe5, JtUnitConversion.MmToFoot(100));
                                                Line line5Line = Line.CreateBound(end1, end2Line);
                                                List<Curve> curves1 = SegmentationUtil.
                                                    GetNewCurves(new List<Curve> { line5Line }, 60).MergeCollection();
                                                pipeCurves.AddRange(curves1);
                                                Pipe pipe6 = Pipe.Create(Doc, pipeSystemTypeId, mepCurveTypeId,
                                                 levelId, end2Line, endEnd2);
                                                WaterPipe.UpdateMepCurveDiameter(pipe6, JtUnitConversion.MmToFoot(100));
                                                Line line6Line = Line.CreateBound(end2Line, endEnd2);
                                                List<Curve> curves2 = SegmentationUtil.
                                                    GetNewCurves(new List<Curve> { line6Line }, 60).MergeCollection();
                                                pipeCurves.AddRange(curves2);
                                                FamilyInstance e1;
                                                e1 = WaterPipe.CreateElbowInstance(Doc,
                                                    pipe5, pipe6, out StringBuilder cs, out StringBuilder cs1);

                                                t.Commit();
                                            }
                                        }

                                    }
                                }
                            }
                            else
                            {
                                Line line2 = Line.CreateBound(ptPipe5, endEnd2);
                                XYZ ptN = null;
                                // ptN is the drain's sanitary connector origin at its own height,
                                // not offset. It is used for the plan projection and as the target
                                // for liPipe.
                                foreach (Connector c in endFamily.MEPModel.ConnectorManager.Connectors)
                                {
                                    if (c.PipeSystemType == PipeSystemType.Sanitary)
                                    {
                                        ptN = c.Origin;
                                        break;
                                    }
                                }
                                Pipe pipe2 = null;
                                using (Transaction t = new Transaction(Doc, "创建横管"))
                                {
                                    t.Start();
                                    // A single run is drawn from pt to the riser. Regenerate makes
                                    // its curve readable before the projection tests below.
                                    pipe2 = Pipe.Create(Doc, pipeSystemTypeId, mepCurveTypeId,
                                                                                               levelId, end2Line, endEnd2);
                                    WaterPipe.UpdateMepCurveDiameter(pipe2, JtUnitConversion.MmToFoot(100));
                                    Doc.Regenerate();
                                    Line pipe2Line = Line.CreateBound(end2Line, endEnd2);
                                    List<Curve> curves3 = SegmentationUtil.
                                                GetNewCurves(new List<Curve> { pipe2Line }, 60).MergeCollection();
                                    pipeCurves.AddRange(curves3);
                                    // Both fixture points and the run are tested in plan at Z 0,
                                    // and the feet are then raised to the run's start height. The
                                    // sink point is end, taken at Z 0 earlier in this branch.
                                    XYZ pt0 = ptN;
                                    pt0 = pt0.UniteZ(0.0);
                                    Line lineInit2 = pipe2.GetCurve().GetLine();
                                    lineInit2 = lineInit2.UniteZ(0.0);
                                    XYZ ptProInit2 = pt0.GetProject(lineInit2);
                                    XYZ pt1 = end;
                                    pt1 = pt1.UniteZ(0.0);
                                    XYZ pt1End = pt1.GetProject(lineInit2);
                                    XYZ ptInit2ZEnd = pipe2.GetCurve().GetEndPoint(0);
                                    ptProInit2 = ptProInit2.UniteZ(ptInit2ZEnd.Z);

                                    pt1End = pt1End.UniteZ(ptInit2ZEnd.Z);
                                    // If both fixtures' feet fall within the run, it is kept as
                                    // drawn. Otherwise the run's start is moved to whichever foot
                                    // lies outside, so the run reaches that fixture.
                                    if ((ptProInit2.IsInLine(lineInit2, false) == true) && (pt1End.IsInLine(lineInit2, false) == true))
                                    {
                                        //不连接管
                                    }
                                    else if ((ptProInit2.IsInLine(lineInit2, false) == false && pt1End.IsInLine(lineInit2, false) == true)
                                        || (ptProInit2.IsInLine(lineInit2, false) == false && pt1End.IsEqual(ptInit2ZEnd, 0.001)))
                                    {
                                        // The drain's foot is off the run while the sink's foot is
                                        // on it, or equal to its start within 0.001, so the start
                                        // is moved to the drain's foot.
                                        WaterPipe.MovePipeCon(pipe2, ptInit2ZEnd, ptProInit2);//使垂点与水管重合
                                    }
                                    else if ((ptProInit2.IsInLine(lineInit2, false) == true && pt1End.IsInLine(lineInit2, false) == false)
                                        || (ptProInit2.IsEqual(ptInit2ZEnd, 0.001) && pt1End.IsInLine(lineInit2, false) == false))
                                    {
                                        // The opposite case moves the start to the sink's foot.
                                        WaterPipe.MovePipeCon(pipe2, ptInit2ZEnd, pt1End);//使垂点与水管重合
                                    }
                                    else
                                    {
                                        // Both feet off the run, or any other combination, gets a
                                        // note and no move; the run is still committed.
                                        catchMessage.AddLine("根据判断创建出来的横管存在问题");
                                    }
                                    //连接立管与横管
                                    if (oneselfPipe != null)
                                    {
                                        // The riser is elbowed to the new run only when
                                        // oneselfPipe is set, meaning a truePipe was passed in on
                                        // this or an earlier call. Messages from this elbow are
                                        // not copied.
                                        WaterPipe.CreateElbowInstance(Doc, oneselfPipe, pipe2, out StringBuilder cs1, out StringBuilder cs2);
                                    }
                                    t.Commit();
                                }
                                if (liPipe != null)
                                {
                                    XYZ ptLi1 = liPipe.GetCurve().GetEndPoint(0);
                                    XYZ ptLi2 = liPipe.GetCurve().GetEndPoint(1);
                                    XYZ ptLi3 = null;
                                    // Whichever liPipe endpoint lies closer to the drain is
                                    // chosen. On a tie, endpoint 1 wins.
                                    if (ptLi1.DistanceTo(ptN) < ptLi2.DistanceTo(ptN))
                                    {
                                        ptLi3 = ptLi1;
                                    }
                                    else
                                    {
                                        ptLi3 = ptLi2;
                                    }
                                    using (Transaction t = new Transaction(Doc, "移动管道创建三通"))
                                    {
                                        t.Start();
                                        // That endpoint is moved to the drain point at its own Z
                                        // and committed. The same Transaction object is then
                                        // started again so the tee is made against the moved pipe.
                                        ptN = ptN.UniteZ(ptLi3.Z);
                                        WaterPipe.MovePipeCon(liPipe, ptLi3, ptN);
                                        t.Commit();
                                        t.Start();
                                        MEPCurve pipe3 = liPipe;
                                        MEPCurve pipe4 = pipe2;
                                        MEPCurve pipe5 = null;
                                        // After liPipe is teed into the new run, the riser pipe
                                        // mPipe is deleted in the same commit.
                                        TestClass1.NewTeeFitting(Doc, ref pipe3, pipe4, ref pipe5, null);
                                        Doc.Delete(mPipe.Id);
                                        t.Commit();
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion
            }
            else
            {
                // Without a riser pipe, balconies are skipped silently. Other rooms get a user
                // note, with the room id, saying the room has no sewage riser.
                if (!room.IsBalcony())
                {
                    userMessage.AddLine(room.Id?.ToString() + "房间内不存在污水立管请检查");
                }
            }
        }
        #endregion
    }
}
