using System.Collections.Generic;
using ObnoRex.RevitCommon.Entity.RevitEnum;

namespace ObnoRex.RevitCommon.Entity.RevitProjectInfo
{
    /// <summary>One named value to keep in extensible storage: a string, or (SimpleType.Map) named sub-values.</summary>
    public class ModelData
    {
        public string ParameterName { get; set; }
        public string DateToStore { get; set; }
        public SimpleType SimpleType { get; set; }
        public List<ModelData> SubModelDatas { get; set; } = new List<ModelData>();
    }
}
