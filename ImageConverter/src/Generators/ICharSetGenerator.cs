/*
 * Contract for generating code files from an input directory into an output directory.
 */
namespace ImageConverter.Generators
{
    internal interface ICharSetGenerator
    {
        void GenerateCodeFilesForDirectory(string inputDirectory, string outputDirectory);
    }
}
