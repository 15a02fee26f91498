/*
 * Holds the state that the other parts of the partial GsPipesCmd command share: a debug log, two
 * message buffers, cold-pipe routing entities, the current level, plan view, rooms and pipe type,
 * and algorithm inputs such as room curves and point groups. Every field is static, so values stay
 * for as long as the class is loaded, across runs of the command, unless other code resets them.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using DesignTaskBook;
using ObnoRex.ResidentialWaterMonomer.D906;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.entity;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.utils;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.xaml;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FamilyModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Algorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.RevitCommon.RevitPro.Yamlkeys;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using static ObnoRex.RevitCommon.LogHelper.DebugLog;
using MessageBox = System.Windows.MessageBox;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    /// <summary>
    /// 户内给水管道布置(新)
    /// </summary>
    public partial class GsPipesCmd : YjBaseCommand
    {
        /// <summary>
        /// One logger built on first use of the class and shared by every run.
        /// </summary>
        private static DebugLog debugLog = new DebugLog("户内给水管道", SoftWareType.Creat);

        /// <summary>
        /// Being static, text appended here in one run stays for later runs unless cleared.
        /// </summary>
        private static StringBuilder cathMessage = new StringBuilder();//抓取异常信息
        private static StringBuilder userMessage = new StringBuilder();//用户解析

        //冷水管相关
        private static List<RoutingPipesEntity> coldRoutings = new List<RoutingPipesEntity>();

        private static Level roomLevel = null;
        private static ViewPlan viewPlan = null;
        private static List<ElementId> roomIds = new List<ElementId>();
        private static MEPCurveType mEPCurveType = null;
        private static Pipe kitchenRoomPipe = null;
        private static RoutingPipesEntity kitchenroutingRout = null;

        private static List<Room> rooms = null;
        /// <summary>
        /// Public and starts at -1.0, so code outside this class can read or change it.
        /// </summary>
        public static double Z = -1.0;

        //算法相关
        private static List<Curve> roomCurves = new List<Curve>();  //算法相关
        private static List<Room> waterRooms = new List<Room>();
        /// <summary>
        /// Starts at -1 as a not-yet-computed marker, like getMinWallWidthByRooms below.
        /// </summary>
        private static double offsetPipe = -1;
        private static MapDataInfo pointGroups = new MapDataInfo();
        private static GsPipesUtil gsPipesUtil = new GsPipesUtil();
        private static int getMinWallWidthByRooms = -1;
        private static List<Autodesk.Revit.DB.Line> coldPipeLines = new List<Line>();
        private static Pipe entryDoorPipe = null;
        /// <summary>
        /// Starts as null rather than an empty list, unlike roomCurves, so readers must check for
        /// null.
        /// </summary>
        private static List<Curve> newRoomCurves = null;
        private static int hot = 1;

    }
}
