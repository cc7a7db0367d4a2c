/*
 * Runs the full conversion for each frame. An image with more than one frame is split into frames;
 * otherwise the bitmap is wrapped as a single frame. Each frame first goes through the
 * side-by-side step and then through the converter picked by the configured type. Both steps
 * append to the same result, so its steps read: source, then the optional depth map and
 * side-by-side image, then the colour steps. One result is returned per frame, in frame order.
 */
using System.Drawing;
using ImageConverter.Configuration;
using ImageConverter.Converter.ImageConverters.Result;
using VbCommon;

namespace ImageConverter.Converter.ImageConverters {
    public class ConfiguredImageConverter {
        private readonly ImageConverterFactory _imageConverterFactory;
        private readonly SbsImageConverter _sbsImageConverter;
        private readonly GifConverter _gifConverter;

        public ConfiguredImageConverter() {
            _imageConverterFactory = new ImageConverterFactory();
            _sbsImageConverter = new SbsImageConverter();
            _gifConverter = new GifConverter();
        }

        public ImageConversionResult[] Convert(Bitmap sourceBitmap, ImageConversionConfig conversionConfig) {
            var frameCount = ImageUtil.GetFrameCount(sourceBitmap);
            if (frameCount > 1) {
                return ConvertFrames(sourceBitmap, conversionConfig);
            } else {
                var imageConversionResult = ConvertFrame(new ImageFrame(sourceBitmap), conversionConfig);
                return new[]{imageConversionResult};
            }
        }

        private ImageConversionResult[] ConvertFrames(Bitmap sourceBitmap, ImageConversionConfig conversionConfig) {
            var frames = _gifConverter.GetFrames(sourceBitmap);
            var frameCount = frames.Length;
            var result = new ImageConversionResult[frameCount];
            
            for (var index = 0; index < frameCount; index++) {
                var imageFrame = frames[index];
                var imageConversionResult = ConvertFrame(imageFrame, conversionConfig);
                result[index] = imageConversionResult;
            }
            return result;
        }

        private ImageConversionResult ConvertFrame(ImageFrame sourceBitmap, ImageConversionConfig conversionConfig) {
            var imageConversionResult = ConvertToSbs(sourceBitmap, conversionConfig);
            // The colour step works on the latest step. That is the side-by-side image when that
            // step ran, and the source frame otherwise.
            var bitmap = imageConversionResult.ConvertedBitmap ?? sourceBitmap;
            imageConversionResult = ConvertToRedscale(bitmap, conversionConfig, imageConversionResult);
            return imageConversionResult;
        }

        private ImageConversionResult ConvertToSbs(ImageFrame sourceBitmap, ImageConversionConfig conversionConfig) {
            return _sbsImageConverter.Convert(sourceBitmap, conversionConfig);
        }

        private ImageConversionResult ConvertToRedscale(ImageFrame sourceBitmap, ImageConversionConfig conversionConfig, ImageConversionResult imageConversionResult) {
            var imageConverter = _imageConverterFactory.GetImageConverter(conversionConfig.ConverterType);
            // For converter types the factory does not handle, the result keeps only the source
            // and side-by-side steps.
            if (imageConverter != null) {
                imageConversionResult = imageConverter.Convert(sourceBitmap, conversionConfig, imageConversionResult);
            }
            return imageConversionResult;
        }
    }
}
