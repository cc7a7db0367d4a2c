/*
 * Walks the label pixels in the order of the binary format. Columns run from x 263 down to 0, and
 * within each column rows go in groups of four read bottom-up (3, 2, 1, 0, then 7, 6, 5, 4, ...).
 * BitPosition advances with each pixel and BytePosition with every fourth pixel.
 */
using System;

namespace HyperFlasher.SdManager.Converter
{
    public class LabelPosition
    {
        private const int MaxWidth = 264;
        private const int MaxHeight = 176;

        public int X { get; private set; }
        public int Y { get; private set; }
        public int BytePosition { get; private set; }
        public int BitPosition { get; private set; }

        public LabelPosition()
        {
            X = 263;
            Y = 3;
            BytePosition = 0;
            BitPosition = 0;
        }

        public void Move()
        {
            MoveCoordinates();
            MoveBytePosition();
        }

        private void MoveBytePosition()
        {
            // BitPosition 0 is the bottom row of its group, so byte 0 covers rows 3, 2, 1 and 0 of
            // column 263.
            if (BitPosition < 3)
            {
                BitPosition++;
                return;
            }

            BitPosition = 0;
            BytePosition++;
        }

        private void MoveCoordinates()
        {
            if (Y % 4 != 0)
            {
                Y--;
                return;
            }

            // From row 172, the top row of the last group, 172 + 7 = 179 is out of range, so the
            // walk wraps to row 3 of the next column to the left; each column takes 44 bytes, and
            // 264 columns make 11616.
            if (Y % 4 == 0 && Y + 7 < MaxHeight)
            {
                Y += 7;
                return;
            }

            Y = 3;
            X--;
        }
    }
}
