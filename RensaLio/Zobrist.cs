/*
 * The static constructor fills the hash key tables by reading ZobristData.ZOBRIST_DATA in sequence
 * through one counter. It reads 768 piece keys (two sides, piece indices 1–6, 64 squares), then
 * one side-to-move key, 15 castle-rights keys and 16 en-passant keys, 800 values in all. Piece
 * index 0, castle-rights slot 0 and en-passant slots outside 0x10–0x17 and 0x28–0x2F hold no key.
 * Changing the loop order would change every key.
 */
using System;

namespace RensaLio
{
	public class Zobrist
	{
		public static readonly UInt64[][][] ZOBRIST;
        
		public static readonly UInt64 ZOBRIST_WHITE_TO_MOVE;

		public static readonly UInt64[] ZOBRIST_ENPASSANT;

		public static readonly UInt64[] ZOBRIST_CASTLE_RIGHTS;

		static Zobrist()
		{
			ZOBRIST = new UInt64[2][][];
			ZOBRIST_ENPASSANT     = new UInt64[64];
			ZOBRIST_CASTLE_RIGHTS = new UInt64[16];
			int ctr = 0;
			for (int index = 0; index < 2; index++)
			{
				ZOBRIST[index] = new UInt64[7][];
				for (int piece = 1; piece < 7; piece++)
				{
					ZOBRIST[index][piece] = new UInt64[64];
					for (int position = 0; position < 64; position ++)
					{
						ZOBRIST[index][piece][position] = ZobristData.ZOBRIST_DATA[ctr++];
					}
				}
			}
            ZOBRIST_WHITE_TO_MOVE = ZobristData.ZOBRIST_DATA[ctr++];
			for (int i = 1; i < ZOBRIST_CASTLE_RIGHTS.Length; i++)
			{
                ZOBRIST_CASTLE_RIGHTS[i] = ZobristData.ZOBRIST_DATA[ctr++];
			}
			for (int x = 0x10; x < 0x18; x++)
			{
                ZOBRIST_ENPASSANT[x] = ZobristData.ZOBRIST_DATA[ctr++];
			}
			for (int y = 0x28; y < 0x30; y++)
			{
                ZOBRIST_ENPASSANT[y] = ZobristData.ZOBRIST_DATA[ctr++];
			}
		}
	}
}
