/*
 * Turns 8x8 pixel tiles of a bitmap into eight 16-bit row words, at 2 bits per pixel and
 * optionally mirrored, for the converters that derive from it. Each pixel's red channel is
 * bucketed into a value 0-3 and shifted into its row word. Pixels beyond the right or bottom edge
 * count as black, so partial tiles at the edges are padded with 0. CalculateCharSetSize gives the
 * matching buffer length in words for a whole bitmap.
 */
using ImageConverter.Base;
using System;
using System.Drawing;

namespace ImageConverter.Converter.CharSetConverters
{
    public abstract class BaseCharSetConverter
    {
        /// <summary>
        /// Rows are read top to bottom. Within a row, x runs from the rightmost pixel leftward, and
        /// each new pixel shifts the earlier ones up two bits, so pixel xPos ends in bits 0-1 and
        /// xPos+7 ends in bits 14-15.
        /// </summary>
        protected ushort[] GetCharValue(LockBitmap lockBitmap, int xPos, int yPos)
        {
            ushort[] charSetValue = new ushort[8];
            for (int y = yPos; y < yPos + 8; y++)
            {
                ushort charValue = 0;
                for (int x = xPos + 7; x > xPos - 1; x--)
                {
                    charValue = GetCharValueForPixel(lockBitmap, charValue, y, x);
                }
                charSetValue[y - yPos] = charValue;
            }

            return charSetValue;
        }

        /// <summary>
        /// Same as GetCharValue, but x runs left to right, so pixel xPos lands in bits 14-15 and
        /// the tile is mirrored left to right.
        /// </summary>
        protected ushort[] GetCharValueWithHorizontalFlip(LockBitmap lockBitmap, int xPos, int yPos)
        {
            ushort[] charSetValue = new ushort[8];
            for (int y = yPos; y < yPos + 8; y++)
            {
                ushort charValue = 0;
                for (int x = xPos; x < xPos + 8; x++)
                {
                    charValue = GetCharValueForPixel(lockBitmap, charValue, y, x);
                }
                charSetValue[y - yPos] = charValue;
            }

            return charSetValue;
        }

        /// <summary>
        /// Reverses the row order only, which mirrors the tile top to bottom.
        /// </summary>
        protected ushort[] GetCharValueWithVerticalFlip(LockBitmap lockBitmap, int xPos, int yPos)
        {
            ushort[] charSetValue = GetCharValue(lockBitmap, xPos, yPos);
            Array.Reverse(charSetValue);

            return charSetValue;
        }

        /// <summary>
        /// Horizontal mirror plus reversed rows, so the tile is turned by 180 degrees.
        /// </summary>
        protected ushort[] GetCharValueWithFullFlip(LockBitmap lockBitmap, int xPos, int yPos)
        {
            ushort[] charSetValue = GetCharValueWithHorizontalFlip(lockBitmap, xPos, yPos);
            Array.Reverse(charSetValue);

            return charSetValue;
        }

        protected ushort[] GetCharValue(LockBitmap lockBitmap, int xPos, int yPos, bool flipHorizontal, bool flipVertical)
        {
            ushort[] charSetValue = new ushort[8];
            if (!flipHorizontal && !flipVertical)
            {
                charSetValue = GetCharValue(lockBitmap, xPos, yPos);
            }
            else if (flipHorizontal && !flipVertical)
            {
                charSetValue = GetCharValueWithHorizontalFlip(lockBitmap, xPos, yPos);
            }
            else if (!flipHorizontal && flipVertical)
            {
                charSetValue = GetCharValueWithVerticalFlip(lockBitmap, xPos, yPos);
            }
            else if (flipHorizontal && flipVertical)
            {
                charSetValue = GetCharValueWithFullFlip(lockBitmap, xPos, yPos);
            }

            return charSetValue;
        }

        private ushort GetCharValueForPixel(LockBitmap lockBitmap, ushort value, int y, int x)
        {
            Color color = GetColor(lockBitmap, x, y);
            ushort pixelValue = GetValueByColor(color);

            value <<= 2;
            value |= pixelValue;

            return value;
        }

        protected int CalculateCharSetSize(Bitmap bitmap)
        {
            int result = 0;

            if (bitmap != null && bitmap.Width != 0 && bitmap.Height != 0)
            {
                // Tile count with both sides rounded up, times 8 words per tile. For example,
                // 20x10 pixels gives 3 x 2 tiles, which is 48 words. A null or zero-sized bitmap
                // gives 0.
                result = (bitmap.Width + 7) / 8 * ((bitmap.Height + 7) / 8) * 8;
            }

            return result;
        }

        /// <summary>
        /// Only the red channel is used: 0-30 gives 0, 31-85 gives 1, 86-170 gives 2, and anything
        /// above 170 gives 3.
        /// </summary>
        private ushort GetValueByColor(Color color)
        {
            ushort result = 0;

            if (color.R > 30 && color.R <= 85)
            {
                result = 1;
            }
            else if (color.R > 85 && color.R <= 170)
            {
                result = 2;
            }
            else if (color.R > 170)
            {
                result = 3;
            }

            return result;
        }

        private Color GetColor(LockBitmap lockBitmap, int x, int y)
        {
            Color result = Color.Black;
            if (x < lockBitmap.Width && y < lockBitmap.Height)
            {
                result = lockBitmap.GetPixel(x, y);
            }

            return result;
        }
    }
}
