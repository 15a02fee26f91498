using System.Collections.Generic;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.InfoCheck.Residential.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.InfoCheck.Residential.Enum;

namespace ObnoRex.ResidentialWaterMonomer.ReviewRAchInfo.Form
{
    /// <summary>
    /// A command whose check results ReviewRAchInfoForm shows: CheckInfoCmd (room information
    /// checks) and ReviewRAchInfoCmd (architecture checks) both open the window.
    /// </summary>
    public interface IReviewInfoSource
    {
        /// <summary>The results of each check.</summary>
        Dictionary<InfoCheckType, List<ListViewInfo_Model>> Infos { get; }

        /// <summary>Shows the elements of the row chosen in the window.</summary>
        void ShowElement();
    }
}
