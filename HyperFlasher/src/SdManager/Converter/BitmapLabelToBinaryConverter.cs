/*
 * Encodes a 264 by 176 bitmap into the 11616-byte label format. It walks the pixels in
 * LabelPosition order and ORs each pixel's two-bit value into the current byte at the slot given
 * by BitPosition.
 */
using System;
using System.Drawing;

namespace HyperFlasher.SdManager.Converter
{
    public class BitmapLabelToBinaryConverter
    {
        public byte[] ConvertToBytes(Bitmap bitmap)
        {
            if (bitmap == null || bitmap.Width != 264 || bitmap.Height != 176)
                return null;

            return ConvertBitmapToBytes(bitmap);
        }

        private byte[] ConvertBitmapToBytes(Bitmap bitmap)
        {
            byte[] result = new byte[11616];

            var labelPosition = new LabelPosition();
            // BytePosition reaches 11616 right after the last pixel, which ends the loop.
            while (labelPosition.BytePosition != 11616)
            {
                result[labelPosition.BytePosition] = GetCharValueForPixel(bitmap, result[labelPosition.BytePosition], labelPosition.BitPosition, labelPosition.X, labelPosition.Y);
                labelPosition.Move();
            }

            return result;
        }

        private byte GetCharValueForPixel(Bitmap bitmap, byte value, int bitPosition, int x, int y)
        {
            Color color = bitmap.GetPixel(x, y);
            // Multiplication binds tighter than the shift, so the shift is 2 × bitPosition: for
            // example, red 200 at BitPosition 2 gives 3 << 4 = 0x30.
            var result = GetValueByColor(color) << 2 * bitPosition;
            return (byte)(value | result);
        }

        private byte GetValueByColor(Color color)
        {
            byte result = 0;

            // Only the red channel is read: 0–30 gives 0, 31–85 gives 1, 86–170 gives 2 and
            // 171–255 gives 3.
            if (color.R > 30 && color.R <= 85)
            {
                result = 0b01;
            }
            else if(color.R > 85 && color.R <= 170)
            {
                result = 0b10;
            }
            else if (color.R > 170 && color.R <= 255)
            {
                result = 0b11;
            }

            return result;
        }

        
    }
}
