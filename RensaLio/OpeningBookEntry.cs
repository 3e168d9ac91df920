/*
 * Plain value holding an unsigned 64-bit key, a move and two 16-bit counts.
 */
namespace RensaLio
{
    public struct OpeningBookEntry
    {
        public System.UInt64 ZobristKey;
        public int Move;
        public System.UInt16 Points;
        public System.UInt16 Games;
    }
}
