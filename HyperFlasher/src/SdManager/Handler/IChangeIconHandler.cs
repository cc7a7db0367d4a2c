namespace HyperFlasher.SdManager.Handler
{
    public interface IChangeIconHandler
    {
        void ChangeCurrentIcon(byte[] iconBytes);
    }
}
