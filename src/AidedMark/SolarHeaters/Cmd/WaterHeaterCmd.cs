/*
 * Lets the user place a sleeve annotation in a section view, then draws, dimensions and titles a
 * solar water heater layout in that view. DoWork loads and activates the annotation symbol,
 * registers an external event and opens a modeless form that holds this command, so the later
 * public steps run while the form stays open. ConnInstance finds the tank and starts placement.
 * App_DocumentChanged spots the placed sleeve and hands DeviceConnection to the external event,
 * which draws four detail lines from the tank down toward the sleeve's inner bore. Dimensioning
 * and FigureAnnotation add dimensions and a title family, and these three drawing steps report
 * failures through ExportMessage, which empties the shared message buffers.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.Hook.ShortKey;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.RevitCommon.ParentWindowHandle;
using ObnoRex.ResidentialWaterMonomer.AidedMark.SolarHeaters.Form;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using View = Autodesk.Revit.DB.View;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.SolarHeaters.Cmd
{
    /// <summary>
    /// Holds the state that the form-driven steps share. ConnInstance must run before
    /// DeviceConnection because it sets familyInstance and viewSection, and DrawInstance needs the
    /// instanceSymbol that DoWork resolves. Manual transaction mode lets each step open, commit or
    /// roll back its own named transactions.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class WaterHeaterCmd : YjBaseCommand
    {
        /// <summary>
        /// External event created in DoWork and shared with the form. App_DocumentChanged swaps its
        /// delegate to DeviceConnection, so the drawing runs where Revit allows document changes.
        /// </summary>
        private ExternalEventUtil eventLayoutFurniture;
        /// <summary>
        /// Exposes the command data stored by DoWork and is null until DoWork has run.
        /// </summary>
        public ExternalCommandData CmdData => cmdData;
        private ExternalCommandData cmdData = null;

        /// <summary>
        /// Active view captured once in DoWork. ConnInstance and Dimensioning read its GenLevel
        /// even if the user has switched views since then.
        /// </summary>
        private View view;
        /// <summary>
        /// Sleeve annotation type that DoWork resolves and activates. DrawInstance places it, and
        /// App_DocumentChanged matches added elements against its Id.
        /// </summary>
        public FamilySymbol instanceSymbol;
        /// <summary>
        /// Tank instance found by ConnInstance. DeviceConnection reads its location, its offset and
        /// its type's tank radius from it.
        /// </summary>
        private FamilyInstance familyInstance;
        /// <summary>
        /// Height in millimetres between the level above and the view's level, set by ConnInstance.
        /// </summary>
        private double level;
        /// <summary>
        /// Active view as a section, set by ConnInstance. DeviceConnection picks its line layout
        /// from the direction this view faces.
        /// </summary>
        private ViewSection viewSection;

        #region 错误日志
        /// <summary>
        /// Log that receives the gathered technical messages when ExportMessage runs.
        /// </summary>
        DebugLog errorLog = new DebugLog("太阳能热水器", SoftWareType.DesignTaskBook2018);  //错误日志类
        /// <summary>
        /// Buffers filled by the catch blocks: erroeMessage holds exception text for the log, and
        /// userMessage holds a short failure note for the dialog. ExportMessage empties both.
        /// </summary>
        StringBuilder erroeMessage = new StringBuilder();
        StringBuilder userMessage = new StringBuilder();
        #endregion


        /// <summary>
        /// Ids of every matching sleeve added while the handler was subscribed. DeviceConnection
        /// looks up the latest sleeve through instanceIds.
        /// </summary>
        List<ElementId> ids = new List<ElementId>();
        int count = 0;
        List<ElementId> instanceIds = new List<ElementId>();

        #region 加载族文件
        /// <summary>
        /// 加载族文件
        /// </summary>
        public void LoadFamily1()
        {
            // Loads each file named in fileS from the SystemDiagramFamily folder inside one
            // transaction. The LoadFamily result does not change the flow, since both outcomes
            // move on to the next file. Any exception is caught and dropped without a message.
            try
            {
                // The folder path ends with a separator, so each file name is appended to it
                // directly.
                string abPath = BPath.ProgramPath + "\\FamilyLib\\2018\\SystemDiagramFamily\\";
                //创建文件夹对象
                DirectoryInfo theFolder = new DirectoryInfo(abPath);
                string[] fileS = new[] { "套管剖面注释.rfa" };
                if (fileS != null && fileS.Count() > 0)
                {

                    // LoadFamily changes the document, so it needs an open transaction.
                    using (Transaction ts = new Transaction(Doc, "loadFamily"))
                    {
                        ts.Start();
                        foreach (string filePath in fileS)
                        {
                            if (Doc.LoadFamily(abPath + filePath))
                            {
                                continue;
                            }
                        }
                        ts.Commit();
                    }

                }
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        /// <summary>
        /// Runs once per command. It loads and activates the sleeve symbol, wires up the external
        /// event and opens the modeless form, then returns Succeeded at once; the remaining work
        /// happens later through the form.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {

            #region 加载族文件
            StringBuilder file_message;

            string fileName = "套管剖面注释";
            // JtFamily.Load reports problems through file_message, and the symbol is then looked
            // up by category and name rather than taken from the load result.
            string filePath = BPath.ProgramPath + "\\FamilyLib\\2018\\SystemDiagramFamily\\套管剖面注释.rfa";
            JtFamily.Load(Doc, fileName, filePath, out file_message);
            // Finds the generic annotation type named 套管剖面注释. DrawInstance and App_DocumentChanged
            // both depend on this field.
            instanceSymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_GenericAnnotation, "套管剖面注释");
            using (Transaction ts = new Transaction(Doc, "激活族"))
            {
                ts.Start();
                JtTransaction.HandleError(ts);
                // Revit requires a family symbol to be active before it can be placed, so
                // activation is committed in its own transaction before any placement request.
                if (!instanceSymbol.IsActive)
                {
                    instanceSymbol.Activate();
                }
                ts.Commit();
            }
            #endregion


            bool erro = false;
            view = Doc.ActiveView;
            // A new external event is registered each time the command runs and is passed to the
            // form together with this command object.
            this.eventLayoutFurniture = new ExternalEventUtil();
            this.eventLayoutFurniture.RegisterEvent();
            this.cmdData = commandData;
            WaterHeatLordForm waterHeatLordForm = new WaterHeatLordForm(this,this.eventLayoutFurniture);
            ParentWPFOwner.SetWinOwner(waterHeatLordForm);
            // The window is placed manually at Left 20, Top 180 instead of at a startup default.
            waterHeatLordForm.WindowStartupLocation = WindowStartupLocation.Manual;
            waterHeatLordForm.Left = 20;
            waterHeatLordForm.Top =180;
            // A handler left by a cancelled placement is released when the window closes.
            waterHeatLordForm.Closed += (s, e) => UIApp.Application.DocumentChanged -= new EventHandler<DocumentChangedEventArgs>(App_DocumentChanged);
            // Show is modeless, so DoWork returns while the form stays open and can keep calling
            // this command's public steps.
            waterHeatLordForm.Show();

            return Result.Succeeded;
        }

        #region event1
        public void DrawInstance()
        {
            // The placement prompt only runs after control returns to Revit. Subscribing here lets
            // App_DocumentChanged see the instance the user places. A subscription left by a
            // cancelled placement is removed first, so the handler runs once.
            UIDoc.PostRequestForElementTypePlacement(instanceSymbol);
            UIApp.Application.DocumentChanged -=new EventHandler<DocumentChangedEventArgs>(App_DocumentChanged);
            UIApp.Application.DocumentChanged +=new EventHandler<DocumentChangedEventArgs>(App_DocumentChanged);
        }

        /// <summary>
        /// Runs for every document change while it is subscribed. It records added sleeves of
        /// instanceSymbol's type and, once one arrives, unsubscribes and queues DeviceConnection.
        /// Other changes leave the handler attached until a matching sleeve appears or the form
        /// closes.
        /// </summary>
        private void App_DocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            try
            {                
                ICollection<ElementId> addIds = e.GetAddedElementIds();                
                foreach (ElementId item in addIds)
                {                   
                    // Only the sleeve placed through DrawInstance counts: after a cancelled
                    // placement the handler stays on, and other additions must not raise the
                    // connection.
                    if (!(Doc.GetElement(item) is AnnotationSymbol sleeve) || sleeve.Symbol.Id != instanceSymbol.Id)
                    {
                        continue;
                    }
                    // count only records whether this event added the sleeve and is reset below. ids
                    // and instanceIds keep growing for the life of the command.
                    count++;                    
                    ids.Add(item);
                    instanceIds.Add(item);                    
                }
                // Revit does not allow a transaction to be opened inside a DocumentChanged
                // handler. For that reason DeviceConnection is queued on the external event and
                // runs when Revit calls it back in a valid API context.
                if (count > 0)
                {
                    count = 0;
                    PressKeys.Keys("MD");
                    // Unsubscribing here makes one placed sleeve trigger one drawing; a new
                    // placement needs DrawInstance again.
                    UIApp.Application.DocumentChanged -= new EventHandler<DocumentChangedEventArgs>(App_DocumentChanged);                    
                    this.eventLayoutFurniture.ClearExecutedDelegate();                    
                    this.eventLayoutFurniture.ExecutedDelegate = DeviceConnection;
                    this.eventLayoutFurniture.TriggerExecute();
                }
            }
            catch (Exception ex)
            {
                // Unlike the drawing steps, errors here go straight to a dialog instead of into
                // the message buffers.
                JtException.ShowExceptionMessage(ex, null);
            }
        }
        #endregion

        #region event2
        /// <summary>
        /// Prepares for DeviceConnection and starts placement. It caches the active section,
        /// measures the storey height and finds the tank, then prompts the user and calls
        /// DrawInstance. It has no catch, so a missing tank throws to the caller before any prompt
        /// appears.
        /// </summary>
        public void ConnInstance()
        {
            viewSection = Doc.ActiveView as ViewSection;
            // Converts the elevation difference from feet to millimetres; for example, a level 3.0
            // m above the view's level gives 3000.
            level = JtLevel.GetTopLevel(view.GenLevel, Doc).Elevation - view.GenLevel.Elevation;
            level = JtUnitConversion.FootToMm(level);
                
            // Takes the first electrical equipment in the active view whose name contains 集热器水箱;
            // First throws when none matches.
            familyInstance = JtFilter.GetElementsByClassAndCategory<FamilyInstance>(Doc, BuiltInCategory.OST_ElectricalEquipment, Doc.ActiveView.Id)
                .Where(x => x.Name.Contains("集热器水箱")).First();
                       
            JtTaskDialog.Show(TaskDialog, "请在合适位置放置套管");
            DrawInstance();
        }
        #endregion

        #region 设备连接

        /// <summary>
        /// 设备连接函数
        /// </summary>
        public void DeviceConnection()
        {
            // Draws four detail lines in the active section. Two verticals drop from points 30 mm
            // and 100 mm along the tank's diameter. Two further lines run from their lower ends
            // toward points at three quarters and one quarter of the sleeve's inner bore height,
            // and each ends where it crosses lowerLine, an edge of a downward face of the host.
            // Any exception is logged and reported as 设备连接失败.
            try
            {
                // This takes the latest sleeve still in the model among every id added since the
                // command started, so a repeated step goes through its own sleeve. Last() throws
                // when none was added.
                AnnotationSymbol instance = instanceIds.Select(x => Doc.GetElement(x)).Where(x => x is AnnotationSymbol).ToList().Last() as AnnotationSymbol;

                // The host is the first mechanical equipment in the view whose 族与类型 text contains
                // 集热器. Its level gives the height reference, and its geometry gives the edge the
                // lines end on.
                FamilyInstance hostInstance = JtFilter.GetElementsByClassAndCategory<FamilyInstance>(Doc, BuiltInCategory.OST_MechanicalEquipment, Doc.ActiveView.Id)
                    .Where(x => JtElement.GetParameter(x, "族与类型").AsValueString().Contains("集热器")).First();

                Curve conn = null;
                List<Curve> lines = new List<Curve>();
                //多次连接
                bool more = true;
                bool turnLeft = false;
                
                // Sleeve parameters are read in Revit's internal feet, so innerD, innerD3 and
                // innerD1 below stay in feet until they are converted.
                double outDiameter = JtElement.GetParameter(instance, "套管外径").AsDouble();
                double wallTh = JtElement.GetParameter(instance, "套管壁厚").AsDouble();
                XYZ point = (instance.Location as LocationPoint).Point;
                // The host's level is the element whose id is stored in its 标高 parameter.
                Level hostLevel = Doc.GetElement(JtElement.GetParameter(hostInstance, "标高").AsElementId()) as Level;

                // Height of the sleeve's inner bottom above the host level: the centre Z, minus
                // half the outer diameter, plus one wall. For example, a centre 1300 mm above the
                // level with a 100 mm outer diameter and a 5 mm wall gives 1300 - 50 + 5 = 1255
                // mm, computed in feet.
                double midRealValue =  point.Z - outDiameter/2 + wallTh - hostLevel.Elevation;
                double midValue = JtUnitConversion.FootToMm(JtElement.GetParameter(familyInstance, "偏移").AsDouble());
                // Vertical drop in millimetres from the tank's 偏移 offset to the sleeve's inner
                // bottom; an offset of 3000 mm and the 1255 mm above give 1745 mm.
                double pointValue = midValue-JtUnitConversion.FootToMm(midRealValue);

                XYZ pointDiameter = (familyInstance.Location as LocationPoint).Point;
                // 箱体半径 is read from the tank's type, so every instance of that type shares it;
                // conn below spans twice this value.
                double radius = JtElement.GetParameter(familyInstance.Symbol, "箱体半径").AsDouble();
                // Inner diameter and its three-quarter and one-quarter heights; an outer diameter
                // of 100 mm and a wall of 5 mm give 90, 67.5 and 22.5 mm.
                double innerD = outDiameter - wallTh*2;
                double innerD3 = innerD/4*3;
                double innerD1 = innerD / 4;

                List<Curve> curves = new List<Curve>();
                XYZ innPoint1 = null, midPoint = null;
                Face pipeFace = null;
                Dictionary<double, List<Face>> faceDic = new Dictionary<double, List<Face>>();
                // Collects the planar faces of the host's instance geometry whose normal has a
                // negative Z, that is faces pointing downward, grouped by the Y of each face
                // origin. Faces with the same origin Y share one list.
                foreach (GeometryInstance geometryInstance in hostInstance.get_Geometry(JtOptions.SetOptions(true,true,ViewDetailLevel.Undefined,Doc.ActiveView)))
                {
                    if (geometryInstance!=null)
                    {
                        foreach (GeometryObject geometryObject in geometryInstance.GetInstanceGeometry())
                        {
                            if (geometryObject is Solid solid)
                            {
                                foreach (Object item in solid.Faces)
                                {
                                    if (item is PlanarFace planarFace)
                                    {
                                        double y = planarFace.Origin.Y;
                                        double z = planarFace.FaceNormal.Z;
                                        if (z<0)
                                        {
                                            if (faceDic.ContainsKey(y))
                                            {                                                
                                                faceDic[y].Add(planarFace);
                                            }
                                            else
                                            {
                                                faceDic.Add(y,new List<Face> { planarFace });
                                            }
                                        }
                                    }                                    
                                }
                            }
                        }
                    }                    
                }
                
                Curve otherHostCurveLoop = null;
                List<CurveLoop> pipeCurves = new List<CurveLoop>();
                // Only the first face of the first group the dictionary yields is used; both
                // breaks stop after it, so the rest of faceDic is not read.
                foreach (KeyValuePair<double, List<Face>> item in faceDic)
                {
                    foreach (PlanarFace itemFace in item.Value)
                    {
                        otherHostCurveLoop = JtFace.GetCurve(itemFace);
                        pipeCurves.AddRange(itemFace.GetEdgesAsCurveLoops());
                        break;
                    }
                    break;
                }

                Line lowerLine = null;
                // Picks an edge that is not parallel to +X within 0.01. The break leaves only the
                // inner loop, so when there are several edge loops, the match from the last loop
                // that has one wins.
                foreach (CurveLoop item in pipeCurves)
                {
                    foreach (Line line in item)
                    {
                        if (!JtXYZ.IsVectorsEqual(line.Direction, new XYZ(1, 0, 0), false, 0.01))
                        {
                            lowerLine = line;
                            break;
                        }
                    }
                }


                // East and west sections get points passed through UniteX and a tank diameter
                // along Y, while south and north sections get UniteY and a diameter along X. A
                // view facing none of these leaves conn and the points null, so the line creation
                // below throws and the catch reports it.
                if (JtView.IsEast(viewSection) || JtView.IsWest(viewSection))
                {
                    // midPoint sits three quarters of the inner bore above its bottom and
                    // innPoint1 one quarter above it, both on the sleeve's vertical through its
                    // location.
                    midPoint = JtXYZ.UniteX(new XYZ(point.X,point.Y,point.Z - innerD/2 + innerD3),0);
                    innPoint1 = JtXYZ.UniteX(new XYZ(point.X,point.Y,point.Z - innerD/2 + innerD1),0) ;
                    if (JtView.IsEast(viewSection))
                    {
                        // conn spans the tank through its location, from one side at radius to the
                        // other. The start side depends on the facing: -Y for east, +Y for west,
                        // +X for south and -X for north, and GetEndPoint(0) below is that start
                        // side.
                        conn = Line.CreateBound(JtXYZ.GetExtendPoint(pointDiameter, new XYZ(0, -1, 0), radius), JtXYZ.GetExtendPoint(pointDiameter, new XYZ(0, 1, 0), radius));
                    }
                    else
                    {
                        conn = Line.CreateBound(JtXYZ.GetExtendPoint(pointDiameter, new XYZ(0, 1, 0), radius), JtXYZ.GetExtendPoint(pointDiameter, new XYZ(0, -1, 0), radius));
                    }
                }
                else if (JtView.IsSouth(viewSection) || JtView.IsNorth(viewSection))
                {
                    midPoint = JtXYZ.UniteY(new XYZ(point.X, point.Y, point.Z - innerD/2 + innerD3), 0);
                    innPoint1 = JtXYZ.UniteY(new XYZ(point.X,point.Y, point.Z - innerD / 2 + innerD1), 0);
                    if (JtView.IsSouth(viewSection))
                    {
                        conn = Line.CreateBound(JtXYZ.GetExtendPoint(pointDiameter,new XYZ(1,0,0),radius), JtXYZ.GetExtendPoint(pointDiameter,new XYZ(-1,0,0),radius));
                    }
                    else
                    {
                        conn = Line.CreateBound(JtXYZ.GetExtendPoint(pointDiameter, new XYZ(-1, 0, 0), radius), JtXYZ.GetExtendPoint(pointDiameter, new XYZ(1, 0, 0), radius));
                    }
                }

                XYZ endPoint45 = null;
                XYZ endPoint135 = null;
                XYZ midPoint1 = null, midPoint2 = null;

                if (JtView.IsEast(viewSection) || JtView.IsWest(viewSection))
                {
                    // midPoint1 and midPoint2 lie 30 mm and 100 mm in from conn's start.
                    // endPoint45 and endPoint135 drop below them by pointValue minus the
                    // three-quarter and one-quarter heights, so pointValue 1745 with a 90 mm bore
                    // gives drops of 1677.5 and 1722.5 mm.
                    midPoint1 = JtXYZ.UniteX(JtXYZ.GetExtendPoint(conn.GetEndPoint(0), JtCurve.GetLine(conn).Direction, JtUnitConversion.MmToFoot(30)),0);
                    midPoint2 = JtXYZ.UniteX(JtXYZ.GetExtendPoint(conn.GetEndPoint(0), JtCurve.GetLine(conn).Direction, JtUnitConversion.MmToFoot(100)),0);
                    endPoint45 = JtXYZ.UniteX(JtXYZ.GetExtendPoint(midPoint1, new XYZ(0, 0, -1), JtUnitConversion.MmToFoot(pointValue - JtUnitConversion.FootToMm(innerD3))),0);
                    endPoint135 = JtXYZ.UniteX(JtXYZ.GetExtendPoint(midPoint2, new XYZ(0, 0, -1), JtUnitConversion.MmToFoot(pointValue - JtUnitConversion.FootToMm(innerD1))),0);
                }

                else if (JtView.IsSouth(viewSection) || JtView.IsNorth(viewSection))
                {
                    midPoint1 = JtXYZ.UniteY(JtXYZ.GetExtendPoint(conn.GetEndPoint(0), JtCurve.GetLine(conn).Direction, JtUnitConversion.MmToFoot(30)),0);
                    midPoint2 = JtXYZ.UniteY(JtXYZ.GetExtendPoint(conn.GetEndPoint(0), JtCurve.GetLine(conn).Direction, JtUnitConversion.MmToFoot(100)),0);
                    endPoint45 = JtXYZ.UniteY(JtXYZ.GetExtendPoint(midPoint1, new XYZ(0, 0, -1), JtUnitConversion.MmToFoot(pointValue - JtUnitConversion.FootToMm(innerD3))),0);
                    endPoint135 = JtXYZ.UniteY(JtXYZ.GetExtendPoint(midPoint2, new XYZ(0, 0, -1), JtUnitConversion.MmToFoot(pointValue - JtUnitConversion.FootToMm(innerD1))),0);
                }

                // conn1 and conn2 are the vertical drops; conn3 and conn4 run from their lower
                // ends toward midPoint and innPoint1.
                Line conn1 = Line.CreateBound(midPoint1, endPoint45);
                Line conn2 = Line.CreateBound(midPoint2, endPoint135);
                Line conn3 = Line.CreateBound(endPoint45,midPoint);                
                // The end is pushed 20 model units further along the line so that it reaches
                // lowerLine, then the line is rebuilt to stop at their intersection in the
                // section. conn4 follows the same steps with innPoint1.
                midPoint = JtXYZ.GetExtendPoint(midPoint, conn3.Direction, 20);
                conn3 = Line.CreateBound(endPoint45, midPoint);
                JtLine.UniteX(lowerLine, 0);
                JtLine.UniteX(conn3, 0);
                midPoint = JtLine.GetInterPoint(conn3,lowerLine,false, Doc.ActiveView as ViewSection);
                conn3 = Line.CreateBound(endPoint45, midPoint);
                Line conn4 = Line.CreateBound(endPoint135, innPoint1);
                innPoint1 = JtXYZ.GetExtendPoint(innPoint1, conn4.Direction, 20);
                conn4 = Line.CreateBound(endPoint135, innPoint1);
                JtLine.UniteX(conn4, 0);
                innPoint1 = JtLine.GetInterPoint(conn4, lowerLine,false, viewSection);
                conn4 = Line.CreateBound(endPoint135, innPoint1);               
                
                // All four lines are created in one transaction, so an exception before Commit
                // leaves none of them. Each one then gets SetLineColor with 连接线 and the colour
                // (248, 248, 255).
                using (Transaction transaction = new Transaction(Doc, "创建连接线"))
                {
                    transaction.Start();
                    Doc.Create.NewDetailCurve(Doc.ActiveView, conn1).SetLineColor(Doc, "连接线", new Color(248, 248, 255), -1);
                    Doc.Create.NewDetailCurve(Doc.ActiveView, conn2).SetLineColor(Doc, "连接线", new Color(248, 248, 255), -1);
                    Doc.Create.NewDetailCurve(Doc.ActiveView, conn3).SetLineColor(Doc, "连接线", new Color(248, 248, 255), -1);
                    Doc.Create.NewDetailCurve(Doc.ActiveView, conn4).SetLineColor(Doc, "连接线", new Color(248, 248, 255), -1);
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                JtString.AddLine(erroeMessage, JtException.ExceptionMessage(ex, null));
                JtString.AddLine(userMessage, "设备连接失败");
            }
            // Runs whether or not the drawing failed, and clears the buffers for the next step.
            ExportMessage();
        }

        #endregion

        #region 设备安装尺寸标注
        /// <summary>
        /// 设备安装尺寸标注
        /// </summary>
        public void Dimensioning()
        {
            // Adds two dimensions in the active section. The first runs along Y at the lowest
            // floor's box corner and chains every vertical pipe, ordered by Y, to the wall nearest
            // the last pipe. The second runs up at that wall and ties together the tank's left and
            // bottom references, the first non-vertical pipe, and the top faces of the floors on
            // the view's level and the level above.
            try
            {
                Level levelDown = view.GenLevel;
                // levelTop is the level above the view's level, found through JtLevel.GetTopLevel;
                // both levels are matched to floors by name below.
                Level levelTop = JtLevel.GetTopLevel(levelDown, Doc);
                ViewSection viewSection = Doc.ActiveView as ViewSection;

                //所有墙
                List<Wall> walls = new List<Wall>(JtFilter.GetElementsByClassAndCategory<Wall>(Doc, BuiltInCategory.OST_Walls, Doc.ActiveView.Id)).
                    Where(x => JtXYZ.IsVectorsEqual(JtXYZ.GetNormal(JtCurve.GetLine(JtElement.GetCurve(x)).Direction), new XYZ(1, 0, 0), false, 0.01)).ToList();
                //所有地面
                List<Floor> floors = JtFilter.GetElementsByClassAndCategory<Floor>(Doc, BuiltInCategory.OST_Floors, Doc.ActiveView.Id).
                    OrderBy(x => (Doc.GetElement(x.LevelId) as Level).Elevation).ToList();
                //所有管道
                List<Pipe> pipes = new List<Pipe>(JtFilter.GetElementsByClassAndCategory<Pipe>(Doc, BuiltInCategory.OST_PipeCurves, Doc.ActiveView.Id)).
                    Where(x => JtXYZ.IsVectorsEqual(JtXYZ.GetNormal(JtCurve.GetLine(JtElement.GetCurve(x)).Direction), new XYZ(0, 0, 1), false, 0.01)).ToList();

                Dictionary<double, Pipe> dic = new Dictionary<double, Pipe>();
                foreach (Pipe pipe in pipes)
                {               
                    // Keys each vertical pipe by the Y of its midpoint after UniteX. A second pipe
                    // with the same Y is skipped, so only the first one reaches the dimension.
                    double xValue = JtXYZ.UniteX(JtCurve.GetEvaluate(JtCurve.GetLine(JtElement.GetCurve(pipe))), 0).Y;
                    if (!dic.ContainsKey(xValue))
                    {
                        dic.Add(xValue, pipe);
                    }
                }

                // Re-sorting by Y makes the references run in order along the dimension line and
                // makes dic.Last the pipe with the largest Y.
                dic = dic.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);
              
                // Starts from walls[0], which throws when no wall matched, then keeps the wall
                // closest to the last pipe's midpoint, measured to that point's projection on the
                // wall line. A tie keeps the earlier wall, because only a strictly smaller
                // distance replaces it.
                Wall dimensStartWall = walls[0];
                XYZ dimensStartPoint = JtCurve.GetLine(JtElement.GetCurve(dimensStartWall)).Project(
                        JtCurve.GetEvaluate(
                        JtCurve.GetLine(JtElement.GetCurve(dic.Last().Value)))).XYZPoint;
                double value = JtLine.UniteX(Line.CreateBound(JtCurve.GetEvaluate(
                        JtCurve.GetLine(JtElement.GetCurve(dic.Last().Value))), dimensStartPoint), 0).Length;
                foreach (Wall wall in walls)
                {
                    XYZ dimensLaterPoint = JtCurve.GetLine(JtElement.GetCurve(wall)).Project(
                        JtCurve.GetEvaluate(
                        JtCurve.GetLine(JtElement.GetCurve(dic.Last().Value)))).XYZPoint;
                    double laterValue = JtLine.UniteX(Line.CreateBound(JtCurve.GetEvaluate(
                        JtCurve.GetLine(JtElement.GetCurve(dic.Last().Value))), dimensLaterPoint), 0).Length;
                    if (value > laterValue)
                    {
                        dimensStartWall = wall;
                        value = laterValue;
                    }
                }

                // floors is ordered by level elevation, so First is on the lowest level. The
                // dimension line runs along Y at its box's minimum X and Z.
                BoundingBoxXYZ bb = floors.First().get_BoundingBox(Doc.ActiveView);
                XYZ maxP = bb.Max;
                XYZ minP = bb.Min;
                //创建尺寸标注位置的线
                Line dimenLine = Line.CreateBound(minP, new XYZ(minP.X, maxP.Y, minP.Z));                
                //初始化引用数组
                ReferenceArray referenceArray = new ReferenceArray();
                foreach (KeyValuePair<double,Pipe> item in dic)
                {
                    referenceArray.Append(new Reference(item.Value));
                }

                // The nearest wall is appended last, so the chain ends at the wall after the pipes
                // in ascending Y.
                referenceArray.Append(new Reference(dimensStartWall));

                //创建尺寸标注样式                
                DimensionType dimensionType=JtDimension.DFDimensionType(Doc, out StringBuilder sb);
                // Messages from preparing the dimension type are shown to the user but do not stop
                // the dimensioning.
                if (sb.Length > 0)                
                JtTaskDialog.Show(TaskDialog, sb.ToString());

                // With the wall counted, the dimension needs at least two pipes, so a single pipe
                // skips it.
                if (referenceArray.Size > 2)
                {
                    using (Transaction t = new Transaction(Doc, "框选标注"))
                    {
                        t.Start();
                        Doc.Create.NewDimension(Doc.ActiveView, dimenLine, referenceArray, dimensionType);
                        t.Commit();
                    }
                }

                // These are the non-vertical pipes; only the first one found is dimensioned, and
                // an empty list throws at pipes1[0].
                List<Pipe> pipes1 = new List<Pipe>(JtFilter.GetElementsByClassAndCategory<Pipe>(Doc, BuiltInCategory.OST_PipeCurves, Doc.ActiveView.Id)).
                    Where(x => !JtXYZ.IsVectorsEqual(JtXYZ.GetNormal(JtCurve.GetLine(JtElement.GetCurve(x)).Direction), new XYZ(0, 0, 1), false, 0.01)).ToList();                
                FamilyInstance tankInstance = new List<FamilyInstance>(JtFilter.GetElementsByClassAndCategory<FamilyInstance>(Doc, BuiltInCategory.OST_ElectricalEquipment, Doc.ActiveView.Id)).
                    Where(x=>JtElement.GetParameter(x,"族与类型").AsValueString().Contains("集热器水箱")).First();

                // Floors are matched to levels by name, taking the first floor in elevation order
                // on the view's level and on the level above.
                Floor floorLower = null, floorUpper = null;
                foreach (Floor floor in floors)
                {
                    string levelstr = (Doc.GetElement(floor.LevelId) as Level).Name;
                    if (levelstr.Equals(levelDown.Name))
                    {
                        floorLower = floor;
                        break;
                    }
                }

                foreach (Floor floor in floors)
                {
                    string levelstr = (Doc.GetElement(floor.LevelId) as Level).Name;
                    if (levelstr.Equals(levelTop.Name))
                    {
                        floorUpper = floor;
                        break;
                    }
                }
                
                StringBuilder sb1 = null, sb2 = null;
                Reference reference1 = JtFamilyInstance.GetSpecialFamilyReference(Doc, tankInstance, SpecialReferenceType.Left, ref sb1);
                Reference reference2 = JtFamilyInstance.GetSpecialFamilyReference(Doc, tankInstance,SpecialReferenceType.Bottom, ref sb2);
                ReferenceArray referenceArray2 = new ReferenceArray();
                referenceArray2.Append(reference1);
                referenceArray2.Append(reference2);
                referenceArray2.Append(new Reference(pipes1[0]));

                IList<Reference> references3 = HostObjectUtils.GetTopFaces(floorLower);
                IList<Reference> references4 = HostObjectUtils.GetTopFaces(floorUpper);
                referenceArray2.Append(references3.First());
                referenceArray2.Append(references4.First());
                // line2 starts at the nearest wall's midpoint and ends at that point passed
                // through UniteZ with 10, which gives the vertical line for the second dimension.
                Line line2 = Line.CreateBound(JtCurve.GetEvaluate(JtCurve.GetLine(JtElement.GetCurve(dimensStartWall))),
                JtXYZ.UniteZ(JtCurve.GetEvaluate(JtCurve.GetLine(JtElement.GetCurve(dimensStartWall))),10));
                if (referenceArray2.Size > 2)
                {
                    using (Transaction t = new Transaction(Doc, "框选标注"))
                    {
                        t.Start();
                        Doc.Create.NewDimension(Doc.ActiveView, line2, referenceArray2, dimensionType);
                        t.Commit();
                    }
                }

            }
            catch (Exception ex)
            {
                JtString.AddLine(erroeMessage, JtException.ExceptionMessage(ex, null));
                JtString.AddLine(userMessage, "尺寸标注失败");
            }
            ExportMessage();
        }
        #endregion

        #region 设备图名标注
        /// <summary>
        /// Places the title family in the section. It first finds the text position from the levels
        /// shown in the view, then loads the family if needed and places, fills and colours one
        /// instance as a single undo step. Each half reports its own failure through ExportMessage.
        /// </summary>
        public void FigureAnnotation()
        {            
            View view = Doc.ActiveView;
            ViewSection viewSection = view as ViewSection;
            XYZ normal = Doc.ActiveView.ViewDirection;
            List<XYZ> vertical = JtXYZ.GetVertical(normal);
            List<XYZ> figPoints = new List<XYZ>();
            // Collects the crop shape's vertices: a line adds its start point, and any other curve
            // adds its tessellation minus the last point, which is the next curve's start. For a
            // rectangular crop this gives four corners, so points[0] and points[2] are opposite
            // corners.
            List<CurveLoop> list = new List<CurveLoop>(viewSection.GetCropRegionShapeManager().GetCropShape());
            CurveLoop cropShape = list.First();
            List<XYZ> points = new List<XYZ>();
            foreach (Curve item in cropShape)
            {
                if (item is Line)
                {
                    points.Add(item.GetEndPoint(0));
                }
                else
                {
                    List<XYZ> arcPoints = new List<XYZ>(item.Tessellate());
                    arcPoints.RemoveAt(arcPoints.Count - 1);
                    points.AddRange(arcPoints);
                }
            }
            // Fewer than three vertices cannot span a region, so the method returns without
            // placing anything.
            if (points.Count < 3)
                return;
            Outline outline = new Outline(points[0], points[1]);
            for (int index = 2; index < points.Count; index++)
            {
                outline.AddPoint(points[index]);
            }
            figPoints.Add(points[0]);
            figPoints.Add(points[2]);
            Line diagonal = Line.CreateBound(figPoints[0], figPoints[1]);

            XYZ newPoint = JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(diagonal), vertical[1], JtUnitConversion.MmToFoot(1500));
            XYZ newPoint1 = JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(diagonal), vertical[0], JtUnitConversion.MmToFoot(1500));
            Line dimenLine = Line.CreateBound(newPoint, newPoint1);
            List<Element> grids = new List<Element>();
            // Levels are collected only in a section whose name contains 太阳能安装示意图; otherwise
            // gridIds stays empty.
            if (Doc.ActiveView.ViewType == ViewType.Section && Doc.ActiveView.Name.Contains("太阳能安装示意图"))
            {
                grids = new List<Element>(JtFilter.GetElementsByClassAndCategory<Level>(Doc, BuiltInCategory.OST_Levels, Doc.ActiveView.Id).Cast<Element>());
            }
            List<ElementId> gridIds = new List<ElementId>();
            foreach (Element grid in grids)
            {
                gridIds.Add(grid.Id);
            }
            XYZ textPoint = null;
            try
            {
                // The levels are grouped only to read their combined box in the view, and the
                // rollback removes the group again. textPoint ends 500 mm below the middle of the
                // box's minimum-X edge, at its minimum Z.
                using (Transaction transaction = new Transaction(Doc, "创建组"))
                {
                    transaction.Start();
                    Group group = Doc.Create.NewGroup(gridIds);
                    BoundingBoxXYZ bounding = group.get_BoundingBox(Doc.ActiveView);
                    XYZ max = bounding.Max;
                    XYZ min = bounding.Min;
                    XYZ startPoint = null;
                    XYZ endPoint = null;
                    startPoint = new XYZ(min.X, min.Y, min.Z);
                    endPoint = new XYZ(min.X, max.Y, min.Z);
                    Line line = Line.CreateBound(startPoint, endPoint);
                    line = JtLine.Move(line, new XYZ(0, 0, -1), JtUnitConversion.MmToFoot(500));
                    textPoint = JtCurve.GetEvaluate(line);
                    transaction.RollBack();                   
                }
            }
            catch (Exception ex)
            {
                JtString.AddLine(erroeMessage, JtException.ExceptionMessage(ex, null));
                JtString.AddLine(userMessage, "图名标注失败");
            }
           
            ExportMessage();

            #region 图名标注
            Family family = null;
            // Reuses a family already named 图名标注 in the document; otherwise it loads DF-图名标注.rfa
            // from the WaterHeater folder.
            List<Family> families = JtFilter.GetElementsByClassAndCategory<Family>(Doc, BuiltInCategory.INVALID, null).Where(x => x.Name.Equals("图名标注")).ToList();
            if (families.Count > 0)
            {
                family = families.First();
            }
            else
            {
                string filePath = null;
                filePath = BPath.ProgramPath + "\\FamilyLib\\2018\\WaterHeater\\DF-图名标注.rfa";               
                family = JtFamily.Load(Doc, "DF-图名标注", filePath, out StringBuilder sb);
            }

            try
            {
                string label = "太阳能热水器安装示意图";
                // Assimilate merges the activation, placement and parameter transactions into one
                // undo step named 图名标注. If an exception skips Assimilate, disposing the started
                // group rolls them back.
                using (TransactionGroup transactionGroup = new TransactionGroup(Doc, "图名标注"))
                {
                    transactionGroup.Start();

                    // Uses the family's first type and activates it if needed, because
                    // NewFamilyInstance needs an active symbol.
                    ElementId figFamilySymbol = family.GetFamilySymbolIds().First();
                    FamilySymbol labelFamily = Doc.GetElement(figFamilySymbol) as FamilySymbol;
                    if (!labelFamily.IsActive)
                    {
                        using (Transaction activate = new Transaction(Doc, "激活族")) { activate.Start(); labelFamily.Activate(); activate.Commit(); }
                    }
                    // The line length grows with the label at 5 mm per character, so the
                    // 11-character label gives 55 mm, converted to feet for 线长.
                    double length = label.Length * 5;
                    FamilyInstance instance = null;
                    using (Transaction t = new Transaction(Doc, "布置"))
                    {
                        t.Start();
                        // Places a view-specific instance at textPoint in the active view.
                        instance = Doc.Create.NewFamilyInstance(textPoint, labelFamily, Doc.ActiveView);
                        t.Commit();
                    }

                    using (Transaction t = new Transaction(Doc, "修改"))
                    {
                        t.Start();
                        // 图名 takes the label text and 标注类型 is set to 0; First throws if the family
                        // lacks either parameter.
                        instance.GetParameters("图名").First().Set(label);
                        instance.GetParameters("标注类型").First().Set(0);
                        JtElement.GetParameter(instance, "线长").Set(JtUnitConversion.MmToFoot(length));
                        JtElement.SetColor(instance.Id, new Color(0, 238, 0), Doc.ActiveView);
                        t.Commit();
                    }

                    JtSelection.SelectionElements(instance, UIDoc, false);
                    BoundingBoxXYZ b = instance.get_BoundingBox(Doc.ActiveView);
                    XYZ max = b.Max;
                    XYZ min = b.Min;
                    double z = min.Z;
                    XYZ startPoint = new XYZ(min.X, min.Y, z);
                    XYZ endPoint = new XYZ(min.X, max.Y, z);
                    Line line = Line.CreateBound(startPoint,endPoint);
                    XYZ start = line.GetEndPoint(0);
                    XYZ end = line.GetEndPoint(1);
                    XYZ realEnd = null;
                    XYZ directionVector = null;                   
                    directionVector = line.Direction;
                    realEnd = JtXYZ.GetExtendPoint(start, directionVector, JtUnitConversion.MmToFoot(220));
                    bool m = false;

                    transactionGroup.Assimilate();
                }
            }
            catch (Exception ex)
            {
                JtString.AddLine(erroeMessage, JtException.ExceptionMessage(ex, null));
                JtString.AddLine(userMessage, "图名标注失败");
            }
            ExportMessage();
            #endregion
        }

        #endregion

        /// <summary>
        /// 导出程序信息
        /// </summary>
        public void ExportMessage()
        {
            // Empties the shared buffers after a step. Technical text goes to the log and the user
            // note goes to one dialog, then both are cleared so the next step reports only its own
            // failures. With both buffers empty it shows nothing.
            if (erroeMessage.Length > 0)
            {
                errorLog.Error(erroeMessage.ToString());
            }
            if (userMessage.Length > 0)
            {
                JtTaskDialog.Show(TaskDialog, userMessage.ToString());
            }
            erroeMessage.Clear();
            userMessage.Clear();
        }
    }
}
