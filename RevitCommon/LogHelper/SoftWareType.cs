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

        public static SoftWareType Primary { get; } = new SoftWareType("Primary");
        public static SoftWareType ApartmentDesignToolKit { get; } = new SoftWareType("ApartmentDesignToolKit");

        public static SoftWareType 机电同立 { get; } = new SoftWareType("机电同立");
    }
}
