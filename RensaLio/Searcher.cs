/*
 * Runs the UCI side of the engine. A position command is turned into a FEN setup plus played moves
 * on a chain of GameTree nodes that share one board, PV and hash table, and then the legal root
 * moves are generated. A go command starts iterative deepening on a background thread, using a
 * principal-variation search at the root in single-line or multi-PV form, and printing info lines
 * and a final bestmove. UCI_Position, which calls PrepareSearch, must run before UCI_Go. Option
 * changes reach this class as a subscriber and resize or clear the hash tables.
 */
using System;
using System.IO;
using System.Collections;
using System.Threading;

namespace RensaLio
{
    public class Searcher : IOptionsSubscriber
    {
        public static int MAX_DEPTH = 60;
        public static bool OwnBook = true;
        /// <summary>
        /// DisplayMultiPV and RootSearchMultiPV index MultiPVData up to MultiPV - 1, so MultiPV
        /// must stay within its 64 entries.
        /// </summary>
        public static int MultiPV = 1;
        public static bool UCI_ShowRefutations = false;

        public TimeManagement Time;
        public SearchStatistics Stats = null;

        public IHashTable HashTable;
        public PawnHashTable PawnHash;

        public IOptionsPublisher options;
        
        /// <summary>
        /// One node per ply, linked Previous/Next by the constructor. Root marks the node of the
        /// current position, and each played move advances it one node.
        /// </summary>
        public GameTree[] tree;
        /// <summary>
        /// Only the first root_moves_index entries are valid. The root searches reorder them so the
        /// best move found so far sits first.
        /// </summary>
        private int[] root_moves = new int[128];

        public ChessBoard Board;
        public PV pv;
        
        public HistoryCounters WhiteHistory;
        public HistoryCounters BlackHistory;

        private Thread t;

        public GameTree Trunk, Root;
        public int MovesOutOfBook = 0;

        private int root_moves_index;
        private int best_move;
        /// <summary>
        /// -20000 is the lowest score bound, the same value the root searches start alpha from.
        /// </summary>
        private int best_move_val = -20000;
        private int ponder_move = 0;

        private string _last_position;
        private string _last_go;

        /// <summary>
        /// Holds one multi-PV line's score and its formatted info text. Empty text means the line
        /// has not been filled since the last ClearMultiPVData.
        /// </summary>
        private class MultiPVDataEntry
        {
            public int score = -20000;
            public string pv = "";

            public void Clear()
            {
                score = -20000;
                pv = "";
            }

            public void ClearScore()
            {
                score = -20000;
            }
        }
        MultiPVDataEntry[] MultiPVData = new MultiPVDataEntry[64];

        /// <summary>
        /// Prints the lines in rank order. If one of the first MultiPV entries has no text yet,
        /// printing stops before it, so a later line is never shown without the lines above it.
        /// </summary>
        private void DisplayMultiPV()
        {
            for (int i = 0; i < MultiPV; i++)
            {
                if (MultiPVData[i].pv == null)
                    break;  // No more lines to print
                if (MultiPVData[i].pv.Length == 0)
                    return;  // Not done with current depth
                Console.WriteLine("info multipv {0} {1}", i + 1, MultiPVData[i].pv);
            }
        }
        private void ClearMultiPVData()
        {
            foreach (MultiPVDataEntry mpdi in MultiPVData)
                mpdi.Clear();
        }
        /// <summary>
        /// Resets only the scores, so text from the previous depth stays and can be printed for
        /// lines not yet searched again at the new depth.
        /// </summary>
        private void ClearMultiPVScores()
        {
            foreach (MultiPVDataEntry mpdi in MultiPVData)
                mpdi.ClearScore();
        }

        /// <summary>
        /// Subscribes to the publisher before the hash tables exist. The event handlers check for
        /// null, so events arriving in between are ignored. Every tree node is given the same
        /// board, PV and hash table, and tree[0] becomes Trunk, the node each new position is set
        /// up on.
        /// </summary>
        public Searcher(int size_of_tree, IOptionsPublisher o)
        {
            tree = new GameTree[size_of_tree];
			Board = new ChessBoard();
            Time = new TimeManagement(this);
			pv = new PV(128);
			WhiteHistory = new HistoryCounters();
			BlackHistory = new HistoryCounters();

            options = o;
            o.AddSubscriber(this);
            HashTable = new ClusterHash(options.GetHashSize());
            PawnHash = new PawnHashTable(options.GetPawnHashSize());
			if (options.GetGatherStatistics())
				Stats = new SearchStatistics();
			Board.PawnHash = PawnHash;

            for (int i = 0; i < size_of_tree; i++)
            {
                tree[i] = new GameTree();
                tree[i].Board = Board;
                tree[i].pv = pv;
                tree[i].HashTable = HashTable;
                tree[i].S = this;
                tree[i].TreeIndex = i;
            }
            // The first node has no Previous and the last has no Next.
            for (int i = 0; i < size_of_tree; i++)
            {
                if (i > 0)
                    tree[i].Previous = tree[i-1];
                if (i + 1 < size_of_tree)
                    tree[i].Next = tree[i+1];
            }
            Trunk = tree[0];

            for (int j = 0; j < MultiPVData.Length; j++)
                MultiPVData[j] = new MultiPVDataEntry();
        }

        public static int SkillReduction = 0;
        /// <summary>
        /// Setting 70 stores a reduction of 30. Any nonzero reduction makes Search and the root
        /// searches consult SkillLimit.
        /// </summary>
        public static int SkillPercentage
        {
            get
            {
                return 100 - SkillReduction;
            }
            set
            {
                // What we really want to set is the reduction:
                SkillReduction = 100 - value;
                // And we pass 'real' recommendation (percentage) to the resource SkillLimit class
                SkillLimit.SkillPercentage = value;
            }
        }
        /// <summary>
        /// Clears the board, resets Root to Trunk and fills in the FEN fields in order, XOR-ing
        /// side, castling and en passant terms into Trunk's Zobrist key. At least four
        /// space-separated fields are required; the move counters default to "0" and "1" when
        /// missing.
        /// </summary>
        public void SetPositionFromFEN(string fen)
        {
            Board.Clear();
            Root = Trunk;
            Root.Clear();

			string[] fen_parts = fen.Split(' ');
            handleFENPartPieces(fen_parts[0]);
            handleFENPartSideToMove(fen_parts[1]);
            handleFENPartCastleRights(fen_parts[2]);
            handleFENPartEnPassant(fen_parts[3]);
            handleFENPartHalfMoveCount((fen_parts.Length > 4) ? fen_parts[4] : "0");
            handleFENPartFullMoveCount((fen_parts.Length > 5) ? fen_parts[5] : "1");
        }

        /// <summary>
        /// FEN lists rank 8 first, so the first group starts at square 56 and the last at square 0.
        /// </summary>
        private void handleFENPartPieces(string fen)
        {
            string[] ranks = fen.Split('/');

            handleFENPartPiecesRank(ranks[0], 56);
            handleFENPartPiecesRank(ranks[1], 48);
            handleFENPartPiecesRank(ranks[2], 40);
            handleFENPartPiecesRank(ranks[3], 32);
            handleFENPartPiecesRank(ranks[4], 24);
            handleFENPartPiecesRank(ranks[5], 16);
            handleFENPartPiecesRank(ranks[6], 8);
            handleFENPartPiecesRank(ranks[7], 0);
        }
        /// <summary>
        /// offset starts at the rank's first square and each piece advances it by one; a digit
        /// skips that many empty squares. For "3k4" at offset 56, the 3 moves offset to 59, the
        /// black king (color 1, code 6) goes on 59, and the 4 moves offset to 64.
        /// </summary>
        private void handleFENPartPiecesRank(string rank, byte offset)
        {
            int rank_length = rank.Length;
            for (int file = 0; file < rank_length; file++)
            {
                switch (rank[file])
                {
                    case 'K':
                        Trunk.AddPieceToBoard(0, 6, offset++);
                        break;
                    case 'Q':
                        Trunk.AddPieceToBoard(0, 5, offset++);
                        break;
                    case 'R':
                        Trunk.AddPieceToBoard(0, 4, offset++);
                        break;
                    case 'B':
                        Trunk.AddPieceToBoard(0, 3, offset++);
                        break;
                    case 'N':
                        Trunk.AddPieceToBoard(0, 2, offset++);
                        break;
                    case 'P':
                        Trunk.AddPieceToBoard(0, 1, offset++);
                        break;
                    case 'k':
                        Trunk.AddPieceToBoard(1, 6, offset++);
                        break;
                    case 'q':
                        Trunk.AddPieceToBoard(1, 5, offset++);
                        break;
                    case 'r':
                        Trunk.AddPieceToBoard(1, 4, offset++);
                        break;
                    case 'b':
                        Trunk.AddPieceToBoard(1, 3, offset++);
                        break;
                    case 'n':
                        Trunk.AddPieceToBoard(1, 2, offset++);
                        break;
                    case 'p':
                        Trunk.AddPieceToBoard(1, 1, offset++);
                        break;
                    default:
                        offset += (byte)(rank[file] - '0');
                        break;
                }
            }
        }
        /// <summary>
        /// Only "w" flips the side-to-move Zobrist term; "b" leaves the key unchanged, and any
        /// other text changes nothing.
        /// </summary>
        private void handleFENPartSideToMove(string fen)
        {
            switch (fen)
            {
                case "w":
                    Trunk.SetWhiteToMove(true, WhiteHistory, BlackHistory);
					Trunk.ZobristKey = Trunk.ZobristKey ^ Zobrist.ZOBRIST_WHITE_TO_MOVE;
                    break;
                case "b":
					Trunk.SetWhiteToMove(false, WhiteHistory, BlackHistory);
                    break;
            }
        }
        /// <summary>
        /// Castling bits are K=1, Q=2, k=4, q=8, so "KQkq" gives 15 and "-" gives 0. The table
        /// entry is XOR-ed in even for 0.
        /// </summary>
        private void handleFENPartCastleRights(string fen)
        {
            byte castle_rights = 0;

            if (fen.IndexOf('K') != -1)
                castle_rights |= 1;
            if (fen.IndexOf('Q') != -1)
                castle_rights |= 2;
            if (fen.IndexOf('k') != -1)
                castle_rights |= 4;
            if (fen.IndexOf('q') != -1)
                castle_rights |= 8;

			Trunk.CastleRights = castle_rights;
			Trunk.ZobristKey ^= Zobrist.ZOBRIST_CASTLE_RIGHTS[castle_rights];
        }
        private void handleFENPartEnPassant(string fen)
        {
			switch (fen)
			{
				case "-":
					Trunk.EnPassant = (byte)Square._INVALID;
					break;
				case "a3":
					Trunk.EnPassant = (byte)Square.a3;
					break;
				case "b3":
					Trunk.EnPassant = (byte)Square.b3;
					break;
				case "c3":
					Trunk.EnPassant = (byte)Square.c3;
					break;
				case "d3":
					Trunk.EnPassant = (byte)Square.d3;
					break;
				case "e3":
					Trunk.EnPassant = (byte)Square.e3;
					break;
				case "f3":
					Trunk.EnPassant = (byte)Square.f3;
					break;
				case "g3":
					Trunk.EnPassant = (byte)Square.g3;
					break;
				case "h3":
					Trunk.EnPassant = (byte)Square.h3;
					break;
				case "a6":
					Trunk.EnPassant = (byte)Square.a6;
					break;
				case "b6":
					Trunk.EnPassant = (byte)Square.b6;
					break;
				case "c6":
					Trunk.EnPassant = (byte)Square.c6;
					break;
				case "d6":
					Trunk.EnPassant = (byte)Square.d6;
					break;
				case "e6":
					Trunk.EnPassant = (byte)Square.e6;
					break;
				case "f6":
					Trunk.EnPassant = (byte)Square.f6;
					break;
				case "g6":
					Trunk.EnPassant = (byte)Square.g6;
					break;
				case "h6":
					Trunk.EnPassant = (byte)Square.h6;
					break;
			}
			// An en passant term enters the key only for a real target square.
			if (Trunk.EnPassant != (int)Square._INVALID)
				Trunk.ZobristKey = Trunk.ZobristKey ^ Zobrist.ZOBRIST_ENPASSANT[Trunk.EnPassant];
        }
        /// <summary>
        /// Int32.Parse throws FormatException on non-numeric text.
        /// </summary>
        private void handleFENPartHalfMoveCount(string fen)
        {
			Trunk.HalfMoveCount = Int32.Parse(fen);
        }
        private void handleFENPartFullMoveCount(string fen)
        {
            Trunk.FullMoveCount = Int32.Parse(fen);
        }
        public void SetStartPosition()
        {
            SetPositionFromFEN("rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq - 0 1");
        }
        public void PerformMoves(string moves)
        {
            if (moves == null) return;
            string[] individual_moves = moves.Split(' ');
            foreach (string args in individual_moves)
                PerformMove(args);
        }
        /// <summary>
        /// Converts UCI text to the packed move, makes it on Root and steps Root to the next node.
        /// Moves played this way use up tree nodes below Root that the search would otherwise use.
        /// </summary>
        public int PerformMove(string m)
        {
            int move = Board.MoveFromUCIformat(m);
            Root.MakeMove(move, true);
            Root = Root.Next;
            return move;
        }
        public void MakeMove(int move)
        {
            Root.MakeMove(move, true);
            Root = Root.Next;
        }
        /// <summary>
        /// Steps back first so the move is undone on the node it was made from, mirroring MakeMove.
        /// </summary>
        public void UnmakeMove(int move)
        {
            Root = Root.Previous;
            Root.UnmakeMove(move);
        }
        /// <summary>
        /// Elapsed time comes from Environment.TickCount in milliseconds; a zero interval leaves
        /// nps at 0 rather than dividing. For example, 1,000,000 nodes in 500 ms give 2,000,000
        /// nps.
        /// </summary>
        public void Perft(int depth)
        {
            int start_time = Environment.TickCount;
            long count = 0;
            long illegal_moves = 0;
            Root.Perft(depth, ref count, ref illegal_moves);
            int used_time = Environment.TickCount - start_time;
            long nps = 0;
            if (used_time != 0)
                nps = (count * 1000) / used_time;
            Console.WriteLine("Perft {0} - {1} ( {2} ms {3} nps ) ( {4} illegal moves tried )", depth, count, used_time, nps, illegal_moves);
        }
        public void Divide(int depth)
        {
            int start_time = Environment.TickCount;
            long count = 0;
            long illegal_moves = 0;
            Root.Divide(depth, ref count, ref illegal_moves);
            int used_time = Environment.TickCount - start_time;
            long nps = 0;
            if (used_time != 0)
                nps = (count * 1000) / used_time;
            Console.WriteLine("Divide {0} - {1} ( {2} ms {3} nps ) ( {4} illegal moves tried )", depth, count, used_time, nps, illegal_moves);
        }
        public void Book()
        {
            ArrayList bookinfo = OpeningBook.bookInfo(Root.ZobristKey); 
            if (bookinfo.Count > 0)
            {
                foreach (OpeningBookEntry obe in bookinfo)
                {
                    // Computed as Points * 50 / Games, so 30 points over 20 games gives 75.
                    int win_percentage = (obe.Points * 50) / obe.Games;
                    Console.WriteLine(String.Format("Move {0}\tGames {1,5}\tPoints {2,5} Win %{3,3}", Move.ToString(obe.Move), obe.Games, obe.Points, win_percentage));
                }
            }
            else
                Console.WriteLine("No book moves found.");
        }
        public static void UCI_uci()
        {
            Console.WriteLine("id name Renriro2 v0.09");
            Console.WriteLine("id author Example Author");
        }
        /// <summary>
        /// Keeps the raw command for the error log. For "position startpos moves e2e4 e7e5",
        /// moves_substring becomes "e2e4 e7e5" and command becomes "position startpos"; without
        /// "startpos", everything after " fen " is taken as the FEN. The root move list is built
        /// only after the moves are played, and the hash age and history counters are updated on
        /// every position command.
        /// </summary>
        public void UCI_Position(string command)
        {
            _last_position = command;
            string moves_substring = null;
            if (command.IndexOf(" moves ") != -1)
            {
                moves_substring = command.Substring(command.IndexOf(" moves ") + " moves ".Length);
                command = command.Substring(0, command.Length - moves_substring.Length - " moves ".Length); // Remove the moves part
            }

            if (command.IndexOf("startpos") != -1)
                SetStartPosition();
            else
            {
                command = command.Substring(command.IndexOf(" fen ") + " fen ".Length); // Now only the fen substring is left
                SetPositionFromFEN(command);
            }
            PerformMoves(moves_substring);

			PrepareSearch();

			HashTable.NewSearch();
			WhiteHistory.Reduce();
			BlackHistory.Reduce();
		}
        /// <summary>
        /// Returns at once; the search runs on its own thread and prints bestmove itself.
        /// </summary>
        public void UCI_Go(string command)
        {
            _last_go = command;
            Time.HandleUciGoString(command);
			if (MultiPV > 1)
				ClearMultiPVData();
            t = new Thread(new ThreadStart(Search));
            t.Start();
        }
        /// <summary>
        /// Setting NextTimeCheck to 0 and clearing the flags lets the search notice the stop.
        /// Clearing Pondering also releases the wait loop in Search's finally block. Join makes
        /// this call return only after bestmove has been printed.
        /// </summary>
        public void UCI_Stop()
        {
            Time.NextTimeCheck = 0;
			Time.Pondering = false;
			Time.Go = false;
            // Wait for thread to end
            if (t != null)
                t.Join();
        }
        public void UCI_PonderHit()
        {
            Time.PonderHit();
        }
        public void UCI_ucinewgame()
        {
            HashTable.Clear();
            PawnHash.Clear();
            WhiteHistory.Clear();
            BlackHistory.Clear();
            Time.NewGame();
            MovesOutOfBook = 0;
        }
		/// <summary>
		/// The book is probed only when OwnBook is set, fewer than four probes in a row have
		/// missed, and the search is neither pondering nor infinite. A hit prints bestmove and
		/// returns before the try block, so the finally output is skipped. MovesOutOfBook counts
		/// consecutive misses; after four misses probing stops until a hit or ucinewgame resets it.
		/// </summary>
		public void Search()
		{
			if (Stats != null) Stats.Clear();
			if (OwnBook && MovesOutOfBook <= 3 && !Time.Pondering && !Time.Infinite)
			{
				int book_move = OpeningBook.bookMove(Root.ZobristKey);
				if (SkillReduction != 0 && SkillLimit.ReduceOpeningBookLookups())
					book_move = 0;
				if (book_move != 0)
				{
					MovesOutOfBook = 0;
					Console.WriteLine("bestmove {0}", Move.ToString(book_move));
					return;
				}
				else
					MovesOutOfBook++;
			}
        	try
			{
				// Iterative deepening: each depth runs a full root search, and the root moves it
				// reorders feed the next depth.
				for (int depth = 1; depth <= Time.DepthLimit; depth++)
				{
					if (MultiPV == 1)
						RootSearch(depth);
					else
						RootSearchMultiPV(depth);
					if (Stats != null) Stats.NodesSearched(depth, Time.Nodes);

					Time.CheckForEarlyBreak(depth, best_move_val);
					// Stops past depth 30 once the half-move clock has reached 98.
					if (depth >= 30 && Root.HalfMoveCount >= 98) break; // Draw by 50 move rule
				}
			}
			catch (RenriroException)
			{
				// Nothing to do - we just stop and output result
			}
			catch (Exception e)
			{
				// Any other exception is appended to a log file together with the last position
				// and go commands; the finally block still prints a bestmove.
				using (StreamWriter streamWriter = new StreamWriter("Renriro2Error.log", true))
				{
					streamWriter.WriteLine(_last_position);
					streamWriter.WriteLine(_last_go);
					streamWriter.WriteLine(e.Message);
					streamWriter.WriteLine(e.StackTrace);
					streamWriter.Flush();
					streamWriter.Close();
				}
			}
			finally
			{
				// Holds bestmove back while pondering, until ponderhit or stop clears the flag.
				while (Time.Pondering)
					Thread.Sleep(10);
				if (Stats != null)
				{
					Stats.DumpStatistics();
					WhiteHistory.DumpStatistics();
					BlackHistory.DumpStatistics();
				}
				Time.NPSReport();
				// With pondering enabled and a ponder move known, best_move and ponder_move are
				// printed; otherwise the best move is taken from the PV.
				if (options.GetPonder() && ponder_move != 0)
					Console.WriteLine("bestmove {0} ponder {1}", Move.ToString(best_move), Move.ToString(ponder_move));
				else
					Console.WriteLine("bestmove {0}", Move.ToString(pv.GetBestMove()));
			}
		}
        /// <summary>
        /// Principal-variation search at the root. The first move gets the full window (-20000,
        /// -alpha); every later move gets a null window (-alpha - 1, -alpha) and is searched again
        /// with the full window only if it beats alpha by a non-terminal score. OkToStop is true
        /// only until the first move of this depth returns a score.
        /// </summary>
        public void RootSearch(int depth)
        {
            pv.Clear();
            GameTree.SelDepth = 0;
            Time.OkToStop = true;
            int alpha = -20000;
            int score;

            // The depth also serves as the extension limit, lowered by SkillLimit when skill is
            // reduced.
            int ext = depth;
            if (SkillReduction != 0)
                ext = SkillLimit.ReduceExtentions(ext);
            for (int i = 0; i < root_moves_index; i++)
            {
                // From depth 8, each root move is announced and the clock is checked before it is
                // searched.
                if (depth >= 8)
                {
                    Console.WriteLine("info currmove {0} currmovenumber {1}", Move.ToString(root_moves[i]), i + 1);
                    Time.IsTimeUpTimeCheckOnly();
                }

                Root.MakeMove(root_moves[i], true);
                if (i == 0)
                {
                    score = -Root.Next.AlphaBeta(depth - 1, ext, -20000, -alpha);
                    Time.OkToStop = false;
                }
                else
                {
                    score = -Root.Next.AlphaBeta(depth - 1, ext, -alpha - 1, -alpha);
                    if (score > alpha && score < 20000)
                        score = -Root.Next.AlphaBeta(depth - 1, ext, -20000, -alpha);
                }
                Root.UnmakeMove(root_moves[i]);

                // A new best move updates the PV at ply 0, prints an info line and moves to the
                // front. If index 3 wins, entries 0–2 shift to 1–3 and the move goes to 0.
                if (score > alpha)
                {
                    alpha = score;
                    best_move = root_moves[i];
                    best_move_val = score;
                    pv.UpdatePV(best_move, 0);

		            Time.NPSReport();
                    Console.WriteLine("info depth {0} seldepth {1} score {2} pv{3}", depth, GameTree.SelDepth, getScore(score), pv.GetPV(score));
                    ponder_move = pv.GetPonderMove();

                    if (i > 0)
                    {
                        // Prioritize best move from last search
                        for (int j = i; j > 0; j--)
                            root_moves[j] = root_moves[j - 1];
                        root_moves[0] = best_move;
                    }
                    
                    if (UCI_ShowRefutations && depth >= 8)
                        Console.WriteLine("info refutation {0}", Move.ToString(best_move));
                }
                else if (UCI_ShowRefutations && depth >= 8 && Root.Next.move != 0)
                    Console.WriteLine("info refutation {0} {1}", Move.ToString(Root.move), Move.ToString(Root.Next.move));
            }
            Console.WriteLine("info depth {0} seldepth {1}", depth, GameTree.SelDepth);
        }
        
        /// <summary>
        /// The first MultiPV moves get full windows. After that, alpha is the score of the weakest
        /// kept line, so a later move must beat that line to enter. Until MultiPV lines hold
        /// scores, the last entry still holds -20000 and alpha stays at that floor.
        /// </summary>
        public void RootSearchMultiPV(int depth)
		{
			pv.Clear();
			ClearMultiPVScores();
			GameTree.SelDepth = 0;
			Time.OkToStop = true;
			int alpha = -20000;
			int score;

			int ext = depth;
			if (SkillReduction != 0)
				ext = SkillLimit.ReduceExtentions(ext);
			for (int i = 0; i < root_moves_index; i++)
			{
				if (depth >= 8)
					Console.WriteLine("info currmove {0} currmovenumber {1}", Move.ToString(root_moves[i]), i + 1);

				Root.MakeMove(root_moves[i], true);
				if (i < MultiPV)
				{
					score = -Root.Next.AlphaBeta(depth - 1, ext, -20000, -alpha);
					Time.OkToStop = false;
				}
				else
				{
					score = -Root.Next.AlphaBeta(depth - 1, ext, -alpha - 1, -alpha);
					if (score > alpha && score < 20000)
						score = -Root.Next.AlphaBeta(depth - 1, ext, -20000, -alpha);
				}
				Root.UnmakeMove(root_moves[i]);

				if (score > alpha)
				{
					pv.UpdatePV(root_moves[i], 0);

					// The line is stored at index i, the same index as its move in root_moves.
					MultiPVData[i].score = score;
					MultiPVData[i].pv = String.Format("depth {0} seldepth {1} score {2} pv{3}", depth, GameTree.SelDepth, getScore(score), pv.GetPV(score));

					Time.NPSReport();

					// Needed to output PV in correct order and to set the correct alpha value
					for (int j = i; j > 0; j--)
					{
						// Insertion step that keeps MultiPVData and root_moves aligned and sorted
						// by descending score. With MultiPV 2 and scores [30, 10], a move at index
						// 2 scoring 20 swaps with 10, stops below 30, gives [30, 20, 10] and sets
						// alpha to 20.
						if (MultiPVData[j].score <= MultiPVData[j - 1].score)
							break;
						MultiPVDataEntry mpdi = MultiPVData[j - 1];
						MultiPVData[j - 1] = MultiPVData[j];
						MultiPVData[j] = mpdi;
						int rm = root_moves[j - 1];
						root_moves[j - 1] = root_moves[j];
						root_moves[j] = rm;
					}

					DisplayMultiPV();

					best_move = root_moves[0];
					ponder_move = pv.GetPonderMove();
					best_move_val = MultiPVData[0].score;
					alpha = MultiPVData[MultiPV - 1].score;
				}
			}
			Console.WriteLine("info depth {0} seldepth {1}", depth, GameTree.SelDepth);
		}
        /// <summary>
        /// Scores above 9000 or below -9000 are reported as mate distances in moves. For example,
        /// 9995 gives (10000 - 9995) / 2 = 2, printed "mate 2", and -9996 gives (9999 - 9996) / 2 =
        /// 1, printed "mate -1".
        /// </summary>
        private static string getScore(int score)
        {
            if (score > 9000)
                return "mate " + ((10000 - score) / 2);
            else if (score < -9000)
                return "mate -" + ((9999 + score) / 2);
            return "cp " + score;
        }
        /// <summary>
        /// Walks back two nodes at a time, so only positions with the same side to move are
        /// compared, looking at most half_move_count plies back and never before tree[0]. Below 4
        /// plies no repetition can occur. At 100 or more the result is a draw, except exactly 100
        /// when the position is mate. Within 4 plies of the root, where game history is involved,
        /// two earlier matches are needed; deeper in the search one match is enough.
        /// </summary>
        public bool RepetitionDetection(int index)
        {
            int half_move_count = tree[index].HalfMoveCount;
            if (half_move_count < 4)
                return false;

            // True for every count above 100; at exactly 100, true unless IsMate holds.
            if (half_move_count >= 100)
                return half_move_count != 100 || !tree[index].IsMate();

            if (tree[index].Ply < 4)
            {
                if (half_move_count < 8)
                    return false;
                // Example: with half_move_count 8 and the key matching at index - 4 and index - 8,
                // the second match returns true.
                bool found_once_before = false;
                for (int i = 2; i <= half_move_count; i += 2)
                {
                    if (index - i < 0)
                        break;
                    if (tree[index - i].ZobristKey == tree[index].ZobristKey)
                    {
                        if (found_once_before)
                            return true;
                        found_once_before = true;
                    }
                }
                return false;
            }

            if (half_move_count < 4)
                return false;

            // Ply >= 4
            for (int i = 2; i <= half_move_count; i += 2)
            {
                if (index - i < 0)
                    break;

                if (tree[index - i].ZobristKey == tree[index].ZobristKey)
                    return true;
            }
            return false;
        }
        public void PrepareSearch()
        {
            // Ply counts from the current position, so it is reset before the root moves are
            // generated.
            Root.Ply = 0;
            FindLegalMovesInRoot();
        }
        /// <summary>
        /// Keeps, in their current order, the root moves whose UCI text appears anywhere in the
        /// argument. It filters the list built by FindLegalMovesInRoot.
        /// </summary>
        public void SearchMoves(string moves)
        {
            int m = 0;
            for (int i = 0; i < root_moves_index; i++)
            {
                if (moves.IndexOf(Move.ToString(root_moves[i])) != -1)
                    root_moves[m++] = root_moves[i];
            }

            // Fewer root moves - update this value
            root_moves_index = m;
        }
        /// <summary>
        /// Runs the move generator from its hash-move stage. MakeMove with false reports legality,
        /// and every move is unmade, legal or not. A single legal move is reported to time
        /// management. best_move is seeded with the first legal move so a bestmove can be printed
        /// even if the search ends early.
        /// </summary>
        private void FindLegalMovesInRoot()
        {
            root_moves_index = 0;
            Root.ClearPruneVariables();
            Root.HashMove = Root.HashTable.GetBestMove(Root.ZobristKey);
            Root.move_generator_state = MoveGeneratorState.HASH_MOVE;
            int next_move = 0;
            while ((next_move = Root.NextMove()) != 0)
            {
                if (Root.MakeMove(next_move, false))
                    root_moves[root_moves_index++] = next_move;
                Root.UnmakeMove(next_move);
            }
            if (root_moves_index == 1)
                Time.OnlyOneLegalMove();
                
            best_move = root_moves[0]; // Set to some legal move - just in case
            ponder_move = 0;
        }
        /// <summary>
        /// Enumerates the same legal moves but collects their UCI text and the resulting EPD
        /// instead. It also resets root_moves_index to 0, emptying the root move list until
        /// PrepareSearch runs again.
        /// </summary>
        public void CRAAAPFindLegalMoves(ArrayList moves, ArrayList epds)
        {
            root_moves_index = 0;
            Root.ClearPruneVariables();
            Root.HashMove = Root.HashTable.GetBestMove(Root.ZobristKey);
            Root.move_generator_state = MoveGeneratorState.HASH_MOVE;
            int next_move = 0;
            while ((next_move = Root.NextMove()) != 0)
            {
                if (Root.MakeMove(next_move, false))
                {
                    moves.Add(Move.ToString(next_move));
                    epds.Add(Root.Next.ToEpd());
                }
                Root.UnmakeMove(next_move);
            }
        }
        /// <summary>
        /// Replaces the current position: sets the FEN, plays one move and returns the EPD of the
        /// new Root.
        /// </summary>
        public string CRAAAPFindFenAfterMove(string fen, string move)
        {
            SetPositionFromFEN(fen);
            PerformMove(move);
            return Root.ToEpd();
        }

        //  Event handlers
        #region Event handlers
        public void OnHashSizeChanged(int size)
        {
            // The null checks cover notifications that arrive during construction, before the
            // tables are assigned.
            if (HashTable != null)
                HashTable.ResizeMB(size);
        }
        public void OnPawnHashSizeChanged(int size)
        {
            if (PawnHash != null)
                PawnHash.ResizeMB(size);
        }
        public void OnClearHash()
        {
            if (HashTable != null)
                HashTable.Clear();
        }
        public void OnClearPawnHash()
        {
            if (PawnHash != null)
                PawnHash.Clear();
        }
        /// <summary>
        /// Turning statistics on keeps any existing collector; turning them off discards it, and
        /// Search then skips all statistics calls.
        /// </summary>
        public void OnGatherStatisticsChanged(bool gather)
        {
            if (gather)
            {
                if (Stats == null)
                    Stats = new SearchStatistics();
                Console.WriteLine("info string Statistics is ON");
            }
            else
            {
                Stats = null;
                Console.WriteLine("info string Statistics is OFF");
            }
        }
        #endregion
    }
}
