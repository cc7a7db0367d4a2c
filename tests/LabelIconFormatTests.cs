/*
 * Checks the byte layouts of card labels and icons and their conversion back to pictures. A label
 * is a 264x176 picture at two bits per pixel, 264 × 176 / 4 = 11616 bytes; an icon is 16 pixels
 * high at one bit per pixel, so widths of 16 or 160 give 32 or 320 bytes.
 */
using System.Drawing;
using HyperFlasher.SdManager.Converter;
using Xunit;

namespace HyperFlasher.Tests
{
    public class LabelIconFormatTests
    {
        [Fact]
        public void Label_264x176PictureIs11616BytesOfTwoBitPixels_AndDecodesToTheDisplayGreys()
        {
            // The first byte holds the right column's rows 3, 2, 1, 0, lowest bit pair first.
            var picture = TestImages.Make(264, 176, (263, 3, 255), (263, 2, 170), (263, 1, 85), (263, 7, 255));

            var bytes = new BitmapLabelToBinaryConverter().ConvertToBytes(picture);

            Assert.Equal(11616, bytes.Length);
            // Rows 3 to 0 at levels 3, 2, 1 and 0 pack as 11 10 01 00 from the low bits up, giving
            // 0x1B; the next byte starts with row 7 at level 3, giving 0x03.
            Assert.Equal(0x1B, bytes[0]);
            Assert.Equal(0x03, bytes[1]);
            var decoded = new BinaryLabelToBitmapConverter().ConvertToBitmap(bytes);
            // Levels 0 to 3 decode to the greys 0, 128, 192 and 255.
            Assert.Equal(new byte[] { 0, 128, 192, 255, 255 }, new[] { decoded.GetPixel(263, 0).R, decoded.GetPixel(263, 1).R, decoded.GetPixel(263, 2).R, decoded.GetPixel(263, 3).R, decoded.GetPixel(263, 7).R });
            Assert.Equal(0, decoded.GetPixel(0, 0).R);
        }

        [Fact]
        public void Label_OtherSizesGiveNull()
        {
            Assert.Null(new BitmapLabelToBinaryConverter().ConvertToBytes(new Bitmap(264, 175)));
            Assert.Null(new BinaryLabelToBitmapConverter().ConvertToBitmap(new byte[11615]));
        }

        [Theory]
        [InlineData(16, 32)]
        [InlineData(160, 320)]
        public void Icon_IsOneBitPerPixelColumnByColumnFromTheRight_AndRoundTrips(int width, int length)
        {
            var picture = TestImages.Make(width, 16, (width - 1, 0, 255), (width - 1, 9, 200), (0, 15, 255));

            var bytes = new BitmapIconToBinaryConverter().ConvertToBytes(picture);

            Assert.Equal(length, bytes.Length);
            // Byte 0 is the rightmost column's rows 0 to 7 with row 0 in the high bit; byte 1
            // holds rows 8 to 15, where row 9 gives 0x40; the last byte is the leftmost column's
            // lower half, with row 15 in bit 0.
            Assert.Equal(0x80, bytes[0]);
            Assert.Equal(0x40, bytes[1]);
            Assert.Equal(0x01, bytes[length - 1]);
            var decoded = new BinaryIconToBitmapConverter().ConvertToBitmap(bytes);
            Assert.Equal(bytes, new BitmapIconToBinaryConverter().ConvertToBytes(decoded));
        }

        [Fact]
        public void Icon_OtherSizesGiveNull()
        {
            Assert.Null(new BitmapIconToBinaryConverter().ConvertToBytes(new Bitmap(16, 15)));
            // Height must be 16 and width 16 or 160, so a width of 32 is refused.
            Assert.Null(new BitmapIconToBinaryConverter().ConvertToBytes(new Bitmap(32, 16)));
            Assert.Null(new BinaryIconToBitmapConverter().ConvertToBitmap(new byte[33]));
        }
    }
}
