namespace HyperFlasher.Common.Constants
{
    public class FileExtensions
    {
        public const string BuildLabelExtension = ".label";
    }
}
