/*
 * Builds and reads a king-and-rook-versus-king table. Each index decodes to the squares of the
 * king, rook and opposing king through the _462 helpers. The base class fills its tables from
 * initial_evaluation and the two move generators, and probe reads the stored value back for the
 * chosen side to move. Both generators rely on make_rook_moves, which treats only the rook's own
 * king as a blocker.
 */
namespace RensaLio
{
    public class EndgameOracleKRK : EndgameOracle
    {
        public EndgameOracleKRK()
        {
            MAX_INDEX = 29568;
            name = "krk";
        }

        /// <summary>
        /// Uses the same position encoding as the generators, so callers pass raw squares; the lone
        /// king's side reads BLACK_TO_MOVE and the other side reads WHITE_TO_MOVE.
        /// </summary>
        public int probe(int king, int rook, int opp_king, bool lone_king_to_move)
        {
            int index = position_to_index_3_men_pawnless_462(king, rook, opp_king);
            if (lone_king_to_move)
                return convert_sbyte_to_int(BLACK_TO_MOVE[index]);
            else
                return convert_sbyte_to_int(WHITE_TO_MOVE[index]);
        }

        protected override int initial_evaluation(int index, bool white_to_move)
        {
            int king = 0; int rook = 0; int opp_king = 0;
            index_to_position_3_men_pawnless_462(index, ref king, ref rook, ref opp_king);

            // Overlapping pieces or touching kings are rejected whichever side is to move.
            if (king == rook || king == opp_king || rook == opp_king ||
                Recognisers.distance(king, opp_king) == 1)
            {
                return ILLEGAL;
            }

            if (white_to_move)
            {
                // With white to move, the lone king must not already stand on the rook's line with
                // white's own king absent from the path between them, since the side not to move
                // would then be in check.
                if (((BitBoard.UNHINDERED_MOVES[4][rook] & BitBoard.SQUARES_ULONG[opp_king]) != 0 &&
                    (BitBoard.PATH[rook][opp_king] & BitBoard.SQUARES_ULONG[king]) == 0))
                {
                    return ILLEGAL;
                }

                return UNKNOWN;
            }
            else
            {
                // Only exact recogniser results seed the table; anything else stays UNKNOWN.
                RecogniserResult result = Recognisers.KRK(king, rook, opp_king, true);
                if (result.bound == Bound.Exact)
                {
                    return result.score;
                }

                return UNKNOWN;
            }
        }


        protected override void generate_white_moves(int index, int[] moves, ref int moves_index, int[] scores, ref int scores_index)
        {
            int king = 0, rook = 0, opp_king = 0;
            byte[] squares = new byte[64];
            int count = 0;

            index_to_position_3_men_pawnless_462(index, ref king, ref rook, ref opp_king);
            // Resets the output count, then lists rook moves followed by king moves.
            moves_index = 0;
            ulong movements = this.make_rook_moves(king, rook);
            BitBoard.getSquares(movements, squares, ref count);
            for (int i = 0; i < count; i++)
                moves[moves_index++] = position_to_index_3_men_pawnless_462(king, squares[i], opp_king);
            movements = BitBoard.UNHINDERED_MOVES[6][king];
            // The king may not step next to the opposing king or onto its own rook.
            movements &= ~BitBoard.UNHINDERED_MOVES[6][opp_king];
            movements &= ~BitBoard.SQUARES_ULONG[rook];
            BitBoard.getSquares(movements, squares, ref count);
            for (int i = 0; i < count; i++)
                moves[moves_index++] = position_to_index_3_men_pawnless_462(squares[i], rook, opp_king);
        }

        protected override void generate_black_moves(int index, int[] moves, ref int moves_index, int[] scores, ref int scores_index)
        {
            int lastKing = 0, lastRook = 0, lastOppKing = 0;
            byte[] squares = new byte[64];
            int count = 0;

            index_to_position_3_men_pawnless_462(index, ref lastKing, ref lastRook, ref lastOppKing);
            ulong rookMovements = this.make_rook_moves(lastKing, lastRook);
            ulong movements = BitBoard.UNHINDERED_MOVES[6][lastOppKing];
            movements &= ~BitBoard.UNHINDERED_MOVES[6][lastKing];
            // The lone king avoids squares next to white's king and every square the rook reaches.
            // The opposing king is not a blocker here, so squares behind it on the rook's line
            // stay forbidden too.
            movements &= ~(rookMovements);
            BitBoard.getSquares(movements, squares, ref count);
            for (int i = 0; i < count; i++)
            {
                moves[moves_index++] = position_to_index_3_men_pawnless_462(lastKing, lastRook, squares[i]);
            }
        }

        /// <summary>
        /// The rook's reach stops at its own king. For a rook on 0 and a king on 24, Directions
        /// gives 8, so plus8dir[24] and square 24 are removed, leaving 8 and 16 along that line.
        /// </summary>
        private ulong make_rook_moves(int king, int rook)
        {
            ulong rook_control = BitBoard.UNHINDERED_MOVES[4][rook];
            if ((rook_control & BitBoard.SQUARES_ULONG[king]) != 0)
            {
                int dir = ChessBoard.Directions[rook][king];
                ulong deleteDir = 0;
                switch (dir)
                {
                    case 1: deleteDir = ChessBoard.plus1dir[king]; break;
                    case 8: deleteDir = ChessBoard.plus8dir[king]; break;
                    case -1: deleteDir = ChessBoard.minus1dir[king]; break;
                    case -8: deleteDir = ChessBoard.minus8dir[king]; break;
                }
                rook_control &= ~(deleteDir);
                rook_control &= ~BitBoard.SQUARES_ULONG[king];
            }
            return rook_control;
        }
    }
 }
