using System.Collections.Generic;
using System.Xml.Serialization;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.Entity.RevitProjectInfo
{
    /// <summary>
    /// The saved hydrant layout of one level: its hydrants (XyzsAndType) and its riser and ring-main
    /// markers (XyzAndSystem). Stored XML-serialized by StoreDateInfoRepair.
    /// </summary>
    public class AutoPlaceFireHydrantEntity
    {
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

        public List<FireHydrantXyzEntity> XyzAndSystem { get; set; }
    }
}
