namespace HyperFlasher.SdManager.Handler
{
    public interface IChangeLabelHandler
    {
        void ChangeCurrentLabel(byte[] labelBytes);
    }
}
