namespace HyperFlasher.Common.Handler
{
    public interface ISerialDataReceivedHandler
    {
        void HandleDataReceived(string data);
    }
}
