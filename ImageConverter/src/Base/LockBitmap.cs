/*
 * GetPixel reads only the array that LockBits fills, so LockBits must run first; UnlockBits then
 * releases the wrapped bitmap, and the array stays readable.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ImageConverter.Base
{
    /// <summary>
    /// Copies the pixels out once on LockBits, so GetPixel reads a plain array instead of calling
    /// into GDI+ for every pixel.
    /// </summary>
    public class LockBitmap
    {
        private readonly Bitmap _bitmap;
        private BitmapData _bitmapData;
        private int[] _pixels;

        public int Width { get; }
        public int Height { get; }

        public LockBitmap(Bitmap bitmap)
        {
            _bitmap = bitmap;
            Width = bitmap.Width;
            Height = bitmap.Height;
        }

        public void LockBits()
        {
            _bitmapData = _bitmap.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            _pixels = new int[Width * Height];
            for (var y = 0; y < Height; y++)
            {
                // Stride is the byte length of a locked row and need not equal Width * 4, so each
                // row is copied on its own, packing rows end to end.
                Marshal.Copy(_bitmapData.Scan0 + y * _bitmapData.Stride, _pixels, y * Width, Width);
            }
        }

        public void UnlockBits()
        {
            _bitmap.UnlockBits(_bitmapData);
        }

        public Color GetPixel(int x, int y)
        {
            // Rows are packed, so with Width 4, pixel (2, 1) is element 1 * 4 + 2 = 6.
            return Color.FromArgb(_pixels[y * Width + x]);
        }
    }
}
