/*
 * Draws a waste-water system diagram as detail lines, annotation symbols, text notes and
 * dimensions in the active Revit view. The entry method finds the vent-cap accessories that lie
 * outside every plumbing-well room and gives each one its own column. In each column it traces the
 * connected pipe network to draw the stack, cleanout marks and labels, and the branch runs that
 * leave the first tee or cross found on the stack. The static helpers load annotation families
 * from the program's family library, build fixture trace records, orient drawn vectors, measure
 * fitting widths and rotate labels. Each model change commits in its own Transaction inside one
 * TransactionGroup, which is assimilated at the end.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.entity;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util;
using ObnoRex.ResidentialWaterMonomer.SystemDiagram.Entity;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using System.Windows.Media;
using System.Data;

namespace ObnoRex.ResidentialWaterMonomer.SystemDiagram.Cmd
{
    /// <summary>
    /// Holds only static members. The entry method calls the helpers below, and ComponentData and
    /// LoadAnnotationFamily also call each other's siblings, with no shared state between calls.
    /// </summary>
    public class WasteWaterSystemDiagram
    {
        /// <summary>
        /// Draws the whole diagram. Errors raised while drawing one vent's column are collected as
        /// lines in caht, and the loop then moves on to the next vent. The lines argument must hold
        /// at least two detail curves, because one of them is picked by index as a dimension
        /// reference.
        /// </summary>
        public static void CreateWasteWaterSystemDiagram(Autodesk.Revit.DB.Document Doc, UIDocument UIDoc, List<DetailCurve> lines, out StringBuilder caht)
        {
            caht = new StringBuilder();
            // The dimension type is used for the dimension drawn beside the first cleanout. The
            // two text types, sized 2 and 1, are used for the large labels and for the smaller
            // branch DN labels.
            var dimensionStyle = JtDimension.DFDimensionType(Doc, out var sb);
            var dfText5Style = JtText.DFTextNode(Doc, out var sbText5, 2d, FontType.FangSong);
            var dfText3Style = JtText.DFTextNode(Doc, out var sbText3, 1d, FontType.FangSong);
            var activeView = Doc.ActiveView;//激活视图
            // Vent caps are chosen by family-name substring among the pipe accessories. The loop
            // below removes those that lie inside a plumbing-well room.
            var notoPlumbingWell = JtFilter.GetElementsByClassAndCategory<FamilyInstance>(Doc, BuiltInCategory.OST_PipeAccessory)
                .Where(x => x.Symbol.FamilyName.Contains("通气帽")).ToList();
            // The group collects every per-step transaction below so the diagram is assimilated
            // into a single undoable change.
            using (TransactionGroup transactionGroup = new TransactionGroup(Doc, "创建"))
            {
                transactionGroup.Start();
                var vent = LoadAnnotationFamily(Doc, "通气帽-注释族");//排气帽注释族
                var dimensionToComeAndGo = LoadAnnotationFamily(Doc, "管道延伸波浪线-注释族-DF");//上至同层和下至同层族
                var rooms = JtFilter.GetElementsByClassAndCategory<SpatialElement>(Doc, BuiltInCategory.OST_Rooms)
                     .Cast<Room>().Where(x => JtRoom.IsPlumbingWell(x)).ToList();
                // Despite its name, this list ends up holding the vents that are NOT inside any
                // plumbing-well room. Those are the ones that get a column.
                var isPLumbingWell = new List<FamilyInstance>();
                foreach (FamilyInstance familyInstance in notoPlumbingWell)
                {
                    XYZ xYZ = JtElement.GetPoint(familyInstance);
                    var isNoInRoom = true;
                    foreach (Room room in rooms)
                    {

                        // The room test is done in 3D using the vent's location point. One
                        // matching room is enough to exclude the vent.
                        if (JtRoom.IsPointInRoomZ(room, xYZ))
                        {
                            isNoInRoom = false;
                            break;
                        }

                    }
                    if (isNoInRoom) isPLumbingWell.Add(familyInstance);
                }
                var level = JtFilter.GetElementsByClassAndCategory<Level>(Doc, BuiltInCategory.OST_Levels)
                     .OrderByDescending(x => x.Elevation).ToList().FirstOrDefault();
                // Columns are laid out left to right in list order, one column per vent.
                for (int i = 0; i < isPLumbingWell.Count; i++)
                {
                    try
                    {
                        XYZ xYZ = JtElement.GetPoint(isPLumbingWell[i]);
                        // Each column is offset 6000 mm in drawing X. For example, i = 2 gives
                        // MmToFoot(12000), about 39.37 ft.
                        double width = i * JtUnitConversion.MmToFoot(6000);
                        // Model to drawing mapping used throughout: drawing X is the column
                        // offset, drawing Y is the model elevation Z, and drawing Z is the model
                        // Y. Stack heights therefore appear as vertical positions in the view.
                        var xYZ1 = new XYZ(width, xYZ.Z, xYZ.Y);
                        // The vent leader goes 1000 mm up from the vent point and then 2700 mm to
                        // the right. Both pieces are drawn green under the "通气帽标注" line style
                        // name.
                        var xYZ2 = JtXYZ.GetExtendPoint(xYZ1, XYZ.BasisY, JtUnitConversion.MmToFoot(1000));
                        var xYZ3 = JtXYZ.GetExtendPoint(xYZ2, XYZ.BasisX, JtUnitConversion.MmToFoot(2700));
                        var line1 = Line.CreateBound(xYZ1, xYZ2);
                        var line2 = Line.CreateBound(xYZ2, xYZ3);
                        using (Transaction transaction = new Transaction(Doc, "创建标注"))
                        {
                            transaction.Start();
                            JtDetailCurve.SetLineColor(Doc.Create.NewDetailCurve(activeView, line1), Doc, "通气帽标注", new Autodesk.Revit.DB.Color(0, 255, 0), -1);
                            JtDetailCurve.SetLineColor(Doc.Create.NewDetailCurve(activeView, line2), Doc, "通气帽标注", new Autodesk.Revit.DB.Color(0, 255, 0), -1);
                            transaction.Commit();
                        }
                        // The two notes sit 1 ft above and 1 ft below the midpoint of the
                        // horizontal leader segment.
                        JtText.CreateCenterTextNode(Doc, JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(line2), XYZ.BasisY, 1), "通气帽,余同", activeView, dfText5Style);
                        JtText.CreateCenterTextNode(Doc, JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(line2), -XYZ.BasisY, 1), "高出屋面完成面2.2m", activeView, dfText5Style);

                        // The stack line runs from the vent's drawing point straight down to
                        // drawing Y = -500 mm (about -1.64 ft), whatever the vent elevation.
                        var xYZ4 = new XYZ(width, 0 - JtUnitConversion.MmToFoot(500), xYZ.Y);
                        using (Transaction transaction = new Transaction(Doc, "列系统图"))
                        {

                            transaction.Start();
                            JtDetailCurve.SetLineColor(Doc.Create.NewDetailCurve(Doc.ActiveView, Line.CreateBound(xYZ1, xYZ4))
                                , Doc, "3", new Autodesk.Revit.DB.Color((byte)255, (byte)193, (byte)37), -1);
                            // The vent symbol is placed at the top of the stack and the wavy-line
                            // symbol at its bottom end.
                            Doc.Create.NewFamilyInstance(xYZ1, vent, activeView);
                            Doc.Create.NewFamilyInstance(xYZ4, dimensionToComeAndGo, activeView);
                            transaction.Commit();
                        }
                        // The cleanout annotation family is reloaded for every vent column.
                        var annotationFamily = LoadAnnotationFamily(Doc, "立式检查口-注释族");
                        // Tracing starts from the vent's first connector. The entries that
                        // CommonUtil.MainGetConnectorPipe returns drive all the cleanout and tee
                        // lookups below.
                        var connector = isPLumbingWell[i].MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList().First();
                        var parentPipeList = CommonUtil.MainGetConnectorPipe(connector, new List<ParentPipe>());
                        List<FamilyInstance> familyInstances = new List<FamilyInstance>();
                        Pipe stick = null;
                        List<ElementId> allElementIds = new List<ElementId>();
                        foreach (var parentPipe in parentPipeList)
                        {
                            if (parentPipe.Element is Pipe pipe)
                            {
                                // The first Pipe met in the trace is kept as the stack pipe. Its
                                // diameter and its "管道名称" value label the column.
                                if (stick == null) { stick = pipe; }
                            }
                            if (parentPipe.Element is FamilyInstance familyInstance1)
                            {

                                List<XYZ> xYZs = familyInstance1.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Select(f => f.Origin).ToList();
                                // A tee or cross counts as part of this stack only if one of its
                                // connectors lies within 0.01 ft (about 3 mm) of the vent in plan,
                                // comparing XY with Z flattened to 0.
                                if (familyInstance1.Symbol.FamilyName.Contains("四通") || familyInstance1.Symbol.FamilyName.Contains("三通"))
                                {
                                    bool isAll = false;
                                    foreach (XYZ item in xYZs)
                                    {
                                        XYZ xYZ5 = JtXYZ.UniteZ(item, 0);
                                        if (xYZ5.DistanceTo(JtXYZ.UniteZ(xYZ, 0)) < 0.01)
                                        {
                                            isAll = true;
                                            break;
                                        }
                                    }
                                    if (isAll)
                                    {
                                        familyInstances.Add(familyInstance1);
                                    }
                                }
                                // Cleanout fittings are collected by id without duplicates, so a
                                // fitting reached twice in the trace is drawn once.
                                if (familyInstance1.Symbol.FamilyName.Contains("立式检查口"))

                                    if (!JtElementId.IsContains(allElementIds, familyInstance1.Id))
                                        allElementIds.Add(familyInstance1.Id);
                            }
                        }

                        for (int j = 0; j < allElementIds.Count; j++)
                        {
                            FamilyInstance familyInstance2 = Doc.GetElement(allElementIds[j]) as FamilyInstance;
                            XYZ xYZ5 = JtElement.GetPoint(familyInstance2);
                            // Each cleanout symbol is placed on the column line at its own model
                            // elevation.
                            XYZ xYZ6 = new XYZ(width, xYZ5.Z, xYZ5.Y);
                            AnnotationSymbol annotationSymbol = null;
                            using (Transaction transaction = new Transaction(Doc, "检查口"))
                            {
                                transaction.Start();
                                annotationSymbol = Doc.Create.NewFamilyInstance(xYZ6, annotationFamily, activeView) as AnnotationSymbol;
                                transaction.Commit();
                            }

                            // The label uses the stack pipe's diameter value string with "mm"
                            // removed. For example, "100mm" becomes "DN100". The same text is used
                            // for every cleanout in the column.
                            string dn = "DN" + JtElement.GetParameter(stick, "直径").AsValueString().Replace("mm", "");
                            // The label is placed 1 ft left of and 2 ft above the cleanout, then
                            // turned 90° about a vertical axis through that point so it reads
                            // along the stack.
                            var textNode = JtText.CreateCenterTextNode(Doc, new XYZ(xYZ6.X - 1, xYZ6.Y + 2, xYZ6.Z), dn, activeView, dfText5Style);
                            using (Transaction transaction = new Transaction(Doc, "旋转"))
                            {
                                transaction.Start();
                                ElementTransformUtils.RotateElement(Doc, textNode.Id, Line.CreateBound(new XYZ(xYZ6.X - 1, xYZ6.Y + 2, xYZ6.Z),
                                    new XYZ(xYZ6.X - 1, xYZ6.Y + 2, xYZ6.Z) + XYZ.BasisZ), Math.PI / 2);
                                transaction.Commit();
                            }

                            // Only the first cleanout also gets the stack label at the pipe's
                            // mid-height, the riser leader, the pipe-name text and the dimension.
                            if (j == 0)
                            {
                                textNode = JtText.CreateCenterTextNode(Doc, new XYZ(width - 1, JtCurve.GetEvaluate(JtElement.GetCurve(stick)).Z + 2, JtCurve.GetEvaluate(JtElement.GetCurve(stick)).Y), dn, activeView, dfText5Style);
                                using (Transaction transaction = new Transaction(Doc, "旋转"))
                                {
                                    transaction.Start();
                                    ElementTransformUtils.RotateElement(Doc, textNode.Id, Line.CreateBound(new XYZ(width - 1, JtCurve.GetEvaluate(JtElement.GetCurve(stick)).Z + 2, JtCurve.GetEvaluate(JtElement.GetCurve(stick)).Y),
                                        new XYZ(width - 1, JtCurve.GetEvaluate(JtElement.GetCurve(stick)).Z + 2, JtCurve.GetEvaluate(JtElement.GetCurve(stick)).Y) + XYZ.BasisZ), Math.PI / 2);
                                    transaction.Commit();
                                }
                                // Leader geometry, measured from the cleanout point (x, y): it
                                // starts at (x, y+400 mm). A diagonal runs to (x+800, y+1000),
                                // because +2000 and +600 are followed by -1200. A horizontal piece
                                // then runs from x+800 to x+2000 at y+1000.
                                XYZ xYZ7 = JtXYZ.GetExtendPoint(xYZ6, XYZ.BasisY, JtUnitConversion.MmToFoot(400));
                                XYZ xYZ8 = JtXYZ.GetExtendPoint(xYZ7, XYZ.BasisX, JtUnitConversion.MmToFoot(2000));
                                xYZ8 = JtXYZ.GetExtendPoint(xYZ8, XYZ.BasisY, JtUnitConversion.MmToFoot(600));
                                XYZ xYZ9 = JtXYZ.GetExtendPoint(xYZ8, -XYZ.BasisX, JtUnitConversion.MmToFoot(1200));
                                var line3 = Line.CreateBound(xYZ7, xYZ9);
                                var line4 = Line.CreateBound(xYZ9, xYZ8);
                                using (Transaction transaction = new Transaction(Doc, "立管标注"))
                                {
                                    transaction.Start();
                                    JtDetailCurve.SetLineColor(Doc.Create.NewDetailCurve(activeView, line3), Doc, "立管标注", new Autodesk.Revit.DB.Color(0, 255, 0), -1);
                                    JtDetailCurve.SetLineColor(Doc.Create.NewDetailCurve(activeView, line4), Doc, "立管标注", new Autodesk.Revit.DB.Color(0, 255, 0), -1);
                                    transaction.Commit();
                                }
                                // The pipe-name text is written 1 ft above the horizontal leader
                                // only when the parameter holds a string value.
                                if (JtElement.GetParameter(stick, "管道名称").AsString() != null)
                                {
                                    string name = JtElement.GetParameter(stick, "管道名称").AsString();
                                    JtText.CreateCenterTextNode(Doc, JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(line4), XYZ.BasisY, 1), name, activeView, dfText5Style);
                                }
                                ReferenceArray referenceArray = new ReferenceArray();
                                // The curves passed in are sorted by the Y of their midpoints in
                                // ascending order. Index Count-2 therefore picks the
                                // second-highest curve as the other end of the dimension.
                                DetailCurve detailCurve = lines.OrderBy(b => JtCurve.GetEvaluate(JtElement.GetCurve(b)).Y).ToList()[lines.Count - 2];
                                List<Reference> references = annotationSymbol.GetReferences(FamilyInstanceReferenceType.StrongReference).ToList();
                                Reference reference = null;
                                foreach (var item in references)
                                {
                                    // Among the symbol's strong references, the first one whose
                                    // stable representation contains ":9:SURFACE" is used as the
                                    // dimension's second reference.
                                    if (item.ConvertToStableRepresentation(Doc).Contains(":9:SURFACE"))
                                    {
                                        reference = item;
                                        break;
                                    }
                                }
                                referenceArray.Append(new Reference(detailCurve));
                                referenceArray.Append(reference);
                                using (Transaction transaction = new Transaction(Doc, "标注"))
                                {
                                    transaction.Start();
                                    // The dimension line is vertical and passes 600 mm to the left
                                    // of the cleanout symbol.
                                    XYZ xYZ10 = JtXYZ.GetExtendPoint(xYZ6, -XYZ.BasisX, JtUnitConversion.MmToFoot(600));
                                    var line5 = Line.CreateBound(xYZ10, JtXYZ.GetExtendPoint(xYZ10, XYZ.BasisY, 1));
                                    Doc.Create.NewDimension(activeView, line5, referenceArray, dimensionStyle);
                                    transaction.Commit();
                                }
                            }
                        }
                        // Stack tees and crosses are handled in trace order. The one at index 0
                        // gets the branch drawing and all later ones get a short "same as top
                        // floor" marker.
                        var annotationFamily2 = LoadAnnotationFamily(Doc, "立式四通-注释族");
                        for (int p = 0; p < familyInstances.Count; p++)
                        {
                            // This map holds the fittings already drawn, each mapped to the
                            // drawing point where pipes leaving that fitting must start. Later
                            // branch pipes look up their start point here.
                            Dictionary<ParentPipe, XYZ> keyValuePairs = new Dictionary<ParentPipe, XYZ>();
                            XYZ xYZ5 = JtElement.GetPoint(familyInstances[p]);
                            xYZ5 = new XYZ(width, xYZ5.Z, xYZ5.Y);
                            AnnotationSymbol annotationSymbol = null;
                            // Only crosses get the cross annotation symbol, with its "缩放比例"
                            // parameter set to 1. Tees get no symbol here.
                            if (familyInstances[p].Symbol.FamilyName.Contains("四通"))
                            {
                                using (Transaction transaction = new Transaction(Doc, "创建通气帽注释"))
                                {
                                    transaction.Start();
                                    annotationSymbol = Doc.Create.NewFamilyInstance(xYZ5, annotationFamily2, activeView) as AnnotationSymbol;
                                    JtElement.GetParameter(annotationSymbol, "缩放比例").Set(1);
                                    transaction.Commit();
                                }

                            }
                            if (p != 0)
                            {
                                // For a cross, the marker line starts 50 mm up and 150 mm left of
                                // the fitting and runs another 270 mm left. For a tee, it starts
                                // at the fitting and runs 150 mm left. The wavy symbol is placed
                                // at the left end and turned 90°, with the text a further 800 mm
                                // left.
                                XYZ xYZ6 = JtXYZ.GetExtendPoint(xYZ5, XYZ.BasisY, JtUnitConversion.MmToFoot(50));
                                xYZ6 = JtXYZ.GetExtendPoint(xYZ6, -XYZ.BasisX, JtUnitConversion.MmToFoot(150));
                                XYZ xYZ7 = JtXYZ.GetExtendPoint(xYZ6, -XYZ.BasisX, JtUnitConversion.MmToFoot(270));
                                if (familyInstances[p].Symbol.FamilyName.Contains("三通"))
                                {
                                    xYZ6 = xYZ5;
                                    xYZ7 = JtXYZ.GetExtendPoint(xYZ5, -XYZ.BasisX, JtUnitConversion.MmToFoot(150));
                                }
                                var line = Line.CreateBound(xYZ6, xYZ7);
                                using (Transaction transaction = new Transaction(Doc, "同上线"))
                                {
                                    transaction.Start();
                                    JtDetailCurve.SetLineColor(Doc.Create.NewDetailCurve(Doc.ActiveView, line), Doc, "3", new Autodesk.Revit.DB.Color((byte)255, (byte)193, (byte)37), -1);
                                    annotationSymbol = Doc.Create.NewFamilyInstance(xYZ7, dimensionToComeAndGo, activeView) as AnnotationSymbol;
                                    ElementTransformUtils.RotateElement(Doc, annotationSymbol.Id, Line.CreateBound(xYZ7, xYZ7 + XYZ.BasisZ), Math.PI / 2);
                                    XYZ xYZ8 = JtXYZ.GetExtendPoint(xYZ7, -XYZ.BasisX, JtUnitConversion.MmToFoot(800));
                                    TextNote.Create(Doc, activeView.Id, xYZ8, "同顶层", dfText5Style.Id);
                                    transaction.Commit();
                                }
                            }
                            if (p == 0)
                            {
                                FamilyInstance familyInstance = familyInstances[p];
                                // Branch lines for the first stack fitting start 50 mm above its
                                // drawing point.
                                XYZ xYZ6 = JtXYZ.GetExtendPoint(xYZ5, XYZ.BasisY, JtUnitConversion.MmToFoot(50));
                                List<Connector> connectors = familyInstance.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList();
                                List<Connector> delete = new List<Connector>();
                                for (int i4 = 0; i4 < connectors.Count; i4++)
                                {

                                    // Connector pairs that coincide in plan within 0.01 ft are
                                    // both marked. These are the in-line stack ends, so only the
                                    // branch connectors remain after the removal below.
                                    for (int j4 = connectors.Count - 1; j4 > i4; j4--)
                                    {
                                        if (JtXYZ.UniteZ(connectors[i4].Origin, 0).DistanceTo(JtXYZ.UniteZ(connectors[j4].Origin, 0)) < 0.01)
                                        {
                                            delete.Add(connectors[i4]);
                                            delete.Add(connectors[j4]);
                                        }
                                    }
                                }
                                // List.Remove drops the first match and returns false when none is
                                // left, so a connector marked twice is still removed only once.
                                delete.ForEach(d => connectors.Remove(d));
                                foreach (Connector connector1 in connectors)
                                {
                                    XYZ xYZ7 = connector1.Origin;
                                    // Each remaining branch connector is traced separately. The
                                    // fixtures found on it are turned into PipelineInformation
                                    // records that say which elements to skip and where to put
                                    // each fixture symbol.
                                    List<ParentPipe> parentPipeLists = CommonUtil.MainGetConnectorPipe(connector1, new List<ParentPipe>());
                                    List<PipelineInformation> pipelineInformations = new List<PipelineInformation>();
                                    foreach (ParentPipe p3 in parentPipeLists)
                                    {
                                        if (p3.Element is FamilyInstance familyInstance3 && (familyInstance3.Symbol.FamilyName.Contains("便器") || familyInstance3.Symbol.FamilyName.Contains("地漏")

                                             || familyInstance3.Symbol.FamilyName.Contains("洗面器") || familyInstance3.Symbol.FamilyName.Contains("清扫口")
                                             || familyInstance3.Symbol.FamilyName.Contains("厨房水槽")))
                                        {
                                            PipelineInformation pipelineInformation = ComponentData(Doc, familyInstance3.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList(), familyInstance3.Symbol.FamilyName);
                                            pipelineInformations.Add(pipelineInformation);
                                        }
                                    }
                                    // The trace's first entry is dropped before drawing, so the
                                    // drawing loop starts at the second traced element.
                                    parentPipeLists.RemoveAt(0);
                                    List<ElementId> allDeleteID = new List<ElementId>();
                                    // These ids are the fixture risers collected by ComponentData.
                                    // The drawing loop skips them so only the horizontal branch is
                                    // drawn.
                                    pipelineInformations.ForEach(info => allDeleteID.AddRange(info.ElementIds));
                                    XYZ first = null;
                                    Line firstLine = null;

                                    for (int n = 0; n < parentPipeLists.Count; n++)
                                    {

                                        if (JtElementId.IsContains(allDeleteID, parentPipeLists[n].Element.Id)) { continue; }
                                        XYZ xYZ8 = xYZ6;
                                        Pipe pipe = parentPipeLists[n].Element as Pipe;
                                        if (pipe != null)
                                        {
                                            List<XYZ> xYZs = new List<XYZ>() { JtElement.GetCurve(pipe).GetEndPoint(0), JtElement.GetCurve(pipe).GetEndPoint(1) };
                                            // The first pipe starts at the fitting's offset point.
                                            // Every later pipe starts at the point recorded for
                                            // the fitting it leaves from.
                                            if (n == 0)
                                            {
                                                // This direction uses the pipe's end points in
                                                // stored order and serves only the shift test below.
                                                // It is then replaced by GetStandardVector, which
                                                // orients the pipe away from the branch connector.
                                                first = JtXYZ.GetNormal(JtXYZ.GetVector(xYZs[0], xYZs[1]));
                                                // The start point is shifted 150 mm left when the
                                                // direction runs along +Y (no X part), or along +X
                                                // (no Y part) for a cross, sloped runs included.
                                                if ((Math.Round(first.X, 5) == 0 && first.Y > 0) || (Math.Round(first.Y, 5) == 0 && first.X > 0 && familyInstance.Symbol.FamilyName.Contains("四通")))
                                                {
                                                    xYZ8 = JtXYZ.GetExtendPoint(xYZ8, -XYZ.BasisX, JtUnitConversion.MmToFoot(150));
                                                }
                                                first = GetStandardVector(xYZs, xYZ7);
                                                // Drawn branch lengths equal the model pipe lengths,
                                                // so only directions are changed for the diagram.
                                                firstLine = Line.CreateBound(xYZ8, JtXYZ.GetExtendPoint(xYZ8, first, JtElement.GetCurve(pipe).Length));
                                                using (Transaction transaction = new Transaction(Doc, "创建"))
                                                {
                                                    transaction.Start();

                                                    JtDetailCurve.SetLineColor(Doc.Create.NewDetailCurve(activeView, firstLine)
                                                        , Doc, "WS", new Autodesk.Revit.DB.Color((byte)255, (byte)255, (byte)0), -1);

                                                    transaction.Commit();
                                                }
                                            }
                                            else
                                            {
                                                XYZ origin = null;
                                                XYZ stand = null;
                                                // The pipe's start point comes from the first
                                                // recorded fitting whose sub-entries contain this
                                                // pipe id.
                                                foreach (var kv in keyValuePairs)
                                                {
                                                    foreach (ParentPipe p1 in kv.Key.SubParentPipes)
                                                    {
                                                        if (JtElementId.IsEquals(p1.Element.Id, pipe.Id))
                                                        {
                                                            origin = kv.Value;
                                                            stand = (kv.Key.Element as FamilyInstance).MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList().First().Origin;
                                                            break;
                                                        }
                                                    }
                                                    if (origin != null)
                                                    {
                                                        break;
                                                    }
                                                }
                                                first = GetStandardVector(xYZs, xYZ7);
                                                // The pipe is drawn from the recorded fitting point
                                                // along its standardized direction, with its model
                                                // length.
                                                XYZ extendPoint = JtXYZ.GetExtendPoint(origin, first, JtElement.GetCurve(pipe).Length);

                                                firstLine = Line.CreateBound(origin, extendPoint);
                                                // The reference point becomes this pipe's second
                                                // stored end point. The next pipe's direction is
                                                // then oriented away from it.
                                                xYZ7 = xYZs[1];
                                                using (Transaction transaction = new Transaction(Doc, "创建"))
                                                {
                                                    transaction.Start();

                                                    JtDetailCurve.SetLineColor(Doc.Create.NewDetailCurve(activeView, firstLine)
                                                        , Doc, "WS", new Autodesk.Revit.DB.Color((byte)255, (byte)255, (byte)0), -1);
                                                    transaction.Commit();
                                                }
                                            }
                                            string name = "DN" + JtElement.GetParameter(pipe, "直径").AsValueString().Replace("mm", "");

                                            // The DN label sits at the midpoint of the drawn pipe,
                                            // in the smaller text type, and is turned to follow
                                            // the pipe's drawn direction.
                                            var textNode2 = JtText.CreateCenterTextNode(Doc, JtCurve.GetEvaluate(firstLine), name, activeView, dfText3Style);

                                            RotatingMember(textNode2, first, JtXYZ.GetNormal(textNode2.BaseDirection), Doc);

                                        }

                                        FamilyInstance familyInstance2 = parentPipeLists[n].Element as FamilyInstance;
                                        if (familyInstance2 != null)
                                        {
                                            // An elbow or tee extends the current line by the
                                            // fitting's plan width. The point recorded for later
                                            // pipes is the end of that extension for an elbow, and
                                            // halfway along it for a tee.
                                            if (familyInstance2.Symbol.FamilyName.Contains("弯头") || familyInstance2.Symbol.FamilyName.Contains("三通"))
                                            {
                                                var widht = GetTheeWidht(Doc, familyInstance2.Id, null);
                                                using (Transaction transaction = new Transaction(Doc, "创建"))
                                                {
                                                    transaction.Start();
                                                    JtDetailCurve.SetLineColor(Doc.Create.NewDetailCurve(activeView, Line.CreateBound(firstLine.GetEndPoint(1),
                                                        JtXYZ.GetExtendPoint(firstLine.GetEndPoint(1), first, widht)))
                                                        , Doc, "WS", new Autodesk.Revit.DB.Color((byte)255, (byte)255, (byte)0), -1);
                                                    transaction.Commit();
                                                }
                                                if (familyInstance2.Symbol.FamilyName.Contains("弯头"))
                                                {
                                                    keyValuePairs.Add(parentPipeLists[n], JtXYZ.GetExtendPoint(firstLine.GetEndPoint(1), first, widht));
                                                }
                                                else if (familyInstance2.Symbol.FamilyName.Contains("三通"))
                                                {
                                                    keyValuePairs.Add(parentPipeLists[n], JtXYZ.GetExtendPoint(firstLine.GetEndPoint(1), first, widht / 2));
                                                }
                                                using (Transaction transaction = new Transaction(Doc, "创建注释"))
                                                {
                                                    transaction.Start();
                                                    foreach (var p1 in pipelineInformations)
                                                    {
                                                        // A fixture symbol is placed only at the fitting
                                                        // that ComponentData recorded as the fixture's
                                                        // Pipeline. It sits one fitting width past the line
                                                        // end, and at most one symbol is placed per fitting.
                                                        if (JtElementId.IsEquals(p1.Pipeline, familyInstance2.Id))
                                                        {
                                                            XYZ xYZ9 = JtXYZ.GetExtendPoint(firstLine.GetEndPoint(1), first, GetTheeWidht(Doc, familyInstance2.Id, null));
                                                            Doc.Create.NewFamilyInstance(xYZ9, p1.FamilySymbol, activeView);
                                                            break;
                                                        }
                                                    }
                                                    transaction.Commit();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error text goes into caht. Transactions already committed for this
                        // vent stay in the group.
                        JtString.AddLine(caht, JtException.ExceptionMessage(ex, null));
                    }
                }
                // Assimilate merges all committed inner transactions into one entry named by the
                // group.
                transactionGroup.Assimilate();
            }
        }
        /// <summary>
        /// Turns an element about a vertical axis through its own point, by the angle between
        /// baseVector and thisVector as measured by JtLine.GetAngle and converted with
        /// AngleToRadian. Only family instances and text notes supply a pivot point here.
        /// </summary>
        public static void RotatingMember(Element familyInstance, XYZ thisVector, XYZ baseVector, Autodesk.Revit.DB.Document Doc)//废水部分
        {
            //族实例旋转部分斜线角度
            XYZ xYZ1 = null; ;
            var temporaryObject = familyInstance as FamilyInstance;
            if (temporaryObject != null)
            {
                xYZ1 = JtElement.GetPoint(temporaryObject);
            }
            var temporaryObject1 = familyInstance as TextNote;
            if (temporaryObject1 != null)
            {
                xYZ1 = temporaryObject1.Coord;
            }
            // Both unit-length lines start at the pivot, so JtLine.GetAngle compares only the two
            // directions.
            var roteLine = Line.CreateBound(xYZ1, JtXYZ.GetExtendPoint(xYZ1, baseVector, 1));
            var thisLine = Line.CreateBound(xYZ1, JtXYZ.GetExtendPoint(xYZ1, thisVector, 1));
            //旋转角度为
            var angle = JtUnitConversion.AngleToRadian(JtLine.GetAngle(roteLine, thisLine, false));
            using (Transaction transaction = new Transaction(Doc, "旋转"))
            {
                transaction.Start();
                // The axis is the vertical through the pivot, so the element turns within the view
                // plane.
                ElementTransformUtils.RotateElement(Doc, familyInstance.Id, Line.CreateBound(xYZ1, xYZ1 + XYZ.BasisZ), angle);
                transaction.Commit();
            }
        }
        /// <summary>
        /// Returns the unit direction from the end point nearer xYZ1 to the farther one. Vertical
        /// runs are turned into drawing Y by swapping Y and Z. Runs along ±Y (no X part) are rotated by
        /// π/4 so they show as oblique lines in the diagram.
        /// </summary>
        public static XYZ GetStandardVector(List<XYZ> xYZs, XYZ xYZ1)
        {
            //超管方向
            XYZ xYZ = null;
            // After sorting, xYZs[0] is the end point nearer the reference point, so the vector
            // points away from it.
            xYZs = xYZs.OrderBy(x => x.DistanceTo(xYZ1)).ToList();
            xYZ = JtXYZ.GetNormal(JtXYZ.GetVector(xYZs[0], xYZs[1]));
            // The Z component is rounded to five places before the vertical test. The Y test below
            // checks for a rounded zero X component, so sloped runs along Y are also caught.
            if (Math.Abs(Math.Round(xYZ.Z, 5)) == 1)
            {
                // For example, a downward run (0, 0, -1) becomes (0, -1, 0) and is drawn straight
                // down the sheet.
                xYZ = new XYZ(xYZ.X, xYZ.Z, xYZ.Y);
            }
            else if (Math.Round(xYZ.X, 5) == 0)
            {
                xYZ = JtXYZ.GetRoteOration(xYZ, Math.PI / 4);
            }
            return xYZ;
        }

        //构建
        public static PipelineInformation ComponentData(Autodesk.Revit.DB.Document Doc, List<Connector> connectors, string name)
        {
            FamilySymbol familySymbol = null;
            if (name.Contains("便器"))
            {
                familySymbol = LoadAnnotationFamily(Doc, "坐便器-注释族");
            }
            else if (name.Contains("厨房水槽"))
            {
                familySymbol = LoadAnnotationFamily(Doc, "厨房水槽-注释族");
            }
            else if (name.Contains("洗面器"))
            {
                familySymbol = LoadAnnotationFamily(Doc, "洗脸盆-注释族");
            }
            else if (name.Contains("地漏"))
            {
                familySymbol = LoadAnnotationFamily(Doc, "地漏-注释族");
            }
            else if (name.Contains("清扫口"))
            {
                familySymbol = LoadAnnotationFamily(Doc, "立式清扫口-注释族");
            }
            PipelineInformation result = new PipelineInformation();
            result.FamilySymbol = familySymbol;
            // Only connectors whose pipe system type is Sanitary are traced. If several qualify,
            // the last one's trace overwrites the earlier results.
            foreach (Connector connector in connectors)
            {
                if (connector.PipeSystemType.ToString().Equals("Sanitary"))
                {
                    List<ParentPipe> parentPipeList = CommonUtil.MainGetConnectorPipe(connector, new List<ParentPipe>());
                    List<ElementId> allElementIds = new List<ElementId>();
                    foreach (var parentPipe in parentPipeList)
                    {
                        // Every traced element is recorded. At each elbow or tee, everything
                        // reachable from each of its connectors is examined as well, until a
                        // mostly horizontal pipe ends the search.
                        allElementIds.Add(parentPipe.Element.Id);
                        if (parentPipe.Element is FamilyInstance familyInstance1)
                        {
                            if (familyInstance1.Symbol.FamilyName.Contains("弯头") || familyInstance1.Symbol.FamilyName.Contains("三通"))
                            {
                                List<Connector> Connectors = familyInstance1.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList();
                                var t = true;
                                foreach (var connector1 in Connectors)
                                {
                                    List<ParentPipe> parentPipes = CommonUtil.MainGetConnectorPipe(connector1, new List<ParentPipe>());
                                    foreach (ParentPipe item in parentPipes)
                                    {
                                        // The trace stops at the first unvisited pipe with a
                                        // mostly horizontal direction (Z smaller than XY). That pipe is not
                                        // added, so the list ends at the fitting that joins the
                                        // branch.
                                        if (item.Element is Pipe pipe && !JtElementId.IsContains(allElementIds, item.Element.Id))
                                        {
                                            var xYZ1 = JtXYZ.GetNormal(JtCurve.GetLine(JtElement.GetCurve(pipe)).Direction);
                                            // Example: a direction of (0.6, 0, 0.8) has Z 0.8,
                                            // which is not smaller than its XY length 0.6, so that
                                            // pipe is still treated as part of the riser.
                                            if (Math.Abs(xYZ1.Z) < Math.Sqrt(xYZ1.X * xYZ1.X + xYZ1.Y * xYZ1.Y)) //判断是不是平面X Y 方向的
                                            {
                                                t = false; break;
                                            }
                                            allElementIds.Add(item.Element.Id);
                                        }
                                        if (item.Element is FamilyInstance familyInstance && !JtElementId.IsContains(allElementIds, item.Element.Id))
                                        {
                                            allElementIds.Add(familyInstance.Id);
                                        }
                                    }
                                    if (t == false)
                                    {
                                        break;
                                    }
                                }
                                if (t == false)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    // The last recorded id becomes Pipeline, the element the caller matches
                    // against elbows and tees to place the fixture symbol. The rest become
                    // ElementIds, which the caller skips when drawing, and Lenght is that
                    // element's plan width.
                    result.Pipeline = allElementIds.Last();
                    allElementIds.RemoveAt(allElementIds.Count - 1);
                    result.ElementIds = allElementIds;
                    result.Lenght = GetTheeWidht(Doc, result.Pipeline, null);
                }
            }

            return result;
        }
        /// <summary>
        /// Maps each known annotation family name to an .rfa file under the program's FamilyLib
        /// folder, loads it with JtFamily.Load and returns the family's first symbol. A name not in
        /// the table leaves the path empty.
        /// </summary>
        public static FamilySymbol LoadAnnotationFamily(Autodesk.Revit.DB.Document Doc, string name)
        {
            string path = "";
            switch (name)
            {
                case "坐便器-注释族":
                    path = BuildPath.BPath.ProgramPath + "\\FamilyLib\\2018\\SystemDiagramFamily\\坐便器-注释族.rfa"; break;
                case "通气帽-注释族": path = BuildPath.BPath.ProgramPath + "\\FamilyLib\\2018\\SystemDiagramFamily\\通气帽-注释族.rfa"; break;
                case "管道延伸波浪线-注释族-DF": path = BuildPath.BPath.ProgramPath + "\\FamilyLib\\2018\\SystemDiagramFamily\\管道延伸波浪线-注释族-DF.rfa"; break;
                case "立式四通-注释族": path = BuildPath.BPath.ProgramPath + "\\FamilyLib\\2018\\SystemDiagramFamily\\立式四通-注释族.rfa"; break;
                case "立式检查口-注释族": path = BuildPath.BPath.ProgramPath + "\\FamilyLib\\2018\\SystemDiagramFamily\\立式检查口-注释族.rfa"; break;
                case "洗脸盆-注释族": path = BuildPath.BPath.ProgramPath + "\\FamilyLib\\2018\\SystemDiagramFamily\\洗脸盆-注释族.rfa"; break;
                case "厨房水槽-注释族": path = BuildPath.BPath.ProgramPath + "\\FamilyLib\\2018\\SystemDiagramFamily\\厨房水槽-注释族.rfa"; break;
                case "地漏-注释族": path = BuildPath.BPath.ProgramPath + "\\FamilyLib\\2018\\SystemDiagramFamily\\地漏-注释族.rfa"; break;
                case "立式清扫口-注释族": path = BuildPath.BPath.ProgramPath + "\\FamilyLib\\2018\\SystemDiagramFamily\\立式清扫口-注释族.rfa"; break;
            }
            var family = JtFamily.Load(Doc, name, path, out var sb);
            var fs = Doc.GetElement(family.GetFamilySymbolIds().FirstOrDefault()) as FamilySymbol;
            return fs;
        }
        /// <summary>
        /// Returns the plan diagonal of the element's bounding box. Max is flattened to Min's Z, so
        /// height is ignored. For example, Min (0, 0, 0) and Max (0.3, 0.4, 1) give 0.5 ft.
        /// </summary>
        public static double GetTheeWidht(Autodesk.Revit.DB.Document Doc, ElementId elementId, View view)
        {
            var familyInstance = Doc.GetElement(elementId) as FamilyInstance;
            // Callers pass a null view, which makes Revit return the element's model bounding box.
            XYZ p1 = familyInstance.get_BoundingBox(view).Min;
            XYZ p2 = JtXYZ.UniteZ(familyInstance.get_BoundingBox(view).Max, p1.Z);
            var widht = p1.DistanceTo(p2);
            return widht;
        }
    }
}
