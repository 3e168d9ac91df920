/*
 * Decides when a search must stop. HandleUciGoString resets the state for each search and turns a
 * UCI go command into one limit: a node limit, a depth limit, a fixed movetime, or two time
 * budgets taken from the clock of the side to move. IsTimeUp and IsTimeUpTimeCheckOnly stop the
 * search by throwing RenriroException when Go is cleared, the node limit is reached or the budget
 * is spent. ms_to_search is a soft budget that applies only while OkToStop is set, and
 * max_ms_to_search is a hard budget. PonderHit and CheckForEarlyBreak change these budgets while
 * the search is running.
 */
using System;

namespace RensaLio {

    public class TimeManagement {

        // statics -------------------------

        const int NODES_BETWEEN_CHECKS = 10000;
        /// <summary>
        /// Counted in calls to IsTimeUp: every 100th call prints a speed report and how full the
        /// hash table is.
        /// </summary>
        const int NPS_REPORT_DEFAULT   = 100; // in checks
        /// <summary>
        /// Subtracted after keeping only 95% of the clock, so a clock of 5263 ms or less leaves no
        /// time to search.
        /// </summary>
        const int SAFETY_MARGIN_MS     = 5000;
        const int MAX_DEPTH            = 60;

        // variables -------------------------

        private Searcher s;

        public long Nodes;
        /// <summary>
        /// IsTimeUp sets this to the check interval, and TestForNumberOfNodes may lower it to the
        /// nodes left before the limit.
        /// </summary>
        public long NextTimeCheck;
        public bool Infinite;
        public bool Pondering;
        /// <summary>
        /// Zero means no node limit, so the time tests run instead.
        /// </summary>
        public int NodesLimit;
        public int DepthLimit = MAX_DEPTH;
        public bool Go; // mirroring the chess engine variable "uci_timeoutflag"
        public bool OkToStop = true; // is is ok to stop during the "OkToStop" check? (in principle iterative widening has to be finished first)

        /// <summary>
        /// Used for the reported total time. live_start_time restarts on PonderHit, so pondering
        /// time is not charged against the budgets.
        /// </summary>
        private int search_start_time;
        /// <summary>
        /// At the start of each go command, this move's best score becomes last move's best, so
        /// CheckForEarlyBreak compares against the previous search.
        /// </summary>
        private int BestMateScoreFoundLastMove = 9000;
        private int BestMateScoreFoundThisMove = 9000;

        private int live_start_time;
        private int ms_to_search;
        private int max_ms_to_search;
        private int nps_report = NPS_REPORT_DEFAULT;
        /// <summary>
        /// Set by infinite, depth, nodes or movetime; it disables OnlyOneLegalMove and
        /// CheckForEarlyBreak.
        /// </summary>
        private bool FixedLimit;
        private int time_spend_so_far;
        private int total_time_so_far;

        // functions -------------------------

        public TimeManagement (Searcher search) {
            this.s = search;
        }

        public void OnlyOneLegalMove () {
            if (FixedLimit == true) return;
            // Both budgets shrink to an eighth, for example 4000 ms becomes 500 ms.
            ms_to_search /= 8;
            max_ms_to_search /= 8;
        }

        public void HandleUciGoString (string go_string) {

            // Uci "go" command string examples:
            //
            //  "go wtime 300000 btime 300000 winc 0 binc 0 movestogo 38"
            //  "go ponder wtime 111760 btime 246060 winc 0 binc 0"
            //   "go depth 15",
            //   "go nodes 100000",
            //   "go movetime 1000",
            //   "go infinite",
            //   "go ponder",

            search_start_time = Environment.TickCount;
            live_start_time = search_start_time;
            Go = true;
            Infinite = false;
            Pondering = false;
            Nodes = 0;
            NextTimeCheck = NODES_BETWEEN_CHECKS;
            nps_report = NPS_REPORT_DEFAULT;
            this.DepthLimit = MAX_DEPTH;
            this.NodesLimit = 0;
            FixedLimit = false;
            BestMateScoreFoundLastMove = BestMateScoreFoundThisMove;

            int wtime = 0;     //   white has x msec left on the clock
            int btime = 0;     //   black has x msec left on the clock
            int winc = 0;      //   white increment per move in mseconds
            int binc = 0;      //   black increment per move in mseconds
            int movestogo = 0; //   there are x moves to the next time control - this will only be sent if x > 0
            int depth = 0;
            int nodes = 0;
            int movetime = 0;
            string search_moves = "";

            // Splitting on single spaces makes empty tokens from repeated spaces, and these fall
            // to the default case. Each value token is consumed with ++i, so it is not seen as a
            // keyword.
            string[] tokens = go_string.Split(' ');
            for (int i = 0; i < tokens.Length; i++) {
                switch (tokens[i]) {
                    case "infinite":
                        Infinite = true;
                        FixedLimit = true;
                        break;
                    case "ponder":
                        Pondering = true;
                        break;
                    case "wtime":
                        wtime = int.Parse(tokens[++i]);
                        break;
                    case "btime":
                        btime = int.Parse(tokens[++i]);
                        break;
                    case "winc":
                        winc = int.Parse(tokens[++i]);
                        break;
                    case "binc":
                        binc = int.Parse(tokens[++i]);
                        break;
                    case "movestogo":
                        movestogo = int.Parse(tokens[++i]);
                        break;
                    case "depth":
                        depth = int.Parse(tokens[++i]);
                        FixedLimit = true;
                        break;
                    case "nodes":
                        nodes = int.Parse(tokens[++i]);
                        FixedLimit = true;
                        break;
                    case "movetime":
                        movetime = int.Parse(tokens[++i]);
                        FixedLimit = true;
                        break;
                    case "searchmoves":
                        search_moves = tokens[++i];
                        // searchmoves takes every remaining token as a move, so it has to be the
                        // last keyword.
                        while (i < tokens.Length - 1) {
                            search_moves += " " + tokens[++i];
                        }
                        s.SearchMoves(search_moves);
                        break;
                    default:
                        // ignore unknown tokens
                        break;
                }
            }

            // we haven't found a default movestogo time yet
            if (movestogo == 0)
            {
                movestogo = 30;
            }

            // The limits are tried in order: nodes, then depth, then movetime, then the clock. The
            // first one given wins and the rest are ignored.
            if (nodes != 0) {
                NodesLimit = nodes;
                return;
            }

            if (depth != 0) {
                DepthLimit = depth;
                // Setting Infinite makes TestForTime never throw, so only the depth limit ends
                // this search.
                Infinite = true; // search for a long time but new search will stop with deeper depthlimit
                return;
            }

            if (movetime != 0) {
                ms_to_search = movetime;
                max_ms_to_search = movetime;
                return;
            }

            if (s.Root.WTM) {
                calculateTimeToSearch(wtime, winc, movestogo);
            } else {
                calculateTimeToSearch(btime, binc, movestogo);
            }
        }

        private void calculateTimeToSearch(int time_left, int time_inc, int moves_left) {
            // Example: 300000 ms left, no increment, 30 moves to go. Available time is 285000 -
            // 5000 = 280000. The soft budget is 280000 / 30 = 9333. The hard budget is 280000 / 2
            // = 140000, capped at 3 × 9333 = 27999.
            int time_avail_real = (time_left * 95 / 100) - SAFETY_MARGIN_MS; // 5 seconds safety (slow gui,network!)
            // With no usable time, both budgets are zero, so the first time test stops the search.
            if (time_avail_real <= 0) {
                ms_to_search = 0;
                max_ms_to_search = 0;
                return;
            }
            // we try to use time_to_use and later extend it
            int time_to_search = ((time_avail_real + time_inc * (moves_left - 1))) / moves_left;

            // A large increment can push the share past the time actually left, so it is capped
            // there.
            if (time_to_search >= time_avail_real) {
                time_to_search = time_avail_real;
            }
            ms_to_search = time_to_search;

            // if this is too short we till waste the new extensions
            max_ms_to_search = (time_avail_real + time_inc * (moves_left - 1)) / 2;
            if (max_ms_to_search > ms_to_search * 3) {
                max_ms_to_search = ms_to_search * 3;
            }
            if (max_ms_to_search > time_avail_real) {
                max_ms_to_search = time_avail_real;
            }
            // The hard budget must never be below the soft one, or the soft budget would never
            // apply.
            if (max_ms_to_search < ms_to_search) {
                max_ms_to_search = ms_to_search;
            }
        }

        public void PonderHit() {
            Pondering = false;
            // Only the live clock restarts. Pondering time still counts in the reported total.
            live_start_time = Environment.TickCount;
            // search continues since we use the flag Pondering to determine if the search should be stopped or not...
        }

        public void IsTimeUp() {
            NextTimeCheck = NODES_BETWEEN_CHECKS;

            // Go is cleared from outside the search, and the throw unwinds the search at once.
            if (Go == false) throw new RenriroException("Search is stopped!");

            if (--nps_report <= 0) {
                nps_report = NPS_REPORT_DEFAULT;
                PrintNPSReport();
                s.HashTable.DisplayHashFull();
            }

            int now_time = Environment.TickCount;
            time_spend_so_far = now_time - live_start_time;
            total_time_so_far = now_time - search_start_time;

            if (NodesLimit != 0)
                TestForNumberOfNodes();
            else
            {
                TestForTime();
            }
        }

        /// <summary>
        /// Works like IsTimeUp, but it does not reset NextTimeCheck, print reports or test the node
        /// limit.
        /// </summary>
        public void IsTimeUpTimeCheckOnly()
        {
            if (Go == false) throw new RenriroException("Search is stopped!");

            int now_time = Environment.TickCount;
            time_spend_so_far = now_time - live_start_time;
            total_time_so_far = now_time - search_start_time;

            if (NodesLimit == 0)
                TestForTime();
        }

        private void TestForNumberOfNodes() {
            if (Nodes >= NodesLimit) {
                throw new RenriroException("Node count reached!");
            }
            // The next check lands exactly on the limit when fewer than the interval remain, for
            // example 25000 - 20000 = 5000.
            NextTimeCheck = NodesLimit - Nodes;
            if (NextTimeCheck > NODES_BETWEEN_CHECKS) {
                NextTimeCheck = NODES_BETWEEN_CHECKS;
            }
        }

        public void TestForTime() {
            // Pondering and infinite searches are never stopped by time. Only Go being cleared
            // stops them.
            if (Pondering) return;
            if (Infinite) return;
            // The hard budget applies even when OkToStop is false.
            if (time_spend_so_far >= max_ms_to_search) {
                throw new RenriroException("Time is up!");
            }
            if (OkToStop == true) {
                if (time_spend_so_far >= ms_to_search) {
                    throw new RenriroException("Ok to stop.");
                }
            }
        }

        public void PrintNPSReport()
        {
            // When no time has passed, 1 is printed as the speed so there is no division by zero.
            Console.WriteLine("info time {0} nodes {1} nps {2}", total_time_so_far, Nodes, total_time_so_far == 0 ? 1 : Nodes * 1000 / total_time_so_far);
        }

        public void NPSReport() {
            int now_time = Environment.TickCount;
            total_time_so_far = now_time - search_start_time;
            PrintNPSReport();
        }

        public void NewGame() {
            BestMateScoreFoundLastMove = 9000;
            BestMateScoreFoundThisMove = 9000;
        }

        /// <summary>
        /// Scores within ±9000 are ignored. A score above both this move's best and last move's
        /// best sets both budgets to zero, so the next time test throws. For example, after NewGame
        /// a score of 9950 beats 9000 and ends the search.
        /// </summary>
        public void CheckForEarlyBreak(int depth, int val) {
            // we don't use this for "go infinite" mode!
            if (FixedLimit == true) {
                return;
            }
            if (val < 9000 && val > -9000) {
                return;
            }

            if (val > BestMateScoreFoundThisMove) {
                BestMateScoreFoundThisMove = val;
                if (BestMateScoreFoundThisMove > BestMateScoreFoundLastMove) {
                    ms_to_search = 0;
                    max_ms_to_search = 0;
                }
            }
        }

    }

}
