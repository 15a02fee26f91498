using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using DesignTaskBook.Warm.Entity.DesignContent.HeatingSystem;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Entity.Heating
{
    public static class GetModelData
    {
        /// <summary>The heating piping systems, by name; those missing are made as copies of the first piping system type.</summary>
        public static readonly string[] HeatingSystemNames = { "采暖热供水", "采暖热回水", "低区采暖热供水", "低区采暖热回水", "高区采暖热供水", "高区采暖热回水" };

        /// <summary>
        /// The levels (above ground only when aboveGround) with the standard-floor mark the level settings
        /// (stored DFLevelMsg records) give them, lowest first.
        /// </summary>
        public static List<LevelEntity> GetStandardLevel(Document document, bool aboveGround)
        {
            var messages = new List<DFLevelMsg>();
            StoreDateInfoRepair.RevitDateGet(document, messages);
            return new FilteredElementCollector(document).OfClass(typeof(Level)).Cast<Level>().Where(l => !aboveGround || l.Elevation >= 0)
                .OrderBy(l => l.Elevation)
                .Select(l => new LevelEntity { ElementId = l.Id, LevelName = l.Name, MarkerBed = messages.FirstOrDefault(m => m.LevelName == l.Name)?.MarkerLevel })
                .ToList();
        }

        /// <summary>The heating piping system types (see HeatingSystemNames), made where missing.</summary>
        public static List<MEPSystemType> GetOrSetHeatingPipeSystem(Document document)
        {
            var all = new FilteredElementCollector(document).OfClass(typeof(PipingSystemType)).Cast<PipingSystemType>().ToList();
            var result = new List<MEPSystemType>();
            var missing = HeatingSystemNames.Where(n => all.All(t => t.Name != n)).ToList();
            if (missing.Count > 0 && all.Count > 0)
            {
                using (var transaction = new Transaction(document, "采暖系统"))
                {
                    transaction.Start();
                    foreach (var name in missing) all.Add((PipingSystemType)all[0].Duplicate(name));
                    transaction.Commit();
                }
            }
            result.AddRange(all.Where(t => HeatingSystemNames.Contains(t.Name)));
            return result;
        }
    }
}
