/*
 * Draws a piping system diagram in a new drafting view from the plumbing model that the active
 * view shows. DoWork checks the active view's name, collects the rooms in that view that qualify
 * as plumbing wells, creates and activates the drafting view, turns level geometry into detail
 * curves, and then calls CreateRiser. CreateRiser groups valves whose family name contains 排气阀 by
 * the well that holds them. For each valve it draws a vertical line, places a symbol at its top
 * and an accessory at its foot, then labels the two highest. It then draws the sewage, rainwater,
 * fire and waste-water diagrams in turn. The fields plumbingWell, levelList, textNoteType and the
 * column counter i carry state between these steps.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObnoRex.ResidentialWaterMonomer.SystemDiagram.Compare.Entity;
using ObnoRex.ResidentialWaterMonomer.SystemDiagram.Compare.util;
using ObnoRex.ResidentialWaterMonomer.SystemDiagram.Entity;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.ResidentialWaterMonomer.SystemDiagram.Util;
using ObnoRex.ResidentialWaterMonomer.AddWaterValve.Entity;
using ObnoRex.ResidentialWaterMonomer.BuildPath;

namespace ObnoRex.ResidentialWaterMonomer.SystemDiagram.Cmd
{
    /// <summary>
    /// 生成管道系统图
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    public partial class SystemDiagramCmd : YjBaseCommand
    {
        /// <summary>
        /// 管道系统图
        /// </summary>
        private WaterSupplyDiagram waterSupply;
        private List<Line> lines;

        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            //被调用的视图不是，截图视图等等其他视图报错
            if (Doc.ActiveView.Name.Contains("给排水建模") || Doc.ActiveView.Name.Contains("给排水出图"))
            {}
            else
            {
                TaskDialog.Show("提示", "请切换到给排水立面剖面图或者给排水建模/给排水出图点击剖面框进行操作");
                return Result.Succeeded;
            }

            try
            {
                int imgDPI = 100; //图片dpi
                ViewDrafting viewDrafting = null;

                // Rooms are collected with the active view's id before the drafting view replaces
                // it, so only wells in the model view the user started from are used.
                List<Room> allRoom = Doc.GetElementsByClassAndCategory<SpatialElement>(BuiltInCategory.OST_Rooms, Doc.ActiveView.Id).Cast<Room>().ToList();
                foreach (var room in allRoom)
                {
                    if (room.IsPlumbingWell())
                    {
                        plumbingWell.Add(room);
                    }
                }

                // Activating the new view matters because every later drawing call targets
                // Doc.ActiveView; if creation returns null, lines land in the original view
                // instead.
                viewDrafting = ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common.ViewUtil.ViewDraftingCreate(Doc, imgDPI,
                   "管道系统图", "给排水", "给排水");
                if (viewDrafting != null)
                {
                    commandData.Application.ActiveUIDocument.ActiveView = viewDrafting;
                }
                //要找出标高的模型线
                levelList = Doc.GetElementsByClassAndCategory<Level>().ToList();
                //获取专用字体样式
                TextNoteType textType = this.fontStyle(Doc);
                //创建字体
                this.textNoteType = JtText.DFTextNode(Doc, out StringBuilder text2, 1, ObnoRex.RevitCommon.Entity.RevitEnum.FontType.古典明细表字体);
                List<DetailCurve> detailCurveLines = new List<DetailCurve>();
                // Assimilate merges every inner transaction, including those in CreateRiser and
                // the later diagrams, into one undo step; if an exception escapes, the group is
                // disposed unassimilated and Revit rolls all of it back.
                using (TransactionGroup tsg = new TransactionGroup(Doc, "创建"))
                {
                    tsg.Start();
                    //模型线进行转换
                    using (Transaction ts = new Transaction(Doc, "开启"))
                    {
                        ts.Start();
                        // The converted curves are kept and later passed to the waste-water
                        // diagram at the end of CreateRiser.
                        detailCurveLines = PubClass.ElevationTransferLine(Doc, viewDrafting, levelList);
                        ts.Commit();
                    }
                    this.CreateRiser(detailCurveLines);
                    tsg.Assimilate();
                }
             }
            catch (Exception e)
            {
                // Errors are only shown to the user; the result stays Succeeded.
                TaskDialog.Show("提示", e.ToString());
            }
            return Result.Succeeded;
        }

        public TextNoteType fontStyle(Document Doc)
        {
            TextNoteType textNoteType = null;
            using (Transaction ts = new Transaction(Doc, "创建字体样式"))
            {
                ts.Start();
                IList<Element> textNotes = new FilteredElementCollector(Doc).OfClass(typeof(TextNoteType)).ToElements();
                // This takes the first text type in the document and sets its font, size and width
                // factor only inside this transaction, which is rolled back, so the user's notes of
                // that type keep their style. It throws if the document has no text types.
                textNoteType = textNotes[0] as TextNoteType;
                textNoteType.get_Parameter(BuiltInParameter.TEXT_FONT).Set("宋体");
                textNoteType.get_Parameter(BuiltInParameter.TEXT_SIZE).Set(0.010/3.048);
                // A lookup by name may return zero or several parameters, so each match is set and
                // a missing one is simply skipped.
                IList<Parameter> backgroundParameter = textNoteType.GetParameters("宽度系数");
                foreach (Parameter item in backgroundParameter)
                {
                    item.Set(1);
                }
                ts.RollBack();
            }
            return textNoteType;

        }
      /// <summary>
      /// 创建立管
      /// </summary>
      /// <param name="detailCurves"></param>
        public void CreateRiser(List<DetailCurve> detailCurves)
        {
            using (TransactionGroup tsg = new TransactionGroup(Doc, "开启"))
            {
                tsg.Start();
                //排气阀按照标高从高到低排序
                List<FamilyInstance> ventallList = Doc.GetElementsByClassAndCategory<FamilyInstance>(BuiltInCategory.OST_PipeAccessory).Where(x => x.Symbol.FamilyName.Contains("排气阀")).OrderByDescending(x => x.GetPoint().Z).ToList();
                //同一空间内的排气阀组合一起
                List<List<FamilyInstance>> ventallList1 = new List<List<FamilyInstance>>();
                foreach (var roomItem in plumbingWell)
                {
                    List<FamilyInstance> ventallListItem = new List<FamilyInstance>();
                    // One curve list comes back per boundary loop of the room.
                    List<List<Curve>> roomCurves = roomItem.GetCurve();
                    foreach (var roomCurvesItem in roomCurves)
                    {
                        bool isHaveSewage = false;
                        for (int i = 0; i < roomCurvesItem.Count; i++)
                        {
                            // The boundary is flattened to Z = 0 in place, and the valve point is
                            // flattened the same way below, so the containment test is done in
                            // plan, whatever the valve's height.
                            roomCurvesItem[i]= roomCurvesItem[i].UniteCurveZ(0);
    
                        }
                        foreach (var ventallItem in ventallList)
                        {
                            // Each loop tests every valve, so a valve lying inside more than one
                            // loop of the room is added once per loop.
                            isHaveSewage = ventallItem.GetPoint().UniteZ(0).IsInPolygon(roomCurvesItem, false);
                            if (isHaveSewage)
                            {
                                ventallListItem.Add(ventallItem);
                            }

                        }
                    }
                    // This runs once per room, after all boundary loops, using the list shared by
                    // all loops of that room.
                    if (ventallListItem.Count != 0)
                    {
                        // Wells without valves are dropped, so each group holds at least one
                        // valve.
                        ventallList1.Add(ventallListItem);
                    }
                }

         

                List<XYZ> xYZs = new List<XYZ>();
                foreach (var item in ventallList1)
                {
                    // Each well starts 10 columns past the previous position, and each valve takes
                    // one more column. For example, with i at 0, the first valve gets i = 11 and x
                    // = 11 × 200/304.8 − 79 ≈ −71.78 ft.
                    i += 10;
                    foreach (var itemFa in item)
                    {
                        i = i + 1;
                        var x = i* (JtUnitConversion.MmToFoot(200)) - 79;
                        XYZ xYZ =  itemFa.GetPoint();
                        // The valve's model elevation becomes the drawing's Y, so the line's top
                        // sits at the valve's height.
                        XYZ xYZLine = new XYZ(x, xYZ.Z, xYZ.Y);
               
                        // The bottom end sits at a fixed −500 mm, so every riser line shares one
                        // baseline.
                        XYZ xYZLine2 = new XYZ(x, -JtUnitConversion.MmToFoot(500), xYZ.Y);
                        using (Transaction ts = new Transaction(Doc, "创建给水线"))
                        {
                            ts.Start();
                            Doc.Create.NewDetailCurve(Doc.ActiveView, Line.CreateBound(xYZLine, xYZLine2)).SetLineColor
                                (Doc, "给水线", new Color(0, 255, 0), -1);
                            ts.Commit();
                        }

                        xYZs.Add(xYZLine);
                        // The annotation symbol goes at the top of the riser line, and the
                        // accessory below goes at its bottom end.
                        CreateVent(xYZLine);

                        using (Transaction ts = new Transaction(Doc, "放置附件"))
                        {
                            ts.Start();
                            CreateValveWater(itemFa, xYZLine2);
                            ts.HandleError();
                            ts.Commit();
                        }

                    }
                }

                //标注两个最高的排气阀
                xYZs = xYZs.OrderByDescending(x => x.Y).ToList();
                for (int j = 0; j < Math.Min(2, xYZs.Count); j++)
                {
                    // Each leader goes 1000 mm up from the valve and then 1600 mm along X, and the
                    // text is placed 1 ft above a point on the horizontal segment.
                    var a = xYZs[j].GetExtendPoint(XYZ.BasisY, JtUnitConversion.MmToFoot(1000));
                    Line line1 = Line.CreateBound(xYZs[j], a);
                    var c = a.GetExtendPoint(XYZ.BasisX, JtUnitConversion.MmToFoot(1600));
                    Line line2 = Line.CreateBound(a, c);
                   
                    using (Transaction ts = new Transaction(Doc, "排气阀标注"))
                    {
                        ts.Start();
                        Doc.Create.NewDetailCurve(Doc.ActiveView, line1).SetLineColor
                            (Doc, "排气阀标注", new Color(0, 255, 0), -1);
                        Doc.Create.NewDetailCurve(Doc.ActiveView, line2).SetLineColor
                            (Doc, "排气阀标注", new Color(0, 255, 0), -1);
                        ts.Commit();
                    }
                    JtText.CreateCenterTextNode(Doc, line2.GetEvaluate().GetExtendPoint(XYZ.BasisY, 1),
                        "排气阀,余同", Doc.ActiveView, textNoteType);
                }
                tsg.Commit();
            }
            // Each following diagram is preceded by a 25-column step, so the diagrams sit side by
            // side along X instead of on top of the risers.
            i += 25;
            //创建污水立管示意图
            CreateSewageRiser();
            i += 25;
            // 创建雨水立管示意图
            CreateRainwaterRiser();
            //创建消防立管示意图
            i += 25;
            FireRiser();
            //传入模型线
            i += 25;
            WasteWaterSystemDiagram.CreateWasteWaterSystemDiagram(Doc, UIDoc, detailCurves, out errorMessage);
        }

        public void CreateVent(XYZ xYZ)
        {
            // This runs once per valve; after the first load the family is found by its exact
            // name, so the .rfa file is loaded at most once.
            List<Family> families = Doc.GetElementsByClassAndCategory<Family>()
               .Where(x => x.Name.Equals("自动排气阀-注释族-DF")).ToList();
            Family family = null;
            FamilySymbol familySymbol = null;
            using (Transaction tsg = new Transaction(Doc, "激活族"))
            {
                tsg.Start();
                if (families.Count > 0)
                {
                    family = families.First();
                }
                else
                {
                    string filePath = BPath.ProgramPath + "\\FamilyLib\\2018\\SystemDiagramFamily\\自动排气阀-注释族-DF.rfa";
                    Doc.LoadFamily(filePath, out family);
                }
                // The family's first symbol is used, and it is activated because Revit rejects
                // placing an inactive symbol.
                familySymbol = Doc.GetElement(family.GetFamilySymbolIds().First()) as FamilySymbol;
                if (!familySymbol.IsActive) familySymbol.Activate();
                tsg.Commit();
            }
            using (Transaction tsg = new Transaction(Doc, "创建排气阀"))
            {
                tsg.Start();
                // Passing the view makes this a view-specific instance, drawn only in the active
                // drafting view.
                Doc.Create.NewFamilyInstance(xYZ, familySymbol, Doc.ActiveView);
                tsg.Commit();
            }
        }
    }

}
