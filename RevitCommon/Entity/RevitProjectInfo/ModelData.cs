using System.Collections.Generic;
using ObnoRex.RevitCommon.Entity.RevitEnum;

namespace ObnoRex.RevitCommon.Entity.RevitProjectInfo
{
    /// <summary>A named value kept in an element's extensible storage, or a group of them (SubModelDatas).</summary>
    public class ModelData
    {
        public string ParameterName { get; set; }
        public string DateToStore { get; set; }
        public SimpleType SimpleType { get; set; }
        public List<ModelData> SubModelDatas { get; set; } = new List<ModelData>();
    }
}


