/*
 * Names the kinds of char set generation available.
 */
namespace ImageConverter.Generators
{
    public enum CharSetGeneratorType
    {
        BgMapAndCharSet,
        OnlyCharSet,
        OneBigCharset,
    }
}
