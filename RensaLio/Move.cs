/*
 * Packs a chess move into one int and reads it back through static helpers; the class holds no
 * instance state. Bits 0–5 hold the from square, 6–11 the to square, 12–14 the moved piece stored
 * as 7 minus its code, bit 15 an en passant flag, 16–18 the captured piece and 19–21 the promotion
 * piece. Setters OR in shifted values precomputed by the static constructor, so a field must be
 * cleared before it is set again. Squares run 0–63, with rank = square / 8 and file = square % 8.
 */
namespace RensaLio
{
    /// <summary>
    /// Class <c>Move</c> represents an ordinary chess move. This is an int
    /// containing both from, to, captured, piece moved and information about
    /// the move, etc.
    /// </summary>
    public sealed class Move
	{
		/// <summary>
		/// Field masks in bit order; each field starts where the previous one ends, so the fields
		/// never overlap.
		/// </summary>
		private const int FROM_MASK = 63;
		private const int TO_MASK   = 63 << 6;
		private const int PIECE_MASK= 7 << 12;
		private const int EP_MASK = 1 << 15;
		private const int CAPTURED_MASK = 7 << 16;
		private const int PROMOTION_MASK = 7 << 19;

		private const int CLEAR_FROM = ~FROM_MASK;
		private const int CLEAR_TO = ~TO_MASK;
		private const int CLEAR_PIECE = ~PIECE_MASK;
		private const int CLEAR_EP = ~EP_MASK;
		private const int CLEAR_CAPTURED = ~CAPTURED_MASK;
		private const int CLEAR_PROMOTION = ~PROMOTION_MASK;
		
		/// <summary>
		/// Combined masks clear several fields in one AND.
		/// </summary>
		private const int ClearFromToMask = ~(FROM_MASK | TO_MASK);
		private const int ClearFromToCapturedMask = ~(FROM_MASK | TO_MASK | CAPTURED_MASK);
		private const int ClearFromPieceMask = ~(FROM_MASK | PIECE_MASK);

		private static readonly int[] _toTable;
		private static readonly int[] _pieceTable;
		private static readonly int[] _capturedTable;
		private static readonly int[] _promotionTable;
		private static readonly int[] _epTable;
		
		/// <summary>
		/// Setters OR into the given value and never clear it, so setting a field that is already
		/// nonzero merges the bits. SetFrom adds the value unshifted, so values of 64 or more spill
		/// into the to field.
		/// </summary>
		public static int SetFrom(int move, byte from)
		{
			return move | from;
		}
		public static int SetTo(int move, byte to)
		{
			return move | _toTable[to];
		}
		public static int SetPiece(int move, byte piece)
		{
			return move | _pieceTable[piece];
		}
		public static int SetEnPassant(int move, byte ep)
		{
			return move | _epTable[ep];
		}
		public static int SetCaptured(int move, byte piece)
		{
			return move | _capturedTable[piece];
		}
		public static int SetPromotion(int move, byte piece)
		{
			return move | _promotionTable[piece];
		}

		public static int ClearFrom(int move)
		{
			return move & CLEAR_FROM;
		}
		public static int ClearTo(int move)
		{
			return move & CLEAR_TO;
		}
		public static int ClearPiece(int move)
		{
			return move & CLEAR_PIECE;
		}
		public static int ClearEnPassant(int move)
		{
			return move & CLEAR_EP;
		}
		public static int ClearCaptured(int move)
		{
			return move & CLEAR_CAPTURED;
		}
		public static int ClearPromotion(int move)
		{
			return move & CLEAR_PROMOTION;
		}

		public static int ClearFromTo(int move)
		{
			return move & ClearFromToMask;
		}
		public static int ClearFromToCaptured(int move)
		{
			return move & ClearFromToCapturedMask;
		}
		public static int ClearFromPiece(int move)
		{
			return move & ClearFromPieceMask;
		}
        
		public static byte From(int move)
		{
			return (byte)(move & FROM_MASK);
		}
		public static byte To(int move)
		{
			return (byte)((move & TO_MASK) >> 6);
		}
		/// <summary>
		/// Reverses the inverted storage: piece 1 is stored as 6 and reads back as 1, and a move
		/// with no piece bits reads as 7.
		/// </summary>
		public static byte Piece(int move)
		{
			return (byte)(7 - ((move & PIECE_MASK) >> 12));
		}
		public static byte EnPassant(int move)
		{
			return (byte)((move & EP_MASK) >> 15);
		}
		public static byte Captured(int move)
		{
			return (byte)((move & CAPTURED_MASK) >> 16);
		}
		public static byte Promotion(int move)
		{
			return (byte)((move & PROMOTION_MASK) >> 19);
		}
		/// <summary>
		/// True only when no bit outside from, to and piece is set, so an en passant flag, a
		/// captured piece or a promotion piece each make it false.
		/// </summary>
		public static bool IsNonCapture(int move)
		{
			return (move & (FROM_MASK | TO_MASK | PIECE_MASK)) == move;
		}
		
        public static int Rank(int square)
        {
            return square >> 3;
        }
        public static int File(int square)
        {
            return square & 7;
        }
        /// <summary>
        /// Returns the larger of the rank and file differences. For squares 0 and 17 the rank
        /// difference is 2 and the file difference is 1, so the result is 2.
        /// </summary>
        public static int Distance(int square1, int square2)
		{
			int r_dist = Rank(square1) - Rank(square2);
			int f_dist = File(square1) - File(square2);
			if (r_dist < 0)
				r_dist = -r_dist;
			if (f_dist < 0)
				f_dist = -f_dist;
			return r_dist > f_dist ? r_dist : f_dist;
		}
		public static string ToString(int move)
		{
			byte from = From(move);
			byte to = To(move);

			if (from == to) // Skipped move by nullmove
				return "0000";

			byte promotion = Promotion(move);
			string s = ChessBoard.SQUARE_NAMES[from] + ChessBoard.SQUARE_NAMES[to];

			// Promotion codes 5, 4, 3 and 2 match the queen, rook, bishop and knight codes used
			// when reading a FEN. Any other nonzero code adds no letter.
			if (promotion != 0)
			{
				switch (promotion)
				{
					case 5:
						s += "q";
						break;
					case 4:
						s += "r";
						break;
					case 3:
						s += "b";
						break;
					case 2:
						s += "n";
						break;
				}
			}

			return s;
		}

		/// <summary>
		/// The tables are sized to valid input (64 squares, piece codes 0–6, en passant 0–1), so a
		/// larger argument to a setter throws IndexOutOfRangeException.
		/// </summary>
		static Move()
		{
			_toTable = new int[64];
			_pieceTable = new int[7];
			_capturedTable = new int[7];
			_promotionTable = new int[7];
			_epTable = new int[2];

			FillTables();
		}

		private static void FillTables()
		{
			for (int i = 0; i < 64; i++)
			{
				_toTable[i] = i << 6;
			}
			for (int i = 0; i < 7; i++)
			{
				// The piece is stored inverted: code 6 becomes 1 << 12 and code 0 becomes 7 << 12.
				_pieceTable[i] = (7 - i) << 12;
				_capturedTable[i] = i << 16;
				_promotionTable[i] = i << 19;
			}
			for (int i = 0; i < 2; i++)
			{
				_epTable[i] = i << 15;
			}
		}
	}
}
