/*
 * Runs the water-supply and drainage calculation commands in the test host against JSON models,
 * then checks the dialogs shown and the text of the Word report written to the desktop. Each test
 * deletes the report first, so only a file written by this run can satisfy the asserts.
 */
using System.IO;
using System.Linq;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    public class CalculationSheetTests
    {
        private const string Report = "建筑给水设计书.docx";

        [Fact]
        public void WaterSupplySheetListsEachFloorsEquivalentsFromTheShaftRisers()
        {
            var path = AddIn.Desktop(Report);
            // Without this delete, a report left by an earlier test could pass the content checks,
            // and the no-file assert further down would fail.
            File.Delete(path);
            var r = AddIn.Host.Run(AddIn.Model("water-supply.json"), "WaterSupplyCalculationCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Equal(new[] { "提示: 计算书已生成到桌面" }, r.Dialogs);
            var text = AddIn.DocxText(path);
            // Floor, own equivalent, equivalent times the levels up to it (B1 counts), and from that total Ng the
            // probability 1/√Ng and the flow 0.2·U·Ng.
            Assert.Contains("住宅1#-;- -1F|5.5|11|0.3|0.66|70|", text);
            // Worked rows: 2F has 4 × 3 levels (B1, 1F, 2F) = 12, so U = 1/√12 ≈ 0.29 and flow =
            // 0.2 × 0.2887 × 12 ≈ 0.69. 3F has 3 × 4 = 12, which gives the same figures.
            Assert.Contains("住宅1#-;- -2F|4|12|0.29|0.69|70|", text);
            Assert.Contains("住宅1#-;- -3F|3|12|0.29|0.69|70|", text);
            // B1 adds to the totals above it, but it gets no row of its own.
            Assert.DoesNotContain("-B1|", text);
        }

        [Fact]
        public void WaterSupplySheetIsWrittenWhateverTheIdOfTheProjectInformation()
        {
            var path = AddIn.Desktop(Report);
            File.Delete(path);
            // Renumbers element 49504 to 49600, so the sheet must find the project information
            // some way other than by this id.
            var model = AddIn.ModelWith("water-supply.json", m => AddIn.Element(m, 49504)["id"] = 49600);
            var r = AddIn.Host.Run(model, "WaterSupplyCalculationCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Equal(new[] { "提示: 计算书已生成到桌面" }, r.Dialogs);
            Assert.Contains("住宅1#-;- -1F|5.5|11|0.3|0.66|70|", AddIn.DocxText(path));
        }

        [Fact]
        public void WaterSupplySheetGivesAStoreyWithNoRisersNoFlow()
        {
            var path = AddIn.Desktop(Report);
            File.Delete(path);
            // A roof level above 3F, with its plan but no rooms.
            var model = AddIn.ModelWith("water-supply.json", m =>
            {
                var elements = (JArray)m["elements"];
                // 29.527559055118 ft is 9000 mm. The level gets a plan view, so it is listed as a
                // storey even though it has no rooms.
                elements.Add(JObject.Parse("{\"class\": \"Level\", \"name\": \"屋面\", \"elevation\": 29.527559055118, \"id\": 130}"));
                elements.Add(JObject.Parse("{\"class\": \"ViewPlan\", \"name\": \"屋面-给排水建模平面\", \"level\": 130, \"viewType\": \"FloorPlan\", \"id\": 131}"));
            });
            var r = AddIn.Host.Run(model, "WaterSupplyCalculationCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Contains("住宅1#-;- -屋面|0|0|0|0|70|", AddIn.DocxText(path));
        }

        [Fact]
        public void WaterSupplySheetWithoutPartitionsOnlyWarns()
        {
            var path = AddIn.Desktop(Report);
            File.Delete(path);
            // Removing the stored data from element 49504 leaves the command with no partition
            // info to read.
            var model = AddIn.ModelWith("water-supply.json", m => AddIn.Element(m, 49504).Remove("storage"));
            var r = AddIn.Host.Run(model, "WaterSupplyCalculationCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            // The expected text is written with CRLF and converted to the platform newline, so the
            // comparison holds on any OS.
            Assert.Equal(new[] { "a: 没有设置分区信息，请检查\r\n", "a: 没有设置分区信息，请检查\r\n" }.Select(s => s.Replace("\r\n", System.Environment.NewLine)), r.Dialogs);
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void DrainageSheetListsTheLowestRiserUnderEachVentCap()
        {
            var path = AddIn.Desktop("排水计算书.docx");
            File.Delete(path);
            var r = AddIn.Host.Run(AddIn.Model("drainage-calculation.json"), "DrainageCalculationCmd");

            Assert.Equal(Result.Succeeded, r.Result);
            Assert.Equal(new[] { "温馨提示: 排水计算书已生成到桌面!" }, r.Dialogs);
            var text = AddIn.DocxText(path);
            // Caps in X order; under each the lowest vertical pipe: flow, equivalent, diameter in mm, pipe type.
            Assert.Contains("管道名称|管道流量L/s|管道类型|当量数|公称直径|管材|WS|2.56|立管|12|100|PVC-U|WS|1.2|立管|4.5|75|PVC-U|", text);
            // Values from pipes other than the lowest riser under each cap must not appear in the
            // sheet.
            Assert.DoesNotContain("|1.8|", text);
            Assert.DoesNotContain("|0.5|", text);
        }
    }
}
