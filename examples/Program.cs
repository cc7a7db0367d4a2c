using System;
using System.IO;
using System.Drawing.Imaging;
using _3DImageGenerator;
using ImageConverter;
using ImageConverter.Generators;
using ImageConverter.Locater;
using VbCommon;
using VbCommon.Discovery;

namespace ImageExample
{
    /// <summary>
    /// project DIR: resources/images becomes C files under generated/images, resources/fonts under
    /// generated/fonts. 3d IMAGE DEPTHMAP PREFIX: writes PREFIX_anaglyph.jpg and PREFIX_sbs.jpg.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "project")
            {
                GenerateProject(args[1]);
                return 0;
            }

            if (args.Length == 4 && args[0] == "3d")
            {
                return Generate3D(args[1], args[2], args[3]) ? 0 : 1;
            }

            Console.WriteLine("usage: ImageExample.exe project DIR | 3d IMAGE DEPTHMAP PREFIX");
            return 2;
        }

        private static void GenerateProject(string projectPath)
        {
            var discovery = new DirectoryDiscovery();
            var converter = new VbImageConverter();
            var imagesRoot = discovery.GetResourceImageRootDirectory(projectPath);
            var fontsRoot = discovery.GetResourceFontRootDirectory(projectPath);

            if (Directory.Exists(imagesRoot))
            {
                // OneBigCharset gathers the whole tree into one charset; the other two read one folder.
                converter.GenerateCodeFilesForDirectory(imagesRoot, discovery.GetGeneratedImageRootDirectory(projectPath), CharSetGeneratorType.OneBigCharset);
                foreach (var directory in FileUtil.GetAllSubDirectories(imagesRoot))
                {
                    converter.GenerateCodeFilesForDirectory(directory, discovery.GetGeneratedOutputDirectory(projectPath, directory),
                        CharSetGeneratorType.OnlyCharSet, CharSetGeneratorType.BgMapAndCharSet);
                }
            }

            if (Directory.Exists(fontsRoot))
            {
                var fontCharSetGenerator = new FontCharSetGenerator();
                // The font type comes from the output folder's name, such as "8x16_full".
                foreach (var font in new ImageLocater().LocateInDirectory(fontsRoot, true))
                {
                    fontCharSetGenerator.ConvertToFontCharSet(discovery.GetGeneratedOutputDirectory(projectPath, Path.GetDirectoryName(font)), font);
                }
            }
        }

        private static bool Generate3D(string imagePath, string depthMapPath, string prefix)
        {
            var image = ImageUtil.Create24BppBitmap(ImageUtil.GetBitmapWithoutLock(imagePath));
            var depthMap = ImageUtil.GetBitmapWithoutLock(depthMapPath);
            var generator = new c_3DGenerator();

            return generator.GenerateAnaglyph(image, depthMap)
                   && generator.SaveAnaglyph(prefix + "_anaglyph.jpg", ImageFormat.Jpeg)
                   && generator.GenerateStereoscopic(image, depthMap)
                   && generator.SaveStereoscopic(prefix + "_sbs.jpg");
        }
    }
}
