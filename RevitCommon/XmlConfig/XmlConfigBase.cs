using System;
using System.IO;
using System.Xml.Serialization;

namespace ObnoRex.RevitCommon.XmlConfig
{
    /// <summary>
    /// A settings object kept as XML in a file of its own (ConfigFile, set by SetConfigFile) in
    /// the given folder, or by default in %APPDATA%/ObnoRex; InitConfig gives its first contents.
    /// </summary>
    public abstract class XmlConfigBase
    {
        [XmlIgnore]
        public string ConfigFile { get; set; }

        [XmlIgnore]
        public string ConfigFolder { get; set; }

        /// <summary>The contents when no file is saved yet.</summary>
        public abstract object InitConfig();

        /// <summary>Sets ConfigFile, the settings file's name.</summary>
        public abstract void SetConfigFile();

        private string ConfigPath
        {
            get
            {
                var folder = string.IsNullOrEmpty(ConfigFolder)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObnoRex")
                    : ConfigFolder;
                return Path.Combine(folder, ConfigFile);
            }
        }

        /// <summary>The settings saved in the folder (null for the default one), or the first contents when none are.</summary>
        public T Load<T>(string folder) where T : XmlConfigBase
        {
            SetConfigFile();
            ConfigFolder = folder;
            T config = null;
            if (File.Exists(ConfigPath))
            {
                try
                {
                    using (var reader = new StreamReader(ConfigPath)) config = (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                }
                catch (InvalidOperationException)
                {
                    config = null;
                }
            }
            config = config ?? (T)InitConfig();
            config.ConfigFile = ConfigFile;
            config.ConfigFolder = folder;
            return config;
        }

        /// <summary>Writes the settings to their file.</summary>
        public void Save()
        {
            if (string.IsNullOrEmpty(ConfigFile)) SetConfigFile();
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            using (var writer = new StreamWriter(ConfigPath)) new XmlSerializer(GetType()).Serialize(writer, this);
        }
    }
}
