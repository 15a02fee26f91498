/*
 * Joins a room's pipes by placing fittings at their open ends, each inside a Revit SubTransaction
 * on the shared static Doc, so callers must already have a Transaction open on it. RoomInConPipe
 * walks the list of pipe ids. For each unconnected connector it tries three searches in order.
 * First it looks for pipes touching the connector point, which CreateFittings joins by count. Next
 * it looks for pipes with a free connector within 150 mm, joined by a tee or an elbow. Last it
 * looks for pipes whose line lies within 202 mm, joined by an automatic tee. Pipes returned or
 * created along the way are appended to the same id list so later iterations visit them, while
 * GetNearPipes is a separate nearest-pipe lookup by distance to a point.
 */
using ObnoRex.RevitCommon.Command;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using Autodesk.Revit.DB.Electrical;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.formworkWall.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.link;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.ThreeD.Common;
using ObnoRex.RevitCommon.FunctionalModule.DucopyDs;
using ObnoRex.RevitCommon.FunctionalModule.Wpf;
using System.Windows;
using ObnoRex.RevitCommon.View;
using ObnoRex.RevitCommon.ExternalModule.ExContinuous;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.common;
using ObnoRex.RevitCommon.ModelModule.Compare;
using ObnoRex.RevitCommon.FunctionCommon.json;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.AsResProcess;
using ObnoRex.RevitCommon.FunctionalModule.OpenPart;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.FruitFunc.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCenter.Model;
using ObnoRex.RevitCommon.FunctionalModule.MEP.common;
using Autodesk.Revit.DB.DirectContext3D;
using static ObnoRex.RevitCommon.FunctionalModule.Wpf.WPFEvent;
using static ObnoRex.ResidentialWaterMonomer.Common.PublicConfig;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    public partial class GsPipesCmd : YjBaseCommand
    {
		/// <summary>
		/// Picks the fitting by how many pipes meet pipe1: one gives ElowOrMerge, two a tee and
		/// three a cross; any other count, including zero, returns null with an empty returnPipes.
		/// returnPipes lists the pipes taking part, which the caller appends to its work list.
		/// </summary>
		private static Element CreateFittings(List<Pipe> samePipes, Pipe pipe1, out List<Pipe> returnPipes)
		{
			Element newElement = null;
			returnPipes = new List<Pipe>();
			if (samePipes.Count == 1)
			{
				using (SubTransaction subTransaction = new SubTransaction(Doc))
				{
					subTransaction.Start();
					newElement = MEPCurveLinkUtils.ElowOrMerge(pipe1, samePipes.First(), false, false, null,null, null, false, false);
					returnPipes.Add(pipe1);
					returnPipes.Add(samePipes.First());
					subTransaction.Commit();
				}
			}
			//三通
			else if (samePipes.Count == 2)
			{
				// This adds pipe1 to the caller's own list, so after the call the caller's
				// findPipes also holds pipe1.
				samePipes.Add(pipe1);
				Dictionary<Pipe, Pipe> invertBranchDic = GetParallelPipes(samePipes);
				MEPCurve branch = null;
				MEPCurve main = null;
				MEPCurve newPipe = null;
				// The entry whose value is null becomes main, and an entry with a value supplies
				// branch and newPipe; if several entries fit one role, the last one enumerated
				// wins.
				foreach (var obj in invertBranchDic)
				{
					if (obj.Value == null)
					{
						main = obj.Key;
						continue;
					}
					branch = obj.Key;
					newPipe = obj.Value;
				}
				using (SubTransaction subTransaction = new SubTransaction(Doc))
				{
					subTransaction.Start();
					// branch and newPipe are passed by ref, so returnPipes below gets whatever
					// values the call leaves in them.
					newElement = MEPCurveLinkUtils.NewTeeFitting(Doc, ref branch, main,ref newPipe);
					subTransaction.Commit();
				}
				// The as casts give null for any MEPCurve that is not a Pipe; the caller filters
				// these entries through IsValid before adding their ids.
				returnPipes.Add(branch as Pipe);
				returnPipes.Add(main as Pipe);
				returnPipes.Add(newPipe as Pipe);
			}
			//四通
			else if (samePipes.Count == 3)
			{
				samePipes.Add(pipe1);
				Dictionary<Pipe, Pipe> invertBranchDic = GetParallelPipes(samePipes);
				MEPCurve branch = null;
				MEPCurve main = null;
				MEPCurve newPipe = null;
				MEPCurve newPipe2 = null;
				// x counts entries, so the first entry enumerated supplies main and newPipe2 and
				// every later entry overwrites branch and newPipe; with four entries only the
				// first and the last reach NewCrossFitting.
				int x = 0;
				foreach (var obj in invertBranchDic)
				{
					x++;
					if (x==1)
					{
						main = obj.Key;
						newPipe2 = obj.Value;
					}
					else
					{
						branch = obj.Key;
						newPipe = obj.Value;
					}
				}
				using (SubTransaction subTransaction = new SubTransaction(Doc))
				{
					subTransaction.Start();
					// main and newPipe2 are passed by ref, so returnPipes receives their values as
					// they stand after the call.
					newElement = MEPCurveLinkUtils.NewCrossFitting(Doc,ref main, branch, newPipe, ref newPipe2);
					subTransaction.Commit();
				}
				returnPipes.Add(main as Pipe);
				returnPipes.Add(branch as Pipe);
				returnPipes.Add(newPipe as Pipe);
				returnPipes.Add(newPipe2 as Pipe);
			}
			return newElement;
		}

        /// <summary>
        /// Scans hotPublicPipes for the pipe nearest to xYZ, skipping invalid elements and pipe
        /// itself, measuring from xYZ to each pipe's GetLine() result. The strict &lt; keeps the
        /// first of equal distances. nearPipe and nearPipeLine are written only when a candidate is
        /// found, so with no candidates they keep the caller's values.
        /// </summary>
        public static void GetNearPipes(List<ElementId> hotPublicPipes, XYZ xYZ, Pipe pipe, ref Pipe nearPipe, ref Line nearPipeLine)
        {
            double nearDis = Double.MaxValue;
            foreach (ElementId id1 in hotPublicPipes)
            {
                Pipe pipe1 = Doc.GetElement(id1) as Pipe;
                bool isValid = pipe1.IsValid(Doc);
                if (!isValid)
                {
                    continue;
                }
                if (id1 == pipe.Id)
                {
                    continue;
                }

                Line resLine = pipe1.GetCurve().GetLine();
                double dis = resLine.Distance(xYZ);   

                if (dis<nearDis)
                {
                    nearPipe = pipe1;
                    nearPipeLine = resLine;
                    nearDis = dis;
                }
            }
        }
       
       

        /// <summary>
        /// Uses roomPipes in place as a work list: ids appended during the loop are reached by
        /// later iterations, and one branch resets i to restart the scan. Any connector that none
        /// of the three searches matches is left open.
        /// </summary>
        private static void RoomInConPipe(List<ElementId> roomPipes)
        {
            for (int i = 0; i < roomPipes.Count; i++)
            {
                Pipe pipe = Doc.GetElement(roomPipes[i]) as Pipe;
                bool isValid = pipe.IsValid(Doc);
                if (!isValid)
                {
                    continue;
                }
                Line hasLine = pipe.GetCurve().GetLine();
                XYZ hasPoint = hasLine.GetEndPoint(0);
                XYZ hasPoint2 = hasLine.GetEndPoint(1);
                foreach (Connector connector in pipe.ConnectorManager.Connectors)
                {
                    if (connector.IsConnected)
                    {
                        continue;
                    }
                    XYZ conPoint = connector.Origin;

                    // First search: another valid pipe whose tessellated points contain conPoint,
                    // or one of whose endpoints lies within 0.01 ft (about 3 mm) of it.
                    List<Pipe> findPipes = new List<Pipe>();
                    foreach (ElementId id in roomPipes)
                    {
                        Pipe x = Doc.GetElement(id) as Pipe;
                        bool isValid2 = x.IsValid(Doc);
                        if (!isValid2)
                        {
                            continue;
                        }
                        if (pipe.Id == x.Id)
                        {
                            continue;
                        }
                        Line pipeLine = x.GetCurve().GetLine();
                        XYZ point = pipeLine.GetEndPoint(0);
                        XYZ point2 = pipeLine.GetEndPoint(1);
                        if ((conPoint.IsContains(pipeLine.Tessellate().ToList()) || conPoint.DistanceTo(point) < 0.01) || conPoint.DistanceTo(point2) < 0.01)
                        {
                            findPipes.Add(x);
                        }
                    }

                    // 判断附近是否有管 没有管就延伸那根管的方向
                    if (findPipes.Count == 0)
                    {
                        //获取上水管最近的管
                        double maxDis = JtUnitConversion.MmToFoot(150);
                        // Second search: a pipe with an unconnected connector within 150 mm (about
                        // 0.49 ft) of conPoint, or whose tessellated points contain conPoint. A
                        // pipe with two such connectors is added twice, and only the first entry
                        // of findPipes is used below.
                        foreach (ElementId id in roomPipes)
                        {
                            Pipe otherPipe = Doc.GetElement(id) as Pipe;
                            bool isValid7 = otherPipe.IsValid(Doc);
                            if (!isValid7)
                            {
                                continue;
                            }
                            if (pipe.Id == otherPipe.Id)
                            {
                                continue;
                            }
                            Line pipeLine = otherPipe.GetCurve().GetLine();

                            foreach (Connector otherConnector in otherPipe.ConnectorManager.Connectors)
                            {
                                if (otherConnector.IsConnected)
                                {
                                    continue;
                                }
                                XYZ point2 = otherConnector.Origin;
                                if (conPoint.IsContains(pipeLine.Tessellate().ToList()) || conPoint.DistanceTo(point2) < maxDis || conPoint.DistanceTo(point2) < maxDis)
                                {
                                    findPipes.Add(otherPipe);
                                }
                            }
                        }
                        // The two IntersectCurve calls differ only in their flags, and which one
                        // yields a point decides the roles. With intPoint the matched pipe is the
                        // ref first argument of NewTeeFitting; with only conPoint1 the roles swap;
                        // with neither, the pipes are joined by an elbow.
                        if (findPipes.Count != 0)
                        {
                            Line line1 = pipe.GetCurve().GetLine();
                            Line line2 = findPipes.First().GetCurve().GetLine();
                            XYZ intPoint = null;
                            CurveRelationUtil.IntersectCurve(line1, line2, out intPoint, true, true, false);
                            XYZ conPoint1 = null;
                            CurveRelationUtil.IntersectCurve(line1, line2, out conPoint1, true, false, true);
                            MEPCurve basicPipe = findPipes.First();
                            MEPCurve conPipe = pipe;
                            MEPCurve newPipe = null;
                            if (intPoint != null)
                            {
                                using (SubTransaction subTransaction = new SubTransaction(Doc))
                                {
                                    subTransaction.Start();
                                    MEPCurveLinkUtils.NewTeeFitting(Doc, ref basicPipe, conPipe, ref newPipe);
                                    subTransaction.Commit();
                                }
                            }
                            else if(conPoint1!=null)
                            {
                                using (SubTransaction subTransaction = new SubTransaction(Doc))
                                {
                                    subTransaction.Start();
                                    MEPCurveLinkUtils.NewTeeFitting(Doc, ref conPipe, basicPipe, ref newPipe);
                                    subTransaction.Commit();
                                }
                            }
                            else // 距离能连上末端
                            {
                                using (SubTransaction subTransaction = new SubTransaction(Doc))
                                {
                                    subTransaction.Start();
                                    MEPCurveLinkUtils.NewElbowFitting(Doc, basicPipe, conPipe, false);
                                    subTransaction.Commit();
                                }
                            }
                            // A pipe created by the tee is added to the list and the outer loop
                            // restarts from the first pipe.
                            if (newPipe != null)
                            {
                                // If the tee returned a pipe already listed, continue moves on to
                                // this pipe's next connector, with neither the restart nor the
                                // break below.
                                if (roomPipes.IsContains(newPipe.Id))
                                {
                                    continue;
                                }
                                roomPipes.Add(newPipe.Id);
                                i = -1;
                            }
                            // basicPipe is passed by ref in the first tee branch, so the id added
                            // here is whatever it holds after that call.
                            if (!roomPipes.IsContains(basicPipe.Id)) roomPipes.Add(basicPipe.Id);
                            // break leaves this pipe's connector loop; the for loop then goes on
                            // to i+1, or to 0 after the reset to -1.
                            break;
                        }


                        //判断是否连在管道上
                        Pipe connectPipe = null;
                        // Third search, reached only when the second found nothing: the first
                        // listed pipe whose line holds conPoint or lies within 202 mm (about 0.66
                        // ft) of it.
                        foreach (ElementId id in roomPipes)
                        {
                            Pipe otherPipe = Doc.GetElement(id) as Pipe;
                            bool isValid7 = otherPipe.IsValid(Doc);
                            if (!isValid7)
                            {
                                continue;
                            }
                            if (pipe.Id == otherPipe.Id)
                            {
                                continue;
                            }
                            Line pipeLine = otherPipe.GetCurve().GetLine();
                            // The test uses only the open end, conPoint, so a pipe joined at the
                            // other end is not picked.
                            if (conPoint.IsInLine(pipeLine) || pipeLine.Distance(conPoint) < JtUnitConversion.MmToFoot(202))
                            {
                                connectPipe = otherPipe;
                                break;
                            }
                        }
                        // With no pipe near enough, this connector stays open and the loop moves
                        // to the next one.
                        if (connectPipe == null)
                        {
                            continue;
                        }


                        using (SubTransaction subTransaction = new SubTransaction(Doc))
                        {
                            subTransaction.Start();
                            MEPCurve newPipe = null;
                            int k = 0;
                            // pipe is re-added if absent and any new pipe is appended so later
                            // iterations reach it. Unlike the second search there is no break or
                            // restart, so this pipe's remaining connectors are still tried.
                            MEPCurveLinkUtils.NewTeeFittingAuto(pipe, connectPipe, ref newPipe, ref k);
                            if (!roomPipes.IsContains(pipe.Id)) roomPipes.Add(pipe.Id);
                            if (newPipe != null)
                            {
                                if (!roomPipes.IsContains(newPipe.Id)) roomPipes.Add(newPipe.Id);
                            }
                            subTransaction.Commit();
                        }
                    }
                    else
                    {
                        //查询附近的管道与管道产生三通
                        List<Pipe> newPipes;
                        // Inside CreateFittings, pipe is appended to findPipes when it holds two
                        // or three pipes. With more than three touching pipes it returns null and
                        // this connector gets no fitting.
                        Element tee2 = CreateFittings(findPipes, pipe, out newPipes);
                        if (tee2 != null)
                        {
                            // Only valid pipes not yet listed are appended, so the ids in
                            // roomPipes stay free of duplicates from this path.
                            foreach (Pipe pipe1 in newPipes)
                            {
                                bool isValid1 = pipe1.IsValid(Doc);
                                if (!isValid1)
                                {
                                    continue;
                                }
                                if (roomPipes.IsContains(pipe1.Id))
                                {
                                    continue;
                                }
                                roomPipes.Add(pipe1.Id);
                            }
                            // After a fitting is placed, this pipe's other connectors are skipped
                            // and the for loop continues with i+1 without a restart.
                            break;
                        }
                    }                 
                }               
            }
        }
    }
}
