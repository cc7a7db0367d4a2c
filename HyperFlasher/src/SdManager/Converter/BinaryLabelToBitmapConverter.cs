/*
 * Decodes an 11616-byte label image into a 264 by 176 bitmap. Each byte holds four pixels at two
 * bits each, and LabelPosition supplies the coordinates for each pixel in turn. Each two-bit value
 * maps to one of four colours, and three of those colours depend on whether the build type is
 * BlackWhiteRed.
 */
using System.Drawing;
using HyperFlasher.Common.Constants;
using HyperFlasher.Common.Util;

namespace HyperFlasher.SdManager.Converter
{
    public class BinaryLabelToBitmapConverter
    {
        public Bitmap ConvertToBitmap(byte[] bytes)
        {
            // 11616 bytes × 4 pixels = 46464 = 264 × 176. Any other length, or null, returns null
            // instead of a partial image.
            if (bytes == null || bytes.Length != 11616)
                return null;

            var bitmap = CreateEmptyBitmap();
            DrawBytesToBitmap(bytes, bitmap);
            return bitmap;
        }

        public System.Windows.Media.Imaging.BitmapImage ConvertToBitmapImage(byte[] bytes)
        {
            var bitmap = ConvertToBitmap(bytes);
            return ImageUtil.GetBitmapImageFromBitmap(bitmap);
        }

        private void DrawBytesToBitmap(byte[] bytes, Bitmap bitmap)
        {
            var labelPosition = new LabelPosition();
            foreach (var b in bytes)
            {
                // Pixel i of a byte uses bits 2i and 2i+1: for 0xE4 (binary 11 10 01 00), the four
                // pixels get the values 0, 1, 2 and 3 in that order.
                for (var i = 0; i < 4; i++)
                {
                    var color = GetColor(b, i);
                    bitmap.SetPixel(labelPosition.X, labelPosition.Y, color);
                    labelPosition.Move();
                }
            }
        }

        private Color GetColor(byte byteValue, int colorPosition)
        {
            var bit1Position = colorPosition * 2;
            var bit2Position = bit1Position + 1;
            var colorValueByte = GetColorValueByte(byteValue, bit2Position, bit1Position);
            return GetColorByValueByte(colorValueByte);
        }

        private byte GetColorValueByte(byte byteValue, int bit2Position, int bit1Position)
        {
            var bit1Value = GetBit(byteValue, bit1Position);
            var bit2Value = GetBit(byteValue, bit2Position);
            // The higher bit becomes bit 1 of the value: with both bits set the value is 3, and
            // with only the lower bit set it is 1.
            return (byte)((bit2Value << 1) | bit1Value);
        }

        private byte GetBit(byte byteValue, int bitPosition)
        {
            return (byte)(IsBitSet(byteValue, bitPosition) ? 1 : 0);
        }

        public static bool IsBitSet(byte byteValue, int bitPosition)
        {
            return ((byteValue & (1 << bitPosition)) != 0);
        }

        Color GetColorByValueByte(byte colorValueByte)
        {
            // In the default palette 0 maps to black, 1 to gray 128, 2 to gray 192 and 3 to white;
            // in BlackWhiteRed, 1 maps to Firebrick, 2 to White and 3 to Black. Two bits can't
            // produce any other value.
            var result = Color.Black;

            if (colorValueByte == 0)
                result = GetColor3();

            if (colorValueByte == 1)
                result = GetColor2();
            else if (colorValueByte == 2)
                result = GetColor1();
            else if (colorValueByte == 3)
                result = GetColor0();
            
            return result;
        }

        private static Color GetColor0()
        {
            return BuildTypeUtil.GetCurrentBuildType() == BuildType.BlackWhiteRed
                ? Color.Black
                : Color.FromArgb(255, 255, 255, 255);
        }

        private static Color GetColor1()
        {
            return BuildTypeUtil.GetCurrentBuildType() == BuildType.BlackWhiteRed
                ? Color.White
                : Color.FromArgb(255, 192, 192, 192);
        }

        private static Color GetColor2()
        {
            return BuildTypeUtil.GetCurrentBuildType() == BuildType.BlackWhiteRed
                ? Color.Firebrick
                : Color.FromArgb(255, 128, 128, 128);
        }

        private static Color GetColor3()
        {
            return Color.FromArgb(255, 0, 0, 0);
        }

        private Bitmap CreateEmptyBitmap()
        {
            // The size must match LabelPosition's MaxWidth and MaxHeight, because SetPixel is
            // called at every position it visits.
            return new Bitmap(264, 176);
        }
    }
}
