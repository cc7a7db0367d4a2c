/*
 * Builds one shared, deduplicated set of 8x8 tiles from several frames, plus a map per frame that
 * indexes into it. Convert walks each frame tile by tile in row-major order. Each tile is looked
 * up in the set as drawn, then mirrored horizontally, vertically and both ways. A hit is stored as
 * its index with flip bits set, while a miss appends the unmirrored tile. Because the set list is
 * shared across frames, tiles from later frames reuse those of earlier ones, and the dictionary's
 * key order decides the indices.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ImageConverter.Converter.CharSetConverters.Result;
using ImageConverter.Converter.ImageConverters.Result;
using ImageConverter.Base;
using System;

namespace ImageConverter.Converter.CharSetConverters
{
    public class CharSetBgMapConverter : BaseCharSetConverter
    {
        public CharSetWithBgMaps Convert(IDictionary<string, ImageFrame> imageFrames, string charSetName)
        {
            TempCharSetBgMapData data = GenerateBgMaps(imageFrames);
            // Flattens the tile list into one array of 8 words per tile, so tile i starts at word
            // i*8.
            ushort[] charSetData = data.CharSetValues.SelectMany(x => x).ToArray();

            return new CharSetWithBgMaps(charSetData, charSetName, data.BgMaps);
        }

        private TempCharSetBgMapData GenerateBgMaps(IDictionary<string, ImageFrame> imageFrames)
        {
            TempCharSetBgMapData data = new TempCharSetBgMapData();

            foreach (string key in imageFrames.Keys)
            {
                Bitmap bitmap = imageFrames[key].Bitmap;
                ConvertToBgMap(data, bitmap, key);
            }

            return data;
        }

        private void ConvertToBgMap(TempCharSetBgMapData data, Bitmap bitmap, string name)
        {
            // The word count divided by 8 gives one map entry per tile.
            int charSetSize = (CalculateCharSetSize(bitmap) / 8);
            ushort[] bgMapData = new ushort[charSetSize];
            int counter = 0;

            LockBitmap lockBitmap = new LockBitmap(bitmap);
            lockBitmap.LockBits();

            // The counter advances once per tile, so map entries follow row-major tile order.
            for (int y = 0; y < lockBitmap.Height; y += 8)
            {
                for (int x = 0; x < lockBitmap.Width; x += 8)
                {
                    TempCharPosition charPosition = GetCharSetWithPosition(data, lockBitmap, x, y);
                    if (charPosition.Position > -1)
                    {
                        AddExistingCharSetToBgMap(bgMapData, counter, charPosition);
                    }
                    else
                    {
                        AddNewCharSetToBgMap(data, bgMapData, counter, charPosition);
                    }

                    counter++;
                }
            }

            lockBitmap.UnlockBits();

            data.BgMaps.Add(new BgMap(bgMapData, name, bitmap.Width, bitmap.Height));
        }

        /// <summary>
        /// New tiles are stored unmirrored, so their entry carries no flip bits, even though a
        /// failed lookup leaves both flip flags true.
        /// </summary>
        private void AddNewCharSetToBgMap(TempCharSetBgMapData data, ushort[] bgMapData, int counter, TempCharPosition charPosition)
        {
            int position = AddToCharSet(data.CharSetValues, charPosition.CharSetValue);
            bgMapData[counter] = (ushort)position;
        }

        /// <summary>
        /// The entry is the tile index, with bit 13 (0x2000) set for a horizontal mirror and bit 12
        /// (0x1000) for a vertical one. For example, index 5 matched only with both flips becomes
        /// 0x3005.
        /// </summary>
        private static void AddExistingCharSetToBgMap(ushort[] bgMapData, int counter, TempCharPosition charPosition)
        {
            bgMapData[counter] = (ushort)charPosition.Position;
            if (charPosition.FlipHorizontal)
            {
                bgMapData[counter] = (ushort)(bgMapData[counter] | 0x2000);
            }

            if (charPosition.FlipVertical)
            {
                bgMapData[counter] = (ushort)(bgMapData[counter] | 0x1000);
            }
        }

        /// <summary>
        /// Tries the four orientations in a fixed order and stops at the first one already in the
        /// set. On a miss it returns the unmirrored tile with position -1, so the caller adds the
        /// tile as drawn.
        /// </summary>
        private TempCharPosition GetCharSetWithPosition(TempCharSetBgMapData data, LockBitmap lockBitmap, int x, int y)
        {
            bool flipHorizontal = false;
            bool flipVertical = false;

            ushort[] foundValue = GetCharValue(lockBitmap, x, y, flipHorizontal, flipVertical);
            ushort[] charSetValue = foundValue;
            int position = GetPosFromCharSet(data.CharSetValues, charSetValue);

            if (position == -1)
            {
                flipHorizontal = true;
                flipVertical = false;

                charSetValue = GetCharValue(lockBitmap, x, y, flipHorizontal, flipVertical);
                position = GetPosFromCharSet(data.CharSetValues, charSetValue);
            }

            if (position == -1)
            {
                flipHorizontal = false;
                flipVertical = true;

                charSetValue = GetCharValue(lockBitmap, x, y, flipHorizontal, flipVertical);
                position = GetPosFromCharSet(data.CharSetValues, charSetValue);
            }

            if (position == -1)
            {
                flipHorizontal = true;
                flipVertical = true;

                charSetValue = GetCharValue(lockBitmap, x, y, flipHorizontal, flipVertical);
                position = GetPosFromCharSet(data.CharSetValues, charSetValue);
            }

            return new TempCharPosition(position != -1 ? charSetValue : foundValue, position, flipHorizontal, flipVertical);
        }

        private int AddToCharSet(IList<ushort[]> charSetValues, ushort[] charValue)
        {
            // Repeats the lookup so a tile already present is not added twice; otherwise its index
            // is the new last slot.
            int position = GetPosFromCharSet(charSetValues, charValue);

            if (position == -1)
            {
                charSetValues.Add(charValue);
                position = charSetValues.Count - 1;
            }

            return position;
        }

        /// <summary>
        /// Linear scan comparing all 8 rows; returns the index of the first equal tile, or -1. Both
        /// arrays need at least 8 entries.
        /// </summary>
        private int GetPosFromCharSet(IList<ushort[]> charSetValues, ushort[] currentChar)
        {
            int position = -1;
            for (int i = 0; i < charSetValues.Count; i++)
            {
                ushort[] character = charSetValues[i];

                if (character[0] == currentChar[0] && character[1] == currentChar[1] && character[2] == currentChar[2] && character[3] == currentChar[3] && character[4] == currentChar[4] && character[5] == currentChar[5] && character[6] == currentChar[6] && character[7] == currentChar[7])
                {
                    position = i;
                    break;
                }
            }

            return position;
        }

        /// <summary>
        /// Working state shared by all frames of one Convert call: the growing tile list and the
        /// finished maps.
        /// </summary>
        private class TempCharSetBgMapData
        {
            internal IList<ushort[]> CharSetValues { get; set; }
            internal IList<BgMap> BgMaps { get; set; }

            public TempCharSetBgMapData()
            {
                CharSetValues = new List<ushort[]>();
                BgMaps = new List<BgMap>();
            }
        }

        /// <summary>
        /// Lookup result: the tile words to add on a miss, the matched index or -1, and the
        /// orientation that matched.
        /// </summary>
        private class TempCharPosition
        {
            internal ushort[] CharSetValue { get; }
            internal int Position { get; }
            internal bool FlipHorizontal { get; }
            internal bool FlipVertical { get; }

            public TempCharPosition(ushort[] charSetValue, int position, bool flipHorizontal, bool flipVertical)
            {
                CharSetValue = charSetValue;
                Position = position;
                FlipHorizontal = flipHorizontal;
                FlipVertical = flipVertical;
            }
        }
    }
}
