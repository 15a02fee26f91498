/*
 * Annotates a section view: for each pipe accessory whose family name contains 温控阀, it places an
 * instance of familySymbol3 beside the nearest wall and links the two with magenta detail lines.
 * Walls whose location lines run along the view direction are reduced to vertical segments on a
 * 6000 mm horizontal reference line built from the crop region, and each accessory is matched to
 * the closest segment. Accessories are ordered by that distance, and the other accessories in the
 * view cap the vertical spacing of the leaders. Each panel and its lines are then committed in
 * their own transactions inside one transaction group, and any exception is reported through
 * errorMessage and userMessage before ExportMessage runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObnoRex.ResidentialWaterMonomer.Other.Application;
using ObnoRex.ResidentialWaterMonomer.AidedMark.TubeWellLargeSample.Cmd;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using Curve = Autodesk.Revit.DB.Curve;
using RevitView = Autodesk.Revit.DB.View;
using Autodesk.Revit.DB;
using Color = Autodesk.Revit.DB.Color;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.TubeWellLargeSample.Cmd
{
    public partial class TubeWellCmd :YjBaseCommand
    {
        /// <summary>
        /// 放置温控面板
        /// </summary>
        public void TempControl()
        {

            // Only section views are accepted, and the pattern match also supplies activeView for
            // the crop-region lookup below. Returning here skips ExportMessage, so the user sees
            // only the dialog.
            if (!(Doc.ActiveView as ViewSection is ViewSection activeView))
            {
                JtTaskDialog.Show(TaskDialog, "当前视图不可放置温控面板");
                return;
            }
            try
            {
                // verticals[0] and verticals[1] are the two directions along which the reference
                // line is extended, and the side tests further down compare against them with a
                // 0.001 tolerance.
                XYZ viewDirection = Doc.ActiveView.ViewDirection;
                List<XYZ> verticals = viewDirection.GetVertical();
                // The order of this list does not matter; the order that decides placement is set
                // later by each valve's distance to a wall.
                List<FamilyInstance> tempControlAll = Doc.GetElementsByClassAndCategory<FamilyInstance>(BuiltInCategory.OST_PipeAccessory, Doc.ActiveView.Id).Where(x =>x.Symbol.FamilyName.Contains("温控阀")).ToList();
                // Only walls whose normalised location-line direction matches the view direction
                // are kept, so each one can be shown as a single vertical segment in this view.
                List<Wall> walllist = Doc.GetElementsByClassAndCategory<Wall>(BuiltInCategory.OST_Walls, Doc.ActiveView.Id).Where(x => x.GetCurve().GetLine().Direction.GetNormal().IsVectorsEqual(Doc.ActiveView.ViewDirection)).ToList();
                List<Line> walllines = new List<Line>();
                foreach (Wall w in walllist)
                {
                    // For each wall solid, only the first planar face whose normal matches the
                    // view direction adds a line. A wall with no such face adds nothing, so
                    // walllines can be shorter than walllist.
                    foreach (GeometryObject geo in w.get_Geometry(JtOptions.SetOptions(true, true, ViewDetailLevel.Undefined, Doc.ActiveView)))
                    {
                        {
                            if (geo is Solid gobj)
                            {
                                foreach (PlanarFace face in gobj.Faces)
                                {
                                    if (face.FaceNormal.IsVectorsEqual(Doc.ActiveView.ViewDirection))
                                    {
                                        Line line = face.GetCurve().GetLine();
                                        walllines.Add(line);
                                        break;
                                    }
                                }

                            } 
                        }

                    }
                }
                List<XYZ> pointList = new List<XYZ>();

                // Only the first loop of the crop shape is used. Its line start points, plus
                // tessellated points of any non-line curves, form the polygon that the reference
                // line is built from.
                List<CurveLoop> curveLoops = activeView.GetCropRegionShapeManager().GetCropShape().ToList();

                CurveLoop curveLoop = curveLoops.First();
                List<XYZ> xYZs = new List<XYZ>();
                // 遍历曲线列表
                foreach (Curve curve in curveLoop)
                {
                    if (curve is Line) // 检查是否为直线
                    {
                        xYZs.Add(curve.GetEndPoint(0));
                    }
                    else // 处理非直线类型
                    {
                        // The last tessellation point is the next curve's start point in the
                        // closed loop, so it is dropped to avoid a duplicate vertex.
                        List<XYZ> xyzs1 = curve.Tessellate().ToList();
                        xyzs1.RemoveAt(xyzs1.Count-1);
                        xYZs.AddRange(xyzs1);
                    }
                }
                // Fewer than three points cannot give the two corners used below, so the command
                // stops here. This return also skips ExportMessage.
                if (xYZs.Count < 3)
                {
                    return;
                }
                else
                {
                    //从第一个数据开始遍历
                    Outline o = new Outline(xYZs[0], xYZs[1]);
                    for (int i = 2; i < xYZs.Count; i++)
                    {
                        o.AddPoint(xYZs[i]);
                    }

                    // For a four-sided crop, xYZs[0] and xYZs[2] are the start points of the first
                    // and third edges, which are opposite corners. The GetEvaluate point of the
                    // line between them anchors the reference line.
                    pointList.Add(xYZs[0]);
                    pointList.Add(xYZs[2]);
                    Line line = Line.CreateBound(pointList[0], pointList[1]);
                    //得到最远头或者尾部的连线
                    XYZ startPoint = line.GetEvaluate().GetExtendPoint(verticals[1], 3000.MmToFoot());
                    XYZ endPoint = line.GetEvaluate().GetExtendPoint(verticals[0], 3000.MmToFoot());
                    Line tempwalline = Line.CreateBound(startPoint, endPoint);
                    //设计一个直线距离墙的距离为6米 双向的
                    List<Line> projectedWallLines = new List<Line>();
                    // Each wall line becomes a vertical segment centred on its projection onto the
                    // reference line and as long as the wall line. Only the GetEvaluate points of
                    // these segments take part in the distance checks later.
                    foreach (Line l in walllines)
                    {
                        //得到墙中点 再得到中线的投影点
                        XYZ walllineMiddlePoint = l.GetEvaluate();
                        XYZ drawProjPoinXyz = tempwalline.Project(walllineMiddlePoint).XYZPoint;
                        XYZ  up =drawProjPoinXyz.GetExtendPoint(new XYZ(0,0,1), l.Length / 2);
                        XYZ donw =drawProjPoinXyz.GetExtendPoint(new XYZ(0, 0, -1), l.Length / 2);
                        Line walllinedireciotn = Line.CreateBound(up, donw);
                        projectedWallLines.Add(walllinedireciotn);
                    }

                    int indexNumber = 0;
                    Dictionary<double, FamilyInstance> pointValue = new Dictionary<double, FamilyInstance>();
                    XYZ xyz1 = null;
                    // Each valve is projected onto the reference line and matched to the wall
                    // segment whose GetEvaluate point is closest, and that distance becomes the
                    // valve's key. For example, valves 1.2 ft and 2.5 ft from their walls get keys
                    // 1.2 and 2.5. Two valves at exactly the same distance make Add throw, and
                    // with no walls projectedWallLines[0] throws; both cases end in the catch
                    // below.
                    foreach (FamilyInstance fi in tempControlAll)
                    {

                        XYZ location = (fi.Location as LocationPoint).Point;
                        XYZ tempProjPointXyz = tempwalline.Project(location).XYZPoint;
                        Line line1 = projectedWallLines[0];
                        Line line2 = Line.CreateBound(tempProjPointXyz,
                            line1.GetEvaluate());

                        double minDistance = line2.Length;
                        // xyz1 starts as the first segment's direction and is replaced only when a
                        // closer segment is found. It is overwritten for each valve, so after the
                        // loop it reflects the last valve only.
                        xyz1 = line1.Direction;
                        // 遍历其他直线，找到距离最小的直线
                        foreach (var line3 in projectedWallLines)
                        {
                            // 当3D线和最近3D线相等时，跳过计算
                            if (line3.IsEqual(projectedWallLines[0]))
                            {
                                continue; // 跳过与第一个3D最近直线相同的直线
                            }

                            var nearestPoint3D = Line.CreateBound(tempProjPointXyz,
                                line3.GetEvaluate());
                            double distance3D = nearestPoint3D.Length;
                            if (minDistance > distance3D)
                            {
                                xyz1 = nearestPoint3D.Direction;
                                line1 = line3;
                                minDistance = distance3D;
                            }
                        }

                        pointValue.Add(minDistance, fi);
                    }

                    // heightDiff is the first valve's height above its level in mm, minus the 1300
                    // mm panel height used below. For example, a valve 1500 mm above its level
                    // gives 200.
                    var isAllLeft = true;
                    double heightDiff = (pointValue.Values.First().Location as LocationPoint).Point.Z.FootToMm() -
                                        (Doc.GetElement(pointValue.Values.First().LevelId) as Level).Elevation.FootToMm() - 1300;
                    // Both branches apply the same ordering. Valves go farthest first, unless
                    // heightDiff exceeds 80 mm per valve minus 2; then they go nearest first and
                    // isAllLeft is cleared. For example, with 3 valves the threshold is 238, so a
                    // heightDiff of 200 keeps the farthest-first order.
                    if (xyz1.IsEqual(verticals[0], 0.001))
                    {
                        // The placement loop below follows the enumeration order of this rebuilt
                        // dictionary, so indexNumber and countParaNum are assigned in this order.
                        pointValue = pointValue.OrderByDescending(x => x.Key)
                            .ToDictionary(x => x.Key, x => x.Value);
                        if (heightDiff > 80 * pointValue.Count - 2)
                        {
                            pointValue = pointValue.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);
                            isAllLeft = false;
                        }
                    }
                    else
                    {
                        pointValue = pointValue.OrderByDescending(x => x.Key)
                            .ToDictionary(x => x.Key, x => x.Value);
                        if (heightDiff > 80 * pointValue.Count - 2)
                        {
                            pointValue = pointValue.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);
                            isAllLeft = false;
                        }
                    }


                    // Every other pipe accessory in the view, identified through the 族名称
                    // parameter, limits how much vertical room the leader lines get.
                    List<FamilyInstance> valveAll = Doc
                        .GetElementsByClassAndCategory<FamilyInstance>(BuiltInCategory.OST_PipeAccessory, Doc.ActiveView.Id)
                        .Where(x =>
                            !x.Symbol.GetParameter("族名称").AsString().Contains("温控阀")).ToList();
                    // maxCha starts at 800 mm. It shrinks to the smallest gap between the first
                    // valve in order and any other accessory on the side given by heightDiff's
                    // sign: below the valve when heightDiff is positive, above it when negative.
                    // When heightDiff is zero, the cap stays at 800 mm.
                    double maxCha = JtUnitConversion.MmToFoot(800);
                    if (heightDiff > 0)
                    {
                        foreach (FamilyInstance valve in valveAll)
                        {
                            var pointMax = pointValue.First().Value.Location.CastTo<LocationPoint>().Point.Z;
                            var valveZ = valve.Location.CastTo<LocationPoint>().Point.Z;
                            if (valveZ < pointMax)
                            {
                                var chaMaxZ = pointMax - valveZ;
                                if (chaMaxZ < maxCha)
                                {
                                    maxCha = chaMaxZ;
                                }
                            }
                        }
                    }

                    if (heightDiff < 0)
                    {
                        foreach (FamilyInstance valve in valveAll)
                        {
                            var pointMin = pointValue.First().Value.Location.CastTo<LocationPoint>().Point.Z;
                            var valveZ = valve.Location.CastTo<LocationPoint>().Point.Z;
                            if (valveZ > pointMin)
                            {
                                var chaMaxZ = valveZ - pointMin;
                                if (chaMaxZ < maxCha)
                                {
                                    maxCha = chaMaxZ;
                                }
                            }
                        }
                    }

                    int countParaNum = pointValue.Count;
                    // The room left after a 100 mm margin is split evenly per valve. For example,
                    // maxCha of 800 mm and 3 valves give steps of 233.33 mm.
                    var heightParaNum = (maxCha.FootToMm() - 100) / countParaNum;
                    // Each panel and its lines use separate transactions, and Assimilate merges
                    // them into one undo entry named 温控面板放置.
                    using (TransactionGroup tg = new TransactionGroup(Doc, "温控面板放置"))
                    {
                        tg.Start();
                        foreach (FamilyInstance item in pointValue.Values)
                        {
                            // indexNumber runs 1, 2, 3 and sets each panel's sideways offset.
                            // countParaNum runs from count−1 down to 0 and sets the height of each
                            // leader's horizontal run, so earlier valves get longer vertical legs.
                            indexNumber++;
                            countParaNum -= 1;
                            bool planarFaceNormalIsZ = true;
                            Line geoLine = null;
                            // The valve's vertical line in its instance geometry is the leader's
                            // anchor. Once one is found, each later geometry instance is checked
                            // only at its first object, and a match there replaces geoLine.
                            foreach (GeometryInstance geo in item.get_Geometry(JtOptions.SetOptions(true, true, ViewDetailLevel.Undefined, Doc.ActiveView)))
                            {
                                {
                                    foreach (GeometryObject geoObj in geo.GetInstanceGeometry())
                                    {
                                        if (geoObj is Line instanceLine)
                                        {
                                            if (instanceLine.Direction.GetNormal().IsVectorsEqual(new XYZ(0, 0, 1)))
                                            {
                                                planarFaceNormalIsZ = false;
                                                geoLine = instanceLine;
                                                break;
                                            }
                                        }

                                        if (!planarFaceNormalIsZ) break;
                                    }
                                }

                            }

                            XYZ newPoint = geoLine.GetEvaluate();
                            XYZ projXyz = tempwalline.Project(newPoint).XYZPoint;
                            // The anchor keeps its own height but moves onto the reference line,
                            // so the leader starts in the same plane as the panels.
                            newPoint = new XYZ(projXyz.X, projXyz.Y, newPoint.Z);
                            Line tempLine22 = projectedWallLines[0];
                            Line line2 = Line.CreateBound(projXyz,
                                tempLine22.GetEvaluate());
                            double minDistance = line2.Length;
                            // 遍历其他直线，找到距离最小的直线
                            foreach (var line3 in projectedWallLines)
                            {
                                var nearestPoint3D = Line.CreateBound(projXyz,
                                    line3.GetEvaluate());
                                double distance3D = nearestPoint3D.Length;

                                if (minDistance > distance3D)
                                {
                                    tempLine22 = line3;
                                    minDistance = distance3D;
                                }
                            }

                            // The unit direction from the reference line's GetEvaluate point to
                            // the chosen wall segment shows which side the wall is on, and the
                            // panel is pushed further out on that side by 250 mm per index. For
                            // example, the third valve's panel sits 750 mm beyond its wall
                            // segment, at the level elevation plus 1300 mm.
                            var vector = tempwalline.GetEvaluate()
                                .GetVector(tempLine22.GetEvaluate()).GetNormal();
                            XYZ creatExtendPoint = null;
                            //相等则是起点
                            if (vector.IsEqual(verticals[0], 0.001))
                            {
                                creatExtendPoint = tempLine22.GetEvaluate().GetExtendPoint(verticals[0],
                                    250 * indexNumber.MmToFoot());
                                creatExtendPoint = new XYZ(creatExtendPoint.X, creatExtendPoint.Y,
                                    ((Doc.GetElement(item.LevelId) as Level).Elevation + 1300.MmToFoot()));
                            }
                            else if (vector.IsEqual(verticals[1], 0.001))
                            {
                                creatExtendPoint = tempLine22.GetEvaluate().GetExtendPoint(verticals[1],
                                    250 * indexNumber.MmToFoot());
                                creatExtendPoint = new XYZ(creatExtendPoint.X, creatExtendPoint.Y,
                                    ((Doc.GetElement(item.LevelId) as Level).Elevation + 1300.MmToFoot()));
                            }

                            // The panel is created as a view-specific instance in the active view,
                            // and its 缩放比例 parameter is set to 2.
                            using (Transaction tran = new Transaction(Doc, "创建温控面板"))
                            {
                                tran.Start();
                                FamilyInstance fi = Doc.Create.NewFamilyInstance(creatExtendPoint,
                                    familySymbol3, Doc.ActiveView);
                                fi.GetParameter("缩放比例").Set(2);
                                tran.Commit();
                            }

                            projXyz = new XYZ(projXyz.X, projXyz.Y, newPoint.Z);
                            XYZ p1 = null;
                            XYZ p2 = null;
                            XYZ p3 = null;
                            XYZ p4 = null;
                            Line movedLine = null;
                            Line movedLine1 = null;
                            Line movedLine2 = null;
                            // The leader has three segments: vertical from the valve anchor p1 to
                            // p2, horizontal at p2's height to p3 directly above or below the
                            // panel, then vertical from p3 to the panel at p4.
                            if (isAllLeft)
                            {
                                // When the valve is above the panel, the horizontal run sits
                                // heightParaNum × countParaNum − 50 mm below the valve. For
                                // example, with 233.33 mm steps and 3 valves the drops are 416.67,
                                // 183.33 and −50 mm, so the last run sits 50 mm above its valve.
                                var zhi = newPoint.Z.FootToMm() - creatExtendPoint.Z.FootToMm();
                                //高度修改调整

                                if (zhi > 0)
                                {
                                    p1 = newPoint;
                                    p2 = new XYZ(newPoint.X, newPoint.Y,
                                        newPoint.Z - heightParaNum * countParaNum.MmToFoot() + 50.MmToFoot());
                                    p3 = new XYZ(creatExtendPoint.X, creatExtendPoint.Y, p2.Z);
                                    p4 = creatExtendPoint;
                                }
                                else
                                {
                                    p1 = newPoint;
                                    // When the valve is at or below the panel, the run rises
                                    // heightParaNum × countParaNum + 50 mm. The exception is the
                                    // last valve, whose p2 equals p1, so its run stays at the
                                    // valve's height.
                                    if (countParaNum == 0)
                                    {
                                        p2 = new XYZ(newPoint.X, newPoint.Y,
                                            newPoint.Z + heightParaNum * countParaNum.MmToFoot());
                                    }
                                    else
                                    {
                                        p2 = new XYZ(newPoint.X, newPoint.Y,
                                            newPoint.Z + heightParaNum * countParaNum.MmToFoot() + 50.MmToFoot());
                                    }

                                    p3 = new XYZ(creatExtendPoint.X, creatExtendPoint.Y, p2.Z);
                                    p4 = creatExtendPoint;
                                }
                            }

                            // A p2 within 0.001 of p1 would give a zero-length line, which
                            // Line.CreateBound rejects. So the first segment is skipped and only
                            // two lines are drawn.
                            if (!p1.IsEqual(p2, 0.001))
                            {
                                movedLine = Line.CreateBound(p1, p2);
                            }

                            movedLine1 = Line.CreateBound(p2, p3);
                            movedLine2 = Line.CreateBound(p3, p4);

                            // All segments are drawn as detail curves in the active view and
                            // coloured magenta under the 连接线 name by SetLineColor.
                            using (Transaction tran = new Transaction(Doc, "连线"))
                            {
                                tran.Start();
                                if (movedLine == null)
                                {
                                    Doc.Create.NewDetailCurve(Doc.ActiveView, movedLine1).SetLineColor(Doc,
                                        "连接线",
                                        new Color(255, 0, 255));
                                    Doc.Create.NewDetailCurve(Doc.ActiveView, movedLine2).SetLineColor(Doc,
                                        "连接线",
                                        new Color(255, 0, 255));
                                }
                                else
                                {
                                    Doc.Create.NewDetailCurve(Doc.ActiveView, movedLine).SetLineColor(Doc,
                                        "连接线",
                                        new Color(255, 0, 255));
                                    Doc.Create.NewDetailCurve(Doc.ActiveView, movedLine1).SetLineColor(Doc,
                                        "连接线",
                                        new Color(255, 0, 255));
                                    Doc.Create.NewDetailCurve(Doc.ActiveView, movedLine2).SetLineColor(Doc,
                                        "连接线",
                                        new Color(255, 0, 255));
                                }

                                tran.Commit();
                            }
                        }

                        tg.Assimilate();
                    }
                }

            }
            catch (Exception ex)
            {
                // A failure anywhere in the placement ends here. The exception text goes to
                // errorMessage and the user sees 温控面板放置失败.
                errorMessage.AddLine(ex.ExceptionMessage());
                userMessage.AddLine($"温控面板放置失败");
            }
            // This runs after success or a caught failure, but not after either early return.
            ExportMessage();
        }
    }
}
