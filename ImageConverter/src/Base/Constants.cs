/*
 * Shared string constants for the "bgmap" and "charset" name prefixes.
 */
namespace ImageConverter.Base
{
    public class Constants
    {
        public const string BgMapPrefix = "bgmap";
        public const string CharSetPrefix = "charset";
    }
}
