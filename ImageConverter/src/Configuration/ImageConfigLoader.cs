/*
 * Reads an ImageConversionConfig from an XML file. If no file exists at the XML form of the path,
 * it first writes a default config with ImageConfigSaver. The default config carries only the
 * chosen converter type. Both classes share GetConfigPath, so the file that is written is the same
 * one that is then opened.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;
using ImageConverter.Converter.ImageConverters;

namespace ImageConverter.Configuration
{
    public class ImageConfigLoader : BaseConfigSaveLoadLogic
    {
        private readonly XmlSerializer _xmlSerializer;

        private readonly ImageConfigSaver _configSaver;

        public ImageConfigLoader()
        {
            _xmlSerializer = new XmlSerializer(typeof(ImageConversionConfig));
            _configSaver = new ImageConfigSaver();
        }

        public ImageConversionConfig Load(string path,
            ImageConverterType selectedConverter = ImageConverterType.None)
        {
            string configPath = GetConfigPath(path);
            // This must run before the FileStream opens, because FileMode.Open throws when the
            // file does not exist.
            CreateConfigIfNeeded(configPath, selectedConverter);
            using (FileStream fileStream = new FileStream(configPath, FileMode.Open))
            {
                using (StreamReader streamReader = new StreamReader(fileStream, Encoding.UTF8))
                {
                    // The serializer is built for ImageConversionConfig, so an XML file with a
                    // different root element fails here rather than loading.
                    return _xmlSerializer.Deserialize(streamReader) as ImageConversionConfig;
                }
            }
        }

        private void CreateConfigIfNeeded(string path, ImageConverterType selectedConverter)
        {
            // The path is already normalised by Load, so this second call returns it unchanged.
            string configPath = GetConfigPath(path);
            if (!File.Exists(configPath))
            {
                ImageConversionConfig config = GetDefaultConfig(selectedConverter);
                _configSaver.Save(config, configPath);
            }
        }

        private ImageConversionConfig GetDefaultConfig(ImageConverterType selectedConverter)
        {
            // Every setting except the converter type keeps the defaults that the
            // ImageConversionConfig constructor and its sub-configs fill in.
            return new ImageConversionConfig {ConverterType = selectedConverter};
        }
    }
}
