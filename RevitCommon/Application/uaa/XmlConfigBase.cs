using System.IO;
using System.Xml.Serialization;

namespace ObnoRex.RevitCommon.Application.uaa
{
    /// <summary>
    /// A settings object kept in its own XML file (ConfigFile, named by SetConfigFile). Load reads the file
    /// from the given folder, or from the folder of the settings type's assembly when none is given; when
    /// there is no file it returns the defaults of InitConfig.
    /// </summary>
    public abstract class XmlConfigBase
    {
        [XmlIgnore]
        public string ConfigFile { get; set; }

        public abstract object InitConfig();

        public abstract void SetConfigFile();

        public T Load<T>(string folder) where T : XmlConfigBase
        {
            SetConfigFile();
            var path = Path.Combine(folder ?? Path.GetDirectoryName(GetType().Assembly.Location), ConfigFile);
            if (!File.Exists(path)) return (T)InitConfig();
            using (var reader = File.OpenRead(path))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }
    }
}
