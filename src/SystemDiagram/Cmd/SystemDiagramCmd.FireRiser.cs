/*
 * Draws the fire-hydrant riser diagram for one Revit document into its active view, using red
 * detail lines, annotation family symbols and rotated text notes. FireRiser first loads six
 * annotation families and takes one symbol from each. It then traces each exhaust-valve
 * accessory's network to keep the valves that reach a 消防 pipe, and reads level names and level
 * groups to pick the layout and the reference elevations. Each kept valve becomes a column drawn
 * inside its own transaction, so the document changes column by column rather than in one step.
 * For each column, the traced network decides whether the riser continues above the first floor
 * and whether a test hydrant is present, and that sets the tee height, the horizontal run and the
 * symbols placed. X positions are computed from the member i, which the method increases before
 * each column, and text settings are written onto the member textNoteType and onto one duplicated
 * type that every column shares.
 */
using System;

using System.Collections.Generic;

using System.Linq;

using Autodesk.Revit.DB;

using Autodesk.Revit.DB.Plumbing;

using ObnoRex.ResidentialWaterMonomer.BuildPath;

using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.entity;

using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util;

using ObnoRex.RevitCommon.Command;

using ObnoRex.RevitCommon.ExpansionModule;



namespace ObnoRex.ResidentialWaterMonomer.SystemDiagram.Cmd

{

    public partial class SystemDiagramCmd : YjBaseCommand

    {

        /// <summary>
        /// Draws the fire-hydrant riser diagram into the active view. Each exhaust valve that
        /// reaches a pipe whose system classification contains 消防 gets one riser column. Each
        /// column gets detail lines, annotation symbols and rotated text. Drawing coordinates put
        /// model elevation on the view's Y axis. When the lowest roof, machine-room or split-level
        /// level sits above 54000 mm, only the split-level layout runs and the method returns
        /// early.
        /// </summary>
        public void FireRiser()
        {

            #region 三通蝶阀缩放文字排气阀 ---族

            //自动排气阀-注释族-DF

            Family autoExhaustValveFamily = null;

            // Every family below is loaded from the same program folder. The first type id of each
            // is taken later with First(), so each .rfa must contain at least one type, or the
            // symbol lookup throws.
            autoExhaustValveFamily = JtFamily.Load(Doc, "自动排气阀-注释族-DF", BPath.ProgramPath + @"\FamilyLib\2018\SystemDiagramFamily\自动排气阀-注释族-DF.rfa", out var loadmessage);

            if (loadmessage.Length > 0)

            {

            }

            //蝶阀--注释族(给水专用)-DF

            Family butterflyValveFamily = null;

            // The out variable declared by the first load is passed again here and to every later
            // load. After this call it holds this family's message, not the previous one, so any
            // check of it must sit right after the load it belongs to.
            butterflyValveFamily = JtFamily.Load(Doc, "蝶阀-注释族(给水专用)-DF", BPath.ProgramPath + @"\FamilyLib\2018\SystemDiagramFamily\蝶阀-注释族(给水专用)-DF.rfa", out loadmessage);

            if (loadmessage.Length > 0)

            {

            }

            //管道延伸波浪线-注释族-DF

            Family pipeExtendWaveLineFamily = null;

            // The wave-line symbol from this family is placed at the lower end of each vertical
            // line that stops at the −400 mm datum. That happens in every column that gets drawn,
            // whichever branch draws it.
            pipeExtendWaveLineFamily = JtFamily.Load(Doc, "管道延伸波浪线-注释族-DF", BPath.ProgramPath + @"\FamilyLib\2018\SystemDiagramFamily\管道延伸波浪线-注释族-DF.rfa", out loadmessage);

            if (loadmessage.Length > 0)

            {

            }

            //消火栓---注释族

            Family fireHoseFamily = null;

            // Symbols from this family are used in two ways: on the riser below the valve point,
            // in the test-hydrant and no-continuation branches, and once or twice per cabinet
            // floor at 1100 mm above that floor's elevation, in every drawn column.
            fireHoseFamily = JtFamily.Load(Doc, "消火栓-注释族", BPath.ProgramPath + @"\FamilyLib\2018\SystemDiagramFamily\消火栓-注释族.rfa", out loadmessage);

            if (loadmessage.Length > 0)

            {

            }

            //泄水阀-注释族-DF

            Family bleedValveFamily = null;

            // The bleed-valve symbol, like the pressure-gauge symbol loaded next, is placed only
            // on the riser, in the test-hydrant branch and in the no-continuation branch. The
            // plain continuing layout without a test hydrant draws neither.
            bleedValveFamily = JtFamily.Load(Doc, "泄水阀-注释族-DF", BPath.ProgramPath + @"\FamilyLib\2018\SystemDiagramFamily\泄水阀-注释族-DF.rfa", out loadmessage);

            if (loadmessage.Length > 0)

            {

            }

            //压力表-注释族-DF

            Family pressureGageFamily = null;

            // All six loads happen before any Transaction is created in this method, so
            // JtFamily.Load runs outside the per-column transactions opened later.
            pressureGageFamily = JtFamily.Load(Doc, "压力表-注释族-DF", BPath.ProgramPath + @"\FamilyLib\2018\SystemDiagramFamily\压力表-注释族-DF.rfa", out loadmessage);

            if (loadmessage.Length > 0)

            {

            }

            #endregion


            #region 获取要设置族 ---族文件

            //三通

            FamilySymbol threeWayFamilySymbol = Doc.GetElement(autoExhaustValveFamily.GetFamilySymbolIds().First()) as FamilySymbol;

            //蝶阀

            FamilySymbol butterflyValveFamilySymbol = Doc.GetElement(butterflyValveFamily.GetFamilySymbolIds().First()) as FamilySymbol;

            //管道延伸波浪线

            FamilySymbol pipeExtendWaveLineFamilySymbol = Doc.GetElement(pipeExtendWaveLineFamily.GetFamilySymbolIds().First()) as FamilySymbol;

            //消火栓

            FamilySymbol fireHoseFamilySymbol = Doc.GetElement(fireHoseFamily.GetFamilySymbolIds().First()) as FamilySymbol;

            //泄水阀

            FamilySymbol bleedValveFamilySymbol = Doc.GetElement(bleedValveFamily.GetFamilySymbolIds().First()) as FamilySymbol;

            //压力表

            FamilySymbol pressureGageFamilySymbol = Doc.GetElement(pressureGageFamily.GetFamilySymbolIds().First()) as FamilySymbol;

            #endregion


            #region 天正数据转换 ---排序

            // All pipe accessories in the document. The exhaust valves are picked out by family
            // name, not by a parameter, so a renamed family drops out of the diagram.
            var pipeAccessories = JtFilter.GetElementsByClassAndCategory<FamilyInstance>(Doc, BuiltInCategory.OST_PipeAccessory);

            // Matches any family whose name contains 排气阀, wherever it appears in the name.
            var exhaustValves = pipeAccessories.Where(x => ((ElementType)x.Symbol).FamilyName.Contains("排气阀")).ToList();

            // Applies the 消防 parameter to every matched valve before tracing. errorMessage is a
            // member and is overwritten here.
            CommonUtil.AddParameter(Doc, UIDoc, exhaustValves, @"消防", out errorMessage);

            // Receives each exhaust valve whose traced network includes a 消防 pipe, in the order
            // the accessory collector returned the valves. Both layouts draw their columns from
            // this list. The split-level branch later sorts it by height and removes entries from
            // it in place.
            var firstConnectorConnectorPipeList = new List<FamilyInstance>();

            // Each valve is traced on its own. A network shared by two valves is walked twice, and
            // both valves can qualify and each get a column.
            foreach (var familyInstance in exhaustValves)

            {

                // Only the first connector of the valve is traced. For a valve with several
                // connectors, which side is followed depends on the connector order the API
                // returns.
                var connector = (familyInstance).MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList().First();

                // Collects the network reachable from that connector. The empty list is the
                // starting accumulator, so each call begins a fresh trace.
                var pipes = CommonUtil.MainGetConnectorPipe(connector, new List<ParentPipe>());

                // Only Pipe elements in the trace are tested. Fittings and accessories returned by
                // the same trace are passed over here.
                foreach (var parentPipe in pipes)

                {

                    // Only Pipe elements can carry the classification parameter read below. The
                    // pattern match also gives the typed variable used for it.
                    if ((parentPipe.Element is Pipe pipe))

                    {

                        // The classification string must exist on every pipe reached; AsString()
                        // on a missing parameter would leave nothing to call Contains on.
                        if ((pipe.GetParameter("系统分类").AsString().Contains("消防")))

                        {

                            // The break keeps each valve in the list at most once, even when many
                            // fire pipes hang off it.
                            firstConnectorConnectorPipeList.Add(familyInstance);

                            break;

                        }

                    }

                }

            }

            // Grouped levels. The first group holding more than one level supplies firstFloorLevel
            // below. If no group has two or more, firstFloorLevel stays null and the elevation
            // comparisons later throw.
            var entityLevels = JtLevel.GetEntityLevels(Doc);

            // firstFloorLevel is read inside every column's continuation test. Its elevation is
            // the height a vertical pipe must exceed before it can mark the riser as continuing.
            Level firstFloorLevel = null;

            // Levels are collected again here, apart from the grouped result above. This set is
            // used only for the name test that chooses the layout.
            var collector = JtLevel.GetLevels(Doc);

            // newLevels keeps the collector's order. The name test below reads Name from each
            // entry, so every element collected here is expected to be a Level.
            var newLevels = new List<Level>();

            foreach (var element in collector)

            {

                // Every collected element is cast to Level. A non-level element would add a null
                // and fail at the Name access below.
                newLevels.Add(element as Level);

            }

            // Holds the levels whose names pass the test below. Only the lowest elevation among
            // them is used, as the number that chooses between the two layouts.
            var otherLevels = new List<Level>();

            foreach (var levelResult in newLevels)

            {

                // By De Morgan this keeps a level whose name contains 屋顶, 屋面 or 机房, or whose name
                // contains 跃层. Every other level is dropped.
                if (!((!levelResult.Name.Contains("屋顶")) && (!levelResult.Name.Contains("屋面")) && (!levelResult.Name.Contains("机房"))) || (levelResult.Name.Contains("跃层")))

                {

                    // A level can match several of the name fragments at once, but it is still
                    // added only once, because the test is a single condition.
                    otherLevels.Add(levelResult);

                }

            }

            // Sorted ascending so that the first is the lowest roof, machine-room or split-level
            // level. When no level name matches, the normal layout below runs.
            otherLevels = otherLevels.OrderBy(x => x.Elevation).ToList();

            // FirstOrDefault gives null for an empty list. The null-conditional on the next line
            // turns that into an elevation of 0 ft.
            Level firstLevel = otherLevels.FirstOrDefault();

            // Elevation in feet. The switch below compares it with 54000 mm converted to feet,
            // about 177.17 ft.
            double firstLevelhei = firstLevel?.Elevation ?? 0;

            // entityLevels is enumerated as key/value pairs whose values are lists of levels.
            // Groups holding a single level are skipped by the count test.
            foreach (var level in entityLevels)

            {

                // Takes the first group in the dictionary's enumeration order, not the lowest one.
                if (level.Value.Count > 1)

                {

                    // Only the first level of that group is kept as the reference for "above the
                    // first floor".
                    firstFloorLevel = level.Value[0];

                    break;

                }

            }

            //跃层显示

            if (firstLevelhei > JtUnitConversion.MmToFoot(54000))

            {

                // Split-level branch. Valves sharing the lowest valve's offset are split off into
                // illustrateFamilyInstances; the rest stay as connected risers.
                var illustrateFamilyInstances = new List<FamilyInstance>();

                // The split-level branch keeps two groups: the valves that become full riser
                // columns, and the valves sharing the lowest valve's offset, which are drawn as a
                // side column next to each riser.
                var connected = new List<FamilyInstance>();

                //判断多少种阀门

                firstConnectorConnectorPipeList = firstConnectorConnectorPipeList.OrderBy(z => z.GetPoint().Z).ToList();

                // The outer loop body ends in break, so it runs once, only for index 0 (the lowest
                // valve after the sort by Z).
                int outer, inner;

                // Example with three valves sorted by Z: A (offset 100), B (offset 200), C (offset
                // 100). With outer = 0, inner starts at 2. C matches A and moves to
                // illustrateFamilyInstances, then B does not match. A is then appended and
                // removed, which leaves [B] as the connected risers and [C, A] as the offset
                // group.
                for (outer = 0; outer < firstConnectorConnectorPipeList.Count; outer++)

                {

                    // Walks backwards so RemoveAt(inner) does not shift the indices still to be
                    // visited.
                    for (inner = firstConnectorConnectorPipeList.Count - 1; inner > outer; inner--)

                    {

                        // The offset is compared as a number parsed from its display string. That
                        // makes the result depend on the project's unit formatting and on the
                        // current culture's decimal separator.
                        var pianyi = double.Parse(JtElement.GetParameter(firstConnectorConnectorPipeList[outer], "偏移").AsValueString());

                        var pianyi1 = double.Parse(JtElement.GetParameter(firstConnectorConnectorPipeList[inner], "偏移").AsValueString());

                        // An exact double comparison, so two offsets that display differently
                        // never match.
                        if (pianyi == pianyi1)

                        {

                            // Matches are appended in descending index order. After the sort by Z,
                            // the highest matching valve therefore comes first in
                            // illustrateFamilyInstances, ahead of the lowest valve itself.
                            illustrateFamilyInstances.Add(firstConnectorConnectorPipeList[inner]);

                            firstConnectorConnectorPipeList.RemoveAt(inner);

                        }

                    }

                    // The lowest valve itself joins the group after its matches. With an empty
                    // valve list the loop body never runs and nothing is added.
                    illustrateFamilyInstances.Add(firstConnectorConnectorPipeList[outer]);

                    // The lowest valve is removed only after all higher indices have been dealt
                    // with, so the inner loop's indices stayed valid while it removed entries.
                    firstConnectorConnectorPipeList.RemoveAt(outer);

                    break;

                }

                // Both names refer to the same list instance; nothing is copied.
                connected = firstConnectorConnectorPipeList;

                // One column per remaining valve, each in its own transaction.
                for (int k = 0; k < connected.Count; k++)

                {

                    // i is a member counter, so column positions keep advancing across calls. Each
                    // split-level column steps 30 units. Example: i = 30 gives x = -79 + 30 ×
                    // 0.65617 ≈ -59.31 ft.
                    i += 30;

                    double x = -79 + i * JtUnitConversion.MmToFoot(200);

                    // As in the selection trace, only the first connector is followed. The network
                    // walked here is therefore the one that qualified this valve as a fire riser.
                    var connector = connected[k].MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList().First();

                    var pipes = CommonUtil.MainGetConnectorPipe(connector, new List<ParentPipe>());

                    // levelResult, fetched just below, is the entry at index 1 after sorting every
                    // Level by elevation from the top, that is the second-highest level. At least
                    // two levels must exist for that index. It sets the tee height in the
                    // test-hydrant and no-continuation branches.
                    Line line = null;

                    //获取顶层

                    Level levelResult = ObnoRex.RevitCommon.ExpansionModule.JtFilter.GetElementsByClassAndCategory<Level>(Doc, BuiltInCategory.INVALID).OrderByDescending(z => z.Elevation).ToList()[1];

                    // initialNumber only matters as it changes from 0 to 1. That change marks that
                    // the reference riser line has been taken, so later vertical pipes go to the
                    // comparison list.
                    var initialNumber = 0;

                    // GetPoint gives the valve's model location. On the next line its model X is
                    // replaced by the column's x, and its Z and Y are kept but swapped.
                    var originPoint = connected[k].GetPoint();

                    // Swaps model Y and Z. The valve's elevation becomes the drawing's Y, and its
                    // plan Y is pushed into Z, so the diagram is drawn as an elevation in the view
                    // plane.
                    originPoint = new XYZ(x, originPoint.Z, originPoint.Y);

                    // lines collects the vertical pipes after the first one. In this split-level
                    // path every such pipe is kept, whereas the normal layout keeps only those
                    // below the second-highest level less 500 mm.
                    var lines = new List<Pipe>();

                    var lines1 = new List<Pipe>();

                    foreach (var parentPipe in pipes)

                    {

                        if ((parentPipe.Element is Pipe pipe))

                        {

                            // A pipe counts as vertical when its normalised direction is within
                            // 0.01 of +Z or −Z; the false flag accepts either sense.
                            if (JtXYZ.IsVectorsEqual(JtXYZ.GetNormal(pipe.GetCurve().GetLine().Direction), XYZ.BasisZ, false, 0.01))

                            {

                                // The first vertical pipe met becomes the reference riser. Which
                                // pipe that is depends on the trace order.
                                if (initialNumber == 0)

                                {

                                    // The reference is kept as a Line so its evaluated point can
                                    // later be compared in plan with the other vertical pipes'
                                    // points.
                                    line = pipe.GetCurve().GetLine();

                                    initialNumber++;

                                }

                                else

                                {

                                    lines.Add(pipe);

                                }

                            }

                        }

                    }

                    // Ordered by the Z of each curve's evaluated point, lowest first.
                    lines = lines.OrderBy(z => JtCurve.GetEvaluate(z.GetCurve().GetLine()).Z).ToList();

                    // get decides the column's shape. When true, the riser is drawn down to −400
                    // mm with a side run, with or without test-hydrant extras. When false, a short
                    // riser ends at a tee with two drops.
                    var get = false;

                    // Pipes are visited lowest first. The first one above the first-floor level
                    // that lines up in plan with the reference riser ends the search.
                    foreach (Pipe lineShow in lines)

                    {

                        // Only pipes above the first-floor reference take part (both sides in feet).
                        if (JtCurve.GetEvaluate(lineShow.GetCurve().GetLine()).Z > firstFloorLevel.Elevation)

                        {

                            // Plan positions match when the evaluated points, with Z set to 0,
                            // agree within 0.001. This tells whether the riser continues above the
                            // first floor at the same location. If no vertical pipe was found,
                            // line is null here.
                            if (JtXYZ.IsEqual(JtCurve.GetEvaluate(line).UniteZ(0), JtCurve.GetEvaluate(lineShow.GetCurve().GetLine()).UniteZ(0), 0.001))

                            {

                                // One aligned pipe is enough. The break stops further comparisons
                                // as soon as get is set.
                                get = true;

                                break;

                            }

                        }

                    }

                    // These lists are created fresh for every column, so cabinets and horizontal
                    // pipes found on one valve's network never carry over to the next valve.
                    var illustrateFamilyInstances1 = new List<FamilyInstance>();

                    var firefightingCabinetFamilyInstances = new List<ElementId>();

                    var firefightingCabinetPipe = new List<Pipe>();

                    // lineIds removes repeated horizontal pipe ids before they are turned back
                    // into Pipe elements.
                    var lineIds = new List<ElementId>();

                    // One transaction per riser. A failure inside one column rolls back only that
                    // column; columns already drawn stay committed.
                    using (Transaction tg11 = new Transaction(Doc, "创建系统图"))

                    {

                        // Everything this column creates, including a DN100 text type if none
                        // exists yet, is made between this Start and the Commit at the end of the
                        // block.
                        tg11.Start();

                        if (get)

                        {

                            // check starts true and is cleared by any 试验消火栓 instance on the
                            // network. It selects between the two drawing branches below.
                            bool check = true;

                            foreach (ParentPipe pipe in pipes)

                            {

                                // Any family instance on the traced network is remembered once by
                                // id, whatever its category.
                                if ((pipe.Element is FamilyInstance instance))

                                {

                                    // List.Contains is a linear scan. It keeps the trace order and
                                    // drops repeats when the trace returns the same instance more
                                    // than once.
                                    if (!(firefightingCabinetFamilyInstances.Contains(instance.Id)))

                                    {

                                        firefightingCabinetFamilyInstances.Add(instance.Id);

                                    }

                                }

                                // Vertical pipes are skipped here. Only the horizontal ones are
                                // gathered into lineIds.
                                if (pipe.Element is Pipe linePipe)

                                {

                                    // Horizontal pipes are detected by an exact zero Z in the
                                    // normalised direction. A pipe sloped by any amount is not
                                    // treated as horizontal.
                                    if (JtXYZ.GetNormal(JtCurve.GetLine(linePipe.GetCurve()).Direction).Z == 0)

                                    {

                                        if (!(lineIds.Contains(linePipe.Id)))

                                        {

                                            lineIds.Add(linePipe.Id);

                                        }

                                    }

                                }

                            }

                            // The ids are resolved back through the document, so each horizontal
                            // pipe appears once in firefightingCabinetPipe, in the order first
                            // met.
                            foreach (ElementId elementId in lineIds)

                            {

                                firefightingCabinetPipe.Add(Doc.GetElement(elementId) as Pipe);

                            }

                            // Sorted by the Z of each pipe's evaluated point, highest first.
                            // Nothing below reads this list.
                            firefightingCabinetPipe = firefightingCabinetPipe.OrderByDescending(z => JtCurve.GetEvaluate(JtCurve.GetLine(z.GetCurve())).Z).ToList();

                            foreach (ElementId elementId in firefightingCabinetFamilyInstances)

                            {

                                // Every id came from a FamilyInstance, so the cast recovers the
                                // instance. Its family name is checked for an exact match, unlike
                                // the Contains test used for cabinets.
                                var firefightingCabinetFamilyInstance = Doc.GetElement(elementId) as FamilyInstance;

                                // One 试验消火栓 anywhere on the network switches to the layout that
                                // joins the horizontal run at the second-highest level and adds
                                // hydrant, gauge and bleed symbols.
                                if ((firefightingCabinetFamilyInstance.Symbol).FamilyName.Equals("试验消火栓"))

                                {

                                    check = false;

                                }

                                // Every instance on the network, test hydrant included, goes into
                                // illustrateFamilyInstances1. The cabinet filter in each branch
                                // then picks out the ones that decide hydrant symbols.
                                illustrateFamilyInstances1.Add(firefightingCabinetFamilyInstance);

                            }

                            // Keys are level elevations in feet, compared as exact doubles. Two
                            // levels at the same elevation share one entry, and their cabinets
                            // merge into one list.
                            var firefightingCabinetCoordinate = new Dictionary<double, List<FamilyInstance>>();

                            // These symbols, points and lines are declared before the branch, so
                            // the shared label and rotation code after it can use whichever branch
                            // filled them.
                            FamilyInstance fandsTEFamilyInstance = null;

                            FamilyInstance fandsPEFamilyInstance = null;

                            XYZ q1StartIllustrationPointP = null;

                            XYZ q1EndIllustrationPointP = null;

                            Line lineQd = null;

                            Line lineEd = null;

                            Line lineFd1 = null;

                            // Without a test hydrant, the tee sits 200 mm below the valve point
                            // and the run stays at that height.
                            if (check)

                            {

                                // Only instances whose family name contains 消防柜 are grouped. Other
                                // instances on the network do not affect the hydrant symbols
                                // placed later.
                                foreach (FamilyInstance familyInstance in illustrateFamilyInstances1)

                                {

                                    if ((familyInstance.Symbol).FamilyName.Contains("消防柜"))

                                    {

                                        // Cabinets are grouped by the elevation of their host
                                        // level, so each floor appears once no matter how many
                                        // cabinets it holds. An instance without a level would
                                        // make level null.
                                        var level = Doc.GetElement(familyInstance.LevelId) as Level;

                                        var levelElevation = level.Elevation;

                                        if (firefightingCabinetCoordinate.ContainsKey(levelElevation))

                                        {

                                            firefightingCabinetCoordinate[levelElevation].Add(familyInstance);

                                        }

                                        else

                                        {

                                            firefightingCabinetCoordinate.Add(levelElevation, new List<FamilyInstance>() { familyInstance });

                                        }

                                    }

                                }

                                //三通坐标

                                var pianyiP = new XYZ(originPoint.X, originPoint.Y - JtUnitConversion.MmToFoot(200), originPoint.Z);

                                //基准点

                                var mPointP = new XYZ(originPoint.X, 0 - JtUnitConversion.MmToFoot(400), originPoint.Z);

                                //加压水泵接合器

                                var plierPointP = JtXYZ.GetExtendPoint(pianyiP, new XYZ(1, 0, 0), 10);

                                // −400 mm is the fixed bottom of every vertical drop, whatever the
                                // valve height.
                                var plierLocationPointP = new XYZ(plierPointP.X, 0 - JtUnitConversion.MmToFoot(400), plierPointP.Z);

                                // The riser is drawn from the valve point straight down to the
                                // −400 mm datum.
                                lineQd = Line.CreateBound(originPoint, mPointP);

                                // The horizontal run's length is passed directly in feet (10 ft,
                                // about 3048 mm), not converted from mm like the other offsets.
                                lineEd = Line.CreateBound(pianyiP, plierPointP);

                                // Example: a valve at model Z = 30 ft gives originPoint.Y = 30 and
                                // pianyiP.Y = 30 − 0.656 = 29.344. plierPointP lies 10 ft to +X at
                                // that height. lineFd1 then runs from 29.344 down to −1.312 ft, a
                                // length of 30.656 ft or about 9344 mm.
                                lineFd1 = Line.CreateBound(plierPointP, plierLocationPointP);

                                //水平标注

                                //蝶阀1坐标

                                q1StartIllustrationPointP = new XYZ(pianyiP.X, pianyiP.Y - JtUnitConversion.MmToFoot(150), pianyiP.Z);

                                //蝶阀2坐标

                                q1EndIllustrationPointP = new XYZ(plierPointP.X, pianyiP.Y - JtUnitConversion.MmToFoot(150), plierPointP.Z);

                                // All lines go through the "fire" style in red, so they share one
                                // line style rather than per-element overrides.
                                JtDetailCurve.SetLineColor((Doc.Create.NewDetailCurve(Doc.ActiveView, lineQd)), Doc, "fire", new Color(255, 0, 0), OverrideGraphicSettingWhetherOrNot.No);

                                JtDetailCurve.SetLineColor((Doc.Create.NewDetailCurve(Doc.ActiveView, lineEd)), Doc, "fire", new Color(255, 0, 0), OverrideGraphicSettingWhetherOrNot.No);

                                JtDetailCurve.SetLineColor((Doc.Create.NewDetailCurve(Doc.ActiveView, lineFd1)), Doc, "fire", new Color(255, 0, 0), OverrideGraphicSettingWhetherOrNot.No);

                                // Symbols are placed in the active view. They only show correctly
                                // when that view is one the annotation families can be placed in.
                                Doc.Create.NewFamilyInstance(originPoint, threeWayFamilySymbol, Doc.ActiveView);

                                // The tee symbol just placed sits at originPoint, 200 mm above
                                // pianyiP where the horizontal run starts. The two butterfly
                                // symbols are kept in variables because the shared code after the
                                // branch rotates them.
                                fandsTEFamilyInstance = Doc.Create.NewFamilyInstance(q1StartIllustrationPointP, butterflyValveFamilySymbol, Doc.ActiveView);

                                fandsPEFamilyInstance = Doc.Create.NewFamilyInstance(q1EndIllustrationPointP, butterflyValveFamilySymbol, Doc.ActiveView);

                            }

                            else

                            {

                                // Test-hydrant branch. The horizontal run moves to 500 mm below
                                // the second-highest level, while the riser line still runs from
                                // the valve point down to −400 mm.
                                foreach (FamilyInstance familyInstance in illustrateFamilyInstances1)

                                {

                                    if ((familyInstance.Symbol).FamilyName.Contains("消防柜"))

                                    {

                                        var level = Doc.GetElement(familyInstance.LevelId) as Level;

                                        var levelElevation = level.Elevation;

                                        if (firefightingCabinetCoordinate.ContainsKey(levelElevation))

                                        {

                                            firefightingCabinetCoordinate[levelElevation].Add(familyInstance);

                                        }

                                        else

                                        {

                                            firefightingCabinetCoordinate.Add(levelElevation, new List<FamilyInstance>() { familyInstance });

                                        }

                                    }

                                }

                                //三通坐标

                                var pianyiP = new XYZ(originPoint.X, levelResult.Elevation - JtUnitConversion.MmToFoot(500), originPoint.Z);

                                //基准点

                                var mPointP = new XYZ(originPoint.X, 0 - JtUnitConversion.MmToFoot(400), originPoint.Z);

                                //加压水泵接合器

                                var plierPointP = JtXYZ.GetExtendPoint(pianyiP, new XYZ(1, 0, 0), 10);

                                // Example: a second-highest level at 60 ft puts pianyiP at 60 −
                                // 1.640 = 58.360 ft. plierPointP is 10 ft to +X at that height,
                                // and the drop from it to −1.312 ft is 59.672 ft, about 18188 mm.
                                var plierLocationPointP = new XYZ(plierPointP.X, 0 - JtUnitConversion.MmToFoot(400), plierPointP.Z);

                                // The riser starts at the valve height, not at pianyiP. In this
                                // branch the tee symbol at originPoint and the start of the
                                // horizontal run are therefore at different heights.
                                lineQd = Line.CreateBound(originPoint, mPointP);

                                lineEd = Line.CreateBound(pianyiP, plierPointP);

                                lineFd1 = Line.CreateBound(plierPointP, plierLocationPointP);

                                //水平标注

                                //蝶阀1坐标

                                q1StartIllustrationPointP = new XYZ(pianyiP.X, pianyiP.Y - JtUnitConversion.MmToFoot(150), pianyiP.Z);

                                //蝶阀2坐标

                                q1EndIllustrationPointP = new XYZ(plierPointP.X, pianyiP.Y - JtUnitConversion.MmToFoot(150), plierPointP.Z);

                                JtDetailCurve.SetLineColor((Doc.Create.NewDetailCurve(Doc.ActiveView, lineQd)), Doc, "fire", new Color(255, 0, 0), OverrideGraphicSettingWhetherOrNot.No);

                                JtDetailCurve.SetLineColor((Doc.Create.NewDetailCurve(Doc.ActiveView, lineEd)), Doc, "fire", new Color(255, 0, 0), OverrideGraphicSettingWhetherOrNot.No);

                                JtDetailCurve.SetLineColor((Doc.Create.NewDetailCurve(Doc.ActiveView, lineFd1)), Doc, "fire", new Color(255, 0, 0), OverrideGraphicSettingWhetherOrNot.No);

                                Doc.Create.NewFamilyInstance(originPoint, threeWayFamilySymbol, Doc.ActiveView);

                                fandsTEFamilyInstance = Doc.Create.NewFamilyInstance(q1StartIllustrationPointP, butterflyValveFamilySymbol, Doc.ActiveView);

                                fandsPEFamilyInstance = Doc.Create.NewFamilyInstance(q1EndIllustrationPointP, butterflyValveFamilySymbol, Doc.ActiveView);

                                //消火栓坐标

                                XYZ zdpqfPointP = null;

                                //压力表坐标

                                XYZ xssPointP = null;

                                //泄水阀坐标

                                XYZ qPointP = null;

                                // Hydrant, gauge and bleed valve go down the riser at 900 mm, then
                                // another 900 mm, then 300 mm. That puts them at 900, 1800 and
                                // 2100 mm below the valve point.
                                zdpqfPointP = JtXYZ.GetExtendPoint(originPoint, new XYZ(0, -1, 0), JtUnitConversion.MmToFoot(900));

                                xssPointP = JtXYZ.GetExtendPoint(zdpqfPointP, new XYZ(0, -1, 0), JtUnitConversion.MmToFoot(900));

                                qPointP = JtXYZ.GetExtendPoint(xssPointP, new XYZ(0, -1, 0), JtUnitConversion.MmToFoot(300));

                                // These three symbols are placed unrotated, unlike the butterfly
                                // symbols and text notes, which are turned by 90° afterwards.
                                Doc.Create.NewFamilyInstance(zdpqfPointP, fireHoseFamilySymbol, Doc.ActiveView);

                                Doc.Create.NewFamilyInstance(xssPointP, pressureGageFamilySymbol, Doc.ActiveView);

                                Doc.Create.NewFamilyInstance(qPointP, bleedValveFamilySymbol, Doc.ActiveView);

                            }

                            // The DN100 text is a fixed string. No pipe size is read from the
                            // model for it.
                            var spece = "DN100";

                            // Number of XHS label pairs along the vertical drop: one every 2500
                            // mm, less one so the last label stays off the end. Example: a 10000
                            // mm drop gives floor(4) − 1 = 3 labels, at 2500, 5000 and 7500 mm. A
                            // drop shorter than 5000 mm gives none.
                            var illustrateNumber = Math.Floor(JtUnitConversion.FootToMm(lineFd1.Length) / 2500) - 1;

                            // rotation is in degrees and goes through AngleToRadian for every
                            // RotateElement call below. The same 90 is used for all text and for
                            // both butterfly symbols.
                            var rotation = 90;

                            // index is compared with a double. With the 9344 mm drop from the
                            // earlier example, illustrateNumber = floor(3.74) − 1 = 2, so index
                            // takes 1 and 2 and four XHS notes are created. Zero or a negative
                            // count skips the loop.
                            for (int index = 1; index <= illustrateNumber; index++)

                            {

                                var text = "XHS";

                                // Labels are measured upward from the bottom end (−400 mm) of each
                                // line, then shifted 100 mm to −X so they sit beside the line.
                                var nearHydrantPointP = JtXYZ.GetExtendPoint(lineQd.GetEndPoint(1), new XYZ(0, 1, 0), JtUnitConversion.MmToFoot(2500) * index);

                                nearHydrantPointP = JtXYZ.GetExtendPoint(nearHydrantPointP, new XYZ(-1, 0, 0), JtUnitConversion.MmToFoot(100));

                                // The second label of each pair goes on the drop under the end of
                                // the horizontal run. It sits at the same height as its partner,
                                // because both lines end at −400 mm.
                                var plierptNearHydrantPointP = JtXYZ.GetExtendPoint(lineFd1.GetEndPoint(1), new XYZ(0, 1, 0), JtUnitConversion.MmToFoot(2500) * index);

                                plierptNearHydrantPointP = JtXYZ.GetExtendPoint(plierptNearHydrantPointP, new XYZ(-1, 0, 0), JtUnitConversion.MmToFoot(100));

                                TextNote thbzqlptSTea = null;

                                TextNote thbzqlptSTea1 = null;

                                // textNoteType is a member and must already hold a text type. The
                                // following Set calls write the type's parameters, so they change
                                // every note that uses that type.
                                thbzqlptSTea = TextNote.Create(Doc, Doc.ActiveView.Id, nearHydrantPointP, text, textNoteType.Id);

                                // The two type parameters are looked up by exact name. The text
                                // type must carry parameters with these names, or there is nothing
                                // to Set.
                                thbzqlptSTea.Symbol.LookupParameter("显示边框").Set(0);

                                thbzqlptSTea.Symbol.LookupParameter("背景").Set(1);

                                // Colour is written as one integer on the type. The DN100 type
                                // below gets a different integer, so the two label kinds keep
                                // separate colours only because they use separate types.
                                JtElement.GetParameter(thbzqlptSTea.Symbol, "颜色").Set(225);

                                // Both notes of a pair use textNoteType, so the parameter writes
                                // on the second note repeat values already written through the
                                // first.
                                thbzqlptSTea1 = TextNote.Create(Doc, Doc.ActiveView.Id, plierptNearHydrantPointP, text, textNoteType.Id);

                                thbzqlptSTea1.Symbol.LookupParameter("显示边框").Set(0);

                                thbzqlptSTea1.Symbol.LookupParameter("背景").Set(1);

                                JtElement.GetParameter(thbzqlptSTea1.Symbol, "颜色").Set(225);

                                // A vertical axis through the insertion point. Rotating about it
                                // by 90° turns the text to run along the vertical pipe in the
                                // drawing plane.
                                Line xnjbzLine = Line.CreateBound(nearHydrantPointP, JtXYZ.GetExtendPoint(nearHydrantPointP, XYZ.BasisZ, 1));

                                Line xnjbzLineSeTF = Line.CreateBound(plierptNearHydrantPointP, JtXYZ.GetExtendPoint(plierptNearHydrantPointP, XYZ.BasisZ, 1));

                                // Rotation happens after creation, inside the same transaction,
                                // about an axis along model Z through each note's insertion point.
                                ElementTransformUtils.RotateElement(Doc, thbzqlptSTea.Id, xnjbzLine, JtUnitConversion.AngleToRadian(rotation));

                                ElementTransformUtils.RotateElement(Doc, thbzqlptSTea1.Id, xnjbzLineSeTF, JtUnitConversion.AngleToRadian(rotation));

                            }

                            // DN100 labels go at the evaluated point of the riser and of the drop.
                            var q1StartPointTea = JtCurve.GetEvaluate(lineQd);

                            // These evaluated points place the two DN100 notes. lineQd's point
                            // lies on the riser and lineFd1's on the far drop.
                            var pointQSeTea = JtCurve.GetEvaluate(lineFd1);

                            ElementType textNoteTypew = null;

                            // Finds the DN100 text type by exact name across all element types. It
                            // is created by duplicating textNoteType only the first time, so later
                            // runs reuse the same type and overwrite its settings.
                            textNoteTypew = JtFilter.GetElementsByClassAndCategory<ElementType>(Doc, BuiltInCategory.INVALID).Where(z => z.Name.Equals("df--wenziaadasd")).FirstOrDefault();

                            // The name lookup scans every element type each time a column is
                            // drawn. Once the duplicate exists, later columns find it and skip
                            // Duplicate.
                            if (textNoteTypew == null)

                            {

                                // Duplicate copies textNoteType, so the new type starts from that
                                // type's current settings. Those include any values the XHS loop
                                // has already written to it.
                                textNoteTypew = textNoteType.Duplicate("df--wenziaadasd");

                            }

                            TextNote qSDeTea = null;

                            TextNote qFDeTea7 = null;

                            // The DN100 notes use the duplicated type, so the colour written to it
                            // below leaves the XHS notes' type unchanged.
                            qSDeTea = TextNote.Create(Doc, Doc.ActiveView.Id, q1StartPointTea, spece, textNoteTypew.Id);

                            qSDeTea.Symbol.LookupParameter("显示边框").Set(0);

                            qSDeTea.Symbol.LookupParameter("背景").Set(1);

                            JtElement.GetParameter(qSDeTea.Symbol, "颜色").Set(16777215);

                            qFDeTea7 = TextNote.Create(Doc, Doc.ActiveView.Id, pointQSeTea, spece, textNoteTypew.Id);

                            qFDeTea7.Symbol.LookupParameter("显示边框").Set(0);

                            qFDeTea7.Symbol.LookupParameter("背景").Set(1);

                            JtElement.GetParameter(qFDeTea7.Symbol, "颜色").Set(16777215);

                            Line startTextAxis = Line.CreateBound(q1StartPointTea, JtXYZ.GetExtendPoint(q1StartPointTea, XYZ.BasisZ, 1));

                            Line secondTextAxis = Line.CreateBound(pointQSeTea, JtXYZ.GetExtendPoint(pointQSeTea, XYZ.BasisZ, 1));

                            ElementTransformUtils.RotateElement(Doc, qSDeTea.Id, startTextAxis, JtUnitConversion.AngleToRadian(rotation));

                            ElementTransformUtils.RotateElement(Doc, qFDeTea7.Id, secondTextAxis, JtUnitConversion.AngleToRadian(rotation));

                            // Break-line symbols mark the cut-off bottom ends of both vertical
                            // lines at −400 mm.
                            Doc.Create.NewFamilyInstance(lineQd.GetEndPoint(1), pipeExtendWaveLineFamilySymbol, Doc.ActiveView);

                            // The far drop's bottom end gets its own break-line symbol. The symbol
                            // placed above marks the riser's bottom at the same −400 mm height.
                            Doc.Create.NewFamilyInstance(lineFd1.GetEndPoint(1), pipeExtendWaveLineFamilySymbol, Doc.ActiveView);

                            // Both butterfly valve symbols are rotated 90° about their own
                            // insertion points to align with the horizontal run.
                            ElementTransformUtils.RotateElement(Doc, fandsTEFamilyInstance.Id, Line.CreateBound(q1StartIllustrationPointP, JtXYZ.GetExtendPoint(q1StartIllustrationPointP, XYZ.BasisZ, 1)), JtUnitConversion.AngleToRadian(rotation));

                            ElementTransformUtils.RotateElement(Doc, fandsPEFamilyInstance.Id, Line.CreateBound(q1EndIllustrationPointP, JtXYZ.GetExtendPoint(q1EndIllustrationPointP, XYZ.BasisZ, 1)), JtUnitConversion.AngleToRadian(rotation));

                            // These hold the hydrant positions for one floor. They are reassigned
                            // on every loop pass, so after the loop they hold the last floor's
                            // positions.
                            XYZ line1PublicTea = null;

                            XYZ line2PTeaublicTea = null;

                            // Both branches take the first cabinet group in enumeration order;
                            // with no family named 消防柜 no hydrant symbol is placed. More than two
                            // cabinets on that first floor doubles the hydrant symbols on every
                            // floor.
                            if (firefightingCabinetCoordinate.Count > 0 && firefightingCabinetCoordinate.First().Value.Count > 2)

                            {

                                foreach (KeyValuePair<double, List<FamilyInstance>> xyz in firefightingCabinetCoordinate)

                                {

                                    // Each hydrant symbol sits 1100 mm above its floor's level
                                    // elevation, on the X of the butterfly valve.
                                    line1PublicTea = new XYZ(q1EndIllustrationPointP.X, xyz.Key + JtUnitConversion.MmToFoot(1100), q1EndIllustrationPointP.Z);

                                    // Example: a cabinet floor at 12 ft puts both symbols at Y =
                                    // 12 + 3.609 = 15.609 ft, one above each butterfly valve's X.
                                    line2PTeaublicTea = new XYZ(q1StartIllustrationPointP.X, xyz.Key + JtUnitConversion.MmToFoot(1100), q1StartIllustrationPointP.Z);

                                    Doc.Create.NewFamilyInstance(line1PublicTea, fireHoseFamilySymbol, Doc.ActiveView);

                                    Doc.Create.NewFamilyInstance(line2PTeaublicTea, fireHoseFamilySymbol, Doc.ActiveView);

                                }

                            }

                            else

                            {

                                // With two or fewer cabinets in the first group, each floor gets
                                // one hydrant symbol, above the end butterfly valve only.
                                foreach (KeyValuePair<double, List<FamilyInstance>> xyz in firefightingCabinetCoordinate)

                                {

                                    line1PublicTea = new XYZ(q1EndIllustrationPointP.X, xyz.Key + JtUnitConversion.MmToFoot(1100), q1EndIllustrationPointP.Z);

                                    Doc.Create.NewFamilyInstance(line1PublicTea, fireHoseFamilySymbol, Doc.ActiveView);

                                }

                            }

                        }

                        else

                        {

                            // Riser without a continuation above the first floor. The network is
                            // gathered the same way, but no test-hydrant check is made.
                            foreach (ParentPipe pipe in pipes)

                            {

                                if ((pipe.Element is FamilyInstance instance))

                                {

                                    if (!(firefightingCabinetFamilyInstances.Contains(instance.Id)))

                                    {

                                        firefightingCabinetFamilyInstances.Add(instance.Id);

                                    }

                                }

                                if (pipe.Element is Pipe linePipe)

                                {

                                    // Same exact-zero horizontal test as in the continuing branch.
                                    // Sloped pipes are left out of lineIds.
                                    if (JtXYZ.GetNormal(JtCurve.GetLine(linePipe.GetCurve()).Direction).Z == 0)

                                    {

                                        if (!(lineIds.Contains(linePipe.Id)))

                                        {

                                            lineIds.Add(linePipe.Id);

                                        }

                                    }

                                }

                            }

                            foreach (ElementId elementId in lineIds)

                            {

                                firefightingCabinetPipe.Add(Doc.GetElement(elementId) as Pipe);

                            }

                            firefightingCabinetPipe = firefightingCabinetPipe.OrderByDescending(z => JtCurve.GetEvaluate(JtCurve.GetLine(z.GetCurve())).Z).ToList();

                            foreach (ElementId elementId in firefightingCabinetFamilyInstances)

                            {

                                var firefightingCabinetFamilyInstance = Doc.GetElement(elementId) as FamilyInstance;

                                // Every gathered instance is kept. The 消防柜 filter below then
                                // builds the per-floor groups used for hydrant symbols.
                                illustrateFamilyInstances1.Add(firefightingCabinetFamilyInstance);

                            }

                            var firefightingCabinetCoordinate = new Dictionary<double, List<FamilyInstance>>();

                            foreach (FamilyInstance familyInstance in illustrateFamilyInstances1)

                            {

                                if ((familyInstance.Symbol).FamilyName.Contains("消防柜"))

                                {

                                    var level = Doc.GetElement(familyInstance.LevelId) as Level;

                                    var levelElevation = level.Elevation;

                                    if (firefightingCabinetCoordinate.ContainsKey(levelElevation))

                                    {

                                        firefightingCabinetCoordinate[levelElevation].Add(familyInstance);

                                    }

                                    else

                                    {

                                        firefightingCabinetCoordinate.Add(levelElevation, new List<FamilyInstance>() { familyInstance });

                                    }

                                }

                            }

                            // pointP1 and pointP2 become the two butterfly positions, 150 mm below
                            // the first and second junctions of the horizontal line.
                            XYZ pointP1 = null;

                            XYZ pointP2 = null;

                            XYZ line1PublicTea = null;

                            XYZ line2PTeaublicTea = null;

                            // The tee sits 500 mm below the second-highest level.
                            var pianyiP = new XYZ(originPoint.X, levelResult.Elevation - JtUnitConversion.MmToFoot(500), originPoint.Z);

                            //水泵接合器下方上下标注

                            var q1StartIllustrationPointP = JtXYZ.GetExtendPoint(pianyiP, new XYZ(1, 0, 0), 2);

                            // q1StartIllustrationPointP lies 2 ft, about 610 mm, to +X of the tee
                            // point. q1StartIllustrationPointTeaFd is straight below it at −400
                            // mm.
                            var q1StartIllustrationPointTeaFd = new XYZ(q1StartIllustrationPointP.X, -JtUnitConversion.MmToFoot(400), q1StartIllustrationPointP.Z);

                            // The end point is another 5 ft to +X, so the two drops sit 2 ft and 7
                            // ft to the right of the riser.
                            var q1EndIllustrationPointP = JtXYZ.GetExtendPoint(q1StartIllustrationPointP, new XYZ(1, 0, 0), 5);

                            //加压水泵接合器

                            var plierptNearHydrantPointTea = new XYZ(q1EndIllustrationPointP.X, -JtUnitConversion.MmToFoot(400), q1EndIllustrationPointP.Z);

                            // Here the riser stops at the tee height instead of running to −400
                            // mm. The two drops to −400 mm are lineGd and lineHead.
                            var lineQd = Line.CreateBound(originPoint, pianyiP);

                            // lineEd is the 2 ft stub from the tee to the first junction. lineFd1
                            // continues 5 ft from there to the second junction.
                            var lineEd = Line.CreateBound(pianyiP, q1StartIllustrationPointP);

                            // lineGd falls from the first junction and lineHead from the second.
                            // Each ends at the −400 mm datum.
                            var lineGd = Line.CreateBound(q1StartIllustrationPointP, q1StartIllustrationPointTeaFd);

                            var lineFd1 = Line.CreateBound(q1StartIllustrationPointP, q1EndIllustrationPointP);

                            var lineHead = Line.CreateBound(q1EndIllustrationPointP, plierptNearHydrantPointTea);

                            JtDetailCurve.SetLineColor((Doc.Create.NewDetailCurve(Doc.ActiveView, lineQd)), Doc, "fire", new Color(255, 0, 0), OverrideGraphicSettingWhetherOrNot.No);

                            JtDetailCurve.SetLineColor((Doc.Create.NewDetailCurve(Doc.ActiveView, lineEd)), Doc, "fire", new Color(255, 0, 0), OverrideGraphicSettingWhetherOrNot.No);

                            JtDetailCurve.SetLineColor((Doc.Create.NewDetailCurve(Doc.ActiveView, lineGd)), Doc, "fire", new Color(255, 0, 0), OverrideGraphicSettingWhetherOrNot.No);

                            JtDetailCurve.SetLineColor((Doc.Create.NewDetailCurve(Doc.ActiveView, lineFd1)), Doc, "fire", new Color(255, 0, 0), OverrideGraphicSettingWhetherOrNot.No);

                            JtDetailCurve.SetLineColor((Doc.Create.NewDetailCurve(Doc.ActiveView, lineHead)), Doc, "fire", new Color(255, 0, 0), OverrideGraphicSettingWhetherOrNot.No);

                            // The tee symbol sits at the valve point, the upper end of lineQd, not
                            // at pianyiP where the horizontal stub begins.
                            Doc.Create.NewFamilyInstance(originPoint, threeWayFamilySymbol, Doc.ActiveView);

                            // Break-line symbols mark the bottoms of both drops. The riser itself
                            // ends at the tee height and gets none.
                            Doc.Create.NewFamilyInstance(lineHead.GetEndPoint(1), pipeExtendWaveLineFamilySymbol, Doc.ActiveView);

                            Doc.Create.NewFamilyInstance(lineGd.GetEndPoint(1), pipeExtendWaveLineFamilySymbol, Doc.ActiveView);

                            // Fixed spacing down the riser: hydrant 500 mm, gauge 1500 mm and
                            // bleed valve 1800 mm below the valve point.
                            Doc.Create.NewFamilyInstance(JtXYZ.GetExtendPoint(originPoint, new XYZ(0, -1, 0), JtUnitConversion.MmToFoot(500)), fireHoseFamilySymbol, Doc.ActiveView);

                            Doc.Create.NewFamilyInstance(JtXYZ.GetExtendPoint(originPoint, new XYZ(0, -1, 0), JtUnitConversion.MmToFoot(1500)), pressureGageFamilySymbol, Doc.ActiveView);

                            Doc.Create.NewFamilyInstance(JtXYZ.GetExtendPoint(originPoint, new XYZ(0, -1, 0), JtUnitConversion.MmToFoot(1800)), bleedValveFamilySymbol, Doc.ActiveView);

                            var rotation = 90;

                            // GetExtendPoint moves along −Y by MmToFoot(150), about 0.492 ft, so
                            // pointP1 sits just under the first junction.
                            pointP1 = JtXYZ.GetExtendPoint(q1StartIllustrationPointP, new XYZ(0, -1, 0), JtUnitConversion.MmToFoot(150));

                            pointP2 = JtXYZ.GetExtendPoint(q1EndIllustrationPointP, new XYZ(0, -1, 0), JtUnitConversion.MmToFoot(150));

                            // Both butterfly symbols are created first and rotated just after,
                            // each about a Z axis through its own insertion point.
                            var fandsSFamilyInstance = Doc.Create.NewFamilyInstance(pointP1, butterflyValveFamilySymbol, Doc.ActiveView);

                            var fandsTEFamilyInstance = Doc.Create.NewFamilyInstance(pointP2, butterflyValveFamilySymbol, Doc.ActiveView);

                            ElementTransformUtils.RotateElement(Doc, fandsSFamilyInstance.Id, Line.CreateBound(pointP1, JtXYZ.GetExtendPoint(pointP1, XYZ.BasisZ, 1)), JtUnitConversion.AngleToRadian(rotation));

                            ElementTransformUtils.RotateElement(Doc, fandsTEFamilyInstance.Id, Line.CreateBound(pointP2, JtXYZ.GetExtendPoint(pointP2, XYZ.BasisZ, 1)), JtUnitConversion.AngleToRadian(rotation));

                            // Same hydrant rule as in the continuing branch, with pointP1 and
                            // pointP2 in place of the butterfly positions used there.
                            if (firefightingCabinetCoordinate.Count > 0 && firefightingCabinetCoordinate.First().Value.Count > 2)

                            {

                                foreach (KeyValuePair<double, List<FamilyInstance>> xyz in firefightingCabinetCoordinate)

                                {

                                    line1PublicTea = new XYZ(pointP2.X, xyz.Key + JtUnitConversion.MmToFoot(1100), pointP2.Z);

                                    line2PTeaublicTea = new XYZ(pointP1.X, xyz.Key + JtUnitConversion.MmToFoot(1100), pointP1.Z);

                                    Doc.Create.NewFamilyInstance(line1PublicTea, fireHoseFamilySymbol, Doc.ActiveView);

                                    Doc.Create.NewFamilyInstance(line2PTeaublicTea, fireHoseFamilySymbol, Doc.ActiveView);

                                }

                            }

                            else

                            {

                                foreach (KeyValuePair<double, List<FamilyInstance>> xyz in firefightingCabinetCoordinate)

                                {

                                    line1PublicTea = new XYZ(pointP2.X, xyz.Key + JtUnitConversion.MmToFoot(1100), pointP2.Z);

                                    Doc.Create.NewFamilyInstance(line1PublicTea, fireHoseFamilySymbol, Doc.ActiveView);

                                }

                            }

                            var spece = "DN100";

                            // Label count uses lineGd only. Both drops end at −400 mm and start at
                            // the same height, so the count fits lineHead too.
                            var illustrateNumber = Math.Floor(JtUnitConversion.FootToMm(lineGd.Length) / 2500) - 1;

                            // Example: a second-highest level at 60 ft gives drops of 58.360 +
                            // 1.312 = 59.672 ft, about 18188 mm. illustrateNumber = floor(7.28) −
                            // 1 = 6, so six label pairs are created.
                            for (int index = 1; index <= illustrateNumber; index++)

                            {

                                var text = "XHS";

                                // nearHydrantPointP is measured up from lineHead's bottom and
                                // plierptNearHydrantPointP from lineGd's. Each pair straddles the
                                // two drops, not the riser.
                                var nearHydrantPointP = JtXYZ.GetExtendPoint(lineHead.GetEndPoint(1), new XYZ(0, 1, 0), JtUnitConversion.MmToFoot(2500) * index);

                                nearHydrantPointP = JtXYZ.GetExtendPoint(nearHydrantPointP, new XYZ(-1, 0, 0), JtUnitConversion.MmToFoot(100));

                                var plierptNearHydrantPointP = JtXYZ.GetExtendPoint(lineGd.GetEndPoint(1), new XYZ(0, 1, 0), JtUnitConversion.MmToFoot(2500) * index);

                                plierptNearHydrantPointP = JtXYZ.GetExtendPoint(plierptNearHydrantPointP, new XYZ(-1, 0, 0), JtUnitConversion.MmToFoot(100));

                                TextNote q1StartSeTxtTea = null;

                                TextNote q1EndSeTxtTea9 = null;

                                q1StartSeTxtTea = TextNote.Create(Doc, Doc.ActiveView.Id, nearHydrantPointP, text, textNoteType.Id);

                                q1StartSeTxtTea.Symbol.LookupParameter("显示边框").Set(0);

                                q1StartSeTxtTea.Symbol.LookupParameter("背景").Set(1);

                                JtElement.GetParameter(q1StartSeTxtTea.Symbol, "颜色").Set(225);

                                q1EndSeTxtTea9 = TextNote.Create(Doc, Doc.ActiveView.Id, plierptNearHydrantPointP, text, textNoteType.Id);

                                q1EndSeTxtTea9.Symbol.LookupParameter("显示边框").Set(0);

                                q1EndSeTxtTea9.Symbol.LookupParameter("背景").Set(1);

                                JtElement.GetParameter(q1EndSeTxtTea9.Symbol, "颜色").Set(225);

                                Line q1StartSeLineTea = Line.CreateBound(nearHydrantPointP, JtXYZ.GetExtendPoint(nearHydrantPointP, XYZ.BasisZ, 1));

                                Line q1EndSeLine = Line.CreateBound(plierptNearHydrantPointP, JtXYZ.GetExtendPoint(plierptNearHydrantPointP, XYZ.BasisZ, 1));

                                ElementTransformUtils.RotateElement(Doc, q1StartSeTxtTea.Id, q1StartSeLineTea, JtUnitConversion.AngleToRadian(rotation));

                                ElementTransformUtils.RotateElement(Doc, q1EndSeTxtTea9.Id, q1EndSeLine, JtUnitConversion.AngleToRadian(rotation));

                            }

                            // In this branch the DN100 notes go on the two drops, at their
                            // evaluated points. The riser line gets no size label.
                            var q1StartPointTea = JtCurve.GetEvaluate(lineHead);

                            var q1EndPointTea = JtCurve.GetEvaluate(lineGd);

                            ElementType textNoteTypew = null;

                            // Same find-or-duplicate step as in the continuing branch. The type
                            // name is shared, so whichever branch runs first in the document
                            // creates the type.
                            textNoteTypew = JtFilter.GetElementsByClassAndCategory<ElementType>(Doc, BuiltInCategory.INVALID).Where(z => z.Name.Equals("df--wenziaadasd")).FirstOrDefault();

                            if (textNoteTypew == null)

                            {

                                textNoteTypew = textNoteType.Duplicate("df--wenziaadasd");

                            }

                            TextNote q1StartTxtTea = null;

                            TextNote q1EndTxtTea = null;

                            q1StartTxtTea = TextNote.Create(Doc, Doc.ActiveView.Id, q1StartPointTea, spece, textNoteTypew.Id);

                            q1StartTxtTea.Symbol.LookupParameter("显示边框").Set(0);

                            q1StartTxtTea.Symbol.LookupParameter("背景").Set(1);

                            JtElement.GetParameter(q1StartTxtTea.Symbol, "颜色").Set(16777215);

                            q1EndTxtTea = TextNote.Create(Doc, Doc.ActiveView.Id, q1EndPointTea, spece, textNoteTypew.Id);

                            q1EndTxtTea.Symbol.LookupParameter("显示边框").Set(0);

                            q1EndTxtTea.Symbol.LookupParameter("背景").Set(1);

                            JtElement.GetParameter(q1EndTxtTea.Symbol, "颜色").Set(16777215);

                            Line q1StartLineTea = Line.CreateBound(q1StartPointTea, JtXYZ.GetExtendPoint(q1StartPointTea, XYZ.BasisZ, 1));

                            Line q1EndLine = Line.CreateBound(q1EndPointTea, JtXYZ.GetExtendPoint(q1EndPointTea, XYZ.BasisZ, 1));

                            ElementTransformUtils.RotateElement(Doc, q1StartTxtTea.Id, q1StartLineTea, JtUnitConversion.AngleToRadian(rotation));

                            ElementTransformUtils.RotateElement(Doc, q1EndTxtTea.Id, q1EndLine, JtUnitConversion.AngleToRadian(rotation));

                        }

                        // Commit makes this riser column permanent before the offset-group loop
                        // below opens its own transaction.
                        tg11.Commit();

                    }

                    // Handles the offset-matched valves collected earlier. The break at the end of
                    // the body means only the first of them is drawn, and that happens once for
                    // every connected riser.
                    int illustrateIndex = 0;

                    while (illustrateIndex < illustrateFamilyInstances.Count)

                    {

                        // Two units per pass, so these columns sit closer to the connected column
                        // than the 30-unit step between risers.
                        i += 2;

                        // Example: if i was 30 when this riser was drawn, the offset-group column
                        // uses i = 32. Then illustrateX = −79 + 32 × 0.65617 ≈ −58.00 ft, about
                        // 1.31 ft right of the riser column.
                        double illustrateX = -79 + i * JtUnitConversion.MmToFoot(200);

                        // illustrateIndex stays 0, so the valve drawn is the first of the offset
                        // group. That is the highest matching valve, or the lowest valve itself
                        // when nothing matched it.
                        var illustrateConnector = illustrateFamilyInstances[illustrateIndex].MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList().First();

                        var illustratePipes = CommonUtil.MainGetConnectorPipe(illustrateConnector, new List<ParentPipe>());

                        Line illustrateLine = null;

                        var illustrateInitialNumber = 0;

                        var illustrateOriginPoint = illustrateFamilyInstances[illustrateIndex].GetPoint();

                        // Same Y/Z swap as for the riser column, with this column's X.
                        illustrateOriginPoint = new XYZ(illustrateX, illustrateOriginPoint.Z, illustrateOriginPoint.Y);

                        // As in the riser column of this branch, every vertical pipe after the
                        // first is kept, with no height cut-off.
                        var illustrateLines = new List<Pipe>();

                        foreach (var parentPipe in illustratePipes)

                        {

                            if ((parentPipe.Element is Pipe pipe))

                            {

                                if (JtXYZ.IsVectorsEqual(JtXYZ.GetNormal(pipe.GetCurve().GetLine().Direction), XYZ.BasisZ, false, 0.01))

                                {

                                    if (illustrateInitialNumber == 0)

                                    {

                                        illustrateLine = pipe.GetCurve().GetLine();

                                        illustrateInitialNumber++;

                                    }

                                    else

                                    {

                                        illustrateLines.Add(pipe);

                                    }

                                }

                            }

                        }

                        illustrateLines = illustrateLines.OrderBy(z => JtCurve.GetEvaluate(z.GetCurve().GetLine()).Z).ToList();

                        var illustrateGet = false;

                        foreach (Pipe lineShow in illustrateLines)

                        {

                            if (JtCurve.GetEvaluate(lineShow.GetCurve().GetLine()).Z > firstFloorLevel.Elevation)

                            {

                                if (JtXYZ.IsEqual(JtCurve.GetEvaluate(illustrateLine).UniteZ(0), JtCurve.GetEvaluate(lineShow.GetCurve().GetLine()).UniteZ(0), 0.001))

                                {

                                    illustrateGet = true;

                                    break;

                                }

                            }

                        }

                        // Fresh lists for this pass, so nothing gathered from the riser column's
                        // network is reused here.
                        var cabinetInstances = new List<FamilyInstance>();

                        var cabinetInstanceIds = new List<ElementId>();

                        var cabinetPipes = new List<Pipe>();

                        var cabinetLineIds = new List<ElementId>();

                        // This column has its own transaction, apart from the riser's, so it
                        // commits or rolls back on its own.
                        using (Transaction tg12 = new Transaction(Doc, "创建系统图"))

                        {

                            tg12.Start();

                            // There is no branch for illustrateGet being false. The transaction
                            // then commits with nothing created for this column, though i has
                            // already grown by 2.
                            if (illustrateGet)

                            {

                                bool check = true;

                                foreach (ParentPipe pipe in illustratePipes)

                                {

                                    if ((pipe.Element is FamilyInstance instance))

                                    {

                                        if (!(cabinetInstanceIds.Contains(instance.Id)))

                                        {

                                            cabinetInstanceIds.Add(instance.Id);

                                        }

                                    }

                                    if (pipe.Element is Pipe linePipe)

                                    {

                                        if (JtXYZ.GetNormal(JtCurve.GetLine(linePipe.GetCurve()).Direction).Z == 0)

                                        {

                                            if (!(cabinetLineIds.Contains(linePipe.Id)))

                                            {

                                                cabinetLineIds.Add(linePipe.Id);

                                            }

                                        }

                                    }

                                }

                                foreach (ElementId elementId in cabinetLineIds)

                                {

                                    cabinetPipes.Add(Doc.GetElement(elementId) as Pipe);

                                }

                                cabinetPipes = cabinetPipes.OrderByDescending(z => JtCurve.GetEvaluate(JtCurve.GetLine(z.GetCurve())).Z).ToList();

                                foreach (ElementId elementId in cabinetInstanceIds)

                                {

                                    var firefightingCabinetFamilyInstance = Doc.GetElement(elementId) as FamilyInstance;

                                    // One 试验消火栓 on this network switches the column to the version
                                    // that runs its horizontal line at the second-highest level.
                                    if ((firefightingCabinetFamilyInstance.Symbol).FamilyName.Equals("试验消火栓"))

                                    {

                                        check = false;

                                    }

                                    cabinetInstances.Add(firefightingCabinetFamilyInstance);

                                }

                                // Cabinet groups are rebuilt from this column's own network, so
                                // the hydrant symbols here can differ from the riser column's.
                                var firefightingCabinetCoordinate = new Dictionary<double, List<FamilyInstance>>();

                                FamilyInstance fandsTEFamilyInstance = null;

                                FamilyInstance fandsPEFamilyInstance = null;

                                XYZ q1StartIllustrationPointP = null;

                                XYZ q1EndIllustrationPointP = null;

                                Line lineQd = null;

                                Line lineEd = null;

                                Line lineFd1 = null;

                                if (check)

                                {

                                    foreach (FamilyInstance familyInstance in cabinetInstances)

                                    {

                                        if ((familyInstance.Symbol).FamilyName.Contains("消防柜"))

                                        {

                                            var level = Doc.GetElement(familyInstance.LevelId) as Level;

                                            var levelElevation = level.Elevation;

                                            if (firefightingCabinetCoordinate.ContainsKey(levelElevation))

                                            {

                                                firefightingCabinetCoordinate[levelElevation].Add(familyInstance);

                                            }

                                            else

                                            {

                                                firefightingCabinetCoordinate.Add(levelElevation, new List<FamilyInstance>() { familyInstance });

                                            }

                                        }

                                    }

                                    //三通坐标

                                    var pianyiP = new XYZ(illustrateOriginPoint.X, illustrateOriginPoint.Y - JtUnitConversion.MmToFoot(200), illustrateOriginPoint.Z);

                                    //基准点

                                    var mPointP = new XYZ(illustrateOriginPoint.X, 0 - JtUnitConversion.MmToFoot(400), illustrateOriginPoint.Z);

                                    //加压水泵接合器

                                    var plierPointP = JtXYZ.GetExtendPoint(pianyiP, new XYZ(1, 0, 0), 5);

                                    // This column uses a 5 ft horizontal run, about 1524 mm, half
                                    // the 10 ft run of the riser column in this branch.
                                    var plierLocationPointP = new XYZ(plierPointP.X, 0 - JtUnitConversion.MmToFoot(400), plierPointP.Z);

                                    // lineQd again runs from the valve point to the −400 mm datum,
                                    // and pianyiP sits 200 mm below the valve point.
                                    lineQd = Line.CreateBound(illustrateOriginPoint, mPointP);

                                    lineEd = Line.CreateBound(pianyiP, plierPointP);

                                    lineFd1 = Line.CreateBound(plierPointP, plierLocationPointP);

                                    //蝶阀1坐标

                                    q1StartIllustrationPointP = new XYZ(pianyiP.X, pianyiP.Y - JtUnitConversion.MmToFoot(150), pianyiP.Z);

                                    //蝶阀2坐标

                                    q1EndIllustrationPointP = new XYZ(plierPointP.X, pianyiP.Y - JtUnitConversion.MmToFoot(150), plierPointP.Z);

                                    JtDetailCurve.SetLineColor((Doc.Create.NewDetailCurve(Doc.ActiveView, lineQd)), Doc, "fire", new Color(255, 0, 0), OverrideGraphicSettingWhetherOrNot.No);

                                    JtDetailCurve.SetLineColor((Doc.Create.NewDetailCurve(Doc.ActiveView, lineEd)), Doc, "fire", new Color(255, 0, 0), OverrideGraphicSettingWhetherOrNot.No);

                                    JtDetailCurve.SetLineColor((Doc.Create.NewDetailCurve(Doc.ActiveView, lineFd1)), Doc, "fire", new Color(255, 0, 0), OverrideGraphicSettingWhetherOrNot.No);

                                    Doc.Create.NewFamilyInstance(illustrateOriginPoint, threeWayFamilySymbol, Doc.ActiveView);

                                    fandsTEFamilyInstance = Doc.Create.NewFamilyInstance(q1StartIllustrationPointP, butterflyValveFamilySymbol, Doc.ActiveView);

                                    fandsPEFamilyInstance = Doc.Create.NewFamilyInstance(q1EndIllustrationPointP, butterflyValveFamilySymbol, Doc.ActiveView);

                                }

                                else

                                {

                                    foreach (FamilyInstance familyInstance in cabinetInstances)

                                    {

                                        if ((familyInstance.Symbol).FamilyName.Contains("消防柜"))

                                        {

                                            var level = Doc.GetElement(familyInstance.LevelId) as Level;

                                            var levelElevation = level.Elevation;

                                            if (firefightingCabinetCoordinate.ContainsKey(levelElevation))

                                            {

                                                firefightingCabinetCoordinate[levelElevation].Add(familyInstance);

                                            }

                                            else

                                            {

                                                firefightingCabinetCoordinate.Add(levelElevation, new List<FamilyInstance>() { familyInstance });

                                            }

                                        }

                                    }

                                    //三通坐标

                                    var pianyiP = new XYZ(illustrateOriginPoint.X, levelResult.Elevation - JtUnitConversion.MmToFoot(500), illustrateOriginPoint.Z);

                                    //基准点

                                    var mPointP = new XYZ(illustrateOriginPoint.X, 0 - JtUnitConversion.MmToFoot(400), illustrateOriginPoint.Z);

                                    //加压水泵接合器

                                    var plierPointP = JtXYZ.GetExtendPoint(pianyiP, new XYZ(1, 0, 0), 5);

                                    // levelResult here comes from the enclosing riser pass, so the
                                    // tee height uses that pass's second-highest level.
                                    var plierLocationPointP = new XYZ(plierPointP.X, 0 - JtUnitConversion.MmToFoot(400), plierPointP.Z);

                                    lineQd = Line.CreateBound(illustrateOriginPoint, mPointP);

                                    lineEd = Line.CreateBound(pianyiP, plierPointP);

                                    lineFd1 = Line.CreateBound(plierPointP, plierLocationPointP);

                                    //蝶阀1坐标

                                    q1StartIllustrationPointP = new XYZ(pianyiP.X, pianyiP.Y - JtUnitConversion.MmToFoot(150), pianyiP.Z);

                                    //蝶阀2坐标

                                    q1EndIllustrationPointP = new XYZ(plierPointP.X, pianyiP.Y - JtUnitConversion.MmToFoot(150), plierPointP.Z);

                                    JtDetailCurve.SetLineColor((Doc.Create.NewDetailCurve(Doc.ActiveView, lineQd)), Doc, "fire", new Color(255, 0, 0), OverrideGraphicSettingWhetherOrNot.No);

                                    JtDetailCurve.SetLineColor((Doc.Create.NewDetailCurve(Doc.ActiveView, lineEd)), Doc, "fire", new Color(255, 0, 0), OverrideGraphicSettingWhetherOrNot.No);

                                    JtDetailCurve.SetLineColor((Doc.Create.NewDetailCurve(Doc.ActiveView, lineFd1)), Doc, "fire", new Color(255, 0, 0), OverrideGraphicSettingWhetherOrNot.No);

                                    Doc.Create.NewFamilyInstance(illustrateOriginPoint, threeWayFamilySymbol, Doc.ActiveView);

                                    fandsTEFamilyInstance = Doc.Create.NewFamilyInstance(q1StartIllustrationPointP, butterflyValveFamilySymbol, Doc.ActiveView);

                                    fandsPEFamilyInstance = Doc.Create.NewFamilyInstance(q1EndIllustrationPointP, butterflyValveFamilySymbol, Doc.ActiveView);

                                    //消火栓坐标

                                    XYZ zdpqfPointP = null;

                                    //压力表坐标

                                    XYZ xssPointP = null;

                                    //泄水阀坐标

                                    XYZ qPointP = null;

                                    // Hydrant, gauge and bleed symbols go 900, 1800 and 2100 mm
                                    // below this valve's drawing point, the same spacing as the
                                    // riser column.
                                    zdpqfPointP = JtXYZ.GetExtendPoint(illustrateOriginPoint, new XYZ(0, -1, 0), JtUnitConversion.MmToFoot(900));

                                    xssPointP = JtXYZ.GetExtendPoint(zdpqfPointP, new XYZ(0, -1, 0), JtUnitConversion.MmToFoot(900));

                                    qPointP = JtXYZ.GetExtendPoint(xssPointP, new XYZ(0, -1, 0), JtUnitConversion.MmToFoot(300));

                                    Doc.Create.NewFamilyInstance(zdpqfPointP, fireHoseFamilySymbol, Doc.ActiveView);

                                    Doc.Create.NewFamilyInstance(xssPointP, pressureGageFamilySymbol, Doc.ActiveView);

                                    Doc.Create.NewFamilyInstance(qPointP, bleedValveFamilySymbol, Doc.ActiveView);

                                }

                                var spece = "DN100";

                                // The label count again uses lineFd1, the drop under the end of
                                // the 5 ft run. Without a test hydrant, lineQd is 200 mm longer
                                // because it starts at the valve rather than at pianyiP.
                                var illustrateNumber = Math.Floor(JtUnitConversion.FootToMm(lineFd1.Length) / 2500) - 1;

                                var rotation = 90;

                                for (int index = 1; index <= illustrateNumber; index++)

                                {

                                    var text = "XHS";

                                    var nearHydrantPointP = JtXYZ.GetExtendPoint(lineQd.GetEndPoint(1), new XYZ(0, 1, 0), JtUnitConversion.MmToFoot(2500) * index);

                                    nearHydrantPointP = JtXYZ.GetExtendPoint(nearHydrantPointP, new XYZ(-1, 0, 0), JtUnitConversion.MmToFoot(100));

                                    var plierptNearHydrantPointP = JtXYZ.GetExtendPoint(lineFd1.GetEndPoint(1), new XYZ(0, 1, 0), JtUnitConversion.MmToFoot(2500) * index);

                                    plierptNearHydrantPointP = JtXYZ.GetExtendPoint(plierptNearHydrantPointP, new XYZ(-1, 0, 0), JtUnitConversion.MmToFoot(100));

                                    TextNote thbzqlptSTea = null;

                                    TextNote thbzqlptSTea1 = null;

                                    thbzqlptSTea = TextNote.Create(Doc, Doc.ActiveView.Id, nearHydrantPointP, text, textNoteType.Id);

                                    thbzqlptSTea.Symbol.LookupParameter("显示边框").Set(0);

                                    thbzqlptSTea.Symbol.LookupParameter("背景").Set(1);

                                    JtElement.GetParameter(thbzqlptSTea.Symbol, "颜色").Set(225);

                                    thbzqlptSTea1 = TextNote.Create(Doc, Doc.ActiveView.Id, plierptNearHydrantPointP, text, textNoteType.Id);

                                    thbzqlptSTea1.Symbol.LookupParameter("显示边框").Set(0);

                                    thbzqlptSTea1.Symbol.LookupParameter("背景").Set(1);

                                    JtElement.GetParameter(thbzqlptSTea1.Symbol, "颜色").Set(225);

                                    Line xnjbzLine = Line.CreateBound(nearHydrantPointP, JtXYZ.GetExtendPoint(nearHydrantPointP, XYZ.BasisZ, 1));

                                    Line xnjbzLineSeTF = Line.CreateBound(plierptNearHydrantPointP, JtXYZ.GetExtendPoint(plierptNearHydrantPointP, XYZ.BasisZ, 1));

                                    ElementTransformUtils.RotateElement(Doc, thbzqlptSTea.Id, xnjbzLine, JtUnitConversion.AngleToRadian(rotation));

                                    ElementTransformUtils.RotateElement(Doc, thbzqlptSTea1.Id, xnjbzLineSeTF, JtUnitConversion.AngleToRadian(rotation));

                                }

                                var q1StartPointTea = JtCurve.GetEvaluate(lineQd);

                                var pointQSeTea = JtCurve.GetEvaluate(lineFd1);

                                ElementType textNoteTypew = null;

                                // The riser column of the same pass has already found or created
                                // the DN100 type and committed it, so this lookup finds that type.
                                textNoteTypew = JtFilter.GetElementsByClassAndCategory<ElementType>(Doc, BuiltInCategory.INVALID).Where(z => z.Name.Equals("df--wenziaadasd")).FirstOrDefault();

                                if (textNoteTypew == null)

                                {

                                    textNoteTypew = textNoteType.Duplicate("df--wenziaadasd");

                                }

                                TextNote qSDeTea = null;

                                TextNote qFDeTea7 = null;

                                qSDeTea = TextNote.Create(Doc, Doc.ActiveView.Id, q1StartPointTea, spece, textNoteTypew.Id);

                                qSDeTea.Symbol.LookupParameter("显示边框").Set(0);

                                qSDeTea.Symbol.LookupParameter("背景").Set(1);

                                JtElement.GetParameter(qSDeTea.Symbol, "颜色").Set(16777215);

                                qFDeTea7 = TextNote.Create(Doc, Doc.ActiveView.Id, pointQSeTea, spece, textNoteTypew.Id);

                                qFDeTea7.Symbol.LookupParameter("显示边框").Set(0);

                                qFDeTea7.Symbol.LookupParameter("背景").Set(1);

                                JtElement.GetParameter(qFDeTea7.Symbol, "颜色").Set(16777215);

                                Line startTextAxis = Line.CreateBound(q1StartPointTea, JtXYZ.GetExtendPoint(q1StartPointTea, XYZ.BasisZ, 1));

                                Line secondTextAxis = Line.CreateBound(pointQSeTea, JtXYZ.GetExtendPoint(pointQSeTea, XYZ.BasisZ, 1));

                                ElementTransformUtils.RotateElement(Doc, qSDeTea.Id, startTextAxis, JtUnitConversion.AngleToRadian(rotation));

                                ElementTransformUtils.RotateElement(Doc, qFDeTea7.Id, secondTextAxis, JtUnitConversion.AngleToRadian(rotation));

                                Doc.Create.NewFamilyInstance(lineQd.GetEndPoint(1), pipeExtendWaveLineFamilySymbol, Doc.ActiveView);

                                Doc.Create.NewFamilyInstance(lineFd1.GetEndPoint(1), pipeExtendWaveLineFamilySymbol, Doc.ActiveView);

                                ElementTransformUtils.RotateElement(Doc, fandsTEFamilyInstance.Id, Line.CreateBound(q1StartIllustrationPointP, JtXYZ.GetExtendPoint(q1StartIllustrationPointP, XYZ.BasisZ, 1)), JtUnitConversion.AngleToRadian(rotation));

                                ElementTransformUtils.RotateElement(Doc, fandsPEFamilyInstance.Id, Line.CreateBound(q1EndIllustrationPointP, JtXYZ.GetExtendPoint(q1EndIllustrationPointP, XYZ.BasisZ, 1)), JtUnitConversion.AngleToRadian(rotation));

                                XYZ line1PublicTea = null;

                                XYZ line2PTeaublicTea = null;

                                // Hydrant symbols for this column follow the same first-group
                                // rule, using this column's butterfly positions.
                                if (firefightingCabinetCoordinate.Count > 0 && firefightingCabinetCoordinate.First().Value.Count > 2)

                                {

                                    foreach (KeyValuePair<double, List<FamilyInstance>> xyz in firefightingCabinetCoordinate)

                                    {

                                        line1PublicTea = new XYZ(q1EndIllustrationPointP.X, xyz.Key + JtUnitConversion.MmToFoot(1100), q1EndIllustrationPointP.Z);

                                        line2PTeaublicTea = new XYZ(q1StartIllustrationPointP.X, xyz.Key + JtUnitConversion.MmToFoot(1100), q1StartIllustrationPointP.Z);

                                        Doc.Create.NewFamilyInstance(line1PublicTea, fireHoseFamilySymbol, Doc.ActiveView);

                                        Doc.Create.NewFamilyInstance(line2PTeaublicTea, fireHoseFamilySymbol, Doc.ActiveView);

                                    }

                                }

                                else

                                {

                                    foreach (KeyValuePair<double, List<FamilyInstance>> xyz in firefightingCabinetCoordinate)

                                    {

                                        line1PublicTea = new XYZ(q1EndIllustrationPointP.X, xyz.Key + JtUnitConversion.MmToFoot(1100), q1EndIllustrationPointP.Z);

                                        Doc.Create.NewFamilyInstance(line1PublicTea, fireHoseFamilySymbol, Doc.ActiveView);

                                    }

                                }

                            }

                            tg12.Commit();

                        }

                        break;

                    }

                }

                // The split-level layout replaces the normal one completely.
                return;

            }

            // Normal layout: one column per fire valve, each stepping 12 units along X.
            foreach (FamilyInstance valveInstance in firstConnectorConnectorPipeList)

            {

                // The normal layout steps i by 12 per column. Example: i going from 0 to 12 gives
                // x = −79 + 12 × 0.65617 ≈ −71.13 ft, and the next column sits about 7.87 ft
                // further along X.
                i += 12;

                double x = -79 + i * JtUnitConversion.MmToFoot(200);

                var connector = valveInstance.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList().First();

                var pipes = CommonUtil.MainGetConnectorPipe(connector, new List<ParentPipe>());

                // levelResult on the next line is fetched again for every valve. Here it sets both
                // the height cut-off for vertical pipes and the tee height in two of the branches.
                Line line = null;

                //获取顶层

                Level levelResult = ObnoRex.RevitCommon.ExpansionModule.JtFilter.GetElementsByClassAndCategory<Level>(Doc, BuiltInCategory.INVALID).OrderByDescending(z => z.Elevation).ToList()[1];

                var initialNumber = 0;

                var originPoint = valveInstance.GetPoint();

                originPoint = new XYZ(x, originPoint.Z, originPoint.Y);

                var lines = new List<Pipe>();

                foreach (var parentPipe in pipes)

                {

                    if ((parentPipe.Element is Pipe pipe))

                    {

                        if (JtXYZ.IsVectorsEqual(JtXYZ.GetNormal(pipe.GetCurve().GetLine().Direction), XYZ.BasisZ, false, 0.01))

                        {

                            if (initialNumber == 0)

                            {

                                line = pipe.GetCurve().GetLine();

                                initialNumber++;

                            }

                            else

                            {

                                // Besides the reference riser, only vertical pipes whose evaluated
                                // Z lies below 500 mm under the second-highest level count. Pipes
                                // near the top therefore do not mark the riser as continuing.
                                if (JtCurve.GetEvaluate(pipe.GetCurve().GetLine()).Z < levelResult.Elevation - JtUnitConversion.MmToFoot(500))

                                {

                                    // Example: with the second-highest level at 60 ft, the cut-off
                                    // is 60 − 1.640 = 58.36 ft. A vertical pipe evaluated at 59 ft
                                    // is dropped, and one at 40 ft is kept.
                                    lines.Add(pipe);

                                }

                            }

                        }

                    }

                }

                lines = lines.OrderBy(z => JtCurve.GetEvaluate(z.GetCurve().GetLine()).Z).ToList();

                var get = false;

                foreach (Pipe lineShow in lines)

                {

                    // firstFloorLevel gives the lower bound and the cut-off above gives the upper
                    // bound. Only pipes between them can mark this riser as continuing.
                    if (JtCurve.GetEvaluate(lineShow.GetCurve().GetLine()).Z > firstFloorLevel.Elevation)

                    {

                        if (JtXYZ.IsEqual(JtCurve.GetEvaluate(line).UniteZ(0), JtCurve.GetEvaluate(lineShow.GetCurve().GetLine()).UniteZ(0), 0.001))

                        {

                            get = true;

                            break;

                        }

                    }

                }

                // In the normal layout this list gathers one column's network instances. It is
                // unrelated to the split-level offset group that shares its name.
                var illustrateFamilyInstances = new List<FamilyInstance>();

                var firefightingCabinetFamilyInstances = new List<ElementId>();

                var firefightingCabinetPipe = new List<Pipe>();

                var lineIds = new List<ElementId>();

                // Each valve column commits in its own transaction, as in the split-level branch.
                using (Transaction tg11 = new Transaction(Doc, "创建系统图"))

                {

                    tg11.Start();

                    if (get)

                    {

                        bool check = true;

                        foreach (ParentPipe pipe in pipes)

                        {

                            if ((pipe.Element is FamilyInstance instance))

                            {

                                if (!(firefightingCabinetFamilyInstances.Contains(instance.Id)))

                                {

                                    firefightingCabinetFamilyInstances.Add(instance.Id);

                                }

                            }

                            if (pipe.Element is Pipe linePipe)

                            {

                                if (JtXYZ.GetNormal(JtCurve.GetLine(linePipe.GetCurve()).Direction).Z == 0)

                                {

                                    if (!(lineIds.Contains(linePipe.Id)))

                                    {

                                        lineIds.Add(linePipe.Id);

                                    }

                                }

                            }

                        }

                        foreach (ElementId elementId in lineIds)

                        {

                            firefightingCabinetPipe.Add(Doc.GetElement(elementId) as Pipe);

                        }

                        firefightingCabinetPipe = firefightingCabinetPipe.OrderByDescending(z => JtCurve.GetEvaluate(JtCurve.GetLine(z.GetCurve())).Z).ToList();

                        foreach (ElementId elementId in firefightingCabinetFamilyInstances)

                        {

                            var firefightingCabinetFamilyInstance = Doc.GetElement(elementId) as FamilyInstance;

                            if ((firefightingCabinetFamilyInstance.Symbol).FamilyName.Equals("试验消火栓"))

                            {

                                check = false;

                            }

                            illustrateFamilyInstances.Add(firefightingCabinetFamilyInstance);

                        }

                        var firefightingCabinetCoordinate = new Dictionary<double, List<FamilyInstance>>();

                        FamilyInstance fandsTEFamilyInstance = null;

                        FamilyInstance fandsPEFamilyInstance = null;

                        XYZ q1StartIllustrationPointP = null;

                        XYZ q1EndIllustrationPointP = null;

                        Line lineQd = null;

                        Line lineEd = null;

                        Line lineFd1 = null;

                        if (check)

                        {

                            foreach (FamilyInstance familyInstance in illustrateFamilyInstances)

                            {

                                if ((familyInstance.Symbol).FamilyName.Contains("消防柜"))

                                {

                                    var level = Doc.GetElement(familyInstance.LevelId) as Level;

                                    var levelElevation = level.Elevation;

                                    if (firefightingCabinetCoordinate.ContainsKey(levelElevation))

                                    {

                                        firefightingCabinetCoordinate[levelElevation].Add(familyInstance);

                                    }

                                    else

                                    {

                                        firefightingCabinetCoordinate.Add(levelElevation, new List<FamilyInstance>() { familyInstance });

                                    }

                                }

                            }

                            //三通坐标

                            var pianyiP = new XYZ(originPoint.X, originPoint.Y - JtUnitConversion.MmToFoot(200), originPoint.Z);

                            //基准点

                            var mPointP = new XYZ(originPoint.X, 0 - JtUnitConversion.MmToFoot(400), originPoint.Z);

                            //加压水泵接合器

                            var plierPointP = JtXYZ.GetExtendPoint(pianyiP, new XYZ(1, 0, 0), 2.5);

                            // The normal layout uses a 2.5 ft horizontal run, about 762 mm.
                            var plierLocationPointP = new XYZ(plierPointP.X, 0 - JtUnitConversion.MmToFoot(400), plierPointP.Z);

                            // Example: a valve at 30 ft gives pianyiP at 29.344 ft and plierPointP
                            // 2.5 ft to +X. lineFd1 then drops 29.344 + 1.312 = 30.656 ft, about
                            // 9344 mm.
                            lineQd = Line.CreateBound(originPoint, mPointP);

                            lineEd = Line.CreateBound(pianyiP, plierPointP);

                            lineFd1 = Line.CreateBound(plierPointP, plierLocationPointP);

                            //水平标注

                            //蝶阀1坐标

                            q1StartIllustrationPointP = new XYZ(pianyiP.X, pianyiP.Y - JtUnitConversion.MmToFoot(150), pianyiP.Z);

                            //蝶阀2坐标

                            q1EndIllustrationPointP = new XYZ(plierPointP.X, pianyiP.Y - JtUnitConversion.MmToFoot(150), plierPointP.Z);

                            JtDetailCurve.SetLineColor((Doc.Create.NewDetailCurve(Doc.ActiveView, lineQd)), Doc, "fire", new Color(255, 0, 0), OverrideGraphicSettingWhetherOrNot.No);

                            JtDetailCurve.SetLineColor((Doc.Create.NewDetailCurve(Doc.ActiveView, lineEd)), Doc, "fire", new Color(255, 0, 0), OverrideGraphicSettingWhetherOrNot.No);

                            JtDetailCurve.SetLineColor((Doc.Create.NewDetailCurve(Doc.ActiveView, lineFd1)), Doc, "fire", new Color(255, 0, 0), OverrideGraphicSettingWhetherOrNot.No);

                            Doc.Create.NewFamilyInstance(originPoint, threeWayFamilySymbol, Doc.ActiveView);

                            fandsTEFamilyInstance = Doc.Create.NewFamilyInstance(q1StartIllustrationPointP, butterflyValveFamilySymbol, Doc.ActiveView);

                            fandsPEFamilyInstance = Doc.Create.NewFamilyInstance(q1EndIllustrationPointP, butterflyValveFamilySymbol, Doc.ActiveView);

                        }

                        else

                        {

                            foreach (FamilyInstance familyInstance in illustrateFamilyInstances)

                            {

                                if ((familyInstance.Symbol).FamilyName.Contains("消防柜"))

                                {

                                    var level = Doc.GetElement(familyInstance.LevelId) as Level;

                                    var levelElevation = level.Elevation;

                                    if (firefightingCabinetCoordinate.ContainsKey(levelElevation))

                                    {

                                        firefightingCabinetCoordinate[levelElevation].Add(familyInstance);

                                    }

                                    else

                                    {

                                        firefightingCabinetCoordinate.Add(levelElevation, new List<FamilyInstance>() { familyInstance });

                                    }

                                }

                            }

                            //三通坐标

                            var pianyiP = new XYZ(originPoint.X, levelResult.Elevation - JtUnitConversion.MmToFoot(500), originPoint.Z);

                            //基准点

                            var mPointP = new XYZ(originPoint.X, 0 - JtUnitConversion.MmToFoot(400), originPoint.Z);

                            //加压水泵接合器

                            var plierPointP = JtXYZ.GetExtendPoint(pianyiP, new XYZ(1, 0, 0), 2.5);

                            // In this branch the far drop starts 500 mm under the second-highest
                            // level, 2.5 ft right of the riser.
                            var plierLocationPointP = new XYZ(plierPointP.X, 0 - JtUnitConversion.MmToFoot(400), plierPointP.Z);

                            lineQd = Line.CreateBound(originPoint, mPointP);

                            lineEd = Line.CreateBound(pianyiP, plierPointP);

                            lineFd1 = Line.CreateBound(plierPointP, plierLocationPointP);

                            //水平标注

                            //蝶阀1坐标

                            q1StartIllustrationPointP = new XYZ(pianyiP.X, pianyiP.Y - JtUnitConversion.MmToFoot(150), pianyiP.Z);

                            //蝶阀2坐标

                            q1EndIllustrationPointP = new XYZ(plierPointP.X, pianyiP.Y - JtUnitConversion.MmToFoot(150), plierPointP.Z);

                            JtDetailCurve.SetLineColor((Doc.Create.NewDetailCurve(Doc.ActiveView, lineQd)), Doc, "fire", new Color(255, 0, 0), OverrideGraphicSettingWhetherOrNot.No);

                            JtDetailCurve.SetLineColor((Doc.Create.NewDetailCurve(Doc.ActiveView, lineEd)), Doc, "fire", new Color(255, 0, 0), OverrideGraphicSettingWhetherOrNot.No);

                            JtDetailCurve.SetLineColor((Doc.Create.NewDetailCurve(Doc.ActiveView, lineFd1)), Doc, "fire", new Color(255, 0, 0), OverrideGraphicSettingWhetherOrNot.No);

                            Doc.Create.NewFamilyInstance(originPoint, threeWayFamilySymbol, Doc.ActiveView);

                            fandsTEFamilyInstance = Doc.Create.NewFamilyInstance(q1StartIllustrationPointP, butterflyValveFamilySymbol, Doc.ActiveView);

                            fandsPEFamilyInstance = Doc.Create.NewFamilyInstance(q1EndIllustrationPointP, butterflyValveFamilySymbol, Doc.ActiveView);

                            //消火栓坐标

                            XYZ zdpqfPointP = null;

                            //压力表坐标

                            XYZ xssPointP = null;

                            //泄水阀坐标

                            XYZ qPointP = null;

                            zdpqfPointP = JtXYZ.GetExtendPoint(originPoint, new XYZ(0, -1, 0), JtUnitConversion.MmToFoot(900));

                            xssPointP = JtXYZ.GetExtendPoint(zdpqfPointP, new XYZ(0, -1, 0), JtUnitConversion.MmToFoot(900));

                            qPointP = JtXYZ.GetExtendPoint(xssPointP, new XYZ(0, -1, 0), JtUnitConversion.MmToFoot(300));

                            Doc.Create.NewFamilyInstance(zdpqfPointP, fireHoseFamilySymbol, Doc.ActiveView);

                            Doc.Create.NewFamilyInstance(xssPointP, pressureGageFamilySymbol, Doc.ActiveView);

                            Doc.Create.NewFamilyInstance(qPointP, bleedValveFamilySymbol, Doc.ActiveView);

                        }

                        var spece = "DN100";

                        // Example without a test hydrant: a valve at 40 ft gives lineFd1 from
                        // 39.344 down to −1.312 ft, which is 40.656 ft or about 12392 mm.
                        // illustrateNumber = floor(4.96) − 1 = 3.
                        var illustrateNumber = Math.Floor(JtUnitConversion.FootToMm(lineFd1.Length) / 2500) - 1;

                        var rotation = 90;

                        for (int index = 1; index <= illustrateNumber; index++)

                        {

                            var text = "XHS";

                            var nearHydrantPointP = JtXYZ.GetExtendPoint(lineQd.GetEndPoint(1), new XYZ(0, 1, 0), JtUnitConversion.MmToFoot(2500) * index);

                            nearHydrantPointP = JtXYZ.GetExtendPoint(nearHydrantPointP, new XYZ(-1, 0, 0), JtUnitConversion.MmToFoot(100));

                            var plierptNearHydrantPointP = JtXYZ.GetExtendPoint(lineFd1.GetEndPoint(1), new XYZ(0, 1, 0), JtUnitConversion.MmToFoot(2500) * index);

                            plierptNearHydrantPointP = JtXYZ.GetExtendPoint(plierptNearHydrantPointP, new XYZ(-1, 0, 0), JtUnitConversion.MmToFoot(100));

                            TextNote thbzqlptSTea = null;

                            TextNote thbzqlptSTea1 = null;

                            thbzqlptSTea = TextNote.Create(Doc, Doc.ActiveView.Id, nearHydrantPointP, text, textNoteType.Id);

                            thbzqlptSTea.Symbol.LookupParameter("显示边框").Set(0);

                            thbzqlptSTea.Symbol.LookupParameter("背景").Set(1);

                            JtElement.GetParameter(thbzqlptSTea.Symbol, "颜色").Set(225);

                            thbzqlptSTea1 = TextNote.Create(Doc, Doc.ActiveView.Id, plierptNearHydrantPointP, text, textNoteType.Id);

                            thbzqlptSTea1.Symbol.LookupParameter("显示边框").Set(0);

                            thbzqlptSTea1.Symbol.LookupParameter("背景").Set(1);

                            JtElement.GetParameter(thbzqlptSTea1.Symbol, "颜色").Set(225);

                            Line xnjbzLine = Line.CreateBound(nearHydrantPointP, JtXYZ.GetExtendPoint(nearHydrantPointP, XYZ.BasisZ, 1));

                            Line xnjbzLineSeTF = Line.CreateBound(plierptNearHydrantPointP, JtXYZ.GetExtendPoint(plierptNearHydrantPointP, XYZ.BasisZ, 1));

                            ElementTransformUtils.RotateElement(Doc, thbzqlptSTea.Id, xnjbzLine, JtUnitConversion.AngleToRadian(rotation));

                            ElementTransformUtils.RotateElement(Doc, thbzqlptSTea1.Id, xnjbzLineSeTF, JtUnitConversion.AngleToRadian(rotation));

                        }

                        var q1StartPointTea = JtCurve.GetEvaluate(lineQd);

                        var pointQSeTea = JtCurve.GetEvaluate(lineFd1);

                        ElementType textNoteTypew = null;

                        // Same find-or-duplicate step as in the split-level branch. Both layouts
                        // share one DN100 type through its name.
                        textNoteTypew = JtFilter.GetElementsByClassAndCategory<ElementType>(Doc, BuiltInCategory.INVALID).Where(z => z.Name.Equals("df--wenziaadasd")).FirstOrDefault();

                        if (textNoteTypew == null)

                        {

                            textNoteTypew = textNoteType.Duplicate("df--wenziaadasd");

                        }

                        TextNote qSDeTea = null;

                        TextNote qFDeTea7 = null;

                        qSDeTea = TextNote.Create(Doc, Doc.ActiveView.Id, q1StartPointTea, spece, textNoteTypew.Id);

                        qSDeTea.Symbol.LookupParameter("显示边框").Set(0);

                        qSDeTea.Symbol.LookupParameter("背景").Set(1);

                        JtElement.GetParameter(qSDeTea.Symbol, "颜色").Set(16777215);

                        qFDeTea7 = TextNote.Create(Doc, Doc.ActiveView.Id, pointQSeTea, spece, textNoteTypew.Id);

                        qFDeTea7.Symbol.LookupParameter("显示边框").Set(0);

                        qFDeTea7.Symbol.LookupParameter("背景").Set(1);

                        JtElement.GetParameter(qFDeTea7.Symbol, "颜色").Set(16777215);

                        Line startTextAxis = Line.CreateBound(q1StartPointTea, JtXYZ.GetExtendPoint(q1StartPointTea, XYZ.BasisZ, 1));

                        Line secondTextAxis = Line.CreateBound(pointQSeTea, JtXYZ.GetExtendPoint(pointQSeTea, XYZ.BasisZ, 1));

                        ElementTransformUtils.RotateElement(Doc, qSDeTea.Id, startTextAxis, JtUnitConversion.AngleToRadian(rotation));

                        ElementTransformUtils.RotateElement(Doc, qFDeTea7.Id, secondTextAxis, JtUnitConversion.AngleToRadian(rotation));

                        Doc.Create.NewFamilyInstance(lineQd.GetEndPoint(1), pipeExtendWaveLineFamilySymbol, Doc.ActiveView);

                        Doc.Create.NewFamilyInstance(lineFd1.GetEndPoint(1), pipeExtendWaveLineFamilySymbol, Doc.ActiveView);

                        ElementTransformUtils.RotateElement(Doc, fandsTEFamilyInstance.Id, Line.CreateBound(q1StartIllustrationPointP, JtXYZ.GetExtendPoint(q1StartIllustrationPointP, XYZ.BasisZ, 1)), JtUnitConversion.AngleToRadian(rotation));

                        ElementTransformUtils.RotateElement(Doc, fandsPEFamilyInstance.Id, Line.CreateBound(q1EndIllustrationPointP, JtXYZ.GetExtendPoint(q1EndIllustrationPointP, XYZ.BasisZ, 1)), JtUnitConversion.AngleToRadian(rotation));

                        XYZ line1PublicTea = null;

                        XYZ line2PTeaublicTea = null;

                        if (firefightingCabinetCoordinate.Count > 0 && firefightingCabinetCoordinate.First().Value.Count > 2)

                        {

                            foreach (KeyValuePair<double, List<FamilyInstance>> xyz in firefightingCabinetCoordinate)

                            {

                                line1PublicTea = new XYZ(q1EndIllustrationPointP.X, xyz.Key + JtUnitConversion.MmToFoot(1100), q1EndIllustrationPointP.Z);

                                line2PTeaublicTea = new XYZ(q1StartIllustrationPointP.X, xyz.Key + JtUnitConversion.MmToFoot(1100), q1StartIllustrationPointP.Z);

                                Doc.Create.NewFamilyInstance(line1PublicTea, fireHoseFamilySymbol, Doc.ActiveView);

                                Doc.Create.NewFamilyInstance(line2PTeaublicTea, fireHoseFamilySymbol, Doc.ActiveView);

                            }

                        }

                        else

                        {

                            foreach (KeyValuePair<double, List<FamilyInstance>> xyz in firefightingCabinetCoordinate)

                            {

                                line1PublicTea = new XYZ(q1EndIllustrationPointP.X, xyz.Key + JtUnitConversion.MmToFoot(1100), q1EndIllustrationPointP.Z);

                                Doc.Create.NewFamilyInstance(line1PublicTea, fireHoseFamilySymbol, Doc.ActiveView);

                            }

                        }

                    }

                    else

                    {

                        // No-continuation branch of the normal layout. The geometry matches the
                        // split-level version: riser to the tee, a 2 ft stub, a 5 ft run and two
                        // drops to −400 mm.
                        foreach (ParentPipe pipe in pipes)

                        {

                            if ((pipe.Element is FamilyInstance instance))

                            {

                                if (!(firefightingCabinetFamilyInstances.Contains(instance.Id)))

                                {

                                    firefightingCabinetFamilyInstances.Add(instance.Id);

                                }

                            }

                            if (pipe.Element is Pipe linePipe)

                            {

                                if (JtXYZ.GetNormal(JtCurve.GetLine(linePipe.GetCurve()).Direction).Z == 0)

                                {

                                    if (!(lineIds.Contains(linePipe.Id)))

                                    {

                                        lineIds.Add(linePipe.Id);

                                    }

                                }

                            }

                        }

                        foreach (ElementId elementId in lineIds)

                        {

                            firefightingCabinetPipe.Add(Doc.GetElement(elementId) as Pipe);

                        }

                        firefightingCabinetPipe = firefightingCabinetPipe.OrderByDescending(z => JtCurve.GetEvaluate(JtCurve.GetLine(z.GetCurve())).Z).ToList();

                        foreach (ElementId elementId in firefightingCabinetFamilyInstances)

                        {

                            var firefightingCabinetFamilyInstance = Doc.GetElement(elementId) as FamilyInstance;

                            illustrateFamilyInstances.Add(firefightingCabinetFamilyInstance);

                        }

                        var firefightingCabinetCoordinate = new Dictionary<double, List<FamilyInstance>>();

                        foreach (FamilyInstance familyInstance in illustrateFamilyInstances)

                        {

                            if ((familyInstance.Symbol).FamilyName.Contains("消防柜"))

                            {

                                var level = Doc.GetElement(familyInstance.LevelId) as Level;

                                var levelElevation = level.Elevation;

                                if (firefightingCabinetCoordinate.ContainsKey(levelElevation))

                                {

                                    firefightingCabinetCoordinate[levelElevation].Add(familyInstance);

                                }

                                else

                                {

                                    firefightingCabinetCoordinate.Add(levelElevation, new List<FamilyInstance>() { familyInstance });

                                }

                            }

                        }

                        XYZ pointP1 = null;

                        XYZ pointP2 = null;

                        // Example: a second-highest level at 60 ft puts pianyiP at 58.36 ft. The
                        // two junctions lie 2 ft and 7 ft to +X at that height.
                        var pianyiP = new XYZ(originPoint.X, levelResult.Elevation - JtUnitConversion.MmToFoot(500), originPoint.Z);

                        //水泵接合器下方上下标注

                        var q1StartIllustrationPointP = JtXYZ.GetExtendPoint(pianyiP, new XYZ(1, 0, 0), 2);

                        var q1StartIllustrationPointTeaFd = new XYZ(q1StartIllustrationPointP.X, -JtUnitConversion.MmToFoot(400), q1StartIllustrationPointP.Z);

                        var q1EndIllustrationPointP = JtXYZ.GetExtendPoint(q1StartIllustrationPointP, new XYZ(1, 0, 0), 5);

                        //加压水泵接合器

                        var plierptNearHydrantPointTea = new XYZ(q1EndIllustrationPointP.X, -JtUnitConversion.MmToFoot(400), q1EndIllustrationPointP.Z);

                        // lineQd joins the valve point to the tee height. It points up or down
                        // depending on which of the two is higher.
                        var lineQd = Line.CreateBound(originPoint, pianyiP);

                        var lineEd = Line.CreateBound(pianyiP, q1StartIllustrationPointP);

                        var lineFd1 = Line.CreateBound(q1StartIllustrationPointP, q1EndIllustrationPointP);

                        var lineGd = Line.CreateBound(q1StartIllustrationPointP, q1StartIllustrationPointTeaFd);

                        var lineHead = Line.CreateBound(q1EndIllustrationPointP, plierptNearHydrantPointTea);

                        JtDetailCurve.SetLineColor((Doc.Create.NewDetailCurve(Doc.ActiveView, lineQd)), Doc, "fire", new Color(255, 0, 0), OverrideGraphicSettingWhetherOrNot.No);

                        JtDetailCurve.SetLineColor((Doc.Create.NewDetailCurve(Doc.ActiveView, lineEd)), Doc, "fire", new Color(255, 0, 0), OverrideGraphicSettingWhetherOrNot.No);

                        JtDetailCurve.SetLineColor((Doc.Create.NewDetailCurve(Doc.ActiveView, lineFd1)), Doc, "fire", new Color(255, 0, 0), OverrideGraphicSettingWhetherOrNot.No);

                        JtDetailCurve.SetLineColor((Doc.Create.NewDetailCurve(Doc.ActiveView, lineGd)), Doc, "fire", new Color(255, 0, 0), OverrideGraphicSettingWhetherOrNot.No);

                        JtDetailCurve.SetLineColor((Doc.Create.NewDetailCurve(Doc.ActiveView, lineHead)), Doc, "fire", new Color(255, 0, 0), OverrideGraphicSettingWhetherOrNot.No);

                        Doc.Create.NewFamilyInstance(originPoint, threeWayFamilySymbol, Doc.ActiveView);

                        Doc.Create.NewFamilyInstance(lineHead.GetEndPoint(1), pipeExtendWaveLineFamilySymbol, Doc.ActiveView);

                        Doc.Create.NewFamilyInstance(lineGd.GetEndPoint(1), pipeExtendWaveLineFamilySymbol, Doc.ActiveView);

                        Doc.Create.NewFamilyInstance(JtXYZ.GetExtendPoint(originPoint, new XYZ(0, -1, 0), JtUnitConversion.MmToFoot(500)), fireHoseFamilySymbol, Doc.ActiveView);

                        Doc.Create.NewFamilyInstance(JtXYZ.GetExtendPoint(originPoint, new XYZ(0, -1, 0), JtUnitConversion.MmToFoot(1500)), pressureGageFamilySymbol, Doc.ActiveView);

                        Doc.Create.NewFamilyInstance(JtXYZ.GetExtendPoint(originPoint, new XYZ(0, -1, 0), JtUnitConversion.MmToFoot(1800)), bleedValveFamilySymbol, Doc.ActiveView);

                        var rotation = 90;

                        pointP1 = JtXYZ.GetExtendPoint(q1StartIllustrationPointP, new XYZ(0, -1, 0), JtUnitConversion.MmToFoot(150));

                        pointP2 = JtXYZ.GetExtendPoint(q1EndIllustrationPointP, new XYZ(0, -1, 0), JtUnitConversion.MmToFoot(150));

                        // fandsSFamilyInstance sits at pointP1 under the first junction and
                        // fandsTEFamilyInstance at pointP2 under the second.
                        var fandsSFamilyInstance = Doc.Create.NewFamilyInstance(pointP1, butterflyValveFamilySymbol, Doc.ActiveView);

                        var fandsTEFamilyInstance = Doc.Create.NewFamilyInstance(pointP2, butterflyValveFamilySymbol, Doc.ActiveView);

                        // The rotation axis is rebuilt from q1Start/q1End offset by 150 mm, so it
                        // passes through the same points as pointP1 and pointP2.
                        ElementTransformUtils.RotateElement(Doc, fandsSFamilyInstance.Id, Line.CreateBound(JtXYZ.GetExtendPoint(q1StartIllustrationPointP, new XYZ(0, -1, 0), JtUnitConversion.MmToFoot(150)), JtXYZ.GetExtendPoint(JtXYZ.GetExtendPoint(q1StartIllustrationPointP, new XYZ(0, -1, 0), JtUnitConversion.MmToFoot(150)), XYZ.BasisZ, 1)), JtUnitConversion.AngleToRadian(rotation));

                        ElementTransformUtils.RotateElement(Doc, fandsTEFamilyInstance.Id, Line.CreateBound(JtXYZ.GetExtendPoint(q1EndIllustrationPointP, new XYZ(0, -1, 0), JtUnitConversion.MmToFoot(150)), JtXYZ.GetExtendPoint(JtXYZ.GetExtendPoint(q1EndIllustrationPointP, new XYZ(0, -1, 0), JtUnitConversion.MmToFoot(150)), XYZ.BasisZ, 1)), JtUnitConversion.AngleToRadian(rotation));

                        if (firefightingCabinetCoordinate.Count > 0 && firefightingCabinetCoordinate.First().Value.Count > 2)

                        {

                            foreach (KeyValuePair<double, List<FamilyInstance>> xyz in firefightingCabinetCoordinate)

                            {

                                // Here the hydrant symbols are placed on the X of the right-hand
                                // drop and of the left valve, rather than on the butterfly valve
                                // points used in the split-level path.
                                pointP1 = new XYZ(plierptNearHydrantPointTea.X, xyz.Key + JtUnitConversion.MmToFoot(1100), plierptNearHydrantPointTea.Z);

                                pointP2 = new XYZ(q1StartIllustrationPointP.X, xyz.Key + JtUnitConversion.MmToFoot(1100), q1StartIllustrationPointP.Z);

                                // pointP1 and pointP2 are reused here as hydrant positions. After
                                // this loop they no longer hold the butterfly positions.
                                var PtFamilyInstance = Doc.Create.NewFamilyInstance(pointP1, fireHoseFamilySymbol, Doc.ActiveView);

                                var PcFamilyInstance = Doc.Create.NewFamilyInstance(pointP2, fireHoseFamilySymbol, Doc.ActiveView);

                            }

                        }

                        else

                        {

                            // Single-symbol case: one hydrant per cabinet floor, on the X of the
                            // right-hand drop.
                            foreach (KeyValuePair<double, List<FamilyInstance>> xyz in firefightingCabinetCoordinate)

                            {

                                pointP1 = new XYZ(plierptNearHydrantPointTea.X, xyz.Key + JtUnitConversion.MmToFoot(1100), plierptNearHydrantPointTea.Z);

                                var PtFamilyInstance = Doc.Create.NewFamilyInstance(pointP1, fireHoseFamilySymbol, Doc.ActiveView);

                            }

                        }

                        var spece = "DN100";

                        // Example: a second-highest level at 45 ft puts the tee at 43.360 ft.
                        // lineGd then measures 44.672 ft, about 13616 mm, so illustrateNumber =
                        // floor(5.45) − 1 = 4 label pairs.
                        var illustrateNumber = Math.Floor(JtUnitConversion.FootToMm(lineGd.Length) / 2500) - 1;

                        for (int index = 1; index <= illustrateNumber; index++)

                        {

                            var text = "XHS";

                            var nearHydrantPointP = JtXYZ.GetExtendPoint(lineHead.GetEndPoint(1), new XYZ(0, 1, 0), JtUnitConversion.MmToFoot(2500) * index);

                            nearHydrantPointP = JtXYZ.GetExtendPoint(nearHydrantPointP, new XYZ(-1, 0, 0), JtUnitConversion.MmToFoot(100));

                            var plierptNearHydrantPointP = JtXYZ.GetExtendPoint(lineGd.GetEndPoint(1), new XYZ(0, 1, 0), JtUnitConversion.MmToFoot(2500) * index);

                            plierptNearHydrantPointP = JtXYZ.GetExtendPoint(plierptNearHydrantPointP, new XYZ(-1, 0, 0), JtUnitConversion.MmToFoot(100));

                            TextNote q1StartSeTxtTea = null;

                            TextNote q1EndSeTxtTea9 = null;

                            q1StartSeTxtTea = TextNote.Create(Doc, Doc.ActiveView.Id, nearHydrantPointP, text, textNoteType.Id);

                            q1StartSeTxtTea.Symbol.LookupParameter("显示边框").Set(0);

                            q1StartSeTxtTea.Symbol.LookupParameter("背景").Set(1);

                            JtElement.GetParameter(q1StartSeTxtTea.Symbol, "颜色").Set(225);

                            q1EndSeTxtTea9 = TextNote.Create(Doc, Doc.ActiveView.Id, plierptNearHydrantPointP, text, textNoteType.Id);

                            q1EndSeTxtTea9.Symbol.LookupParameter("显示边框").Set(0);

                            q1EndSeTxtTea9.Symbol.LookupParameter("背景").Set(1);

                            JtElement.GetParameter(q1EndSeTxtTea9.Symbol, "颜色").Set(225);

                            Line q1StartSeLineTea = Line.CreateBound(nearHydrantPointP, JtXYZ.GetExtendPoint(nearHydrantPointP, XYZ.BasisZ, 1));

                            Line q1EndSeLine = Line.CreateBound(plierptNearHydrantPointP, JtXYZ.GetExtendPoint(plierptNearHydrantPointP, XYZ.BasisZ, 1));

                            ElementTransformUtils.RotateElement(Doc, q1StartSeTxtTea.Id, q1StartSeLineTea, JtUnitConversion.AngleToRadian(rotation));

                            ElementTransformUtils.RotateElement(Doc, q1EndSeTxtTea9.Id, q1EndSeLine, JtUnitConversion.AngleToRadian(rotation));

                        }

                        // The DN100 notes mark the two drops at their evaluated points, as in the
                        // split-level no-continuation branch.
                        var q1StartPointTea = JtCurve.GetEvaluate(lineHead);

                        var q1EndPointTea = JtCurve.GetEvaluate(lineGd);

                        ElementType textNoteTypew = null;

                        textNoteTypew = JtFilter.GetElementsByClassAndCategory<ElementType>(Doc, BuiltInCategory.INVALID).Where(z => z.Name.Equals("df--wenziaadasd")).FirstOrDefault();

                        if (textNoteTypew == null)

                        {

                            textNoteTypew = textNoteType.Duplicate("df--wenziaadasd");

                        }

                        TextNote q1StartTxtTea = null;

                        TextNote q1EndTxtTea = null;

                        q1StartTxtTea = TextNote.Create(Doc, Doc.ActiveView.Id, q1StartPointTea, spece, textNoteTypew.Id);

                        q1StartTxtTea.Symbol.LookupParameter("显示边框").Set(0);

                        q1StartTxtTea.Symbol.LookupParameter("背景").Set(1);

                        JtElement.GetParameter(q1StartTxtTea.Symbol, "颜色").Set(16777215);

                        q1EndTxtTea = TextNote.Create(Doc, Doc.ActiveView.Id, q1EndPointTea, spece, textNoteTypew.Id);

                        q1EndTxtTea.Symbol.LookupParameter("显示边框").Set(0);

                        q1EndTxtTea.Symbol.LookupParameter("背景").Set(1);

                        JtElement.GetParameter(q1EndTxtTea.Symbol, "颜色").Set(16777215);

                        Line q1StartLineTea = Line.CreateBound(q1StartPointTea, JtXYZ.GetExtendPoint(q1StartPointTea, XYZ.BasisZ, 1));

                        Line q1EndLine = Line.CreateBound(q1EndPointTea, JtXYZ.GetExtendPoint(q1EndPointTea, XYZ.BasisZ, 1));

                        ElementTransformUtils.RotateElement(Doc, q1StartTxtTea.Id, q1StartLineTea, JtUnitConversion.AngleToRadian(rotation));

                        ElementTransformUtils.RotateElement(Doc, q1EndTxtTea.Id, q1EndLine, JtUnitConversion.AngleToRadian(rotation));

                    }

                    // Commit closes this valve's column. The next iteration opens a new
                    // transaction for the next valve.
                    tg11.Commit();

                }

            }

            #endregion

        }

    }

}
