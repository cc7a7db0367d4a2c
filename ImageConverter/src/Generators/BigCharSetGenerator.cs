/*
 * Gathers OneBigCharset images from a folder and all its subfolders and turns every frame into one
 * char set shared by all of their background maps. The same named frame dictionary feeds two
 * exports. The first is the char set with its maps, written without load functions. The second is
 * one animation per distinct frame Guid, rebuilt from that dictionary by grouping frames on Guid
 * and sorting them on Index.
 */
using ImageConverter.Converter.CharSetConverters;
using ImageConverter.Converter.ImageConverters.Result;
using ImageConverter.Exporter;
using ImageConverter.Locater;
using System.Collections.Generic;
using System.Linq;

namespace ImageConverter.Generators
{
    class BigCharSetGenerator : BaseCharSetGenerator, ICharSetGenerator
    {
        private readonly ImageLocater _imageLocater;
        private readonly BgMapCharSetExporter _charSetExporter;
        private readonly BigCharSetBgMapExporter _bgMapExporter;
        private readonly BigCharSetConverter _bigCharSetConverter;
        private BigCharsetAnimationExporter _bigCharsetAnimationExporter;


        public BigCharSetGenerator()
        {
            _imageLocater = new ImageLocater();
            _charSetExporter = new BgMapCharSetExporter();
            _bgMapExporter = new BigCharSetBgMapExporter();
            _bigCharSetConverter = new BigCharSetConverter();
            _bigCharsetAnimationExporter = new BigCharsetAnimationExporter();
        }

        public void GenerateCodeFilesForDirectory(string imagesRootDirectory, string generatedImagesRootDirectory)
        {
            // True makes the locater descend into every subfolder, so images anywhere in the tree
            // share the one char set.
            var filesInInputDirectory = _imageLocater.LocateInDirectory(imagesRootDirectory, CharSetGeneratorType.OneBigCharset, true);

            if (filesInInputDirectory.Any())
            {
                var namedRedscaleImageFrames = GetNamedRedscaleImageFrames(filesInInputDirectory);
                ConvertToBigCharSetWithBgMaps(generatedImagesRootDirectory, namedRedscaleImageFrames);
                ExportAnimation(generatedImagesRootDirectory, namedRedscaleImageFrames);
            }
        }

        private void ExportAnimation(string generatedImagesRootDirectory, Dictionary<string, ImageFrame> namedImageFrames)
        {
            var animationGuids = GetAnimationGuids(namedImageFrames);

            foreach (var guid in animationGuids)
            {
                var animationFrames = GetAnimationFrames(namedImageFrames, guid);
                string animationName = GetAnimationName(animationFrames);

                _bigCharsetAnimationExporter.Export(generatedImagesRootDirectory, animationName, animationFrames);
            }
        }

        private static string GetAnimationName(Dictionary<string, ImageFrame> animationFrames)
        {
            // Cuts the first frame's key at its last underscore and drops a bgmap_ prefix; for a
            // key such as bgmap_walk_3 the name is walk. A key with no underscore makes
            // LastIndexOf return -1, and Substring then throws.
            return animationFrames.First().Key.Substring(0, animationFrames.First().Key.LastIndexOf("_", System.StringComparison.Ordinal)).Replace("bgmap_", "");
        }

        private static Dictionary<string, ImageFrame> GetAnimationFrames(Dictionary<string, ImageFrame> namedImageFrames, string guid)
        {
            return namedImageFrames.Where(x => x.Value.Guid == guid).OrderBy(x => x.Value.Index).ToDictionary(x => x.Key, y => y.Value);
        }

        private static List<string> GetAnimationGuids(Dictionary<string, ImageFrame> namedImageFrames)
        {
            // Frames without a Guid belong to no animation and are skipped, and each remaining
            // Guid is listed once.
            return namedImageFrames.Where(x => x.Value.Guid != null).Select(x => x.Value.Guid).Distinct().ToList();
        }

        private void ConvertToBigCharSetWithBgMaps(string generatedImagesRootDirectory, Dictionary<string, ImageFrame> namedBitmaps)
        {
            var charSet = _bigCharSetConverter.Convert(namedBitmaps);
            // False leaves out the load functions. Unlike the per-folder generator, no name is
            // passed to the converter here.
            _charSetExporter.Export(charSet, generatedImagesRootDirectory, false);
            _bgMapExporter.Export(charSet.BgMaps, generatedImagesRootDirectory);
        }
    }
}
