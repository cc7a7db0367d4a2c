using HyperFlasher.FirmwareManager.Model;

namespace HyperFlasher.FirmwareManager.Handler
{
    public interface IFirmwareDownloadHandler
    {
        void OnDownloadFirmwareInfoFileCompleted(FirmwareInfo firmwareInfo);

        void OnDownloadFirmwareInfoFileFailed();

        void OnDownloadFirmwareFileCompleted(string filePath);

        void OnDownloadFirmwareFileFailed();
    }
}
