/*
 * Builds water-supply detail drawings from plan views in a Revit document. CreateLargeDrawing
 * first offers to delete earlier detail views. Then, for each unit name and plan-view id, it
 * duplicates the view, crops it to that unit's rooms and adds pipe handling, grid marks, a title
 * block, sleeve and solar-collector leader notes, pipe size tags and fixture positioning
 * dimensions. GetHouseTypeInformation groups rooms on each standard-level view by their unit and
 * house-type parameters, using GetDocUnitInformation, IsItStandard and ComparativeData, and keeps
 * a unit only when its house-type set differs from those already recorded for it. Most steps run
 * their own transactions and report through two out StringBuilders, one for exception text and one
 * for user messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using ObnoRex.RevitCommon.CoreClass;
using ObnoRex.RevitCommon.Entity.BuiltInCategoryExtend;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo.pojo;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Arch.GridUtil;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Arch.GridUtil.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Arch.HouseType;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Arch.SpaceRelation;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electrical;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.Windows;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.entity;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util;
using ObnoRex.ResidentialWaterMonomer.LargeDrawing.Entity;
using Color = Autodesk.Revit.DB.Color;
using MessageBox = System.Windows.MessageBox;


namespace ObnoRex.ResidentialWaterMonomer.LargeDrawing.Cmd
{
    /// <summary>
    ///     给水大样图
    /// </summary>
    public class WaterSupplyLargeDrawing
    {
        /// <summary>
        ///  获取房间为1的户型信息
        /// </summary>
        /// <param name="houseRooms"></param>
        /// <returns></returns>
        public static List<UnitType> GetHouseTypeInfo(List<UnitTypeSum> houseRooms)
        {
            // Collects, across every summary, the unit types whose id equals 1, keeping input
            // order; an empty input gives an empty list, and matches from several summaries are
            // all kept.
            List<UnitType> unitTypes = new List<UnitType>();
            foreach (var houseroom in houseRooms)
                foreach (var i in houseroom.unitTypes)
                    if (i.id.Equals(1))
                        unitTypes.Add(i);
            return unitTypes;
        }

        /// <summary>
        /// 创建大样图
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="UIDoc"></param>
        public static void CreateLargeDrawing(Document Doc, UIDocument UIDoc, ExternalCommandData commandData,
            Dictionary<string, List<int>> valuePairs, out StringBuilder cahtCreateLargeDrawing,
            out StringBuilder UserMessage)
        {
            // Both builders start empty, but each later step reassigns them through its own out
            // parameters. Only the checks after CopyView and CropView can stop the run, and each
            // later step's builders replace the ones written before them.
            UserMessage = new StringBuilder();
            cahtCreateLargeDrawing = new StringBuilder();
            //标注样式
            DimensionType dimensionType = Doc.DFDimensionType(out StringBuilder caht);
            //获取所有标准层平面视图
            List<ViewPlan> detailViews = Doc.GetElementsByClassAndCategory<ViewPlan>(BuiltInCategory.OST_Views)
                .Cast<ViewPlan>()
                .Where(x => x.Name.Contains("给水大样图"))
                .ToList();
            // Views matching the name pattern used below are earlier outputs of this method. The
            // else belongs to the MessageBox test: choosing Yes deletes them all in one
            // transaction, and choosing No leaves the method before anything is created. When none
            // exist, creation starts at once.
            if (detailViews.Count > 0)
                if (MessageBox.Show("云帆提示项目中存在给水大样图是否删除", "云帆提示", MessageBoxButton.YesNo,
                        MessageBoxImage.Error) == MessageBoxResult.Yes)
                    using (Transaction transaction = new Transaction(Doc, "删除"))
                    {
                        transaction.Start();
                        foreach (var i in detailViews) Doc.Delete(i.Id);
                        transaction.Commit();
                    }
                else
                    return;
            //按照单元情况复制生成大样图
            foreach (var item in valuePairs)
                for (var i = 0; i < item.Value.Count; i++)
                {
                    //获取视图
                    ViewPlan viewPlanNoWater = Doc.GetElement(new ElementId(item.Value[i])) as ViewPlan;
                    //重命名视图的名称
                    string viewName = "标准层" + viewPlanNoWater.GenLevel.Name + item.Key + "给水大样图";
                    //获取视图中的房间信息
                    List<Room> rooms = Doc.GetRooms(viewPlanNoWater);
                    //筛选出单元信息等于标准层大样图信息的单元信息
                    List<Room> roomsUnit = rooms.Where(x => x.GetParameter("单元信息").AsString() != null &&
                                                            x.GetParameter("单元信息").AsString().Equals(item.Key))
                        .ToList();
                    //复制视图并重命名
                    ViewPlan viewPlan = CopyView(Doc, UIDoc, roomsUnit, viewName, out cahtCreateLargeDrawing,
                        out UserMessage);
                    // Each key of valuePairs is a unit name and each int is a view element id,
                    // giving one detail view per pair; level "3F" with unit "1单元" yields
                    // "标准层3F1单元给水大样图". CopyView returns null after a failure, so the run stops
                    // here instead of passing null to the cropping step.
                    if (cahtCreateLargeDrawing.Length > 0) return;

                    //原本视图进行合理的裁剪
                    CropView(Doc, roomsUnit.Select(x => x.Id).ToList(), viewPlan, viewName, out cahtCreateLargeDrawing,
                        out UserMessage);
                    // An invalid crop shape only writes to UserMessage, so this check passes and
                    // the view continues uncropped; only an exception inside CropView ends the run
                    // here.
                    if (cahtCreateLargeDrawing.Length > 0) return;

                    //隐藏给排水管道,且生成管径标注
                    Dictionary<string, GraphicsStyle> dictionarys = new Dictionary<string, GraphicsStyle>();
                    // A new style dictionary is built for every view and handed by reference to
                    // the pipe utility together with the "Water-V" value.
                    PipeUtils.VPipeHideAndCreateDiameterDetailCurve(viewPlan, Doc, ref dictionarys, "Water-V");

                    //标注轴线 
                    List<Curve> curves = new List<Curve>();
                    // Grid marks use the dimension type fetched once before the loop; the error
                    // text returned in cathGrid is not inspected.
                    Doc.CretateGridMark(viewPlan, dimensionType, new List<LabelingLevelType>
                    {
                        LabelingLevelType.Grading_First,
                        LabelingLevelType.Grading_Second
                    }, out StringBuilder cathGrid);
                    // The crop boundary is read back after CropView. It is the padded rectangle
                    // when that shape was accepted, and the duplicated view's own crop otherwise.
                    // Its edges feed the title placement and the tagging step.
                    CurveLoop curveLoop = viewPlan.GetCropRegionShapeManager().GetCropShape().First();
                    curves = curveLoop.Where(x => x.IsEqual(x, 0.01)).ToList();
                    //图名标注
                    FigureNameAnnotation(Doc, curves, viewPlan, out cahtCreateLargeDrawing, out UserMessage);
                    //太阳能集热器及套管
                    SolarEnergyAndCasing(Doc, viewPlan, out cahtCreateLargeDrawing, out UserMessage);
                    //管道尺寸标注
                    CreateLabel(Doc, viewPlan, curves);
                    //定位及尺寸标注
                    PositioningAndSize(Doc, commandData, roomsUnit, viewPlan, out cahtCreateLargeDrawing);
                }
        }

        /// <summary>
        /// 获取户型信息的数量
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="viewPlans"></param>
        /// <returns></returns>
        public static Dictionary<int, List<UnitinformationEntity>>
            GetHouseTypeInformation(Document Doc, List<ViewPlan> viewPlans)
        {
            //视图对应单元信息的数量
            Dictionary<int, List<UnitinformationEntity>> keyValuePairs = new Dictionary<int, List<UnitinformationEntity>>();
            //获取所有的标准层
            Dictionary<string, List<Level>> keyValues = Doc.GetEntityLevels();
            //获取文档中的所有房间,户型为零的过滤掉
            List<Room> rooms = Doc.GetElementsByClassAndCategory<SpatialElement>(BuiltInCategory.OST_Rooms)
                .Cast<Room>()
                .Where(x => x.Area != 0).ToList();
            //获取项目中所有的单元信息
            List<string> docUnits = GetDocUnitInformation(rooms);
            //遍历标准线
            foreach (var keyValue in keyValues)
            {
                //遍历所有的视图
                ViewPlan viewPlan = keyValue.Value.First().GetViewPlan(Doc, viewPlans);
                // Each standard-level group is represented by the plan view of its first level
                // found in viewPlans; groups with no such view, or whose view's level lies below
                // elevation zero, are skipped.
                if (viewPlan == null || viewPlan.GenLevel.Elevation < 0) continue;
                // Holds one entry per unit accepted on this view; the list is stored only when it
                // ends up non-empty.
                List<UnitinformationEntity> unitinformationEntities = new List<UnitinformationEntity>();
                //获取每个视图中的房间
                List<Room> roomsViewPlan = Doc.GetElementsByClassAndCategory<SpatialElement>(BuiltInCategory.OST_Rooms,
                    viewPlan.Id).Cast<Room>().ToList();
                //遍历文档中的单元信息
                foreach (var Unit in docUnits)
                {
                    // The entry's name and view are filled before the unit is tested, but the
                    // entry is added only after it passes the checks below.
                    UnitinformationEntity unitinformationEntity = new UnitinformationEntity();
                    unitinformationEntity.Nmae = Unit;
                    unitinformationEntity.ViewPlan = viewPlan;
                    //户型及数量
                    Dictionary<string, List<Room>> unitTypeCountings = new Dictionary<string, List<Room>>();
                    //单元中的对应的房间信息
                    List<Room> roomsUnit = roomsViewPlan.Where(x =>
                        x.GetParameter("单元信息").AsString() != null && x.GetParameter("单元信息").AsString().Equals(Unit))
                        .ToList();
                    // Groups the unit's rooms by their "户型信息" value, with rooms lacking one going
                    // under "公区". Rooms with A, A, B and one null give A with 2 rooms, B with 1
                    // and 公区 with 1.
                    foreach (var v in roomsUnit)
                        if (v.GetParameter("户型信息").AsString() == null)
                        {
                            if (unitTypeCountings.ContainsKey("公区"))
                                unitTypeCountings["公区"].Add(v);
                            else
                                unitTypeCountings.Add("公区", new List<Room> { v });
                        }
                        else
                        {
                            if (unitTypeCountings.ContainsKey(v.GetParameter("户型信息").AsString()))
                                unitTypeCountings[v.GetParameter("户型信息").AsString()].Add(v);
                            else
                                unitTypeCountings.Add(v.GetParameter("户型信息").AsString(), new List<Room> { v });
                        }

                    //获取单元中除公区之外的户型
                    List<string> names = new List<string>();
                    // The 公区 key is left out, so a unit whose rooms are all public area yields no
                    // names and is skipped at the next check.
                    foreach (var i in unitTypeCountings.Keys)
                        if (i.Equals("公区"))
                            continue;
                        else
                            names.Add(i);

                    if (names.Count == 0) continue;
                    //将满足条件房间放到
                    bool isItStandard = IsItStandard(Unit, unitTypeCountings, keyValuePairs);
                    // The comparison sees only entries accepted on earlier views, because this
                    // view's list is added to keyValuePairs after its own loop finishes; the first
                    // view that contains a unit therefore always accepts it.
                    if (!isItStandard) continue;
                    unitinformationEntity.UnitType_Rooms = unitTypeCountings;
                    // The count is at least one here, since the name check above already required
                    // a non-public key.
                    if (unitTypeCountings.Count > 0)
                        unitinformationEntities.Add(unitinformationEntity);
                }

                // Entries are keyed by the view element's IntegerValue; views with no accepted
                // unit are left out of the result.
                if (unitinformationEntities.Count > 0)
                    keyValuePairs.Add(viewPlan.Id.IntegerValue, unitinformationEntities);
            }

            return keyValuePairs;
        }

        /// <summary>
        /// 获取文档中单元信息
        /// </summary>
        /// <param name="windShafts"></param>
        /// <returns></returns>
        public static List<string> GetDocUnitInformation(List<Room> windShafts)
        {
            //存储文档中单元信息
            List<string> UnitsNames = new List<string>();
            // Walks the rooms in order and keeps the first occurrence of each "单元信息" value that
            // contains "单元"; rooms without a value and values lacking that text are ignored. For
            // example, "1单元", "1单元", "A区", "2单元" give ["1单元", "2单元"].
            foreach (var windShaft in windShafts)
            {
                //获取房间中“单元信息”参数
                Parameter parameter = windShaft.GetParameter("单元信息");
                //判断房间中是否存在“单元信息”参数
                if (!parameter.HasValue) continue;
                //将房间中“单元信息”参数为字符串赋值
                string str = parameter.AsString();
                //判断当前房间中的“单元信息”参数是否存在“UnitsNames”中，不存在添加到“UnitsNames”中
                if (!UnitsNames.Contains(str) && str.Contains("单元"))
                    UnitsNames.Add(str);
                else continue;
            }

            // Order follows first appearance in the room list; the result can be empty.
            return UnitsNames;
        }

        /// <summary>
        /// 是否满足标准层一样
        /// </summary>
        /// <param name="UnitName">单元名称</param>
        /// <param name="keyValuePairs">每个单元的户型及数量</param>
        /// <param name="viewEntities">满足条件的单元</param>
        /// <returns></returns>
        public static bool IsItStandard(string UnitName, Dictionary<string, List<Room>> keyValuePairs,
            Dictionary<int, List<UnitinformationEntity>> viewEntities)
        {
            //取出当前单元的户型
            List<string> name2 = new List<string>();
            // Collects this unit's house-type names on the current view, leaving out 公区.
            foreach (var i in keyValuePairs.Keys)
                if (i.Equals("公区"))
                    continue;
                else
                    name2.Add(i);
            //遍历满足单元中每层的户型
            foreach (var viewEntity in viewEntities.Values)
                foreach (var i in viewEntity)
                {
                    // Only entries recorded earlier under the same unit name are compared; entries
                    // of other units are passed over.
                    if (i.Nmae != UnitName) continue;
                    //获取单元中的即户型
                    List<string> names = new List<string>();
                    // An earlier entry of this unit with no non-public types makes the unit fail
                    // at once.
                    foreach (var v in i.UnitType_Rooms.Keys)
                        if (v.Equals("公区"))
                            continue;
                        else
                            names.Add(v);
                    //进行对比
                    if (names.Count == 0)
                        return false;
                    // ComparativeData returns true when the two name sets differ, and a match with
                    // any earlier entry rejects the unit. A unit is therefore accepted only when
                    // its set differs from every recorded one: {A,B} after {A,B} is rejected,
                    // while {A,C} after {A,B} is accepted.
                    bool isNoEqual = ComparativeData(name2, names);
                    //如果数据相同返回false
                    if (!isNoEqual)
                        return false;
                }

            // Reached when no earlier entry of this unit matched, including when there were none.
            return true;
        }

        /// <summary>
        /// 对比两个户型数量,或者户型类型
        /// </summary>
        /// <param name="name"></param>
        /// <param name="name2"></param>
        /// <returns></returns>
        public static bool ComparativeData(List<string> name, List<string> name2)
        {
            //定义第二个字典中是否有第一个字典中对应的数据
            bool isHasEqual = false;
            // Different counts mean the lists cannot match, so true is returned without comparing
            // names, e.g. [A] against [A,B].
            if (name.Count != name2.Count) return true;
            //遍历第一个字典
            foreach (var str1 in name)
                //判断当前户型在第二个字典
                if (!name2.Contains(str1))
                {
                    // With equal counts, any name of the first list missing from the second marks
                    // a difference. Order is ignored, so [A,B] against [B,A] finds none and
                    // returns false.
                    isHasEqual = true;
                    break;
                }

            //true数据不一致
            return isHasEqual;
        }

        /// <summary>
        /// 图名标注
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="curves"></param>
        /// <param name="viewPlan"></param>
        /// <param name="cath"></param>
        /// <param name="UserMessage"></param>
        public static void FigureNameAnnotation(Document Doc, List<Curve> curves, ViewPlan viewPlan, out StringBuilder cath, out StringBuilder UserMessage)
        {
            // Both builders start empty. Any exception inside the try writes both messages and
            // leaves the title missing or only partly set.
            cath = new StringBuilder();
            UserMessage = new StringBuilder();
            try
            {
                //加载标准层图名标注族
                // 获取族
                string fm = null;
                // The title family file is read from a fixed subfolder under the program path.
                fm = BPath.ProgramPath + "\\FamilyLib\\2018\\WaterHeater\\DF-图名标注.rfa";
                Family family = Doc.Load("DF-图名标注", fm, out StringBuilder ErrorMessages);
                FamilySymbol familySymbol =
                    Doc.GetElement(family.GetFamilySymbolIds().First()) as FamilySymbol;
                //以视图第一条线为例
                List<Line> curvesX = new List<Line>();
                // Keeps the caller's crop-boundary edges whose direction matches the X axis within
                // 0.01.
                foreach (Curve curve in curves)
                    if (curve.GetLine().Direction.GetNormal().IsVectorsEqual(XYZ.BasisX, false, 0.01))
                    {
                        curvesX.Add(curve.GetLine());
                    }

                // Sorting by the Y of the point GetEvaluate returns puts the lowest horizontal
                // edge first. With no horizontal edge, the index below throws and the catch
                // reports it.
                curvesX = curvesX.OrderBy(x => x.GetEvaluate().Y).ToList();
                //偏移标注
                XYZ xyz = curvesX[0].GetEvaluate();
                // The insertion point is moved 10 units in the negative Y direction from that
                // edge.
                xyz = xyz.GetExtendPoint(new XYZ(0, -1, 0), 10);
                //创建标准层二维元素
                FamilyInstance instance = null;
                using (Transaction transaction = new Transaction(Doc, "放置图名标注"))
                {
                    transaction.Start();
                    // The instance is placed in Doc.ActiveView rather than in viewPlan; CopyView
                    // sets UIDoc.ActiveView to the new copy before this step runs.
                    instance = Doc.Create.NewFamilyInstance(xyz, familySymbol, Doc.ActiveView);
                    transaction.Commit();
                }

                //赋值标准层名
                string name = viewPlan.GetParameter(BuiltInParameter.VIEW_NAME).AsString();
                string scale = "1:50";
                // The title line length is 5 mm per character of the name plus 5 mm per character
                // of the scale text. A 12-character name with "1:50" gives 12*5 + 4*5 = 80 mm,
                // converted to feet when set.
                double length = name.Length * 5 + scale.Length * 5;
                //修改图名标准
                using (Transaction transaction = new Transaction(Doc, "修改"))
                {
                    transaction.Start();
                    // Name, scale, annotation type, line length and colour are set in a second
                    // transaction once the instance exists; each named parameter must exist on the
                    // loaded family or First throws.
                    instance.GetParameters("图名").First().Set(name);
                    instance.GetParameters("比例").First().Set("1:50");
                    instance.GetParameters("标注类型").First().Set(0);
                    instance.GetParameter("线长").Set(length.MmToFoot());
                    instance.Id.SetColor(new Color(0, 238, 0), Doc.ActiveView);
                    transaction.Commit();
                }
            }
            catch (Exception ers)
            {
                cath.AddLine(ers.ExceptionMessage());
                UserMessage.AddLine("图名标注失败");
                return;
            }
        }
        /// <summary>
        /// 复制视图
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="rooms"></param>
        /// <param name="name"></param>
        /// <param name="caht"></param>
        /// <param name="UserMessage"></param>
        /// <returns></returns>
        public static ViewPlan CopyView(Document Doc, UIDocument UIDoc, List<Room> rooms, string name, out StringBuilder caht, out StringBuilder UserMessage)
        {
            // Stays null when duplication fails; the caller then stops on the error text.
            ViewPlan viewPlan = null;
            //用于存储房间对应的视图
            caht = new StringBuilder();
            UserMessage = new StringBuilder();
            try
            {
                //获取第一个房间的对应视图
                View view = rooms.First().GetViewPlan(Doc, null, "给排水出图");
                //在“事务组”中修改视图的属性
                using (TransactionGroup transaction = new TransactionGroup(Doc, "创建"))
                {
                    // The group holds the three transactions below, and Assimilate at the end
                    // merges them into one undo entry.
                    transaction.Start();
                    //复制视图
                    using (Transaction transaction1 = new Transaction(Doc, "复制"))
                    {
                        transaction1.Start();
                        transaction1.HandleError();
                        //复制视图
                        ElementId elementId = view.Duplicate(ViewDuplicateOption.Duplicate);
                        viewPlan = Doc.GetElement(elementId) as ViewPlan;
                        viewPlan.Name = name;
                        //开启视图裁剪及裁剪区域可见
                        viewPlan.get_Parameter(BuiltInParameter.VIEWER_CROP_REGION).Set(1);
                        viewPlan.get_Parameter(BuiltInParameter.VIEWER_CROP_REGION_VISIBLE).Set(1);
                        viewPlan.GetParameter(BuiltInParameter.VIEWER_VOLUME_OF_INTEREST_CROP).Set(ElementId.InvalidElementId);
                        transaction1.Commit();
                    }

                    //在“事务”中修改视图的属性
                    using (Transaction transaction1 = new Transaction(Doc, "修改"))
                    {
                        // Sets wireframe display, a 1:50 scale, coarse detail and the annotation
                        // visibility value on the copy.
                        transaction1.Start();
                        transaction1.HandleError();
                        // 修改视觉样式
                        viewPlan.DisplayStyle = DisplayStyle.Wireframe;
                        // 修改视图比例
                        viewPlan.Scale = 50;
                        // 修改精细度
                        viewPlan.DetailLevel = ViewDetailLevel.Coarse;
                        //将视图"可见性/图形替换"选项卡“直接-录制”类别的注释类别选项组下的“尺寸标注”“文字”“标记”全部勾选为false
                        viewPlan.GetParameter(BuiltInParameter.VIS_GRAPHICS_ANNO).Set(16);

                        transaction1.Commit();
                    }

                    //在“事务”中修改视图的属性
                    using (Transaction transaction1 = new Transaction(Doc, "修改样板"))
                    {
                        transaction1.Start();
                        // These browser-organisation parameters must exist on the view, or First
                        // throws; the values file the copy under the drainage design and output
                        // groups.
                        Parameter viewFather = viewPlan.GetParameters("视图-父").First();
                        Parameter viewSon = viewPlan.GetParameters("视图-子").First();
                        Parameter sonNode = viewPlan.GetParameters("子节点").First();
                        viewFather.Set("03给排水设计");
                        viewSon.Set("02出图");
                        sonNode.Set("03给排水专业");

                        transaction1.Commit();
                    }

                    transaction.Assimilate();
                }

                // Later steps place detail lines, titles and text in Doc.ActiveView, so the copy
                // is made the active view here.
                UIDoc.ActiveView = viewPlan;
            }
            catch (Exception ex)
            {
                caht.AddLine(ex.ExceptionMessage());
                // The message names the first room's house type, which is blank when there are no
                // rooms.
                UserMessage.AddLine($"视图复制错误,{ rooms.FirstOrDefault()?.GetParameter("户型信息")?.AsString()}" + "大样图创建失败");
            }

            return viewPlan;
        }

        /// <summary>
        ///   裁剪的包围盒生成正方形
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="elementIds"></param>
        /// <param name="viewPlan"></param>
        /// <param name="name"></param>
        /// <param name="caht"></param>
        /// <param name="UserMessage"></param>
        public static void CropView(Document Doc, List<ElementId> elementIds, ViewPlan viewPlan, string name, out StringBuilder caht, out StringBuilder UserMessage)
        {
            // Filled inside the inner transaction and still used after the rollback, because the
            // lines are plain geometry rather than document elements.
            List<Curve> curves = new List<Curve>();
            caht = new StringBuilder();
            UserMessage = new StringBuilder();
            try
            {
                using (TransactionGroup transaction = new TransactionGroup(Doc, "剖切"))
                {
                    transaction.Start();
                    using (Transaction transaction1 = new Transaction(Doc, "创建"))
                    {
                        transaction1.Start();
                        transaction1.HandleError();
                        // The rooms are grouped only to get one bounding box for all of them in
                        // this view; the rollback below undoes the group.
                        Group group = Doc.Create.NewGroup(elementIds);
                        //获取组的包围盒
                        BoundingBoxXYZ boundingBoxXYZ = group.get_BoundingBox(viewPlan);
                        // Z is set to 0 on both corners so the rectangle lies flat.
                        XYZ max = boundingBoxXYZ.Max.UniteZ(0);
                        XYZ min = boundingBoxXYZ.Min.UniteZ(0);
                        // These complete the rectangle: max is the top-right corner, point3
                        // bottom-right, min bottom-left and point4 top-left.
                        XYZ point3 = new XYZ(max.X, min.Y, 0);
                        XYZ point4 = new XYZ(min.X, max.Y, 0);
                        //生成四条边
                        Line curve1 = Line.CreateBound(max, point3);
                        Line curve2 = Line.CreateBound(point3, min);
                        Line curve3 = Line.CreateBound(min, point4);
                        Line curve4 = Line.CreateBound(point4, max);
                        Line curve5 = Line.CreateBound(max, min);
                        // Each vector points from the rectangle's centre toward its projection on
                        // one edge: vector1 toward the right edge, vector2 the left, vector3 the
                        // top and vector4 the bottom.
                        XYZ xyz = curve5.GetEvaluate();
                        XYZ vector1 = xyz.GetVector(xyz.GetProject(curve1));
                        XYZ vector2 = xyz.GetVector(xyz.GetProject(curve3));
                        XYZ vector3 = xyz.GetVector(xyz.GetProject(curve4));
                        XYZ vector4 = xyz.GetVector(xyz.GetProject(curve2));
                        // Corners are pushed outward 0.5 on the left, right and top and 2.5 on the
                        // bottom, so a box from (0,0) to (20,10) becomes (-0.5,-2.5) to
                        // (20.5,10.5).
                        max = max.GetExtendPoint(vector1, 0.5);
                        max = max.GetExtendPoint(vector3, 0.5);
                        point3 = point3.GetExtendPoint(vector1, 0.5);
                        point3 = point3.GetExtendPoint(vector4, 2.5);
                        min = min.GetExtendPoint(vector2, 0.5);
                        min = min.GetExtendPoint(vector4, 2.5);
                        point4 = point4.GetExtendPoint(vector2, 0.5);
                        point4 = point4.GetExtendPoint(vector3, 0.5);
                        // The edges are rebuilt end to end in corner order, which CurveLoop.Create
                        // needs to form a closed loop.
                        curve1 = Line.CreateBound(max, point3);
                        curve2 = Line.CreateBound(point3, min);
                        curve3 = Line.CreateBound(min, point4);
                        curve4 = Line.CreateBound(point4, max);
                        curves.Add(curve1);
                        curves.Add(curve2);
                        curves.Add(curve3);
                        curves.Add(curve4);

                        transaction1.Commit();
                    }

                    //还原视图
                    transaction.RollBack();
                }

                //裁剪视图
                CurveLoop points = CurveLoop.Create(curves);
                ViewCropRegionShapeManager viewCropRegionShapeManager =
                    viewPlan.GetCropRegionShapeManager();
                // An invalid shape keeps the view's existing crop and adds only a user message,
                // not error text.
                bool isValidView =
                    viewCropRegionShapeManager.IsCropRegionShapeValid(points);
                // 裁剪视图
                if (isValidView)
                    using (Transaction transaction1 = new Transaction(Doc, "剖切生成"))
                    {
                        transaction1.Start();
                        transaction1.HandleError();
                        viewCropRegionShapeManager.SetCropShape(points);
                        // The crop region is hidden through both the built-in parameter and the
                        // named parameter once the shape is set.
                        viewPlan.GetParameter(BuiltInParameter.VIEWER_CROP_REGION_VISIBLE).Set(0);
                        viewPlan.GetParameter("裁剪区域可见").Set(0);
                        transaction1.Commit();
                    }
                else
                    //其他户型不满足标准层
                    UserMessage.AddLine("当前视图不满足视图裁剪");
            }
            catch (Exception ex)
            {
                caht.AddLine(ex.ExceptionMessage());
                UserMessage.AddLine($"当前视图裁剪错误,{name}" + "大样图创建失败");
            }
        }

        /// <summary>
        /// 隐藏管道
        /// </summary>
        /// <param name="Doc">文档</param>
        /// <param name="viewPlan">视图</param>
        /// <param name="ErrorMessage">错误字符</param>
        /// <param name="UserMessage">提示字符</param>
        /// <returns></returns>
        public static bool HiddenPipe(Document Doc, ViewPlan viewPlan, out StringBuilder ErrorMessage, out StringBuilder UserMessage)
        {
            // Returns true when collecting and hiding finish, even if nothing matched; any
            // exception returns false with both messages.
            ErrorMessage = new StringBuilder();
            UserMessage = new StringBuilder();
            try
            {
                //收集视图中需要隐藏的管道及管件
                List<ElementId> allFamilyInstances = new List<ElementId>();
                //获取平面图所有的管道(非立管)
                List<Pipe> pipes = Doc.GetElementsByClassAndCategory<Pipe>(BuiltInCategory.OST_PipeCurves,
                        viewPlan.Id)
                    .Where(x => !x.GetCurve().GetLine().Direction.GetNormal().IsVectorsEqual(XYZ.BasisZ, false, 0.01))
                    .ToList();
                //遍历每个管道
                foreach (var pipe in pipes)
                {
                    //获取当前管道的系统类型
                    string systemType = pipe.GetParameter("系统类型").AsValueString();
                    //判断当前管道系统类型是否满足要求
                    if (systemType.Contains("WS污水") || systemType.Contains("WS废水"))
                    {
                        // Only non-vertical pipes whose system-type text contains WS污水 or WS废水 are
                        // collected for hiding.
                        allFamilyInstances.Add(pipe.Id);
                    }
                }

                //获取视图中的所有族类型是否存在弯头和三通
                List<FamilyInstance> familyInstances = Doc.GetElementsByClassAndCategory<FamilyInstance>(
                    BuiltInCategory.OST_PipeFitting,
                    Doc.ActiveView.Id).Where(x =>
                    x.Symbol.FamilyName.Contains("弯头") || x.Symbol.FamilyName.Contains("三通")).ToList();
                //遍历每个族类型
                foreach (var familyInstance in familyInstances)
                {
                    //获取所有的连接件
                    List<Connector> connectors = familyInstance.MEPModel.ConnectorManager.Connectors.Cast<Connector>()
                        .ToList();
                    // Elbow and tee fittings come from Doc.ActiveView, not viewPlan. One Sanitary
                    // connector is enough to hide a fitting, and the break keeps its id from being
                    // added twice.
                    foreach (var connector in connectors)
                        if (connector.PipeSystemType == PipeSystemType.Sanitary)
                        {
                            allFamilyInstances.Add(familyInstance.Id);
                            break;
                        }
                }

                //隐藏元素
                if (allFamilyInstances.Count > 0)
                    using (Transaction transaction = new Transaction(Doc, "隐藏"))
                    {
                        // The transaction runs only when something was collected.
                        transaction.Start();
                        viewPlan.HideElements(allFamilyInstances);
                        transaction.Commit();
                    }
                return true;
            }
            catch (Exception ex)
            {
                UserMessage.AddLine("管道隐藏失败");
                ErrorMessage.AddLine(ex.ExceptionMessage());
                return false;
            }
        }

        /// <summary>
        /// 创建轴网标注
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="viewPlan"></param>
        /// <param name="dimensionType"></param>
        public static void GridsLable(Document Doc, ViewPlan viewPlan, DimensionType dimensionType, out List<Curve> curvess)
        {
            // curvess is pointed at the list filled below, so the caller receives the annotation
            // crop edges.
            curvess = new List<Curve>();
            //获取所有竖向轴网线
            List<Grid> allGrids = Doc.GetElementsByClassAndCategory<Grid>(BuiltInCategory.OST_Grids, viewPlan.Id);
            // Grids are split into groups of parallel lines, one group per direction.
            List<List<Grid>> grids = GridGrouping(allGrids);
            //视图裁剪的多边形线
            CurveLoop curveLoop = viewPlan.GetCropRegionShapeManager().GetAnnotationCropShape();
            List<Curve> curves = new List<Curve>();
            curvess = curves;
            foreach (var curve in curveLoop)
            {
                curves.Add(curve);
            }
            Dictionary<XYZ, List<Curve>> keyValuePairs = new Dictionary<XYZ, List<Curve>>();
            // Opposite crop edges 0 and 2, and 1 and 3, are paired under their direction, which
            // expects a four-edge loop.
            keyValuePairs.Add(curves[0].GetLine().Direction.GetNormal(), new List<Curve>() { curves[0], curves[2] });
            keyValuePairs.Add(curves[1].GetLine().Direction.GetNormal(), new List<Curve>() { curves[1], curves[3] });
            foreach (var parallelGrids in grids)
            {
                Line lX = null;
                Line lY = null;
                // A grid group parallel to the first edge pair is measured on the second pair,
                // which the grids cross, and the reverse holds for the other pair; lX and lY are
                // the two opposite edges.
                if (keyValuePairs.FirstOrDefault().Key.IsVectorsEqual(parallelGrids
                        .FirstOrDefault().Curve.GetLine().Direction.GetNormal(), false, 0.01))
                {
                    lX = keyValuePairs.Last().Value.FirstOrDefault().GetLine();
                    lY = keyValuePairs.Last().Value.Last().GetLine();
                }
                if (keyValuePairs.Last().Key.IsVectorsEqual(parallelGrids
                       .FirstOrDefault().Curve.GetLine().Direction.GetNormal(), false, 0.01))
                {
                    lX = keyValuePairs.FirstOrDefault().Value.FirstOrDefault().GetLine();
                    lY = keyValuePairs.FirstOrDefault().Value.Last().GetLine();
                }
                Dictionary<XYZ, Grid> keyValues = new Dictionary<XYZ, Grid>();
                Dictionary<XYZ, Grid> keyValues1 = new Dictionary<XYZ, Grid>();
                foreach (var el in parallelGrids)
                {
                    // A grid that does not cross an edge is left out of that edge's dimension.
                    XYZ xyzX = el.Curve.GetLine().GetIntersectionPoint(lX);
                    if (xyzX != null)
                    {
                        keyValues.Add(xyzX, el);
                    }
                    XYZ xyzX1 = el.Curve.GetLine().GetIntersectionPoint(lY);
                    if (xyzX1 != null)
                    {
                        keyValues1.Add(xyzX1, el);
                    }
                }
                // Sorting by rounded X, then Y, orders the grids along the edge; for grids
                // crossing a vertical edge X ties and Y decides.
                keyValues = keyValues.OrderBy(x => Math.Round(x.Key.X, 4)).ThenBy(x => Math.Round(x.Key.Y, 4)).ToDictionary(x => x.Key, v => v.Value);
                keyValues1 = keyValues1.OrderBy(x => Math.Round(x.Key.X, 4)).ThenBy(x => Math.Round(x.Key.Y, 4)).ToDictionary(x => x.Key, v => v.Value);
                ReferenceArray referenceArray = new ReferenceArray();
                // The first tier spans only the outermost two grids, giving the overall length.
                referenceArray.Append(new Reference(keyValues.First().Value));
                referenceArray.Append(new Reference(keyValues.Last().Value));
                ReferenceArray referenceArray1 = new ReferenceArray();
                referenceArray1.Append(new Reference(keyValues1.First().Value));
                referenceArray1.Append(new Reference(keyValues1.Last().Value));
                Line line = null;
                Line line1 = null;
                using (Transaction transaction = new Transaction(Doc, "一级标注"))
                {
                    transaction.Start();
                    transaction.HandleError();
                    // Each line is offset away from the opposite edge, along the vector from lY's
                    // GetEvaluate point to lX's, by 2.0.FootToMm().
                    line = lX.OffsetCurve(lY.GetEvaluate().GetVector(lX.GetEvaluate()), 2.0.FootToMm()).GetLine();
                    line1 = lY.OffsetCurve(lX.GetEvaluate().GetVector(lY.GetEvaluate()), 2.0.FootToMm()).GetLine();
                    Dimension dimension1 = Doc.Create.NewDimension(viewPlan, line, referenceArray, dimensionType);
                    dimension1.get_Parameter(BuiltInParameter.DIM_STYLE_OVERRIDE_CENTER_LINE).Set(0);
                    Dimension dimension2 = Doc.Create.NewDimension(viewPlan, line1, referenceArray1, dimensionType);
                    dimension2.get_Parameter(BuiltInParameter.DIM_STYLE_OVERRIDE_CENTER_LINE).Set(0);
                    transaction.Commit();
                }
                // The arrays are cleared and refilled with every grid in sorted order for the
                // second tier.
                referenceArray.Clear();
                referenceArray1.Clear();
                foreach (var i in keyValues.Values)
                {
                    referenceArray.Append(new Reference(i));
                }
                foreach (var i in keyValues1.Values)
                {
                    referenceArray1.Append(new Reference(i));
                }
                using (Transaction transaction = new Transaction(Doc, "一级标注"))
                {
                    transaction.Start();
                    transaction.HandleError();
                    // The second tier moves the lines a further 1.0.FootToMm() outward from the
                    // first.
                    line = line.OffsetCurve(lY.GetEvaluate().GetVector(lX.GetEvaluate()), 1.0.FootToMm()).GetLine();
                    line1 = line1.OffsetCurve(lX.GetEvaluate().GetVector(lY.GetEvaluate()), 1.0.FootToMm()).GetLine();
                    Dimension dimension1 = Doc.Create.NewDimension(viewPlan, line, referenceArray, dimensionType);
                    dimension1.get_Parameter(BuiltInParameter.DIM_STYLE_OVERRIDE_CENTER_LINE).Set(0);
                    Dimension dimension2 = Doc.Create.NewDimension(viewPlan, line1, referenceArray1, dimensionType);
                    dimension2.get_Parameter(BuiltInParameter.DIM_STYLE_OVERRIDE_CENTER_LINE).Set(0);
                    transaction.Commit();
                }
            }
        }
        /// <summary>
        /// 轴网分组
        /// </summary>
        /// <param name="allGrids"></param>
        /// <returns></returns>
        public static List<List<Grid>> GridGrouping(List<Grid> allGrids)
        {
            // Each pass takes the first remaining grid and all grids parallel to it, then removes
            // them from allGrids. Resetting i to -1 restarts at index 0, and the loop ends when
            // allGrids is empty, which also empties the caller's list. Vertical A, horizontal B
            // and vertical C give [[A,C],[B]].
            List<List<Grid>> lists = new List<List<Grid>>();
            for (int i = 0; i < allGrids.Count; i++)
            {
                Grid grid = allGrids[i];
                List<Grid> parallelGrids = new List<Grid>()
                    {
                        grid
                    };
                for (int v = 0; v < allGrids.Count; v++)
                {
                    if (i == v) continue;
                    Grid grid1 = allGrids[v];
                    if (grid.Curve.GetLine().IsParallel(grid1.Curve.GetLine()))
                    {
                        parallelGrids.Add(grid1);
                    }
                }
                lists.Add(parallelGrids);
                foreach (var i1 in parallelGrids)
                {
                    allGrids.Remove(i1);
                }
                i = -1;
            }
            return lists;
        }
        /// <summary>
        /// 太阳能集热器及套管
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="viewPlan"></param>
        public static void SolarEnergyAndCasing(Document Doc, ViewPlan viewPlan, out StringBuilder ErrorMessage, out StringBuilder UserMessage)
        {
            UserMessage = new StringBuilder();
            ErrorMessage = new StringBuilder();
            //收集所有套管
            List<FamilyInstance> familyInstances1 = Doc.GetElementsByClassAndCategory<FamilyInstance>(BuiltInCategory.OST_PipeAccessory, viewPlan.Id).Where(x => x.Symbol.FamilyName.Contains("套管")).ToList();
            //收集所有太阳能集热器
            List<FamilyInstance> familyInstances2 = Doc.GetElementsByClassAndCategory<FamilyInstance>(BuiltInCategory.OST_MechanicalEquipment, viewPlan.Id).Where(x => x.Symbol.FamilyName.Contains("集热器")).ToList();
            //标注样式
            TextNoteType textNoteType = Doc.DFTextNode(out StringBuilder caht, 2, FontType.Black_宋体);
            // Water tanks are looked up among electrical equipment in the view; only the first is
            // used below.
            List<FamilyInstance> familyInstancesWaterTank = Doc.GetElementsByClassAndCategory<FamilyInstance>(BuiltInCategory.OST_ElectricalEquipment, viewPlan.Id)
                  .Where(x => x.Symbol.FamilyName.Contains("水箱")).ToList();
            // Each sleeve has its own try, so a failure writes both messages and the next sleeve
            // still runs.
            foreach (var familyInstance1 in familyInstances1)
            {
                try
                {
                    //套管位置
                    XYZ CasingPoint = familyInstance1.GetPoint();
                    //套管文字内容
                    string casingString = "预留φ" + familyInstance1.GetParameter("直径").AsValueString() + "PVC套管，套管内高外低";
                    //套管高度
                    string heightString = "管中高度距阳台完成面" + familyInstance1.GetParameter("立面").AsValueString() + "mm";
                    //距离最近的集热器
                    familyInstances2 = familyInstances2.OrderBy(x => x.GetPoint().UniteZ(0).DistanceTo(CasingPoint.UniteZ(0))).ToList();
                    // Collectors are re-sorted by plan distance for each sleeve. With no
                    // collector, index 0 throws and this sleeve is skipped through the catch.
                    XYZ xyz = familyInstances2[0].GetPoint();
                    double height = 0;
                    // The leader's second segment is 0.4 units per character of the longer text.
                    if (casingString.Length > heightString.Length)
                    {
                        height = casingString.Length * 0.4;
                    }
                    else
                    {
                        height = heightString.Length * 0.4;
                    }
                    // The host must be a wall; otherwise the cast gives null and the call throws.
                    Line hostLine = (familyInstance1.Host as Wall).GetCurve().GetLine();
                    XYZ xyz1 = CasingPoint.GetProject(hostLine);
                    XYZ xyz2 = xyz.GetProject(hostLine);
                    // normal1 points from the wall line toward the collector; normal2 runs along
                    // the wall from the sleeve's projection toward the collector's.
                    XYZ normal1 = xyz2.GetVector(xyz).GetNormal();
                    XYZ normal2 = xyz1.GetVector(xyz2).GetNormal();
                    // The leader runs 2 units from the sleeve away from the collector side, then
                    // turns along the wall for 1 unit before the text segment begins.
                    XYZ xyz7 = CasingPoint.GetExtendPoint(normal1.Negate(), 2);
                    xyz7 = xyz7.GetExtendPoint(normal2, 1);
                    XYZ xyz8 = xyz7.GetExtendPoint(normal2, height);
                    Curve curveBase = Line.CreateBound(CasingPoint, xyz7);
                    Curve curve2 = Line.CreateBound(xyz7, xyz8);
                    // The two texts are centred 0.5 units on either side of the text segment's
                    // GetEvaluate point.
                    XYZ xyz9 = curve2.GetEvaluate().GetExtendPoint(normal1.Negate(), 0.5);
                    XYZ xyz10 = curve2.GetEvaluate().GetExtendPoint(normal1, 0.5);
                    using (Transaction transaction = new Transaction(Doc, "创建引线标注"))
                    {
                        transaction.Start();
                        // Detail lines go into the active view, while the text notes are created
                        // in viewPlan.
                        Doc.Create.NewDetailCurve(Doc.ActiveView, curveBase).SetLineColor(Doc, "1", new Color(0, 238, 0));
                        Doc.Create.NewDetailCurve(Doc.ActiveView, curve2).SetLineColor(Doc, "1", new Color(0, 238, 0));
                        transaction.Commit();
                    }
                    TextNote textNote1 = Doc.CreateCenterTextNode(xyz9, casingString, viewPlan, textNoteType);
                    TextNote textNote2 = Doc.CreateCenterTextNode(xyz10, heightString, viewPlan, textNoteType);
                    //修改文字属性
                    using (Transaction transaction = new Transaction(Doc, "修改"))
                    {
                        transaction.Start();
                        // These settings change the text note type itself, so every note of
                        // textNoteType shares them.
                        textNote1.Symbol.GetParameter("显示边框").Set(0);
                        textNote1.Symbol.GetParameter("背景").Set(1);
                        textNote1.Symbol.GetParameter("颜色").Set(65280);
                        textNote1.Symbol.GetParameter("文字大小").Set(2.MmToFoot());
                        textNote2.Symbol.GetParameter("显示边框").Set(0);
                        textNote2.Symbol.GetParameter("背景").Set(1);
                        textNote2.Symbol.GetParameter("颜色").Set(65280);
                        textNote2.Symbol.GetParameter("文字大小").Set(2.MmToFoot());
                        transaction.Commit();
                    }
                    // Without a water tank only the sleeve note is made. Otherwise a second note
                    // describes the nearest collector and the first tank.
                    if (familyInstancesWaterTank.Count == 0)
                    {
                        continue;
                    }
                    double width1 = familyInstances2[0].Symbol.GetParameter("长度").AsDouble().FootToMm();
                    double height1 = familyInstances2[0].Symbol.GetParameter("高度").AsDouble().FootToMm();
                    double reduce = familyInstances2[0].Symbol.GetParameter("集热板厚度").AsDouble().FootToMm();
                    // The tank diameter in mm is twice the radius parameter.
                    double diameter = familyInstancesWaterTank.First().Symbol.GetParameter("箱体半径").AsDouble().FootToMm() * 2;
                    double height2 = familyInstancesWaterTank.First().Symbol.GetParameter("箱体高度").AsDouble().FootToMm();
                    // The volume in cubic metres is r² times 3.14 times (height minus 40 mm),
                    // rounded to 3 places. A 250 mm radius and 1040 mm height give 0.0625*3.14*1.0
                    // = 0.196, shown as about 196 L after multiplying by 1000.
                    double volume = Math.Round(((diameter / 1000 / 2) * (diameter / 1000 / 2) * 3.14 * (height2 - 40) / 1000), 3);
                    // The collector area in m² comes from its length and height in mm, rounded to
                    // one decimal; 2000 by 1000 gives 2.
                    casingString = "太阳能集热器必须安装在结构托板上，集热器面积为" + Math.Round(width1 / 1000 * (height1 / 1000), 1) + "m²";
                    heightString = "太阳能集热器外形尺寸" + width1 + "x" + height1 + "x" + reduce + "水箱尺寸为φ" + diameter + "x" + height2 + "(h)\n储水箱容积为" + volume * 1000 + "L";
                    // The second leader starts at the collector, runs 2 units further along
                    // normal1 and 1 against normal2, then continues against normal2 by 80 mm per
                    // character of the longer text.
                    xyz1 = xyz.GetExtendPoint(normal1, 2);
                    xyz1 = xyz1.GetExtendPoint(normal2.Negate(), 1);
                    height = 0;
                    if (casingString.Length > heightString.Length)
                    {
                        height = casingString.Length * 80.0.MmToFoot();
                    }
                    else
                    {
                        height = heightString.Length * 80.0.MmToFoot();
                    }
                    xyz2 = xyz1.GetExtendPoint(normal2.Negate(), height);

                    curveBase = Line.CreateBound(xyz, xyz1);
                    curve2 = Line.CreateBound(xyz1, xyz2);
                    xyz9 = curve2.GetEvaluate().GetExtendPoint(normal1.Negate(), 0.5);
                    xyz10 = curve2.GetEvaluate().GetExtendPoint(normal1, 0.5);
                    using (Transaction transaction = new Transaction(Doc, "创建引线标注"))
                    {
                        transaction.Start();
                        Doc.Create.NewDetailCurve(Doc.ActiveView, curveBase).SetLineColor(Doc, "1", new Color(0, 238, 0));
                        Doc.Create.NewDetailCurve(Doc.ActiveView, curve2).SetLineColor(Doc, "1", new Color(0, 238, 0));
                        transaction.Commit();
                    }

                    textNote1 = Doc.CreateCenterTextNode(xyz9, casingString, viewPlan, textNoteType);
                    textNote2 = Doc.CreateCenterTextNode(xyz10, heightString, viewPlan, textNoteType);
                    //修改文字属性
                    using (Transaction transaction = new Transaction(Doc, "修改"))
                    {
                        transaction.Start();
                        textNote1.Symbol.GetParameter("显示边框").Set(0);
                        textNote1.Symbol.GetParameter("背景").Set(1);
                        textNote1.Symbol.GetParameter("颜色").Set(65280);
                        textNote1.Symbol.GetParameter("文字大小").Set(2.MmToFoot());
                        textNote2.Symbol.GetParameter("显示边框").Set(0);
                        textNote2.Symbol.GetParameter("背景").Set(1);
                        textNote2.Symbol.GetParameter("颜色").Set(65280);
                        textNote2.Symbol.GetParameter("文字大小").Set(2.MmToFoot());
                        transaction.Commit();
                    }
                }
                catch (Exception ex)
                {
                    ErrorMessage.AddLine(ex.ExceptionMessage());
                    UserMessage.AddLine($"套管标注失败");
                }
            }
        }

        /// <summary>
        /// 管道尺寸标注
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="view"></param>
        /// <param name="curves"></param>
        public static void CreateLabel(Document doc, ViewPlan view, List<Curve> curves)
        {
            //获取所有管道
            List<Pipe> pipes = doc.GetElementsByClassAndCategory<Pipe>(BuiltInCategory.OST_PipeCurves, view.Id);
            // Only pipes whose direction has exactly zero Z are kept, so sloped and vertical pipes
            // get no tag.
            List<Pipe> pipes1 = new List<Pipe>();
            foreach (Pipe pipe in pipes)
            {
                if ((pipe.GetCurve().GetLine().Direction.GetNormal().Z != 0))
                    continue;
                pipes1.Add(pipe);
            }
            string name = "管道尺寸标记-0.8";


            //获取管道中心位置
            using (Transaction t = new Transaction(doc, "创建文字"))
            {
                t.Start();
                foreach (var pipe1 in pipes1)
                {
                    double diameter1 = pipe1.GetParameter("直径").AsDouble().FootToMm();
                    Line line = pipe1.GetCurve().GetLine();
                    // Pipes of 300 mm or less are not tagged.
                    if (line.Length > 300.0.MmToFoot())
                    {
                        TagMode tagMode = TagMode.TM_ADDBY_CATEGORY;
                        TagOrientation tagOrientation = TagOrientation.Horizontal;
                        LocationCurve lc = pipe1.Location as LocationCurve;
                        // The normalized parameter 0.5 places the tag at the pipe's midpoint, and
                        // the head is moved there once the leader is removed.
                        XYZ tagPosition = lc.Curve.Evaluate(0.5, true);
                        Reference re = new Reference(pipe1);
                        IndependentTag tag = null;
                        tag = IndependentTag.Create(doc, view.Id,
                            re, true, tagMode, tagOrientation, tagPosition);
                        if (null == tag)
                        {
                            throw new Exception("Create IndependentTag Failed.");
                        }
                        tag.LeaderEndCondition = LeaderEndCondition.Free;
                        tag.HasLeader = false;
                        XYZ arrowPosition = tagPosition;
                        tag.TagHeadPosition = arrowPosition;
                        FilteredElementCollector collector = new FilteredElementCollector(doc);
                        FilteredElementCollector collector1 = new FilteredElementCollector(doc);
                        collector1 = collector1.OfCategory(BuiltInCategory.OST_PipeTags).OfClass(typeof(FamilySymbol));
                        // The tag type is looked up by name for each pipe. If no type named
                        // 管道尺寸标记-0.8 is loaded, index 0 throws and the exception leaves the
                        // method. The uncommitted transaction is then rolled back on disposal, so
                        // no tags remain.
                        List<Element> familySymbol1 = collector1.Where(element => element.Name.Equals(name)).ToList();
                        //定义族类型
                        Parameter parameter = tag.get_Parameter(BuiltInParameter.ELEM_TYPE_PARAM);
                        if (parameter != null)
                        {
                            parameter.Set(familySymbol1[0].Id);
                        }
                    }
                }
                t.Commit();
            }

        }
        /// <summary>
        /// 尺寸标注
        /// </summary>
        /// <param name="rooms"></param>
        /// <param name="viewPlan"></param>	
        /// <param name="caht"></param>
        public static void PositioningAndSize(Document Doc, ExternalCommandData commandData, List<Room> rooms, ViewPlan viewPlan, out StringBuilder caht)
        {
            caht = new StringBuilder();
            //标注样式
            DimensionType dimensionType = Doc.DFDimensionType(out StringBuilder cahtx);
            // Error text from the dimension-type lookup is carried into this method's output.
            caht.AddLine(cahtx);
            List<Room> allRoom = new List<Room>();
            //获取视图中的所有专业构件
            foreach (var i in rooms)
            {
                // Only balcony, bathroom, kitchen and wash-room rooms are dimensioned.
                if (i.IsBalcony())
                {
                    allRoom.Add(i);
                }
                else if (i.IsBathroom())
                {
                    allRoom.Add(i);
                }
                else if (i.IsKitchen())
                {
                    allRoom.Add(i);
                }
                else if (i.IsWashRoom())
                {
                    allRoom.Add(i);
                }
            }

            // Fixtures are found in the view by family-name keywords.
            List<FamilyInstance> PipeFittings = Doc.GetElementsByClassAndCategory<FamilyInstance>(BuiltInCategory.INVALID,
                    viewPlan.Id).Where(x => x.Symbol.FamilyName.Contains("淋浴") ||
                    x.Symbol.FamilyName.Contains("洗面器") ||
                    x.Symbol.FamilyName.Contains("浴缸") ||
                    x.Symbol.FamilyName.Contains("便器") ||
                    x.Symbol.FamilyName.Contains("水槽") ||
                    x.Symbol.FamilyName.Contains("集热器")
                    )
                .ToList();
            // Each room has its own try, so an exception, such as a fixture with no crossing wall,
            // is logged and the next room still runs.
            foreach (var room1 in allRoom)
                try
                {
                    //寻找专业构建
                    List<FamilyInstance> familyInstances = PipeFittings.Where(x =>
                        x.Room != null && x.Room.Id.IsEquals(room1.Id) || x.FromRoom != null &&
                        x.FromRoom.Id.IsEquals(room1.Id) || x.ToRoom != null && x.ToRoom.Id.IsEquals(room1.Id)).ToList();
                    // The room's bounding walls, merged by MergeCollection, serve as both the
                    // back-wall and side-wall candidates below.
                    List<Wall> walls = room1.GetBoundsIsWall(Doc).MergeCollection();
                    //收集附近的墙按照朝向进行分类
                    Dictionary<XYZ, List<FamilyInstance>> keyValues = new Dictionary<XYZ, List<FamilyInstance>>();
                    foreach (var i in familyInstances)
                    {
                        XYZ xYZ = i.GetPoint();
                        XYZ xYZ1 = i.FacingOrientation.GetNormal();
                        // A probe 10 units long, centred on the fixture along its facing
                        // direction, finds the walls it crosses; walls parallel to the facing are
                        // skipped.
                        Curve curve = Line.CreateBound(xYZ.GetExtendPoint(xYZ1, 5), xYZ.GetExtendPoint(xYZ1.Negate(), 5));
                        Dictionary<XYZ, Wall> keyValues1 = new Dictionary<XYZ, Wall>();
                        foreach (var i1 in walls)
                        {
                            Line line = i1.GetCurve().GetLine();
                            if (line.Direction.GetNormal().IsVectorsEqual(xYZ1, false, 0.01))
                            {
                                continue;
                            }
                            XYZ xYZ2 = line.GetIntersectionPoint(curve);
                            if (xYZ2 != null)
                            {
                                if (!keyValues1.ContainsKey(xYZ2))
                                {
                                    keyValues1.Add(xYZ2, i1);
                                }
                            }
                        }
                        // The nearest crossing wall is chosen. If none is found, wall1 is null and
                        // the next statement throws.
                        Wall wall1 = keyValues1.ToDictionary(x => x.Key, v => v.Value).OrderBy(x => x.Key.DistanceTo(xYZ)).ToDictionary(x => x.Key, v => v.Value).FirstOrDefault().Value;
                        // wallDirection is the plan unit vector from the fixture to its projection
                        // on that wall, so fixtures backed by the same wall side share a key.
                        XYZ wallDirection = xYZ.UniteZ(0).GetVector(xYZ.UniteZ(0).GetProject(wall1.GetCurve().GetLine())
                            .UniteZ(0))
                            .GetNormal();
                        bool isHas = true;
                        // Keys are matched with a 0.001 tolerance instead of a dictionary lookup,
                        // which would need exact vector equality.
                        foreach (var i2 in keyValues)
                        {
                            if (i2.Key.IsEqual(wallDirection, 0.001))
                            {
                                i2.Value.Add(i);
                                isHas = false;
                            }
                        }
                        if (isHas)
                        {
                            keyValues.Add(wallDirection, new List<FamilyInstance> { i });
                        }
                    }
                    foreach (var i3 in keyValues)
                    {
                        ReferenceArray referenceArray = new ReferenceArray();
                        //得到管道方向
                        foreach (var i4 in i3.Value)
                        {
                            List<Connector> connectors = i4.MEPModel.ConnectorManager.Connectors.Cast<Connector>()
                                .ToList();
                            foreach (var connector in connectors)
                            {
                                // Only domestic hot and cold connectors are followed. For each,
                                // the first straight connected pipe parallel to the group
                                // direction is added as a reference, and arcs are skipped.
                                if (connector.PipeSystemType.ToString().Equals("DomesticHotWater") ||
                                    connector.PipeSystemType.ToString().Equals("DomesticColdWater"))
                                {
                                    List<ParentPipe> parentPipes = CommonUtil.MainGetConnectorPipe(connector,
                                        new List<ParentPipe>());
                                    foreach (var parentPipe in parentPipes)
                                        if (parentPipe.Element is Pipe pipe1)
                                        {
                                            if (pipe1.GetCurve() is Arc) continue;
                                            if (pipe1.GetCurve().GetLine().Direction.GetNormal()
                                                .IsVectorsEqual(i3.Key.GetNormal(), false, 0.01))
                                            {
                                                referenceArray.Append(new Reference(parentPipe.Element));
                                                break;
                                            }
                                        }
                                }
                            }
                        }
                        //判断距离垂直线进行排序
                        List<XYZ> xYZ5 = i3.Key.GetVertical();
                        // The fixture with the largest X, then the largest Y, anchors the
                        // measurement to a side wall.
                        FamilyInstance DrawFamilyInstance = i3.Value.OrderByDescending(x => x.GetPoint().X)
                            .ThenByDescending(v => v.GetPoint().Y).ToList().FirstOrDefault();
                        Line line = Line.CreateBound(DrawFamilyInstance.GetPoint().GetExtendPoint(
                            xYZ5.FirstOrDefault(), 999),
                            DrawFamilyInstance.GetPoint().GetExtendPoint(
                                xYZ5.Last(), 999));
                        Dictionary<double, Face> dictionary = new Dictionary<double, Face>();
                        foreach (var wall in walls)
                        {
                            XYZ intersectionPoint = wall.GetCurve().GetLine()
                                                                   .GetIntersectionPoint(line);
                            if (intersectionPoint != null)
                            {
                                double distance = DrawFamilyInstance
                                                 .GetPoint()
                                                 .DistanceTo(intersectionPoint);
                                if (!dictionary.ContainsKey(distance))
                                {
                                    Face face = wall.GetInOutFace(commandData, room1, InOutType.UnEquals);
                                    dictionary.Add(distance, face);
                                }
                            }
                        }
                        if (dictionary.Count > 0)
                        {
                            Face face = dictionary.OrderBy(x => x.Key).ToDictionary(x => x.Key, v => v.Value).FirstOrDefault().Value;
                            referenceArray.Append(face.Reference);
                        }

                        // A dimension is created only with more than two references; two or fewer
                        // produce nothing for this group.
                        if (referenceArray.Size > 2)
                        {
                            List<Line> boxLines = DrawFamilyInstance.GetBoxLines(Doc);
                            using (Transaction transaction = new Transaction(Doc, "尺寸定位"))
                            {
                                transaction.Start();
                                Line line1 = Line.CreateBound(i3.Value.First().GetPoint(), i3.Value.First().GetPoint() + xYZ5.First());
                                Line line2 = Line.CreateBound(DrawFamilyInstance.GetPoint(), DrawFamilyInstance.GetPoint().GetExtendPoint(i3.Key, 999));
                                // The offset is 200 mm plus the distance from the anchor fixture
                                // to the first box edge crossed along the group direction. With
                                // 0.8 ft this is 0.656 + 0.8 = 1.456 ft, about 443.8 mm, converted
                                // back with FootToMm just as GridsLable passes its offsets.
                                double dimension = 200.MmToFoot();
                                foreach (var i4 in boxLines)
                                {
                                    XYZ intersectionPoint = i4.GetIntersectionPoint(line2);
                                    if (intersectionPoint != null)
                                    {
                                        dimension += DrawFamilyInstance.GetPoint().DistanceTo(intersectionPoint);
                                        break;
                                    }
                                }
                                line1 = line1.OffsetCurve(i3.Key, dimension.FootToMm()).GetLine();

                                Doc.Create.NewDimension(viewPlan, line1, referenceArray, dimensionType);
                                transaction.Commit();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are collected per room, and later rooms still run.
                    caht.AddLine(ex.ExceptionMessage());
                }
        }
    }
}
