/*
 * Plain data holder tying a name, its rooms, a door instance, a point and a plan view together,
 * filled through setters or all at once by the full constructor.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;


namespace ObnoRex.ResidentialWaterMonomer.WaterSupplyFlowChart.Entity
{
    public class FlowChartForWhomEntity
    {
        public string Name { get; set; }
        /// <summary>
        /// Starts as an empty list so rooms can be added without a null check; the full constructor
        /// replaces it with the caller's list.
        /// </summary>
        public List<Room> rooms = new List<Room>();

        public FamilyInstance door { get; set; }
        public XYZ isok { get; set; }

        public ViewPlan ViewPlan { get; set; }

        public FlowChartForWhomEntity()
        { }

        public FlowChartForWhomEntity(string name, List<Room> rooms, FamilyInstance door, XYZ isok, ViewPlan viewPlan)
        {
            this.Name = name;
            this.rooms = rooms;
            this.door = door;
            this.isok = isok;
            this.ViewPlan = viewPlan;
        }
    }
}
