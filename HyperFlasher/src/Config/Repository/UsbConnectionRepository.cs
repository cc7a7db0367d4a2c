/*
 * Binds ConfigClient to the USB connection settings file and offers read and write for that one
 * file.
 */
using HyperFlasher.Config.Client;
using HyperFlasher.Config.Model;
using Newtonsoft.Json;

namespace HyperFlasher.Config.Repository
{
    public class UsbConnectionRepository
    {
        private readonly ConfigClient<UsbConnectionConfig> _configClient;

        public UsbConnectionRepository()
        {
            _configClient = new ConfigClient<UsbConnectionConfig>();
        }

        public UsbConnectionConfig GetConfig()
        {
            return _configClient.GetConfig(Constants.ConfigPath.UsbConnectionConfigFile);
        }

        public UsbConnectionConfig UpdateConfig(UsbConnectionConfig config)
        {
            _configClient.UpdateConfig(Constants.ConfigPath.UsbConnectionConfigFile, config);
            // Returns a fresh copy read back from disk, not the object passed in, so it shows what
            // was actually saved.
            return _configClient.GetConfig(Constants.ConfigPath.UsbConnectionConfigFile);
        }
    }
}
