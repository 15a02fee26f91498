/*
 * Connects fire hydrant cabinets to the nearest vertical hydrant riser by drawing a branch pipe
 * from the cabinet connector to the riser and joining it with an elbow or a tee. DoWork wraps the
 * whole run in one transaction group, then FireHydrantConnectionMethod collects hydrants and two
 * riser lists split by system type, and for each hydrant, lowest first, asks GetNearPipe for a
 * riser whose height span covers it. Each hydrant gets its own transaction, so the riser segments
 * made by one tee are added to the shared list and can be picked for later hydrants. Problems are
 * gathered in two text buffers and shown at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.ResidentialWaterMonomer.TestFunction;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.LogHelper;

namespace ObnoRex.ResidentialWaterMonomer.ConnectionMembers.cmd
{
    public class InformationEntityClass
    {
        /// <summary>
        /// 实例
        /// </summary>
        public FamilyInstance familyInstance { get;set;}
        /// <summary>
        /// 连接器
        /// </summary>
        public Connector connector { get;set;}

        public bool isNeed { get; set; }
    }
 

    [Transaction(TransactionMode.Manual)]
    public class FireHydrantConnectionCmd : YjBaseCommand
    {
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                // Everything runs inside this group; if an exception escapes, the group is
                // disposed without Commit, the exception is shown, and Succeeded is still
                // returned.
                using (TransactionGroup transGro = new TransactionGroup(Doc, "应用于"))
                {
                    transGro.Start();
                    FireHydrantConnectionMethod();
                    transGro.Commit();
                }
            }
            catch (Exception e)
            {
                e.ShowExceptionMessage();
            }

            return Result.Succeeded;
        }
        
        
        public void FireHydrantConnectionMethod()
        {
            DebugLog logHelper = new DebugLog("消火栓连接");
            
            StringBuilder sb = new StringBuilder();
            
            StringBuilder sb4 = new StringBuilder();
            
            // Hydrants are fire alarm device instances whose family name contains 消火栓箱, 试验消火栓 or
            // 消防柜.
            List<FamilyInstance> fireHydrantList = new FilteredElementCollector(Doc)
                .OfCategory(BuiltInCategory.OST_FireAlarmDevices).OfClass(typeof(FamilyInstance))
                .Where(x =>
                {
                    if (x.GetParameter("族").AsValueString().Contains("消火栓箱") || x.GetParameter("族").AsValueString().Contains("试验消火栓") || x.GetParameter("族").AsValueString().Contains("消防柜"))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }).Cast<FamilyInstance>().ToList();
            
            // Risers for the GXHS band must be non-horizontal per IsHorizontal_Kz, have a 环管
            // parameter, and have a 环管 value containing 否; pipes without that parameter are
            // dropped.
            List<Pipe> pipeList = new FilteredElementCollector(Doc)
                .OfClass(typeof(Pipe)).Cast<Pipe>().Where(x =>
                {
                    if (x.GetParameter("系统类型").AsValueString().Contains("GXHS消火栓") && !x.IsHorizontal_Kz() && x.GetParameter("环管") != null && x.GetParameter("环管").AsValueString().Contains("否"))
                    {
                        return true;
                    }
                    return false;
                }).ToList();
            
            List<Pipe> pipeList2 = new FilteredElementCollector(Doc)
                .OfClass(typeof(Pipe)).Cast<Pipe>().Where(x =>
                {
                    if (x.GetParameter("系统类型").AsValueString().Contains("DXHS消火栓") && !x.IsHorizontal_Kz() && x.GetParameter("环管") != null && x.GetParameter("环管").AsValueString().Contains("否"))
                    {
                        return true;
                    }
                    return false;
                }).ToList();
            
            // When no GXHS riser exists, both lists become one broader set that matches any XHS消火栓
            // system type and ignores 环管, so both elevation bands search the same pipes.
            if (pipeList == null || pipeList.Count == 0)
            {
                pipeList2 = new FilteredElementCollector(Doc)
                    .OfClass(typeof(Pipe)).Cast<Pipe>().Where(x =>
                    {
                        if (x.GetParameter("系统类型").AsValueString().Contains("XHS消火栓") && !x.IsHorizontal_Kz())
                        {
                            return true;
                        }
                        return false;
                    }).ToList();
                pipeList = pipeList2;
            }

            // Sorting ascending by Z handles lower hydrants first, so risers split by their tees
            // are already in the lists when higher hydrants search.
            fireHydrantList = fireHydrantList.OrderBy(x => x.GetPoint().Z).ToList();
            foreach (var fireHydrant in fireHydrantList)
            {
                Level level = Doc.GetElement(fireHydrant.LevelId) as Level;

                bool IsGXHS = false;
                Pipe nearPipe = null;
                // A level elevation below 54000 mm searches the DXHS list; at or above it the GXHS
                // list is used, and IsGXHS records which list gets new segments.
                if (level.Elevation < 54000.MmToFoot())
                {
                     nearPipe = GetNearPipe(fireHydrant, pipeList2);
                }
                else
                {
                     nearPipe = GetNearPipe(fireHydrant, pipeList);
                     IsGXHS = true;
                }
                
                using (Transaction trans = new Transaction(Doc, "连接"))
                {
                    trans.Start();

                    try
                    {
                        // The type and system type of the chosen riser are reused for the new
                        // branch so it joins the same system.
                        if (nearPipe != null && nearPipe.Id != null)
                        {
                            ElementId elementId = nearPipe.GetMEPCurveType(Doc).Id;
                            ElementId elementId2 = nearPipe.GetMepSystemType(Doc).Id;

                            var allFireHydrantConnectorList = fireHydrant.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList();
                            
                            Line baseLine = nearPipe.GetCurve().GetLine();
                            Connector bestConnector = null;
                            double Distancemin = double.MaxValue;
                            
                            // Of all the hydrant's connectors, the one whose origin is closest to
                            // the riser line becomes the start of the branch.
                            foreach (var connector in allFireHydrantConnectorList)
                            {
                                var point = connector.Origin;
                                if (baseLine.Distance(point) < Distancemin)
                                {
                                    Distancemin = baseLine.Distance(point);
                                    bestConnector = connector;
                                }
                            }

                            var ptorignal = bestConnector.Origin;
                            
                            // Projecting that connector onto the riser line gives the branch end
                            // point on the riser, at the connector's height.
                            var pt = baseLine.Project(ptorignal).XYZPoint;

                            var newPipe = Pipe.Create(Doc, elementId, level.Id, bestConnector, pt);

                            var pt2 =(nearPipe.PipeType as PipeType) as MEPCurveType;

                            newPipe.PipeType = pt2 as PipeType;
                            
                            newPipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(elementId2);

                            List<Connector> allPipeConnectorList = nearPipe.ConnectorManager.Connectors.Cast<Connector>().ToList();
                            
                            var g = allPipeConnectorList.First().Origin;
                            var g2 = allPipeConnectorList.Last().Origin;

                            // && binds tighter than ||, so each riser end is tested on its own: it
                            // must be within 200 mm of the branch end and unconnected. For
                            // example, a free top end 150 mm from the projected point leads to an
                            // elbow; otherwise a tee is made mid-riser.
                            if (pt.DistanceTo(g) < 200.MmToFoot() && allPipeConnectorList.First().IsConnected == false || pt.DistanceTo(g2) < 200.MmToFoot() && allPipeConnectorList.Last().IsConnected == false)
                            {
                                StringBuilder sb1,sb2 ;
                                // Messages from the elbow helper are split: the first buffer feeds
                                // both the log and a dialog, the second only a dialog.
                                WaterPipe.CreateElbowInstance(Doc, nearPipe, newPipe, out sb1, out sb2);

                                if (sb1.Length > 0)
                                {
                                    sb.AddLine(sb1);
                                }

                                if (sb2.Length > 0)
                                {
                                    sb4.AddLine(sb2);
                                }
                            }
                            else
                            {
                                try
                                {
                                    MEPCurve ele = null;
                                    var nearPipe2 = nearPipe as MEPCurve;
                                    var newPipe2 = newPipe as MEPCurve;
                                    // The tee call returns a further riser segment through ele,
                                    // which is appended to the list for this hydrant's band so
                                    // later hydrants can attach to it.
                                    TestClass1.NewTeeFitting(Doc, ref nearPipe2, newPipe2, ref ele);
                                    if (IsGXHS)
                                    {
                                        pipeList.Add(ele as Pipe);
                                    }
                                    else
                                    {
                                        pipeList2.Add(ele as Pipe);
                                    }
                                }catch(Exception exception)
                                {
                                    TaskDialog.Show("a",nearPipe.Id+";"+newPipe.Id+";");
                                    exception.ShowExceptionMessage();
                                }

                            }
                        }
                        else
                        {
                            // No riser spanned this hydrant's height, so it is reported in both
                            // buffers and left unconnected.
                            sb.AddLine("没有找到距离此消火栓最近的管子，请检查" + fireHydrant.Id);
                            sb4.AddLine("没有找到距离此消火栓最近的管子，请检查" + fireHydrant.Id);
                        }
                    }
                    catch (Exception exception)
                    {
                        // A failure here only records the stack trace and hydrant id; the
                        // transaction is still committed, so anything created before the failure
                        // stays.
                        sb.AddLine(exception.StackTrace);
                        sb.AddLine("创建失败，请检查" + fireHydrant.Id);
                    }
                    trans.Commit();
                }
            }

            // The first buffer goes both to the debug log and to a dialog; the second is only
            // shown.
            if (sb.Length > 0)
            {
                logHelper.Debug(sb.ToString());
                JtTaskDialog.Show(TaskDialog, sb.ToString());
            }

            if (sb4.Length > 0)
            {
                JtTaskDialog.Show(TaskDialog, sb4.ToString());
            }
        }

        /// <summary>
        /// Returns the pipe nearest to the instance's point among those whose end heights bracket
        /// that point's projection, or null when none qualify.
        /// </summary>
        public Pipe GetNearPipe(FamilyInstance familyInstance, List<Pipe> pipes)
        {
            Pipe  pipe = null;
            
            var point = familyInstance.GetPoint();
          
            double distance = double.MaxValue;
            
            foreach (var pipe2 in pipes)
            {
                var line = pipe2.GetCurve().GetLine();

                // The point is projected onto the pipe line, and that projection's Z is compared
                // with the two end heights.
                var pointPipe = line.Project(point).XYZPoint;

                double heightCompare = pointPipe.Z;

                double height2 = line.GetEndPoint(0).Z;
                double height3 = line.GetEndPoint(1).Z;

                // The projected Z must lie strictly between the end Zs in either direction, or
                // match one of them after rounding to two decimal places in feet. For example,
                // ends at Z 0 and 10 with a projection at 3.5 pass; a projection at 10.004 rounds
                // to 10.00 and also passes.
                if (  ((heightCompare > height2 && heightCompare < height3) || ( heightCompare < height2 && heightCompare > height3 ))   || Math.Round(heightCompare,2) == Math.Round(height2,2) || Math.Round(heightCompare,2) == Math.Round(height3,2))
                {
                    // Among qualifying pipes the smallest point-to-projection distance wins; on
                    // equal distances the earlier pipe in the list stays.
                    if (point.DistanceTo(pointPipe) < distance)
                    {
                        distance = point.DistanceTo(pointPipe);
                        pipe = pipe2;
                    }
                }
            }

            return pipe;
        }
    }
}
