/*
 * Creates directories on demand, and can clear a directory's files before it is reused.
 */
using System.IO;

namespace HyperFlasher.Common.Util
{
    public class FileUtil
    {
        public static void EnsureDirectoryExists(string path)
        {
            Directory.CreateDirectory(path);
        }

        public static void EnsureEmptyDirectoryExists(string path)
        {
            EnsureDirectoryExists(path);

            var directoryInfo = new DirectoryInfo(path);
            // Only top-level files are deleted; subdirectories and their contents stay.
            foreach (var file in directoryInfo.GetFiles())
            {
                file.Delete();
            }
        }
    }
}
