namespace ObnoRex.RevitCommon.LogHelper
{
    /// <summary>The product a log belongs to; its name heads the log's folder.</summary>
    public class SoftWareType
    {
        private SoftWareType(string name) { Name = name; }

        public string Name { get; }

        public static SoftWareType RevitArchitecture { get; } = new SoftWareType("RevitArchitecture");
        public static SoftWareType Revit { get; } = new SoftWareType("Revit");

        public override string ToString() => Name;

        public static SoftWareType Arch { get; } = new SoftWareType("Arch");
        public static SoftWareType Creat { get; } = new SoftWareType("Creat");
        public static SoftWareType Warm { get; } = new SoftWareType("Warm");
        public static SoftWareType Water { get; } = new SoftWareType("Water");

        public static SoftWareType RevitModel { get; } = new SoftWareType("RevitModel");
        public static SoftWareType 日志文件 { get; } = new SoftWareType("日志文件");
        public static SoftWareType ResidentialWaterMonomer { get; } = new SoftWareType("ResidentialWaterMonomer");
        public static SoftWareType BaseResidential { get; } = new SoftWareType("BaseResidential");
    }
}
