/*
 * Draws a sewage riser diagram as 2D annotation in the active view, one column per vent-cap pipe
 * accessory. Caps are grouped by the room in the shared plumbingWell list whose boundary contains
 * their plan position. Each cap gets a vertical detail line, placed at an X offset taken from the
 * shared counter i, with the model elevation mapped onto the view's Y axis. Pipes found from the
 * cap's first connector are split into risers and branches. Branches are drawn as short lines
 * ending in a floor-drain symbol; risers get rotated diameter and system notes. Missing annotation
 * families are loaded from the program's FamilyLib folder, and all creation runs inside one
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.entity;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.RevitCommon;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.ResidentialWaterMonomer.SystemDiagram.Cmd
{
    public partial class SystemDiagramCmd : YjBaseCommand 
    {
        public void CreateSewageRiser() 
        {
            //通气帽集合
            var ventilationCap = Doc.GetElementsByClassAndCategory<FamilyInstance>(BuiltInCategory.OST_PipeAccessory)
                .Where(x => x.Symbol.FamilyName.Contains("通气帽")).ToList();
            // Runs before the transaction below is opened, on every vent cap in the document; any
            // error text goes to the class member errorMessage.
            CommonUtil.AddParameter(Doc, UIDoc, ventilationCap, "污水", out errorMessage);
            // LoadFamily, NewDetailCurve, NewFamilyInstance, TextNote.Create and RotateElement all
            // modify the document, so they all sit inside this one transaction and are committed
            // together.
            using (Transaction transaction = new Transaction(Doc, "开启"))
            {
                transaction.Start();
                //通气帽注释族
                var ventilationCapAnnotationFamilies = Doc.GetElementsByClassAndCategory<Family>(BuiltInCategory.INVALID)
                    .Where(x => x.Name.Equals("通气帽-注释族")).ToList();
                //地漏注释族
                var drainAnnotationFamilies = Doc.GetElementsByClassAndCategory<Family>(BuiltInCategory.INVALID)
                    .Where(x => x.Name.Equals("地漏-注释族")).ToList();
                //管道延伸波浪线注释族
                var pipeAnnotationFamilies = Doc.GetElementsByClassAndCategory<Family>(BuiltInCategory.INVALID)
                    .Where(x => x.Name.Equals("管道延伸波浪线-注释族-DF")).ToList();
                //注释族
                Family ventilationCapFamily = null;
                Family drainFamily = null;
                Family pipeFamily = null;
                //注释族如果没有的话 导入族文件
                if (ventilationCapAnnotationFamilies.Count > 0)
                {
                    // An annotation family already in the document is reused rather than loaded
                    // again; if several share the name, the first match is taken.
                    ventilationCapFamily = ventilationCapAnnotationFamilies.First();
                }
                else
                {
                    var path = BPath.ProgramPath + "\\FamilyLib\\2018\\SystemDiagramFamily\\通气帽-注释族.rfa";
                    // The family file is read from a fixed subfolder under BPath.ProgramPath, and
                    // the loaded family is returned through the out parameter.
                    Doc.LoadFamily(path, out ventilationCapFamily);
                }
                //注释族如果没有的话 导入族文件
                if (drainAnnotationFamilies.Count > 0)
                {
                    drainFamily = drainAnnotationFamilies.First();
                }
                else
                {
                    var path = BPath.ProgramPath + "\\FamilyLib\\2018\\SystemDiagramFamily\\地漏-注释族.rfa";
                    Doc.LoadFamily(path, out drainFamily);
                }
                //管道延伸波浪线注释族
                if (pipeAnnotationFamilies.Count > 0)
                {
                    pipeFamily = pipeAnnotationFamilies.First();
                }
                else
                {
                    var path = BPath.ProgramPath + "\\FamilyLib\\2018\\SystemDiagramFamily\\管道延伸波浪线-注释族-DF.rfa";
                    Doc.LoadFamily(path, out pipeFamily);
                }
                // The first type of each annotation family is the one placed for every cap, drain
                // and break mark below.
                var ventilationCapSymbol = Doc.GetElement(ventilationCapFamily.GetFamilySymbolIds().First()) as FamilySymbol;
                var drainSymbol = Doc.GetElement(drainFamily.GetFamilySymbolIds().First()) as FamilySymbol;
                var pipeSymbol = Doc.GetElement(pipeFamily.GetFamilySymbolIds().First()) as FamilySymbol;
                //系统图分组集合
                List<List<FamilyInstance>> systemDiagramGrouping = new List<List<FamilyInstance>> { };
                //系统图分组（同一个房间里面的通气帽分成一组）
                foreach (var item in plumbingWell)
                {
                    //存储同一个卫生间里面的通气帽
                    List<FamilyInstance> singlePlumbingWell = new List<FamilyInstance> { };
                    //获取房间边框线
                    List<List<Curve>> rooms = item.GetCurve();
                    // A room can have several boundary loops, and caps matching any of them are
                    // added to the same per-room list.
                    foreach (var curveItem in rooms)
                    {
                        bool ture = false;
                        //边框线压Z向0 方便范围比较
                        for (int j = 0; j < curveItem.Count; j++)
                        {
                            // Replaces each boundary curve in place with a copy at Z = 0, so the
                            // containment test compares plan positions only and ignores the caps'
                            // heights.
                            curveItem[j] = curveItem[j].UniteCurveZ(0);
                        }
                        foreach (var fimilyItem in ventilationCap)
                        {
                            //判断通气帽是否在房间内部
                            ture = fimilyItem.GetPoint().UniteZ(0).IsInPolygon(curveItem, false);
                            {
                                if (ture)
                                {
                                    singlePlumbingWell.Add(fimilyItem);
                                }
                            }
                        }
                    }
                    // This check runs once per room, after all boundary loops, using the list
                    // shared by all loops of that room.
                    if (singlePlumbingWell.Count != 0)
                    {
                        // Rooms that contain no vent cap add no group, so they use up no diagram
                        // column and no offset.
                        systemDiagramGrouping.Add(singlePlumbingWell);
                    }
                }
                // The shared counter i is not reset here, so columns keep moving along X from
                // whatever value i already holds. Each group adds 10 and each cap adds 1: starting
                // from 0, a group of two caps uses 11 and 12, and the next group starts at 22, so
                // its first cap uses 23.
                foreach (var item in systemDiagramGrouping)
                {
                    //单个通气帽绘制系统图
                    i = i + 10;
                    foreach (var singleVentilationCap in item)
                    {
                        // 200 mm in feet is about 0.656, so i = 11 gives an X of -79 + 11 × 0.656
                        // ≈ -71.78 ft; each extra step of i moves the column 200 mm to the right.
                        i++;
                        //系统图水平，竖直偏移
                        var directionXOuter = -79.0 + (i * 200.0.MmToFoot());
                        //单个通气帽原始位置
                        XYZ originalPositionOuter = singleVentilationCap.GetPoint();
                        //通气帽主管终点
                        XYZ drawingEnd = new XYZ(directionXOuter, originalPositionOuter.Z, originalPositionOuter.Y);
                        //通气帽主管起点
                        XYZ drawingStart = new XYZ(directionXOuter, 0.0 - 500.0.MmToFoot(), originalPositionOuter.Y);
                        //通气帽主管绘制
                        Doc.Create.NewDetailCurve(Doc.ActiveView, Line.CreateBound(drawingEnd, drawingStart)).SetLineColor(Doc, "3", new Color(255, 193, 37));
                        // The cap annotation goes at the top of the column, at the cap's own
                        // elevation.
                        Doc.Create.NewFamilyInstance(drawingEnd, ventilationCapSymbol, Doc.ActiveView);
                        // The bottom of the column is fixed at -500 mm on the view's Y axis for
                        // every cap, whatever its height.
                        Doc.Create.NewFamilyInstance(drawingStart, pipeSymbol, Doc.ActiveView);
                        //通气帽相连的管道
                        var firstConnector = singleVentilationCap.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList().First();
                        // Starts the pipe search from the first connector only; the ParentPipe
                        // results may include elements that are not pipes.
                        var parentPipes = CommonUtil.MainGetConnectorPipe(firstConnector, new List<ParentPipe>());
                        List<ElementId> pipeIds = new List<ElementId>();
                        //横管
                        List<Pipe> horizontalPipes = new List<Pipe>();
                        //立管
                        List<Pipe> verticalPipes = new List<Pipe>();
                        foreach (var parentPipe in parentPipes)
                        {
                            var connectedPipe = parentPipe.Element as Pipe;
                            // Non-pipe results such as fittings are skipped, and the id check
                            // keeps a pipe that is returned more than once from being drawn twice.
                            if (connectedPipe != null)
                            {
                                if (!pipeIds.Contains(connectedPipe.Id))
                                {
                                    pipeIds.Add(connectedPipe.Id);
                                }
                            }
                        }
                        foreach (var pipeId in pipeIds)
                        {
                            var pipe = Doc.GetElement(pipeId) as Pipe;
                            // A pipe counts as vertical only if its direction is within 0.01 of
                            // +Z or -Z. Sloped pipes fall into the horizontal
                            // list.
                            if (pipe.GetCurve().GetLine().Direction.GetNormal().IsVectorsEqual(XYZ.BasisZ, false, 0.01)
                                || pipe.GetCurve().GetLine().Direction.GetNormal().IsVectorsEqual(XYZ.BasisZ.Negate(), false, 0.01))
                            {
                                // Vertical pipes of 300 mm or less are dropped entirely; they go
                                // into neither list, so they get no notes.
                                if (pipe.GetCurve().GetLine().Length > 300.0.MmToFoot())
                                {
                                    verticalPipes.Add(pipe);
                                }
                            }
                            else
                            {
                                horizontalPipes.Add(pipe);
                            }
                        }
                        //横管绘制及管径注释
                        foreach (var horizontalPipe in horizontalPipes)
                        {
                            // The diameter parameter is converted from feet to millimetres, so a
                            // 100 mm pipe gives "DN100"; any fractional part that ToString
                            // produces is kept in the label.
                            string pipeDiameter = "DN" + horizontalPipe.GetParameter("直径").AsDouble().FootToMm().ToString();
                            // The branch starts on the cap's column, at a height taken from a
                            // point that GetEvaluate returns on the horizontal pipe's line, so
                            // every branch of this cap shares the column's X.
                            XYZ branchStart = new XYZ(drawingEnd.X, horizontalPipe.GetCurve().GetLine().GetEvaluate().Z, drawingEnd.Z);
                            // Each branch runs 500 mm in +X from the column, and the drain symbol
                            // is placed at its far end.
                            XYZ branchEnd = branchStart.GetExtendPoint(new XYZ(1, 0, 0), 500.0.MmToFoot());
                            Line branchLine = Line.CreateBound(branchStart, branchEnd);
                            Doc.Create.NewDetailCurve(Doc.ActiveView, branchLine).SetLineColor(Doc, "3", new Color(255, 193, 37));
                            Doc.Create.NewFamilyInstance(branchLine.GetEndPoint(1), drainSymbol, Doc.ActiveView);
                            TextNote branchTextNote = null;
                            // The diameter note is placed at the point GetEvaluate gives on the
                            // branch line, using the text type held in the class member
                            // textNoteType.
                            branchTextNote = TextNote.Create(Doc, Doc.ActiveView.Id, branchLine.GetEvaluate(), pipeDiameter, textNoteType.Id);
                            (branchTextNote.Symbol).LookupParameter("显示边框").Set(0);
                            (branchTextNote.Symbol).LookupParameter("背景").Set(1);
                            (branchTextNote.Symbol).GetParameter("颜色").Set(16777215);
                        }
                        //立管注释绘制
                        foreach (var verticalPipe in verticalPipes)
                        {
                            string pipeDiameter = "DN" + verticalPipe.GetParameter("直径").AsDouble().FootToMm().ToString();
                            string pipeSystem = verticalPipe.GetParameter("系统缩写").AsString();
                            Line pipeLine = verticalPipe.GetCurve().GetLine();
                            // The diameter note sits 30% of the way along the riser's normalized
                            // line, mapped onto this cap's column with the model Z as the view's
                            // Y.
                            XYZ pipeTextPoint = new XYZ(directionXOuter, pipeLine.Evaluate(0.3, true).Z, pipeLine.Evaluate(0.3, true).Y);
                            XYZ systemTextPoint = new XYZ(directionXOuter, pipeLine.GetEvaluate().Z, pipeLine.GetEvaluate().Y);
                            // The system abbreviation is moved 100 mm in -X from the GetEvaluate
                            // point, to the left of the column, so it does not lie on top of the
                            // line.
                            systemTextPoint = systemTextPoint.GetExtendPoint(new XYZ(-1, 0, 0), 100.0.MmToFoot());
                            TextNote newTextNote1 = null;
                            TextNote newTextNote2 = null;
                            //立管直径和系统
                            newTextNote1 = TextNote.Create(Doc, Doc.ActiveView.Id, pipeTextPoint, pipeDiameter, textNoteType.Id);
                            (newTextNote1.Symbol).LookupParameter("显示边框").Set(0);
                            (newTextNote1.Symbol).LookupParameter("背景").Set(1);
                            (newTextNote1.Symbol).GetParameter("颜色").Set(16777215);
                            // The text is the riser's system abbreviation parameter, with the same
                            // type settings as the diameter notes.
                            newTextNote2 = TextNote.Create(Doc, Doc.ActiveView.Id, systemTextPoint, pipeSystem, textNoteType.Id);
                            (newTextNote2.Symbol).LookupParameter("显示边框").Set(0);
                            (newTextNote2.Symbol).LookupParameter("背景").Set(1);
                            (newTextNote2.Symbol).GetParameter("颜色").Set(16777215);
                            //管道注释旋转
                            Line pipeTextAxis = Line.CreateBound(pipeTextPoint, pipeTextPoint.GetExtendPoint(XYZ.BasisZ, 1));
                            // Each axis runs 1 ft along Z through the note's own insertion point,
                            // so the rotation turns the note in place without moving it.
                            Line systemTextAxis = Line.CreateBound(systemTextPoint, systemTextPoint.GetExtendPoint(XYZ.BasisZ, 1));
                            double angle = 90.0;
                            // AngleToRadian converts 90 degrees before the call, which turns the
                            // two riser notes to run along the column.
                            ElementTransformUtils.RotateElement(Doc, newTextNote1.Id, pipeTextAxis, angle.AngleToRadian());
                            ElementTransformUtils.RotateElement(Doc, newTextNote2.Id, systemTextAxis, angle.AngleToRadian());
                        }
                    }
                }
                // Committing here keeps any families loaded above together with all the lines,
                // symbols and notes created for every group.
                transaction.Commit();
            }
        }
    }
}
