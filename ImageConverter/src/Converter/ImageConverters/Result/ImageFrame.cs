/*
 * Wraps a bitmap with an optional frame index, delay and identifier. Clone keeps those three
 * values and swaps in a new bitmap, so steps made from a frame keep that frame's metadata. The
 * one-argument constructor leaves all three null.
 */
using System.Drawing;

namespace ImageConverter.Converter.ImageConverters.Result {
    public class ImageFrame {
        public string Guid { get; }
        public int? Index { get; } = null;
        public int? Delay { get; } = null;
        public Bitmap Bitmap { get; }

        public ImageFrame(Bitmap bitmap) {
            Bitmap = bitmap;
        }

        public ImageFrame(int? index, Bitmap bitmap, int? delay, string guid)
            : this(bitmap) {
            Guid = guid;
            Index = index;
            Delay = delay;
        }

        public ImageFrame Clone(Bitmap bitmap) {
            return new ImageFrame(this.Index, bitmap, this.Delay, this.Guid);
        }
    }
}
