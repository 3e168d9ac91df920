/*
 * Scores small chess endgames from bare square indices (0–63, where square >> 3 is the rank and
 * square & 7 the file), with no search. Each public recogniser returns a RecogniserResult whose
 * recognized flag, score and bound tell the caller whether the value can be used and how far. The
 * recognisers share private helpers for king-step distance, distance to edges or corners, square
 * colour, and slider attack sets cut off at blocking pieces. Material scores are scaled by
 * PawnValue from Evaluation.PieceValues. Many recognisers first check, when the lone side is to
 * move, whether every square in its king table is covered; otherwise they build a score, negate it
 * for the lone side, and mark risky positions Fail. A separate counter class records how often an
 * evaluation key repeats within a short history window and prints the totals.
 */
namespace RensaLio
{
    using System;
    using System.Linq;

    /// <summary>
    /// Every member is static, and each recogniser works only from the squares and flags passed in,
    /// reading shared tables from BitBoard, ChessBoard and Evaluation.
    /// </summary>
    public class Recognisers
    {
        /// <summary>
        /// True when the square's single-bit board from BitBoard.SQUARES_ULONG overlaps a fixed
        /// mask; KRKR, KBBK, KNNK and KBNK combine it with king-proximity tests to mark results
        /// Fail.
        /// </summary>
        private static Boolean isOnEdge(int square)
        {
            return (BitBoard.SQUARES_ULONG[square] & 0xff818181818181ffUL) != 0;
        }

        /// <summary>
        /// Picks one of two corner pairs by what isLightSquare says of the bishop: (rank 0, file 7)
        /// and (rank 7, file 0) when it is true, (rank 7, file 7) and (rank 0, file 0) otherwise.
        /// Returns the king's step distance to the nearer of the pair; KBNK uses it so only those
        /// two corners shape its score.
        /// </summary>
        private static int distanceToBishopCorners(int king, int bishop)
        {
            int corner1, corner2;
            if (isLightSquare(bishop))
            {
                corner1 = 7;
                corner2 = 56;
            }
            else
            {
                corner1 = 63;
                corner2 = 0;
            }

            int distance1 = distance(king,corner1);
            int distance2 = distance(king,corner2);

            return distance1 < distance2 ? distance1 : distance2;
        }

        /// <summary>
        /// Square index to rank 0–7, e.g. 43 &gt;&gt; 3 = 5.
        /// </summary>
        private static int rank(int square)
        {
            return (square >> 3);
        }

        /// <summary>
        /// Square index to file 0–7, e.g. 43 &amp; 7 = 3.
        /// </summary>
        private static int file(int square)
        {
            return (square & 7);
        }

        /// <summary>
        /// King-step (Chebyshev) distance: the larger of the absolute rank and file differences,
        /// which is the number of king moves on an empty board. Example: squares 10 (rank 1, file
        /// 2) and 45 (rank 5, file 5) give max(4, 3) = 4.
        /// </summary>
        public static int distance(int square1, int square2)
        {
            int rankDistance = rank(square1) - rank(square2);
            if (rankDistance < 0)
            {
                rankDistance = -rankDistance;
            }

            int fileDistance = file(square1) - file(square2);
            if (fileDistance < 0)
            {
                fileDistance = -fileDistance;
            }

            return rankDistance > fileDistance ? rankDistance : fileDistance;
        }

        /// <summary>
        /// Fewest steps to any border rank or file. Each index is replaced by the smaller of itself
        /// and its distance to the far side, then the smaller of the two is returned. Example:
        /// square 26 (rank 3, file 2) gives file min(2, 5) = 2 and rank min(3, 4) = 3, so the
        /// result is 2. Any square on rank or file 0 or 7 gives 0.
        /// </summary>
        public static int distanceToEdge(int square)
        {
            int fileDistance, rankDistance;
            int fileIndex = file(square);
            int rankIndex = rank(square);
            fileDistance = 7 - fileIndex;
            rankDistance = 7 - rankIndex;
            // fileIndex and rankIndex are reused to hold the two minima.
            if (fileDistance < fileIndex)
            {
                fileIndex = fileDistance;
            }

            if (rankDistance < rankIndex)
            {
                rankIndex = rankDistance;
            }

            return fileIndex < rankIndex ? fileIndex : rankIndex;
        }

        /// <summary>
        /// Returns on the first corner within 3 steps, falling back to square 63. Because min(rank,
        /// 7−rank) and min(file, 7−file) never exceed 3, some corner is always within 3 steps.
        /// Since corners are 7 steps apart, no two can be, so the result always equals the distance
        /// to the nearest corner, and is 0 only on a corner square. Example: 36 (rank 4, file 4) is
        /// 4 from squares 0, 56 and 7, and 3 from 63.
        /// </summary>
        public static int distanceToCorners(int square)
        {
            int cornerDistance;
            if ((cornerDistance = distance(square, 0)) <= 3)
            {
                return cornerDistance;
            }

            if ((cornerDistance = distance(square, 56)) <= 3)
            {
                return cornerDistance;
            }

            if ((cornerDistance = distance(square, 7)) <= 3)
            {
                return cornerDistance;
            }

            return distance(square, 63);
        }

        /// <summary>
        /// True when isLightSquare gives the same answer for both squares, whichever way that
        /// answer goes.
        /// </summary>
        public static Boolean isSameColour(int square1, int square2)
        {
            if ((isLightSquare(square1) && isLightSquare(square2))
                || (!(isLightSquare(square1) || isLightSquare(square2))))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tests the square's bit against a fixed mask; callers only compare two results or pick a
        /// corner pair from it.
        /// </summary>
        private static Boolean isLightSquare(int square)
        {
            if ((0x55AA55AA55AA55AAUL & BitBoard.SQUARES_ULONG[square]) != 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// For two kings with one bishop each, the score is always 0 with an exact bound. The bound
        /// is downgraded to Fail only when the bishops differ by isSameColour and either king sits
        /// on a corner square, within 2 steps of the other king, with its own bishop adjacent.
        /// </summary>
        public static RecogniserResult KBKB(int to_move_king, int to_move_bishop, int opp_king, int opp_bishop)
        {
            RecogniserResult ret;
            ret.recognized = true;
            ret.score = 0;
            ret.bound = Bound.Exact;
            // The early return keeps the exact 0 for paired bishops without running the corner
            // checks.
            if (isSameColour(to_move_bishop, opp_bishop))
            {
                return ret;
            }

            // distanceToCorners returns 0 only on a corner square, so this test needs the
            // side-to-move king on a corner.
            if (distanceToCorners(to_move_king) == 0 && distance(to_move_king, opp_king) <= 2 && distance(to_move_king, to_move_bishop) == 1)
            {
                ret.bound = Bound.Fail;
            }

            // Mirror test for the opponent king; either test alone is enough to set Fail.
            if (distanceToCorners(opp_king) == 0 && distance(to_move_king, opp_king) <= 2 && distance(opp_king, opp_bishop) == 1)
            {
                ret.bound = Bound.Fail;
            }

            return ret;
        }

        /// <summary>
        /// Same corner test as KBKB and KNKN, applied to wk with its bishop and bk with its knight;
        /// white_to_move does not enter the result.
        /// </summary>
        public static RecogniserResult KBKN(int wk, int wb, int bk, int bn, bool white_to_move)
        {
            RecogniserResult ret;
            ret.recognized = true;
            ret.score = 0;
            ret.bound = Bound.Exact;
            if (distanceToCorners(wk) == 0 && distance(wk, bk) <= 2 && distance(wk, wb) == 1)
            {
                ret.bound = Bound.Fail;
            }

            if (distanceToCorners(bk) == 0 && distance(wk, bk) <= 2 && distance(bk, bn) == 1)
            {
                ret.bound = Bound.Fail;
            }

            return ret;
        }

        /// <summary>
        /// Exact 0 unless either king is on a corner, within 2 steps of the other king and adjacent
        /// to its own knight, in which case the bound becomes Fail.
        /// </summary>
        public static RecogniserResult KNKN(int to_move_king, int to_move_knight, int opp_king, int opp_knight)
        {
            RecogniserResult ret;
            ret.recognized = true;
            ret.score = 0;
            ret.bound = Bound.Exact;
            if (distanceToCorners(to_move_king) == 0 && distance(to_move_king, opp_king) <= 2 && distance(to_move_king, to_move_knight) == 1)
            {
                ret.bound = Bound.Fail;
            }

            if (distanceToCorners(opp_king) == 0 && distance(to_move_king, opp_king) <= 2 && distance(opp_king, opp_knight) == 1)
            {
                ret.bound = Bound.Fail;
            }

            return ret;
        }

        /// <summary>
        /// Starts from score 0 as a lower bound, not an exact draw, and marks it Fail when the
        /// side-to-move king passes isOnEdge or stands open to the opposing rook.
        /// </summary>
        public static RecogniserResult KRKR(int to_move_king, int to_move_rook, int opp_king, int opp_rook)
        {
            RecogniserResult ret;
            ret.recognized = true;
            ret.score = 0;
            ret.bound = Bound.Lower;
            if (isOnEdge(to_move_king))
            {
                ret.bound = Bound.Fail;
            }

            // The king is in the opposing rook's row-4 UNHINDERED_MOVES set, and PATH[king][rook]
            // holds no bit of the side-to-move rook or the opposing king, so neither piece stands
            // between them.
            if (((BitBoard.UNHINDERED_MOVES[4][opp_rook] & BitBoard.SQUARES_ULONG[to_move_king]) != 0
                    && ((BitBoard.PATH[to_move_king][opp_rook] & (BitBoard.SQUARES_ULONG[to_move_rook] | BitBoard.SQUARES_ULONG[opp_king])) == 0)))
            {
                ret.bound = Bound.Fail;
            }

            return ret;
        }

        /// <summary>
        /// Bishops that isSameColour pairs give an exact 0. Otherwise the base is 9 pawns, less
        /// 1/16 pawn per step between the kings and 1/8 pawn per step from the lone king to its
        /// nearest corner. With a pawn value of 100, kings 3 apart and the lone king 2 from a
        /// corner: 900 − 18 − 25 = 857, since 300 / 16 truncates to 18.
        /// </summary>
        public static RecogniserResult KBBK(int king, int bishop1, int bishop2, int opp_king, Boolean lone_king_to_move)
        {
            RecogniserResult ret;
            ret.recognized = true;
            if (isSameColour(bishop1, bishop2))
            {
                ret.score = 0;
                ret.bound = Bound.Exact;
                return ret;
            }

            ret.bound = Bound.Lower;
            int score = 9 * PawnValue();
            score -= distance(king, opp_king) * PawnValue() / 16;
            score -= distanceToCorners(opp_king) * PawnValue() / 8;

            ret.score = score;
            // When the lone king moves, the score is negated and the bound flips from Lower to
            // Upper, so sign and bound follow the side to move.
            if (lone_king_to_move)
            {
                ret.bound = Bound.Upper;
                ret.score = -ret.score;
            }

            // Runs after the flip, so either bound becomes Fail, with the score kept, when a
            // bishop is next to the lone king or when the lone king passes isOnEdge within 2 steps
            // of the other king.
            if ((distance(bishop1, opp_king) == 1) 
                || (distance(bishop2, opp_king) == 1)
                || (isOnEdge(opp_king) && distance(king, opp_king) <= 2))
            {
                ret.bound = Bound.Fail;
            }

            return ret;
        }

        /// <summary>
        /// Two knights never earn a material score: the result is 0 with an exact bound, except for
        /// the coverage return and the edge Fail below.
        /// </summary>
        public static RecogniserResult KNNK(int king, int knight1, int knight2, int opp_king, Boolean lone_king_to_move)
        {
            RecogniserResult ret;
            ret.recognized = true;
            ret.score = 0;
            ret.bound = Bound.Exact;
            if (lone_king_to_move)
            {
                // Union of the attacking king's row-6 table and both knights' row-2 tables, with
                // no blocking applied.
                ulong wkc = BitBoard.UNHINDERED_MOVES[6][king] | BitBoard.UNHINDERED_MOVES[2][knight1] | BitBoard.UNHINDERED_MOVES[2][knight2];
                ulong bkc = BitBoard.UNHINDERED_MOVES[6][opp_king];
                // True when every bit of the lone king's table is in wkc. The return is exact
                // either way, with Evaluation.MATE only when the lone king's own square is covered
                // as well.
                if ((bkc & wkc) == bkc)
                {
                    if ((wkc & BitBoard.SQUARES_ULONG[opp_king]) != 0)
                    {
                        ret.score = Evaluation.MATE;
                    }

                    return ret;
                }
            }

            // Outside that return, a lone king that passes isOnEdge within 2 steps of the other
            // king downgrades the exact 0 to Fail.
            if (isOnEdge(opp_king) && distance(opp_king, king) <= 2)
            {
                ret.bound = Bound.Fail;
            }

            return ret;
        }

        /// <summary>
        /// Like KBBK with a 6-pawn base, but the corner term uses distanceToBishopCorners, so only
        /// the two corners chosen by the bishop pull the score. There is no same-colour or coverage
        /// shortcut.
        /// </summary>
        public static RecogniserResult KBNK(int king, int bishop, int knight, int opp_king, Boolean lone_king_to_move)
        {
            RecogniserResult ret;
            ret.recognized = true;
            ret.bound = Bound.Lower;
            int score = 6 * PawnValue();
            score -= distance(king, opp_king) * PawnValue() / 16;
            // Example at a pawn value of 100: kings 2 apart (12) and the lone king 3 steps from
            // the nearer chosen corner (37) give 600 − 12 − 37 = 551.
            score -= distanceToBishopCorners(opp_king, bishop) * PawnValue() / 8;

            ret.score = score;
            if (lone_king_to_move)
            {
                ret.bound = Bound.Upper;
                ret.score = -ret.score;
            }

            if ((distance(bishop, opp_king) == 1) 
                || (distance(knight, opp_king) == 1)
                || (isOnEdge(opp_king) && distance(king, opp_king) <= 2))
            {
                ret.bound = Bound.Fail;
            }

            return ret;
        }

        /// <summary>
        /// When the lone king moves, it runs a coverage test with the queen's row-5 rays, cut
        /// beyond the attacking king, plus the attacking king's row-6 table. If every square of the
        /// lone king's table is covered, it returns an exact Evaluation.MATE when the lone king's
        /// square is also covered, else an exact 0. A queen next to the lone king but not next to
        /// its own king also gives an exact 0. Otherwise the base is 12 pawns less the
        /// king-distance and edge terms.
        /// </summary>
        public static RecogniserResult KQK(int king, int queen, int opp_king, Boolean lone_king_to_move)
        {
            RecogniserResult ret;
            ret.recognized = true;
            if (lone_king_to_move)
            {
                ulong queen_moves = BitBoard.UNHINDERED_MOVES[5][queen];
                // Only when the attacking king lies on a queen line are the squares past it
                // removed; the king's own square stays in the set.
                if ((queen_moves & BitBoard.SQUARES_ULONG[king]) != 0)
                {
                    /* subtract the squares behind the king */
                    int dir = ChessBoard.Directions[queen][king];
                    // Stays 0, removing nothing, if the direction matches no case.
                    ulong mask = 0;
                    switch (dir)
                    {
                        case 1:
                            mask = ChessBoard.plus1dir[king];
                            break;
                        case 7:
                            mask = ChessBoard.plus7dir[king];
                            break;
                        case 8:
                            mask = ChessBoard.plus8dir[king];
                            break;
                        case 9:
                            mask = ChessBoard.plus9dir[king];
                            break;
                        case -1:
                            mask = ChessBoard.minus1dir[king];
                            break;
                        case -7:
                            mask = ChessBoard.minus7dir[king];
                            break;
                        case -8:
                            mask = ChessBoard.minus8dir[king];
                            break;
                        case -9:
                            mask = ChessBoard.minus9dir[king];
                            break;
                    }

                    queen_moves &= ~mask;
                }

                ulong white_moves = queen_moves | BitBoard.UNHINDERED_MOVES[6][king];
                ulong black_moves = BitBoard.UNHINDERED_MOVES[6][opp_king];

                // True when every bit of black_moves is also in white_moves.
                if (black_moves == (black_moves & white_moves))
                {
                    ret.bound = Bound.Exact;
                    if ((white_moves & BitBoard.SQUARES_ULONG[opp_king]) != 0)
                    {
                        ret.score = Evaluation.MATE;
                    }
                    else
                    {
                        ret.score = 0;
                    }

                    return ret;
                }

                /* queen unprotected and next to the lone king */
                if (distance(opp_king, queen) == 1 && distance(queen, king) != 1)
                {
                    ret.bound = Bound.Exact;
                    ret.score = 0;
                    return ret;
                }
            }

            // Reached when the stronger side moves or no shortcut fired. Example at a pawn value
            // of 100, kings 2 apart and the lone king 1 from the edge: 1200 − 12 − 12 = 1176.
            ret.bound = Bound.Lower;
            int score = 12 * PawnValue();
            score -= distance(king, opp_king) * PawnValue() / 16;
            score -= distanceToEdge(opp_king) * PawnValue() / 8;

            ret.score = score;
            if (lone_king_to_move)
            {
                ret.bound = Bound.Upper;
                ret.score = -ret.score;
            }

            return ret;
        }

        /// <summary>
        /// Mirrors KQK with the rook's row-4 table, only the four steps ±1 and ±8 in the cut, and
        /// an 8-pawn base. Example at a pawn value of 100, kings 3 apart and the lone king on the
        /// edge: 800 − 18 − 0 = 782.
        /// </summary>
        public static RecogniserResult KRK(int king, int rook, int opp_king, Boolean lone_king_to_move)
        {
            RecogniserResult ret;
            ret.recognized = true;
            if (lone_king_to_move)
            {
                ulong rook_moves = BitBoard.UNHINDERED_MOVES[4][rook];
                if ((rook_moves & BitBoard.SQUARES_ULONG[king]) != 0)
                {
                    /* subtract the squares behind the king */
                    int dir = ChessBoard.Directions[rook][king];
                    ulong mask = 0;
                    switch (dir)
                    {
                        case 1:
                            mask = ChessBoard.plus1dir[king];
                            break;
                        case 8:
                            mask = ChessBoard.plus8dir[king];
                            break;
                        case -1:
                            mask = ChessBoard.minus1dir[king];
                            break;
                        case -8:
                            mask = ChessBoard.minus8dir[king];
                            break;
                    }

                    rook_moves &= ~mask;
                }

                ulong white_moves = rook_moves | BitBoard.UNHINDERED_MOVES[6][king];
                ulong black_moves = BitBoard.UNHINDERED_MOVES[6][opp_king];

                if (black_moves == (black_moves & white_moves))
                {
                    ret.bound = Bound.Exact;
                    if ((white_moves & BitBoard.SQUARES_ULONG[opp_king]) != 0)
                    {
                        ret.score = Evaluation.MATE;
                    }
                    else
                    {
                        ret.score = 0;
                    }

                    return ret;
                }

                // A rook next to the lone king and not next to its own king gives an exact 0, as
                // in KQK.
                if (distance(opp_king, rook) == 1 && distance(rook, king) != 1)
                {
                    ret.bound = Bound.Exact;
                    ret.score = 0;
                    return ret;
                }
            }

            ret.bound = Bound.Lower;
            int score = 8 * PawnValue();
            score -= distance(king, opp_king) * PawnValue() / 16;
            score -= distanceToEdge(opp_king) * PawnValue() / 8;

            ret.score = score;
            if (lone_king_to_move)
            {
                ret.bound = Bound.Upper;
                ret.score = -ret.score;
            }

            return ret;
        }

        /// <summary>
        /// The two-pieces-versus-king recognisers from here through KNPK share one shape. With bk
        /// to move, each attacker's set is the intersection of its moves cut at each of the other
        /// two white pieces, which drops the squares behind either blocker. Together with wk's
        /// table, if every square of bk's table is covered, the result is an exact MATE when bk's
        /// own square is covered too, else an exact 0. Otherwise a base score minus king-distance
        /// and edge terms is returned, and it becomes Fail when bk is adjacent to either attacker.
        /// </summary>
        public static RecogniserResult KQQK(int wk, int wq1, int wq2, int bk, Boolean white_to_move)
        {
            RecogniserResult ret;
            ret.recognized = true;

            if (!white_to_move)
            {
                // ANDing two cut sets keeps only squares the queen reaches without passing the
                // king or the other queen.
                ulong attack1 = make_queen_moves(wq1, wk) & make_queen_moves(wq1, wq2);
                ulong attack2 = make_queen_moves(wq2, wk) & make_queen_moves(wq2, wq1);
                ulong attack3 = BitBoard.UNHINDERED_MOVES[6][wk];

                ulong whiteMoves = attack1 | attack2 | attack3;
                ulong blackMoves = BitBoard.UNHINDERED_MOVES[6][bk];
                if ((blackMoves & whiteMoves) == blackMoves)
                {
                    /* mate */
                    if ((whiteMoves & BitBoard.SQUARES_ULONG[bk]) != 0)
                    {
                        ret.score = Evaluation.MATE;
                        ret.bound = Bound.Exact;
                        return ret;
                    }

                    ret.score = 0;
                    ret.bound = Bound.Exact;
                    return ret;
                }
            }

            ret.bound = Bound.Lower;
            // Example at a pawn value of 100, kings 4 apart and bk 3 from the edge: 2000 − 25 − 37
            // = 1938.
            int wm = 20 * PawnValue();
            wm -= distance(wk, bk) * PawnValue() / 16;
            wm -= distanceToEdge(bk) * PawnValue() / 8;

            ret.score = wm;
            if (!white_to_move)
            {
                ret.bound = Bound.Upper;
                ret.score = -ret.score;
            }

            // Checked after the negation, so Fail replaces the Upper bound while the negated score
            // stays.
            if (!white_to_move)
            {
                if (distance(bk, wq1) == 1 || distance(bk, wq2) == 1)
                {
                    /* the queens are supposed to protect each other so they can't give a check*/
                    ret.bound = Bound.Fail;
                }
            }

            return ret;
        }

        /// <summary>
        /// Same shape as KQQK with a 16-pawn base; the rook's set comes from make_rook_moves cut at
        /// the king and at the queen.
        /// </summary>
        public static RecogniserResult KQRK(int wk, int wq, int wr, int bk, Boolean white_to_move)
        {
            RecogniserResult ret;
            ret.recognized = true;

            if (!white_to_move)
            {
                ulong attack1 = make_queen_moves(wq, wk) & make_queen_moves(wq, wr);
                ulong attack2 = make_rook_moves(wr, wk) & make_rook_moves(wr, wq);
                ulong attack3 = BitBoard.UNHINDERED_MOVES[6][wk];

                ulong whiteMoves = attack1 | attack2 | attack3;
                ulong blackMoves = BitBoard.UNHINDERED_MOVES[6][bk];
                if ((blackMoves & whiteMoves) == blackMoves)
                {
                    /* mate */
                    if ((whiteMoves & BitBoard.SQUARES_ULONG[bk]) != 0)
                    {
                        ret.score = Evaluation.MATE;
                        ret.bound = Bound.Exact;
                        return ret;
                    }

                    ret.score = 0;
                    ret.bound = Bound.Exact;
                    return ret;
                }
            }

            ret.bound = Bound.Lower;
            int wm = 16 * PawnValue();
            wm -= distance(wk, bk) * PawnValue() / 16;
            wm -= distanceToEdge(bk) * PawnValue() / 8;

            ret.score = wm;
            if (!white_to_move)
            {
                ret.bound = Bound.Upper;
                ret.score = -ret.score;
            }

            if (!white_to_move)
            {
                if (distance(bk, wq) == 1 || distance(bk, wr) == 1)
                {
                    /* the queen & rook are supposed to protect each other so they can't give a check*/
                    ret.bound = Bound.Fail;
                }
            }

            return ret;
        }

        /// <summary>
        /// Same shape with a 14-pawn base. The bishop's set from make_bishop_moves also drops the
        /// blocking squares themselves, which the queen and rook helpers keep.
        /// </summary>
        public static RecogniserResult KQBK(int wk, int wq, int wb, int bk, Boolean white_to_move)
        {
            RecogniserResult ret;
            ret.recognized = true;

            if (!white_to_move)
            {
                ulong attack1 = make_queen_moves(wq, wk) & make_queen_moves(wq, wb);
                ulong attack2 = make_bishop_moves(wb, wk) & make_bishop_moves(wb, wq);
                ulong attack3 = BitBoard.UNHINDERED_MOVES[6][wk];

                ulong whiteMoves = attack1 | attack2 | attack3;
                ulong blackMoves = BitBoard.UNHINDERED_MOVES[6][bk];
                if ((blackMoves & whiteMoves) == blackMoves)
                {
                    /* mate */
                    if ((whiteMoves & BitBoard.SQUARES_ULONG[bk]) != 0)
                    {
                        ret.score = Evaluation.MATE;
                        ret.bound = Bound.Exact;
                        return ret;
                    }

                    ret.score = 0;
                    ret.bound = Bound.Exact;
                    return ret;
                }
            }

            ret.bound = Bound.Lower;
            int wm = 14 * PawnValue();
            wm -= distance(wk, bk) * PawnValue() / 16;
            wm -= distanceToEdge(bk) * PawnValue() / 8;

            ret.score = wm;
            if (!white_to_move)
            {
                ret.bound = Bound.Upper;
                ret.score = -ret.score;
            }

            if (!white_to_move)
            {
                if (distance(bk, wq) == 1 || distance(bk, wb) == 1)
                {
                    /* the queen & bishop are supposed to protect each other so they can't give a check*/
                    ret.bound = Bound.Fail;
                }
            }

            return ret;
        }

        /// <summary>
        /// Same shape with a 14-pawn base; the knight's row-2 table is added whole, since only the
        /// queen is cut at blockers.
        /// </summary>
        public static RecogniserResult KQNK(int wk, int wq, int wn, int bk, Boolean white_to_move)
        {
            RecogniserResult ret;
            ret.recognized = true;

            if (!white_to_move)
            {
                ulong attack1 = make_queen_moves(wq, wk) & make_queen_moves(wq, wn);
                ulong attack2 = BitBoard.UNHINDERED_MOVES[2][wn];
                ulong attack3 = BitBoard.UNHINDERED_MOVES[6][wk];

                ulong whiteMoves = attack1 | attack2 | attack3;
                ulong blackMoves = BitBoard.UNHINDERED_MOVES[6][bk];
                if ((blackMoves & whiteMoves) == blackMoves)
                {
                    /* mate */
                    if ((whiteMoves & BitBoard.SQUARES_ULONG[bk]) != 0)
                    {
                        ret.score = Evaluation.MATE;
                        ret.bound = Bound.Exact;
                        return ret;
                    }

                    ret.score = 0;
                    ret.bound = Bound.Exact;
                    return ret;
                }
            }

            ret.bound = Bound.Lower;
            int wm = 14 * PawnValue();
            wm -= distance(wk, bk) * PawnValue() / 16;
            wm -= distanceToEdge(bk) * PawnValue() / 8;

            ret.score = wm;
            if (!white_to_move)
            {
                ret.bound = Bound.Upper;
                ret.score = -ret.score;
            }

            if (!white_to_move)
            {
                if (distance(bk, wq) == 1 || distance(bk, wn) == 1)
                {
                    /* the queen & knight are supposed to protect each other so they can't give a check*/
                    ret.bound = Bound.Fail;
                }
            }

            return ret;
        }

        /// <summary>
        /// Same shape with a 12-pawn base. The pawn adds only its UNHINDERED_PAWN_CAPTURES[0]
        /// squares to the coverage test, and its rank adds a quarter pawn per rank to the score.
        /// </summary>
        public static RecogniserResult KQPK(int wk, int wq, int wp, int bk, Boolean white_to_move)
        {
            RecogniserResult ret;
            ret.recognized = true;

            if (!white_to_move)
            {
                ulong attack1 = make_queen_moves(wq, wk) & make_queen_moves(wq, wp);
                ulong attack2 = BitBoard.UNHINDERED_PAWN_CAPTURES[0][wp];
                ulong attack3 = BitBoard.UNHINDERED_MOVES[6][wk];

                ulong whiteMoves = attack1 | attack2 | attack3;
                ulong blackMoves = BitBoard.UNHINDERED_MOVES[6][bk];
                if ((blackMoves & whiteMoves) == blackMoves)
                {
                    /* mate */
                    if ((whiteMoves & BitBoard.SQUARES_ULONG[bk]) != 0)
                    {
                        ret.score = Evaluation.MATE;
                        ret.bound = Bound.Exact;
                        return ret;
                    }

                    ret.score = 0;
                    ret.bound = Bound.Exact;
                    return ret;
                }
            }

            ret.bound = Bound.Lower;
            int wm = 12 * PawnValue();
            wm -= distance(wk, bk) * PawnValue() / 16;
            wm -= distanceToEdge(bk) * PawnValue() / 8;
            // wp / 8 equals rank(wp); a pawn on rank 6 adds 6 × 100 / 4 = 150 at a pawn value of
            // 100.
            wm += (wp / 8) * PawnValue() / 4;
                
            ret.score = wm;
            if (!white_to_move)
            {
                ret.bound = Bound.Upper;
                ret.score = -ret.score;
            }

            if (!white_to_move)
            {
                if (distance(bk, wq) == 1 || distance(bk, wp) == 1)
                {
                    /* the queen & pawn are supposed to protect each other so they can't give a check*/
                    ret.bound = Bound.Fail;
                }
            }

            return ret;
        }

        /// <summary>
        /// Same shape with a 12-pawn base, each rook cut at the king and at the other rook.
        /// </summary>
        public static RecogniserResult KRRK(int wk, int wr1, int wr2, int bk, Boolean white_to_move)
        {
            RecogniserResult ret;
            ret.recognized = true;

            if (!white_to_move)
            {
                ulong attack1 = make_rook_moves(wr1, wk) & make_rook_moves(wr1, wr2);
                ulong attack2 = make_rook_moves(wr2, wk) & make_rook_moves(wr2, wr1);
                ulong attack3 = BitBoard.UNHINDERED_MOVES[6][wk];

                ulong whiteMoves = attack1 | attack2 | attack3;
                ulong blackMoves = BitBoard.UNHINDERED_MOVES[6][bk];
                if ((blackMoves & whiteMoves) == blackMoves)
                {
                    /* mate */
                    if ((whiteMoves & BitBoard.SQUARES_ULONG[bk]) != 0)
                    {
                        ret.score = Evaluation.MATE;
                        ret.bound = Bound.Exact;
                        return ret;
                    }

                    ret.score = 0;
                    ret.bound = Bound.Exact;
                    return ret;
                }
            }

            ret.bound = Bound.Lower;
            int wm = 12 * PawnValue();
            wm -= distance(wk, bk) * PawnValue() / 16;
            wm -= distanceToEdge(bk) * PawnValue() / 8;

            ret.score = wm;
            if (!white_to_move)
            {
                ret.bound = Bound.Upper;
                ret.score = -ret.score;
            }

            if (!white_to_move)
            {
                if (distance(bk, wr1) == 1 || distance(bk, wr2) == 1)
                {
                    /* the rooks are supposed to protect each other so they can't give a check*/
                    ret.bound = Bound.Fail;
                }
            }

            return ret;
        }

        /// <summary>
        /// Same shape with a 10-pawn base; the rook is cut with make_rook_moves and the bishop with
        /// make_bishop_moves, each at the king and at the other piece.
        /// </summary>
        public static RecogniserResult KRBK(int wk, int wr, int wb, int bk, Boolean white_to_move)
        {
            RecogniserResult ret;
            ret.recognized = true;

            if (!white_to_move)
            {
                ulong attack1 = make_rook_moves(wr, wk) & make_rook_moves(wr, wb);
                ulong attack2 = make_bishop_moves(wb, wk) & make_bishop_moves(wb, wr);
                ulong attack3 = BitBoard.UNHINDERED_MOVES[6][wk];

                ulong whiteMoves = attack1 | attack2 | attack3;
                ulong blackMoves = BitBoard.UNHINDERED_MOVES[6][bk];
                if ((blackMoves & whiteMoves) == blackMoves)
                {
                    /* mate */
                    if ((whiteMoves & BitBoard.SQUARES_ULONG[bk]) != 0)
                    {
                        ret.score = Evaluation.MATE;
                        ret.bound = Bound.Exact;
                        return ret;
                    }

                    ret.score = 0;
                    ret.bound = Bound.Exact;
                    return ret;
                }
            }

            ret.bound = Bound.Lower;
            int wm = 10 * PawnValue();
            wm -= distance(wk, bk) * PawnValue() / 16;
            wm -= distanceToEdge(bk) * PawnValue() / 8;

            ret.score = wm;
            if (!white_to_move)
            {
                ret.bound = Bound.Upper;
                ret.score = -ret.score;
            }

            if (!white_to_move)
            {
                if (distance(bk, wr) == 1 || distance(bk, wb) == 1)
                {
                    /* the rooks sn bishop are supposed to protect each other so they can't give a check*/
                    ret.bound = Bound.Fail;
                }
            }

            return ret;
        }

        /// <summary>
        /// Same shape with a 14-pawn base; the knight's row-2 table is added uncut.
        /// </summary>
        public static RecogniserResult KRNK(int wk, int wr, int wn, int bk, Boolean white_to_move)
        {
            RecogniserResult ret;
            ret.recognized = true;

            if (!white_to_move)
            {
                ulong attack1 = make_rook_moves(wr, wk) & make_queen_moves(wr, wn);
                ulong attack2 = BitBoard.UNHINDERED_MOVES[2][wn];
                ulong attack3 = BitBoard.UNHINDERED_MOVES[6][wk];

                ulong whiteMoves = attack1 | attack2 | attack3;
                ulong blackMoves = BitBoard.UNHINDERED_MOVES[6][bk];
                if ((blackMoves & whiteMoves) == blackMoves)
                {
                    /* mate */
                    if ((whiteMoves & BitBoard.SQUARES_ULONG[bk]) != 0)
                    {
                        ret.score = Evaluation.MATE;
                        ret.bound = Bound.Exact;
                        return ret;
                    }

                    ret.score = 0;
                    ret.bound = Bound.Exact;
                    return ret;
                }
            }

            ret.bound = Bound.Lower;
            int wm = 14 * PawnValue();
            wm -= distance(wk, bk) * PawnValue() / 16;
            wm -= distanceToEdge(bk) * PawnValue() / 8;

            ret.score = wm;
            if (!white_to_move)
            {
                ret.bound = Bound.Upper;
                ret.score = -ret.score;
            }

            if (!white_to_move)
            {
                if (distance(bk, wr) == 1 || distance(bk, wn) == 1)
                {
                    /* the rook & knights are supposed to protect each other so
                     * they can't give a check
                     */
                    ret.bound = Bound.Fail;
                }
            }

            return ret;
        }

        /// <summary>
        /// Same shape as KQPK with an 8-pawn base and the same quarter-pawn rank bonus.
        /// </summary>
        public static RecogniserResult KRPK(int wk, int wr, int wp, int bk, Boolean white_to_move)
        {
            RecogniserResult ret;
            ret.recognized = true;

            if (!white_to_move)
            {
                ulong attack1 = make_rook_moves(wr, wk) & make_rook_moves(wr, wp);
                ulong attack2 = BitBoard.UNHINDERED_PAWN_CAPTURES[0][wp];
                ulong attack3 = BitBoard.UNHINDERED_MOVES[6][wk];

                ulong whiteMoves = attack1 | attack2 | attack3;
                ulong blackMoves = BitBoard.UNHINDERED_MOVES[6][bk];
                if ((blackMoves & whiteMoves) == blackMoves)
                {
                    /* mate */
                    if ((whiteMoves & BitBoard.SQUARES_ULONG[bk]) != 0)
                    {
                        ret.score = Evaluation.MATE;
                        ret.bound = Bound.Exact;
                        return ret;
                    }

                    ret.score = 0;
                    ret.bound = Bound.Exact;
                    return ret;
                }
            }

            ret.bound = Bound.Lower;
            int wm = 8 * PawnValue();
            wm -= distance(wk, bk) * PawnValue() / 16;
            wm -= distanceToEdge(bk) * PawnValue() / 8;
            wm += (wp / 8) * PawnValue() / 4;
                
            ret.score = wm;
            if (!white_to_move)
            {
                ret.bound = Bound.Upper;
                ret.score = -ret.score;
            }

            if (!white_to_move)
            {
                if (distance(bk, wr) == 1 || distance(bk, wp) == 1)
                {
                    /* the rook & pawn are supposed to protect each other so
                     * they can't give a check
                     */
                    ret.bound = Bound.Fail;
                }
            }

            return ret;
        }

        /// <summary>
        /// Shares the coverage test but has no king-distance or edge terms. Two fixed king squares
        /// on each outer file give an exact 0. Otherwise the score is 6 pawns plus the rank bonus,
        /// and a final check sets Fail when bk is nearer the pawn than wk or the pawn stands on
        /// file 0 or 7.
        /// </summary>
        public static RecogniserResult KBPK(int wk, int wb, int wp, int bk, Boolean white_to_move)
        {
            RecogniserResult ret;
            ret.recognized = true;

            if (!white_to_move)
            {
                ulong attack1 = make_bishop_moves(wb, wk) & make_bishop_moves(wb, wp);
                ulong attack2 = BitBoard.UNHINDERED_PAWN_CAPTURES[0][wp];
                ulong attack3 = BitBoard.UNHINDERED_MOVES[6][wk];

                ulong whiteMoves = attack1 | attack2 | attack3;
                ulong blackMoves = BitBoard.UNHINDERED_MOVES[6][bk];
                if ((blackMoves & whiteMoves) == blackMoves)
                {
                    /* mate */
                    if ((whiteMoves & BitBoard.SQUARES_ULONG[bk]) != 0)
                    {
                        ret.score = Evaluation.MATE;
                        ret.bound = Bound.Exact;
                        return ret;
                    }

                    ret.score = 0;
                    ret.bound = Bound.Exact;
                    return ret;
                }
            }

            // Same value as file(wp).
            int file = wp % 8;

            if (file == 0 || file == 7)
            {
                // Pawn on file 0 with a bishop that isLightSquare rejects: bk on 56 (rank 7, file
                // 0) or 49 (rank 6, file 1) returns an exact 0.
                if (file == 0 && !isLightSquare(wb))
                {
                    if (bk == 56 || bk == 49)
                    {
                        ret.score = 0;
                        ret.bound = Bound.Exact;
                        return ret;
                    }
                }

                // Mirror case on file 7 with a bishop that isLightSquare accepts: bk on 63 (rank
                // 7, file 7) or 54 (rank 6, file 6).
                if (file == 7 && isLightSquare(wb))
                {
                    if (bk == 63 || bk == 54)
                    {
                        ret.score = 0;
                        ret.bound = Bound.Exact;
                        return ret;
                    }
                }
            }

            ret.bound = Bound.Lower;
            int wm = 6 * PawnValue();
            wm += (wp / 8) * PawnValue() / 4;

            ret.score = wm;
            if (!white_to_move)
            {
                ret.bound = Bound.Upper;
                ret.score = -ret.score;
                // With bk to move, a bishop next to bk and not next to wk turns the bound into
                // Fail.
                if (distance(bk, wb) == 1 && distance(wk, wb) > 1)
                {
                    ret.bound = Bound.Fail;
                }
            }

            // Overrides every bound set above. Since files 0 and 7 are included, any outer-file
            // pawn that got past the exact-0 checks ends as Fail.
            if (distance(wk, wp) > distance(bk, wp) || file == 0 || file == 7)
            {
                ret.bound = Bound.Fail;
            }

            return ret;
        }

        /// <summary>
        /// Like KBPK, with the knight's row-2 table in the coverage test, a 6-pawn base plus the
        /// rank bonus, and no fixed draw squares. With bk to move, a knight next to bk but not next
        /// to wk sets Fail. The final Fail test is the same as in KBPK.
        /// </summary>
        public static RecogniserResult KNPK(int wk, int wn, int wp, int bk, Boolean white_to_move)
        {
            RecogniserResult ret;
            ret.recognized = true;

            if (!white_to_move)
            {
                ulong attack1 = BitBoard.UNHINDERED_MOVES[2][wn];
                ulong attack2 = BitBoard.UNHINDERED_PAWN_CAPTURES[0][wp];
                ulong attack3 = BitBoard.UNHINDERED_MOVES[6][wk];

                ulong whiteMoves = attack1 | attack2 | attack3;
                ulong blackMoves = BitBoard.UNHINDERED_MOVES[6][bk];
                if ((blackMoves & whiteMoves) == blackMoves)
                {
                    /* mate */
                    if ((whiteMoves & BitBoard.SQUARES_ULONG[bk]) != 0)
                    {
                        ret.score = Evaluation.MATE;
                        ret.bound = Bound.Exact;
                        return ret;
                    }

                    ret.score = 0;
                    ret.bound = Bound.Exact;
                    return ret;
                }
            }

            ret.bound = Bound.Lower;
            int wm = 6 * PawnValue();
            wm += (wp / 8) * PawnValue() / 4;

            ret.score = wm;
            // Only the score is zeroed, when bk lies in WhitePawnSquares for the pawn. Because 48
            // (rank 6, file 0) and 55 (rank 6, file 7) lie on files 0 and 7, the final test also
            // marks these positions Fail.
            if (wp == 48 || wp == 55)
            {
                if ((BitBoard.WhitePawnSquares[wp] & BitBoard.SQUARES_ULONG[bk]) != 0)
                {
                    ret.score = 0;
                }
            }

            if (!white_to_move)
            {
                ret.bound = Bound.Upper;
                ret.score = -ret.score;
                if (distance(bk, wn) == 1 && distance(wk, wn) > 1)
                {
                    ret.bound = Bound.Fail;
                }
            }

            int file = wp % 8;

            if (distance(wk, wp) > distance(bk, wp) || file == 0 || file == 7)
            {
                ret.bound = Bound.Fail;
            }

            return ret;
        }

        /// <summary>
        /// Starts unrecognized with bound Fail; only bishops that isLightSquare separates go on to
        /// set recognized. An exact 0 comes from bk standing ahead on the pawn's file on a square
        /// unlike wb by isLightSquare. It also comes from the black bishop reaching the pawn's file
        /// ahead of it while not next to wk. Anything else returns recognized but Fail.
        /// </summary>
        public static RecogniserResult KBPKB(int wk, int wb, int wp, int bk, int bb, Boolean white_to_move)
        {
            RecogniserResult ret;
            ret.recognized = false;
            ret.score = 0;
            ret.bound = Bound.Fail;

            // same bishop colour, so we don't know what to do
            if (isLightSquare(wb) == isLightSquare(bb))
            {
                return ret;
            }

            ret.recognized = true;

            if (wp % 8 == bk % 8)
            {
                // same file, and black king is in front. We know there's a draw, draw provided the bishop colour is correct
                if (bk > wp && isLightSquare(bk) != isLightSquare(wb))
                {
                    ret.bound = Bound.Exact;
                    return ret;
                }
            }

            // Holds the black bishop's diagonals cut at bk, with bk's own square removed.
            ulong squares = make_bishop_moves(bb, bk);
            // A pawn below index 16 (rank 0 or 1) is moved one extra rank, so the next step lands
            // two ranks ahead; for example, 11 becomes 27.
            if (wp < 16)
            {
                wp += 8;
            }

            wp += 8; // go up a move to get the square in front of the pawn
            ulong wp_square = BitBoard.SQUARES_ULONG[wp];

            // squares now contain all the squares the black bishop can get to.
            // wp_square contains the square in front of the pawn
            // we fill the file of the white pawn upwards, and see if the bishop
            // can get there. If it can and the white king is not next to the
            // bishop then it's a draw
            wp_square = BitBoard.fillUp(wp_square);
            if ((wp_square & squares) != 0 && distance(bb, wk) > 1)
            {
                ret.bound = Bound.Exact;
                return ret;
            }
            // Falls through with recognized true and bound Fail.
            return ret;
        }

        /// <summary>
        /// Returns the queen's row-5 table from its square. When block lies on one of the queen's
        /// lines, the squares beyond block are removed, but block's own square stays in the set; an
        /// off-line block leaves the table whole. ChessBoard.Directions gives the step from the
        /// queen toward block, and the plus or minus direction table for that step at block is
        /// cleared. An unmatched direction leaves mask 0.
        /// </summary>
        private static ulong make_queen_moves(int queen, int block)
        {
            ulong queen_moves = BitBoard.UNHINDERED_MOVES[5][queen];

            if ((queen_moves & BitBoard.SQUARES_ULONG[block]) != 0)
            {
                int direction = ChessBoard.Directions[queen][block];
                ulong mask = 0;
                switch (direction)
                {
                    case 1:
                        mask = ChessBoard.plus1dir[block];
                        break;
                    case 7:
                        mask = ChessBoard.plus7dir[block];
                        break;
                    case 8:
                        mask = ChessBoard.plus8dir[block];
                        break;
                    case 9:
                        mask = ChessBoard.plus9dir[block];
                        break;
                    case -1:
                        mask = ChessBoard.minus1dir[block];
                        break;
                    case -7:
                        mask = ChessBoard.minus7dir[block];
                        break;
                    case -8:
                        mask = ChessBoard.minus8dir[block];
                        break;
                    case -9:
                        mask = ChessBoard.minus9dir[block];
                        break;
                }

                queen_moves &= ~mask;
            }

            return queen_moves;
        }

        /// <summary>
        /// Same cut on the row-4 table, handling only the steps ±1 and ±8.
        /// </summary>
        private static ulong make_rook_moves(int rook, int block)
        {
            ulong rook_moves = BitBoard.UNHINDERED_MOVES[4][rook];

            if ((rook_moves & BitBoard.SQUARES_ULONG[block]) != 0)
            {
                int direction = ChessBoard.Directions[rook][block];
                ulong mask = 0;
                switch (direction)
                {
                    case 1:
                        mask = ChessBoard.plus1dir[block];
                        break;
                    case 8:
                        mask = ChessBoard.plus8dir[block];
                        break;
                    case -1:
                        mask = ChessBoard.minus1dir[block];
                        break;
                    case -8:
                        mask = ChessBoard.minus8dir[block];
                        break;
                }

                rook_moves &= ~mask;
            }

            return rook_moves;
        }

        /// <summary>
        /// Same cut on the row-3 table for the steps ±7 and ±9. This one also clears block's own
        /// square, so the set never includes the piece it is cut at.
        /// </summary>
        private static ulong make_bishop_moves(int bishop, int block)
        {
            ulong bishop_moves = BitBoard.UNHINDERED_MOVES[3][bishop];

            if ((bishop_moves & BitBoard.SQUARES_ULONG[block]) != 0)
            {
                int direction = ChessBoard.Directions[bishop][block];
                ulong mask = 0;
                switch (direction)
                {
                    case 7:
                        mask = ChessBoard.plus7dir[block];
                        break;
                    case 9:
                        mask = ChessBoard.plus9dir[block];
                        break;
                    case -7:
                        mask = ChessBoard.minus7dir[block];
                        break;
                    case -9:
                        mask = ChessBoard.minus9dir[block];
                        break;
                }

                bishop_moves &= ~mask;
                bishop_moves &= ~BitBoard.SQUARES_ULONG[block];
            }

            return bishop_moves;
        }

        /// <summary>
        /// Unit for every material score here, read from Evaluation.PieceValues[0, 1]. Scores use
        /// integer division, so the 1/16 and 1/8 terms truncate.
        /// </summary>
        private static int PawnValue()
        {
            return Evaluation.PieceValues[0, 1];
        }
    }

    /// <summary>
    /// Counts how often a key matches one of the last historyDepth distinct keys seen, and at which
    /// queue position, for printing by DumpData.
    /// </summary>
    internal class EvaluationHashHitCollector
    {
        /// <summary>
        /// One counter per queue position; its length also caps the queue's size.
        /// </summary>
        private readonly int[] hitCounters;
        /// <summary>
        /// FIFO of recent keys, with index 0 the oldest. Matched keys are not re-enqueued, so a
        /// key's position reflects when it first arrived.
        /// </summary>
        private readonly System.Collections.Generic.Queue<ulong> historyQueue;

        /// <summary>
        /// Calls to EvaluationWithKey since construction; hits counts those that matched.
        /// </summary>
        private ulong count;
        private ulong hits;

        /// <summary>
        /// Pre-fills the queue with historyDepth entries of 0UL, so it starts at full length and
        /// each new key pushes out the oldest. A negative historyDepth makes the array allocation
        /// throw OverflowException.
        /// </summary>
        public EvaluationHashHitCollector(int historyDepth)
        {
            this.hitCounters = new int[historyDepth];
            this.historyQueue = new System.Collections.Generic.Queue<ulong>();
            for (int i = 0; i < historyDepth; ++i)
            {
                this.historyQueue.Enqueue(0UL);
            }

            this.count = 0;
        }

        public void EvaluationWithKey(ulong zobrist)
        {
            ++this.count;

            var found = false;

            // ElementAt walks from the front, so offset i counts matches against the i-th oldest
            // key; the loop stops at the first match.
            for (int i = 0; i < this.historyQueue.Count; ++i)
            {
                if (this.historyQueue.ElementAt(i) == zobrist) {
                    ++this.hitCounters[i];
                    ++this.hits;
                    found = true;
                    break;
                }
            }

            // A miss appends the key and drops the front entry once the queue outgrows
            // hitCounters.Length, which holds it at that size. A hit leaves the queue unchanged.
            if (!found)
            {
                this.historyQueue.Enqueue(zobrist);
                if (this.historyQueue.Count > this.hitCounters.Length)
                {
                    this.historyQueue.Dequeue();
                }
            }
        }

        /// <summary>
        /// Prints the totals under the given ply label, then each offset's counter. It returns
        /// silently before any call has been counted, which also avoids dividing by a zero count.
        /// </summary>
        public void DumpData(int ply)
        {
            if (this.count == 0)
            {
                return;
            }

            // Integer rate per 1000: 50 hits in 2000 calls prints 25.
            System.Console.WriteLine(string.Format("Total count = {0} with hits = {1} for ply = {2}: {3} hits per 1000", this.count, this.hits, ply, this.hits * 1000 / this.count));
            for (int i = 0; i < this.hitCounters.Length; ++i)
            {
                System.Console.WriteLine(string.Format("  Offset '{0}' with '{1}' hits", i, this.hitCounters[i]));
            }
        }
    }
}
