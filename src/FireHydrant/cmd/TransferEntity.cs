/*
 * Pairs an integer tag with a map from integer keys to lists of Revit pipes, as temporary storage
 * for vertical pipes. The parameterless constructor leaves Id at zero and the map null.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    /// <summary>
    /// 给不同功能的竖管使用的临时存储
    /// </summary>
    public class TransferEntity {

        /// <summary>
        /// tag 标志 世界
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// tag 标志位对应的实体 消火栓
        /// </summary>
        public Dictionary<int, List<Pipe>> keyValuePairs { get; set; }

        public TransferEntity()
        {

        }
        /// <summary>
        /// Keeps the caller's dictionary reference, so later edits to it show here.
        /// </summary>
        public TransferEntity(int id,Dictionary<int,List<Pipe>> keyValuePairs)
        {
            Id = id;
            this.keyValuePairs = keyValuePairs;
        }
    }
}
