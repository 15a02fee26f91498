/*
 * Routes a fire hydrant pipeline segment. It picks the pipe whose start point lies nearest to the
 * reference pipe's start in the plane at zValue, and takes a point on that pipe's curve as the
 * origin. It asks SafePath for a vertical-search path over the space curves, drops degenerate
 * segments and refines the rest with ProcessingRoute. A second helper returns the wall whose
 * location line is closest to a point, measured after flattening both to z = 0.
 */
using ObnoRex.RevitCommon.Command;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;

using System.Collections.Generic;
using System;
using Autodesk.Revit.DB.Plumbing;
using System.Text;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.FunctionalModule.Control;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Fire;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    public partial class FireHydrantRoutingCmd : YjBaseCommand
    {
        /// <summary>
        /// 直接获取消火栓总管道的第一段与最后一段的路线
        /// 避开了主干管，与其他管路交接处需要
        /// 这部分无三通/弯头/管件 方便避让
        /// </summary>
        /// <param name="allCurve">整个空间的曲线</param>
        /// <returns>经过计算得来线段，无管件，需要后期加入</returns>
        public List<Curve> FirstAndLastPipelineProcessing(MapDataInfo mapDataInfo, Pipe referPipe, List<Curve> allCurve, ref Pipe nearPipe, List<Pipe> pipes, double zValue, out StringBuilder catchMessage, Pipe noUsePipe = null, List<Curve> resistanceLines = null)
        {
            catchMessage = new StringBuilder();
            List<Curve> resultCurves = new List<Curve>();
            XYZ referPipeStart = referPipe.GetCurve().GetEndPoint(0);
            referPipeStart = referPipeStart.UniteZ(zValue);
            // Starting at double.MaxValue means the first eligible pipe always becomes nearPipe.
            double distance = double.MaxValue;
            foreach (Pipe p in pipes)
            {
                // When noUsePipe has an Id, only that pipe is skipped, so referPipe itself can
                // then be picked as nearest. Otherwise referPipe is the one skipped.
                if (noUsePipe != null && noUsePipe.Id != null)
                {
                    if (p.Id == noUsePipe.Id)//只能减去start的管道
                    {
                        continue;
                    }
                }
                else
                {
                    if (p.Id == referPipe.Id)//只能减去start的管道
                    {
                        continue;
                    }
                }
                XYZ pipeStart = p.GetCurve().GetEndPoint(0);//设定的头尾是十字管线传进来的
                // Both start points are moved to zValue, so the comparison measures horizontal
                // distance only.
                pipeStart = pipeStart.UniteZ(zValue);
                if (pipeStart.DistanceTo(referPipeStart) < distance)
                {
                    distance = pipeStart.DistanceTo(referPipeStart);
                    nearPipe = p;
                }
            }
            XYZ pipeEnd = nearPipe.GetCurve().GetEvaluate();
            // This flattened point on nearPipe's curve is the origin passed to SafePath.
            pipeEnd = pipeEnd.UniteZ(zValue);
            try
            {
                // Any exception from path search or refinement is caught below and shown. The
                // method then returns whatever was collected, which is an empty list.
                List<AstirsLine> path = SafePath.GetPath(Doc, pipeEnd, allCurve, mapDataInfo, out var error, 600, 200, SearchType.Vertical);
                if (path == null)
                {
                    TaskDialog.Show("a", "没有路线");
                }
                else if (path.Count == 0)
                {
                    TaskDialog.Show("a", "没有路线0");
                }
                else
                {
                    List<Line> lines = new List<Line>();
                    StringBuilder routeMessage;
                    foreach (AstirsLine line in path)
                    {
                        // Segments of 0.01 or less are skipped because Line.CreateBound rejects
                        // lines shorter than Revit's tolerance.
                        if (line.Start.DistanceTo(line.End) > 0.01)
                        {
                            lines.Add(Line.CreateBound(line.Start, line.End));
                        }
                    }
                    // ProcessingRoute receives the lines by ref and may replace them before they
                    // are appended.
                    ProcessingRoute(ref lines, pipeEnd, error, out routeMessage, WaterLine.GetLinesByCurves(allCurve), null,resistanceLines);
                    resultCurves.AddRange(lines);
                }
            }
            catch (Exception err)
            {
                err.ShowExceptionMessage();
            }

            // Returns an empty list when there is no path or an exception occurred.
            return resultCurves;
        }

        /// <summary>
        /// 根据点返回最近的墙体
        /// </summary>
        public Wall GetNearWallByPoint(List<Wall> walls,XYZ point, out StringBuilder catchMessagr)
        {
            catchMessagr = new StringBuilder();
            Wall reWall = null;
            double distance = 0;
            double d = double.MaxValue;
            // distance is 0 here and serves as the z value, so the point and every wall line are
            // projected to z = 0.
            point = point.UniteZ(distance);
            foreach (Wall w in walls)
            {
                Line wallLine = w.GetCurve().GetLine();
                wallLine = wallLine.UniteZ(distance);
                double newd = wallLine.Distance(point);
                // The strict comparison keeps the first wall on ties. An empty walls list returns
                // null.
                if (newd < d)
                {
                    d = newd;
                    reWall = w;
                }
            }
            return reWall;
        }
    }
}
