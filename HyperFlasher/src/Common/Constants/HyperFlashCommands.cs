namespace HyperFlasher.Common.Constants
{
    /// <summary>
    /// Console commands in their tagged form; the device answers FirmwareInfo with its name and
    /// "major.minor" version.
    /// </summary>
    public class HyperFlashCommands
    {
        public const string DebugToggle = "<DEBUG/>";
        public const string FirmwareInfo = "<VERSION/>";
        public const string SpecialThanks = "<THANKS/>";
    }
}
