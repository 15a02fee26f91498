/*
 * Picks where one or two fire hydrants go on a floor by trying candidate rooms in a fixed priority
 * order. PlaceTwoFire calls FrontRoom for antechamber-type rooms and HalfSpace for stair cases,
 * and appends each successful placement to the caller's list until it reaches the target count.
 * FrontRoom works on the room's boundary entities (walls with their curves). It first offers each
 * entity to DarkInstance, then offers entities to BrightInstance in the order set by GetEntityBeAf
 * and by curve length. GetEntityBeAf splits the entities into freely usable ones, ranked by the
 * open space in front of them, and the rest. The methods share state through the ref list, a ref
 * flag passed along every call, the member restPlace and the cathMessage collector, which
 * PlaceTwoFire and FrontRoom use to record exceptions instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.ResidentialWaterMonomer.parameterConfigure;
using ObnoRex.ResidentialWaterMonomer.publicFun.config.entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.RevitEntities;
using ObnoRex.RevitCommon.FunctionalModule.ToolResidential.FamilySymbolProcessing;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.ToolResidential.LevelProcessing;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.utils;
using System.Windows;
using System.Windows.Forms;
using ObnoRex.RevitCommon.FunctionalModule.ToolResidential.ViewProcessing;
using static ObnoRex.ResidentialWaterMonomer.WaterMonomerConfig;

namespace ObnoRex.ResidentialWaterMonomer
{
    namespace FireHydrant.cmd
    {
        /// <summary>
        /// 自动放置消火栓的命令
        /// </summary>
        public partial class AutoPlaceFireHydrantCmd: YjBaseCommand
        {
            #region 目前认定
            /// <summary>
            /// 放置平层消火栓的筛选方法1  双栓最后无法选择情况
            /// </summary>
            /// <param name="combinedAnteriorChambers">连通型前室集合</param>
            /// <param name="stairCases">楼梯间集合</param>
            /// <param name="anteriorChambers">防烟楼梯间前室</param>
            /// <param name="level"></param>
            /// <param name="publicRooms">公共空间集合</param>
            /// <param name="publicRoomIds">公共空间id和构造柱id集合</param>
            /// <param name="liftWalls">非上人外墙id集合</param>
            /// <param name="structureWalls">结构墙类集合</param>
            /// <param name="winADoorsInstances">门窗实例集合</param>
            /// <param name="familySymbol">消火栓族类型</param>
            /// <param name="fireHydrantClasses">放置消火栓的对象集合</param>
            /// <param name="singleOrDoube">单栓双栓判定</param>
            public void PlaceTwoFire(List<Room> combinedAnteriorChambers, List<Room> stairCases, List<Room> anteriorChambers, List<Room> pavementChambers, Level level, List<Room> publicRooms, List<ElementId> publicRoomIds, List<ElementId> liftWalls, List<Wall> structureWalls, List<FamilyInstance> winADoorsInstances, FamilySymbol familySymbol, FamilySymbol familySymbolUtensil,ref List<FireHydrantClass> fireHydrantClasses, int singleOrDoube)
            {
                // Any exception below, including one from the dialog step, is caught at the end
                // and added to cathMessage. Hydrants added before the exception stay in the
                // caller's list, because the list is changed in place.
                try
                {
                    // temSET is the number of hydrants this floor needs. singleOrDoube is still
                    // passed unchanged to FrontRoom and HalfSpace, so they see 3 while the target
                    // here is 2. For example, 1 gives a target of 1 and 2 or 3 gives 2.
                    int temSET = singleOrDoube;
                    if (singleOrDoube == 3)
                    {
                        temSET = 2;
                    }
                    // This one flag is passed by reference to every FrontRoom and HalfSpace call
                    // below, so a value set during one placement is what the next call starts
                    // with. FrontRoom stores it on its result as IsWellPlacePipe.
                    bool testBool = false;//测试参数
                    //优先寻找连通型前室
                    foreach (Room room in combinedAnteriorChambers)
                    {
                        // This pattern repeats in every loop. While the list is empty, the
                        // candidate gets familySymbolUtensil and a true flag; once a hydrant
                        // exists, later candidates get familySymbol and false. So the first
                        // hydrant on the floor uses the other type, whichever room it lands in. If
                        // the caller passes a non-empty list, familySymbol is used from the start.
                        FireHydrantClass fireHydrant = null;
                        if (fireHydrantClasses.Count > 0)
                        {
                            // Passing true for isFireFront marks connected antechambers; every
                            // other FrontRoom call here passes false.
                            fireHydrant = FrontRoom(document, room, publicRooms, singleOrDoube, publicRoomIds, liftWalls, structureWalls, winADoorsInstances, familySymbol, true, false, ref testBool);
                        }
                        else
                        {
                            fireHydrant = FrontRoom(document, room, publicRooms, singleOrDoube, publicRoomIds, liftWalls, structureWalls, winADoorsInstances, familySymbolUtensil, true, true, ref testBool);
                        }
                        // FrontRoom may hand back an object without an instance, so both are
                        // checked. HalfSpace results below are checked only for null.
                        if (fireHydrant != null && fireHydrant.familyInstance != null)
                        {
                            fireHydrantClasses.Add(fireHydrant);
                        }
                        // The count is checked after every room, even when nothing was added, so
                        // the loop stops as soon as the target is reached and the remaining rooms
                        // are not tried.
                        if (fireHydrantClasses.Count == temSET) break;
                    }
                    //如果连通型前室没有，则考虑防烟楼梯间与非上人外墙最大间距的情况
                    if (combinedAnteriorChambers.Count == 0)
                    {
                        //排除连通型前室后没处理完，继续处理防烟楼梯间前室，
                        if (fireHydrantClasses.Count < temSET)
                        {
                            // Without connected antechambers, smoke-proof antechambers are tried
                            // before stair cases. In the else branch below, where connected
                            // antechambers exist, stair cases come first.
                            foreach (Room room in anteriorChambers)
                            {
                                FireHydrantClass fireHydrant = null;
                                if (fireHydrantClasses.Count > 0)
                                {
                                    fireHydrant = FrontRoom(document, room, publicRooms, singleOrDoube, publicRoomIds, liftWalls, structureWalls, winADoorsInstances, familySymbol, false, false, ref testBool);
                                }
                                else
                                {
                                    fireHydrant = FrontRoom(document, room, publicRooms, singleOrDoube, publicRoomIds, liftWalls, structureWalls, winADoorsInstances, familySymbolUtensil, false, true, ref testBool);
                                }
                                if (fireHydrant != null && fireHydrant.familyInstance != null)
                                {
                                    fireHydrantClasses.Add(fireHydrant);
                                }
                                if (fireHydrantClasses.Count == temSET) break;
                            }
                        }
                        //上一步没有找到地方，查找楼梯间的一半
                        if (fireHydrantClasses.Count < temSET)
                        {
                            // HalfSpace takes the level explicitly and is not given the document,
                            // unlike FrontRoom.
                            foreach (Room room in stairCases)
                            {
                                FireHydrantClass fireHydrant = null;
                                if (fireHydrantClasses.Count > 0)
                                {
                                    fireHydrant = HalfSpace(room, level, winADoorsInstances, structureWalls, publicRooms, publicRoomIds, liftWalls, singleOrDoube, familySymbol, false, ref testBool);
                                }
                                else
                                {
                                    fireHydrant = HalfSpace(room, level, winADoorsInstances, structureWalls, publicRooms, publicRoomIds, liftWalls, singleOrDoube, familySymbolUtensil, true, ref testBool);
                                }
                                if (fireHydrant != null)
                                {
                                    fireHydrantClasses.Add(fireHydrant);
                                }
                                if (fireHydrantClasses.Count == temSET) break;
                            }
                        }
                    }
                    //存在连通前室时，查找楼梯间没有消火栓，如有的话，需要放置，不存在连通前室的话，上方已考虑
                    else
                    {
                        if (fireHydrantClasses.Count < temSET)
                        {
                            // Even after connected antechambers were tried, the stair cases are
                            // still searched if the target is not yet met.
                            foreach (Room room in stairCases)
                            {
                                FireHydrantClass fireHydrant = null;
                                if (fireHydrantClasses.Count > 0)
                                {
                                    fireHydrant = HalfSpace(room, level, winADoorsInstances, structureWalls, publicRooms, publicRoomIds, liftWalls, singleOrDoube, familySymbol, false, ref testBool);
                                }
                                else
                                {
                                    fireHydrant = HalfSpace(room, level, winADoorsInstances, structureWalls, publicRooms, publicRoomIds, liftWalls, singleOrDoube, familySymbolUtensil, true, ref testBool);
                                }
                                if (fireHydrant != null)
                                {
                                    fireHydrantClasses.Add(fireHydrant);
                                }
                                if (fireHydrantClasses.Count == temSET) break;
                            }
                        }
                        //找完楼梯间的后，再找剩余的防烟楼梯间前室
                        if (fireHydrantClasses.Count < temSET)
                        {
                            // The remaining smoke-proof antechambers come last in this branch and
                            // are handled like the ones in the other branch.
                            foreach (Room room in anteriorChambers)
                            {
                                FireHydrantClass fireHydrant = null;
                                if (fireHydrantClasses.Count > 0)
                                {
                                    fireHydrant = FrontRoom(document, room, publicRooms, singleOrDoube, publicRoomIds, liftWalls, structureWalls, winADoorsInstances, familySymbol, false, false, ref testBool);
                                }
                                else
                                {
                                    fireHydrant = FrontRoom(document, room, publicRooms, singleOrDoube, publicRoomIds, liftWalls, structureWalls, winADoorsInstances, familySymbolUtensil, false, true, ref testBool);
                                }
                                if (fireHydrant != null && fireHydrant.familyInstance != null)
                                {
                                    fireHydrantClasses.Add(fireHydrant);
                                }
                                if (fireHydrantClasses.Count == temSET) break;
                            }
                        }
                    }
                    //如果上边没有解决，则直接找防火分区前室
                    if (fireHydrantClasses.Count < temSET)
                    {
                        // pavementChambers are tried after both branches, always with isFireFront
                        // false.
                        foreach (Room room in pavementChambers)
                        {
                            FireHydrantClass fireHydrant = null;
                            if (fireHydrantClasses.Count > 0)
                            {
                                fireHydrant = FrontRoom(document, room, publicRooms, singleOrDoube, publicRoomIds, liftWalls, structureWalls, winADoorsInstances, familySymbol, false, false, ref testBool);
                            }
                            else
                            {
                                fireHydrant = FrontRoom(document, room, publicRooms, singleOrDoube, publicRoomIds, liftWalls, structureWalls, winADoorsInstances, familySymbolUtensil, false, true, ref testBool);
                            }
                            if (fireHydrant != null && fireHydrant.familyInstance != null)
                            {
                                fireHydrantClasses.Add(fireHydrant);
                            }
                            if (fireHydrantClasses.Count == temSET) break;
                        }
                    }
                    //然后如果前室找不到，考虑楼梯间的优化
                    if (fireHydrantClasses.Count < temSET)
                    {
                        // The stair cases are tried again with the same arguments as the earlier
                        // stair pass. Between the two passes, only the list, the shared flag and
                        // other member state can differ.
                        foreach (Room room in stairCases)
                        {
                            FireHydrantClass fireHydrant = null;
                            if (fireHydrantClasses.Count > 0)
                            {
                                fireHydrant = HalfSpace(room, level, winADoorsInstances, structureWalls, publicRooms, publicRoomIds, liftWalls, singleOrDoube, familySymbol, false, ref testBool);
                            }
                            else
                            {
                                fireHydrant = HalfSpace(room, level, winADoorsInstances, structureWalls, publicRooms, publicRoomIds, liftWalls, singleOrDoube, familySymbolUtensil, true, ref testBool);
                            }
                            if (fireHydrant != null)
                            {
                                fireHydrantClasses.Add(fireHydrant);
                            }
                            if (fireHydrantClasses.Count == temSET) break;
                        }
                    }
                    // This is the last automatic stage, reached only when every earlier pass left
                    // the floor short.
                    if (fireHydrantClasses.Count < temSET)
                    {
                        // restPlace is a member that is not passed as an argument. It is set to 1
                        // before this pass and to 2 if the user agrees below, so any effect it has
                        // reaches HalfSpace only as shared state.
                        restPlace = 1;
                        // Apart from restPlace, this pass uses the same arguments as the earlier
                        // stair-case passes.
                        foreach (Room room in stairCases)
                        {
                            FireHydrantClass fireHydrant = null;
                            if (fireHydrantClasses.Count > 0)
                            {
                                fireHydrant = HalfSpace(room, level, winADoorsInstances, structureWalls, publicRooms, publicRoomIds, liftWalls, singleOrDoube, familySymbol, false, ref testBool);
                            }
                            else
                            {
                                fireHydrant = HalfSpace(room, level, winADoorsInstances, structureWalls, publicRooms, publicRoomIds, liftWalls, singleOrDoube, familySymbolUtensil, true, ref testBool);
                            }
                            if (fireHydrant != null)
                            {
                                fireHydrantClasses.Add(fireHydrant);
                            }
                            if (fireHydrantClasses.Count == temSET) break;
                        }
                        // The dialog appears only when all automatic passes, including the
                        // restPlace 1 pass, left the floor short of the target.
                        if (fireHydrantClasses.Count < temSET)
                        {
                            TaskDialog taskDialog = new TaskDialog("蓝桥提示");
                            // The message takes the unit text from the first stair case's 单元信息
                            // parameter. If stairCases is empty, First throws, the dialog is not
                            // shown, and the catch records the exception.
                            taskDialog.MainContent = stairCases.First().LookupParameter("单元信息").AsString() + ":无位置放置消火栓,是否要放在楼梯间的休息平台？";
                            taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "是");
                            taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "否");
                            // 显示对话框  
                            TaskDialogResult taskResult = taskDialog.Show();
                            // Choosing the second link or closing the dialog leaves the list
                            // short, and the method returns without further placement.
                            if (taskResult == TaskDialogResult.CommandLink1)
                            {
                                // Only after the user agrees is restPlace raised to 2 and the
                                // stair cases tried once more.
                                restPlace = 2;
                                // This final pass uses the same arguments and the same stop rule
                                // as the restPlace 1 pass.
                                foreach (Room room in stairCases)
                                {
                                    FireHydrantClass fireHydrant = null;
                                    if (fireHydrantClasses.Count > 0)
                                    {
                                        fireHydrant = HalfSpace(room, level, winADoorsInstances, structureWalls, publicRooms, publicRoomIds, liftWalls, singleOrDoube, familySymbol, false, ref testBool);
                                    }
                                    else
                                    {
                                        fireHydrant = HalfSpace(room, level, winADoorsInstances, structureWalls, publicRooms, publicRoomIds, liftWalls, singleOrDoube, familySymbolUtensil, true, ref testBool);
                                    }
                                    if (fireHydrant != null)
                                    {
                                        fireHydrantClasses.Add(fireHydrant);
                                    }
                                    if (fireHydrantClasses.Count == temSET) break;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    //20200421-添加错误处理
                    cathMessage.AddLine(ex.ExceptionMessage());
                }
            }

            /// <summary>
            /// 放置平层消火栓的筛选方法1
            /// </summary>
            /// <param name="document"></param>
            /// <param name="room">功能房间</param>
            /// <param name="publicRooms">公共空间集合</param>
            /// <param name="publicRoomIds">公共空间id和构造柱id集合</param>
            /// <param name="liftWalls">非上人外墙id集合</param>
            /// <param name="structureWalls">结构墙类集合</param>
            /// <param name="winADoorsInstances">门窗实例集合</param>
            /// <param name="familySymbol">消火栓族类型</param>
            /// <param name="isFireFront">是否是防烟楼梯间的前室</param>
            /// <param name="isWellPlacePipe">是否在井中放置了消火栓</param>
            /// <returns></returns>
            public FireHydrantClass FrontRoom(Document document, Room room, List<Room> publicRooms, int singleOrDoube, List<ElementId> publicRoomIds, List<ElementId> liftWalls, List<Wall> structureWalls, List<FamilyInstance> winADoorsInstances, FamilySymbol familySymbol, bool isFireFront, bool symbolType, ref bool isWellPlacePipe)
            {
                // Stays null unless a placement succeeds. The catch resets it to null, so on an
                // exception the caller gets null rather than a partly filled object.
                FireHydrantClass returnObj = null;
                try
                {
                    // The level is read from the room itself and copied onto the result at the
                    // end.
                    Level level = room.Level;
                    //房间的门窗
                    List<FamilyInstance> windoorsAll = room.GetDoorWindows(winADoorsInstances);
                    //房间门集合
                    List<FamilyInstance> doorInstances = room.GetDoors(windoorsAll);
                    #region 前室下封住的管线
                    //前室下封住的管线 
                    List<Line> flitList = new List<Line>();
                    // The box lines of every door of the room are gathered into flitList, which is
                    // used only by the BrightInstance calls below.
                    foreach (FamilyInstance doorIns in doorInstances)
                    {
                        flitList.AddRange(doorIns.GetBoxLines(document));
                    }
                    #endregion
                    #region  房间内的管线
                    //房间内的管线那
                    List<ElementId> liftElementIds = new List<ElementId>();
                    // Collects the ids of the key elements GetRoomElementAndCurve returns for this
                    // room. Both DarkInstance and BrightInstance receive this list.
                    foreach (var ItemLine in room.GetRoomElementAndCurve(document))
                    {
                        liftElementIds.Add(ItemLine.Key.Id);
                    }
                    #endregion
                    // Walls, WallCurves, ElementIds and RemainCurves of each entity are kept
                    // index-aligned, which is why the removal below touches all four at the same
                    // index.
                    List<RoomCurveAndWallEntity> roomCurveAndWallEntities = FireHydrantUtil.FillRoomCurveAndWallEntity(document, room, windoorsAll, liftWalls, Z);

                    //语序处理  保证电井要特殊处理 防止消火栓放置与电井中
                    List<Line> liness = null;
                    XYZ placeXYZ = null;
                    foreach (RoomCurveAndWallEntity roomCurveAndWallEntity in roomCurveAndWallEntities)
                    {
                        RoomCurveAndWallEntity roomCurveAndWall = roomCurveAndWallEntity;
                        // For an entity flagged liftOnWall with more than one wall, walls found in
                        // liftWalls are removed before DarkInstance sees it. The lists are the
                        // same objects held in roomCurveAndWallEntities, so GetEntityBeAf and
                        // BrightInstance also see the trimmed entity.
                        if (roomCurveAndWall.liftOnWall && roomCurveAndWall.Walls.Count > 1)
                        {
                            for (int i = 0; i < roomCurveAndWall.Walls.Count; i++)
                            {
                                foreach (ElementId ef in liftWalls)
                                {
                                    if (roomCurveAndWall.Walls[i].IntegerValue == ef.IntegerValue)
                                    {
                                        roomCurveAndWall.Walls.RemoveAt(i);
                                        roomCurveAndWall.WallCurves.RemoveAt(i);
                                        roomCurveAndWall.ElementIds.RemoveAt(i);
                                        roomCurveAndWall.RemainCurves.RemoveAt(i);
                                        // Stepping back makes the loop re-examine the element that
                                        // shifted into slot i, and break leaves the liftWalls scan
                                        // because that wall is gone. Example: with walls [A,B,C]
                                        // where A and B are in liftWalls, A is removed at 0, B
                                        // shifts to 0 and is removed, then C is checked at 0.
                                        i--;
                                        break;
                                    }
                                }
                            }
                        }

                        // DarkInstance fills returnObj by reference and may change the shared
                        // flag. The first entity that yields an instance ends the loop, so later
                        // entities are not offered.
                        DarkInstance(roomCurveAndWall, structureWalls, ref returnObj, room, publicRooms, singleOrDoube, publicRoomIds, liftWalls, roomCurveAndWallEntities, liftElementIds, winADoorsInstances, familySymbol, ref isWellPlacePipe);
                        if (returnObj != null && returnObj.familyInstance != null)
                        {
                            //2020/04/20-将消火栓方块取出来，在生成管线的时候  需要避开消火栓--立管时需要进行避让计算
                            if (symbolType)
                            {
                                // When symbolType is true, which PlaceTwoFire passes for the first
                                // hydrant, the outline is taken from the lines of style 大风_单双栓专用线
                                // looked up with the 辅助线 argument. Otherwise the instance's box
                                // lines are used. The result is stored as InstanceLines.
                                List<string> styles = new List<string>();
                                styles.Add("大风_单双栓专用线");
                                liness = FireHydrantUtil.GetFamilySymbolSideLineByLineStyleName(document, returnObj.familyInstance, styles, "辅助线");
                            }
                            else
                            {
                                liness = returnObj.familyInstance.GetBoxLines(document);
                            }
                            break;
                        }
                    }
                    //15/11/2019优化点1  当前面有完全可以放置的线 先做完全可以放置的线
                    if (returnObj == null || returnObj.familyInstance == null)
                    {
                        // Fallback when DarkInstance placed nothing. RemainCurves from all
                        // entities are pooled and sorted longest first, and that order drives the
                        // second pass below.
                        List<Curve> processingCurves = new List<Curve>();
                        roomCurveAndWallEntities.ForEach(x => processingCurves.AddRange(x.RemainCurves));
                        processingCurves = processingCurves.OrderByDescending(x => x.Length).ToList();
                        //也需要区分连接与非连接线的状态
                        //2019-3-18 需求同上改变写法
                        GetEntityBeAf(room, roomCurveAndWallEntities, out List<RoomCurveAndWallEntity> allPlaceEntitys, out List<RoomCurveAndWallEntity> noAllPlaceEntitys);
                        //上面两个没法放置时走下边 之前的分析
                        foreach (RoomCurveAndWallEntity roomCurveAndWallEntity in allPlaceEntitys)
                        {
                            // The first pass walks the entities GetEntityBeAf judged fully usable,
                            // in its ranking order. Entities without a Line or flagged liftOnWall
                            // are skipped.
                            if (roomCurveAndWallEntity != null && roomCurveAndWallEntity.Line != null)
                            {
                                if (roomCurveAndWallEntity.liftOnWall)
                                    continue;
                                BrightInstance(roomCurveAndWallEntity, ref placeXYZ, symbolType, singleOrDoube, ref liness, flitList, familySymbol, ref returnObj, roomCurveAndWallEntities, room, winADoorsInstances, liftWalls, publicRoomIds, liftElementIds, isFireFront);
                                // The pass stops on a non-null placeXYZ, which BrightInstance sets
                                // by reference. placeXYZ is shared with the second pass, so a
                                // value left here also affects when that pass stops.
                                if (placeXYZ != null)
                                {
                                    break;
                                }
                            }
                        }
                        // The second pass runs only if the first produced no instance.
                        if (returnObj == null || returnObj.familyInstance == null)
                        {
                            foreach (Curve curves in processingCurves)
                            {
                                RoomCurveAndWallEntity roomCurveAndWallEntity = null;
                                // Each curve, longest first, is matched to the first
                                // not-fully-usable entity whose WallCurves contains it. Curves
                                // with no match in that list are skipped.
                                foreach (RoomCurveAndWallEntity roomCurveAndWallEntity1 in noAllPlaceEntitys)
                                {
                                    if (roomCurveAndWallEntity1.WallCurves.IsContains(curves))
                                    {
                                        roomCurveAndWallEntity = roomCurveAndWallEntity1;
                                        break;
                                    }
                                }
                                if (roomCurveAndWallEntity != null && roomCurveAndWallEntity.Line != null)
                                {
                                    if (roomCurveAndWallEntity.liftOnWall)
                                        continue;
                                    // An entity that owns several matching curves can be offered
                                    // to BrightInstance once per curve, until placeXYZ is set.
                                    BrightInstance(roomCurveAndWallEntity, ref placeXYZ, symbolType, singleOrDoube, ref liness, flitList, familySymbol, ref returnObj, roomCurveAndWallEntities, room, winADoorsInstances, liftWalls, publicRoomIds, liftElementIds, isFireFront);
                                    if (placeXYZ != null)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // Only a result carrying an instance is completed with the room, type, flags,
                    // outline lines and level that later steps read.
                    if (returnObj != null && returnObj.familyInstance != null)
                    {
                        returnObj.InstanceRoom = room;
                        returnObj.symbolType = symbolType;
                        returnObj.IsFireFront = isFireFront;
                        returnObj.InstanceLines = liness;
                        returnObj.FamilySymbol = familySymbol;
                        returnObj.SingleOrDoube = singleOrDoube;
                        // Holds the flag as left by DarkInstance, which takes it by reference.
                        // BrightInstance does not receive it.
                        returnObj.IsWellPlacePipe = isWellPlacePipe;
                        returnObj.Level = level;
                    }
                }
                catch (Exception ex)
                {
                    // A failure in this room yields null, so PlaceTwoFire simply moves on to its
                    // next candidate room.
                    returnObj = null;
                    //20200421-添加错误处理
                    cathMessage.AddLine(ex.ExceptionMessage());
                }
                // Null means this room gave no placement. PlaceTwoFire checks both the object and
                // its familyInstance before adding it.
                return returnObj;
            }

            /// <summary>
            /// 2019-3-18 获取返回可以放置的集合
            /// </summary>
            /// <param name="roomCurveAndWallEntities">所有集合</param>
            /// <param name="allPlaceEntitys">完全可以放置的</param>
            /// <param name="noAllPlaceEntitys">完全不可以放置的</param>
            public void GetEntityBeAf(Room room, List<RoomCurveAndWallEntity> roomCurveAndWallEntities, out List<RoomCurveAndWallEntity> allPlaceEntitys, out List<RoomCurveAndWallEntity> noAllPlaceEntitys)
            {
                // Every entity ends up in exactly one of the two lists: usable ones in
                // allPlaceEntitys and all others in noAllPlaceEntitys. The input list is only
                // read.
                allPlaceEntitys = new List<RoomCurveAndWallEntity>();
                noAllPlaceEntitys = new List<RoomCurveAndWallEntity>();
                // Maps each usable entity to the open distance in front of it; this is used only
                // for ordering.
                Dictionary<RoomCurveAndWallEntity, double> strengthSort = new Dictionary<RoomCurveAndWallEntity, double>();
                foreach (RoomCurveAndWallEntity roomCurveWall in roomCurveAndWallEntities)
                {
                    // Revit's internal unit is feet, so 900 mm is about 2.953 ft. A remaining
                    // length of 900 mm or less makes the entity not usable.
                    if (roomCurveWall.RemainCurveLength > JtUnitConversion.MmToFoot(900))
                    {
                        // Once set, the entity goes straight to noAllPlaceEntitys, and the
                        // distance measurement below is skipped for it.
                        bool IsCollide = false;//如果存在完全平行的情况则为为真 后续不会参与比较了
                        foreach (RoomCurveAndWallEntity roomCurveWall_1 in roomCurveAndWallEntities)
                        {
                            //如果是本身跳过不算
                            if (roomCurveWall.Walls.IsEquals(roomCurveWall_1.Walls))
                            {
                                // Any entity whose wall list equals this one's is skipped, the
                                // entity itself included.
                                continue;
                            }
                            if (roomCurveWall.Line.IsParallel_kz(roomCurveWall_1.Line, true) && roomCurveWall.Line.GetOverlappingLine2(roomCurveWall_1.Line) != null)
                            {
                                double length = roomCurveWall.Line.GetDistance(roomCurveWall_1.Line);
                                if (length < JtUnitConversion.MmToFoot(1400))
                                {
                                    IsCollide = true;
                                    break;
                                }
                            }
                        }
                        if (!IsCollide)
                        {
                            //这个Line的方向
                            XYZ vector = roomCurveWall.Line.GetVectorByRoom(room);
                            XYZ midXYZ = roomCurveWall.Line.GetEvaluate();
                            XYZ endExtendxyz = midXYZ.GetExtendPoint(vector, 50);
                            // The start point takes the end point's height, and each other line is
                            // moved to that height before intersecting, so differing Z values do
                            // not hide a crossing.
                            Line straightLine = Line.CreateBound(midXYZ.UniteZ(endExtendxyz.Z), endExtendxyz);
                            //创建与之平行的线 保证方向相同
                            double minLength = double.MaxValue;
                            // Entities whose wall list equals this one's are again left out.
                            // minLength stays double.MaxValue when no other line is crossed, which
                            // ranks that entity first.
                            foreach (RoomCurveAndWallEntity roomCurveWall_2 in roomCurveAndWallEntities)
                            {
                                //如果是本身跳过不算
                                if (roomCurveWall.Walls.IsEquals(roomCurveWall_2.Walls))
                                {
                                    continue;
                                }
                                //计算与之相交的坐标
                                XYZ point = straightLine.GetInterPoint(roomCurveWall_2.Line.UniteZ(endExtendxyz.Z));
                                if (point != null)
                                {
                                    //最短距离
                                    double length_1 = point.UniteZ(midXYZ.Z).DistanceTo(midXYZ);
                                    // The hit point is brought back to midXYZ's height before
                                    // measuring, and only the smallest distance is kept.
                                    if (length_1 < minLength)
                                    {
                                        minLength = length_1;
                                    }
                                }
                            }
                            // For example, if A's cast line meets another line at 3000 mm and B's
                            // at 1800 mm, A is stored with the larger value and will come before
                            // B.
                            strengthSort.Add(roomCurveWall, minLength);
                        }
                        else
                        {
                            // Blocked by a close parallel neighbour.
                            noAllPlaceEntitys.Add(roomCurveWall);
                        }
                    }
                    else
                    {
                        // Entities whose remaining length is 900 mm or less.
                        noAllPlaceEntitys.Add(roomCurveWall);
                    }
                }
                //排序完成
                strengthSort = strengthSort.OrderByDescending(x => x.Value).ToDictionary(x => x.Key, x => x.Value);
                // Keys are copied in sorted order, and FrontRoom walks allPlaceEntitys in this
                // order.
                foreach (var var in strengthSort)
                {
                    RoomCurveAndWallEntity curves = var.Key;
                    allPlaceEntitys.Add(curves);
                }
            }
            #endregion
        }
    }
}
