/*
 * Holds one integer Depth value for Sbs conversion.
 */
namespace ImageConverter.Settings
{
    public class SbsConvertSettings
    {
        public int Depth { get; set; }
    }
}
