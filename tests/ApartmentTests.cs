using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo.pojo;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    /// <summary>
    /// ApplyToApartmentCmd. Its DoWork builds its WPF window, so under Mono it stops there; the test does what
    /// DoWork does before the window (loads the five tool families, lists the house types), then presses the window's
    /// buttons: each hands one command method to the external event, which Revit runs once idle.
    /// </summary>
    public class ApartmentTests
    {
        private sealed class Run
        {
            public object Cmd; public UIApplication App; public Document Doc; public ExternalEventHandlerBase Event;

            /// <summary>A button: the click hands the command method to the external event, which then runs.</summary>
            public string[] Press(string method)
            {
                var shown = TaskDialog.Shown.Count;
                AddIn.Press(App, Event, Cmd, method);
                return TaskDialog.Shown.Skip(shown).Select(d => d.Trim()).ToArray();
            }

            public object Field(string name) => Cmd.GetType().GetField(name).GetValue(Cmd);
            public Type Util(string name) => Cmd.GetType().Assembly.GetType("ObnoRex.ResidentialWaterMonomer.InDoorFunction.utils." + name, true);
            public T[] All<T>() where T : Element => new FilteredElementCollector(Doc).OfClass(typeof(T)).Cast<T>().ToArray();

            // 分水器 and 角阀及水嘴 run their work as below, then show a window of what they made (which Mono cannot compile).
            // Each returns the call's arguments after it.

            /// <summary>分水器's work: the manifold in the dwelling's rooms.</summary>
            public object[] Manifold()
            {
                var args = new object[] { Doc, Field("rooms"), null, null, null };
                var util = Activator.CreateInstance(Util("CreateManifoldUtil"));
                util.GetType().GetMethod("CreateManifoldInstance").Invoke(util, args);
                return args;
            }

            /// <summary>角阀及水嘴's first call: the washing machines' taps.</summary>
            public object[] Taps()
            {
                var args = new object[] { Doc, All<FamilyInstance>().Where(i => i.Symbol.FamilyName.Contains("洗衣机")).ToList(), null, null, null };
                Util("CreateWaterTapUtil").GetMethod("CreateWaterDrangesInstances").Invoke(null, args);
                return args;
            }

            /// <summary>角阀及水嘴's second call: the angle valves in the dwelling's rooms.</summary>
            public object[] AngleValves()
            {
                var args = new object[] { Doc, Field("rooms"), null, null, null };
                Util("CreateAngleValueUtil").GetMethods().Single(x => x.Name == "CreateAngleValuesInstance" && x.GetParameters()[1].ParameterType == typeof(List<Room>)).Invoke(null, args);
                return args;
            }
        }

        private static Run Start(string model)
        {
            const string name = "ObnoRex.ResidentialWaterMonomer.InDoorFunction.cmd.ApplyToApartmentCmd";
            Assert.Contains(name, AddIn.Host.Commands);
            var (cmd, uidoc) = AddIn.StartUpToWindow(model, "ApplyToApartmentCmd");
            var doc = uidoc.Document;
            var type = cmd.GetType();
            // DoWork before its window: the tool families, then the house types, each one's dwellings by floor and door.
            var program = (string)AddIn.Type("ObnoRex.ResidentialWaterMonomer.BuildPath.BPath").GetProperty("ProgramPath").GetValue(null);
            foreach (var f in new[] { ("分水器", "分水器-不带阀件"), ("角阀-冷水", "角阀-冷水"), ("角阀-热水", "角阀-热水"), ("截止阀", "截止阀"), ("洗衣机水龙头", "洗衣机水龙头") })
                Assert.NotNull(doc.Load(f.Item1, program + @"\FamilyLib\2018\ApplyToApartmentFamily\" + f.Item2 + ".rfa", out _));
            var sums = UseRoomInfoUtil.GetRoomInfo(doc);
            foreach (var s in sums) s.unitTypes = s.unitTypes.OrderBy(x => x.floor).ThenBy(x => ((LocationPoint)x.door.Location).Point.X).ToList();
            type.GetField("sumUnitTypes").SetValue(cmd, sums);
            ExternalEventHandlerBase handler = new ExternalEventUtil(doc);
            handler.RegisterEvent();
            type.GetField("externalEventLayout", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(cmd, handler);
            return new Run { Cmd = cmd, App = uidoc.Application, Doc = doc, Event = handler };
        }

        /// <summary>The list's selection: the house type's first dwelling becomes the command's, and the view jumps to it.</summary>
        private static void Select(Run run, UnitTypeSum sum)
        {
            var t = run.Cmd.GetType();
            t.GetField("unit").SetValue(run.Cmd, sum);
            t.GetField("level").SetValue(run.Cmd, sum.unitTypes[0].level);
            t.GetField("unitTypeReturn").SetValue(run.Cmd, sum.unitTypes[0]);
            run.Press("Jump");
        }

        private static int[] Mm(XYZ p) => new[] { p.X, p.Y, p.Z }.Select(v => (int)Math.Round(v * 304.8)).ToArray();
        private static int[] At(FamilyInstance i) => Mm(((LocationPoint)i.Location).Point);

        [Fact]
        public void TheWindowsButtonsPlaceTheDwellingsValveManifoldTapAndAngleValvesThenItsColdRunToTheManifold()
        {
            var run = Start("apartment.json");
            var sum = Assert.Single((List<UnitTypeSum>)run.Field("sumUnitTypes"));
            Assert.Equal("1单元A", sum.unitTypeName);
            Assert.Equal(122, sum.unitTypes.Single().door.Id.IntegerValue);
            Select(run, sum);
            Assert.Equal("1F-给排水建模平面", run.App.ActiveUIDocument.ActiveView.Name);
            Assert.Equal(new[] { 118, 119, 135 }, ((List<Room>)run.Field("rooms")).Select(r => r.Id.IntegerValue));

            // 全局阀门: the house type's stored data says 安装; the stop valve goes on the room line nearest the entrance door.
            Assert.Equal(new[] { "提示: 截止阀创建成功!" }, run.Press("GlobeValueInstance"));
            Assert.Equal(new[] { 3300, 100, 300 }, At(run.All<FamilyInstance>().Single(i => i.Symbol.FamilyName == "截止阀")));

            // 分水器 and 角阀及水嘴 show their window of created elements in the method itself, so Mono cannot compile
            // them: their work is run as they run it, without that window.
            Assert.Contains("PresentationFramework", Assert.ThrowsAny<Exception>(() => run.Press("ManifoldInstance")).Message);
            Assert.Equal("创建成功", run.Manifold()[3].ToString().Trim());
            // In the bathroom (0-2400 x 4000-6400), 50 mm from its door wall and 45 mm from the side wall, 300 mm up.
            var m = run.All<FamilyInstance>().Single(i => i.Symbol.FamilyName == "分水器");
            Assert.Equal(new[] { 2355, 4050, 300 }, At(m));

            Assert.Contains("PresentationFramework", Assert.ThrowsAny<Exception>(() => run.Press("AngleValveAndFaucet")).Message);
            Assert.Equal("", run.Taps()[3].ToString());
            Assert.Equal("", run.AngleValves()[3].ToString());
            // The washer's tap on the wall it faces, 1 m up; the toilet's cold valve on its wall beside its inlet (100 mm past it,
            // away from the toilet's centre: that trial point, on the wall face, is in the room); the sink's cold and hot valves
            // on the kitchen wall it faces, each in line with its inlet.
            Assert.Equal(new[] { 1500, 6400, 1000 }, At(run.All<FamilyInstance>().Single(i => i.Symbol.FamilyName == "洗衣机水龙头")));
            var valves = run.All<FamilyInstance>().Where(i => i.Symbol.FamilyName.StartsWith("角阀")).ToList();
            Assert.Equal(new[] { "250,6400,300 角阀-冷水", "7500,1900,400 角阀-热水", "7500,2100,400 角阀-冷水" },
                valves.Select(v => string.Join(",", At(v)) + " " + v.Symbol.FamilyName).OrderBy(s => s));

            // 给水管创建: from the entry pipe's end across the living room and through the bathroom door to the manifold's line
            // (y 4050), elbows at both bends.
            Assert.Empty(run.Press("GsPipes"));
            Assert.Equal(new[] { "3000,1000,300 1200,1000,300", "1200,1000,300 1200,4050,300" }, Lines(run.All<Pipe>().Where(p => p.Id.IntegerValue != 127)));
            Assert.Equal(2, run.All<FamilyInstance>().Count(i => i.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting));
            // 热水管创建: no water heater in this flat.
            Assert.Equal(new[] { "提示: 此户型没有热水器,无热水路由" }, run.Press("HotGsPipes"));
        }
    
        /// <summary>The dwelling selected and furnished as the window's first five buttons leave it (see the first test).</summary>
        private static Run Furnished(string model = "apartment.json")
        {
            var run = Start(model);
            Select(run, ((List<UnitTypeSum>)run.Field("sumUnitTypes")).Single());
            run.Press("GlobeValueInstance");
            run.Manifold();
            run.Taps();
            run.AngleValves();
            run.Press("GsPipes");
            return run;
        }

        private static string[] Lines(IEnumerable<Pipe> pipes) => pipes.Select(p => ((LocationCurve)p.Location).Curve)
            .Select(c => string.Join(",", Mm(c.GetEndPoint(0))) + " " + string.Join(",", Mm(c.GetEndPoint(1)))).ToArray();

        [Fact]
        public void ConnectionJoinsTheManifoldsInletsDownToTheSupplyHeightAndItsColdInletToTheColdRun()
        {
            var run = Furnished();
            var before = run.All<Element>().Select(e => e.Id.IntegerValue).ToList();
            // 与卫浴连管: the bathroom has the manifold; the kitchen has no supply pipe in it yet.
            Assert.Equal(new[] { "提示: 135有水房间内不存在管道，请检查" }, run.Press("Connection"));
            var added = run.All<Element>().Where(e => !before.Contains(e.Id.IntegerValue)).ToList();
            // Each inlet drops from the manifold (500 mm up) to the supply pipes' 300 mm; the cold one then runs along the
            // manifold's line to the cold run's end, an elbow at each bend.
            var pipes = added.OfType<Pipe>().ToList();
            Assert.Equal(new[] { "2355,4050,500 2355,4050,300", "2295,4050,500 2295,4050,300", "2355,4050,300 1200,4050,300" }, Lines(pipes));
            Assert.Equal(new[] { "家用冷水", "家用热水", "家用冷水" }, pipes.Select(p => p.LookupParameter("系统类型").AsValueString()));
            var elbows = added.OfType<FamilyInstance>().Where(i => i.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting).ToList();
            Assert.Equal(new[] { "2355,4050,300", "1200,4050,300" }, elbows.Select(e => string.Join(",", At(e))));
            var coldRunEnd = run.All<Pipe>().Single(p => Lines(new[] { p })[0] == "1200,1000,300 1200,4050,300").ConnectorManager.Lookup(1);
            Assert.Equal(elbows[1].Id, coldRunEnd.AllRefs.Cast<Connector>().Single().Owner.Id);
            Assert.Equal(2, elbows[0].MEPModel.ConnectorManager.Connectors.Cast<Connector>().Count(c => c.IsConnected));
            // The toilet's angle valve (on the wall behind it) gets a hose from its outlet to the toilet's inlet.
            var hose = Assert.Single(added.OfType<FlexPipe>());
            Assert.Equal(new[] { "250,6400,300 角阀-冷水", "350,6250,200 坐便器" }, hose.ConnectorManager.Connectors.Cast<Connector>()
                .Select(c => string.Join(",", Mm(c.Origin)) + " " + ((FamilyInstance)c.AllRefs.Cast<Connector>().Single().Owner).Symbol.FamilyName));
        }

        [Fact]
        public void TubeCalculationFollowsTheColdRunFromTheEntryPipeToTheManifold()
        {
            var run = Furnished();
            run.Press("Connection");
            // 管径计算 opens the device window (DeviceInformation) in IndoorPipeDiameterCmd.CreatePrerequisite, which Mono cannot
            // compile; closing it runs CalculateDiameters with the window's rows: the dwelling's fixtures at their defaults.
            var args = new object[3];
            var loads = TubeCalculation(run, args, ("坐便器", 0.5), ("厨房水槽", 1.0), ("洗衣机水龙头", 1.0), ("洗衣机", 1.0));
            // From the entry pipe (nearest the entrance door) through the three elbows to the manifold's cold drop. The
            // manifold's outlets are not piped yet (this flat has no hot run, which CreateTrap needs beside the cold one), so
            // no fixture lies beyond: every load is 0 and no pipe is resized from its 20 mm.
            Assert.Equal(new[] { "2355,4050,500 2355,4050,300", "2355,4050,300 1200,4050,300", "1200,1000,300 1200,4050,300", "3000,1000,300 1200,1000,300", "3000,-1000,300 3000,1000,300" },
                Lines(loads.Keys.Cast<Pipe>()));
            Assert.All(loads.Values.Cast<double>(), v => Assert.Equal(0, v));
            Assert.All(loads.Keys.Cast<Pipe>(), p => Assert.Equal(20, Math.Round(p.Diameter * 304.8)));
            Assert.Equal("", args[1].ToString() + args[2]);
        }

        /// <summary>
        /// 管径计算: pressing it fails at the device window (DeviceInformation, which Mono cannot compile); closing the window
        /// runs IndoorPipeDiameterCmd.CalculateDiameters with its rows (fixture, equivalent). args gets the call's arguments.
        /// </summary>
        private static System.Collections.IDictionary TubeCalculation(Run run, object[] args, params (string name, double equivalent)[] rows)
        {
            Assert.Contains("PresentationFramework", Assert.ThrowsAny<Exception>(() => run.Press("TubeCalculation")).Message);
            var type = run.Cmd.GetType().Assembly.GetType("ObnoRex.ResidentialWaterMonomer.InDoorFunction.cmd.IndoorPipeDiameterCmd", true);
            var sizing = Activator.CreateInstance(type);
            type.GetProperty("Doc").SetValue(sizing, run.Doc);
            type.GetProperty("Door").SetValue(sizing, ((UnitType)run.Field("unitTypeReturn")).door);
            type.GetProperty("Rooms").SetValue(sizing, run.Field("rooms"));
            var entity = type.Assembly.GetType("ObnoRex.ResidentialWaterMonomer.CreatePipes.entity.PreInfoEntity", true);
            var devices = Array.CreateInstance(entity, rows.Length);
            for (int i = 0; i < rows.Length; i++)
            {
                var d = Activator.CreateInstance(entity);
                entity.GetProperty("EquipmentName").SetValue(d, rows[i].name);
                entity.GetProperty("Gsequivalent").SetValue(d, rows[i].equivalent);
                devices.SetValue(d, i);
            }
            args[0] = devices;
            return (System.Collections.IDictionary)type.GetMethod("CalculateDiameters").Invoke(sizing, args);
        }

        /// <summary>
        /// From the connector on, through pipes, fittings and inline valves, to the next other element: the pipes' lines and that end
        /// ("owner:connector", or "open" at a pipe's free end).
        /// </summary>
        private static (List<Pipe> pipes, string end) Follow(Connector from)
        {
            var pipes = new List<Pipe>();
            var at = from;
            while (true)
            {
                var next = at.AllRefs.Cast<Connector>().SingleOrDefault(c => c.Owner.Id != at.Owner.Id);
                if (next == null) return (pipes, "open");
                var owner = next.Owner;
                var fitting = owner is FamilyInstance f && (f.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting || f.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeAccessory);
                if (!(owner is Pipe) && !fitting) return (pipes, owner.Id.IntegerValue + ":" + next.Id);
                if (owner is Pipe p) pipes.Add(p);
                var cs = owner is Pipe pp ? pp.ConnectorManager.Connectors : ((FamilyInstance)owner).MEPModel.ConnectorManager.Connectors;
                at = cs.Cast<Connector>().Single(c => c.Id != next.Id);
            }
        }

        [Fact]
        public void WithAWaterHeaterConnectionPipesTheToiletAndTheHeatersValvesToTheManifoldAndTheSizingLoadsThem()
        {
            // apartment-heater: the flat of apartment.json with a vertical water heater (集热器水箱-立式, 149) hung on the
            // bathroom's back wall, its cold (1) and hot (2) connectors on its underside 1500 mm up, above the angle
            // valves 1200 mm up that 角阀及水嘴 gives it; the entry pipe (127) lies at the level, as the supply runs do.
            var run = Furnished("apartment-heater.json");
            var valves = run.All<FamilyInstance>().Where(i => i.Symbol.FamilyName.StartsWith("角阀")).ToDictionary(v => string.Join(",", At(v)), v => v);
            Assert.Equal(new[] { "2000,6400,1200", "2100,6400,1200", "250,6400,300", "7500,1900,400", "7500,2100,400" }, valves.Keys.OrderBy(k => k));
            // 热水管创建: the heater's hot run, joined: its leg in the bathroom, from the manifold's line (y 4050) down to
            // y 1900, turns through an elbow along to the kitchen's hot valve on its wall (7500,1900), whose end is in the
            // kitchen (a room's boundary is in the room) and so is left to the room piping.
            Assert.Empty(run.Press("HotGsPipes"));
            var hotLeg = run.All<Pipe>().Single(p => Lines(new[] { p })[0] == "1100,1900,0 1100,4050,0");
            var hotRun = Follow(hotLeg.ConnectorManager.Connectors.Cast<Connector>().Single(c => Mm(c.Origin)[1] == 1900));
            Assert.Equal(new[] { "1100,1900,0 7500,1900,0" }, Lines(hotRun.pipes));
            Assert.Equal("open", hotRun.end);
            var hotFittings = run.All<FamilyInstance>().Where(i => i.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting
                && i.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Any(c => c.AllRefs.Cast<Connector>().Any(r => r.Owner.Id == hotLeg.Id))).ToList();
            Assert.Equal(new[] { "弯头 1100,1900,0" }, hotFittings.Select(f => f.Symbol.FamilyName + " " + string.Join(",", At(f))));

            // 与卫浴连管: the bathroom now holds a cold and a hot supply pipe, so each fixture takes a pair of the manifold's
            // outlets (出口管数量 raised to 4 for its 3 fixtures: toilet, heater, shower). The kitchen's valves find no cold
            // supply pipe in the kitchen.
            Assert.Equal(new[] { "提示: 167未连接成功，请检查" }, run.Press("Connection"));
            var manifold = run.All<FamilyInstance>().Single(i => i.Symbol.FamilyName == "分水器");
            Assert.Equal(4, manifold.LookupParameter("出口管数量").AsInteger());
            Connector In(FamilyInstance valve) => valve.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Single(c => c.Direction == FlowDirectionType.In);
            // Each valve's inlet: 80 mm into the wall, down to the supply height (0), back out, then straight across the
            // floor to the outlet's run, which drops from the outlet and runs off the manifold's wall.
            var toilet = Follow(In(valves["250,6400,300"]));
            Assert.Equal(new[] { "250,6400,300 250,6480,300", "250,6480,300 250,6480,0", "250,6480,0 250,6400,0", "250,6400,0 250,4250,0",
                "2355,4250,0 250,4250,0", "2355,4250,500 2355,4250,0" }, Lines(toilet.pipes));
            Assert.Equal(manifold.Id.IntegerValue + ":4", toilet.end);
            var heaterCold = Follow(In(valves["2000,6400,1200"]));
            Assert.Equal(new[] { "2000,6400,1200 2000,6480,1200", "2000,6480,1200 2000,6480,0", "2000,6480,0 2000,6400,0", "2000,6400,0 2000,4350,0",
                "2355,4350,0 2000,4350,0", "2355,4350,500 2355,4350,0" }, Lines(heaterCold.pipes));
            Assert.Equal(manifold.Id.IntegerValue + ":6", heaterCold.end);
            var heaterHot = Follow(In(valves["2100,6400,1200"]));
            Assert.Equal(new[] { "2100,6400,1200 2100,6480,1200", "2100,6480,1200 2100,6480,0", "2100,6480,0 2100,6400,0", "2100,6400,0 2100,4300,0",
                "2355,4300,0 2100,4300,0", "2355,4300,500 2355,4300,0" }, Lines(heaterHot.pipes));
            Assert.Equal(manifold.Id.IntegerValue + ":5", heaterHot.end);
            Assert.All(heaterHot.pipes, p => Assert.Equal("家用热水", p.LookupParameter("系统类型").AsValueString()));
            // The heater's cold valve feeds the heater (its riser, with check and stop valves, up to connector 1).
            var feed = Follow(valves["2000,6400,1200"].MEPModel.ConnectorManager.Connectors.Cast<Connector>().Single(c => c.Direction == FlowDirectionType.Out));
            Assert.Equal("149:1", feed.end);
            // Up the wall from the angle valve (1200 mm), back under the heater and up its riser, through the stop valve
            // (140 mm below the heater's inlet) and the check valve (50 mm below it), which stand upright on the riser
            // and cut it at their connectors (the placeholder valves are 60 mm long).
            Assert.Equal(new[] { "2000,6400,1200 2000,6400,1250", "2000,6000,1250 2000,6400,1250", "2000,6000,1350 2000,6000,1250",
                "2000,6000,1420 2000,6000,1410", "2000,6000,1500 2000,6000,1480" }, Lines(feed.pipes));
            string Ends(FamilyInstance v) => string.Join(" ", v.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Select(c => string.Join(",", Mm(c.Origin))));
            var heaterValves = run.All<FamilyInstance>().Where(i => (i.Symbol.FamilyName == "止回阀" || i.Symbol.FamilyName == "截止阀") && At(i)[1] == 6000)
                .OrderBy(v => At(v)[0]).ThenByDescending(v => At(v)[2]).Select(v => v.Symbol.FamilyName + " " + Ends(v));
            Assert.Equal(new[] { "止回阀 2000,6000,1480 2000,6000,1420", "截止阀 2000,6000,1410 2000,6000,1350", "截止阀 2100,6000,1480 2100,6000,1420" }, heaterValves);
            // The manifold's inlets: the cold one down and along to the cold run and on to the entry pipe, the hot one to the
            // hot run's leg.
            Connector Inlet(int id) => manifold.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Single(c => c.Id == id);
            var cold = Follow(Inlet(0));
            Assert.Equal(new[] { "2355,4050,500 2355,4050,0", "2355,4050,0 1200,4050,0", "1200,1000,0 1200,4050,0", "3000,1000,0 1200,1000,0", "3000,-1000,0 3000,1000,0" },
                Lines(cold.pipes));
            Assert.Equal("open", cold.end);
            var hot = Follow(Inlet(1));
            // ... and on through the elbow along the run to the kitchen, where 与卫浴连管 has joined the sink's hot valve
            // (80 mm into the wall and up to it), through the valve to its hose to the sink's hot inlet.
            Assert.Equal(new[] { "2295,4050,500 2295,4050,0", "2295,4050,0 1100,4050,0", "1100,1900,0 1100,4050,0", "1100,1900,0 7580,1900,0",
                "7580,1900,400 7580,1900,0", "7500,1900,400 7580,1900,400" }, Lines(hot.pipes));
            Assert.Equal(hotLeg.Id, hot.pipes[2].Id);
            var sinkHose = (FlexPipe)run.Doc.GetElement(new ElementId(int.Parse(hot.end.Split(':')[0])));
            Assert.Equal(new[] { "7500,1900,400 角阀-热水", "7200,1900,450 厨房水槽" }, sinkHose.ConnectorManager.Connectors.Cast<Connector>()
                .Select(c => string.Join(",", Mm(c.Origin)) + " " + ((FamilyInstance)c.AllRefs.Cast<Connector>().Single().Owner).Symbol.FamilyName));

            // 管径计算 (see TubeCalculationFollowsTheColdRunFromTheEntryPipeToTheManifold), with the heater's row: the load
            // passes the manifold to the fixtures beyond its cold outlets: the toilet 0.5 (DN15), the heater 1 (DN20), the
            // run from the entry pipe 1.5 (DN20).
            var args = new object[3];
            var computed = TubeCalculation(run, args, ("坐便器", 0.5), ("集热器水箱-立式", 1.0), ("厨房水槽", 1.0), ("洗衣机水龙头", 1.0), ("洗衣机", 1.0));
            var loads = computed.Keys.Cast<Pipe>().ToDictionary(p => p.Id.IntegerValue, p => (double)computed[p]);
            Assert.Equal("", args[2].ToString());
            var expected = new Dictionary<int, double>();
            foreach (var p in toilet.pipes) expected[p.Id.IntegerValue] = 0.5;
            foreach (var p in heaterCold.pipes.Concat(feed.pipes)) expected[p.Id.IntegerValue] = 1;
            foreach (var p in cold.pipes) expected[p.Id.IntegerValue] = 1.5;
            Assert.Equal(expected.OrderBy(e => e.Key), loads.OrderBy(e => e.Key));
            int Dn(Pipe p) => (int)Math.Round(p.Diameter * 304.8);
            Assert.All(toilet.pipes, p => Assert.Equal(15, Dn(p)));
            Assert.All(heaterCold.pipes.Concat(feed.pipes).Concat(cold.pipes), p => Assert.Equal(20, Dn(p)));
            Assert.Contains("当量1.5, DN20", args[1].ToString());
        }

        [Fact]
        public void AManifoldWithEachHotOutletUnderItsColdOneStillPipesTheToiletAndTheHeater()
        {
            // apartment-heater's flat with a manifold whose hot outlets lie 100 mm under the cold ones before them, at the
            // same distance from its axis.
            var model = AddIn.ModelWith("apartment-heater.json", m =>
            {
                var family = JObject.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(AddIn.Folder, "FamilyLib", "2018", "ApplyToApartmentFamily", "分水器-不带阀件.rfa")));
                var outlets = family["connectors"].Skip(2).ToList();
                for (int i = 1; i < outlets.Count; i += 2) outlets[i]["origin"] = new JArray(outlets[i - 1]["origin"][0], 0, 0.32808399);
                var els = (JArray)m["elements"];
                els.Add(new JObject { ["class"] = "Family", ["name"] = "分水器", ["category"] = "OST_MechanicalEquipment", ["id"] = 900 });
                els.Add(new JObject { ["class"] = "FamilySymbol", ["name"] = "分水器", ["category"] = "OST_MechanicalEquipment", ["family"] = 900, ["id"] = 901,
                    ["connectors"] = family["connectors"], ["parameters"] = family["types"][0]["parameters"], ["instanceParameters"] = family["types"][0]["instanceParameters"] });
            });
            var run = Furnished(model);
            run.Press("HotGsPipes");
            run.Press("Connection");
            // Each fixture still takes its outlets, as with the manifold in a row: the toilet the cold 4, the heater the hot 5
            // (now under 4) and the cold 6.
            var manifold = run.All<FamilyInstance>().Single(i => i.Symbol.FamilyName == "分水器");
            var valves = run.All<FamilyInstance>().Where(i => i.Symbol.FamilyName.StartsWith("角阀")).ToDictionary(v => string.Join(",", At(v)), v => v);
            string End(string valve) => Follow(valves[valve].MEPModel.ConnectorManager.Connectors.Cast<Connector>().Single(c => c.Direction == FlowDirectionType.In)).end;
            Assert.Equal(new[] { ":4", ":6", ":5" }.Select(c => manifold.Id.IntegerValue + c), new[] { "250,6400,300", "2000,6400,1200", "2100,6400,1200" }.Select(End));
        }

        [Fact]
        public void AHouseTypeWhoseStoredDataLeavesOutTheIndoorValveGetsNoStopValve()
        {
            var model = AddIn.ModelWith("apartment.json", o =>
            {
                var storage = (Newtonsoft.Json.Linq.JObject)((Newtonsoft.Json.Linq.JArray)o["elements"]).First(e => (string)e["class"] == "ProjectInfo")["storage"];
                var entity = (Newtonsoft.Json.Linq.JObject)((Newtonsoft.Json.Linq.JProperty)storage.First).Value;
                entity["Data"] = ((string)entity["Data"]).Replace("<indoorValve>安装", "<indoorValve>不安装");
            });
            var run = Start(model);
            Select(run, ((List<UnitTypeSum>)run.Field("sumUnitTypes")).Single());
            Assert.Equal(new[] { "提示: 此户型无需创建截止阀" }, run.Press("GlobeValueInstance"));
            Assert.DoesNotContain(run.All<FamilyInstance>(), i => i.Symbol.FamilyName == "截止阀");
        }

        [Fact]
        public void TheKitchenRouteOfOneDwellingIsNotCarriedIntoTheNextDwellingsHotRun()
        {
            // GsPipes keeps the kitchen's route for HotPipes in a static: the next dwelling (gspipes-hot, no kitchen)
            // must not route hot water to this flat's kitchen.
            var run = Start("apartment.json");
            Select(run, ((List<UnitTypeSum>)run.Field("sumUnitTypes")).Single());
            run.AngleValves();
            run.Press("GsPipes");

            var next = AddIn.Host.Run(AddIn.Model("gspipes-hot.json"), "GsPipesCmd", new[] { "122", "118", "119", "135" });
            var doc = next.Document;
            var unit = new UnitType
            {
                door = (FamilyInstance)doc.GetElement(new ElementId(122)),
                level = (Level)doc.GetElement(new ElementId(103)),
                rooms = new[] { 118, 119, 135 }.Select(i => (Room)doc.GetElement(new ElementId(i))).ToList(),
            };
            var gs = run.Cmd.GetType().Assembly.GetType("ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd.GsPipesCmd", true);
            gs.GetMethod("GsPipes").Invoke(null, new object[] { doc, unit });
            var shown = TaskDialog.Shown.Count;
            gs.GetMethod("HotPipes").Invoke(null, new object[] { doc });
            Assert.Empty(TaskDialog.Shown.Skip(shown));
            Assert.Equal(3, new FilteredElementCollector(doc).OfClass(typeof(Pipe)).Cast<Pipe>().Count(p => p.LookupParameter("系统类型").AsValueString() == "家用热水"));
        }
    }
}
