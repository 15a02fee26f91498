/*
 * A plain holder for a level's integer id, name and elevation; each property reads and writes its
 * private backing field unchanged.
 */
using Autodesk.Revit.DB;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.entity
{
    public class LevelHelp_Combobox
    {
        private int levelId;
        public int LevelId
        {
            get
            {
                return levelId;
            }

            set
            {
                levelId = value;
            }
        }

        private string levelName;
        public string LevelName
        {
            get
            {
                return levelName;
            }

            set
            {
                levelName = value;
            }
        }

        private double elevation;
        /// <summary>
        /// Stored exactly as set, with no unit conversion, so the value carries whatever units the
        /// caller used.
        /// </summary>
        public double Elevation
        {
            get
            {
                return elevation;
            }

            set
            {
                elevation = value;
            }
        }


    }
}
