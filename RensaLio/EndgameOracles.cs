using System;

namespace RensaLio
{
    /// <summary>
    /// The endgame oracles (kqk, krk, kpk): loading them from oracles/, generating the missing ones,
    /// and probing them; plus the mirror tables that their indexing uses.
    /// </summary>
    public static class EndgameOracles
    {
        // declared before the oracles: EndgameOracle's static indexing reads them
        public static readonly int[] mirror_horizontal = Mirror(sq => sq ^ 56);              // ranks flipped
        public static readonly int[] mirror_vertical = Mirror(sq => sq ^ 7);                 // files flipped
        /// <summary>
        /// This swaps rank and file: b1 (1) goes to a2 (8). As with the other two tables, applying
        /// it twice gives back the square.
        /// </summary>
        public static readonly int[] mirror_A1H8 = Mirror(sq => ((sq & 7) << 3) | (sq >> 3)); // the a1-h8 diagonal

        private static readonly string[] names = { "kqk", "krk", "kpk" };
        /// <summary>
        /// The order must match names and the indices 0, 1 and 2 that the probes below use.
        /// </summary>
        private static readonly EndgameOracle[] oracles = { new EndgameOracleKQK(), new EndgameOracleKRK(), new EndgameOracleKPK() };
        private static readonly bool[] loaded = new bool[3];

        private static int[] Mirror(Func<int, int> f)
        {
            int[] table = new int[64];
            for (int sq = 0; sq < 64; sq++)
                table[sq] = f(sq);
            return table;
        }

        /// <summary>Loads every oracle that oracles/ holds; goes on quietly without the others.</summary>
        public static void load()
        {
            for (int i = 0; i < oracles.Length; i++)
                loaded[i] = oracles[i].load();
        }

        /// <summary>Loads, or else generates and saves, every oracle (first those it needs).</summary>
        public static void generate()
        {
            for (int i = 0; i < oracles.Length; i++)
                generate(i);
        }

        private static void generate(int i)
        {
            // Loads on first need and records the result, so an oracle that is already loaded or
            // generated is never generated again.
            if (loaded[i] || (loaded[i] = oracles[i].load()))
                return;
            string[] required = oracles[i].required_for_generation();
            // Required oracles are generated first, recursively; each required name must be one of
            // names.
            if (required != null)
                foreach (string name in required)
                    generate(Array.IndexOf(names, name));
            Console.WriteLine("Generating the {0} oracle", names[i]);
            oracles[i].generate();
            oracles[i].save();
            // Marked only after the save, so later requirements and probes use the fresh table.
            loaded[i] = true;
            Console.WriteLine();
            Console.WriteLine("Saved the {0} oracle", names[i]);
        }

        private static RecogniserResult Exact(int score)
        {
            RecogniserResult result;
            result.recognized = true;
            result.bound = Bound.Exact;
            result.score = score;
            return result;
        }

        public static RecogniserResult KQK(int king, int queen, int opp_king, bool lone_king_to_move)
        {
            if (loaded[0])
                return Exact(((EndgameOracleKQK)oracles[0]).probe(king, queen, opp_king, lone_king_to_move));
            return Recognisers.KQK(king, queen, opp_king, lone_king_to_move);
        }

        public static RecogniserResult KRK(int king, int rook, int opp_king, bool lone_king_to_move)
        {
            if (loaded[1])
                return Exact(((EndgameOracleKRK)oracles[1]).probe(king, rook, opp_king, lone_king_to_move));
            return Recognisers.KRK(king, rook, opp_king, lone_king_to_move);
        }

        /// <summary>The kpk oracle's answer; not recognized while it is not loaded.</summary>
        public static RecogniserResult KPK(int king, int pawn, int opp_king, bool lone_king_to_move)
        {
            if (loaded[2])
                return Exact(((EndgameOracleKPK)oracles[2]).probe(king, pawn, opp_king, lone_king_to_move));
            // The kpk oracle has no recogniser to fall back on, so the result is unrecognized with
            // Bound.Fail and score 0.
            RecogniserResult result = Exact(0);
            result.recognized = false;
            result.bound = Bound.Fail;
            return result;
        }
    }
}
