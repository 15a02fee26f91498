/*
 * Lets the user pick a point on a fixture, then connects the fixture's drain connector to a nearby
 * horizontal drain pipe in the active plan view. The command drops a short riser 150 mm from the
 * connector and fits an S-trap at its lower end. It then joins the trap outlet to the chosen drain
 * in one of three ways: straight down with a tee, after turning the trap over the drain, or
 * through a short horizontal pipe plus riser. Each model change runs in its own Transaction inside
 * one TransactionGroup, which is rolled back when the shared error buffer is non-empty and
 * otherwise assimilated into a single undo step.
 */
using System;
using System.Text;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.Command;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.RevitCommon.UI;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.ResidentialWaterMonomer.BuildPath;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    [Transaction(TransactionMode.Manual)]
   public class DsConCmd:YjBaseCommand
    {
        /// <summary>
        /// Pipe type copied from the chosen drain pipe in DoWork; CreatePipeSw and CrateVPipe read
        /// it, so it must be set before either runs.
        /// </summary>
        private ElementId pipeTypeId;
        DebugLog errorLog = new DebugLog("创建管道并连接", SoftWareType.Revit);
        /// <summary>
        /// Exception text collected by CreatePipeSw and RoundSw; DoWork checks its length after
        /// each of those calls to decide whether to roll back the whole group.
        /// </summary>
        StringBuilder errorMessage = new StringBuilder();
        /// <summary>
        /// Readable failure summary added alongside errorMessage and shown in the same dialog.
        /// </summary>
        StringBuilder userMessage = new StringBuilder();
        /// <summary>
        /// Runs the steps in order: pick the fixture, choose the drain, build riser and trap, then
        /// pick a connection layout from where the trap outlet sits relative to the drain line.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The selection filter admits only family instances, and PointOnElement lets the user
            // click anywhere on one.
            Reference referenceElem = UIDoc.Selection.PickObject(ObjectType.PointOnElement, new SelectionFamilyInstance());
            FamilyInstance instance = Doc.GetElement(referenceElem.ElementId) as FamilyInstance;

            // Uses the connector that the helper returns for index 3 of the picked fixture as the
            // drain connector; its origin and radius drive the whole layout.
            Connector DrianginConnector = WaterFamilyInstance.GetInstanceConnector(instance, 3);

            XYZ xYZ2 = null;
            XYZ xYZ = DrianginConnector.Origin;
            Room room = instance.Room;
            ViewPlan viewPlan = Doc.ActiveView as ViewPlan;
            // Candidate pipes come from the fixture's room in the active plan view, with 400 mm
            // passed to the helper; Doc.ActiveView must be a plan, or viewPlan is null and later
            // level lookups fail.
            var pipes = WaterPipe.GetRoomPipes(room, Doc, viewPlan, JtUnitConversion.MmToFoot(400));
            Pipe nearPipe = null;
            List<Pipe> HorizontalPipeList = new List<Pipe>();
            foreach (Element element in pipes)
            {
                HorizontalPipeList.Add(element as Pipe);
            }
            // The out userMessage here is a local that hides the field; the dialogs below read
            // this.userMessage, which is filled by CreatePipeSw and RoundSw.
            nearPipe = TheNearestPipe(DrianginConnector, HorizontalPipeList,out StringBuilder catchMessage, out StringBuilder userMessage);
            // New pipes reuse the drain pipe's pipe type and piping system type so the fittings
            // can join them.
            pipeTypeId = WaterPipe.GetMEPCurveType(nearPipe, Doc).Id;
            ElementId mepSystemTypeId = WaterPipe.GetMepSystemType(nearPipe, Doc).Id;
            // Lower end of the short riser, straight below the connector: a connector at Z = 3.0
            // ft gives about 2.508 ft, since 150 mm is about 0.492 ft.
            XYZ MEPCurveDirection = new XYZ(xYZ.X, xYZ.Y,xYZ.Z- JtUnitConversion.MmToFoot(150));
            Pipe shortPipe = null;
            FamilyInstance swfamilyInstance = null;
            using (TransactionGroup transGroup = new TransactionGroup(Doc, "连接管道"))
            {
                transGroup.Start();
                Connector swConnector1 = null;
                Connector swConnector2 = null;
                // Connector radius doubled gives the diameter used for the trap's nominal size and
                // the horizontal pipe.
                double diameter = DrianginConnector.Radius * 2;
                CreatePipeSw(viewPlan, DrianginConnector, MEPCurveDirection, diameter, out shortPipe, out swfamilyInstance, ref swConnector1, ref swConnector2);
                // CreatePipeSw catches its own exceptions and only records them, so this length
                // check is the only sign that the trap step failed.
                if (errorMessage.Length > 0)
                {
                    JtTaskDialog.Show(TaskDialog, this.userMessage.ToString() + "\n" + errorMessage.ToString());
                    transGroup.RollBack();
                    return Result.Failed;
                }

                bool isProject = true;

                XYZ swpoint1 = swConnector1.Origin;
                XYZ swpoint2 = swConnector2.Origin;
                Line line = (nearPipe.Location as LocationCurve).Curve as Line;
                // Trap outlet moved vertically to the drain's height, so the test below compares
                // plan positions only.
                XYZ point3 = new XYZ(swpoint2.X, swpoint2.Y, line.GetEvaluate().Z);
                // True means the outlet already sits over the drain, so a vertical pipe and a tee
                // are enough.
                bool result = point3.IsInLine(line);
                if (result)
                {
                    //绘制垂直管
                    CrateVPipe(swpoint2,swConnector2, line, viewPlan, nearPipe);
                }
                else
                {
                    Curve line1 =line;
                    // The circle is centred under the trap inlet, and its radius is the
                    // inlet-to-outlet distance in plan. If it meets the drain, turning the trap
                    // about its inlet can bring the outlet over the drain.
                    double distance = swpoint1.UniteZ(0).DistanceTo(swpoint2.UniteZ(0));
                    Arc small_circle = JtArc.CreateRound(swConnector1.Origin.UniteZ(line1.GetEvaluate().Z), distance);
                    List<XYZ> list = small_circle.GetInsterPoint(line1);
                    // For example, with the inlet at plan (0, 0), the outlet at (0.5, 0) and the
                    // drain along y = 0.3, the circle x² + y² = 0.25 meets it at x = ±0.4, so a
                    // turn can place the outlet at (0.4, 0.3) or (-0.4, 0.3).
                    if (list != null && list.Count != 0)
                    {

                        // RoundSw turns the trap and adds the riser and tee; like CreatePipeSw it
                        // only records failures, hence the second length check.
                        RoundSw(viewPlan, line, swpoint1, swpoint2, swConnector1, swfamilyInstance, nearPipe);
                        if (errorMessage.Length > 0)
                        {
                            JtTaskDialog.Show(TaskDialog, this.userMessage.ToString() + "\n" + errorMessage.ToString());
                            transGroup.RollBack();
                            return Result.Failed;
                        }

                    }
                    else
                    {
                        //图片中标识点
                        XYZ point4 = swpoint2.GetProject(line);
                        Line line2 = Line.CreateBound(point4, swpoint2);
                        // Plan distance from the outlet to its foot on the drain line, converted
                        // to mm; below 200 mm the trap is turned.
                        if (JtUnitConversion.FootToMm(point4.DistanceTo(swpoint2.UniteZ(point4.Z))) < 200)
                        {
                            using (Transaction cmd = new Transaction(Doc, "旋转S弯"))
                            {
                                cmd.Start();
                                double angle = 180;
                                // Turning 180° about a vertical axis through the inlet keeps the
                                // inlet joined to the riser and puts the outlet on the opposite
                                // side of it in plan.
                                ElementTransformUtils.RotateElement(Doc, swfamilyInstance.Id, Line.CreateBound(swpoint1, new XYZ(swpoint1.X, swpoint1.Y, swpoint1.Z + 1)), JtUnitConversion.AngleToRadian(angle));
                                cmd.Commit();
                            }
                        }
                        //图片红点位置
                        ConnectorSet connectors2 = swfamilyInstance.MEPModel.ConnectorManager.Connectors;

                        Connector connectorNew = null;
                        #region 获得连接件中点的坐标
                        // Connector positions are read again after the possible turn; any
                        // connector not at the inlet becomes connectorNew, the last one found
                        // winning.
                        foreach (Connector curConnector in connectors2)
                        {
                            if (curConnector.Origin.DistanceTo(swpoint1)<0.001)
                            {
                                continue;
                            }
                            else
                            {
                                connectorNew = curConnector;
                            }
                        }
                        #endregion
                        Pipe pipe0 = null;
                        Pipe pipe = null;
                        // xYZ3 lies straight below the outlet at drain height, and xYZ4 is the
                        // outlet projected onto the drain line; the horizontal pipe runs between
                        // them.
                        XYZ xYZ3 = new XYZ(connectorNew.Origin.X, connectorNew.Origin.Y, line.GetEvaluate().Z);
                        XYZ xYZ4 = connectorNew.Origin.GetProject(line);
                        //绘制水平小横管
                        using (Transaction cmd1 = new Transaction(Doc, "创建小横管"))
                        {
                            cmd1.Start();
                            // This overload takes the system type too, because the pipe is not
                            // started from a connector that would supply one.
                            pipe0 = Pipe.Create(Doc, mepSystemTypeId, pipeTypeId, viewPlan.GenLevel.Id, xYZ3, xYZ4);
                            cmd1.Commit();
                        }
                        using (Transaction cmd2 = new Transaction(Doc, "修改小横管直径"))
                        {
                            cmd2.Start();
                            // The diameter is set in a separate transaction after creation,
                            // through the parameter named 直径.
                            pipe0.GetParameter("直径").Set(diameter);
                            cmd2.Commit();
                        }
                        List<Connector> connectors = ((MEPCurve)nearPipe).ConnectorManager.Connectors.Cast<Connector>().ToList();
                        // When the foot point is not reported as on the drain, the drain's nearest
                        // end is dragged out to it and an elbow is used; otherwise a tee joins the
                        // middle of the drain.
                        if (!xYZ4.IsInLine(line))
                        {
                            Connector connector = null;
                            var distance1 = double.MaxValue;
                            // Keeps the drain connector closest to xYZ4, normally the end nearer
                            // the new horizontal pipe.
                            foreach (Connector curConnector in connectors)
                            {
                               if(curConnector.Origin.DistanceTo(xYZ4) < distance1)
                                {
                                    distance1 = curConnector.Origin.DistanceTo(xYZ4);
                                    connector = curConnector;
                                }
                            }
                            MEPCurve pipe1 = nearPipe;
                            using (Transaction cmd3 = new Transaction(Doc, "拉长横管"))
                            {
                                cmd3.Start();
                                // Moves that end connector to xYZ4, lengthening the drain until it
                                // meets the horizontal pipe's end.
                                WaterPipe.MovePipeCon(pipe1, connector.Origin, xYZ4);
                                cmd3.Commit();
                            }
                            #region 连接管道

                            using (Transaction cmd4 = new Transaction(Doc, "连接管道"))
                            {
                                cmd4.Start();
                                MEPCurve mEPCurve1 = pipe0;
                                MEPCurve mEPCurve2 = nearPipe;
                                MEPCurveLinkUtils.NewElbowFitting(mEPCurve1, mEPCurve2);
                                cmd4.Commit();
                            }
                            #endregion
                          
                        }
                        else
                        {
                            #region 连接管道
                            using (Transaction cmd5 = new Transaction(Doc, "连接管道"))
                            {
                                cmd5.Start();
                                MEPCurve mEPCurve1 = null;
                                MEPCurve mEPCurve2 = pipe0;
                                MEPCurve mEPCurve3 = nearPipe;
                                int intclick = 0;
                                // The helper receives both pipes by reference with a null third
                                // curve and a zero counter; their contents after the call are not
                                // read here.
                                MEPCurveLinkUtils.NewTeeFittingAuto(Doc, ref mEPCurve2, ref mEPCurve3, ref mEPCurve1, ref intclick);
                                cmd5.Commit();
                            }
                            #endregion
                        }
                        #region 垂直管
                        using (Transaction cmd1 = new Transaction(Doc, "创建小立管"))
                        {
                            cmd1.Start();
                            // Riser from the trap outlet down to xYZ3, the start of the horizontal
                            // pipe, so the elbow below can join their shared end.
                            pipe = Pipe.Create(Doc, pipeTypeId, viewPlan.GenLevel.Id, connectorNew, xYZ3);
                            cmd1.Commit();
                        }
                        #region 连接管道
                        MEPCurve mEPCurve4 = pipe;
                        MEPCurve mEPCurve = pipe0;
                        using (Transaction cmd6 = new Transaction(Doc, "连接横管立管"))
                        {
                            cmd6.Start();
                            MEPCurveLinkUtils.NewElbowFitting(mEPCurve4, mEPCurve);
                            cmd6.Commit();
                        }
                        #endregion
                        #endregion
                    }

                }
                // Merges every transaction above into one undo step; the early returns roll the
                // group back instead.
                transGroup.Assimilate();
            }

            return Result.Succeeded;
        }
       /// <summary>
       /// Drops a vertical pipe from the given trap connector to its projection on the drain line
       /// and tees it into the drain; the xYZ2 argument is not read.
       /// </summary>
       public void CrateVPipe(XYZ xYZ2, Connector swWonnector2, Line hLine, ViewPlan viewPlan, Pipe nearPipe)
        {
            // Projection onto the drain line gives the riser's lower end straight below the
            // connector.
            XYZ point5 =swWonnector2.Origin.GetProject(hLine);
            Pipe pipe3 = null;
            try
            {
                using (Transaction riserTransaction = new Transaction(Doc, "创建小立管"))
                {
                    riserTransaction.Start();
                    pipe3 = Pipe.Create(Doc, pipeTypeId, viewPlan.GenLevel.Id, swWonnector2, point5);
                    riserTransaction.Commit();
                }
            }
            catch (Exception exception)
            {
                // A failed riser is only reported in a dialog; the tee step below still runs with
                // pipe3 left null.
                JtTaskDialog.Show(TaskDialog, exception.Message + "\n" + exception.StackTrace);

            }
            MEPCurve tupian = null;
            MEPCurve mEPCurve1 = pipe3;
            MEPCurve mEPCurve2 = nearPipe;
            int intclick = 0;
            #region 连接管道
            using (Transaction cmd1 = new Transaction(Doc, "连接横管立管"))
            {
                cmd1.Start();
                // The tee joins the riser's lower end into the drain, with a null third curve and
                // a zero counter passed by reference.
                MEPCurveLinkUtils.NewTeeFittingAuto(Doc, ref mEPCurve1, ref mEPCurve2, ref tupian, ref intclick);
                cmd1.Commit();
            }
            #endregion

        }
        /// <summary>
        /// 获取排水设备连接件指定方向上的最近的横管
        /// </summary>
        /// <param name="connector"></param>
        /// <param name="pipeList"></param>
        /// <param name="catchMessage"></param>
        /// <param name="userMessage"></param>
        /// <returns></returns>
        public Pipe TheNearestPipe(Connector connector, List<Pipe> pipeList,out StringBuilder catchMessage,out StringBuilder userMessage)
        {
            // Finds the drain pipe for the connector in two passes over pipeList, both in plan at
            // Z = 0 and limited to horizontal pipes at least 300 mm long; returns null when the
            // connector is null or no pipe qualifies.
            Pipe pipe = null;
           catchMessage = new StringBuilder();
           userMessage = new StringBuilder();
            List<Pipe> fittingHorizontalPyl = new List<Pipe>();
            foreach (var p in pipeList)
            {
                if(WaterPipe.GetMepSystemType(p,Doc).Id==new ElementId(4039509))
                {
                    fittingHorizontalPyl.Add(p);
                }
            }
            // Despite its name, this value is only the Z that points and lines are flattened to.
            var angle = 0.0;
            //方向上的横管
            if (connector != null && connector.Origin != null)
            {

                XYZ startPoint = connector.Origin;
                startPoint = startPoint.UniteZ(angle);//平移到与横管同一直线上
                double nearValue = double.MaxValue;
                foreach (var curPipe in pipeList)
                {
                    
                    // Sloped or vertical pipes are skipped in both passes.
                    if (!MepCurveCheck.IsHorizontal_Kz(curPipe))
                    {
                        continue;
                    }
                    Line curLine = (curPipe.Location as LocationCurve).Curve as Line;
                    // Pipes under 300 mm (about 0.984 ft) are skipped as too short to connect to.
                    if(curLine.Length < JtUnitConversion.MmToFoot(300))
                    {
                        continue;
                    }
                    #region//平移到与创建的横管同一直线上
                    curLine = curLine.UniteZ(angle);
                    // Foot of the perpendicular from the connector to the pipe's line; it decides
                    // whether the connector faces the pipe sideways.
                    XYZ curTransLine1Point = startPoint.GetProject(curLine);

                    // A pipe counts in the first pass only when the foot lands within it or on an
                    // end point, i.e. the connector lies beside the pipe rather than beyond its
                    // ends.
                    if (curTransLine1Point.IsInLine(curLine) || curTransLine1Point.IsEqual(curLine.GetEndPoint(0)) || curTransLine1Point.IsEqual(curLine.GetEndPoint(1)))
                     #endregion
                    {
                        // Among such pipes, the one with the shortest perpendicular plan distance
                        // wins.
                        if (startPoint.DistanceTo(curTransLine1Point) < nearValue)
                        {
                            nearValue = startPoint.DistanceTo(curTransLine1Point);
                            pipe = curPipe;
                        }

                    }
                    else
                    {
                        continue;
                    }

                }
                double nearValue2 = double.MaxValue;
                // Second pass, used only when no pipe faced the connector: picks the pipe whose
                // flattened curve is closest to the connector by the curve's own point distance.
                if (pipe == null || pipe.Id == null)
                {
                    #region//在0度至180度方向上找不到横管时搜索附近的横管
                    foreach (var curPipe in pipeList)
                    {
                        if (!MepCurveCheck.IsHorizontal_Kz(curPipe))
                        {
                            continue;
                        }
                        Line curLine = (curPipe.Location as LocationCurve).Curve as Line;
                        if (curLine.Length < JtUnitConversion.MmToFoot(300))
                        {
                            continue;
                        }
                        curLine = curLine.UniteZ(angle);
                        if (curLine.Distance(startPoint) < nearValue2)
                        {
                            pipe = curPipe;
                            nearValue2 = curLine.Distance(startPoint);
                        }

                    }
                    #endregion
                }

            }
            // The returned pipe may be null; the out builders are always new and empty.
            return pipe;
        }
        /// <summary>
        /// 创建紧贴排水器具的存水弯
        /// </summary>
        /// <param name="viewPlan"></param>
        /// <param name="connector"></param>
        /// <param name="endPoint"></param>
        /// <param name="diameter"></param>
        /// <param name="shortPipe"></param>
        /// <param name="swfamilyInstance"></param>
        /// <param name="swConnector1"></param>
        /// <param name="swConnector2"></param>
        public void CreatePipeSw(ViewPlan viewPlan, Connector connector, XYZ endPoint, double diameter, out Pipe shortPipe, out FamilyInstance swfamilyInstance, ref Connector swConnector1, ref Connector swConnector2)
        {
            // Builds the 150 mm riser from the fixture connector to endPoint, places the S-trap at
            // its lower end and joins them, returning the trap and its inlet (swConnector1) and
            // outlet (swConnector2); on any exception it records the error in the shared buffers
            // and leaves later outputs null.
            shortPipe=null;
            swfamilyInstance = null;
            swConnector1 = null;
            swConnector2 = null;
            try
            {
                using (Transaction riserTransaction = new Transaction(Doc, "创建小立管"))
                {
                    riserTransaction.Start();
                    // Starting the pipe from the connector gives it the connector's system, so
                    // only the pipe type is passed.
                    shortPipe = Pipe.Create(Doc, pipeTypeId, viewPlan.GenLevel.Id, connector, endPoint);
                    riserTransaction.Commit();
                }
                //存水弯族
                JtFamily.Load(Doc, "180°S型存水弯", $"{BPath.ProgramPath}\\FamilyLib\\2018\\ConnectionSewagePipeFamily\\180°S型存水弯.rfa", out _);
                // The trap family is loaded from the program folder by file name and then looked
                // up by name among pipe accessory symbols.
                FamilySymbol swFamilySymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "180°S型存水弯");
                using (Transaction activate = new Transaction(Doc, "激活族"))
                {
                    activate.Start();
                    // A family symbol must be active before an instance of it can be placed.
                    if (!swFamilySymbol.IsActive) swFamilySymbol.Activate();
                    activate.Commit();
                }
                //获得排水管偏移
                double shortPipeOffset = WaterElement.GetElementOffset(shortPipe);
                // Trap position with its Z made relative to the view's level; that same relative Z
                // is written to the 偏移 offset parameter below.
                XYZ XYZ2 = new XYZ(endPoint.X, endPoint.Y, endPoint.Z - viewPlan.GenLevel.Elevation);
                using (Transaction cmd = new Transaction(Doc, "创建S弯"))
                {
                    cmd.Start();
                     swfamilyInstance= WaterFamilyInstance.CreateFamilyInstance(Doc, XYZ2, swFamilySymbol, shortPipe, viewPlan.GenLevel, -1);
                    swfamilyInstance.GetParameter("偏移").Set(XYZ2.Z);
                    cmd.Commit();
                }
                using (Transaction cmd2 = new Transaction(Doc, "修改S弯公称直径"))
                {
                    cmd2.Start();
                    // Trap size follows the fixture connector's diameter.
                    swfamilyInstance.GetParameter("公称直径").Set(diameter);
                    cmd2.Commit();
                }
                //并寻找与排水设备连接的S弯的那个连接件
                List<Connector> ShortpipeesConnectors = ((MEPCurve)shortPipe).ConnectorManager.Connectors.Cast<Connector>().ToList();
                Connector condition = null;
                var value = double.MaxValue;
                // The riser's connector with the lowest Z is its lower end at endPoint, the one
                // that meets the trap.
                foreach (var conner in ShortpipeesConnectors)
                {
                    if (conner.Origin.Z < value)
                    {
                        value = conner.Origin.Z;
                        condition = conner;
                    }
                }
                ConnectorSet connectors2 = swfamilyInstance.MEPModel.ConnectorManager.Connectors;
                // The trap connector within 0.001 ft of endPoint is the inlet; any other is taken
                // as the outlet, the last one if there are several.
                foreach (Connector curConnector in connectors2)
                {
                    if (curConnector.Origin.DistanceTo(endPoint) < 0.001)
                    {
                        swConnector1 = curConnector;
                    }
                    else
                    {
                        swConnector2 = curConnector;
                    }
                }
                using (Transaction cmd5 = new Transaction(Doc, "连接S弯和小立管"))
                {
                    cmd5.Start();
                    // Joins the riser's lower end to the trap inlet so the two stay attached when
                    // the trap is later turned.
                    condition.ConnectTo(swConnector1);
                    cmd5.Commit();
                }
                
            }
            catch (Exception exception)
            {
                // Failures are not rethrown; DoWork sees them only through errorMessage.
                errorMessage.AddLine(exception.ExceptionMessage());
                userMessage.AddLine("创建立管 存水弯或连接立管存水弯出错");
            }
        }

        /// <summary>
        /// 旋转和连接管道S型弯
        /// </summary>
        /// <param name="viewPlan"></param>
        /// <param name="hLine"></param>
        /// <param name="xYZ"></param>
        /// <param name="xYZ2"></param>
        /// <param name="swConnector1"></param>
        /// <param name="swfamilyInstance"></param>
        /// <param name="nearPipe"></param>
        public void RoundSw(ViewPlan viewPlan, Line hLine, XYZ xYZ, XYZ xYZ2, Connector swConnector1, FamilyInstance swfamilyInstance, Pipe nearPipe)
        {
            // Turns the trap about a vertical axis through its inlet so its outlet lands on the
            // drain line, then runs CrateVPipe for each trap connector not at the inlet.
            try
            {
                Curve line1 = hLine;
                double distance = xYZ.UniteZ(0).DistanceTo(xYZ2.UniteZ(0));
                Arc small_circle = JtArc.CreateRound(swConnector1.Origin.UniteZ(line1.GetEvaluate().Z), distance);
                List<XYZ> list = small_circle.GetInsterPoint(line1);
                if (list != null && list.Count != 0)
                {
                    // Takes the second intersection point, so the helper must return at least two;
                    // the flattened segment from inlet to that point gives the wanted outlet
                    // direction.
                    Line line2 = Line.CreateBound(xYZ, list[1]);
                    double angle = 0;
                    line2 = line2.UniteZ(angle);
                    // HandOrientation is the instance's local X direction in model space,
                    // flattened to plan; the turn angle is measured from the wanted direction to
                    // it.
                    XYZ xYZ5 = swfamilyInstance.HandOrientation.UniteZ(0);
                    double angle2 = JtXYZ.GetAngle(line2.Direction, xYZ5.UniteZ(line2.Direction.Z), false);
                    using (Transaction cmd = new Transaction(Doc, "旋转S弯"))
                    {
                        cmd.Start();
                        // GetAngle's result is treated as degrees and converted to radians; the
                        // axis through the inlet keeps the inlet in place.
                        ElementTransformUtils.RotateElement(Doc, swfamilyInstance.Id, Line.CreateBound(xYZ, new XYZ(xYZ.X, xYZ.Y, xYZ.Z + 1)), JtUnitConversion.AngleToRadian(angle2));
                        cmd.Commit();
                    }
                }
                ConnectorSet connectors2 = swfamilyInstance.MEPModel.ConnectorManager.Connectors;
                // The inlet connector, within 0.001 ft of xYZ, is skipped; each other connector
                // gets its own riser and tee.
                foreach (Connector curConnector in connectors2)
                {
                    if (curConnector.Origin.DistanceTo(xYZ) < 0.001)
                    {
                    }
                    else
                    {
                        CrateVPipe(xYZ2, curConnector, hLine, viewPlan, nearPipe);
                    }
                }

            }
            catch (Exception exception)
            {
                // Errors are recorded for DoWork rather than rethrown, so the group can be rolled
                // back there.
                errorMessage.AddLine(exception.ExceptionMessage());
                userMessage.AddLine("旋转存水弯或创建立管并连接横管时出错");
            }
        }
    }
}
