/*
 * Draws leader annotations in the active section view for the generic-model instances that are
 * visible there and whose "族名称" type parameter is listed in valueNames. Instances are grouped by
 * that name and only the lowest-level one per name is kept. A vertical reference line is placed at
 * a point taken from the crop region, and each kept instance is sorted to one side of it. On each
 * side a leader, a shoulder line and two text notes (name and diameter) are created and bound into
 * a group. All of this runs inside one transaction group that is assimilated at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using System.Text;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.TubeWellLargeSample.Cmd
{
    public partial class TubeWellCmd : YjBaseCommand
    {
        /// <summary>
        ///     搜集管径数据
        /// </summary>
        public void CollectValveName()
        {
            // Any exception thrown in the try, including those from Revit API calls, ends up in
            // the catch, which records it in the message lists instead of propagating it.
            try
            {
                // Only section views qualify, because the crop shape manager and the section-line
                // geometry below depend on it; any other view shows a dialog and returns without
                // reaching ExportMessage.
                ViewSection view = Doc.ActiveView as ViewSection;
                if (view == null)
                {
                    JtTaskDialog.Show(TaskDialog, "当前视图不可使用管径标注");
                    return;
                }

                Dictionary<string, List<FamilyInstance>> dic = new Dictionary<string, List<FamilyInstance>>();
                List<FamilyInstance> fams = new List<FamilyInstance>();
                // Instances are taken from the active view only, and are kept when their type's
                // "族名称" value is contained in valueNames.
                List<FamilyInstance> tubes =
                    JtFilter.GetElementsByClassAndCategory<FamilyInstance>(Doc,
                        BuiltInCategory.OST_GenericModel, Doc.ActiveView.Id)
                    .Where(x => valueNames.Contains(x.Symbol.GetParameter("族名称").AsString())
                    ).ToList();
                //将同族不同标高的实例集合在一起
                foreach (var tube in tubes)
                {
                    // Instances sharing a family name but placed on different levels end up in one
                    // list under that name.
                    string key = tube.Symbol.GetParameter("族名称").AsString();
                    //如果存在改族名称，则将实例合并；否则，创建字段键值对
                    if (dic.ContainsKey(key))
                    {
                        dic[key].Add(tube);
                    }
                    else
                    {
                        dic.Add(key, new List<FamilyInstance>() { tube });
                    }
                }
                //将标高从低到高排序
                foreach (var item in dic)
                {
                    // Builds a sorted copy of this group ordered by the elevation of each
                    // instance's level; a LevelId that does not resolve to a Level would throw
                    // here.
                    List<FamilyInstance> familyInstances = new List<FamilyInstance>();
                    foreach (var ii in item.Value)
                    {
                        familyInstances.Add(ii);
                    }
                    familyInstances = (from x in familyInstances
                                       orderby (Doc.GetElement(x.LevelId) as Level).Elevation
                                       select x).ToList();
                    // Rebuilds the dictionary, swapping in the sorted copy for the entry whose
                    // list is the same object as item.Value. The loop keeps enumerating the old
                    // dictionary object, and unsorted entries carry their original list references
                    // forward, so each later reference comparison still matches.
                    dic =
                    (from x in dic
                     select
                         new
                         {
                             key = x.Key,
                             value = x.Value == item.Value ? familyInstances : x.Value
                         }).ToDictionary(x => x.key, x => x.value);
                }
                //查询沿立管方向，高度最低的的实例
                foreach (KeyValuePair<string, List<FamilyInstance>> ii in dic)
                {
                    // After sorting, First() is the instance on the lowest level for that family
                    // name, so only one instance per name is annotated.
                    fams.Add(ii.Value.First());
                }
                //将实例默认按标高从低到高排序
                fams = (from x in fams
                        orderby x.GetPoint().Z
                        select x).ToList();
                //获取剖面线头尾点
                List<XYZ> xyzs = new List<XYZ>();
                // Only the first loop of the crop shape is used; an empty shape makes First()
                // throw, which the catch reports.
                List<CurveLoop> cropRegions = (from x in view.GetCropRegionShapeManager().GetCropShape()
                                               select x).ToList();
                CurveLoop cropRegion = cropRegions.First();
                List<XYZ> points = new List<XYZ>();
                foreach (Curve curve in cropRegion)
                {
                    // Lines contribute only their start point. Curved edges are tessellated, and
                    // the last tessellated point is dropped because it equals the start of the
                    // following edge.
                    if (curve is Line)
                    {
                        points.Add(curve.GetEndPoint(0));
                    }
                    else
                    {
                        List<XYZ> points2 = (from x in curve.Tessellate()
                                             select x).ToList();
                        points2.RemoveAt(points2.Count - 1);
                        points.AddRange(points2);
                    }
                }
                // Fewer than three boundary points cannot supply points[2], so the command returns
                // silently.
                if (points.Count < 3)
                    return;
                //显示范围边界
                Outline lineOutLine = new Outline(points[0], points[1]);
                for (int a = 2; a < points.Count; a++)
                {
                    lineOutLine.AddPoint(points[a]);
                }
                // Points 0 and 2 are used as the section line's ends. For a four-edge rectangular
                // crop these are opposite corners, giving a diagonal across the region.
                xyzs.Add(points[0]);
                xyzs.Add(points[2]);
                // 通过计算得到的数据，绘制剖面线
                Line sectionLine = Line.CreateBound(xyzs[0], xyzs[1]);
                // The point GetEvaluate returns for the section line is moved 1500 mm up and 1500
                // mm down, giving a vertical 3000 mm line. That line's GetEvaluate point serves as
                // the reference point for every side test and leader below.
                XYZ sectionLinePoint1 = JtCurve.GetEvaluate(sectionLine).GetExtendPoint(new XYZ(0, 0, 1), JtUnitConversion.MmToFoot(1500));
                XYZ sectionLinePoint2 = JtCurve.GetEvaluate(sectionLine).GetExtendPoint(new XYZ(0, 0, -1), JtUnitConversion.MmToFoot(1500));
                Line sectionLineExtend = Line.CreateBound(sectionLinePoint1, sectionLinePoint2);
                XYZ direction = Doc.ActiveView.ViewDirection;
                List<FamilyInstance> leftInstances = new List<FamilyInstance>();
                List<FamilyInstance> rightInstances = new List<FamilyInstance>();
                //转向
                List<XYZ> vector = JtXYZ.GetVertical(direction);
                // sLine runs 1000 mm from the reference point along each vector returned by
                // GetVertical for the view direction. Instance points are projected onto it to
                // decide their side.
                XYZ sLine1 = JtCurve.GetEvaluate(sectionLineExtend).GetExtendPoint(vector[0], JtUnitConversion.MmToFoot(1000));
                XYZ sLine2 = JtCurve.GetEvaluate(sectionLineExtend).GetExtendPoint(vector[1], JtUnitConversion.MmToFoot(1000));
                Line sLine = Line.CreateBound(sLine1, sLine2);
                //案整体标注，将位于剖面线交点左侧部分的实例和右侧的分开

                foreach (FamilyInstance fams1 in fams)
                {
                    // A non-point location makes the cast yield null and the access throw,
                    // aborting the whole command.
                    XYZ famsPoint = (fams1.Location as LocationPoint).Point;
                    XYZ projectionPoint = sLine.Project(famsPoint).XYZPoint;
                    // An instance whose projection lies on the reference point within the short
                    // curve tolerance goes to the left list. The direction from the point to
                    // itself gives no side.
                    if (projectionPoint.DistanceTo(JtCurve.GetEvaluate(sectionLineExtend)) <
                        Doc.Application.ShortCurveTolerance)
                    {
                        leftInstances.Add(fams1);
                        continue;
                    }
                    // The projection is at least the short-curve tolerance away from the reference
                    // point here, so CreateBound, which rejects too-short lines, can build the
                    // direction line.
                    Line sLine3 = Line.CreateBound(JtCurve.GetEvaluate(sectionLineExtend), projectionPoint);
                    // The side is judged by unit direction with a 1/1000 tolerance. A projection
                    // matching neither vector joins neither list and gets no annotation.
                    if (sLine3.Direction.IsEqual(vector[0], 1 / 1000.0))
                    {
                        leftInstances.Add(fams1);
                    }
                    if (sLine3.Direction.IsEqual(vector[1], 1 / 1000.0))
                    {
                        rightInstances.Add(fams1);
                    }
                }
                //开始标注（正拉线）
                XYZ point1 = JtCurve.GetEvaluate(sectionLineExtend).GetExtendPoint(vector[0], JtUnitConversion.MmToFoot(800));
                XYZ point2 = JtCurve.GetEvaluate(sectionLineExtend).GetExtendPoint(vector[1], JtUnitConversion.MmToFoot(800));
                Line extend1 = Line.CreateBound(JtCurve.GetEvaluate(sectionLineExtend), point1);
                Line extend2 = Line.CreateBound(JtCurve.GetEvaluate(sectionLineExtend), point2);
                // The per-instance transactions below are collected in this group. If an exception
                // leaves the using block before Assimilate, disposing the started group rolls
                // every created element back.
                using (TransactionGroup trans = new TransactionGroup(Doc, "引线标注"))
                {
                    trans.Start();
                    //序列化
                    int rank = -1;
                    int rank2 = -1;
                    //正拉线
                    foreach (FamilyInstance pt in leftInstances)
                    {
                        // rank starts at -1, so the first left instance gets rank 0 and later ones
                        // step upward.
                        rank++;
                        string famliyName = pt.Symbol.GetParameter("族名称").AsString();
                        string diameter = null;
                        // The diameter is read from the first connector only: twice its radius,
                        // converted from feet to millimetres, after "DN" (a 25 mm radius gives 50
                        // mm). An instance with no connectors leaves diameter null, so the Length
                        // comparison below throws and the catch reports it.
                        foreach (Connector connector in pt.MEPModel.ConnectorManager.Connectors)
                        {
                            diameter = "DN" + JtUnitConversion.FootToMm(connector.Radius * 2);
                            break;
                        }
                        // For this family name the connector size is replaced by fixed text.
                        if (famliyName.Equals("远传型热量表"))
                        {
                            diameter = "由热力公司确定";
                        }
                        // Shoulder length is 50 mm per character of the longer string, e.g. a
                        // 5-character name against "DN50" gives 5 × 50 = 250 mm.
                        double lenthNew = 0;
                        if (diameter.Length > famliyName.Length)
                        {
                            lenthNew = diameter.Length * JtUnitConversion.MmToFoot(50);
                        }
                        else
                        {
                            lenthNew = famliyName.Length * JtUnitConversion.MmToFoot(50);
                        }
                        XYZ pPoint = (pt.Location as LocationPoint).Point;
                        XYZ centerPoint = new XYZ(JtCurve.GetEvaluate(sectionLineExtend).X, JtCurve.GetEvaluate(sectionLineExtend).Y, pPoint.Z);
                        XYZ sLinePoint1 = JtXYZ.GetExtendPoint(centerPoint, vector[0], JtUnitConversion.MmToFoot(800));
                        XYZ sLinePoint2 = JtXYZ.GetExtendPoint(centerPoint, vector[1], JtUnitConversion.MmToFoot(800));
                        Line sLineExtend = Line.CreateBound(sLinePoint1, sLinePoint2);
                        XYZ sLinePoint3 = sLineExtend.Project(pPoint).XYZPoint;
                        // The elbow sits at point1's XY, 250 mm above the projection plus 300 mm
                        // per rank. The third left instance (rank 2) is therefore raised 250 + 600
                        // = 850 mm, which staggers stacked labels.
                        XYZ sLine3Point4 = new XYZ(point1.X, point1.Y, sLinePoint3.Z + JtUnitConversion.MmToFoot(250) + JtUnitConversion.MmToFoot(300) * rank);
                        Line sLine3Point = Line.CreateBound(sLinePoint3, sLine3Point4);
                        // The shoulder runs outward from the elbow along vector[0], away from the
                        // reference point on the left side.
                        XYZ sLineExtendPoint = sLine3Point4.GetExtendPoint(vector[0], lenthNew);
                        Line sLine5 = Line.CreateBound(sLine3Point4, sLineExtendPoint);
                        DetailCurve extenLine1 = null;
                        DetailCurve extenLine2 = null;
                        List<ElementId> eleids = new List<ElementId>();
                        //生成引线
                        using (Transaction t = new Transaction(Doc))
                        {
                            // Both lines go through SetLineColor, and their ids are kept so the
                            // group below can include them.
                            t.Start("创建引线标注");
                            extenLine1 = Doc.Create.NewDetailCurve(Doc.ActiveView,
                                 sLine3Point).SetLineColor(Doc, "标注线", new Color(0, 238, 0)) as DetailCurve;
                            extenLine2 = Doc.Create.NewDetailCurve(Doc.ActiveView,
                                sLine5).SetLineColor(Doc, "标注线", new Color(0, 238, 0)) as DetailCurve;
                            eleids.Add(extenLine1.Id);
                            eleids.Add(extenLine2.Id);
                            t.Commit();
                        }
                        // Name text is anchored 110 mm above the elbow and diameter text 1 mm
                        // below it, placing the two notes on either side of the shoulder line.
                        XYZ point3 = sLine3Point4.GetExtendPoint(new XYZ(0, 0, 1), JtUnitConversion.MmToFoot(110));
                        XYZ point4 = sLine3Point4.GetExtendPoint(new XYZ(0, 0, -1), JtUnitConversion.MmToFoot(1));
                        //创建标注类型
                        TextNoteType text = Doc.DFTextNode(out StringBuilder sbReport, 2, FontType.TextFonts);
                        // DFTextNode is called again for every instance before its text notes are
                        // created.
                        using (Transaction t = new Transaction(Doc))
                        {
                            t.Start("创建文字");
                            TextNote famliyValue1 = TextNote.Create(Doc, Doc.ActiveView.Id,
                                point3, famliyName, text.Id);
                            // These values are set on the note's Symbol, the shared TextNoteType,
                            // so they apply to every note of that type, not just this one.
                            famliyValue1.Symbol.LookupParameter("显示边框").Set(0);
                            famliyValue1.Symbol.LookupParameter("背景").Set(1);
                            famliyValue1.Symbol.GetParameter("颜色").Set(65280);
                            TextNote famliyValue2 = TextNote.Create(Doc, Doc.ActiveView.Id,
                                 point4, diameter, text.Id);
                            famliyValue2.Symbol.LookupParameter("显示边框").Set(0);
                            famliyValue2.Symbol.LookupParameter("背景").Set(1);
                            famliyValue2.Symbol.GetParameter("颜色").Set(65280);
                            eleids.Add(famliyValue1.Id);
                            eleids.Add(famliyValue2.Id);
                            t.Commit();
                        }
                        //关联创建组
                        using (Transaction t = new Transaction(Doc))
                        {
                            // Leader, shoulder and both notes form one group. Appending the
                            // group's id keeps each group type name distinct.
                            t.Start("创建组");
                            Group group = Doc.Create.NewGroup(eleids);
                            group.GroupType.Name = "引线标注-" + group.Id;
                            t.Commit();
                        }
                    }
                    //负拉线
                    foreach (FamilyInstance pt in rightInstances)
                    {
                        // The right side keeps its own counter, so its stagger also starts at rank
                        // 0 independently of the left side.
                        rank2++;
                        string famliyName = pt.Symbol.GetParameter("族名称").AsString();
                        string diameter = null;
                        foreach (Connector connector in pt.MEPModel.ConnectorManager.Connectors)
                        {
                            diameter = "DN" + JtUnitConversion.FootToMm(connector.Radius * 2);
                            break;
                        }
                        if (famliyName.Equals("远传型热量表"))
                        {
                            diameter = "由热力公司确定";
                        }
                        double lenthNew = 0;
                        if (diameter.Length > famliyName.Length)
                        {
                            lenthNew = diameter.Length * JtUnitConversion.MmToFoot(50);
                        }
                        else
                        {
                            lenthNew = famliyName.Length * JtUnitConversion.MmToFoot(50);
                        }
                        XYZ pPoint = (pt.Location as LocationPoint).Point;
                        XYZ centerPoint = new XYZ(JtCurve.GetEvaluate(sectionLineExtend).X, JtCurve.GetEvaluate(sectionLineExtend).Y, pPoint.Z);
                        XYZ sLinePoint1 = JtXYZ.GetExtendPoint(centerPoint, vector[0], JtUnitConversion.MmToFoot(800));
                        XYZ sLinePoint2 = JtXYZ.GetExtendPoint(centerPoint, vector[1], JtUnitConversion.MmToFoot(800));
                        Line sLineExtend = Line.CreateBound(sLinePoint1, sLinePoint2);
                        XYZ sLinePoint3 = sLineExtend.Project(pPoint).XYZPoint;
                        // The elbow uses point2's XY, 800 mm along vector[1], mirroring the left
                        // side.
                        XYZ sLine3Point4 = new XYZ(point2.X, point2.Y, sLinePoint3.Z + JtUnitConversion.MmToFoot(250) + JtUnitConversion.MmToFoot(300) * rank2);
                        Line sLine3Point = Line.CreateBound(sLinePoint3, sLine3Point4);
                        // The shoulder extends along vector[1], outward on the right side.
                        XYZ sLineExtendPoint = sLine3Point4.GetExtendPoint(vector[1], lenthNew);
                        Line sLine5 = Line.CreateBound(sLine3Point4, sLineExtendPoint);
                        //生成引线
                        List<ElementId> eleids = new List<ElementId>();
                        DetailCurve extenLine1 = null;
                        DetailCurve extenLine2 = null;
                        using (Transaction t = new Transaction(Doc))
                        {
                            t.Start("创建引线标注");
                            extenLine1 = Doc.Create.NewDetailCurve(Doc.ActiveView,
                                 sLine3Point).SetLineColor(Doc, "标注线", new Color(0, 238, 0)) as DetailCurve;
                            extenLine2 = Doc.Create.NewDetailCurve(Doc.ActiveView,
                                sLine5).SetLineColor(Doc, "标注线", new Color(0, 238, 0)) as DetailCurve;
                            eleids.Add(extenLine1.Id);
                            eleids.Add(extenLine2.Id);
                            t.Commit();
                        }
                        // On this side the texts are anchored at the shoulder's far end, not at
                        // the elbow as on the left.
                        XYZ point3 = sLineExtendPoint.GetExtendPoint(new XYZ(0, 0, 1), JtUnitConversion.MmToFoot(110));
                        XYZ point4 = sLineExtendPoint.GetExtendPoint(new XYZ(0, 0, -1), JtUnitConversion.MmToFoot(1));
                        //创建标注类型
                        TextNoteType text = Doc.DFTextNode(out StringBuilder sbReport, 2, FontType.TextFonts);
                        using (Transaction t = new Transaction(Doc))
                        {
                            t.Start("创建文字");
                            TextNote famliyValue1 = TextNote.Create(Doc, Doc.ActiveView.Id,
                                point3, famliyName, text.Id);
                            famliyValue1.Symbol.LookupParameter("显示边框").Set(0);
                            famliyValue1.Symbol.LookupParameter("背景").Set(1);
                            famliyValue1.Symbol.GetParameter("颜色").Set(65280);
                            TextNote famliyValue2 = TextNote.Create(Doc, Doc.ActiveView.Id,
                                 point4, diameter, text.Id);
                            famliyValue2.Symbol.LookupParameter("显示边框").Set(0);
                            famliyValue2.Symbol.LookupParameter("背景").Set(1);
                            famliyValue2.Symbol.GetParameter("颜色").Set(65280);
                            eleids.Add(famliyValue1.Id);
                            eleids.Add(famliyValue2.Id);
                            t.Commit();
                        }
                        //关联创建组
                        using (Transaction t = new Transaction(Doc))
                        {
                            t.Start("创建组");
                            Group group = Doc.Create.NewGroup(eleids);
                            group.GroupType.Name = "引线标注-" + group.Id;
                            t.Commit();
                        }
                    }
                    // Assimilate merges every transaction committed in the loops into a single
                    // undoable operation.
                    trans.Assimilate();
                }
            }
            catch (Exception e)
            {
                // The exception text and a fixed failure notice go to separate lists, which
                // ExportMessage then outputs.
                errorMessage.AddLine(e.ExceptionMessage());
                userMessage.AddLine("引线标注失败");
            }
            // Reached after success or after a caught exception; the two early returns above exit
            // without calling it.
            ExportMessage();
        }
    }
}
