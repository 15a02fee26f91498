/*
 * Routes cold and hot water from a picked water-heater element to a room's angle valves and on to
 * the room's cold and hot supply pipes, drawing pipes, valves and elbows in the open Revit
 * document. DoWork first runs InitializeThe, which gathers the room, valves, heater connectors,
 * supply pipes and pipe types into fields. It then builds the network in stages. Each stage has
 * its own try/catch, so a failing stage is logged and the next still runs on whatever fields are
 * already set. Every model change is committed in a short transaction of its own, so earlier
 * results stay in the model when a later step throws. Error and user text collect in two
 * StringBuilders that ExportMessage reports after the elapsed time is shown.
 */
using DesignTaskBook2018;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.WaterYj;
using ObnoRex.RevitCommon.FunctionalModule.WPFTool;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.RevitCommon.Model;
using System;
using System.Collections.Generic;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using System.Linq;
using ObnoRex.ResidentialWaterMonomer.Tool;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    /// <summary>
    /// Manual mode: each helper below, and each block in DoWork, opens and commits its own
    /// Transaction.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class GsConCmd : YjBaseCommand
    {
        /// <summary>
        /// Written to only by ExportMessage, and only when errorMessage is non-empty.
        /// </summary>
        private DebugLog _errorLog = new DebugLog("连接热水器", SoftWareType.Revit);
        /// <summary>
        /// errorMessage holds exception and elbow-failure details for the log; userMessage holds
        /// the short texts shown to the user. Both grow across every stage and are read once, in
        /// ExportMessage.
        /// </summary>
        private StringBuilder errorMessage = new StringBuilder();
        private StringBuilder userMessage = new StringBuilder();
        /// <summary>
        /// Looked up by a fixed element id in InitializeThe; its elements and pipes feed the valve
        /// and supply-pipe searches.
        /// </summary>
        private Room room = null;
        private Element element;
        private ElementId levele;
        /// <summary>
        /// Ids of the room's elements; fa keeps those whose name contains 角阀, and the hot and cold
        /// valves are picked from fa.
        /// </summary>
        private List<ElementId> roomElement = new List<ElementId>();
        private List<Element> fa = new List<Element>();
        private Element hotValve = null;
        private Element coldValce = null;
        private FamilyInstance coldValceIn;
        private FamilyInstance hotValveIn;
        /// <summary>
        /// The heater's connectors 1 (cold) and 2 (hot) and their origins len and ren; the drop
        /// points and valve locations are all measured down from these origins.
        /// </summary>
        private Connector coldInterface;//冷水入口            
        private XYZ len;
        private Connector hotInterface;//热水入口
        private XYZ ren;
        /// <summary>
        /// The valves' Out connectors (…FaIn) are joined toward the heater; their In connectors
        /// (…FaLeft) lead down to the supply mains.
        /// </summary>
        private Connector coldFaIn = null;
        private Connector hotFaIn = null;
        private Connector coldFaLeft = null;
        private Connector hotFaLeft = null;


        private XYZ coldLeftOrigin = null;
        private XYZ hotLeftOrigin = null;
        /// <summary>
        /// Points 60 mm out from the valves' In connectors, where the short stubs end and the
        /// vertical pipes to the mains begin.
        /// </summary>
        private XYZ hotLeftj = null;
        private XYZ coldLeftj = null;


        /// <summary>
        /// Origins of the valves' Out connectors; their X and Y fix where the horizontal cross
        /// pipes from the heater drops end.
        /// </summary>
        private XYZ coldInLocation;
        private XYZ hotInLocation;

        /// <summary>
        /// Room pipes from WaterPipe.GetRoomPipes, then those whose system type text lacks 污水;
        /// coldPipe and hotPipe are chosen from waterPipe.
        /// </summary>
        private List<Element> pipeList;
        private List<Element> waterPipe;
        private Element coldPipe;
        private Element hotPipe;
        private MEPCurve coldMep;
        private MEPCurve hotMep;
        /// <summary>
        /// Lines of the cold and hot mains; in the last stage each vertical pipe's bottom point is
        /// projected onto one of them.
        /// </summary>
        private Line coldPipeLine;
        private Line hotPipeLine;
        private Curve hotPipeCurve;

        private Pipe hotPipew = null;
        private Pipe lenPipew = null;

        private Line lenPipewLine = null;
        private XYZ lenPipeVector = null;


        private XYZ bottomLocation;//热水入口管子最下面部分的位置
        private XYZ lenj;//冷水v型弯头接入点
        private XYZ rej;//热水v型弯头接入点
        /// <summary>
        /// In degrees; AngleToRadian converts it for each of the three valve rotations.
        /// </summary>
        private double angle = 90;
        /// <summary>
        /// Set at the end of InitializeThe. Every pipe uses pipeTypeId, and CreatPipe falls back to
        /// pipeSysTypeId when no system type is passed.
        /// </summary>
        private ElementId pipeTypeId;
        private ElementId pipeSysTypeId;
        private ElementId hotPipeSysTypeId;

        /// <summary>
        /// zhf is placed from the symbol found under the 止回阀 name; jzf and hotJzf come from the 截止阀
        /// one. All three are cut into the drop pipes by PipeUtils.InsertHPipeValve.
        /// </summary>
        private FamilyInstance zhf = null;
        private FamilyInstance jzf = null;
        private FamilyInstance hotJzf = null;
        private FamilySymbol zhihuifaSymbol;
        private Level zhfElevation;
        private XYZ zhfLocation;
        private XYZ hotLocation;
        private FamilySymbol jiezhifaSymbol;
        private XYZ jzfLocation;

        /// <summary>
        /// Pipes returned by InsertHPipeValve for the stop valves; the stage-three elbows join them
        /// to the cross pipes, so they stay null if stage two fails.
        /// </summary>
        private MEPCurve newhotPipe = null;
        private MEPCurve newcoldPipe = null;

        /// <summary>
        /// Pipes from rej and lenj over to the valves' Out-connector X and Y, at the drop points'
        /// height.
        /// </summary>
        private Pipe hotPipewCross = null;
        private Pipe lenPipewCross = null;

        private XYZ hotCrossj;
        private XYZ coldCrossj;

        /// <summary>
        /// The Left pipes run from the valves' In connectors to coldLeftj and hotLeftj; the
        /// Straight ones run from there down to bottomLocation's height.
        /// </summary>
        private Pipe angleValvesPipeColdLeft = null;
        private Pipe angleValvesPipehotLeft = null;
        private Pipe angleValvesPipeColdStraight = null;
        private Pipe angleValvesPipeHotStraight = null;
        private XYZ eColdStraightj;//冷水多余端点
        private XYZ eHotStraightj;//热水多余端点
        /// <summary>
        /// The stages must run in this order because each reads fields set by the ones before:
        /// initialization, valves on the drops, cross pipes and valve links, vertical pipes, then
        /// joins to the mains. A caught exception ends only its own stage, and the command returns
        /// Succeeded even when every stage failed.
        /// </summary>
        public override Autodesk.Revit.UI.Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            StopWatchUtil.Start();
            try
            {
                InitializeThe();
            }
            catch (Exception ex)
            {
                errorMessage.AddLine(ex.ExceptionMessage());
                userMessage.Append("初始化出错");
            }
            try
            {

                // Each drop pipe starts at a heater connector, so it is attached there, and runs
                // straight down 200 mm to the drop point.
                hotPipew = CreatPipeInterface(hotInterface, rej);//热水入口连接弯头的管道
                lenPipew = CreatPipeInterface(coldInterface, lenj);//冷水入口连接弯头的管道              
                lenPipewLine = (lenPipew.Location as LocationCurve).Curve as Line;//冷水接入口管子弯头
                lenPipeVector = lenPipewLine.Direction;
                zhihuifaSymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "止回阀");
                // The valves go on the cold angle valve's level, not on the active view level that
                // the pipes use.
                zhfElevation = Doc.GetElement(coldValce.LevelId) as Level;
                // 0.16404 ft is 50 mm and 0.45932 ft is 140 mm below the connector. With len.Z =
                // 3.0 ft, the check valve sits at 2.836, the cold stop valve at 2.541 and lenj at
                // about 2.344, so both cold valves lie along the cold drop pipe.
                zhfLocation = new XYZ(len.X, len.Y, len.Z - 0.16404199475065617);
                hotLocation = new XYZ(ren.X, ren.Y, ren.Z - 0.16404199475065617);
                jiezhifaSymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "截止阀");
                jzfLocation = new XYZ(len.X, len.Y, len.Z - 0.45931758530183725);

                zhf = CreatFamilyInstance(zhfLocation, zhihuifaSymbol, zhfElevation);//安装止回阀

                using (Transaction trans = new Transaction(Doc,"修改"))
                {
                    trans.Start();
                    // Sets the check valve's 公称直径 parameter to 0.065617 ft (20 mm), the same value
                    // Modify gives the pipes.
                    zhf.GetParameter("公称直径").Set(0.06561679790026247);
                    trans.Commit();
                }
                jzf = CreatFamilyInstance(jzfLocation, jiezhifaSymbol, zhfElevation);//安装截止阀
                hotJzf = CreatFamilyInstance(hotLocation, jiezhifaSymbol, zhfElevation);
                using (Transaction trans = new Transaction(Doc,"旋转阀"))
                {
                    trans.Start();
                    // Each valve turns 90 degrees about a horizontal axis through its own
                    // location, parallel to Y; all three rotations share one transaction.
                    ElementTransformUtils.RotateElement(Doc, zhf.Id, Line.CreateBound(zhfLocation, new XYZ(zhfLocation.X, zhfLocation.Y + 1, zhfLocation.Z)), angle.AngleToRadian());

                    ElementTransformUtils.RotateElement(Doc, jzf.Id, Line.CreateBound(jzfLocation, new XYZ(jzfLocation.X, jzfLocation.Y + 1, jzfLocation.Z)), angle.AngleToRadian());

                    ElementTransformUtils.RotateElement(Doc, hotJzf.Id, Line.CreateBound(hotLocation, new XYZ(hotLocation.X, hotLocation.Y + 1, hotLocation.Z)), angle.AngleToRadian());
                    trans.Commit();
                }

                using (Transaction trans = new Transaction(Doc, "连接阀和管道"))
                {
                    trans.Start();
                    // Both cold valves are inserted into the same cold drop, stop valve first.
                    // Only the stop valve's returned pipe is kept, as newcoldPipe; the check
                    // valve's result is discarded.
                    newcoldPipe = PipeUtils.InsertHPipeValve(lenPipew, Doc, jzf, true);//骑弯头后截止阀连接的冷水管  
                    PipeUtils.InsertHPipeValve(lenPipew, Doc, zhf, true);

                    newhotPipe = PipeUtils.InsertHPipeValve(hotPipew, Doc, hotJzf, true);////骑弯头后新的热水管
                    trans.Commit();
                }
            }
            catch (Exception ex)
            {
                errorMessage.AddLine(ex.ExceptionMessage());
                userMessage.Append("创建阀门管道出错");
            }

            try
            {
                // Each cross point takes X and Y from a valve's Out connector and Z from its
                // side's drop point, so a pipe from rej or lenj to it is horizontal.
                hotCrossj = new XYZ(hotInLocation.X, hotInLocation.Y, rej.Z);
                coldCrossj = new XYZ(coldInLocation.X, coldInLocation.Y, lenj.Z);

                // Only the hot pipes are given hotPipeSysTypeId; cold pipes drawn between points
                // fall back to the cold system type.
                hotPipewCross = CreatPipe(rej, hotCrossj, hotPipeSysTypeId);//接地热水入口    
                Modify(hotPipewCross);
                lenPipewCross = CreatPipe(lenj, coldCrossj);//接地冷水入口 
                Modify(lenPipewCross);
                // The elbows join each cross pipe, at rej or lenj, to the pipe left on its drop
                // after valve insertion. CreateElbowInstance reports through out builders: only
                // non-empty ones are appended, catch text to errorMessage and user text to
                // userMessage.
                using (Transaction trans = new Transaction(Doc, "弯头"))
                {
                    using (SubTransaction sub = new SubTransaction(Doc))
                    {
                        trans.Start();
                        WaterPipe.CreateElbowInstance(Doc, hotPipewCross, newhotPipe, out StringBuilder hotCrossCatchMessage, out StringBuilder hotCrossUserMessage);
                        WaterPipe.CreateElbowInstance(Doc, lenPipewCross, newcoldPipe, out StringBuilder coldCrossCatchMessage, out StringBuilder coldCrossUserMessage);
                        if (hotCrossCatchMessage.Length > 0)
                        {
                            errorMessage.AddLine(hotCrossCatchMessage);
                        }

                        if (hotCrossUserMessage.Length > 0)
                        {
                            userMessage.AddLine(hotCrossUserMessage);
                        }
                        if (coldCrossCatchMessage.Length > 0)
                        {
                            errorMessage.AddLine(coldCrossCatchMessage);
                        }

                        if (coldCrossUserMessage.Length > 0)
                        {
                            userMessage.AddLine(coldCrossUserMessage);
                        }
                        trans.Commit();
                    }
                }


                #region 角阀

                Pipe cold = null;
                Pipe hot = null;
                // These pipes start at the valves' Out connectors and end at the cross points,
                // where they meet the far ends of the cross pipes for the next elbows.
                cold = CreatPipeInterface(coldFaIn, coldCrossj);//连接进水角阀
                Modify(cold);//修改管道大小
                hot = CreatPipeInterface(hotFaIn, hotCrossj);//连接进水角阀
                Modify(hot);

                using (Transaction trans = new Transaction(Doc, "弯头角阀"))
                {
                    using (SubTransaction sub = new SubTransaction(Doc))
                    {
                        trans.Start();
                        // Second elbow on each cross pipe, at its far end, linking it to the pipe
                        // from the valve.
                        WaterPipe.CreateElbowInstance(Doc, hotPipewCross, hot, out StringBuilder hotValveCatchMessage, out StringBuilder hotValveUserMessage);
                        WaterPipe.CreateElbowInstance(Doc, lenPipewCross, cold, out StringBuilder coldValveCatchMessage, out StringBuilder coldValveUserMessage);
                        if (hotValveCatchMessage.Length > 0)
                        {
                            errorMessage.AddLine(hotValveCatchMessage);
                        }

                        if (hotValveUserMessage.Length > 0)
                        {
                            userMessage.AddLine(hotValveUserMessage);
                        }
                        if (coldValveCatchMessage.Length > 0)
                        {
                            errorMessage.AddLine(coldValveCatchMessage);
                        }

                        if (coldValveUserMessage.Length > 0)
                        {
                            userMessage.AddLine(coldValveUserMessage);
                        }
                        trans.Commit();
                    }
                }
                // Short stubs from the valves' In connectors to the 60 mm points, where stage four
                // turns down toward the mains.
                angleValvesPipeColdLeft = CreatPipeInterface(coldFaLeft, coldLeftj);//冷水和左侧角阀连接的管
                Modify(angleValvesPipeColdLeft);//修改管道大小

                angleValvesPipehotLeft = CreatPipeInterface(hotFaLeft, hotLeftj);//热水和左侧角阀连接的管
                Modify(angleValvesPipehotLeft);//修改管子大小
                #endregion
            }
            catch (Exception ex)
            {
                errorMessage.AddLine(ex.ExceptionMessage());
                userMessage.Append("创建小横竖管弯头出错");
            }
            try
            {
                // The bottom ends lie directly under the stub ends at bottomLocation's height. For
                // example, coldLeftj (1, 2, 1.5) with bottomLocation.Z = 0.3 gives (1, 2, 0.3).
                eColdStraightj = new XYZ(coldLeftj.X, coldLeftj.Y, bottomLocation.Z);//冷水多余点                 
                eHotStraightj = new XYZ(hotLeftj.X, hotLeftj.Y, bottomLocation.Z);//热水多余点

                angleValvesPipeColdStraight = CreatPipe(coldLeftj, eColdStraightj);//骑弯头，冷水角阀对瘦弯头竖直接出的管子
                Modify(angleValvesPipeColdStraight);//修改管子大小
                angleValvesPipeHotStraight = CreatPipe(hotLeftj, eHotStraightj, hotPipeSysTypeId);//骑弯头，热水角阀对瘦弯头竖直接出的管子
                Modify(angleValvesPipeHotStraight);//修改管子大小
                // Elbows at coldLeftj and hotLeftj turn each stub into its vertical pipe.
                using (Transaction trans = new Transaction(Doc, "立管弯头"))
                {
                    using (SubTransaction sub = new SubTransaction(Doc))
                    {
                        trans.Start();
                        WaterPipe.CreateElbowInstance(Doc, angleValvesPipeColdLeft, angleValvesPipeColdStraight, out StringBuilder coldCatchMessage, out StringBuilder coldUserMessage);
                        WaterPipe.CreateElbowInstance(Doc, angleValvesPipehotLeft, angleValvesPipeHotStraight, out StringBuilder hotCatchMessage, out StringBuilder hotUserMessage);
                        if (coldCatchMessage.Length > 0)
                        {
                            errorMessage.AddLine(coldCatchMessage);
                        }

                        if (coldUserMessage.Length > 0)
                        {
                            userMessage.AddLine(coldUserMessage);
                        }
                        if (hotCatchMessage.Length > 0)
                        {
                            errorMessage.AddLine(hotCatchMessage);
                        }

                        if (hotUserMessage.Length > 0)
                        {
                            userMessage.AddLine(hotUserMessage);
                        }
                        trans.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                errorMessage.AddLine(ex.ExceptionMessage());
                userMessage.Append("创建墙内立管弯头出错");
            }
            try
            {
                Pipe eCold = null;
                // eCold runs from the bottom of the cold vertical pipe to ecoldC, a point on the
                // cold main's line. MovePipeCon is then given the chosen main connector's origin
                // together with ecoldC.
                XYZ ecoldC = eColdStraightj.GetProject(coldPipeLine);//多余的点到冷水管的垂直点
                eCold = CreatPipe(eColdStraightj, ecoldC);//多余的点到冷水管的垂直点连的管子
                Modify(eCold);
                List<Connector> coldConList = coldMep.ConnectorManager.Connectors.Cast<Connector>().ToList();
                XYZ move = null;
                // Picks the cold main's connector within 10 ft of the projected point; if several
                // qualify, the nearest one wins. With none in range, move stays null and MovePipeCon
                // receives null.
                foreach (var item in coldConList)
                {
                    var addJ = item.Origin;
                    var distaddj = ecoldC.DistanceTo(addJ);
                    if (distaddj < 10 && (move == null || distaddj < ecoldC.DistanceTo(move)))
                    {
                        move = addJ;
                    }
                }
                // Runs in its own committed transaction before the elbow transaction, so the
                // elbows see the main after the move.
                using (Transaction trans = new Transaction(Doc, "移动管子"))
                {
                    trans.Start();
                    coldMep.MovePipeCon(move, ecoldC);
                    trans.Commit();
                }
                using (Transaction trans = new Transaction(Doc, "弯头角阀"))
                {
                    using (SubTransaction sub = new SubTransaction(Doc))
                    {
                        trans.Start();
                        // The first elbow joins the vertical pipe to eCold at its bottom point;
                        // the second joins eCold to the cold main at ecoldC.
                        WaterPipe.CreateElbowInstance(Doc, angleValvesPipeColdStraight, eCold, out StringBuilder coldRiserCatchMessage, out StringBuilder coldRiserUserMessage);
                        WaterPipe.CreateElbowInstance(Doc, eCold, coldMep, out StringBuilder coldMainCatchMessage, out StringBuilder coldMainUserMessage);
                        if (coldRiserCatchMessage.Length > 0)
                        {
                            errorMessage.AddLine(coldRiserCatchMessage);
                        }

                        if (coldRiserUserMessage.Length > 0)
                        {
                            userMessage.AddLine(coldRiserUserMessage);
                        }
                        if (coldMainCatchMessage.Length > 0)
                        {
                            errorMessage.AddLine(coldMainCatchMessage);
                        }

                        if (coldMainUserMessage.Length > 0)
                        {
                            userMessage.AddLine(coldMainUserMessage);
                        }
                        trans.Commit();
                    }
                }


                Pipe ehot = null;
                // Mirrors the cold branch, using hotPipeLine, hotMep and hotPipeSysTypeId. addHJ
                // becomes the nearest hot-main connector within 10 ft, or stays null when none is
                // in range.
                XYZ ehotC = eHotStraightj.GetProject(hotPipeLine);//接地的点到热水管垂直点
                ehot = CreatPipe(eHotStraightj, ehotC, hotPipeSysTypeId);//接地点到热水管 垂直点得管子
                Modify(ehot);
                List<Connector> hotConList = hotMep.ConnectorManager.Connectors.Cast<Connector>().ToList();
                XYZ addHJ = null;
                foreach (var item in hotConList)
                {
                    var addJ = item.Origin;
                    var distaddj = ehotC.DistanceTo(addJ);
                    if (distaddj < 10 && (addHJ == null || distaddj < ehotC.DistanceTo(addHJ)))
                    {
                        addHJ = addJ;
                    }
                }
                using (Transaction trans = new Transaction(Doc, "移动管子"))
                {
                    trans.Start();
                    hotMep.MovePipeCon(addHJ, ehotC);
                    trans.Commit();
                }
                using (Transaction trans = new Transaction(Doc, "弯头角阀"))
                {
                    using (SubTransaction sub = new SubTransaction(Doc))
                    {
                        trans.Start();
                        // Joins the hot vertical pipe to ehot, then ehot to the hot main, and
                        // reports messages the same way as the cold branch.
                        WaterPipe.CreateElbowInstance(Doc, angleValvesPipeHotStraight, ehot, out StringBuilder hotRiserCatchMessage, out StringBuilder hotRiserUserMessage);
                        WaterPipe.CreateElbowInstance(Doc, ehot, hotMep, out StringBuilder hotMainCatchMessage, out StringBuilder hotMainUserMessage);
                        if (hotRiserCatchMessage.Length > 0)
                        {
                            errorMessage.AddLine(hotRiserCatchMessage);
                        }

                        if (hotRiserUserMessage.Length > 0)
                        {
                            userMessage.AddLine(hotRiserUserMessage);
                        }
                        if (hotMainCatchMessage.Length > 0)
                        {
                            errorMessage.AddLine(hotMainCatchMessage);
                        }

                        if (hotMainUserMessage.Length > 0)
                        {
                            userMessage.AddLine(hotMainUserMessage);
                        }
                        trans.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                errorMessage.AddLine(ex.ExceptionMessage());
                userMessage.Append("创建主连接热冷管和弯头出错");
            }
            // The timed span includes the user's pick in InitializeThe; the elapsed seconds are
            // shown before any error dialog.
            StopWatchUtil.Stop();
            JtTaskDialog.Show(TaskDialog, StopWatchUtil.ShowTime() + "秒");
            ExportMessage();
            return Autodesk.Revit.UI.Result.Succeeded;
        }

        /// <summary>
        /// Fills the fields every later stage reads. It throws at the first missing piece, for
        /// example a cancelled pick, a view with no GenLevel, or no matching valve or supply pipe;
        /// DoWork's first catch logs that failure.
        /// </summary>
        public void InitializeThe()
        {
            // The room comes from a fixed element id; if that element is not a Room, room is null.
            element = Doc.GetElement(new ElementId(3483682));
            room = element as Room;
            // Every pipe is created on this level of the active view.
            levele = Doc.ActiveView.GenLevel.Id;
            var choose = UIDoc.Selection.PickObject(Autodesk.Revit.UI.Selection.ObjectType.Element, "选择热水器");
            var huoseb = Doc.GetElement(choose) as FamilyInstance;
            roomElement = room.GetAllElements(Doc);
            foreach (var item in roomElement)
            {
                var element = Doc.GetElement(item);
                // Any room element whose name contains 角阀 becomes a valve candidate.
                if (element.Name.Contains("角阀"))
                {
                    fa.Add(element);
                }
            }
            // Later matches overwrite earlier ones, so with several candidates the last one in fa
            // wins. A name containing both 热 and 冷 counts as hot.
            foreach (var item in fa)
            {
                if (item.Name.Contains("热"))
                {
                    hotValve = item;
                }
                else if (item.Name.Contains("冷"))
                {
                    coldValce = item;
                }
            }
            coldValceIn = coldValce as FamilyInstance;
            hotValveIn = hotValve as FamilyInstance;
            // Connector 1 of the picked instance is used as the cold outlet and connector 2 as the
            // hot outlet.
            coldInterface = huoseb.GetInstanceConnector(1);
            len = coldInterface.Origin;
            hotInterface = huoseb.GetInstanceConnector(2);
            ren = hotInterface.Origin;
            // For each valve, the last Out connector found becomes …FaIn and the last In connector
            // becomes …FaLeft. A valve lacking either one leaves that field null, and the Origin
            // reads below then throw.
            foreach (Connector item in coldValceIn.MEPModel.ConnectorManager.Connectors)
            {
                if (item.Direction == FlowDirectionType.Out)
                {
                    coldFaIn = item;
                }
            }
            foreach (Connector item in hotValveIn.MEPModel.ConnectorManager.Connectors)
            {
                if (item.Direction == FlowDirectionType.Out)
                {
                    hotFaIn = item;
                }
            }
            foreach (Connector item in coldValceIn.MEPModel.ConnectorManager.Connectors)
            {
                if (item.Direction == FlowDirectionType.In)
                {
                    coldFaLeft = item;
                }
            }
            foreach (Connector item in hotValveIn.MEPModel.ConnectorManager.Connectors)
            {
                if (item.Direction == FlowDirectionType.In)
                {
                    hotFaLeft = item;
                }
            }
            coldLeftOrigin = coldFaLeft.Origin;
            hotLeftOrigin = hotFaLeft.Origin;

            // 0.19685 ft is 60 mm, measured along each connector's BasisZ, the direction the
            // connector faces.
            coldLeftj = coldLeftOrigin + 0.19685039370078738 * coldFaLeft.CoordinateSystem.BasisZ;//冷水角阀连接弯头接入点
            hotLeftj = hotLeftOrigin + 0.19685039370078738 * hotFaLeft.CoordinateSystem.BasisZ;//热水角阀连接弯头接入点

            coldInLocation = coldFaIn.Origin;
            hotInLocation = hotFaIn.Origin;

            // 0.21325 ft is 65 mm; it is passed to GetRoomPipes unchanged.
            pipeList = WaterPipe.GetRoomPipes(room, Doc, Doc.ActiveView,0.21325459317585302);

            waterPipe = new List<Element>();
            foreach (var item in pipeList)
            {
                // Sorted by the display text of the first 系统类型 parameter: pipes containing 污水 are
                // dropped, then the last pipe containing 冷 becomes coldPipe, else the last
                // containing 热 becomes hotPipe. A pipe without this parameter throws here.
                string systemType = item.GetParameters("系统类型").FirstOrDefault().AsValueString();
                if (!systemType.Contains("污水"))
                {
                    waterPipe.Add(item);
                }
            }
            coldPipe = null;
            hotPipe = null;
            foreach (var item in waterPipe)
            {
                string systemType = item.GetParameters("系统类型").FirstOrDefault().AsValueString();
                if (systemType.Contains("冷"))
                {
                    coldPipe = item;
                }
                else if (systemType.Contains("热"))
                {
                    hotPipe = item;
                }
            }
            coldMep = coldPipe as MEPCurve;
            hotMep = hotPipe as MEPCurve;
            // The cast to Line yields null when a main is not straight; the last stage projects
            // onto these lines.
            coldPipeLine = (coldPipe.Location as LocationCurve).Curve as Line;//冷水水平管路子
            hotPipeLine = (hotPipe.Location as LocationCurve).Curve as Line;//热水水平管路管子
            hotPipeCurve = (hotPipe.Location as LocationCurve).Curve;
            // Only the Z of this point on the hot main's curve is used; it sets where both
            // vertical pipes end.
            bottomLocation = hotPipeCurve.GetEvaluate();
            // Drop points lie 200 mm, about 0.656 ft, below each heater connector; with ren.Z =
            // 3.0 ft, rej.Z is about 2.344 ft.
            lenj = new XYZ(len.X, len.Y, len.Z - 200.MmToFoot());
            rej = new XYZ(ren.X, ren.Y, ren.Z - 200.MmToFoot());

            // Every new pipe reuses the cold supply pipe's pipe type; the hot pipes drawn between
            // points take the hot supply pipe's system type, the others the cold one's. This
            // throws if the cold pipe is not a Pipe.
            pipeTypeId = (coldPipe as Pipe).GetMEPCurveType(Doc).Id;
            pipeSysTypeId = (coldPipe as Pipe).GetMepSystemType(Doc).Id;
            hotPipeSysTypeId = hotMep.GetMepSystemType(Doc).Id;
        }
        /// <summary>
        /// Creates a straight pipe between two points on the active view's level, with the given
        /// system type (else the stored cold one) and the stored pipe type, in its own committed transaction.
        /// </summary>
        public Pipe CreatPipe(XYZ start, XYZ end, ElementId sysTypeId = null)
        {
            Pipe tubangle1 = null;
            using (Transaction trans = new Transaction(Doc,"创建"))
            {
                trans.Start();
                // The point-to-point overload needs a system type; the `??` puts callers that omit
                // one on the cold system.
                tubangle1 = Pipe.Create(Doc, sysTypeId ?? pipeSysTypeId, pipeTypeId, levele, start, end);
                trans.Commit();
            }
            return tubangle1;
        }
        /// <summary>
        /// Starts the pipe at a connector, so it is attached to that connector; the other end is
        /// the free point end. Uses the stored pipe type and level, in its own committed
        /// transaction.
        /// </summary>
        public Pipe CreatPipeInterface(Connector inter, XYZ end)
        {
            Pipe tubangle1 = null;
            using (Transaction trans = new Transaction(Doc, "创建管"))
            {
                trans.Start();
                tubangle1 = Pipe.Create(Doc, pipeTypeId, levele, inter, end);
                trans.Commit();
            }
            return tubangle1;
        }

        /// <summary>
        /// Places Symbol at Location on level through WaterFamilyInstance.CreateInstance and
        /// commits it at once, so the caller can change or rotate the returned instance.
        /// </summary>
        public FamilyInstance CreatFamilyInstance(XYZ Location, FamilySymbol Symbol, Level level)
        {
            FamilyInstance instance = null;
            using (Transaction trans = new Transaction(Doc, "创建族"))
            {
                trans.Start();
                instance = WaterFamilyInstance.CreateInstance(Doc, Location, Symbol, level, -1);
                trans.Commit();
            }

            return instance;
        }
        /// <summary>
        /// Sets the pipe's 直径 parameter to 0.065617 ft (20 mm) in its own transaction. It is called
        /// after every pipe drawn here except the two drop pipes, hotPipew and lenPipew.
        /// </summary>
        public void Modify(Pipe pipe)
        {
            using (Transaction trans = new Transaction(Doc,"修改"))
            {
                trans.Start();
                pipe.GetParameter("直径").Set(0.06561679790026247);
                trans.Commit();
            }
        }
        /// <summary>
        /// Error text goes to the log. The user sees userMessage when it is non-empty, otherwise a
        /// generic notice when only error text exists. Every stage catch also adds user text, so
        /// the generic notice appears only when the errors came from elbow catch builders alone.
        /// </summary>
        public void ExportMessage()
        {
            if (errorMessage.Length > 0)
            {
                _errorLog.Error(errorMessage.ToString());
                if (userMessage.Length == 0)
                {
                    TaskDialog.Show("标题", "存在错误信息。");
                }
            }
            if (userMessage.Length > 0)
            {
                TaskDialog.Show("标题", userMessage.ToString());
            }
        }
    }
}
