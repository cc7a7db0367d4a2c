/*
 * Packs a 16x16 or 160x16 bitmap into the 1-bit icon format that BinaryIconToBitmapConverter
 * reads: 32 or 320 bytes, one bit per pixel. ConvertBitmapToBytes lets IconPosition walk the
 * pixels in the shared order and ORs each pixel's bit into the current byte. Both converters must
 * keep the same traversal for a round trip to match.
 */
using System.Drawing;

namespace HyperFlasher.SdManager.Converter;

internal class BitmapIconToBinaryConverter
{
    public byte[] ConvertToBytes(Bitmap bitmap)
    {
        // Any other size, or a null bitmap, returns null, so callers must scale or pad first.
        if (bitmap != null && (bitmap.Width == 16 || bitmap.Width == 160) && bitmap.Height == 16)
        {
            bool isLongIcon = bitmap.Width == 160;
            return ConvertBitmapToBytes(bitmap, isLongIcon);
        }

        return null;
    }

    private byte[] ConvertBitmapToBytes(Bitmap bitmap, bool isLongIcon)
    {
        var iconSize = isLongIcon ? 320 : 32;
        var bytes = new byte[iconSize];
        var position = new IconPosition(isLongIcon);
        // IconPosition advances BytePosition after every eighth bit, so the loop stops right after
        // the last bit of the last byte: 32 × 8 = 256 steps for a 16x16 icon.
        while (position.BytePosition != iconSize)
        {
            // The array starts zeroed, so OR-ing in one bit per step builds each byte without
            // clearing it first.
            bytes[position.BytePosition] = GetCharValueForPixel(bitmap, bytes[position.BytePosition], position.BitPosition, position.X, position.Y);
            position.Move();
        }
        return bytes;
    }

    private byte GetCharValueForPixel(Bitmap bitmap, byte value, int bitPosition, int x, int y)
    {
        var pixel = bitmap.GetPixel(x, y);
        int bitValue = GetValueByColor(pixel) << bitPosition;
        return (byte)(value | bitValue);
    }

    private byte GetValueByColor(Color color)
    {
        var value = HasWhiteHighValue(color) ? 1 : 0;
        return (byte)value;
    }

    private bool HasWhiteHighValue(Color color)
    {
        // Only the red channel is compared: (200, 0, 0) counts as white, while (128, 255, 255)
        // counts as black.
        return color.R > 128;
    }
}
