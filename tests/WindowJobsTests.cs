using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    /// <summary>
    /// Annotation commands that open a window. WPF cannot load under Mono, so the command's
    /// DoWork, which builds the window, does not run here; the test does what it does before the
    /// window, then calls the work the window raises with the values the window hands on.
    /// </summary>
    public partial class WindowJobsTests
    {
        private static object Call(object o, string method, params object[] args) =>
            o.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);

        private static void Set(object o, string field, object value) =>
            o.GetType().GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);

        private static T[] All<T>(Document doc) where T : Element => new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>().ToArray();

        [Fact]
        public void WaterDistributionDrawsTheDiagramInACroppedCopyWithTitleAndLeader()
        {
            var (cmd, uidoc) = AddIn.StartUpToWindow("detail-diagrams.json", "WaterDistributionCmd", new XYZ(0, 90, 0), new XYZ(5, 95, 0));
            var doc = uidoc.Document;
            var shown = TaskDialog.Shown.Count;
            // DoWork loads the diagram family (already in this model), then copies the plan.
            Set(cmd, "familySymbol", doc.GetElement(new ElementId(151)));
            Call(cmd, "AddView");
            var view = uidoc.ActiveView;
            Assert.Equal("给水配水支管暗敷安装示意图", view.Name);
            Assert.Equal("给排水大样图", view.LookupParameter("子节点").AsString());
            var diagram = All<FamilyInstance>(doc).Single(i => i.OwnerViewId == view.Id);
            Assert.True(((LocationPoint)diagram.Location).Point.IsAlmostEqualTo(new XYZ(0, 100, 0)));
            Assert.True(view.CropBoxActive);
            Assert.Equal(100 - 1500 / 304.8 - 20, view.CropBox.Min.Y, 6);
            Assert.True(view.IsHidden(All<Wall>(doc).Single().Id));

            // The window's title button, then its leader window with two texts and two picks.
            Call(cmd, "LabelText");
            var title = All<FamilyInstance>(doc).Single(i => i.Name == "DF-图名标注");
            Assert.Equal("给水配水支管暗敷安装示意图", title.LookupParameter("图名").AsString());
            Set(cmd, "label1", "DN20 PP-R管");
            Set(cmd, "lable2", "暗敷于垫层内");
            Call(cmd, "LeadLabel");
            Assert.Equal(new[] { "DN20 PP-R管", "暗敷于垫层内" }, All<TextNote>(doc).Select(t => t.Text));
            var group = All<Group>(doc).Single();
            Assert.Equal("引线标注-" + group.Id, group.GroupType.Name);
            Assert.Equal(4, group.GetMemberIds().Count);
            Assert.Equal(shown, TaskDialog.Shown.Count);
        }

        [Theory]
        [InlineData("SprinkSystemCmd", 153, "喷淋系统末端试水装置详图")]
        [InlineData("NozzleSginCmd", 155, "地下直立型标准喷头安装示意图")]
        [InlineData("SolarDrainageCmd", 157, "太阳能给水原理图")]
        public void DetailDiagramCommandsPlaceTheirDiagramInTheirOwnViewWithALeader(string command, int symbol, string viewName)
        {
            var (cmd, uidoc) = AddIn.StartUpToWindow("detail-diagrams.json", command, new XYZ(490, 495, 0), new XYZ(495, 500, 0));
            var doc = uidoc.Document;
            Set(cmd, "familySymbol", doc.GetElement(new ElementId(symbol)));
            var shown = TaskDialog.Shown.Count;
            Call(cmd, "AddView");
            var view = uidoc.ActiveView;
            Assert.Equal(new string[0], TaskDialog.Shown.Skip(shown));
            Assert.Equal(viewName, view.Name);
            var diagram = All<FamilyInstance>(doc).Single(i => i.OwnerViewId == view.Id);
            Assert.True(((LocationPoint)diagram.Location).Point.IsAlmostEqualTo(new XYZ(500, 500, 0)));
            Assert.True(view.CropBoxActive);

            Set(cmd, "label1", "试水阀");
            Set(cmd, "lable2", "DN25");
            Call(cmd, "LeadLabel");
            Assert.Equal(new[] { "试水阀", "DN25" }, All<TextNote>(doc).Where(t => t.OwnerViewId == view.Id).Select(t => t.Text));
            Assert.Equal(4, All<Group>(doc).Single().GetMemberIds().Count);
        }

        [Fact]
        public void TubeWellPipeNamesLabelEachSupplyRiserAboveDn32AtItsWall()
        {
            var (cmd, uidoc) = AddIn.StartUpToWindow("tubewell-names.json", "TubeWellCmd");
            var doc = uidoc.Document;
            // DoWork loads the arrow and panel families and lists the valves before the window.
            Call(cmd, "LoadFamily");
            Call(cmd, "SelectValve");
            // The main window's pipe-name button.
            Call(cmd, "FigureAnnotation");

            var leader = All<DetailLine>(doc).Single();
            Assert.True(leader.GeometryCurve.GetEndPoint(0).IsAlmostEqualTo(new XYZ(500, 300, 0) / 304.8));
            Assert.True(leader.GeometryCurve.GetEndPoint(1).IsAlmostEqualTo(new XYZ(500, -200, 0) / 304.8));
            Assert.Equal("J1区给水", All<TextNote>(doc).Single().Text);
            Assert.Equal(new[] { "DF-右箭头", "DF-左箭头", "DF-温控面板" }, All<Family>(doc).Select(f => f.Name));
        }

        [Fact]
        public void TotalValveLeaderNamesThePipeTypeAndTheSlabLayers()
        {
            var (cmd, uidoc) = AddIn.StartUpToWindow("total-valve.json", "TotalValveCmd");
            var doc = uidoc.Document;
            var shown = TaskDialog.Shown.Count;
            // The window's leader button, in the section.
            Call(cmd, "LeadLabel");

            Assert.Equal(new string[0], TaskDialog.Shown.Skip(shown));
            Assert.Equal(new[] { "PP-R", "垫层", "结构层" }, All<TextNote>(doc).Select(t => t.Text));
            Assert.Equal(6, All<DetailLine>(doc).Count());
            Assert.All(All<TextNote>(doc), t => Assert.Equal(uidoc.ActiveView.Id, t.OwnerViewId));
        }

        [Fact]
        public void FireElevatorSetsThePumpLevelsFromTheSumpAndLabelsThePipesInTheSection()
        {
            var (cmd, uidoc) = AddIn.StartUpToWindow("fire-elevator.json", "FireElevatorCmd");
            var doc = uidoc.Document;
            var section = uidoc.ActiveView;
            // DoWork opens the lowest output plan and reads the sump before the window.
            Call(cmd, "Initialization");
            Assert.Equal("B1-给排水出图平面", uidoc.ActiveView.Name);
            var levels = new[] { "stopPumpHeight", "startPumpHeight", "policePumpHeight", "doubleStartHeight" }
                .Select(f => Math.Round((double)cmd.GetType().GetField(f).GetValue(cmd)));
            Assert.Equal(new[] { -5700.0, -5100, -5000, -4900 }, levels);

            // Back in the section, the window's pipe button labels each pipe longer than 400 mm.
            uidoc.ActiveView = section;
            Call(cmd, "TubeWark");
            Assert.Equal(new[] { "DN100", "DN100" }, All<TextNote>(doc).Select(t => t.Text));
        }

        [Fact]
        public void TubeWellInASectionRefusesPipeNamesButLabelsDiameters()
        {
            var (cmd, uidoc) = AddIn.StartUpToWindow("total-valve.json", "TubeWellCmd");
            var shown = TaskDialog.Shown.Count;
            Call(cmd, "FigureAnnotation");

            Assert.Equal(new[] { "提示: 当前视图不可进行管道名称标注" }, TaskDialog.Shown.Skip(shown));
            Assert.Empty(All<TextNote>(uidoc.Document));

            // The diameter button labels the supply pipes across the section, 100 mm above them.
            Call(cmd, "DiameterMarking");
            var text = All<TextNote>(uidoc.Document).Single();
            Assert.Equal("DN20", text.Text);
            Assert.True(text.Coord.IsAlmostEqualTo(new XYZ(300, 0, 20) / 304.8));
        }

        [Fact]
        public void WaterHeaterDimensionsTheRisersToTheWallAndTheTankBetweenTheSlabs()
        {
            var (cmd, uidoc) = AddIn.StartUpToWindow("water-heater.json", "WaterHeaterCmd");
            var doc = uidoc.Document;
            // DoWork keeps the plan it starts in; the window's dimension button then works in the section.
            Set(cmd, "view", doc.GetElement(new ElementId(103)));
            var shown = TaskDialog.Shown.Count;
            Call(cmd, "Dimensioning");

            Assert.Equal(new string[0], TaskDialog.Shown.Skip(shown));
            var dims = All<Dimension>(doc).ToList();
            Assert.Equal(2, dims.Count);
            // Wall face line, then the risers at 500 and 800 mm.
            Assert.Equal(new[] { 500.0, 300 }, Segments(dims[0]));
            // Slab top, tank bottom (2200), branch (2500), roof slab top (3000); the tank's left plane stands at its height.
            Assert.Equal(new[] { 2200.0, 200, 100, 500 }, Segments(dims[1]));
        }

        private static double[] Segments(Dimension d) => d.NumberOfSegments == 0
            ? new[] { Math.Round(d.Value.Value * 304.8) }
            : d.Segments.Cast<DimensionSegment>().Select(g => Math.Round(g.Value.Value * 304.8)).ToArray();
            /// <summary>What IndexLabelForm hands on: the selected kind and its text boxes.</summary>
        private static System.Dynamic.ExpandoObject IndexForm(object selected, string mapName, string method, string page = "", string number = "")
        {
            dynamic Box(string text) { dynamic b = new System.Dynamic.ExpandoObject(); b.Text = text; return b; }
            dynamic form = new System.Dynamic.ExpandoObject();
            dynamic list = new System.Dynamic.ExpandoObject();
            list.SelectedItem = selected;
            form.listview = list;
            form.Txt_MapName = Box(mapName);
            form.Txt_MethodName = Box(method);
            form.Txt_Page = Box(page);
            form.Txt_MapNum = Box(number);
            form.MapPractice = Box("");
            return form;
        }

        [Fact]
        public void IndexLeaderLabelsEachWaterMeterNotYetLabelledWithItsAtlasIndexAtThePickedPoint()
        {
            var (cmd, uidoc) = AddIn.StartUpToWindow("index-leader.json", "IndexLeaderLabel");
            var doc = uidoc.Document;
            // DoWork loads the two families and lists the kinds found in the view before the window.
            Call(cmd, "LoadFamily", new System.Collections.Generic.List<string> { "引线族", "索引族" });
            var args = new object[] { uidoc.ActiveView, null };
            var kinds = (System.Collections.IList)Call(cmd, "DataInput", args);
            var meters = Assert.Single(kinds.Cast<object>());
            Assert.Equal(2, ((System.Collections.IList)meters.GetType().GetField("elements").GetValue(meters)).Count);

            // The window's automatic button with the meters selected and the map name edited; the leader ends 2 m to the right of meter 201.
            Set(cmd, "indexLabelForm", IndexForm(meters, "水表大样", "水表安装", "12", "05S502"));
            uidoc.Selection.Picks.Enqueue(new XYZ(3000, 1000, 0) / 304.8);
            Call(cmd, "AutomaticLabeling");

            // Meter 202 was labelled before: only 201 gets an index symbol, and is marked.
            var symbol = All<AnnotationSymbol>(doc).Single();
            Assert.Equal("索引族", symbol.Symbol.FamilyName);
            Assert.Equal(new[] { "水表大样", "水表安装", "12", "05S502", "201" }, new[] { "X", "Y", "图集页码", "图集编号", "索引引线标记" }.Select(n => symbol.LookupParameter(n).AsString()));
            Assert.Equal(2000 / 100.0, Math.Round(symbol.LookupParameter("L1").AsDouble() * 304.8, 6));
            Assert.Equal(1, doc.GetElement(new ElementId(201)).LookupParameter("索引引线标注").AsInteger());
        }

        [Fact]
        public void IndexLeaderFreeLeaderTakesTwoPicksAndMarksNoElement()
        {
            var (cmd, uidoc) = AddIn.StartUpToWindow("index-leader.json", "IndexLeaderLabel");
            Call(cmd, "LoadFamily", new System.Collections.Generic.List<string> { "引线族", "索引族" });
            var meters = ((System.Collections.IList)Call(cmd, "DataInput", uidoc.ActiveView, null))[0];
            Set(cmd, "indexLeaderEntity", meters);
            Set(cmd, "instructions", "引线族");
            Set(cmd, "indexLabelForm", IndexForm(meters, "DN20", "水表"));
            uidoc.Selection.Picks.Enqueue(new XYZ(1000, 1000, 0) / 304.8);
            uidoc.Selection.Picks.Enqueue(new XYZ(1000, 2500, 0) / 304.8);
            Call(cmd, "FreeAnnotation");

            var symbol = All<AnnotationSymbol>(uidoc.Document).Single();
            Assert.Equal("引线族", symbol.Symbol.FamilyName);
            Assert.Equal(new[] { "DN20", "水表", "" }, new[] { "X", "Y", "索引引线标记" }.Select(n => symbol.LookupParameter(n).AsString()));
            // The leader rises from the first pick to the second: 90° from the horizontal.
            Assert.Equal(Math.PI / 2, symbol.LookupParameter("角度").AsDouble(), 6);
            Assert.Equal(0, uidoc.Document.GetElement(new ElementId(201)).LookupParameter("索引引线标注").AsInteger());
        }
            private static double[] Mm(XYZ p) => new[] { p.X, p.Y, p.Z }.Select(v => Math.Round(v * 304.8)).ToArray();

        [Fact]
        public void TubeWellFlowArrowsPointTheReturnBranchToItsRiserAndTheSupplyBranchAway()
        {
            var (cmd, uidoc) = AddIn.StartUpToWindow("tubewell-shaft.json", "TubeWellCmd");
            Call(cmd, "LoadFamily");
            // The main window's flow button, in the section: the low-zone risers stand left of their branches.
            Call(cmd, "FlowDirection");

            var arrows = All<AnnotationSymbol>(uidoc.Document).ToDictionary(a => a.Name, a => Mm(((LocationPoint)a.Location).Point));
            // Return branch (z 800, middle at 1150): a left arrow 60 mm right of its middle; supply (z 1000, middle
            // at 1000): a right arrow 20 mm left of it; both 20 mm above the pipe.
            Assert.Equal(new double[] { 1210, 0, 820 }, arrows["DF-左箭头"]);
            Assert.Equal(new double[] { 980, 0, 1020 }, arrows["DF-右箭头"]);
        }

        /// <summary>Runs the main window's panel button in the section; returns the panels' points and the links drawn, in mm.</summary>
        private static (double[][] panels, string[] links) TempControl(string model)
        {
            var (cmd, uidoc) = AddIn.StartUpToWindow(model, "TubeWellCmd");
            var doc = uidoc.Document;
            var shown = TaskDialog.Shown.Count;
            Call(cmd, "LoadFamily");
            Call(cmd, "TempControl");
            Assert.Equal(new string[0], TaskDialog.Shown.Skip(shown));
            var panels = All<FamilyInstance>(doc).Where(i => i.Symbol.FamilyName == "DF-温控面板").Select(i => Mm(((LocationPoint)i.Location).Point)).ToArray();
            var links = All<DetailCurve>(doc).Select(l => string.Join(",", Mm(l.GeometryCurve.GetEndPoint(0))) + ">" + string.Join(",", Mm(l.GeometryCurve.GetEndPoint(1)))).ToArray();
            return (panels, links);
        }

        [Fact]
        public void TubeWellTempControlPutsAPanelForEachThermostaticValveAndLinksItFromTheValvesStem()
        {
            // Two 温控阀 (x 1000 mm z 1000, x 1200 z 800), their stems drawn 120 mm up in the family; the wall seen
            // end-on at x 2000. The valve farther from the wall comes first: panels 250 mm apart beyond the wall
            // at 1300 mm; each link rises from the stem's middle by its share of the 800 mm (less 100) and 50 mm,
            // the last not at all.
            var (panels, links) = TempControl("tubewell-shaft.json");
            Assert.Equal(new[] { new double[] { 2250, 0, 1300 }, new double[] { 2500, 0, 1300 } }, panels);
            Assert.Equal(new[] { "1000,0,1060>1000,0,1460", "1000,0,1460>2250,0,1460", "2250,0,1460>2250,0,1300",
                "1200,0,860>2500,0,860", "2500,0,860>2500,0,1300" }, links);
        }

        [Fact]
        public void TubeWellTempControlAboveThePanelsDropsNoFurtherThanTheGapToTheAccessoryBelow()
        {
            // The first valve at 1400 mm (100 above the panels), the sleeve 500 mm under its stem's base: the
            // links share 500 - 100 mm, so the first drops 200 mm (and 50 back) from its stem's middle.
            var model = AddIn.ModelWith("tubewell-shaft.json", m =>
            {
                AddIn.Element(m, 208)["point"][2] = 1400 / 304.8;
                AddIn.Element(m, 209)["point"][2] = 1200 / 304.8;
                AddIn.Element(m, 206)["point"][2] = 900 / 304.8;
            });
            var (panels, links) = TempControl(model);
            Assert.Equal(new[] { new double[] { 2250, 0, 1300 }, new double[] { 2500, 0, 1300 } }, panels);
            Assert.Equal(new[] { "1000,0,1460>1000,0,1310", "1000,0,1310>2250,0,1310", "2250,0,1310>2250,0,1300",
                "1200,0,1260>2500,0,1260", "2500,0,1260>2500,0,1300" }, links);
        }

        [Fact]
        public void TubeWellSleeveAndValveLeadersCarryTheWindowsTexts()
        {
            var (cmd, uidoc) = AddIn.StartUpToWindow("tubewell-shaft.json", "TubeWellCmd");
            var doc = uidoc.Document;
            // The sleeve button with the texts the main window hands on: a leader from the sleeve on the supply riser.
            Set(cmd, "casingTextUp", "DN50刚性防水套管");
            Set(cmd, "casingTextDown", "详见05S502");
            Call(cmd, "CasingLabel");
            var sleeve = All<Group>(doc).Single().GetMemberIds().Select(doc.GetElement).ToList();
            var lines = sleeve.OfType<DetailLine>().Select(l => l.GeometryCurve).ToList();
            Assert.Equal(new double[] { 1500, 0, -150 }, Mm(lines[0].GetEndPoint(0)));
            // 300 mm across and 500 mm up, then 35 mm a character of the upper text.
            Assert.Equal(new double[] { 1800, 0, 350 }, Mm(lines[1].GetEndPoint(0)));
            Assert.Equal(new double[] { 2150, 0, 350 }, Mm(lines[1].GetEndPoint(1)));
            Assert.Equal(new[] { "DN50刚性防水套管", "详见05S502" }, sleeve.OfType<TextNote>().Select(t => t.Text));

            // The valve leader window with 截止阀 checked: its name and size (from its connector) above the leader.
            Set(cmd, "valueNames", new System.Collections.Generic.List<string> { "截止阀" });
            Call(cmd, "CollectValveName");
            var valve = All<Group>(doc).Last().GetMemberIds().Select(doc.GetElement).ToList();
            Assert.Equal(new[] { "截止阀", "DN50" }, valve.OfType<TextNote>().Select(t => t.Text));
            Assert.Equal(1450, Mm(valve.OfType<DetailLine>().First().GeometryCurve.GetEndPoint(1))[2]);
        }

        [Fact]
        public void TubeWellPositioningDimensionsTheBranchesToTheSlabInTheSectionAndTheRisersToTheWallsInThePlan()
        {
            var (cmd, uidoc) = AddIn.StartUpToWindow("tubewell-shaft.json", "TubeWellCmd");
            var doc = uidoc.Document;
            // "套管上放置" in the section: the two branch heights and the slab, on a line 250 mm right of the supply riser.
            Set(cmd, "isok", false);
            Call(cmd, "Positioning");
            var section = All<Dimension>(doc).Single();
            Assert.Equal(new[] { 203, 204 }, section.References.Cast<Reference>().Take(2).Select(r => r.ElementId.IntegerValue));
            Assert.Equal(200, Math.Round(section.Segments.get_Item(0).Value.Value * 304.8));
            Assert.Equal(1750, Mm(((Line)section.Curve).GetEndPoint(0))[0]);

            // "进户管上放置" in the shaft's plan, on the picked south wall: the risers above DN32 and the far wall's faces.
            uidoc.ActiveView = (View)doc.GetElement(new ElementId(150));
            uidoc.Selection.Picks.Enqueue(new ElementId(160));
            Set(cmd, "isok", true);
            Call(cmd, "Positioning");
            var plan = All<Dimension>(doc).Single(d => d.OwnerViewId.IntegerValue == 150);
            Assert.Equal(new[] { 201, 205, 161, 161 }, plan.References.Cast<Reference>().Select(r => r.ElementId.IntegerValue));
            // The line lies on the wall's inner face (half its 200 mm inward).
            Assert.Equal(-500, Mm(((Line)plan.Curve).GetEndPoint(0))[1]);
            Assert.Equal(new double[] { 1500, 400, 200 }, Enumerable.Range(0, 3).Select(i => Math.Round(plan.Segments.get_Item(i).Value.Value * 304.8)));
        }

        [Fact]
        public void TubeWellTitleGoesUnderTheShaftInItsDetailPlanWithTheNotes()
        {
            var (cmd, uidoc) = AddIn.StartUpToWindow("tubewell-shaft.json", "TubeWellCmd");
            var doc = uidoc.Document;
            uidoc.ActiveView = (View)doc.GetElement(new ElementId(150));
            // The title window's values.
            Set(cmd, "viewName", "管井详图");
            Set(cmd, "tb_ann", new System.Collections.Generic.List<string> { "管道穿楼板处设套管", "阀门距地1.2m" });
            Call(cmd, "ImageLabel");

            var title = All<AnnotationSymbol>(doc).Single();
            Assert.Equal("DF-图名标注", title.Symbol.FamilyName);
            // 1.5 ft under the middle of the shaft's south side (y -600).
            Assert.Equal(new double[] { 1000, -1057, 0 }, Mm(((LocationPoint)title.Location).Point));
            Assert.Equal(new[] { "管井详图", "1:20" }, new[] { "图名", "比例" }.Select(n => title.LookupParameter(n).AsString()));
            Assert.Equal(new[] { "注：", "管道穿楼板处设套管", "阀门距地1.2m" }, All<TextNote>(doc).Select(t => t.Text));
        }
            [Fact]
        public void SystemAnnotationWritesTheSystemAbbreviationAlongThePickedRunAtTheWindowsSpacing()
        {
            var (cmd, uidoc) = AddIn.StartUpToWindow("system-annotation.json", "SystemAnnotation");
            // The window's confirm button with a spacing of 1000 mm; then the pick of pipe 201.
            dynamic form = new System.Dynamic.ExpandoObject();
            dynamic size = new System.Dynamic.ExpandoObject();
            size.Text = "1000";
            form.size = size;
            Set(cmd, "systemAnnotation", (object)form);
            uidoc.Selection.Picks.Enqueue(new ElementId(201));
            Call(cmd, "Label");

            // "J1" every 1000 mm along 201 and on along 202, which it feeds, but not on the sewage pipe; each
            // text is centred on the pipe (half its 150 mm height above the point).
            var notes = All<TextNote>(uidoc.Document);
            Assert.All(notes, t => Assert.Equal("J1", t.Text));
            Assert.Equal(new[] { "1000,75", "2000,75", "3000,1075" }, notes.Select(t => Math.Round(t.Coord.X * 304.8) + "," + Math.Round(t.Coord.Y * 304.8)).OrderBy(k => k));
        }
            [Fact]
        public void FireWaterTankMarksItsWaterLevelsAboveTheSlabAndNamesItsOverflow()
        {
            var (cmd, uidoc) = AddIn.StartUpToWindow("fire-tank-mark.json", "FireWaterTankCmd");
            var doc = uidoc.Document;
            // The window's leader button in the tank's section (it places the title first).
            Call(cmd, "LeadLabel");

            // The tank stands 500 mm above the roof slab (30 m): the levels h+2.15 ... h+2.30 are drawn across it.
            var across = All<DetailLine>(doc).Select(l => l.GeometryCurve).Where(c => Math.Round(c.GetEndPoint(0).X * 304.8) == -2000 && Math.Round(c.GetEndPoint(1).X * 304.8) == 2000);
            Assert.Equal(new double[] { 30850, 32150, 32200, 32250, 32300 }, across.Select(c => Math.Round(c.GetEndPoint(0).Z * 304.8)).OrderBy(z => z));
            var texts = All<TextNote>(doc).Select(t => t.Text).ToList();
            foreach (var t in new[] { "有效水位", "最低报警水位", "h+2.15", "正常水位", "h+2.20", "最高报警水位", "h+2.25", "溢流水位", "h+2.30", "DN100溢水管", "带防虫网" })
                Assert.Contains(t, texts);
            Assert.Equal(3, All<Dimension>(doc).Count());
            var title = All<AnnotationSymbol>(doc).Single();
            Assert.Equal(new[] { "水箱剖面示意图", "1:50" }, new[] { "图名", "比例" }.Select(n => title.LookupParameter(n).AsString()));
        }
            [Fact]
        public void FireElevatorMarksTheSumpLevelsAndLeadsToThePipeAndTheOpeningInTheSection()
        {
            var (cmd, uidoc) = AddIn.StartUpToWindow("fire-elevator.json", "FireElevatorCmd");
            var doc = uidoc.Document;
            var section = uidoc.ActiveView;
            Call(cmd, "Initialization");
            uidoc.ActiveView = section;
            // The window's water-level button: each pump level read from the sump, the sump bottom and the ground floor.
            Call(cmd, "WaterLevel");
            var levels = All<TextNote>(doc).Select(t => t.Text).ToList();
            foreach (var t in new[] { "-6", "-5.7(停泵水位)", "-5.1(开泵水位)", "-5(报警水位)", "-4.9(双泵开启水位)", "0" })
                Assert.Contains(t, levels);
            // The opening, 2500 mm above B1 (-5000), is labelled to one decimal as the others are.
            Assert.Contains("-2.5", levels);

            // The leader button: the pump's rising main by its system, then the opening, at the picked point.
            uidoc.Selection.Picks.Enqueue(new XYZ(2500, 0, -2000) / 304.8);
            Call(cmd, "LeadLabel");
            var leaders = All<Group>(doc).Select(g => g.GetMemberIds().Select(doc.GetElement).OfType<TextNote>().Single().Text);
            Assert.Equal(new[] { "YF压力废水", "预留洞  300X300" }, leaders);

            // The title button.
            Call(cmd, "FigureAnnotation");
            Assert.Equal("消防电梯集水坑剖面图", All<AnnotationSymbol>(doc).Single().LookupParameter("图名").AsString());
        }
            [Fact]
        public void TotalValveDimensionsTheBranchToTheSlabAndTheRisersAndTitlesTheSection()
        {
            var (cmd, uidoc) = AddIn.StartUpToWindow("total-valve.json", "TotalValveCmd");
            var doc = uidoc.Document;
            // The window's dimension button: the branch through the valve 80 mm under the slab top, the risers 600 mm apart.
            Call(cmd, "Dimensioning");
            Assert.Equal(new[] { 80.0, 600 }, All<Dimension>(doc).Select(d => Math.Round(d.Value.Value * 304.8)));

            // The title window hands on its name: the title goes 1500 mm under the valve.
            Set(cmd, "viewName", "入户总阀门接管大样图");
            Call(cmd, "PlaceTextAnnotation");
            var title = All<AnnotationSymbol>(doc).Single();
            Assert.Equal(new[] { "入户总阀门接管大样图", "1:10" }, new[] { "图名", "比例" }.Select(n => title.LookupParameter(n).AsString()));
            Assert.Equal(new double[] { 300, 0, -1580 }, Mm(((LocationPoint)title.Location).Point));
        }
    }
}
