using Microsoft.Win32;

namespace HyperFlasher.Common.Service
{
    /// <summary>
    /// The FTDI USB-serial driver registers the FTDIBUS service when it is installed.
    /// </summary>
    public class FtdiDetectionService
    {
        public bool IsDriverInstalled()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\FTDIBUS"))
            {
                return key != null;
            }
        }
    }
}
