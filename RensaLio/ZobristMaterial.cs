/*
 * Builds a static table of one-bit material keys, indexed by colour, piece type and piece count,
 * which the static constructor fills once before first use. Each filled slot gets its own bit, so
 * keys for different counts or pieces never share bits.
 */
namespace RensaLio
{
    public class ZobristMaterial
    {
        public static readonly ulong[,,] ZOBRIST_MATERIAL;

        static ZobristMaterial()
        {
            ZOBRIST_MATERIAL = new ulong[2, 7, 9];
            for (int color = (int)ChessColor.WHITE; color <= (int)ChessColor.BLACK; color++)
            {
                for (int type = (int)ChessPiece.PAWN; type <= (int)ChessPiece.QUEEN; type++)
                {
                    for (int amount = 1; amount <= 8; amount++)
                    {
                        // Pawns get counts 1 to 8 and other types only 1 to 4. Count 0 and the
                        // unfilled slots keep their default value 0.
                        if ((type == (int)ChessPiece.PAWN) || (amount <= 4))
                        {
                            int n = 0;
                            switch (color)
                            {
                                case ((int)ChessColor.WHITE):
                                    n += 32;
                                    break; // 32
                                case ((int)ChessColor.BLACK):
                                    break; // 0
                            }
                            // Black uses bits 0-31 and White adds 32. Knights, bishops, rooks and
                            // queens start at offsets 8, 12, 16 and 20, four bits each, while any
                            // type without a case, such as pawns, starts at 0. Example: two White
                            // rooks give 32 + 16 + 1, which is bit 49.
                            switch (type)
                            {
                                case (int)ChessPiece.KNIGHT:
                                    n += 8;
                                    break;
                                case (int)ChessPiece.BISHOP:
                                    n += 12;
                                    break;
                                case (int)ChessPiece.ROOK:
                                    n += 16;
                                    break;
                                case (int)ChessPiece.QUEEN:
                                    n += 20;
                                    break;
                            }
                            n += amount - 1;
                            ZOBRIST_MATERIAL[color, type, amount] = (ulong)1 << n;
                        }
                    }
                }
            }
        }
    }
}
