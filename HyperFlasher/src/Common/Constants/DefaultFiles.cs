namespace HyperFlasher.Common.Constants
{
    /// <summary>
    /// Default label files on the card's LABEL folder, shipped under Resources/Defaults.
    /// </summary>
    public class DefaultFiles
    {
        public const string DefaultLabelFileName = "default" + FileExtensions.BuildLabelExtension;
        public const string DefaultProgrammingFileName = "programming" + FileExtensions.BuildLabelExtension;
    }
}
