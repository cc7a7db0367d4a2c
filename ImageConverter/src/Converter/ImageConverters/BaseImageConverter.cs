/*
 * Shared helpers for the colour converters. One creates a result seeded with the source frame when
 * none is passed in. The other maps a pixel's red channel onto four red shades using three
 * thresholds.
 */
using System.Drawing;
using ImageConverter.Configuration;
using ImageConverter.Converter.ImageConverters.Result;

namespace ImageConverter.Converter.ImageConverters {
    public abstract class BaseImageConverter {
        protected ImageConversionResult SetupConversionResultIfNeeded(ImageFrame sourceBitmap, ImageConversionConfig conversionConfig, ImageConversionResult conversionResult) {
            if (conversionResult == null) {
                return new ImageConversionResult(conversionConfig.ConverterType, sourceBitmap);
            } else {
                return conversionResult;
            }
        }

        /// <summary>
        /// Thresholds are inclusive and checked in order, so they are expected in ascending order.
        /// Example: with thresholds 50, 100 and 150, R=120 gives Red2 and R=50 gives black.
        /// </summary>
        protected Color GetRedValue(Color color, int red1, int red2, int red3) {
            var redValue = 0;
            if (color.R <= red1) {
                redValue = ImageConverterConstants.Black;
            } else if (color.R <= red2) {
                redValue = ImageConverterConstants.Red1;
            } else if (color.R <= red3) {
                redValue = ImageConverterConstants.Red2;
            } else if (color.R > red3) {
                redValue = ImageConverterConstants.Red3;
            }

            return Color.FromArgb(255, redValue, 0, 0);
        }
    }
}
