/*
 * Turns a set of named frames into one shared character set plus one map per frame. Each bitmap is
 * read in 8-pixel steps, row by row, and each step becomes a ushort array through GetCharValue.
 * The arrays of all frames are merged into one list without duplicates. Each frame's map then
 * holds, per step, the position of its array in that list. The list is finally flattened into one
 * ushort array for the result.
 */
using System.Collections.Generic;
using System.Linq;
using ImageConverter.Base;
using ImageConverter.Converter.CharSetConverters.Result;
using ImageConverter.Converter.ImageConverters.Result;

namespace ImageConverter.Converter.CharSetConverters {
    internal class BigCharSetConverter : BaseCharSetConverter {
        
        /// <summary>
        /// The order is required: the map step looks arrays up in the finished character set, so it
        /// must run after every frame has been merged.
        /// </summary>
        public CharSetWithBgMaps Convert(IDictionary<string, ImageFrame> namedFrames) {
            var bitmapChars = GetBitmapChars(namedFrames);
            var bigCharSet = CreateCharSet(bitmapChars);
            var backgroundMaps = CreateBackgroundMaps(bitmapChars, namedFrames, bigCharSet);

            return CreateConversionResult(bigCharSet, backgroundMaps);
        }

        private CharSetWithBgMaps CreateConversionResult(List<ushort[]> charSet, List<BgMap> backgroundMaps) {
            // Concatenates the arrays in character-set order, so a map entry of n refers to the
            // n-th array in this sequence.
            var characters = charSet.SelectMany(x => x).ToArray();
            return new CharSetWithBgMaps(characters, "charset_bfc", backgroundMaps);
        }

        private List<BgMap> CreateBackgroundMaps(Dictionary<string, List<ushort[]>> bitmapChars, IDictionary<string, ImageFrame> namedImageFrames, List<ushort[]> bigCharSet) {
            var bgMaps = new List<BgMap>();
            foreach (var bitmap in bitmapChars) {
                var name = bitmap.Key;
                // The map records the frame's pixel size, taken from its source bitmap, next to
                // its tile indices.
                var bitmapSource = namedImageFrames[name].Bitmap;
                
                var bgMapData = CreateMapData(bigCharSet, bitmap.Value);
                var bgMap = new BgMap(bgMapData, name, bitmapSource.Width, bitmapSource.Height);
                bgMaps.Add(bgMap);
            }

            return bgMaps;
        }

        private static ushort[] CreateMapData(List<ushort[]> bigCharSet, List<ushort[]> bitmapChars) {
            var charValueAsShort = new ushort[bitmapChars.Count];

            var index = 0;
            foreach (var charValue in bitmapChars) {
                // Single finds exactly one match, because every tile array was either added to the
                // character set or matched an equal one already there. IndexOf then finds that
                // same instance by reference. Example: tiles A, B, A give the character set [A, B]
                // and the map data [0, 1, 0].
                var indexOfCharValue = bigCharSet.IndexOf(bigCharSet.Single(x =>x.SequenceEqual(charValue)));
                charValueAsShort[index] = (ushort)indexOfCharValue;
                index++;
            }
            return charValueAsShort;
        }

        private List<ushort[]> CreateCharSet(Dictionary<string, List<ushort[]>> bitmapChars) {
            var allChars = new List<ushort[]>();

            foreach (var keyValue in bitmapChars) {
                AddCharsIfUnknown(keyValue.Value, allChars);
            }

            return allChars;
        }

        private Dictionary<string, List<ushort[]>> GetBitmapChars(IDictionary<string, ImageFrame> imageFrames) {
            var result = new Dictionary<string, List<ushort[]>>();
            foreach (var imageFrame in imageFrames) {
                var list = ConvertToCharValues(imageFrame.Value.Bitmap);
                result.Add(imageFrame.Key, list);
            }
            return result;
        }

        private void AddCharsIfUnknown(List<ushort[]> bitmapChars, List<ushort[]> allChars) {
            foreach (var bitmapChar in bitmapChars) {
                // Compares contents with SequenceEqual, because arrays compare by reference. The
                // first occurrence wins, so the character set keeps the order in which tiles are
                // met.
                if (allChars.All(x => !x.SequenceEqual(bitmapChar))) {
                    allChars.Add(bitmapChar);
                }
            }
        }

        private List<ushort[]> ConvertToCharValues(System.Drawing.Bitmap bitmap) {
            var charValues = new List<ushort[]>();

            var lockBitmap = new LockBitmap(bitmap);
            // The bitmap stays locked while the tiles are read, and GetCharValue reads through
            // this lock.
            lockBitmap.LockBits();


            // Tiles are taken row by row from the top-left corner in steps of 8. Example: a 16×8
            // bitmap yields two arrays, at x=0 and at x=8.
            for (var y = 0; y < lockBitmap.Height; y += 8) {
                for (var x = 0; x < lockBitmap.Width; x += 8) {
                    var charValue = GetCharValue(lockBitmap, x, y);
                    charValues.Add(charValue);
                }
            }

            lockBitmap.UnlockBits();

            return charValues;
        }
        
    }
}
