/*
 * Side-by-side conversion settings. Depth starts at 12 and Smoothing is on, while IsActive and
 * SwapRightLeft start false and DepthMapImagePath starts null.
 */
namespace ImageConverter.Configuration
{
    public class SbsConversionConfig
    {
        public SbsConversionConfig()
        {
            Depth = 12;
            Smoothing = true;
        }

        public bool IsActive { get; set; }

        public bool Smoothing { get; set; }

        public bool SwapRightLeft { get; set; }

        public int Depth { get; set; }

        public string DepthMapImagePath { get; set; }
    }
}
