/*
 * Settings kept as JSON, holding the name of the last selected COM port.
 */
namespace HyperFlasher.Config.Model
{
    public class UsbConnectionConfig
    {
        public string LastUsedComPort { get; set; }
    }
}
