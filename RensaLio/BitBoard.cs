using System.Numerics;

namespace RensaLio
{
    /// <summary>
    /// Bitboard tables. Square sq (a1 = 0 ... h8 = 63) is the bit 1UL << (63 - sq):
    /// a1 is the top bit, h8 bit 0, and ">> 8" moves one rank up.
    /// </summary>
    public class BitBoard
    {
        public static readonly ulong[] SQUARES_ULONG = new ulong[64];
        // [piece][square]: what the piece attacks on an empty board (knight 2 ... king 6)
        public static readonly ulong[][] UNHINDERED_MOVES = new ulong[7][];
        // [colour][square]: the squares a pawn of that colour on the square attacks
        public static readonly ulong[][] UNHINDERED_PAWN_CAPTURES = new ulong[2][];
        // [a][b]: the squares strictly between a and b when they share a line
        public static readonly ulong[][] PATH = new ulong[64][];
        // [square]: the rule of the square of a white pawn on that square
        public static readonly ulong[] WhitePawnSquares = new ulong[64];

        static BitBoard()
        {
            for (int p = 0; p < 7; p++)
                UNHINDERED_MOVES[p] = new ulong[64];
            UNHINDERED_PAWN_CAPTURES[0] = new ulong[64];
            UNHINDERED_PAWN_CAPTURES[1] = new ulong[64];
            for (int sq = 0; sq < 64; sq++)
                SQUARES_ULONG[sq] = 1UL << (63 - sq);

            int[] knight_files = { 1, 2, 2, 1, -1, -2, -2, -1 };
            int[] knight_ranks = { 2, 1, -1, -2, -2, -1, 1, 2 };
            for (int sq = 0; sq < 64; sq++)
            {
                int file = sq & 7, rank = sq >> 3;
                PATH[sq] = new ulong[64];
                for (int to = 0; to < 64; to++)
                {
                    int df = (to & 7) - file, dr = (to >> 3) - rank;
                    if (Move.Distance(sq, to) == 1)
                        UNHINDERED_MOVES[6][sq] |= SQUARES_ULONG[to];
                    // Only knight steps (1,2) or (2,1) give 1 + 4 = 5.
                    if (dr * dr + df * df == 5)
                        UNHINDERED_MOVES[2][sq] |= SQUARES_ULONG[to];
                    // Colour 0 pawns capture one rank up, and colour 1 pawns one rank down.
                    if (df * df == 1 && dr == 1)
                        UNHINDERED_PAWN_CAPTURES[0][sq] |= SQUARES_ULONG[to];
                    if (df * df == 1 && dr == -1)
                        UNHINDERED_PAWN_CAPTURES[1][sq] |= SQUARES_ULONG[to];
                    int dir = ChessBoard.Directions[sq][to];
                    if (dir != 0)
                        PATH[sq][to] = ChessBoard.Ray(dir, sq) & ~ChessBoard.Ray(dir, to) & ~SQUARES_ULONG[to];
                    // With dir = rank step * 8 + file step, the values ±7 and ±9 are diagonal and
                    // ±1 and ±8 are straight.
                    if (dir == 7 || dir == 9 || dir == -7 || dir == -9)
                        UNHINDERED_MOVES[3][sq] |= SQUARES_ULONG[to];
                    if (dir == 1 || dir == 8 || dir == -1 || dir == -8)
                        UNHINDERED_MOVES[4][sq] |= SQUARES_ULONG[to];
                    // the pawn needs (7 - rank) moves, one less from its first rank
                    int moves = rank == 1 ? 5 : 7 - rank;
                    // A square belongs to the pawn's square when it is within Move.Distance moves
                    // of the promotion square 56 + file. For example, a pawn on e2 (rank 1) allows
                    // 5, so every square within 5 of e8 is included.
                    if (Move.Distance(to, 56 + file) <= moves)
                        WhitePawnSquares[sq] |= SQUARES_ULONG[to];
                }
                // The queen table is the bishop table ORed with the rook table.
                UNHINDERED_MOVES[5][sq] = UNHINDERED_MOVES[3][sq] | UNHINDERED_MOVES[4][sq];
            }
        }

        /// <summary>
        /// Writes the squares of the bits to squares[] and sets count to how many it wrote.
        /// </summary>
        public static void getSquares(ulong bits, byte[] squares, ref int count)
        {
            count = 0;
            while (bits != 0)
            {
                // TrailingZeroCount finds bit 0 (h8) first, so squares come out highest first.
                // squares[] needs room for PopCount(bits) entries, up to 64.
                squares[count++] = (byte)(63 - BitOperations.TrailingZeroCount(bits));
                // This clears the lowest set bit.
                bits &= bits - 1;
            }
        }

        public static int PopCount(ulong bits)
        {
            return BitOperations.PopCount(bits);
        }

        /// <summary>Fills each bit towards rank 8.</summary>
        public static ulong fillUp(ulong bits)
        {
            // Since ">> 8" is one rank up, shifts of 8, 16 and 32 cover all seven ranks in three
            // steps. For example, a bit on e2 fills e2 to e8.
            bits |= bits >> 8;
            bits |= bits >> 16;
            bits |= bits >> 32;
            return bits;
        }

        /// <summary>Fills each bit towards rank 1.</summary>
        public static ulong fillDown(ulong bits)
        {
            bits |= bits << 8;
            bits |= bits << 16;
            bits |= bits << 32;
            return bits;
        }
    }
}
