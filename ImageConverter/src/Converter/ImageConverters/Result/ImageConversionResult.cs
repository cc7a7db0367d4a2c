/*
 * Collects the images a conversion produces, in order. The first frame passed in becomes both the
 * source and the first step. The converted bitmap is always the latest step, so a fresh result
 * reports its source as its converted bitmap.
 */
using System.Collections.Generic;
using System.Linq;

namespace ImageConverter.Converter.ImageConverters.Result {
    public class ImageConversionResult {
        public ImageFrame SourceBitmap { get; }
        public ImageFrame ConvertedBitmap => ConversionSteps.LastOrDefault();
        public List<ImageFrame> ConversionSteps { get; }
        public ImageConverterType ConverterType { get; set; }

        public ImageConversionResult(ImageConverterType converterType, params ImageFrame[] bitmaps) {
            ConverterType = converterType;
            SourceBitmap = bitmaps.FirstOrDefault();
            ConversionSteps = new List<ImageFrame>();
            ConversionSteps.AddRange(bitmaps);
        }
    }
}
