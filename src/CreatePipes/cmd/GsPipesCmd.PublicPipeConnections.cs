/*
 * Joins cold or hot water pipes in a Revit document with fittings, and scores candidate routings.
 * RoomAndPublicPipeCons ties the start point of each room pipe to the public-area pipes, either
 * through fittings at a shared end or through a tee on the nearest pipe. PublicPipesCons then
 * walks the public-area pipe ids and joins each open connector that lies outside the water rooms.
 * GetRouings shifts hot-water lines through MoveLines, then counts their turns and their crossings
 * with cold lines into a GetRouingsEntity. The first two methods grow the pipe list they are given
 * as fittings split pipes, so later steps see the new pieces, and they report failure through the
 * ref flag and a Chinese message. Both use the shared Doc and wrap each tee or elbow in a
 * SubTransaction, which needs a transaction already open on Doc.
 */
using System;
using System.Text;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;

using DotNetLinkNative;

using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.RevitDBExtension;
using ObnoRex.RevitCommon.ExpansionModule;

using ObnoRex.RevitCommon.UI;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.DatabaseOp.DbERP;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Public;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Calculate.HeatCalculate;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.CoordinateTransform;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.DBBlock;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.JsonData.DataHeat;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.JsonData.DataSelection;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.JsonData.ProtocolType;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.RevitProject;
using ObnoRex.ResidentialArchMonomer.TestFunction;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{

    public partial class GsPipesCmd : YjBaseCommand
    {
        /// <summary>
        /// 创建房间内冷热水连接
        /// </summary>
        private static void RoomAndPublicPipeCons(List<Pipe> coldRoomcPipes, List<Pipe> coldAllPublicPipes, string isColdorHot, ref bool falg, ref StringBuilder userMessage)
        {
            // Each room pipe is matched by its start point (end 0) only; its other end is never
            // tested here. The public list grows inside this loop, so a later room pipe can join a
            // piece created for an earlier one.
            foreach (Pipe item1 in coldRoomcPipes)
            {
                if (WaterPipe.IsValid(item1, Doc) == false)
                {
                    continue;
                }
                XYZ roompipeEnd = item1.GetCurve().ToLine().GetEndPoint(0);

                List<Pipe> pipes = new List<Pipe>();
                // Collects every public pipe with either end within 0.1 of the room pipe's start.
                // Several public pipes meeting there are all passed together to CreateFittings
                // below.
                foreach (Pipe item2 in coldAllPublicPipes)
                {
                    if (WaterPipe.IsValid(item2, Doc) == false)
                    {
                        continue;
                    }
                    XYZ publicpipeEnd1 = item2.GetCurve().ToLine().GetEndPoint(0);
                    XYZ publicpipeEnd2 = item2.GetCurve().ToLine().GetEndPoint(1);

                    if (roompipeEnd.IsEqual(publicpipeEnd1, 0.1) || roompipeEnd.IsEqual(publicpipeEnd2, 0.1))
                    {
                        pipes.Add(item2);
                    }
                }

                // No shared end was found, so the code falls back to a tee on the closest public
                // pipe, measured from the start point to that pipe's whole line.
                if (pipes.Count == 0)
                {
                    Pipe nearPipe = null;
                    Line nearline = null;
                    double min = double.MaxValue;
                    for (int i = 0; i < coldAllPublicPipes.Count; i++)
                    {
                        Pipe item2 = coldAllPublicPipes[i];
                        if (WaterPipe.IsValid(item2, Doc) == false)
                        {
                            continue;
                        }
                        // A pipe cannot be its own neighbour, which matters when the room pipe is
                        // also held in the public list.
                        if (item1.Id == item2.Id)
                        {
                            continue;
                        }
                        Line line1 = item2.GetCurve().ToLine();
                        double dct = line1.Distance(roompipeEnd);
                        if (dct < min)
                        {
                            nearPipe = item2;
                            nearline = line1;
                            min = dct;
                        }
                    }
                    if (nearline != null)
                    {
                        // The start point is projected onto the nearest line to find where a
                        // branch would meet it.
                        XYZ newPoint = roompipeEnd.GetProject(nearline);
                        // For example, a start point 150 mm beside the middle of a perpendicular
                        // public pipe gets a tee. One 250 mm away, one whose projection falls
                        // beyond the pipe's end, or one on a parallel pipe is left unjoined.
                        if (newPoint.IsInLine(nearline) && item1.GetCurve().ToLine().IsParallel(nearline) == false)
                        {
                            if (min < 200.MmToFoot())
                            {
                                MEPCurve newPipe = nearPipe;
                                MEPCurve oldPipe = item1;
                                MEPCurve newcpipe = null;
                                // NewTeeFitting takes newPipe and newcpipe by ref, so after the
                                // call they hold the pipes it returns. newcpipe stays null when it
                                // returns none.
                                using (SubTransaction sub = new SubTransaction(Doc))
                                {
                                    sub.Start();
                                    MEPCurveLinkUtils.NewTeeFitting(Doc, ref newPipe, oldPipe, ref newcpipe);
                                    sub.Commit();
                                }
                                try
                                {
                                    // The pipes around the new tee are kept in the public list
                                    // without duplicates, so later room pipes and the public-area
                                    // pass can join them.
                                    if (WaterPipe.IsIncludePipe(newPipe as Pipe, coldAllPublicPipes, Doc) == false)
                                    {
                                        coldAllPublicPipes.Add(newPipe as Pipe);
                                    }
                                    if (WaterPipe.IsIncludePipe(oldPipe as Pipe, coldAllPublicPipes, Doc) == false)
                                    {
                                        coldAllPublicPipes.Add(oldPipe as Pipe);
                                    }
                                    if (newcpipe != null)
                                    {
                                        if (WaterPipe.IsIncludePipe(newcpipe as Pipe, coldAllPublicPipes, Doc) == false)
                                        {
                                            coldAllPublicPipes.Add(newcpipe as Pipe);
                                        }
                                    }
                                }
                                catch (Exception)
                                {

                                }
                            }

                        }
                    }
                }
                else
                {
                    Element ele;
                    List<Pipe> pipe;
                    // This is the shared-end case. The matched public pipes and the room pipe go
                    // to CreateFittings, which returns the fitting element and, through pipe, the
                    // pipes around it.
                    ele = CreateFittings(pipes, (item1), out pipe);
                    // A null fitting sets the flag and records a hot or cold message; any other
                    // isColdorHot value adds no message. The break then ends the whole loop, so
                    // the remaining room pipes are not joined.
                    if (ele == null)
                    {
                        falg = true;
                        if (isColdorHot.Equals("hot"))
                        {
                            userMessage.AddLine("房间内热水路由和公区路由连接失败!");
                        }
                        else if (isColdorHot.Equals("cold"))
                        {
                            userMessage.AddLine("房间内冷水路由和公区路由连接失败!");
                        }
                        break;
                    }
                    // Pipes returned by CreateFittings join the public list, so a later room pipe
                    // ending at them can match by end point.
                    foreach (Pipe item2 in pipe)
                    {
                        if (WaterPipe.IsValid(item2, Doc) == false)
                        {
                            continue;
                        }
                        if (WaterPipe.IsIncludePipe(item2, coldAllPublicPipes, Doc) == false)
                        {
                            coldAllPublicPipes.Add(item2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 公区冷热水之间的连接
        /// </summary>
        private static void PublicPipesCons(List<ElementId> coldAllPublicPipes, List<Room> waterRooms, string isColdOrHot, ref bool falg)
        {
            // Holds the ids already visited. The outer loop restarts at index 0 after each join,
            // and this list keeps a restart from handling a pipe twice. A pipe is added before its
            // connectors are tried, so it gets at most one join even if it has several open ends.
            List<ElementId> allready = new List<ElementId>();
            for (int i = 0; i < coldAllPublicPipes.Count; i++)
            {
                Pipe item1 = Doc.GetElement(coldAllPublicPipes[i]) as Pipe;
                if (WaterPipe.IsValid(item1, Doc) == false)
                {
                    continue;
                }
                if (allready.Contains(coldAllPublicPipes[i]))
                {
                    continue;
                }
                allready.Add(coldAllPublicPipes[i]);
                // Only the first open connector outside the water rooms is acted on. A connector
                // dropped by a continue lets the next one be tried.
                foreach (Connector cont in item1.ConnectorManager.Connectors)
                {
                    XYZ point = cont.Origin;

                    bool isInRoom = false;
                    // Each room is tested at its own level, by moving the connector point to the
                    // room point's Z, so pipe height does not hide a connector inside a room.
                    foreach (Room room in waterRooms)
                    {
                        double z = room.GetPoint().Z;
                        if (room.IsPointInRoom(point.UniteZ(z)))
                        {
                            isInRoom = true;
                            break;
                        }
                    }
                    if (isInRoom)
                    {
                        continue;
                    }
                    // Connectors that are already joined need no work.
                    if (cont.IsConnected == true)
                    {
                        continue;
                    }
                    List<Pipe> temp = new List<Pipe>();
                    // Looks for other pipes with a free connector at the same point within 0.001,
                    // that is, pipes whose ends touch but are not yet joined.
                    for (int j = 0; j < coldAllPublicPipes.Count; j++)
                    {
                        Pipe item2 = Doc.GetElement(coldAllPublicPipes[j]) as Pipe;
                        if (WaterPipe.IsValid(item2, Doc) == false)
                        {
                            continue;
                        }
                        if (item1.Id == item2.Id)
                        {
                            continue;
                        }
                        foreach (Connector conc in item2.ConnectorManager.Connectors)
                        {
                            if (conc.IsConnected == true)
                            {
                                continue;
                            }
                            if (point.IsEqual(conc.Origin, 0.001))
                            {
                                temp.Add(item2);
                            }
                        }
                    }

                    // No touching pipe was found, so the open end is joined to the nearest other
                    // pipe in the list, measured to its whole line.
                    if (temp.Count == 0)
                    {
                        #region

                        Pipe nearPipe = null;
                        Line nearline = null;
                        double min = double.MaxValue;
                        for (int j = 0; j < coldAllPublicPipes.Count; j++)
                        {
                            Pipe item2 = Doc.GetElement(coldAllPublicPipes[j]) as Pipe;
                            if (WaterPipe.IsValid(item2, Doc) == false)
                            {
                                continue;
                            }
                            if (item1.Id == item2.Id)
                            {
                                continue;
                            }
                            Line line1 = item2.GetCurve().ToLine();
                            if (line1.Distance(point) < min)
                            {
                                nearPipe = item2;
                                nearline = line1;
                                min = line1.Distance(point);
                            }
                        }
                        // nearPipe and nearline stay null when the list holds no other valid pipe,
                        // and then this connector is left unjoined.
                        if (nearline == null || nearPipe == null)
                        {
                            continue;
                        }
                        // newPoint is the foot of the open end on the nearest line. The connector
                        // of nearPipe nearest to the open end decides between a tee and an end
                        // join.
                        XYZ newPoint = point.GetProject(nearline);
                        Connector closstConnector = null;
                        double mindis = double.MaxValue;
                        foreach (Connector connector in nearPipe.ConnectorManager.Connectors)
                        {
                            double dis = connector.Origin.DistanceTo(point);
                            if (dis < mindis)
                            {
                                closstConnector = connector;
                                mindis = dis;
                            }
                        }
                        // A tee goes in the middle of nearPipe when the projection lies on the
                        // line, or within 0.1 of it, and the open end is more than 80 mm from
                        // nearPipe's nearest connector. For example, an end 500 mm from both
                        // connectors gives a tee, while one 50 mm from a connector goes to the end
                        // join below.
                        if ((newPoint.IsInLine(nearline) == true || nearline.Distance(newPoint) < 0.1) && closstConnector.Origin.DistanceTo(point) > 80.MmToFoot())
                        {
                            MEPCurve newPipe = nearPipe;
                            MEPCurve oldPipe = item1;
                            MEPCurve newcpipe = null;
                            using (SubTransaction sub = new SubTransaction(Doc))
                            {
                                sub.Start();
                                MEPCurveLinkUtils.NewTeeFitting(Doc, ref newPipe, oldPipe, ref newcpipe);
                                sub.Commit();
                            }


                            if (!coldAllPublicPipes.Contains(newPipe.Id))
                                coldAllPublicPipes.Add(newPipe.Id);
                            if (!coldAllPublicPipes.Contains(oldPipe.Id))
                                coldAllPublicPipes.Add(oldPipe.Id);
                            // As in the room-pipe path, newcpipe is added only when the tee split
                            // the pipe.
                            if (newcpipe != null && !coldAllPublicPipes.Contains(newcpipe.Id))
                                coldAllPublicPipes.Add(newcpipe.Id);
                        }
                        #endregion
                        else
                        {
                            #region
                            // The nearest connector is already taken by a fitting. The pipes on
                            // that fitting's other connectors are collected, the fitting is
                            // deleted, and one new fitting is built for them together with
                            // nearPipe and item1.
                            if (closstConnector.IsConnected)
                            {
                                List<Pipe> fittingPipes = new List<Pipe>();
                                FamilyInstance oldFitting = null;
                                foreach (Connector endRef in closstConnector.AllRefs)
                                {
                                    // Refs owned by item1 are skipped, and any other owner that is
                                    // a FamilyInstance is read as the fitting to replace.
                                    Element ele = endRef.Owner;
                                    if (ele.Id == item1.Id)
                                        continue;
                                    else if (ele is FamilyInstance)
                                    {
                                        //详细解析
                                        oldFitting = ele as FamilyInstance;
                                        foreach (Connector fittingConnector in oldFitting.MEPModel.ConnectorManager.Connectors)
                                        {
                                            if (fittingConnector.IsConnected == true)
                                            {
                                                foreach (Connector fittingRef in fittingConnector.AllRefs)
                                                {
                                                    Element joinedElement = fittingRef.Owner;
                                                    // The fitting itself and item1 are left out, so only
                                                    // the other pipes on the fitting are gathered.
                                                    if (joinedElement.Id == ele.Id || joinedElement.Id == item1.Id)
                                                    {
                                                        continue;
                                                    }
                                                    else if (joinedElement is MEPCurve)
                                                    {
                                                        fittingPipes.Add(joinedElement as Pipe);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                Doc.Delete(oldFitting.Id);
                                // nearPipe no longer attaches to anything once the fitting is
                                // gone, so it is added to the set unless WaterPipe.IsIncludePipe
                                // already finds it there.
                                if (WaterPipe.IsIncludePipe(nearPipe, fittingPipes, Doc) == false)
                                {
                                    fittingPipes.Add(nearPipe);
                                }

                                Element ele1;
                                List<Pipe> pipe1;
                                ele1 = CreateFittings(fittingPipes, item1, out pipe1);
                                // On failure the connector loop ends without the restart below, so
                                // the outer loop goes on with the next index and this pipe stays
                                // marked as visited.
                                if (ele1 == null)
                                {
                                    falg = true;
                                    if (isColdOrHot.Equals("hot"))
                                    {
                                        userMessage.AddLine("热水路由连接失败!");
                                    }
                                    else if (isColdOrHot.Equals("cold"))
                                    {
                                        userMessage.AddLine("冷水路由连接失败!");
                                    }
                                    break;
                                }
                            }
                            else
                            {
                                // The nearest connector is free, so ElowOrMerge joins item1 and
                                // nearPipe directly, in its own SubTransaction.
                                using (SubTransaction sub = new SubTransaction(Doc))
                                {
                                    sub.Start();
                                    MEPCurveLinkUtils.ElowOrMerge(item1, nearPipe, false, false, null, null, null, false, false);
                                    sub.Commit();
                                }
                            }
                            #endregion
                        }
                    }
                    else
                    {
                        Element ele;
                        List<Pipe> pipe;
                        // Pipes touching the open end at the same point are joined with item1
                        // through CreateFittings. A failure ends the connector loop just as in the
                        // fitting-rebuild case.
                        ele = CreateFittings(temp, item1, out pipe);
                        if (ele == null)
                        {
                            falg = true;
                            if (isColdOrHot.Equals("hot"))
                            {
                                userMessage.AddLine("热水公区路由连接失败!");
                            }
                            else if (isColdOrHot.Equals("cold"))
                            {
                                userMessage.AddLine("冷水公区路由连接失败!");
                            }
                            break;
                        }
                        // New pipes returned by CreateFittings are added by id, so the restarted
                        // scan reaches their open ends too.
                        foreach (Pipe item2 in pipe)
                        {
                            if (WaterPipe.IsValid(item2, Doc) == false)
                            {
                                continue;
                            }
                            if (!coldAllPublicPipes.Contains(item2.Id))
                            {
                                coldAllPublicPipes.Add(item2.Id);
                            }
                        }

                    }
                    // Restarts the outer loop at index 0, since the loop's i++ turns -1 into 0,
                    // because joins may have added or split pipes anywhere in the list. Pipes in
                    // allready are skipped on the rescan.
                    i = -1;
                    break;
                }
            }
        }

        /// <summary>
        /// 改造
        /// </summary>
        private static void GetRouings(List<Line> hotLines, List<Line> coldPipeLines, List<Curve> roomCurves, List<Room> waterRooms, XYZ direction, XYZ direction2, XYZ rightOrLeftDir, XYZ rightOrLeftDir2, ref List<GetRouingsEntity> getRouingsEntities)
        {
            // Works on a copy, so hotLines itself is not changed. MoveLines receives the copy by
            // ref along with the index, and the loop rereads Count, so any lines MoveLines adds
            // are visited as well.
            List<Line> tempDir = new List<Line>();
            tempDir.AddRange(hotLines);
            for (int i = 0; i < tempDir.Count; i++)
            {
                Line linec = tempDir[i];
                XYZ normal = linec.Direction.GetNormal();
                XYZ pstart = linec.GetEndPoint(0);
                XYZ pend = linec.GetEndPoint(1);
                // A line with either end inside a water room, tested at that room's level, keeps
                // its place.
                bool falg = false;
                foreach (Room room in waterRooms)
                {
                    double z = room.GetPoint().Z;
                    XYZ sPoint = pstart.UniteZ(z);
                    XYZ ePoint = pend.UniteZ(z);
                    if (room.IsPointInRoom(sPoint) || room.IsPointInRoom(ePoint))
                    {
                        falg = true;
                        break;
                    }
                }
                if (falg == true)
                {
                    continue;
                }
                // A line whose normal matches direction within 0.01 moves with direction and
                // rightOrLeftDir. Every other line uses direction2 and rightOrLeftDir2.
                if (normal.IsVectorsEqual(direction, false, 0.01))
                {
                    MoveLines(coldPipeLines, direction, linec, roomCurves, pstart, pend, rightOrLeftDir, i, ref tempDir);
                }
                else
                {
                    MoveLines(coldPipeLines, direction2, linec, roomCurves, pstart, pend, rightOrLeftDir2, i, ref tempDir);
                }
            }
            // fightNumbers counts crossings. Each cold line is flattened to the height GetEvaluate
            // gives for the hot line and then tested for intersection.
            int fightNumbers = 0;
            foreach (Line item1 in tempDir)
            {
                double z = item1.GetEvaluate().Z;
                foreach (Line item2 in coldPipeLines)
                {
                    XYZ sc = item2.GetEndPoint(0).UniteZ(z);
                    XYZ ec = item2.GetEndPoint(1).UniteZ(z);
                    Line linec = Line.CreateBound(sc, ec);
                    XYZ resultPoint;
                    if (CurveRelationUtil.IntersectCurve(item1, linec, out resultPoint, false) == true)
                    {
                        // Tessellate on a Line yields its two end points, so a meeting at a hot
                        // line's end is not counted. Only crossings inside the line add to
                        // fightNumbers.
                        if (resultPoint.IsContains(item1.Tessellate().ToList()) == false)
                        {
                            fightNumbers++;
                        }
                    }
                }
            }
            // The entity holds the moved lines, the crossing count and the turn count from
            // GetTurningPoint. It is appended to getRouingsEntities, so repeated calls gather one
            // entry per candidate routing.
            int turningPoints = GetTurningPoint(tempDir);
            getRouingsEntities.Add(new GetRouingsEntity(tempDir, fightNumbers, turningPoints));
        }
    }
}
