/*
 * Places sprinkler family instances in the rooms of the active plan view as a Revit external
 * command. DoWork first makes sure the sprinkler family is in the document and stores its first
 * type in the symbol field, then collects rooms, skipping several kinds by name. Each room's
 * regrouped boundary is tested by IsRertangul: rectangular rooms go to RectangularDots, while
 * other rooms are split into a RegionBlock tree. That tree is copied into a SprayRegionBlock tree
 * by TransferData, linked to parents by Assignment, then drawn, trimmed, audited and turned into
 * placement points, in that order. All per-room placements run inside one transaction group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObnoRex.RevitCommon.Command;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle.Enity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.RegionSplit.Core;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.RegionSplit.Entity;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using TestProject.RegionSplit;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.RegionSplit;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    [Transaction(TransactionMode.Manual)]
    public partial class FireSprayCmd : YjBaseCommand
    {

        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
           

            // Loading a family changes the document, so it needs its own committed transaction,
            // and symbol must be set here before the room loop places instances of it.
            using (Transaction ts = new Transaction(Doc, "Transaction"))
            {
                ts.Start();

                // Looks for a family already in the document with this exact name, so the file is
                // loaded only when no such family exists.
                List<Family> ffList = Doc.GetElementsByClassAndCategory<Family>(BuiltInCategory.INVALID, null).Where(x => x.Name.Equals("喷头-闭式-直立型-DF")).ToList();
                Family family = null;
                if (ffList.Count > 0)
                {
                    family = ffList.First();
                }
                else
                {
                    // The file path is built from the program folder; if the file can't be loaded,
                    // family stays null and the call on the next line raises an exception, ending
                    // the command.
                    string path = BPath.ProgramPath + @"\FamilyLib\2018\SprayFamily\喷头-闭式-直立型-DF.rfa";
                    Doc.LoadFamily(path, out family);
                }
                // Only the first type of the family is used, for every placement in every room.
                symbol = Doc.GetElement(family.GetFamilySymbolIds().First()) as FamilySymbol;

                ts.Commit();
            }

           
            // Rooms come from the active view only; the IsTubeWell, IsElectricRooms, IsElevator
            // and IsStaircase name checks and two literal substrings remove rooms that get no
            // sprinklers.
            List<Room> rooms = Doc.GetElementsByClassAndCategory<SpatialElement>(BuiltInCategory.OST_Rooms, Doc.ActiveView.Id)
                .Where(x=>!x.Name.IsTubeWell()
                &&!x.Name.IsElectricRooms()
                &&!x.Name.IsElevator()
                &&!x.Name.IsStaircase()
                &&!x.Name.Contains("窗井")
                &&!x.Name.Contains("天井")
                ).Cast<Room>().ToList();
            // viewPlan is handed to GetMaxRegionAttached for every non-rectangular room; if the
            // active view isn't a plan, the as-cast yields null.
            ViewPlan viewPlan = Doc.ActiveView as ViewPlan;
            using (TransactionGroup tsg=new TransactionGroup(Doc,"放置喷头"))
            {
                tsg.Start();
                foreach (var room in rooms)
                {

                    // Boundary curves are merged, then regrouped by MergeGroupLine, and the result
                    // held in the roomCurves field is what both the rectangle test and
                    // RectangularDots read.
                    List<Curve> curveList = room.GetCurve().MergeCollection();
                    roomCurves.Clear();  // 先清除List 再重新赋值
                    roomCurves = MergeGroupLine(curveList);

                    // ①如果是矩形 放置求外包矩形        
                   if (IsRertangul(roomCurves))
                    {
                        RectangularDots(roomCurves);
                    }
                    //  ②如果不是矩形  ↓    ？
                    else
                    {
                        // 得到穿过房间边界的盒子
                        RegionBlock regionBlock = RegionBlockSplit.GetMaxRegionAttached(commandData, room, viewPlan, 400d);
                   
                        // ◆数据转换
                        SprayRegionBlock sprayRegionBlock = TransferData(regionBlock);

                        // TransferData never sets ParentRegionBlock on the copies, so Assignment
                        // runs right after it to fill those links by matching areas against the
                        // original tree.
                        Assignment(ref sprayRegionBlock,regionBlock);


                        List<Curve> curves = new List<Curve>();
                        // Collects the curves of the whole copied tree, root first, so the next
                        // step can draw them all as lines.
                        ConnectionLines(sprayRegionBlock,ref curves);

                        // 创建线
                        Doc.CreateCurveByLines<Curve>(curves);

                        // 切边
                        test2(ref sprayRegionBlock);

                        //审核和放置喷淋
                        AuditPlace(ref sprayRegionBlock);


                        AdjacentRectangularAudit(sprayRegionBlock,ref sprayRegionBlock);


                        // 审核后得到的放置点
                        List<XYZ> points = new List<XYZ>();

                        // Points are read only after both audit steps, so they reflect whatever
                        // those steps left in the tree.
                        GetPoints(sprayRegionBlock,ref points);

                        // 放置喷头
                        using (Transaction ts=new Transaction(Doc,"放置"))
                        {
                            ts.Start();

                            // 确保族类型是可激活的
                            if (!symbol.IsActive)
                            {
                                // Revit won't create instances of an inactive family type, so the
                                // type is activated inside the transaction before the first
                                // placement.
                                symbol.Activate();
                            }
                            
                            foreach (var xyz in points)
                            {
                                // Each point goes on the active view's level as a non-structural
                                // instance, and its elevation parameter is then set to 0 relative
                                // to that level.
                                FamilyInstance ffInstance=Doc.Create.NewFamilyInstance(xyz,symbol, Doc.ActiveView.GenLevel, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                                ffInstance.GetParameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM).Set(0);
                            }

                            ts.Commit();

                        }
                    }
                }

                // Merges every per-room placement transaction into one undo entry; the earlier
                // family-loading transaction is outside the group and stays separate.
                tsg.Assimilate();

            }  
         

            // The dialog appears whatever number of instances was placed, including none.
            TaskDialog.Show("创建成功");

            return Result.Succeeded;
        }


        /// <summary>
        /// 规矩
        /// </summary>
        /// <param name="wallCurves"></param>
        /// <returns></returns>
        public bool IsRertangul(List<Curve> wallCurves)
        {
            // Only four-curve boundaries can pass; any other count returns false.
            var curves = wallCurves;
            if (curves.Count == 4)
            {
                // Example for edges A, B, C, D in order around a rectangle with A first: the first
                // loop skips A itself and anything collinear with it, counts B and D because they
                // touch A at a corner and their rounded angle is 90 or 270, and ignores the
                // parallel C because it doesn't touch A, giving i = 2.
                var curve = curves.First();
                var curve1 = curves[1];

                int i = 0;
                foreach (var item in curves)
                {
                    if (curve.GetLine().IsCollinear(item.GetLine()))
                    {
                        continue;
                    }
                    if (item.Intersect(curve) == SetComparisonResult.Overlap)
                    {
                        var x = (curve as Line).GetAngle(item as Line);
                        if (Math.Round(x) == 90 || Math.Round(x) == 270)
                        {
                            i++;
                        }
                    }
                }

                // The second curve is checked the same way, but curves are skipped when their
                // GetEvaluate point matches its own rather than when collinear; for B this leaves
                // A and C counted, so j = 2.
                int j = 0;
                foreach (var item in curves)
                {
                    if (curve1.GetEvaluate().IsAlmostEqualTo(item.GetEvaluate()))
                    {
                        continue;
                    }
                    if (item.Intersect(curve1) == SetComparisonResult.Overlap)
                    {
                        var x = (curve1 as Line).GetAngle(item as Line);
                        if (Math.Round(x) == 90 || Math.Round(x) == 270)
                        {
                            j++;
                        }
                    }
                }

                // Both the first and the second curve must meet exactly two others at right angles
                // for the boundary to count as a rectangle.
                if (i == 2 && j == 2)
                {
                    return true;
                }
                else
                {
                    return false;
                }


            }
            return false;

        }

        /// <summary>
        /// 连接线
        /// </summary>
        /// <param name="sprayRegionBlock"></param>
        /// <param name="curves"></param>
        public void ConnectionLines(SprayRegionBlock sprayRegionBlock,ref List<Curve> curves)
        {
            // Adds the block's own curves before recursing, so the list is depth-first with each
            // parent ahead of its children; the dictionary values are not added.
            curves.AddRange(sprayRegionBlock.Curves);
            if (sprayRegionBlock.ChildrenRegionBlockPostProBound.Count!=0)
            {
                foreach (var item in sprayRegionBlock.ChildrenRegionBlockPostProBound)
                {
                    ConnectionLines(item.Key,ref curves);
                }
            }

        }


        /// <summary>
        /// 赋值
        /// </summary>
        /// <param name="sprayRegionBlock"></param>
        /// <param name="regionBlock"></param>
        public void Assignment(ref SprayRegionBlock sprayRegionBlock, RegionBlock regionBlock)
        {
            // Each original child is paired with the copied child whose area matches to 5
            // decimals, so two siblings of equal area would both pair with the same original.
            if (regionBlock.ChildrenRegionBlockPostProBound.Count!=0)
            {
                foreach (var proBound in regionBlock.ChildrenRegionBlockPostProBound)
                {
                    foreach (var childBlock in sprayRegionBlock.ChildrenRegionBlockPostProBound)
                    {
                        if (Math.Round(proBound.Key.Area,5)==Math.Round(childBlock.Key.Area,5))
                        {
                            SprayRegionBlock sprayRegion = childBlock.Key;

                            if (proBound.Key.ChildrenRegionBlockPostProBound.Count != 0)
                            {
                                Assignment(ref sprayRegion, proBound.Key);
                            }

                            // Rebuilds the dictionary with the matched key swapped for
                            // sprayRegion; foreach keeps enumerating the dictionary it started
                            // with, so replacing the property inside the loop does not change what
                            // is being iterated.
                            sprayRegionBlock.ChildrenRegionBlockPostProBound = sprayRegionBlock.ChildrenRegionBlockPostProBound.ToDictionary(x =>
                            x.Key == childBlock.Key ? sprayRegion : x.Key, x => x.Value);

                        }
                    }
                    var id = proBound.Key.ParentRegionBlock.Id;
                    var sid = proBound.Key.Id;
                    // The parent's area, rounded the same way, identifies which block in the
                    // copied tree should become the parent of the copied child with the matching
                    // area.
                    var area1 = Math.Round(proBound.Key.ParentRegionBlock.Area, 5);
                    var childArea = Math.Round(proBound.Key.Area, 5);

                    foreach (var item in sprayRegionBlock.ChildrenRegionBlockPostProBound)
                    {
                        SprayRegionBlock sprayRegion = item.Key;
                        if (Math.Round(sprayRegion.Area,5)==childArea)
                        {
                            SprayRegionBlock region = sprayRegionBlock;

                            // Afterwards region is either the current copied block or the first of
                            // its direct children whose rounded area equals area1.
                            Assignment1(ref region, area1);

                            sprayRegion.ParentRegionBlock = region;

                        }
                        sprayRegionBlock.ChildrenRegionBlockPostProBound = sprayRegionBlock.ChildrenRegionBlockPostProBound.ToDictionary(x =>
                        x.Key == item.Key ? sprayRegion : x.Key, x => x.Value);

                    }
                }

            }
        }

        /// <summary>
        /// 1
        /// </summary>
        /// <param name="sprayRegionBlock"></param>
        /// <param name="area"></param>
        public void Assignment1(ref SprayRegionBlock sprayRegionBlock, double area)
        {
            // area must already be rounded to 5 decimals, as Assignment passes it; for example
            // 12.3456789 and 12.345681 both round to 12.34568 and match exactly.
            if (Math.Round(sprayRegionBlock.Area,5) == area)
            {
                return;
            }
            else
            {
                foreach (var item in sprayRegionBlock.ChildrenRegionBlockPostProBound)
                {
                    if (Math.Round(item.Key.Area,5)!=area)
                    {
                        
                        var sprayRegion = item.Key;
                        Assignment1(ref sprayRegion, area);
                    }
                    else
                    {
                        // Because the parameter is ref, this replaces the caller's variable with
                        // the matching child and stops the search.
                        sprayRegionBlock = item.Key;
                        break;
                    }
                }
            }
            
        }

        /// <summary>
        /// 数据转换
        /// </summary>
        /// <param name="regionBlock"></param>
        /// <returns></returns>
        public SprayRegionBlock TransferData(RegionBlock regionBlock)
        {
            // Builds a parallel tree: each RegionBlock becomes a new SprayRegionBlock with the
            // same Id and Area, copied bound records, merged boundary lines and recursively
            // converted children.
            SprayRegionBlock sprayRegionBlock=new SprayRegionBlock();
            
            sprayRegionBlock.Id = regionBlock.Id;

            List<SprayRecBoundInfo> groupBounds = new List<SprayRecBoundInfo>();
            foreach (var groupBound in regionBlock.GroupBounds)
            {
                // New bound objects are made so the curve corrections below change only the
                // copies, not the RegionBlock's records.
                SprayRecBoundInfo boundInfo = new SprayRecBoundInfo();
                boundInfo.Id = groupBound.Id;
                boundInfo.Curve = groupBound.Curve;
                boundInfo.IsBoundElement = groupBound.IsBoundElement;
                groupBounds.Add(boundInfo);
            }

            List<Line> lines = new List<Line>();
            foreach (var curve in regionBlock.Curves)
            {
                lines.Add(curve.GetLine());
            }

            // JtLine.Merge changes the list through ref, so lines afterwards hold the merged
            // boundary that becomes Curves.
            JtLine.Merge(ref lines);

            List<Curve> Curves = new List<Curve>();
            Curves.AddRange(lines);
            // 修正切边
            for (int i = 0; i < groupBounds.Count; i++)
            {
                // A bound's curve is replaced by a merged line when the two overlap and their
                // direction normals agree within 0.01; if several merged lines match, the last one
                // wins.
                foreach (var item in Curves)
                {
                    if (groupBounds[i].Curve.GetLine().GetOverlappingLine(item.GetLine()) != null && groupBounds[i].Curve.GetLine().Direction.GetNormal().IsVectorsEqual(item.GetLine().Direction.GetNormal(),false,0.01))
                    {
                        groupBounds[i].Curve = item;
                    }
                }
            }

            // 去重
            for (int i = 0; i < groupBounds.Count - 1; i++)
            {
                // j counts down so RemoveAt(j) never shifts an index still to be checked; of any
                // curves equal within 0.01, the first occurrence stays.
                for (int j = groupBounds.Count - 1; j > i; j--)
                {
                    if (groupBounds[i].Curve.IsEqual(groupBounds[j].Curve,0.01))
                    {
                        groupBounds.RemoveAt(j);
                    }
                }
            }

            sprayRegionBlock.GroupBounds = groupBounds;
            sprayRegionBlock.Area = regionBlock.Area;
            sprayRegionBlock.Curves = Curves;

            Dictionary<SprayRegionBlock, Curve> regionBlocks = new Dictionary<SprayRegionBlock, Curve>();

            if (regionBlock.ChildrenRegionBlockPostProBound.Count!=0)
            {
                foreach (var item in regionBlock.ChildrenRegionBlockPostProBound)
                {
                    // Each converted child is keyed in the new dictionary with the same curve
                    // value it had in the original.
                    regionBlocks.Add(TransferData(item.Key), item.Value);
                }
            }
            sprayRegionBlock.ChildrenRegionBlockPostProBound = regionBlocks;

            return sprayRegionBlock;
        }


        // 规整房间矩形 
        public void CorridorRectangle()
        {
            // Asks the user to pick one element through a room selection filter; cancelling the
            // pick raises Revit's cancellation exception here.
            Room room = Doc.GetElement(UIDoc.Selection.PickObject(ObjectType.Element,JtFilter.GetSelectFilter(FilterType.Room))) as Room;

            List<Curve> blockCurves = room.GetCurve().MergeCollection();

            List<Curve> curveResults = MergeGroupLine(blockCurves);

            RectangleCurves rectangleCurves = new RectangleCurves();
            List<RectangleCurves> rectangleCurveses = new List<RectangleCurves>();
            // GetMaxRectangleCurves fills rectangleCurves and the rectangleCurveses list through
            // ref; a false result ends the method before anything is placed or drawn.
            var isTrue = SplitRectangle.GetMaxRectangleCurves(curveResults, ref rectangleCurves, ref rectangleCurveses);
            if (!isTrue) return;

            // Points are placed for the main rectangle first, then for each further rectangle, and
            // only after that are all the rectangle outlines drawn as lines.
            PlacePoint(rectangleCurves.curves);

            foreach (var item in rectangleCurveses)
            {
                PlacePoint(item.curves);
            }

            Doc.CreateCurveByLines<Curve>(rectangleCurves.curves);
            foreach (var item in rectangleCurveses)
            {
                Doc.CreateCurveByLines<Curve>(item.curves);
            }
        }

    }
}
