/*
 * Static helpers for laying out fire-hydrant pipework in a Revit model. They pick public rooms,
 * group rooms by a unit parameter, trim and reverse path lines, turn lines into joined pipes, and
 * find the first valid pipe that passes through a point. They also build the boundary curves that
 * routing works within. That boundary work runs in order: WallAndBoxLines collects bounding lines
 * for each wall, GetWallRectangle builds boxes at wall ends inside an offset outline, and
 * GetBoundCurves merges these with the room and pipe bounds and lets Revit compute the enclosed
 * region. Pipe creation and the temporary room work each run in their own transactions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common.Models;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.Model.ExchangeInformation;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.command;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.form;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.model;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.utils
{
    public static partial class FireHydrantUtil
    {
        /// <summary>
        /// 筛选出所有公共房间
        /// </summary>
        /// <param name="allRooms"></param>
        /// <returns></returns>
        public static List<Room> GetPublicRooms(List<Room> allRooms)
        {
            var corridor = new List<Room>(); //走廊
            foreach (var room in allRooms)
            {
                // A room is kept when it is a corridor, staircase, lobby, elevator hall or front
                // room and is not also an electrical room. Order follows allRooms, and an empty
                // input gives an empty list.
                if ((room.IsCorridor() || room.IsStaircase()|| room.IsLobby() || room.IsElevatorHall()||room.IsFrontRoom() )&&!room.IsElectricRooms())
                {
                    corridor.Add(room);
                }
            }

            return corridor;
        }

        /// <summary>
        /// 获取所有单元信息房间
        /// </summary>
        /// <param name="rooms"></param>
        /// <returns></returns>
        public static Dictionary<string, List<Room>> GetUnitRooms(this List<Room> rooms)
        {
            var dic = new Dictionary<string, List<Room>>();
            foreach (var room in rooms)
            {
                // The parameter holds a comma-separated list of unit keys, and a room is added
                // under every key it lists, so one room can appear in several groups. Keys are not
                // trimmed, so "A, B" gives the keys "A" and " B". Rooms whose value is empty or
                // null are skipped.
                var obj = room.LookupParameter("单元信息").AsString();
                if(obj=="" || obj == null)continue;
                var arr = obj.Split(',');
                foreach (var s in arr)
                {
                    if (dic.ContainsKey(s))
                    {
                        dic[s].Add(room);
                    }
                    else
                    {
                        var lst = new List<Room>();
                        lst.Add(room);
                        dic.Add(s, lst);
                    }
                }

            }
            return dic;
        }

        /// <summary>
        /// 筛选出所有最长的线
        /// </summary>
        /// <param name="lines"></param>
        /// <returns></returns>
        public static List<Line> GetInstanceLines(List<Line> lines)
        {
           var instanceLines = new List<Line>();
           // Two passes: the first finds the greatest length and the second keeps every line with
           // exactly that length, so all tied lines are returned. Exact equality holds because the
           // same Length values are compared again. An empty input returns an empty list.
           double maxLength = double.MinValue;
           foreach (var line in lines)
           {
               if (line.Length > maxLength)
               {
                   maxLength = line.Length;
               }
           }

           foreach (var line in lines)
           {
               if (line.Length == maxLength)
               {
                   instanceLines.Add(line);
               }
           }

           return instanceLines;
        }

        /// <summary>
        /// 获取管道Z值最大的端点
        /// </summary>
        /// <param name="pipe"></param>
        /// <returns></returns>
        public static Connector GetZMaxCon(Pipe pipe)
        {
           Connector retuenCon = null;
           // The comparison is strict, so when connectors share the highest Z the first one
           // enumerated wins. A pipe with no connectors yields null.
           double maxZ = double.MinValue;
           foreach (Connector con  in pipe.ConnectorManager.Connectors)
           {
               var tempZ = con.Origin.Z;
               if (tempZ > maxZ)
               {
                   maxZ = tempZ;
                   retuenCon = con;
               }
           }

           return retuenCon;
        }

        /// <summary>
        /// 将获取的管道直线 使得头尾端点的距离大于200
        /// </summary>
        /// <param name="astirsLines1"></param>
        /// <returns></returns>
        public static List<Line> GetNewLines(this List<AstirsLine> astirsLines1)
        {
            // WaterLine builds the lines from the path, given a 200 mm value. The loop below then
            // drops short segments, but only at the two ends.
            var outLines = WaterLine.GetAstirsLineLines(astirsLines1, JtUnitConversion.MmToFoot(200));
            for (int j = 0; j < outLines.Count; j++)
            {
                // If the first line is shorter than 200 mm it is removed, and j is set to -1 so
                // the loop increment rechecks the new first line. For example, lengths of 100, 150
                // and 900 mm lose the first two lines and keep the 900 mm one.
                if (j == 0 && outLines[j].Length < JtUnitConversion.MmToFoot(200))
                {
                    outLines.RemoveAt(j);
                    j = -1;
                }
                else if (j == outLines.Count - 1 && outLines[j].Length < JtUnitConversion.MmToFoot(200))
                {
                    outLines.RemoveAt(j);
                    j = outLines.Count - 2;
                }
            }

            return outLines;
        }

        /// <summary>
        /// 将获取的管道直线 使得头尾端点的距离大于200
        /// </summary>
        /// <param name="astirsLines2"></param>
        /// <returns></returns>
        public static List<Line> GetNewLines2(List<AstirsLine> astirsLines2)
        {
            // Trims short end lines exactly as GetNewLines does, but the lines come from
            // WaterLine.GetAstirsLineLines2.
            var outLines = WaterLine.GetAstirsLineLines2(astirsLines2, JtUnitConversion.MmToFoot(200));
            for (int j = 0; j < outLines.Count; j++)
            {
                if (j == 0 && outLines[j].Length < JtUnitConversion.MmToFoot(200))
                {
                    outLines.RemoveAt(j);
                    j = -1;
                }
                else if (j == outLines.Count - 1 && outLines[j].Length < JtUnitConversion.MmToFoot(200))
                {
                    outLines.RemoveAt(j);
                    j = outLines.Count - 2;
                }
            }

            return outLines;
        }


        /// <summary>
        /// 将获取的管道直线反向
        /// </summary>
        /// <param name="lines"></param>
        /// <returns></returns>
        public static List<Line> GetNewLines2(this List<Line> lines)
        {
            var retLines = new List<Line>();
            // Walks the list backwards and flips each line's endpoints, so the result runs the
            // whole path in the opposite direction. Only the original first and last lines can be
            // dropped, and only when they are 200 mm or shorter. Unlike the trimming above, this
            // check is done once, and a line of exactly 200 mm is dropped.
            for (int i = lines.Count - 1; i >= 0; i--)
            {
                var startPoint = lines[i].GetEndPoint(0);
                var endPoint = lines[i].GetEndPoint(1);
                var retLine = Line.CreateBound(endPoint,startPoint);
                if (i == lines.Count - 1 || i == 0)
                {
                    if (lines[i].Length > JtUnitConversion.MmToFoot(200))
                    {
                        retLines.Add(retLine);
                    }

                }
                else
                {
                    retLines.Add(retLine);
                }
            }
            return retLines;
        }

        /// <summary>
        /// 创建管道
        /// </summary>
        /// <param name="getLines"></param>
        /// <param name="mEPSystemType"></param>
        /// <param name="mEPCurveType"></param>
        /// <param name="getLevel"></param>
        /// <returns></returns>
        public static List<Pipe> CreatePipes(Document Doc, List<Line> getLines, MEPSystemType mEPSystemType, MEPCurveType mEPCurveType, Level getLevel,double offset)
        {
            var returnPipes = new List<Pipe>();
            var orgPipes = new List<Pipe>();
            using (Transaction tx = new Transaction(Doc, "Transaction"))
            {
                tx.Start();
                tx.HandleError();
                // All straight pipes are created first, in one transaction, each on getLevel with
                // the given offset and with a 100 mm value passed to WaterPipe.CreatePipe.
                foreach (var line in getLines)
                {
                    var s = line.GetEndPoint(0);
                    var e = line.GetEndPoint(1);
                    var tempPipe = WaterPipe.CreatePipe(Doc,mEPSystemType, mEPCurveType , getLevel,line.GetEndPoint(0), line.GetEndPoint(1),
                        offset, JtUnitConversion.MmToFoot(100));
                    orgPipes.Add(tempPipe);
                }

                tx.Commit();
            }

            // Each adjacent pair is then joined in its own transaction. When ElowOrMerge returns a
            // Pipe, it replaces the next entry so the following iteration joins onto it, and only
            // that pipe is added. Otherwise both pipes are added, so with three pipes that never
            // return a Pipe, the middle one is added twice. The loop stops at the last index
            // because there is no next pipe.
            for (int j = 0; j < orgPipes.Count; j++)
            {
                var tempPipe = orgPipes[j];
                if (j + 1 == orgPipes.Count)
                {
                    break;
                }
                // If the current pipe is no longer valid in the document, the previous entry is
                // used in its place for this join.
                if (!WaterPipe.IsValid(tempPipe, Doc))
                {
                    tempPipe = orgPipes[j - 1];

                }
                var tempPipe2 = orgPipes[j + 1];
                using (Transaction tx = new Transaction(Doc, "Transaction"))
                {
                    tx.Start();
                    tx.HandleError();
                    var outElement = MEPCurveLinkUtils.ElowOrMerge(tempPipe, tempPipe2, false, false);
                    if (outElement is Pipe)
                    {
                        orgPipes[j + 1] = outElement as Pipe;
                        returnPipes.Add(outElement as Pipe);
                    }
                    else
                    {
                        returnPipes.Add(tempPipe);
                        returnPipes.Add(tempPipe2);
                    }

                    tx.Commit();
                }
            }

            // With a single pipe the join loop adds nothing, so that pipe is added here. An empty
            // getLines returns an empty list.
            if (orgPipes.Count == 1)
            {
                returnPipes.Add(orgPipes[0]);
            }
            return returnPipes;
        }

        /// <summary>
        /// 计算多余立管
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="createPipes"></param>
        /// <param name="point"></param>
        /// <param name="invalPipe"></param>
        public static void IsInvalidPipe(this Document Doc, List<Pipe> createPipes, XYZ point, ref Pipe invalPipe)
        {
            // The reference height is the start Z of the first pipe, so createPipes must not be
            // empty. The point is moved to that height and checked against each valid pipe's
            // tessellated points, and the first match is written to invalPipe. If nothing matches,
            // invalPipe keeps the value it was passed with.
            double outZ = createPipes.First().GetCurve().GetEndPoint(0).Z;
            foreach (var createPipe in createPipes)
            {
                if (WaterPipe.IsValid(createPipe, Doc))
                {
                    if (point.UniteZ(outZ).IsContains(createPipe.GetCurve().Tessellate().ToList()))
                    {
                        invalPipe = createPipe;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 获取墙 和 构建矩形 线
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="commandData"></param>
        /// <param name="publicRoomsgetLevel"></param>
        /// <param name="Z"></param>
        /// <returns></returns>
        public static Dictionary<ElementId, List<Line>> WallAndBoxLines(Document Doc, ExternalCommandData commandData, List<Room> publicRoomsgetLevel, double Z)
        {
            // Maps each wall that bounds a public room to its bounding-box lines, flattened to
            // height Z. A wall shared by several rooms is processed only once because its id is
            // checked first.
            var wallAndBoxLines = new Dictionary<ElementId, List<Line>>();
            foreach (var publicRoom in publicRoomsgetLevel)
            {
                var walls = publicRoom.GetBoundsIsWall(Doc).MergeCollection();
                foreach (var wall in walls)
                {
                    var id = wall.Id;
                    if (wallAndBoxLines.ContainsKey(id)) continue;
                    var boxlines = wall.GetBoundingBoxLines(commandData, Doc).ToList();
                    WaterLine.SetCurvesZ(boxlines, Z);
                    wallAndBoxLines.Add(id, boxlines);
                }
            }

            return wallAndBoxLines;
        }

        /// <summary>
        /// 获取墙线
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="wallAndBoxLines"></param>
        /// <returns></returns>
        public static List<List<Curve>> GetWallRectangle(Document Doc, Dictionary<ElementId, List<Line>> wallAndBoxLines,List<Curve> offsetCurves)
        {
            var wallRectangle = new List<List<Curve>>();
            var hasAddPoint = new List<XYZ>();
            // Every box is placed at the Z of the first offset curve, so offsetCurves must not be
            // empty.
            double Z = offsetCurves.First().GetEndPoint(0).Z;
            foreach (var item in wallAndBoxLines)
            {
                var wall = Doc.GetElement(item.Key) as Autodesk.Revit.DB.Wall;
                var line = wall.GetCurve().GetLine();
                var verPointSes = line.Direction.GetVertical();
                var dirXyz = line.Direction;
                // The half-width is half the wall width plus 130 mm; for example, a 200 mm wall
                // gives 230 mm. From each endpoint, corners are found by stepping this distance
                // along the first and last vectors from GetVertical, then the same distance
                // forward and back along the wall direction. The four lines join those corners
                // into a box around the endpoint.
                var offset = wall.Width / 2 + JtUnitConversion.MmToFoot(130);
                var point1 = line.GetEndPoint(0);
                var point2 = line.GetEndPoint(1);
                // Only endpoints inside offsetCurves, tested at height Z, get a box. hasAddPoint
                // keeps an endpoint shared by two walls from getting a second box.
                if (point1.UniteZ(Z).IsInPolygon(offsetCurves))
                {
                    if (!point1.IsContains(hasAddPoint))
                    {
                        var tempCurves = new List<Curve>();
                        var tempStartPoint = point1.GetExtendPoint(verPointSes.First(), offset);
                        var tempEndPoint = point1.GetExtendPoint(verPointSes.Last(), offset);
                        var tempStartPoint2 = tempStartPoint.GetExtendPoint(dirXyz,offset);
                        var tempEndPoint3 = tempStartPoint.GetExtendPoint(dirXyz.Negate(), offset);
                        var tempStartPoint4 = tempEndPoint.GetExtendPoint(dirXyz, offset);
                        var tempEndPoint5 = tempEndPoint.GetExtendPoint(dirXyz.Negate(), offset);
     
                        tempCurves.Add(Line.CreateBound(tempStartPoint2, tempEndPoint3));
                        tempCurves.Add(Line.CreateBound(tempStartPoint4, tempEndPoint5));
                        tempCurves.Add(Line.CreateBound(tempStartPoint2, tempStartPoint4));
                        tempCurves.Add(Line.CreateBound(tempEndPoint3, tempEndPoint5));
                        WaterLine.SetCurvesZ(tempCurves, Z);
                        wallRectangle.Add(tempCurves);
                    }

                    hasAddPoint.Add(point1);
                }

                // The second endpoint is handled the same way as the first, and it shares the same
                // hasAddPoint record.
                if (point2.UniteZ(Z).IsInPolygon(offsetCurves))
                {
                    if (!point2.IsContains(hasAddPoint))
                    {
                        var tempCurves = new List<Curve>();
                        var tempStartPoint = point2.GetExtendPoint(verPointSes.First(), offset);
                        var tempEndPoint = point2.GetExtendPoint(verPointSes.Last(), offset);
                        var tempStartPoint2 = tempStartPoint.GetExtendPoint(dirXyz, offset);
                        var tempEndPoint3 = tempStartPoint.GetExtendPoint(dirXyz.Negate(), offset);
                        var tempStartPoint4 = tempEndPoint.GetExtendPoint(dirXyz, offset);
                        var tempEndPoint5 = tempEndPoint.GetExtendPoint(dirXyz.Negate(), offset);

                        tempCurves.Add(Line.CreateBound(tempStartPoint2, tempEndPoint3));
                        tempCurves.Add(Line.CreateBound(tempStartPoint4, tempEndPoint5));
                        tempCurves.Add(Line.CreateBound(tempStartPoint2, tempStartPoint4));
                        tempCurves.Add(Line.CreateBound(tempEndPoint3, tempEndPoint5));
                        WaterLine.SetCurvesZ(tempCurves, Z);
                        wallRectangle.Add(tempCurves);
                    }

                    hasAddPoint.Add(point2);
                }
            }

            return wallRectangle;
        }

        /// <summary>
        /// 获取外部边界线
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="pipeBounds"></param>
        /// <param name="getRoomsBunds"></param>
        /// <param name="getWallRectangle"></param>
        /// <returns></returns>
        public static List<Curve> GetBoundCurves(Document Doc, List<List<Curve>> pipeBounds, List<Curve> getRoomsBunds, List<List<Curve>> getWallRectangle,ViewPlan viewPlan)
        {
            // The pipe bound loops, the room bound loop and the wall boxes are merged into one
            // curve set, which later becomes temporary room boundary lines.
            var outBundCurves = new List<Curve>();
            var addCollection = new List<List<Curve>>();
            addCollection.AddRange(pipeBounds);
            addCollection.Add(getRoomsBunds);
            addCollection.AddRange(getWallRectangle);
            outBundCurves = addCollection.MergeCollection();
            var otherCorners = pipeBounds.MergeCollection();
            var otherCorners2 = getWallRectangle.MergeCollection();
            // Searches for a seed point inside the room outline. For each room bound curve, any
            // bound curve whose points include its start is intersected with it, and the
            // intersection is moved 1 unit along the vector from WaterXyz.GetVectorByLines. The
            // first such point that is inside the room outline and outside both the pipe bounds
            // and the wall boxes is kept, and both loops stop.
            XYZ maxStartPoint = null;
            foreach (var curve in getRoomsBunds)
            {
                var startPoint = curve.GetEndPoint(0);
                var tempLine = Line.CreateBound(startPoint, curve.GetEndPoint(1));
                foreach (var roomBund in getRoomsBunds)
                {
                    if (roomBund.Tessellate().ToList().IsContains(startPoint))
                    {
                        var otherLine = Line.CreateBound(roomBund.GetEndPoint(0), roomBund.GetEndPoint(1));
                        var insterPoint = JtLine.UniteInsterLine(ref tempLine, ref otherLine);
                        var vectorLine = WaterXyz.GetVectorByLines(tempLine, otherLine);
                        var extendPoint = insterPoint.GetExtendPoint(vectorLine, 1);
                        if (extendPoint.IsInPolygon(getRoomsBunds, false))
                        {
                            if (!extendPoint.IsInPolygon(otherCorners))
                            {
                                if (!extendPoint.IsInPolygon(otherCorners2))
                                {
                                    maxStartPoint = extendPoint;
                                }
                            }
                        }
                    }

                    if (maxStartPoint != null)
                    {
                        break;
                    }
                }

                if (maxStartPoint != null)
                {
                    break;
                }
            }

            var innerCurves = new List<Curve>();
            // The merged curves are copied, shifted by max along +X, and drawn as room boundary
            // lines in the view. A room is then placed at the seed point with the same shift, and
            // its boundary is read.
            var tempDir = XYZ.BasisX;
            const double max = 9000;
            using (TransactionGroup tranGroup = new TransactionGroup(Doc, "TransactionGroup"))
            {
                tranGroup.Start();
                using (Transaction createLine = new Transaction(Doc, "Transaction"))
                {
                    createLine.Start();
                    createLine.HandleError();
                    var tempCurvesArray = new CurveArray();
                    foreach (var curve in outBundCurves)
                    {
                        var sp = curve.GetEndPoint(0).GetExtendPoint(tempDir, max);
                        var ep = curve.GetEndPoint(1).GetExtendPoint(tempDir, max);
                        var outLine = Line.CreateBound(sp, ep);
                        tempCurvesArray.Append(outLine);
                    }
                    ModelCurveArray modelCurves =
                        Doc.Create.NewRoomBoundaryLines(viewPlan.SketchPlane, tempCurvesArray, viewPlan);
                    createLine.Commit();
                }

                maxStartPoint = maxStartPoint.GetExtendPoint(tempDir, max);
                // GetUV reduces the shifted seed point to plan coordinates, which NewRoom uses to
                // place the room on the view's level.
                var insPoint = maxStartPoint.GetUV();
                Room rfRoom = null;
                using (Transaction createRoom = new Transaction(Doc, "Transaction"))
                {
                    createRoom.Start();
                    createRoom.HandleError();
                    rfRoom = Doc.Create.NewRoom(viewPlan.GenLevel, insPoint);
                    createRoom.Commit();
                }

                innerCurves = ObnoRex.RevitCommon.ExpansionModule.JtRoom.GetCurve(rfRoom).MergeCollection();
                // Rolling back the group undoes both inner commits, so the boundary lines and the
                // room leave the model. innerCurves was already read from the room before this.
                tranGroup.RollBack();
            }

            outBundCurves.Clear();
            // Shifting the room boundary back by max along -X returns it to the original position.
            // The result is the region Revit found around the seed point, bounded by the merged
            // curves.
            var tempDir1 = XYZ.BasisX.Negate();
            foreach (var curve in innerCurves)
            {
                var sp = curve.GetEndPoint(0).GetExtendPoint(tempDir1, max);
                var ep = curve.GetEndPoint(1).GetExtendPoint(tempDir1, max);
                var outLine = Line.CreateBound(sp, ep);
                outBundCurves.Add(outLine);
            }

            return outBundCurves;
        }
    }
}
