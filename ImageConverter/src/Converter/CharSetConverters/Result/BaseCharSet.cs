/*
 * Common result shape: flattened tile words, 8 per tile, with a name.
 */
namespace ImageConverter.Converter.CharSetConverters.Result
{
    public abstract class BaseCharSet
    {
        public ushort[] Data { get; }
        public string Name { get; }

        protected BaseCharSet(ushort[] data, string name)
        {
            Data = data;
            Name = name;
        }
    }
}
