/*
 * Replaces every sheet in the Revit document with automatically laid-out sheets: one per floor
 * plan, one per remaining elevation or detail section, and one shared sheet for the east and west
 * elevations. DoWork sets fixed millimetre sizes for the known title blocks, measures each view
 * through GetViewData, picks a fitting title block with GetokSymbo, and builds each sheet with
 * Sheet. The measuring transactions are always rolled back, so only the sheet transactions change
 * the model. When GetokSymbo can fit a view only by swapping its dimensions, it sets isok, and the
 * caller then rotates the title block 270 degrees. Per-sheet failures go into the ErrorMessage and
 * UserMessage builders instead of stopping the run.
 */
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.Command;
using ObnoRex.ResidentialWaterMonomer.AutomaticLayout.Entity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using ObnoRex.RevitCommon.ExpansionModule;
using Autodesk.Revit.UI.Selection;
using System.Text;
using ObnoRex.RevitCommon.LogHelper;

namespace ObnoRex.ResidentialWaterMonomer.AutomaticLayout.Cmd
{
    /// <summary>
    /// Manual mode is needed because every step opens, commits or rolls back its own Transaction on
    /// Doc.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class AutomaticLayoutMain : YjBaseCommand
    {
        /// <summary>
        /// Steps run in a fixed order: delete old sheets, size the title blocks, measure plans and
        /// sections, build the combined east/west sheet, create the other sheets from number 1,
        /// then renumber the combined sheet to follow the last one.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message,
           ElementSet elements)
        {
            //一.图纸预删除
            DeleteViewSheet();
            //获取视口的族类型
            ElementType v = new FilteredElementCollector(Doc)
                .OfClass(typeof(ElementType)).Cast<ElementType>().Where(a => a.Name.Contains("无标题") && a.FamilyName == "视口").First();
            //二.布图
            //1.标题栏
            List<FamilySymbol> titleBlocks = new FilteredElementCollector(Doc)
                .OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>().Where(x =>
                x.Name.Contains("A") && x.Name.Contains("建筑")).ToList();

            //2.视图
            List<ViewportEntity> viewplanData = new List<ViewportEntity>();
            // Title blocks are kept in collector order, and GetokSymbo takes the first one that
            // fits, so this order decides which frame a view gets.
            foreach (FamilySymbol titleBlock in titleBlocks)
            {
                var name = titleBlock.Name;
                ViewportEntity viewPortEntity = new ViewportEntity();
                // Only these five exact names get sizes; Lenght is the horizontal paper size and
                // Widht the vertical one, both in millimetres.
                switch (name)
                {
                    case "A2 - 建筑":
                        viewPortEntity.name = titleBlock.Name;  //图框名字
                        viewPortEntity.Lenght = 516;  //图框长度 单位毫米
                        viewPortEntity.Widht = 400;   //图框宽度 单位毫米
                        viewPortEntity.FamilySymbol = titleBlock;
                        break;
                    case "A1 - 建筑":
                        viewPortEntity.name = titleBlock.Name;  //图框名字
                        viewPortEntity.Lenght = 760;  //图框长度 单位毫米
                        viewPortEntity.Widht = 570;   //图框宽度 单位毫米
                        viewPortEntity.FamilySymbol = titleBlock;
                        break;
                    case "A1-1〡4 - 建筑":
                        viewPortEntity.name = titleBlock.Name;  //图框名字
                        viewPortEntity.Lenght = 970;  //图框长度 单位毫米
                        viewPortEntity.Widht = 570;   //图框宽度 单位毫米
                        viewPortEntity.FamilySymbol = titleBlock;
                        break;
                    case "A1-1〡2 - 建筑":
                        viewPortEntity.name = titleBlock.Name;  //图框名字
                        viewPortEntity.Lenght = 1180;  //图框长度 单位毫米
                        viewPortEntity.Widht = 570;   //图框宽度 单位毫米
                        viewPortEntity.FamilySymbol = titleBlock;
                        break;
                    case "A0 - 建筑":
                        viewPortEntity.name = titleBlock.Name;  //图框名字
                        viewPortEntity.Lenght = 1100;  //图框长度 单位毫米
                        viewPortEntity.Widht = 820;   //图框宽度 单位毫米
                        viewPortEntity.FamilySymbol = titleBlock;
                        break;
                    default:
                        // An unrecognised title block is skipped entirely, so it is never added to
                        // the candidate list.
                        continue;
                }
                viewplanData.Add(viewPortEntity);
            }

            //获数据
            List<ViewportEntity> drawingEntitys = new List<ViewportEntity>();
            //平面视图
            List<ViewPlan> viewPlans = new List<ViewPlan>();

            // Levels are grouped by name; only the first level of each group is used, and groups
            // whose key contains 室外 are skipped.
            Dictionary<string, List<Level>> levelInfo = Doc.GetEntityLevels();
            foreach (var item in levelInfo)
            {
                if (item.Key.Contains("室外"))
                {
                    continue;
                }
                // Each kept level group adds two plan views, one for each of the two names passed,
                // so viewPlans holds twice as many entries as kept groups.
                var a1 = item.Value.First().GetViewPlan(Doc, null, "消防出图", null);//获取楼层
                var a2 = item.Value.First().GetViewPlan(Doc, null, "给排水出图", null);
                viewPlans.Add(a1);
                viewPlans.Add(a2);
            }

            // Plan sizes come from the extent of their grids, scaled to paper millimetres; see
            // GetViewData.
            drawingEntitys = GetViewData(viewPlans, viewplanData);
            // First() throws when the document has no elevation view family type; the same holds
            // for the detail type on the next line.
            ViewFamilyType elevationViewType = (from x in new FilteredElementCollector(Doc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>() where x.ViewFamily == ViewFamily.Elevation select x).First();
            ViewFamilyType detailViewType = (from x in new FilteredElementCollector(Doc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>() where x.ViewFamily == ViewFamily.Detail select x).First();
            // Only sections whose type is exactly one of those two types are laid out.
            List<ViewSection> viewSections = (from x in new FilteredElementCollector(Doc).OfClass(typeof(ViewSection)).Cast<ViewSection>() where (x.GetTypeId() == detailViewType.Id || x.GetTypeId() == elevationViewType.Id) select x).ToList();

            List<ViewportEntity> data2 = new List<ViewportEntity>();
            data2 = GetViewData(viewSections, viewplanData);

            //3 特殊处理东西面
            ViewSheet viewSheet = null;
            // All east and west elevations are packed side by side onto one sheet, so they are
            // pulled out of data2 before the normal sheet creation.
            try
            {
                var newvs = new ViewportEntity();
                newvs.name = "东西立面";
                newvs.Type = "立面";
                foreach (var item in data2)
                {
                    if (item.name.Contains("东立面") || item.name.Contains("西立面"))
                    {
                        // Each matching elevation adds its length plus a 50 mm gap, e.g.
                        // elevations of 300 and 280 mm add 680 mm; the width is taken from the
                        // last match.
                        newvs.Lenght += item.Lenght + 50;
                        newvs.Widht = item.Widht;
                        newvs.ids.Add(item);
                    }
                }
                // A null result means no title block fits the combined strip; then no combined
                // sheet is made and the elevations stay in data2 for their own sheets.
                var familySymbol = GetokSymbo(newvs, viewplanData);
                if (familySymbol != null)
                {
                    using (Transaction ts = new Transaction(Doc, "东西"))
                    {
                        ts.Start();
                        // The combined sheet is first numbered 0 and renumbered in step 5, after
                        // the number of other sheets is known.
                        viewSheet = Sheet(familySymbol, newvs, 0);
                        var titleblock = new FilteredElementCollector(Doc)
                            .OfCategory(BuiltInCategory.OST_TitleBlocks)
                            .OwnedByView(viewSheet.Id)
                            .Cast<FamilyInstance>().Where(x => x.OwnerViewId.IntegerValue == viewSheet.Id.IntegerValue).FirstOrDefault();
                        var tmax = titleblock.get_BoundingBox(viewSheet).Max;
                        var newHeight = titleblock.get_BoundingBox(viewSheet).Min.UniteZ(tmax.Z);
                        // The anchor is a point on the line from the title block's top corner to
                        // its bottom corner at the same height, and serves as the sheet centre for
                        // placing viewports.
                        var centpoint = Line.CreateBound(tmax, newHeight).GetEvaluate();
                        XYZ vector = -XYZ.BasisX;
                        foreach (var item in newvs.ids)
                        {
                            // The first viewport goes left of the anchor by 50 mm plus half its
                            // length; vector then flips to +X, so every later one goes to the
                            // right by the same rule.
                            var newpointVpt = centpoint.GetExtendPoint(vector, (50 + item.Lenght / 2).MmToFoot());
                            var viewport = Autodesk.Revit.DB.Viewport.Create(Doc, viewSheet.Id, item.id, newpointVpt);
                            // Every viewport gets the viewport type v, which was found by name at
                            // the start.
                            viewport.get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM).Set(v.Id);
                            vector = XYZ.BasisX;
                        }
                        if (newvs.isok)
                        {
                            Line viewLine1 = Line.CreateBound(centpoint, centpoint + XYZ.BasisZ);
                            // Set when the strip fitted only with its dimensions swapped; turning
                            // the frame 270 degrees about the vertical axis through the anchor
                            // lines it up with the views.
                            ElementTransformUtils.RotateElement(Doc, titleblock.Id, viewLine1, 270.0.AngleToRadian());
                        }
                        // Removing by index with i-- keeps the next item from being skipped; these
                        // elevations are already on the combined sheet and must not get their own.
                        for (int i = 0; i < data2.Count; i++)
                        {
                            if (data2[i].name.Contains("东立") || data2[i].name.Contains("西立"))
                            {
                                data2.RemoveAt(i);
                                i--;
                            }
                        }
                        ts.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrowing ends the command here, and disposing the open transaction undoes the
                // combined sheet.
                throw;
            }

            // Plans come first, then the remaining sections; this order sets the sheet numbers 1,
            // 2, 3 and so on.
            List<ViewportEntity> viewplanData1 = new List<ViewportEntity>();
            viewplanData1.AddRange(drawingEntitys);
            viewplanData1.AddRange(data2);
            //4图纸创建
            CretareViewSheet(viewplanData1, viewplanData, 1, v);

            //5修改图名
            if (viewSheet != null)
            {
                // The combined sheet is numbered one past the last sheet, e.g. 7 other sheets give
                // "水施 - 08 " and 12 give "水施 -13 ".
                try
                {
                    using (Transaction t = new Transaction(Doc, "修改东西立面"))
                    {
                        t.Start();
                        if (viewplanData1.Count + 1 < 10)
                        {
                            viewSheet.get_Parameter(BuiltInParameter.SHEET_NUMBER).Set("水施 - 0" + (viewplanData1.Count + 1).ToString() + " ");

                        }
                        else
                        {
                            viewSheet.get_Parameter(BuiltInParameter.SHEET_NUMBER).Set("水施 -" + (viewplanData1.Count + 1).ToString() + " ");
                        }
                        viewSheet.GetParameter("图号").Set((viewplanData1.Count + 1).ToString());
                        t.Commit();
                    }

                }
                catch (Exception ex)
                {
                    // A failure here is only recorded; the sheets already created stay, and the
                    // command still reports success.
                    ErrorMessage.AddLine(ex.ExceptionMessage());
                    UserMessage.AddLine("东西立面操作失败");
                }

            }

            return Result.Succeeded;
        }
        DebugLog errorLog = new DebugLog("自动布图", SoftWareType.RevitModel);
        /// <summary>
        /// Gathers the exception text of each failed step.
        /// </summary>
        StringBuilder ErrorMessage = new StringBuilder();
        /// <summary>
        /// Gathers short user-facing lines naming each view that failed.
        /// </summary>
        StringBuilder UserMessage = new StringBuilder();

        #region 图纸
        /// <summary>
        /// Creates every sheet inside one transaction, numbered from k (view i gets i + k), with
        /// each viewport centred on its title block and given the viewport type etType.
        /// </summary>
        public void CretareViewSheet(List<ViewportEntity> viewplan, List<ViewportEntity> drawingEntitys, int k, ElementType etType)
        {
            using (Transaction t = new Transaction(Doc, "创建图纸"))
            {
                t.Start();
                int i = 0;
                while (i < viewplan.Count)
                {
                    // The try/catch is per view, so one failing view is logged and the loop moves
                    // on to the next.
                    try
                    {
                        // Besides choosing the frame, this call may set isok on the entity, which
                        // the rotation below reads.
                        var familySymbol = GetokSymbo(viewplan[i], drawingEntitys);
                        var viewSheet = Sheet(familySymbol ,viewplan[i], i + k);
                        var titleblock = new FilteredElementCollector(Doc)
                        .OfCategory(BuiltInCategory.OST_TitleBlocks)
                        .OwnedByView(viewSheet.Id).Cast<FamilyInstance>().Where(x => x.OwnerViewId.IntegerValue == viewSheet.Id.IntegerValue).FirstOrDefault();
                        var tmax = titleblock.get_BoundingBox(viewSheet).Max;
                        var newHeight = titleblock.get_BoundingBox(viewSheet).Min.UniteZ(tmax.Z);
                        var centpoint = Line.CreateBound(tmax, newHeight).GetEvaluate();
                        var vpt = Autodesk.Revit.DB.Viewport.Create(Doc, viewSheet.Id, viewplan[i].id, centpoint);
                        vpt.get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM).Set(etType.Id);

                        // A rotated fit was chosen, so the title block is turned 270 degrees about
                        // the sheet centre to suit the view's orientation.
                        if (viewplan[i].isok)
                        {
                            Line viewLine2 = Line.CreateBound(centpoint, centpoint + XYZ.BasisZ);
                            ElementTransformUtils.RotateElement(Doc, titleblock.Id, viewLine2, 270.0.AngleToRadian());
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorMessage.AddLine(ex.ExceptionMessage());
                        UserMessage.AddLine(viewplan[i].name + "创建失败");
                    }
                    i++;
                }
                t.Commit();
            }
        }
        #endregion

        #region 创建Revit图纸
        /// <summary>
        /// Creates a sheet with the given title block and fills its number, category, names, date
        /// and drawing number, all derived from i and the view.
        /// </summary>
        public ViewSheet Sheet(FamilySymbol familySymbol ,ViewportEntity viewplan,int i)
        {
            string y = DateTime.Now.ToString("yyyy");
            string m = DateTime.Now.ToString("MM");
            string d = DateTime.Now.ToString("dd");
            // Today's date in year/month/day order with zero padding.
            string dateText = y + "/" + m + "/" + d;
            //创建tu纸
            var viewSheet = ViewSheet.Create(Doc, familySymbol.Id);
            //grvt图纸命名
            if (i < 10)
            {
                // Numbers below 10 get a leading zero and a space after the dash, so both forms
                // put the dash at index 3.
                viewSheet.get_Parameter(BuiltInParameter.SHEET_NUMBER).Set("建施 - 0" + i.ToString() + " ");

            }
            else
            {
                viewSheet.get_Parameter(BuiltInParameter.SHEET_NUMBER).Set("建施 -" + i.ToString() + " ");
            }
            //图别
            var t = viewSheet.SheetNumber;
            int index = t.IndexOf("-");
            // The category is the text before " -", e.g. "建施 - 03 " gives "建施".
            var sheetCategory = t.Substring(0, index - 1);
            viewSheet.GetParameter("图别").Set(sheetCategory);
            //图名
            string name = "";
           
            // If the view holds a generic annotation whose name contains 图名, its 图名 value becomes
            // the sheet name; otherwise the view name is used.
            FamilyInstance titleInstance = new FilteredElementCollector(Doc)
                .OfCategory(BuiltInCategory.OST_GenericAnnotation).OwnedByView(viewplan.id).
                Cast<FamilyInstance>().Where(x => x.Name.Contains("图名")).ToList().FirstOrDefault();
            if (titleInstance == null)
            {
                name = viewplan.name;
            }
            else { name = titleInstance.GetParameter("图名").AsString(); }

             // The same name is written to both the 图名 and 图纸名称 parameters.
             viewSheet.GetParameter("图名").Set(name);
            viewSheet.GetParameter("图纸名称").Set(name);

            //设置日期
            viewSheet.GetParameter("日期").Set(dateText);

            //创建完成后-排序
            string recreateName = t.Substring(index + 1, t.Length - (index + 1));

            //图号
            viewSheet.GetParameter("图号").Set(recreateName);
            // The drawing number set just before is everything after the dash, e.g. " 03 " for i =
            // 3 and "12 " for i = 12.
            return viewSheet;
        }
        #endregion

        #region 匹配视图/匹配图框方法
        /// <summary>
        /// Returns the first title block in list order whose length and width both strictly exceed
        /// the view's, e.g. a 900×500 mm elevation fails A2 (516×400) and A1 (760×570) but fits
        /// A1-1〡4 (970×570).
        /// </summary>
        public FamilySymbol GetokSymbo(ViewportEntity viewPlan, List<ViewportEntity> drawingEntitys)
        {
            FamilySymbol familySymbols = null;
            var viewplan_h = viewPlan.Lenght;
            var viewplan_w = viewPlan.Widht;
            foreach (var item in drawingEntitys)
            {
                var drawingEntity_h = item.Lenght;
                var drawingEntity_w = item.Widht;
                // Plans are only tried the right way round; they are never fitted by rotating.
                if (viewPlan.Type.Equals("平面"))
                {
                    if (drawingEntity_h > viewplan_h && drawingEntity_w > viewplan_w)
                    {
                        familySymbols = item.FamilySymbol;
                        break;
                    }
                }
                else if (viewPlan.Type.Equals("立面"))
                {
                    if (drawingEntity_h > viewplan_h && drawingEntity_w > viewplan_w)
                    {
                        familySymbols = item.FamilySymbol;
                        break;
                    }
                    else if (drawingEntity_h > viewplan_w && drawingEntity_w > viewplan_h)
                    {
                        familySymbols = item.FamilySymbol;
                        viewPlan.isok = true;
                        break;
                    }
                }
            }
            // The combined east/west strip gets no fallback, so its caller can skip the combined
            // sheet.
            if (familySymbols == null && viewPlan.name.Equals("东西立面"))
            {
                return null;
            }
            else
            {
                if (familySymbols == null)
                {
                    // Any other view with no fit falls back to the first frame whose name contains
                    // A0; the result is still null if there is none.
                    foreach (var item in drawingEntitys)
                    {
                        if (item.name.Contains("A0"))
                        {
                            familySymbols = item.FamilySymbol;
                            break;
                        }
                    }
                }
                return familySymbols;
            }

        }
        #endregion

        #region map
        /// <summary>
        /// 获取图纸视图数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="view"></param>
        /// <param name="drawingEntitys"></param>
        /// <returns></returns>
        public List<ViewportEntity> GetViewData<T>(List<T> view, List<ViewportEntity> drawingEntitys)
        {
            List<ViewportEntity> viewData = new List<ViewportEntity>();
            foreach (var item in view)
            {
                //创建 获取长宽对象
                ViewportEntity viewPortEntity = new ViewportEntity();
                if (item is ViewPlan viewPlan)
                {
                    // A plan's size is taken from the grids visible in it, not from its crop
                    // region.
                    var Gridss = Doc.GetElementsByClassAndCategory<Grid>(BuiltInCategory.OST_Grids, viewPlan.Id)
                    .Select<Grid,ElementId>(x=>x.Id)
                    .ToList();
                    //创建刻画分组
                    Autodesk.Revit.DB.Group groups = null;
                    //开启事物
                    using (Transaction t = new Transaction(Doc, "平面"))
                    {
                        t.Start();
                        // Grouping the grids gives one bounding box over all of them; the rollback
                        // below removes the group again.
                        groups = Doc.Create.NewGroup(Gridss); //按图元ID创建组
                        XYZ Max = groups.get_BoundingBox(viewPlan).Max.UniteZ(0);
                        XYZ Min = groups.get_BoundingBox(viewPlan).Min.UniteZ(0);
                        XYZ WidhtBasisXMax = new XYZ(Min.X, Max.Y, 0);
                        XYZ lenghtBasisYMax = new XYZ(Max.X, Min.Y, 0);
                        //视图类型名字
                        viewPortEntity.Type = "平面";
                        //视图名字
                        viewPortEntity.name = viewPlan.Name;
                        //ID
                        viewPortEntity.id = viewPlan.Id;
                        //长度
                        viewPortEntity.Lenght = Line.CreateBound(Max, WidhtBasisXMax).Length.FootToMm() / 100;
                        //宽度
                        viewPortEntity.Widht = Line.CreateBound(Max, lenghtBasisYMax).Length.FootToMm() / 100;
                        // Lengths are divided by 100 to turn model millimetres into paper
                        // millimetres at 1:100, e.g. a 60 m grid span gives 600.
                        t.RollBack();
                    };

                }
                else if (item is ViewSection viewSection)
                {
                    //使用视口
                    using (Transaction t = new Transaction(Doc, "立面"))
                    {
                        t.Start();
                        // A temporary sheet using the first sized title block hosts the section at
                        // the origin, so the viewport box is measured in sheet units; this throws
                        // if no title block was sized.
                        var familySymbol = drawingEntitys.First().FamilySymbol;
                        var viewSheet = ViewSheet.Create(Doc, familySymbol.Id);
                        var viepors = Autodesk.Revit.DB.Viewport.Create(Doc, viewSheet.Id, viewSection.Id, XYZ.Zero);
                        var Max = viepors.get_BoundingBox(viewSheet).Max.UniteZ(0);
                        var minY = viepors.get_BoundingBox(viewSheet).Min.UniteZ(0);
                        XYZ WidhtBasisXMax = new XYZ(minY.X, Max.Y, 0);
                        XYZ lenghtBasisYMax = new XYZ(Max.X, minY.Y, 0);

                        viewPortEntity.Type = "立面";
                        viewPortEntity.name = viewSection.Name;
                        viewPortEntity.id = viewSection.Id;
                        // Sheet-space extents are already paper size, so unlike plans no scale
                        // division is applied.
                        viewPortEntity.Lenght = Line.CreateBound(Max, WidhtBasisXMax).Length.FootToMm();
                        viewPortEntity.Widht = Line.CreateBound(Max, lenghtBasisYMax).Length.FootToMm();
                        // Rolling back discards the temporary sheet and viewport, leaving only the
                        // measurements.
                        t.RollBack();
                    }
                }

                viewData.Add(viewPortEntity);
            }

            return viewData;
        }
        #endregion

        #region 图纸预删除
        /// <summary>
        /// 图纸预删除
        /// </summary>
        public void DeleteViewSheet()
        {
            //创建一个列表存储删除
            List<ViewSheet> viewRangeList = new FilteredElementCollector(Doc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().ToList();
            // If the deletion fails, the transaction is disposed without a commit, so no sheet is
            // deleted and the command carries on after the dialog.
            try
            {
                using (Transaction t = new Transaction(Doc, "删除"))
                {
                    t.Start();
                    Doc.Delete(viewRangeList.Select(x => x.Id).ToList());
                    t.Commit();
                }
            }
            catch (Exception e)
            {
                YjBaseCommand.TaskDialog.Show("图纸预删除失败！");
            }
        }
        #endregion
    }
}
