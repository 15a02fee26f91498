using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.entity;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util;
using ObnoRex.ResidentialWaterMonomer.SystemDiagram.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObnoRex.ResidentialWaterMonomer.SystemDiagram.Cmd
{
    /// <summary>
    /// 生成轴测图图纸
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class AxonometricDrawing : YjBaseCommand
    {
        /// <summary>
        /// 日志文档
        /// </summary>
        private DebugLog errorLog = new DebugLog("轴测图");

        /// <summary>
        /// 错误日志
        /// </summary>
        private StringBuilder ErrorMessage = new StringBuilder();

        /// <summary>
        /// 用户窗口日志
        /// </summary>
        private StringBuilder UserMessage = new StringBuilder();

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        /// <returns></returns>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // A single text type is obtained once here and reused for every diameter label, riser
            // name and caption the command writes, in both drafting views.
            TextNoteType textNoteType = JtText.DFTextNode(Doc, out StringBuilder builder, 1.5, FontType.SongTi);

            //起始点
            XYZ cubePoint1 = new XYZ(0, 0, 0);

            //创建图纸
            ViewDrafting viewDrafting = ViewUtil.ViewDraftingCreate(Doc, 100, "管道轴测图", "给排水", "给排水");

            //污水轴测图
            try
            {
                //获得所有管井集合
                List<FamilyInstance> annotationSymbols = JtFilter.GetElementsByClassAndCategory<FamilyInstance>(Doc, BuiltInCategory.OST_GenericAnnotation).Where(x => x.Name.Equals("管井索引")).ToList();

                // Each shaft index annotation yields one diagram group drawn from the current
                // cubePoint1; the loop then shifts cubePoint1 to the right so the next shaft's
                // group does not overlap this one.
                for (int j = 0; j < annotationSymbols.Count; j++)
                {
                    // Errors inside one shaft are caught per iteration, so a failing shaft only
                    // adds a line to ErrorMessage and the loop goes on with the next annotation;
                    // that shaft's 50-unit shift is skipped, but the 7-unit gap after the catch is
                    // still applied.
                    try
                    {
                        //获得每一个管井索引的XYZ
                        XYZ annoPoint = JtElement.GetPoint(annotationSymbols[j]);

                        //查询到所有有这个管井索引ID的管道
                        List<Pipe> pipes = JtFilter.GetElementsByClassAndCategory<Pipe>(Doc, BuiltInCategory.OST_PipeCurves).Where(x => JtElement.GetParameter(x, "管井标注") != null && JtElement.GetParameter(x, "管井标注").AsString() != null && JtElement.GetParameter(x, "管井标注").AsString().Equals(annotationSymbols[j].Id.ToString())).ToList();

                        //排除没有标注id的情况
                        if (pipes.Count == 0)
                        {
                            // A pipe belongs to this shaft when its 管井标注 text equals the
                            // annotation's element id as a string. A shaft with no such pipe is
                            // skipped before any drawing, and continue also bypasses the 7-unit
                            // gap at the end of the loop body, so it takes no sheet space.
                            continue;
                        }

                        //保存每个管井的曲线集合
                        List<Line> lineGroup = new List<Line>();

                        //以第一条管道直线的法线矢量为长材
                        XYZ longXYZ = JtXYZ.GetVertical(JtXYZ.GetNormal(JtCurve.GetLine(JtElement.GetCurve(pipes[0])).Direction))[0];

                        //如果管道超过两根以上，以前两根管道找垂线，垂线方向为长材方向
                        if (pipes.Count > 1)
                        {
                            // With two or more pipes the step direction becomes the vector from
                            // the first pipe's start point to its projection onto the second
                            // pipe's line, the offset between those two runs; with one pipe the
                            // perpendicular chosen above is kept. cubePoint1 advances 2 units
                            // along this vector after each pipe.
                            longXYZ = JtXYZ.GetVector(JtCurve.GetLine(JtElement.GetCurve(pipes[0])).GetEndPoint(0), JtXYZ.GetProject(JtCurve.GetLine(JtElement.GetCurve(pipes[0])).GetEndPoint(0), JtCurve.GetLine(JtElement.GetCurve(pipes[1]))));
                        }

                        // Each pipe of the shaft is traced separately from the current cubePoint1,
                        // and only the first drawn line of each pipe is kept in lineGroup, which
                        // later places the elevation axis and the shaft index.
                        for (int i = 0; i < pipes.Count; i++)
                        {
                            // The trace starts from whichever connector of the pipe lies farthest
                            // from the shaft index point; CommonUtil.MainGetConnectorPipe returns
                            // the connected elements as an ordered list of ParentPipe entries, and
                            // the rest of this iteration walks that list in order.
                            List<Connector> con = pipes[i].ConnectorManager.Connectors.Cast<Connector>().ToList();

                            //离管井索引最远的连接件
                            Connector connector = con.OrderByDescending(x => x.Origin.DistanceTo(annoPoint)).ToList().FirstOrDefault();

                            //往上寻找父级管道
                            List<ParentPipe> parentPipes = CommonUtil.MainGetConnectorPipe(connector, new List<ParentPipe>());

                            // One ComponentData entry per sanitary fixture met on the chain:
                            // ElementIds lists the fixture's branch elements, which are not drawn
                            // as part of the stack, and Pipeline names the fitting where the
                            // fixture's symbol is placed.
                            List<Entity.PipelineInformation> pipelineInformations = new List<Entity.PipelineInformation>();

                            // The chain cut at the first vertical cleanout; only elements before
                            // it are copied here.
                            List<ParentPipe> subParentPipes = new List<ParentPipe>();


                            // The flag starts true and is cleared for good at the first family
                            // whose name contains 立式检查口; it is cleared before the test below, so
                            // the cleanout itself and everything after it are left out. Example: a
                            // chain pipe, elbow, cleanout, pipe keeps only the first two.
                            bool one = true;

                            foreach (ParentPipe parentPipe in parentPipes)
                            {
                                //创建立式检查口
                                if (parentPipe.Element is FamilyInstance m && m.Symbol.FamilyName.Contains("立式检查口"))
                                {
                                    one = false;
                                }

                                if (one)
                                {
                                    // Fixtures are recognised by substrings of the family name:
                                    // toilet, floor drain, wash basin, cleanout or kitchen sink.
                                    // Each one found before the cutoff gets an entry from
                                    // ComponentData, which traces the fixture's own branch from
                                    // its sanitary connector.
                                    if (parentPipe.Element is FamilyInstance f && (f.Symbol.FamilyName.Contains("便器") || f.Symbol.FamilyName.Contains("地漏") || f.Symbol.FamilyName.Contains("洗面器") || f.Symbol.FamilyName.Contains("清扫口") || f.Symbol.FamilyName.Contains("厨房水槽")))
                                    {

                                        var componentInfo = ComponentData(Doc, f.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList(), f.Symbol.FamilyName);
                                        pipelineInformations.Add(componentInfo);
                                    }

                                    // Every element before the cutoff is kept, fixtures included;
                                    // in the drawing loop only pipes and families named as elbows
                                    // or tees produce lines.
                                    subParentPipes.Add(parentPipe);
                                }
                            }

                            //获取所有全局删除元素ID集合
                            List<ElementId> allDeleteID = new List<ElementId>();

                            // Branch ids from all fixtures are pooled, and the drawing loop skips
                            // any chain element found in this pool, so a fixture's own branch
                            // pipes are not drawn along the stack; the fixture shows up as its
                            // symbol at the junction fitting instead.
                            pipelineInformations.ForEach(p => allDeleteID.AddRange(p.ElementIds));

                            //全局变量 父级管道
                            Line pipeLine = null;

                            //获得邻近点
                            XYZ LegalPoint = null;

                            // key是管件 value 是管件邻近点 从Item2链接过来 不用计算
                            Dictionary<ParentPipe, XYZ> pipeFitting_Ponit = new Dictionary<ParentPipe, XYZ>();

                            // Walks the cut chain in order. pipeLine and LegalPoint carry over
                            // between iterations: a fitting extends from the end of the most
                            // recently drawn pipe line in that pipe's sheet direction, so a
                            // fitting must follow the pipe that joins it.
                            for (int p = 0; p < subParentPipes.Count; p++)
                            {
                                if (JtElementId.IsContains(allDeleteID, subParentPipes[p].Element.Id))
                                {
                                    continue;
                                }

                                if (subParentPipes[p].Element is Pipe pipe)
                                {
                                    // The pipe's model end points; GetStandardVector orders them
                                    // by distance to a reference point so the drawn line points
                                    // away from the element the pipe is connected from.
                                    List<XYZ> iXyzs1 = new List<XYZ>
                                    {
                                        JtElement.GetCurve(pipe).GetEndPoint(0),
                                        JtElement.GetCurve(pipe).GetEndPoint(1)
                                    };

                                    // Only the first chain element starts at cubePoint1 and is
                                    // oriented away from the shaft index point; every later pipe
                                    // starts at the sheet point that a preceding elbow or tee
                                    // stored in pipeFitting_Ponit.
                                    if (p == 0)
                                    {
                                        LegalPoint = GetStandardVector(iXyzs1, annoPoint);

                                        // The sheet line is six times the model pipe length.
                                        // Example: a 10-foot pipe pointing straight down maps to
                                        // direction (0,-1,0) and is drawn from cubePoint1 to 60
                                        // units below it.
                                        pipeLine = Line.CreateBound(cubePoint1, JtXYZ.GetExtendPoint(cubePoint1, LegalPoint, JtElement.GetCurve(pipe).Length * 6));

                                        lineGroup.Add(pipeLine);


                                        // Each sheet element is created in its own short
                                        // transaction that commits at once; helpers such as
                                        // CreateValveAnnotation and RotatingMember start their own
                                        // transactions, so they are only called while none of
                                        // these is open.
                                        using (Transaction t = new Transaction(Doc, "创建"))
                                        {
                                            t.Start();

                                            // Sewage lines use the line style WS in yellow
                                            // (255,255,0).
                                            JtDetailCurve.SetLineColor(Doc.Create.NewDetailCurve(viewDrafting, pipeLine), Doc, "WS", new Color(255, 255, 0), -1);

                                            t.Commit();
                                        }
                                    }
                                    else
                                    {

                                        // ee receives the sheet point stored for the fitting that
                                        // owns this pipe, and fittingPoint that fitting's first
                                        // connector origin in model coordinates; both stay null
                                        // when no stored fitting lists the pipe among its
                                        // SubParentPipes.
                                        XYZ ee = null;

                                        XYZ fittingPoint = null;

                                        GetTeeOFelbowInfo(pipeFitting_Ponit, pipe, out ee, out fittingPoint);

                                        // The pipe's sheet direction is derived from its model end
                                        // points, pointing away from the owning fitting's
                                        // connector.
                                        LegalPoint = GetStandardVector(iXyzs1, fittingPoint);

                                        //创建立管注释
                                        if (Math.Abs(LegalPoint.Y) == 1 && JtUnitConversion.FootToMm(JtElement.GetCurve(pipe).Length) > 1000)
                                        {
                                            // A pipe whose sheet direction has |Y| exactly 1, a
                                            // vertical run after the Y/Z swap in
                                            // GetStandardVector, and whose length exceeds 1000 mm
                                            // is drawn a fixed 3 units long instead of six times
                                            // its length, and gets a break symbol, a leader and
                                            // its pipe name. Example: an 8 m riser is drawn 3
                                            // units long rather than about 157.
                                            pipeLine = Line.CreateBound(ee, JtXYZ.GetExtendPoint(ee, LegalPoint, 3.000));

                                            FamilySymbol annotationType = LoadAnnotationFamily(Doc, "管道延伸波浪线-注释族-DF");

                                            // The leader runs 2 units up from the end of the
                                            // shortened line and then 2 units left; the name text
                                            // is centred 1 unit above the middle of the horizontal
                                            // leg.
                                            Line line1 = Line.CreateBound(pipeLine.GetEndPoint(1), JtXYZ.GetExtendPoint(pipeLine.GetEndPoint(1), XYZ.BasisY, 2));

                                            Line line2 = Line.CreateBound(line1.GetEndPoint(1), JtXYZ.GetExtendPoint(line1.GetEndPoint(1), -XYZ.BasisX, 2));

                                            using (Transaction transaction = new Transaction(Doc, "Transaction"))
                                            {
                                                transaction.Start();

                                                JtDetailCurve.SetLineColor(Doc.Create.NewDetailCurve(viewDrafting, line1), Doc, "立管标注", new Color(0, 255, 0), -1);
                                                JtDetailCurve.SetLineColor(Doc.Create.NewDetailCurve(viewDrafting, line2), Doc, "立管标注", new Color(0, 255, 0), -1);

                                                // The break-line symbol sits on the end point of the
                                                // shortened line.
                                                Doc.Create.NewFamilyInstance(pipeLine.GetEndPoint(1), annotationType, viewDrafting);

                                                transaction.Commit();
                                            }

                                            // The label is the pipe's own 管道名称 text; the text note
                                            // is created through JtText after the transaction
                                            // above has committed.
                                            string conName = JtElement.GetParameter(pipe, "管道名称").AsString();
                                            JtText.CreateCenterTextNode(Doc, JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(line2), XYZ.BasisY, 1), conName, viewDrafting, textNoteType);

                                        }
                                        else
                                        {
                                            pipeLine = Line.CreateBound(ee, JtXYZ.GetExtendPoint(ee, LegalPoint, JtElement.GetCurve(pipe).Length * 6));
                                        }

                                        using (Transaction transaction = new Transaction(Doc, "创建"))
                                        {
                                            transaction.Start();

                                            JtDetailCurve.SetLineColor(Doc.Create.NewDetailCurve(viewDrafting, pipeLine), Doc, "WS", new Color(255, 255, 0), -1);

                                            transaction.Commit();
                                        }
                                    }

                                    //判断是否创建管径文字
                                    if (pipeLine.Length > 1)
                                    {
                                        // Only sheet lines longer than 1 unit get a diameter
                                        // label: DN followed by the displayed 直径 value with mm
                                        // removed, so a displayed 110mm gives DN110. It is centred
                                        // on the line and turned to the line's sheet direction by
                                        // RotatingMember.
                                        string Lenght = "DN" + JtElement.GetParameter(pipe, "直径").AsValueString().Replace("mm", "");

                                        TextNote textNote = JtText.CreateCenterTextNode(Doc, JtCurve.GetEvaluate(pipeLine), Lenght, viewDrafting, textNoteType);

                                        RotatingMember(textNote, LegalPoint, JtXYZ.GetNormal(textNote.BaseDirection));

                                    }
                                }

                                //判断管件类型
                                if (subParentPipes[p].Element is FamilyInstance instance)
                                {
                                    //弯头和三通 三道线 弯头 三通 管尾
                                    if (instance.Symbol.FamilyName.Contains("弯头") || instance.Symbol.FamilyName.Contains("三通"))
                                    {
                                        // An elbow or tee adds a short segment continuing the
                                        // previous pipe line in the same direction, as long as
                                        // GetTheeWidht reports: the distance between an elbow's
                                        // first two connectors, or the X extent of a tee's
                                        // bounding box.
                                        double length = GetTheeWidht(Doc, instance.Id, null);

                                        using (Transaction transaction = new Transaction(Doc, "创建"))
                                        {
                                            transaction.Start();

                                            JtDetailCurve.SetLineColor(Doc.Create.NewDetailCurve(viewDrafting, Line.CreateBound(pipeLine.GetEndPoint(1), JtXYZ.GetExtendPoint(pipeLine.GetEndPoint(1), LegalPoint, length))), Doc, "WS", new Color(255, 255, 0), -1);

                                            transaction.Commit();
                                        }

                                        // The fitting's exit point is stored so the pipe it feeds
                                        // can start there: an elbow hands on the end of its
                                        // segment, a tee the middle (length/2). Example: a tee 0.5
                                        // wide drawn from (10,0,0) along +X stores (10.25,0,0).
                                        // Dictionary.Add throws if the same fitting entry comes
                                        // twice, and the per-shaft catch records it.
                                        if (instance.Symbol.FamilyName.Contains("弯头"))
                                        {
                                            //将一个三通/二通附属管道放入字典中
                                            pipeFitting_Ponit.Add(subParentPipes[p], JtXYZ.GetExtendPoint(pipeLine.GetEndPoint(1), LegalPoint, length));
                                        }
                                        else if (instance.Symbol.FamilyName.Contains("三通"))
                                        {
                                            pipeFitting_Ponit.Add(subParentPipes[p], JtXYZ.GetExtendPoint(pipeLine.GetEndPoint(1), LegalPoint, length / 2));
                                        }

                                        // Places the symbol of the fixture whose Pipeline is this
                                        // fitting at the far end of the segment just drawn; break
                                        // stops at the first match, so one fitting carries at most
                                        // one fixture symbol.
                                        using (Transaction transaction = new Transaction(Doc, "创建注释"))
                                        {
                                            transaction.Start();

                                            foreach (PipelineInformation pipelineInformation in pipelineInformations)
                                            {
                                                if (JtElementId.IsEquals(pipelineInformation.Pipeline, instance.Id))
                                                {
                                                    XYZ v2 = JtXYZ.GetExtendPoint(pipeLine.GetEndPoint(1), LegalPoint, GetTheeWidht(Doc, instance.Id, null));

                                                    Doc.Create.NewFamilyInstance(v2, pipelineInformation.FamilySymbol, viewDrafting);

                                                    break;
                                                }
                                            }

                                            transaction.Commit();
                                        }
                                    }

                                }
                            }

                            // After each pipe of the shaft the origin steps 2 units along longXYZ,
                            // so the next pipe of the same shaft is drawn beside this one.
                            cubePoint1 = JtXYZ.GetExtendPoint(cubePoint1, longXYZ, 2);
                        }


                        //lines 根据最长线确定文字原点 只有一个管道直接确定文字坐标 有两个比较两个管道长度 长的那个排前面 没有直接移动坐标
                        //排最后的坐标 原始线得端点为高程轴起始位置
                        //计算高程数值

                        XYZ point1 = null;

                        XYZ point2 = null;

                        // The elevation mark and the shaft index are placed from lineGroup. With
                        // one line, the elevation mark sits at its midpoint and the shaft index 1
                        // unit behind its start point.
                        if (lineGroup.Count == 1)
                        {
                            point1 = JtCurve.GetEvaluate(lineGroup[0]);

                            point2 = JtXYZ.GetExtendPoint(lineGroup[0].GetEndPoint(0), lineGroup[0].Direction.Negate(), 1);
                        }
                        else
                        {
                            // With several lines an elevation line is drawn across them: xYZ1 lies
                            // 200 mm along the first line from its start, and xYZ2 is the unit
                            // vector from xYZ1's projection on the last line back to xYZ1.
                            XYZ xYZ1 = JtXYZ.GetExtendPoint(lineGroup[0].GetEndPoint(0), lineGroup[0].Direction, JtUnitConversion.MmToFoot(200));

                            XYZ xYZ2 = JtXYZ.GetNormal(JtXYZ.GetVector(JtXYZ.GetProject(xYZ1, lineGroup.Last()), xYZ1));

                            // line3 spans from the first line to the last line's projection point,
                            // with 1 unit of overhang beyond each.
                            Line line3 = Line.CreateBound(JtXYZ.GetExtendPoint(xYZ1, xYZ2, 1), JtXYZ.GetExtendPoint(JtXYZ.GetProject(xYZ1, lineGroup.Last()), xYZ2.Negate(), 1));

                            using (Transaction tran = new Transaction(Doc, "高程线"))
                            {
                                tran.Start();

                                JtDetailCurve.SetLineColor(Doc.Create.NewDetailCurve(viewDrafting, line3), Doc, "高程线", new Color(0, 255, 0), -1);

                                tran.Commit();
                            }

                            List<XYZ> xyzs = new List<XYZ>()
                            {
                                JtElement.GetCurve(pipes[0]).GetEndPoint(0),
                                JtElement.GetCurve(pipes[0]).GetEndPoint(1),
                            };

                            // The first pipe's model end points, nearest to the shaft index first;
                            // the vector between them sets the direction in which the shaft index
                            // is pushed off the elevation line.
                            xyzs = xyzs.OrderBy(x => x.DistanceTo(JtElement.GetPoint(annotationSymbols[j]))).ToList();

                            // The shaft index goes 1.5 units from the midpoint between the first
                            // line's start and its projection on the last line, along the first
                            // pipe's model direction between its two end points.
                            point2 = JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(Line.CreateBound(lineGroup[0].GetEndPoint(0), JtXYZ.GetProject(lineGroup[0].GetEndPoint(0), lineGroup.Last()))), JtXYZ.GetVector(xyzs[1], xyzs[0]), 1.5);

                            // The elevation mark goes 2 units beyond the end of the elevation
                            // line, in the line's own direction.
                            point1 = JtXYZ.GetExtendPoint(line3.GetEndPoint(1), line3.Direction, 2);
                        }


                        FamilySymbol familySymbol = LoadAnnotationFamily(Doc, "室外高程点族");
                        FamilySymbol familySymbol2 = LoadAnnotationFamily(Doc, "管井索引");

                        FamilyInstance annotationType1 = null;

                        using (Transaction transaction = new Transaction(Doc, "Transaction"))
                        {
                            transaction.Start();

                            annotationType1 = Doc.Create.NewFamilyInstance(point1, familySymbol, viewDrafting);

                            // The elevation text is the first pipe's 偏移 value converted from feet
                            // to millimetres and then to metres, without rounding. Example: 5 ft
                            // gives 1524 mm and the text 1.524.
                            double m = JtUnitConversion.FootToMm(JtElement.GetParameter(pipes.First(), "偏移").AsDouble()) / 1000;

                            JtElement.GetParameter(annotationType1, "文字").Set(m.ToString());

                            FamilyInstance familyInstance2 = Doc.Create.NewFamilyInstance(point2, familySymbol2, viewDrafting);

                            // The placed shaft index copies the 图集编号 text of the source
                            // annotation, so the sheet and the plan carry the same index.
                            JtElement.GetParameter(familyInstance2, "图集编号").Set(JtElement.GetParameter(annotationSymbols[j], "图集编号").AsString());
                            transaction.Commit();
                        }


                        // The elevation mark is turned from its reversed hand orientation toward
                        // the first line's direction.
                        RotatingMember(annotationType1, lineGroup[0].Direction, -annotationType1.HandOrientation);

                        // A finished shaft moves the origin 50 units right on top of the 7-unit
                        // gap after the catch, 57 in all; that later step also resets Y to 0,
                        // undoing the sideways steps taken along longXYZ.
                        cubePoint1 = new XYZ(cubePoint1.X + 50, cubePoint1.Y, cubePoint1.Z);
                    }
                    catch (Exception e)
                    {
                        // A failure inside one shaft is logged only; UserMessage stays untouched,
                        // so no dialog line is shown for it.
                        JtString.AddLine(ErrorMessage, JtException.ExceptionMessage(e));
                    }

                    //跳过空间
                    cubePoint1 = new XYZ(cubePoint1.X + 7, 0, cubePoint1.Z);
                }

            }
            catch (Exception e)
            {
                // Reached when collecting the shaft index annotations fails outside the per-shaft
                // try; the user gets a short notice through ErrorOutput at the end.
                JtString.AddLine(ErrorMessage, JtException.ExceptionMessage(e));
                JtString.AddLine(UserMessage, "污水轴测图创建失败");
            }


            //废水轴测图

            try
            {
                //获得所有地下层地漏
                List<FamilyInstance> floorDrains = JtFilter.GetElementsByClassAndCategory<FamilyInstance>(Doc, BuiltInCategory.OST_PipeAccessory).Where(x => x.Symbol.FamilyName.Contains("地漏") && (Doc.GetElement(x.LevelId) as Level).Elevation < 0).ToList();

                //与软管连接的地漏
                List<FamilyInstance> flexDrains = new List<FamilyInstance>();

                // Each floor drain in the pipe accessory category, with 地漏 in its family name and
                // on a level below elevation 0, starts its own waste diagram at the current
                // cubePoint1, traced from the drain's first connector only.
                foreach (FamilyInstance floorDrain in floorDrains)
                {
                    //当前绘制方向
                    XYZ legalPoint = null;

                    //存储所有管件绘制点
                    List<PipeFittingsinfo> pipeFittingsinfos = new List<PipeFittingsinfo>();

                    //排序参考点
                    XYZ sortPoint = null;

                    //当前绘制的管道线
                    Line baseLine = null;

                    Connector connector = floorDrain.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList()[0];

                    List<ParentPipe> parentPipes = CommonUtil.MainGetConnectorPipe(connector, new List<ParentPipe>());

                    // A drain whose chain contains any flexible pipe is not drawn; it is
                    // remembered in flexDrains, and because continue skips the 10-unit shift at
                    // the end of the loop it takes no sheet space.
                    bool isFlex = false;

                    foreach (ParentPipe parentPipe in parentPipes)
                    {
                        if (parentPipe.Element is FlexPipe)
                        {
                            isFlex = true;

                            flexDrains.Add(floorDrain);

                            break;
                        }
                    }

                    if (isFlex)
                    {
                        continue;
                    }

                    // Walks the chain in order. sortPoint is the reference for orienting the next
                    // element: the drain's location, the centre of the last fitting, or end point
                    // 1 of the last pipe; pipeFittingsinfos collects, per fitting, which model
                    // connector was drawn at which sheet point.
                    for (int j = 0; j < parentPipes.Count; j++)
                    {
                        if (parentPipes[j].Element is Pipe pipe)
                        {
                            Line line = JtCurve.GetLine(JtElement.GetCurve(pipe));

                            List<XYZ> xYZs = new List<XYZ>
                            {
                                JtElement.GetCurve(pipe).GetEndPoint(0),
                                JtElement.GetCurve(pipe).GetEndPoint(1)
                            };

                            // The pipe's sheet direction points away from sortPoint, the reference
                            // left by the previous element.
                            legalPoint = GetStandardVector(xYZs, sortPoint);

                            // Gwtfuji finds the earlier fitting whose SubParentPipes contain this
                            // pipe; when none does it returns an empty PipeFittingsinfo with
                            // PipeFittings null, and the pipe is skipped without drawing.
                            PipeFittingsinfo fittingsinfo = Gwtfuji(pipeFittingsinfos, pipe);

                            if (fittingsinfo.PipeFittings == null)
                            {
                                continue;
                            }

                            // Of the connector/sheet-point pairs the owning fitting stored, the
                            // one whose model connector is nearest to the pipe's end point 1 gives
                            // the start. Example: stored keys at (0,0,0) and (5,0,0) and a pipe
                            // ending at (5,0,-2) select the second key's sheet point.
                            Dictionary<XYZ, XYZ> xyz_Conns = fittingsinfo.model_Drawing.OrderBy(x => x.Key.DistanceTo(JtElement.GetCurve(pipe).GetEndPoint(1))).ToDictionary(k => k.Key, v => v.Value);

                            XYZ startpoint = xyz_Conns.FirstOrDefault().Value;

                            // Unlike the sewage pass, waste pipes are drawn at their model length,
                            // in the style FS with colour (255,222,173).
                            baseLine = Line.CreateBound(startpoint, JtXYZ.GetExtendPoint(startpoint, legalPoint, line.Length));

                            JtDocument.CreateCurveByLines(Doc, baseLine, viewDrafting, "FS", new Color(255, 222, 173), -1);

                            // The pipe's end point 1 becomes the reference, so the next fitting's
                            // connectors are ordered with the one nearest this pipe first.
                            sortPoint = xYZs[1];

                            //创建管径文字
                            string diameter = "DN" + JtElement.GetParameter(pipe, "直径").AsValueString().Replace("mm", "");

                            // Every drawn waste pipe gets a DN label at its midpoint, whatever its
                            // length.
                            TextNote textNote = JtText.CreateCenterTextNode(Doc, JtCurve.GetEvaluate(baseLine), diameter, viewDrafting, textNoteType);

                            RotatingMember(textNote, legalPoint, JtXYZ.GetNormal(textNote.BaseDirection));
                        }

                        if (parentPipes[j].Element is FamilyInstance instance)
                        {
                            // Each fitting gets a fresh PipeFittingsinfo holding its chain entry;
                            // Gwtfuji later matches pipes against that entry's SubParentPipes.
                            PipeFittingsinfo pipeFittingsinfo = new PipeFittingsinfo();

                            pipeFittingsinfo.PipeFittings = parentPipes[j];

                            //地漏
                            if (instance.Symbol.FamilyName.Contains("地漏"))
                            {
                                // The drain symbol goes at the end of the last drawn pipe line, or
                                // at cubePoint1 when no pipe has been drawn yet, as when the drain
                                // is the first chain element.
                                if (baseLine != null)
                                {
                                    CreateValveAnnotation("地漏-注释族", baseLine.GetEndPoint(1), viewDrafting);
                                }
                                else
                                {
                                    CreateValveAnnotation("地漏-注释族", cubePoint1, viewDrafting);
                                }

                                sortPoint = JtElement.GetPoint(instance);

                                // The drain maps its model location to cubePoint1, so the first
                                // pipe connected to it starts at the group's origin.
                                pipeFittingsinfo.model_Drawing.Add(JtElement.GetPoint(instance), cubePoint1);

                                pipeFittingsinfos.Add(pipeFittingsinfo);
                            }
                            //弯头和三通
                            else if (instance.Symbol.FamilyName.Contains("弯头") || instance.Symbol.FamilyName.Contains("三通"))
                            {
                                XYZ newReXYZ = JtElement.GetPoint(instance);

                                List<XYZ> connectors1 = instance.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Select(x => x.Origin).ToList();

                                // Connectors are ordered nearest to sortPoint first, so
                                // connectors1[0] is treated as the side the chain arrives from and
                                // the others as outlets.
                                connectors1 = connectors1.OrderBy(x => x.DistanceTo(sortPoint)).ToList();

                                if (instance.Symbol.FamilyName.Contains("弯头"))
                                {
                                    // An elbow is drawn as two legs from the end of the last pipe
                                    // line, inlet connector to centre and then centre to outlet
                                    // connector, each with its model length and a standardised
                                    // direction; only the outlet connector is stored, mapped to
                                    // the end of the second leg.
                                    XYZ vector1 = GetStandardVector(JtXYZ.GetVector(connectors1[0], newReXYZ));

                                    XYZ vector2 = GetStandardVector(JtXYZ.GetVector(newReXYZ, connectors1[1]));

                                    // baseLine must already hold a drawn pipe here, so an elbow
                                    // cannot come before the first pipe of the chain.
                                    Line line1 = Line.CreateBound(baseLine.GetEndPoint(1), JtXYZ.GetExtendPoint(baseLine.GetEndPoint(1), vector1, connectors1[0].DistanceTo(newReXYZ)));
                                    Line line2 = Line.CreateBound(line1.GetEndPoint(1), JtXYZ.GetExtendPoint(line1.GetEndPoint(1), vector2, connectors1[1].DistanceTo(newReXYZ)));

                                    JtDocument.CreateCurveByLines(Doc, line1, viewDrafting, "FS", new Color(255, 222, 173), -1);
                                    JtDocument.CreateCurveByLines(Doc, line2, viewDrafting, "FS", new Color(255, 222, 173), -1);

                                    pipeFittingsinfo.model_Drawing.Add(connectors1[1], line2.GetEndPoint(1));
                                }
                                else if (instance.Symbol.FamilyName.Contains("三通"))
                                {
                                    //获得横线距离
                                    double length = connectors1[0].DistanceTo(newReXYZ);

                                    // For a tee, the inlet-to-centre distance is the length of
                                    // every drawn leg; normal is the inlet direction, and vector1
                                    // and vector2 are the directions between the centre and the
                                    // other two connectors.
                                    XYZ normal = JtXYZ.GetNormal(JtXYZ.GetVector(connectors1[0], newReXYZ));

                                    XYZ vector1 = JtXYZ.GetNormal(JtXYZ.GetVector(connectors1[1], newReXYZ));

                                    XYZ vector2 = JtXYZ.GetNormal(JtXYZ.GetVector(connectors1[2], newReXYZ));

                                    //主管方向线
                                    Line mainLine = Line.CreateBound(connectors1[0], JtXYZ.GetExtendPoint(connectors1[0], normal, 999));

                                    // mainLine is a 999-unit ray from the inlet through the
                                    // centre; an outlet lying on it is the straight-through run,
                                    // and the first one found is taken.
                                    XYZ collinearPoint = null;

                                    bool isCollinear = false;

                                    for (int n = 1; n < connectors1.Count; n++)
                                    {
                                        if (JtXYZ.IsInLine(connectors1[n], mainLine, false))
                                        {
                                            collinearPoint = connectors1[n];

                                            isCollinear = true;

                                            break;
                                        }
                                    }

                                    XYZ xYZ1 = GetStandardVector(normal);

                                    // With a straight-through outlet the run is drawn as one line
                                    // of twice the leg length and the branch leaves from its
                                    // midpoint. Example: a leg length of 0.3 gives a 0.6 run line
                                    // with a 0.3 branch from its middle.
                                    if (isCollinear)
                                    {
                                        Line line1 = Line.CreateBound(baseLine.GetEndPoint(1), JtXYZ.GetExtendPoint(baseLine.GetEndPoint(1), xYZ1, length * 2));

                                        XYZ v1 = null;

                                        // The branch direction belongs to the outlet that is not
                                        // collinear: vector2 when the collinear outlet is
                                        // connectors1[1], otherwise vector1.
                                        if (JtXYZ.IsEqual(collinearPoint, connectors1[1], 0.001))
                                        {
                                            v1 = GetStandardVector(vector2);
                                        }
                                        else
                                        {
                                            v1 = GetStandardVector(vector1);
                                        }

                                        Line line2 = Line.CreateBound(JtCurve.GetEvaluate(line1), JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(line1), v1.Negate(), length));

                                        JtDocument.CreateCurveByLines(Doc, line1, viewDrafting, "FS", new Color(255, 222, 173), -1);
                                        JtDocument.CreateCurveByLines(Doc, line2, viewDrafting, "FS", new Color(255, 222, 173), -1);

                                        // The run outlet maps to the end of the run line and the
                                        // other outlet to the end of the branch line, so pipes
                                        // behind either outlet start at the matching sheet point.
                                        pipeFittingsinfo.model_Drawing.Add(collinearPoint, line1.GetEndPoint(1));
                                        pipeFittingsinfo.model_Drawing.Add(JtXYZ.IsEqual(collinearPoint, connectors1[1], 0.001) ? connectors1[2] : connectors1[1], line2.GetEndPoint(1));
                                    }
                                    else
                                    {
                                        // Without a straight-through outlet the inlet leg is drawn
                                        // first and two legs of the same length leave its end, one
                                        // along each outlet's standardised direction; each outlet
                                        // maps to the end of its own leg.
                                        Line line1 = Line.CreateBound(baseLine.GetEndPoint(1), JtXYZ.GetExtendPoint(baseLine.GetEndPoint(1), xYZ1, length));

                                        xYZ1 = GetStandardVector(vector1);

                                        Line line3 = Line.CreateBound(line1.GetEndPoint(1), JtXYZ.GetExtendPoint(line1.GetEndPoint(1), xYZ1, length));

                                        xYZ1 = GetStandardVector(vector2);

                                        Line line2 = Line.CreateBound(line1.GetEndPoint(1), JtXYZ.GetExtendPoint(line1.GetEndPoint(1), xYZ1, length));

                                        JtDocument.CreateCurveByLines(Doc, line1, viewDrafting, "FS", new Color(255, 222, 173), -1);
                                        JtDocument.CreateCurveByLines(Doc, line3, viewDrafting, "FS", new Color(255, 222, 173), -1);
                                        JtDocument.CreateCurveByLines(Doc, line2, viewDrafting, "FS", new Color(255, 222, 173), -1);

                                        pipeFittingsinfo.model_Drawing.Add(connectors1[1], line2.GetEndPoint(1));
                                        pipeFittingsinfo.model_Drawing.Add(connectors1[2], line3.GetEndPoint(1));
                                    }
                                }

                                // The fitting centre becomes the reference for ordering what
                                // follows.
                                sortPoint = newReXYZ;

                                pipeFittingsinfos.Add(pipeFittingsinfo);
                            }
                        }

                        //最后一段 创建高程点及集水坑注释
                        if (j == parentPipes.Count - 1)
                        {
                            // After the last chain element the run ends in an elevation mark, a
                            // break symbol, a 700 mm continuation and a 500 mm perpendicular tick
                            // captioned 排入集水坑, all placed relative to the last drawn pipe line, so
                            // baseLine must be set by then.
                            FamilySymbol familySymbol = LoadAnnotationFamily(Doc, "室外高程点族");

                            FamilyInstance elevationInstance = null;

                            using (Transaction transaction = new Transaction(Doc, "高程点"))
                            {
                                transaction.Start();

                                // The elevation mark sits 1 unit back from the end of the last
                                // pipe line.
                                elevationInstance = Doc.Create.NewFamilyInstance(JtXYZ.GetExtendPoint(baseLine.GetEndPoint(1), baseLine.Direction.Negate(), 1), familySymbol, viewDrafting);

                                // The elevation text is the last chain element's 偏移 in metres,
                                // rounded to two decimals. Example: 4 ft is 1219.2 mm and gives
                                // 1.22.
                                double offset = Math.Round(JtUnitConversion.FootToMm(JtElement.GetParameter(parentPipes[j].Element, "偏移").AsDouble()) / 1000, 2);

                                JtElement.GetParameter(elevationInstance, "文字").Set(offset.ToString());

                                transaction.Commit();
                            }

                            // The mark is turned from its hand orientation toward the reversed
                            // pipe direction.
                            RotatingMember(elevationInstance, -legalPoint, JtXYZ.GetNormal(elevationInstance.HandOrientation));

                            CreateValveAnnotation("管道延伸波浪线-注释族-DF", baseLine.GetEndPoint(1), viewDrafting);

                            Line line1 = Line.CreateBound(baseLine.GetEndPoint(1), JtXYZ.GetExtendPoint(baseLine.GetEndPoint(1), legalPoint, JtUnitConversion.MmToFoot(700)));

                            // The tick runs 500 mm along the first perpendicular that
                            // JtXYZ.GetVertical returns for the pipe direction.
                            Line line2 = Line.CreateBound(line1.GetEndPoint(1), JtXYZ.GetExtendPoint(line1.GetEndPoint(1), JtXYZ.GetVertical(legalPoint)[0], JtUnitConversion.MmToFoot(500)));

                            using (Transaction transaction = new Transaction(Doc, "创建"))
                            {
                                transaction.Start();

                                JtDetailCurve.SetLineColor(Doc.Create.NewDetailCurve(viewDrafting, line1), Doc, "集水坑", new Color(0, 255, 0), -1);
                                JtDetailCurve.SetLineColor(Doc.Create.NewDetailCurve(viewDrafting, line2), Doc, "集水坑", new Color(0, 255, 0), -1);

                                transaction.Commit();
                            }

                            // The caption is centred 1 unit above the tick's midpoint and turned
                            // to the tick's direction.
                            TextNote textNote = JtText.CreateCenterTextNode(Doc, JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(line2), XYZ.BasisY, 1), "排入集水坑", viewDrafting, textNoteType);

                            RotatingMember(textNote, JtXYZ.GetVertical(legalPoint)[0], JtXYZ.GetNormal(textNote.BaseDirection));
                        }
                    }

                    // Each drawn drain group moves the origin 10 units right and resets Y to 0.
                    cubePoint1 = new XYZ(cubePoint1.X + 10, 0, cubePoint1.Z);
                }

                //提示与软管连接的地漏
                if (flexDrains != null && flexDrains.Count != 0)
                {
                    // Drains left out for flexible pipe are reported in one dialog, then selected
                    // and shown in the active view.
                    List<ElementId> flexDrainIds = new List<ElementId>();

                    foreach (FamilyInstance flexDrain in flexDrains)
                    {
                        flexDrainIds.Add(flexDrain.Id);
                    }

                    JtTaskDialog.Show(TaskDialog, "以下亮显地漏与软管连接 未生成轴测图");

                    UIDoc.Selection.SetElementIds(flexDrainIds);

                    UIDoc.ShowElements(flexDrainIds);
                }
            }
            catch (Exception e)
            {
                // A failure here ends the whole waste pass; groups already drawn stay in the view,
                // since each of their transactions has committed.
                JtString.AddLine(ErrorMessage, JtException.ExceptionMessage(e));
                JtString.AddLine(UserMessage, "废水轴测图创建失败");
            }


            //消防轴测图

            try
            {
                // The hydrant pass runs inside one transaction group whose many small transactions
                // are committed together at the end. Its sources are mechanical-equipment families
                // named 水泵接合器 whose 系统名称 contains XHS.
                using (TransactionGroup transactionGroup = new TransactionGroup(Doc, "创建"))
                {
                    transactionGroup.Start();

                    List<FamilyInstance> familyInstances = JtFilter.GetElementsByClassAndCategory<FamilyInstance>(Doc, BuiltInCategory.OST_MechanicalEquipment).Where(x => x.Symbol.FamilyName.Contains("水泵接合器")).Where(x => JtElement.GetParameter(x, "系统名称").AsString() != null && JtElement.GetParameter(x, "系统名称").AsString().Contains("XHS")).ToList();

                    // With no connector marked XHS, the command reports the earlier sections' errors
                    // and returns here; the group is disposed without being committed.
                    if (familyInstances.Count == 0)
                    { ErrorOutput(); return Result.Succeeded; }

                    // Only floor plans named with 给排水出图 whose generating level is at or below
                    // elevation 0 are used, highest level first, so viewPlan is the highest such
                    // plan; an empty list makes the index below throw, and the pass ends in its
                    // catch.
                    List<ViewPlan> viewPlans = JtFilter.GetElementsByClassAndCategory<ViewPlan>(Doc, BuiltInCategory.OST_Views).Where(x => x.ViewType == ViewType.FloorPlan && x.Name.Contains("给排水出图") && x.GenLevel != null && x.GenLevel.Elevation <= 0).OrderByDescending(x => x.GenLevel.Elevation).ToList();

                    ViewPlan viewPlan = viewPlans[0];

                    // allids holds, per plan in the same order, the integer ids of hydrant-system
                    // pipes and fittings (系统类型 containing 消火栓) and of hydrant or extinguisher
                    // devices that each plan's view filter returns; these lists decide what is
                    // drawn.
                    List<List<int>> allids = new List<List<int>>();

                    for (int i = 0; i < viewPlans.Count; i++)
                    {
                        var iFirePipeIds = new List<int>();

                        var pipes = JtFilter.GetElementsByClassAndCategory<Pipe>(Doc, BuiltInCategory.OST_PipeCurves, viewPlans[i].Id).Where(x => JtElement.GetParameter(x, "系统类型") != null && JtElement.GetParameter(x, "系统类型").AsValueString().Contains("消火栓")).ToList();

                        var instances = JtFilter.GetElementsByClassAndCategory<FamilyInstance>(Doc, BuiltInCategory.OST_PipeFitting, viewPlans[i].Id).Where(x => JtElement.GetParameter(x, "系统类型") != null && JtElement.GetParameter(x, "系统类型").AsValueString().Contains("消火栓")).ToList();

                        var valve = JtFilter.GetElementsByClassAndCategory<FamilyInstance>(Doc, BuiltInCategory.OST_FireAlarmDevices, viewPlans[i].Id).Where(x => x.Symbol.FamilyName.Contains("灭火器") || x.Symbol.FamilyName.Contains("消火栓")).ToList();

                        iFirePipeIds.AddRange(pipes.Select(x => x.Id.IntegerValue).ToList());
                        iFirePipeIds.AddRange(instances.Select(x => x.Id.IntegerValue).ToList());
                        iFirePipeIds.AddRange(valve.Select(x => x.Id.IntegerValue).ToList());

                        allids.Add(iFirePipeIds);

                    }

                    // A second drafting view receives the hydrant diagram and is made the active
                    // view.
                    ViewDrafting viewDrafting1 = ViewUtil.ViewDraftingCreate(Doc, 100, "消防管道轴测图", "给排水", "给排水");

                    UIDoc.ActiveView = viewDrafting1;

                    // Each pump adapter gets its own diagram. Pipe and fitting lines go into
                    // lines1 and hydrant, extinguisher and valve symbol positions into
                    // instancePoint; these are drawn only after the whole chain has been walked
                    // and adjusted.
                    for (int i = 0; i < familyInstances.Count; i++)
                    {
                        //获得所有消防屏管道
                        List<Line> lines1 = new List<Line>();

                        //获得所有消火栓，灭火器、蝶阀注释存储
                        Dictionary<XYZ, string> instancePoint = new Dictionary<XYZ, string>();

                        //存储所有三通点
                        List<PipeFittingsinfo> pipeFittingsinfos = new List<PipeFittingsinfo>();


                        //获得最近公共管道
                        Line baseLine = null;

                        //绘图点
                        XYZ LevelXYZ = null;

                        Level level = Doc.GetElement(familyInstances[i].LevelId) as Level;

                        List<int> visibleIds = new List<int>();

                        // Visibility depends on the adapter's level: an adapter on the highest
                        // plan's level may draw elements from every plan, any other adapter leaves
                        // out the ids of the first plan. Example: with plans at 0, -4 and -8, an
                        // adapter on level 0 uses ids from all three, one elsewhere only those
                        // from -4 and -8.
                        if (viewPlan.GenLevel.Id.IntegerValue == level.Id.IntegerValue)
                        {
                            for (int z = 0; z < allids.Count; z++)
                            {
                                visibleIds.AddRange(allids[z]);
                            }
                        }
                        else
                        {
                            for (int z = 1; z < allids.Count; z++)
                            {
                                visibleIds.AddRange(allids[z]);
                            }
                        }

                        //获得连接对象
                        List<Connector> cons = familyInstances[i].MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList();

                        // The adapter's first connector starts the trace, and the first entry of
                        // the returned chain anchors the diagram.
                        Connector connector2 = cons.First();

                        //获得消火栓连接对象管道
                        List<ParentPipe> parentPipes2 = CommonUtil.MainGetConnectorPipe(connector2, new List<ParentPipe>());

                        for (int j = 0; j < parentPipes2.Count; j++)
                        {
                            if (j == 0)
                            {
                                // The first chain element must be a FamilyInstance; its first
                                // connector origin, in model coordinates, is used directly as the
                                // sheet start, so this diagram lies where the element lies in the
                                // model rather than at cubePoint1.
                                FamilyInstance instance2 = parentPipes2[j].Element as FamilyInstance;

                                XYZ xYZ1 = instance2.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList()[0].Origin;

                                // The adapter symbol is placed there, with a leader 3 units up and
                                // 10 units left and the caption 地上式水泵接合器 0.7 units above the
                                // leader's midpoint.
                                CreateValveAnnotation("水泵接合器注释族", xYZ1, viewDrafting1);

                                Line line1 = Line.CreateBound(xYZ1, JtXYZ.GetExtendPoint(xYZ1, XYZ.BasisY, 3));

                                JtDocument.CreateCurveByLines(Doc, line1, viewDrafting1, "水泵接合器", new Color(0, 255, 0), -1);

                                line1 = Line.CreateBound(line1.GetEndPoint(1), JtXYZ.GetExtendPoint(line1.GetEndPoint(1), -XYZ.BasisX, 10));

                                JtDocument.CreateCurveByLines(Doc, line1, viewDrafting1, "水泵接合器", new Color(0, 255, 0), -1);

                                //创建文字
                                JtText.CreateCenterTextNode(Doc, JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(line1), XYZ.BasisY, 0.7), "地上式水泵接合器", viewDrafting1, textNoteType);

                                LevelXYZ = xYZ1;

                                PipeFittingsinfo pipeFittingsinfo = new PipeFittingsinfo();

                                pipeFittingsinfo.PipeFittings = parentPipes2[j];

                                // The start point maps to itself, so a pipe that Gwtfuji assigns
                                // to this first entry begins exactly at the anchor.
                                pipeFittingsinfo.model_Drawing.Add(xYZ1, xYZ1);

                                pipeFittingsinfos.Add(pipeFittingsinfo);
                            }
                            else
                            {
                                //获得连接管件

                                Element element = parentPipes2[j].Element;

                                if (element is Pipe pipe)
                                {
                                    //绘制一加线
                                    Line line = JtCurve.GetLine(JtElement.GetCurve(pipe));

                                    //获得线点
                                    List<XYZ> xYZs = new List<XYZ>
                                    {
                                        JtElement.GetCurve(pipe).GetEndPoint(0),
                                        JtElement.GetCurve(pipe).GetEndPoint(1)
                                    };

                                    XYZ legalPoint = JtXYZ.GetNormal(JtCurve.GetLine(JtElement.GetCurve(pipe)).Direction);

                                    //存储弯头偏移后坐标
                                    PipeFittingsinfo fittingsinfo = Gwtfuji(pipeFittingsinfos, pipe);

                                    // The stored connector of the owning fitting nearest to this
                                    // pipe's end point 1 supplies the sheet start, and its model
                                    // point orients the direction below.
                                    Dictionary<XYZ, XYZ> xyz_Conns = fittingsinfo.model_Drawing.OrderBy(x => x.Key.DistanceTo(JtElement.GetCurve(pipe).GetEndPoint(1))).ToDictionary(k => k.Key, v => v.Value);

                                    XYZ startpoint = xyz_Conns.FirstOrDefault().Value;


                                    // The direction recomputed here points away from that stored
                                    // connector and replaces the one taken from the pipe's raw
                                    // direction.
                                    legalPoint = GetStandardVector(xYZs, xyz_Conns.FirstOrDefault().Key);


                                    // Hydrant pipes are drawn at their model length.
                                    baseLine = Line.CreateBound(startpoint, JtXYZ.GetExtendPoint(startpoint, legalPoint, line.Length));


                                    //创建立管
                                    bool isLine = false;

                                    Line line1 = null;

                                    // Only pipes whose id came from an allowed plan go into
                                    // lines1. A vertical run (sheet direction ±Y within 0.00001)
                                    // longer than 10000 mm is cut to 10000 mm from its lower end.
                                    // Example: a 25 m riser from Y=0 to Y=82.02 ft becomes a line
                                    // from Y=0 to about Y=32.81 ft.
                                    if (visibleIds.Contains(pipe.Id.IntegerValue))
                                    {
                                        if (Math.Abs(Math.Abs(baseLine.Direction.Y) - 1) < 0.00001)
                                        {
                                            if (JtUnitConversion.FootToMm(baseLine.Length) > 10000)
                                            {
                                                List<XYZ> xyzs1 = new List<XYZ> { baseLine.GetEndPoint(0), baseLine.GetEndPoint(1) };

                                                xyzs1 = xyzs1.OrderByDescending(x => x.Y).ToList();

                                                XYZ startXYZ2 = JtXYZ.GetExtendPoint(xyzs1[0], new XYZ(0, -1, 0), baseLine.Length - JtUnitConversion.MmToFoot(10000));

                                                line1 = Line.CreateBound(xyzs1[1], startXYZ2);
                                            }
                                        }

                                        if (line1 != null)
                                        {
                                            lines1.Add(line1);
                                        }
                                        else
                                        {
                                            lines1.Add(baseLine);
                                        }
                                        // isLine marks a pipe that will be drawn and gates its
                                        // diameter label further down.
                                        isLine = true;
                                    }

                                    // LevelXYZ becomes the pipe end that coincides with the stored
                                    // connector, the reference used to order the next fitting's
                                    // connectors.
                                    foreach (var item in xYZs)
                                    {
                                        //如果线点与弯头坐标一致
                                        if (JtXYZ.IsEqual(item, xyz_Conns.FirstOrDefault().Key, 0.001))
                                        {
                                            LevelXYZ = item;

                                            break;
                                        }
                                    }
                                    // A drawn pipe with nothing after it in the chain, for which
                                    // PipeUtils.GetNoConnectedCon returns a connector, gets a
                                    // ring-main marker: a break symbol at its end, a 2-unit
                                    // extension, a 7-unit perpendicular leg and the caption
                                    // 接车库消火栓环网 half a unit along the pipe direction from that
                                    // leg's midpoint.
                                    if (parentPipes2[j].SubParentPipes == null || parentPipes2[j].SubParentPipes.Count == 0)
                                    {
                                        if (visibleIds.Contains(pipe.Id.IntegerValue))
                                        {

                                            //获得是否环网父节点
                                            var networkParent = PipeUtils.GetNoConnectedCon(pipe);

                                            if (networkParent != null)
                                            {
                                                CreateValveAnnotation("管道延伸波浪线-注释族-DF", baseLine.GetEndPoint(1), viewDrafting1);

                                                Line line2 = Line.CreateBound(baseLine.GetEndPoint(1), JtXYZ.GetExtendPoint(baseLine.GetEndPoint(1), baseLine.Direction, 2));

                                                Line line3 = Line.CreateBound(line2.GetEndPoint(1), JtXYZ.GetExtendPoint(line2.GetEndPoint(1), JtXYZ.GetVertical(baseLine.Direction)[0], 7));

                                                using (Transaction transaction = new Transaction(Doc, "创建"))
                                                {
                                                    transaction.Start();

                                                    JtDetailCurve.SetLineColor(Doc.Create.NewDetailCurve(viewDrafting1, line2), Doc, "车库环网", new Color(0, 255, 0), -1);
                                                    JtDetailCurve.SetLineColor(Doc.Create.NewDetailCurve(viewDrafting1, line3), Doc, "车库环网", new Color(0, 255, 0), -1);

                                                    transaction.Commit();
                                                }

                                                var textNote = JtText.CreateCenterTextNode(Doc, JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(line3), baseLine.Direction, 0.5), "接车库消火栓环网", viewDrafting1, textNoteType);

                                                RotatingMember(textNote, -line3.Direction, JtXYZ.GetNormal(textNote.BaseDirection));
                                            }
                                        }
                                    }

                                    //最后绘制 立管标注
                                    if (Math.Abs(Math.Abs(legalPoint.Y) - 1) < 0.00001)
                                    {
                                        // A vertical pipe gets a riser label only when its
                                        // reference level is the highest plan's level and it is
                                        // drawn: a break symbol at the upper end of the drawn
                                        // line, the shortened one if cut, a leader 2 units up and
                                        // 2 right, and its 管道名称 text 1 unit above the leader when
                                        // that parameter exists.
                                        Level level1 = pipe.ReferenceLevel;

                                        if (level1.Id.IntegerValue == viewPlan.GenLevel.Id.IntegerValue)
                                        {
                                            //绘制立管
                                            if (visibleIds.Contains(pipe.Id.IntegerValue))
                                            {
                                                FamilySymbol familyType = LoadAnnotationFamily(Doc, "管道延伸波浪线-注释族-DF");

                                                Line markLine = null;

                                                //如果修改过
                                                if (line1 != null)
                                                {
                                                    markLine = line1;
                                                }
                                                else
                                                {
                                                    markLine = baseLine;
                                                }

                                                var markLineEnds = new List<XYZ>() { markLine.GetEndPoint(0), markLine.GetEndPoint(1) };

                                                markLineEnds = markLineEnds.OrderByDescending(x => x.Y).ToList();

                                                Line line2 = Line.CreateBound(markLineEnds[0], JtXYZ.GetExtendPoint(markLineEnds[0], XYZ.BasisY, 2));

                                                Line line3 = Line.CreateBound(line2.GetEndPoint(1), JtXYZ.GetExtendPoint(line2.GetEndPoint(1), XYZ.BasisX, 2));

                                                using (Transaction transaction = new Transaction(Doc, "创建"))
                                                {
                                                    transaction.Start();

                                                    Doc.Create.NewFamilyInstance(markLineEnds[0], familyType, viewDrafting1);

                                                    JtDetailCurve.SetLineColor(Doc.Create.NewDetailCurve(viewDrafting1, line2), Doc, "立管标注", new Color(0, 255, 0), -1);
                                                    JtDetailCurve.SetLineColor(Doc.Create.NewDetailCurve(viewDrafting1, line3), Doc, "立管标注", new Color(0, 255, 0), -1);

                                                    transaction.Commit();
                                                }

                                                Element e = pipe;
                                                //创建文字

                                                if (JtElement.GetParameter(e, "管道名称") != null)
                                                {
                                                    string pipelineName = JtElement.GetParameter(e, "管道名称").AsString();

                                                    JtText.CreateCenterTextNode(Doc, JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(line3), XYZ.BasisY, 1), pipelineName, viewDrafting1, textNoteType);
                                                }

                                            }
                                        }
                                    }

                                    //创建管径文字
                                    if (baseLine.Length > 1 && isLine)
                                    {
                                        // Drawn pipes whose full sheet line exceeds 1 unit get a
                                        // DN label at the midpoint of the line actually drawn,
                                        // which for a cut riser is the shortened one.
                                        Line baseLine2 = null;

                                        if (line1 != null)
                                        {
                                            baseLine2 = line1;
                                        }
                                        else
                                        {
                                            baseLine2 = baseLine;
                                        }

                                        string diameter = "DN" + JtElement.GetParameter(pipe, "直径").AsValueString().Replace("mm", "");

                                        TextNote textNote = JtText.CreateCenterTextNode(Doc, JtCurve.GetEvaluate(baseLine2), diameter, viewDrafting1, textNoteType);

                                        RotatingMember(textNote, legalPoint, JtXYZ.GetNormal(textNote.BaseDirection));
                                    }
                                }

                                // Fittings and devices are handled for every chain element after
                                // the first. Whether drawn or not, they store their outlet sheet
                                // points, so later pipes still start at the right place when the
                                // fitting itself is hidden.
                                FamilyInstance instance3 = parentPipes2[j].Element as FamilyInstance;

                                if (instance3 != null)
                                {
                                    //最近点
                                    XYZ newReXYZ = JtElement.GetPoint(instance3);

                                    var connectors1 = instance3.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Select(x => x.Origin).ToList();

                                    // Connectors are ordered nearest to LevelXYZ first, so
                                    // connectors1[0] is treated as the inlet.
                                    connectors1 = connectors1.OrderBy(x => x.DistanceTo(LevelXYZ)).ToList();

                                    //弯头
                                    if (instance3.Symbol.FamilyName.Contains("弯头"))
                                    {
                                        //平线
                                        XYZ vector1 = GetStandardVector(JtXYZ.GetVector(connectors1[0], newReXYZ));

                                        //竖线
                                        XYZ vector2 = GetStandardVector(JtXYZ.GetVector(newReXYZ, connectors1[1]));

                                        //绘制平线与竖线
                                        Line line1 = Line.CreateBound(baseLine.GetEndPoint(1), JtXYZ.GetExtendPoint(baseLine.GetEndPoint(1), vector1, connectors1[0].DistanceTo(newReXYZ)));
                                        Line line2 = Line.CreateBound(line1.GetEndPoint(1), JtXYZ.GetExtendPoint(line1.GetEndPoint(1), vector2, connectors1[1].DistanceTo(newReXYZ)));

                                        // The elbow is built with the same two legs as in the
                                        // waste pass; its legs join lines1 only when the elbow is
                                        // visible, but the outlet mapping is stored either way.
                                        if (visibleIds.Contains(instance3.Id.IntegerValue))
                                        {
                                            lines1.Add(line1);
                                            lines1.Add(line2);
                                        }

                                        PipeFittingsinfo pipeFittingsinfo1 = new PipeFittingsinfo();

                                        pipeFittingsinfo1.PipeFittings = parentPipes2[j];

                                        pipeFittingsinfo1.model_Drawing.Add(connectors1[1], line2.GetEndPoint(1));

                                        pipeFittingsinfos.Add(pipeFittingsinfo1);
                                    }
                                    //三通
                                    else if (instance3.Symbol.FamilyName.Contains("三通"))
                                    {
                                        //获得横线距离
                                        double horizontalDistance = connectors1[0].DistanceTo(newReXYZ);

                                        //获得与XYZ方向一致的矢量
                                        XYZ normal = JtXYZ.GetNormal(JtXYZ.GetVector(connectors1[0], newReXYZ));

                                        //获得另外两个矢量
                                        XYZ vector1 = JtXYZ.GetNormal(JtXYZ.GetVector(connectors1[1], newReXYZ));

                                        // normal is the inlet direction, vector1 and vector2 the
                                        // directions between the other two connectors and the
                                        // centre; horizontalDistance, the inlet-to-centre length,
                                        // serves as the length of every tee leg.
                                        XYZ vector2 = JtXYZ.GetNormal(JtXYZ.GetVector(connectors1[2], newReXYZ));

                                        XYZ pp = null;

                                        bool iEqually = false;

                                        // iEqually selects the run-plus-branch layout from the
                                        // outlets' coordinates, compared after JtMath.SubDouble
                                        // with 6: outlets at different heights qualify unless they
                                        // share X and Y to 5 decimals; at equal height they
                                        // qualify only when both X and Y differ. pp is then
                                        // connectors1[2] when connectors1[1]'s direction toward
                                        // the centre matches the reversed inlet direction within
                                        // 0.01, otherwise connectors1[1].
                                        if (JtMath.SubDouble(connectors1[1].Z, 6) != JtMath.SubDouble(connectors1[2].Z, 6))
                                        {

                                            if (!(JtMath.IsEquals(connectors1[1].X, connectors1[2].X, 5) && JtMath.IsEquals(connectors1[1].Y, connectors1[2].Y, 5)))
                                            {
                                                iEqually = true;

                                                if (JtXYZ.IsVectorsEqual(normal.Negate(), vector1, false, 0.01))
                                                {
                                                    pp = connectors1[2];
                                                }
                                                else
                                                {
                                                    pp = connectors1[1];
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (JtMath.SubDouble(connectors1[1].X, 6) != JtMath.SubDouble(connectors1[2].X, 6) && JtMath.SubDouble(connectors1[1].Y, 6) != JtMath.SubDouble(connectors1[2].Y, 6))
                                            {
                                                iEqually = true;

                                                if (JtXYZ.IsVectorsEqual(normal.Negate(), vector1, false, 0.01))
                                                {
                                                    pp = connectors1[2];
                                                }
                                                else
                                                {
                                                    pp = connectors1[1];
                                                }
                                            }
                                        }

                                        XYZ xYZ1 = GetStandardVector(normal);

                                        PipeFittingsinfo pipeFittingsinfo1 = new PipeFittingsinfo();

                                        pipeFittingsinfo1.PipeFittings = parentPipes2[j];

                                        if (iEqually)
                                        {

                                            // Run-plus-branch layout: a run line of twice
                                            // horizontalDistance continuing the pipe, and a line
                                            // of horizontalDistance from its midpoint toward pp.
                                            // pp maps to the end of that branch line and the other
                                            // outlet to the end of the run line.
                                            Line line1 = Line.CreateBound(baseLine.GetEndPoint(1), JtXYZ.GetExtendPoint(baseLine.GetEndPoint(1), xYZ1, horizontalDistance * 2));


                                            XYZ v1 = null;

                                            if (JtXYZ.IsEqual(pp, connectors1[1], 0.001))
                                            {
                                                v1 = GetStandardVector(vector1);
                                            }
                                            else
                                            {
                                                v1 = GetStandardVector(vector2);
                                            }

                                            Line line2 = Line.CreateBound(JtCurve.GetEvaluate(line1), JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(line1), v1.Negate(), horizontalDistance));

                                            if (visibleIds.Contains(instance3.Id.IntegerValue))
                                            {
                                                lines1.Add(line1);
                                                lines1.Add(line2);
                                            }

                                            if (JtXYZ.IsEqual(pp, connectors1[1], 0.001))
                                            {
                                                pipeFittingsinfo1.model_Drawing.Add(connectors1[1], line2.GetEndPoint(1));
                                                pipeFittingsinfo1.model_Drawing.Add(connectors1[2], line1.GetEndPoint(1));
                                            }
                                            else
                                            {
                                                pipeFittingsinfo1.model_Drawing.Add(connectors1[1], line1.GetEndPoint(1));
                                                pipeFittingsinfo1.model_Drawing.Add(connectors1[2], line2.GetEndPoint(1));
                                            }


                                        }
                                        else
                                        {
                                            // Otherwise the inlet leg is drawn and two legs of
                                            // horizontalDistance leave its end along the two
                                            // outlets' standardised directions, each outlet mapped
                                            // to the end of its own leg.
                                            Line line1 = Line.CreateBound(baseLine.GetEndPoint(1), JtXYZ.GetExtendPoint(baseLine.GetEndPoint(1), xYZ1, horizontalDistance));

                                            xYZ1 = GetStandardVector(vector1);

                                            Line line3 = Line.CreateBound(line1.GetEndPoint(1), JtXYZ.GetExtendPoint(line1.GetEndPoint(1), xYZ1, horizontalDistance));

                                            xYZ1 = GetStandardVector(vector2);

                                            Line line2 = Line.CreateBound(line1.GetEndPoint(1), JtXYZ.GetExtendPoint(line1.GetEndPoint(1), xYZ1, horizontalDistance));

                                            if (visibleIds.Contains(instance3.Id.IntegerValue))
                                            {
                                                JtDocument.CreateCurveByLines(Doc, line1, viewDrafting1, "XH", new Color(255, 0, 0), -1);

                                                lines1.Add(line1);
                                                lines1.Add(line3);
                                                lines1.Add(line2);
                                            }

                                            pipeFittingsinfo1.model_Drawing.Add(connectors1[1], line2.GetEndPoint(1));
                                            pipeFittingsinfo1.model_Drawing.Add(connectors1[2], line3.GetEndPoint(1));

                                        }

                                        pipeFittingsinfos.Add(pipeFittingsinfo1);

                                        // The tee centre becomes the ordering reference for what
                                        // follows.
                                        LevelXYZ = newReXYZ;
                                    }
                                    //消火栓或灭火器
                                    else if (instance3.Symbol.FamilyName.Contains("消火栓") || instance3.Symbol.FamilyName.Contains("灭火器"))
                                    {
                                        // Hydrants and extinguishers draw no lines; a visible one
                                        // only records its symbol at the end of the current pipe
                                        // line, to be placed after DealWithParallel may have moved
                                        // it.
                                        if (visibleIds.Contains(instance3.Id.IntegerValue))
                                        {
                                            instancePoint.Add(baseLine.GetEndPoint(1), "消火栓-注释族");
                                        }
                                    }
                                    //蝶阀
                                    else if (instance3.Symbol.FamilyName.Contains("蝶阀"))
                                    {
                                        // A butterfly valve advances the chain by its
                                        // connector-to-connector length in the standardised
                                        // inlet-to-outlet direction, and a visible one gets its
                                        // symbol at the current pipe end.
                                        XYZ xYZ1 = GetStandardVector(JtXYZ.GetVector(connectors1[0], connectors1[1]));

                                        Line line1 = Line.CreateBound(baseLine.GetEndPoint(1), JtXYZ.GetExtendPoint(baseLine.GetEndPoint(1), xYZ1, connectors1[0].DistanceTo(connectors1[1])));

                                        PipeFittingsinfo pipeFittingsinfo1 = new PipeFittingsinfo();

                                        pipeFittingsinfo1.PipeFittings = parentPipes2[j];

                                        pipeFittingsinfo1.model_Drawing.Add(connectors1[1], line1.GetEndPoint(1));

                                        pipeFittingsinfos.Add(pipeFittingsinfo1);

                                        if (visibleIds.Contains(instance3.Id.IntegerValue))
                                        {
                                            FamilyInstance instance1 = CreateValveAnnotation("蝶阀-注释族(给水专用)-DF", baseLine.GetEndPoint(1), viewDrafting1);

                                            instancePoint.Add(baseLine.GetEndPoint(1), "蝶阀-注释族(给水专用)-DF");
                                        }
                                    }
                                    //过渡件
                                    else if (instance3.Symbol.FamilyName.Contains("过渡件"))
                                    {
                                        // A transition piece keeps its raw model direction from
                                        // connectors1[0] to connectors1[1], without
                                        // GetStandardVector.
                                        XYZ normal = JtXYZ.GetNormal(Line.CreateBound(connectors1[0], connectors1[1]).Direction);

                                        PipeFittingsinfo pipeFittingsinfo1 = null;

                                        // Looks for an earlier fitting that lists this transition
                                        // among its SubParentPipes; with no break the last match
                                        // wins. When found, the transition starts at that
                                        // fitting's stored sheet point whose model connector is
                                        // nearest to connectors1[1]; otherwise it continues from
                                        // the end of the current pipe line.
                                        foreach (var pipeFittingsinfo in pipeFittingsinfos)
                                        {
                                            foreach (var parentPipe in pipeFittingsinfo.PipeFittings.SubParentPipes)
                                            {
                                                if (JtElementId.IsEquals(parentPipe.Element.Id, instance3.Id))
                                                {
                                                    pipeFittingsinfo1 = pipeFittingsinfo;
                                                }
                                            }

                                        }
                                        if (pipeFittingsinfo1 != null)
                                        {

                                            var items = pipeFittingsinfo1.model_Drawing.OrderBy(x => x.Key.DistanceTo(connectors1[1])).ToDictionary(k => k.Key, v => v.Value);

                                            XYZ equivalentPoint = items.FirstOrDefault().Value;

                                            var line1 = Line.CreateBound(equivalentPoint, JtXYZ.GetExtendPoint(equivalentPoint, normal, connectors1[0].DistanceTo(connectors1[1])));

                                            PipeFittingsinfo pipeFittingsinfo2 = new PipeFittingsinfo();

                                            pipeFittingsinfo2.PipeFittings = parentPipes2[j];

                                            pipeFittingsinfo2.model_Drawing.Add(connectors1[1], line1.GetEndPoint(1));

                                            pipeFittingsinfos.Add(pipeFittingsinfo2);

                                            if (visibleIds.Contains(instance3.Id.IntegerValue))
                                            {
                                                JtDocument.CreateCurveByLines(Doc, line1, viewDrafting1, "XH", new Color(255, 0, 0), -1);

                                                // For a visible transition LevelXYZ takes the sheet
                                                // end point of its line.
                                                LevelXYZ = line1.GetEndPoint(1);
                                            }
                                        }
                                        else
                                        {
                                            var line1 = Line.CreateBound(baseLine.GetEndPoint(1), JtXYZ.GetExtendPoint(baseLine.GetEndPoint(1), normal, connectors1[0].DistanceTo(connectors1[1])));

                                            PipeFittingsinfo pipeFittingsinfo2 = new PipeFittingsinfo();

                                            pipeFittingsinfo2.PipeFittings = parentPipes2[j];

                                            pipeFittingsinfo2.model_Drawing.Add(connectors1[1], line1.GetEndPoint(1));

                                            pipeFittingsinfos.Add(pipeFittingsinfo2);

                                            if (visibleIds.Contains(instance3.Id.IntegerValue))
                                            {

                                                JtDocument.CreateCurveByLines(Doc, line1, viewDrafting1, "XH", new Color(255, 0, 0), -1);

                                                LevelXYZ = line1.GetEndPoint(1);
                                            }
                                        }
                                    }
                                    //截止阀
                                    else if (instance3.Symbol.FamilyName.Contains("截止阀"))
                                    {
                                        // A stop valve only advances the chain: its outlet maps to
                                        // the end of a segment as long as its connector distance,
                                        // and nothing is drawn for it.
                                        XYZ xYZ1 = GetStandardVector(JtXYZ.GetVector(connectors1[0], connectors1[1]));

                                        Line line1 = Line.CreateBound(baseLine.GetEndPoint(1), JtXYZ.GetExtendPoint(baseLine.GetEndPoint(1), xYZ1, connectors1[0].DistanceTo(connectors1[1])));

                                        PipeFittingsinfo pipeFittingsinfo1 = new PipeFittingsinfo();

                                        pipeFittingsinfo1.PipeFittings = parentPipes2[j];

                                        pipeFittingsinfo1.model_Drawing.Add(connectors1[1], line1.GetEndPoint(1));

                                        pipeFittingsinfos.Add(pipeFittingsinfo1);
                                    }
                                }
                            }
                        }

                        // Before drawing, collinear pieces that meet end to end are merged, then
                        // each line is checked against near-overlapping parallels.
                        List<Curve> curves = lines1.Cast<Curve>().ToList();

                        curves = Collinear(curves);

                        //处理重复注释
                        for (int p = 0; p < curves.Count; p++)
                        {
                            // DealWithParallel may replace entries of curves and move keys of
                            // instancePoint, so later indices see the adjusted geometry.
                            DealWithParallel(ref curves, ref instancePoint, p);
                        }

                        foreach (var item in curves)
                        {
                            // The merged and separated lines are drawn in the style XH in red.
                            JtDocument.CreateCurveByLines(Doc, item, viewDrafting1, "XH", new Color(255, 0, 0), -1);
                        }

                        //创建注释
                        foreach (KeyValuePair<XYZ, string> item in instancePoint)
                        {
                            // Symbols are placed at their final, possibly moved, positions.
                            FamilyInstance instance2 = CreateValveAnnotation(item.Value, item.Key, viewDrafting1);
                        }

                    }

                    // Committing the group keeps everything drawn for all adapters; an exception
                    // skips this call.
                    transactionGroup.Commit();
                }
            }
            catch (Exception e)
            {
                JtString.AddLine(ErrorMessage, JtException.ExceptionMessage(e));
                JtString.AddLine(UserMessage, "消防轴测图创建失败");
            }

            ErrorOutput();

            return Result.Succeeded;
        }


        /// <summary>
        /// 邻近直线方法
        /// </summary>
        /// <param name="curveList"></param>
        /// <param name="instancePoint"></param>
        /// <param name="ii"></param>
        public void DealWithParallel(ref List<Curve> curveList, ref Dictionary<XYZ, string> instancePoint, int ii)
        {
            // Compares the line at index ii with every line in the list. A pair is crowded when
            // the lines are parallel, WaterLine.GetOverlappingLine2 finds an overlap and their
            // distance is under 40 mm; the shorter line (line2 on a tie) is then shifted 70 mm
            // sideways together with the lines that end on it and the symbols lying on it.
            for (int i = 0; i < curveList.Count; i++)
            {
                // line1 is re-read on every pass because an earlier pass may already have replaced
                // slot ii with a moved line.
                var line1 = curveList[ii] as Line;

                Curve curve = curveList[i];

                // A line equal to the reference within 0.01, the reference itself included, is not
                // compared.
                if (JtCurve.IsEqual(curveList[ii], curve, 0.01))
                    continue;

                Line line2 = curve as Line;

                if (JtLine.IsParallel(line1, line2) && WaterLine.GetOverlappingLine2(line1, line2) != null)

                {
                    if (JtLine.GetDistance(line1, line2) < JtUnitConversion.MmToFoot(40))
                    {
                        Line tempLine = null;

                        if (line1.Length < line2.Length)
                        {
                            tempLine = line1;
                        }
                        else
                        {
                            tempLine = line2;
                        }

                        // Lines with an end point on tempLine, other than line1 and tempLine, are
                        // attached to it; they are rebuilt later so they still meet the shifted
                        // line.
                        List<Curve> curves1 = curveList.Where(x => (JtXYZ.IsInLine(x.GetEndPoint(0), tempLine, true) || JtXYZ.IsInLine(x.GetEndPoint(1), tempLine, true)) && !JtCurve.IsEqual(x, line1, 0.01) && !JtCurve.IsEqual(x, tempLine, 0.01)).ToList();

                        // Symbols lying on tempLine move with it.
                        Dictionary<XYZ, string> dict = instancePoint.Where(x => JtXYZ.IsInLine(x.Key, tempLine, true)).ToDictionary(x => x.Key, v => v.Value);

                        // o is the second perpendicular JtXYZ.GetVertical returns for the line
                        // direction; every moved part goes 70 mm along it.
                        XYZ o = JtXYZ.GetVertical(JtXYZ.GetNormal(tempLine.Direction))[1];

                        // The slot is looked up by reference before moving, because JtLine.Move
                        // yields a new line that is written back into the same slot.
                        int tempLineIndex = curveList.IndexOf(tempLine);

                        tempLine = JtLine.Move(tempLine, o, JtUnitConversion.MmToFoot(70));

                        curveList[tempLineIndex] = tempLine;

                        List<XYZ> points = new List<XYZ>();

                        #region 线处理

                        if (curves1 != null && curves1.Count != 0)
                        {
                            foreach (var item in curves1)
                            {
                                // Each attached line is rebuilt from its intersection with the
                                // shifted line, found by JtCurve.GetInsterPoint, to whichever of
                                // its own end points lies farther from that intersection, so it
                                // now stops at the shifted line; the intersection is kept as a
                                // point the shifted line must reach.
                                int v = curveList.IndexOf(item);
                                Line line = item as Line;
                                //交点
                                XYZ xYZ1 = JtCurve.GetInsterPoint(tempLine, line, true).FirstOrDefault();

                                List<XYZ> iXYZs = new List<XYZ>
                                {
                                    item.GetEndPoint(0),
                                    item.GetEndPoint(1)
                                };

                                XYZ xYZ2 = WaterXyz.GetFarPointByPoint(xYZ1, iXYZs);

                                line = Line.CreateBound(xYZ1, xYZ2);

                                curveList[v] = line;

                                points.Add(xYZ1);
                            }
                        }

                        #endregion

                        #region 处理标记

                        if (dict != null && dict.Count != 0)
                        {
                            foreach (var item in dict)
                            {
                                XYZ movedPoint = item.Key;

                                // An entry is removed and re-added under the moved point, since a
                                // dictionary key cannot change in place; dict is a separate copy,
                                // so changing instancePoint does not disturb the loop over dict.
                                instancePoint.Remove(item.Key);

                                movedPoint = JtXYZ.GetExtendPoint(item.Key, o, JtUnitConversion.MmToFoot(70));

                                instancePoint.Add(movedPoint, item.Value);

                                points.Add(movedPoint);
                            }
                        }

                        #endregion

                        #region 重新生成父级线

                        // The shifted line is rebuilt from the collected points: with one point it
                        // runs from that point to the farther end of the shifted line, with two it
                        // spans between them, with more it spans the farthest pair from
                        // getFarPoints; with none the plain 70 mm shift stays. Example: points at
                        // 0, 2 and 5 along the line give a line from 0 to 5.
                        if (points.Count == 1)
                        {
                            List<XYZ> iXyzs1 = new List<XYZ>
                                {
                                    tempLine.GetEndPoint(0),
                                    tempLine.GetEndPoint(1)
                                };

                            XYZ xYZ1 = points.FirstOrDefault();

                            XYZ xYZ2 = WaterXyz.GetFarPointByPoint(xYZ1, iXyzs1);

                            tempLine = Line.CreateBound(xYZ1, xYZ2);

                            curveList[tempLineIndex] = tempLine;
                        }
                        else if (points.Count == 2)
                        {
                            tempLine = Line.CreateBound(points[0], points[1]);

                            curveList[tempLineIndex] = tempLine;
                        }
                        else if (points.Count > 2)
                        {
                            //获得最远那段线
                            List<XYZ> points2 = getFarPoints(points);

                            tempLine = Line.CreateBound(points2[0], points2[1]);

                            curveList[tempLineIndex] = tempLine;
                        }

                        #endregion

                    }
                }
            }
        }

        /// <summary>
        /// 获得最远点
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public List<XYZ> getFarPoints(List<XYZ> points)
        {
            // Checks every ordered pair, skips points that coincide within 0.001, and keeps the
            // pair with the greatest distance; ties keep the first pair found. When all points
            // coincide both returned entries are null.
            double maxDistance = double.MinValue;

            XYZ xYZ1 = null;

            XYZ xYZ2 = null;

            foreach (var item in points)
            {
                foreach (var item1 in points)
                {
                    //排除自己
                    if (JtXYZ.IsEqual(item, item1, 0.001))
                        continue;

                    if (item.DistanceTo(item1) > maxDistance)
                    {
                        xYZ1 = item;

                        xYZ2 = item1;

                        maxDistance = item.DistanceTo(item1);
                    }
                }
            }

            return new List<XYZ>() { xYZ1, xYZ2 };
        }


        /// <summary>
        /// 寻找共线情况，方便处理
        /// </summary>
        /// <param name="paths"></param>
        /// <returns></returns>
        public List<Curve> Collinear(List<Curve> paths)
        {
            // Compares every ordered pair. When two lines share an end point within 0.01 and are
            // parallel, CurveRelationUtil.GetFarPoint supplies the ends of one line spanning both;
            // it replaces entry j and entry i becomes null, so it is skipped from then on. The
            // merged line stays in the list, so chains of pieces merge step by step. Example:
            // (0,0)-(1,0) and (1,0)-(3,0) become (0,0)-(3,0).
            for (int i = 0; i < paths.Count; ++i)
            {
                for (int j = 0; j < paths.Count; ++j)
                {
                    if (paths[i] == null || paths[j] == null)
                        continue;

                    if (i == j)
                        continue;

                    Line l1 = JtCurve.GetLine(paths[i]);

                    Line l2 = JtCurve.GetLine(paths[j]);

                    if (IsEndToEnd(l1, l2) && JtLine.IsParallel(l1, l2))
                    {
                        var endPoints = CurveRelationUtil.GetFarPoint(l1, l2);

                        Line l3 = Line.CreateBound(endPoints.First(), endPoints.Last());

                        paths[i] = null;

                        paths[j] = l3;

                    }
                }
            }

            // Nulls left by merges are dropped; the caller must use the returned list, because the
            // list passed in keeps its null entries.
            paths = paths.Where(p => p != null).ToList();

            return paths;
        }

        /// <summary>
        /// 判断两条线是不是端对端
        /// </summary>
        /// <param name="line1"></param>
        /// <param name="line2"></param>
        /// <returns></returns>
        public bool IsEndToEnd(Line line1, Line line2)
        {

            // Two lines count as end to end when any end of one lies within 0.01 feet of any end
            // of the other; direction is not checked, which is why Collinear pairs this with
            // JtLine.IsParallel.
            XYZ line1_P0 = line1.GetEndPoint(0);

            XYZ line1_P1 = line1.GetEndPoint(1);

            XYZ line2_P0 = line2.GetEndPoint(0);

            XYZ line2_P1 = line2.GetEndPoint(1);


            if (line1_P0.DistanceTo(line2_P0) < 0.01 || line1_P0.DistanceTo(line2_P1) < 0.01 || line1_P1.DistanceTo(line2_P0) < 0.01 || line1_P1.DistanceTo(line2_P1) < 0.01)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 获得弯头偏转后的数据
        /// </summary>
        /// <param name="pipeFittingsinfos"></param>
        /// <param name="pipe"></param>
        /// <returns></returns>
        public PipeFittingsinfo Gwtfuji(List<PipeFittingsinfo> pipeFittingsinfos, Pipe pipe)
        {
            // The returned object doubles as the not-found signal: a new PipeFittingsinfo with no
            // PipeFittings set comes back when no stored fitting lists the pipe. The search runs
            // in insertion order, and the first fitting whose SubParentPipes contain the pipe id
            // wins.
            PipeFittingsinfo value = new PipeFittingsinfo();

            foreach (var item in pipeFittingsinfos)
            {
                foreach (var item1 in item.PipeFittings.SubParentPipes)
                {
                    if (JtElementId.IsEquals(item1.Element.Id, pipe.Id))
                    {
                        value = item;

                        return value;
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// 获得标准矢量
        /// </summary>
        /// <param name="xYZ"></param>
        /// <returns></returns>
        public XYZ GetStandardVector(XYZ xYZ)
        {
            // The vector is normalised first so the rounding tests below compare unit components.
            XYZ xYZ1 = JtXYZ.GetNormal(xYZ);

            // A vertical direction (|Z| rounds to 1) is remapped by swapping Y and Z, so a riser
            // is drawn as a vertical line on the sheet: (0,0,-1) becomes (0,-1,0). A vector
            // along ±Y (no X part, sloped runs included) is turned by π/4, so model Y runs as the
            // oblique axis of the axonometric. X passes through unchanged.
            if (Math.Abs(Math.Round(xYZ1.Z, 5)) == 1)
            {
                xYZ1 = new XYZ(xYZ1.X, xYZ1.Z, xYZ1.Y);
            }
            else if (Math.Round(xYZ1.X, 5) == 0)
            {
                xYZ1 = JtXYZ.GetRoteOration(xYZ1, Math.PI / 4, false);
            }
            return xYZ1;
        }

        /// <summary>
        /// 错误输出
        /// </summary>
        public void ErrorOutput()
        {
            // Technical details go to the DebugLog for this command and user-facing lines to a
            // dialog; both buffers are cleared afterwards so a later call reports only new
            // messages.
            if (ErrorMessage.Length > 0)
            {
                errorLog.Error(ErrorMessage.ToString());
            }
            if (UserMessage.Length > 0)
            {
                JtTaskDialog.Show(TaskDialog, UserMessage.ToString());
            }
            ErrorMessage.Clear();
            UserMessage.Clear();
        }

        /// <summary>
        /// 放置阀门注释族
        /// </summary>
        /// <param name="name"></param>
        /// <param name="xYZ"></param>
        /// <param name="viewDrafting"></param>
        /// <returns></returns>
        public FamilyInstance CreateValveAnnotation(string name, XYZ xYZ, ViewDrafting viewDrafting)
        {
            // The symbol is fetched through LoadAnnotationFamily on every call and placed in the
            // drafting view inside its own transaction, so callers must not have a transaction
            // open.
            FamilySymbol annotationType = LoadAnnotationFamily(Doc, name);

            FamilyInstance instance = null;

            using (Transaction transaction = new Transaction(Doc, "实例注释"))
            {
                transaction.Start();

                instance = Doc.Create.NewFamilyInstance(xYZ, annotationType, viewDrafting);

                transaction.Commit();
            }

            return instance;
        }

        /// <summary>
        /// 获得弯头三通附属信息
        /// </summary>
        /// <param name="pipeFitting_Ponit"></param>
        /// <param name="pipe"></param>
        /// <param name="LegalPoint"></param>
        /// <param name="Point"></param>
        public void GetTeeOFelbowInfo(Dictionary<ParentPipe, XYZ> pipeFitting_Ponit, Pipe pipe, out XYZ LegalPoint, out XYZ Point)
        {
            // Both outputs start null and stay null when no stored fitting lists the pipe among
            // its SubParentPipes. On a match LegalPoint gets the stored sheet point and Point the
            // origin of the fitting's first connector in the model; the inner break and the null
            // test below end both loops at the first match.
            LegalPoint = null;

            Point = null;

            foreach (KeyValuePair<ParentPipe, XYZ> item in pipeFitting_Ponit)
            {
                foreach (ParentPipe item1 in item.Key.SubParentPipes)
                {
                    if (JtElementId.IsEquals(item1.Element.Id, pipe.Id))
                    {
                        LegalPoint = item.Value;

                        //最近点
                        Point = (item.Key.Element as FamilyInstance).MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList().First().Origin;

                        break;
                    }
                }

                if (LegalPoint != null)
                {
                    break;
                }
            }
        }
        /// <summary>
        /// Builds the annotation entry for one sanitary fixture: the symbol to place, the element
        /// where its branch meets the main run (Pipeline), and the ids of the branch elements
        /// before it (ElementIds).
        /// </summary>
        public PipelineInformation ComponentData(Document Doc, List<Connector> connectors, string name)
        {
            FamilySymbol familySymbol = null;

            // The symbol is chosen by the first matching substring, in the order 便器, 厨房水槽, 洗面器,
            // 地漏, 清扫口; with no match FamilySymbol stays null.
            if (name.Contains("便器"))
            {
                familySymbol = LoadAnnotationFamily(Doc, "坐便器-注释族");
            }
            else if (name.Contains("厨房水槽"))
            {
                familySymbol = LoadAnnotationFamily(Doc, "厨房水槽-注释族");
            }
            else if (name.Contains("洗面器"))
            {
                familySymbol = LoadAnnotationFamily(Doc, "洗脸盆-注释族");
            }
            else if (name.Contains("地漏"))
            {
                familySymbol = LoadAnnotationFamily(Doc, "地漏-注释族");
            }
            else if (name.Contains("清扫口"))
            {
                familySymbol = LoadAnnotationFamily(Doc, "立式清扫口-注释族");
            }

            PipelineInformation pipelineInformation = new PipelineInformation
            {
                FamilySymbol = familySymbol
            };

            foreach (Connector con in connectors)
            {
                // Only connectors whose PipeSystemType prints as Sanitary are traced; with
                // several, the last one traced overwrites Pipeline, ElementIds and Lenght.
                if (con.PipeSystemType.ToString().Equals("Sanitary"))
                {
                    List<ParentPipe> connectedPipes = CommonUtil.MainGetConnectorPipe(con, new List<ParentPipe>());

                    List<ElementId> igreIds = new List<ElementId>();

                    // Every chain element is recorded in igreIds in order. At an elbow or tee the
                    // pipes on its connectors are examined: a pipe closer to horizontal than
                    // vertical, with |Z| of its unit direction below the horizontal part, ends the
                    // trace; steeper pipes and fittings are added so they are not examined again.
                    // Example: direction (0.8,0,0.6) stops the trace, (0.6,0,0.8) does not.
                    foreach (var item in connectedPipes)
                    {
                        igreIds.Add(item.Element.Id);

                        if (item.Element is FamilyInstance instance && (instance.Symbol.FamilyName.Contains("弯头") || instance.Symbol.FamilyName.Contains("三通")))
                        {
                            List<Connector> connectors1 = instance.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList();

                            bool one = true;

                            foreach (var item1 in connectors1)
                            {
                                List<ParentPipe> fittingPipes = CommonUtil.MainGetConnectorPipe(item1, new List<ParentPipe>());

                                foreach (var item2 in fittingPipes)
                                {
                                    Pipe pipe = item2.Element as Pipe;

                                    if (pipe != null && !JtElementId.IsContains(igreIds, item2.Element.Id))
                                    {
                                        XYZ xYZ1 = JtXYZ.GetNormal(JtCurve.GetLine(JtElement.GetCurve(pipe)).Direction);

                                        if (Math.Abs(xYZ1.Z) < Math.Sqrt(xYZ1.X * xYZ1.X + xYZ1.Y * xYZ1.Y))
                                        {
                                            one = false;
                                            break;
                                        }
                                        else
                                        {
                                            igreIds.Add(item2.Element.Id);
                                        }
                                    }


                                    FamilyInstance familyInstance = item2.Element as FamilyInstance;

                                    if (familyInstance != null)
                                    {
                                        if (!JtElementId.IsContains(igreIds, item2.Element.Id))
                                        {
                                            igreIds.Add(familyInstance.Id);
                                        }
                                    }
                                }
                                if (!one)
                                {
                                    break;
                                }
                            }

                            if (!one)
                            {
                                break;
                            }
                        }
                    }


                    // The last id recorded before the trace ended becomes the junction and is
                    // removed from the branch list, so the sewage loop does not skip it;
                    // GetTheeWidht then measures it and expects a FamilyInstance id.
                    pipelineInformation.Pipeline = igreIds.Last();

                    igreIds.RemoveAt(igreIds.Count - 1);

                    pipelineInformation.ElementIds = igreIds;

                    pipelineInformation.Lenght = GetTheeWidht(Doc, pipelineInformation.Pipeline, null);
                }
            }


            return pipelineInformation;
        }

        /// <summary>
        /// 载入注释族
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static FamilySymbol LoadAnnotationFamily(Document Doc, string name)
        {
            string path = "";

            // Names map exactly to .rfa files under the program's FamilyLib folder, all in
            // SystemDiagramFamily except 管井索引, which sits in TubeWellIndex; a name not listed here
            // leaves path empty.
            switch (name)
            {
                case "消火栓-注释族":
                    {
                        path = BPath.ProgramPath + $"\\FamilyLib\\2018\\SystemDiagramFamily\\" + name + ".rfa";
                        break;
                    }
                case "水泵接合器注释族":
                    {
                        path = BPath.ProgramPath + $"\\FamilyLib\\2018\\SystemDiagramFamily\\" + name + ".rfa";
                        break;
                    }
                case "蝶阀-注释族(给水专用)-DF":
                    path = BPath.ProgramPath + $"\\FamilyLib\\2018\\SystemDiagramFamily\\蝶阀-注释族(给水专用)-DF.rfa";
                    break;
                case "坐便器-注释族":
                    path = BPath.ProgramPath + $"\\FamilyLib\\2018\\SystemDiagramFamily\\坐便器-注释族.rfa";
                    break;
                case "通气帽-注释族":
                    path = BPath.ProgramPath + $"\\FamilyLib\\2018\\SystemDiagramFamily\\通气帽-注释族.rfa";
                    break;
                case "管道延伸波浪线-注释族-DF":
                    path = BPath.ProgramPath + $"\\FamilyLib\\2018\\SystemDiagramFamily\\管道延伸波浪线-注释族-DF.rfa";
                    break;
                case "立式四通-注释族":
                    path = BPath.ProgramPath + $"\\FamilyLib\\2018\\SystemDiagramFamily\\立式四通-注释族.rfa";
                    break;
                case "立式检查口-注释族":
                    path = BPath.ProgramPath + $"\\FamilyLib\\2018\\SystemDiagramFamily\\立式检查口-注释族.rfa";
                    break;
                case "洗脸盆-注释族":
                    path = BPath.ProgramPath + $"\\FamilyLib\\2018\\SystemDiagramFamily\\洗脸盆-注释族.rfa";
                    break;
                case "厨房水槽-注释族":
                    path = BPath.ProgramPath + $"\\FamilyLib\\2018\\SystemDiagramFamily\\厨房水槽-注释族.rfa";
                    break;
                case "地漏-注释族":
                    path = BPath.ProgramPath + $"\\FamilyLib\\2018\\SystemDiagramFamily\\地漏-注释族.rfa";
                    break;
                case "立式清扫口-注释族":
                    path = BPath.ProgramPath + $"\\FamilyLib\\2018\\SystemDiagramFamily\\立式清扫口-注释族.rfa";
                    break;
                case "室外高程点族":
                    path = BPath.ProgramPath + $"\\FamilyLib\\2018\\SystemDiagramFamily\\室外高程点族.rfa";
                    break;
                case "管井索引":
                    path = BPath.ProgramPath + $"\\FamilyLib\\2018\\TubeWellIndex\\管井索引.rfa";
                    break;
            }

            // JtFamily.Load receives both the family name and the path; the type returned is
            // always the family's first symbol id.
            Family family = JtFamily.Load(Doc, name, path, out StringBuilder builder);

            FamilySymbol familySymbol = Doc.GetElement(family.GetFamilySymbolIds().FirstOrDefault()) as FamilySymbol;

            return familySymbol;
        }

        /// <summary>
        /// 得到构件旋转方法
        /// </summary>
        /// <param name="familyInstance"></param>
        /// <param name="thisVector"></param>
        /// <param name="baseVector"></param>
        public void RotatingMember(Element familyInstance, XYZ thisVector, XYZ baseVector)
        {
            // The pivot is the location point of a FamilyInstance or the Coord of a TextNote; any
            // other element kind leaves it null.
            XYZ xYZ1 = null;

            FamilyInstance familyInstance1 = familyInstance as FamilyInstance;

            if (familyInstance1 != null)
            {
                xYZ1 = JtElement.GetPoint(familyInstance1);
            }

            TextNote textNote2 = familyInstance as TextNote;

            if (textNote2 != null)
            {
                xYZ1 = textNote2.Coord;
            }

            // Unit-length lines from the pivot along baseVector (current orientation) and
            // thisVector (target) give the angle from JtLine.GetAngle, converted by AngleToRadian,
            // for a rotation about a vertical axis through the pivot. Example: base (1,0,0) and
            // target (0,1,0) give 90 degrees, π/2 radians.
            Line line1 = Line.CreateBound(xYZ1, JtXYZ.GetExtendPoint(xYZ1, baseVector, 1));

            Line line2 = Line.CreateBound(xYZ1, JtXYZ.GetExtendPoint(xYZ1, thisVector, 1));

            //角度
            double angle = JtUnitConversion.AngleToRadian(JtLine.GetAngle(line1, line2));

            using (Transaction transaction = new Transaction(Doc, "旋转"))
            {
                transaction.Start();

                // The rotation runs in its own transaction, so it is called only after the element
                // has been committed and while no transaction is open.
                ElementTransformUtils.RotateElement(Doc, familyInstance.Id, Line.CreateBound(xYZ1, xYZ1 + XYZ.BasisZ), angle);

                transaction.Commit();
            }
        }

        /// <summary>
        /// 获取最远点矢量
        /// </summary>
        /// <param name="xYZs"></param>
        /// <param name="xYZ1"></param>
        /// <returns></returns>
        public XYZ GetStandardVector(List<XYZ> xYZs, XYZ xYZ1)
        {
            XYZ xYZ2 = null;

            // End points are sorted nearest to xYZ1 first, and the unit vector runs from the
            // nearer to the farther end before getting the same sheet mapping as the single-vector
            // overload. Example: end points (0,0,0) and (0,0,-3) with reference (0,0,1) give
            // (0,0,-1), drawn as (0,-1,0).
            xYZs = xYZs.OrderBy(x => x.DistanceTo(xYZ1)).ToList();

            xYZ2 = JtXYZ.GetNormal(JtXYZ.GetVector(xYZs[0], xYZs[1]));

            if (Math.Abs(Math.Round(xYZ2.Z, 5)) == 1)
            {
                xYZ2 = new XYZ(xYZ2.X, xYZ2.Z, xYZ2.Y);
            }
            else if (Math.Round(xYZ2.X, 5) == 0)
            {
                xYZ2 = JtXYZ.GetRoteOration(xYZ2, Math.PI / 4, false);
            }

            return xYZ2;
        }

        /// <summary>
        /// 得到立管宽度
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="elementId"></param>
        /// <param name="view"></param>
        /// <returns></returns>
        public static double GetTheeWidht(Document Doc, ElementId elementId, View view)
        {
            // Returns 0 for a family that is neither a tee nor an elbow. A tee's width is the X
            // extent of its bounding box, from Min to a point with Max's X and Min's Y and Z; a
            // null view gives the model bounding box. Example: Min (0,0,0) and Max (0.5,0.3,0.2)
            // give 0.5. An elbow's width is the distance between its first two connector origins,
            // and a name containing both words takes the elbow value.
            double width = 0;

            FamilyInstance instance = Doc.GetElement(elementId) as FamilyInstance;

            XYZ newPoint = JtElement.GetPoint(instance);

            if (instance.Symbol.FamilyName.Contains("三通"))
            {
                XYZ xYZ3 = instance.get_BoundingBox(view).Min;

                XYZ xYZ1 = JtXYZ.UniteZ(instance.get_BoundingBox(view).Max, xYZ3.Z);

                xYZ1 = new XYZ(xYZ1.X, xYZ3.Y, xYZ3.Z);

                width = xYZ3.DistanceTo(xYZ1);
            }
            if (instance.Symbol.FamilyName.Contains("弯头"))
            {
                List<XYZ> items = instance.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Select(x => x.Origin).ToList();

                width = items[0].DistanceTo(items[1]);
            }

            return width;
        }

    }
}
