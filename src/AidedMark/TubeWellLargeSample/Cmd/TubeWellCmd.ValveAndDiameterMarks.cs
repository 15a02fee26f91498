/*
 * Places labels for plumbing elements visible in the active view. SelectValve groups pipe
 * accessories by their "族名称" type parameter and adds one instance per family to lableValues.
 * DiameterMarking works only in a section view. It picks pipes aligned with the first vector
 * derived from the view direction and filters them by system type according to isck. It then keeps
 * the longest pipe at each height and writes a "DN" diameter text note above each one, inside one
 * transaction group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.ResidentialWaterMonomer.AidedMark.TubeWellLargeSample.Frm;
using Autodesk.Revit.DB.Plumbing;
namespace ObnoRex.ResidentialWaterMonomer.AidedMark.TubeWellLargeSample.Cmd
{
    public partial class TubeWellCmd : YjBaseCommand
    {
        public void SelectValve()
        {
            // Instances that share a family name collect in one list, so each family contributes a
            // single representative below.
            var nameDics = new Dictionary<string, List<FamilyInstance>>();
            var accessories = JtFilter.GetElementsByClassAndCategory<FamilyInstance>(Doc, BuiltInCategory.OST_PipeAccessory, Doc.ActiveView.Id);
            foreach (var item in accessories)
            {
                var name = item.Symbol.GetParameter("族名称").AsString();
                if (nameDics.ContainsKey(name))
                    nameDics[name].Add(item);
                else
                    nameDics.Add(name, new List<FamilyInstance>() { item });
            }
            foreach (var x in nameDics)
            {
                lableValues.Add(x.Value.First());
            }

        }


        public void DiameterMarking()
        {
            List<XYZ> vts;
            // The `as` cast gives null for any view that is not a ViewSection, so plans and 3D
            // views stop here with a dialog.
            var view = Doc.ActiveView as ViewSection;
            if (view == null)
            {
                JtTaskDialog.Show(TaskDialog, "当前视图不可使用管径标注");
                return;
            }
            var dirVec = Doc.ActiveView.ViewDirection;
            vts = JtXYZ.GetVertical(dirVec);
            List<Pipe> elems1 = new List<Pipe>();
            List<Pipe> elems2 = new List<Pipe>();
            var dics = new Dictionary<double, List<Pipe>>();

            // When isck is set, only pipes whose system type text contains "给水" are kept.
            // Otherwise, pipes whose system type contains "供水" or "回水" are kept.
            if(isck)
            {
                elems1 = JtFilter
                    .GetElementsByClassAndCategory<Pipe>(Doc, BuiltInCategory.OST_PipeCurves, Doc.ActiveView.Id)
                    .Where(x => JtXYZ.IsVectorsEqual(JtXYZ.GetNormal(JtCurve.GetLine(x.GetCurve()).Direction), vts[0], false, 0.01)&&x.GetParameter("系统类型").AsValueString().Contains("给水"))
                    .ToList();
            }
            else
            {
                elems1 = JtFilter
                    .GetElementsByClassAndCategory<Pipe>(Doc, BuiltInCategory.OST_PipeCurves, Doc.ActiveView.Id)
                    .Where(x => JtXYZ.IsVectorsEqual(JtXYZ.GetNormal(JtCurve.GetLine(x.GetCurve()).Direction), vts[0], false, 0.01))
                    .ToList();
                // Both branches first require the pipe's normalized direction to match vts[0]
                // within a tolerance of 0.01.
                elems1 = elems1.Where(x => x.GetParameter("系统类型").AsValueString().Contains("供水") || x.GetParameter("系统类型").AsValueString().Contains("回水")).ToList();

            }
            //过滤高度
            foreach (var temp in elems1)
            {

                var hei = JtCurve.GetEvaluate(JtCurve.GetLine(temp.GetCurve())).Z;

                // Rounding to five decimals of a foot merges pipes at effectively the same height;
                // for example, 10.000001 and 10.000004 both key as 10.0.
                var num = Math.Round(hei, 5);
                if (dics.ContainsKey(num))
                    dics[num].Add(temp);
                else
                    dics.Add(num, new List<Pipe>() { temp });
            }
            //对每个高度的管线按长度排序
            foreach (var x in dics)
            {
                List<Pipe> pipeList = new List<Pipe>();
                // Only the longest pipe per height is labelled. Because OrderByDescending is
                // stable, ties keep their original order.
                pipeList = x.Value.OrderByDescending(t => JtCurve.GetLine(t.GetCurve()).Length).ToList();
                elems2.Add(pipeList.First());
            }

            // Each text note gets its own transaction. Assimilate then merges them into a single
            // undo entry.
            using (TransactionGroup tg = new TransactionGroup(Doc, "管径标注"))
            {
                tg.Start();

                foreach (var pipe in elems2)
                {
                    string diameter = null;
                    // Only the first connector's radius is read. For example, a radius of 0.08202
                    // ft doubles to about 50 mm, giving "DN50".
                    foreach (Connector item in pipe.ConnectorManager.Connectors)
                    {
                        diameter = "DN" + JtUnitConversion.FootToMm(item.Radius * 2).ToString();
                        break;
                    }
                    // The 100 mm offset is converted to feet because Revit's internal length unit
                    // is the foot.
                    var point0 = JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(JtCurve.GetLine(pipe.GetCurve())), new XYZ(0, 0, 1), JtUnitConversion.MmToFoot(100));
                    StringBuilder sb;

                    var textType = JtText.DFTextNode(Doc, out sb, textsize: 2, fontType: FontType.宋体);

                    using (Transaction trans = new Transaction(Doc, "创建文字"))
                    {
                        trans.Start();
                        var textElem = TextNote.Create(Doc, Doc.ActiveView.Id, point0, diameter, textType.Id);

                        // These settings change the text note type, so they apply to every note
                        // that uses that type.
                        textElem.Symbol.LookupParameter("显示边框").Set(0);
                        textElem.Symbol.LookupParameter("背景").Set(1);
                        textElem.Symbol.GetParameter("颜色").Set(65280);




                        trans.Commit();
                    }
                }

                tg.Assimilate();
            }
       

        }

    }
}
