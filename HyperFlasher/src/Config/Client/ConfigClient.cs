/*
 * Stores settings objects of type T as indented JSON files under the relative "config" directory.
 * Reading a missing file first writes a default-constructed T to it, so every read goes through
 * the file. A write replaces the whole file. Neither path creates the directory;
 * ConfigurationService creates it in its constructor.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace HyperFlasher.Config.Client
{
    public class ConfigClient<T>
    {
        public T GetConfig(string configFileName)
        {
            var configFilePath = GetConfigFilePath(configFileName);

            EnsureConfigExists(configFilePath);

            return GetConfigFromFile(configFilePath);
        }

        private static string GetConfigFilePath(string configFileName)
        {
            // The path is relative, so it resolves against the process's current directory.
            return Path.Combine(Constants.ConfigPath.ConfigRootDirectory, configFileName);
        }

        private static T GetConfigFromFile(string configFilePath)
        {
            var fileContent = File.ReadAllText(configFilePath);

            return JsonConvert.DeserializeObject<T>(fileContent);
        }

        private static void EnsureConfigExists(string configFilePath)
        {
            if (!File.Exists(configFilePath))
            {
                // Activator needs a public parameterless constructor on T, and that object's
                // default values become the initial file.
                var config = (T) Activator.CreateInstance(typeof(T));
                SaveConfig(configFilePath, config);
            }
        }

        private static void SaveConfig(string configFilePath, T config)
        {
            var jsonString = JsonConvert.SerializeObject(config, Formatting.Indented);
            File.WriteAllText(configFilePath, jsonString);
        }

        public void UpdateConfig(string configFileName, T config)
        {
            var configFilePath = GetConfigFilePath(configFileName);

            SaveConfig(configFilePath, config);
        }
    }
}
