using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.entity;
using ObnoRex.ResidentialWaterMonomer.InDoorFunction.form;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;

namespace ObnoRex.ResidentialWaterMonomer.InDoorFunction.cmd
{
    /// <summary>
    /// Sizes the cold-water pipes of one dwelling: the device window (DeviceInformation) lists the
    /// dwelling's fixtures with their supply equivalents; when it closes, each pipe from the
    /// entrance on takes the diameter of the load of the fixtures it feeds.
    /// </summary>
    public class IndoorPipeDiameterCmd
    {
        public Document Doc { get; private set; }
        public YjBaseCommand Command { get; private set; }
        public FamilyInstance Door { get; private set; }
        public List<Room> Rooms { get; private set; }
        public dynamic Form { get; private set; }//DeviceInformation (dynamic: a member of a WPF type keeps the class from loading outside Revit)

        /// <summary>Keeps the dwelling (its entrance door and rooms) and opens the device window, whose closing raises the sizing.</summary>
        public void CreatePrerequisite(Document doc, YjBaseCommand command, FamilyInstance door, List<Room> rooms, ExternalCommandData commandData,
            ExternalEventHandlerBase externalEvent, out StringBuilder log, out StringBuilder error)
        {
            log = new StringBuilder();
            error = new StringBuilder();
            Doc = doc;
            Command = command;
            Door = door;
            Rooms = rooms;
            try
            {
                Form = new DeviceInformation(this, externalEvent, commandData);
                ParentWindowHandle.ParentWPFOwner.SetWinOwner(Form);
                Form.Show();
            }
            catch (Exception e)
            {
                error.AddLine(e.ExceptionMessage("设备信息窗口"));
            }
        }

        /// <summary>
        /// Sizes the dwelling's cold-water pipes ("家用冷水"): from the pipe nearest the entrance
        /// door, the network is followed through fittings and accessories; each pipe carries the
        /// supply equivalents (from the device table, by family name) of the fixtures beyond it and
        /// takes the diameter GB 50015 gives for that load (WaterPipe.GetSupplyDiameter). The
        /// sized pipes with their loads.
        /// </summary>
        public Dictionary<Pipe, double> CalculateDiameters(IEnumerable<PreInfoEntity> devices, out StringBuilder log, out StringBuilder error)
        {
            log = new StringBuilder();
            error = new StringBuilder();
            var loads = new Dictionary<Pipe, double>();
            var doorPoint = Door.GetPoint();
            var entry = new FilteredElementCollector(Doc).OfClass(typeof(Pipe)).Cast<Pipe>()
                .Where(p => p.GetParameter("系统类型")?.AsValueString()?.Contains("家用冷水") == true)
                .OrderBy(p => p.ConnectorManager.Connectors.Cast<Connector>().Min(c => c.Origin.UniteZ(0).DistanceTo(doorPoint.UniteZ(0))))
                .FirstOrDefault();
            if (entry == null)
            {
                error.AddLine("户型" + Door.Id + "没有家用冷水管道,无法推算管径");
                return loads;
            }
            var table = devices.Where(d => !string.IsNullOrEmpty(d.EquipmentName)).GroupBy(d => d.EquipmentName).ToDictionary(g => g.Key, g => g.First().Gsequivalent);
            var start = entry.ConnectorManager.Connectors.Cast<Connector>().OrderBy(c => c.Origin.UniteZ(0).DistanceTo(doorPoint.UniteZ(0))).First();
            Load(entry, start, table, loads, new HashSet<int>());
            using (var transaction = new Transaction(Doc, "修改管径"))
            {
                transaction.Start();
                foreach (var pair in loads.Where(p => p.Value > 0))
                {
                    var dn = WaterPipe.GetSupplyDiameter(pair.Value);
                    WaterPipe.UpdateMepCurveDiameter(pair.Key, dn.MmToFoot());
                    log.AddLine("管道" + pair.Key.Id + ": 当量" + pair.Value + ", DN" + dn);
                }
                transaction.Commit();
            }
            return loads;
        }

        /// <summary>The load beyond the element entered through the connector (a fixture's own equivalent; a pipe's or fitting's, the sum of what lies beyond its other connectors; other equipment's, as a manifold's, the sum beyond its other connectors of that system).</summary>
        private double Load(Element element, Connector entered, Dictionary<string, double> table, Dictionary<Pipe, double> loads, HashSet<int> seen)
        {
            if (!seen.Add(element.Id.IntegerValue)) return 0;
            var instance = element as FamilyInstance;
            var equipment = instance != null && instance.Category?.Id.IntegerValue != (int)BuiltInCategory.OST_PipeFitting
                && instance.Category?.Id.IntegerValue != (int)BuiltInCategory.OST_PipeAccessory;
            if (equipment && table.TryGetValue(instance.Symbol.FamilyName, out var equivalent)) return equivalent;
            // Equipment that is no fixture of the table (the manifold) hands the water on to its connectors of the system it is fed by.
            var connectors = element is MEPCurve curve ? curve.ConnectorManager.Connectors.Cast<Connector>()
                : instance?.MEPModel?.ConnectorManager.Connectors.Cast<Connector>().Where(c => !equipment || c.PipeSystemType == entered?.PipeSystemType) ?? Enumerable.Empty<Connector>();
            var sum = 0.0;
            foreach (var connector in connectors.Where(c => entered == null || c.Id != entered.Id || c.Owner.Id != entered.Owner.Id))
                foreach (Connector other in connector.AllRefs)
                    if (other.Owner is MEPCurve || other.Owner is FamilyInstance) sum += Load(other.Owner, other, table, loads, seen);
            if (element is Pipe pipe) loads[pipe] = sum;
            return sum;
        }
    }
}
