/*
 * Lets the user pick a room and rebuilds its boundary with gaps at door and window openings.
 * GetRoomLine flattens the room's wall-to-curve pairs into a wall list and a curve list, then
 * merges the curves. It snaps each opening line of the bounding walls onto the nearest boundary
 * line and splits the overlapping boundary curve around it. The remaining pieces are drawn as red
 * lines and returned. DoWork passes the picked element to GetRoomLine and reports its two message
 * buffers, while GetRoomElement separately queries elements around a room's bounding box near the
 * view's level.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.LogHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    [Transaction(TransactionMode.Manual)]
    public class RoomLineLCmd : YjBaseCommand

    {
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            DebugLog debugLog = new DebugLog("获取房间线", SoftWareType.Revit);
            StringBuilder userMessageRes = new StringBuilder();
            StringBuilder logRes = new StringBuilder();

            // PickObject throws if the user cancels, and this call sits outside GetRoomLine's try
            // block, so that exception leaves DoWork.
            Reference option = UIDoc.Selection.PickObject(ObjectType.Element, "选择房间");

            Element ele = Doc.GetElement(option);

            Room room = ele as Room;
            StringBuilder userMessage;
            StringBuilder catchMessage;
            // GetRoomLine fills both buffers only in its catch block, so on success neither the
            // log entry nor the dialog below is produced.
            var res = GetRoomLine(room, out userMessage, out catchMessage);



            if (userMessage.Length > 0)
            {
                debugLog.Error(userMessage.ToString());
            }
            if (catchMessage.Length > 0)
            {
                TaskDialog.Show("标题", catchMessage.ToString());
            }
            return Result.Succeeded;
        }

        public List<Curve> GetRoomLine(Room room, out StringBuilder userMessage, out StringBuilder catchMessage)
        {
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            List<Curve> list = new List<Curve>();

            try
            {
                // Each item of pairs holds wall-to-curve pairs. Flattening adds one wall per
                // curve, so a wall that bounds the room in several segments appears several times.
                var pairs = room.GetWallAndCurve(Doc);
                List<Curve> curves = new List<Curve>();
                List<Wall> walls = new List<Wall>();
                foreach (var item in pairs)
                {
                    foreach (var kv in item)
                    {
                        walls.Add(kv.Key);
                        curves.Add(kv.Value);
                    }
                }
                // Merge receives curves by ref and may change it, while walls stays as it was.
                // From here on walls is only used to find openings, so the two lists need not stay
                // aligned.
                JtCurve.Merge(ref curves, 0.001);

                List<Line> winDoorLines = new List<Line>();
                var adoors = new List<FamilyInstance>();
                // Walls stay in boundary order. A wall that bounds the room more than once adds
                // its doors and windows only once.
                foreach (var item in walls.GroupBy(w => w.Id).Select(g => g.First()))
                {
                    var doors = item.GetDoors(Doc, Doc.ActiveView);
                    if (doors != null)
                    {
                        foreach (var door in doors)
                        {
                            winDoorLines.Add(door.GetWinDoorLine());
                            adoors.Add(door);
                        }
                    }

                    var windows = item.GetWindows(Doc, Doc.ActiveView);

                    if (windows != null)
                    {
                        foreach (var door in windows)
                        {
                            winDoorLines.Add(door.GetWinDoorLine());
                            adoors.Add(door);
                        }
                    }
                }

                var lines = new List<Line>();
                foreach (var item in winDoorLines)
                {
                    // Each opening line is shifted onto the boundary. Its evaluate point is
                    // projected onto the nearest boundary line, and when the projection lies
                    // within that line, the opening is moved by the point-to-projection distance
                    // along the direction of that segment. Openings whose projection falls outside
                    // the line are dropped.
                    var evaluate = item.GetEvaluate();
                    var near = evaluate.GetNearLine(curves.GetLinesByCurves());

                    var project = evaluate.GetProject(near);
                    if (project.IsInLine(near))
                    {
                        var distance = evaluate.DistanceTo(project);
                        var douLine = Line.CreateBound(evaluate, project);
                        var normal = douLine.Direction.GetNormal();
                        var newLine = item.Move(normal, distance);

                        lines.Add(newLine);
                    }


                }

                var stdObjIds = lines;
                List<Curve> curves2 = new List<Curve>();
                List<Curve> completeCurves = new List<Curve>();
                StringBuilder noIntersectMessage = null;

                foreach (var line in stdObjIds)
                {
                    Curve one = null;
                    Line windLine = null;

                    // The inner loop breaks before curves is changed, so the removal and append
                    // below never run while curves is being enumerated. The first overlapping
                    // curve in list order wins.
                    foreach (var wall in curves)
                    {
                        windLine = line.GetOverlappingLine(wall.GetLine());
                        if (windLine != null)
                        {
                            one = wall;
                            break;
                        }
                    }

                    // If no boundary curve overlaps the moved line, that opening is skipped. Each
                    // split removes the old curve and appends its pieces, so a later opening can
                    // match one of those pieces.
                    if (one == null)
                    {
                        continue;
                    }
                    // The matched curve is replaced by the lines GetNointersectLines returns for
                    // it against the opening line. noIntersectMessage starts null and is shared by
                    // ref across all openings.
                    var two = one.GetLine().GetNointersectLines(line, ref noIntersectMessage);
                    curves.Remove(one);
                    curves.AddRange(two);
                }

                foreach (var curve in curves)
                {
                    Doc.CreateCurveByLines(curve, null, "族线", JtAutodeskColor.GetColor(ColorType.Red), -1);
                }
                list = curves;


            }
            catch (Exception ex)
            {
                catchMessage.AddLine(ex.ExceptionMessage());
                userMessage.Append("获取房间线失败");
            }

            // On an exception, list is still the empty list created at the start, so callers get
            // no curves rather than a partial result.
            return list;
        }

        /// <summary>
        /// 获取指定的房间的元素
        /// </summary>
        /// <param name="room"></param>
        /// <param name="Doc"></param>
        /// <param name="view"></param>
        /// <param name="distance">单位毫米</param>
        /// <returns></returns>
        public List<Element> GetRoomElement(Element room, Document Doc, View view, double distance)
        {
            //取标高  
            var bounding = room.get_BoundingBox(view);
            var level = view.GenLevel;
            double elevation = level.GetParameter("立面").AsDouble();
            // The search box keeps the room's plan extent from its view bounding box and replaces
            // its height with the view level's elevation plus or minus distance. Dividing by 304.8
            // turns millimetres into feet, so a distance of 500 gives a band of about 1.64 ft on
            // each side of the level.
            XYZ min = new XYZ(bounding.Min.X, bounding.Min.Y, elevation - distance / 304.8);
            XYZ max = new XYZ(bounding.Max.X, bounding.Max.Y, elevation + distance / 304.8);
            Outline outline = new Outline(min, max);
            BoundingBoxIntersectsFilter filter = new BoundingBoxIntersectsFilter(outline);
            FilteredElementCollector collector = new FilteredElementCollector(Doc);
            // The collector spans the whole document with no category filter, so every element
            // whose box meets the outline is returned, not only rooms.
            var lista = collector.WherePasses(filter).ToList();
            return lista;
        }

    }
}
