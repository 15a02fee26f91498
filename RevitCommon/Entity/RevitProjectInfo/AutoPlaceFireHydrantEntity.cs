using System.Collections.Generic;
using Autodesk.Revit.DB;
using System.Xml.Serialization;

namespace ObnoRex.RevitCommon.Entity.RevitProjectInfo
{
    /// <summary>The hydrants placed on a level, as the hydrant command stores them in the model.</summary>
    public class AutoPlaceFireHydrantEntity
    {
        public List<FireHydrantXyzEntity> XyzAndSystem { get; set; } = new List<FireHydrantXyzEntity>();
        public AutoPlaceFireHydrantEntity() { }

        public AutoPlaceFireHydrantEntity(ElementId levelId, List<FireHydrantXyzEntity> xyzsAndType, List<FireHydrantXyzEntity> xyzAndSystem)
        {
            LevelId = levelId;
            XyzsAndType = xyzsAndType;
            XyzAndSystem = xyzAndSystem;
        }

        [XmlIgnore]
        public ElementId LevelId { get; set; }

        /// <summary>The level's id number (the stored form of LevelId).</summary>
        public int Level
        {
            get => LevelId == null ? -1 : LevelId.IntegerValue;
            set => LevelId = new ElementId(value);
        }

        public List<FireHydrantXyzEntity> XyzsAndType { get; set; }
    }
}
