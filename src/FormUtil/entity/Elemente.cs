/*
 * Plain data holder pairing an integer Id with a Name string.
 */
namespace ObnoRex.ResidentialWaterMonomer.FormUtil.entity
{
    public class Elemente
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
