namespace RensaLio
{
    /// <summary>
    /// Table for king and pawn against a lone king. Each index packs one of 1806 king pairs with
    /// one of 48 pawn squares. Promotions leave this table and are scored through the kqk and krk
    /// tables.
    /// </summary>
    public class EndgameOracleKPK : EndgameOracle
    {
        public EndgameOracleKPK()
        {
            // actually 1806 full indices
            MAX_INDEX = 1806 * 48;

            name = "kpk";
        }

        public int probe(int king, int pawn, int opp_king, bool lone_king_to_move)
        {
            int index = position_to_index(king, pawn, opp_king);

            if (lone_king_to_move)
            {
                return convert_sbyte_to_int(BLACK_TO_MOVE[index]);
            }
            else
            {
                return convert_sbyte_to_int(WHITE_TO_MOVE[index]);
            }
        }

        private int position_to_index(int king, int pawn, int opp_king)
        {
            int kingpos = king_king_to_index_1806[king_king_to_one_index(king, opp_king)];
            // The mirror flag of the king pair is applied to the pawn too, so all three pieces use
            // the same reflected frame.
            int king_flags = mirror_flags_1806[king_king_to_one_index(king, opp_king)];

            if ((king_flags & MIRROR_VERTICAL_FLAG) != 0)
            {
                pawn = EndgameOracles.mirror_vertical[pawn];
            }

            pawn -= 8; // pawn is on rank 2-7: 6 ranks, 8 files: 48 squares; goes to number 0-47

            // Example: king pair 10 with the pawn on square 20 gives 10 * 48 + 12 = 492. The pawn
            // must be on 8..55, or the index falls into another king pair's block.
            kingpos = kingpos * 48 + pawn;

            return kingpos;
        }

        private void index_to_position(int index, ref int king, ref int pawn, ref int opp_king)
        {
            // This is the inverse of position_to_index without the mirroring. For example, 492
            // gives pair 10 and pawn 12 + 8 = 20.
            int kingking = index / 48;
            pawn = index % 48; // 0-47
            pawn = pawn + 8; // back to on board: 8-55

            //king .. is just recovered through index from above
            EndgameOracle.one_index_to_king_king(index_1806_to_king_king[kingking], ref king, ref opp_king);
        }

        protected override int initial_evaluation(int index, bool white_to_move)
        {
            int wk = 0, bp = 0, bk = 0;
            index_to_position(index, ref wk, ref bp, ref bk);

            // Check wether the position is ILLEGAL
            if ((wk == bp) || (wk == bk) || (bk == bp))
                return ILLEGAL;

            if (Recognisers.distance(wk, bk) == 1)
                return ILLEGAL; // the black king cannot be in direct contact to the white king


            if (!white_to_move)
            {
                // the lone king can capture the undefended pawn
                if (Recognisers.distance(bk, bp) == 1 && Recognisers.distance(wk, bp) > 1)
                    return DRAW;

                ulong wmoves = BitBoard.UNHINDERED_MOVES[(int)ChessPiece.KING][wk];
                ulong pawn_captures = BitBoard.UNHINDERED_PAWN_CAPTURES[(int)ChessColor.WHITE][bp];
                ulong bmoves = BitBoard.UNHINDERED_MOVES[(int)ChessPiece.KING][bk];

                // The pawn square counts as covered only when the white king is next to it, so a
                // defended pawn gives the lone king no escape.
                if (((wmoves | pawn_captures) & bmoves) == bmoves)
                {
                    return DRAW; // every square of the lone king is covered
                }
            }
            else // white to move
            {
                ulong pawn_captures = BitBoard.UNHINDERED_PAWN_CAPTURES[(int)ChessColor.WHITE][bp];
                ulong sq_bk = BitBoard.SQUARES_ULONG[bk];

                // With white to move, the lone king may not be standing in the pawn's check.
                if ((pawn_captures & sq_bk) != 0UL)
                {
                    return ILLEGAL;
                }

                ulong wmoves = BitBoard.UNHINDERED_MOVES[(int)ChessPiece.KING][wk];
                ulong sq_bp = BitBoard.SQUARES_ULONG[bp];
                ulong bmoves = BitBoard.UNHINDERED_MOVES[(int)ChessPiece.KING][bk];

                // This is a draw only when every white king square is next to the lone king or is
                // the pawn square, and a king occupies the square that the single pawn step tests
                // in generate_white_moves. A blocked single step also blocks the double step.
                if (((bmoves | sq_bp) & wmoves) == wmoves
                    && ((sq_bp >> 8) & (BitBoard.SQUARES_ULONG[wk] | sq_bk)) != 0UL)
                {
                    return DRAW; // stalemate: no king move, and the pawn is blocked
                }
            }

            return UNKNOWN;
        }

        protected override void generate_white_moves(int i, int[] moves, ref int moves_index, int[] scores, ref int scores_index)
        {
            int wk = 0, bp = 0, bk = 0;
            index_to_position(i, ref wk, ref bp, ref bk);

            byte[] k_moves = new byte[64];
            int num = 0;


            ulong mov = BitBoard.UNHINDERED_MOVES[(int)ChessPiece.KING][wk];
            ulong forbidden = BitBoard.UNHINDERED_MOVES[(int)ChessPiece.KING][bk];
            mov = (mov & ~forbidden); // can't move to the opponents moves
            mov = (mov & ~BitBoard.SQUARES_ULONG[bp]); // kings can't capture pieces


            BitBoard.getSquares(mov, k_moves, ref num);
            for (int j = 0; j < num; j++)
            {
                moves[moves_index++] = position_to_index(k_moves[j], bp, bk);
            }

            ulong complete_occupied = BitBoard.SQUARES_ULONG[wk] | BitBoard.SQUARES_ULONG[bk]; // background occupation
            ulong b_square = BitBoard.SQUARES_ULONG[bp];


            if (((b_square >> 8) & complete_occupied) == 0)
            { // The square just in front of us is free, we can go forward!

                // For bp >= 48 the step lands outside the 48 pawn slots. Its results therefore go
                // into scores as finished values with the lone king to move, and the kqk and krk
                // tables must already exist.
                if (bp >= 48)
                { // PROMOTION, to Queen!
                    scores[scores_index++] = EndgameOracles.KQK(wk, bp + 8, bk, true).score;
                    scores[scores_index++] = EndgameOracles.KRK(wk, bp + 8, bk, true).score;
                    // The third score counts an underpromotion as a draw.
                    scores[scores_index++] = DRAW;
                }
                else
                { // normal pawn move
                    moves[moves_index++] = position_to_index(wk, bp + 8, bk);
                    // bp < 16 is the pawn's starting rank. The double step needs both squares
                    // ahead of the pawn to be empty.
                    if ((bp < 16) // maybe also two steps
                        && (((b_square >> 16) & complete_occupied) == 0L)) // can only move two steps
                    {
                        moves[moves_index++] = position_to_index(wk, bp + 16, bk);
                    }
                }
            }
        }

        protected override void generate_black_moves(int i, int[] moves, ref int moves_index, int[] scores, ref int scores_index)
        {
            int wk = 0, bp = 0, bk = 0;
            index_to_position(i, ref wk, ref bp, ref bk);

            byte[] k_moves = new byte[64];
            int num = 0;


            ulong forbidden = BitBoard.UNHINDERED_MOVES[(int)ChessPiece.KING][wk];
            ulong mov = BitBoard.UNHINDERED_MOVES[(int)ChessPiece.KING][bk];
            ulong fb_captures = BitBoard.UNHINDERED_PAWN_CAPTURES[(int)ChessColor.WHITE][bp];
            mov = (mov & ~forbidden); // can't move to the opponents moves
            mov = (mov & ~fb_captures); // can't move to a square dominated by opponents pawn


            BitBoard.getSquares(mov, k_moves, ref num);
            for (int j = 0; j < num; j++)
            {
                moves[moves_index++] = position_to_index(wk, bp, k_moves[j]);
            }
        }

        /// <summary>
        /// Lists the tables probed for promotions, so that they are generated before this one.
        /// </summary>
        public override string[] required_for_generation()
        {
            string[] result = new string[2];
            result[0] = "kqk";
            result[1] = "krk";
            return result;
        }
    }
}
