using System.Linq;
using Autodesk.Revit.UI;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class PipeDiameterTests
    {
        [Fact]
        public void TheRiserFromThePumpRoomCarriesTheSumOfItsBranchesAndEachPipeIsSizedFromItsLoad()
        {
            // pipe-diameter-calculation.json: a J riser (113) from -500 mm in the basement water room (水泵房) up
            // into the room above on F1, a tee, and two DN50 branches to basins: 115 to one with
            // 给水当量 0.75 / 额定流量 0.15, 117 to one with 1.0 / 0.2.
            var r = AddIn.Host.Run(AddIn.Model("pipe-diameter-calculation.json"), "CalculationPipeDiameter");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Empty(r.Dialogs);
            var pipes = r.Changed.Where(e => (string)e["class"] == "Pipe").ToDictionary(p => (int)p["id"]);
            Assert.Equal(new[] { 113, 115, 117 }, pipes.Keys.OrderBy(i => i));
            foreach (var (id, equivalent, flow, dn) in new[] { (113, 1.75, 0.35, 20.0), (115, 0.75, 0.15, 15.0), (117, 1.0, 0.2, 20.0) })
            {
                // Each pipe holds the load below it under its own name, and is sized from its equivalents.
                Assert.Equal(equivalent, (double)pipes[id]["parameters"]["给水当量"], 6);
                Assert.Equal(flow, (double)pipes[id]["parameters"]["额定流量"], 6);
                Assert.Equal(dn, (double)pipes[id]["parameters"]["新管径"]);
                Assert.Equal(dn, (double)pipes[id]["diameter"] * 304.8, 3);
            }
        }

        [Fact]
        public void ABasinThatAlsoCarriesItsWorkingPressureStillAddsItsEquivalents()
        {
            // The same network, each basin carrying 工作压力 0.1 beside its 给水当量 and 额定流量.
            var model = AddIn.ModelWith("pipe-diameter-calculation.json", m =>
            {
                foreach (var id in new[] { 116, 118 })
                {
                    AddIn.Element(m, id)["parameters"]["工作压力"] = 0.1;
                }
            });
            var r = AddIn.Host.Run(model, "CalculationPipeDiameter");

            Assert.Equal(Result.Succeeded, r.Result);
            var pipes = r.Changed.Where(e => (string)e["class"] == "Pipe").ToDictionary(p => (int)p["id"]);
            foreach (var (id, equivalent, dn) in new[] { (113, 1.75, 20.0), (115, 0.75, 15.0), (117, 1.0, 20.0) })
            {
                Assert.Equal(equivalent, (double)pipes[id]["parameters"]["给水当量"], 6);
                Assert.Equal(dn, (double)pipes[id]["parameters"]["新管径"]);
            }
        }

        [Fact]
        public void AWaterRoomWithNoRoomAboveItOnF1DoesNotStopTheOthersPipesBeingSized()
        {
            // The same network, and a second basement water room (水箱间) 20 ft east with no room above it.
            var model = AddIn.ModelWith("pipe-diameter-calculation.json", m =>
            {
                var tank = (Newtonsoft.Json.Linq.JObject)AddIn.Element(m, 107).DeepClone();
                tank["id"] = 900;
                tank["name"] = "水箱间";
                foreach (var xyz in tank["boundary"].SelectTokens("$..line[*]").Append(tank["point"])) xyz[0] = (double)xyz[0] + 20;
                ((Newtonsoft.Json.Linq.JArray)m["elements"]).Add(tank);
            });
            var r = AddIn.Host.Run(model, "CalculationPipeDiameter");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Empty(r.Dialogs);
            var pipes = r.Changed.Where(e => (string)e["class"] == "Pipe").ToDictionary(p => (int)p["id"]);
            Assert.Equal(1.75, (double)pipes[113]["parameters"]["给水当量"], 6);
            Assert.Equal(20.0, (double)pipes[113]["parameters"]["新管径"]);
        }

        [Fact]
        public void ADoorWithoutTheApartmentDoorParameterDoesNotStopThePipesBeingSized()
        {
            // The same network, and a plain door in the F1 bathroom that carries no 户型门.
            var model = AddIn.ModelWith("pipe-diameter-calculation.json", m =>
            {
                var elements = (Newtonsoft.Json.Linq.JArray)m["elements"];
                elements.Add(Newtonsoft.Json.Linq.JObject.Parse("{'id':901,'class':'Family','name':'单扇平开门','category':'OST_Doors'}"));
                elements.Add(Newtonsoft.Json.Linq.JObject.Parse("{'id':902,'class':'FamilySymbol','name':'M0821','category':'OST_Doors','family':901}"));
                elements.Add(Newtonsoft.Json.Linq.JObject.Parse("{'id':903,'class':'FamilyInstance','name':'M0821','category':'OST_Doors','type':902,'level':103,'point':[3.0,1.0,0.0]}"));
            });
            var r = AddIn.Host.Run(model, "CalculationPipeDiameter");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Empty(r.Dialogs);
            var pipes = r.Changed.Where(e => (string)e["class"] == "Pipe").ToDictionary(p => (int)p["id"]);
            Assert.Equal(1.75, (double)pipes[113]["parameters"]["给水当量"], 6);
            Assert.Equal(20.0, (double)pipes[113]["parameters"]["新管径"]);
        }
        [Fact]
        public void AnAirVentOnTheTeeAtopTheRiserDoesNotStopThePipesBeingSized()
        {
            // The same network, an automatic air vent (自动排气阀) on the tee's west outlet in place of branch 117 and its basin.
            var model = AddIn.ModelWith("pipe-diameter-calculation.json", m =>
            {
                var elements = (Newtonsoft.Json.Linq.JArray)m["elements"];
                AddIn.Element(m, 117).Remove();
                elements.Add(Newtonsoft.Json.Linq.JObject.Parse("{'id':901,'class':'Family','name':'自动排气阀','category':'OST_PipeAccessory'}"));
                elements.Add(Newtonsoft.Json.Linq.JObject.Parse("{'id':902,'class':'FamilySymbol','name':'自动排气阀','category':'OST_PipeAccessory','family':901}"));
                var vent = AddIn.Element(m, 118);
                vent.Merge(Newtonsoft.Json.Linq.JObject.Parse("{'name':'自动排气阀','category':'OST_PipeAccessory','type':902,'point':[4.921259843,4.921259843,8.202099738],'connectors':[{'origin':[0,0,0],'direction':[-1,0,0],'radius':0.03280839895013123,'links':[[114,2]]}]}"), new Newtonsoft.Json.Linq.JsonMergeSettings { MergeArrayHandling = Newtonsoft.Json.Linq.MergeArrayHandling.Replace });
                vent.Remove("parameters");
                AddIn.Element(m, 114)["connectors"][2]["links"] = Newtonsoft.Json.Linq.JArray.Parse("[[118,0]]");
            });
            var r = AddIn.Host.Run(model, "CalculationPipeDiameter");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Empty(r.Dialogs);
            var pipes = r.Changed.Where(e => (string)e["class"] == "Pipe").ToDictionary(p => (int)p["id"]);
            Assert.Equal(0.75, (double)pipes[113]["parameters"]["给水当量"], 6);
            Assert.Equal(15.0, (double)pipes[113]["parameters"]["新管径"]);
            Assert.Equal(15.0, (double)pipes[115]["diameter"] * 304.8, 3);
        }
    }
}
