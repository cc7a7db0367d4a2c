/*
 * Holds three greyscale threshold settings, which start at 30, 85 and 170. Values read from XML
 * replace these defaults.
 */
namespace ImageConverter.Configuration
{
    public class GreyscaleConfig
    {
        public GreyscaleConfig()
        {
            Threshold1 = 30;
            Threshold2 = 85;
            Threshold3 = 170;
        }

        public int Threshold1 { get; set; }

        public int Threshold2 { get; set; }

        public int Threshold3 { get; set; }
    }
}
