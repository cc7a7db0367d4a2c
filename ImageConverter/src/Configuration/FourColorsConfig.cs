/*
 * Holds the four-colour setting Fuzzyness, which starts at zero.
 */
namespace ImageConverter.Configuration
{
    public class FourColorsConfig
    {
        public FourColorsConfig()
        {
            Fuzzyness = 0;
        }

        public int Fuzzyness { get; set; }
    }
}
