/*
 * A flat record of pipe-related values held as strings and integers; until a caller assigns them,
 * the strings are null and the integers zero.
 */
namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.entity
{
    public class PipeInfo
    {
        public PipeInfo()
        {
        }

        public string elementId { get; set; }
        public int iscreat { get; set; }
        public string hosname { get; set; }
        public int hosid { get; set; }
        public string conCreate { get; set; }
        public string onSolar { get; set; }
    }
}
