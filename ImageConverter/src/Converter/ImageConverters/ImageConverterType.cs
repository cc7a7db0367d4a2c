/*
 * Selects which image conversion to apply; None is the default value.
 */
namespace ImageConverter.Converter.ImageConverters
{
    public enum ImageConverterType
    {
        None,
        FourColors,
        Histogram,
        HistogramGreyscale,
        Greyscale
    }
}
