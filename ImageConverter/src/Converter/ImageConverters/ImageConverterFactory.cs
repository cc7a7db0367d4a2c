/*
 * Picks a colour converter by type and creates a new instance on each call. Types other than the
 * four handled here return null, which ConfiguredImageConverter treats as having no colour step.
 */
namespace ImageConverter.Converter.ImageConverters {
    public class ImageConverterFactory {
        public IImageConverter GetImageConverter(ImageConverterType converterType) {
            IImageConverter imageConverter = null;
            if (converterType == ImageConverterType.FourColors) {
                imageConverter = new FourColorsImageConverter();
            } else if (converterType == ImageConverterType.Greyscale) {
                imageConverter = new GreyscaleImageConverter();
            } else if (converterType == ImageConverterType.Histogram) {
                imageConverter = new HistogramImageConverter();
            } else if (converterType == ImageConverterType.HistogramGreyscale) {
                imageConverter = new HistogramGrayscalConverter();
            }
            return imageConverter;
        }
    }
}
