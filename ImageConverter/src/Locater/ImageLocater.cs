/*
 * Finds image files in a folder, or optionally in its whole subfolder tree, and can narrow them to
 * the files whose loaded config names one of the given generator types. The typed overloads all
 * pass through to the untyped search and then load each file's config to filter the results.
 */
using ImageConverter.Configuration;
using ImageConverter.Generators;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VbCommon;

namespace ImageConverter.Locater
{
    public class ImageLocater
    {
        private readonly ImageConfigLoader _imageConfigLoader;

        public ImageLocater()
        {
            _imageConfigLoader = new ImageConfigLoader();
        }

        public List<string> LocateInDirectory(string directory, CharSetGeneratorType generatorType, bool includeSubDirectories = false)
        {
            return LocateInDirectory(directory, new[] { generatorType }, includeSubDirectories);
        }

        public List<string> LocateInDirectory(string directory, CharSetGeneratorType[] generatorTypes, bool includeSubDirectories = false)
        {
            var files = LocateInDirectory(directory, includeSubDirectories);

            // This loads the config of every found file on each call, so filtering costs one
            // config load per image.
            return files.Where(x => generatorTypes.Contains(_imageConfigLoader.Load(x).CharSetGeneratorType)).ToList();
        }

        public List<string> LocateInDirectory(string directory, bool includeSubDirectories = false)
        {
            var foundFiles = new List<string>();

            var directories = GetDirectories(directory, includeSubDirectories);
            foreach (var currentDirectory in directories)
            {
                // The extension test is case-sensitive, so a file ending in .PNG is not found.
                var filesInDir = Directory.GetFiles(currentDirectory).Where(x => x.EndsWith(".bmp") || x.EndsWith(".png") || x.EndsWith(".gif")).ToList();

                foundFiles.AddRange(filesInDir);
            }

            // Distinct removes a path that is listed more than once when the directory list
            // repeats a folder.
            var distinctFiles = foundFiles.Distinct().ToList();

            return distinctFiles;
        }

        private IList<string> GetDirectories(string directory, bool includeSubDirectories)
        {
            if (includeSubDirectories)
            {
                return FileUtil.GetAllSubDirectories(directory);
            }
            else
            {
                return new List<string> { directory };
            }
        }
    }
}
