/*
 * Loads three families from the program's FamilyLib folder and keeps the first type of each in
 * shared fields. It also thins a dimension's reference list so that no kept pair measures under
 * 80. Each pair is measured by creating a real dimension inside a transaction, and then the whole
 * group is rolled back. A close pair is resolved by checking keep-lists held in shared fields: one
 * for dimension lines along the X axis and one for every other direction.
 */
#region Header

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.Attributes;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.Command;
using System.Text;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using Autodesk.Revit.UI.Events;
#endregion



namespace ObnoRex.ResidentialWaterMonomer.AidedMark.TubeWellLargeSample.Cmd
{
    #region Class
    /// <summary>
    /// 通关大样图命令
    /// </summary>
    public partial class TubeWellCmd : YjBaseCommand
    {
        #region 成员
        #endregion

        /// <summary>
        /// 载入族
        /// </summary>
        public void LoadFamily()
        {
            try
            {
                string path1 = "";
                string path2 = "";
                string path3 = "";
                // Each path is the program folder plus a fixed relative file path, and the
                // families load one after another. If any step throws, the later loads are skipped
                // and fields already assigned keep their new values.
                path1 = BPath.ProgramPath + @"\FamilyLib\2018\TubeWell\DF-右箭头.rfa";
                path2 = BPath.ProgramPath + @"\FamilyLib\2018\TubeWell\DF-左箭头.rfa";
                path3 = BPath.ProgramPath + @"\FamilyLib\2018\TubeWell\DF-温控面板.rfa";
                StringBuilder loadMessage1;
                StringBuilder loadMessage2;
                StringBuilder loadMessage3;
                var family1 = JtFamily.Load(Doc, "DF-右箭头", path1, out loadMessage1);
                var family2 = JtFamily.Load(Doc, "DF-左箭头", path2, out loadMessage2);
                var family3 = JtFamily.Load(Doc, "DF-温控面板", path3, out loadMessage3);
                // Only the first type id of each loaded family is used. A null family makes this
                // line throw, and the catch records the failure.
                familySymbol1 = Doc.GetElement(family1.GetFamilySymbolIds().FirstOrDefault()) as FamilySymbol;
                familySymbol2 = Doc.GetElement(family2.GetFamilySymbolIds().FirstOrDefault()) as FamilySymbol;
                familySymbol3 = Doc.GetElement(family3.GetFamilySymbolIds().FirstOrDefault()) as FamilySymbol;

            }
            catch (Exception ex)
            {

                // Exception detail and a short user line are added to two shared message builders,
                // and the command carries on.
                JtString.AddLine(errorMessage, JtException.ExceptionMessage(ex));
                JtString.AddLine(userMessage, "载入族失败");
            }
            // ExportMessage runs whether loading succeeded or failed.
            ExportMessage();
        }

        //尺寸标注可视化问题
        public ReferenceArray reartreatment(ReferenceArray refArray, Autodesk.Revit.DB.Line l, View vp)
        {
            try
            {
                Autodesk.Revit.DB.ReferenceArray resultrefarray = new Autodesk.Revit.DB.ReferenceArray();
                // A list copy is used because entries are removed and overwritten by index while
                // pairs are scanned. The result array is rebuilt from whatever survives.
                List<Reference> Listreference = new List<Reference>();
                foreach (Reference refe in refArray)
                {
                    Listreference.Add(refe);
                }
                // The dimensions exist only so their measured values can be read. The inner
                // transaction commits, but rolling back the enclosing group discards everything,
                // so the document ends up unchanged.
                using (TransactionGroup transGroup = new TransactionGroup(Doc, "处理"))
                {
                    transGroup.Start();
                    using (Transaction tran = new Transaction(Doc, "测试"))
                    {
                        tran.Start();
                        // Each reference i is compared with every later j. The outer bound
                        // re-reads Count, so removals shorten the scan.
                        for (int i = 0; i < Listreference.Count; i++)
                        {
                            // j runs downward from the end, so RemoveAt(j) only shifts entries
                            // already checked for this i. Example: for the list [A,B,C] with i=0,
                            // j=2 measures A–C; if that is under 80, C is removed, and then j=1
                            // measures A–B.
                            for (int j = (Listreference.Count - 1); j > i; j--)
                            {
                                Autodesk.Revit.DB.ReferenceArray reftemp = new Autodesk.Revit.DB.ReferenceArray();
                                reftemp.Append(Listreference[i]);
                                reftemp.Append(Listreference[j]);
                                double length = 0;
                                // The length is parsed from the dimension's displayed text, so the
                                // number follows the document's display units and format. Text
                                // that does not parse throws, and the method returns null.
                                length = double.Parse(Doc.Create.NewDimension(vp, l, reftemp).ValueString);
                                // A pair at 80 or more keeps both references. Under 80, exactly
                                // one entry leaves the list.
                                if (length < 80)
                                {
                                    // The two direction tests are exact opposites, so for any line
                                    // only one of the two blocks runs.
                                    if (JtXYZ.IsVectorsEqual(XYZ.BasisX, JtXYZ.GetNormal(l.Direction)))
                                    {
                                        // When reference j belongs to an element in the keep-list,
                                        // j overwrites slot i and is dropped, so the kept reference
                                        // takes the place of the earlier one; otherwise j is
                                        // simply dropped.
                                        if (SurvivalReference != null && SurvivalReference.Count > 0)
                                        {
                                            bool JudgeContain = true;
                                            foreach (Autodesk.Revit.DB.Reference item in SurvivalReference)
                                            {
                                                Reference temp = Listreference[j];
                                                // Matching uses only the element id, so any
                                                // reference on a listed element counts, whatever
                                                // face or edge it points to.
                                                if (temp.ElementId.IntegerValue == item.ElementId.IntegerValue)
                                                {
                                                    JudgeContain = false;
                                                }
                                            }
                                            if (JudgeContain)
                                            {
                                                Listreference.RemoveAt(j);
                                            }
                                            else
                                            {
                                                Listreference[i] = Listreference[j];
                                                Listreference.RemoveAt(j);
                                            }
                                        }
                                        else
                                        {
                                            Listreference.RemoveAt(j);
                                        }
                                    }
                                    #region 生成纵向引用
                                    if (!JtXYZ.IsVectorsEqual(XYZ.BasisX, JtXYZ.GetNormal(l.Direction)))
                                    {
                                        // This applies the same rule as the X-axis case, using the
                                        // second keep-list. If j's element is listed, j replaces
                                        // slot i; otherwise j is dropped. With no keep-list, j is
                                        // always dropped.
                                        if (SurvivalReferences != null && SurvivalReferences.Count > 0)
                                        {
                                            bool JudgeContain = true;
                                            foreach (Autodesk.Revit.DB.Reference item in SurvivalReferences)
                                            {
                                                Reference temp = Listreference[j];
                                                if (temp.ElementId.IntegerValue == item.ElementId.IntegerValue)
                                                {
                                                    JudgeContain = false;
                                                }
                                            }
                                            if (JudgeContain)
                                            {
                                                Listreference.RemoveAt(j);
                                            }
                                            else
                                            {
                                                // After the swap, the kept reference at i is
                                                // measured against the remaining lower j values in
                                                // the same pass.
                                                Listreference[i] = Listreference[j];
                                                Listreference.RemoveAt(j);
                                            }
                                        }
                                        else
                                        {
                                            Listreference.RemoveAt(j);
                                        }
                                    }

                                    #endregion 生成纵向引用
                                }
                            }
                        }
                        tran.Commit();
                    }
                    transGroup.RollBack();
                }
                // Survivors keep their input order, except where a kept reference has moved into
                // an earlier slot.
                foreach (Reference refe in Listreference)
                {
                    resultrefarray.Append(refe);
                }
                return resultrefarray;
            }
            catch (Exception)
            {
                // Any failure, such as a parse error or a failed dimension creation, yields null
                // rather than the input array.
                return null;
            }
        }

      
       
    }//类结束
    #endregion
}//命名空间结束
