/*
 * Builds per-unit drainage detail plans in Revit. It gathers plan views whose name contains
 * "给排水出图" and maps each unit name found in them to the integer ids of those views. For every
 * name/view pair it duplicates the view, renames and reconfigures the copy, and crops it to a
 * rectangle around that unit's rooms. The copy becomes the active view, and the later steps (pipe
 * and fixture dimensions, vent-riser leaders, sleeve and collector notes, the title instance) all
 * draw into YjBaseCommand.Doc.ActiveView and use the crop rectangle, so they must run after
 * CopyViewSetValue and CropView. Steps share the ErrorMessage and UserMessage builders, which
 * ExportMessage flushes and clears, and the same name-to-view map is finally handed to
 * WaterSupplyLargeDrawing.CreateLargeDrawing.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.entity;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util;
using ObnoRex.ResidentialWaterMonomer.Heat;
using ObnoRex.ResidentialWaterMonomer.LargeDrawing.Entity;
using ObnoRex.ResidentialWaterMonomer.LargeDrawing.Util;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo.pojo;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Arch.GridUtil;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Arch.GridUtil.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.LogHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObnoRex.ResidentialWaterMonomer.LargeDrawing.Cmd
{
    [TransactionAttribute(TransactionMode.Manual)]
    public class LargeApartmentCmd : YjBaseCommand
    {
        /// <summary>
        /// Error text flushed by ExportMessage is written through this logger, which is created
        /// with the tag "户型大样图".
        /// </summary>
        DebugLog debugLog = new DebugLog("户型大样图", SoftWareType.RevitSoftware);//使用日志文件输出到文件中。
        /// <summary>
        /// Collects exception text from the steps; ExportMessage writes it to debugLog and clears
        /// it. Calls that pass it as an out argument replace this builder with the one the callee
        /// returns: DoWork's CreateLargeDrawing call and MarkRiser's CommonUtil.AddParameter call.
        /// </summary>
        StringBuilder ErrorMessage = new StringBuilder();
        /// <summary>
        /// Collects short failure notes for the user. ExportMessage shows them in one task dialog
        /// and clears the builder, so a note added here appears at the next ExportMessage call from
        /// any step.
        /// </summary>
        StringBuilder UserMessage = new StringBuilder();
        List<UnitTypeSum> houseRooms = null;
        /// <summary>
        /// When non-null, CreateView deletes the element with this id inside its transaction group
        /// before it creates any detail view; nothing in this class assigns it.
        /// </summary>
        public ElementId vid = null;
        /// <summary>
        /// CopyViewSetValue stores the view template id of the latest duplicated view here, read
        /// just before the template is removed from that view; each new view overwrites it.
        /// </summary>
        ElementId viewPlanID = null;
        bool isok = false;
        #region 主方法入口
        /// <summary>
        /// Makes sure a drawing plan is active, builds the unit-name-to-view-id map, and creates
        /// the detail views from it. It then passes the same map to CreateLargeDrawing. Every path
        /// returns Succeeded, including the one where no suitable plan exists.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            houseRooms = UseRoomInfoUtil.GetRoomInfo(YjBaseCommand.Doc);
            // When the active view is not the plan IsNeedViewPlan checks for, the first plan whose
            // ViewName contains "给排水出图" is made active. If the document has none, a dialog asks
            // the user to switch views and the command ends without changing the model.
            if (!JtView.IsNeedViewPlan(YjBaseCommand.Doc.ActiveView, "给排水出图平面"))
            {
                List<ViewPlan> collection = JtFilter.GetElementsByClassAndCategory<ViewPlan>(YjBaseCommand.Doc).Where(x => x.ViewName.Contains("给排水出图")).ToList();
                if (collection.Count != 0)
                {
                    YjBaseCommand.UIDoc.ActiveView = collection.First();
                }
                else
                {
                    JtTaskDialog.Show(YjBaseCommand.TaskDialog, "请切换到出图平面运行");
                    return Result.Succeeded;
                }
            }
            // Unlike the check above, this collects every plan whose Name contains "给排水出图", so
            // units are gathered from all drawing plans and not only from the active one.
            List<ViewPlan> viewPlans = JtView.GetAllViewPlan(Doc).Where(x => x.Name.Contains("给排水出图")).ToList();
            var dict = WaterSupplyLargeDrawing.GetHouseTypeInformation(YjBaseCommand.Doc, viewPlans);
            // Maps each unit name to the distinct integer ids of the plan views it appears in.
            // Example: the items ("A", 101), ("A", 205), ("B", 101) and ("A", 101) again give "A"
            // -> [101, 205] and "B" -> [101].
            Dictionary<string, List<int>> valuePairs = new Dictionary<string, List<int>>();
            foreach (var item in dict)
            {
                foreach (var item1 in item.Value)
                {
                    // The first branch appends a view id only when the name already exists and the
                    // id is new; the second branch starts a list for an unseen name. A repeated
                    // name/id pair matches neither branch and is dropped, so no view is copied
                    // twice for one unit.
                    if (valuePairs.ContainsKey(item1.Nmae) && !valuePairs[item1.Nmae].Contains(item1.ViewPlan.Id.IntegerValue))
                    {
                        valuePairs[item1.Nmae].Add(item1.ViewPlan.Id.IntegerValue);
                    }
                    else if (!valuePairs.ContainsKey(item1.Nmae))
                    {
                        valuePairs.Add(item1.Nmae, new List<int>() { item1.ViewPlan.Id.IntegerValue });
                    }
                }
            }
            // CreateView makes one detail view per name/id pair, which is three views for the
            // example map above. It runs before CreateLargeDrawing, which receives the same map.
            CreateView(YjBaseCommand.Doc, valuePairs);
            // The out arguments replace the ErrorMessage and UserMessage builders with the ones
            // CreateLargeDrawing fills; DoWork does not read them afterwards.
            WaterSupplyLargeDrawing.CreateLargeDrawing(YjBaseCommand.Doc, YjBaseCommand.UIDoc, commandData, valuePairs, out ErrorMessage, out UserMessage);
            return Result.Succeeded;
        }
        #endregion


        /// <summary>
        /// 获取族的参考面
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="instance"></param>
        /// <param name="ReferenceType"></param>
        /// <param name="cathMessage"></param>
        /// <param name="geomOptions"></param>
        /// <returns></returns>
        public static Reference GetSpecialFamilyReference(Document doc, FamilyInstance instance, SpecialReferenceType ReferenceType, out StringBuilder cathMessage, Options geomOptions = null)
        {
            // Finds a reference to one of a family's special reference planes by borrowing the
            // stable representation of a real face and swapping its tail. Only the first
            // GeometryInstance in the instance geometry is used, and within its symbol geometry
            // only the first face of the first solid that has faces. On any failure the result
            // stays null and the exception text is returned through cathMessage.
            Reference reference = null;
            cathMessage = new StringBuilder();
            try
            {
                int RTypeInt = (int)ReferenceType;

                // These default options are used only when the caller passes none.
                // ComputeReferences must be true, or the face Reference read below is not
                // available. IncludeNonVisibleObjects lets invisible geometry count as well.
                if (geomOptions == null)
                {
                    geomOptions = new Options();
                    geomOptions.ComputeReferences = true;
                    geomOptions.DetailLevel = ViewDetailLevel.Fine;
                    geomOptions.IncludeNonVisibleObjects = true;
                }
                GeometryElement geomElem = instance.get_Geometry(geomOptions);
                foreach (GeometryObject geomObj in geomElem)
                {
                    if (geomObj is GeometryInstance)
                    {
                        GeometryInstance geomInst = geomObj as GeometryInstance;
                        if (geomInst != null)
                        {
                            string faceConstRef = null;
                            //取symbol里的body，再遍历face
                            GeometryElement instGeomElem = geomInst.GetSymbolGeometry();
                            if (instGeomElem != null)
                            {
                                foreach (GeometryObject o in instGeomElem)
                                {
                                    if (o is Solid)
                                    {
                                        Solid solid = o as Solid;
                                        if (solid.Faces.Size > 0)
                                        {
                                            Face f = solid.Faces[0];
                                            // The face reference is turned into its stable string
                                            // form so that its leading fields, which tie it to
                                            // this instance, can be reused in a hand-built
                                            // reference string.
                                            faceConstRef = f.Reference.ConvertToStableRepresentation(doc);
                                            break;
                                        }
                                    }
                                }
                            }
                            if (faceConstRef != null)
                            {
                                // Keeps the first four colon-separated fields and appends the
                                // integer value of ReferenceType as a fifth. Example: if
                                // ReferenceType casts to 3, "f0:f1:f2:f3:f4:f5" becomes
                                // "f0:f1:f2:f3:3". A string with fewer than four fields makes the
                                // indexing throw, and the catch below reports it.
                                string[] roomItemArr = faceConstRef.Split(':');
                                string faceConstRefType = roomItemArr[0] + ":" + roomItemArr[1] + ":" + roomItemArr[2] + ":" + roomItemArr[3] + ":" + RTypeInt;
                                reference = Reference.ParseFromStableRepresentation(doc, faceConstRefType);
                            }
                            // The loop stops after the first GeometryInstance whether or not a
                            // face string was found, so later instances in the geometry are never
                            // examined.
                            break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                JtString.AddLine(cathMessage, JtException.ExceptionMessage(ex));
            }
            return reference;
        }
        /// <summary>
        /// Returns every Room element in the whole document, with no view or level limit.
        /// RoomFilter passes only rooms, so the cast to Room holds for each element.
        /// </summary>
        public static IList<Room> GetRooms(Document doc)
        {
            RoomFilter roomFilter = new RoomFilter();
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            IList<Room> roomList = collector.WherePasses(roomFilter).ToElements().Cast<Room>().ToList();
            return roomList;
        }
        #region 生成户型大样图
        /// <summary>
        /// 生成户型大样图
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="valuePairs"></param>
        public void CreateView(Document Doc, Dictionary<string, List<int>> valuePairs)
        {
            // Wraps the optional deletion and all per-view work; Assimilate at the end merges the
            // inner transactions into one undo step. Each step still commits its own transactions,
            // so a failure part-way keeps the views already built.
            using (TransactionGroup transGroup = new TransactionGroup(Doc, "创建户型大样图"))
            {
                transGroup.Start();
                if (this.vid != null)
                {
                    using (Transaction transaction = new Transaction(Doc, "删除"))
                    {
                        transaction.Start();
                        Doc.Delete(this.vid);
                        transaction.Commit();
                    }
                }
                // One CreateHouseTypeEntity call is made per unit name and view id. A failure in
                // one pair is recorded and the loop goes on with the next pair.
                foreach (var item in valuePairs)
                {
                    foreach (int item1 in item.Value)
                    {
                        // This local builder shadows the field of the same name; its text is
                        // copied into this.ErrorMessage when it is non-empty.
                        StringBuilder ErrorMessage;
                        CreateHouseTypeEntity(item1, item.Key, out ErrorMessage);
                        if (ErrorMessage.Length > 0)
                        {
                            JtString.AddLine(this.ErrorMessage, ErrorMessage);
                        }
                    }
                }
                transGroup.Assimilate();
            }
        }
        #endregion
        /// <summary>
        /// Builds one detail view, and the order of steps matters. CopyViewSetValue makes the copy
        /// active, and CropView needs that copy and returns the crop rectangle. The later steps
        /// draw into the active view and use that rectangle. A failed copy or crop returns false
        /// and queues a note in UserMessage; that note is shown by the next ExportMessage call,
        /// which may belong to the next view's work.
        /// </summary>
        public bool CreateHouseTypeEntity(int viewPlanId, string utinName, out StringBuilder cath)
        {
            bool result = true;
            cath = new StringBuilder();
            // Failure is detected from the message length rather than from a null view, because
            // CopyViewSetValue reports exceptions only through its builder.
            View viewPlan = CopyViewSetValue(viewPlanId, utinName, out StringBuilder copyViewMessage);
            if (copyViewMessage.Length > 0)
            {
                JtString.AddLine(cath, copyViewMessage);
                JtString.AddLine(this.UserMessage, "户型大样图创建失败");
                return false;
            }
            // On an exception CropView returns null together with a non-empty message, so the null
            // list never reaches MarkRiser or FigureAnnotation.
            List<Curve> curves = CropView(viewPlanId, utinName, viewPlan, out StringBuilder cropViewMessage);
            if (cropViewMessage.Length > 0)
            {
                JtString.AddLine(cath, cropViewMessage);
                JtString.AddLine(this.UserMessage, "户型大样图创建失败");
                return false;
            }
            var WarmsPipeGraphicsStyles = new Dictionary<string, GraphicsStyle>();

            // The new view is passed as a ViewPlan, together with a fresh, empty style dictionary
            // by reference and the text "Water-V".
            PipeUtils.VPipeHideAndCreateDiameterDetailCurve(viewPlan as ViewPlan, YjBaseCommand.Doc, ref WarmsPipeGraphicsStyles, "Water-V");
            Dimensioning(viewPlan as ViewPlan);
            MarkRiser(curves);
            // Runs after MarkRiser; both steps take the crop rectangle returned by CropView.
            FigureAnnotation(curves);
            JtString.AddLine(cath, copyViewMessage);
            // Reaching this line always returns true; failures in the later steps show up only
            // through the shared builders.
            return result;
        }
        /// <summary>
        /// 剖切视图
        /// </summary>
        /// <param name="viewPlanId"></param>
        /// <param name="utinName"></param>
        /// <param name="view"></param>
        /// <param name="cath"></param>
        public List<Curve> CropView(int viewPlanId, string utinName, View view, out StringBuilder cath)
        {
            // The four crop-edge lines are added to both lists: curves feeds the CurveLoop, and
            // resList is returned to the caller.
            List<Curve> resList = new List<Curve>();
            // Rooms are read from the source plan, while the crop shape is applied to the
            // duplicated view passed in.
            ViewPlan viewPlan = YjBaseCommand.Doc.GetElement(new ElementId(viewPlanId)) as ViewPlan;
            var CopyToRoom = JtRoom.GetRooms(YjBaseCommand.Doc, viewPlan);
            // Keeps the rooms whose "单元信息" text equals the unit name and skips rooms with no
            // value. This filter runs before the try block, so an exception here reaches the
            // caller instead of cath.
            var CopyToRoom2 = CopyToRoom.Where(x => JtElement.GetParameter(x, "单元信息").AsString() != null && JtElement.GetParameter(x, "单元信息").AsString().Equals(utinName)).ToList();
            List<Curve> curves = new List<Curve>();
            cath = new StringBuilder();
            try
            {
                // The transaction creates a Group of the unit's rooms only to read one bounding
                // box around all of them. RollBack then discards the group, while the lines built
                // from the box survive as plain geometry.
                using (TransactionGroup transGroup = new TransactionGroup(YjBaseCommand.Doc, "剖切"))
                {
                    transGroup.Start();
                    using (Transaction transaction = new Transaction(YjBaseCommand.Doc, "剖切"))
                    {
                        transaction.Start();
                        List<ElementId> roomid = new List<ElementId>();
                        CopyToRoom2.ForEach(x => roomid.Add(x.Id));
                        Group group = YjBaseCommand.Doc.Create.NewGroup(roomid);
                        BoundingBoxXYZ Box = group.get_BoundingBox(view);
                        // Both corners are flattened to z = 0. p1 is (maxX, maxY), p2 is (minX,
                        // minY), p3 is (maxX, minY) and p4 is (minX, maxY), so l1 to l4 walk the
                        // rectangle p1, p3, p2, p4 end to start.
                        XYZ p1 = Box.Max.UniteZ(0);
                        XYZ p2 = Box.Min.UniteZ(0);
                        XYZ p3 = new XYZ(p1.X, p2.Y, 0);
                        XYZ p4 = new XYZ(p2.X, p1.Y, 0);
                        Line l1 = Line.CreateBound(p1, p3);
                        Line l2 = Line.CreateBound(p3, p2);
                        Line l3 = Line.CreateBound(p2, p4);
                        Line l4 = Line.CreateBound(p4, p1);
                        // l5 is a diagonal, and its midpoint v is the box centre. The vectors
                        // below point from the centre toward each side: xL1 toward the right side
                        // (l1), xL2 toward the left (l3), xL3 toward the top (l4) and xL4 toward
                        // the bottom (l2).
                        Line l5 = Line.CreateBound(p1, p2);
                        //在线上移动点
                        XYZ v = JtCurve.GetEvaluate(l5);
                        XYZ xL1 = JtXYZ.GetVector(v, JtXYZ.GetProject(v, l1));
                        XYZ xL2 = JtXYZ.GetVector(v, JtXYZ.GetProject(v, l3));
                        XYZ xL3 = JtXYZ.GetVector(v, JtXYZ.GetProject(v, l4));
                        XYZ xL4 = JtXYZ.GetVector(v, JtXYZ.GetProject(v, l2));
                        //p1
                        p1 = JtXYZ.GetExtendPoint(p1, xL1, 0.5);
                        p1 = JtXYZ.GetExtendPoint(p1, xL3, 0.5);
                        //p2
                        p2 = JtXYZ.GetExtendPoint(p2, xL2, 0.5);
                        p2 = JtXYZ.GetExtendPoint(p2, xL4, 2.5);
                        //P3
                        p3 = JtXYZ.GetExtendPoint(p3, xL1, 0.5);
                        p3 = JtXYZ.GetExtendPoint(p3, xL4, 2.5);
                        //p4
                        p4 = JtXYZ.GetExtendPoint(p4, xL2, 0.5);
                        p4 = JtXYZ.GetExtendPoint(p4, xL3, 0.5);
                        // The sides are rebuilt from the moved corners in the same order, so each
                        // line still ends where the next begins, as CurveLoop.Create below
                        // requires.
                        l1 = Line.CreateBound(p1, p3);
                        l2 = Line.CreateBound(p3, p2);
                        l3 = Line.CreateBound(p2, p4);
                        l4 = Line.CreateBound(p4, p1);
                        curves.Add(l1);
                        curves.Add(l2);
                        curves.Add(l3);
                        curves.Add(l4);
                        resList.Add(l1);
                        resList.Add(l2);
                        resList.Add(l3);
                        resList.Add(l4);
                        transaction.HandleError();
                        transaction.Commit();
                    }
                    // RollBack removes the temporary group; the geometry computed while it existed
                    // remains usable.
                    transGroup.RollBack();
                }
                CurveLoop curveLoop = CurveLoop.Create(curves);
                ViewCropRegionShapeManager vcrsm = view.GetCropRegionShapeManager();
                // When Revit rejects the shape, the crop is left as it was with no message, but
                // the rectangle is still returned to the caller.
                bool v1 = vcrsm.IsCropRegionShapeValid(curveLoop);
                if (v1)
                {
                    using (Transaction trans = new Transaction(YjBaseCommand.Doc, "剖切生成"))
                    {
                        trans.Start();
                        vcrsm.SetCropShape(curveLoop);
                        // CopyViewSetValue switched crop-region visibility on; it is turned off
                        // here, first through the built-in parameter and then through the
                        // parameter named "裁剪区域可见".
                        view.GetParameter(BuiltInParameter.VIEWER_CROP_REGION_VISIBLE).Set(0);
                        view.GetParameter("裁剪区域可见").Set(0);
                        trans.HandleError();
                        trans.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                JtString.AddLine(cath, JtException.ExceptionMessage(ex));
                // Returns null, so the caller relies on cath, which now holds the exception text.
                return null;
            }

            return resList;
        }
        /// <summary>
        /// 复制视图并设置值
        /// </summary>
        /// <param name="viewPlanId"></param>
        /// <param name="utinName"></param>
        /// <param name="cathCopyViewSetValue"></param>
        public View CopyViewSetValue(int viewPlanId, string utinName, out StringBuilder cathCopyViewSetValue)
        {
            // Stays null when anything in the try block throws; the exception text then goes to
            // the out builder and a note goes to UserMessage.
            View view = null;
            cathCopyViewSetValue = new StringBuilder();
            try
            {
                View viewPlan = YjBaseCommand.Doc.GetElement(new ElementId(viewPlanId)) as View;
                ElementId elementId = null;
                //复制视图并改名
                using (Transaction transaction = new Transaction(YjBaseCommand.Doc, "复制视图"))
                {
                    transaction.Start();
                    // The copy is a plain duplicate, and its name joins "标准层", the level name, the
                    // unit name and "排水大样图". Revit does not allow two views with the same name, so
                    // setting a name already in use throws and lands in the catch below.
                    elementId = viewPlan.Duplicate(ViewDuplicateOption.Duplicate);
                    Element element = YjBaseCommand.Doc.GetElement(elementId);
                    element.Name = "标准层" + viewPlan.GenLevel.Name + utinName + "排水大样图";
                    // Cropping is turned on and its boundary shown so that CropView can give the
                    // copy a custom crop shape; CropView hides the boundary again.
                    element.get_Parameter(BuiltInParameter.VIEWER_CROP_REGION).Set(1);//启用裁剪视图
                    element.get_Parameter(BuiltInParameter.VIEWER_CROP_REGION_VISIBLE).Set(1);//显示裁剪区域
                    transaction.Commit();
                }
                ViewPlan ViewPlan = YjBaseCommand.Doc.GetElement(elementId) as ViewPlan;

                // The template id is read before it is cleared, because while a template is
                // applied it controls the display style, scale and detail level that the next
                // transaction sets.
                this.viewPlanID = JtElement.GetParameter(ViewPlan, BuiltInParameter.VIEW_TEMPLATE).AsElementId();
                //修改视图样板
                using (Transaction transaction = new Transaction(YjBaseCommand.Doc, "修改视图样板"))
                {
                    transaction.Start();
                    JtElement.GetParameter(ViewPlan, BuiltInParameter.VIEW_TEMPLATE).Set(ElementId.InvalidElementId);//设置视图样板
                    transaction.Commit();
                }
                //修改视图比例
                using (Transaction transaction = new Transaction(YjBaseCommand.Doc, "修改视图比例"))
                {
                    transaction.Start();
                    ViewPlan.DisplayStyle = DisplayStyle.Wireframe;
                    // The scale of 50 matches the "1:50" text that FigureAnnotation writes into
                    // the title.
                    ViewPlan.Scale = 50;//更改比例
                    ViewPlan.DetailLevel = ViewDetailLevel.Coarse;
                    JtElement.GetParameter(ViewPlan, BuiltInParameter.VIEW_MODEL_DISPLAY_MODE).Set(16);
                    transaction.Commit();
                }
                // From this point ActiveView is the new copy. Dimensioning, MarkRiser,
                // FigureAnnotation, CasingLabel and HiddenPipe all read
                // YjBaseCommand.Doc.ActiveView and so work on it.
                YjBaseCommand.UIDoc.ActiveView = ViewPlan;//更改当前平面视图
                //修改视图组
                using (Transaction transaction = new Transaction(YjBaseCommand.Doc, "移动"))
                {
                    transaction.Start();
                    // First() throws when the view lacks any of these three named parameters. The
                    // catch then leaves view null even though the copy already exists under its
                    // new name.
                    Parameter v1 = ViewPlan.GetParameters("视图-父").First();
                    Parameter v2 = ViewPlan.GetParameters("视图-子").First();
                    Parameter v3 = ViewPlan.GetParameters("子节点").First();
                    v1.Set("03给排水设计");
                    v2.Set("02出图");
                    v3.Set("03给排水专业");
                    transaction.HandleError();
                    transaction.Commit();
                }
                view = ViewPlan;
            }
            catch (Exception ex)
            {
                JtString.AddLine(cathCopyViewSetValue, JtException.ExceptionMessage(ex));
                JtString.AddLine(this.UserMessage, "户型图创建失败");
            }
            // ExportMessage runs after every step and shows the UserMessage gathered since its
            // last call, then clears it.
            ExportMessage();
            return view;
        }
        /// <summary>
        /// 标注尺寸
        /// </summary>
        public void Dimensioning(ViewPlan viewPlan)
        {
            try
            {
                // One dimension type is fetched and reused for the grid marks and for every
                // dimension below.
                DimensionType dimensionType = JtDimension.DFDimensionType(YjBaseCommand.Doc, out StringBuilder text);
                List<LabelingLevelType> labelingTypes = new List<LabelingLevelType>() { LabelingLevelType.One, LabelingLevelType.Two };
                // Grid marks at the two levels One and Two are created in the new view before any
                // room is handled.
                RArchGridUtil.CretateGridMark(YjBaseCommand.Doc, viewPlan, dimensionType, labelingTypes, out StringBuilder massage, false);
                // Runs before the rooms are processed, so the cold and hot water pipes and
                // fittings it selects are already hidden in the active view when the dimensions
                // are drawn.
                HiddenPipe();//块基础隐藏暂界面等内部管道问题
                             //收集族和管材标注的套管

                List<Room> rooms = JtFilter.GetElementsByClassAndCategory<SpatialElement>(YjBaseCommand.Doc, BuiltInCategory.OST_Rooms, YjBaseCommand.Doc.ActiveView.Id).Cast<Room>().ToList();
                // Only balconies, bathrooms, kitchens and wash rooms are handled, and the rooms
                // come from the active view.
                List<Room> rooms2 = GetWaterRooms(rooms);
                foreach (Room room in rooms2)
                {
                    // Pipe-to-wall dimensions for the room come first, followed by fixture
                    // dimensions grouped by wall.
                    LabelPipes(room, dimensionType);
                    List<FamilyInstance> waterInstances = new List<FamilyInstance>();
                    // GetRoomElements returns every element whose box meets the room's extended
                    // box. Fixtures are then picked out by family name, so any family whose name
                    // contains one of these six words qualifies.
                    List<Element> roomelements = GetRoomElements(room, YjBaseCommand.Doc);
                    foreach (var item in roomelements)
                    {
                        if (item is FamilyInstance)
                        {
                            FamilyInstance fi = item as FamilyInstance;
                            if (fi.Symbol.FamilyName.Contains("浴盆") || fi.Symbol.FamilyName.Contains("水槽") || fi.Symbol.FamilyName.Contains("洗面器") || fi.Symbol.FamilyName.Contains("便器") || fi.Symbol.FamilyName.Contains("地漏") || fi.Symbol.FamilyName.Contains("清扫口"))
                            {
                                waterInstances.Add(fi);
                            }
                        }
                    }
                    //将实例按墙分组
                    Dictionary<ElementId, List<FamilyInstance>> valuePairs = new Dictionary<ElementId, List<FamilyInstance>>();
                    // Each fixture is filed under one boundary wall, and the returned lists are
                    // used as they are below.
                    Dictionary<ElementId, List<FamilyInstance>> valuePairs2 = WallToRelyOn(room, waterInstances, out StringBuilder sb1);//不包含隔断，判断的话需要建墙->包含隔断
                    List<ElementId> roomwallids = new List<ElementId>();
                    foreach (var item in valuePairs2)
                    {
                        roomwallids.Add(item.Key);
                    }
                    List<List<ElementId>> whole = new List<List<ElementId>>();
                    // Merges walls that lie on one line or very close to each other. For each wall
                    // i the inner loop runs backward, so RemoveAt(j) never shifts an index still
                    // to be visited, and walls taken into a group are not visited again as i.
                    // Example: walls [A, B, C] with C collinear with A give [[C, A], [B]], so the
                    // group key below is C, not A.
                    for (int i = 0; i < roomwallids.Count; i++)
                    {
                        Line l1 = JtElement.GetCurve(YjBaseCommand.Doc.GetElement(roomwallids[i]) as Wall).GetLine();
                        List<ElementId> ele = new List<ElementId>();
                        for (int j = roomwallids.Count - 1; j > i; j--)
                        {
                            Line l2 = JtElement.GetCurve(YjBaseCommand.Doc.GetElement(roomwallids[j]) as Wall).GetLine();
                            bool isp = JtLine.IsCollinear(l1, l2, 1.49999999358832178653016237977E-05 * 51);
                            XYZ p2 = JtXYZ.GetProject(JtCurve.GetEvaluate(l1), l2);
                            double distance = p2.DistanceTo(JtCurve.GetEvaluate(l1).UniteZ(p2.Z));

                            // Two walls also merge when the midpoint of the first lies closer than
                            // MmToFoot(101) to its projection on the second, measured in plan with
                            // z aligned, even if the collinearity test fails.
                            if (isp || distance < JtUnitConversion.MmToFoot(101))
                            {
                                ele.Add(roomwallids[j]);
                                roomwallids.RemoveAt(j);
                            }
                        }
                        ele.Add(roomwallids[i]);
                        whole.Add(ele);
                    }
                    // Each group's fixtures are gathered under its first id. The first list is
                    // stored without a copy, so AddRange also grows the list held in valuePairs2
                    // under that id.
                    foreach (var listitem in whole)
                    {
                        ElementId wallid = listitem.First();
                        foreach (var item in listitem)
                        {
                            if (!valuePairs.ContainsKey(wallid))
                            {
                                valuePairs.Add(wallid, valuePairs2[item]);
                            }
                            else
                            {
                                valuePairs[wallid].AddRange(valuePairs2[item]);
                            }
                        }
                    }
                    //获取设备管道去标注管道间距
                    Line ReferenceLine = null;
                    List<Wall> wallAllS = JtElementId.MergeCollection(JtRoom.GetBoundsIsWall(room, YjBaseCommand.Doc));
                    foreach (var item in valuePairs)
                    {
                        bool isHidden = false;
                        FamilyInstance familyCloth = null;
                        var wall = YjBaseCommand.Doc.GetElement(item.Key) as Wall;
                        // The dimension line is the line of this wall's outer face, as
                        // GetInOutFace finds it relative to the room.
                        ReferenceLine = JtFace.GetCurve(wall.GetInOutFace(YjBaseCommand.commandData, room, InOutType.OutFace)).GetLine();
                        Wall wall2 = null;
                        // The first boundary wall perpendicular to the reference line gives the
                        // datum, and its inner face becomes the first reference. If no boundary
                        // wall is perpendicular, wall2 stays null and the next line throws into
                        // the outer catch, which ends the work for all remaining rooms.
                        foreach (var item1 in wallAllS)
                        {
                            bool v1 = ReferenceLine.IsVertical(JtElement.GetCurve(item1).GetLine());
                            if (v1)
                            {
                                wall2 = item1;
                                break;
                            }
                        }
                        Reference reference = wall2.GetInOutFace(YjBaseCommand.commandData, room, InOutType.InnerFace).Reference;
                        ReferenceArray referenceArray = new ReferenceArray();
                        referenceArray.Append(reference);
                        StringBuilder referenceMessage = null;
                        // Each fixture adds at most one reference after the datum face. The
                        // dimension therefore lists the datum and then the fixtures, in the order
                        // that WallToRelyOn and the merge produced.
                        foreach (var items in item.Value)
                        {
                            Reference reference1 = null;
                            Options opt = JtOptions.SetOptions(true, true, ViewDetailLevel.Fine);
                            // Along an X wall, toilets ("坐便器") and basins ("洗面器") use their Left
                            // reference plane when facing +Y and their Right plane otherwise.
                            // Along any other wall the same test is made against +X. The reference
                            // comes from JtFamilyInstance, not from the static method in this
                            // class.
                            if (ReferenceLine.Direction.GetNormal().IsVectorsEqual(XYZ.BasisX, false))
                            {
                                if (items.Symbol.FamilyName.Contains("坐便器"))
                                {
                                    if (items.FacingOrientation.IsVectorsEqual(XYZ.BasisY, false))
                                    {
                                        reference1 = JtFamilyInstance.GetSpecialFamilyReference(YjBaseCommand.Doc, items, SpecialReferenceType.Left, ref referenceMessage, opt);
                                    }
                                    else
                                    {
                                        reference1 = JtFamilyInstance.GetSpecialFamilyReference(YjBaseCommand.Doc, items, SpecialReferenceType.Right, ref referenceMessage, opt);
                                    }
                                }
                                else if (items.Symbol.FamilyName.Contains("洗面器"))
                                {
                                    if (items.FacingOrientation.IsVectorsEqual(XYZ.BasisY, false))
                                    {
                                        reference1 = JtFamilyInstance.GetSpecialFamilyReference(YjBaseCommand.Doc, items, SpecialReferenceType.Left, ref referenceMessage, opt);
                                    }
                                    else
                                    {
                                        reference1 = JtFamilyInstance.GetSpecialFamilyReference(YjBaseCommand.Doc, items, SpecialReferenceType.Right, ref referenceMessage, opt);
                                    }
                                }
                                else if (items.Symbol.FamilyName.Contains("立式清扫口") || items.Symbol.FamilyName.Contains("地漏"))
                                {
                                    isHidden = true;
                                    familyCloth = items;
                                    /////关键代码
                                    Connector connector = items.MEPModel.ConnectorManager.Connectors.Cast<Connector>().First();
                                    Pipe pipe = null;
                                    foreach (Connector connector1 in connector.AllRefs)
                                    {
                                        Element elem = connector1.Owner;
                                        if (elem.Id == items.Id || !(elem is Pipe))
                                        {

                                        }
                                        else
                                            pipe = elem as Pipe;
                                    }
                                    if (pipe != null)
                                    reference1 = new Reference(pipe);
                                }
                            }
                            else
                            {
                                if (items.Symbol.FamilyName.Contains("坐便器"))
                                {
                                    if (items.FacingOrientation.IsVectorsEqual(XYZ.BasisX, false))
                                    {
                                        reference1 = JtFamilyInstance.GetSpecialFamilyReference(YjBaseCommand.Doc, items, SpecialReferenceType.Left, ref referenceMessage, opt);
                                    }
                                    else
                                    {
                                        reference1 = JtFamilyInstance.GetSpecialFamilyReference(YjBaseCommand.Doc, items, SpecialReferenceType.Right, ref referenceMessage, opt);
                                    }
                                }
                                else if (items.Symbol.FamilyName.Contains("洗面器"))
                                {
                                    if (items.FacingOrientation.IsVectorsEqual(XYZ.BasisX, false))
                                    {
                                        reference1 = JtFamilyInstance.GetSpecialFamilyReference(YjBaseCommand.Doc, items, SpecialReferenceType.Left, ref referenceMessage, opt);
                                    }
                                    else
                                    {
                                        reference1 = JtFamilyInstance.GetSpecialFamilyReference(YjBaseCommand.Doc, items, SpecialReferenceType.Right, ref referenceMessage, opt);
                                    }
                                }
                                else if (items.Symbol.FamilyName.Contains("清扫口") || items.Symbol.FamilyName.Contains("立式清扫口") || items.Symbol.FamilyName.Contains("地漏"))
                                {
                                    isHidden = true;
                                    familyCloth = items;
                                    /////关键代码
                                    if (items.Symbol.FamilyName.Contains("清扫口") && !items.Symbol.FamilyName.Contains("立式清扫口") || items.Symbol.FamilyName.Contains("地漏"))
                                    {
                                        isHidden = true;
                                        familyCloth = items;
                                        Connector connector = items.MEPModel.ConnectorManager.Connectors.Cast<Connector>().First();
                                        Pipe pipe = null;
                                        foreach (Connector connector1 in connector.AllRefs)
                                        {
                                            Element elem = connector1.Owner;
                                            if (elem.Id == items.Id || !(elem is Pipe))
                                            {

                                            }
                                            else
                                                pipe = elem as Pipe;
                                        }
                                        if (pipe != null)
                                            reference1 = new Reference(pipe);
                                    }
                                }
                            }
                            // A null reference, for example from a drain with no attached pipe, is
                            // skipped, so that fixture simply does not appear in the chain.
                            if (reference1 != null)
                                referenceArray.Append(reference1);
                        }
                        // A dimension needs at least two references; with only the datum face,
                        // nothing is drawn for this wall.
                        if (referenceArray.Size >= 2)
                        {
                            using (Transaction transaction = new Transaction(YjBaseCommand.Doc, "尺寸标注"))
                            {
                                transaction.Start();
                                YjBaseCommand.Doc.Create.NewDimension(YjBaseCommand.Doc.ActiveView, ReferenceLine, referenceArray, dimensionType);
                                transaction.HandleError();
                                transaction.Commit();
                            }
                        }
                        // Adds a second dimension for the drain or cleanout remembered last on
                        // this wall, measured from this wall's inner face to the drain's pipe.
                        // familyCloth is overwritten for each fixture, so earlier drains on the
                        // same wall get none.
                        if (isHidden)
                        {
                            List<Wall> Wall2 = JtElementId.MergeCollection(JtRoom.GetBoundsIsWall(room, YjBaseCommand.Doc));
                            List<Wall> wallnormal = new List<Wall>();
                            foreach (Wall item1 in Wall2)
                            {
                                // Collects the boundary walls whose direction differs from this
                                // wall's and sorts them by the plan distance from the drain point
                                // to its projection on each. The outer face of the nearest one
                                // gives the base line.
                                if (!(JtElement.GetCurve(item1).GetLine().Direction.GetNormal().IsVectorsEqual(JtElement.GetCurve(wall).GetLine().Direction.GetNormal(), false)))
                                {
                                    wallnormal.Add(item1);
                                }
                            }
                            wallnormal = wallnormal.OrderBy<Wall, double>(x => JtXYZ.GetProject(JtElement.GetPoint(familyCloth), JtElement.GetCurve(x).GetLine()).DistanceTo(JtElement.GetPoint(familyCloth))).ToList();
                            Line Line3 = JtFace.GetCurve(wallnormal.FirstOrDefault().GetInOutFace(YjBaseCommand.commandData, room, InOutType.OutFace)).GetLine();
                            foreach (Wall item1 in Wall2)
                            {
                                bool v1 = ReferenceLine.IsVertical(JtElement.GetCurve(item1).GetLine());
                                if (v1)
                                {
                                    wall2 = item1;
                                    break;
                                }
                            }
                            ReferenceArray ReferenceA = new ReferenceArray();
                            Reference reference2 = wall.GetInOutFace(YjBaseCommand.commandData, room, InOutType.InnerFace).Reference;
                            ReferenceA.Append(reference2);
                            Reference reference1 = null;
                            Options opt = JtOptions.SetOptions(true, true, ViewDetailLevel.Fine);
                            // Only standing cleanouts and floor drains get a pipe reference here.
                            // A plain cleanout leaves ReferenceA holding the face alone, so no
                            // dimension is created.
                            if (familyCloth.Symbol.FamilyName.Contains("立式清扫口") || familyCloth.Symbol.FamilyName.Contains("地漏"))
                            {
                                isHidden = true;
                                Connector connector = familyCloth.MEPModel.ConnectorManager.Connectors.Cast<Connector>().First();
                                Pipe pipe = null;
                                foreach (Connector connector1 in connector.AllRefs)
                                {
                                    Element elem = connector1.Owner;
                                    if (elem.Id == familyCloth.Id || !(elem is Pipe))
                                    {

                                    }
                                    else
                                        pipe = elem as Pipe;
                                }
                                if (pipe != null)
                                    reference1 = new Reference(pipe);
                            }
                            if (reference1 != null)
                                ReferenceA.Append(reference1);
                            // line4 is Line3 shifted by the distance from Line3 to the drain
                            // point, so the dimension line runs through the drain itself. Example:
                            // Line3 on y = 0 and a drain at (3, 1.2) give a line on y = 1.2.
                            XYZ xYZ2 = JtXYZ.GetProject(JtElement.GetPoint(familyCloth), Line3);
                            Line line1 = Line.CreateBound(xYZ2, JtElement.GetPoint(familyCloth));
                            Line line4 = JtLine.Move(Line3, line1.Direction.GetNormal(), line1.Length);
                            if (ReferenceA.Size >= 2)
                            {
                                using (Transaction transaction = new Transaction(YjBaseCommand.Doc, "尺寸标注"))
                                {
                                    transaction.Start();
                                    // A failed dimension shows the exception at once, and the
                                    // transaction still commits, so the loop continues with the
                                    // next wall.
                                    try
                                    {
                                        Dimension dimension = YjBaseCommand.Doc.Create.NewDimension(YjBaseCommand.Doc.ActiveView, line4, ReferenceA, dimensionType);
                                        transaction.HandleError();
                                    }
                                    catch (Exception ex)
                                    {
                                        JtException.ShowExceptionMessage(ex);
                                    }
                                    transaction.Commit();
                                }
                            }
                        }

                    }
                }
                // Sleeves and collectors are labelled once per view, after all rooms are handled.
                CasingLabel();
            }
            catch (Exception ex)
            {
                JtString.AddLine(ErrorMessage, JtException.ExceptionMessage(ex));
                JtString.AddLine(UserMessage, "尺寸标注失败");
            }
            // Flushes whatever this method and the steps it called have collected.
            ExportMessage();
        }
        /// <summary>
        /// Places two tiers of grid dimensions on two opposite sides of the view's annotation crop.
        /// One tier gives the overall distance between the outermost grids, and the other is a
        /// chain through every grid; both are cleaned of coinciding references. The returned line
        /// is never assigned, so the method returns null on every path, and its result is the
        /// dimensions it creates.
        /// </summary>
        public Line AxisLabel(ViewPlan viewPlan, DimensionType dimensionType)
        {
            List<Line> dimensionlines = new List<Line>();
            Line lineOne = null;//备用返回值
            try
            {
                // The annotation crop shape is taken to be a rectangle. Curves 0 and 2 form one
                // pair of opposite sides and curves 1 and 3 the other, and each pair is keyed by
                // the direction of its first side.
                CurveLoop curveArray = viewPlan.GetCropRegionShapeManager().GetAnnotationCropShape();//获取裁切区域边界
                List<Curve> curves = new List<Curve>();
                foreach (var item in curveArray)
                {
                    curves.Add(item as Curve);
                }
                Dictionary<XYZ, List<Curve>> valuePairs = new Dictionary<XYZ, List<Curve>>();
                valuePairs.Add(JtCurve.GetLine(curves[0]).Direction.GetNormal(), new List<Curve> { curves[0], curves[2] });
                valuePairs.Add(JtCurve.GetLine(curves[1]).Direction.GetNormal(), new List<Curve> { curves[1], curves[3] });//集中间添加--便于判断前后--不依赖创建顺序
                List<ElementId> elementIds = JtWall.GetOutWallIds(YjBaseCommand.Doc, viewPlan);
                List<Room> roomResult = new FilteredElementCollector(YjBaseCommand.Doc, viewPlan.Id)
                        .WherePasses(new RoomFilter()).Cast<Room>().ToList();
                List<Wall> TotalWall = new List<Wall>();
                foreach (Room room in roomResult)
                {
                    List<Wall> roomWall = JtElementId.MergeCollection(JtRoom.GetBoundsIsWall(room, YjBaseCommand.Doc));
                    TotalWall.AddRange(roomWall);
                }
                List<Grid> grids = JtFilter.GetElementsByClassAndCategory<Grid>(YjBaseCommand.Doc, BuiltInCategory.INVALID, viewPlan.Id);
                //轴网分组
                List<List<Grid>> GridAlls = GridGrouping(grids);
                if (GridAlls.Count == 0)
                {
                    JtTaskDialog.Show(YjBaseCommand.TaskDialog, "轴网分组标注失败");
                    return null;
                }
                foreach (List<Grid> grids1 in GridAlls)//循环放置尺寸标注
                {
                    List<Grid> gird = new List<Grid>();
                    // The longest grid of each parallel group is the baseline that decides which
                    // crop sides the group crosses.
                    gird = grids1.OrderByDescending<Grid, double>(x => x.Curve.Length).ToList();
                    Line gridLine = gird.First().Curve.GetLine();//基准线
                    List<XYZ> directions = gridLine.Direction.GetVertical();
                    XYZ p1 = gridLine.GetEndPoint(1);
                    XYZ p2 = gridLine.GetEndPoint(0);
                    XYZ p0 = JtCurve.GetEvaluate(gridLine);
                    List<Gridentity> gridentities = new List<Gridentity>();
                    List<Gridentity> gridentities1 = new List<Gridentity>();
                    XYZ v1 = JtXYZ.GetVector(p1, p2);//轴网基准线右侧
                    p1 = JtXYZ.GetExtendPoint(p1, v1, 1);
                    p2 = JtXYZ.GetExtendPoint(p2, v1.Negate(), 1);
                    Line line = null;
                    Line line1 = null;
                    foreach (Grid grid in gird)
                    {
                        //pp点用于记录轴网和辅助线的交点
                        Gridentity pp = new Gridentity();
                        Gridentity pp1 = new Gridentity();//主要依据是否多根轴网相交的延伸线
                        // When a pair's key equals the reversed baseline direction, the grids run
                        // along that pair, so the other pair, which they cross, is used as line
                        // and line1. Only the reversed direction is matched. If neither test
                        // holds, line and line1 keep the values set for an earlier grid, or stay
                        // null.
                        if (JtXYZ.IsVectorsEqual(valuePairs.FirstOrDefault().Key, gridLine.Direction.Negate().GetNormal(), false))
                        {
                            line = valuePairs.Last().Value.FirstOrDefault().GetLine();
                            line1 = valuePairs.Last().Value.Last().GetLine();
                        }
                        if (JtXYZ.IsVectorsEqual(valuePairs.Last().Key, gridLine.Direction.Negate().GetNormal(), false))
                        {
                            line = valuePairs.FirstOrDefault().Value.FirstOrDefault().GetLine();
                            line1 = valuePairs.FirstOrDefault().Value.Last().GetLine();
                        }
                        // Each grid is tested against both sides separately, so a grid that stops
                        // short of one side is absent from that side's rows.
                        XYZ pointPg = JtLine.GetInterPoint(grid.Curve.GetLine(), line);
                        XYZ pointPg1 = JtLine.GetInterPoint(grid.Curve.GetLine(), line1);
                        if (pointPg != null)
                        {
                            pp.grid = grid;
                            pp.Point = pointPg;
                            gridentities.Add(pp);
                        }
                        if (pointPg1 != null)
                        {
                            pp1.grid = grid;
                            pp1.Point = pointPg1;
                            gridentities1.Add(pp1);
                        }

                    }
                    //对轴网位置的点进行排序
                    gridentities = gridentities.OrderBy(x => Math.Round(x.Point.X, 4)).ThenBy(x => Math.Round(x.Point.Y, 4)).ToList();
                    gridentities1 = gridentities1.OrderBy(x => Math.Round(x.Point.X, 4)).ThenBy(x => Math.Round(x.Point.Y, 4)).ToList();
                    //对于垂直方向的轴网标注无需区分首尾直接全部添加进集合即可
                    XYZ vv1 = JtXYZ.GetVector(JtCurve.GetEvaluate(line1), JtCurve.GetEvaluate(line));
                    Line lineFirst = line;
                    Line linelast = line1;
                    Line linerow1 = Line.CreateBound(JtXYZ.GetExtendPoint(lineFirst.GetEndPoint(0), vv1, 2.5), JtXYZ.GetExtendPoint(lineFirst.GetEndPoint(1), vv1, 2.5));
                    Line linerow2 = Line.CreateBound(JtXYZ.GetExtendPoint(linelast.GetEndPoint(0), vv1.Negate(), 2.5), JtXYZ.GetExtendPoint(linelast.GetEndPoint(1), vv1.Negate(), 2.5));
                    ReferenceArray row1 = new ReferenceArray();
                    // When no grid crosses a side, First() throws and the catch reports "一二级标注失败".
                    row1.Append(new Reference(gridentities.First().grid));
                    row1.Append(new Reference(gridentities.Last().grid));
                    ReferenceArray row2 = new ReferenceArray();
                    row2.Append(new Reference(gridentities1.First().grid));
                    row2.Append(new Reference(gridentities1.Last().grid));
                    // The chain starts with the two outermost grids and then adds every grid
                    // again, so duplicates are expected; reartreatment removes them.
                    ReferenceArray twoLabe1 = new ReferenceArray();//作为第二道尺寸标注使用
                    foreach (var item in row1)
                    {
                        twoLabe1.Append(item as Reference);
                    }
                    gridentities.ForEach(x => twoLabe1.Append(new Reference(x.grid)));
                    Line twolinerow1 = Line.CreateBound(JtXYZ.GetExtendPoint(lineFirst.GetEndPoint(0), vv1, 1.6), JtXYZ.GetExtendPoint(lineFirst.GetEndPoint(1), vv1, 1.6));
                    ReferenceArray twoLabe2 = new ReferenceArray();//作为第二道尺寸标注使用
                    foreach (var item in row2)
                    {
                        twoLabe2.Append(item as Reference);
                    }
                    gridentities1.ForEach(x => twoLabe2.Append(new Reference(x.grid)));
                    Line twolinerow2 = Line.CreateBound(JtXYZ.GetExtendPoint(linelast.GetEndPoint(0), vv1.Negate(), 1.6), JtXYZ.GetExtendPoint(linelast.GetEndPoint(1), vv1.Negate(), 1.6));
                    dimensionlines.Add(linerow1);
                    dimensionlines.Add(linerow2);
                    dimensionlines.Add(twolinerow1);
                    dimensionlines.Add(twolinerow2);
                    List<Line> twoName = new List<Line>() { twolinerow1, twolinerow2 };
                    //三个及以上轴网重复验证测试
                    if (row1.Size > 0)
                    {
                        row1 = reartreatment(row1, linerow1, viewPlan);
                        row2 = reartreatment(row2, linerow2, viewPlan);
                    }
                    if (twoLabe1.Size > 0)
                    {
                        twoLabe1 = reartreatment(twoLabe1, twolinerow1, viewPlan);
                        twoLabe2 = reartreatment(twoLabe2, twolinerow2, viewPlan);
                    }
                    //对于水平方向的轴网标注必须先进行排序才能进行
                    using (Transaction transaction = new Transaction(YjBaseCommand.Doc, "创建"))
                    {
                        transaction.Start();
                        transaction.HandleError();
                        Dimension dimension1 = YjBaseCommand.Doc.Create.NewDimension(viewPlan, linerow1, row1, dimensionType);
                        dimension1.get_Parameter(BuiltInParameter.ELEM_SUPPRESS_SPATIAL_READOUT_PARAM).Set(0);
                        Dimension dimension2 = YjBaseCommand.Doc.Create.NewDimension(viewPlan, linerow2, row2, dimensionType);
                        dimension2.get_Parameter(BuiltInParameter.ELEM_SUPPRESS_SPATIAL_READOUT_PARAM).Set(0);
                        Dimension dimension3 = YjBaseCommand.Doc.Create.NewDimension(viewPlan, twolinerow1, twoLabe1, dimensionType);
                        dimension3.get_Parameter(BuiltInParameter.ELEM_SUPPRESS_SPATIAL_READOUT_PARAM).Set(0);
                        Dimension dimension4 = YjBaseCommand.Doc.Create.NewDimension(viewPlan, twolinerow2, twoLabe2, dimensionType);
                        dimension4.get_Parameter(BuiltInParameter.ELEM_SUPPRESS_SPATIAL_READOUT_PARAM).Set(0);
                        transaction.HandleError();
                        transaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                JtString.AddLine(ErrorMessage, JtException.ExceptionMessage(ex));
                JtString.AddLine(UserMessage, "一二级标注失败");
            }
            ExportMessage();
            return lineOne;
        }
        /// <summary>
        /// 重复性处理--墙壁无内外面，没有对角线墙体，判断标准-->墙方向和面全明确相等，墙的厚度相等
        /// </summary>
        /// <param name="refArray"></param>
        /// <param name="l"></param>
        /// <param name="vp"></param>
        /// <returns></returns>
        private ReferenceArray reartreatment(ReferenceArray refArray, Line l, ViewPlan vp)
        {
            try
            {
                // Removes references that coincide. For each pair a temporary dimension is made
                // and its ValueString parsed. A zero means both references lie at the same place,
                // and the later one is dropped. Example: [A, B, A2] with A2 on top of A gives [A,
                // B].
                ReferenceArray referenceArray = new ReferenceArray();
                List<Reference> itemList = new List<Reference>();
                foreach (var item in refArray)
                {
                    itemList.Add(item as Reference);
                }
                using (TransactionGroup transGroup = new TransactionGroup(YjBaseCommand.Doc, "处理"))
                {
                    transGroup.Start();
                    using (Transaction transaction = new Transaction(YjBaseCommand.Doc, "测试"))
                    {
                        transaction.Start();
                        transaction.HandleError();//重复代码总删除
                        for (int i = 0; i < itemList.Count; i++)
                        {
                            // The inner loop runs backward so that RemoveAt(j) never shifts an
                            // index still to be checked.
                            for (int j = itemList.Count - 1; j > i; j--)
                            {
                                ReferenceArray refar = new ReferenceArray();
                                refar.Append(itemList[i]);
                                refar.Append(itemList[j]);
                                double length = 0;
                                // double.Parse reads the dimension's displayed text. A value that
                                // is not a plain number under the current format throws, and the
                                // method then returns null.
                                length = double.Parse(YjBaseCommand.Doc.Create.NewDimension(vp, l, refar).ValueString);
                                if (length == 0)
                                {
                                    itemList.RemoveAt(j);
                                }
                            }
                        }
                        transaction.HandleError();//重复代码总删除
                        transaction.Commit();
                    }
                    // The group is rolled back so that none of the temporary dimensions remain;
                    // the pruned list is kept in memory.
                    transGroup.RollBack();
                }
                foreach (var item in itemList)
                {
                    referenceArray.Append(item);
                }
                return referenceArray;
            }
            catch (Exception ex)
            {
                JtString.AddLine(ErrorMessage, JtException.ExceptionMessage(ex));
                // Returns null on failure. AxisLabel then passes that null array on to
                // NewDimension inside its own try block.
                return null;
            }
        }
        /// <summary>
        /// 轴网分组
        /// </summary>
        /// <param name="allGrids"></param>
        /// <returns></returns>
        private List<List<Grid>> GridGrouping(List<Grid> allGrids)
        {
            List<List<Grid>> grids = new List<List<Grid>>();
            // Each pass takes a grid together with every grid parallel to it and removes them all
            // from the input list, which empties the caller's list. The index then starts again at
            // the first grid left.
            for (int i = 0; i < allGrids.Count; i++)
            {
                // Every grid parallel to the seed grid joins its group, and the seed comes first.
                // Example: grids [A horizontal, B vertical, C horizontal] give [[A, C], [B]].
                Grid gridDiameter = allGrids[i];//取出一个标准管，起始的作为标准管
                List<Grid> gridsDiameter = new List<Grid>();//清空并添加标准管
                gridsDiameter.Add(gridDiameter);
                for (int j = 0; j < allGrids.Count; j++)
                {
                    if (i == j)
                    {
                        continue;
                    }
                    Grid pipeDiameter1 = allGrids[j];
                    if (JtLine.IsParallel(gridDiameter.Curve.GetLine(), pipeDiameter1.Curve.GetLine()))//平行
                    {
                        gridsDiameter.Add(pipeDiameter1);
                    }
                }
                grids.Add(gridsDiameter);//group分好了
                foreach (var item in gridsDiameter)
                {
                    allGrids.Remove(item);
                }
                i = -1;
            }
            return grids;
        }
        /// <summary>
        /// 获取指定范围模型
        /// </summary>
        /// <param name="room"></param>
        /// <returns></returns>
        public List<Element> GetRoomElements(Element room, Document Doc)
        {
            // The box is the room's bounding box in the plan that GetViewPlan returns for it. Its
            // bottom is lowered to MmToFoot(500) below the level's "立面" value, so elements
            // reaching just under the level also pass.
            ViewPlan viewPlan = room.GetViewPlan(Doc);
            BoundingBoxXYZ bb = room.get_BoundingBox(viewPlan);
            Level level = viewPlan.GenLevel;
            double LevelValue = JtElement.GetParameter(level, "立面").AsDouble();
            XYZ p1 = new XYZ(bb.Min.X, bb.Min.Y, LevelValue - JtUnitConversion.MmToFoot(500));
            XYZ p2 = new XYZ(bb.Max.X, bb.Max.Y, bb.Max.Z);
            Outline outline = new Outline(p1, p2);
            // Create a filter for elements whose bounding box intersects the outline
            BoundingBoxIntersectsFilter filter = new BoundingBoxIntersectsFilter(outline);
            FilteredElementCollector collectorM = new FilteredElementCollector(Doc);
            // The collector covers the whole document with no category or view filter. Walls,
            // rooms, pipes and fixtures all come back as long as their boxes meet the outline.
            List<Element> eles = collectorM.WherePasses(filter).ToList();
            return eles;
        }
        /// <summary>
        /// 标注污水管道与墙面的距离
        /// </summary>
        /// <param name="room"></param>
        /// <param name="dimensionType"></param>
        public void LabelPipes(Room room, DimensionType dimensionType)
        {
            try
            {
                //本层所有元素集
                List<Element> elements = GetRoomElements(room, YjBaseCommand.Doc);
                List<Pipe> waterPipes = new List<Pipe>();//标注中所有需要提取的管道//第一步-->确认需要管道集合
                foreach (var item in elements)
                {
                    Pipe fi = item as Pipe;
                    if (fi != null)
                    {
                        // Keeps pipes running along X with a zero Z component, or running along Y.
                        // Because && binds before ||, the zero-Z test applies only to the X case.
                        if ((JtElement.GetCurve(fi).GetLine().Direction.GetNormal().Z == 0 && JtElement.GetCurve(fi).GetLine().Direction.GetNormal().IsVectorsEqual(XYZ.BasisX, false)) || JtElement.GetCurve(fi).GetLine().Direction.GetNormal().IsVectorsEqual(XYZ.BasisY, false))
                        {
                            // Only pipes whose system type name contains "污水" are dimensioned.
                            if (JtElement.GetParameter(fi, "系统类型").AsValueString().Contains("污水"))
                            {
                                waterPipes.Add(fi);
                            }
                        }
                    }
                }
                if (waterPipes.Count == 0)
                {
                    return;
                }
                Dictionary<int, List<Pipe>> pipesDictionary = new Dictionary<int, List<Pipe>>();
                Dictionary<int, List<Pipe>> pipesDictionary1 = new Dictionary<int, List<Pipe>>();//最终的管道集合
                List<Wall> wallAllsOfRoom = JtElementId.MergeCollection(JtRoom.GetBoundsIsWall(room, YjBaseCommand.Doc));//户型的全部墙体集合
                // Each pipe goes to the nearest boundary wall whose direction matches its own,
                // measured in plan from the pipe midpoint to its projection on the wall line. If
                // no wall matches, wallMinResult stays null and the next access throws, which the
                // catch shows in a dialog.
                foreach (var item in waterPipes)//将线分为4个集合
                {
                    //最近距离判断
                    Line line = JtElement.GetCurve(item).GetLine();
                    //对墙体面积进行判定
                    XYZ xYZ1 = JtElement.GetCurve(item).GetLine().Direction.GetNormal();
                    double lengthmin = 0;
                    Wall wallMinResult = null;
                    foreach (var item1 in wallAllsOfRoom)
                    {
                        Line wline = JtElement.GetCurve(item1).GetLine();
                        if (!(JtElement.GetCurve(item1).GetLine().Direction.GetNormal().IsVectorsEqual(xYZ1, false)))
                        {
                            continue;
                        }
                        XYZ p = JtXYZ.GetProject(JtCurve.GetEvaluate(line), wline);
                        double lengths = p.DistanceTo(JtCurve.GetEvaluate(line).UniteZ(p.Z));
                        // The first matching wall sets the starting minimum. Later walls replace
                        // it only when they are strictly closer, so on a tie the earlier wall
                        // stays.
                        if (wallMinResult == null)
                        {
                            wallMinResult = item1;
                            lengthmin = lengths;
                        }
                        if (lengths < lengthmin)
                        {
                            lengthmin = lengths;
                            wallMinResult = item1;
                        }
                    }
                    if (pipesDictionary.ContainsKey(wallMinResult.Id.IntegerValue))
                    {
                        pipesDictionary[wallMinResult.Id.IntegerValue].Add(item);
                    }
                    else
                    {
                        pipesDictionary.Add(wallMinResult.Id.IntegerValue, new List<Pipe> { item });
                    }
                }
                List<List<ElementId>> mergeLists = new List<List<ElementId>>();
                List<ElementId> roomwallids = new List<ElementId>();
                foreach (var item in pipesDictionary)
                {
                    roomwallids.Add(new ElementId(item.Key));
                }
                //对墙体进行整理，主要是目的是将相似参考墙进行合并群，然后在执行尺寸标注
                for (int i = 0; i < roomwallids.Count; i++)
                {
                    Line l1 = JtElement.GetCurve(YjBaseCommand.Doc.GetElement(roomwallids[i]) as Wall).GetLine();
                    List<ElementId> ele = new List<ElementId>();
                    for (int j = roomwallids.Count - 1; j > i; j--)
                    {
                        Line l2 = JtElement.GetCurve(YjBaseCommand.Doc.GetElement(roomwallids[j]) as Wall).GetLine();
                        bool isp = JtLine.IsCollinear(l1, l2, 0.0022965879265091863);
                        XYZ p2 = JtXYZ.GetProject(JtCurve.GetEvaluate(l1), l2);
                        double distance = p2.DistanceTo(JtCurve.GetEvaluate(l1).UniteZ(p2.Z));

                        if (isp || distance < JtUnitConversion.MmToFoot(101))
                        {
                            ele.Add(roomwallids[j]);
                            roomwallids.RemoveAt(j);
                        }
                    }
                    ele.Add(roomwallids[i]);
                    mergeLists.Add(ele);
                }
                // As in Dimensioning, the first list is stored without a copy, so AddRange also
                // changes the list in pipesDictionary.
                foreach (var item in mergeLists)
                {
                    ElementId key = item.First();
                    foreach (var item1 in item)
                    {
                        if (!pipesDictionary1.ContainsKey(key.IntegerValue))
                        {
                            pipesDictionary1.Add(key.IntegerValue, pipesDictionary[item1.IntegerValue]);
                        }
                        else
                        {
                            pipesDictionary1[key.IntegerValue].AddRange(pipesDictionary[item1.IntegerValue]);
                        }
                    }
                }
                // Draws one dimension per merged wall group, from the wall's inner face to the
                // first pipe of the group; the other pipes in the group get no dimension.
                foreach (var item in pipesDictionary1)
                {
                    //主要实现了对所有管道的轴线标注
                    //-->并保证多条管道并排的标注问题（因为最终会出现标注线段和参考线段的距离比管道本身还小的问题）
                    Line referenceLine = null;
                    ReferenceArray referenceArray = new ReferenceArray();
                    var wall = YjBaseCommand.Doc.GetElement(new ElementId(item.Key)) as Wall;
                    List<XYZ> v = JtElement.GetCurve(wall).GetLine().Direction.GetVertical();//获取墙体的方向向量
                    // The dimension line starts at the pipe midpoint and runs 1 along the first
                    // direction that GetVertical returns for the wall.
                    referenceLine = Line.CreateBound(JtCurve.GetEvaluate(item.Value.First().GetCurve().GetLine()), JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(item.Value.First().GetCurve().GetLine()), v.First(), 1));
                    Reference reference = wall.GetInOutFace(YjBaseCommand.commandData, room, InOutType.InnerFace).Reference;
                    referenceArray.Append(reference);
                    referenceArray.Append(new Reference(item.Value.First()));
                    using (Transaction transaction = new Transaction(YjBaseCommand.Doc, "尺寸标注"))
                    {
                        transaction.Start();
                        transaction.HandleError();
                        YjBaseCommand.Doc.Create.NewDimension(YjBaseCommand.Doc.ActiveView, referenceLine, referenceArray, dimensionType);
                        transaction.HandleError();
                        transaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the other steps, an error here is shown at once with the full exception
                // text and is not added to ErrorMessage.
                JtTaskDialog.Show(YjBaseCommand.TaskDialog, ex.ToString());
            }
        }
        /// <summary>
        /// 图名标注
        /// </summary>
        /// <param name="curves"></param>
        public void FigureAnnotation(List<Curve> curves)
        {
            Family family = null;
            // The title family "DF-图名标注" is reused when it is already loaded; otherwise it is
            // loaded from the program's family library. If loading fails, family is null and its
            // first use inside the try block throws into the catch.
            List<Family> families = JtFilter.GetElementsByClassAndCategory<Family>(YjBaseCommand.Doc).Where(x => x.Name.Equals("DF-图名标注")).Cast<Family>().ToList();
            if (families.Count > 0)
            {
                family = families.First();
            }
            else
            {
                string path = BPath.ProgramPath + "\\FamilyLib\\2018\\WaterHeater\\DF-图名标注.rfa";
                family = JtFamily.Load(YjBaseCommand.Doc, "DF-图名标注", path, out StringBuilder cath);
            }
            try
            {
                FamilySymbol familySymbol = YjBaseCommand.Doc.GetElement(family.GetFamilySymbolIds().First()) as FamilySymbol;
                List<Line> lines = new List<Line>();
                foreach (var item in curves)
                {
                    // Of the crop edges, only those parallel to X are kept and sorted by midpoint
                    // Y, so lines[0] is the bottom edge. The title goes 10 below that edge's
                    // midpoint. Example: a bottom edge through (5, -2.5) puts the title at (5,
                    // -12.5).
                    if (JtXYZ.IsVectorsEqual(JtCurve.GetLine(item).Direction.GetNormal(), XYZ.BasisX, false))
                    {
                        lines.Add(JtCurve.GetLine(item));
                    }
                }
                lines = lines.OrderBy(x => JtCurve.GetEvaluate(x).Y).ToList();
                XYZ VectorPoint = lines[0].GetEvaluate();
                VectorPoint = JtXYZ.GetExtendPoint(VectorPoint, new XYZ(0, -1, 0), 10);
                FamilyInstance familyInstance = null;
                using (Transaction transaction = new Transaction(YjBaseCommand.Doc, "放置图名标注"))
                {
                    transaction.Start();
                    // The instance is created in the active view, which at this point is the new
                    // detail view.
                    familyInstance = YjBaseCommand.Doc.Create.NewFamilyInstance(VectorPoint, familySymbol, YjBaseCommand.Doc.ActiveView);
                    transaction.HandleError();
                    transaction.Commit();
                }
                View view = YjBaseCommand.Doc.ActiveView;
                string vName = JtElement.GetParameter(view, BuiltInParameter.VIEW_NAME).AsString();
                string sp = "1:50";
                double length = 0;
                // The underline length is 5 per character of the view name plus 5 per character of
                // "1:50", then converted with MmToFoot. Example: a 12-character name gives 60 + 20
                // = 80.
                length = vName.Length * 5 + sp.Length * 5;
                using (Transaction transaction = new Transaction(YjBaseCommand.Doc, "修改"))
                {
                    transaction.Start();
                    familyInstance.GetParameters("图名").First().Set(vName);
                    familyInstance.GetParameters("比例").First().Set(sp);
                    familyInstance.GetParameters("标注类型").First().Set(0);
                    JtElement.GetParameter(familyInstance, "线长").Set(JtUnitConversion.MmToFoot(length));
                    // The colour override applies only in the active view.
                    JtElement.SetColor(familyInstance.Id, new Color(0, 238, 0), YjBaseCommand.Doc.ActiveView);
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                JtString.AddLine(ErrorMessage, JtException.ExceptionMessage(ex));
                JtString.AddLine(UserMessage, "图名标注失败");
            }
            ExportMessage();
        }
        /// <summary>
        /// 获取构件所依附的墙体，并按墙体分组
        /// </summary>
        /// <param name="room"></param>
        /// <param name="familyInstances"></param>
        /// <returns></returns>
        public Dictionary<ElementId, List<FamilyInstance>> WallToRelyOn(Room room, List<FamilyInstance> familyInstances, out StringBuilder errorMessgae)
        {
            // Each fixture is filed under one boundary wall of the room. If no wall passes the
            // test for a fixture, wall stays null and the dictionary access throws. That exception
            // reaches the caller, because this method has no catch.
            errorMessgae = new StringBuilder();
            Dictionary<ElementId, List<FamilyInstance>> Dic_ElementId_FamilyInstance = new Dictionary<ElementId, List<FamilyInstance>>();
            List<Wall> wallAllS = JtElementId.MergeCollection(JtRoom.GetBoundsIsWall(room, YjBaseCommand.Doc));
            foreach (FamilyInstance p in familyInstances)
            {
                XYZ facingOrientation = p.FacingOrientation;

                Wall wall = null;

                double disTance = double.MaxValue;
                XYZ pt = JtElement.GetPoint(p);
                string FamName = JtElement.GetParameter(p, "族").AsValueString();
                // Floor drains and standing cleanouts take the nearest wall whose line, moved to
                // the fixture's height, has the fixture's projection inside its segment. Walls the
                // point projects past are skipped.
                if (FamName.Contains("地漏") || FamName.Contains("立式清扫口"))//构件为这两类，取距离构件最短且交点位于墙面区域内的直线
                {
                    double dista = double.MaxValue;
                    foreach (Wall item in wallAllS)
                    {
                        Line curve = JtElement.GetCurve(item).GetLine();
                        curve = JtLine.UniteZ(curve, pt.Z);
                        XYZ ps = JtXYZ.GetProject(pt, curve);
                        bool isp = JtXYZ.IsInLine(ps, curve, false);
                        if (isp)//是否在范围内点中标
                        {
                            // Only a strictly closer wall replaces the current one, so among equal
                            // distances the first wall in wallAllS stays.
                            if (ps.DistanceTo(pt) < dista)
                            {
                                dista = ps.DistanceTo(pt);
                                wall = item;
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }
                    if (Dic_ElementId_FamilyInstance.ContainsKey(wall.Id))
                    {
                        Dic_ElementId_FamilyInstance[wall.Id].Add(p);
                    }
                    else
                    {
                        Dic_ElementId_FamilyInstance.Add(wall.Id, new List<FamilyInstance> { p });
                    }
                }
                else//构件为其他的构件，取构建方向相垂直且距离最短的直线
                {
                    foreach (Wall item in wallAllS)
                    {
                        Line curve = JtElement.GetCurve(item).GetLine();
                        XYZ vt = curve.Direction;//墙的方向向量
                        XYZ vt1 = vt.Negate();
                        // Other fixtures skip walls that run in the same or opposite direction as
                        // FacingOrientation, within 0.001. They take the closest remaining wall by
                        // Curve.Distance from the fixture point.
                        if (JtXYZ.IsEqual(facingOrientation, vt, 0.001) || JtXYZ.IsEqual(facingOrientation, vt1, 0.001))
                        {
                            continue;
                        }
                        else
                        {
                            if (curve.Distance(pt) < disTance)
                            {
                                disTance = curve.Distance(pt);
                                wall = item;
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                    if (Dic_ElementId_FamilyInstance.ContainsKey(wall.Id))
                    {
                        Dic_ElementId_FamilyInstance[wall.Id].Add(p);
                    }
                    else
                    {
                        Dic_ElementId_FamilyInstance.Add(wall.Id, new List<FamilyInstance> { p });
                    }
                }
            }
            return Dic_ElementId_FamilyInstance;
        }
        #region  做法标注
        /// <summary>
        /// 标记立管径
        /// </summary>
        /// <param name="curves"></param>
        public void MarkRiser(List<Curve> curves)
        {
            //收集污立管
            List<FamilyInstance> familyInstances = JtFilter.GetElementsByClassAndCategory<FamilyInstance>(YjBaseCommand.Doc, BuiltInCategory.OST_PipeAccessory).Where(x => x.Symbol.FamilyName.Contains("通气帽")).Cast<FamilyInstance>().ToList();
            // Vent caps ("通气帽") are collected from the whole document, not just the view. The out
            // argument replaces the ErrorMessage builder with the one AddParameter returns.
            CommonUtil.AddParameter(YjBaseCommand.Doc, YjBaseCommand.UIDoc, familyInstances, "污水", out ErrorMessage);
            List<FamilyInstance> familyInstances1 = new List<FamilyInstance>();
            foreach (var item in familyInstances)
            {
                bool isHidden = true;
                // Each vent point is moved to the height of the crop rectangle and kept only when
                // it lies inside it, so vents outside the cropped area are left out.
                XYZ p1 = JtElement.GetPoint(item).UniteZ(curves.First().GetEvaluate().Z);
                if (JtXYZ.IsInPolygon(p1, curves, false))
                {
                    isHidden = true;
                }
                else
                {
                    isHidden = false;
                }
                if (isHidden)
                {
                    familyInstances1.Add(item);
                }
            }
            Dictionary<int, List<Pipe>> valuePairs = new Dictionary<int, List<Pipe>>();
            var currentLevel = YjBaseCommand.Doc.ActiveView.GenLevel;
            foreach (var item in familyInstances1)
            {
                // Gets the pipes connected from the vent's first connector and scans them in
                // order. The scan stops at the first pipe whose system type contains "废水". Until
                // then, vertical pipes whose midpoint lies on the vent in plan, within 0.001, are
                // kept under the vent's id.
                Connector connector = item.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList().FirstOrDefault();
                List<ParentPipe> parentPipe = CommonUtil.MainGetConnectorPipe(connector, new List<ParentPipe>());
                foreach (var item1 in parentPipe)
                {
                    Pipe pipe = item1.Element as Pipe;
                    if (pipe != null)
                    {
                        if (JtElement.GetParameter(pipe, "系统类型").AsValueString().Contains("废水"))
                        {
                            break;
                        }
                        else
                        {
                            Line l = JtElement.GetCurve(pipe).GetLine();
                            if (l.Direction.GetNormal().IsVectorsEqual(XYZ.BasisZ,false)&& JtCurve.GetEvaluate(l).UniteZ(0).IsEqual(JtElement.GetPoint(item).UniteZ(0), 0.001))
                            {
                                if (valuePairs.ContainsKey(item.Id.IntegerValue))
                                {
                                    valuePairs[item.Id.IntegerValue].Add(pipe);
                                }
                                else
                                {
                                    valuePairs.Add(item.Id.IntegerValue, new List<Pipe>() { pipe });
                                }
                            }
                        }
                    }
                }
            }
            // Collects the walls visible in the active view; the list is re-sorted for each riser.
            List<Wall> wallATs = JtFilter.GetElementsByClassAndCategory<Wall>(YjBaseCommand.Doc, BuiltInCategory.OST_Walls, YjBaseCommand.Doc.ActiveView.Id).ToList();
            foreach (var item in valuePairs)
            {
                Pipe pipe = item.Value.First();
                // The label text is the riser's "管道名称" value. If that lookup yields no parameter,
                // the call throws, and since MarkRiser, CreateHouseTypeEntity and CreateView have
                // no catch, the exception propagates out of CreateView.
                string pName = JtElement.GetParameter(pipe, "管道名称").AsString();
                XYZ sPoint = JtCurve.GetEvaluate((JtElement.GetCurve(pipe).GetLine()));
                // The wall nearest the riser in plan decides how the leader bends.
                wallATs = wallATs.OrderBy(x => ((((JtElement.GetCurve(x).GetLine())).Project(sPoint).XYZPoint).UniteZ(sPoint.Z)).DistanceTo(sPoint)).ToList();
                Line lineOne = JtElement.GetCurve(wallATs.First()).GetLine();
                XYZ v = lineOne.Direction.GetNormal();
                XYZ ePoint = null;
                XYZ ePoint1 = null;
                Line lineTwo = null;
                Line lineTwo1 = null;
                // For a wall along X, the leader runs from the riser to the wall, 1.5 past it,
                // then 1 along the wall, and the shelf runs 1.5 further along the wall. Example
                // with unit vectors: a riser at (0, 0) and a wall on y = 2 put the bend at (1,
                // 3.5) and the shelf end at (2.5, 3.5). For a wall along Y the two steps are 1 and
                // 1.5, and the shelf continues away from the riser instead.
                if (v.IsVectorsEqual(XYZ.BasisX, false))//向x轴对齐
                {
                    ePoint = JtXYZ.GetProject(sPoint, lineOne).UniteZ(sPoint.Z);
                    XYZ xYZs = JtXYZ.GetVector(sPoint, ePoint);
                    ePoint = JtXYZ.GetExtendPoint(ePoint, xYZs, 1.5);
                    ePoint = JtXYZ.GetExtendPoint(ePoint, v, 1);
                    ePoint1 = JtXYZ.GetExtendPoint(ePoint, v, 1.5);
                    lineTwo = Line.CreateBound(sPoint, ePoint);
                    lineTwo1 = Line.CreateBound(ePoint, ePoint1);
                }
                else if (v.IsVectorsEqual(XYZ.BasisY, false))//向y轴对齐
                {
                    ePoint = JtXYZ.GetProject(sPoint, lineOne).UniteZ(sPoint.Z);
                    XYZ xYZs = JtXYZ.GetVector(sPoint, ePoint);
                    ePoint = JtXYZ.GetExtendPoint(ePoint, xYZs, 1);
                    ePoint = JtXYZ.GetExtendPoint(ePoint, v, 1.5);
                    ePoint1 = JtXYZ.GetExtendPoint(ePoint, xYZs, 1.5);
                    lineTwo = Line.CreateBound(sPoint, ePoint);
                    lineTwo1 = Line.CreateBound(ePoint, ePoint1);
                }
                else
                {
                    // A nearest wall in any other direction ends the whole method, so the
                    // remaining risers get no label.
                    return;
                }
                // When the leader crosses a crop edge, it is mirrored through its start point,
                // about a horizontal line for a horizontal edge and a vertical line otherwise, and
                // the shelf is rebuilt from its new end. When the shelf crosses an edge, the
                // leader is mirrored about a vertical line. Both crossings are tested against the
                // lines as they were before this edge's changes.
                foreach (Curve item1 in curves)
                {
                    XYZ line1 = JtLine.GetInterPoint(lineTwo, JtCurve.GetLine(item1), false, null);
                    XYZ line2 = JtLine.GetInterPoint(lineTwo1, JtCurve.GetLine(item1), false, null);
                    if (line1 != null)
                    {
                        if (JtXYZ.IsVectorsEqual(JtCurve.GetLine(item1).Direction.GetNormal(), XYZ.BasisX, false))
                        {
                            Line line0 = Line.CreateBound(lineTwo.GetEndPoint(0).GetExtendPoint(new XYZ(1, 0, 0), 1), lineTwo.GetEndPoint(0).GetExtendPoint(new XYZ(-1, 0, 0), 1));
                            if (JtXYZ.IsVectorsEqual(v, XYZ.BasisX, false))
                            {
                                lineTwo = JtLine.Mirror(lineTwo, line0);
                            }
                            else
                            {
                                lineTwo = JtLine.Mirror(lineTwo, line0);
                            }
                            lineTwo1 = Line.CreateBound(lineTwo.GetEndPoint(1),lineTwo.GetEndPoint(1).GetExtendPoint(lineTwo1.Direction,1.5));
                        }
                        else
                        {
                            Line line0 = Line.CreateBound(lineTwo.GetEndPoint(0).GetExtendPoint(new XYZ(0, 1, 0), 1), lineTwo.GetEndPoint(0).GetExtendPoint(new XYZ(0, -1, 0), 1));
                            if (JtXYZ.IsVectorsEqual(v, XYZ.BasisX, false))
                            {
                                lineTwo = JtLine.Mirror(lineTwo, line0);
                            }
                            else
                            {
                                lineTwo = JtLine.Mirror(lineTwo, line0);
                            }
                            lineTwo1 = Line.CreateBound(lineTwo.GetEndPoint(1), lineTwo.GetEndPoint(1).GetExtendPoint(lineTwo1.Direction.Negate(), 1.5));
                        }
                    }
                    if (line2 != null)
                    {
                        Line line0 = Line.CreateBound(lineTwo.GetEndPoint(0).GetExtendPoint(new XYZ(0, 1, 0), 1), lineTwo.GetEndPoint(0).GetExtendPoint(new XYZ(0, -1, 0), 1));
                        if (JtXYZ.IsVectorsEqual(v, XYZ.BasisX, false))
                        {
                            lineTwo = JtLine.Mirror(lineTwo, line0);
                        }
                        else
                        {
                            lineTwo = JtLine.Mirror(lineTwo, line0);
                        }
                        lineTwo1 = Line.CreateBound(lineTwo.GetEndPoint(1), lineTwo.GetEndPoint(1).GetExtendPoint(lineTwo1.Direction.Negate(), 1.5));
                    }
                }
                XYZ textPoint = null;
                // The text sits 0.6 above the start of a shelf pointing +X and above the end
                // otherwise, which for a horizontal shelf is always its left end.
                if (JtXYZ.IsEqual(lineTwo1.Direction.GetNormal(), new XYZ(1, 0, 0), 0.001))
                {
                    textPoint = lineTwo1.GetEndPoint(0).GetExtendPoint(new XYZ(0, 1, 0), 0.6);
                }
                else
                {
                    textPoint = lineTwo1.GetEndPoint(1).GetExtendPoint(new XYZ(0, 1, 0), 0.6);
                }
                // A text type with size 2 and a Chinese font is obtained for each riser.
                Autodesk.Revit.DB.TextNoteType textNodeType = YjBaseCommand.Doc.DFTextNode(out StringBuilder str, 2, FontType.Chinese);
                using (TransactionGroup transGroup = new TransactionGroup(YjBaseCommand.Doc, "引线标注"))
                {
                    transGroup.Start();
                    using (Transaction transaction = new Transaction(YjBaseCommand.Doc, "引线"))
                    {
                        transaction.Start();
                        DetailCurve detailCurve = YjBaseCommand.Doc.Create.NewDetailCurve(YjBaseCommand.Doc.ActiveView, lineTwo);
                        JtDetailCurve.SetLineColor(detailCurve, YjBaseCommand.Doc, "引线", new Color(0, 238, 0), OverrideGraphicSettingWhetherOrNot.No);
                        DetailCurve detailCurve1 = YjBaseCommand.Doc.Create.NewDetailCurve(YjBaseCommand.Doc.ActiveView, lineTwo1);
                        JtDetailCurve.SetLineColor(detailCurve1, YjBaseCommand.Doc, "引线", new Color(0, 238, 0), OverrideGraphicSettingWhetherOrNot.No);
                        transaction.Commit();
                    }
                    using (Transaction transaction = new Transaction(YjBaseCommand.Doc, "创建文字"))
                    {
                        transaction.Start();
                        TextNote textNote = TextNote.Create(YjBaseCommand.Doc, YjBaseCommand.Doc.ActiveView.Id, textPoint, pName, textNodeType.Id);
                        // These Set calls change the text note type rather than the note, so they
                        // apply to every note that uses that type.
                        textNote.Symbol.GetParameter("显示边框").Set(0);
                        textNote.Symbol.GetParameter("背景").Set(1);
                        textNote.Symbol.GetParameter("颜色").Set(65280);
                        textNote.Symbol.GetParameter("文字大小").Set(JtUnitConversion.MmToFoot(2));
                        transaction.Commit();
                    }
                    // The leaders and text for one riser are merged into one undo step.
                    transGroup.Assimilate();
                }
            }
        }
        public void AddParameter(List<FamilyInstance> instances, string TypeName)
        {
            //此方法用于为其他构件添加参数...比方说提取管道的系统类型
            List<ParentPipe> parentPipe = CommonUtil.MainGetConnectorPipe(instances.FirstOrDefault().MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList().FirstOrDefault(), new List<ParentPipe>());
            // Keeps only the pipes whose system type contains TypeName.
            parentPipe = parentPipe.Where(x => x.Element is Pipe && ((Pipe)x.Element).GetParameter("系统类型").AsValueString().Contains(TypeName)).ToList();
            // If the first kept pipe already has a "管道名称" parameter, nothing is renumbered and the
            // method returns. If no pipe was kept, FirstOrDefault yields null and this check
            // throws.
            if (parentPipe.FirstOrDefault().Element.GetParameter("管道名称") != null)
            {
                return;
            }
            else
            {
                Autodesk.Revit.ApplicationServices.Application app = YjBaseCommand.UIApp.Application;
                BuiltInCategory[] builtInCategories = new BuiltInCategory[] { BuiltInCategory.OST_PipeCurves };
                // Creates the shared text parameter "管道名称" for the pipe category, so that the Set
                // calls below can find it.
                JtParameter.CreateSharInfo(app, YjBaseCommand.Doc, "管道名称"
                    , builtInCategories
                    , ParameterType.Text, BuiltInParameterGroup.INVALID
                    , SoftWareType.RevitSoftware, out StringBuilder cathMessage, true);
                Dictionary<int, List<Pipe>> valuePairs = new Dictionary<int, List<Pipe>>();
                foreach (var item in instances)
                {
                    //获取指定穿墙构件相连接的标高符合要求的管道
                    Connector connector = item.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList().FirstOrDefault();
                    List<ParentPipe> parentPipe1 = CommonUtil.MainGetConnectorPipe(connector, new List<ParentPipe>());
                    foreach (var item1 in parentPipe1)
                    {
                        Pipe pipe = item1.Element as Pipe;
                        if (pipe != null)
                        {
                            // The scan of a riser's pipes stops at the first pipe whose system
                            // type does not contain TypeName. Vertical pipes found before that
                            // point whose midpoint lies on the instance in plan are collected.
                            if (!JtElement.GetParameter(pipe, "系统类型").AsValueString().Contains(TypeName))
                            {
                                break;
                            }
                            else
                            {
                                Line l = JtElement.GetCurve(pipe).GetLine();
                                if (l.Direction.GetNormal().IsVectorsEqual(XYZ.BasisZ, false) && JtCurve.GetEvaluate(l).UniteZ(0).IsEqual(JtElement.GetPoint(item).UniteZ(0), 0.001))
                                {
                                    if (valuePairs.ContainsKey(item.Id.IntegerValue))
                                    {
                                        valuePairs[item.Id.IntegerValue].Add(pipe);
                                    }
                                    else
                                    {
                                        valuePairs.Add(item.Id.IntegerValue, new List<Pipe>() { pipe });
                                    }
                                }
                            }
                        }
                    }
                }
                // Risers are ordered by the X and then the Y of their first pipe's line origin, so
                // numbering runs left to right. The loop below relies on the new dictionary
                // yielding its entries in that order.
                valuePairs = valuePairs.OrderBy(x => JtCurve.GetLine((x.Value.First().Location as LocationCurve).Curve).Origin.X).ThenBy(x => JtCurve.GetLine((x.Value.First().Location as LocationCurve).Curve).Origin.Y).ToDictionary(x => x.Key, y => y.Value);
                using (Transaction transaction = new Transaction(YjBaseCommand.Doc, "赋值"))
                {
                    transaction.Start();
                    int i = 0;
                    foreach (var item in valuePairs)
                    {
                        i++;
                        foreach (var item1 in item.Value)
                        {
                            // Each pipe of the i-th riser is named with its system name plus "L"
                            // and i, counting from 1. Example: the third riser of a system named S
                            // becomes "SL3".
                            string str = item1.GetParameter(BuiltInParameter.RBS_SYSTEM_NAME_PARAM).AsString() + "L" + i.ToString();
                            item1.GetParameter("管道名称").Set(str);
                        }
                    }
                    transaction.Commit();
                }
            }
        }
        /// <summary>
        /// 引线标注污水套管
        /// </summary>
        public void CasingLabel()
        {
            // Sleeves ("套管") come from pipe accessories, collectors ("集热器") from mechanical
            // equipment and tanks ("水箱") from electrical equipment, all limited to the active
            // view.
            List<FamilyInstance> instances = JtFilter.GetElementsByClassAndCategory<FamilyInstance>(YjBaseCommand.Doc, BuiltInCategory.OST_PipeAccessory, YjBaseCommand.Doc.ActiveView.Id).Where(x => x.Symbol.FamilyName.Contains("套管")).ToList();
            List<FamilyInstance> familyInstances = JtFilter.GetElementsByClassAndCategory<FamilyInstance>(YjBaseCommand.Doc, BuiltInCategory.OST_MechanicalEquipment, YjBaseCommand.Doc.ActiveView.Id).Where(x => x.Symbol.FamilyName.Contains("集热器")).ToList();
            List<FamilyInstance> familyInstances1 = JtFilter.GetElementsByClassAndCategory<FamilyInstance>(YjBaseCommand.Doc, BuiltInCategory.OST_ElectricalEquipment, YjBaseCommand.Doc.ActiveView.Id).Where(x => x.Symbol.FamilyName.Contains("水箱")).ToList();
            // With no collector or no sleeve in the view the method returns, so sleeves are
            // labelled only when a collector is also visible.
            if (familyInstances.Count == 0)
            {
                return;
            }
            if (instances.Count == 0)
            {
                return;
            }
            foreach (var item in instances)
            {
                // Builds two note lines per sleeve from the value strings of its "直径" and "立面"
                // parameters.
                string str = "预留φ" + item.GetParameter("直径").AsValueString() + "PVC套管，套管内高外低";
                string str1 = "管中高度距阳台完成面" + item.GetParameter("立面").AsValueString() + "mm";
                XYZ p1 = JtElement.GetPoint(item);
                familyInstances = familyInstances.OrderBy(x => JtXYZ.UniteZ(JtElement.GetPoint(x), p1.Z).DistanceTo(p1)).ToList();
                XYZ p2 = JtElement.GetPoint(familyInstances.First());
                XYZ p3 = null;
                double length = 0;
                // The shelf length is 0.4 per character of the longer note line.
                if (str.Length > str1.Length)
                {
                    length = str.Length * 0.4;
                }
                else
                {
                    length = str1.Length * 0.4;
                }
                // The leader runs away from the nearest collector: toward -X when the sleeve lies
                // to its right, toward +X otherwise.
                if (p1.X > p2.X)
                {
                    p3 = new XYZ(-1, 0, 0);
                }
                else
                {
                    p3 = new XYZ(1, 0, 0);
                }
                // The leader rises 2 and steps 1 sideways, and then the shelf runs sideways.
                // Example: a sleeve at (10, 0), the nearest collector at (4, 0) and a longer line
                // of 20 characters give a bend at (9, 2) and a shelf end at (1, 2).
                XYZ p21 = p1.GetExtendPoint(new XYZ(0, 1, 0), 2).GetExtendPoint(p3, 1);
                XYZ p22 = p21.GetExtendPoint(p3, length);
                Line l = Line.CreateBound(p1, p21);//入口线
                Line l1 = Line.CreateBound(p21, p22);//入口线
                XYZ p4 = null;//标注第一根线的起点位置
                XYZ p5 = null;//标注第二根线的起点位置
                if (JtXYZ.IsEqual(p3, new XYZ(1, 0, 0), 0.001))
                {
                    p4 = l1.GetEndPoint(0).GetExtendPoint(new XYZ(0, 1, 0), 0.6);
                    p5 = l1.GetEndPoint(0).GetExtendPoint(new XYZ(0, -1, 0), 0.1);
                }
                else
                {
                    p4 = l1.GetEndPoint(1).GetExtendPoint(new XYZ(0, 1, 0), 0.6);
                    p5 = l1.GetEndPoint(1).GetExtendPoint(new XYZ(0, -1, 0), 0.1);
                }
                //初始化文字类型
                Autodesk.Revit.DB.TextNoteType textNodeType = YjBaseCommand.Doc.DFTextNode(out StringBuilder str3, 2, FontType.Chinese);
                using (TransactionGroup transGroup = new TransactionGroup(YjBaseCommand.Doc, "引线标注"))
                {
                    transGroup.Start();
                    using (Transaction transaction = new Transaction(YjBaseCommand.Doc, "引线标注"))
                    {
                        transaction.Start();
                        DetailCurve detailCurve = YjBaseCommand.Doc.Create.NewDetailCurve(YjBaseCommand.Doc.ActiveView, l);
                        JtDetailCurve.SetLineColor(detailCurve, YjBaseCommand.Doc, "1", new Color(0, 238, 0), OverrideGraphicSettingWhetherOrNot.No);
                        DetailCurve detailCurve1 = YjBaseCommand.Doc.Create.NewDetailCurve(YjBaseCommand.Doc.ActiveView, l1);
                        JtDetailCurve.SetLineColor(detailCurve1, YjBaseCommand.Doc, "1", new Color(0, 238, 0), OverrideGraphicSettingWhetherOrNot.No);
                        TextNote textNote = TextNote.Create(YjBaseCommand.Doc, YjBaseCommand.Doc.ActiveView.Id, p4, str, textNodeType.Id);
                        textNote.Symbol.GetParameter("显示边框").Set(0);
                        textNote.Symbol.GetParameter("背景").Set(1);
                        textNote.Symbol.GetParameter("颜色").Set(65280);
                        textNote.Symbol.GetParameter("文字大小").Set(JtUnitConversion.MmToFoot(2));
                        TextNote textNote1 = TextNote.Create(YjBaseCommand.Doc, YjBaseCommand.Doc.ActiveView.Id, p5, str1, textNodeType.Id);
                        textNote1.Symbol.GetParameter("显示边框").Set(0);
                        textNote1.Symbol.GetParameter("背景").Set(1);
                        textNote1.Symbol.GetParameter("颜色").Set(65280);
                        textNote1.Symbol.GetParameter("文字大小").Set(JtUnitConversion.MmToFoot(2));
                        transaction.Commit();
                    }
                    transGroup.Assimilate();
                }
            }
            //集热器标注
            if (familyInstances1.Count == 0)
            {
                return;
            }
            foreach (var item in familyInstances)
            {
                XYZ p1 = JtElement.GetPoint(item);
                // Each collector is paired with its nearest sleeve, which sets the leader's side,
                // and with its nearest tank, whose size goes into the text.
                instances = instances.OrderBy(x => JtXYZ.UniteZ(JtElement.GetPoint(x), p1.Z).DistanceTo(p1)).ToList();
                familyInstances1 = familyInstances1.OrderBy(x => JtXYZ.UniteZ(JtElement.GetPoint(x), p1.Z).DistanceTo(p1)).ToList();
                double length = JtElement.GetParameter(item.Symbol, "长度").AsDouble().FootToMm();
                double height = JtElement.GetParameter(item.Symbol, "高度").AsDouble().FootToMm();
                double heightd = JtElement.GetParameter(item.Symbol, "集热板厚度").AsDouble().FootToMm();
                // rad is twice "箱体半径", converted to mm, and appears as the φ value in the note.
                // Volume is 3.14 × (rad/2000)² × (height − 40)/1000, rounded to 3 decimals and
                // shown ×1000 as litres. Example: rad 500 and height 1040 give 0.0625 × 3.14 × 1.0
                // = 0.19625, which rounds to 0.196 and is shown as 196 L.
                double rad = JtElement.GetParameter(familyInstances1.First().Symbol, "箱体半径").AsDouble().FootToMm() * 2;
                double height1 = JtElement.GetParameter(familyInstances1.First().Symbol, "箱体高度").AsDouble().FootToMm();
                double capacity = Math.Round(rad / 1000 / 2 * (rad / 1000 / 2) * 3.14 * (height1 - 40) / 1000, 3);
                // Area is length × height in square metres, rounded to 1 decimal. Example: 2000 ×
                // 1000 gives 2.
                string first = "太阳能集热器必须安装在结构托板上，集热器面积为" + Math.Round(length / 1000 * (height / 1000), 1).ToString() + "m²";
                string first1 = "太阳能集热器外形尺寸" + length.ToString() + "x" + height.ToString() + "x" + heightd.ToString() + "水箱尺寸为φ" + rad.ToString() + "x" + height1.ToString() + "(h)" + "\n" + "储水箱容积为" + (capacity * 1000).ToString() + "L";
                XYZ p = JtElement.GetPoint(instances.First());
                double length1 = 0;
                XYZ p3 = null;
                // The shelf is MmToFoot(80) long per character of the longer line.
                if (first.Length > first1.Length)
                {
                    length1 = first.Length * JtUnitConversion.MmToFoot(80);
                }
                else
                {
                    length1 = first1.Length * JtUnitConversion.MmToFoot(80);
                }
                if (p1.X > p.X)
                {
                    p3 = new XYZ(-1, 0, 0);
                }
                else
                {
                    p3 = new XYZ(1, 0, 0);
                }
                // Unlike the sleeve leader, this one drops 2 instead of rising.
                XYZ p21 = p1.GetExtendPoint(new XYZ(0, -1, 0), 2).GetExtendPoint(p3, 1);
                XYZ p22 = p21.GetExtendPoint(p3, length1);
                Line l = Line.CreateBound(p1, p21);//入口线
                Line l1 = Line.CreateBound(p21, p22);//入口线
                XYZ p4 = null;//标注第一根线的起点位置
                XYZ p5 = null;//标注第二根线的起点位置
                if (JtXYZ.IsEqual(p3, new XYZ(1, 0, 0), 0.001))
                {
                    p4 = l1.GetEndPoint(0).GetExtendPoint(new XYZ(0, 1, 0), 0.6);
                    p5 = l1.GetEndPoint(0).GetExtendPoint(new XYZ(0, -1, 0), 0.1);
                }
                else
                {
                    p4 = l1.GetEndPoint(1).GetExtendPoint(new XYZ(0, 1, 0), 0.6);
                    p5 = l1.GetEndPoint(1).GetExtendPoint(new XYZ(0, -1, 0), 0.1);
                }
                //初始化文字类型
                Autodesk.Revit.DB.TextNoteType textNodeType = YjBaseCommand.Doc.DFTextNode(out StringBuilder str3, 2, FontType.Chinese);
                using (TransactionGroup transGroup = new TransactionGroup(YjBaseCommand.Doc, "引线标注"))
                {
                    transGroup.Start();
                    using (Transaction transaction = new Transaction(YjBaseCommand.Doc, "引线标注"))
                    {
                        transaction.Start();
                        DetailCurve detailCurve = YjBaseCommand.Doc.Create.NewDetailCurve(YjBaseCommand.Doc.ActiveView, l);
                        JtDetailCurve.SetLineColor(detailCurve, YjBaseCommand.Doc, "1", new Color(0, 238, 0), OverrideGraphicSettingWhetherOrNot.No);
                        DetailCurve detailCurve1 = YjBaseCommand.Doc.Create.NewDetailCurve(YjBaseCommand.Doc.ActiveView, l1);
                        JtDetailCurve.SetLineColor(detailCurve1, YjBaseCommand.Doc, "1", new Color(0, 238, 0), OverrideGraphicSettingWhetherOrNot.No);
                        TextNote textNote = TextNote.Create(YjBaseCommand.Doc, YjBaseCommand.Doc.ActiveView.Id, p4, first, textNodeType.Id);
                        textNote.Symbol.GetParameter("显示边框").Set(0);
                        textNote.Symbol.GetParameter("背景").Set(1);
                        textNote.Symbol.GetParameter("颜色").Set(65280);
                        // Text size 1 is written to the type here. When DFTextNode returns the
                        // same type as it did for the sleeve notes, those notes change size too.
                        textNote.Symbol.GetParameter("文字大小").Set(JtUnitConversion.MmToFoot(1));
                        TextNote textNote1 = TextNote.Create(YjBaseCommand.Doc, YjBaseCommand.Doc.ActiveView.Id, p5, first1, textNodeType.Id);
                        textNote1.Symbol.GetParameter("显示边框").Set(0);
                        textNote1.Symbol.GetParameter("背景").Set(1);
                        textNote1.Symbol.GetParameter("颜色").Set(65280);
                        textNote1.Symbol.GetParameter("文字大小").Set(JtUnitConversion.MmToFoot(1));
                        transaction.Commit();
                    }
                    transGroup.Assimilate();
                }
            }
        }
        #endregion
        #region  UI控件
        #region  控件：筛选平面图中房间（或者使用soulType筛选平面域）
        /// <summary>
        /// Keeps each room for which any one of the four JtRoom tests holds, in the input order; a
        /// room matching several tests is added only once.
        /// </summary>
        public List<Room> GetWaterRooms(List<Room> rooms)
        {
            List<Room> result = new List<Room>();
            foreach (Room room in rooms)
            {
                if (JtRoom.IsBalcony(room))
                {
                    result.Add(room);
                }
                else if (JtRoom.IsBathroom(room))
                {
                    result.Add(room);
                }
                else if (JtRoom.IsKitchen(room))
                {
                    result.Add(room);
                }
                else if (JtRoom.IsWashRoom(room))
                {
                    result.Add(room);
                }
            }
            return result;
        }
        #endregion
        #region  控件：隐藏管道（标高，管道）

        /// <summary>
        /// 隐藏冷热水管道及其管件
        /// </summary>
        public void HiddenPipe()
        {
            try
            {
                // Only non-vertical pipes are considered, so vertical cold and hot water risers
                // stay visible.
                List<Pipe> pipes = JtFilter.GetElementsByClassAndCategory<Pipe>(YjBaseCommand.Doc, BuiltInCategory.OST_PipeCurves, YjBaseCommand.Doc.ActiveView.Id).Where(x => !JtXYZ.IsVectorsEqual(JtElement.GetCurve(x).GetLine().Direction.GetNormal(), XYZ.BasisZ, false)).ToList();
                List<ElementId> hiddenEles = new List<ElementId>();
                foreach (var item in pipes)
                {
                    string result = JtElement.GetParameter(item, "系统类型").AsValueString();
                    // A pipe is hidden when its system type name contains "冷水" or "热水".
                    if (result.Contains("冷水") || result.Contains("热水"))
                    {
                        hiddenEles.Add(item.Id);
                    }
                }
                List<ElementId> hiddenFitting = new List<ElementId>();
                // Elbows ("弯头") and tees ("三通") in the view are hidden when any one of their
                // connectors belongs to domestic hot or cold water.
                List<FamilyInstance> instances = JtFilter.GetElementsByClassAndCategory<FamilyInstance>(YjBaseCommand.Doc, BuiltInCategory.OST_PipeFitting
                    , YjBaseCommand.Doc.ActiveView.Id).Where(x => x.Symbol.FamilyName.Contains("弯头") || x.Symbol.FamilyName.Contains("三通")).ToList();
                StringBuilder sb = new StringBuilder();
                foreach (var item in instances)
                {
                    JtString.AddLine(sb, item.Id + ",");
                    List<Connector> pcs = item.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList();
                    foreach (Connector conn in pcs)
                    {
                        if (conn.PipeSystemType == PipeSystemType.DomesticHotWater || conn.PipeSystemType == PipeSystemType.DomesticColdWater)//满足有一部分属于冷热水管即可
                        {
                            hiddenFitting.Add(item.Id);
                            break;
                        }
                    }
                }
                ViewPlan vp = YjBaseCommand.Doc.ActiveView as ViewPlan;
                hiddenEles.AddRange(hiddenFitting);
                // All collected pipes and fittings are hidden in one transaction, in the active
                // view only; when nothing was collected, no transaction is opened.
                if (hiddenEles.Count != 0)
                {
                    using (Transaction transaction = new Transaction(YjBaseCommand.Doc, "隐藏"))
                    {
                        transaction.Start();
                        vp.HideElements(hiddenEles);
                        transaction.Commit();
                    }

                }
            }
            catch (Exception ex)
            {
                JtString.AddLine(ErrorMessage, JtException.ExceptionMessage(ex));
                JtString.AddLine(UserMessage, "隐藏失败");
            }
            ExportMessage();
        }


        /// <summary>
        /// The log is written and the dialog shown every time this runs. The builders are cleared
        /// afterwards, so each message is reported once.
        /// </summary>
        public void ExportMessage()
        {
            // Each builder is flushed only when it holds text. Steps call this at their ends, so a
            // note queued with no call after it, such as the failure note from
            // CreateHouseTypeEntity, is shown by the next step that calls it.
            if (ErrorMessage.Length > 0)
            {
                debugLog.Error(ErrorMessage.ToString());
                ErrorMessage.Clear();
            }
            if (UserMessage.Length > 0)
            {
                JtTaskDialog.Show(YjBaseCommand.TaskDialog, UserMessage.ToString());
                UserMessage.Clear();
            }
        }

        #endregion
        #endregion
    }
}
