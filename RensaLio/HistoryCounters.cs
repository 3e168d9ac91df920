using System;

namespace RensaLio
{
    /// <summary>
    /// History heuristic of one side: a count per from-to pair, raised when a quiet move cuts off.
    /// </summary>
    public class HistoryCounters
    {
        private readonly int[] counts = new int[64 * 64];

        private static int Index(int move)
        {
            return Move.From(move) * 64 + Move.To(move);
        }

        public int Get(int move)
        {
            return counts[Index(move)];
        }

        public void Add(int move, int depth)
        {
            // Adds depth squared, so depth 5 adds 25. Once a count passes 100000, all counts are
            // halved, which keeps them in range with their order nearly kept.
            if ((counts[Index(move)] += depth * depth) > 100000)
                Reduce();
        }

        /// <summary>Ages the counts: halves them.</summary>
        public void Reduce()
        {
            for (int i = 0; i < counts.Length; i++)
                counts[i] /= 2;
        }

        public void Clear()
        {
            Array.Clear(counts);
        }

        public void DumpStatistics()
        {
            int used = 0, best = 0;
            for (int i = 0; i < counts.Length; i++)
            {
                if (counts[i] > 0)
                    used++;
                // Ties keep the lower index, and with all counts zero index 0 is reported.
                if (counts[i] > counts[best])
                    best = i;
            }
            Console.WriteLine("info string history: {0} moves counted, highest {1}{2} {3}", used,
                ChessBoard.SQUARE_NAMES[best / 64], ChessBoard.SQUARE_NAMES[best % 64], counts[best]);
        }
    }
}
