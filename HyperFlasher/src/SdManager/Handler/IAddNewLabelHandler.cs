namespace HyperFlasher.SdManager.Handler
{
    public interface IAddNewLabelHandler
    {
        void AddNewLabel(byte[] labelBytes);
    }
}
