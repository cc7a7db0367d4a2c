using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace HyperFlasher.Common.Util
{
    /// <summary>
    /// Drawing helpers for the label and icon previews; each returns a new bitmap.
    /// </summary>
    public static class ImageUtil
    {
        /// <summary>
        /// Null in, null out, so a failed conversion simply shows no image.
        /// </summary>
        public static BitmapImage GetBitmapImageFromBitmap(this Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return null;
            }

            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = stream;
                bitmapImage.EndInit();
                bitmapImage.Freeze();
                return bitmapImage;
            }
        }

        /// <summary>
        /// Draws overlay onto a copy of background with its top-left corner at (x, y).
        /// </summary>
        public static Bitmap Superimpose(this Bitmap background, Bitmap overlay, int x, int y)
        {
            var result = new Bitmap(background);
            using (var graphics = Graphics.FromImage(result))
            {
                graphics.DrawImage(overlay, new Rectangle(x, y, overlay.Width, overlay.Height));
            }

            return result;
        }

        /// <summary>
        /// As Superimpose, but the overlay's white pixels are left out, so a frame picture shows
        /// the background through its white opening.
        /// </summary>
        public static Bitmap SuperimposeTransparent(this Bitmap background, Bitmap overlay, int x, int y)
        {
            var transparentOverlay = new Bitmap(overlay);
            transparentOverlay.MakeTransparent(Color.White);
            return background.Superimpose(transparentOverlay, x, y);
        }

        public static Bitmap ResizeBitmap(this Bitmap bitmap, int width, int height)
        {
            var result = new Bitmap(width, height);
            using (var graphics = Graphics.FromImage(result))
            {
                graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                graphics.DrawImage(bitmap, new Rectangle(0, 0, width, height));
            }

            return result;
        }
    }
}
