/*
 * Shared helpers that turn image files into converted frames for the char set generators. A frame
 * list is built by loading the image's conversion config, or using one passed in, reading the
 * bitmap, and keeping the ConvertedBitmap of each conversion result. The named variant does this
 * for many files and keys every frame by an export name built from the file name and the frame
 * index.
 */
using ImageConverter.Base;
using ImageConverter.Configuration;
using ImageConverter.Converter.ImageConverters;
using ImageConverter.Converter.ImageConverters.Result;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VbCommon;

namespace ImageConverter.Generators
{
    public abstract class BaseCharSetGenerator
    {
        private readonly ImageConfigLoader _imageConfigLoader;
        private readonly ConfiguredImageConverter _configuredImageConverter;

        protected BaseCharSetGenerator()
        {
            _imageConfigLoader = new ImageConfigLoader();
            _configuredImageConverter = new ConfiguredImageConverter();
        }

        protected ImageFrame[] GetRedscaleImageFrames(string path)
        {
            var imageConfig = _imageConfigLoader.Load(path);
            return GetRedscaleImageFrames(path, imageConfig);
        }

        protected ImageFrame[] GetRedscaleImageFrames(string path, ImageConversionConfig imageConfig)
        {
            var bmp = ImageUtil.GetBitmapWithoutLock(path);
            return _configuredImageConverter.Convert(bmp, imageConfig).Select(x => x.ConvertedBitmap).ToArray();
        }

        protected Dictionary<string, ImageFrame> GetNamedRedscaleImageFrames(List<string> bmpPaths)
        {
            var namedImageFrames = new Dictionary<string, ImageFrame>();

            foreach (var path in bmpPaths)
            {
                var bitmaps = GetRedscaleImageFrames(path);

                foreach (var bitmap in bitmaps)
                {
                    var fileName = Path.GetFileNameWithoutExtension(path);
                    var exportName = FileUtil.GetExportName(fileName, Constants.BgMapPrefix, bitmap.Index);
                    // Add throws if two frames produce the same export name, so the names derived
                    // from file name and frame index must be unique across all given paths.
                    namedImageFrames.Add(exportName, bitmap);
                }
            }

            return namedImageFrames;
        }
    }
}
