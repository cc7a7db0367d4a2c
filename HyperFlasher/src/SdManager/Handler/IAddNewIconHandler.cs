namespace HyperFlasher.SdManager.Handler
{
    public interface IAddNewIconHandler
    {
        void AddNewIcon(byte[] iconBytes);
    }
}
