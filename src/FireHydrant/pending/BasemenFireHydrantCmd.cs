using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    /// <summary>
    /// Held in the build only while FireHydrant/cmd/BasemenFireHydrantCmd.cs is out of it (see the
    /// csproj): the two members of the basement command that AutoPlaceFireHydrantForm reads.
    /// </summary>
    public class BasemenFireHydrantCmd
    {
        public Document document;
        public Dictionary<string, List<Level>> keyValuePairs = new Dictionary<string, List<Level>>();
    }
}
