/*
 * Copies fire hydrants placed on one level onto another level, checks whether each copy fits its
 * room, and re-places any copy that does not. CheckInstance walks the source hydrants in order.
 * For each one it finds the matching room on the target level and copies the instance into that
 * level's "建筑建模平面" plan. It then tests the copy's outline lines against the room boundary. A copy
 * that fits is kept and wrapped in a new FireHydrantClass. A copy that does not fit is deleted,
 * and a new position is searched wall by wall, nearest wall to the source hydrant first. Results
 * are appended to the caller's list. Errors are gathered in the shared cathMessage buffer, and
 * ExportMessage later writes that buffer to the debug log and shows userMessage to the user.
 */
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.entity;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.utils;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    public partial class AutoPlaceFireHydrantCmd : YjBaseCommand
    {

        /// <summary>
        /// Both buffers are filled elsewhere, for example by CheckInstance's catch block. The error
        /// log entry and the dialog are each produced only when their buffer is non-empty. Nothing
        /// here clears either buffer.
        /// </summary>
        public void ExportMessage()
        {
            //如果在记录性日志中添加记录
            if (cathMessage.Length > 0)
            {
                debugLog.Error(cathMessage.ToString());
            }

            if (userMessage.Length > 0)
            {
                //弹出用户提示性日志
                JtTaskDialog.Show(TaskDialog, userMessage.ToString());
            }
        }
        /// <summary>
        /// 检测两list里面的点是否一致
        /// </summary>
        /// <param name="d1">list1</param>
        /// <param name="d2">list2</param>
        /// <returns></returns>
        public bool isListPoint(List<XYZ> d1, List<XYZ> d2)
        {
            // res is never reassigned, so the method returns false only from the two early
            // returns. Two empty lists give true.
            bool res = true;
            // Both lists are passed through UniteZ before any comparison, so the test is made on
            // the converted points rather than the originals.
            List<XYZ> xy1s = new List<XYZ>();
            foreach (var t in d1)
            {
                xy1s.Add(t.UniteZ());
            }
            List<XYZ> xy2s = new List<XYZ>();
            foreach (var t in d2)
            {
                xy2s.Add(t.UniteZ());
            }
            // The count check comes first, so lists of different length fail without any point
            // lookups.
            if (xy1s.Count == xy2s.Count)
            {
                // This is a membership test for each point, not a pairing of points. For example,
                // d1 {A, A, B} and d2 {A, B, B} have the same count, and every point of d2 is
                // found in d1, so the result is true.
                foreach (var t in xy2s)
                {
                    if (!xy1s.IsContains(t))
                    {
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }
            return res;
        }

        /// <summary>
        /// totalFireHydrantClasses are the source hydrants, viewPlan is the view they are copied
        /// from, and level is the target level. Results are appended to coypFireHydrantClasses;
        /// entries already in that list are left in place.
        /// </summary>
        public void CheckInstance(List<FireHydrantClass> totalFireHydrantClasses, ViewPlan viewPlan, Level level,
            ref List<FireHydrantClass> coypFireHydrantClasses)
        {
            // The whole loop sits in one try block. An exception on one hydrant therefore ends
            // processing of all later hydrants. Results already appended stay in the list, and the
            // exception message goes to cathMessage.
            try
            {
                // This view is the copy destination. Every collector below is also scoped to it,
                // so doors, walls, rooms and elevators are read only from this plan.
                ViewPlan basicViewPlan= level.GetViewPlan(document, null, "建筑建模平面");
                foreach (var t in totalFireHydrantClasses)
                {
                    Room copyRoom = null;

                    // The target room is the first of the source hydrant's vertically stacked
                    // rooms whose level matches the target level. If none matches, this hydrant
                    // is skipped and the loop moves on to the next one.
                    foreach (Room room in t.VerticalRooms)
                    {
                        if (room.Level.Id == level.Id)
                        {
                            copyRoom = room;
                            break;
                        }
                    }

                    if (copyRoom == null) continue;

                    // The copy is made and committed in its own transaction before the fit check.
                    // That way the new instance exists in the document, and the second transaction
                    // can delete it if the check fails.
                    List<ElementId> li = new List<ElementId> { t.familyInstance.Id };
                    FamilyInstance familyInstance = null;
                    using (Transaction transaction = new Transaction(document, "Transaction"))
                    {
                        transaction.Start();
                        transaction.HandleError();

                        // The view-to-view copy overload is used with no transform and no options.
                        // The first returned id is taken as the copied hydrant.
                        List<ElementId> dd = ElementTransformUtils.CopyElements(viewPlan, li, basicViewPlan, null, null)
                            .ToList();
                        familyInstance = document.GetElement(dd.First()) as FamilyInstance;
                        transaction.Commit();
                    }

                    // hydrantLines is the same list object as t.InstanceLines, not a new list. Any
                    // change SetCurvesZ makes to its contents is therefore also seen through t.
                    List<Line> hydrantLines = t.InstanceLines;
                    hydrantLines.SetCurvesZ(Z);

                    // The room boundary is merged and set to the same Z as the hydrant lines, so
                    // both line sets are compared at one height.
                    List<Curve> curves = copyRoom.GetCurve().MergeCollection();
                    curves.SetCurvesZ(Z);
                    FireHydrantUtil.IsAccordWith(curves, hydrantLines, out bool isAccordWith, out Line lineC);//计算消火栓的线是否符合余量，如果不符合重新计算
                    // On failure the copy is removed first. From here on, only a newly placed
                    // instance can end up in the result for this hydrant.
                    if (!isAccordWith)
                    {
                        using (Transaction transaction = new Transaction(document, "Delete"))
                        {
                            transaction.Start();
                            transaction.HandleError();
                            document.Delete(familyInstance.Id);
                            transaction.Commit();
                        }
                        //获取平面视图中的门
                        List<FamilyInstance> winAndDoors = document.GetFilter(winAndDoorsBuiltIns, basicViewPlan.Id).Cast<FamilyInstance>().ToList();
                        //获取平面视图中剪力墙
                        List<Wall> walls = document.GetFilter(structureWall, basicViewPlan.Id).Cast<Wall>().ToList();
                        // sh collects only the structural walls in this plan whose FUNCTION_PARAM
                        // is 1. It is the wall set passed to DarkInstance in both branches.
                        List<Wall> sh = new List<Wall>();
                        foreach (var wall in walls)
                        {
                            // Only walls whose FUNCTION_PARAM value is 1 (exterior) are collected
                            // into sh, which is then handed to DarkInstance.
                            if (wall.get_Parameter(BuiltInParameter.FUNCTION_PARAM).AsInteger() == 1)
                            {
                                sh.Add(wall);
                            }
                        }
                        //获取所有户型房间
                        List<Room> totalRooms = new FilteredElementCollector(document, basicViewPlan.Id)
                            .OfCategory(BuiltInCategory.OST_Rooms).Cast<Room>().ToList();
                        // A room is added only when it has a string "户型信息" parameter whose value
                        // is null. Rooms without that parameter, with another storage type, or
                        // with a value set are left out.
                        List<Room> housingRooms = new List<Room>();
                        foreach (var x in totalRooms)
                        {
                            Parameter hourseInfo = x.LookupParameter("户型信息");
                            if (hourseInfo != null)
                            {
                                if (hourseInfo.StorageType == StorageType.String)
                                {
                                    string householdRoomName = hourseInfo.AsString();
                                    if (householdRoomName == null)
                                    {
                                        housingRooms.Add(x);
                                    }
                                }
                            }

                        }

                        // publicRoomIds holds the ids of exactly the rooms in housingRooms, so
                        // both arguments describe the same set of rooms.
                        List<ElementId> publicRoomIds = new List<ElementId>();
                        housingRooms.ForEach(x => publicRoomIds.Add(x.Id));


                        //获取楼梯和电梯在平层中的所有实例
                        List<FamilyInstance> stairsAndLift = new FilteredElementCollector(document, basicViewPlan.Id)
                            .OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(x =>
                                x.Symbol.FamilyName.Contains("客梯") ||
                                x.Symbol.FamilyName.Contains("货梯") ||
                                x.Symbol.FamilyName.Contains("医梯") ||
                                x.Symbol.FamilyName.Contains("住宅梯")).ToList();
                        // hostIds holds the hosts of family instances whose family name contains
                        // one of the four elevator keywords. Instances without a host add nothing.
                        // The list is passed to the wall-entity builder and to every placement
                        // routine.
                        List<ElementId> hostIds = new List<ElementId>();
                        foreach (var instance in stairsAndLift)
                        {
                            if (instance.Host == null) continue;
                            hostIds.Add(instance.Host.Id);
                        }

                        // This is the source hydrant's point at height Z. It is the reference used
                        // to rank candidate walls by distance.
                        XYZ centerxyzBase = t.familyInstance.GetPoint().UniteZ(Z);
                        //获取风井上禁止放置消火栓的元素
                        List<ElementId> elementIds = new List<ElementId>();
                        // elementIds takes the key element of each entry returned for copyRoom.
                        // The same list is handed unchanged to every placement routine below.
                        foreach (var element in copyRoom.GetRoomElementAndCurve(document))
                        {
                            elementIds.Add(element.Key.Id);
                        }

                        // This starts as the source hydrant's flag. DarkInstance receives it by
                        // ref, and whatever value remains is written into the result.
                        bool isWellaceHydrant = t.IsWellPlacePipe;
                        FireHydrantClass hydrantClass = null;
                        // Rooms whose name contains "楼" get their wall entities from
                        // GetPlaceEntity and fall back to HalfSpaceOpen. All other rooms use
                        // FillRoomCurveAndWallEntity and fall back to BrightInstance.
                        if (copyRoom.GetName().Contains("楼"))
                        {
                            List<RoomCurveAndWallEntity> roomCurveAndWallEntities = GetPlaceEntity(copyRoom, level, winAndDoors, out Curve outCurve, out List<FamilyInstance> nowFurnitures, out List<RoomCurveAndWallEntity> removeEntitys);
                            // When GetPlaceEntity returns null, this hydrant is dropped entirely.
                            // Its copy has already been deleted and nothing is appended for it.
                            if (roomCurveAndWallEntities == null) continue;

                            Dictionary<RoomCurveAndWallEntity, double> roomCurveAndWallDistance = new Dictionary<RoomCurveAndWallEntity, double>();

                            // Each entity is entered at most once, using the first of its
                            // remaining curves that is longer than 700 mm. For example, with
                            // remaining curves of 500 mm and 900 mm, the distance from the 900 mm
                            // curve is stored. Entities with no such curve are never tried.
                            foreach (RoomCurveAndWallEntity entity in roomCurveAndWallEntities)
                            {
                                if (entity.RemainCurves != null && entity.RemainCurves.Count > 0)
                                {
                                    foreach (var curve in entity.RemainCurves)
                                    {
                                        if (curve.Length > 700.MmToFoot())
                                        {
                                            roomCurveAndWallDistance.Add(entity, curve.Distance(centerxyzBase));
                                            break;
                                        }
                                    }
                                }
                            }

                            // The entries are reordered by ascending distance, so the wall nearest
                            // the source hydrant is tried first.
                            roomCurveAndWallDistance = roomCurveAndWallDistance
                                .OrderBy(o => o.Value).ToDictionary(o => o.Key, p => p.Value);

                            // coverLines can only be set by HalfSpaceOpen here. When DarkInstance
                            // produces the instance, the result's InstanceLines stays null.
                            List<Line> coverLines = null;
                            foreach (var d in roomCurveAndWallDistance)
                            {
                                RoomCurveAndWallEntity roomCurveAndWallEntity = d.Key;
                                // DarkInstance is tried on the candidates in distance order, and
                                // the loop stops at the first one that yields an instance.
                                DarkInstance(roomCurveAndWallEntity, sh, ref hydrantClass, copyRoom, housingRooms,
                                    t.SingleOrDoube, publicRoomIds, hostIds, removeEntitys, elementIds, winAndDoors,
                                    t.FamilySymbol, ref isWellaceHydrant);
                                if (hydrantClass != null && hydrantClass.familyInstance!=null)
                                {
                                    break;
                                }
                            }

                            // The HalfSpaceOpen pass runs only when no candidate worked for
                            // DarkInstance. It walks the same ordered candidates again.
                            if (hydrantClass == null || hydrantClass.familyInstance == null)
                            {
                                foreach (var d in roomCurveAndWallDistance)
                                {
                                    RoomCurveAndWallEntity roomCurveAndWallEntity = d.Key;
                                    // The doors and their box lines are rebuilt for every
                                    // candidate from the same nowFurnitures list, so every
                                    // iteration receives the same obstacle lines.
                                    List<FamilyInstance> doors = copyRoom.GetDoors(nowFurnitures);
                                    List<Line> curve1s = new List<Line>();
                                    foreach (FamilyInstance familyInstance1 in doors)
                                    {
                                        curve1s.AddRange(familyInstance1.GetBoxLines(document));
                                    }
                                    curve1s.SetCurvesZ(Z);

                                    // farNeed starts as null for each candidate, so nothing
                                    // carries over from a failed attempt.
                                    XYZ farNeed = null;
                                    HalfSpaceOpen(roomCurveAndWallEntity, ref farNeed, t.symbolType, t.SingleOrDoube,
                                        ref coverLines, curve1s, t.FamilySymbol, outCurve, ref hydrantClass,
                                        removeEntitys, copyRoom, winAndDoors, hostIds, publicRoomIds, elementIds);
                                    if (hydrantClass != null && hydrantClass.familyInstance != null)
                                    {
                                        break;
                                    }
                                }
                            }



                            // In this branch IsFireFront is always set to false. The other branch
                            // copies it from the source hydrant.
                            if (hydrantClass != null && hydrantClass.familyInstance != null)
                            {
                                hydrantClass.InstanceRoom = copyRoom;
                                hydrantClass.symbolType = t.symbolType;
                                hydrantClass.IsFireFront = false;
                                hydrantClass.InstanceLines = coverLines;
                                hydrantClass.FamilySymbol = t.FamilySymbol;
                                hydrantClass.SingleOrDoube = t.SingleOrDoube;
                                hydrantClass.IsWellPlacePipe = isWellaceHydrant;
                                hydrantClass.Level = level;
                            }
                        }
                        else
                        {
                            // Here the doors and windows come from the plan-wide winAndDoors list.
                            // The door outlines, set to Z, are the obstacle lines used later by
                            // BrightInstance.
                            List<FamilyInstance> nowFurnitures = copyRoom.GetDoorWindows(winAndDoors);//获取门窗
                            List<FamilyInstance> doors = copyRoom.GetDoors(nowFurnitures);
                            List<Line> curve1s = new List<Line>();
                            foreach (FamilyInstance familyInstance1 in doors)
                            {
                                curve1s.AddRange(familyInstance1.GetBoxLines(document));
                            }
                            curve1s.SetCurvesZ(Z);
                            List<RoomCurveAndWallEntity> roomCurveAndWallEntities = FireHydrantUtil.FillRoomCurveAndWallEntity(document, copyRoom, nowFurnitures, hostIds, Z);
                            Dictionary<RoomCurveAndWallEntity, double> roomCurveAndWallDistance = new Dictionary<RoomCurveAndWallEntity, double>();

                            foreach (RoomCurveAndWallEntity entity in roomCurveAndWallEntities)
                            {
                                // Entities flagged liftOnWall are left out of the candidates in
                                // this branch only.
                                if (entity.liftOnWall) continue;
                                if (entity.RemainCurves != null && entity.RemainCurves.Count > 0)
                                {
                                    foreach (var curve in entity.RemainCurves)
                                    {
                                        if (curve.Length > 700.MmToFoot())
                                        {
                                            roomCurveAndWallDistance.Add(entity, curve.Distance(centerxyzBase));
                                            break;
                                        }
                                    }
                                }
                            }

                            roomCurveAndWallDistance = roomCurveAndWallDistance
                                .OrderBy(o => o.Value).ToDictionary(o => o.Key, p => p.Value);

                            List<Line> coverLines = null;
                            foreach (var d in roomCurveAndWallDistance)
                            {
                                RoomCurveAndWallEntity roomCurveAndWallEntity = d.Key;
                                // Unlike the "楼" branch, the full entity list is passed where that
                                // branch passes removeEntitys.
                                DarkInstance(roomCurveAndWallEntity, sh, ref hydrantClass, copyRoom, housingRooms,
                                    t.SingleOrDoube, publicRoomIds, hostIds, roomCurveAndWallEntities, elementIds,
                                    winAndDoors, t.FamilySymbol, ref isWellaceHydrant);
                                if (hydrantClass != null && hydrantClass.familyInstance != null)
                                {
                                    break;
                                }
                            }


                            if (hydrantClass == null || hydrantClass.familyInstance == null)
                            {
                                //查找有没有合适的墙进行挂墙
                                GetEntityBeAf(copyRoom, roomCurveAndWallEntities, out List<RoomCurveAndWallEntity> beforeEntitys,
                                    out List<RoomCurveAndWallEntity> afterEntitys);
                                // The after entities are appended to the before entities, so all
                                // before entities are tried first in BrightInstance.
                                beforeEntitys.AddRange(afterEntitys);

                                foreach (var before in beforeEntitys)
                                {
                                    // loca is reset to null for each entity, so a failed attempt
                                    // leaves no position behind.
                                    XYZ loca = null;
                                    BrightInstance(before, ref loca, t.symbolType, t.SingleOrDoube, ref coverLines, curve1s,
                                        t.FamilySymbol, ref hydrantClass, roomCurveAndWallEntities, copyRoom,
                                        winAndDoors, hostIds, publicRoomIds, elementIds, t.IsFireFront);
                                    if (hydrantClass != null && hydrantClass.familyInstance != null)
                                    {
                                        break;
                                    }
                                }
                            }

                            if (hydrantClass != null && hydrantClass.familyInstance != null)
                            {
                                hydrantClass.InstanceRoom = copyRoom;
                                hydrantClass.symbolType = t.symbolType;
                                hydrantClass.IsFireFront = t.IsFireFront;
                                hydrantClass.InstanceLines = coverLines;
                                hydrantClass.FamilySymbol = t.FamilySymbol;
                                hydrantClass.SingleOrDoube = t.SingleOrDoube;
                                hydrantClass.IsWellPlacePipe = isWellaceHydrant;
                                hydrantClass.Level = level;
                            }
                        }

                        // A result is appended whenever a FireHydrantClass object exists. It takes
                        // the source's Id, so each output entry carries the Id of the hydrant it
                        // came from.
                        if (hydrantClass != null)
                        {
                            hydrantClass.Id = t.Id;
                            coypFireHydrantClasses.Add(hydrantClass);
                        }


                    }
                    else
                    {
                        // The copy fits, so it is kept where it is and only its outline lines are
                        // gathered. When symbolType is set, the lines are the family's side lines
                        // drawn in the "大风_单双栓专用线" line style; otherwise they are the instance's
                        // box lines.
                        List<Line> copyLines = new List<Line>();
                        //如果消火栓不需要移动仅移动标记
                        if (t.symbolType)
                        {
                            List<string> lineStyleNames = new List<string> { "大风_单双栓专用线" };
                            copyLines = FireHydrantUtil.GetFamilySymbolSideLineByLineStyleName(document, familyInstance, lineStyleNames, "辅助线");
                        }
                        else
                        {
                            copyLines = familyInstance.GetBoxLines(document);
                        }

                        // The new entry points at the copied instance, the target room and the
                        // target level. All other properties are taken from the source hydrant.
                        FireHydrantClass hydrantClass = new FireHydrantClass(familyInstance, copyLines, t.symbolType,
                            copyRoom, t.VerticalRooms, t.PipeXyz, t.LoopingPipeXyz, t.IsFireFront, t.FamilySymbol,
                            t.SingleOrDoube, t.IsWellPlacePipe, level, t.IsTransfer);
                        hydrantClass.Id = t.Id;
                        coypFireHydrantClasses.Add(hydrantClass);
                    }


                }


            }
            catch (Exception e)
            {
                // Only the exception message is recorded. It reaches the debug log when
                // ExportMessage is called.
                cathMessage.AddLine(e.ExceptionMessage());
            }

        }
    }
}
