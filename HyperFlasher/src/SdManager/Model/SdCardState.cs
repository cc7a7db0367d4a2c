/*
 * Names the SD card states, numbered implicitly from zero to three in declared order.
 */
namespace HyperFlasher.SdManager.Model
{
    public enum SdCardState
    {
        NotPresent,
        NotFormatted,
        NotInitialized,
        Initialized,
    }
}
