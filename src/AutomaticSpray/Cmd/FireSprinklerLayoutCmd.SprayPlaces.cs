/*
 * Computes sprinkler points for every room on a plan view that passes the name filter, and returns
 * them all. A room whose outline counts as rectangular is handled by RectangularDots. Any other
 * room goes through a region-block pipeline whose ref-passed block is refined step by step before
 * its points are read out and placed as family instances. All per-room transactions run inside one
 * transaction group. The group relies on the class members Doc, commandData, symbol and
 * roomCurves. GetClosureLineGroup chains curves end to end from a start point.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using DesignTaskBook2018;
using ObnoRex.AppearanceComponentModel;
using ObnoRex.RevitApplication.FireSevice;
using ObnoRex.RevitCommon;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.RegionSplit.Core;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.RegionSplit.Entity;
using ObnoRex.RevitCommon.Interface;
using ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Entity;
using ObnoRex.ResidentialWaterMonomer.FireSevice.LayoutFireHydrant.Entity;
using System.Collections.Generic;
using System.Linq;

namespace ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Cmd
{
    public partial class FireSprinklerLayoutCmd : YjBaseCommand
    {
        /// <summary>
        /// 获取空间闭合线组
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="LineGroup"></param>
        /// <param name="LegalLoint"></param>
        /// <param name="curves"></param>
        private void GetClosureLineGroup<T>(List<T> LineGroup, XYZ LegalLoint, ref List<T> curves) where T : Curve
        {
            // The index only advances when curve i touches no point, because RemoveAt shifts the
            // next curve into slot i. The caller's LineGroup is consumed by this method.
            int i = 0;
            while (i < LineGroup.Count)
            {
                XYZ startPoint = LineGroup[i].GetEndPoint(0);
                XYZ endPoint = LineGroup[i].GetEndPoint(1);
                // A match at either end counts, with a tolerance of 0.001 internal units. The
                // curve is added without reversing it, so the collected curves can point in mixed
                // directions.
                if (startPoint.IsEqual(LegalLoint, 0.001))
                {

                    curves.Add(LineGroup[i]);
                    LineGroup.RemoveAt(i);
                    if (LineGroup.Count > 0)
                    {
                        // Recursion continues from the far end of the matched curve. For A
                        // (0,0)-(1,0) and B (1,0)-(1,1), starting at (0,0) adds A and then B.
                        // After the recursion returns, this loop keeps scanning for other curves
                        // at the original point.
                        GetClosureLineGroup(LineGroup, endPoint, ref curves);
                    }

                    continue;
                }

                if (endPoint.IsEqual(LegalLoint, 0.001))
                {

                    curves.Add(LineGroup[i]);
                    LineGroup.RemoveAt(i);
                    if (LineGroup.Count > 0)
                    {
                        GetClosureLineGroup(LineGroup, startPoint, ref curves);
                    }

                    continue;
                }

                i++;
            }
        }

        /// <summary>
        /// 喷头点位布置（包含矩形办法与复杂单元块辅助办法）
        /// </summary>
        /// <param name="viewPlan">文档出图面</param>
        /// <returns>返回确认的喷头点位集合</returns>
        public List<XYZ> SprayPlaces(ViewPlan viewPlan)
        {

            //喷头安装高度
            double height = SprayUpHeight(viewPlan.GenLevel);
            //喷头收集集合
            List<XYZ> result = new List<XYZ>();

            using (TransactionGroup transactionGroup = new TransactionGroup(Doc, "创建喷头"))
            {
                transactionGroup.Start();
                // Rooms are skipped if the name checks flag them as shaft, electrical, elevator or
                // stair, or if the name contains "热".
                var rooms = Doc.GetElementsByClassAndCategory<SpatialElement>(BuiltInCategory.OST_Rooms, viewPlan.Id).Where(x => !x.Name.IsTubeWell() && !x.Name.IsElectricRooms() && !x.Name.IsElevator() && !x.Name.IsStaircase() && !x.Name.Contains("热")).Cast<Room>().ToList();
                foreach (Room room in rooms)
                {
                    var curve = room.GetCurve().MergeCollection();
                    // The merged outline goes into the roomCurves field, which each room
                    // overwrites.
                    roomCurves = MergeGroupLine(curve);
                    if (IsRertangul(roomCurves))
                    {
                        var data = RectangularDots(roomCurves, viewPlan, height);
                        if (data != null)
                        {
                            result.AddRange(data);
                        }
                    }
                    else
                    {
                        // Takes the largest region block of the room.
                        RegionBlock block = RegionBlockSplit.GetMaxRegionAttached(commandData, room, viewPlan, 400); //最大区域块实体
                        SprayRegionBlock sprayRegionBlock = TransferData(block);

                        // These steps must run in this order. Each one reads the block state left
                        // by the previous step, and GetPoints reads the final state.
                        Assignment(ref sprayRegionBlock, block);
                        List<Curve> curves = new List<Curve>();
                        ConnectionLines(sprayRegionBlock, ref curves); //连接线
                        CreateSprayMain(ref sprayRegionBlock);  //添加喷淋主干道

                        AuditPlace(ref sprayRegionBlock);//安全性布置点位审核
                        AdjacentRectangularAudit(sprayRegionBlock, ref sprayRegionBlock);

                        //结果布点集合
                        List<XYZ> sprinklers = new List<XYZ>();
                        GetPoints(sprayRegionBlock, ref sprinklers);
                        result.AddRange(sprinklers);


                        // Each non-rectangular room commits its own placement transaction inside
                        // the group.
                        using (Transaction process = new Transaction(Doc, "放置"))
                        {
                            process.Start();
                            process.HandleError();
                            // A family symbol must be active before instances of it can be
                            // created.
                            if (!symbol.IsActive)
                            {
                                symbol.Activate();
                            }
                            foreach (XYZ xyz in sprinklers)
                            {

                                FamilyInstance sprinkler = Doc.Create.NewFamilyInstance(xyz, symbol, viewPlan.GenLevel, StructuralType.NonStructural);
                                // Every instance gets the mounting height from SprayUpHeight of
                                // the view's level.
                                sprinkler.GetParameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM).Set(height);

                            }
                            process.Commit();
                        }

                    }
                }
                // Assimilate merges all the room transactions into one undoable operation named by
                // the group.
                transactionGroup.Assimilate();
            }
            TaskDialog.Show("布置成功");
            return result;
        }
    }

}
