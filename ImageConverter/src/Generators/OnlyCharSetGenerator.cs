/*
 * Writes a separate char set, with no background map, for every frame of every top-level image
 * whose config selects OnlyCharSet. Each file is converted into frames. Each frame's bitmap is
 * then turned into a char set named after the file and the frame index, and that char set is
 * exported at once.
 */
using System.IO;
using System.Linq;
using ImageConverter.Base;
using ImageConverter.Configuration;
using ImageConverter.Converter.CharSetConverters;
using ImageConverter.Converter.ImageConverters;
using ImageConverter.Exporter;
using ImageConverter.Locater;
using VbCommon;

namespace ImageConverter.Generators
{
    class OnlyCharSetGenerator : BaseCharSetGenerator, ICharSetGenerator
    {
        private readonly ImageLocater _imageLocater;
        private readonly OnlyCharSetConverter _simpleCharSetConverter;
        private readonly OnlyCharSetExporter _charSetExporter;

        public OnlyCharSetGenerator()
        {
            _imageLocater = new ImageLocater();
            _simpleCharSetConverter = new OnlyCharSetConverter();
            _charSetExporter = new OnlyCharSetExporter();
        }

        public void GenerateCodeFilesForDirectory(string inputDirectory, string outputDirectory)
        {
            var filesInInputDirectory = _imageLocater.LocateInDirectory(inputDirectory, CharSetGeneratorType.OnlyCharSet);

            if (filesInInputDirectory.Any())
            {
                foreach (var file in filesInInputDirectory)
                {
                    ConvertToCharSet(outputDirectory, file);
                }
            }
        }

        private void ConvertToCharSet(string outputDirectory, string path)
        {
            var bitmaps = GetRedscaleImageFrames(path);

            foreach (var bitmap in bitmaps)
            {
                var fileName = Path.GetFileNameWithoutExtension(path);
                var exportName = FileUtil.GetExportName(fileName, Constants.CharSetPrefix, bitmap.Index);
                // Unlike the map generators, this converts bitmap.Bitmap rather than the whole
                // frame, and every frame is exported as its own char set.
                var charSet = _simpleCharSetConverter.Convert(bitmap.Bitmap, exportName);

                _charSetExporter.Export(charSet, outputDirectory);
            }
        }
    }
}
