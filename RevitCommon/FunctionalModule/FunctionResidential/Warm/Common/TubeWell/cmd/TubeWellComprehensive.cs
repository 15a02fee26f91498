using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using DesignTaskBook.Warm.Entity.DesignContent.HeatingSystem;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common.entity;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common.TubeWell.cmd
{
    /// <summary>Lays out the heating pipes of the pipe shafts (管井: rooms whose name holds "管井" or "暖井").</summary>
    public class TubeWellComprehensive
    {
        /// <summary>Diameter of the risers, in mm.</summary>
        public const double RiserDiameterMm = 32;

        /// <summary>Spacing of the supply and return risers, either side of the shaft's centre, in mm.</summary>
        public const double RiserSpacingMm = 150;

        /// <summary>How far the risers rise above the zone's top level, in mm (to serve its branches).</summary>
        public const double RiserTopMm = 1000;

        /// <summary>
        /// HouseRiser: in each shaft on the bottom level of each selected zone that has its supply and return
        /// systems, a supply and a return riser (the zone's pipe type) from that level to RiserTopMm above the
        /// zone's top level. Returns the ids of the new pipes.
        /// </summary>
        public List<ElementId> Comprehensive(Document document, MajorEnum major, List<HeatingAutoDesignEntity> zones)
        {
            var created = new List<ElementId>();
            var rooms = new FilteredElementCollector(document).OfClass(typeof(Room)).Cast<Room>()
                .Where(r => r.Name.Contains("管井") || r.Name.Contains("暖井")).ToList();
            using (var transaction = new Transaction(document, "户内立管"))
            {
                transaction.Start();
                foreach (var zone in zones.Where(z => z.IsSelected && z.SupplySystem != null && z.ReturnSystem != null && z.PipeType != null))
                {
                    var bottom = document.GetElement(new ElementId(zone.HeatingZone.SLevelId)) as Level;
                    var top = document.GetElement(new ElementId(zone.HeatingZone.ELevelId)) as Level;
                    if (bottom == null || top == null) continue;
                    foreach (var shaft in rooms.Where(r => r.LevelId == bottom.Id))
                    {
                        var centre = shaft.GetPoint();
                        var side = new XYZ(RiserSpacingMm / 304.8, 0, 0);
                        foreach (var (system, point) in new[] { (zone.SupplySystem, centre - side), (zone.ReturnSystem, centre + side) })
                        {
                            var riser = Pipe.Create(document, system.Id, zone.PipeType.Id, bottom.Id,
                                new XYZ(point.X, point.Y, bottom.Elevation), new XYZ(point.X, point.Y, top.Elevation + RiserTopMm / 304.8));
                            riser.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(RiserDiameterMm / 304.8);
                            created.Add(riser.Id);
                        }
                    }
                }
                transaction.Commit();
            }
            return created;
        }
    }
}
