/*
 * Converts one bitmap into its raw 8x8 tiles in row-major order, 8 words per tile, with no
 * deduplication or mirroring. The tiles are wrapped together with the bitmap's pixel size and
 * name.
 */
using System.Drawing;
using ImageConverter.Base;
using ImageConverter.Converter.CharSetConverters.Result;

namespace ImageConverter.Converter.CharSetConverters
{
    public class OnlyCharSetConverter : BaseCharSetConverter
    {
        public OnlyCharSet Convert(Bitmap bitmap, string name)
        {
            ushort[] charSetValues = GenerateCharSetValues(bitmap);

            return new OnlyCharSet(charSetValues, bitmap.Width, bitmap.Height, name);
        }

        private ushort[] GenerateCharSetValues(Bitmap bitmap)
        {
            int charSetSize = CalculateCharSetSize(bitmap);
            // The buffer starts filled with 0xFF before tile words are written over it.
            ushort[] charSet = GetEmptyCharSet(charSetSize);

            return SetCharSetValues(charSet, bitmap);
        }

        private ushort[] SetCharSetValues(ushort[] charSet, Bitmap bitmap)
        {
            // Pixel reads happen between LockBits and UnlockBits.
            LockBitmap lockBitmap = new LockBitmap(bitmap);
            lockBitmap.LockBits();

            // The counter is the word offset of the current tile and grows by 8 per tile, so tile
            // n occupies words n*8 to n*8+7.
            int counter = 0;
            for (int y = 0; y < lockBitmap.Height; y += 8)
            {
                for (int x = 0; x < lockBitmap.Width; x += 8)
                {
                    ushort[] charSetValue = GetCharValue(lockBitmap, x, y);
                    for (int j = 0; j < charSetValue.Length; j++)
                    {
                        charSet[counter + j] = charSetValue[j];
                    }

                    counter += charSetValue.Length;
                }
            }

            lockBitmap.UnlockBits();

            return charSet;
        }

        private ushort[] GetEmptyCharSet(int charSetSize)
        {
            ushort[] result = new ushort[charSetSize];
            for (int i = 0; i < charSetSize; i++)
            {
                result[i] = 0xFF;
            }

            return result;
        }
    }
}
