/*
 * Declares two separate two-value enums, RunningStatus and CallObject, each with its first
 * constant at zero.
 */
using Autodesk.Revit.DB;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    public enum RunningStatus { InService,AfterRunning }
    public enum CallObject { Windows, Application}
}
