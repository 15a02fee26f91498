/*
 * Merges collinear line segments that touch end to end into single lines, flags rooms as public by
 * name fragments, and holds small data types for room boundaries, pipe points and lines.
 * HandleCurves edits the caller's list in place and reports failures through a StringBuilder
 * instead of throwing. RoomCreateWarning.HandleError attaches an ErrorWarningProcessor to a
 * transaction. When that transaction raises a RoomNotEnclosed warning, the processor deletes it,
 * sets the static TestClass1.isRoomCreateWarming flag and lets the commit go ahead. In this code
 * the flag is only ever set to true.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.ResidentialWaterMonomer.CreateRooms;
using ObnoRex.ResidentialWaterMonomer.CreateRooms.model;
using ObnoRex.ResidentialWaterMonomer.CreateRooms.viewModel;
using System.Windows;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.EntityHelper;
using ObnoRex.RevitCommon.Extension;
using Autodesk.Revit.DB.MEP;
using ObnoRex.LightRoomPlacement;
using ObnoRex.ResidentialWaterMonomer.ExpansionModule;
using ObnoRex.RevitCommon.View;
using DesignTaskBook2018;
using ObnoRex.ResidentialWaterMonomer.Configuration;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.form;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.RevitCommon.Entity;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction {
    public partial class TestClass1 : YjBaseCommand {

        //##======================================================外部事件调用
        public ExternalEventHandlerBase external = null;

        /// <summary>
        /// Joins pairs of collinear lines in collinearCurveList that share an endpoint (within
        /// 0.0001), changing the list itself. Example: (0,0)-(5,0) and (5,0)-(10,0) share (5,0), so
        /// both are removed and (0,0)-(10,0) is appended. outErrorMessage is always created, even
        /// when nothing fails.
        /// </summary>
        public static void HandleCurves(List<Curve> collinearCurveList,
                out System.Text.StringBuilder outErrorMessage) {
            outErrorMessage = new StringBuilder();
            try {
                // i only repeats the whole scan and never indexes the list. Since i is checked
                // against the current Count, fewer passes run as merges shrink the list.
                for (int i = 0; i < collinearCurveList.Count; i++) {
                    for (int j = 0; j < collinearCurveList.Count; j++) {
                        for (int k = 0; k < collinearCurveList.Count; k++) {
                            // A line is never paired with itself, and j and k cover both orders of
                            // each pair.
                            if (j == k) continue;
                            else {
                                Line curve1 = collinearCurveList[j] as Line;
                                Line curve2 = collinearCurveList[k] as Line;
                                // Collinearity and all distances use the UniteZ form of the
                                // endpoints, so a merged line is built from those points, not from
                                // the original ones.
                                if (JtLine.IsCollinear(curve1.UniteZ(), curve2.UniteZ())) {
                                    XYZ commonP = null;
                                    XYZ endPoint = null;
                                    XYZ endPoint2 = null;
                                    // commonP is the end of curve1 that meets either end of
                                    // curve2, endPoint is curve1's other end, and endPoint2 is
                                    // curve2's end away from commonP. If no ends meet, both stay
                                    // null and the pair is skipped.
                                    if (curve1.GetEndPoint(0).UniteZ().DistanceTo(curve2.GetEndPoint(0).UniteZ()) < 0.0001 ||
                                        curve1.GetEndPoint(0).UniteZ().DistanceTo(curve2.GetEndPoint(1).UniteZ()) < 0.0001) {
                                        commonP = curve1.GetEndPoint(0).UniteZ();
                                        endPoint = curve1.GetEndPoint(1).UniteZ();
                                        if (commonP.DistanceTo(curve2.GetEndPoint(0).UniteZ()) < 0.0001) {
                                            endPoint2 = curve2.GetEndPoint(1).UniteZ();
                                        } else {
                                            endPoint2 = curve2.GetEndPoint(0).UniteZ();
                                        }
                                    } else if (curve1.GetEndPoint(1).UniteZ().DistanceTo(curve2.GetEndPoint(0).UniteZ()) < 0.0001 ||
                                        curve1.GetEndPoint(1).UniteZ().DistanceTo(curve2.GetEndPoint(1).UniteZ()) < 0.0001) {
                                        commonP = curve1.GetEndPoint(1).UniteZ();
                                        endPoint = curve1.GetEndPoint(0).UniteZ();
                                        if (commonP.DistanceTo(curve2.GetEndPoint(0).UniteZ()) < 0.0001) {
                                            endPoint2 = curve2.GetEndPoint(1).UniteZ();
                                        } else {
                                            endPoint2 = curve2.GetEndPoint(0).UniteZ();
                                        }
                                    }


                                    if (endPoint != null && endPoint2 != null) {
                                        try {
                                            // Far ends within 0.001 mean both lines cover the same
                                            // span, e.g. (0,0)-(5,0) and (5,0)-(0,0). The shorter
                                            // one is dropped, or curve1 when the lengths are
                                            // equal.
                                            if (endPoint.DistanceTo(endPoint2) < 0.0010) {
                                                if (curve1.Length > curve2.Length) {
                                                    collinearCurveList.Remove(curve2);
                                                } else {
                                                    collinearCurveList.Remove(curve1);
                                                }
                                                // Setting j to -1 and breaking out of the k loop
                                                // restarts the j scan at 0 after j++. This is needed
                                                // because removals shift indexes, so the current j
                                                // and k may no longer point at the same lines.
                                                j = -1;
                                                break;
                                            } else {
                                                // The merged line replaces both inputs and is
                                                // appended at the end of the list, not at their old
                                                // positions.
                                                Line newL = Line.CreateBound(endPoint, endPoint2);
                                                collinearCurveList.Remove(curve1);
                                                collinearCurveList.Remove(curve2);
                                                collinearCurveList.Add(newL);
                                                j = -1;
                                                break;
                                            }
                                        } catch (Exception e) {
                                            // A failure for one pair, such as Line.CreateBound
                                            // rejecting points that are too close, is recorded.
                                            // The k loop then moves to the next candidate without
                                            // restarting.
                                            outErrorMessage.AppendLine(JtException.ExceptionMessage(e, null));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            } catch (Exception e) {
                // Any other exception ends the whole merge, and the list keeps whatever merges
                // were already made.
                outErrorMessage.AppendLine(JtException.ExceptionMessage(e, null));
            }
        }

        /// <summary>
        /// Returns true when the room name contains any of five fixed fragments. The match is case
        /// sensitive and can occur anywhere in the name.
        /// </summary>
        public bool IsPublicRoom(Room room) {
            string unit = JtRoom.GetName(room);
            if (JtRoom.GetName(room).Contains("走廊") || JtRoom.GetName(room).Contains("前室")
                || JtRoom.GetName(room).Contains("楼梯") || JtRoom.GetName(room).Contains("LT")
                || JtRoom.GetName(room).Contains("梯厅")) {
                return true;
            }

            return false;
        }

        public List<DFWaterRoomPartitionInfo> selectWaterRoomPartitionInfos = new List<DFWaterRoomPartitionInfo>();

        /// <summary>
        /// 用于保存管道位置信息的类
        /// </summary>
        public class PointRelatedInformation {
            public XYZ pipePoint { get; set; }
            public string systemType { get; set; }
            public double pipeDistance { get; set; }
            public ElementId tubeWellId { get; set; }
            public XYZ fireHydrantPoint { get; set; }
        }

        /// <summary>
        /// Groups a room with its elements mapped to curves and a count per element id. The
        /// constructor stores the passed dictionaries themselves, so later changes the caller makes
        /// to them show through.
        /// </summary>
        public class RoomLineEntity {
            public RoomLineEntity(Room room, Dictionary<Element, Curve> elemAndCurve,
                Dictionary<ElementId, int> elemIdAndCount) {
                this.room = room;
                this.elemAndCurve = elemAndCurve;
                this.elemIdAndCount = elemIdAndCount;
            }

            public Room room { get; set; }
            public Dictionary<Element, Curve> elemAndCurve { get; set; }
            public Dictionary<ElementId, int> elemIdAndCount { get; set; }
        }

        public class EntityByLine {
            public XYZ point { get; set; }
            public Line line { get; set; }
            public List<XYZ> points { get; set; }
        }

    }

    public class RoomCreateWarning {
        /// <summary>
        /// Sets up a transaction so that RoomNotEnclosed warnings are removed silently. Failure
        /// handling runs when the transaction is committed, so this must be called before Commit.
        /// </summary>
        public static void HandleError(Transaction transaction) {
            FailureHandlingOptions failOpt = transaction.GetFailureHandlingOptions();
            failOpt.SetClearAfterRollback(false);//设置调用完FailuresPreprocesso成功后调用回退，若报错，弹出错误框
            ErrorWarningProcessor failPreproc = new ErrorWarningProcessor();
            // The changed options only take effect once they are passed back through
            // SetFailureHandlingOptions.
            failOpt.SetFailuresPreprocessor(failPreproc);
            transaction.SetFailureHandlingOptions(failOpt);
        }
    }

    public class ErrorWarningProcessor : IFailuresPreprocessor {
        /// <summary>
        /// Revit calls this during failure processing of any transaction that has this preprocessor
        /// set.
        /// </summary>
        public FailureProcessingResult PreprocessFailures(
            FailuresAccessor failAccess) {
            var failList = failAccess.GetFailureMessages();//获取所有类型的错误警告

            foreach (FailureMessageAccessor failure in failList) {
                FailureDefinitionId id = failure.GetFailureDefinitionId();
                // Only the first RoomNotEnclosed message is handled: the flag is set, that warning
                // is deleted and the commit is allowed at once. Messages after it in the list are
                // not examined in this call.
                if (id == BuiltInFailures.RoomFailures.RoomNotEnclosed) {
                    TestClass1.isRoomCreateWarming = true;
                    failAccess.DeleteWarning(failure);
                    return FailureProcessingResult.ProceedWithCommit;
                } else {
                    continue;
                }
            }
            // With no RoomNotEnclosed message, Continue leaves every failure to Revit's normal
            // handling.
            return FailureProcessingResult.Continue;
        }

    }
}
