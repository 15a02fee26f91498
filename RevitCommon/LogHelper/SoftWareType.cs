/*
 * Names the products that logs are filed under. Each static property holds one instance, made once
 * when the class initializes. Its Name, which ToString also returns, is the folder DebugLog puts
 * between its Log folder and the log file. Outside code can only pick among these values and
 * cannot make new ones.
 */
namespace ObnoRex.RevitCommon.LogHelper
{
    /// <summary>The product a log belongs to; its name heads the log's folder.</summary>
    public class SoftWareType
    {
        /// <summary>
        /// Private, so the set of products is closed; as Equals is not overridden, two values stand
        /// for the same product only when they are the same instance.
        /// </summary>
        private SoftWareType(string name) { Name = name; }

        public string Name { get; }

        public static SoftWareType RevitArchitecture { get; } = new SoftWareType("RevitArchitecture");
        /// <summary>
        /// Revit is the product the one-argument DebugLog constructor files its logs under.
        /// </summary>
        public static SoftWareType Revit { get; } = new SoftWareType("Revit");

        public override string ToString() => Name;

        public static SoftWareType Primary { get; } = new SoftWareType("Primary");
        public static SoftWareType ApartmentDesignToolKit { get; } = new SoftWareType("ApartmentDesignToolKit");

        /// <summary>
        /// REVIT and Revit differ only in case; on a Windows file system, which ignores case by
        /// default, their logs land in the same folder.
        /// </summary>
        public static SoftWareType REVIT { get; } = new SoftWareType("REVIT");

        public static SoftWareType RevitSoftware { get; } = new SoftWareType("RevitSoftware");

        public static SoftWareType Elec { get; } = new SoftWareType("Elec");

        public static SoftWareType ECW_RESIDENTIAL { get; } = new SoftWareType("ECW_RESIDENTIAL");

        public static SoftWareType Arch { get; } = new SoftWareType("Arch");
        public static SoftWareType Creat { get; } = new SoftWareType("Creat");
        public static SoftWareType Warm { get; } = new SoftWareType("Warm");
        public static SoftWareType Water { get; } = new SoftWareType("Water");
    

        public static SoftWareType General { get; } = new SoftWareType("General");

        public static SoftWareType RevitInternal { get; } = new SoftWareType("RevitInternal");
        public static SoftWareType Residential_MonomerBlueBook { get; } = new SoftWareType("Residential_MonomerBlueBook");
        public static SoftWareType RWaterMonomer { get; } = new SoftWareType("RWaterMonomer");
        public static SoftWareType RVT16 { get; } = new SoftWareType("RVT16");
        public static SoftWareType LauRevitAndSetup { get; } = new SoftWareType("LauRevitAndSetup");
        public static SoftWareType HydropowerPlumbing { get; } = new SoftWareType("HydropowerPlumbing");
        public static SoftWareType DesignTaskBook2018 { get; } = new SoftWareType("DesignTaskBook2018");
        /// <summary>
        /// Default is only a name here; a DebugLog given no product uses Revit, not this value.
        /// </summary>
        public static SoftWareType Default { get; } = new SoftWareType("Default");
        public static SoftWareType CIVIL { get; } = new SoftWareType("CIVIL");
        public static SoftWareType RasService { get; } = new SoftWareType("RasService");
        public static SoftWareType RSTLCHK { get; } = new SoftWareType("RSTLCHK");
        /// <summary>
        /// Non-ASCII names like this one are used as written in the folder path.
        /// </summary>
        public static SoftWareType 独立 { get; } = new SoftWareType("独立");

        public static SoftWareType RevitModel { get; } = new SoftWareType("RevitModel");
        public static SoftWareType 日志文件 { get; } = new SoftWareType("日志文件");
        public static SoftWareType ResidentialWaterMonomer { get; } = new SoftWareType("ResidentialWaterMonomer");
        public static SoftWareType BaseResidential { get; } = new SoftWareType("BaseResidential");

        public static SoftWareType 机电同立 { get; } = new SoftWareType("机电同立");

        public static SoftWareType USE { get; } = new SoftWareType("USE");
        public static SoftWareType PrivateCloud { get; } = new SoftWareType("PrivateCloud");
        public static SoftWareType Mono { get; } = new SoftWareType("Mono");
        public static SoftWareType RevitPlugIn { get; } = new SoftWareType("RevitPlugIn");
        public static SoftWareType Building { get; } = new SoftWareType("Building");
        public static SoftWareType 市政 { get; } = new SoftWareType("市政");

        public static SoftWareType JT { get; } = new SoftWareType("JT");
        public static SoftWareType RevitAR { get; } = new SoftWareType("RevitAR");
        public static SoftWareType Casing2018 { get; } = new SoftWareType("Casing2018");
        /// <summary>
        /// Each name goes to Path.Combine unchanged as one path segment; none of the names here
        /// holds a path separator or a character a path forbids.
        /// </summary>
        public static SoftWareType RevitToSketchUpProject { get; } = new SoftWareType("RevitToSketchUpProject");
    }
}
