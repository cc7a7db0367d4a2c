namespace HyperFlasher.Common.Model
{
    public enum FirmwareUpdateMode
    {
        Idle,
        Check,
        Update,
        UpdateAnyway,
        UpdateFromFile
    }
}
