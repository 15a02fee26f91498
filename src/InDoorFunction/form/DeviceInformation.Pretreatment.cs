using System.Linq;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.ResidentialWaterMonomer.InDoorFunction.form
{
    public partial class DeviceInformation
    {
        /// <summary>The work the window raises when it closes: sizes the dwelling's pipes with the equivalents the table holds, and reports what went wrong.</summary>
        public void Pretreatment()
        {
            cmd.CalculateDiameters(preInfoEntities.ToList(), out var log, out var error);
            if (error.Length > 0) JtTaskDialog.Show(ObnoRex.RevitCommon.Command.YjBaseCommand.TaskDialog, error.ToString());
        }
    }
}
