using System.Collections.Generic;
using ObnoRex.RevitCommon.Entity.RevitEnum;

namespace ObnoRex.RevitCommon.Entity.RevitProjectInfo
{
    /// <summary>One named value kept in extensible storage; a Model value holds its sub-values.</summary>
    public class ModelData
    {
        public string ParameterName { get; set; }

        public string DateToStore { get; set; }

        public SimpleType SimpleType { get; set; }

        public List<ModelData> SubModelDatas { get; set; } = new List<ModelData>();
    }
}
