/*
 * Four red levels, 85 apart, from black to full red, used as output shades.
 */
namespace ImageConverter.Converter.ImageConverters {
    internal class ImageConverterConstants{
        public const int Black = 0;
        public const int Red1 = 85;
        public const int Red2 = 170;
        public const int Red3 = 255;
    }
}
