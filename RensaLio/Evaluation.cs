/*
 * Holds the engine's evaluation weights as static tables and constants: material per side and
 * piece index, phase weights, and paired opening/endgame bonuses and penalties. It also holds
 * eight-entry passed-pawn tables, a king-attack table and pawn shelter/storm tables. PhaseConvert
 * blends an opening value and an endgame value into one score using a phase from 0 to 256.
 */
namespace RensaLio
{
	public class Evaluation
	{

		public const int MATE = -9999;
		public const int DRAW = 0;

		/// <summary>
		/// Row 0 holds positive values and row 1 the same magnitudes negated, so looking up by side
		/// gives a signed score directly; column 0 is zero.
		/// </summary>
		public static int[,] PieceValues = { {0,100,325,325,500,975,30000}, {0,-100,-325,-325,-500,-975,-30000} };

        public static int BISHOP_PAIR = 50;
		// for SEE purposes, piece values cannot be 0 (no improvement); pure exchanges need to be counted (bXX)
		public static int[] SEEPieceValues = { 0,100,325,325,500,975,30000 };


		/// <summary>
		/// Uses the same seven-slot piece layout as PieceValues; slots 0 and 6 weigh nothing toward
		/// the phase.
		/// </summary>
		public static int[] PhaseWeights = { 0, 1, 8, 8, 20, 48, 0 };

		public static int SideToMoveBonus = 10;


        public const int ROOK_ON_OPEN_FILE_BONUS_OPENING     = 20;
        public const int ROOK_ON_OPEN_FILE_BONUS_ENDGAME     = 10;

        public const int ROOK_ON_HALFOPEN_FILE_BONUS_OPENING = 20;
        public const int ROOK_ON_HALFOPEN_FILE_BONUS_ENDGAME = 10;

        public const int ROOK_BEHIND_PASSED_PAWN_BONUS = 30;
        public const int ROOK_BEHIND_ENEMY_PASSED_PAWN_BONUS = 25;

        public const int NO_PAWN_PENALTY = 75;

        public const int DOUBLED_PAWN_PENALTY_OPENING = 5;
        public const int DOUBLED_PAWN_PENALTY_ENDGAME = 10;

        public const int ISOLATED_PAWN_PENALTY_OPENING       = 5;
        public const int ISOLATED_PAWN_PENALTY_ENDGAME       = 10;
        public const int ISOLATED_OPEN_PAWN_PENALTY_OPENING  = 20;
        public const int ISOLATED_OPEN_PAWN_PENALTY_ENDGAME  = 10;

        public const int BACKWARDS_PAWN_PENALTY_OPENING      = 10;
        public const int BACKWARDS_PAWN_PENALTY_ENDGAME      = 8;
        public const int BACKWARDS_OPEN_PAWN_PENALTY_OPENING = 20;
        public const int BACKWARDS_OPEN_PAWN_PENALTY_ENDGAME = 8;

        /// <summary>
        /// Each of these eight-entry tables is zero or near zero at the low indices and grows
        /// toward the top, with the last two entries equal.
        /// </summary>
        public static int[] CandidatePasserOpening = { 0,   0,  0,  7, 23,  47,  80,  80 };
        public static int[] CandidatePasserEndgame = { 0,   1,  1,  5, 15,  30,  50,  50 };        

        public static int[] PassedPawnOpening        = { 0, 0, 0, 10, 30,  60, 100, 100 };
        public static int[] PassedPawnEndgame        = { 0, 5, 5, 10, 23,  40,  65,  65 };

        public static int[] PassedNotSelfBlocked     = { 0, 0, 0,  1,  3,   5,  10,  10 };
        public static int[] PassedNotOppBlocked      = { 0, 0, 0,  4, 12,  25,  40,  40 };
        public static int[] PassedNotOppDominated    = { 0, 0, 0,  3, 10,  20,  30,  30 };
        public static int[] PassedOwnKingDistance    = { 0, 0, 0,  2,  6,  12,  20,  20 };
        public static int[] PassedOppKingDistance    = { 0, 0, 0,  4, 12,  25,  40,  40 };

        public const int WON_ENDGAME_BONUS = 200;

        public const int QueenMobilityOpening = 2;
        public const int QueenMobilityEndgame = 1;

        public const int QueenUnit = 13;

        public const int RookMobilityOpening = 3;
        public const int RookMobilityEndgame = 2;

        public const int RookUnit = 7;

        public const int BishopMobilityOpening = 5;
        public const int BishopMobilityEndgame = 4;

        public const int BishopUnit = 6;

        public const int KnightMobilityOpening = 1;
        public const int KnightMobilityEndgame = 4;

        public const int KnightUnit = 4;

        /// <summary>
        /// Zero for indices 0–2, then 10, 40, 80 and 160, staying at 160 up to the last slot.
        /// </summary>
        public static readonly int[] DirectAttackTable = {
            0, 0, 0, 10, 40, 80, 160, 160, 
            160, 160, 160, 160, 160, 160, 160, 160 };

        public const int DirectAttackQueenBonus = 3;
        public const int DirectAttackRookBonus = 2;
        public const int DirectAttackBishopBonus = 1;
        public const int DirectAttackKnightBonus = 1;
        /// <summary>
        /// The last valid index of DirectAttackTable, which has 16 entries.
        /// </summary>
        public const int DirectAttackTableMaxIndex = 15;

        /// <summary>
        /// Each entry is a base value times the number of set bits in its three-bit index. In
        /// ShelterRank4, index 5 (two bits) gives 2 × 20 = 40 and index 7 gives 60.
        /// </summary>
        public static readonly short[] ShelterRank2    = {   0,   0,   0,   0,   0,   0,   0,   0 };
        public static readonly short[] ShelterRank3    = {   0,  10,  10,  20,  10,  20,  20,  30 };
        public static readonly short[] ShelterRank4    = {   0,  20,  20,  40,  20,  40,  40,  60 };
        public static readonly short[] ShelterRank5    = {   0,  25,  25,  50,  25,  50,  50,  75 };
        public static readonly short[] ShelterRank6    = {   0,  30,  30,  60,  30,  60,  60,  90 };
        public static readonly short[] ShelterRank7    = {   0,  35,  35,  70,  35,  70,  70, 105 };
        /// <summary>
        /// ShelterRank7 reversed: each entry counts the clear bits of the index instead, so index 0
        /// gives 3 × 35 = 105.
        /// </summary>
        public static readonly short[] ShelterEmpty    = { 105,  70,  70,  35,  70,  35,  35,   0 };

        public static readonly short[] StormRank4      = {   0,   5,   5,  10,   5,  10,  10,  15 };
        public static readonly short[] StormRank5      = {   0,  10,  10,  20,  10,  20,  20,  30 };
        public static readonly short[] StormRank6      = {   0,  15,  15,  30,  15,  30,  30,  45 };
        /// <summary>
        /// StormRank6 reversed, counting clear bits the same way ShelterEmpty does.
        /// </summary>
        public static readonly short[] StormEmpty      = {  45,  30,  30,  15,  30,  15,  15,   0 };

		/// <summary>
		/// Weights opening by phase/256 and endgame by the rest; phase 256 or more returns the
		/// opening value alone. With phase 128, opening 20 and endgame 10, this gives 20·128/256 +
		/// 10·128/256 = 10 + 5 = 15. Each term truncates on its own.
		/// </summary>
		public static int PhaseConvert(int phase, int opening, int endgame)
		{
			if (phase > 256)
			{
				phase = 256;
			}
			return (opening * phase / 256) + (endgame * (256 - phase) / 256);
		}

    }
}
