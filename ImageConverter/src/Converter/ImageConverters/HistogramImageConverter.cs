/*
 * Maps a frame to four red shades, with thresholds taken from the frame's own colours. Pixels are
 * rounded to the top three bits of each channel and counted. The four most frequent rounded
 * colours are sorted by red, and the red values of the first three serve as thresholds for
 * GetRedValue on every rounded pixel.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ImageConverter.Configuration;
using ImageConverter.Converter.ImageConverters.Result;

namespace ImageConverter.Converter.ImageConverters {
    internal class HistogramImageConverter : BaseImageConverter, IImageConverter {
        public ImageConversionResult Convert(ImageFrame sourceFrame, ImageConversionConfig config, ImageConversionResult imageConversionResult = null) {
            imageConversionResult = SetupConversionResultIfNeeded(sourceFrame, config, imageConversionResult);

            var convertedHistogramBitmap = ConvertHistogramBitmap(sourceFrame.Bitmap);
            var imageFrame = sourceFrame.Clone(convertedHistogramBitmap);
            imageConversionResult.ConversionSteps.Add(imageFrame);
            return imageConversionResult;
        }

        protected Bitmap ConvertHistogramBitmap(Bitmap sourceBitmap) {
            var histogram = GetHistogram(sourceBitmap);

            // The first three entries are read below, so the image needs at least three distinct
            // rounded colours. Of the four taken, the one with the highest red drops out of the
            // thresholds.
            var colorList = histogram.Take(4).Select(x => x.Key).ToList().OrderBy(x => x.R).ToList();
            var width = sourceBitmap.Width;
            var height = sourceBitmap.Height;
            var bitmap = new Bitmap(width, height);

            for (var y = 0; y < height; y++) {
                for (var x = 0; x < width; x++) {
                    var pixelColor = sourceBitmap.GetPixel(x, y);
                    // Rounding the pixel puts it on the same grid as the thresholds, so a pixel
                    // whose rounded red equals the lowest threshold turns black.
                    pixelColor = RoundColor(pixelColor);
                    var redValue = GetRedValue(pixelColor, colorList[0].R, colorList[1].R, colorList[2].R);
                    bitmap.SetPixel(x, y, redValue);
                }
            }

            return bitmap;
        }

        private IOrderedEnumerable<KeyValuePair<Color, int>> GetHistogram(Bitmap sourceBitmap) {
            var colors = new Dictionary<Color, int>();

            for (var i = 0; i < sourceBitmap.Size.Width; i++) {
                for (var j = 0; j < sourceBitmap.Size.Height; j++) {
                    var color = sourceBitmap.GetPixel(i, j);
                    color = RoundColor(color);
                    if (colors.ContainsKey(color)) {
                        colors[color] = colors[color] + 1;
                    } else {
                        colors.Add(color, 1);
                    }
                }
            }

            return colors.OrderByDescending(a => a.Value);
        }

        private Color RoundColor(Color color) {
            // Keeps the top three bits of each channel, so 200 becomes 192. Alpha is forced to
            // 255, so transparency does not split the counts.
            const byte Filter = 0xE0;
            return Color.FromArgb(255, color.R & Filter, color.G & Filter, color.B & Filter);
        }
    }
}
