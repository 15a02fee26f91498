/*
 * Draws a leader annotation for one casing in a section view and labels it with two text notes.
 * Casings are pipe-accessory instances whose family-and-type value contains the filter text. Only
 * those on the level of the highest floor in the view are kept, and of those, only ones whose
 * location matches a vertical pipe of the chosen system types. The isck field picks both the
 * system-type filter and the leader lengths. The first matched casing anchors two detail lines and
 * two notes (casingTextUp above, casingTextDown below), which are then grouped. All three
 * transactions run inside one transaction group that is assimilated, so the result is a single
 * undo step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.RevitUtility;
using DesignTaskBook2018.DataCore.SYCX.NeedSetting;
using Group = Autodesk.Revit.DB.Group;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.TubeWellLargeSample.Cmd {
    public partial class TubeWellCmd : YjBaseCommand {
        /// <summary>
        /// 引线标注预埋管道大样自带
        /// </summary>
        public void CasingLabel() {
            // Any exception in the steps below, such as First() on an empty floor or casing list,
            // is caught here and reported through errorMessage and userMessage.
            try {
                //获取视图方向
                XYZ viewDirection = Doc.ActiveView.ViewDirection;
                // Views that are not sections get a dialog and an early return, which also skips
                // ExportMessage at the end.
                if (!(Doc.ActiveView is ViewSection viewSection)) {
                    TaskDialog.Show("标题", "该视图无法使用套管标注");
                    return;
                }

                //获取垂直方向
                var verticalXYZs = viewDirection.GetVertical();

                //获取套管族
                var casingInstances = Doc.GetElementsByClassAndCategory<FamilyInstance>(BuiltInCategory.OST_PipeAccessory, Doc.ActiveView.Id)
                    .Where(x => x.GetParameter("族与类型").AsValueString().Contains("套管")).ToList();

                //获取楼板
                var floors = Doc.GetElementsByClassAndCategory<Floor>(BuiltInCategory.OST_Floors, Doc.ActiveView.Id)
                    .OrderByDescending(x => (Doc.GetElement(x.LevelId) as Level).Elevation).ToList();

                //获取该视图内楼层楼板下的套管族实例
                var instances = new List<FamilyInstance>();
                // Floors are sorted by descending level elevation, so this takes the level name of
                // the highest floor.
                var levelName = (Doc.GetElement(floors.First().LevelId) as Level).Name;

                foreach (var fa in casingInstances) {
                    var faLevel = Doc.GetElement(fa.LevelId) as Level;
                    // The match uses Contains, so any level whose name includes the top level's
                    // name also qualifies.
                    if (faLevel.Name.Contains(levelName)) {
                        instances.Add(fa);
                    }
                }


                //获取套管管道
                var casingPipes = new List<FamilyInstance>();

                // The horizontal leader length grows with the upper label's length at 35 mm per
                // character; a 6-character label gives 210 mm.
                var textOffSet = casingTextUp.Length * 35.MmToFoot();

                var elementIds = new List<ElementId>();

                //若套管族有且只有2个，则进行2个引线标注
                XYZ textXYZ = null;
                XYZ textXYZ2 = null;

                using (TransactionGroup Tran = new TransactionGroup(Doc, "引线标注")) {
                    Tran.Start();
                    // Both branches do the same work. They differ only in the system-type text
                    // they filter on and in the leader offsets (300/500 mm here, 200/400 mm in the
                    // else branch).
                    if (isck==true)
                    {
                        // Only pipes whose direction matches the Z axis within 0.01 are
                        // considered, with IsVectorsEqual called with false.
                        var watersupplyPipes = Doc.GetElementsByClassAndCategory<Pipe>(BuiltInCategory.OST_PipeCurves, Doc.ActiveView.Id)
                          .Where(x => x.GetParameter("系统类型").AsValueString().Contains("给水") && x.GetCurve().GetLine().Direction.IsVectorsEqual(new XYZ(0, 0, 1), false, 0.01))
                          .ToList();
                        foreach (var pipe in watersupplyPipes)
                        {
                            var pipeLine = pipe.GetCurve().GetLine();
                            // The pipe point and each casing location both pass through UniteZ, so
                            // the comparison below works on the same reduced form of both points.
                            var direction = pipeLine.GetEvaluate().UniteZ();

                            if (direction != null) {

                                foreach (var casingPipe in instances) {
                                    var instance = (casingPipe.Location as LocationPoint).Point.UniteZ();
                                    // A casing matched by several pipes is added once per match,
                                    // but only the first entry is used afterwards.
                                    if (instance.IsEqual(direction, 0.001)) {
                                        
                                        casingPipes.Add(casingPipe);
                                    }
                                }
                            }
                           
                        }
                        //引线要插入的点
                        var po = (casingPipes.First().Location as LocationPoint).Point;

                        var textOutSetOut = new XYZ(0, 0, 1);

                        //引线起始点
                        var line1Endpoint1 = po.GetExtendPoint(verticalXYZs[0], 300.MmToFoot());
                        line1Endpoint1 = (line1Endpoint1).GetExtendPoint(textOutSetOut, 500.MmToFoot());

                        // The second segment continues from the elbow in the same perpendicular
                        // direction for the text-length offset.
                        var line2endpoint2 = (line1Endpoint1).GetExtendPoint(verticalXYZs[0], textOffSet);


                        //创建引线
                        var line1 = Line.CreateBound(po, line1Endpoint1);
                        var line2 = Line.CreateBound(line1Endpoint1, line2endpoint2);

                        // The upper note sits 50 mm above the start of the horizontal segment and
                        // the lower note 10 mm below it, which puts the two labels on either side
                        // of that line.
                        textXYZ = ((Curve)line2).GetEndPoint(0).GetExtendPoint(textOutSetOut, 50.MmToFoot());
                        textXYZ2 = ((Curve)line2).GetEndPoint(0).GetExtendPoint(textOutSetOut.Negate(), 10.MmToFoot());
                        using (Transaction transaction = new Transaction(Doc, "引线标注")) {
                            transaction.Start();
                            //向视图中插入引线
                            var detailCurve = Doc.Create.NewDetailCurve(Doc.ActiveView, line1).SetLineColor(Doc, "引线", new Color(0, 238, 0)) as DetailCurve;
                            var detailCurve2 = Doc.Create.NewDetailCurve(Doc.ActiveView, line2).SetLineColor(Doc, "引线", new Color(0, 238, 0)) as DetailCurve;
                            elementIds.Add(detailCurve.Id);
                            elementIds.Add(detailCurve2.Id);
                            transaction.Commit();
                        }
                    }
                    else
                    {
                        var watersupplyPipes1 = Doc.GetElementsByClassAndCategory<Pipe>(BuiltInCategory.OST_PipeCurves, Doc.ActiveView.Id)
                .Where(x => (x.GetParameter("系统类型").AsValueString().Contains("回水")|| x.GetParameter("系统类型").AsValueString().Contains("供水")) && x.GetCurve().GetLine().Direction.IsVectorsEqual(new XYZ(0, 0, 1), false, 0.01)
                ).ToList(); foreach (var pipe in watersupplyPipes1)
                        {
                           
                            var pipeLine = pipe.GetCurve().GetLine();
                            var direction = pipeLine.GetEvaluate().UniteZ();

                            if (direction != null)
                            {

                                foreach (var casingPipe in instances)
                                {
                                    var instance = (casingPipe.Location as LocationPoint).Point.UniteZ();
                                    if (instance.IsEqual(direction, 0.001)) {
                                        casingPipes.Add(casingPipe);
                                    }
                                }

                            }
                        }
                        //引线要插入的点
                        var po = (casingPipes.First().Location as LocationPoint).Point;

                        var textOutSetOut = new XYZ(0, 0, 1);

                        //引线起始点
                        var line1Endpoint1 = po.GetExtendPoint(verticalXYZs[0], 200.MmToFoot());
                        line1Endpoint1 = (line1Endpoint1).GetExtendPoint(textOutSetOut, 400.MmToFoot());

                        var line2endpoint2 = (line1Endpoint1).GetExtendPoint(verticalXYZs[0], textOffSet);


                        //创建引线
                        var line1 = Line.CreateBound(po, line1Endpoint1);
                        var line2 = Line.CreateBound(line1Endpoint1, line2endpoint2);

                        textXYZ = ((Curve)line2).GetEndPoint(0).GetExtendPoint(textOutSetOut, 50.MmToFoot());
                        textXYZ2 = ((Curve)line2).GetEndPoint(0).GetExtendPoint(textOutSetOut.Negate(), 10.MmToFoot());
                        using (Transaction transaction = new Transaction(Doc, "引线标注"))
                        {
                            transaction.Start();
                            //向视图中插入引线
                            var detailCurve = Doc.Create.NewDetailCurve(Doc.ActiveView, line1).SetLineColor(Doc, "引线", new Color(0, 238, 0)) as DetailCurve;
                            var detailCurve2 = Doc.Create.NewDetailCurve(Doc.ActiveView, line2).SetLineColor(Doc, "引线", new Color(0, 238, 0)) as DetailCurve;
                            elementIds.Add(detailCurve.Id);
                            elementIds.Add(detailCurve2.Id);
                            transaction.Commit();
                        }
                    }


                    //单行
                    var textNoteType1 = JtText.DFTextNode(Doc, out _);

                    using (Transaction transaction2 = new Transaction(Doc, "创建文字")) {
                        transaction2.Start();
                        var note1 = TextNote.Create(Doc, Doc.ActiveView.Id, textXYZ, casingTextUp, textNoteType1.Id);
                        // These settings go on note1.Symbol, the shared text note type, so they
                        // apply to every note of that type and not just this one.
                        note1.Symbol.LookupParameter("显示边框").Set(0);
                        note1.Symbol.LookupParameter("背景").Set(1);
                        note1.Symbol.GetParameter("颜色").Set(65280);
                        // note2 uses the same type, so repeating the settings writes the same
                        // values onto the same type again.
                        var note2 = TextNote.Create(Doc, Doc.ActiveView.Id, textXYZ2, casingTextDown, textNoteType1.Id);
                        note2.Symbol.LookupParameter("显示边框").Set(0);
                        note2.Symbol.LookupParameter("背景").Set(1);
                        note2.Symbol.GetParameter("颜色").Set(65280);
                        elementIds.Add(note1.Id);
                        elementIds.Add(note2.Id);
                        transaction2.Commit();
                    }

                    using (Transaction transaction3 = new Transaction(Doc, "创建组")) {
                        transaction3.Start();
                        // The group collects the two leader lines and the two notes, in the order
                        // they were added.
                        var group = Doc.Create.NewGroup(elementIds);
                        // Appending the new group's element id to the type name keeps each leader
                        // group's type name distinct.
                        group.GroupType.Name = "引线标注-" + group.Id;
                        transaction3.Commit();
                    }

                    // Assimilate merges the three committed transactions into one undo entry named
                    // after the group.
                    Tran.Assimilate();
                }

            } catch (Exception ex) {
                errorMessage.AddLine(ex.ExceptionMessage());
                userMessage.AddLine("预埋管道标注");
            }

            // ExportMessage runs after success or a caught failure, but not after the early return
            // for non-section views.
            ExportMessage();
        }
    }
}
