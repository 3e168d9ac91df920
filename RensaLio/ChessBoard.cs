/*
 * Keeps the position on one mutable board in two synchronised forms: bitboards by colour and
 * piece, and per-square Piece and Color arrays. Add and Remove also update the Zobrist piece, pawn
 * and material keys incrementally. The static constructor builds square names, the direction table
 * and eight ray tables, from which Slide derives sliding attacks by cutting each ray at its first
 * blocker. AttacksTo and IsAttacked combine these with BitBoard's knight, king and pawn tables,
 * and MoveFromUCIformat reads the current board to fill in a move's piece and capture.
 */
using System.Numerics;

namespace RensaLio
{
    /// <summary>
    /// The one board that all nodes of the game tree share: the pieces by colour and type,
    /// what stands on each square, the king squares and the pawn and material keys.
    /// </summary>
    public class ChessBoard
    {
        public static readonly string[] SQUARE_NAMES = new string[64];
        // [a][b]: the step (+-1, +-7, +-8, +-9) from a towards b, 0 when they share no line
        public static readonly int[][] Directions = new int[64][];
        // [sq]: the squares from sq (excluded) to the edge in that step
        public static readonly ulong[] plus1dir = new ulong[64], plus7dir = new ulong[64],
            plus8dir = new ulong[64], plus9dir = new ulong[64], minus1dir = new ulong[64],
            minus7dir = new ulong[64], minus8dir = new ulong[64], minus9dir = new ulong[64];

        public PawnHashTable PawnHash;

        /// <summary>
        /// Indexed [colour][piece], with pieces numbered 1 for pawn up to 6 for king, as in
        /// ChessPiece.
        /// </summary>
        public readonly ulong[][] Pieces = { new ulong[7], new ulong[7] };
        public readonly ulong[] Occupied = new ulong[2];
        public readonly byte[] Piece = new byte[64];
        public readonly byte[] Color = new byte[64];
        public readonly int[] King = new int[2];
        /// <summary>
        /// Counts of non-king pieces per colour, the input to MaterialKey.
        /// </summary>
        public readonly int[][] Count = { new int[7], new int[7] };
        public ulong PieceKey, PawnKey, MaterialKey;

        static ChessBoard()
        {
            int[] df = { 1, -1, 0, 0, 1, -1, 1, -1 };
            int[] dr = { 0, 0, 1, -1, 1, 1, -1, -1 };
            for (int sq = 0; sq < 64; sq++)
            {
                // Example: sq 12 has file 12 & 7 = 4 and rank 12 >> 3 = 1, which gives "e2".
                SQUARE_NAMES[sq] = "" + (char)('a' + (sq & 7)) + (char)('1' + (sq >> 3));
                Directions[sq] = new int[64];
                for (int d = 0; d < 8; d++)
                {
                    // The step is the rank delta times 8 plus the file delta: up and right gives
                    // 9, down and left -9.
                    int dir = dr[d] * 8 + df[d];
                    // Walks from the square next to sq out to the board edge, so each ray and
                    // direction entry leaves out sq itself.
                    for (int f = (sq & 7) + df[d], r = (sq >> 3) + dr[d]; f >= 0 && f < 8 && r >= 0 && r < 8; f += df[d], r += dr[d])
                    {
                        Directions[sq][r * 8 + f] = dir;
                        Ray(dir)[sq] |= 1UL << (63 - (r * 8 + f));
                    }
                }
            }
        }

        private static ulong[] Ray(int dir)
        {
            switch (dir)
            {
                case 1: return plus1dir;
                case 7: return plus7dir;
                case 8: return plus8dir;
                case 9: return plus9dir;
                case -1: return minus1dir;
                case -7: return minus7dir;
                case -8: return minus8dir;
                default: return minus9dir;
            }
        }

        public static ulong Ray(int dir, int sq)
        {
            return Ray(dir)[sq];
        }

        // The ray cut behind its first piece; a positive step meets the lowest square first.
        private static ulong Slide(ulong[] ray, int sq, ulong occupied, bool positive)
        {
            ulong attacks = ray[sq], blockers = attacks & occupied;
            // Example: a rook on a1 (0) with a man on a4 (24). The plus8 ray a2..a8 meets a4, and
            // xor with plus8dir[24] (a5..a8) leaves a2, a3 and a4, so the blocker stays
            // attackable.
            if (blockers != 0)
                attacks ^= ray[positive ? BitOperations.LeadingZeroCount(blockers) : 63 - BitOperations.TrailingZeroCount(blockers)];
            return attacks;
        }

        public static ulong RookAttacks(int sq, ulong occupied)
        {
            return Slide(plus1dir, sq, occupied, true) | Slide(plus8dir, sq, occupied, true)
                | Slide(minus1dir, sq, occupied, false) | Slide(minus8dir, sq, occupied, false);
        }

        public static ulong BishopAttacks(int sq, ulong occupied)
        {
            return Slide(plus7dir, sq, occupied, true) | Slide(plus9dir, sq, occupied, true)
                | Slide(minus7dir, sq, occupied, false) | Slide(minus9dir, sq, occupied, false);
        }

        /// <summary>
        /// Pieces 3 to 5 slide and depend on occupied; knight (2) and king (6) come from the
        /// empty-board table, which ignores occupied.
        /// </summary>
        public static ulong Attacks(int piece, int sq, ulong occupied)
        {
            switch (piece)
            {
                case 3: return BishopAttacks(sq, occupied);
                case 4: return RookAttacks(sq, occupied);
                case 5: return BishopAttacks(sq, occupied) | RookAttacks(sq, occupied);
                default: return BitBoard.UNHINDERED_MOVES[piece][sq];
            }
        }

        public ulong All
        {
            get { return Occupied[0] | Occupied[1]; }
        }

        public void Clear()
        {
            for (int c = 0; c < 2; c++)
            {
                System.Array.Clear(Pieces[c]);
                System.Array.Clear(Count[c]);
                Occupied[c] = 0;
            }
            System.Array.Clear(Piece);
            System.Array.Clear(Color);
            PieceKey = PawnKey = MaterialKey = 0;
        }

        public void Add(int color, int piece, int sq)
        {
            Pieces[color][piece] |= BitBoard.SQUARES_ULONG[sq];
            Occupied[color] |= BitBoard.SQUARES_ULONG[sq];
            Piece[sq] = (byte)piece;
            Color[sq] = (byte)color;
            // PieceKey covers every man and PawnKey only pawns; xoring the same entry again in
            // Remove takes it out.
            PieceKey ^= Zobrist.ZOBRIST[color][piece][sq];
            if (piece == 1)
                PawnKey ^= Zobrist.ZOBRIST[color][piece][sq];
            if (piece == 6)
                King[color] = sq;
            else if (++Count[color][piece] <= 8)
                MaterialKey ^= ZobristMaterial.ZOBRIST_MATERIAL[color, piece, Count[color][piece]];
        }

        public void Remove(int color, int piece, int sq)
        {
            Pieces[color][piece] &= ~BitBoard.SQUARES_ULONG[sq];
            Occupied[color] &= ~BitBoard.SQUARES_ULONG[sq];
            Piece[sq] = 0;
            PieceKey ^= Zobrist.ZOBRIST[color][piece][sq];
            if (piece == 1)
                PawnKey ^= Zobrist.ZOBRIST[color][piece][sq];
            // The postfix decrement compares the old count, and the entry for that old count
            // (Count + 1 after the decrement) is xored out, undoing what Add put in.
            if (piece != 6 && Count[color][piece]-- <= 8)
                MaterialKey ^= ZobristMaterial.ZOBRIST_MATERIAL[color, piece, Count[color][piece] + 1];
        }

        /// <summary>The pieces of both colours that attack sq, with the board's men on occupied.</summary>
        public ulong AttacksTo(int sq, ulong occupied)
        {
            ulong diagonal = Pieces[0][3] | Pieces[0][5] | Pieces[1][3] | Pieces[1][5];
            ulong straight = Pieces[0][4] | Pieces[0][5] | Pieces[1][4] | Pieces[1][5];
            // A white pawn attacks sq exactly when it stands where a black pawn on sq would
            // attack, hence the colour swap in the pawn tables.
            return ((BitBoard.UNHINDERED_PAWN_CAPTURES[1][sq] & Pieces[0][1])
                | (BitBoard.UNHINDERED_PAWN_CAPTURES[0][sq] & Pieces[1][1])
                | (BitBoard.UNHINDERED_MOVES[2][sq] & (Pieces[0][2] | Pieces[1][2]))
                | (BitBoard.UNHINDERED_MOVES[6][sq] & (Pieces[0][6] | Pieces[1][6]))
                | (BishopAttacks(sq, occupied) & diagonal)
                | (RookAttacks(sq, occupied) & straight)) & occupied;
        }

        public bool IsAttacked(int sq, int by_color)
        {
            return (AttacksTo(sq, All) & Occupied[by_color]) != 0;
        }

        /// <summary>The full move int (piece, capture, en passant, promotion) of a move such as "e7e8q".</summary>
        public int MoveFromUCIformat(string m)
        {
            // Squares are file + 8 * rank: "e2e4" gives from 4 + 8 = 12 and to 4 + 24 = 28. The
            // board must still hold the position before the move.
            int from = (m[0] - 'a') + 8 * (m[1] - '1');
            int to = (m[2] - 'a') + 8 * (m[3] - '1');
            int move = Move.SetPiece(Move.SetTo(Move.SetFrom(0, (byte)from), (byte)to), Piece[from]);
            if (Piece[to] != 0)
                move = Move.SetCaptured(move, Piece[to]);
            else if (Piece[from] == 1 && (from & 7) != (to & 7))
                move = Move.SetEnPassant(Move.SetCaptured(move, 1), 1);
            if (m.Length > 4)
                move = Move.SetPromotion(move, (byte)"  nbrq".IndexOf(m[4]));
            return move;
        }
    }
}
