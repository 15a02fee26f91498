/*
 * Finds the wall whose line lies closest to a given point, skipping walls shorter than 150 mm and
 * any wall in an optional exclusion list. It also declares state that the routing steps of this
 * command share. Those fields are the cleanout family symbol, the spacing between two units, the
 * riser end height, map data, curve and room lists, exterior walls and the first-floor rooms.
 * Before measuring, the search moves the point to the height of the first wall's curve, so walls
 * are compared at one common Z.
 */
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.cmd.doorJoins;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.Expansion_Module;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.Function_Module;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.Function_Module.Common.Function;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.Function_Module.Function.CentreLine.Model;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.Function_Module.Function.CleanOut;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.Function_Module.Function.Manhole;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.Function_Module.Function.PipeCreation;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.Function_Module.Function.Pipes.Model;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.Function_Module.Model;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.Function_Module.Function.Firewall;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.Function_Module.Function.Sewage;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.Function_Module.Model.Tree;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.Geomotry_Module;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.Connection_Module;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.Connection_Module.DTOs;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.Configs;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.Function_Module.Function;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.Common;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.Function_Module.Function.Nominals;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.Function_Module.Function.OverallPipeSystem;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.Function_Module.Function.PipeSystem.Model;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.Function_Module.Function.Pipes;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.Function_Module.Function.TreeRevit;
using System.Timers;
using DesignTaskBook;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Connection_Module.DTOs;
using ObnoRex.RevitCommon.Connection_Module.ProtoGMEPNewApi;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.Architecture;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.AStarAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.ZLogic.AutoWallFamilyZ;
using ObnoRex.RevitCommon.FunctionalModule.Function.Identification.Architecture;
using ObnoRex.RevitCommon.FunctionalModule.Function.Rename_view;
using ObnoRex.RevitCommon.FunctionalModule.Function.Sprinkler;
using ObnoRex.ResidentialWaterMonomer.ResidentialPlumbingTest.cmd;

namespace ObnoRex.ResidentialWaterMonomer.OutOfMonomer.cmd
{
    public partial class WaterSewageTreatmentCmdTest : YjBaseCommand
    {
        /// <summary>
        /// 根据点筛选出最近的墙
        /// </summary>
        /// <param name="noWall">排除的墙</param>
        public static Wall TheNearestExteriorWallOfThePoint(XYZ xYZ, List<Wall> walls, out StringBuilder errorMessage, out StringBuilder userMessage, List<Wall> noWall = null)
        {
            errorMessage = new StringBuilder();
            userMessage = new StringBuilder();
            // Stays null when no wall is at least 150 mm long, or when every such wall is
            // excluded.
            Wall result = null;
            // walls.First() throws on an empty list, so callers must pass at least one wall. The
            // point takes its Z from the first wall's curve, which keeps height differences out of
            // the distance.
            xYZ = xYZ.UniteZ(walls.First().GetCurve().GetEvaluate().Z);
            // Starting at double.MaxValue lets the first qualifying wall always be accepted.
            var distance = double.MaxValue;
            foreach (var item in walls)
            {
                var line = item.GetCurve().GetLine();
                // Revit lengths are in feet, so the 150 mm limit is converted before comparing.
                // Shorter wall lines are never candidates.
                if (line.Length < JtUnitConversion.MmToFoot(150))
                {
                    continue;
                }

                // Distance is measured to the nearest point on the wall's curve, so a long wall is
                // compared by its closest point rather than by a single evaluated point.
                var location = line.Project(xYZ).XYZPoint;
                // The strict less-than keeps the earlier wall on a tie. For example, walls at 2.0
                // ft and then 1.5 ft give the second wall, and a later wall also at 1.5 ft does
                // not replace it.
                if (location.DistanceTo(xYZ) < distance)
                {
                    // With no exclusion list, or an empty one, every nearer wall is accepted
                    // directly.
                    if (noWall == null || noWall.Count == 0)
                    {
                        distance = location.DistanceTo(xYZ);
                        result = item;
                    }
                    else
                    {
                        // The exclusion list is scanned only for walls that are already nearer
                        // than the current best.
                        var contains = false;
                        foreach (var item1 in noWall)
                        {
                            // Walls are matched by ElementId, so a different Wall object for the
                            // same element is still excluded.
                            if (item1.Id == item.Id)
                            {
                                contains = true;
                                break;
                            }
                        }

                        // An excluded wall is skipped without changing distance, so a farther wall
                        // that is not excluded can still be chosen.
                        if (contains)
                        {
                            continue;
                        }
                        distance = location.DistanceTo(xYZ);
                        result = item;
                    }
                }
            }
            return result;
        }
        //清掃口族
        private FamilySymbol cleanoutSymbol = null;

        //两个居住单元之间的距离
        public double distanceBetweenTwoUnits = JtUnitConversion.MmToFoot(900);

        //立管终止的Z值
        public double zValueOfRiserEndPoint = -JtUnitConversion.MmToFoot(400);
        /// <summary>
        /// Shared state for the routing steps. barrierWall is static (the static wall search reads
        /// it); each run of WaterSewageTreatmentMethod starts it empty.
        /// </summary>
        public MapDataInfo mapDataInfo = new MapDataInfo();
        /// <summary>
        /// As a static field, one list is shared by every instance of the command as well as by
        /// static code.
        /// </summary>
        public static List<Wall> barrierWall = new List<Wall>();
        public List<Curve> allLines = new List<Curve>();
        public List<Curve> roomCurves = new List<Curve>();
        public List<Wall> exteriorWallList = new List<Wall>();
        /// <summary>
        /// Stays null until a routing step assigns the rooms.
        /// </summary>
        public List<Room> roomsByF1 = null;
        /// <summary>
        /// Holds the same -400 mm value, in feet, as zValueOfRiserEndPoint but is private to the
        /// class.
        /// </summary>
        private double lowAltitude = -JtUnitConversion.MmToFoot(400);
    }
}
