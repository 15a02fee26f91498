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

        public static SoftWareType REVIT { get; } = new SoftWareType("REVIT");

        public static SoftWareType RevitSoftware { get; } = new SoftWareType("RevitSoftware");

        public static SoftWareType Elec { get; } = new SoftWareType("Elec");

        public static SoftWareType ECW_RESIDENTIAL { get; } = new SoftWareType("ECW_RESIDENTIAL");

        public static SoftWareType Arch { get; } = new SoftWareType("Arch");
        public static SoftWareType Creat { get; } = new SoftWareType("Creat");
        public static SoftWareType Warm { get; } = new SoftWareType("Warm");
        public static SoftWareType Water { get; } = new SoftWareType("Water");
    

        public static SoftWareType General { get; } = new SoftWareType("General");
    }
}



