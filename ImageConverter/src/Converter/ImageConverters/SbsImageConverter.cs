/*
 * Adds a side-by-side stereo image when the configuration enables it. The depth map is loaded from
 * the configured path. The current converted bitmap is copied to 24 bits per pixel and passed with
 * the depth map to the 3D generator. The depth map and the generated image are then appended as
 * two steps. If the path is null, the file does not exist or generation throws, no steps are added
 * and the result comes back unchanged.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Security;
using _3DImageGenerator;
using ImageConverter.Configuration;
using ImageConverter.Converter.ImageConverters.Result;
using VbCommon;

namespace ImageConverter.Converter.ImageConverters {
    public class SbsImageConverter : BaseImageConverter, IImageConverter {

        public ImageConversionResult Convert(ImageFrame sourceFrame, ImageConversionConfig conversionConfig, ImageConversionResult conversionResult = null) {
            conversionResult = SetupConversionResultIfNeeded(sourceFrame, conversionConfig, conversionResult);
            if (conversionConfig.SbsConversionConfig.IsActive) {
                var depthMap = GetDepthMap(conversionConfig);

                // Uses the result's latest step rather than sourceFrame, so a result passed in is
                // extended from where it stands. Step metadata still comes from sourceFrame.
                var convertedBitmap = ConvertToSbs(conversionResult.ConvertedBitmap, depthMap, conversionConfig.SbsConversionConfig);
                AddResult(conversionResult, depthMap, convertedBitmap, sourceFrame);
                // A depth map that made no side-by-side image is not kept as a step.
                if (convertedBitmap == null) depthMap?.Dispose();
            }

            return conversionResult;
        }

        private static void AddResult(ImageConversionResult conversionResult, Bitmap depthMap, Bitmap sbsImage, ImageFrame sourceFrame) {
            // Both images must exist; a depth map on its own is never added.
            if (depthMap != null && sbsImage != null) {
                conversionResult.ConversionSteps.AddRange(new[] { sourceFrame.Clone(depthMap), sourceFrame.Clone(sbsImage) });
            }
        }

        private Bitmap GetDepthMap(ImageConversionConfig conversionConfig) {
            var filepath = conversionConfig.SbsConversionConfig.DepthMapImagePath;
            if (filepath != null) {
                if (File.Exists(filepath))
                {
                    return ImageUtil.GetBitmapWithoutLock(filepath);
                }
            }
            return null;
        }

        /// <summary>
        /// The attribute lets the catch below receive an AccessViolationException, which .NET
        /// Framework otherwise does not pass to managed handlers.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        private Bitmap ConvertToSbs(ImageFrame source, Bitmap depthMap, SbsConversionConfig sbsConversionConfig) {
            Bitmap bitmap = null;
            if (source != null && depthMap != null) {
                try {
                    // Some conversions throw exception (trans_gif.gif)
                    using (var source24BppBitmap = ImageUtil.Create24BppBitmap(source.Bitmap)) {
                        // Smoothing, depth and eye order come straight from the configuration, and
                        // the depth value is passed as the largest pixel displacement.
                        var c3dGenerator = new c_3DGenerator {
                            Smoothing = sbsConversionConfig.Smoothing,
                            MaxPixelDisplacement = sbsConversionConfig.Depth,
                            SwapRightLeft = sbsConversionConfig.SwapRightLeft,
                        };
                        c3dGenerator.GenerateStereoscopic(source24BppBitmap, depthMap);
                        bitmap = c3dGenerator.Stereoscopic_SideBySide;
                    }
                } catch (ArgumentException) {
                } catch (AccessViolationException) {
                }
            }
            // Null when either input is missing or when the generator threw one of the caught
            // exceptions.
            return bitmap;
        }
    }
}
