/*
 * Creates dimensions for pipes in the active view, with the isok flag choosing between two modes.
 * When isok is true and the view is not a section, it keeps one qualifying riser per plan position
 * and asks the user for a wall. It then offsets that wall's line, places and deletes a temporary
 * dimension to learn the pipe order, adds the face of the wall met beyond the first pipe, and
 * creates the final dimension inside one transaction group. When isok is false and the view is a
 * section, it takes one horizontal pipe per elevation and dimensions the first two elevations
 * against a floor's top face, on a vertical line placed beside a riser. Failures are collected
 * into errorMessage and userMessage and reported by ExportMessage; the early returns on an
 * unsuitable view leave before that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using RWaterMonomerRevitCommon2018.AidedMark.RevitCommon.Form;
using Autodesk.Revit.Creation;
using Autodesk.Revit.DB.Plumbing;
using Application = Autodesk.Revit.ApplicationServices.Application;


namespace ObnoRex.ResidentialWaterMonomer.AidedMark.TubeWellLargeSample.Cmd
{
    /// <summary>
    /// 立管标注
    /// </summary>
    public partial class TubeWellCmd : ObnoRex.RevitCommon.Command.YjBaseCommand
    {
        /// <summary>
        /// 定位
        /// </summary>
        public void Positioning()
        {
            // Null when the active view is not a section view; each branch checks this before
            // doing any work.
            ViewSection viewSection = Doc.ActiveView as ViewSection;

            // isok is set outside this method and selects the riser mode (true) or the
            // horizontal-pipe elevation mode (false).
            if (isok == true)
            {
                try
                {
                    //选择立管
                    //过滤出垂直管,且直径大于32mm
                    if (viewSection != null)
                    {
                        // Riser mode only runs in non-section views; this return is inside the
                        // try, so ExportMessage is not reached.
                        JtTaskDialog.Show(TaskDialog, "当前视图不可进行立管标注");
                        return;
                    }
                    // Candidate risers are pipes in the active view whose normalized direction
                    // matches the positive Z axis.
                    List<Pipe> verteces = Doc.GetElementsByClassAndCategory<Pipe>(BuiltInCategory.OST_PipeCurves, Doc.ActiveView.Id).Where(x => x.GetCurve().GetLine().Direction.GetNormal().IsVectorsEqual(XYZ.BasisZ)).ToList();
                    List<Wall> walls = Doc.GetElementsByClassAndCategory<Wall>(BuiltInCategory.OST_Walls, Doc.ActiveView.Id);
                    //先梁过滤直径
                    List<Pipe> collectiongyspipes = new List<Pipe>();
                    // Keys are the string form of each pipe's point after UniteZ(0), so pipes join
                    // one group only when that text matches exactly; a tiny coordinate difference
                    // creates a separate group.
                    Dictionary<string, List<Pipe>> xyzPipes = new Dictionary<string, List<Pipe>>();
                    //子母立管，以view集中情况
                    foreach (Pipe pipe in verteces)
                    {
                        var xyz = pipe.GetCurve().GetLine().GetEvaluate().UniteZ(0);
                        if (xyzPipes.ContainsKey(xyz.ToString()))
                        {
                            xyzPipes[xyz.ToString()].Add(pipe);
                        }
                        else
                        {
                            xyzPipes.Add(xyz.ToString(), new List<Pipe> { pipe });
                        }
                    }
                    // Picks at most one pipe per group: the first whose diameter exceeds 32 mm and
                    // whose system type name contains one of the three supply or return words.
                    foreach (var kv in xyzPipes)
                    {
                        foreach (Pipe pipe in kv.Value)
                        {
                            // Revit stores lengths internally in feet, which is why the 32 mm
                            // limit is converted before comparing. For example, a group holding a
                            // 25 mm pipe and then a 50 mm supply pipe yields the 50 mm pipe.
                            double diameter = pipe.GetParameter("直径").AsDouble();
                            if (diameter > JtUnitConversion.MmToFoot(32))
                            {
                                if (pipe.GetParameter("系统类型").AsValueString().Contains("供水") || pipe.GetParameter("系统类型").AsValueString().Contains("给水") || pipe.GetParameter("系统类型").AsValueString().Contains("回水"))
                                {
                                    collectiongyspipes.Add(pipe);
                                    // Stops scanning this group after the first match, so stacked
                                    // pipes at one position give a single reference.
                                    break;
                                }
                            }
                        }

                    }
                    //过滤出主管所在墙、梁
                    if (collectiongyspipes.Count > 1)
                    {
                        // The dimension needs at least two pipes; with zero or one qualifying
                        // riser, nothing is created and only ExportMessage runs.
                        JtTaskDialog.Show(TaskDialog, "请选择标注基于的墙");
                        // PickObject throws when the user cancels; the catch below turns that into
                        // the failure message.
                        Reference reference1 = UIDoc.Selection.PickObject(ObjectType.Element, JtFilter.GetSelectFilter(FilterType.WallFilter));
                        Wall wall1 = Doc.GetElement(reference1) as Wall;

                        Line line = wall1.GetCurve().GetLine();
                        // Both directions perpendicular to the wall are tried, so the dimension
                        // line can be moved toward whichever side has another wall.
                        List<XYZ> vs = line.Direction.GetNormal().GetVertical();

                        XYZ xz = null;
                        // Each probe runs 100 feet from the wall's evaluated point. The break only
                        // leaves the inner loop, so when both directions hit some wall, the later
                        // direction is the one kept in xz.
                        foreach (var v in vs)
                        {
                            var piont = line.GetEvaluate().GetExtendPoint(v, 100);
                            Line line1 = Line.CreateBound(line.GetEvaluate(), piont);
                            foreach (var wall in walls)
                            {
                                //防止交集判断是自身
                                if (wall.Id.IntegerValue.Equals(wall1.Id.IntegerValue))
                                {
                                    continue;
                                }
                                var t = wall.GetCurve().GetLine().GetInterPoint(line1);
                                if (t != null)
                                {
                                    xz = v;
                                    break;
                                }
                            }
                        }
                        var thickness1 = Doc.GetElement(wall1.GetTypeId()).GetParameter("厚度").AsDouble();
                        line = line.Move(xz, thickness1 / 2);
                        ReferenceArray referenceArray = new ReferenceArray();
                        //获取接受数据
                        foreach (var item in collectiongyspipes)
                        {
                            //选择的管道
                            Reference reference = new Reference(item);
                            referenceArray.Append(reference);
                        }

                        List<XYZ> PipesXYZ = new List<XYZ>();
                        // Every later step, including the stored references and the final
                        // dimension, uses the array returned by reartreatment rather than the one
                        // built above.
                        referenceArray = reartreatment(referenceArray, line, Doc.ActiveView);
                        // References are stored in SurvivalReference when the dimension line runs
                        // along the X axis, and in SurvivalReferences for any other direction.
                        if (XYZ.BasisX.IsVectorsEqual(line.Direction.GetNormal()))
                        {
                            //获取尺寸标注管道参照
                            foreach (Reference item in referenceArray)
                            {
                                SurvivalReference.Add(item);
                            }
                        }
                        else
                        {
                            foreach (Reference item in referenceArray)
                            {
                                SurvivalReferences.Add(item);
                            }
                        }
                        // Both transactions are merged by Assimilate at the end, so the temporary
                        // and final dimensions appear as one undo step.
                        using (TransactionGroup transactionGroup = new TransactionGroup(Doc, "标注"))
                        {
                            transactionGroup.Start();
                            using (Transaction tran = new Transaction(Doc, "找墙"))
                            {
                                tran.Start();
                                // A throwaway dimension is created only to read its References
                                // back. PipesXYZ then lists the pipe points in the order Revit
                                // keeps them, which is why PipesXYZ[0] is used as the start point
                                // below.
                                Dimension dimension = Doc.Create.NewDimension(Doc.ActiveView, line, referenceArray);
                                foreach (Reference item in dimension.References)
                                {
                                    Pipe ID = Doc.GetElement(item.ElementId) as Pipe;
                                    PipesXYZ.Add(ID.GetCurve().GetLine().GetEvaluate());
                                }
                                // The temporary dimension is deleted in the same transaction, so
                                // it never remains in the model.
                                Doc.Delete(dimension.Id);
                                tran.Commit();
                            }
                            // A 300-foot probe from the first pipe along the dimension line finds
                            // the wall that pipe sits against; the first wall it crosses wins.
                            XYZ up_pipexyz = PipesXYZ[0].GetExtendPoint(line.Direction, 300);
                            Line up_pipeline = Line.CreateBound(PipesXYZ[0], up_pipexyz);
                            Wall itWall = null;
                            foreach (var d in walls)//在垂直管管中间建立一条模拟管，看所在位置
                            {
                                var t = d.GetCurve().GetLine().GetInterPoint(up_pipeline, true);
                                if (t != null)
                                {
                                    itWall = d;
                                    break;
                                }

                            }
                            //获取交接面
                            Line wall_line = null;
                            // Walks the wall's solid geometry as seen in the active view to find
                            // the face crossed by the probe line.
                            foreach (var f in itWall.get_Geometry(JtOptions.SetOptions(true, true, ViewDetailLevel.Undefined, Doc.ActiveView)))
                            {
                                Solid s = f as Solid;
                                if (s != null)
                                {
                                    foreach (Face ss in s.Faces)
                                    {
                                        // Faces without a reference cannot be dimensioned, and
                                        // faces whose normal is +Z are skipped, so only side faces
                                        // remain.
                                        if (ss.Reference == null) continue;
                                        //排出上下表面
                                        if ((ss as PlanarFace).FaceNormal.IsVectorsEqual(new XYZ(0, 0, 1))) continue;
                                        //z Plane的面
                                        wall_line = ss.GetCurve().GetLine();
                                        //z Plane的面的线是否和建立的up_pipeline一致
                                        XYZ f1 = wall_line.GetInterPoint(up_pipeline, true);
                                        if (f1 != null)
                                        {
                                            // Each side face whose curve meets the probe is
                                            // appended, so the final dimension includes wall faces
                                            // as well as the pipes.
                                            referenceArray.Append(ss.Reference);
                                        }
                                    }
                                }
                            }

                            // DFDimensionType fills messageBoxAppeared with any notes about the
                            // chosen dimension type; they are shown before the dimension is
                            // placed.
                            var dimensionTypes = Doc.DFDimensionType(out StringBuilder messageBoxAppeared);
                            if (messageBoxAppeared.Length > 0) JtTaskDialog.Show(TaskDialog, messageBoxAppeared.ToString());
                            using (Transaction tran = new Transaction(Doc, "框选标注"))
                            {
                                tran.Start();
                                // The final dimension uses the offset wall line, the processed
                                // pipe references and the wall face references, and is created
                                // with the looked-up type.
                                Doc.Create.NewDimension(Doc.ActiveView, line, referenceArray, dimensionTypes);
                                tran.Commit();
                            }
                            transactionGroup.Assimilate();
                        }
                    }
                }
                catch (Exception ex)
                {

                    // Any exception in riser mode, including a cancelled pick, is recorded in both
                    // message buffers instead of being rethrown.
                    JtString.AddLine(errorMessage, JtException.ExceptionMessage(ex));
                    JtString.AddLine(userMessage, "标注失败");
                }
                // Reports whatever the message buffers hold after riser mode, whether it succeeded
                // or failed.
                ExportMessage();
            }
            else if (isok == false)
            {
                List<Pipe> SelectPipe = new List<Pipe>();
                try
                {
                    if (viewSection != null)
                    {
                        // The view's perpendicular directions give the horizontal axis in the
                        // section plane; only pipes running along crossdirs[0] are treated as
                        // horizontal pipes.
                        XYZ viewdir = Doc.ActiveView.ViewDirection;
                        List<XYZ> crossdirs = viewdir.GetVertical();
                        List<Pipe> crossingpipes = Doc.GetElementsByClassAndCategory<Pipe>(BuiltInCategory.OST_PipeCurves, Doc.ActiveView.Id).Where(x => x.GetCurve().GetLine().Direction.GetNormal().IsVectorsEqual(crossdirs[0])).ToList();
                        if (crossingpipes.Count == 0 || crossingpipes == null)
                        {
                            JtTaskDialog.Show(TaskDialog, "当前视图无可标记的横管");
                            return;
                        }

                        Dictionary<string, List<Pipe>> pipesByElevation = new Dictionary<string, List<Pipe>>();
                        foreach (Pipe pipe in crossingpipes)
                        {
                            // Elevations are rounded to 5 decimal feet before being used as keys.
                            // For example, Z values of 10.1234567 and 10.1234571 both become
                            // "10.12346" and share a group.
                            var xyz = Math.Round(pipe.GetCurve().GetLine().GetEvaluate().Z, 5).ToString();
                            if (pipesByElevation.ContainsKey(xyz))
                            {
                                pipesByElevation[xyz].Add(pipe);
                            }
                            else
                            {
                                pipesByElevation.Add(xyz, new List<Pipe> { pipe });
                            }
                        }
                        foreach (var kv in pipesByElevation)
                        {
                            // One pipe per elevation is kept. The dimension later uses
                            // SelectPipe[0] and SelectPipe[1], so with only one elevation the
                            // index throws and the catch reports failure.
                            SelectPipe.Add(kv.Value.First());
                        }

                        List<XYZ> eventualityLineMid = new List<XYZ>();
                        // The crop region's first loop is turned into a list of points so that a
                        // line through the visible area can be derived from them.
                        var cropShapeManager = viewSection.GetCropRegionShapeManager();
                        var cr = cropShapeManager.GetCropShape();
                        var cropRegionCurve = cr.ToList();
                        var profileloop = cropRegionCurve.First();
                        List<XYZ> point = new List<XYZ>();
                        foreach (Curve c in profileloop)
                        {
                            if (c is Line)
                            {
                                // Each line adds only its start point, because its end point is
                                // the next curve's start.
                                point.Add(c.GetEndPoint(0));
                            }
                            else
                            {
                                List<XYZ> p = c.Tessellate().ToList();
                                // The last tessellated point of a non-line curve is dropped for
                                // the same reason, so shared corners are not added twice.
                                p.RemoveAt(p.Count - 1);
                                point.AddRange(p);
                            }
                        }

                        // Fewer than three points cannot give a region; this return leaves
                        // silently, before ExportMessage.
                        if (point.Count < 3) return;

                        Outline outline = new Outline(point[0], point[1]);
                        for (int i = 2; i < point.Count; i++)
                        {
                            outline.AddPoint(point[i]);
                        }

                        // For a rectangular crop made of four lines, point[0] and point[2] are
                        // opposite corners, so this line is a diagonal of the crop.
                        eventualityLineMid.Add(point[0]);
                        eventualityLineMid.Add(point[2]);

                        Line viewHorizontalLine = Line.CreateBound(eventualityLineMid[0], eventualityLineMid[1]);
                        // Builds a vertical line reaching 1500 mm above and below the diagonal's
                        // evaluated point, then a horizontal line through its evaluated point
                        // reaching 2000 mm out along crossdirs[0] and crossdirs[1].
                        XYZ z_Up_xyz = viewHorizontalLine.GetEvaluate().GetExtendPoint(new XYZ(0, 0, 1), JtUnitConversion.MmToFoot(1500));
                        XYZ z_Down_xyz = viewHorizontalLine.GetEvaluate().GetExtendPoint(new XYZ(0, 0, -1), JtUnitConversion.MmToFoot(1500));
                        Line viewHorizontalLine_Z = Line.CreateBound(z_Up_xyz, z_Down_xyz);

                        XYZ viewHorizontalLine_UP_Xyz = viewHorizontalLine_Z.GetEvaluate().GetExtendPoint(crossdirs[0], JtUnitConversion.MmToFoot(2000));
                        XYZ viewHorizontalLine_DOWN_Xyz = viewHorizontalLine_Z.GetEvaluate().GetExtendPoint(crossdirs[1], JtUnitConversion.MmToFoot(2000));
                        Line viewHorizontalLine_UP = Line.CreateBound(viewHorizontalLine_UP_Xyz, viewHorizontalLine_DOWN_Xyz);

                        // Risers in the view are projected onto that horizontal line, so they can
                        // be compared by position along it.
                        List<Pipe> verticalCollectionsPipe = Doc.GetElementsByClassAndCategory<Pipe>(BuiltInCategory.OST_PipeCurves, Doc.ActiveView.Id).Where(x => x.GetCurve().GetLine().Direction.GetNormal().IsVectorsEqual(XYZ.BasisZ)).ToList();
                        List<XYZ> verticalCollections_XYZ = new List<XYZ>();
                        foreach (Pipe pipe in verticalCollectionsPipe)
                        {
                            var xyz = pipe.GetCurve().GetLine().GetEvaluate();
                            if (!verticalCollections_XYZ.Contains(xyz))
                                verticalCollections_XYZ.Add(viewHorizontalLine_UP.Project(xyz).XYZPoint);
                        }
                        // Searches for the projected riser nearest the line's start point. Points
                        // within 0.001 of the start are skipped for later candidates, but index 0
                        // is taken as the first candidate unchecked. If there are no risers, the
                        // index throws and the catch reports failure.
                        var StartPoint = viewHorizontalLine_UP.GetEndPoint(0);
                        var EndPoint = verticalCollections_XYZ[0];
                        Line parallelOpisition = Line.CreateBound(StartPoint, EndPoint);
                        var minOpisition = parallelOpisition.Length;

                        for (int i = 1; i < verticalCollections_XYZ.Count; i++)
                        {
                            if (verticalCollections_XYZ[i].IsEqual(StartPoint, 0.001)) continue;
                            Line line1 = Line.CreateBound(verticalCollections_XYZ[i], StartPoint);
                            double length1 = line1.Length;
                            // For example, with distances 3.2, 1.1 and 2.0 from the start,
                            // EndPoint becomes the second point.
                            if (minOpisition > length1)
                            {
                                minOpisition = length1;
                                EndPoint = verticalCollections_XYZ[i];
                            }
                        }

                        // The dimension line stands 250 mm from that riser along crossdirs[0]. It
                        // runs vertically from the first selected pipe's elevation to the
                        // second's, at the X and Y of that offset point.
                        XYZ pipeUp_Xyz = EndPoint.GetExtendPoint(crossdirs[0], JtUnitConversion.MmToFoot(250));
                        XYZ viewDown_Xyz = new XYZ(pipeUp_Xyz.X, pipeUp_Xyz.Y, SelectPipe[0].GetCurve().GetLine().GetEvaluate().Z);
                        XYZ viewUp_Xyz = new XYZ(pipeUp_Xyz.X, pipeUp_Xyz.Y, SelectPipe[1].GetCurve().GetLine().GetEvaluate().Z);
                        Line viewVerticalLine = Line.CreateBound(viewDown_Xyz, viewUp_Xyz);
                        List<Floor> floor = Doc.GetElementsByClassAndCategory<Floor>(BuiltInCategory.OST_Floors, Doc.ActiveView.Id).ToList();
                        // Only the first floor in the view is used; an empty list makes First
                        // throw, which the catch turns into the failure message.
                        Floor floorfloor = floor.First();
                        Reference floorReference = null;
                        foreach (var i in floorfloor.get_Geometry(JtOptions.SetOptions(true, true, ViewDetailLevel.Undefined, Doc.ActiveView)))
                        {
                            Solid a = (Solid)i;
                            foreach (PlanarFace k in a.Faces)
                            {
                                // Keeps the reference of a face whose normal points straight up.
                                // If several such faces exist, the last one found is kept.
                                if (k.FaceNormal.GetNormal().IsVectorsEqual(new XYZ(0, 0, 1)))
                                {
                                    floorReference = k.Reference;
                                }
                            }
                        }

                        ReferenceArray ra = new ReferenceArray();
                        foreach (Pipe c in SelectPipe)
                        {
                            // The first line in each pipe's view geometry provides its reference;
                            // a pipe shown only as solid geometry uses a reference to the pipe itself.
                            Reference pipeReference = null;
                            foreach (GeometryObject g in c.get_Geometry(JtOptions.SetOptions(true, true, ViewDetailLevel.Undefined, Doc.ActiveView)))
                            {
                                Line line = g as Line;
                                if (line == null) continue;
                                pipeReference = line.Reference;
                                break;
                            }
                            ra.Append(pipeReference ?? new Reference(c));
                        }
                        // The floor's top face is added as the last reference, so each pipe
                        // elevation is measured against that floor surface.
                        ra.Append(floorReference);
                        var dimensionType = Doc.DFDimensionType(out StringBuilder messageBoxAppeared);
                        if (messageBoxAppeared.Length > 0) JtTaskDialog.Show(TaskDialog, messageBoxAppeared.ToString());
                        using (Transaction tran = new Transaction(Doc, "框选标注"))
                        {
                            tran.Start();
                            // The dimension references every selected pipe and the floor face
                            // along the vertical line. It is created in its own transaction, with
                            // no transaction group in this mode.
                            Doc.Create.NewDimension(Doc.ActiveView, viewVerticalLine, ra, dimensionType);
                            tran.Commit();
                        }
                    }
                    else
                    {
                        JtTaskDialog.Show(TaskDialog, "当前视图不可进行横管标注");
                        return;
                    }
                }
                catch (Exception ex)
                {

                    // Any exception in elevation mode is recorded in both message buffers instead
                    // of being rethrown.
                    JtString.AddLine(errorMessage, JtException.ExceptionMessage(ex));
                    JtString.AddLine(userMessage, "标注失败");
                }
                // Reports the message buffers after elevation mode; the early returns above skip
                // this call.
                ExportMessage();
            }
        }
    }
}
