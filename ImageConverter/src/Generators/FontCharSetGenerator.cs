/*
 * Turns one image file into a font character set and exports it. The image is read as frames under
 * a config that asks only for a character set and no image conversion. The export name comes from
 * the file name plus the character-set prefix. The output directory receives the files and also
 * decides the font type.
 */
using System.Drawing;
using System.IO;
using ImageConverter.Base;
using ImageConverter.Configuration;
using ImageConverter.Converter.CharSetConverters;
using ImageConverter.Converter.ImageConverters;
using ImageConverter.Exporter;
using VbCommon;

namespace ImageConverter.Generators
{
    public class FontCharSetGenerator : BaseCharSetGenerator
    {
        private readonly OnlyCharSetConverter _simpleCharSetConverter;
        private readonly FontCharSetExporter _fontCharSetExporter;

        public FontCharSetGenerator()
        {
            _simpleCharSetConverter = new OnlyCharSetConverter();
            _fontCharSetExporter = new FontCharSetExporter();
        }

        public void ConvertToFontCharSet(string outputDirectory, string path)
        {
            var imageConfig = new ImageConversionConfig
            {
                CharSetGeneratorType = CharSetGeneratorType.OnlyCharSet,
                ConverterType = ImageConverterType.None
            };

            var imageFrames = GetRedscaleImageFrames(path, imageConfig);
            // The file name without its extension becomes the base of every exported symbol, such
            // as the size constant and the load function.
            string name = FileUtil.GetExportName(Path.GetFileNameWithoutExtension(path), Constants.CharSetPrefix);
            // Only the first frame is converted, and any other frames are ignored.
            Bitmap bitmap = imageFrames[0].Bitmap;
            var charSet = _simpleCharSetConverter.Convert(bitmap, name);

            _fontCharSetExporter.Export(charSet, outputDirectory);
        }
    }
}
