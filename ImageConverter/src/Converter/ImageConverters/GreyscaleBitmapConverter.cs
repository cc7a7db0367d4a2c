using System.Drawing;
using System.Drawing.Imaging;

namespace ImageConverter.Converter.ImageConverters {
    internal class GreyscaleBitmapConverter {
        /// <summary>
        /// The matrix sets each of R, G and B to 0.3R + 0.59G + 0.11B and leaves alpha as it is.
        /// The caller owns the returned bitmap.
        /// </summary>
        public Bitmap GetGreyscaleBitmap(Bitmap original) {
            //create a blank bitmap the same size as original
            var newBitmap = new Bitmap(original.Width, original.Height);

            //get a graphics object from the new image
            var g = Graphics.FromImage(newBitmap);

            // create the grayscale ColorMatrix
            var colorMatrix = new ColorMatrix(
                new[]
                {
                    new[] {.3f, .3f, .3f, 0, 0},
                    new[] {.59f, .59f, .59f, 0, 0},
                    new[] {.11f, .11f, .11f, 0, 0},
                    new float[] {0, 0, 0, 1, 0},
                    new float[] {0, 0, 0, 0, 1}
                });

            //create some image attributes
            var attributes = new ImageAttributes();

            //set the color matrix attribute
            attributes.SetColorMatrix(colorMatrix);

            //draw the original image on the new image
            //using the grayscale color matrix
            g.DrawImage(original, new Rectangle(0, 0, original.Width, original.Height),
                0, 0, original.Width, original.Height, GraphicsUnit.Pixel, attributes);

            //dispose the Graphics object and the attributes
            g.Dispose();
            attributes.Dispose();
            return newBitmap;
        }
    }
}
