/*
 * Names of the settings directory and of the USB connection settings file.
 */
namespace HyperFlasher.Config.Constants
{
    public class ConfigPath
    {
        public const string ConfigRootDirectory = "config";
        public const string UsbConnectionConfigFile = "usb-config.json";
    }
}
