using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace VbCommon
{
    public static class FileUtil
    {
        /// <summary>
        /// The folder itself first, then every folder below it.
        /// </summary>
        public static List<string> GetAllSubDirectories(string directory)
        {
            var directories = new List<string> { directory };
            directories.AddRange(Directory.GetDirectories(directory, "*", SearchOption.AllDirectories));
            return directories;
        }

        /// <summary>
        /// Example: ("walk", "bgmap", 2) gives "bgmap_walk_2" and ("x", "charset") gives "charset_x".
        /// </summary>
        public static string GetExportName(string name, string prefix, int? index = null)
        {
            var exportName = $"{prefix}_{name}";
            return index.HasValue ? $"{exportName}_{index.Value}" : exportName;
        }

        public static string GetAssemblyDirectory()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
    }
}
