namespace HyperFlasher.Common.Model
{
    public enum FirmwareUpdateState
    {
        Idle,
        SearchingForHyperFlash,
        FoundHyperFlash,
        NoHyperFlashFound,
        AlreadyUpToDate,
        NoVersionFoundOnline,
        NewerVersionFoundOnline,
        DownloadingFirmware,
        DownloadFailed,
        InitializingFlash,
        Flashing,
        VerifyingFlash,
        FlashSuccessful,
        FlashFailed
    }
}
