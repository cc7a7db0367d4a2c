using System.IO;

namespace VbCommon
{
    public static class HeaderFileUtil
    {
        public static void WriteHeaderFile(string data, string name, string outputDirectory)
        {
            Directory.CreateDirectory(outputDirectory);
            File.WriteAllText(Path.Combine(outputDirectory, name + ".h"), data);
        }

        /// <summary>
        /// Example: ("charset_x", "IMG", data) wraps data in IMG_CHARSET_X_H.
        /// </summary>
        public static string AddGuard(string name, string prefix, string data)
        {
            var guard = $"{prefix}_{name.ToUpperInvariant()}_H";
            return $"#ifndef {guard}\n#define {guard}\n\n{data}\n#endif\n";
        }
    }
}
