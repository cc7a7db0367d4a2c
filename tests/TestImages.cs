using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace HyperFlasher.Tests
{
    /// <summary>
    /// Small images made by the tests, and a temporary folder that is removed afterwards.
    /// </summary>
    public sealed class TempFolder : IDisposable
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "hft_" + Guid.NewGuid().ToString("N"));

        public TempFolder() => Directory.CreateDirectory(Path);

        public string File(params string[] parts) => System.IO.Path.Combine(Path, System.IO.Path.Combine(parts));

        public void Dispose() => Directory.Delete(Path, true);
    }

    public static class TestImages
    {
        /// <summary>
        /// A black 24bpp bitmap with the given pixels set to grey level value.
        /// </summary>
        public static Bitmap Make(int width, int height, params (int X, int Y, int Value)[] pixels)
        {
            var bitmap = Filled(width, height, (x, y) => Color.Black);
            foreach (var p in pixels)
                bitmap.SetPixel(p.X, p.Y, Color.FromArgb(p.Value, p.Value, p.Value));
            return bitmap;
        }

        public static Bitmap Filled(int width, int height, Func<int, int, Color> color)
        {
            var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            for (var y = 0; y < height; y++)
                for (var x = 0; x < width; x++)
                    bitmap.SetPixel(x, y, color(x, y));
            return bitmap;
        }

        public static string Save(Bitmap bitmap, string path)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            bitmap.Save(path, ImageFormat.Bmp);
            return path;
        }

        /// <summary>
        /// Writes a black and white GIF89a, with a loop count block when asked, one frame per array
        /// of 0/1 pixels, each with its delay in hundredths of a second. The LZW stream sends a clear
        /// code before every two pixels, so every code stays 3 bits wide.
        /// </summary>
        public static string SaveGif(string path, int width, int height, bool loop, params (int[] Pixels, int Delay)[] frames)
        {
            var gif = new List<byte>();
            gif.AddRange(System.Text.Encoding.ASCII.GetBytes("GIF89a"));
            gif.AddRange(new byte[] { (byte)width, 0, (byte)height, 0, 0x80, 0, 0, 0, 0, 0, 255, 255, 255 });
            if (loop)
            {
                gif.AddRange(new byte[] { 0x21, 0xFF, 11 });
                gif.AddRange(System.Text.Encoding.ASCII.GetBytes("NETSCAPE2.0"));
                gif.AddRange(new byte[] { 3, 1, 0, 0, 0 });
            }
            foreach (var frame in frames)
            {
                gif.AddRange(new byte[] { 0x21, 0xF9, 4, 0, (byte)frame.Delay, (byte)(frame.Delay >> 8), 0, 0 });
                gif.AddRange(new byte[] { 0x2C, 0, 0, 0, 0, (byte)width, 0, (byte)height, 0, 0, 2 });
                var codes = new List<int>();
                for (var i = 0; i < frame.Pixels.Length; i++)
                {
                    if (i % 2 == 0) codes.Add(4);
                    codes.Add(frame.Pixels[i]);
                }
                codes.Add(5);
                var data = new List<byte>();
                int buffer = 0, bits = 0;
                foreach (var code in codes)
                {
                    buffer |= code << bits;
                    bits += 3;
                    while (bits >= 8) { data.Add((byte)buffer); buffer >>= 8; bits -= 8; }
                }
                if (bits > 0) data.Add((byte)buffer);
                for (var i = 0; i < data.Count; i += 255)
                {
                    var count = Math.Min(255, data.Count - i);
                    gif.Add((byte)count);
                    gif.AddRange(data.GetRange(i, count));
                }
                gif.Add(0);
            }
            gif.Add(0x3B);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            File.WriteAllBytes(path, gif.ToArray());
            return path;
        }
    }
}
