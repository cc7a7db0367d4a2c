/*
 * Contract for converting one frame under a configuration, optionally passed an existing
 * conversion result.
 */
using ImageConverter.Configuration;
using ImageConverter.Converter.ImageConverters.Result;

namespace ImageConverter.Converter.ImageConverters
{
    public interface IImageConverter
    {
        ImageConversionResult Convert(ImageFrame sourceFrame, ImageConversionConfig conversionConfig, ImageConversionResult imageConversionResult = null);
    }
}
