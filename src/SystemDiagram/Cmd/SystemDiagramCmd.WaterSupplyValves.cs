/*
 * Builds water-supply diagram annotations in the active view for the riser at the given instance's
 * first connector. It first makes sure four annotation families are in the document. It then
 * collects tees and vertical cold-water pipes that sit at that connector's plan position. Each
 * pipe is labelled with its DN and system abbreviation. For each tee that has enough fittings on
 * its branch, a horizontal branch line is drawn with valve and meter symbols and a wavy end mark.
 * Model points are mapped into the diagram with X fixed to the caller's point and model elevation
 * used as the diagram's Y. The waterSupply field is rebuilt on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.entity;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util;
using ObnoRex.ResidentialWaterMonomer.SystemDiagram.Entity;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;

namespace ObnoRex.ResidentialWaterMonomer.SystemDiagram.Cmd
{
    public partial class SystemDiagramCmd: YjBaseCommand
    {
        public void CreateValveWater(FamilyInstance instance,XYZ xYZ)
        {
            // waterSupply is replaced so pipes and tees from an earlier call do not carry over;
            // its two lists are filled and read further down in this method.
            waterSupply = new WaterSupplyDiagram();

            // Families are matched by exact name. If several match, the first is used; if none
            // match, the .rfa of the same name is loaded from the program's family library.
            var fs1 = Doc.GetElementsByClassAndCategory<Family>().Where(x => x.Name.Equals("减压阀-注释族-DF")).ToList();
            var fs2 = Doc.GetElementsByClassAndCategory<Family>().Where(x => x.Name.Equals("截止阀-注释族-DF")).ToList();
            var fs3 = Doc.GetElementsByClassAndCategory<Family>().Where(x => x.Name.Equals("水表-注释族-DF")).ToList();
            var fs4 = Doc.GetElementsByClassAndCategory<Family>().Where(x => x.Name.Equals("管道延伸波浪线-注释族-DF")).ToList();
            Family family1 = null;
            Family family2 = null;
            Family family3 = null;
            Family family4 = null;
            if (fs1.Count > 0)
            {
                family1 = fs1.First();
            }
            else
            {
                var path1 = $"{BPath.ProgramPath}\\FamilyLib\\2018\\SystemDiagramFamily\\减压阀-注释族-DF.rfa";
                Doc.LoadFamily(path1, out family1);
            }
            if (fs2.Count > 0)
            {
                family2 = fs2.First();
            }
            else
            {
                var path2 = $"{BPath.ProgramPath}\\FamilyLib\\2018\\SystemDiagramFamily\\截止阀-注释族-DF.rfa";
                Doc.LoadFamily(path2, out family2);
            }
            if (fs3.Count > 0)
            {
                family3 = fs3.First();
            }
            else
            {
                var path3 = $"{BPath.ProgramPath}\\FamilyLib\\2018\\SystemDiagramFamily\\水表-注释族-DF.rfa";
                Doc.LoadFamily(path3, out family3);
            }
            if (fs4.Count > 0)
            {
                family4 = fs4.First();
            }
            else
            {
                var path4 = $"{BPath.ProgramPath}\\FamilyLib\\2018\\SystemDiagramFamily\\管道延伸波浪线-注释族-DF.rfa";
                Doc.LoadFamily(path4, out family4);
            }
            // Each family's first symbol is the type placed later. This lookup needs every family
            // to be non-null, so a load that returned no family fails here.
            FamilySymbol label1 = Doc.GetElement(
                family1.GetFamilySymbolIds().First()) as FamilySymbol;
            FamilySymbol label2 = Doc.GetElement(
                family2.GetFamilySymbolIds().First()) as FamilySymbol;
            FamilySymbol label3 = Doc.GetElement(
                family3.GetFamilySymbolIds().First()) as FamilySymbol;
            FamilySymbol label4 = Doc.GetElement(
                family4.GetFamilySymbolIds().First()) as FamilySymbol;

            // Only the instance's first connector is read, and First throws if there are none. Its
            // plan position (X and Y) defines the riser that the whole method searches around.
            var connector = instance.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList().First();


            // i counts tees on the same level and drives the branch line length further down.
            // Starting at -1 makes the first tee on a level get 0.
            var i=-1;

            var pipes = CommonUtil.MainGetConnectorPipe(connector, new List<ParentPipe>());



            var ids = new List<ElementId>();
            var ids2 = new List<ElementId>();

            foreach (var j in pipes)
            {
                FamilyInstance familyInstance = j.Element as FamilyInstance;
                if (familyInstance != null)
                {
                    var connectors = familyInstance.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList();
                    foreach (var c in connectors)
                    {
                        // A fitting qualifies when one of its connectors lies at the start
                        // connector's X and Y. The Contains check keeps each tee once even when
                        // several of its connectors match.
                        if (JtXYZ.IsEqual(JtXYZ.UniteZ(connector.Origin, 0), JtXYZ.UniteZ(c.Origin)))
                        {
                            if (familyInstance.Symbol.FamilyName.Contains("三通"))
                            {
                                if (!ids.Contains(familyInstance.Id))
                                {
                                    ids.Add(familyInstance.Id);
                                }
                            }
                        }
                    }
                }

                Pipe pipe = j.Element as Pipe;
                if (pipe != null)
                {
                    var connectorList = pipe.ConnectorManager.Connectors.Cast<Connector>().ToList();
                    // Both pipe ends must project onto the start connector's plan point, so only
                    // pipes running straight through it pass. The direction, system and length
                    // checks then keep segments along BasisZ in the cold-water system that are
                    // longer than 210 mm.
                    if (JtXYZ.IsEqual(JtXYZ.UniteZ(connectorList[0].Origin), JtXYZ.UniteZ(connector.Origin)) && JtXYZ.IsEqual(JtXYZ.UniteZ(connectorList[1].Origin), JtXYZ.UniteZ(connector.Origin)))
                    {
                        if (JtXYZ.IsVectorsEqual(pipe.GetCurve().GetLine().Direction, XYZ.BasisZ))
                        {
                            if (pipe.GetParameter("系统分类").AsString().Contains("家用冷水"))
                            {
                                if (pipe.GetParameter("长度").AsDouble() > JtUnitConversion.MmToFoot(210))
                                {
                                    if (!ids2.Contains(pipe.Id))
                                    {
                                        ids2.Add(pipe.Id);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            foreach (var i1 in ids2)
            {
                waterSupply.pipes.Add(Doc.GetElement(i1) as Pipe);
            }

            foreach (var item in waterSupply.pipes)
            {
                // The diameter is stored in feet and converted to millimetres for the DN text.
                var content = "DN" + JtUnitConversion.FootToMm(item.GetParameter("直径").AsDouble()).ToString();
                var content2 = item.GetParameter("系统缩写").AsString();
                
                // The coordinates are swapped: model Z becomes diagram Y and model Y becomes Z,
                // while X is fixed to the caller's X. Every riser is therefore drawn in one column
                // at its real elevation.
                var point = new XYZ(xYZ.X,item.GetCurve().GetLine().GetEvaluate().Z, item.GetCurve().GetLine().GetEvaluate().Y);
                // The DN note is offset 20 mm toward -X. The abbreviation note is offset 100 mm
                // and taken at 30 percent of the pipe's length, so the two notes sit apart.
                point = JtXYZ.GetExtendPoint(point, new XYZ(-1, 0, 0), JtUnitConversion.MmToFoot(20));

                // With the normalized flag set, 0.3 is a fraction of the curve's length measured
                // from its start.
                var point2 = item.GetCurve().GetLine().Evaluate(0.3,true);
                var point1 = new XYZ(xYZ.X, point2.Z, point2.Y);
                point1 = JtXYZ.GetExtendPoint(point1, new XYZ(-1, 0, 0), JtUnitConversion.MmToFoot(100));

                // Each note gets a vertical axis through its own insert point, so the 90 degree
                // rotation below turns it in place.
                var line = Line.CreateBound(point, JtXYZ.GetExtendPoint(point, XYZ.BasisZ, 1));
                var line2 = Line.CreateBound(point1, JtXYZ.GetExtendPoint(point1, XYZ.BasisZ, 1));

                double rotation = 90;

                TextNote textNote = null;
                TextNote textNote1 = null;
                
                textNote = TextNote.Create(Doc, Doc.ActiveView.Id, point, content, textNoteType.Id);

                // These parameters are set on the note's type, which every note created with
                // textNoteType shares. The same values are written again for each note.
                textNote.Symbol.LookupParameter("显示边框").Set(0);
                textNote.Symbol.LookupParameter("背景").Set(1);
                textNote.Symbol.GetParameter("颜色").Set(65280);

                textNote1 = TextNote.Create(Doc, Doc.ActiveView.Id, point1, content2, textNoteType.Id);

                textNote1.Symbol.LookupParameter("显示边框").Set(0);
                textNote1.Symbol.LookupParameter("背景").Set(1);
                textNote1.Symbol.GetParameter("颜色").Set(65280);

                ElementTransformUtils.RotateElement(Doc, textNote1.Id, line2, JtUnitConversion.AngleToRadian(rotation));
                ElementTransformUtils.RotateElement(Doc, textNote.Id, line, JtUnitConversion.AngleToRadian(rotation));


            }

            foreach (var i1 in ids)
            {
                waterSupply.teeInstance.Add(Doc.GetElement(i1) as FamilyInstance);
                
            }

            Level level = null;
            // Sorting by Z ascending keeps tees on one level together, so i numbers them from the
            // bottom up.
            waterSupply.teeInstance = waterSupply.teeInstance.OrderBy(x => x.GetPoint().Z).ToList();

            foreach (var i1 in waterSupply.teeInstance)
            {
                // i restarts at 0 whenever the level differs from the previous tee's level. For
                // tee levels A, A, B, i becomes 0, 1, 0.
                if (level == null)
                {
                    i++;
                    level = Doc.GetElement(i1.LevelId) as Level;
                }
                else if (level.Id.IntegerValue.Equals(i1.LevelId.IntegerValue))
                {
                    i++;
                    level = Doc.GetElement(i1.LevelId) as Level;
                }
                else
                {
                    i = -1;
                    i++;
                    level = Doc.GetElement(i1.LevelId) as Level;
                }
                var connectors = i1.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList();
                foreach (var connector1 in connectors)
                {
                    // The connector at the riser's plan point is skipped, so only a connector
                    // leading off the riser is treated as a branch.
                    if (!JtXYZ.IsEqual(JtXYZ.UniteZ(connector.Origin, 0), JtXYZ.UniteZ(connector1.Origin)))
                    {
                        var objList = new List<string>();
                        // The elements along the branch are scanned for meter, stop valve and
                        // pressure-reducing valve fittings. A family name containing more than one
                        // of these words adds an entry for each word.
                        var childPipe = CommonUtil.MainGetConnectorPipe(connector1, new List<ParentPipe>());
                        foreach (var parentPipe in childPipe)
                        {
                            FamilyInstance fi = parentPipe.Element as FamilyInstance;
                            if (fi!=null)
                            {
                                if (fi.Symbol.FamilyName.Contains("水表"))
                                {
                                    objList.Add("水表");
                                }
                                if (fi.Symbol.FamilyName.Contains("截止阀"))
                                {
                                    objList.Add("截止阀");
                                }
                                if (fi.Symbol.FamilyName.Contains("减压阀"))
                                {
                                    objList.Add("减压阀");
                                }
                            }

                            Pipe pi = parentPipe.Element as Pipe;
                            if (pi!=null)
                            {
                                // The scan stops at the first non-horizontal pipe, so fittings
                                // past the point where the branch turns are not counted.
                                if (!pi.IsHorizontal_Kz())
                                {
                                    break;
                                }
                            }

                        }

                        // A branch with fewer than two of meter, stop valve and pressure-reducing
                        // valve is not drawn; the next tee is taken.
                        if (objList.Count<2)
                        {
                            break;
                        }
                        // The branch start uses the same coordinate swap as the pipe labels.
                        var point = new XYZ(xYZ.X, connector1.Origin.Z, connector1.Origin.Y);
                        // The branch length is 600 + i·80 mm. With i = 0 it is 600 mm and with i =
                        // 2 it is 760 mm, so branches on one level end at staggered points.
                        var line = Line.CreateBound(point, JtXYZ.GetExtendPoint(point, new XYZ(1, 0, 0), JtUnitConversion.MmToFoot((600+i* 80))));

                        // The wavy mark goes at the branch's far end and is turned 90 degrees
                        // about a vertical axis through that end.
                        var fa = Doc.Create.NewFamilyInstance(line.GetEndPoint(1), label4, Doc.ActiveView);

                        // The detail line is drawn over the branch and given a green colour.
                        Doc.Create.NewDetailCurve(Doc.ActiveView, line).SetLineColor(Doc, "zxc", new Color(0,238,0));

                        var axisLine = JtXYZ.GetAxisRotation(line.GetEndPoint(1), XYZ.BasisZ);
                        double rotation = 90;

                        ElementTransformUtils.RotateElement(Doc, fa.Id, axisLine, JtUnitConversion.AngleToRadian(rotation));

                        FamilyInstance fInstance1 = null;
                        FamilyInstance fInstance2 = null;
                        FamilyInstance fInstance3 = null;
                        // Each entry places a new symbol at a fixed distance from the branch
                        // start: stop valve at 100 mm, pressure-reducing valve at 250 mm and meter
                        // at 450 mm. A repeated entry places another symbol at the same spot, and
                        // the variable keeps only the latest one.
                        foreach (var obj in objList)
                        {


                            if (obj.Contains("截止阀"))
                            {
                                fInstance1 = Doc.Create.NewFamilyInstance(JtXYZ.GetExtendPoint(line.GetEndPoint(0), line.Direction, JtUnitConversion.MmToFoot(100)), label2, Doc.ActiveView);
                            }
                            else if (obj.Contains("减压阀"))
                            {
                                fInstance2 = Doc.Create.NewFamilyInstance(JtXYZ.GetExtendPoint(line.GetEndPoint(0), line.Direction, JtUnitConversion.MmToFoot(250)), label1, Doc.ActiveView);
                            }
                            else if(obj.Contains("水表"))
                            {
                                fInstance3 = Doc.Create.NewFamilyInstance(JtXYZ.GetExtendPoint(line.GetEndPoint(0), line.Direction,JtUnitConversion.MmToFoot(450)), label3, Doc.ActiveView);
                            }
                            // Scale values are set on every pass for whichever instances exist so
                            // far. The stop valve and meter use one parameter name and the
                            // pressure-reducing valve uses another.
                            if (fInstance1 != null)
                            {
                                fInstance1.GetParameter("缩放比例").Set(0.2);
                            }

                            if (fInstance2 != null)
                            {
                                fInstance2.GetParameter("比例因子").Set(0.02);
                            }

                            if (fInstance3 != null)
                            {
                                fInstance3.GetParameter("缩放比例").Set(0.02);
                            }

                        }

                        // After the first branch is drawn, the tee's remaining connectors are
                        // skipped, so at most one branch is drawn per tee.
                        break;
                    }
                }
                
                
            }
            
            
            // Closes the diagram with a wavy mark at the given point.
            Doc.Create.NewFamilyInstance(xYZ, label4, Doc.ActiveView);

        }


       
    }
}
