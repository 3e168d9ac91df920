/*
 * Names the colour and piece codes that the boards store as ints.
 */
namespace RensaLio
{
    public enum ChessColor
    {
        WHITE = 0,
        BLACK = 1
    }

    public enum ChessPiece
    {
        NONE = 0,
        PAWN,
        KNIGHT,
        BISHOP,
        ROOK,
        QUEEN,
        KING
    }
}
