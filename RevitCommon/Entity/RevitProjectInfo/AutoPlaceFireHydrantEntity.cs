using System.Collections.Generic;

namespace ObnoRex.RevitCommon.Entity.RevitProjectInfo
{
    /// <summary>The hydrants placed on a level, as the hydrant command stores them in the model.</summary>
    public class AutoPlaceFireHydrantEntity
    {
        public List<FireHydrantXyzEntity> XyzAndSystem { get; set; } = new List<FireHydrantXyzEntity>();
    }
}
