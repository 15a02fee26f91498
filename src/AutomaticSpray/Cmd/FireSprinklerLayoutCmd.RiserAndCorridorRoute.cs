/*
 * Picks a riser point inside a room of a floor plan and routes a sprinkler pipe from a point to a
 * set of line groups. riserFloor finds the room holding the clicked point and turns each wall
 * corner of that room into a candidate 150 mm in from both walls. It drops corners near doors,
 * marks the nearest candidate with a cross of detail lines and returns it. CorridorPipeRoute first
 * finds a path from the point to the target lines to learn which group is reached, then links the
 * other groups through ConnectionLines. It then offsets the merged network and joins the point to
 * it by a second path search. Both methods read rooms and walls of the given view from the
 * command's document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.Attributes;
using ObnoRex.RevitCommon.Command;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;


namespace ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Cmd
{
    public partial class FireSprinklerLayoutCmd : YjBaseCommand
    {
        /// <summary>
        /// Returns a point at the plan level's elevation, or null when no room passes the name
        /// filter or no corner survives the door check. It draws its marker in its own transaction,
        /// so it must be called with no transaction open.
        /// </summary>
        public XYZ riserFloor(XYZ point , ViewPlan viewPlan)
        {
            Level level = viewPlan.GenLevel;
            // Z is replaced by the level elevation so room containment and distances are measured
            // on the plan's level, not at the picked height.
            XYZ newPoint = new XYZ(point.X, point.Y, level.Elevation);

            // Rooms whose names match any of the six excluded kinds are dropped, so the point is
            // never placed in them. The first remaining room containing the point is used.
            List<Room> rooms = Doc.GetElementsByClassAndCategory<SpatialElement>(BuiltInCategory.OST_Rooms, viewPlan.Id)
                .Where(x => 
                !x.Name.IsTubeWell() 
                && !x.Name.IsStoreRoom() 
                && !x.Name.IsElectricRooms()
                && !x.Name.IsHVACRooms()
                && !x.Name.IsElevator()
                && !x.Name.IsInTheSetStaircase()
                ).Cast<Room>().ToList();

            Room InRoom = null;

            foreach (Room item in rooms)
            {
                if (item.IsPointInRoomZ(newPoint))
                {
                    InRoom = item;
                    break;
                }
            }

            // If the point is in no allowed room, the room whose reference point is nearest is
            // used. If no room passes the filter, no point can be picked and null is returned.
            if (InRoom == null)
            {
                rooms = rooms.OrderBy(x => x.GetPoint().DistanceTo(newPoint)).ToList();
                InRoom = rooms.FirstOrDefault();
            }
            if (InRoom == null)
            {
                return null;
            }
            // Each dictionary holds one boundary loop's walls with their curves, so corners are
            // only formed between walls of the same loop.
            List<Dictionary<Wall, Curve>> dictionaries = InRoom.GetWallAndCurve(Doc);

            List<XYZ> xYZs = new List<XYZ>();

            for (int i = 0; i < dictionaries.Count; i++)
            {
                foreach (KeyValuePair<Wall, Curve> item1 in dictionaries[i])
                {
                    foreach (KeyValuePair<Wall, Curve> item2 in dictionaries[i])
                    {
                        
                        // A wall paired with itself is skipped. Every other ordered pair is tried,
                        // so each corner is reached from both of its walls.
                        if (item1.Key.Id.IntegerValue == item2.Key.Id.IntegerValue)
                        {
                            continue;
                        }
                        
                        if (item1.Value.GetLine().GetIntersectionPoint(item2.Value.GetLine()) != null)
                        {
                            XYZ Inter = item1.Value.GetLine().GetIntersectionPoint(item2.Value.GetLine());
                            XYZ Dir1 = null;
                            XYZ Dir2 = null;

                            // When the corner is an end of the wall line, each direction points
                            // along that wall away from the corner: at the start the line
                            // direction is kept, otherwise it is reversed.
                            if (item1.Value.GetLine().GetEndPoint(0).IsEqual(Inter))
                            {
                                Dir1 = item1.Value.GetLine().Direction.GetNormal();
                            }
                            else
                            {
                                Dir1 = item1.Value.GetLine().Direction.GetNormal().Negate();
                            }

                            if (item2.Value.GetLine().GetEndPoint(0).IsEqual(Inter))
                            {
                                Dir2 = item2.Value.GetLine().Direction.GetNormal();
                            }
                            else
                            {
                                Dir2 = item2.Value.GetLine().Direction.GetNormal().Negate();
                            }

                            // Only the first door on each wall is checked. Its endpoints are
                            // flattened to the corner's Z and the nearer one decides: a corner 250
                            // mm from it is skipped, while one 350 mm away is kept.
                            if (!(item1.Key.GetDoors(Doc, viewPlan) == null || item1.Key.GetDoors(Doc, viewPlan).Count == 0))
                            {
                                FamilyInstance door1 = item1.Key.GetDoors(Doc, viewPlan).FirstOrDefault();
                                Line doorLine = door1.GetDoorLine();
                                if (doorLine.GetEndPoint(0).UniteZ(Inter.Z).DistanceTo(Inter) < doorLine.GetEndPoint(1).UniteZ(Inter.Z).DistanceTo(Inter))
                                {
                                    if (doorLine.GetEndPoint(0).UniteZ(Inter.Z).DistanceTo(Inter).FootToMm() < 300)
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    if (doorLine.GetEndPoint(1).UniteZ(Inter.Z).DistanceTo(Inter).FootToMm() < 300)
                                    {
                                        continue;
                                    }
                                }
                            }

                            // The same door test is applied to the second wall, so a door on
                            // either wall can rule the corner out.
                            if (!(item2.Key.GetDoors(Doc, viewPlan) == null || item2.Key.GetDoors(Doc, viewPlan).Count == 0))
                            {
                                FamilyInstance door2 = item2.Key.GetDoors(Doc, viewPlan).FirstOrDefault();
                                Line doorLine = door2.GetDoorLine();
                                if (doorLine.GetEndPoint(0).UniteZ(Inter.Z).DistanceTo(Inter) < doorLine.GetEndPoint(1).UniteZ(Inter.Z).DistanceTo(Inter))
                                {
                                    if (doorLine.GetEndPoint(0).UniteZ(Inter.Z).DistanceTo(Inter).FootToMm() < 300)
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    if (doorLine.GetEndPoint(1).UniteZ(Inter.Z).DistanceTo(Inter).FootToMm() < 300)
                                    {
                                        continue;
                                    }
                                }
                            }
                            

                            // Stepping 150 mm along both walls moves the corner into the room. For
                            // walls meeting at (0,0) along +X and +Y, the candidate lands at
                            // (150,150) mm, 150 mm clear of each wall line.
                            Inter = Inter.GetExtendPoint(Dir1, JtUnitConversion.MmToFoot(150));
                            Inter = Inter.GetExtendPoint(Dir2, JtUnitConversion.MmToFoot(150));

                            if (!xYZs.IsContains(Inter))
                            {
                                xYZs.Add(Inter);
                            }
                        }
                    }
                }
            }

            // The nearest candidate to the clicked point wins. If every corner was rejected, the
            // list is empty and null is returned with no marker drawn.
            xYZs = xYZs.OrderBy(x => x.DistanceTo(newPoint)).ToList();

            if (xYZs.Count == 0)
            {
                return null;
            }

            using (Transaction transaction = new Transaction(Doc, "点位标识线"))
            {
                transaction.Start();
                transaction.HandleError();

                // The two detail lines form a one-foot cross along +Y and +X at the chosen point,
                // marking it in the view.
                Doc.Create.NewDetailCurve(viewPlan, Line.CreateBound(xYZs.FirstOrDefault(), xYZs.FirstOrDefault().GetExtendPoint(XYZ.BasisY, 1)));
                Doc.Create.NewDetailCurve(viewPlan, Line.CreateBound(xYZs.FirstOrDefault(), xYZs.FirstOrDefault().GetExtendPoint(XYZ.BasisX, 1)));

                transaction.Commit();
            }

            XYZ result = xYZs.FirstOrDefault();

            return result;
        }
        /// <summary>
        /// Mutates its inputs: lines is moved to point.Z, and groups reached in liness are removed
        /// from it. The passed mapDataInfo drives both path searches, while mapDataInfo1 built here
        /// goes only to ConnectionLines.
        /// </summary>
        public List<Line> CorridorPipeRoute(XYZ point , ViewPlan viewPlan , List<List<Line>> liness , List<Line> lines , MapDataInfo mapDataInfo)
        {
            // Rooms passing IsFrontRoom or IsCorridor supply the outlines that make up the map for
            // linking groups.
            List<Room> rooms = Doc.GetElementsByClassAndCategory<SpatialElement>(BuiltInCategory.OST_Rooms, viewPlan.Id)
                .Where(x => x.Name.IsFrontRoom() || x.Name.IsCorridor()).Cast<Room>().ToList();

            List<Wall> walls = Doc.GetElementsByClassAndCategory<Wall>(BuiltInCategory.OST_Walls, viewPlan.Id).Cast<Wall>().ToList();

            // Ascending thickness puts the thinnest wall first. radius2 reads that first wall, so
            // the view needs at least one wall.
            walls = walls.OrderBy(x => x.WallType.GetParameter(BuiltInParameter.CONSTRUCTION_TYPE_THICKNESS).AsDouble()).ToList();

            List<Wall> realWalls = walls.GetWallByStructuralType(true);

            List<Curve> curves = new List<Curve>();

            curves = WaterLine.GetCurvesByLines(WaterGetRoomCurves.GetRoomLines(Doc, rooms, viewPlan.GenLevel.Elevation, 0, out StringBuilder roomMessage, out StringBuilder roomError));

            // The target lines are moved to the point's height before the path search so both lie
            // in one plane.
            WaterLine.SetCurvesZ(lines,point.Z);

            List<Curve> curves1 = new List<Curve>();

            // GetPath takes curves, so the target lines are copied into a curve list.
            foreach (Line item in lines)
            {
                curves1.Add(item);
            }

            List<Wall> wallPs = new List<Wall>();

            foreach (Room room in rooms)
            {
                wallPs.AddRange(room.GetBoundsIsWall(Doc).MergeCollection());
            }

            wallPs = wallPs.OrderBy(x => x.WallType.GetParameter(BuiltInParameter.CONSTRUCTION_TYPE_THICKNESS).AsDouble()).ToList();

            List<Wall> walls1 = wallPs.GetWallByStructuralType(true);

            // radius1 comes from the thinnest wall around the corridor and front rooms; with no
            // such rooms, or none bounded by walls, from the thinnest wall of the view, as radius2.
            int radius1 = Convert.ToInt32(Math.Round((wallPs.FirstOrDefault() ?? walls.FirstOrDefault()).WallType.GetParameter(BuiltInParameter.CONSTRUCTION_TYPE_THICKNESS).AsDouble().FootToMm()));

            // Bounding-box lines of the filtered walls around those rooms are added as further map
            // curves.
            if (!(walls1 == null || walls1.Count == 0))
            {
                foreach (Wall wall in walls1)
                {
                    curves.AddRange(WaterLine.GetCurvesByLines(wall.GetBoundingBoxLines(commandData,Doc)));                
                }
            }

            
            WaterLine.SetCurvesZ(curves, point.Z);

            // This map, built with the thinnest surrounding wall's thickness as radius, is used
            // only for linking the remaining groups.
            MapDataInfo mapDataInfo1 = SafePath.GetMapData(Doc, viewPlan, curves, radius1);

            int radius2 = Convert.ToInt32(Math.Round(walls.FirstOrDefault().WallType.GetParameter(BuiltInParameter.CONSTRUCTION_TYPE_THICKNESS).AsDouble().FootToMm()));

            // The first path runs from the point toward the target lines, and ClosePoint receives
            // where it reaches them. radius2 is the thickness of the thinnest wall in the whole
            // view.
            List<AstirsLine> astirsLines = SafePath.GetPath(Doc, point, curves1, mapDataInfo, out XYZ ClosePoint , radius2);

            List<Line> lines1 = new List<Line>();

            foreach (AstirsLine item in astirsLines)
            {
                lines1.Add(Line.CreateBound(item.Start, item.End));
            }

            // ClosePoint is passed by reference against the target lines, then the path list and
            // both ends go to SetLinesFirstAndlast so the path is tied to the point and
            // ClosePoint.
            WaterLine.IsPointInLine(WaterLine.GetLinesByCurves(curves1), ref ClosePoint);

            WaterLine.SetLinesFirstAndlast(ref lines1, point, ClosePoint);

            List<List<Line>> lineList = new List<List<Line>>();

            // The end of the last path segment identifies which target line was reached, so the
            // path needs at least one segment.
            XYZ point2 = lines1.LastOrDefault().GetEndPoint(1);

            Line line3 = null;

            foreach (Line item in lines)
            {
                if (point2.IsInLine(item))
                {
                    line3 = item;
                    break;
                }
            }

            // A group containing the reached line becomes the start of lineList and is taken out
            // of liness.
            for (int i = 0; i < liness.Count; i++)
            {
                if (liness[i].IsContains(line3))
                {
                    lineList.Add(liness[i]);
                    liness.RemoveAt(i);
                }
            }

            // Remaining groups are linked from the reached point by ConnectionLines, which
            // receives the last group taken and lineList by reference.
            if (liness.Count != 0)
            {
                ConnectionLines(liness, lineList.LastOrDefault(), ref lineList, radius1 , mapDataInfo1, point2);
            }

            // The groups are flattened into one list, merged and repaired at level elevation, then
            // lifted back to the point's height before offsetting.
            List<Line> lineN = lineList.MergeCollection();

            JtLine.MergeRepairConnectLines(ref lineN, viewPlan.GenLevel.Elevation);

            WaterLine.SetCurvesZ(lineN, point.Z);

            List<Line> lines2 = OffsetLines(lineN);

            // The second search runs against the offset network, so the final connection attaches
            // to the offset lines, not the original ones. Its ends are handled the same way as the
            // first path's.
            List<AstirsLine> astirsLines1 = SafePath.GetPath(Doc, point, WaterLine.GetCurvesByLines(lines2), mapDataInfo , out XYZ ClosePoint1, radius2);

            List<Line> lines3 = new List<Line>();

            foreach (AstirsLine item in astirsLines1)
            {
                lines3.Add(Line.CreateBound(item.Start, item.End));
            }

            lines2.IsPointInLine(ref ClosePoint1);

            WaterLine.SetLinesFirstAndlast(ref lines3, point, ClosePoint1);

            // The result is the offset network followed by the connecting segments. The first
            // path, lines1, only serves to choose the starting group.
            lines2.AddRange(lines3);

            List<Line> result = lines2;

            return result;
        }
    }
}
