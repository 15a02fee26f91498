/*
 * Connects angle valves to the equipment recorded against them in stored element data, with the
 * model changes made inside Revit transactions. AngleValveToEquipment walks the given valves and
 * reads each valve's stored member id. Depending on the target family's name, it either builds a
 * riser, horizontal and stub pipe run with elbows and inline valves, or hands off to CreateFlex to
 * join the two with a flexible hose. Spin turns the inserted valves to suit the riser, using
 * GetAngle for diagonal horizontal runs, and GetNearPointCon picks the hose ends that face each
 * target connector. PipeInsideTheRoomBoundary is a separate static helper that gathers pipes in a
 * thin slab around a view's level within a room's bounding box. AngleValveToEquipment and Spin use
 * the Doc member, while CreateFlex and PipeInsideTheRoomBoundary take the document as an argument.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.WinForms.Common;
using ObnoRex.RevitCommon.WinForms.WindowsForm;
using ObnoRex.ResidentialWaterMonomer.ConnectionMembers.Factory;
using ObnoRex.ResidentialWaterMonomer.ConnectionMembers.Filter;
using ObnoRex.ResidentialWaterMonomer.ConnectionMembers.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB.Structure;

namespace ObnoRex.ResidentialWaterMonomer.ConnectionMembers.cmd
{
    public partial class ComponentConCmd : YjBaseCommand
    {

        /// <summary>
        /// 将构件连接到角阀
        /// </summary>
        public void AngleValveToEquipment(List<FamilyInstance> familinsttance2, PipeType pipeType, Level level, FamilySymbol shutOffSymbol, FamilySymbol checkSymbol, out StringBuilder userMessage,
            out StringBuilder errorMessage)
        {
            // Both builders are created before any work, so callers get non-null output even when
            // the body throws.
            userMessage = new StringBuilder();
            errorMessage = new StringBuilder();

            try
            {
                //循环角阀类型的实例
                foreach (var angleValueInstance in familinsttance2)
                {
                    // The valve's stored data is read into a fresh entity; its MemberId names the
                    // equipment element this valve should feed.
                    DFAngleValueInfoEntity angleValueInstanceEntity = new DFAngleValueInfoEntity();
                    StoreDateInfoRepair.RevitDateGet(Doc, angleValueInstance.Id, angleValueInstanceEntity);

                    var componentId = 0;
                    try
                    {
                        // A failed conversion throws into the inner catch, so only this valve is
                        // skipped, and its error is recorded.
                        componentId = Convert.ToInt32(angleValueInstanceEntity.MemberId);

                        // A zero id means the valve has no linked equipment, so it is skipped
                        // without a message.
                        if (componentId == 0)
                        {
                            continue;
                        }


                        var familyInstance = Doc.GetElement(new ElementId(componentId)) as FamilyInstance;
                        if (familyInstance != null && familyInstance.Id != null)
                        {

                            // Families whose name contains either listed text get a hard-piped
                            // connection with valves; every other target is joined with a flexible
                            // hose.
                            if (familyInstance.GetParameter("族").AsValueString().Contains("热水器") || familyInstance.GetParameter("族").AsValueString().Contains("集热器"))
                            {
                                // The diameter is set and committed in its own transaction before
                                // any connectors are read; 20 / 304.8 converts 20 mm to feet,
                                // Revit's internal length unit, about 0.0656 ft.
                                using (Transaction transaction = new Transaction(Doc, "更改角阀直径"))
                                {
                                    transaction.Start();
                                    //20mm
                                    angleValueInstance.GetParameter("直径").Set(20 / 304.8);
                                    transaction.Commit();
                                }
                                #region 原有

                                ConnectorSet angleconnectorSet = angleValueInstance.MEPModel.ConnectorManager.Connectors;
                                //管道冷水链接器
                                Connector columnRunningCon = null;
                                //管道热水连接器
                                Connector columnReturnCon = null;
                                // Only outlet connectors are considered: hot-water ones go to
                                // columnReturnCon and cold-water ones to columnRunningCon, and if
                                // several share a system the last one wins.
                                foreach (Connector connector in angleconnectorSet)
                                {
                                    if (connector.Direction == FlowDirectionType.Out)
                                    {
                                        if (connector.PipeSystemType == PipeSystemType.DomesticHotWater)
                                        {
                                            columnReturnCon = connector;
                                        }
                                        else if (connector.PipeSystemType == PipeSystemType.DomesticColdWater)
                                        {
                                            columnRunningCon = connector;
                                        }
                                    }
                                }
                                //获取没有被连接的连接器（用来往下连接）
                                Connector ownerCon = null;
                                // The cold-water outlet is preferred when it is free; the
                                // hot-water one is used only if the cold one is missing or already
                                // connected. If neither is free, ownerCon stays null and the next
                                // line throws into the inner catch.
                                if (columnRunningCon != null && !columnRunningCon.IsConnected)
                                {
                                    ownerCon = columnRunningCon;
                                }
                                else if (columnReturnCon != null && !columnReturnCon.IsConnected)
                                {
                                    ownerCon = columnReturnCon;
                                }
                                // extraPoint lies 50 mm out along the connector's Z axis, the way
                                // the connector faces; the horizontal pipe and the stub from the
                                // valve meet there.
                                XYZ basisZ = ownerCon.CoordinateSystem.BasisZ;

                                // 额外增加的连接点，沿连接器方向偏移50mm
                                XYZ extraPoint = ownerCon.Origin + basisZ * (50 / 304.8);

                                //获得要连接构件的对应连接器
                                Connector equipmentConnetor = null;
                                // Picks the equipment connector with the same system type as the
                                // chosen valve outlet; there is no break, so the last match is
                                // used.
                                foreach (Connector connector in familyInstance.MEPModel.ConnectorManager.Connectors)
                                {
                                    // 根据类型进行匹配
                                    if (connector.PipeSystemType == ownerCon.PipeSystemType)
                                    {
                                        equipmentConnetor = connector;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }

                                List<FamilyInstance> familyInstances = new List<FamilyInstance>();
                                Pipe oneColumnpipe = null;

                                // If no equipment connector matches, no pipes or valves are
                                // created in this block.
                                if (equipmentConnetor != null)
                                {

                                    using (Transaction transaction = new Transaction(Doc, "afsd"))
                                    {
                                        transaction.Start();
                                        //创建竖管，根据设备的连接器的方向在其z轴正向偏移200mm

                                        XYZ vBasisZ = equipmentConnetor.CoordinateSystem.BasisZ;
                                        // The riser starts at the equipment connector and runs a
                                        // provisional 200 mm along its facing direction; its
                                        // length is corrected below.
                                        XYZ pPointV = equipmentConnetor.Origin + vBasisZ * JtUnitConversion.MmToFoot(200);
                                        oneColumnpipe = Pipe.Create(Doc, pipeType.Id, level.Id, equipmentConnetor, pPointV);

                                        var originalLine = oneColumnpipe.GetCurve().GetLine();
                                        originalLine.Clone();
                                        // Making the line unbound lets Project return the foot of
                                        // the perpendicular even beyond the 200 mm segment. For
                                        // example, if extraPoint sits 350 mm up the axis,
                                        // projectPoint lands at 350 mm rather than at the
                                        // segment's end. The riser's free end is then moved from
                                        // pPointV to that point.
                                        originalLine.MakeUnbound();
                                        var projectPoint = originalLine.Project(extraPoint).XYZPoint;

                                        //MEPCurve 移动
                                        WaterPipe.MovePipeCon(oneColumnpipe, pPointV, projectPoint);

                                        //创建横管，长度是竖管平移后的点到额外连接点的长度
                                        Pipe twoColumnpipe = Pipe.Create(Doc,
                                            WaterPipe.GetMepSystemType(oneColumnpipe, Doc).Id
                                            , pipeType.Id, level.Id, projectPoint,
                                            extraPoint);

                                        // The horizontal pipe takes the riser's system type and
                                        // diameter, so both elbows join pipes of matching size.
                                        WaterPipe.UpdateMepCurveDiameter(twoColumnpipe, oneColumnpipe.GetParameter("直径").AsDouble());


                                        // This short stub from the valve's free outlet to
                                        // extraPoint closes the chain: equipment, riser,
                                        // horizontal pipe, stub, valve.
                                        Pipe threeColumnpipe = Pipe.Create(Doc, pipeType.Id, level.Id, ownerCon, extraPoint);
                                        // The elbows join riser to horizontal and horizontal to
                                        // stub; their messages are collected below rather than
                                        // thrown.
                                        FamilyInstance elbowFamilyInstance1 = WaterPipe.CreateElbowInstance(Doc, oneColumnpipe, twoColumnpipe, out var errorMessage1, out var userMessage1);
                                        FamilyInstance elbowFamilyInstance2 = WaterPipe.CreateElbowInstance(Doc, twoColumnpipe, threeColumnpipe, out var errorMessage2, out var userMessage2);

                                        if (errorMessage1.Length > 0)
                                        {
                                            errorMessage.AddLine(errorMessage1);
                                        }
                                        if (errorMessage2.Length > 0)
                                        {
                                            errorMessage.AddLine(errorMessage2);
                                        }

                                        if (userMessage1.Length > 0)
                                        {
                                            userMessage.AddLine(userMessage1);
                                        }
                                        if (userMessage2.Length > 0)
                                        {
                                            userMessage.AddLine(userMessage2);
                                        }

                                        #region 开关 闸阀

                                        //轮询这个角阀是哪一个系统的垂直的管线种类
                                        var columnpipeDirection = oneColumnpipe.GetCurve().GetLine().Direction;

                                        Level columnLevel = level;

                                        // Valve positions are measured 50 mm along the riser from
                                        // the equipment connector. The Z handed to UniteZ is that
                                        // point's height above the level's elevation, because the
                                        // instances are created against that level.
                                        var columnPoint = equipmentConnetor.Origin + columnpipeDirection * (50 / 304.8);
                                        XYZ highOfPoint = columnPoint.UniteZ(columnPoint.Z - columnLevel.Elevation);

                                        // newPoint keeps the same X and Y, 70 mm lower.
                                        XYZ newPoint = new XYZ(highOfPoint.X, highOfPoint.Y, highOfPoint.Z - JtUnitConversion.MmToFoot(70));

                                        // A riser in the cold-water system gets a check valve and,
                                        // 70 mm lower, a shut-off valve; any other system gets a
                                        // single shut-off valve. The list order is the order in
                                        // which the valves are inserted below.
                                        if (oneColumnpipe.GetParameter("系统类型").AsValueString().Contains("家用冷水"))
                                        {
                                            FamilyInstance checkValve = WaterFamilyInstance.CreateInstance(Doc, highOfPoint, checkSymbol, columnLevel);
                                            FamilyInstance shutOffValve = WaterFamilyInstance.CreateInstance(Doc, newPoint, shutOffSymbol, columnLevel);

                                            familyInstances.Add(checkValve);
                                            familyInstances.Add(shutOffValve);
                                        }
                                        else
                                        {
                                            FamilyInstance shutOffValveCyj = WaterFamilyInstance.CreateInstance(Doc, highOfPoint, shutOffSymbol, columnLevel);
                                            familyInstances.Add(shutOffValveCyj);
                                        }

                                        transaction.Commit();

                                        #endregion

                                    }
                                }


                                #endregion
                                // The valves are inserted in a separate transaction after the pipe
                                // run has been committed.
                                using (Transaction trans = new Transaction(Doc, "处理阀件"))
                                {
                                    trans.Start();
                                    // The line is captured once from the unsplit riser, so every
                                    // valve is turned against the original riser even after
                                    // splits.
                                    var columnpipeLine = oneColumnpipe.GetCurve().GetLine();
                                    var pipeLineDirection = columnpipeLine.Direction;
                                    foreach (var valveInstance in familyInstances)
                                    {
                                        Spin(valveInstance, columnpipeLine);

                                        // InsertHPipeValve splits the riser at the valve. The
                                        // element it returns, cast to Pipe, becomes the pipe that
                                        // the next valve is inserted into.
                                        var columnpipe = oneColumnpipe.InsertHPipeValve(Doc, valveInstance, true);

                                        //在阀件的位置把管线分开，并放下阀件
                                        oneColumnpipe = columnpipe as Pipe;
                                    }
                                    trans.Commit();
                                }
                            }
                            else
                            {
                                StringBuilder stringBuilder = new StringBuilder();
                                // CreateFlex works in sub-transactions, which need this enclosing
                                // transaction to be open.
                                using (Transaction trans = new Transaction(Doc, "创建软管"))
                                {
                                    trans.Start();
                                    CreateFlex(Doc, angleValueInstance, familyInstance, ref stringBuilder);
                                    trans.Commit();
                                }

                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // A failure for one valve records its message and moves on. Work already
                        // committed stays in the model, including this valve's diameter change.
                        errorMessage.AddLine(ex.ExceptionMessage());
                        continue;
                    }
                }
            }
            catch (Exception ex1)
            {
                // Only errors outside the per-valve body reach here, such as enumerating a null
                // familinsttance2.
                errorMessage.AddLine(ex1.ExceptionMessage());
            }
        }

        /// <summary>
        /// 创建软管
        /// </summary>
        public void CreateFlex(Document doc, FamilyInstance angleValueInstance, FamilyInstance familyInstance, ref StringBuilder builder)
        {
            ConnectorSet angConnectors = angleValueInstance.MEPModel.ConnectorManager.Connectors;//角阀链接器
            Connector angleFCon = null;//角阀对应的连接器

            // The first outlet connector becomes the hose start and inlets are skipped; if the set
            // has no outlet, angleFCon stays null.
            if ((angConnectors != null && angConnectors.Size > 0))
            {
                foreach (Connector angCon in angConnectors)
                {
                    if (angCon.Direction == FlowDirectionType.Out)
                    {
                        angleFCon = angCon;
                        break;
                    }
                    else if (angCon.Direction == FlowDirectionType.In)
                    {
                        continue;
                    }
                }
            }
            else
            {
                // A null or empty connector set is reported and the method returns without
                // creating anything.
                builder.Append("角阀没有连接器");
                return;
            }

            #region 软管连接

            // The valve's type name chooses the equipment connector: cold-water text selects
            // connector 1 and hot-water text connector 2. Cold is tested first, so a name
            // containing both resolves to 1; a name with neither is reported and the method
            // returns.
            string criteriaStr = angleValueInstance.Symbol.Name;
            Connector criteriaCon;//变为比较的连接器
            if (criteriaStr.Contains("冷水"))
            {
                criteriaCon = WaterFamilyInstance.GetInstanceConnector(familyInstance, 1);
            }
            else if (criteriaStr.Contains("热水"))
            {
                criteriaCon = WaterFamilyInstance.GetInstanceConnector(familyInstance, 2);
            }
            else
            {
                builder.Append("构件，没有要连接的连接器");
                return;
            }


            // The hose type is looked up by name and cast to FlexPipeType when the hose is
            // created.
            MEPCurveType curveType = WaterPipe.GetMEPCurveTypeByName(doc, "软管", "");

            try
            {
                FlexPipe flexPipe = null;
                // Creation and connection run in two sub-transactions, so the hose exists with its
                // connectors before they are matched.
                using (SubTransaction transaction = new SubTransaction(doc))
                {
                    transaction.Start();
                    flexPipe = doc.Create.NewFlexPipe(angleFCon, criteriaCon, curveType as FlexPipeType);
                    transaction.Commit();
                }

                using (SubTransaction transaction = new SubTransaction(doc))
                {
                    transaction.Start();

                    // Each hose end is found by its distance to a target origin, so the connection
                    // does not depend on the order of the hose's connectors.
                    Connector newFlexCon2 = GetNearPointCon(flexPipe, criteriaCon.Origin);
                    Connector newFlexCon1 = GetNearPointCon(flexPipe, angleFCon.Origin);

                    // Diameter is twice the target connector's radius; for example, a radius of
                    // 0.0328 ft gives 0.0656 ft, about 20 mm.
                    WaterPipe.UpdateMepCurveDiameter(flexPipe, criteriaCon.Radius * 2);

                    newFlexCon2.ConnectTo(criteriaCon);
                    newFlexCon1.ConnectTo(angleFCon);

                    transaction.Commit();
                }
            }
            catch (Exception)
            {
                // A failure in either step appends one generic message, and the exception's
                // details are not kept.
                builder.Append("创建软管失败");
            }
            #endregion
        }


        /// <summary>
        /// 旋转阀件
        /// </summary>
        public void Spin(FamilyInstance familyinstance, Line pipeLine)
        {
            // Every rotation axis passes through the valve's own point, so the valve turns in
            // place.
            XYZ mp = familyinstance.GetPoint();
            XYZ p1 = pipeLine.GetEndPoint(0);
            XYZ p2 = pipeLine.GetEndPoint(1);
            //判断pipeLine是否垂直
            if (pipeLine.IsVCurve())
            {
                // For a vertical riser, the valve turns 90 degrees about a horizontal axis
                // parallel to Y.
                Line line = Line.CreateBound(mp, mp + XYZ.BasisY);
                ElementTransformUtils.RotateElement(Doc, familyinstance.Id, line, Math.PI * 0.5);
            }
            else

                //判断管线是否平行于Y轴
                if (Math.Round(p1.X, 2) == Math.Round(p2.X, 2))
                {
                    // End X values equal to two decimals of a foot count as a run parallel to Y;
                    // for example, 1.231 and 1.234 both round to 1.23. The valve turns 90 degrees
                    // about a vertical axis.
                    Line line = Line.CreateBound(mp, mp + XYZ.BasisZ);
                    ElementTransformUtils.RotateElement(Doc, familyinstance.Id, line, Math.PI * 0.5);
                }

                else if ((Math.Round(p1.X, 2) != Math.Round(p2.X, 2)) && (Math.Round(p1.Y, 2) != Math.Round(p2.Y, 2)) &&
                         (Math.Round(p1.Z, 2) == Math.Round(p2.Z, 2)))
                {
                    // For a level diagonal run, the valve turns about a vertical axis by the
                    // GetAngle result between the pipe's normal and the X axis, converted to
                    // radians. Any other non-vertical run, such as one along X, is left as placed.
                    Line line = Line.CreateBound(mp, mp + XYZ.BasisZ);
                    //获得管线的垂线

                    XYZ lineNormal = pipeLine.Direction.GetNormal(); //先通过方向轴获取管线垂线去与x进行比较  得到正确的方向
                    XYZ x = XYZ.Zero.GetExtendPoint(XYZ.BasisX, 10);  //获取x轴平行线画出夹角
                    XYZ y = XYZ.Zero.GetExtendPoint(lineNormal, 10);
                    double angle = GetAngle(y, x, true);
                    ElementTransformUtils.RotateElement(Doc, familyinstance.Id, line, angle.AngleToRadian());
                }

        }

        /// <summary>
        /// Returns the element's connector nearest to point, from a FamilyInstance's MEP model or
        /// an MEPCurve's manager. Other element types, or an empty set, give null, and on ties the
        /// first connector found is kept.
        /// </summary>
        public Connector GetNearPointCon(Element element, XYZ point)
        {
            Connector connector = null;
            ConnectorSet connectors;
            if (element is FamilyInstance)
            {
                connectors = (element as FamilyInstance).MEPModel.ConnectorManager.Connectors;
            }
            else if (element is MEPCurve)
            {
                connectors = (element as MEPCurve).ConnectorManager.Connectors;
            }
            else
            {
                return null;
            }

            // Starting at MaxValue means the first connector is always accepted.
            double lp = double.MaxValue;
            foreach (Connector con in connectors)
            {
                double nowP = con.Origin.DistanceTo(point);
                if (nowP < lp)
                {
                    lp = nowP;
                    connector = con;
                }
            }
            return connector;
        }

        /// <summary>
        /// Builds 10-unit segments from the origin along both directions and adds 180 to the angle
        /// the line helper returns; isCK mirrors this as 360 minus that sum. For example, a helper
        /// result of 30 gives 210, or 150 with isCK. Spin treats the result as degrees.
        /// </summary>
        public double GetAngle(XYZ originalDire, XYZ correctDire, bool isCK = false)
        {
            XYZ a = XYZ.Zero;
            double d = 10;
            XYZ x = a.GetExtendPoint(originalDire, d);
            XYZ y = a.GetExtendPoint(correctDire, d);
            Line line1 = Line.CreateBound(a, x);
            Line line2 = Line.CreateBound(a, y);
            var angle1 = line1.GetAngle(line2) + 180;
            if (isCK)
            {
                angle1 = 360 - angle1;
            }
            else
            {
            }
            return angle1;
        }

        /// <summary>
        /// 获取房间内所有管线放回给用管线列表
        /// </summary>
        public static List<Element> PipeInsideTheRoomBoundary(Room room, Document Doc, View view)
        {
            //获取房间底盒
            BoundingBoxXYZ boundingBox = room.get_BoundingBox(view);

            //房间对应的视图的生成标高
            Level genLevel = view.GenLevel;

            //标高的立面
            double viewLevelElevate = genLevel.GetParameter("立面").AsDouble();
            // The outline uses the room's plan extents with Z held to one foot above and below the
            // view level's elevation parameter, so only pipes near that level are caught.
            XYZ minPoint = new XYZ(boundingBox.Min.X, boundingBox.Min.Y, viewLevelElevate - 1);
            XYZ maxPoint = new XYZ(boundingBox.Max.X, boundingBox.Max.Y, viewLevelElevate + 1);
            // Matching compares bounding boxes, so a pipe crossing the box but outside the room's
            // actual shape is still returned.
            Outline outline = new Outline(minPoint, maxPoint);

            //获取所有包围框和这个包围框相交的构件Id
            BoundingBoxIntersectsFilter boxIntersectsFilter =
                new BoundingBoxIntersectsFilter(outline);

            //在视图中被boxIntersectsFilter过滤掉的构件
            FilteredElementCollector filter = new FilteredElementCollector(Doc, view.Id);
            // The collector is limited to elements in the view, and the results are then narrowed
            // to pipes in memory.
            List<Element> filterList = filter.WherePasses(boxIntersectsFilter).Where(x => x is Pipe).ToList();

            return filterList;
        }

    }
}
