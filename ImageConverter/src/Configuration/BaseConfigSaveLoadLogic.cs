/*
 * Base class that gives the config saver and loader one rule for mapping any given path to its XML
 * config path.
 */
using System.IO;

namespace ImageConverter.Configuration
{
    public abstract class BaseConfigSaveLoadLogic
    {
        private const string ConfigExtension = "xml";

        protected string GetConfigPath(string path)
        {
            // A path such as "settings.txt" becomes "settings.xml", and a path with no extension
            // gets ".xml" added.
            if (!path.EndsWith(ConfigExtension))
            {
                return Path.ChangeExtension(path, ConfigExtension);
            }

            return path;
        }
    }
}
