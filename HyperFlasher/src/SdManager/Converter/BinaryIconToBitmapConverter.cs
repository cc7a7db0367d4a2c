/*
 * Turns a packed 1-bit icon of 32 or 320 bytes into a 16x16 or 160x16 black-and-white bitmap, and
 * optionally into a WPF BitmapImage. ConvertToBitmap picks the size from the byte count.
 * DrawBytesToBitmap then walks every bit from most to least significant, and IconPosition maps
 * each bit to a pixel. A set bit becomes white and a clear bit black. BitmapIconToBinaryConverter
 * uses the same IconPosition order in the other direction, so the two stay inverses.
 */
using System.Drawing;
using System.Windows.Media.Imaging;
using HyperFlasher.Common.Util;
using WpfColor = System.Windows.Media.Color;

namespace HyperFlasher.SdManager.Converter;

internal class BinaryIconToBitmapConverter
{
    /// <summary>
    /// Wraps ConvertToBitmap for WPF display; the byte-length check happens there.
    /// </summary>
    public BitmapImage ConvertToBitmapImage(byte[] bytes)
    {
        var bitmap = ConvertToBitmap(bytes);
        return ImageUtil.GetBitmapImageFromBitmap(bitmap);
    }

    public Bitmap ConvertToBitmap(byte[] bytes)
    {
        // Only the two known sizes are accepted: 16 columns × 16 rows / 8 bits = 32 bytes, and 160
        // × 16 / 8 = 320 bytes. Any other length, or null, yields null.
        if (bytes != null && (bytes.Length == 32 || bytes.Length == 320))
        {
            var isLongIcon = bytes.Length == 320;
            var bitmap = CreateEmptyBitmap(isLongIcon);
            DrawBytesToBitmap(bytes, bitmap, isLongIcon);
            return bitmap;
        }

        return null;
    }

    private void DrawBytesToBitmap(byte[] bytes, Bitmap bitmap, bool isLongIcon)
    {
        var position = new IconPosition(isLongIcon);
        // Each byte covers eight pixels, high bit first, so in a short icon byte 0 bit 7 lands on
        // (15,0) and byte 0 bit 0 on (15,7). Because the byte count matches the bitmap area, the
        // loop ends exactly when every pixel is set.
        foreach (byte t in bytes)
        {
            for (int bitPosition = 7; bitPosition >= 0; bitPosition--)
            {
                var color = GetColor(t, bitPosition);
                bitmap.SetPixel(position.X, position.Y, color);
                position.Move();
            }
        }
    }
        
    private Color GetColor(byte byteValue, int bitPosition)
    {
        var colorValueByte = GetBit(byteValue, bitPosition);
        return GetColorByValueByte(colorValueByte);
    }
        
    private Color GetColorByValueByte(byte colorValueByte)
    {
        // GetBit only returns 0 or 1, so the Black default is a fallback; 0 maps to opaque black
        // and 1 to opaque white.
        var color = Color.Black;
        if (colorValueByte == 0)
        {
            color = Color.FromArgb(255, 0, 0, 0);
        }
        if (colorValueByte == 1)
        {
            color = Color.FromArgb(255, 255, 255, 255);
        }

        return color;
    }

    private byte GetBit(byte byteValue, int bitPosition)
    {
        return (byte)(IsBitSet(byteValue, bitPosition) ? 1 : 0);
    }

    private static bool IsBitSet(byte byteValue, int bitPosition)
    {
        // Masks a single bit: bitPosition 7 tests 0x80 and bitPosition 0 tests 0x01.
        return (byteValue & (1 << bitPosition)) != 0;
    }
        
    private Bitmap CreateEmptyBitmap(bool isLongIcon)
    {
        // Height is fixed at 16; only the width differs between the two icon kinds.
        var width = isLongIcon ? 160 : 16;
        return new Bitmap(width, 16);
    }
}
