using System;
using System.IO;
using System.Collections;

namespace RensaLio
{
	/// <summary>
	/// Manages Renriro's opening book.
	/// </summary>
	public class OpeningBook
	{
		public const int WHITE_WIN = 2;
		public const int DRAW = 1;
		public const int BLACK_WIN = 0;
		public const int INCOMPLETE = 3;

		// the random generator used to select book moves
		static System.Random rand = new System.Random();

		// The book file name.
                static string bookfile = "renriro2.book";

                public static string BookName {
                    get { return bookfile; }
                    // Closing on rename makes the next lookup open the new file.
                    set { bookfile = value; close(); }
                }

		// the input stream, opened only with reading mode
		static FileStream in_stream = null;
		static BinaryReader reader = null;

		// the file's entry count
		static long entriesInBook = 0;

		// shared comparer
		static OpeningBookEntryComparer comparer = new OpeningBookEntryComparer();

		// The size in bytes of an entry in the book file.
		// BE AWARE: This constant MUST be eqaul to the sum of the sizes of each
		// of the Opening Book entry members. MAKE THEM EQUAL!!
		const int ENTRY_SIZE = 16;

		// If anything has been read from book.
		static bool opened = false;

		/* Go ahead and open our book */
		static void open()
		{
			try
			{
				in_stream = new FileStream(bookfile, FileMode.Open, 
					FileAccess.Read, FileShare.Read);
				reader = new BinaryReader(in_stream);
				// Only whole entries count, and trailing bytes are ignored. findPosition's binary
				// search needs the file sorted by key.
				entriesInBook = in_stream.Length / ENTRY_SIZE;
				opened = true;
			}
			catch (FileNotFoundException)
			{
				in_stream = null;
				// A missing file leaves opened false, so every later lookup tries again.
				opened = false;
			}
			catch (Exception e)
			{
                System.Console.WriteLine(e.Message);
                System.Console.WriteLine(e.StackTrace);
				in_stream = null;
				if (reader != null)
					reader.Close();
				opened = false;
			}
		}
		
		/* Close the book. */
		static void close()
		{
			if (in_stream != null)
			{
				in_stream.Close();
				in_stream = null;
			}
			entriesInBook = 0;
			opened = false;
		}

		/* Read a book entry */
		private static void readEntry(ref OpeningBookEntry entry, int entry_index)
		{
			in_stream.Seek(entry_index * ENTRY_SIZE, SeekOrigin.Begin);
			// 8 + 4 + 2 + 2 bytes, which must equal ENTRY_SIZE.
			entry.ZobristKey = reader.ReadUInt64();
			entry.Move = reader.ReadInt32();
			entry.Points = reader.ReadUInt16();
			entry.Games = reader.ReadUInt16();
		}

                private static void writeEntry(BinaryWriter s, ref OpeningBookEntry entry)
                {
                    s.Write(entry.ZobristKey);
                    s.Write(entry.Move);
                    s.Write(entry.Points);
                    s.Write(entry.Games);
                }

                /// <summary>
                /// Returns the first entry with the key, or entriesInBook when the key is absent.
                /// With no entries it would read entry 0, so callers check entriesInBook first.
                /// </summary>
                private static int findPosition(UInt64 zobrist_key)
		{
			int min = 0;
			int max = (int)(entriesInBook-1);
			int half;
			OpeningBookEntry entry = new OpeningBookEntry();

			while (min < max)
			{
				half = (min + max) / 2;
				readEntry(ref entry, half);
				if (zobrist_key <= entry.ZobristKey)
					max = half;
				else
					min = half+1;
			}
			readEntry(ref entry, min);
			if (entry.ZobristKey != zobrist_key)
				return (int)entriesInBook;
			return min;
		}

		/* choose a book move.  return it */
		public static int bookMove(UInt64 zobrist_key)
		{
			if (!opened)
				open();
			if (!opened)
				return 0;

			int move = 0;
			int sum = 0;
			int position;
			OpeningBookEntry entry = new OpeningBookEntry();
			if (entriesInBook != 0)
			{
				move = 0;
				sum = 0;
				position = findPosition(zobrist_key);
				while (position < entriesInBook && entriesInBook != 0)
				{
					readEntry(ref entry, position);
					if (entry.ZobristKey != zobrist_key)
						break;
					if (entry.Points != 0)
					{
						sum += entry.Points;
						// Each entry replaces the choice with chance Points / running sum, so
						// picks are weighted by Points: with 3 and 1, the second wins one time in
						// four. Zero-point entries are never picked, and 0 means no move.
						if (rand.Next(sum) < entry.Points)
							move = entry.Move;
					}
					position++;
				}
			}
			return move;
		}

		/* Get information from the book about the position. */
		public static ArrayList bookInfo(UInt64 zobrist_key)
		{
			// Empty when the book cannot be opened or lacks the key. Zero-point entries are
			// included.
			ArrayList result = new ArrayList();
			
			int position;
			OpeningBookEntry entry = new OpeningBookEntry();
			if (!opened)
				open();
			if (!opened) {
                            return result;
                        }
			if (entriesInBook != 0)
			{
				position = findPosition(zobrist_key);

				while (position < entriesInBook)
				{
					readEntry(ref entry, position);
					if (entry.ZobristKey != zobrist_key)
						break;
					result.Add(entry);
					position++;
				}
			}
			return result;
		}
	}
}
