using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    /// <summary>
    /// Held in the build only while FireHydrant/cmd/BasemenFireHydrantCmd.cs is out of it (see the
    /// csproj): the two members of the basement command that AutoPlaceFireHydrantForm reads, and
    /// the fire-compartment outlines FireHydranPlaceCmd reads.
    /// </summary>
    public class BasemenFireHydrantCmd
    {
        public Document document;
        public Dictionary<string, List<Level>> keyValuePairs = new Dictionary<string, List<Level>>();

        private StringBuilder cathMessage = new StringBuilder();
        private StringBuilder userMessage = new StringBuilder();

        /// <summary>BasemenFireHydrantCmd's own GetFilledRegion (FireHydranPlaceCmd calls it), held here while that file is out.</summary>
        public List<PartitionFireEntity> GetFilledRegion(ElementId levelId, List<Room> publicRooms, double Z)
        {
            List<PartitionFireEntity> partitionFireEntities = new List<PartitionFireEntity>();
            try
            {
                FilteredElementCollector filteredElementCollector = new FilteredElementCollector(YjBaseCommand.Doc);
                ViewPlan viewPlan1 = filteredElementCollector.OfClass(typeof(ViewPlan)).Where(x => ((x as ViewPlan).ViewType == ViewType.AreaPlan) && x.Name.Contains("防火") && (((x as ViewPlan).GenLevel != null) && (x as ViewPlan).GenLevel.Id == levelId)).FirstOrDefault() as ViewPlan;
                // If there is no area plan with 防火 for this level, viewPlan1 is null. The
                // exception is then caught, and an empty list comes back with the error logged.
                List<FilledRegion> filledRegions = viewPlan1.GetAllFireZoneByView<FilledRegion>();
                foreach (FilledRegion filledRegion in filledRegions)
                {
                    List<Curve> filledCurves = filledRegion.GetBoundaries().FirstOrDefault().ToList();
                    filledCurves.SetCurvesZ(Z);
                    List<List<Curve>> roomCurves1 = new List<List<Curve>>();
                    List<List<Curve>> roomCurves1s = new List<List<Curve>>();
                    foreach (var room in publicRooms)
                    {
                        if (room.GetPoint().UniteZ(Z).IsInPolygon(filledCurves, false))
                        {
                            List<List<Curve>> curves1 = new List<List<Curve>>();
                            foreach (var item in room.GetCurve())
                            {
                                var list = item;
                                list.SetCurvesZ(Z);
                                JtCurve.Merge(ref list, 0.001);
                                curves1.Add(list);
                            }
                            // Lift, shaft, electrical and patio rooms are added to the zone
                            // outline curves. They are not counted in the room area that coverage
                            // is measured against.
                            if (room.IsElevator() || room.IsTubeWell() || room.IsElectricRooms() || room.IsPatio())
                            {
                                roomCurves1s.AddRange(curves1);
                            }
                            else
                            {
                                roomCurves1.AddRange(curves1);
                            }
                        }
                    }
                    List<Curve> curves = roomCurves1s.MergeCollection();
                    filledCurves.AddRange(curves);
                    filledCurves.LineGroupSorting(null, 0.001);
                    partitionFireEntities.Add(new PartitionFireEntity(filledRegion, filledCurves, roomCurves1));
                }
            }
            catch (Exception ee)
            {
                userMessage.AddLine("获取防火分区失败");
                cathMessage.AddLine(ee.ExceptionMessage());
            }
            return partitionFireEntities;
        }
    }
}
