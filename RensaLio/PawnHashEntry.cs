using System;
namespace RensaLio
{
        /// <summary>
    /// Holds pawn structure evaluation score and pawn key
    /// </summary>
    public struct PawnHashEntry
    {
        /// <summary>
        /// Pawn zobrist.
        /// </summary>
        public UInt64 ZobristPawnKey;
        /// <summary>
        /// Evaluation at opening.
        /// </summary>
        public short Opening;
        /// <summary>
        /// Evaluation at endgame.
        /// </summary>
        public short Endgame;
        /// <summary>
        /// Passed piece for white.
        /// </summary>
        public UInt64 WhitePassed;
        /// <summary>
        /// Passed piece for black.
        /// </summary>
        public UInt64 BlackPassed;
        /// <summary>
        /// Per-side values, white first and then black, each split into king side, center and queen
        /// side.
        /// </summary>
        public short WKingSide;
        public short WCenter;
        public short WQueenSide;
        public short BKingSide;
        public short BCenter;
        public short BQueenSide;

        /// <summary>
        /// Sets all items back to their initial value.
        /// </summary>
        public void Clear ()
        {
            // Zeroing every field makes a cleared entry equal to default(PawnHashEntry). Any field
            // added to the struct must also be reset here, or it keeps its old value.
            ZobristPawnKey = 0;
            Opening = 0;
            Endgame = 0;
            WhitePassed = 0;
            BlackPassed = 0;
            WKingSide = 0;
            WCenter = 0;
            WQueenSide = 0;
            BKingSide = 0;
            BCenter = 0;
            BQueenSide = 0;
        }
    }
}
