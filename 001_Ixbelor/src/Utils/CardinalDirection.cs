/*
 * Six axis directions whose values are distinct powers of two, so they can be combined as bits.
 */
namespace Ixbelor.Utils
{
    public enum CardinalDirection
    {
        Right = 1,
        Left = 2,
        Up = 4,
        Down = 8,
        Forward = 16,
        Back = 32
    }
}
