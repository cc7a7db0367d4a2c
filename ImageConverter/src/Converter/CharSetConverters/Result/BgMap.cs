/*
 * One frame's tile map: entries in row-major tile order with flip bits, plus the frame's pixel
 * width and height.
 */
namespace ImageConverter.Converter.CharSetConverters.Result
{
    public class BgMap
    {
        public ushort[] Data { get; }
        public string Name { get; }

        public int Width { get; }
        public int Height { get; }

        public BgMap(ushort[] data, string name, int width, int height)
        {
            Data = data;
            Name = name;
            Width = width;
            Height = height;
        }
    }
}
