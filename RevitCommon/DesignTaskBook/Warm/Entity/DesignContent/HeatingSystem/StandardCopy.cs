using System.Collections.Generic;

namespace DesignTaskBook.Warm.Entity.DesignContent.HeatingSystem
{
    /// <summary>A standard floor: the level laid out first (LevelEntity) and the levels copied from it.</summary>
    public class StandardCopy
    {
        public LevelEntity LevelEntity { get; set; }
        public List<LevelEntity> LevelEntitys { get; set; } = new List<LevelEntity>();
    }
}
