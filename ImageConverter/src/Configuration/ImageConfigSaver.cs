/*
 * Writes an ImageConversionConfig as XML. The object is first serialized into an in-memory string,
 * and that string is then written to the XML form of the given path.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace ImageConverter.Configuration
{
    public class ImageConfigSaver : BaseConfigSaveLoadLogic
    {
        private readonly XmlSerializer _xmlSerializer;

        public ImageConfigSaver()
        {
            _xmlSerializer = new XmlSerializer(typeof(ImageConversionConfig));
        }

        public void Save(ImageConversionConfig config, string path)
        {
            var configPath = GetConfigPath(path);
            using (StringWriter sw = new StringWriter())
            {
                using (XmlWriter writer = XmlWriter.Create(sw))
                {
                    _xmlSerializer.Serialize(writer, config);

                    var xml = sw.ToString();
                    // File.WriteAllText replaces any file already at the path, so saving
                    // overwrites an earlier config.
                    File.WriteAllText(configPath, xml);
                }
            }
        }
    }
}
