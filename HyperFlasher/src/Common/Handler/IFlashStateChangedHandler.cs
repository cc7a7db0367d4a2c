using HyperFlasher.Common.Model;

namespace HyperFlasher.Common.Handler
{
    public interface IFlashStateChangedHandler
    {
        void OnFlashStateChanged(FirmwareUpdateState updateState);
    }
}
