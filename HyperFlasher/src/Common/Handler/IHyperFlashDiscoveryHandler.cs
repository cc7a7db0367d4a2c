namespace HyperFlasher.Common.Handler
{
    public interface IHyperFlashDiscoveryHandler
    {
        void OnHyperFlashFound(string comPort);

        void OnHyperFlashNotFound();
    }
}
