/*
 * Scores a position for the side to move and recognises known endgames from the material on the
 * board. Evaluate builds separate opening and endgame totals for each colour. Material, the bishop
 * pair and the piece terms from Pieces (mobility, rook files, king attack) go in first. Pawn
 * structure from the pawn hash, passed pawns and king shelter follow. White minus black is then
 * blended by a phase taken from the piece counts. Recognise looks up the material key in a table
 * built once from the MaterialRecog names. It mirrors ranks when black is the strong side, calls
 * the matching recogniser and turns the result into a score or bound through UseRecogniserResult.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

namespace RensaLio
{
    /// <summary>
    /// The static evaluation of a node, for the side to move: material, pawn structure (through the
    /// pawn hash), passed pawns, king shelter, mobility, rooks on open files and king attack, blended
    /// by the game phase; and the endgame recognisers chosen by the material key.
    /// </summary>
    public partial class GameTree
    {
        /// <summary>
        /// Marks that Recognise produced no usable score; Quiesce tests for it and then stands pat
        /// on Evaluate instead.
        /// </summary>
        private const int NO_SCORE = int.MinValue;
        /// <summary>
        /// One pawn evaluator is shared by every node and is used only on a pawn-hash miss.
        /// </summary>
        private static readonly PawnEvaluation pawn_evaluation = new PawnEvaluation();

        // material key -> (signature, strong colour)
        private static readonly Dictionary<ulong, KeyValuePair<MaterialRecog, int>> signatures = Signatures();

        /// <summary>
        /// Indexed by piece code as in "_PNBRQ" (1 pawn, 2 knight, 3 bishop, 4 rook, 5 queen);
        /// slots 0 and 1 are zero because Pieces only walks pieces 2 to 5.
        /// </summary>
        private static readonly int[] MobilityOpening = { 0, 0, Evaluation.KnightMobilityOpening, Evaluation.BishopMobilityOpening, Evaluation.RookMobilityOpening, Evaluation.QueenMobilityOpening };
        private static readonly int[] MobilityEndgame = { 0, 0, Evaluation.KnightMobilityEndgame, Evaluation.BishopMobilityEndgame, Evaluation.RookMobilityEndgame, Evaluation.QueenMobilityEndgame };
        /// <summary>
        /// Subtracted from the count of reachable squares, so a piece with fewer squares than its
        /// unit gets a negative mobility term.
        /// </summary>
        private static readonly int[] MobilityUnit = { 0, 0, Evaluation.KnightUnit, Evaluation.BishopUnit, Evaluation.RookUnit, Evaluation.QueenUnit };
        /// <summary>
        /// Summed once for every piece whose attacks touch the enemy king zone; the sum then
        /// indexes DirectAttackTable.
        /// </summary>
        private static readonly int[] DirectAttackBonus = { 0, 0, Evaluation.DirectAttackKnightBonus, Evaluation.DirectAttackBishopBonus, Evaluation.DirectAttackRookBonus, Evaluation.DirectAttackQueenBonus };

        /// <summary>
        /// Every MaterialRecog except NONE gets its keys here, so a new enum member is registered
        /// automatically; Recognise still needs a case for it, or its default returns false.
        /// </summary>
        private static Dictionary<ulong, KeyValuePair<MaterialRecog, int>> Signatures()
        {
            var signatures = new Dictionary<ulong, KeyValuePair<MaterialRecog, int>>();
            foreach (MaterialRecog recog in Enum.GetValues(typeof(MaterialRecog)))
                if (recog != MaterialRecog.NONE)
                    AddSignature(signatures, recog);
            return signatures;
        }

        // The material keys of a signature such as KRPK, with white and with black the strong (first) side.
        private static void AddSignature(Dictionary<ulong, KeyValuePair<MaterialRecog, int>> signatures, MaterialRecog recog)
        {
            // The name without its leading K is split at the next K: "KRPK" gives {"RP", ""},
            // "KBPKB" gives {"BP", "B"} and "KK" gives {"", ""}. sides[0] holds the strong side's
            // pieces and sides[1] the weak side's, so every name needs a second K.
            string[] sides = recog.ToString().Substring(1).Split('K');
            // With strong 0 the key gives sides[0] to white; with strong 1 it gives sides[0] to
            // black.
            for (int strong = 0; strong < 2; strong++)
            {
                ulong key = 0;
                for (int side = 0; side < 2; side++)
                {
                    int color = side == 0 ? strong : strong ^ 1;
                    foreach (char c in sides[side])
                    {
                        // The n-th piece of a kind takes the n-th material entry, because n steps
                        // up while that entry is already in the key. For KRRK the first rook ORs
                        // in entry 1; the second finds entry 1 set and takes entry 2.
                        int piece = "_PNBRQ".IndexOf(c), n = 1;
                        while ((key & ZobristMaterial.ZOBRIST_MATERIAL[color, piece, n]) != 0)
                            n++;
                        key |= ZobristMaterial.ZOBRIST_MATERIAL[color, piece, n];
                    }
                }
                // Symmetric signatures give one key for both colours. For KBKB, a white bishop
                // plus a black bishop is the same key either way, so the strong-0 entry is kept
                // and white counts as strong.
                if (!signatures.ContainsKey(key))
                    signatures[key] = new KeyValuePair<MaterialRecog, int>(recog, strong);
            }
        }

        // the opening and endgame sums of each colour, reused by every Evaluate() of this node
        private readonly int[] opening = new int[2], endgame = new int[2];

        /// <summary>
        /// Rebuilds both colours' totals in the instance arrays and takes white minus black in each
        /// phase. It blends the two, negates the result when black is to move and adds
        /// SideToMoveBonus.
        /// </summary>
        public int Evaluate()
        {
            // Only opening needs resetting: endgame[color] is assigned from opening[color] below
            // before anything is added to it.
            opening[0] = opening[1] = 0;
            int phase = 0;
            for (int color = 0; color < 2; color++)
            {
                int[] count = Board.Count[color];
                for (int piece = 1; piece <= 5; piece++)
                {
                    // phase is the weighted count of pawns and pieces of both colours, and
                    // PhaseConvert weighs the two totals by it.
                    phase += Evaluation.PhaseWeights[piece] * count[piece];
                    opening[color] += Evaluation.PieceValues[0, piece] * count[piece];
                }
                // Index 3 is the bishop; two or more earn the pair bonus.
                if (count[3] >= 2)
                    opening[color] += Evaluation.BISHOP_PAIR;
                // Material and the bishop pair count the same in both phases; only the terms added
                // after this copy differ between them.
                endgame[color] = opening[color];
                Pieces(color, opening, endgame);
            }
            PawnHashEntry pawns = Board.PawnHash.Probe(Board.PawnKey);
            // On a miss, the pawn structure is evaluated from both pawn bitboards and written
            // back, so later nodes with the same pawns reuse the entry.
            if (pawns.ZobristPawnKey != Board.PawnKey || Board.PawnKey == 0)
            {
                pawns = pawn_evaluation.evaluatePawn(Board.Pieces[0][1], Board.Pieces[1][1], Board.PawnKey);
                Board.PawnHash.Write(Board.PawnKey, pawns);
            }
            // The pawn-structure sums are added to white's totals only, so they enter the
            // white-minus-black difference from white's view.
            opening[0] += pawns.Opening;
            endgame[0] += pawns.Endgame;
            // Each colour scores its own passed pawns; the other colour's passers are passed in
            // for the rook-behind-pawn test.
            PassedPawns(0, pawns.WhitePassed, pawns.BlackPassed, opening, endgame);
            PassedPawns(1, pawns.BlackPassed, pawns.WhitePassed, opening, endgame);
            // Shelter is subtracted, and only from the opening total, so a larger value counts
            // against that king.
            opening[0] -= Shelter(Board.King[0], pawns.WQueenSide, pawns.WCenter, pawns.WKingSide);
            opening[1] -= Shelter(Board.King[1], pawns.BQueenSide, pawns.BCenter, pawns.BKingSide);
            int score = Evaluation.PhaseConvert(phase, opening[0] - opening[1], endgame[0] - endgame[1]);
            return (WTM ? score : -score) + Evaluation.SideToMoveBonus;
        }

        // The shelter and storm value of the side of the board the king stands on.
        private static int Shelter(int king, short queen_side, short center, short king_side)
        {
            // KingPlacementIndex sorts the king's square into 0, 1 or another value; any value
            // above 1 falls to the king-side entry.
            switch (PawnEvaluation.KingPlacementIndex[king])
            {
                case 0: return queen_side;
                case 1: return center;
                default: return king_side;
            }
        }

        // Mobility, rooks on open files and the attack on the enemy king of one colour.
        private void Pieces(int color, int[] opening, int[] endgame)
        {
            ulong all = Board.All, own = Board.Occupied[color];
            ulong own_pawns = Board.Pieces[color][1], enemy_pawns = Board.Pieces[color ^ 1][1];
            // Attacks landing in the set UNHINDERED_MOVES gives for piece 6 from the enemy king's
            // square count towards the attack sum.
            ulong king_zone = BitBoard.UNHINDERED_MOVES[6][Board.King[color ^ 1]];
            int attack = 0;
            for (int piece = 2; piece <= 5; piece++)
            {
                for (ulong bits = Board.Pieces[color][piece]; bits != 0; bits &= bits - 1)
                {
                    // Squares run opposite to bits: sq is 63 minus the bit index, and bits &= bits
                    // - 1 clears that same lowest set bit.
                    int sq = 63 - BitOperations.TrailingZeroCount(bits);
                    // Attacks are computed against all occupied squares, so blockers of either
                    // colour stop sliding pieces.
                    ulong attacks = ChessBoard.Attacks(piece, sq, all);
                    // Squares held by own pieces don't count. If a knight's unit were 4, reaching
                    // 6 squares would add 2 times each phase weight, and reaching 2 squares would
                    // subtract 2 times it.
                    int mobility = BitOperations.PopCount(attacks & ~own) - MobilityUnit[piece];
                    opening[color] += mobility * MobilityOpening[piece];
                    endgame[color] += mobility * MobilityEndgame[piece];
                    // Each piece adds its bonus once, however many zone squares it hits.
                    if ((attacks & king_zone) != 0)
                        attack += DirectAttackBonus[piece];
                    // Only rooks go on to the file test.
                    if (piece != 4)
                        continue;
                    // Filling down and then up from the rook's square gives its whole file.
                    ulong file = BitBoard.fillUp(BitBoard.fillDown(BitBoard.SQUARES_ULONG[sq]));
                    // An open file has no pawns of either colour; a half-open file has enemy pawns
                    // only.
                    if ((file & (own_pawns | enemy_pawns)) == 0)
                    {
                        opening[color] += Evaluation.ROOK_ON_OPEN_FILE_BONUS_OPENING;
                        endgame[color] += Evaluation.ROOK_ON_OPEN_FILE_BONUS_ENDGAME;
                    }
                    else if ((file & own_pawns) == 0)
                    {
                        opening[color] += Evaluation.ROOK_ON_HALFOPEN_FILE_BONUS_OPENING;
                        endgame[color] += Evaluation.ROOK_ON_HALFOPEN_FILE_BONUS_ENDGAME;
                    }
                }
            }
            // The attack sum is capped at the table's last index and scores in the opening total
            // only.
            opening[color] += Evaluation.DirectAttackTable[Math.Min(attack, Evaluation.DirectAttackTableMaxIndex)];
        }

        // The passed pawns of one colour, scored by their rank (seen from that colour), and rooks behind passed pawns.
        private void PassedPawns(int color, ulong passed, ulong enemy_passed, int[] opening, int[] endgame)
        {
            // step is one rank forward for the pawn's colour in this numbering, where white's rank
            // is sq >> 3.
            int them = color ^ 1, step = color == 0 ? 8 : -8;
            ulong own_passed = passed;
            for (; passed != 0; passed &= passed - 1)
            {
                int sq = 63 - BitOperations.TrailingZeroCount(passed), front = sq + step;
                // rank counts from the pawn's own side, so one index into the Passed tables means
                // the same progress for both colours. For example, a black pawn on sq 12 has rank
                // 7 - 1 = 6.
                int rank = color == 0 ? sq >> 3 : 7 - (sq >> 3);
                opening[color] += Evaluation.PassedPawnOpening[rank];
                int bonus = Evaluation.PassedPawnEndgame[rank];
                // Not self-blocked means the front square is empty or holds an enemy piece; not
                // opp-blocked means it is empty or holds an own piece.
                if (Board.Piece[front] == 0 || Board.Color[front] != color)
                    bonus += Evaluation.PassedNotSelfBlocked[rank];
                if (Board.Piece[front] == 0 || Board.Color[front] != them)
                    bonus += Evaluation.PassedNotOppBlocked[rank];
                // Earned only when no enemy piece attacks the square in front.
                if ((Board.AttacksTo(front, Board.All) & Board.Occupied[them]) == 0)
                    bonus += Evaluation.PassedNotOppDominated[rank];
                // With positive weights, a distant enemy king and a near own king raise the bonus.
                // Weights 20 and 10 with distances 3 and 1 give (60 - 10) / 4 = 12 under integer
                // division.
                bonus += (Evaluation.PassedOppKingDistance[rank] * Move.Distance(Board.King[them], front)
                    - Evaluation.PassedOwnKingDistance[rank] * Move.Distance(Board.King[color], front)) / 4;
                // All these extras go to the endgame only; the opening gets just the plain rank
                // value.
                endgame[color] += bonus;
            }
            ulong rooks = Board.Pieces[color][4];
            // Both colours' passers are tested against this colour's rooks; the loop does nothing
            // when the colour has no rook.
            for (ulong bits = own_passed | enemy_passed; rooks != 0 && bits != 0; bits &= bits - 1)
            {
                int sq = 63 - BitOperations.TrailingZeroCount(bits);
                // behind the pawn: below a white pawn, above a black one
                ulong behind = Board.Color[sq] == 0 ? BitBoard.fillDown(BitBoard.SQUARES_ULONG[sq] << 8) : BitBoard.fillUp(BitBoard.SQUARES_ULONG[sq] >> 8);
                // Own and enemy passers earn different bonuses, once per pawn however many rooks
                // stand behind it.
                if ((behind & rooks) != 0)
                    endgame[color] += Board.Color[sq] == color ? Evaluation.ROOK_BEHIND_PASSED_PAWN_BONUS : Evaluation.ROOK_BEHIND_ENEMY_PASSED_PAWN_BONUS;
            }
        }

        // The square of a piece (the second one with second), mirrored when black is the strong side.
        private int PieceSquare(int color, int piece, int flip, bool second = false)
        {
            ulong bits = Board.Pieces[color][piece];
            // With second, LeadingZeroCount gives 63 minus the highest set bit, so two pieces of a
            // kind yield their two squares; with one piece both calls give the same square. XOR
            // with 56 flips the rank and keeps the file.
            return (second ? BitOperations.LeadingZeroCount(bits) : 63 - BitOperations.TrailingZeroCount(bits)) ^ flip;
        }

        /// <summary>
        /// The recogniser of the material signature, if there is one: Exact gives the score (a mate
        /// counted from this ply), Lower cuts at beta, Upper at alpha, Fail searches on. When the search
        /// goes on, score is a bound's score (the quiescence search stands pat on it), else NO_SCORE.
        /// </summary>
        private bool Recognise(int alpha, int beta, out int score)
        {
            score = NO_SCORE;
            KeyValuePair<MaterialRecog, int> signature;
            if (!signatures.TryGetValue(Board.MaterialKey, out signature))
                return false;
            // flip is 56 when black is strong, so every strong and weak square passed on is
            // rank-mirrored; stm tells whether the strong side is to move.
            int strong = signature.Value, weak = strong ^ 1, us = Us, flip = strong == 0 ? 0 : 56;
            bool stm = us == strong;
            int k = Board.King[strong] ^ flip, ok = Board.King[weak] ^ flip;
            RecogniserResult r;
            switch (signature.Key)
            {
                // Bare kings and a lone minor piece return a draw at once, whatever the window.
                case MaterialRecog.KK:
                case MaterialRecog.KBK:
                case MaterialRecog.KNK:
                    score = Evaluation.DRAW;
                    return true;
                // The three EndgameOracles calls pass !stm, while the Recognisers calls pass stm;
                // a new case must match the sense of the function it calls.
                case MaterialRecog.KQK: r = EndgameOracles.KQK(k, PieceSquare(strong, 5, flip), ok, !stm); break;
                case MaterialRecog.KRK: r = EndgameOracles.KRK(k, PieceSquare(strong, 4, flip), ok, !stm); break;
                case MaterialRecog.KPK: r = EndgameOracles.KPK(k, PieceSquare(strong, 1, flip), ok, !stm); break;
                case MaterialRecog.KBBK: r = Recognisers.KBBK(k, PieceSquare(strong, 3, flip), PieceSquare(strong, 3, flip, true), ok, !stm); break;
                case MaterialRecog.KNNK: r = Recognisers.KNNK(k, PieceSquare(strong, 2, flip), PieceSquare(strong, 2, flip, true), ok, !stm); break;
                case MaterialRecog.KBNK: r = Recognisers.KBNK(k, PieceSquare(strong, 3, flip), PieceSquare(strong, 2, flip), ok, !stm); break;
                case MaterialRecog.KQQK: r = Recognisers.KQQK(k, PieceSquare(strong, 5, flip), PieceSquare(strong, 5, flip, true), ok, stm); break;
                case MaterialRecog.KQRK: r = Recognisers.KQRK(k, PieceSquare(strong, 5, flip), PieceSquare(strong, 4, flip), ok, stm); break;
                case MaterialRecog.KQBK: r = Recognisers.KQBK(k, PieceSquare(strong, 5, flip), PieceSquare(strong, 3, flip), ok, stm); break;
                case MaterialRecog.KQNK: r = Recognisers.KQNK(k, PieceSquare(strong, 5, flip), PieceSquare(strong, 2, flip), ok, stm); break;
                case MaterialRecog.KQPK: r = Recognisers.KQPK(k, PieceSquare(strong, 5, flip), PieceSquare(strong, 1, flip), ok, stm); break;
                case MaterialRecog.KRRK: r = Recognisers.KRRK(k, PieceSquare(strong, 4, flip), PieceSquare(strong, 4, flip, true), ok, stm); break;
                case MaterialRecog.KRBK: r = Recognisers.KRBK(k, PieceSquare(strong, 4, flip), PieceSquare(strong, 3, flip), ok, stm); break;
                case MaterialRecog.KRNK: r = Recognisers.KRNK(k, PieceSquare(strong, 4, flip), PieceSquare(strong, 2, flip), ok, stm); break;
                case MaterialRecog.KRPK: r = Recognisers.KRPK(k, PieceSquare(strong, 4, flip), PieceSquare(strong, 1, flip), ok, stm); break;
                case MaterialRecog.KBPK: r = Recognisers.KBPK(k, PieceSquare(strong, 3, flip), PieceSquare(strong, 1, flip), ok, stm); break;
                case MaterialRecog.KNPK: r = Recognisers.KNPK(k, PieceSquare(strong, 2, flip), PieceSquare(strong, 1, flip), ok, stm); break;
                case MaterialRecog.KBPKB: r = Recognisers.KBPKB(k, PieceSquare(strong, 3, flip), PieceSquare(strong, 1, flip), ok, PieceSquare(weak, 3, flip), stm); break;
                case MaterialRecog.KBKN: r = Recognisers.KBKN(k, PieceSquare(strong, 3, flip), ok, PieceSquare(weak, 2, flip), stm); break;
                // Symmetric signatures are called from the side to move's view without mirroring,
                // so the stored strong colour plays no part here.
                case MaterialRecog.KBKB: r = Recognisers.KBKB(Board.King[us], PieceSquare(us, 3, 0), Board.King[us ^ 1], PieceSquare(us ^ 1, 3, 0)); break;
                case MaterialRecog.KNKN: r = Recognisers.KNKN(Board.King[us], PieceSquare(us, 2, 0), Board.King[us ^ 1], PieceSquare(us ^ 1, 2, 0)); break;
                case MaterialRecog.KRKR: r = Recognisers.KRKR(Board.King[us], PieceSquare(us, 4, 0), Board.King[us ^ 1], PieceSquare(us ^ 1, 4, 0)); break;
                default: return false;
            }
            return UseRecogniserResult(r, alpha, beta, out score);
        }

        public bool UseRecogniserResult(RecogniserResult r, int alpha, int beta, out int score)
        {
            // Scores beyond ±9000 are moved towards zero by Ply; for example, 9990 at ply 4
            // becomes 9986.
            score = r.score < -9000 ? r.score + Ply : r.score > 9000 ? r.score - Ply : r.score;
            // Failing or unrecognised results reset score to NO_SCORE, so the caller neither
            // returns it nor stands pat on it.
            if (!r.recognized || r.bound == Bound.Fail)
            {
                score = NO_SCORE;
                return false;
            }
            // A lower bound ends the node only once it reaches beta, and an upper bound only at or
            // below alpha. Otherwise false is returned but score keeps the bound for the
            // quiescence stand pat.
            if (r.bound == Bound.Lower && score < beta)
                return false;
            if (r.bound == Bound.Upper && score > alpha)
                return false;
            if (r.bound != Bound.Exact)
                score = r.bound == Bound.Lower ? beta : alpha;
            return true;
        }
    }
}
