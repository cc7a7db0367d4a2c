/*
 * Greyscale variant of the histogram converter. The frame is converted to grey first, the
 * histogram thresholds are taken from the grey image, and both images are added as steps. The new
 * Convert hides the inherited one. Because the class lists IImageConverter again, calls through
 * that interface reach this version, while a call through a HistogramImageConverter reference runs
 * the inherited one.
 */
using System.Drawing;
using ImageConverter.Configuration;
using ImageConverter.Converter.ImageConverters.Result;

namespace ImageConverter.Converter.ImageConverters {
    internal class HistogramGrayscalConverter : HistogramImageConverter, IImageConverter {
        private readonly GreyscaleBitmapConverter _greyscaleBitmapConverter;

        public HistogramGrayscalConverter() {
            _greyscaleBitmapConverter = new GreyscaleBitmapConverter();
        }

        public new ImageConversionResult Convert(ImageFrame sourceFrame, ImageConversionConfig config, ImageConversionResult imageConversionResult = null) {
            imageConversionResult = SetupConversionResultIfNeeded(sourceFrame, config, imageConversionResult);

            var greyscaleBitmap = GetGreyscaleBitmap(sourceFrame.Bitmap);
            var convertHistogramBitmap = ConvertHistogramBitmap(greyscaleBitmap);
            imageConversionResult.ConversionSteps.AddRange(new[] {sourceFrame.Clone(greyscaleBitmap), sourceFrame.Clone(convertHistogramBitmap)});
            return imageConversionResult;
        }

        private Bitmap GetGreyscaleBitmap(Bitmap sourceBitmap) {
            return _greyscaleBitmapConverter.GetGreyscaleBitmap(sourceBitmap);
        }
    }
}
