using System.Text;

namespace RensaLio
{
    /// <summary>
    /// The principal variation as a triangular table: row ply holds the best line found from that ply on.
    /// The best and ponder move of the best root line shown since Clear() (by GetPV, with its score)
    /// outlive Clear(): with MultiPV the lines come in any order.
    /// </summary>
    public class PV
    {
        /// <summary>
        /// Row i starts at column i, and length[i] == i means the row is empty.
        /// </summary>
        private readonly int[][] line;
        private readonly int[] length;
        private int best_move, ponder_move, line_move, line_ponder_move;
        private int best_score = int.MinValue;

        public PV(int size)
        {
            line = new int[size][];
            length = new int[size];
            for (int i = 0; i < size; i++)
                line[i] = new int[size];
        }

        /// <summary>Starts a new iteration: every row is emptied.</summary>
        public void Clear()
        {
            // Only best_score resets, so the next iteration's first GetPV replaces the kept best
            // and ponder move.
            for (int i = 0; i < length.Length; i++)
                length[i] = i;
            best_score = int.MinValue;
        }

        /// <summary>Empties the row of a node that is entered.</summary>
        public void ClearPly(int ply)
        {
            length[ply] = ply;
        }

        /// <summary>Forgets everything, the last root line too (a new root position).</summary>
        public void Reset()
        {
            Clear();
            best_move = ponder_move = 0;
        }

        /// <summary>The move is the new best at ply: its row becomes the move and the line below it.</summary>
        public void UpdatePV(int move, int ply)
        {
            line[ply][ply] = move;
            // The last row has no row below, so its line is just the move.
            int below = ply + 1 < length.Length ? length[ply + 1] : ply + 1;
            for (int i = ply + 1; i < below; i++)
                line[ply][i] = line[ply + 1][i];
            length[ply] = below;
            if (ply == 0)
            {
                line_move = move;
                line_ponder_move = length[0] > 1 ? line[0][1] : 0;
                // The first root line sets the best move at once, so a move exists before any
                // GetPV.
                if (best_move == 0)
                {
                    best_move = line_move;
                    ponder_move = line_ponder_move;
                }
            }
        }

        /// <summary>The root line as " m1 m2 ..."; with the best score so far it becomes the best line.</summary>
        public string GetPV(int score)
        {
            // Only a higher score replaces the best and ponder move.
            if (score > best_score)
            {
                best_score = score;
                best_move = line_move;
                ponder_move = line_ponder_move;
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < length[0]; i++)
                sb.Append(' ').Append(Move.ToString(line[0][i]));
            return sb.ToString();
        }

        public int GetBestMove()
        {
            return best_move;
        }

        public int GetPonderMove()
        {
            return ponder_move;
        }
    }
}
