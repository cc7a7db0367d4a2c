using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

namespace VbCommon
{
    /// <summary>
    /// Bitmap helpers shared by the converters. Frame helpers work on the image's own first frame
    /// dimension: GDI+ lists a GIF under time, libgdiplus a GIF without a loop count under page.
    /// </summary>
    public static class ImageUtil
    {
        private const int FrameDelayPropertyId = 0x5100;

        /// <summary>
        /// Reads the file into memory first, so the file is not kept open. The stream stays open
        /// with the bitmap, which keeps every frame of a GIF.
        /// </summary>
        public static Bitmap GetBitmapWithoutLock(string path)
        {
            var stream = new MemoryStream(File.ReadAllBytes(path));
            return new Bitmap(stream);
        }

        public static Bitmap Create24BppBitmap(Bitmap bitmap)
        {
            var result = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format24bppRgb);
            using (var graphics = Graphics.FromImage(result))
            {
                graphics.DrawImage(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
            }

            return result;
        }

        public static int GetFrameCount(Bitmap bitmap)
        {
            return bitmap.GetFrameCount(new FrameDimension(bitmap.FrameDimensionsList[0]));
        }

        public static void SelectActiveFrame(Bitmap bitmap, int index)
        {
            if (GetFrameCount(bitmap) > 1)
            {
                bitmap.SelectActiveFrame(new FrameDimension(bitmap.FrameDimensionsList[0]), index);
            }
        }

        /// <summary>
        /// The GIF frame delay in hundredths of a second; 0 when the image has none. Some GDI+
        /// builds list every frame's delay, others only the active frame's, so select it first.
        /// </summary>
        public static int GetFrameDelay(Bitmap bitmap, int index)
        {
            if (!bitmap.PropertyIdList.Contains(FrameDelayPropertyId))
            {
                return 0;
            }

            var delays = bitmap.GetPropertyItem(FrameDelayPropertyId).Value;
            return BitConverter.ToInt32(delays, delays.Length >= (index + 1) * 4 ? index * 4 : 0);
        }

        public static void SaveBitmapAsGif(Bitmap bitmap, string path)
        {
            bitmap.Save(path, ImageFormat.Gif);
        }

        public static BitmapImage GetBitmapImageFromPath(string path)
        {
            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.UriSource = new Uri(Path.GetFullPath(path));
            bitmapImage.EndInit();
            return bitmapImage;
        }

        /// <summary>
        /// The distinct colours, in the order their first pixel appears, row by row.
        /// </summary>
        public static List<Color> GetColors(Bitmap bitmap)
        {
            var colors = new List<Color>();
            var seen = new HashSet<int>();
            for (var y = 0; y < bitmap.Height; y++)
            {
                for (var x = 0; x < bitmap.Width; x++)
                {
                    var color = bitmap.GetPixel(x, y);
                    if (seen.Add(color.ToArgb()))
                    {
                        colors.Add(color);
                    }
                }
            }

            return colors;
        }
    }
}
