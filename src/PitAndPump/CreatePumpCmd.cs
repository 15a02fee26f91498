/*
 * Tries to place two pumps in each stored pit that passes a size check, then pipes them out to the
 * building edge. DoWork switches to the lowest level's plan view and opens one transaction group.
 * CreatePumpMethod loads the pump family, reads pit records from project information through
 * RevitDateGet, and calls PlaceFamily for each pit. PlaceFamily sets two pump instances inside the
 * pit outline and hands them to GeneratingTube, which builds risers, tees and elbows, asks
 * CreateFittings for valves and gauges, and finishes with OutOfMonomer, which routes a pipe to the
 * nearest outer wall. The static pit list, obstacle curves and path map are reset at the start of
 * each run, and the obstacle curves then grow pit by pit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.ResidentialWaterMonomer.TestFunction;
using Level = Autodesk.Revit.DB.Level;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle;
using ObnoRex.RevitCommon.PipeCreateModule;
using ObnoRex.RevitCommon.FunctionalModule;
using MEPSystemType = Autodesk.Revit.DB.MEPSystemType;
using Pipe = Autodesk.Revit.DB.Plumbing.Pipe;

namespace ObnoRex.ResidentialWaterMonomer.PitAndPump
{
    /// <summary>
    /// 潜污泵＋潜污泵出单体
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CreatePumpCmd : YjBaseCommand
    {
        /// <summary>
        /// Pit records for the current run, rebuilt by CreatePumpMethod from project information.
        /// Element ids in a record are parsed with Int32.Parse where they are used, and the two
        /// case flags are compared against fixed text.
        /// </summary>
        private static List<PitRelatedData> pitRelatedData = null;
        /// <summary>
        /// Obstacle curves collected by OutOfMonomer: room outlines and pipe clearance boxes at the
        /// routing height. CreatePumpMethod clears it once per run, so the path search for each
        /// later pit also sees the obstacles added for earlier pits.
        /// </summary>
        public static List<Curve> hreads=new List<Curve>();
        /// <summary>
        /// The three pit parameter names that GetBoxLines uses to build the pit outline;
        /// CreatePumpMethod reads the same three names one by one for its size check.
        /// </summary>
        private string[] balance = new string[] {"长度", "深度", "宽度"};
        /// <summary>
        /// Path-search map shared by OutOfMonomer calls. It is built with GetMapData when it is
        /// null or has zero columns, and otherwise refreshed from hreads with SetMapData. It is set
        /// to null at the start of each run, so a new run never reuses a map from a previous run.
        /// </summary>
        public static MapDataInfo mapDataInfo = null;
        /// <summary>
        /// Returns Succeeded in every case. An exception from any step is shown to the user by
        /// ShowExceptionMessage instead of failing the command, so the caller never receives Failed
        /// or Cancelled.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                // Levels are sorted by elevation so that First picks the lowest one. An empty
                // level list makes First throw, and that exception lands in the catch below.
                List<Element> levels = JtLevel.GetLevels(Doc);
                List<Level> levelList = new List<Level>();
                foreach (var VARIABLE in levels)
                {
                    levelList.Add(VARIABLE as Level);
                }

                levelList = levelList.OrderBy(x => x.Elevation).ToList();
                Level oneLevel = levelList.First();
                // Opens the "给排水建模平面" plan of the lowest level. Pipes created later in
                // GeneratingTube take their level from Doc.ActiveView.GenLevel, so the view made
                // active here sets their level until OutOfMonomer switches to the B1 view.
                View viewPlan = JtElement.GetViewPlan(oneLevel, Doc, null, "给排水建模平面");
                commandData.Application.ActiveUIDocument.ActiveView = viewPlan;
                // All the small transactions opened by the steps below run inside this group, and
                // Assimilate merges them into one undo entry. If CreatePumpMethod throws before
                // that, the group is disposed without Assimilate and the transactions committed
                // inside it are rolled back.
                using (TransactionGroup transGroup = new TransactionGroup(Doc, "潜污泵和潜污泵出单体"))
                {
                    transGroup.Start();
                    CreatePumpMethod();

                    transGroup.Assimilate();
                }
             
            }
            catch (Exception e)
            {
                JtException.ShowExceptionMessage(e);
            }
            return Result.Succeeded;
        }
        /// <summary>
        /// 生成潜污泵
        /// </summary>
        public  void CreatePumpMethod()
        {
            // cathMessage gathers internal diagnostics, which are also written to this debug log.
            // userMessage gathers hints for the user. Both are shown in task dialogs at the end.
            DebugLog debugLog = new DebugLog("创建潜污泵",SoftWareType.Elec);
            StringBuilder cathMessage = new StringBuilder();
            StringBuilder userMessage = new StringBuilder();
            FamilySymbol familySymbol = null;
            StringBuilder message1;
            // Loads the pump family from the program's family library. Any load message is kept in
            // cathMessage and the run continues.
            JtFamily.Load(Doc, "潜污泵", BPath.ProgramPath + @"\FamilyLib\2018\CreatePumpFamily\潜污泵.rfa",
                out message1);
            if (message1.Length > 0) JtString.AddLine(cathMessage, message1);
            // Looks up the pump symbol by name among mechanical equipment. Revit requires a symbol
            // to be active before instances of it are placed, hence the activation transaction
            // that follows.
            familySymbol =
                WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_MechanicalEquipment, "潜污泵");
            using (Transaction trans = new Transaction(Doc, "激活族"))
            {
                trans.Start();
                if (!familySymbol.IsActive) familySymbol.Activate();
                trans.Commit();
            }
            // The static state is reset here, so each run starts with an empty pit list, no path
            // map and no obstacle curves even though the fields are static.
            pitRelatedData = new List<PitRelatedData>();
            mapDataInfo = null;
            hreads.Clear();
            // Fills pitRelatedData from project information. When no records are stored, the list
            // stays empty and the else branch below reports it.
            RevitDateGet(Doc, pitRelatedData);
            if (pitRelatedData != null && pitRelatedData.Count > 0)
            {
                foreach (var item in pitRelatedData)
                {
                    // Element ids are stored as text and parsed with Int32.Parse. A non-numeric
                    // value throws FormatException, which ends the whole run through the catch in
                    // DoWork. The as-casts give null when the element is absent or of another
                    // type.
                    Room roomDrain = Doc.GetElement(new ElementId(Int32.Parse(item.roomId))) as Room;
                    FamilyInstance sumpInstance = Doc.GetElement(new ElementId(Int32.Parse(item.familyInstance))) as FamilyInstance;
                    XYZ xYZ1 = JtXYZ.CovertXYZ(item.connPoint);          
                    // The pit instance. Its three dimension parameters are read in internal units
                    // (feet) and compared with the minimums.
                    FamilyInstance sump = Doc.GetElement(new ElementId(Int32.Parse(item.familyInstance))) as FamilyInstance;
                    // The minimums are 1000 mm for 长度 and 深度 and 100 mm for 宽度, converted to feet.
                    // Example: a pit 1200 mm long, 900 mm deep and 800 mm wide fails on depth. It
                    // is reported with its element id in both message builders and skipped by
                    // continue, so no pump is placed in it.
                    double minLength = JtUnitConversion.MmToFoot(1000);
                    double minDepth = JtUnitConversion.MmToFoot(1000);
                    double minWidth = JtUnitConversion.MmToFoot(100);
                    double sumpLength = JtElement.GetParameter(sump, "长度").AsDouble();
                    double sumpDepth = JtElement.GetParameter(sump, "深度").AsDouble();
                    double sumpWidth = JtElement.GetParameter(sump, "宽度").AsDouble();
                    if (sumpLength < minLength || sumpDepth < minDepth || sumpWidth < minWidth)
                    {
                        JtString.AddLine(userMessage, "集水坑的尺寸不符合规范，请检查" + sump.Id);
                        JtString.AddLine(cathMessage, "集水坑的尺寸不符合规范" + sump.Id);
                        continue;
                    }

                    // Selects one of three cases from the stored text. A connPoint of exactly
                    // "Null" marks the upper case and wins over the transfer flag. Otherwise, a
                    // transferLayer of exactly "True" marks the transfer case. Anything else is
                    // the normal case.
                    bool isUpper = false;
                    bool isZhuanCeng = false;
                    if (item.connPoint.Equals("Null"))
                    {
                        isUpper = true;
                    }
                    else if (item.transferLayer.Equals("True"))
                    {
                        isZhuanCeng = true;
                    }

                    // Transfer case: the stored connection point is parsed, and the true flag
                    // passed on makes GeneratingTube run its riser-to-B1 branch. Only the X and Y
                    // of the point matter, because PlaceFamily replaces Z with a height based on
                    // the pit's depth.
                    if (isZhuanCeng)
                    {
                        XYZ point = JtXYZ.CovertXYZ(item.connPoint);
                        StringBuilder cathMessage1;
                        StringBuilder userMessage1;
                        PlaceFamily(sump, point, familySymbol, roomDrain, out cathMessage1, out userMessage1,
                            isZhuanCeng);
                        if (cathMessage1.Length > 0) JtString.AddLine(cathMessage, cathMessage1);
                        if (userMessage1.Length > 0) JtString.AddLine(userMessage, userMessage1);
                    }
                    else if (isUpper && !isZhuanCeng)
                    {
                        // No connection point was stored: the pumps go at the pit's own point.
                        XYZ point = JtElement.GetPoint(sump);
                        bool b = true;
                        StringBuilder cathMessage1;
                        StringBuilder userMessage1;
                        PlaceFamily(sump, point, familySymbol, roomDrain, out cathMessage1, out userMessage1, false);
                        if (cathMessage1.Length > 0) JtString.AddLine(cathMessage, cathMessage1);
                        // In the upper case, the room id is logged to the internal messages after
                        // placement. The pumps and pipes are still built at the pit's own point.
                        JtString.AddLine(cathMessage, "该房间上层存在问题，请检查" + item.roomId);
                    }
                    else if (!isUpper && !isZhuanCeng)
                    {
                        // Normal case: the same as the transfer case, except that the false flag
                        // sends GeneratingTube down its same-level branch.
                        XYZ point = JtXYZ.CovertXYZ(item.connPoint);
                        bool b = true;
                        StringBuilder cathMessage1;
                        StringBuilder userMessage1;
                        PlaceFamily(sump, point, familySymbol, roomDrain, out cathMessage1, out userMessage1, false);
                        if (cathMessage1.Length > 0) JtString.AddLine(cathMessage, cathMessage1);
                        if (userMessage1.Length > 0) JtString.AddLine(userMessage, userMessage1);
                    }
                    
                }
            }
            else
            {
                // Reached when project information held no pit records at all.
                JtString.AddLine(cathMessage, "获取集水坑信息时为空值");
                JtString.AddLine(userMessage, "请检查是否放置集水坑");
            }
            // The internal messages are logged and shown first, then the user hints in a separate
            // dialog, so a run with both produces two dialogs in that order.
            if (cathMessage.Length > 0)
            {
                debugLog.Debug(cathMessage.ToString());
                JtTaskDialog.Show(TaskDialog, cathMessage.ToString());
            }

            if (userMessage.Length > 0)
            {
                JtTaskDialog.Show(TaskDialog, userMessage.ToString());
            }
        }
        /// <summary>
        /// 在集水坑内放置潜污泵，调整朝向避免与集水坑边界相交，再在旁边放置第二台潜污泵并生成管道
        /// </summary>
        /// <param name="familyInstance"></param>
        /// <param name="point"></param>
        /// <param name="familySymbol"></param>
        public void PlaceFamily(FamilyInstance familyInstance, XYZ point, FamilySymbol familySymbol, Room room,
            out StringBuilder cathMessage, out StringBuilder userMessage,bool isZhuanCeng)
        {
            // The out builders are created before the try so that the caller can read their Length
            // even when the catch below has swallowed an exception.
            cathMessage = new StringBuilder();
            userMessage = new StringBuilder();
            try
            {              
                // Outline lines of the pit, built from its 长度, 深度 and 宽度 parameters. They are kept
                // unchanged and later serve as the polygon that the second pump must fall inside.
                List<Line> lines1 = JtFamilyInstance.GetBoxLines(familyInstance, Doc, balance);
                // Both pumps are placed on the pit's level.
                Level level1 = Doc.GetElement(familyInstance.LevelId) as Level;

                FamilyInstance newFamilyInstance = null;
                using (Transaction trans = new Transaction(Doc, "放置潜污泵1"))
                {
                    // The placement Z becomes the negative of the pit's 深度 plus 200 mm, so only
                    // the X and Y of the incoming point survive. Example: a 1500 mm deep pit puts
                    // the pump at −1300 mm, expressed in feet.
                    trans.Start();
                    //降低放置高度
                    point = JtXYZ.UniteZ(point, -JtElement.GetParameter(familyInstance, "深度").AsDouble() +
                                                JtUnitConversion.MmToFoot(200));
                    newFamilyInstance =
                        WaterFamilyInstance.CreateInstance(Doc, point, familySymbol, level1, -1);
                    trans.Commit();
                }

                // Keeps the lowered point so the second pump can be set at the same height.
                XYZ newXYZ = point;
                using (Transaction trans = new Transaction(Doc, "判断朝向"))
                {
                    trans.Start();
                    // Compares the hand directions of the pit and the new pump. Perpendicular,
                    // equal (tolerance 0.01) or opposite (tolerance 0.001) directions are left
                    // alone. Any other pair is turned about a vertical axis through the placement
                    // point by the angle GetAngle returns in degrees, converted to radians.
                    XYZ facing = familyInstance.HandOrientation;
                    XYZ facing2 = newFamilyInstance.HandOrientation;

                    if (JtXYZ.IsVertical(facing, facing2) || JtXYZ.IsVectorsEqual(facing, facing2, false, 0.01))
                    {
                    }
                    else if (JtXYZ.IsEqual(facing.Negate(), facing2, 0.001))
                    {
                    }
                    else
                    {
                        double angle = JtXYZ.GetAngle(facing, facing2, true);
                        ElementTransformUtils.RotateElement(Doc, newFamilyInstance.Id,
                            Line.CreateBound(point, new XYZ(point.X, point.Y, point.Z + 1)),
                            JtUnitConversion.AngleToRadian(angle));
                    }

                    trans.Commit();
                }

                // Turns the pump in 90° steps until its outline no longer crosses the pit outline,
                // with both outlines flattened to Z 0. count reaches 1 before the first turn and
                // the loop exits when it reaches 7. So at most six turns happen, which covers all
                // four orientations, and the pump may still cross after the last check.
                int count = 0;
                while (true)
                {
                    List<Line> lines2 = JtFamilyInstance.GetBoxLines(familyInstance, Doc, balance);
                    WaterLine.SetCurvesZ(lines2, 0);
                    // The pump's outline comes from GetBoxLines without parameter names, unlike
                    // the pit outline above.
                    List<Line> lines3 = JtFamilyInstance.GetBoxLines(newFamilyInstance, Doc);
                    WaterLine.SetCurvesZ(lines3, 0);
                    if (!JtCurve.IsCrocess(WaterLine.GetCurvesByLines(lines2), WaterLine.GetCurvesByLines(lines3)))
                    {
                        break;
                    }

                    count++;
                    if (count >= 7) break;
                    double dou = 90;
                    using (Transaction trans = new Transaction(Doc, "旋转"))
                    {
                        trans.Start();
                        ElementTransformUtils.RotateElement(Doc, newFamilyInstance.Id,
                            Line.CreateBound(point, new XYZ(point.X, point.Y, point.Z + 1)),
                            JtUnitConversion.AngleToRadian(dou));
                        trans.Commit();
                    }
                }

                XYZ newFace = newFamilyInstance.HandOrientation;
                // Candidate spots for the second pump lie 600 mm from the first pump along each
                // direction GetVertical returns for its hand direction. Each candidate is moved to
                // the Z of the pit outline so the polygon test is planar. The first candidate
                // inside the pit wins; if none is inside, newPoint stays null.
                List<XYZ> listface = JtXYZ.GetVertical(newFace);
                XYZ newPoint = null;
                // Re-read after the rotations, so the 600 mm offset starts from where the pump now
                // stands.
                point = JtElement.GetPoint(newFamilyInstance);
                foreach (XYZ vertical in listface)
                {
                    XYZ prepare = point + JtUnitConversion.MmToFoot(600) * vertical;
                    prepare = JtXYZ.UniteZ(prepare, JtCurve.GetEvaluate(lines1.First()).Z);
                    if (JtXYZ.IsInPolygon(prepare, WaterLine.GetCurvesByLines(lines1), false))
                    {
                        newPoint = prepare;
                        break;
                    }
                }

                FamilyInstance familyInstance1 = null;

                using (Transaction trans = new Transaction(Doc, "放置潜污泵2"))
                {
                    trans.Start();
                    //降低放置高度
                    newPoint = JtXYZ.UniteZ(newPoint, newXYZ.Z);
                    // The second pump takes the lowered Z kept from the first one, so both sit at
                    // the same height inside the pit.
                    familyInstance1 =
                        WaterFamilyInstance.CreateInstance(Doc, newPoint, familySymbol, level1, -1);
                    trans.Commit();
                }

                XYZ point2 = JtElement.GetPoint(familyInstance1);
                // Turns the second pump about a vertical axis through its own location. The angle
                // is what GetAngle returns between its hand direction and the first pump's, here
                // with the false flag, so its orientation follows the first pump.
                double doubles = JtXYZ.GetAngle(familyInstance1.HandOrientation, newFamilyInstance.HandOrientation, false);
                using (Transaction trans = new Transaction(Doc, "旋转"))
                {
                    trans.Start();
                    ElementTransformUtils.RotateElement(Doc, familyInstance1.Id,
                        Line.CreateBound(point2, new XYZ(point2.X, point2.Y, point2.Z + 1)),
                        JtUnitConversion.AngleToRadian(doubles));
                    trans.Commit();
                }

                List<Pipe> pipes = new List<Pipe>();
                StringBuilder cathMessage1;
                StringBuilder userMessage1;
                // The argument order matters. The first pump becomes familyInstance1, the pit is
                // passed both as sumpInstance and as keng, and the second pump becomes
                // familyInstance2. Risers created there are appended to pipes through the ref
                // parameter, and the returned pipe is not used here.
                Pipe pipe1 = GeneratingTube(newFamilyInstance, familyInstance, ref pipes, familyInstance1, familyInstance,
                    room, out cathMessage1, out userMessage1,isZhuanCeng);
                if (cathMessage1.Length > 0) JtString.AddLine(cathMessage, cathMessage1);
                if (userMessage1.Length > 0) JtString.AddLine(userMessage, userMessage1);
            }
            catch (Exception e)
            {
                // Transactions already committed for this pit, such as the placed and rotated
                // pumps, stay in the transaction group. Only the remaining steps for this pit are
                // skipped, and the caller moves on to the next pit.
                JtException.ShowExceptionMessage(e);
            }
        }
        /// <summary>
        /// Builds the pipework for the two pumps of one pit. The transfer branch runs both risers
        /// to 1550 mm below the B1 level, bridges them with an elbow and a tee, and then runs to a
        /// room corner or stretches the riser toward the level above, depending on distances. The
        /// other branch runs risers from the pit level, leads to a room corner and drops, then
        /// joins the second pump by a tee. Both branches pass the pipes to CreateFittings, and most
        /// paths pass an outgoing pipe to OutOfMonomer.
        /// </summary>
        public static Pipe GeneratingTube(FamilyInstance familyInstance1, FamilyInstance sumpInstance,
            ref List<Pipe> pipeadoics,
            FamilyInstance familyInstance2, FamilyInstance keng, Room room, out StringBuilder cathMessage,
            out StringBuilder userMessage,bool isZhuanCeng)
        {
            cathMessage = new StringBuilder();
            userMessage = new StringBuilder();
            Pipe resultPipe = null;
            FamilySymbol globeValveSymbol = null;
            FamilySymbol pressureGaugeSymbol = null;
            FamilySymbol checkValveSymbol = null;
            //加载阀门阀件
            StringBuilder message1;
            // The three accessory families are loaded each time this runs, that is once per pit.
            // Load messages go into cathMessage and do not stop the method.
            JtFamily.Load(Doc, "截止阀", BPath.ProgramPath + @"\FamilyLib\2018\TubeWellBranchFamily\18\截止阀.rfa",
                out message1);
            if (message1.Length > 0) JtString.AddLine(cathMessage, message1);
            StringBuilder message2;
            JtFamily.Load(Doc, "止回阀",
                BPath.ProgramPath + @"\FamilyLib\2018\CreatePumpFamily\止回阀.rfa", out message2);
            if (message2.Length > 0) JtString.AddLine(cathMessage, message2);
            StringBuilder message3;
            JtFamily.Load(Doc, "压力表",
                BPath.ProgramPath + @"\FamilyLib\2018\CreatePumpFamily\压力表.rfa", out message3);
            if (message3.Length > 0) JtString.AddLine(cathMessage, message3);
            //获取阀门阀件类型
            globeValveSymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "截止阀");
            using (Transaction trans = new Transaction(Doc, "激活族"))
            {
                trans.Start();
                if (!globeValveSymbol.IsActive) globeValveSymbol.Activate();
                trans.Commit();
            }

            pressureGaugeSymbol =
                WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "压力表");
            using (Transaction trans = new Transaction(Doc, "激活族"))
            {
                trans.Start();
                if (!pressureGaugeSymbol.IsActive) pressureGaugeSymbol.Activate();
                trans.Commit();
            }

            checkValveSymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "止回阀");
            using (Transaction trans = new Transaction(Doc, "激活族"))
            {
                trans.Start();
                if (!checkValveSymbol.IsActive) checkValveSymbol.Activate();
                trans.Commit();
            }

            //生成管
            Pipe pipe = null;
            Curve pipe2Curve = null;
            //获取系统类型 
            List<MEPSystemType> mEPSystemTypes =
                PipeWellRiserBranchCmd.AllSystemType(PipeWellRiserBranchCmd.WaterSystemType.Water, Doc);
            // The system type is the first one whose name contains "YF压力废水". Its Id is read before
            // the try block, so when nothing matches, the exception goes straight out to the catch
            // in PlaceFamily.
            MEPSystemType mEPSystemType = mEPSystemTypes.Where(x => x.Name.Contains("YF压力废水")).FirstOrDefault();
            ElementId systemTypeId = mEPSystemType.Id;
            //获取管件类型
            List<MEPCurveType> pipeTypes =
                PipeWellRiserBranchCmd.AllPipeType(PipeWellRiserBranchCmd.Profession.Water, Doc);
            // Every pipe created here uses the first pipe type whose name contains "PP-R". The
            // match is only dereferenced inside the try below.
            MEPCurveType pipeType = pipeTypes.Where(x => x.Name.Contains("PP-R")).FirstOrDefault();
            //获取起始层
            Level level6 = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_Levels)
                .OfClass(typeof(Level)).Cast<Level>().Where(x => x.Name.Contains("B1")).FirstOrDefault();
            // Level of the pit. The same-level branch measures its riser heights from it, and
            // CreateFittings hosts the accessories on it.
            Level level2 = Doc.GetElement(keng.LevelId) as Level;
            //获取标高为零的层
            List<Element> levels = JtLevel.GetLevels(Doc);
            List<Level> levelList = new List<Level>();
            levels.ForEach(x => levelList.Add(x as Level));
            Level oneLevel = null;
            foreach (var level in levelList)
            {
                if (level.Elevation == 0)
                {
                    oneLevel = level;
                    break;
                }
            }

            try
            {
                // Looked up by exact name and written into each new pipe's system type parameter.
                // It is separate from systemTypeId, which came from a substring match and is
                // passed to Pipe.Create.
                MEPSystemType pressureSystemType = WaterPipe.GetMepSystemTypeByName(Doc, "YF压力废水");
                if (isZhuanCeng)
                {
                    List<Pipe> pipeInstance = new List<Pipe>();
                    Connector connectorKengPipe = null;
                    Connector newKengPipe = null;
                    Pipe newPipe2 = null;
                    // For each connector of the first pump, a riser starts at the connector and
                    // ends straight above or below it at B1's elevation minus 1550 mm. Example:
                    // with B1 at −3000 mm, the end sits at −4550 mm. When the pump has several
                    // connectors, pipe ends up as the last riser made, while every riser is added
                    // to pipeadoics and pipeInstance.
                    foreach (Connector connector in familyInstance1.MEPModel.ConnectorManager.Connectors)
                    {
                        XYZ point = connector.Origin;
                        XYZ pointNew = new XYZ(point.X, point.Y, level6.Elevation - JtUnitConversion.MmToFoot(1550));
                        //连接集水坑生成管子
                        using (Transaction trans = new Transaction(Doc, "创建管"))
                        {
                            trans.Start();

                            pipe = Pipe.Create(Doc, pipeType.Id, level6.Id, connector, pointNew);
                            pipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pressureSystemType
                                .Id);
                            pipeadoics.Add(pipe);
                            pipe2Curve = JtElement.GetCurve(pipe);
                            trans.Commit();
                        }

                        pipeInstance.Add(pipe);
                        foreach (Connector connector1 in pipe.ConnectorManager.Connectors)
                        {
                            if (JtXYZ.IsEqual(connector1.Origin, pointNew, 0.001))
                            {
                                connectorKengPipe = connector1;
                                break;
                            }
                        }
                    }

                    // Same for the second pump, leaving newPipe2 as its riser. Both risers
                    // therefore end at the same Z.
                    foreach (Connector connector in familyInstance2.MEPModel.ConnectorManager.Connectors)
                    {
                        XYZ point = connector.Origin;
                        XYZ pointNew = new XYZ(point.X, point.Y, level6.Elevation - JtUnitConversion.MmToFoot(1550));
                        //连接集水坑生成管子
                        using (Transaction trans = new Transaction(Doc, "创建管"))
                        {
                            trans.Start();

                            newPipe2 = Pipe.Create(Doc, pipeType.Id, level6.Id, connector, pointNew);
                            newPipe2.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pressureSystemType
                                .Id);
                            pipeadoics.Add(newPipe2);
                            pipe2Curve = JtElement.GetCurve(newPipe2);
                            trans.Commit();
                        }

                        pipeInstance.Add(newPipe2);
                        foreach (Connector connector1 in newPipe2.ConnectorManager.Connectors)
                        {
                            if (JtXYZ.IsEqual(connector1.Origin, pointNew, 0.001))
                            {
                                newKengPipe = connector1;
                                break;
                            }
                        }
                    }
                    // Location of the first pump, used to find its room and the nearest room
                    // corner.
                    XYZ sumpPointFamily = JtElement.GetPoint(familyInstance1);
                    //找最近的角点
                    Level topLevel = JtLevel.GetTopLevel(level2, Doc);
                    View planView = JtElement.GetViewPlan(topLevel, Doc, null, "给排水建模平面");
                    if (planView == null)
                    {
                        topLevel = JtLevel.GetTopLevel(topLevel,Doc);
                        planView = JtElement.GetViewPlan(topLevel, Doc, null, "给排水建模平面");
                    }
                    List<Room> rooms = JtRoom.GetRooms(Doc, planView as ViewPlan);
                    Room roomInfo = null;

                    // The first room whose boundary, set to the pump's Z, contains the pump's
                    // location becomes roomInfo. If no room contains it, roomInfo stays null.
                    foreach (Room room1 in rooms)
                    {
                        List<Curve> curves = JtElementId.MergeCollection(JtRoom.GetCurve(room1));
                        WaterLine.SetCurvesZ(curves, sumpPointFamily.Z);
                        if (JtXYZ.IsInPolygon(sumpPointFamily, curves, false))
                        {
                            roomInfo = room1;
                            break;
                        }
                    }

                    bool isRange = false;
                    bool roomIsComplete = false;
                    XYZ nearPoint = null;
                    // Rooms that are not tube wells, electrical rooms or store rooms get
                    // corner-based routing. For the excluded kinds, isRange is set true while
                    // roomIsComplete stays false, which sends the run to the neighbouring-room
                    // branch.
                    if (!JtRoom.IsTubeWell(roomInfo) && !ElectricRoom.IsElectricalRoom(roomInfo) &&
                        !JtRoom.IsStoreRoom(roomInfo))
                    {
                        // Corner points come from the room boundary offset by 300 mm and passed to
                        // GetDegreeLines, whose dictionary values are the points. xtarget is the
                        // point nearest the first pump.
                        List<Curve> curves = JtElementId.MergeCollection(JtRoom.GetCurve(roomInfo));
                        SplitRectangle.HandleCurves(curves);
                        WaterLine.SetCurvesZ(curves, sumpPointFamily.Z);
                        roomIsComplete = true;
                        List<Curve> curve1 = new List<Curve>();
                        ElectricLine.CreateViaOffset(curves, JtUnitConversion.MmToFoot(300), false, ref curve1);
                        Dictionary<List<Curve>, XYZ> xYZDictionary = CreatePitCmd.GetDegreeLines(curve1);
                        List<XYZ> xYZs = new List<XYZ>();
                        xYZs.AddRange(xYZDictionary.Values);
                        XYZ xtarget = XYZHelp.GetNearPointByPoint(sumpPointFamily, xYZs);
                        nearPoint = xtarget;
                        XYZ pointfamily2 = JtElement.GetPoint(familyInstance2);
                        // Picks the pump nearer to that corner and sets isRange only when that
                        // pump is more than 90 mm from it. Example: with the first pump 400 mm
                        // away and the second 1000 mm away, there is no swap and isRange is true.
                        // A pump within 90 mm leaves isRange false, which selects the fall-back
                        // branch. When the second pump is nearer, pipe and newPipe2 are swapped so
                        // that pipe is the nearer pump's riser.
                        if (sumpPointFamily.DistanceTo(xtarget) < pointfamily2.DistanceTo(xtarget))
                        {
                            if (sumpPointFamily.DistanceTo(xtarget) > JtUnitConversion.MmToFoot(90))
                            {
                                isRange = true;
                            }
                        }
                        else
                        {
                            if (pointfamily2.DistanceTo(xtarget) > JtUnitConversion.MmToFoot(90))
                            {
                                isRange = true;
                            }

                            Pipe pipeTemp = null;
                            pipeTemp = pipe;
                            pipe = newPipe2;
                            newPipe2 = pipeTemp;
                        }
                    }
                    else
                    {
                        isRange = true;
                    }

                    bool isSpecial = true;
                    // Corner branch: the nearer riser is extended, the other riser is bridged to
                    // it with a horizontal pipe and a tee, a horizontal run goes to the corner,
                    // and a drop pipe leads down from there.
                    if (isRange && roomIsComplete)
                    {
                        if (nearPoint == null)
                        {
                            JtString.AddLine(cathMessage, "未找到距离潜污泵最近的角点，请检查");
                        }
                        else
                        {
                            // Rechecks nearness using the points GetEvaluate returns on the two
                            // riser curves, and swaps again when needed, so that pipe is the riser
                            // whose point lies closer to the corner.
                            XYZ pointPipePoint3 =
                                JtCurve.GetEvaluate(JtElement.GetCurve(pipe));
                            XYZ pointPipePoint4 =
                                JtCurve.GetEvaluate(JtElement.GetCurve(newPipe2));
                            Pipe tempPipe = null;
                            if (pointPipePoint3.DistanceTo(nearPoint) >
                                pointPipePoint4.DistanceTo(nearPoint))
                            {
                                tempPipe = pipe;
                                pipe = newPipe2;
                                newPipe2 = tempPipe;
                            }

                            Line pipeLine1 =
                                JtCurve.GetLine(JtElement.GetCurve(pipe));

                            Line pipeLine2 =
                                JtCurve.GetLine(JtElement.GetCurve(newPipe2));
                            // End 1 of each riser is its far end at the B1-based height.
                            // pointPipePoint2 lies 250 mm beyond the nearer riser's end, along
                            // that riser's own direction.
                            pointPipePoint3 = pipeLine1.GetEndPoint(1);
                            pointPipePoint4 = pipeLine2.GetEndPoint(1);
                            XYZ pointPipePoint2 = pointPipePoint3 +
                                                  JtUnitConversion.MmToFoot(250) *
                                                  pipeLine1.Direction;
                            Pipe outPipe = null;
                            XYZ pointPipe = null;
                            using (Transaction trans = new Transaction(Doc, "移动管道，创建三通和弯头"))
                            {
                                trans.Start();
                                // Extends the nearer riser to pointPipePoint2. Regenerate updates
                                // its geometry so that the tee below finds the pipe passing
                                // through its former end height.
                                WaterPipe.MovePipeCon(pipe, pointPipePoint3, pointPipePoint2);
                                Doc.Regenerate();
                                // pointPipe has the nearer riser's X and Y and the other riser's
                                // end Z. Because both risers ended at the same Z, this is the
                                // nearer riser's former end, now 250 mm inside the extended riser.
                                // The bridge runs there from the other riser's end, and the tee
                                // joins it at that point.
                                pointPipe = new XYZ(pointPipePoint2.X, pointPipePoint2.Y, pointPipePoint4.Z);
                                Pipe newPipe3 = Pipe.Create(Doc, systemTypeId, pipeType.Id,
                                    Doc.ActiveView.GenLevel.Id, pointPipePoint4, pointPipe);
                                newPipe3.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pressureSystemType
                                    .Id);
                                StringBuilder elbowCath;
                                StringBuilder elbowUser;
                                // Elbow between the other riser and the bridge. Its messages are
                                // merged into this method's builders.
                                WaterPipe.CreateElbowInstance(Doc, newPipe2, newPipe3, out elbowCath, out elbowUser);
                                if (elbowCath.Length > 0) JtString.AddLine(cathMessage, elbowCath);
                                if (elbowUser.Length > 0) JtString.AddLine(userMessage, elbowUser);
                                //生成三通
                                MEPCurve newPipe = null;
                                MEPCurve oldPipe = pipe;
                                MEPCurve pipeTempMep = newPipe3;
                                pipeInstance.Add(newPipe3);
                                // NewTeeFitting works on pipe through a ref parameter and hands
                                // back a pipe segment through newPipe. That segment, pipeAdd, is
                                // what the run to the corner attaches to with an elbow.
                                MEPCurveLinkUtils.NewTeeFitting(Doc, ref oldPipe, pipeTempMep, ref newPipe);
                                Pipe pipeAdd = newPipe as Pipe;
                                // pipePoint1 is read from pipe after the tee call. It is lifted,
                                // together with the corner, to the extended end height, so the run
                                // to the corner is horizontal at that height.
                                XYZ pipePoint1 = JtElement.GetCurve(pipe).GetEndPoint(1);
                                pipeInstance.Add(pipeAdd);

                                pipePoint1 = JtXYZ.UniteZ(pipePoint1, pointPipePoint2.Z);
                                nearPoint = JtXYZ.UniteZ(nearPoint, pointPipePoint2.Z);
                                //生成管子
                                Pipe newPipe1 = Pipe.Create(Doc, systemTypeId, pipeType.Id,
                                    Doc.ActiveView.GenLevel.Id, pipePoint1, nearPoint);
                                newPipe1.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pressureSystemType
                                    .Id);
                                WaterPipe.CreateElbowInstance(Doc, pipeAdd, newPipe1, out elbowCath, out elbowUser);
                                pipeInstance.Add(newPipe1);
                                if (elbowCath.Length > 0) JtString.AddLine(cathMessage, elbowCath);
                                if (elbowUser.Length > 0) JtString.AddLine(userMessage, elbowUser);
                                // Drop pipe from the corner down to Z −800 mm in project
                                // coordinates. OutOfMonomer continues from its end.
                                XYZ pointDown = new XYZ(nearPoint.X, nearPoint.Y, -JtUnitConversion.MmToFoot(800));
                                outPipe = Pipe.Create(Doc, systemTypeId, pipeType.Id,
                                    Doc.ActiveView.GenLevel.Id, nearPoint, pointDown);
                                outPipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pressureSystemType
                                    .Id);
                                WaterPipe.CreateElbowInstance(Doc, newPipe1, outPipe, out elbowCath, out elbowUser);
                                if (elbowCath.Length > 0) JtString.AddLine(cathMessage, elbowCath);
                                if (elbowUser.Length > 0) JtString.AddLine(userMessage, elbowUser);
                                pipeInstance.Add(outPipe);
                                trans.Commit();
                            }

                            // The accessory points are the other riser's end and the tee point on
                            // the nearer riser. outPipe's diameter sets the accessory heights.
                            CreateFittings(pipe, newPipe2, sumpInstance, globeValveSymbol, outPipe,
                                checkValveSymbol, pressureGaugeSymbol, level2, pointPipePoint4, pointPipe);

                            StringBuilder outCath;
                            StringBuilder outUser;
                            // OutOfMonomer continues from the end of the drop pipe. With oneLevel
                            // null, it only adds a message.
                            OutOfMonomer(outPipe, null, Doc, out outCath, out outUser, oneLevel);
                            if (outCath.Length > 0) JtString.AddLine(cathMessage, outCath);
                            if (outUser.Length > 0) JtString.AddLine(userMessage, outUser);
                        }
                    }
                    else if (isRange && !roomIsComplete)
                    {
                        //超出范围
                        Room roomTemp = null;
                        // Neighbour branch: collects every other room of an allowed kind, together
                        // with its bounding walls.
                        Dictionary<Room, List<Wall>> roomDictionary1 = new Dictionary<Room, List<Wall>>();
                        foreach (Room roomValue in rooms)
                        {
                            if(roomValue.Id==roomInfo.Id)continue;
                            if (!JtRoom.IsTubeWell(roomValue) && !JtRoom.IsStoreRoom(roomValue) &&
                                !ElectricRoom.IsElectricalRoom(roomValue))
                            {
                                List<Wall> walls = JtElementId.MergeCollection((JtRoom.GetBoundsIsWall(roomValue, Doc)));
                                roomDictionary1.Add(roomValue, walls);
                            }
                        }
                        
                        if (roomDictionary1 == null || roomDictionary1.Count == 0)
                        {
                            JtString.AddLine(cathMessage,"没有找到最近的可穿房间，不符合规范，请检查");
                        }
                        else
                        {
                            // The neighbour room chosen is the one with a wall line closest to
                            // roomInfo's location point. Example: walls of room A at 2 m and of
                            // room B at 5 m from that point select room A.
                            double doubleTemp = double.MaxValue;
                            XYZ pointNear = JtElement.GetPoint(roomInfo);
                            foreach (var variable in roomDictionary1)
                            {
                                foreach (var item in variable.Value)
                                {
                                    Line line1 = JtCurve.GetLine(JtElement.GetCurve(item));
                                    if (line1.Distance(pointNear) < doubleTemp)
                                    {
                                        doubleTemp = line1.Distance(pointNear);
                                        roomTemp = variable.Key;
                                    }
                                }
                                
                            }
                        }
                        // Corner points of the chosen room are found as above: the boundary is
                        // offset by 300 mm and reduced by GetDegreeLines.
                        List<Curve> curves = JtElementId.MergeCollection(JtRoom.GetCurve(roomTemp));
                        SplitRectangle.HandleCurves(curves);
                        List<Curve> curve1 = new List<Curve>();
                        ElectricLine.CreateViaOffset(curves, JtUnitConversion.MmToFoot(300), false, ref curve1);
                        List<XYZ> xYZs = new List<XYZ>();
                        Dictionary<List<Curve>, XYZ> xYZDictionary = CreatePitCmd.GetDegreeLines(curve1);
                        xYZs.AddRange(xYZDictionary.Values);
                        //找到距离管道末端最近的点
                        XYZ xtarget = null;
                        double temp = double.MaxValue;
                        XYZ endPoint1 = JtElement.GetCurve(pipe).GetEndPoint(1);
                        foreach (var xyz1 in xYZs)
                        {
                            if (endPoint1.DistanceTo(xyz1) < temp)
                            {
                                temp = endPoint1.DistanceTo(xyz1);
                                xtarget = xyz1;
                            }
                        }


                        // A corner more than 90 mm from the riser end is routed the same way as in
                        // the corner branch. A closer corner only produces a message, and no pipes
                        // are built beyond the risers.
                        if (xtarget.DistanceTo(endPoint1) > JtUnitConversion.MmToFoot(90))
                        {
                            Line pipeLine1 =
                                JtCurve.GetLine(JtElement.GetCurve(pipe));
                            XYZ pointPipePoint3 = pipeLine1.GetEndPoint(1);
                            XYZ pointPipePoint2 = pointPipePoint3 +
                                                  JtUnitConversion.MmToFoot(250) *
                                                  pipeLine1.Direction;
                            Pipe outPipe = null;
                            Line pipeLine2 =
                                JtCurve.GetLine(JtElement.GetCurve(newPipe2));
                            XYZ pointPipePoint4 = pipeLine2.GetEndPoint(1);
                            XYZ pointPipe = new XYZ(pointPipePoint2.X, pointPipePoint2.Y,
                                pointPipePoint4.Z);
                            using (Transaction trans = new Transaction(Doc, "移动管道，创建三通和弯头"))
                            {
                                trans.Start();
                                
                                WaterPipe.MovePipeCon(pipe, pointPipePoint3, pointPipePoint2);
                                Doc.Regenerate();
                                Pipe newPipe1 = Pipe.Create(Doc, systemTypeId, pipeType.Id,
                                    Doc.ActiveView.GenLevel.Id, pointPipePoint4, pointPipe);
                                newPipe1.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pressureSystemType
                                    .Id);
                                pipeInstance.Add(newPipe1);
                                StringBuilder elbowCath;
                                StringBuilder elbowUser;
                                WaterPipe.CreateElbowInstance(Doc, newPipe2, newPipe1, out elbowCath,
                                    out elbowUser);
                                if (elbowCath.Length > 0) JtString.AddLine(cathMessage, elbowCath);
                                if (elbowUser.Length > 0) JtString.AddLine(userMessage, elbowUser);
                                MEPCurve newPipe = null;
                                MEPCurve oldPipe = pipe;
                                MEPCurve pipeTempMep = newPipe1;
                                MEPCurveLinkUtils.NewTeeFitting(Doc, ref oldPipe, pipeTempMep, ref newPipe);
                                Pipe pipeAdd = null;
                                pipeAdd = newPipe as Pipe;
                                // The run starts from endPoint1, the riser end read before the
                                // riser was extended, lifted to the extended height. It goes to
                                // the chosen corner in the neighbouring room.
                                endPoint1 = JtXYZ.UniteZ(endPoint1, pointPipePoint2.Z);
                                xtarget = JtXYZ.UniteZ(xtarget, pointPipePoint2.Z);
                                Pipe pipe1 = Pipe.Create(Doc, systemTypeId, pipeType.Id,
                                    Doc.ActiveView.GenLevel.Id, endPoint1, xtarget);
                                pipe1.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pressureSystemType
                                    .Id);
                                WaterPipe.CreateElbowInstance(Doc, pipeAdd, pipe1, out elbowCath, out elbowUser);
                                if (elbowCath.Length > 0) JtString.AddLine(cathMessage, elbowCath);
                                if (elbowUser.Length > 0) JtString.AddLine(userMessage, elbowUser);
                                pipeInstance.Add(pipe1);
                                XYZ pointDown = new XYZ(xtarget.X, xtarget.Y, -JtUnitConversion.MmToFoot(800));
                                outPipe = Pipe.Create(Doc, systemTypeId, pipeType.Id,
                                    Doc.ActiveView.GenLevel.Id, xtarget, pointDown);
                                outPipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pressureSystemType
                                    .Id);
                                WaterPipe.CreateElbowInstance(Doc, pipe1, outPipe, out elbowCath, out elbowUser);
                                pipeInstance.Add(outPipe);
                                if (elbowCath.Length > 0) JtString.AddLine(cathMessage, elbowCath);
                                if (elbowUser.Length > 0) JtString.AddLine(userMessage, elbowUser);
                                trans.Commit();
                            }

                            CreateFittings(pipe, newPipe2, sumpInstance, globeValveSymbol, outPipe,
                                checkValveSymbol, pressureGaugeSymbol, level2, pointPipePoint4, pointPipe);

                            StringBuilder outCath;
                            StringBuilder outUser;
                            OutOfMonomer(outPipe, null, Doc, out outCath, out outUser, oneLevel);
                            if (outCath.Length > 0) JtString.AddLine(cathMessage, outCath);
                            if (outUser.Length > 0) JtString.AddLine(userMessage, outUser);
                        }
                        else
                        {
                            JtString.AddLine(cathMessage,  "两点之间距离太短，请检查是否判断有误");
                        }
                    }
                    else
                    {
                        //不跨房间等其他情况
                        Pipe newPipe1 = null;
                        // Fall-back branch, reached when a pump stands within 90 mm of its room
                        // corner.
                        Pipe pipeAdd = null;
                        //获取上层
                        Level upperLevel = JtLevel.GetTopLevel(level6, Doc);
                        // In the fall-back case the nearer riser is stretched from its top up to
                        // 500 mm under the level above B1. The other riser is bridged to it at
                        // its own top height with a tee.
                        double lineHeight = upperLevel.Elevation - JtUnitConversion.MmToFoot(500);
                        // pointPipe2 and pointPipe1 are the far ends of the two risers, which
                        // share one Z, so pointPipe3 is pipe's former end height. Example: with B1
                        // at −3000 mm and the level above at 0, both risers end at −4550 mm. pipe
                        // is stretched to −500 mm, and the bridge meets it at −4550 mm.
                        XYZ pointPipe2 = JtElement.GetCurve(pipe).GetEndPoint(1);
                        XYZ pointPipe1 = JtElement.GetCurve(newPipe2).GetEndPoint(1);
                        XYZ pointPipe3 = new XYZ(pointPipe2.X, pointPipe2.Y, pointPipe1.Z);
                        XYZ pointPipe4 = new XYZ(pointPipe2.X, pointPipe2.Y, lineHeight);
                        using (Transaction trans = new Transaction(Doc, "创建管道"))
                        {
                            trans.Start();
                         
                            WaterPipe.MovePipeCon(pipe, pointPipe2, pointPipe4);
                            //优先从集水坑开始走
                            newPipe1 = Pipe.Create(Doc, systemTypeId, pipeType.Id,
                                Doc.ActiveView.GenLevel.Id, pointPipe1, pointPipe3);
                            newPipe1.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pressureSystemType.Id);
                            StringBuilder elbowCath;
                            StringBuilder elbowUser;
                            WaterPipe.CreateElbowInstance(Doc, newPipe2, newPipe1, out elbowCath, out elbowUser);
                            if (elbowCath.Length > 0) JtString.AddLine(cathMessage, elbowCath);
                            if (elbowUser.Length > 0) JtString.AddLine(userMessage, elbowUser);
                            MEPCurve newPipe = null;
                            MEPCurve oldPipe = pipe;
                            MEPCurve pipeTempMep = newPipe1;
                            MEPCurveLinkUtils.NewTeeFitting(Doc, ref oldPipe, pipeTempMep, ref newPipe);
                            pipeAdd = newPipe as Pipe;
                            pipeInstance.Add(pipeAdd);
                            trans.Commit();
                        }

                        // Here the bridge newPipe1 supplies the diameter for the accessory
                        // heights, and OutOfMonomer continues from the tee segment pipeAdd instead
                        // of from a drop pipe.
                        CreateFittings(pipe, newPipe2, sumpInstance, globeValveSymbol, newPipe1,
                            checkValveSymbol, pressureGaugeSymbol, level2, pointPipe1, pointPipe3);

                        StringBuilder outCath;
                        StringBuilder outUser;
                        OutOfMonomer(pipeAdd, null, Doc, out outCath, out outUser, oneLevel);
                        if (outCath.Length > 0) JtString.AddLine(cathMessage, outCath);
                        if (outUser.Length > 0) JtString.AddLine(userMessage, outUser);
                    }
                }
                else
                {
                    //层对不上，另一侧水管和集水坑不在同一个层的时候
                    foreach (Connector connector in familyInstance1.MEPModel.ConnectorManager.Connectors)
                    {
                        XYZ point = connector.Origin;
                        XYZ pointNew = new XYZ(point.X, point.Y, level2.Elevation + JtUnitConversion.MmToFoot(1300));
                        //连接集水坑生成管子
                        using (Transaction trans = new Transaction(Doc, "创建管"))
                        {
                            trans.Start();
                         
                            pipe = Pipe.Create(Doc, pipeType.Id, level6.Id, connector, pointNew);
                            pipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pressureSystemType
                                .Id);
                            pipeadoics.Add(pipe);
                            pipe2Curve = JtElement.GetCurve(pipe);
                            trans.Commit();
                        }
                    }
                    bool isSpecial = true;
                    // Boundary of the room given by the pit record, not of a room found by search.
                    List<Curve> mapCurves = JtElementId.MergeCollection(JtRoom.GetCurve(room));
                    bool b = true;
                    if (b)
                    {
                        // The boundary is sorted into a loop and offset by 80 mm with −Z as the
                        // loop normal. GetDegreeLines turns it into corner points, and nearPoint
                        // is the one closest to end 1 of the riser, brought to that end's Z.
                        SplitRectangle.HandleCurves(mapCurves);
                        JtCurve.LineGroupSorting(mapCurves, null, 0.001);
                        CurveLoop cl = new CurveLoop();
                        mapCurves.ForEach(x => cl.Append(x));
                        List<Curve> curves1 =
                            CurveLoop.CreateViaOffset(cl, JtUnitConversion.MmToFoot(80), XYZ.BasisZ.Negate()).ToList();
                        List<XYZ> xyzs = CreatePitCmd.GetDegreeLines(curves1).Values.ToList();
                        XYZ firstPipeFirstPoint = JtElement.GetCurve(pipe).GetEndPoint(1);
                        XYZ nearPoint = XYZHelp.GetNearPointByPoint(firstPipeFirstPoint, xyzs);
                        //判断是否在方向上
                        XYZ firstPipeDirection = JtCurve.GetLine(JtElement.GetCurve(pipe)).Direction;
                        nearPoint = JtXYZ.UniteZ(nearPoint, firstPipeFirstPoint.Z);
                        Pipe pipe1 = null;
                        // When the corner is within 400 mm of the riser end, nearPoint is moved
                        // 200 mm along the riser's own direction and the outgoing pipe is drawn to
                        // it. Otherwise, the line to the corner goes through JtLine.Extend with
                        // −300 mm at end 1, and its new end becomes nearPoint.
                        if (firstPipeFirstPoint.DistanceTo(nearPoint) < JtUnitConversion.MmToFoot(400))
                        {
                            using (Transaction trans = new Transaction(Doc, "创建出单体的管子"))
                            {
                                trans.Start();
                                nearPoint += JtUnitConversion.MmToFoot(200) * firstPipeDirection;
                                pipe1 = Pipe.Create(Doc, systemTypeId, pipeType.Id,
                                    level2.Id, firstPipeFirstPoint, nearPoint);
                                pipe1.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pressureSystemType
                                    .Id);
                                double diameter = pipe1.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).AsDouble();
                                trans.Commit();
                            }
                        }
                        else
                        {
                            using (Transaction trans = new Transaction(Doc, "创建出单体的管子"))
                            {
                                trans.Start();
                                //从直线上找一点延长
                                Line lineNew = Line.CreateBound(firstPipeFirstPoint, nearPoint);
                                Line lineExtend = JtLine.Extend(lineNew, -JtUnitConversion.MmToFoot(300), 1);
                                nearPoint = lineExtend.GetEndPoint(1);
                                pipe1 = Pipe.Create(Doc, systemTypeId, pipeType.Id,
                                    level2.Id, lineExtend.GetEndPoint(0), lineExtend.GetEndPoint(1));
                                pipe1.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pressureSystemType
                                    .Id);
                                double diameter = pipe1.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).AsDouble();
                                trans.Commit();
                            }
                        }

                        if (pipe1 != null && pipe1.Id != null)
                        {
                            // From nearPoint a drop pipe goes down to Z −800 mm. Elbows join the
                            // riser to pipe1 and pipe1 to the drop, all in one transaction.
                            XYZ pointPipe10 = new XYZ(nearPoint.X, nearPoint.Y,
                                - JtUnitConversion.MmToFoot(800));
                            Pipe pipe11 = null;
                            using (Transaction trans = new Transaction(Doc, "出单体"))
                            {
                                trans.Start();
                                StringBuilder elbowCath;
                                StringBuilder elbowUser;
                                WaterPipe.CreateElbowInstance(Doc, pipe, pipe1, out elbowCath, out elbowUser);
                                if (elbowCath.Length > 0) JtString.AddLine(cathMessage, elbowCath);
                                if (elbowUser.Length > 0) JtString.AddLine(userMessage, elbowUser);
                                pipe11 = Pipe.Create(Doc, systemTypeId, pipeType.Id,
                                    level2.Id, nearPoint, pointPipe10);
                                pipe11.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pressureSystemType
                                    .Id);
                                double diameter = pipe11.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).AsDouble();
                                WaterPipe.CreateElbowInstance(Doc, pipe1, pipe11, out elbowCath, out elbowUser);
                                if (elbowCath.Length > 0) JtString.AddLine(cathMessage, elbowCath);
                                if (elbowUser.Length > 0) JtString.AddLine(userMessage, elbowUser);
                                trans.Commit();
                            }

                            // OutOfMonomer runs only when a level at elevation 0 exists, and it
                            // continues from the drop pipe's end.
                            if (oneLevel != null && oneLevel.Id != null)
                            {
                                StringBuilder outCath;
                                StringBuilder outUser;
                                OutOfMonomer(pipe11, null, Doc, out outCath, out outUser, oneLevel);
                            }
                        }
                    }

                    Pipe pipe12 = null;
                    Pipe pipe2 = null;

                    // Second pump: its riser stops at the pit level plus 1050 mm, which is 250 mm
                    // below the first riser's end at plus 1300 mm. A pipe at the projected height
                    // then joins the first riser by a tee. Example: a pit level at −5000 mm gives
                    // ends at −3950 mm and −3700 mm, so the branch meets the first riser at −3950
                    // mm.
                    foreach (Connector connector in familyInstance2.MEPModel.ConnectorManager.Connectors)
                    {
                        XYZ point = connector.Origin;
                        XYZ pointNew = null;
                        XYZ pointUpgrid = null;
                        using (Transaction trans = new Transaction(Doc, "创建管"))
                        {
                            trans.Start();
                            pointNew = new XYZ(point.X, point.Y, level2.Elevation + JtUnitConversion.MmToFoot(1050));
                            pipe12 = Pipe.Create(Doc, pipeType.Id, level2.Id, connector, pointNew);
                            pipe12.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pressureSystemType.Id);
                            double doub = pipe12.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).AsDouble();
                            pipeadoics.Add(pipe12);
                            //投影到另一根管道上
                            Curve curve1 = JtElement.GetCurve(pipe);
                            // Project returns the closest point on the first riser. When that
                            // vertical riser spans the 1050 mm height, the projected point keeps
                            // that Z, so pipe2 is horizontal.
                            pointUpgrid = curve1.Project(pointNew).XYZPoint;
                            pointNew = JtXYZ.UniteZ(pointNew, pointUpgrid.Z);
                            pipe2 = Pipe.Create(Doc, systemTypeId, pipeType.Id, level2.Id, pointNew, pointUpgrid);
                            pipe2.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pressureSystemType.Id);
                            // pipe2 takes pipe12's diameter so that the elbow between them joins
                            // equal sizes.
                            pipe2.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(doub);
                            pipeadoics.Add(pipe2);
                            StringBuilder elbowCath;
                            StringBuilder elbowUser;
                            WaterPipe.CreateElbowInstance(Doc, pipe12, pipe2, out elbowCath, out elbowUser);
                            if (elbowCath.Length > 0) JtString.AddLine(cathMessage, elbowCath);
                            if (elbowUser.Length > 0) JtString.AddLine(userMessage, elbowUser);
                            MEPCurve newPipe = null;
                            MEPCurve oldPipe = pipe;
                            MEPCurve pipeTempMep = pipe2;
                            //生成三通
                            MEPCurveLinkUtils.NewTeeFitting(Doc, ref oldPipe, pipeTempMep, ref newPipe);
                            pipeadoics.Add(resultPipe);
                            trans.Commit();
                        }

                        // Called once per connector of the second pump. pipe12 gets the instances
                        // at pointNew, the first riser gets those at pointUpgrid, and pipe2's
                        // diameter sets the heights.
                        CreateFittings(pipe, pipe12, sumpInstance, globeValveSymbol, pipe2, checkValveSymbol,
                            pressureGaugeSymbol, level2, pointNew, pointUpgrid);
                    }

                    bool isSpecial2 = false;
                }
            }
            catch (Exception e)
            {
                JtException.ShowExceptionMessage(e);
            }

            return resultPipe;
        }

        /// <summary>
        /// Places a globe valve, a check valve and a pressure gauge on each of two pipes, six
        /// instances in one transaction. The instances at xYZ1 are inserted into pipe2 and those at
        /// ysd into pipe. pipe3 only supplies the diameter for the heights.
        /// </summary>
        public static void CreateFittings(Pipe pipe, Pipe pipe2, FamilyInstance sumpInstance,
            FamilySymbol globeValveSymbol, Pipe pipe3, FamilySymbol checkValveSymbol, FamilySymbol pressureGaugeSymbol,
            Level level2, XYZ xYZ1, XYZ ysd)
        {
            // The free host offsets are pipe3's diameter minus 400, 800 and 1300 mm. Example: a
            // 100 mm pipe gives −300 mm for the globe valves, −700 mm for the check valves and
            // −1200 mm for the gauges, relative to level2.
            double height1 = pipe3.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).AsDouble() -
                             JtUnitConversion.MmToFoot(400);
            double height2 = pipe3.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).AsDouble() -
                             JtUnitConversion.MmToFoot(800);
            double height3 = pipe3.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).AsDouble() -
                             JtUnitConversion.MmToFoot(1300);
            // The pit's location, at the height of xYZ1, is the start point of the directions used
            // to turn each accessory.
            XYZ sumpPointFamily = JtElement.GetPoint(sumpInstance);
            sumpPointFamily = JtXYZ.UniteZ(sumpPointFamily, xYZ1.Z);
            using (Transaction trans = new Transaction(Doc, "创建阀门阀件"))
            {
                trans.Start();
                FamilyInstance globeValveInstance1 =
                    Doc.Create.NewFamilyInstance(xYZ1, globeValveSymbol, level2, StructuralType.NonStructural);
                FamilyInstance globeValveInstance2 =
                    Doc.Create.NewFamilyInstance(ysd, globeValveSymbol, level2, StructuralType.NonStructural);
                globeValveInstance1.get_Parameter(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM).Set(height1);
                globeValveInstance2.get_Parameter(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM).Set(height1);
                // Regenerate is needed so that the Location points read next reflect the offsets
                // just set.
                Doc.Regenerate();
                //构建角度
                XYZ point = ((globeValveInstance1.Location) as LocationPoint).Point;
                XYZ point1 = ((globeValveInstance2.Location) as LocationPoint).Point;
                XYZ directionPipe = Line.CreateBound(sumpPointFamily, point).Direction;
                XYZ directionFamiy = globeValveInstance1.FacingOrientation;
                XYZ directionFamiy2 = globeValveInstance2.FacingOrientation;
                double angle = JtXYZ.GetAngle(directionPipe, directionFamiy, true);
                directionPipe = Line.CreateBound(sumpPointFamily, point1).Direction;
                double angle1 = JtXYZ.GetAngle(directionPipe, directionFamiy2, true);

                ElementTransformUtils.RotateElement(Doc, globeValveInstance1.Id,
                    Line.CreateBound(point, new XYZ(point.X + 1, point.Y, point.Z)),
                    JtUnitConversion.AngleToRadian(angle));
                ElementTransformUtils.RotateElement(Doc, globeValveInstance2.Id,
                    Line.CreateBound(point1, new XYZ(point1.X + 1, point1.Y, point1.Z)),
                    JtUnitConversion.AngleToRadian(angle1));
                // Only the first valve's connectors are checked. If any connector axis is within
                // 0.1 of ±X or ±Y, both valves are turned 90° about axes parallel to Y through
                // their own locations. The break limits this to one time. The Y offset only gives
                // each axis a second point.
                foreach (Connector connector in globeValveInstance1.MEPModel.ConnectorManager.Connectors)
                {
                    if (connector.CoordinateSystem.BasisZ.IsAlmostEqualTo(XYZ.BasisX, 0.1) ||
                        connector.CoordinateSystem.BasisZ.IsAlmostEqualTo(-XYZ.BasisX, 0.1) ||
                        connector.CoordinateSystem.BasisZ.IsAlmostEqualTo(XYZ.BasisY, 0.1) ||
                        connector.CoordinateSystem.BasisZ.IsAlmostEqualTo(-XYZ.BasisY, 0.1))
                    {
                        point1 = new XYZ(point.X, point.Y + 0.6561679790026247, point.Z);
                        Line line = Line.CreateBound(point, point1);
                        ElementTransformUtils.RotateElement(Doc, globeValveInstance1.Id, line, Math.PI / 2);
                        XYZ pointInstance = ((globeValveInstance2.Location) as LocationPoint).Point;
                        point1 = new XYZ(pointInstance.X, pointInstance.Y + 0.6561679790026247, pointInstance.Z);
                        line = Line.CreateBound(pointInstance, point1);
                        ElementTransformUtils.RotateElement(Doc, globeValveInstance2.Id, line, Math.PI / 2);
                        break;
                    }
                }
              

                // InsertHPipeValve puts the valve at xYZ1 into pipe2 and the valve at ysd into
                // pipe. This pairing matches the points each caller passes for the two pipes.
                PipeUtils.InsertHPipeValve(pipe2, Doc, globeValveInstance1, true);

                PipeUtils.InsertHPipeValve(pipe, Doc, globeValveInstance2, true);

                // The check valves repeat the placement, turning and insertion steps, using
                // height2.
                FamilyInstance checkValveInstance1 =
                    Doc.Create.NewFamilyInstance(xYZ1, checkValveSymbol, level2, StructuralType.NonStructural);
                FamilyInstance checkValveInstance2 =
                    Doc.Create.NewFamilyInstance(ysd, checkValveSymbol, level2, StructuralType.NonStructural);
                checkValveInstance1.get_Parameter(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM).Set(height2);
                checkValveInstance2.get_Parameter(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM).Set(height2);
                Doc.Regenerate();
                point = ((checkValveInstance1.Location) as LocationPoint).Point;
                point1 = ((checkValveInstance2.Location) as LocationPoint).Point;
                directionPipe = Line.CreateBound(sumpPointFamily, point).Direction;
                directionFamiy = checkValveInstance1.FacingOrientation;
                directionFamiy2 = checkValveInstance2.FacingOrientation;
                angle = JtXYZ.GetAngle(directionPipe, directionFamiy, true);
                directionPipe = Line.CreateBound(sumpPointFamily, point1).Direction;
                angle1 = JtXYZ.GetAngle(directionPipe, directionFamiy2, true);
                ElementTransformUtils.RotateElement(Doc, checkValveInstance1.Id,
                    Line.CreateBound(point, new XYZ(point.X + 1, point.Y, point.Z)),
                    JtUnitConversion.AngleToRadian(angle));
                ElementTransformUtils.RotateElement(Doc, checkValveInstance2.Id,
                    Line.CreateBound(point1, new XYZ(point1.X + 1, point1.Y, point1.Z)),
                    JtUnitConversion.AngleToRadian(angle1));
                foreach (Connector connector in checkValveInstance1.MEPModel.ConnectorManager.Connectors)
                {
                    if (connector.CoordinateSystem.BasisZ.IsAlmostEqualTo(XYZ.BasisX, 0.1) ||
                        connector.CoordinateSystem.BasisZ.IsAlmostEqualTo(-XYZ.BasisX, 0.1) ||
                        connector.CoordinateSystem.BasisZ.IsAlmostEqualTo(XYZ.BasisY, 0.1) ||
                        connector.CoordinateSystem.BasisZ.IsAlmostEqualTo(-XYZ.BasisY, 0.1))
                    {
                        point1 = new XYZ(point.X, point.Y + 0.6561679790026247, point.Z);
                        Line line = Line.CreateBound(point, point1);
                        ElementTransformUtils.RotateElement(Doc, checkValveInstance1.Id, line, Math.PI / 2);
                        XYZ pointInstance = ((checkValveInstance2.Location) as LocationPoint).Point;
                        point1 = new XYZ(pointInstance.X, pointInstance.Y + 0.6561679790026247, pointInstance.Z);
                        line = Line.CreateBound(pointInstance, point1);
                        ElementTransformUtils.RotateElement(Doc, checkValveInstance2.Id, line, Math.PI / 2);
                        break;
                    }
                }
                PipeUtils.InsertHPipeValve(pipe2, Doc, checkValveInstance1, true);

                PipeUtils.InsertHPipeValve(pipe, Doc, checkValveInstance2, true);
                // The pressure gauges repeat the same steps, using height3.
                FamilyInstance pressureInstance1 =
                    Doc.Create.NewFamilyInstance(xYZ1, pressureGaugeSymbol, level2, StructuralType.NonStructural);
                FamilyInstance pressureInstance2 =
                    Doc.Create.NewFamilyInstance(ysd, pressureGaugeSymbol, level2, StructuralType.NonStructural);
                pressureInstance1.get_Parameter(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM).Set(height3);
                pressureInstance2.get_Parameter(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM).Set(height3);
                Doc.Regenerate();
                point = ((pressureInstance1.Location) as LocationPoint).Point;
                point1 = ((pressureInstance2.Location) as LocationPoint).Point;
                directionPipe = Line.CreateBound(sumpPointFamily, point).Direction;
                directionFamiy = pressureInstance1.FacingOrientation;
                directionFamiy2 = pressureInstance2.FacingOrientation;
                angle = JtXYZ.GetAngle(directionPipe, directionFamiy, true);
                directionPipe = Line.CreateBound(sumpPointFamily, point1).Direction;
                angle1 = JtXYZ.GetAngle(directionPipe, directionFamiy2, true);

                ElementTransformUtils.RotateElement(Doc, pressureInstance1.Id,
                    Line.CreateBound(point, new XYZ(point.X + 1, point.Y, point.Z)),
                    JtUnitConversion.AngleToRadian(angle));
                ElementTransformUtils.RotateElement(Doc, pressureInstance2.Id,
                    Line.CreateBound(point1, new XYZ(point1.X + 1, point1.Y, point1.Z)),
                    JtUnitConversion.AngleToRadian(angle1));
                foreach (Connector connector in pressureInstance1.MEPModel.ConnectorManager.Connectors)
                {
                    if (connector.CoordinateSystem.BasisZ.IsAlmostEqualTo(XYZ.BasisX, 0.1) ||
                        connector.CoordinateSystem.BasisZ.IsAlmostEqualTo(-XYZ.BasisX, 0.1) ||
                        connector.CoordinateSystem.BasisZ.IsAlmostEqualTo(XYZ.BasisY, 0.1) ||
                        connector.CoordinateSystem.BasisZ.IsAlmostEqualTo(-XYZ.BasisY, 0.1))
                    {
                        point1 = new XYZ(point.X, point.Y + 0.6561679790026247,
                            point.Z);
                        Line line = Line.CreateBound(point, point1);
                        ElementTransformUtils.RotateElement(Doc, pressureInstance1.Id, line, Math.PI / 2);
                        point = ((pressureInstance2.Location) as LocationPoint).Point;
                        point1 = new XYZ(point.X, point.Y + 0.6561679790026247, point.Z);
                        line = Line.CreateBound(point, point1);
                        ElementTransformUtils.RotateElement(Doc, pressureInstance2.Id, line, Math.PI / 2);
                        break;
                    }
                }
                PipeUtils.InsertHPipeValve(pipe2, Doc, pressureInstance1, true);

                PipeUtils.InsertHPipeValve(pipe, Doc, pressureInstance2, true);

                // A single commit covers all six accessories. An exception before it leaves the
                // transaction uncommitted, so disposal rolls back every accessory from this call.
                trans.Commit();
            }
        }

        /// <summary>
        /// 读取项目信息中保存的集水坑相关数据
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="pitRelatedDatas"></param>
        public static void RevitDateGet(Document Doc, List<PitRelatedData> pitRelatedDatas)
        {
            // Reads the entities stored on project information under the schema name
            // "PitRelatedData". Each entity becomes one record. Sub-entries are matched by
            // ParameterName to four fields: unlisted names are ignored, a repeated name keeps its
            // last value, and a field with no entry keeps its default.
            ProjectInfo newProjectInfo = Doc.ProjectInformation;
            string nameOfSchema = "PitRelatedData";
            List<ModelData> datas = newProjectInfo.GetStoreDataEnitys(nameOfSchema);
            // With no stored entities, the method returns and leaves the list as passed.
            // CreatePumpMethod passes a fresh empty list, which it then reports as empty.
            if (datas.Count > 0)
            {
                foreach (var item in datas)
                {
                    PitRelatedData child = new PitRelatedData();
                    foreach (ModelData item1 in item.SubModelDatas)
                    {
                        if (item1.ParameterName.Equals("familyInstance"))
                            child.familyInstance = item1.DateToStore;
                        else if (item1.ParameterName.Equals("connPoint"))
                            child.connPoint = item1.DateToStore;
                        else if (item1.ParameterName.Equals("transferLayer"))
                            child.transferLayer = item1.DateToStore;
                        else if (item1.ParameterName.Equals("roomId"))
                            child.roomId = item1.DateToStore;
                    }

                    pitRelatedDatas.Add(child);
                }
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Carries the end of pipe out to the nearest outer wall at jumpLevel's elevation minus 800
        /// mm. Pipes and rooms in the B1 view act as obstacles. Every call in this file passes null
        /// for avoidThePipes, so every pipe collected from that view is treated as an obstacle.
        /// </summary>
        public static void OutOfMonomer(Pipe pipe, List<Pipe> avoidThePipes, Document Doc,
            out StringBuilder catchMessage, out StringBuilder userMessage, Level jumpLevel = null)
        {
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            // Without a jump level, only a message is added and nothing is built.
            if (jumpLevel == null)
            {
                JtString.AddLine(catchMessage, "未找到出单体所需的标高，请检查");
                return;
            }
            //出单体的红线

            XYZ initialPoin = JtElement.GetCurve(pipe).GetEndPoint(1);
            Level level1 = null;

            // Matches the level name "B1" exactly, unlike the substring match in GeneratingTube.
            // Making its view active also changes the level used by later Doc.ActiveView.GenLevel
            // calls in GeneratingTube for the following pits.
            level1 = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_Levels).OfClass(typeof(Level))
                .Cast<Level>().Where(x => x.Name.Equals("B1")).FirstOrDefault();
            View level1View = JtElement.GetViewPlan(level1, Doc, null, "给排水建模平面");
            commandData.Application.ActiveUIDocument.ActiveView = level1View;
            //处理管道范围线的地方
            List<Curve> curvesOut = new List<Curve>();
            List<Pipe> pipes1 = new FilteredElementCollector(Doc, level1View.Id).OfClass(typeof(Pipe)).Cast<Pipe>()
                .ToList();
            foreach (var pipe2 in pipes1)
            {
                bool isAdd = false;
                if (avoidThePipes != null && avoidThePipes.Count > 0)
                {
                    foreach (var pipe3 in avoidThePipes)
                    {
                        if (pipe2.Id == pipe3.Id)
                        {
                            isAdd = true;
                            break;
                        }
                    }
                }

                if (isAdd.Equals(false))
                {
                    // The clearance is the first connector's radius in mm plus 100 mm. Example: a
                    // 50 mm radius gives 150 mm. A horizontal pipe gets bounds from
                    // SetObstacleBounds around its line, while any other pipe gets a 300 mm square
                    // from PipelineRange around a point on it.
                    double radius = JtUnitConversion.FootToMm(pipe2.ConnectorManager.Connectors.Cast<Connector>()
                        .First().Radius) + 100;
                    //管道周围的范围
                    if (MepCurveCheck.IsHorizontal_Kz(pipe2))
                    {
                        Line pipeLine = JtCurve.GetLine(JtElement.GetCurve(pipe2));
                        List<Line> lines2 = WaterLine.GetLinesByCurves(SafePath.SetObstacleBounds(
                            new List<Line>()
                            {
                                pipeLine
                            }, radius));
                        WaterLine.SetCurvesZ(lines2, initialPoin.Z);
                        curvesOut.AddRange(lines2);
                    }
                    else
                    {
                        var pointStart = JtCurve.GetEvaluate(JtElement.GetCurve(pipe2));
                        pointStart = JtXYZ.UniteZ(pointStart, pointStart.Z);
                        List<Curve> listPipLine = PipelineRange(radius, pointStart);
                        curvesOut.AddRange(listPipLine);
                    }
                }
                else
                {
                    continue;
                }
            }

            //房间范围线
            List<Room> rooms = new FilteredElementCollector(Doc, level1View.Id)
                .WherePasses(new RoomFilter())
                .ToElements().Cast<Room>().ToList();
            List<Wall> allWalls = new List<Wall>();
            List<Room> rooms1 = new List<Room>();
            List<Wall> roomWalls = new List<Wall>();
            // 获取当前视图的外墙
            List<Wall> outWalls = new List<Wall>();
            Dictionary<Curve, ElementId> curvesAndWallIds = JtWall.GetCurvesAndOutWallId(Doc, level1View as ViewPlan);
            foreach (ElementId wallId in curvesAndWallIds.Values)
            {
                outWalls.Add(Doc.GetElement(wallId) as Wall);
            }
            // Rooms of an ordinary kind, and excluded-kind rooms that contain the start point, go
            // into rooms1 and allWalls. The walls of excluded-kind rooms that do not contain the
            // start point go into roomWalls and are not used as exit walls.
            foreach (var item in rooms)
            {
                List<Curve> curves1 = JtElementId.MergeCollection(JtRoom.GetCurve(item));
                if (JtRoom.IsTubeWell(item) || JtRoom.IsElectricRooms(item) || JtRoom.IsElevator(item) ||
                    JtRoom.IsStoreRoom(item))
                {
                    // The start point takes the Z of the room's boundary so that the polygon test
                    // is planar.
                    initialPoin = JtXYZ.UniteZ(initialPoin, JtCurve.GetEvaluate(curves1.First()).Z);
                    if (JtXYZ.IsInPolygon(initialPoin, curves1, false))
                    {
                        allWalls.AddRange(JtElementId.MergeCollection(JtRoom.GetBoundsIsWall(item, Doc)));
                        rooms1.Add(item);
                    }
                    else
                    {
                        roomWalls.AddRange(JtElementId.MergeCollection(JtRoom.GetBoundsIsWall(item, Doc)));
                    }
                }
                else
                {
                    allWalls.AddRange(JtElementId.MergeCollection(JtRoom.GetBoundsIsWall(item, Doc)));
                    rooms1.Add(item);
                }
            }

            bool isSpecial = true;
            //暖通那边的划红线功能
            StringBuilder lineCatchMessage;
            StringBuilder lineUserMessage;
            // Outline curves of the rooms collected in rooms1, with zero offset. They join the
            // obstacle map below.
            List<Curve> lists1new =TestClass1.RoomLineBuckleWall(Doc,rooms1,0,out lineCatchMessage,out lineUserMessage);

            List<Pipe> pipesNew = new List<Pipe>();
            pipesNew.Add(pipe);
            foreach (Pipe item2 in pipesNew)
            {
                XYZ pointe = JtElement.GetCurve(item2).GetEndPoint(1);
                WaterLine.SetCurvesZ(lists1new, pointe.Z);
                XYZ point4 = null;
                Line line2 = null;
                double doub1 = double.MaxValue;
                // Among the outer walls not listed in roomWalls, the one whose line, at the start
                // point's Z, has the closest projection of the start point wins. point4 is that
                // projection and line2 is the wall line.
                foreach (var item in outWalls)
                {
                    bool b = false;
                    foreach (var item1 in roomWalls)
                    {
                        if (item.Id == item1.Id)
                        {
                            b = true;
                            break;
                        }
                    }

                    if (!b)
                    {
                        Line line99 = JtCurve.GetLine(JtElement.GetCurve(item));
                        line99 = JtLine.UniteZ(line99, pointe.Z);
                        if (JtXYZ.GetProject(pointe, line99).DistanceTo(pointe) < doub1)
                        {
                            point4 = (JtXYZ.GetProject(pointe, line99));
                            doub1 = point4.DistanceTo(pointe);
                            line2 = line99;
                        }
                        else
                        {
                            continue;
                        }
                    }
                }

                //创建到达范围线的管子
                double doubleH = jumpLevel.Elevation - JtUnitConversion.MmToFoot(800);
                WaterLine.SetCurvesZ(lists1new, doubleH);
                // hreads is static and grows during a run, so obstacle lines from earlier pits stay
                // in the path map for later pits in the same run.
                hreads.AddRange(lists1new);
                // Pipe clearance boxes are lifted to the routing height before they join hreads;
                // PipelineRange builds them at Z 0.
                WaterLine.SetCurvesZ(curvesOut, doubleH);
                hreads.AddRange(curvesOut);
                point4 = JtXYZ.UniteZ(point4, doubleH);
                pointe = JtXYZ.UniteZ(pointe, doubleH);
                MEPSystemType mEPSystemType =
                    WaterPipe.GetMepSystemTypeByName(Doc, "YF压力废水");
                line2 = JtLine.UniteZ(line2, doubleH);
                // point5 is the foot of the perpendicular from the start onto the wall line.
                // IsInLine checks whether that foot lies on the wall segment itself.
                XYZ point5 = JtXYZ.GetProject(pointe, line2);
                ElementId pipeEditionId = WaterPipe.GetMEPCurveType(item2, Doc).Id;
                ElementId MEPSystemId = WaterPipe.GetMepSystemType(item2, Doc).Id;
                // The diameter is converted to mm with 304.8 and back to feet with ToFoot before
                // it is applied to each new pipe, so new pipes match the incoming pipe's size.
                double diameter = JtElement.GetParameter(item2, "直径").AsDouble() * 304.8;
                //此处需要判断是否在直线上
                if (JtXYZ.IsInLine(point5, line2, false))
                {
                    //如果在直线上，直接创建管子，
                    using (Transaction trans = new Transaction(Doc, "创建管道"))
                    {
                        trans.Start();
                        // Straight case: the pipe runs at the incoming pipe's end height from its
                        // end to the foot on the wall. It is extended 500 mm past the foot, and an
                        // elbow joins it to the incoming pipe.
                        pointe = JtXYZ.UniteZ(pointe, JtElement.GetCurve(item2).GetEndPoint(1).Z);
                        point5 = JtXYZ.UniteZ(point5, pointe.Z);
                        Line line3 = Line.CreateBound(pointe, point5);
                        Line line4 = JtLine.Extend(line3, JtUnitConversion.MmToFoot(500), 1);

                        Pipe pipe3 =
                            Pipe.Create(Doc, MEPSystemId, pipeEditionId, jumpLevel.Id, line4.GetEndPoint(0),
                                line4.GetEndPoint(1));
                        WaterPipe.UpdateMepCurveDiameter(pipe3, UnitConversion.ToFoot(diameter));
                        pipe3.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(mEPSystemType
                            .Id);
                        StringBuilder elbowCath;
                        StringBuilder elbowUser;
                        WaterPipe.CreateElbowInstance(Doc, item2, pipe3, out elbowCath, out elbowUser);
                        if (elbowCath.Length > 0) JtString.AddLine(catchMessage, elbowCath);
                        if (elbowUser.Length > 0) JtString.AddLine(userMessage, elbowUser);
                      
                        trans.Commit();
                    }
                }
                else
                {
                    bool isAddToMap = true;
                    // The map is built once per run and then updated from the growing hreads, so
                    // later pits search around the pipes and outlines added for earlier ones.
                    if (mapDataInfo == null || mapDataInfo.Column == 0)
                    {
                        mapDataInfo = SafePath.GetMapData(Doc, level1View as ViewPlan, hreads, 98);
                    }else
                    {
                        //更新一下数据
                        mapDataInfo= SafePath.SetMapData(mapDataInfo, hreads,false);
                    }
                  

                    // Searches a path from the start to the wall projection point. When no path
                    // comes back, a single straight pipe at the routing height is drawn to point4,
                    // moved 300 mm further by MovePipeCon, and joined to the incoming pipe by an
                    // elbow.
                    List<AstirsLine> listLine = SafePath.GetPath(Doc, pointe, point4, mapDataInfo, 98,SearchType.SharpLine);
                    //判断管子经过的房间
                    if (listLine == null || listLine.Count == 0)
                    {
                        //如果没有找到路径，找垂足，直接创建管子
                        Line line3 = Line.CreateBound(pointe, point4);
                        using (Transaction trans = new Transaction(Doc, "创建管道"))
                        {
                            trans.Start();
                            Pipe newPipe = Pipe.Create(Doc, MEPSystemId, pipeEditionId,
                                jumpLevel.Id, pointe, point4);
                            WaterPipe.UpdateMepCurveDiameter(newPipe, UnitConversion.ToFoot(diameter));
                            newPipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(mEPSystemType
                                .Id);
                            //延长管子
                            Line line4 = JtLine.Extend(line3, JtUnitConversion.MmToFoot(300), 1);

                            WaterPipe.MovePipeCon(newPipe, point4, line4.GetEndPoint(1));
                            //创建弯头
                            StringBuilder elbowCath;
                            StringBuilder elbowUser;
                            WaterPipe.CreateElbowInstance(Doc, item2, newPipe, out elbowCath, out elbowUser);
                            if (elbowCath.Length > 0) JtString.AddLine(catchMessage, elbowCath);
                            if (elbowUser.Length > 0) JtString.AddLine(userMessage, elbowUser);
                            trans.Commit();
                        }
                    }
                    else
                    {
                        List<Curve> list2 = new List<Curve>();
                        foreach (var item3 in listLine)
                        {
                            XYZ point1 = item3.Start;
                            XYZ point2 = item3.End;

                            // Every path segment is flattened to the incoming pipe's end height,
                            // so the route stays level.
                            point1 = JtXYZ.UniteZ(point1, JtElement.GetCurve(item2).GetEndPoint(1).Z);
                            point2 = JtXYZ.UniteZ(point2, JtElement.GetCurve(item2).GetEndPoint(1).Z);
                            list2.Add(Line.CreateBound(point1, point2));
                        }

                        List<Line> listLine2 = new List<Line>();
                        listLine2.AddRange(WaterLine.GetLinesByCurves(list2));
                        //修一下高程，第一个修改起点，最后一个修改终点
                        pointe = JtXYZ.UniteZ(pointe, JtElement.GetCurve(item2).GetEndPoint(1).Z);
                        Line line1 = JtCurve.GetLine(listLine2.First());
                        WaterLine.SetLinesByFirst(line1, listLine2, pointe);
                        point4 = JtXYZ.UniteZ(point4, JtElement.GetCurve(item2).GetEndPoint(1).Z);
                        Line line2new = JtCurve.GetLine(listLine2.Last());
                        WaterLine.SetLinesByLast(line2new, listLine2, point4);
                        //开始创建直线段
                        List<Pipe> pipes = new List<Pipe>();
                        using (Transaction trans = new Transaction(Doc, "创建管道"))
                        {
                            trans.Start();
                            foreach (var item3 in listLine2)
                            {
                                // The last segment, found by comparison within 0.01, is moved 600
                                // mm further along its direction so that it passes the wall. The
                                // other segments become pipes exactly as found.
                                if (JtCurve.IsEqual(item3, listLine2.Last(), 0.01))
                                {
                                    Line line3 = item3;
                                  
                                    Pipe newPipe = Pipe.Create(Doc, MEPSystemId, pipeEditionId,
                                        jumpLevel.Id, line3.GetEndPoint(0), line3.GetEndPoint(1));
                                    WaterPipe.UpdateMepCurveDiameter(newPipe, UnitConversion.ToFoot(diameter));
                                    newPipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(mEPSystemType
                                        .Id);
                                    //延长管子
                                    XYZ pointOne = line3.GetEndPoint(1);
                                    XYZ direction = item3.Direction;
                                    XYZ endPoint = pointOne + JtUnitConversion.MmToFoot(600) * direction;
                                    WaterPipe.MovePipeCon(newPipe, pointOne, endPoint);
                                    pipes.Add(newPipe);
                                }
                                else
                                {
                                    Pipe newPipe = Pipe.Create(Doc, MEPSystemId, pipeEditionId,
                                        jumpLevel.Id, item3.GetEndPoint(0), item3.GetEndPoint(1));
                                    WaterPipe.UpdateMepCurveDiameter(newPipe, UnitConversion.ToFoot(diameter));
                                    newPipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(mEPSystemType
                                        .Id);
                                    pipes.Add(newPipe);
                                }
                            }

                            trans.Commit();
                        }
                        //先第一个与原管道创建弯头，后面的依次创建弯头
                        bool isFirst = true;
                        using (Transaction trans = new Transaction(Doc, "创建弯头"))
                        {
                            trans.Start();
                            // The first pipe is joined to the incoming pipe, and each later pipe
                            // to the one before it. The elbow chain therefore follows the order of
                            // the path segments.
                            for (int ci = 0; ci < pipes.Count; ci++)
                            {
                                if (pipes[ci].Id ==
                                    pipes
                                        .First().Id)
                                {
                                    StringBuilder elbowCath;
                                    StringBuilder elbowUser;
                                    WaterPipe.CreateElbowInstance(Doc, item2, pipes[ci], out elbowCath, out elbowUser);
                                    if (elbowCath.Length > 0) JtString.AddLine(catchMessage, elbowCath);
                                    if (elbowUser.Length > 0) JtString.AddLine(userMessage, elbowUser);
                                }
                                else
                                {
                                    StringBuilder elbowCath;
                                    StringBuilder elbowUser;
                                    WaterPipe.CreateElbowInstance(Doc, pipes[ci - 1], pipes[ci], out elbowCath,
                                        out elbowUser);
                                    if (elbowCath.Length > 0) JtString.AddLine(catchMessage, elbowCath);
                                    if (elbowUser.Length > 0) JtString.AddLine(userMessage, elbowUser);
                                }
                            }
                            trans.Commit();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 给范围线加宽
        /// </summary>
        /// <param name="radiu"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static List<Curve> PipelineRange(double radiu, XYZ point)
        {
            List<Curve> line2 = new List<Curve>();
            radiu = JtUnitConversion.MmToFoot(radiu);
            //上点
            var point0 = JtXYZ.GetExtendPoint(point, XYZ.BasisY, radiu);
            //下点
            var point1 = JtXYZ.GetExtendPoint(point, XYZ.BasisY.Negate(), radiu);
            //左点
            var point2 = JtXYZ.GetExtendPoint(point, XYZ.BasisX.Negate(), radiu);
            //右点
            var point3 = JtXYZ.GetExtendPoint(point, XYZ.BasisX, radiu);
            var point00 = new XYZ(point2.X, point0.Y, 0);
            var point11 = new XYZ(point2.X, point1.Y, 0);
            var point22 = new XYZ(point3.X, point0.Y, 0);
            var point33 = new XYZ(point3.X, point1.Y, 0);
            Line line0 = Line.CreateBound(point00, point22);
            Line line3 = Line.CreateBound(point11, point33);
            Line line1 = Line.CreateBound(point00, point11);
            Line line4 = Line.CreateBound(point22, point33);
            line2.Add(line0);
            line2.Add(line3);
            line2.Add(line1);
            line2.Add(line4);
            return line2;
        }
    }
}
