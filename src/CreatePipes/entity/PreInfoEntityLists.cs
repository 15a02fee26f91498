/*
 * Keeps an observable list of PreInfoEntity items as an XML config through XmlConfigBase.
 * SetConfigFile fixes the file name, and InitConfig supplies the default content.
 */
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.Application.uaa;
using ObnoRex.RevitCommon.XmlConfig;
using System.Collections.ObjectModel;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.entity
{
    public class PreInfoEntityLists : XmlConfigBase
    {
        /// <summary>
        /// Builds and returns a new instance rather than filling this one, so the default list
        /// holds exactly one entry made by PreInfoEntity's parameterless constructor.
        /// </summary>
        public override object InitConfig()
        {
            var preInfoEntityList = new PreInfoEntityLists();
            var preinfoList = new ObservableCollection<PreInfoEntity>();
            preinfoList.Add(new PreInfoEntity());
            preInfoEntityList.LevelHelps = preinfoList;
            return preInfoEntityList;
        }

        public override void SetConfigFile()
        {
            ConfigFile = "PreInfoEntityLists.config";
        }

        private ObservableCollection<PreInfoEntity> levelHelps;
        /// <summary>
        /// Never returns null: a null field, including one assigned through the setter, is replaced
        /// by a new empty collection on the next read.
        /// </summary>
        public ObservableCollection<PreInfoEntity> LevelHelps
        {
            get
            {
                if (levelHelps == null)
                {
                    levelHelps = new ObservableCollection<PreInfoEntity>();
                }
                return levelHelps;
            }

            set
            {
                levelHelps = value;
            }
        }
    }
}
