using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.ExpansionModule;
using Example;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class DrainageTests
    {
        private static double[] Mm(JObject element) => ((JArray)element["point"]).Select(v => System.Math.Round((double)v * 304.8)).ToArray();

        [Fact]
        public void TheCleanoutStandsBesideTheToiletOffTheSideWall()
        {
            var r = AddIn.Host.Run(AddIn.Model("cleanout-floor-drain.json"), "CreateACleanoutCmd", new[] { "301" });

            Assert.Equal(Result.Succeeded, r.Result);
            var cleanout = Assert.Single(r.Added, e => (string)e["class"] == "FamilyInstance");
            Assert.Equal("立式清扫口", (string)cleanout["name"]);
            // The toilet's drain is 700 mm from the west wall (200 mm thick): 200 mm + half the wall from its line.
            Assert.Equal(new double[] { 300, 400, 0 }, Mm(cleanout));
        }

        [Fact]
        public void ABathroomWithNoStoredRiserGetsNoCleanout()
        {
            var model = AddIn.ModelWith("cleanout-floor-drain.json", m => AddIn.Element(m, 301).Remove("storage"));
            var r = AddIn.Host.Run(model, "CreateACleanoutCmd", new[] { "301" });

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.DoesNotContain(r.Added, e => (string)e["class"] == "FamilyInstance");
        }

        [Fact]
        public void AnInspectionOpeningIsThreadedOntoTheRiserAMetreAboveTheFloor()
        {
            var r = AddIn.Host.Run(AddIn.Model("checkpoint.json"), "GenerationComponentsCmd", new[] { "3476018" });

            Assert.Equal(Result.Succeeded, r.Result);
            var opening = Assert.Single(r.Added, e => (string)e["class"] == "FamilyInstance");
            Assert.Equal("立式检查口", (string)opening["name"]);
            Assert.Equal(new double[] { 1700, 1700, 1000 }, Mm(opening));
            // The riser (0 to 3500 mm) is cut at the opening's two ends: 0-900 below, 1100-3500 above.
            var riser = Assert.Single(r.Changed, e => (int)e["id"] == 321);
            Assert.Equal(900, System.Math.Round((double)riser["curve"]["line"][1][2] * 304.8));
            var above = Assert.Single(r.Added, e => (string)e["class"] == "Pipe");
            Assert.Equal(new double[] { 1100, 3500 }, ((JArray)above["curve"]["line"]).Select(p => System.Math.Round((double)p[2] * 304.8)));
        }

        [Fact]
        public void TheInspectionOpeningGoesOnThePickedBathroomsRiserWhateverTheRoomsId()
        {
            // The same bathroom as another project numbers it: the command works on the room picked.
            var model = AddIn.ModelWith("checkpoint.json", m => AddIn.Element(m, 3476018)["id"] = 301);
            var r = AddIn.Host.Run(model, "GenerationComponentsCmd", new[] { "301" });

            Assert.Equal(Result.Succeeded, r.Result);
            var opening = Assert.Single(r.Added, e => (string)e["class"] == "FamilyInstance");
            Assert.Equal(new double[] { 1700, 1700, 1000 }, Mm(opening));
        }

        [Fact]
        public void AProjectWithNoRoofLevelStillGetsItsInspectionOpening()
        {
            // checkpoint.json with its roof level (屋面层) named as an ordinary storey, 2F.
            var model = AddIn.ModelWith("checkpoint.json", m => AddIn.Element(m, 104)["name"] = "2F");
            var r = AddIn.Host.Run(model, "GenerationComponentsCmd", new[] { "3476018" });

            Assert.Equal(Result.Succeeded, r.Result);
            var opening = Assert.Single(r.Added, e => (string)e["class"] == "FamilyInstance");
            Assert.Equal(new double[] { 1700, 1700, 1000 }, Mm(opening));
        }

        [Fact]
        public void ABathroomWithNoStoredRiserGetsNoInspectionOpeningAndTheUserIsTold()
        {
            var model = AddIn.ModelWith("checkpoint.json", m => AddIn.Element(m, 3476018).Remove("storage"));
            var r = AddIn.Host.Run(model, "GenerationComponentsCmd", new[] { "3476018" });

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.DoesNotContain(r.Added, e => (string)e["class"] == "FamilyInstance");
            Assert.Contains(r.Dialogs, d => d.Contains("请检查该房间内是否有立管3476018"));
        }

        [Fact]
        public void ABathroomWithoutShowerGetsItsFloorDrain400mmAlongTheToiletsWall()
        {
            var r = AddIn.Host.Run(AddIn.Model("cleanout-floor-drain.json"), "CreateFloorDrainCmd", new[] { "301" });

            Assert.Equal(Result.Succeeded, r.Result);
            var drain = Assert.Single(r.Added, e => (string)e["class"] == "FamilyInstance");
            Assert.Equal("地漏", (string)drain["name"]);
            // The toilet's drain at (700, 400) backs onto the south wall: the drain goes 400 mm along it.
            Assert.Equal(new double[] { 1100, 400, 0 }, Mm(drain));
            Assert.Equal(75, System.Math.Round((double)drain["parameters"]["出口直径"]["value"] * 304.8));
        }

        [Fact]
        public void TheGroundFloorBathroomsRunsMeetAtTheRiserAndDropThroughATee()
        {
            var r = AddIn.Host.Run(AddIn.Model("horizontal-sewage.json"), "CreateHorizontalSewagePipeCmd", new[] { "301" });

            Assert.Equal(Result.Succeeded, r.Result);
            var pipes = r.Added.Where(e => (string)e["class"] == "Pipe").ToList();
            Assert.Equal(3, pipes.Count);
            Assert.All(pipes, p => Assert.Equal(100, System.Math.Round((double)p["diameter"] * 304.8)));
            // The run to the toilet ends at its drain's x (700 mm); all meet at the riser (1700, 1700).
            Assert.Contains(pipes, p => System.Math.Round((double)p["curve"]["line"][0][0] * 304.8) == 700);
            var tee = Assert.Single(r.Added, e => (string)e["name"] == "三通");
            Assert.Equal(new double[] { 1700, 1700 }, Mm(tee).Take(2));
            Assert.Equal(3, tee["connectors"].Count(c => c["links"].Any()));
        }

        [Fact]
        public void TheBathroomsRunsGoToItsOwnRiserNotToAnotherUnitsRiser()
        {
            // Another unit's riser, 5 m off, happens to carry element id 3747406.
            var model = AddIn.ModelWith("horizontal-sewage.json", m =>
            {
                var other = (JObject)AddIn.Element(m, 321).DeepClone();
                other["id"] = 3747406;
                other["curve"]["line"][0][0] = other["curve"]["line"][1][0] = 21.98162729;
                ((JArray)m["elements"]).Add(other);
            });
            var r = AddIn.Host.Run(model, "CreateHorizontalSewagePipeCmd", new[] { "301" });

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Equal(3, r.Added.Count(e => (string)e["class"] == "Pipe"));
            var tee = Assert.Single(r.Added, e => (string)e["name"] == "三通");
            Assert.Equal(new double[] { 1700, 1700 }, Mm(tee).Take(2));
            Assert.DoesNotContain(r.Changed, e => (int)e["id"] == 3747406);
        }

        [Fact]
        public void ARunPassingAFlueNearItsFarEndStopsShortOfTheFluesClearance()
        {
            // horizontal-sewage.json turned over in y: riser at (1700, 300), toilet drain at (700, 1600); a 200 mm flue at
            // (1700, 1700) on the run along x = 1700, whose 50 mm clearance (y 1550..1850) that run crosses twice.
            var model = AddIn.ModelWith("horizontal-sewage.json", m =>
            {
                foreach (var p in AddIn.Element(m, 321)["curve"]["line"]) p[1] = 2000 / 304.8 - (double)p[1];
                AddIn.Element(m, 311)["point"][1] = 1600 / 304.8;
                ((JArray)m["elements"]).Add(JObject.Parse("{\"class\":\"Family\",\"name\":\"烟气道\",\"category\":\"OST_GenericModel\",\"id\":331}"));
                ((JArray)m["elements"]).Add(JObject.Parse("{\"id\":332,\"class\":\"FamilySymbol\",\"name\":\"烟气道\",\"category\":\"OST_GenericModel\",\"family\":331,\"parameters\":{\"尺寸\":0.656168}}"));
                ((JArray)m["elements"]).Add(JObject.Parse("{\"id\":333,\"class\":\"FamilyInstance\",\"name\":\"烟气道\",\"category\":\"OST_GenericModel\",\"type\":332,\"level\":103,\"point\":[5.577428,5.577428,0]}"));
            });
            var r = AddIn.Host.Run(model, "CreateHorizontalSewagePipeCmd", new[] { "301" });

            Assert.Equal(Result.Succeeded, r.Result);
            var run = r.Added.Where(e => (string)e["class"] == "Pipe").Select(p => p["curve"]["line"].SelectMany(q => q.Take(2)).Select(v => System.Math.Round((double)v * 304.8)))
                .Single(xy => xy.First() == 1700 && xy.ElementAt(2) == 1700 && xy.ElementAt(1) != xy.ElementAt(3));
            Assert.Equal(new double[] { 1700, 1550, 1700, 300 }, run);
        }

        [Fact]
        public void ThePumpConnectorAtThePickedPointIsTiedIntoTheHydrantMainThroughItsValves()
        {
            var r = AddIn.Host.Run(AddIn.Model("pump-combiner.json"), "PumpCombinerCreationCmd", new[] { "9.842519685,3.280839895,0" });

            Assert.Equal(Result.Succeeded, r.Result);
            var connector = Assert.Single(r.Added, e => (string)e["name"] == "水泵接合器" && (string)e["class"] == "FamilyInstance");
            Assert.Equal(new double[] { 3000, 1000, 0 }, Mm(connector));
            Assert.Single(r.Added, e => (string)e["name"] == "止回阀" && (string)e["class"] == "FamilyInstance");
            Assert.Single(r.Added, e => (string)e["name"] == "闸阀" && (string)e["class"] == "FamilyInstance");
            // The main (at -1000 mm) is split and teed where the branch comes down to it.
            var tee = Assert.Single(r.Added, e => (string)e["name"] == "三通");
            Assert.Equal(new double[] { 300, 5000, -1000 }, Mm(tee));
            Assert.Contains(r.Changed, e => (int)e["id"] == 401);
        }

        [Fact]
        public void TheInletsCheckValveFacesTheMainAsItsGateValveDoes()
        {
            var r = AddIn.Host.Run(AddIn.Model("pump-combiner.json"), "PumpCombinerCreationCmd", new[] { "9.842519685,3.280839895,0" });

            // The inlet (turned 180 degrees) feeds the main along +X: the check and gate valves after it both face
            // that way, which their families do unturned.
            double Turn(string name) => System.Math.Round(((double?)Assert.Single(r.Added, e => (string)e["name"] == name && (string)e["class"] == "FamilyInstance")["rotation"] ?? 0) * 180 / System.Math.PI);
            Assert.Equal(180, Turn("水泵接合器"));
            Assert.Equal(0, Turn("止回阀"));
            Assert.Equal(0, Turn("闸阀"));
        }

        [Fact]
        public void TheFireTankStandsInTheTankRoomOnThreeBaseStripsWithItsDrainAndSupplyValvesAndItsRunsJoinTheRisers()
        {
            var r = AddIn.Host.Run(AddIn.Model("high-fire-tank-v.json"), "HighLevelFireWaterTankCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            // The tank goes to the room's centre, 500 mm above the top level (45 m).
            var tank = Assert.Single(r.Added, e => (string)e["name"] == "消防水箱" && (string)e["class"] == "FamilyInstance");
            Assert.Equal(new double[] { 4500, 4000, 45500 }, Mm(tank));
            // A 4000 mm tank (turned: its span measures 3999.99... mm) gets base strips at 1000, 2000 and 3000 mm across it.
            Assert.Equal(3, r.Added.Count(e => (string)e["name"] == "水箱基础" && (string)e["class"] == "FamilyInstance"));
            // The drain: 80 mm, 400 mm straight down from the tank's bottom connector.
            Assert.Contains(r.Added, e => (string)e["class"] == "Pipe" && System.Math.Round((double)e["diameter"] * 304.8) == 80
                && System.Math.Round(((double)e["curve"]["line"][0][2] - (double)e["curve"]["line"][1][2]) * 304.8) == 400);
            foreach (var valve in new[] { "球阀", "Y型过滤器", "倒流防止器", "水表", "自动记录流量计", "闸阀" })
                Assert.Contains(r.Added, e => (string)e["name"] == valve && (string)e["class"] == "FamilyInstance");
            // The room's floor (drawn before the room) is found, so no dialog says it has none. The supply run finds its
            // way from the supply riser (502) to the valve run, and the hydrant run reaches its riser (500): each riser's
            // top, brought to its run's height, is joined by an elbow to a new pipe of its system.
            Assert.DoesNotContain(r.Dialogs, d => d.Contains("没有楼板") || d.Contains("走不出去") || d.Contains("Exception"));
            foreach (var riser in new[] { 500, 502 })
            {
                var top = Assert.Single(r.Changed, e => (int)e["id"] == riser)["connectors"][1]["links"].Single();
                var elbow = Assert.Single(r.Added, e => (int)e["id"] == (int)top[0] && (string)e["name"] == "弯头");
                var run = elbow["connectors"].Select(c => (int)c["links"][0][0]).Single(id => id != riser);
                Assert.Contains(r.Added, e => (int)e["id"] == run && (string)e["class"] == "Pipe" && (int)e["system"] == (riser == 500 ? 103 : 112));
            }
        }

        [Fact]
        public void TheFireTankTurnsItsWetConnectorsToTheAirValveBelowIt()
        {
            // high-fire-tank-v.json with the two wet air valves moved to the room's south side (y = 300 mm): of the four
            // trial turns only 270 degrees brings the tank's two wet connectors (at its local +X side) next to them.
            var model = AddIn.ModelWith("high-fire-tank-v.json", m =>
            {
                AddIn.Element(m, 501)["point"] = new JArray(4500 / 304.8, 300 / 304.8, 152.559055118);
                AddIn.Element(m, 505)["point"] = new JArray(4000 / 304.8, 300 / 304.8, 152.559055118);
            });
            var r = AddIn.Host.Run(model, "HighLevelFireWaterTankCmd");

            var tank = Assert.Single(r.Added, e => (string)e["name"] == "消防水箱" && (string)e["class"] == "FamilyInstance");
            Assert.Equal(270, System.Math.Round((double)tank["rotation"] * 180 / System.Math.PI));
        }

        [Fact]
        public void TheEnlargeChoiceOfTheRiserWindowGivesEachWetRoomADn160RiserAndVentStoredOnTheRoom()
        {
            var doc = new UIApplication(new Autodesk.Revit.ApplicationServices.Application()).OpenAndActivateDocument(AddIn.Model("sewage-vent-riser.json")).Document;
            var rooms = new[] { 301, 302, 303 }.Select(id => (Room)doc.GetElement(new ElementId(id))).ToList();
            var type = AddIn.Type("ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd.SewageVentRiserCmd");

            // What MakeUpOfSewageRiserForm hands on when closed with "增大管径" and a vent riser wanted.
            var args = new object[] { rooms, true, true, null, null, null, true };
            type.GetMethod("MainMethodOfSewageRiser").Invoke(System.Activator.CreateInstance(type), args);

            // The bathroom and the kitchen get a riser and a vent each; the bedroom none.
            Assert.Equal(4, ((System.Collections.Generic.List<Element>)args[5]).Count);
            var stored = doc.GetElement(new ElementId(301)).GetStoreDataEnitys("RoomPipingInformation");
            var riser = (Pipe)doc.GetElement(new ElementId(int.Parse(stored.First(d => d.ParameterName == "pipeId").DateToStore)));
            Assert.Equal(160, System.Math.Round(riser.Diameter * 304.8));
            var line = (Line)((LocationCurve)riser.Location).Curve;
            Assert.Equal(new double[] { 1700, 2100, 0 }, new[] { line.GetEndPoint(0).X, line.GetEndPoint(0).Y, line.GetEndPoint(0).Z }.Select(v => System.Math.Round(v * 304.8)));
            Assert.Equal(3000, System.Math.Round(line.GetEndPoint(1).Z * 304.8));
            var vent = (Pipe)doc.GetElement(new ElementId(int.Parse(stored.First(d => d.ParameterName == "ventilationId").DateToStore)));
            Assert.Equal("T通气管", doc.GetElement(vent.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).AsElementId()).Name);
            Assert.Equal(75, System.Math.Round(vent.Diameter * 304.8));
        }

        [Fact]
        public void TheRiserButtonOfTheDrainageWindowGivesTheSelectedHouseTypeARiserOnEveryFloorAboveGround()
        {
            var doc = DrainageSteps(AddIn.Model("drainage-application.json"), "SewageRiser");

            // Bathroom and kitchen on 2F and 3F (not 1F, at ground level): four risers, stored on their rooms
            // (the model's two stacks from B1 stand below ground).
            var risers = new FilteredElementCollector(doc).OfClass(typeof(Pipe)).Cast<Pipe>().Where(p => ((LocationCurve)p.Location).Curve.GetEndPoint(0).Z >= 0).ToList();
            Assert.Equal(4, risers.Count);
            Assert.Equal(new double[] { 3300, 3300, 6600, 6600 }, risers.Select(p => System.Math.Round(((LocationCurve)p.Location).Curve.GetEndPoint(0).Z * 304.8)).OrderBy(z => z));
            Assert.All(risers, p => Assert.Equal(110, System.Math.Round(p.Diameter * 304.8)));
        }

        /// <summary>
        /// The drainage window's command on a model with the first house type selected (2F), as the
        /// window hands it on; then the steps named, in the order of the window's buttons.
        /// </summary>
        private static Document DrainageSteps(string model, params string[] steps)
        {
            var (cmd, uidoc) = AddIn.StartUpToWindow(model, "DrainageApplicationCmd");
            var doc = uidoc.Document;
            var type = cmd.GetType();
            // The window lists the house types above ground and hands on the first dwelling of the one selected.
            var sums = ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo.UseRoomInfoUtil.GetRoomInfo(doc);
            sums.ForEach(s => s.unitTypes = s.unitTypes.Where(u => u.level.Elevation > 0).OrderBy(u => u.floor).ToList());
            type.GetField("trueSumUnitTypes").SetValue(cmd, sums);
            type.GetField("sumUnitTypes").SetValue(cmd, sums);
            type.GetField("unit").SetValue(cmd, sums[0]);
            type.GetField("level").SetValue(cmd, sums[0].unitTypes[0].level);
            type.GetField("unitTypeReturn").SetValue(cmd, sums[0].unitTypes[0]);
            type.GetMethod("Jump").Invoke(cmd, null);
            foreach (var step in steps) type.GetMethod(step).Invoke(cmd, null);
            return doc;
        }

        private static System.Collections.Generic.List<FamilyInstance> Instances(Document doc, string name) =>
            new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(f => f.Name == name).ToList();

        private static double[] Mm(XYZ p) => new[] { p.X, p.Y, p.Z }.Select(v => System.Math.Round(v * 304.8)).ToArray();

        private static double[] Mm(Pipe pipe, int end) => Mm(((LocationCurve)pipe.Location).Curve.GetEndPoint(end));

        private static System.Collections.Generic.List<Pipe> PipesAt(Document doc, double zMm) =>
            new FilteredElementCollector(doc).OfClass(typeof(Pipe)).Cast<Pipe>().Where(p => Mm(p, 0)[2] == zMm && Mm(p, 1)[2] == zMm).ToList();

        [Fact]
        public void TheCleanoutAndFloorDrainButtonsPlaceThemInTheBathroomBesideTheToilet()
        {
            var doc = DrainageSteps(AddIn.Model("drainage-application.json"), "CreateAcleaningPort", "FloorDrainGeneration");

            // The toilet (400, 1000) faces east: the cleanout goes 350 mm from its drain toward the south wall,
            // the side away from the riser (1700, 2100); the floor drain 400 mm along its wall to the north.
            var cleanout = Assert.Single(Instances(doc, "立式清扫口"));
            Assert.Equal(new double[] { 400, 650, 3300 }, Mm(((LocationPoint)cleanout.Location).Point));
            var drain = Assert.Single(Instances(doc, "地漏"));
            Assert.Equal(new double[] { 400, 1400, 3300 }, Mm(((LocationPoint)drain.Location).Point));
            Assert.Equal(75, System.Math.Round(drain.LookupParameter("出口直径").AsDouble() * 304.8));
        }

        [Fact]
        public void TheInspectionOpeningButtonThreadsAnOpeningOntoEachStackAMetreAboveEveryStoreyButTheTop()
        {
            var doc = DrainageSteps(AddIn.Model("drainage-application.json"), "CreateCheckpointAndConnector");

            var openings = Instances(doc, "立式检查口");
            Assert.Equal(6, openings.Count);
            // B1, 1F and 2F (3F is the top storey under the roof): -2300, 1000 and 4300 mm on both stacks.
            foreach (var x in new double[] { 1700, 4700 })
                Assert.Equal(new double[] { -2300, 1000, 4300 }, openings.Select(o => Mm(((LocationPoint)o.Location).Point)).Where(p => p[0] == x && p[1] == 2100).Select(p => p[2]).OrderBy(z => z));
            // Each stack is cut into four pieces between its openings.
            Assert.Equal(8, new FilteredElementCollector(doc).OfClass(typeof(Pipe)).GetElementCount());

            // A stack shorter than 3 m gets none.
            var shortStacks = AddIn.ModelWith("drainage-application.json", m =>
            {
                foreach (var e in ((JArray)m["elements"]).Where(e => (string)e["class"] == "Pipe")) e["curve"]["line"][1][2] = (-3300 + 2900) / 304.8;
            });
            Assert.Empty(Instances(DrainageSteps(shortStacks, "CreateCheckpointAndConnector"), "立式检查口"));
        }

        [Fact]
        public void TheInspectionOpeningButtonGivesEachOfTwoBathroomsAnHConnectorOnEveryStoreyButTheTop()
        {
            // drainage-application.json with the 2F kitchen (150) made a second bathroom, and a vent stack (900, 901)
            // 200 mm beside each drain stack, stored on its room.
            var model = AddIn.ModelWith("drainage-application.json", m =>
            {
                AddIn.Element(m, 150)["name"] = "卫生间";
                foreach (var (room, stack, vent) in new[] { (149, 121, 900), (150, 122, 901) })
                {
                    var pipe = (JObject)AddIn.Element(m, stack).DeepClone();
                    pipe["id"] = vent;
                    pipe["system"] = 103;
                    foreach (var end in pipe["curve"]["line"]) end[0] = (double)end[0] + 200 / 304.8;
                    ((JArray)m["elements"]).Add(pipe);
                    var data = (JValue)AddIn.Element(m, room)["storage"].First.First["Data"];
                    data.Value = ((string)data).Replace("</ArrayOfModelData>", "<ModelData><ParameterName>ventilationId</ParameterName><DateToStore>" + vent + "</DateToStore></ModelData>\n</ArrayOfModelData>");
                }
            });
            var doc = DrainageSteps(model, "CreateCheckpointAndConnector");

            // 1F, 2F and 3F (the roof has none): 1300 mm above each, on both stacks.
            var connectors = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(f => f.Name.StartsWith("H连接件")).ToList();
            foreach (var x in new double[] { 1700, 4700 })
                Assert.Equal(new double[] { 1300, 4600, 7900 }, connectors.Select(c => Mm(((LocationPoint)c.Location).Point)).Where(p => p[0] == x).Select(p => p[2]).OrderBy(z => z));
        }

        [Fact]
        public void TheBranchButtonRunsTheBathroomAndKitchenBranchesToTheirStacks()
        {
            var doc = DrainageSteps(AddIn.Model("drainage-application.json"), "WastewaterHorizontalPipe");

            // The bathroom's branches: dn100, 400 mm under the floor (3300 mm), meeting at its stack.
            var bath = PipesAt(doc, 2900);
            Assert.Equal(2, bath.Count);
            Assert.All(bath, p => Assert.Equal(100, System.Math.Round(p.Diameter * 304.8)));
            Assert.All(bath, p => Assert.Equal(new double[] { 1700, 2100, 2900 }, Mm(p, 1)));
            // The kitchen's: dn75 from the sink (3500, 300) to its stack, 150 mm above the floor.
            var kitchen = Assert.Single(PipesAt(doc, 3450));
            Assert.Equal(75, System.Math.Round(kitchen.Diameter * 304.8));
            Assert.Equal(new double[] { 3500, 300, 3450 }, Mm(kitchen, 0));
            Assert.Equal(new double[] { 4700, 2100, 3450 }, Mm(kitchen, 1));
        }

        [Fact]
        public void TheFixtureAndStackButtonsTieTheToiletIntoItsBranchAndTheKitchenBranchIntoItsStack()
        {
            var doc = DrainageSteps(AddIn.Model("drainage-application.json"), "WastewaterHorizontalPipe", "ComponentConnection", "HorizontalRiserConnection");

            // The toilet's drain drops 120 mm, turns through an elbow and joins the bathroom branch in a tee.
            var elbow = Assert.Single(Instances(doc, "弯头"));
            Assert.Equal(new double[] { 400, 1000, 3180 }, Mm(((LocationPoint)elbow.Location).Point));
            var tees = Instances(doc, "三通").Select(t => Mm(((LocationPoint)t.Location).Point)).ToList();
            Assert.Contains(new double[] { 400, 2100, 2900 }, tees);
            // The kitchen branch meets its stack in a tee, which cuts the stack there.
            Assert.Contains(new double[] { 4700, 2100, 3450 }, tees);
            var stack = new FilteredElementCollector(doc).OfClass(typeof(Pipe)).Cast<Pipe>().Single(p => Mm(p, 0).SequenceEqual(new double[] { 4700, 2100, -3300 }));
            Assert.Equal(3450, Mm(stack, 1)[2]);
        }

        [Fact]
        public void TheDiameterButtonTagsTheKitchenBranchOnTheDrawingPlanOnceTheStepsBeforeHaveRun()
        {
            // A house type with no stacks yet: the riser button draws them a storey high, the branch sits on the riser.
            var model = AddIn.ModelWith("drainage-application.json", m =>
            {
                ((JArray)m["elements"]).Where(e => (string)e["class"] == "Pipe").ToList().ForEach(e => e.Remove());
                foreach (var e in m["elements"]) ((JObject)e).Remove("storage");
            });
            var doc = DrainageSteps(model, "SewageRiser", "WastewaterHorizontalPipe", "ComponentConnection", "HorizontalRiserConnection", "Calculation");

            var tag = Assert.Single(new FilteredElementCollector(doc).OfClass(typeof(IndependentTag)).Cast<IndependentTag>());
            Assert.Equal("2F-给排水出图平面", doc.GetElement(tag.OwnerViewId).Name);
            Assert.Equal("管道尺寸标记-0.8", doc.GetElement(tag.GetTypeId()).Name);
            var branch = (Pipe)doc.GetElement(tag.TaggedLocalElementId);
            Assert.Equal(new double[] { 3500, 300, 3450 }, Mm(branch, 0));
            Assert.Equal(75, System.Math.Round(branch.Diameter * 304.8));
        }
    }
}
