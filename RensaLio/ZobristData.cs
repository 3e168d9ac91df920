using System;

namespace RensaLio
{
    /// <summary>
    /// The 800 fixed random numbers that Zobrist reads (2 * 6 * 64 pieces, 1 side to move,
    /// 15 castle rights, 16 en passant squares). A fixed seed keeps them, and so the
    /// keys of the opening book, the same on every run.
    /// </summary>
    public class ZobristData
    {
        public static readonly UInt64[] ZOBRIST_DATA = new UInt64[800];

        static ZobristData()
        {
            UInt64 seed = 0x52656E7269726F32UL;
            // Each entry advances the state once, so the order of draws fixes every value.
            // Changing the seed or the count alters the keys that the book was built with.
            for (int i = 0; i < ZOBRIST_DATA.Length; i++)
            {
                // splitmix64
                seed += 0x9E3779B97F4A7C15UL;
                UInt64 z = seed;
                z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
                z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
                ZOBRIST_DATA[i] = z ^ (z >> 31);
            }
        }
    }
}
