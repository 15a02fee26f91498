namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Entity.Heating
{
    /// <summary>A level as the level settings store it: name, height (m) and standard-floor mark.</summary>
    public class DFLevelMsg
    {
        public string LevelName { get; set; }
        public double LevelHeight { get; set; }
        public string MarkerLevel { get; set; }
    }
}
