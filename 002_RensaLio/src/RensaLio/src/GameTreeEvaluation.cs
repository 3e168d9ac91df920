namespace RensaLio
{
    /// <summary>
    /// The static evaluation of a node, for the side to move.
    /// </summary>
    public partial class GameTree
    {
        public int Evaluate()
        {
            int score = 0;
            for (int piece = 1; piece <= 5; piece++)
                score += (Board.Count[0][piece] - Board.Count[1][piece]) * Evaluation.PieceValues[0, piece];
            return (WTM ? score : -score) + Evaluation.SideToMoveBonus;
        }

        private bool Recognise(int alpha, int beta, out int score)
        {
            score = 0;
            return false;
        }
    }
}
