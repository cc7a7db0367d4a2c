/*
 * Reduces a frame to four red shades by clustering its colours. The colours from
 * ImageUtil.GetColors are merged into a palette: a colour within the fuzzyness of an existing
 * entry on every channel replaces that entry with their midpoint. The palette is then sorted by
 * red. Each pixel takes the shade for the position of the first palette entry close to it, and the
 * first four positions give black through full red.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ImageConverter.Configuration;
using ImageConverter.Converter.ImageConverters.Result;
using VbCommon;

namespace ImageConverter.Converter.ImageConverters {
    internal class FourColorsImageConverter : BaseImageConverter, IImageConverter {
        public ImageConversionResult Convert(ImageFrame sourceFrame, ImageConversionConfig config, ImageConversionResult imageConversionResult = null) {
            imageConversionResult = SetupConversionResultIfNeeded(sourceFrame, config, imageConversionResult);

            var colors = ImageUtil.GetColors(sourceFrame.Bitmap);
            var fuzzyness = config.FourColorsConfig.Fuzzyness;

            var fuzzyColors = GetFuzzyColors(colors, fuzzyness);

            var convertedBitmap = Convert(sourceFrame.Bitmap, fuzzyColors, fuzzyness);
            var imageFrame = sourceFrame.Clone(convertedBitmap);
            imageConversionResult.ConversionSteps.Add(imageFrame);
            return imageConversionResult;
        }

        private List<Color> GetFuzzyColors(List<Color> colors, int fuzzyness) {
            var result = new List<Color>();
            foreach (var color in colors) {
                // Casting to Color? lets FirstOrDefault return null when nothing matches, so a
                // miss shows up as null rather than as a default Color.
                var fuzzyColor = result
                    .Cast<Color?>()
                    .FirstOrDefault(x => IsClose(x.Value, color, fuzzyness));

                if (fuzzyColor.HasValue) {
                    // The matched entry is removed and the midpoint is appended at the end, so
                    // later colours are compared against the midpoint rather than the original
                    // entry.
                    result.Remove(fuzzyColor.Value);
                    var intermediateColor = GetIntermediateColor(color, fuzzyColor.Value);
                    result.Add(intermediateColor);
                } else {
                    result.Add(color);
                }
            }
            return result;
        }

        private Color GetIntermediateColor(Color color, Color fuzzyColor) {
            var red = GetIntermediateColorValue(color.R, fuzzyColor.R);
            var green = GetIntermediateColorValue(color.G, fuzzyColor.G);
            var blue = GetIntermediateColorValue(color.B, fuzzyColor.B);

            return Color.FromArgb(255, red, green, blue);
        }

        private byte GetIntermediateColorValue(byte colorValue, byte fuzzyColorValue) {
            if (colorValue > fuzzyColorValue) {
                // The midpoint is rounded down toward the smaller value: 10 and 15 give 10 + 5/2 =
                // 12. The two branches keep the subtraction non-negative.
                return (byte)(fuzzyColorValue + ((colorValue - fuzzyColorValue) / 2));
            }

            return (byte)(colorValue + ((fuzzyColorValue - colorValue) / 2));
        }

        private bool IsClose(Color color1, Color color2, int fuzzyness) {
            if (IsCloseColor(color1.R, color2.R, fuzzyness)
                && IsCloseColor(color1.G, color2.G, fuzzyness)
                && IsCloseColor(color1.B, color2.B, fuzzyness)) {
                return true;
            }
            return false;
        }

        private static bool IsCloseColor(int color1, int color2, int fuzzyness) {
            // Inclusive on both sides: with color2 = 100 and fuzzyness 10, any value from 90 to
            // 110 counts as close.
            return color1 <= color2 + fuzzyness && color1 >= color2 - fuzzyness;
        }

        public Bitmap Convert(Bitmap sourceBitmap, List<Color> colors, int fuzzyness) {
            // Sorts the caller's list in place, by red only, so position 0 is the entry with the
            // lowest red. Green and blue do not affect the order.
            colors.Sort((left, right) => left.R.CompareTo(right.R));
            
            var width = sourceBitmap.Width;
            var height = sourceBitmap.Height;
            var bitmap = new Bitmap(width, height);
            for (var y = 0; y < height; y++) {
                for (var x = 0; x < width; x++) {
                    var color = sourceBitmap.GetPixel(x, y);
                    // A pixel matches the first sorted entry within the fuzzyness, which need not
                    // be the nearest one.
                    var index = GetIndex(colors, color, fuzzyness);
                    var redValue = GetRedValueByIndex(index);
                    bitmap.SetPixel(x, y, redValue);
                }
            }

            return bitmap;
        }

        private int GetIndex(List<Color> colors, Color color, int fuzzyness) {
            var colorValue = colors.FirstOrDefault(x => IsClose(x, color, fuzzyness));
            return colors.IndexOf(colorValue);
        }

        /// <summary>
        /// Any position other than 1 to 3 yields black, the same as position 0. This includes
        /// positions past the fourth entry.
        /// </summary>
        private static Color GetRedValueByIndex(int index) {
            var value = 0;
            if (index == 0) {
                value = ImageConverterConstants.Black;
            } else if (index == 1) {
                value = ImageConverterConstants.Red1;
            } else if (index == 2) {
                value = ImageConverterConstants.Red2;
            } else if (index == 3) {
                value = ImageConverterConstants.Red3;
            }

            return Color.FromArgb(255, value, 0, 0);
        }
    }
}
