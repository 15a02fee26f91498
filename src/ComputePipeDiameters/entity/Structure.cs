namespace ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.entity
{
    /// <summary>
    /// The loads carried by one node of a traced network: working pressure, supply load (J) and
    /// flow, drainage load (P) and flow.
    /// </summary>
    public class Structure
    {
        public double pressure;
        public double equivalentJ;
        public double flowJ;
        public double equivalentP;
        public double flowP;

        public Structure(bool isSeed, double pressure, double equivalentJ, double flowJ, double equivalentP, double flowP, int count, int level)
        {
            this.pressure = pressure;
            this.equivalentJ = equivalentJ;
            this.flowJ = flowJ;
            this.equivalentP = equivalentP;
            this.flowP = flowP;
        }
    }
}
