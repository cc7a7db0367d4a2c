/*
 * Raw tile words of one bitmap, with that bitmap's pixel width and height.
 */
namespace ImageConverter.Converter.CharSetConverters.Result
{
    public class OnlyCharSet : BaseCharSet
    {
        public int Width { get; }
        public int Height { get; }

        public OnlyCharSet(ushort[] data, int width, int height, string name) : base(data, name)
        {
            Width = width;
            Height = height;
        }
    }
}
