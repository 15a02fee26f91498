using System.Collections.Generic;
using Autodesk.Revit.DB;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.entity;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.utils
{
    public static partial class FireHydrantUtil
    {
        /// <summary>
        /// Held in the build only while FireHydrant/utils/FireHydrantUtil.6.cs, which holds the
        /// real one, is out of it (see the csproj): no business levels and no unit doors.
        /// </summary>
        public static UndergroundBusinessRoom BusinessRoom(Document Doc, bool pd) =>
            new UndergroundBusinessRoom { Name = "", BusinessLevels = new List<Level>(), CompleteLevels = new List<Level>() };
    }
}
