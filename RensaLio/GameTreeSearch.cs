/*
 * Searches the game tree with fail-hard alpha-beta, one GameTree object per ply, linked through
 * Previous and Next. AlphaBeta enters Search, which drops to Quiesce at depth 0 and otherwise
 * probes the hash table and the endgame recognisers and tries a null move. It then walks the moves
 * from NextMove in the order set by move_generator_state, searching each in Next between MakeMove
 * and UnmakeMove with negated scores. Cutoffs update killers and history through CutOff, and
 * results are stored in the hash table. Each node sets its child's expect_cut before searching it.
 */
namespace RensaLio
{
    /// <summary>
    /// The search of a node: principal variation search with hash table, null move, check extensions,
    /// killers and history, and a quiescence search at depth 0. Scores are for the side to move.
    /// </summary>
    public partial class GameTree
    {
        /// <summary>
        /// Depth cap for Search and Quiesce; at this ply both return Evaluate.
        /// </summary>
        private const int MAX_PLY = 120;
        /// <summary>
        /// Set by the parent; here it is only flipped or passed down to the child and feeds the
        /// cut-node and all-node statistics.
        /// </summary>
        private bool expect_cut;

        private void CountNode()
        {
            S.Time.Nodes++;
            // NextTimeCheck counts down once per node, so IsTimeUp is consulted only when it
            // reaches zero.
            if (--S.Time.NextTimeCheck <= 0)
                S.Time.IsTimeUp();
            if (Ply > SelDepth)
                SelDepth = Ply;
        }

        /// <summary>
        /// The search of this node. A RenriroException (time up, stop) unwinds it with every move taken back,
        /// the root's move too, so that the board is left as the root had it.
        /// </summary>
        public int AlphaBeta(int depth, int ext, int alpha, int beta)
        {
            // Only ply 1 catches. Deeper moves are undone by the finally blocks in their parents'
            // move loops, while the move leading into ply 1 is undone here before the exception
            // goes on.
            if (Ply != 1)
                return Search(depth, ext, alpha, beta);
            try
            {
                return Search(depth, ext, alpha, beta);
            }
            catch (RenriroException)
            {
                Previous.UnmakeMove(Previous.move);
                throw;
            }
        }

        private int Search(int depth, int ext, int alpha, int beta)
        {
            if (Ply == 1 && pv.GetBestMove() == 0)
                pv.UpdatePV(Previous.move, 0); // a legal move to answer with should the first one be stopped
            // Null-move reductions can push depth below zero; any depth <= 0 enters the quiescence
            // search with checks on.
            if (depth <= 0)
                return Quiesce(alpha, beta, true);
            // A node searches its moves in Next, so the chain must reach two nodes ahead or the
            // static evaluation is returned.
            if (Ply >= MAX_PLY || Next.Next == null)
                return Evaluate();
            pv.ClearPly(Ply);
            CountNode();
            if (S.RepetitionDetection(TreeIndex))
                return Evaluation.DRAW;

            int us = Us, them = us ^ 1;
            bool pv_node = beta - alpha > 1;
            int hash_value = 0, hash_move = 0;
            // A hash cutoff is taken only outside PV nodes, but hash_move is kept either way for
            // move ordering.
            if (HashTable.ProbeTable(ZobristKey, depth, Ply, alpha, beta, ref hash_value, ref hash_move) && !pv_node)
                return hash_value;
            if (S.Stats != null)
            {
                if (hash_move != 0)
                    S.Stats.HashMoveProbeHit();
                else
                    S.Stats.HashMoveProbeMiss();
            }
            int score;
            // When no recogniser result ends the node, score is left unused here and is
            // overwritten below.
            if (Recognise(alpha, beta, out score))
                return score;

            bool in_check = InCheck();
            // The null move is tried only away from PV nodes, checks and the ply-1 node, with
            // depth 2 or more and beta below 9000. The side must also own a piece other than pawns
            // and king.
            if (!pv_node && !in_check && depth >= 2 && Ply > 1 && beta < 9000 && Move.From(Previous.move) != Move.To(Previous.move)
                && (Board.Occupied[us] & ~Board.Pieces[us][1] & ~Board.Pieces[us][6]) != 0)
            {
                MakeMove(NULL_MOVE, true);
                Next.expect_cut = !expect_cut;
                // The reduction is 3, or 4 above depth 6: depth 8 searches the child at 4, while
                // depth 2 gives -1 and drops into Quiesce.
                score = -Next.AlphaBeta(depth - (depth > 6 ? 4 : 3), ext, -beta, -beta + 1);
                // A fail-high after passing returns beta without storing a hash entry.
                if (score >= beta)
                    return beta;
            }

            HashMove = hash_move;
            move_generator_state = MoveGeneratorState.HASH_MOVE;
            int legal = 0, best_move = 0, m;
            FLAG flag = FLAG.ALPHA;
            while ((m = NextMove()) != 0)
            {
                // A move that MakeMove rejects is still undone before the next one is taken.
                if (!MakeMove(m, false))
                {
                    UnmakeMove(m);
                    continue;
                }
                legal++;
                int new_depth = depth - 1, new_ext = ext;
                // A checking move keeps the depth while the extension budget lasts, and each
                // extension costs the rest of that line one ext.
                if (ext > 0 && Board.IsAttacked(Board.King[them], us))
                {
                    new_depth++;
                    new_ext--;
                }
                // In PV nodes only children after the first are expected to cut; elsewhere the
                // expectation alternates from ply to ply.
                Next.expect_cut = pv_node ? legal > 1 : !expect_cut;
                try
                {
                    // The first legal move gets the full window. Later ones get a null window and
                    // are searched again with the full window only when the score lands strictly
                    // inside alpha..beta.
                    if (legal == 1)
                        score = -Next.AlphaBeta(new_depth, new_ext, -beta, -alpha);
                    else
                    {
                        score = -Next.AlphaBeta(new_depth, new_ext, -alpha - 1, -alpha);
                        if (score > alpha && score < beta)
                            score = -Next.AlphaBeta(new_depth, new_ext, -beta, -alpha);
                    }
                }
                finally
                {
                    // The finally undoes the move even when a RenriroException passes through.
                    UnmakeMove(m);
                }
                if (score <= alpha)
                    continue;
                best_move = m;
                if (score >= beta)
                {
                    CutOff(m, depth, legal);
                    HashTable.RecordEntry(ZobristKey, depth, Ply, FLAG.BETA, beta, m);
                    return beta;
                }
                alpha = score;
                flag = FLAG.EXACT;
                pv.UpdatePV(m, Ply);
            }
            if (legal == 0)
                return in_check ? Evaluation.MATE + Ply : Evaluation.DRAW;
            if (S.Stats != null)
            {
                if (expect_cut)
                    S.Stats.CutNodeMiss();
                else
                    S.Stats.AllNodeHit();
            }
            // If no move raised alpha, the entry keeps flag ALPHA and best_move 0; otherwise it is
            // EXACT with the PV move.
            HashTable.RecordEntry(ZobristKey, depth, Ply, flag, alpha, best_move);
            return alpha;
        }

        // A beta cutoff: the statistics, and killers and history for a quiet move.
        private void CutOff(int m, int depth, int move_number)
        {
            if (S.Stats != null)
            {
                S.Stats.AddBetaCutoff(depth, move_number);
                if (m == HashMove)
                    S.Stats.HashmoveCutoff();
                else if (m == Killer1 && move_generator_state == MoveGeneratorState.KILLER_TWO)
                    S.Stats.KillerOneCutoff();
                else if (m == Killer2 && move_generator_state == MoveGeneratorState.GENERATE_NON_CAPTURES)
                    S.Stats.KillerTwoCutoff();
                if (expect_cut)
                    S.Stats.CutNodeHit();
                else
                    S.Stats.AllNodeMiss();
            }
            // Captures change neither killers nor history; a quiet move already in Killer1 is not
            // shifted, so this path never copies it into both slots.
            if (Move.IsNonCapture(m))
            {
                if (m != Killer1)
                {
                    Killer2 = Killer1;
                    Killer1 = m;
                }
                History.Add(m, depth);
            }
        }

        /// <summary>Captures (ordered and pruned by SEE), checks at the first ply, all evasions in check.</summary>
        public int Quiesce(int alpha, int beta, bool checks)
        {
            if (Ply >= MAX_PLY || Next.Next == null)
                return Evaluate();
            pv.ClearPly(Ply);
            CountNode();
            int score;
            // A recogniser bound that does not end the node leaves its score here for the stand
            // pat below.
            if (Recognise(alpha, beta, out score))
                return score;
            bool in_check = InCheck();
            // There is no stand pat in check: every evasion is searched, and having none is mate.
            if (!in_check)
            {
                if (score == NO_SCORE)
                    score = Evaluate();
                if (score >= beta)
                    return beta;
                if (score > alpha)
                    alpha = score;
            }
            // NextMove reads q_checks; Search passes true and every child gets false, so checks
            // are generated only at the first quiescence ply.
            q_checks = checks;
            move_generator_state = MoveGeneratorState.Q_START;
            int legal = 0, m;
            while ((m = NextMove()) != 0)
            {
                if (!MakeMove(m, false))
                {
                    UnmakeMove(m);
                    continue;
                }
                legal++;
                try
                {
                    score = -Next.Quiesce(-beta, -alpha, false);
                }
                finally
                {
                    UnmakeMove(m);
                }
                if (score > alpha)
                {
                    // Fail-hard: a cutoff returns beta itself rather than the higher score.
                    if (score >= beta)
                        return beta;
                    alpha = score;
                    pv.UpdatePV(m, Ply);
                }
            }
            if (in_check && legal == 0)
                return Evaluation.MATE + Ply;
            return alpha;
        }
    }
}
