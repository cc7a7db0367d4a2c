/*
 * Front end for the last-used COM port setting, which it reads and updates through the USB
 * connection repository.
 */
using HyperFlasher.Common.Util;
using HyperFlasher.Config.Repository;

namespace HyperFlasher.Config.Service
{
    public class ConfigurationService
    {
        private readonly UsbConnectionRepository _usbConnectionRepository;

        public ConfigurationService()
        {
            _usbConnectionRepository = new UsbConnectionRepository();

            // The directory is created here first because saving settings throws when the config
            // directory is missing.
            FileUtil.EnsureDirectoryExists(Constants.ConfigPath.ConfigRootDirectory);
        }

        public string GetLastUsedComPort()
        {
            return _usbConnectionRepository.GetConfig().LastUsedComPort;
        }

        public void UpdateLastUsedComPort(string comPort)
        {
            // A missing settings file is created with defaults by this read before the port is
            // set.
            var config = _usbConnectionRepository.GetConfig();
            config.LastUsedComPort = comPort;
            _usbConnectionRepository.UpdateConfig(config);
        }
    }
}
