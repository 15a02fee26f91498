/*
 * Places a drawing-title family instance and a stack of note text in the active view of a
 * plumbing-shaft drawing. ImageLabel branches on the view kind. For a section view, it derives the
 * title point from the bounding box of a temporary group of the view's levels. For any other view,
 * it uses the lowest X-parallel boundary edge of a plumbing-shaft room. Both branches then find or
 * load the title family, place and fill one instance, and write a "注：" note followed by each
 * string in tb_ann, wrapping those longer than 18 characters. Failures are collected in
 * errorMessage and userMessage and shown through ExportMessage.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.TubeWellLargeSample.Cmd
{
    public partial class TubeWellCmd : YjBaseCommand
    {
        /// <summary>
        ///剖面图图名标注
        /// </summary>

        public void ImageLabel()
        {
            // HeadPos receives the title insertion point from whichever branch runs. In the
            // section branch it stays null when the view faces none of the four compass directions
            // tested or when the bounding-box step throws.
            XYZ HeadPos = null;//尾部坐标
            View view = Doc.ActiveView;
            // Only a ViewSection takes the section branch; every other view falls to the
            // room-based branch further down.
            ViewSection letSection = view as ViewSection;
            if (letSection != null)
            {
                XYZ view_dir = Doc.ActiveView.ViewDirection;//视口方向
                var verticalMainDirs = JtXYZ.GetVertical(view_dir);
                List<XYZ> verticalMainDirsLit = new List<XYZ>();

                // Only the first loop of the crop shape is read, and its vertices are gathered
                // into pts.
                List<CurveLoop> curveLoops = letSection.GetCropRegionShapeManager().GetCropShape().ToList();

                CurveLoop curveLoop = curveLoops.First();
                List<XYZ> pts = new List<XYZ>();
                foreach (Curve curve in curveLoop)
                {
                    if (curve is Line)
                    {
                        // For a straight edge only the start point is taken, because its end point
                        // is the next edge's start.
                        pts.Add(curve.GetEndPoint(0));
                    }
                    else
                    {
                        // Tessellated points of a non-line edge lose their last point for the same
                        // reason, so a shared vertex is not added twice.
                        var geoms = curve.Tessellate().ToList();
                        geoms.RemoveAt(geoms.Count - 1); // remove last element
                        pts.AddRange(geoms);
                    }
                }

                // With fewer than three vertices pts[2] would not exist, so the method returns
                // without any message.
                if (pts.Count < 3)
                    return;

                // pts[0] and pts[2] are two outline vertices; for a rectangle of four lines they
                // are opposite corners.
                verticalMainDirsLit.Add(pts[0]);
                verticalMainDirsLit.Add(pts[2]);

                Line line1 = Line.CreateBound(verticalMainDirsLit[0], verticalMainDirsLit[1]);
                // line runs from 1500 mm along verticalMainDirs[1] to 1500 mm along
                // verticalMainDirs[0], both measured from line1's evaluated point. It is read only
                // in the fallback case of the note placement below.
                XYZ start1 = JtCurve.GetEvaluate(line1).GetExtendPoint(verticalMainDirs[1], JtUnitConversion.MmToFoot(1500));
                XYZ end1 = JtCurve.GetEvaluate(line1).GetExtendPoint(verticalMainDirs[0], JtUnitConversion.MmToFoot(1500));
                Line line = Line.CreateBound(start1, end1);

                List<Element> viewCrop = new List<Element>();
                // Levels are gathered only when the view name contains "管井大样"; otherwise
                // viewCropIds stays empty.
                if (view.ViewType == ViewType.Section && view.Name.Contains("管井大样"))
                {
                    viewCrop = Doc.GetElementsByClassAndCategory<Level>(BuiltInCategory.OST_Levels, view.Id).Cast<Element>().ToList();
                }
                List<ElementId> viewCropIds = new List<ElementId>();
                foreach (Element ele in viewCrop)
                {
                    viewCropIds.Add(ele.Id);
                }

                try
                {
                    // The group exists only to get one bounding box that spans all these levels as
                    // seen in this view.
                    using (Transaction tran = new Transaction(Doc, "创建组"))
                    {
                        tran.Start();
                        Group group = Doc.Create.NewGroup(viewCropIds);
                        BoundingBoxXYZ gBox = group.get_BoundingBox(view);
                        XYZ boxMax = gBox.Max;
                        XYZ boxMin = gBox.Min;
                        XYZ Bot = null;
                        XYZ Top = null;
                        // For east- or west-facing sections, the edge runs along Y at the box's
                        // minimum X and Z. It is shifted 500 mm downward, and its evaluated point
                        // becomes HeadPos.
                        if (letSection.IsEast() || letSection.IsWest())
                        {
                            Bot = new XYZ(boxMin.X, boxMin.Y, boxMin.Z);
                            Top = new XYZ(boxMin.X, boxMax.Y, boxMin.Z);
                            Line ln = Line.CreateBound(Bot, Top);
                            ln = ln.Move(new XYZ(0, 0, -1), JtUnitConversion.MmToFoot(500));
                            HeadPos = ln.GetEvaluate();
                        }
                        else if (letSection.IsNorth() || letSection.IsSouth())
                        {
                            // For north- or south-facing sections, the same is done with the edge
                            // along X at the box's minimum Y.
                            Bot = new XYZ(boxMax.X, boxMin.Y, boxMin.Z);
                            Top = new XYZ(boxMin.X, boxMin.Y, boxMin.Z);
                            Line ln = Line.CreateBound(Bot, Top);
                            ln = ln.Move(new XYZ(0, 0, -1), JtUnitConversion.MmToFoot(500));
                            HeadPos = ln.GetEvaluate();
                        }

                        // Rolling back discards the temporary group, while the plain XYZ already
                        // held in HeadPos is kept.
                        tran.RollBack();
                    }
                }
                catch (Exception ex)
                {
                    // After a failure here HeadPos is still null, so the later new XYZ(HeadPos.X,
                    // ...) throws and is reported by the second catch.
                    errorMessage.AddLine(ex.ExceptionMessage());
                    userMessage.AddLine("获取放置点失败");
                }

                ExportMessage();
                Family family = null;
                // The family is looked up across the document by the name "图名标注". If none matches,
                // the .rfa under the program's FamilyLib folder is loaded under the name
                // "DF-图名标注".
                System.Collections.Generic.List<Family> families = Doc.GetElementsByClassAndCategory<Family>(BuiltInCategory.INVALID, null)
                    .Where(x => x.Name.Equals("图名标注")).ToList();

                if (families.Count > 0)
                {
                    family = families.First();
                }
                else
                {
                    string filePath = null;
                    filePath = BPath.ProgramPath + "\\FamilyLib\\2018\\WaterHeater\\DF-图名标注.rfa";
                    family = JtFamily.Load(
                            Doc,
                            "DF-图名标注",
                            filePath, out StringBuilder load_messge);
                }
                try
                {
                    // On success the group merges all the transactions below into one undo step.
                    // If an exception escapes before Assimilate, disposing the started group rolls
                    // back everything made so far.
                    using (TransactionGroup tg = new TransactionGroup(Doc, "图名标注"))
                    {
                        tg.Start();

                        // The family's first symbol is used, and it is activated in its own
                        // transaction because NewFamilyInstance needs an active symbol.
                        ElementId setId = family.GetFamilySymbolIds().First();
                        FamilySymbol familySymbol = Doc.GetElement(setId) as FamilySymbol;
                        if (!familySymbol.IsActive)
                        {
                            using (Transaction activate = new Transaction(Doc, "激活族")) { activate.Start(); familySymbol.Activate(); activate.Commit(); }
                        }
                        //图名标注线长
                        double lineLen = viewName.Length * 10;
                        FamilyInstance familyInstance = null;

                        // XYZ HeadPos是用于放置图名标注的坐标

                        using (Transaction t = new Transaction(Doc, "布置"))
                        {
                            t.Start();

                            // The instance is made only when the name contains "管井大样图", a narrower
                            // test than the level filter above. Otherwise familyInstance stays
                            // null, and the writes below throw into the catch.
                            if (view.ViewType == ViewType.Section && view.Name.Contains("管井大样图"))
                            {
                                XYZ vec = new XYZ(HeadPos.X, HeadPos.Y, HeadPos.Z);
                                familyInstance = Doc.Create.NewFamilyInstance(vec, familySymbol, Doc.ActiveView);
                            }
                                

                            t.Commit();
                        }


                        // ViewScale is the view scale's value text prefixed with "1:"; for
                        // example, a value of 50 gives "1:50".
                        ViewScale = "1:" + Doc.ActiveView.GetParameter(BuiltInParameter.VIEW_SCALE).AsValueString();
                        using (Transaction t = new Transaction(Doc, "修改"))
                        {
                            t.Start();

                            // Enumerable.First throws when the family has no parameter of that
                            // name, and the catch then reports the placement as failed.
                            familyInstance.GetParameters("图名").First().Set(viewName);
                            familyInstance.GetParameters("比例").First().Set(ViewScale);
                            familyInstance.GetParameters("标注类型").First().Set(0);
                            // lineLen allows 10 mm per character of viewName; for example, an
                            // 8-character name gives 80 mm, converted to feet here.
                            familyInstance.GetParameter("线长").Set(JtUnitConversion.MmToFoot(lineLen));
                            JtElement.SetColor(familyInstance.Id, new Color(0, 238, 0), Doc.ActiveView);

                            t.Commit();
                        }

                        #region 对埋地设备标注

                        // The notes are anchored on the placed title's bounding box. Its
                        // min-to-max diagonal, flattened to the box's lowest Z, becomes lineAnn.
                        BoundingBoxXYZ view_CropBox = familyInstance.get_BoundingBox(Doc.ActiveView);
                        XYZ cropMax = view_CropBox.Max;
                        XYZ cropMin = view_CropBox.Min;
                        double z1 = cropMin.Z;

                        XYZ P0 = new XYZ(cropMin.X, cropMin.Y, z1);
                        XYZ P1 = new XYZ(cropMax.X, cropMax.Y, z1);
                        Line lineAnn = Line.CreateBound(P0, P1);
                        XYZ P2 = lineAnn.GetEndPoint(0);
                        XYZ P3 = lineAnn.GetEndPoint(1);
                        XYZ anno_P0 = null;
                        XYZ anno_dir = null;
                        // East- or south-facing: the notes start 100 mm from P2, the cropMin-side
                        // corner, stepping along the diagonal toward P1.
                        if (letSection.IsEast() || letSection.IsSouth())
                        {
                            anno_dir = lineAnn.Direction;
                            anno_P0 = P2.GetExtendPoint(anno_dir, JtUnitConversion.MmToFoot(100));
                        }

                        else if (letSection.IsWest() || letSection.IsNorth())
                        {
                            // West- or north-facing: P2 is moved to the cropMax-side corner and
                            // the step is reversed, so the "注：" heading below also sits at that
                            // corner.
                            P2 = P3;
                            anno_dir = lineAnn.Direction.Negate();
                            anno_P0 = P2.GetExtendPoint(anno_dir, JtUnitConversion.MmToFoot(100));
                        }
                        else
                        {
                            // Other directions: lineAnn is re-centred on the projection of its
                            // evaluated point onto line, at the old height, with the same length
                            // along verticalMainDirs. anno_P0 still steps from the unchanged P2.
                            XYZ vec = line.Project(lineAnn.GetEvaluate()).XYZPoint;
                            vec = new XYZ(vec.X, vec.Y, lineAnn.GetEvaluate().Z);
                            lineAnn = Line.CreateBound(
                                vec.GetExtendPoint(verticalMainDirs[1], lineAnn.Length / 2),
                                vec.GetExtendPoint(verticalMainDirs[0], lineAnn.Length / 2));
                            anno_dir = verticalMainDirs[0];
                            anno_P0 = P2.GetExtendPoint(anno_dir, JtUnitConversion.MmToFoot(100));
                        }


                        // One text type, size 2.0, is shared by the heading and every note, so
                        // each Symbol parameter write below changes that same type.
                        TextNoteType type = JtText.DFTextNode(Doc, out StringBuilder sb, 2.0, RevitCommon.Entity.RevitEnum.FontType.WinsorFont);

                        string annoContent = "注：";
                        TextNote textNote = null;




                        TextNote textNote1 = null;
                        using (Transaction t = new Transaction(Doc, "创建"))
                        {
                            t.Start();

                            // The "注：" heading goes at P2, the corner the note stack starts from.
                            textNote = TextNote.Create(Doc, view.Id, P2, annoContent, type.Id);

                            textNote.Symbol.LookupParameter("显示边框").Set(0);
                            textNote.Symbol.LookupParameter("背景").Set(1);
                            textNote.Symbol.GetParameter("颜色").Set(0xff00);


                            foreach (string ann in tb_ann)
                            {
                                //行数
                                double pageNumber = 1;
                                //待标注字符串
                                string annStr = ann;
                                // Long strings get a line break every 18 positions. For example,
                                // 40 characters give Ceiling(2.22222) = 3 lines, with breaks
                                // inserted at indexes 18 and 36. Because the first break shifts
                                // the text, the lines hold 18, 17 and 5 characters.
                                if (ann.Length > 18)
                                {
                                    double a = ann.Length;
                                    double b = Math.Round(a / 18, 5);
                                    pageNumber = Math.Ceiling(b);
                                    for (int i = 1; i < pageNumber; i++)
                                    {
                                        annStr = annStr.Insert(18 * i, "\n");
                                    }
                                }
                                // Each string becomes its own TextNote at the current anno_P0.
                                textNote1 = TextNote.Create(Doc, view.Id, anno_P0, annStr, type.Id);
                                textNote1.Symbol.LookupParameter("显示边框").Set(0);
                                textNote1.Symbol.LookupParameter("背景").Set(1);
                                textNote1.Symbol.GetParameter("颜色").Set(0xff00);
                                // The next note moves 100 mm down per line of this one; for
                                // example, a three-line note pushes the next 300 mm lower so
                                // wrapped notes do not overlap.
                                anno_P0 = anno_P0.GetExtendPoint(new XYZ(0, 0, -1), JtUnitConversion.MmToFoot(100) * pageNumber);
                            }

                            t.Commit();
                        }

                        // tb_ann is emptied only after the notes are committed; if an exception is
                        // thrown earlier it keeps its strings.
                        tb_ann.Clear();
                        #endregion



                        // Assimilate merges the activation, placement, parameter and note
                        // transactions into a single undo entry.
                        tg.Assimilate();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure between starting the group and Assimilate lands here with the
                    // group rolled back.
                    errorMessage.AddLine(ex.ExceptionMessage());
                    userMessage.AddLine("图名标注放置失败");
                }
                ExportMessage();
            }
            else
            {
                // In this branch the title goes below a plumbing-shaft room's lowest horizontal
                // boundary edge.
                Room shaftRoom = null;
                var roomPostionPlane = Doc.GetRooms(view as ViewPlan);
                foreach (var room in roomPostionPlane)
                {
                    // If several rooms are plumbing shafts, the last one in the list is used. If
                    // none is, shaftRoom stays null and the title is not placed.
                    if (room.IsPlumbingWell())
                    {
                        shaftRoom = room;
                    }
                }

                // With no shaft room there is nothing to anchor the title, so the user is told and
                // the method returns.
                if (shaftRoom == null)
                {
                    userMessage.AddLine("未找到管井房间");
                    ExportMessage();
                    return;
                }
                // Only boundary curves whose direction matches the X axis within a 0.01 tolerance
                // are kept.
                List<Curve> curves = shaftRoom.GetCurve().MergeCollection();
                List<Curve> curves_Matchs = new List<Curve>();
                foreach (var item in curves)
                {
                    if (XYZ.BasisX.IsVectorsEqual(item.GetLine().Direction.GetNormal(), false, 0.01))
                    {
                        curves_Matchs.Add(item);
                    }
                }
                // Of those, the curve whose evaluated point has the smallest Y wins, which is the
                // edge lowest on the plan.
                Curve headLine = null;
                double minY = double.MaxValue;
                foreach (var item in curves_Matchs)
                {
                    if (item.GetEvaluate().Y < minY)
                    {
                        minY = item.GetEvaluate().Y;
                        headLine = item;
                    }
                }
                // headLine stays null when no boundary curve is parallel to X; the user is then
                // told no placement point was found.
                if (headLine == null)
                {
                    userMessage.AddLine("获取放置点失败");
                    ExportMessage();
                    return;
                }
                //图名标注标题位置
                XYZ headMaker = headLine.GetEvaluate() + -XYZ.BasisY * 1.5;
                // HeadPos lies 1.5 internal units, that is 1.5 feet or about 457 mm, below that
                // edge's evaluated point in −Y.
                HeadPos = headMaker;

                Family family = null;
                System.Collections.Generic.List<Family> families = Doc.GetElementsByClassAndCategory<Family>(BuiltInCategory.INVALID, null)
                    .Where(x => x.Name.Equals("图名标注")).ToList();

                // The family lookup and loading are the same as in the section branch.
                if (families.Count > 0)
                {
                    family = families.First();
                }
                else
                {
                    string filePath = null;
                    filePath = BPath.ProgramPath+"\\FamilyLib\\2018\\WaterHeater\\DF-图名标注.rfa";
                    family = JtFamily.Load(
                            Doc,
                            "DF-图名标注",
                            filePath, out StringBuilder load_messge);
                }
                try
                {
                    using (TransactionGroup tg = new TransactionGroup(Doc, "图名标注"))
                    {
                        tg.Start();

                        // The first symbol is again used and activated if needed before placement.
                        ElementId setId = family.GetFamilySymbolIds().First();
                        FamilySymbol familySymbol = Doc.GetElement(setId) as FamilySymbol;
                        if (!familySymbol.IsActive)
                        {
                            using (Transaction activate = new Transaction(Doc, "激活族")) { activate.Start(); familySymbol.Activate(); activate.Commit(); }
                        }
                        //图名标注线长
                        double lineLen = viewName.Length * 4.5;
                        FamilyInstance familyInstance = null;

                        // XYZ HeadPos是用于放置图名标注的坐标

                        using (Transaction t = new Transaction(Doc, "布置"))
                        {
                            t.Start();

                            // The instance is made only when the view name contains "详图";
                            // otherwise the parameter writes below throw into the catch.
                            if (view.Name.Contains("详图"))
                            {
                                XYZ vec = new XYZ(HeadPos.X, HeadPos.Y, HeadPos.Z);
                                familyInstance = Doc.Create.NewFamilyInstance(vec, familySymbol, Doc.ActiveView);
                            }

                            t.Commit();
                        }


                        ViewScale = "1:" + Doc.ActiveView.GetParameter(BuiltInParameter.VIEW_SCALE).AsValueString();
                        using (Transaction t = new Transaction(Doc, "修改"))
                        {
                            t.Start();

                            familyInstance.GetParameters("图名").First().Set(viewName);
                            familyInstance.GetParameters("比例").First().Set(ViewScale);
                            familyInstance.GetParameters("标注类型").First().Set(0);
                            // Here lineLen allows 4.5 mm per character; for example, a
                            // 10-character name gives 45 mm.
                            familyInstance.GetParameter("线长").Set(JtUnitConversion.MmToFoot(lineLen));
                            JtElement.SetColor(familyInstance.Id, new Color(0, 238, 0), Doc.ActiveView);

                            t.Commit();
                        }

                        #region 对下层标注

                        // The notes hang from the title's bounding box. P0 is its corner at
                        // maximum X and minimum Y and Z, and P1 equals cropMin.
                        BoundingBoxXYZ view_CropBox = familyInstance.get_BoundingBox(Doc.ActiveView);
                        XYZ cropMax = view_CropBox.Max;
                        XYZ cropMin = view_CropBox.Min;
                        XYZ P0 = new XYZ(cropMax.X, cropMin.Y, cropMin.Z);
                        XYZ P1 = new XYZ(cropMin.X, cropMin.Y, cropMin.Z);


                        // The first note starts 120 mm from cropMin in the direction
                        // JtXYZ.GetVector gives for cropMin and P0.
                        XYZ anno_P0 = cropMin.GetExtendPoint(JtXYZ.GetVector(cropMin, P0), JtUnitConversion.MmToFoot(120));

                        TextNoteType type = JtText.DFTextNode(Doc, out StringBuilder sb, 2.0, RevitCommon.Entity.RevitEnum.FontType.WinsorFont);

                        string annoContent = "注：";
                        TextNote textNote = null;
                        TextNote textNote1 = null;
                        using (Transaction t = new Transaction(Doc, "创建"))
                        {
                            t.Start();

                            // The "注：" heading sits at P1, the box's minimum corner, slightly
                            // before the first note.
                            textNote = TextNote.Create(Doc, view.Id, P1, annoContent, type.Id);

                            JtElement.GetParameter(textNote.Symbol, "显示边框").Set(0);
                            JtElement.GetParameter(textNote.Symbol, "背景").Set(1);
                            JtElement.GetParameter(textNote.Symbol, "颜色").Set(0xff00);

                            // The wrapping works as in the section branch: a break is inserted
                            // every 18 positions, and the line count sets the spacing.
                            foreach (string ann in tb_ann)
                            {
                                //行数
                                double pageNumber = 1;
                                //待标注字符串
                                string annStr = ann;
                                if (ann.Length > 18)
                                {
                                    double a = ann.Length;
                                    double b = Math.Round(a / 18, 5);
                                    pageNumber = Math.Ceiling(b);
                                    for (int i = 1; i < pageNumber; i++)
                                    {
                                        annStr = annStr.Insert(18 * i, "\n");
                                    }
                                }
                                textNote1 = TextNote.Create(Doc, view.Id, anno_P0, annStr, type.Id);
                                textNote1.Symbol.LookupParameter("显示边框").Set(0);
                                textNote1.Symbol.LookupParameter("背景").Set(1);
                                textNote1.Symbol.GetParameter("颜色").Set(0xff00);
                                // In plan the stack grows in −Y, 100 mm per line of the previous
                                // note.
                                anno_P0 = anno_P0.GetExtendPoint(new XYZ(0, -1, 0), JtUnitConversion.MmToFoot(100) * pageNumber);
                            }

                            t.Commit();
                        }

                        // As above, tb_ann is cleared only when every note has been committed.
                        tb_ann.Clear();
                        #endregion

                        // The whole placement becomes one undo step.
                        tg.Assimilate();
                    }
                }
                catch (Exception ex)
                {
                    // On failure the transaction group has already been rolled back by its
                    // disposal, and only messages are recorded.
                    errorMessage.AddLine(ex.ExceptionMessage());
                    userMessage.AddLine("图名标注放置失败");
                }
            }
        }
    }
}
