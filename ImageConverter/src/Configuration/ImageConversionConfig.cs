/*
 * Root object that is serialized to and from the config XML.
 */
using ImageConverter.Converter.ImageConverters;
using ImageConverter.Generators;

namespace ImageConverter.Configuration
{
    public class ImageConversionConfig
    {
        /// <summary>
        /// The sub-configs are created here so that a new config is fully usable. The serializer
        /// also calls this constructor first, so any element missing from the XML keeps these
        /// defaults.
        /// </summary>
        public ImageConversionConfig()
        {
            GreyscaleConfig = new GreyscaleConfig();
            FourColorsConfig = new FourColorsConfig();
            SbsConversionConfig = new SbsConversionConfig();
        }

        public ImageConverterType ConverterType { get; set; }

        /// <summary>
        /// When not set, this holds the enum's zero value.
        /// </summary>
        public CharSetGeneratorType CharSetGeneratorType { get; set; }

        public GreyscaleConfig GreyscaleConfig { get; set; }

        public FourColorsConfig FourColorsConfig { get; set; }

        public SbsConversionConfig SbsConversionConfig { get; set; }
    }
}
