namespace HyperFlasher.SdManager.Handler
{
    public interface IFormatSdCardHandler
    {
        void HandleFormattingDone();

        void HandleFormattingCanceled();
    }
}
