/*
 * Holds the engine's UCI option values, prints them as option lines and applies setoption commands
 * to them. Some values live in its own fields and others in static fields of Searcher and
 * OpeningBook. Numeric input is clamped to the ranges that SendOptionInfo advertises. Changes to
 * hash sizes, hash clearing and statistics gathering are pushed to the registered
 * IOptionsSubscriber objects in the order they were added; ponder is only stored, for GetPonder to
 * read. SendOptionInfo prints the current values, so a later uci command reports options already
 * set as their defaults.
 */
using System;
using System.Collections.Generic;
using RensaLio;

namespace Renriro2
{
    /// <summary>
    /// The UCI options: sent on "uci", set by "setoption", handed on to the subscribers
    /// (the Searcher), to Searcher's statics and to OpeningBook.BookName.
    /// </summary>
    public class Options : IOptionsPublisher
    {
        /// <summary>
        /// Duplicates are not filtered, so a subscriber added twice hears each change twice;
        /// RemoveSubscriber drops one occurrence at a time.
        /// </summary>
        private readonly List<IOptionsSubscriber> subscribers = new List<IOptionsSubscriber>();
        private int hash_size = 32;
        private int pawn_hash_size = 8;
        private bool ponder = false;
        private bool gather_statistics = false;

        public void AddSubscriber(IOptionsSubscriber subscriber)
        {
            subscribers.Add(subscriber);
        }

        public void RemoveSubscriber(IOptionsSubscriber subscriber)
        {
            subscribers.Remove(subscriber);
        }

        public int GetHashSize()
        {
            return hash_size;
        }

        public int GetPawnHashSize()
        {
            return pawn_hash_size;
        }

        public bool GetPonder()
        {
            return ponder;
        }

        public bool GetGatherStatistics()
        {
            return gather_statistics;
        }

        public void SendOptionInfo()
        {
            // The min and max printed here are the same bounds HandleSetOptionCommand clamps to.
            Console.WriteLine("option name Hash type spin default {0} min 1 max 1024", hash_size);
            Console.WriteLine("option name Pawn Hash type spin default {0} min 1 max 256", pawn_hash_size);
            Console.WriteLine("option name Clear Hash type button");
            Console.WriteLine("option name Clear Pawn Hash type button");
            Console.WriteLine("option name Ponder type check default {0}", ponder ? "true" : "false");
            Console.WriteLine("option name OwnBook type check default {0}", Searcher.OwnBook ? "true" : "false");
            Console.WriteLine("option name Book File type string default {0}", OpeningBook.BookName);
            Console.WriteLine("option name MultiPV type spin default {0} min 1 max 64", Searcher.MultiPV);
            Console.WriteLine("option name UCI_ShowRefutations type check default {0}", Searcher.UCI_ShowRefutations ? "true" : "false");
            Console.WriteLine("option name Skill type spin default {0} min 0 max 100", Searcher.SkillPercentage);
            Console.WriteLine("option name Gather Statistics type check default {0}", gather_statistics ? "true" : "false");
        }

        /// <summary>Handles "setoption name N [value V]".</summary>
        public void HandleSetOptionCommand(string command)
        {
            // Everything before the first "name " is skipped, and a command without it changes
            // nothing.
            int name_at = command.IndexOf("name ");
            if (name_at == -1)
                return;
            string name = command.Substring(name_at + "name ".Length);
            string value = "";
            // The name runs up to " value ", so option names with spaces such as "Pawn Hash" stay
            // whole; without a value part, value stays empty.
            int value_at = name.IndexOf(" value ");
            if (value_at != -1)
            {
                value = name.Substring(value_at + " value ".Length).Trim();
                name = name.Substring(0, value_at);
            }
            bool on = value.Equals("true", StringComparison.OrdinalIgnoreCase);
            int number;
            // A failed parse leaves number at 0, so "setoption name Hash value big" clamps to 1,
            // and "Skill" with no value becomes 0.
            int.TryParse(value, out number);
            // Names match case-insensitively after trimming; unknown names fall through without
            // effect.
            switch (name.Trim().ToLowerInvariant())
            {
                case "hash":
                    // For example, a value of 2048 is stored as 1024.
                    hash_size = Math.Clamp(number, 1, 1024);
                    // Subscribers are told even when the size is unchanged.
                    subscribers.ForEach(s => s.OnHashSizeChanged(hash_size));
                    break;
                case "pawn hash":
                    pawn_hash_size = Math.Clamp(number, 1, 256);
                    subscribers.ForEach(s => s.OnPawnHashSizeChanged(pawn_hash_size));
                    break;
                case "clear hash":
                    subscribers.ForEach(s => s.OnClearHash());
                    break;
                case "clear pawn hash":
                    subscribers.ForEach(s => s.OnClearPawnHash());
                    break;
                case "ponder":
                    ponder = on;
                    break;
                case "ownbook":
                    Searcher.OwnBook = on;
                    break;
                case "book file":
                    OpeningBook.BookName = value;
                    break;
                case "multipv":
                    Searcher.MultiPV = Math.Clamp(number, 1, 64);
                    break;
                case "uci_showrefutations":
                    Searcher.UCI_ShowRefutations = on;
                    break;
                case "skill":
                    Searcher.SkillPercentage = Math.Clamp(number, 0, 100);
                    break;
                case "gather statistics":
                    // The flag flips only on a real change, so subscribers are not told when the
                    // requested state already holds.
                    if (on != gather_statistics)
                        FlipGatherStatistics();
                    break;
            }
        }

        /// <summary>Turns statistics gathering on or off and tells the subscribers.</summary>
        public void FlipGatherStatistics()
        {
            gather_statistics = !gather_statistics;
            subscribers.ForEach(s => s.OnGatherStatisticsChanged(gather_statistics));
        }
    }
}
