/*
 * Builds pipe runs from a list of curves and joins them with tee fittings in a Revit document,
 * alongside helpers for finding rooms above a point, loading a family by name, trimming curves to
 * a point and testing two curve sets for intersection. PointToPointLineProcessing turns the curves
 * into lines, takes two picked points and a picked template pipe, draws the lines as detail
 * curves, then creates one pipe per line with an accessory at its extended tip. It then pairs each
 * pipe with another pipe that starts on it and hands the pair to NewTeeFitting. NewTeeFitting
 * splits the main pipe at the branch point when no second half is given, rejoins the fittings that
 * sat on the main pipe's ends, lines up both halves and the branch, and asks Revit for the tee.
 * PointToPointLineProcessing and Load open their own transactions, while NewTeeFitting changes the
 * model without one and so relies on its caller having a transaction started.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.ExpansionModule;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Windows.Controls;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.UI;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    public partial class TestClass1 : YjBaseCommand
    {
        /// <summary>
        /// Runs the whole pick, draw, create and join sequence; every model change happens in its
        /// own transaction, so an exception partway through leaves the earlier steps committed.
        /// </summary>
        public void PointToPointLineProcessing(List<Curve> curveGroups)
        {
            List<Line> Lines = WaterLine.GetLinesByCurves(curveGroups);
            Line startLine = Lines.First();
            Line endLine = Lines.Last();
            // The first pick is applied to the first line and the second pick to the last line, so
            // the user must click the start point before the end point.
            XYZ startPoint = UIDoc.Selection.PickPoint();
            XYZ endPoint = UIDoc.Selection.PickPoint();
            WaterLine.SetLinesByFirst(startLine, Lines, startPoint);
            WaterLine.SetLinesByLast(endLine, Lines, endPoint);
            using (Transaction tran = new Transaction(Doc, "asfd"))
            {
                tran.Start();
                foreach (var item in Lines)
                {
                    Doc.Create.NewDetailCurve(Doc.ActiveView, item);
                }
                tran.Commit();
            }
            Level level = Doc.ActiveView.GenLevel;
            List<Pipe> lineIds = new List<Pipe>();
            // The picked element must be a pipe, because its pipe type and system type are reused
            // for every pipe created below.
            Pipe mepCurve = Doc.GetElement(UIDoc.Selection.PickObject(ObjectType.Element, "管道")) as Pipe;
            ElementId ductTypeId = mepCurve.GetMEPCurveType(Doc).Id;
            ElementId systemId = mepCurve.GetMepSystemType(Doc).Id;
            foreach (var item in Lines)
            {
                XYZ atartPoint = item.GetEndPoint(0);
                XYZ endPoint1 = item.GetEndPoint(1);
                // The new pipe runs past the line's end by 200 mm along the line direction; for a
                // line ending at (0,0,0) heading +X the tip is at about (0.656,0,0) in feet.
                XYZ mregenrr = endPoint1 + item.GetLine().Direction * 200.MmToFoot();
                using (Transaction tran = new Transaction(Doc, "创建管件"))
                {
                    tran.Start();
                    Pipe hh = Pipe.Create(Doc, systemId, ductTypeId, level.Id, atartPoint, mregenrr);
                    // The accessory's radius below is set from 50.0, half of the 100.0 given here
                    // as the pipe diameter, so the two sizes match.
                    hh.UpdateMepCurveDiameter(100.0.ToFoot());
                    FamilySymbol pack = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "普通清扫口");
                    FamilyInstance inst = WaterFamilyInstance.CreateInstance(Doc, mregenrr, pack, level);
                    inst.GetParameter("偏移").Set(0);
                    inst.GetParameter("公称半径").Set(50.0.ToFoot());
                    XYZ iotxyz = inst.HandOrientation;

                    // When the accessory's hand orientation already matches the line direction
                    // within 0.001 it is connected as placed; otherwise it is first turned to face
                    // along the pipe.
                    if (iotxyz.IsEqual(item.GetLine().Direction, 0.001))
                    {
                        inst.PipeConToInstance(mregenrr, hh);
                    }
                    else
                    {
                        XYZ outortixz = inst.GetPoint();
                        XYZ outortixz1 = outortixz + 200.MmToFoot() * iotxyz;
                        Line outoline = Line.CreateBound(outortixz, outortixz1);
                        // The angle between the line direction and the accessory's hand direction
                        // is measured from a 200 mm helper line and passed through AngleToRadian
                        // before rotating.
                        double mgdifi = item.GetLine().Direction.GetAngle(outoline.Direction, true);
                        // The rotation axis is a 1 ft vertical line through the pipe tip, so the
                        // accessory turns only in plan and stays at the tip.
                        ElementTransformUtils.RotateElement(Doc, inst.Id, Line.CreateBound(mregenrr, new XYZ(mregenrr.X, mregenrr.Y, mregenrr.Z + 1)), mgdifi.AngleToRadian());
                        inst.PipeConToInstance(mregenrr, hh);
                        TaskDialog.Show("a", mgdifi.ToString() + ";");
                    }
                    lineIds.Add(hh);
                    tran.Commit();
                }
            }

            // Each pipe except the last is treated as a main pipe; the first other pipe whose
            // start point lies on its line becomes the branch, and a pipe with no such partner is
            // skipped.
            foreach (var item in lineIds)
            {
                if (item.Id == lineIds.Last().Id)
                {
                    continue;
                }
                Line line = item.GetCurve().GetLine();
                Pipe pipe = null;
                foreach (var item1 in lineIds)
                {
                    XYZ pointq = item1.GetCurve().GetLine().GetEndPoint(0);
                    if (item1.Id != item.Id && pointq.IsInLine(line, false))
                    {
                        pipe = item1;
                        break;
                    }
                }
                if (pipe == null)
                {
                    continue;
                }
                using (Transaction zong = new Transaction(Doc, "dsva"))
                {
                    zong.Start();
                    MEPCurve curve1 = null;
                    MEPCurve curve2 = item;
                    MEPCurve curve3 = pipe;
                    // Passing null as the third curve makes NewTeeFitting split the main pipe
                    // itself; because the first and third arguments are by reference, the pipes
                    // held in the variables here may be replaced or swapped.
                    NewTeeFitting(Doc, ref curve2, curve3, ref curve1);
                    zong.Commit();
                }
            }
        }

        #region 判断两个线能否相交，求出交点；
        /// <summary>
        /// Joins a main pipe and a branch with a tee; mEPCurve3 is the main run's second half, or
        /// null to have the main cut at the branch point, and the optional point is used as the cut
        /// point only when the branch line does not meet the main curve.
        /// </summary>
        public static FamilyInstance NewTeeFitting(Document document, ref MEPCurve mEPCurve1, MEPCurve mEPCurve2, ref MEPCurve mEPCurve3, XYZ dian = null)
        {
            FamilyInstance instance = null;
            try
            {
                if (mEPCurve3 == null)
                {
                    Curve curve2 = (mEPCurve2.Location as LocationCurve).Curve;
                    Curve curve21 = curve2.Clone();
                    Curve curve1 = (mEPCurve1.Location as LocationCurve).Curve;
                    // The branch curve is cloned and made unbound so a branch that stops short of
                    // the main pipe still yields an intersection with it.
                    curve21.MakeUnbound();
                    IntersectionResultArray resultArray = new IntersectionResultArray();
                    SetComparisonResult result = curve1.Intersect(curve21, out resultArray);
                    XYZ jiaodian = null;
                    if (resultArray != null && resultArray.Size > 0)
                    {
                        XYZ iresultArray = resultArray[0].XYZPoint;
                        // Projecting the first intersection back onto the main curve gives a split
                        // point lying exactly on the main pipe.
                        jiaodian = curve1.Project(iresultArray).XYZPoint;
                    }
                    else
                    {
                        if (dian != null)
                        {
                            XYZ retitem = dian;
                            jiaodian = curve1.Project(retitem).XYZPoint;
                        }
                        else
                        {
                            if (curve1 is Line)
                            {
                                Line line1 = curve1 as Line;
                                // A main line within 0.1 of straight up or down takes the
                                // projection of the branch's start point as the split point.
                                if (line1.Direction.IsAlmostEqualTo(XYZ.BasisZ, 0.1) || line1.Direction.IsAlmostEqualTo(-XYZ.BasisZ, 0.1))
                                {
                                    jiaodian = line1.Project(curve2.GetEndPoint(0)).XYZPoint;
                                }
                            }
                        }
                    }

                    // Copying the main pipe with a zero offset gives a pipe with the same type and
                    // geometry, which is then reshaped into the second half.
                    ElementId curve3Id = ElementTransformUtils.CopyElement(document, mEPCurve1.Id, XYZ.Zero).FirstOrDefault();
                    mEPCurve3 = document.GetElement(curve3Id) as MEPCurve;

                    // The original far end is captured here, before the main pipe is shortened,
                    // because the copy must reach to it.
                    XYZ picYY = curve1.GetEndPoint(1);

                    FamilyInstance femele1 = null;
                    FamilyInstance femele2 = null;
                    Connector con1 = null;
                    Connector con2 = null;
                    // Records the fittings joined to the main pipe, keeping the one on connector
                    // Id 0 apart from the one on connector Id 1, together with the fitting
                    // connector each was joined to.
                    foreach (Connector item in mEPCurve1.ConnectorManager.Connectors)
                    {
                        if (item.IsConnected)
                        {
                            foreach (Connector item1 in item.AllRefs)
                            {
                                var femeles = item1.Owner;
                                if (femeles.Id == mEPCurve1.Id)
                                {
                                    continue;
                                }
                                if (femeles is FamilyInstance)
                                {
                                    if (item.Id == 0)
                                    {
                                        femele1 = femeles as FamilyInstance;
                                        con1 = item1;
                                    }
                                    else if (item.Id == 1)
                                    {
                                        femele2 = femeles as FamilyInstance;
                                        con2 = item1;
                                    }
                                }
                            }
                        }
                    }

                    (mEPCurve1.Location as LocationCurve).Curve = Line.CreateBound(curve1.GetEndPoint(0), jiaodian);
                    (mEPCurve3.Location as LocationCurve).Curve = Line.CreateBound(jiaodian, picYY);
                    // After the main pipe is cut back to run from its start to the split point and
                    // the copy runs from the split point to the old end, a free connector within
                    // 0.001 ft of a recorded fitting connector is joined to it again, on the main
                    // pipe for the Id 0 fitting and on the copy for the Id 1 fitting.
                    if (femele1 != null)
                    {
                        foreach (Connector item in mEPCurve1.ConnectorManager.Connectors)
                        {
                            if (!item.IsConnected)
                            {
                                if (item.Origin.DistanceTo(con1.Origin) <= 0.001)
                                {
                                    item.ConnectTo(con1);
                                }
                            }
                        }
                    }
                    if (femele2 != null)
                    {
                        foreach (Connector item in mEPCurve3.ConnectorManager.Connectors)
                        {
                            if (!item.IsConnected)
                            {
                                if (item.Origin.DistanceTo(con2.Origin) <= 0.001)
                                {
                                    item.ConnectTo(con2);
                                }
                            }
                        }
                    }
                }
                Connector con0 = null;
                Connector curve3Connectors = null;
                Connector curve2Connectors = null;

                double minerr = double.MaxValue;

                // The closest pair of connectors between the two halves is the pair at the split
                // point; after a fresh split both lie on it at distance zero.
                foreach (Connector item1 in mEPCurve1.ConnectorManager.Connectors)
                {
                    foreach (Connector item3 in mEPCurve3.ConnectorManager.Connectors)
                    {
                        double err1 = item1.Origin.DistanceTo(item3.Origin);
                        if (err1 < minerr)
                        {
                            minerr = err1;
                            con0 = item1;
                            curve3Connectors = item3;
                        }
                    }
                }

                minerr = double.MaxValue;
                // The branch connector nearest the split point is the end that will join the tee.
                foreach (Connector item2 in mEPCurve2.ConnectorManager.Connectors)
                {
                    double err2 = item2.Origin.DistanceTo(con0.Origin);
                    if (err2 < minerr)
                    {
                        minerr = err2;
                        curve2Connectors = item2;
                    }
                }

                Curve curve1_new = (mEPCurve1.Location as LocationCurve).Curve;
                Curve curve3_new = (mEPCurve3.Location as LocationCurve).Curve;
                string he = "";

                // If the halves are not parallel, one is turned to match the other's direction
                // before the tee is made.
                if (!curve1_new.GetLine().IsParallel(curve3_new as Line))
                {
                    XYZ endpoint1 = null;
                    // The first connector whose Id differs from the joint connector is taken as
                    // the far end of each pipe; the same rule is used for the copy and the branch.
                    foreach (Connector item in mEPCurve1.ConnectorManager.Connectors)
                    {
                        if (item.Id == con0.Id)
                        {

                        }
                        else
                        {
                            endpoint1 = item.Origin;
                            break;
                        }
                    }
                    XYZ endpoint3 = null;
                    foreach (Connector item in mEPCurve3.ConnectorManager.Connectors)
                    {
                        if (item.Id == curve3Connectors.Id)
                        {

                        }
                        else
                        {
                            endpoint3 = item.Origin;
                            break;
                        }
                    }
                    XYZ endpoint2 = null;
                    foreach (Connector item in mEPCurve2.ConnectorManager.Connectors)
                    {
                        if (item.Id == curve2Connectors.Id)
                        {

                        }
                        else
                        {
                            endpoint2 = item.Origin;
                            break;
                        }
                    }
                    // The branch's direction, from its far end to its joint end, is compared with
                    // the main pipe's, from its far end to the joint.
                    double nva = Line.CreateBound(endpoint2, curve2Connectors.Origin).Direction.AngleTo(Line.CreateBound(endpoint1, con0.Origin).Direction);

                    // Both angles are rounded to five decimals, so a branch at right angles to the
                    // main pipe, such as 1.5707963 against pi/2, counts as square.
                    if (Math.Round(nva, 5) == Math.Round(Math.PI / 2, 5))
                    {
                        // When the branch is square to the main pipe, the copy's joint end is
                        // moved to keep its far end and length but follow the main pipe's
                        // direction; with the main pipe's far end at (0,0,0), the joint at
                        // (10,0,0) and the copy's far end at (20,0,0) with length 10, the joint
                        // end goes to (10,0,0).
                        XYZ point = endpoint1.Subtract(con0.Origin).Normalize() * (mEPCurve3.Location as LocationCurve).Curve.Length;
                        curve3Connectors.Origin = endpoint3 + point;
                        curve3_new = (mEPCurve3.Location as LocationCurve).Curve;
                        he = "1";
                    }
                    else
                    {
                        // Otherwise the main pipe's joint end is moved so the main pipe keeps its
                        // far end and length but follows the copy's direction.
                        XYZ point = endpoint3.Subtract(curve3Connectors.Origin).Normalize() * (mEPCurve1.Location as LocationCurve).Curve.Length;
                        con0.Origin = endpoint1 + point;
                        curve1_new = (mEPCurve1.Location as LocationCurve).Curve;
                    }
                }

                // Parallel halves that are still offset are brought onto one line; when the copy
                // was the one realigned, the two references are swapped first so the pipe that was
                // not realigned is the one moved.
                if (!curve1_new.GetLine().IsCollinear(curve3_new as Line))
                {
                    if ("1".Equals(he))
                    {
                        MEPCurve chong = mEPCurve1;
                        mEPCurve1 = mEPCurve3;
                        mEPCurve3 = chong;
                    }
                    Curve curve_curve1 = (mEPCurve1.Location as LocationCurve).Curve.Clone();
                    curve_curve1.MakeUnbound();
                    Connector curve3_con = null;
                    // Takes the first connector of the pipe to be moved that reports no
                    // connection, and moves the whole pipe so that connector lands on the other
                    // half's unbound line.
                    foreach (Connector item in mEPCurve3.ConnectorManager.Connectors)
                    {
                        if (item.IsConnected)
                        {

                        }
                        else
                        {
                            curve3_con = item;
                            break;
                        }
                    }
                    XYZ point_curve3 = curve3_con.Origin;
                    XYZ point_curveJiao = curve_curve1.Project(point_curve3).XYZPoint;
                    ElementTransformUtils.MoveElement(document, mEPCurve3.Id, point_curveJiao - point_curve3);
                    // Regenerating makes the connector origins read afterwards reflect the move.
                    document.Regenerate();
                }
                document.Regenerate();
                if (con0 != null && curve3Connectors != null)
                {
                    minerr = double.MaxValue;
                    // The branch connector nearest the joint is found again because the halves may
                    // have moved since the first search.
                    foreach (Connector item2 in mEPCurve2.ConnectorManager.Connectors)
                    {
                        double err2 = item2.Origin.DistanceTo(con0.Origin);
                        if (err2 < minerr)
                        {
                            minerr = err2;
                            curve2Connectors = item2;
                        }
                    }
                    if (curve2Connectors != null)
                    {
                        XYZ point = con0.Origin;
                        // Snapping the branch's joint connector onto the main joint makes the
                        // three tee connectors meet at one point; the first two connectors passed
                        // form the run of the tee and the third the branch.
                        curve2Connectors.Origin = point;
                        instance = document.Create.NewTeeFitting(con0, curve3Connectors, curve2Connectors);
                    }

                }
            }
            catch (Exception ex)
            {
                // Any failure is shown to the user, and the method then returns null instead of a
                // fitting.
                ex.ShowExceptionMessage();
            }
            return instance;
        }
        #endregion

        public List<List<PointRelatedInformation>> ReturnToRiserPointEntity(Document Doc, List<DFWaterRoomPartitionInfo> selectWaterRoomPartitionInfos, out StringBuilder errorMessage, out StringBuilder userMessage)
        {
            errorMessage = new StringBuilder();
            userMessage = new StringBuilder();
            List<List<PointRelatedInformation>> allPointRelatedInformationGroups = new List<List<PointRelatedInformation>>();

            return allPointRelatedInformationGroups;
        }

        public List<Autodesk.Revit.DB.Architecture.Room> GetVerticalRooms(Document Doc, XYZ point)
        {
            List<Autodesk.Revit.DB.Architecture.Room> rooms = new List<Autodesk.Revit.DB.Architecture.Room>();
            // The search box is a vertical column at the point's X and Y, from 20 m below zero to
            // 200 m above, so rooms on every level in that range are collected.
            XYZ minPoint = new XYZ(point.X, point.Y, -20000.MmToFoot());
            XYZ MaxPoint = new XYZ(point.X, point.Y, 200000.MmToFoot());
            Outline outLine = new Outline(minPoint, MaxPoint);
            BoundingBoxIntersectsFilter bounding = new BoundingBoxIntersectsFilter(outLine);
            FilteredElementCollector col = new FilteredElementCollector(Doc);
            // The bounding box filter only narrows the candidates; each room is still checked for
            // containment below.
            var list = col.OfClass(typeof(SpatialElement)).WherePasses(bounding).ToElements();
            foreach (var room in list)
            {
                Autodesk.Revit.DB.Architecture.Room item = room as Autodesk.Revit.DB.Architecture.Room;
                if (item == null)
                {
                    continue;
                }

                double elevation = item.Level.Elevation;
                // The test point sits 1 mm above the room's level, so a room on a level at 3000 mm
                // is tested at 3001 mm, just above the level plane.
                XYZ testPoint = new XYZ(point.X, point.Y, elevation + 1.MmToFoot());
                if (room is Autodesk.Revit.DB.Architecture.Room && item.IsPointInRoom(testPoint))
                {
                    rooms.Add(room as Autodesk.Revit.DB.Architecture.Room);
                }
            }

            return rooms;
        }

        /// <summary>
        /// Returns the family with the exact given name if the document already has one, and only
        /// loads from the file when none exists.
        /// </summary>
        public static Family Load(Document Doc, string familyName, string filePath, out StringBuilder cathMessage)
        {
            Family family = null;
            cathMessage = new StringBuilder();
            List<Element> fas = new FilteredElementCollector(Doc).OfClass(typeof(Family)).Where(x => x.Name == familyName).ToList();
            if (fas.Count() > 0)
            {
                family = fas.Where(x => x.Name == familyName).First() as Family;
            }
            else
            {
                try
                {
                    using (Transaction tran = new Transaction(Doc, "载入族"))
                    {
                        tran.Start();
                        // The load runs in its own transaction; an exception is added to the
                        // message builder instead of being thrown, leaving the returned family
                        // null.
                        Doc.LoadFamily(filePath, out family);
                        tran.Commit();
                    }
                }
                catch (Exception ex)
                {
                    cathMessage.AddLine(ex.ExceptionMessage());
                }
            }
            return family;
        }
        /// <summary>
        /// 给第一根本源线添加辅助线，处理尺寸不合理问题(大小连接处问题)
        /// </summary>
        /// <param name="reCurve1">检修线1</param>
        /// <param name="reCurve2">检修线2</param>
        /// <param name="insterPoint">插入点</param>
        /// <param name="offsets">偏移量</param>
        /// <param name="bounds">房间边界</param>
        /// <param name="isin">是否在边界内</param>
        /// <param name="repairs">实际插入线</param>
        static void RepairLine(ref Curve reCurve1, ref Curve reCurve2, XYZ insterPoint, double offsets, List<Curve> bounds, bool isin, ref List<Line> repairs)
        {
            // Trims or extends both curves so each ends at the insert point, adding every new line
            // to repairs, which the caller reads back.
            XYZ startPoint1 = reCurve1.GetEndPoint(0);
            XYZ endPoint1 = reCurve1.GetEndPoint(1);

            XYZ startPoint2 = reCurve2.GetEndPoint(0);
            XYZ endPoint2 = reCurve2.GetEndPoint(1);

            XYZ stp, enp;
            // A line no longer than the offset is first lengthened by it and recorded, unless
            // repairs already holds it, so the same line is not lengthened and recorded again.
            if (reCurve1 is Line && reCurve1.Length <= offsets)
            {
                Line line = reCurve1 as Line;
                Line line1;
                if (repairs.IsContains(line))
                {
                    line1 = line;
                }
                else
                {
                    line1 = line.Extend(offsets);
                    repairs.Add(line1);
                }
                var sp = line1.GetEndPoint(0);
                var ep = line1.GetEndPoint(1);
                // From the lengthened line, an end already at the insert point is kept; otherwise
                // the start is kept when its inside or outside status against the bounds differs
                // from the flag, and the end is kept when it matches.
                if (sp.IsEqual(insterPoint, 0.001))
                {
                    stp = sp;
                }
                else if (ep.IsEqual(insterPoint, 0.001))
                {
                    stp = ep;
                }
                else if (sp.IsInPolygon(bounds, false) == isin)
                {
                    stp = ep;
                }
                else
                {
                    stp = sp;
                }
            }
            else
            {
                // A longer curve keeps the end farther from the insert point; for a curve from
                // (0,0,0) to (10,0,0) and an insert point at (12,0,0) the distances are 12 and 2,
                // so (0,0,0) is kept.
                if (startPoint1.DistanceTo(insterPoint) > endPoint1.DistanceTo(insterPoint))
                {
                    stp = startPoint1;
                }
                else
                {
                    stp = endPoint1;
                }
            }
            if (reCurve2 is Line && reCurve2.Length <= offsets)
            {
                Line line = reCurve2 as Line;
                Line line1;
                if (repairs.IsContains(line))
                {
                    line1 = line;
                }
                else
                {
                    line1 = line.Extend(offsets);
                    repairs.Add(line1);
                }
                var sp = line1.GetEndPoint(0);
                var ep = line1.GetEndPoint(1);
                if (sp.IsEqual(insterPoint, 0.001))
                {
                    enp = sp;
                }
                else if (ep.IsEqual(insterPoint, 0.001))
                {
                    enp = ep;
                }
                else if (sp.IsInPolygon(bounds, false) == isin)
                {
                    enp = ep;
                }
                else
                {
                    enp = sp;
                }
            }
            else
            {
                if (startPoint2.DistanceTo(insterPoint) > endPoint2.DistanceTo(insterPoint))
                {
                    enp = startPoint2;
                }
                else
                {
                    enp = endPoint2;
                }
            }
            // A line is replaced by one from the kept end to the insert point, giving (0,0,0) to
            // (12,0,0) in the example above, unless the kept end already is the insert point.
            if (reCurve1 is Line)
            {
                if (stp.IsEqual(insterPoint, 0.001))
                {

                }
                else
                {
                    Line ssp = Line.CreateBound(stp, insterPoint);
                    reCurve1 = ssp;
                    repairs.Add(ssp);
                }
            }
            else if (reCurve1 is Arc)
            {
                // An arc is rebuilt from the kept end to the insert point through the point
                // returned by GetEvaluate.
                reCurve1 = Arc.Create(stp, insterPoint, reCurve1.GetEvaluate());
            }

            if (reCurve2 is Line)
            {
                if (enp.IsEqual(insterPoint, 0.001))
                {

                }
                else
                {
                    Line eep = Line.CreateBound(enp, insterPoint);
                    reCurve2 = eep;
                    repairs.Add(eep);
                }
            }
            else if (reCurve2 is Arc)
            {
                reCurve2 = Arc.Create(enp, insterPoint, reCurve2.GetEvaluate());
            }
        }

        /// <summary>
        /// Checks every curve in the first list against every curve in the second and returns true
        /// at the first pair for which Intersect returns a result array.
        /// </summary>
        public bool JudgmentHaveIntersection(List<Curve> curves1, List<Curve> curves2)
        {
            bool fa = false;
            foreach (var item in curves1)
            {
                foreach (var item1 in curves2)
                {
                    IntersectionResultArray resultA;
                    SetComparisonResult result = item.Intersect(item1, out resultA);
                    if (resultA != null)
                    {
                        fa = true;
                        break;
                    }
                }
                if (fa)
                {
                    break;
                }
            }
            return fa;
        }

    }
}
