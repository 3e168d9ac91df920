/*
 * Orders opening book entries by Zobrist key and then by move, both ascending, so entries for one
 * position sit together after sorting and identical pairs compare as 0.
 */
using System.Collections.Generic;
using System.Collections;

namespace RensaLio
{
    public class OpeningBookEntryComparer : System.Collections.IComparer
    {
        public int Compare(object x, object y)
        {
            // These casts throw InvalidCastException for any other object type.
            OpeningBookEntry a = (OpeningBookEntry)x;
            OpeningBookEntry b = (OpeningBookEntry)y;

            if (a.ZobristKey < b.ZobristKey)
            {
                return -1;
            }
            else if (a.ZobristKey > b.ZobristKey)
            {
                return 1;
            }
            else if (a.Move < b.Move)
            {
                return -1;
            }
            else if (a.Move > b.Move)
            {
                return 1;
            }
            return 0;
        }
    }

}
