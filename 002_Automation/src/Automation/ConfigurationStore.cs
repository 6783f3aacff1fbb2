/*
 * Reads keys from an application configuration's appSettings section, opened either from the
 * running executable's own config file or from a file at a given path. GetSetting turns a missing
 * key into an empty string, and DisclaimerKeys relies on that to fall back to a default.
 */
using System.Configuration;

namespace Automation
 {
    class ConfigurationStore
     {
        private Configuration _configuration;
        public ConfigurationStore()
         {
            _configuration = ConfigurationManager.OpenExeConfiguration(
                ConfigurationUserLevel.None);
        }
        public ConfigurationStore(string configFilePath)
         {
            var fileMap = new ExeConfigurationFileMap();
            fileMap.ExeConfigFilename = configFilePath;
            _configuration = ConfigurationManager.OpenMappedExeConfiguration(fileMap,
                ConfigurationUserLevel.None);
        }
        public string DisclaimerKeys
         {
            get
             {
                string keys = GetSetting("KeysToHandleDisclaimer");
                // A key that is absent and a key set to an empty value both end up as "ENTER".
                if (string.IsNullOrEmpty(keys))
                 {
                    keys = "ENTER";
                }
                return keys;
            }
        }
        /// <summary>
        /// The indexer returns null for a key that is not present, which is why it is checked
        /// before reading Value.
        /// </summary>
        string GetSetting(string key)
         {
            if (_configuration.AppSettings.Settings[key] != null)
             {
                return _configuration.AppSettings.Settings[key].Value;
            }
            return string.Empty;
        }
        void SetSetting(string key, string value)
        {
            _configuration.AppSettings.Settings[key].Value = value;
            _configuration.Save(ConfigurationSaveMode.Modified);
        }
    }
}
