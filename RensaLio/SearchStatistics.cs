/*
 * Collects search counters and turns them into text lines. The search reports each beta cutoff
 * with its depth and move number, cumulative node counts per depth, and hit or miss events for
 * hash moves, killers and expected cut and all nodes. GatherStatistics formats all of them into
 * dumps, DumpAllGatheredStatistics prints that list, and DumpStatistics does both. Clear resets
 * every counter and the list.
 */
using System;
using System.Collections;

namespace RensaLio
{
    public class SearchStatistics
    {
        /// <summary>
        /// Call before a new search, because every recorder only adds to the existing values.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < STAT_SIZE; i++)
            {
                beta_cutoffs[i] = 0;
                beta_first[i] = 0;
                beta_sums[i] = 0;
                nodes_searched[i] = 0;
            }
            last_node_count = 0;
            hashmove_cutoffs = 0;
            killer_one_cutoffs = 0;
            killer_two_cutoffs = 0;
            hash_move_from_table = 0;
            hash_move_from_table_hit = 0;
            cutNodes = 0;
            allNodes = 0;
            cutNodesExpectedHit = 0;
            allNodesExpectedHit = 0;
            dumps.Clear();
        }

        public void AddBetaCutoff(int depth, int move_number)
        {
            // A negative depth is counted at depth 0; a depth of 64 or more falls outside the
            // arrays.
            if (depth < 0) { depth = 0; } // hack
            beta_cutoffs[depth]++;
            beta_sums[depth] += move_number;
            // For cutoffs on moves 1, 1 and 4 at one depth, the counts are 3 cutoffs, 2 first and
            // a sum of 6, which gives 66.67% first and an average of 2.
            if (move_number == 1)
            {
                beta_first[depth]++;
            }
        }

        /// <summary>
        /// With zero cutoffs this gives NaN, which is why the dump checks beta_cutoffs first.
        /// </summary>
        private double BetaCutoffFirstPercentage(int depth)
        {
            return (beta_first[depth] * 100.0 / beta_cutoffs[depth]);
        }

        private double BetaCuttoffAverageMoveNumber(int depth)
        {
            return (double)beta_sums[depth] / beta_cutoffs[depth];
        }

        /// <summary>
        /// nodes is a running total, so each slot keeps only the nodes added since the previous
        /// call. Totals of 100 and then 700 store 100 and 600.
        /// </summary>
        public void NodesSearched(int depth, long nodes)
        {
            nodes_searched[depth] = nodes - last_node_count;
            last_node_count = nodes;
        }

        /// <summary>
        /// With the figures above, depth 2 gives 600 / 100 = 6, so depth must be at least 1.
        /// </summary>
        private double BranchingFactor(int depth)
        {
            return (double)nodes_searched[depth] / nodes_searched[depth - 1];
        }

        public void HashmoveCutoff() { ++hashmove_cutoffs; }
        public void KillerOneCutoff() { ++killer_one_cutoffs; }
        public void KillerTwoCutoff() { ++killer_two_cutoffs; }

        /// <summary>
        /// Every probe counts in hash_move_from_table, and only a hit also counts in
        /// hash_move_from_table_hit.
        /// </summary>
        public void HashMoveProbeHit() { hash_move_from_table++; hash_move_from_table_hit++; }
        public void HashMoveProbeMiss() { hash_move_from_table++; }

        public void CutNodeHit() { cutNodesExpectedHit++; cutNodes++; }
        public void CutNodeMiss() { cutNodes++; }
        public void AllNodeHit() { allNodesExpectedHit++; allNodes++; }
        public void AllNodeMiss() { allNodes++; }

        public void DumpStatistics()
        {
            GatherStatistics();
            DumpAllGatheredStatistics();
        }

        private void DumpBetaCutoffStats()
        {
            // A line is written only for depths that had cutoffs, and the same values are summed
            // for the total line.
            long cutoffs = 0, first = 0, sum = 0;

            for (int i = 0; i < STAT_SIZE; ++i)
            {
                if (beta_cutoffs[i] > 0)
                {
                    cutoffs += beta_cutoffs[i];
                    first += beta_first[i];
                    sum += beta_sums[i];
                    dumps.Add(String.Format("info string Depth {0} - First move {1:##.##}% - Move average {2:#.##}",
                        i,
                        BetaCutoffFirstPercentage(i),
                        BetaCuttoffAverageMoveNumber(i)));
                }
            }
            if (cutoffs > 0)
            {
                dumps.Add(String.Format("info string Total   - First move {0:##.##}% - Move average {1:#.##}",
                    first * 100.0 / cutoffs,
                    (double)sum / cutoffs));
            }
        }

        private void DumpBranchingFactors()
        {
            // print the branching factors
            for (int depth = 1; nodes_searched[depth] > 0; ++depth)
            {
                // The loop stops at the first depth with no nodes, and it skips a depth whose
                // previous count is 0 to avoid dividing by zero.
                if (nodes_searched[depth - 1] != 0)
                {
                    dumps.Add(String.Format("info string Branching factor depth {0} - {1:#.##}",
                        depth,
                        BranchingFactor(depth)));
                }
            }
        }

        private void DumpKillerCutoffCounters()
        {
            dumps.Add(String.Format("info string hashmove cutoffs  : {0}", hashmove_cutoffs));
            dumps.Add(String.Format("info string killer one cutoffs: {0}", killer_one_cutoffs));
            dumps.Add(String.Format("info string killer two cutoffs: {0}", killer_two_cutoffs));
        }

        private void DumpHashMoveProbes()
        {
            dumps.Add(String.Format("info string hashmove found: {0} of {1}", hash_move_from_table_hit, hash_move_from_table));
        }

        private void DumpExpectedCutStats()
        {
            // Integer division truncates, so 2 hits of 3 prints 66, and a count of 0 prints 0.
            dumps.Add(String.Format("info string Cut nodes hit {0}%. All nodes hit {1}%.",
                cutNodes > 0 ? 100 * cutNodesExpectedHit / cutNodes : 0,
                allNodes > 0 ? 100 * allNodesExpectedHit / allNodes : 0));
        }

        /// <summary>
        /// Appends to dumps without clearing it, so gathering twice repeats the lines.
        /// </summary>
        public void GatherStatistics()
        {
            DumpBetaCutoffStats();
            DumpBranchingFactors();
            DumpKillerCutoffCounters();
            DumpHashMoveProbes();
            DumpExpectedCutStats();
        }

        public void DumpAllGatheredStatistics()
        {
            foreach (String dump in dumps)
            {
                System.Console.WriteLine(dump);
            }
        }

        /// <summary>
        /// Each per-depth array has 64 slots, indexed by search depth.
        /// </summary>
        private const int STAT_SIZE = 64;
        private readonly long[] beta_cutoffs = new long[STAT_SIZE];
        private readonly long[] beta_first = new long[STAT_SIZE];
        private readonly long[] beta_sums = new long[STAT_SIZE];
        private readonly long[] nodes_searched = new long[STAT_SIZE];
        private long hashmove_cutoffs, killer_one_cutoffs, killer_two_cutoffs;
        private long hash_move_from_table, hash_move_from_table_hit;
        private long last_node_count;
        private long cutNodes, allNodes, cutNodesExpectedHit, allNodesExpectedHit;
        /// <summary>
        /// Formatted lines stay here until DumpAllGatheredStatistics prints them.
        /// </summary>
        private readonly ArrayList dumps = new ArrayList();
    }
}
