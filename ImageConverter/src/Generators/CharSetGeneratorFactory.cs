/*
 * Maps a generator type to a new generator instance, creating a fresh one on every call so that no
 * generator state is shared between runs.
 */
namespace ImageConverter.Generators
{
    class CharSetGeneratorFactory
    {
        public ICharSetGenerator GetCharSetGenerator(CharSetGeneratorType generatorType)
        {
            ICharSetGenerator charSetGenerator = null;

            if (generatorType == CharSetGeneratorType.OnlyCharSet)
            {
                charSetGenerator = new OnlyCharSetGenerator();
            }
            else if (generatorType == CharSetGeneratorType.BgMapAndCharSet)
            {
                charSetGenerator = new BgMapAndCharSetGenerator();
            }
            else if (generatorType == CharSetGeneratorType.OneBigCharset)
            {
                charSetGenerator = new BigCharSetGenerator();
            }

            // Any other type returns null, which GenerateCodeFiles skips.
            return charSetGenerator;
        }
    }
}
