/*
 * Builds one char set shared by several background maps from the images in a single folder. Only
 * images whose config selects the BgMapAndCharSet generator are used. Every frame of those images
 * is named and passed to the converter together. The result is exported twice: first the char set
 * code with load functions, then the maps themselves.
 */
using System.IO;
using System.Linq;
using ImageConverter.Base;
using ImageConverter.Configuration;
using ImageConverter.Converter.CharSetConverters;
using ImageConverter.Converter.ImageConverters;
using ImageConverter.Converter.ImageConverters.Result;
using ImageConverter.Exporter;
using ImageConverter.Locater;
using System.Collections.Generic;
using VbCommon;

namespace ImageConverter.Generators
{
    class BgMapAndCharSetGenerator : BaseCharSetGenerator, ICharSetGenerator
    {
        private readonly ImageLocater _imageLocater;
        private readonly BgMapCharSetExporter _charSetExporter;
        private readonly CharSetBgMapConverter _charSetBgMapConverter;
        private readonly BgMapExporter _bgMapExporter;

        public BgMapAndCharSetGenerator()
        {
            _imageLocater = new ImageLocater();
            _charSetExporter = new BgMapCharSetExporter();
            _bgMapExporter = new BgMapExporter();
            _charSetBgMapConverter = new CharSetBgMapConverter();
        }

        public void GenerateCodeFilesForDirectory(string inputDirectory, string outputDirectory)
        {
            var filesInInputDirectory = _imageLocater.LocateInDirectory(inputDirectory, CharSetGeneratorType.BgMapAndCharSet);

            // With no matching images, nothing is converted or written.
            if (filesInInputDirectory.Any())
            {
                var namedRedscaleImageFrames = GetNamedRedscaleImageFrames(filesInInputDirectory);
                ConvertToCharSetWithBgMaps(inputDirectory, outputDirectory, namedRedscaleImageFrames);
            }
        }

        private void ConvertToCharSetWithBgMaps(string inputDirectory, string outputDirectory, Dictionary<string, ImageFrame> imageFrame)
        {
            // The char set takes its name from the input folder's last path segment rather than
            // from any image file.
            var subdirectoryName = Path.GetFileName(inputDirectory);
            var exportName = FileUtil.GetExportName(subdirectoryName, Constants.CharSetPrefix);
            var charSet = _charSetBgMapConverter.Convert(imageFrame, exportName);
            // True requests the two load functions in both exported files.
            _charSetExporter.Export(charSet, outputDirectory, true);
            _bgMapExporter.Export(charSet.BgMaps, outputDirectory);
        }
    }
}
