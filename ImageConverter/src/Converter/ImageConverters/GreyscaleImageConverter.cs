/*
 * Converts a frame to greyscale through GreyscaleBitmapConverter, then maps each grey pixel to one
 * of four red shades using the three thresholds in GreyscaleConfig. Both the greyscale image and
 * the red image are appended as steps, so the red image becomes the converted bitmap.
 */
using System.Drawing;
using ImageConverter.Configuration;
using ImageConverter.Converter.ImageConverters.Result;

namespace ImageConverter.Converter.ImageConverters {
    internal class GreyscaleImageConverter : BaseImageConverter, IImageConverter {
        private readonly GreyscaleBitmapConverter _greyscaleBitmapConverter;

        public GreyscaleImageConverter() {
            _greyscaleBitmapConverter = new GreyscaleBitmapConverter();
        }

        public ImageConversionResult Convert(ImageFrame sourceFrame, ImageConversionConfig config, ImageConversionResult imageConversionResult = null) {
            imageConversionResult = SetupConversionResultIfNeeded(sourceFrame, config, imageConversionResult);
            
            var greyscaleBitmap = _greyscaleBitmapConverter.GetGreyscaleBitmap(sourceFrame.Bitmap);
            var redscaleBitmap = CreateRedscaleBitmap(greyscaleBitmap, config.GreyscaleConfig);
            imageConversionResult.ConversionSteps.AddRange(new[] { sourceFrame.Clone(greyscaleBitmap), sourceFrame.Clone(redscaleBitmap) });
            return imageConversionResult;
        }

        private Bitmap CreateRedscaleBitmap(Bitmap greyscaleBitmap, GreyscaleConfig config) {
            var width = greyscaleBitmap.Width;
            var height = greyscaleBitmap.Height;
            var bitmap = new Bitmap(width, height);
            for (var y = 0; y < height; y++) {
                for (var x = 0; x < width; x++) {
                    // The greyscale colour matrix writes the same weighted sum, 0.3R + 0.59G +
                    // 0.11B, into red, green and blue. The red channel read here is therefore the
                    // grey level.
                    var pixelColor = greyscaleBitmap.GetPixel(x, y);
                    var redValue = GetRedValue(pixelColor, config);
                    bitmap.SetPixel(x, y, redValue);
                }
            }

            return bitmap;
        }

        /// <summary>
        /// Example: with thresholds 60, 120 and 180, a grey level of 130 gives Red2.
        /// </summary>
        protected Color GetRedValue(Color color, GreyscaleConfig config) {
            return GetRedValue(color, config.Threshold1, config.Threshold2, config.Threshold3);
        }
    }
}
