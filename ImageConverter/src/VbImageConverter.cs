/*
 * Entry point that runs every generator that the images in a folder ask for. It first finds which
 * generator types the image configs name, limited to the allowed ones; giving none allows all. It
 * then creates each needed generator and lets it search and convert the folder on its own. Configs
 * are loaded here once per file and again inside each generator.
 */
using ImageConverter.Configuration;
using ImageConverter.Generators;
using ImageConverter.Locater;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ImageConverter
{
    public class VbImageConverter
    {
        private readonly CharSetGeneratorFactory _charSetGeneratorFactory;
        private readonly ImageLocater _imageLocater;
        private readonly ImageConfigLoader _imageConfigLoader;

        public VbImageConverter()
        {
            _charSetGeneratorFactory = new CharSetGeneratorFactory();
            _imageLocater = new ImageLocater();
            _imageConfigLoader = new ImageConfigLoader();
        }

        public void GenerateCodeFilesForDirectory(string inputDirectory, string outputDirectory, params CharSetGeneratorType[] allowedGenerators)
        {
            GenerateCodeFiles(inputDirectory, outputDirectory, allowedGenerators);
        }

        private void GenerateCodeFiles(string inputDirectory, string outputDirectory, params CharSetGeneratorType[] allowedGenerators)
        {
            var generators = GetNeededGenerators(inputDirectory, allowedGenerators);

            foreach (var generatorType in generators)
            {
                var charSetGenerator = _charSetGeneratorFactory.GetCharSetGenerator(generatorType);
                // Types that the factory does not handle give null and are passed over.
                if (charSetGenerator == null) continue;

                charSetGenerator.GenerateCodeFilesForDirectory(inputDirectory, outputDirectory);
            }
        }

        private List<CharSetGeneratorType> GetNeededGenerators(string inputDirectory, params CharSetGeneratorType[] allowedGenerators)
        {
            // Subfolders are searched only when OneBigCharset is allowed, which includes no allowed
            // types given, because that generator gathers images from the whole tree. The other
            // generators read the top folder alone.
            var includeSubdirectories = allowedGenerators.Length == 0 || allowedGenerators.Contains(CharSetGeneratorType.OneBigCharset);
            var filesInInputDirectory = _imageLocater.LocateInDirectory(inputDirectory, includeSubdirectories);

            // A type found only in a subfolder file still selects its generator. The
            // BgMapAndCharSet and OnlyCharSet generators search the top folder alone, so they
            // write nothing when they find no match there.
            return filesInInputDirectory
                .Select(x => _imageConfigLoader.Load(x).CharSetGeneratorType)
                .Where(x => allowedGenerators.Length == 0 || allowedGenerators.Contains(x))
                .Distinct()
                .ToList();
        }
    }
}
