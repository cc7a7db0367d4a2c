using System.IO;

namespace VbCommon
{
    public static class CodeFileUtil
    {
        public static void WriteCodeFile(string data, string name, string outputDirectory)
        {
            Directory.CreateDirectory(outputDirectory);
            File.WriteAllText(Path.Combine(outputDirectory, name + ".c"), data);
        }
    }
}
