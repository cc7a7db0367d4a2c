/*
 * Tracks which pixel the next bit of a packed icon belongs to, together with that bit's byte and
 * bit index, so both icon converters share one layout. Pixels are walked column by column, from
 * the rightmost column leftward and top to bottom within a column. Each 16-pixel column fills two
 * bytes, most significant bit first.
 */
namespace HyperFlasher.SdManager.Converter;

internal class IconPosition
{
    private readonly bool _isLongIcon;

    private const int MaxWidth = 16;
    private const int MaxLongWidth = 160;
    private const int MaxHeight = 16;

    public int X { get; private set; }

    public int Y { get; private set; }

    public int BytePosition { get; private set; }

    public int BitPosition { get; private set; }
        
    private int GetMaxWidth()
    {
        if (!_isLongIcon)
        {
            return MaxWidth;
        }

        return MaxLongWidth;
    }

    public IconPosition(bool isLongIcon)
    {
        _isLongIcon = isLongIcon;
        // Start at the top of the rightmost column: X is 15 for a short icon and 159 for a long
        // one.
        X = GetMaxWidth() - 1;
        Y = 0;
        BytePosition = 0;
        BitPosition = 7;
    }

    public void Move()
    {
        // Coordinates and bit index move together, one pixel per bit, so Move must be called once
        // after each bit is read or written.
        MoveCoordinates();
        MoveBytePosition();
    }

    private void MoveBytePosition()
    {
        // After bit 0 the next byte starts at bit 7, e.g. byte 0 bit 0 is followed by byte 1 bit
        // 7.
        if (BitPosition > 0)
        {
            BitPosition--;
        }
        else
        {
            BitPosition = 7;
            BytePosition++;
        }
    }

    private void MoveCoordinates()
    {
        Y++;
        // Reaching row 16 finishes a column, which takes two bytes, and moves one column left.
        if (Y == MaxHeight)
        {
            Y = 0;
            X--;
        }
        // After the leftmost column, X wraps back to the right edge. This only happens on the Move
        // after the last bit, when the converters have already stopped.
        if (X == -1)
        {
            X = GetMaxWidth() - 1;
        }
    }
}
