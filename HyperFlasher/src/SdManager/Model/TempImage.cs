/*
 * Pairs a name with a bitmap in a holder whose two values are set only by the constructor.
 */
using System.Drawing;

namespace HyperFlasher.SdManager.Model
{
    public class TempImage
    {
        public string Name { get; }
        public Bitmap Image { get; }
        public TempImage(string name, Bitmap image)
        {
            Image = image;
            Name = name;
        }
    }
}
