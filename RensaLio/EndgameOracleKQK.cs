/*
 * Answers king-and-queen versus lone-king queries by table lookup, and gives the base class the
 * position rules for building those tables. A position is an index made from the white king, queen
 * and black king squares by the 462-form 3-man pawnless index functions, and every method converts
 * between squares and index through them. initial_evaluation sets each index's starting value per
 * side. The two generators list successor indices and share make_queen_moves, so queen lines stop
 * at the white king.
 */
using System.Linq;

namespace RensaLio
{
    public class EndgameOracleKQK : EndgameOracle
    {      
        public EndgameOracleKQK() : base()
        {
            // 29568 equals 462 × 64.
            MAX_INDEX = 29568;
            name = "kqk";
        }

        /// <summary>
        /// Arguments follow the index order white king, queen, black king, and the side to move
        /// picks which table is read.
        /// </summary>
        public int probe(int king, int queen, int opp_king, bool lone_king_to_move)
        {
            int index = position_to_index_3_men_pawnless_462(king, queen, opp_king);

            if (lone_king_to_move)
            { return convert_sbyte_to_int(BLACK_TO_MOVE[index]); }

            return convert_sbyte_to_int(WHITE_TO_MOVE[index]);
        }

        protected override int initial_evaluation(int index, bool white_to_move)
        {
            int white_king = 0;
            int black_king = 0;
            int queen = 0;

            index_to_position_3_men_pawnless_462(index, ref white_king, ref queen, ref black_king);

            // Shared squares or adjacent kings cannot arise in play, so such indices are ILLEGAL
            // for either side.
            if (white_king == black_king
                || white_king == queen
                || black_king == queen
                || Recognisers.distance(white_king, black_king) == 1)
            {
                return ILLEGAL;
            }

            // with white to move, the black king must not be in check
            if (white_to_move)
            {
                // Black is in check when the queen's line reaches the black king and PATH between
                // them does not hold the white king, the only piece that could block it.
                if ((BitBoard.UNHINDERED_MOVES[5][queen] & BitBoard.SQUARES_ULONG[black_king]) != 0 &&
                    (BitBoard.PATH[queen][black_king] & BitBoard.SQUARES_ULONG[white_king]) == 0)
                {
                    return ILLEGAL;
                }
            }
            else
            {
                // Only an Exact recogniser bound becomes a fixed value; any other bound leaves the
                // position UNKNOWN.
                RecogniserResult r = Recognisers.KQK(white_king, queen, black_king, true);
                if (r.bound == Bound.Exact)
                {
                    return r.score;
                }
            }

            return UNKNOWN;
        }

        /// <summary>
        /// Fills moves from index 0, queen moves first and then king moves; scores_index is reset
        /// but no score is written.
        /// </summary>
        protected override void generate_white_moves(int index,
                                            int[] moves, ref int moves_index,
                                            int[] scores, ref int scores_index)
        {
            int white_king = 0;
            int black_king = 0;
            int queen = 0;
            byte[] squares = new byte[64];
            int count = 0;
            int i;

            index_to_position_3_men_pawnless_462(index, ref white_king, ref queen, ref black_king);

            moves_index = 0;
            scores_index = 0;

            // Queen targets already exclude the white king's square and the squares beyond it.
            ulong queen_moves = make_queen_moves(white_king, queen);
            BitBoard.getSquares(queen_moves, squares, ref count);

            for (i = 0; i < count; i++)
            {
                moves[moves_index++] = position_to_index_3_men_pawnless_462(white_king, squares[i], black_king);
            }

            // now generate all white king moves
            ulong white_king_moves = BitBoard.UNHINDERED_MOVES[6][white_king];

            // remove unhinderd black king moves
            white_king_moves &= ~BitBoard.UNHINDERED_MOVES[6][black_king];

            // remove if white queen is on square
            white_king_moves &= ~BitBoard.SQUARES_ULONG[queen];

            // now process the moves
            BitBoard.getSquares(white_king_moves, squares, ref count);
            // King targets exclude every square next to the black king, so the kings never become
            // adjacent, and also the queen's square.
            for (i = 0; i < count; i++)
            {
                moves[moves_index++] = position_to_index_3_men_pawnless_462(squares[i], queen, black_king);
            }
        }

        /// <summary>
        /// Unlike the white generator, this does not reset moves_index, so it appends from the
        /// value passed in.
        /// </summary>
        protected override void generate_black_moves(int index,
                                            int[] moves, ref int moves_index,
                                            int[] scores, ref int scores_index)
        {
            int white_king = 0;
            int black_king = 0;
            int queen = 0;
            byte[] black_king_moves = new byte[64];
            int count = 0;

            index_to_position_3_men_pawnless_462(index, ref white_king, ref queen, ref black_king);

            // Only the white king blocks here, so a square behind the black king on the queen's
            // line still counts as attacked and the king cannot retreat along the checking line.
            ulong queen_moves = make_queen_moves(white_king, queen);

            // now generate all black king moves
            ulong moves_ulong = BitBoard.UNHINDERED_MOVES[6][black_king];

            // remove unhinderd white king moves
            moves_ulong &= ~BitBoard.UNHINDERED_MOVES[6][white_king];

            // remove squares attacked by the white queen
            moves_ulong &= ~queen_moves;

            BitBoard.getSquares(moves_ulong, black_king_moves, ref count);

            for (int i = 0; i < count; i++)
            {
                moves[moves_index++] = position_to_index_3_men_pawnless_462(white_king, queen, black_king_moves[i]);
            }
        }

        /*
         * Make the queen moves for the white queen.
         */
        private ulong make_queen_moves(int king, int queen)
        {
            ulong queen_moves = BitBoard.UNHINDERED_MOVES[5][queen];

            // Directions gives the step from queen to king, and the matching ray table for the
            // king's square is removed. For example, a step of 8 clears plus8dir[king].
            if ((queen_moves & BitBoard.SQUARES_ULONG[king]) != 0)
            {
                // block
                int direction = ChessBoard.Directions[queen][king];
                ulong black_block = 0;
                // A direction outside these eight cases leaves black_block at 0, so only the
                // king's square is removed.
                switch (direction)
                {
                    case 1:
                        black_block = ChessBoard.plus1dir[king];
                        break;
                    case 7:
                        black_block = ChessBoard.plus7dir[king];
                        break;
                    case 8:
                        black_block = ChessBoard.plus8dir[king];
                        break;
                    case 9:
                        black_block = ChessBoard.plus9dir[king];
                        break;
                    case -1:
                        black_block = ChessBoard.minus1dir[king];
                        break;
                    case -7:
                        black_block = ChessBoard.minus7dir[king]; 
                        break;
                    case -8:
                        black_block = ChessBoard.minus8dir[king]; 
                        break;
                    case -9:
                        black_block = ChessBoard.minus9dir[king];
                        break;
                }

                // remove the squares behind the blocking king from the queen moves
                queen_moves &= ~black_block;

                // the queen cannot move onto the square of its own king
                queen_moves &= ~BitBoard.SQUARES_ULONG[king];
            }

            return queen_moves;
        }
    }
}
