/*
 * Represents one ply of search. Each node keeps the state that moves change (key, castle rights,
 * en passant square, clocks, side to move) and its own move buffers, while all nodes linked by
 * Previous and Next share one ChessBoard. MakeMove plays a move on that board and writes the
 * child's state into Next; UnmakeMove takes it back, so calls must pair up in stack order.
 * NextMove hands out moves in stages set by move_generator_state, ordering captures by SEE and
 * quiet moves by history, with separate paths for evasion and quiescence.
 */
using System;
using System.Numerics;
using System.Text;

namespace RensaLio
{
    /// <summary>
    /// A node of the game tree: the state of one position (key, castle rights, en passant,
    /// counters, side to move) and its moves. All nodes share one ChessBoard; MakeMove fills Next.
    /// </summary>
    public partial class GameTree
    {
        public const int NULL_MOVE = 1 << 12; // from == to: printed "0000"

        public ChessBoard Board;
        public PV pv;
        public IHashTable HashTable;
        public Searcher S;
        public int TreeIndex;
        public GameTree Previous, Next;

        public UInt64 ZobristKey;
        /// <summary>
        /// Bit 1 is white king side, 2 white queen side, 4 black king side and 8 black queen side,
        /// as ToEpd and IsCastlingPossible read them.
        /// </summary>
        public byte CastleRights;
        /// <summary>
        /// The square a capturing pawn moves to; MakeMove sets it only after a double pawn step,
        /// and it is Square._INVALID otherwise.
        /// </summary>
        public byte EnPassant = (byte)Square._INVALID;
        public int HalfMoveCount;
        public int FullMoveCount;
        public bool WTM;
        public int Ply;

        public int move;
        public int HashMove;
        public MoveGeneratorState move_generator_state;
        public static int SelDepth;

        public HistoryCounters History, OppHistory;
        private int Killer1, Killer2;

        /// <summary>
        /// Each node has its own buffers, so a parent's remaining moves survive while children
        /// search; GenerateStage overwrites them stage by stage.
        /// </summary>
        private readonly int[] moves = new int[256];
        private readonly int[] scores = new int[256];
        private int move_count, move_index;
        /// <summary>
        /// Captures with negative SEE are held back from the winning-capture stage and handed out,
        /// in picked order, after the quiet moves.
        /// </summary>
        private readonly int[] losing = new int[256];
        private readonly int[] see_gain = new int[32];
        private int losing_count, losing_index;
        private ulong checkers;
        /// <summary>
        /// When set, quiescence goes on after its captures to quiet moves that give direct check.
        /// </summary>
        private bool q_checks;

        // castle rights kept when a move starts or ends on the square
        private static readonly byte[] CastleMask = new byte[64];

        static GameTree()
        {
            for (int sq = 0; sq < 64; sq++)
                CastleMask[sq] = 15;
            // Example: a move from or to a1 clears bit 2 (white queen side), and a move from e1
            // clears bits 1 and 2.
            CastleMask[(int)Square.a1] = 15 - 2;
            CastleMask[(int)Square.e1] = 15 - 3;
            CastleMask[(int)Square.h1] = 15 - 1;
            CastleMask[(int)Square.a8] = 15 - 8;
            CastleMask[(int)Square.e8] = 15 - 12;
            CastleMask[(int)Square.h8] = 15 - 4;
        }

        public void Clear()
        {
            ZobristKey = 0;
            CastleRights = 0;
            EnPassant = (byte)Square._INVALID;
            HalfMoveCount = 0;
            FullMoveCount = 1;
            Ply = 0;
            move = 0;
            HashMove = 0;
            // Killers and move lists are reset too, so no stale moves carry over to a new
            // position.
            ClearPruneVariables();
            pv.Reset();
        }

        public void ClearPruneVariables()
        {
            Killer1 = Killer2 = 0;
            move_count = move_index = losing_count = losing_index = 0;
        }

        /// <summary>
        /// Used in set-up, it keeps ZobristKey in step with the board's PieceKey while a position
        /// is built piece by piece.
        /// </summary>
        public void AddPieceToBoard(int color, int piece, int square)
        {
            Board.Add(color, piece, square);
            ZobristKey ^= Zobrist.ZOBRIST[color][piece][square];
        }

        /// <summary>
        /// History always belongs to the side to move; MakeMove swaps the pair for Next.
        /// </summary>
        public void SetWhiteToMove(bool white_to_move, HistoryCounters white, HistoryCounters black)
        {
            WTM = white_to_move;
            History = WTM ? white : black;
            OppHistory = WTM ? black : white;
        }

        private int Us
        {
            get { return WTM ? 0 : 1; }
        }

        public bool InCheck()
        {
            return Board.IsAttacked(Board.King[Us], Us ^ 1);
        }

        // The enemy men that give check.
        private ulong Checkers()
        {
            // AttacksTo returns attackers of both colours, so the mask keeps only the enemy's.
            return Board.AttacksTo(Board.King[Us], Board.All) & Board.Occupied[Us ^ 1];
        }

        /// <summary>
        /// Plays the move on the board and fills Next. Returns false when the mover's king is
        /// left in check or castles out of or through check (unless known_legal); the move
        /// stays on the board either way, for UnmakeMove.
        /// </summary>
        public bool MakeMove(int m, bool known_legal)
        {
            move = m;
            int from = Move.From(m), to = Move.To(m), piece = Move.Piece(m);
            int captured = Move.Captured(m), promotion = Move.Promotion(m);
            int us = Us, them = us ^ 1;
            bool legal = true;
            // The child's state is rebuilt from this node's, so Next must already be linked.
            GameTree n = Next;
            n.CastleRights = CastleRights;
            n.EnPassant = (byte)Square._INVALID;
            n.HalfMoveCount = HalfMoveCount + 1;
            n.FullMoveCount = FullMoveCount + (WTM ? 0 : 1);
            n.WTM = !WTM;
            n.Ply = Ply + 1;
            n.History = OppHistory;
            n.OppHistory = History;
            if (from == to)
                n.HalfMoveCount = 0; // no repetition across a null move
            else
            {
                // A king move of two squares is castling, which also moves the rook.
                if (piece == 6 && (to - from == 2 || from - to == 2))
                {
                    if (!known_legal)
                        legal = !Board.IsAttacked(from, them) && !Board.IsAttacked((from + to) / 2, them);
                    // On the white king side, e1 (4) to g1 (6) moves the rook from h1 (7) to f1
                    // (5); on the queen side, to c1 (2), the rook goes from a1 (0) to d1 (3).
                    Board.Remove(us, 4, to > from ? from + 3 : from - 4);
                    Board.Add(us, 4, (from + to) / 2);
                }
                if (captured != 0)
                {
                    // The en passant victim stands on the mover's start rank and the target's
                    // file: e5 (36) taking on d6 (43) removes the pawn on 32 | 3 = 35, which is
                    // d5.
                    Board.Remove(them, captured, Move.EnPassant(m) != 0 ? (from & 56) | (to & 7) : to);
                    n.HalfMoveCount = 0;
                }
                Board.Remove(us, piece, from);
                // A promoting pawn leaves as a pawn and lands as the promoted piece.
                Board.Add(us, promotion != 0 ? promotion : piece, to);
                if (piece == 1)
                {
                    n.HalfMoveCount = 0;
                    if (to - from == 16 || from - to == 16)
                        n.EnPassant = (byte)((from + to) / 2);
                }
                // Moving from or onto a king or rook home square removes the matching rights,
                // which also covers a rook captured at home.
                n.CastleRights &= (byte)(CastleMask[from] & CastleMask[to]);
            }
            // The key is rebuilt from the board's PieceKey, not updated from this node's key, so
            // it depends only on the resulting position and state.
            n.ZobristKey = Board.PieceKey ^ Zobrist.ZOBRIST_CASTLE_RIGHTS[n.CastleRights];
            if (n.WTM)
                n.ZobristKey ^= Zobrist.ZOBRIST_WHITE_TO_MOVE;
            if (n.EnPassant != (int)Square._INVALID)
                n.ZobristKey ^= Zobrist.ZOBRIST_ENPASSANT[n.EnPassant];
            // The caller must call UnmakeMove even when this returns false, as Perft does.
            return known_legal || (legal && !Board.IsAttacked(Board.King[us], them));
        }

        /// <summary>
        /// Us still names the mover, since only Next's side to move changed. It undoes MakeMove's
        /// steps on the shared board, and a null move leaves nothing to undo.
        /// </summary>
        public void UnmakeMove(int m)
        {
            int from = Move.From(m), to = Move.To(m), piece = Move.Piece(m);
            if (from == to)
                return;
            int captured = Move.Captured(m), promotion = Move.Promotion(m);
            int us = Us, them = us ^ 1;
            Board.Remove(us, promotion != 0 ? promotion : piece, to);
            Board.Add(us, piece, from);
            if (captured != 0)
                Board.Add(them, captured, Move.EnPassant(m) != 0 ? (from & 56) | (to & 7) : to);
            if (piece == 6 && (to - from == 2 || from - to == 2))
            {
                Board.Remove(us, 4, (from + to) / 2);
                Board.Add(us, 4, to > from ? from + 3 : from - 4);
            }
        }

        /// <summary>Whether the move (a hash move or killer) can be played in this position, its own king's safety aside.</summary>
        public bool IsPseudoLegal(int m)
        {
            int from = Move.From(m), to = Move.To(m), piece = Move.Piece(m);
            int captured = Move.Captured(m), promotion = Move.Promotion(m);
            int us = Us, them = us ^ 1;
            // Zero, which Clear and Q_START put in the hash slot, is never accepted. The move must
            // also start on a man of the mover's colour and of the stated type.
            if (m == 0 || from == to || Board.Piece[from] != piece || Board.Color[from] != us)
                return false;
            if (Move.EnPassant(m) != 0)
                return piece == 1 && to == EnPassant && captured == 1 && promotion == 0
                    && (BitBoard.UNHINDERED_PAWN_CAPTURES[us][from] & BitBoard.SQUARES_ULONG[to]) != 0;
            // A capture needs the stated enemy piece on the target; a quiet move needs an empty
            // target.
            if (captured != 0 ? Board.Piece[to] != captured || Board.Color[to] != them : Board.Piece[to] != 0)
                return false;
            if (piece == 1)
            {
                int step = us == 0 ? 8 : -8;
                // A pawn move promotes exactly when it reaches the last rank for its colour.
                if ((promotion != 0) != ((to >> 3) == (us == 0 ? 7 : 0)))
                    return false;
                if (captured != 0)
                    return (BitBoard.UNHINDERED_PAWN_CAPTURES[us][from] & BitBoard.SQUARES_ULONG[to]) != 0;
                // This accepts a single push, or a double push from the start rank over an empty
                // middle square; the target was already found empty above.
                return to == from + step
                    || (to == from + 2 * step && (from >> 3) == (us == 0 ? 1 : 6) && Board.Piece[from + step] == 0);
            }
            if (promotion != 0)
                return false;
            if (piece == 6 && (to - from == 2 || from - to == 2))
                return IsCastlingPossible(us, to > from);
            // Other pieces must reach the target with the current occupancy, so a slider blocked
            // on the way fails.
            return (ChessBoard.Attacks(piece, from, Board.All) & BitBoard.SQUARES_ULONG[to]) != 0;
        }

        private bool IsCastlingPossible(int us, bool king_side)
        {
            int king = us == 0 ? 4 : 60;
            int rook = king_side ? king + 3 : king - 4;
            int right = (king_side ? 1 : 2) << (2 * us);
            // Castling needs the right bit, king and rook on their home squares and empty squares
            // between them, such as b1, c1 and d1 from PATH[4][0] for white queen side. MakeMove
            // checks attacks on the king's path.
            return (CastleRights & right) != 0 && Board.King[us] == king && Board.Piece[rook] == 4
                && Board.Color[rook] == us && (BitBoard.PATH[king][rook] & Board.All) == 0;
        }

        private void AddMove(int from, int to, int piece, int captured, int promotion)
        {
            int m = Move.SetTo(Move.SetFrom(0, (byte)from), (byte)to);
            m = Move.SetPromotion(Move.SetCaptured(Move.SetPiece(m, (byte)piece), (byte)captured), (byte)promotion);
            moves[move_count++] = m;
        }

        private void AddPawnMove(int from, int to, int captured, bool promotes)
        {
            if (promotes)
                for (int promotion = 5; promotion >= 2; promotion--)
                    AddMove(from, to, 1, captured, promotion);
            else
                AddMove(from, to, 1, captured, 0);
        }

        /// <summary>
        /// Appends the pseudo-legal moves of the side to move: tactical ones (captures and promotions)
        /// and/or quiet ones. Moves of other pieces than the king must end on mask; castling only
        /// comes with a full mask.
        /// </summary>
        private void Generate(bool tactical, bool quiet, ulong mask, bool king)
        {
            int us = Us, them = us ^ 1;
            ulong all = Board.All, enemy = Board.Occupied[them];
            // Tactical targets are enemy men and quiet targets are empty squares.
            ulong targets = (tactical ? enemy : 0) | (quiet ? ~all : 0);
            for (int piece = 2; piece <= (king ? 6 : 5); piece++)
            {
                for (ulong bits = Board.Pieces[us][piece]; bits != 0; bits &= bits - 1)
                {
                    int from = 63 - BitOperations.TrailingZeroCount(bits);
                    // King moves ignore mask, so in double check, where the evasion stage passes
                    // mask 0, only the king moves.
                    ulong to_bits = ChessBoard.Attacks(piece, from, all) & targets & (piece == 6 ? ~0UL : mask);
                    for (; to_bits != 0; to_bits &= to_bits - 1)
                    {
                        int to = 63 - BitOperations.TrailingZeroCount(to_bits);
                        AddMove(from, to, piece, Board.Piece[to], 0);
                    }
                }
            }
            int step = us == 0 ? 8 : -8;
            for (ulong bits = Board.Pieces[us][1]; bits != 0; bits &= bits - 1)
            {
                int from = 63 - BitOperations.TrailingZeroCount(bits), to = from + step;
                bool promotes = (to >> 3) == (us == 0 ? 7 : 0);
                // Pushes onto the last rank are tactical and the rest quiet; the double push sits
                // in the same branch because it never promotes.
                if (Board.Piece[to] == 0 && (promotes ? tactical : quiet))
                {
                    if ((mask & BitBoard.SQUARES_ULONG[to]) != 0)
                        AddPawnMove(from, to, 0, promotes);
                    if ((from >> 3) == (us == 0 ? 1 : 6) && Board.Piece[to + step] == 0 && (mask & BitBoard.SQUARES_ULONG[to + step]) != 0)
                        AddMove(from, to + step, 1, 0, 0);
                }
                if (!tactical)
                    continue;
                ulong captures = BitBoard.UNHINDERED_PAWN_CAPTURES[us][from];
                for (ulong c = captures & enemy & mask; c != 0; c &= c - 1)
                {
                    to = 63 - BitOperations.TrailingZeroCount(c);
                    AddPawnMove(from, to, Board.Piece[to], promotes);
                }
                // The mask also accepts the square of the pawn to be taken, EnPassant - step. In
                // check from a pawn that just played d7-d5, mask holds d5 (35) while the capture
                // lands on d6 (43), and 43 - 8 = 35.
                if (EnPassant != (int)Square._INVALID && (captures & BitBoard.SQUARES_ULONG[EnPassant]) != 0
                    && (mask & (BitBoard.SQUARES_ULONG[EnPassant] | BitBoard.SQUARES_ULONG[EnPassant - step])) != 0)
                {
                    AddMove(from, EnPassant, 1, 1, 0);
                    moves[move_count - 1] = Move.SetEnPassant(moves[move_count - 1], 1);
                }
            }
            // Castling comes only in full generations, never in the masked evasion stages.
            if (quiet && king && mask == ~0UL)
            {
                int from = us == 0 ? 4 : 60;
                if (IsCastlingPossible(us, true))
                    AddMove(from, from + 2, 6, 0, 0);
                if (IsCastlingPossible(us, false))
                    AddMove(from, from - 2, 6, 0, 0);
            }
        }

        // Generates the moves of a stage and gives each its ordering score.
        private void GenerateStage(bool tactical, bool quiet, ulong mask, bool king)
        {
            move_count = move_index = 0;
            Generate(tactical, quiet, mask, king);
            for (int i = 0; i < move_count; i++)
                scores[i] = Move.IsNonCapture(moves[i]) ? History.Get(moves[i]) - 1000000 : SEE(moves[i]);
        }

        // Takes the best scored move left, or 0.
        private int PickMove(out int score)
        {
            score = 0;
            if (move_index >= move_count)
                return 0;
            // One selection step: the highest score left is swapped into slot move_index, so moves
            // come out best first while the rest stay unsorted; on ties the earliest stays ahead.
            int best = move_index;
            for (int i = move_index + 1; i < move_count; i++)
                if (scores[i] > scores[best])
                    best = i;
            int m = moves[best];
            score = scores[best];
            moves[best] = moves[move_index];
            scores[best] = scores[move_index];
            move_index++;
            return m;
        }

        private ulong CheckingSquares(int piece)
        {
            int them = Us ^ 1, king = Board.King[them];
            // A pawn of ours checks from the squares an enemy pawn on the king's square would
            // attack; other pieces check from the squares they would attack from the king's
            // square.
            if (piece == 1)
                return BitBoard.UNHINDERED_PAWN_CAPTURES[them][king];
            return ChessBoard.Attacks(piece, king, Board.All);
        }

        /// <summary>The next move to try from move_generator_state, 0 when there is none left.</summary>
        public int NextMove()
        {
            int m, score;
            while (true)
            {
                switch (move_generator_state)
                {
                    case MoveGeneratorState.START_ALPHA_BETA:
                    case MoveGeneratorState.HASH_MOVE:
                        // Entry point for full-width search: it resets the lists and picks the
                        // evasion or the normal stages before trying the hash move.
                        move_count = move_index = losing_count = losing_index = 0;
                        checkers = Checkers();
                        move_generator_state = checkers != 0 ? MoveGeneratorState.EVADE_GENERATE : MoveGeneratorState.GENERATE_CAPTURES;
                        if (IsPseudoLegal(HashMove))
                            return HashMove;
                        break;
                    case MoveGeneratorState.GENERATE_CAPTURES:
                        GenerateStage(true, false, ~0UL, true);
                        move_generator_state = MoveGeneratorState.NEXT_WINNING_CAPTURE;
                        break;
                    case MoveGeneratorState.NEXT_WINNING_CAPTURE:
                        // The hash move was already offered in the hash stage, so it is skipped
                        // here; negative-SEE captures wait in losing.
                        if ((m = PickMove(out score)) == 0)
                            move_generator_state = MoveGeneratorState.KILLER_ONE;
                        else if (m == HashMove)
                            break;
                        else if (score < 0)
                            losing[losing_count++] = m;
                        else
                            return m;
                        break;
                    case MoveGeneratorState.KILLER_ONE:
                        move_generator_state = MoveGeneratorState.KILLER_TWO;
                        // A killer counts only as a quiet move that differs from the hash move and
                        // fits this position; the state advances first so each killer is tried
                        // once.
                        if (Killer1 != HashMove && Move.IsNonCapture(Killer1) && IsPseudoLegal(Killer1))
                            return Killer1;
                        break;
                    case MoveGeneratorState.KILLER_TWO:
                        move_generator_state = MoveGeneratorState.GENERATE_NON_CAPTURES;
                        if (Killer2 != HashMove && Killer2 != Killer1 && Move.IsNonCapture(Killer2) && IsPseudoLegal(Killer2))
                            return Killer2;
                        break;
                    case MoveGeneratorState.GENERATE_NON_CAPTURES:
                        GenerateStage(false, true, ~0UL, true);
                        move_generator_state = MoveGeneratorState.NEXT_NON_CAPTURE;
                        break;
                    case MoveGeneratorState.NEXT_NON_CAPTURE:
                        if ((m = PickMove(out score)) == 0)
                            move_generator_state = MoveGeneratorState.NEXT_LOSING_CAPTURE;
                        else if (m != HashMove && m != Killer1 && m != Killer2)
                            return m;
                        break;
                    case MoveGeneratorState.NEXT_LOSING_CAPTURE:
                        // Losing captures come last, in the order they were picked, best SEE
                        // first.
                        if (losing_index < losing_count)
                            return losing[losing_index++];
                        move_generator_state = MoveGeneratorState.END;
                        break;
                    case MoveGeneratorState.Q_START:
                        // Quiescence has no hash move, and clearing it keeps the evasion stages
                        // from skipping a real move.
                        HashMove = 0;
                        checkers = Checkers();
                        move_generator_state = checkers != 0 ? MoveGeneratorState.Q_EVADE_GENERATE : MoveGeneratorState.Q_GENERATE_CAPTURES;
                        break;
                    case MoveGeneratorState.Q_GENERATE_CAPTURES:
                        GenerateStage(true, false, ~0UL, true);
                        move_generator_state = MoveGeneratorState.Q_NEXT_CAPTURE;
                        break;
                    case MoveGeneratorState.Q_NEXT_CAPTURE:
                        if ((m = PickMove(out score)) == 0)
                            move_generator_state = q_checks ? MoveGeneratorState.Q_GENERATE_CHECKING_MOVES : MoveGeneratorState.END;
                        else if (score >= 0)
                            return m;
                        break;
                    case MoveGeneratorState.Q_GENERATE_CHECKING_MOVES:
                        GenerateStage(false, true, ~0UL, true);
                        move_generator_state = MoveGeneratorState.Q_NEXT_CHECKING_MOVE;
                        break;
                    case MoveGeneratorState.Q_NEXT_CHECKING_MOVE:
                        if ((m = PickMove(out score)) == 0)
                            move_generator_state = MoveGeneratorState.END;
                        else if ((CheckingSquares(Move.Piece(m)) & BitBoard.SQUARES_ULONG[Move.To(m)]) != 0)
                            return m;
                        break;
                    case MoveGeneratorState.EVADE_HASH_MOVE:
                        move_generator_state = MoveGeneratorState.EVADE_GENERATE;
                        if (IsPseudoLegal(HashMove))
                            return HashMove;
                        break;
                    case MoveGeneratorState.EVADE_GENERATE:
                    case MoveGeneratorState.Q_EVADE_GENERATE:
                        // king moves and captures of a single checker
                        GenerateStage(true, true, BitOperations.PopCount(checkers) == 1 ? checkers : 0, true);
                        // The increment enters the matching next-move state, so the enum must keep
                        // these states in that order. EVADE_NEXT_MOVE and Q_EVADE_NEXT_MOVE
                        // likewise step to blocking generation by +1.
                        move_generator_state++;
                        break;
                    case MoveGeneratorState.EVADE_GENERATE_BLOCKING:
                    case MoveGeneratorState.Q_EVADE_GENERATE_BLOCKING:
                        int checker = 63 - BitOperations.TrailingZeroCount(checkers);
                        // Blocking moves land strictly between king and checker. PATH is empty for
                        // knight, pawn and adjacent checks, and double check gives mask 0, so
                        // those cases generate nothing. Tactical stays on for blocking promotions
                        // and en passant captures, and the king is left out because its moves came
                        // earlier.
                        GenerateStage(true, true, BitOperations.PopCount(checkers) == 1 ? BitBoard.PATH[Board.King[Us]][checker] : 0, false);
                        move_generator_state++;
                        break;
                    case MoveGeneratorState.EVADE_NEXT_MOVE:
                    case MoveGeneratorState.Q_EVADE_NEXT_MOVE:
                    case MoveGeneratorState.EVADE_NEXT_BLOCKING_MOVE:
                    case MoveGeneratorState.Q_EVADE_NEXT_BLOCKING_MOVE:
                        if ((m = PickMove(out score)) == 0)
                            move_generator_state = move_generator_state == MoveGeneratorState.EVADE_NEXT_MOVE
                                || move_generator_state == MoveGeneratorState.Q_EVADE_NEXT_MOVE ? move_generator_state + 1 : MoveGeneratorState.END;
                        else if (m != HashMove)
                            return m;
                        break;
                    default:
                        return 0;
                }
            }
        }

        /// <summary>Static exchange evaluation of a move on its target square, on Evaluation.SEEPieceValues.</summary>
        public int SEE(int m)
        {
            int from = Move.From(m), to = Move.To(m), promotion = Move.Promotion(m);
            int side = Us ^ 1;
            int[] gain = see_gain;
            // The moving man leaves occupied at once, so it is not counted as an attacker of its
            // own target.
            ulong occupied = Board.All ^ BitBoard.SQUARES_ULONG[from];
            if (Move.EnPassant(m) != 0)
                occupied ^= BitBoard.SQUARES_ULONG[(from & 56) | (to & 7)];
            gain[0] = Evaluation.SEEPieceValues[Move.Captured(m)];
            int on_square = Evaluation.SEEPieceValues[Move.Piece(m)];
            if (promotion != 0)
            {
                // A promotion adds the promoted piece minus the pawn, and the promoted piece is
                // what can be recaptured.
                gain[0] += Evaluation.SEEPieceValues[promotion] - Evaluation.SEEPieceValues[1];
                on_square = Evaluation.SEEPieceValues[promotion];
            }
            int d = 0;
            // d is capped at 31 so gain[d] stays inside the 32-entry buffer.
            while (d < 31)
            {
                // AttacksTo works on the reduced occupied, so sliders behind a man already used
                // come into view.
                ulong attackers = Board.AttacksTo(to, occupied) & Board.Occupied[side];
                int piece = 1;
                // Scanning piece types from pawn up finds the least valuable attacker of the side
                // to recapture.
                while (piece <= 6 && (attackers & Board.Pieces[side][piece]) == 0)
                    piece++;
                if (piece > 6)
                    break;
                ulong bits = attackers & Board.Pieces[side][piece];
                occupied ^= bits & (ulong)-(long)bits; // the lowest bit
                d++;
                // gain[d] is the score for the side making capture d if the sequence stopped after
                // it: the value of the man it takes minus what the other side had gained.
                gain[d] = on_square - gain[d - 1];
                on_square = Evaluation.SEEPieceValues[piece];
                side ^= 1;
            }
            while (--d > 0)
                gain[d - 1] = -Math.Max(-gain[d - 1], gain[d]);
            return gain[0];
        }

        public void Perft(int depth, ref long count, ref long illegal_moves)
        {
            if (depth == 0)
            {
                count++;
                return;
            }
            // HashMove 0 makes the first stage return nothing, so every move comes from
            // generation.
            HashMove = 0;
            move_generator_state = MoveGeneratorState.HASH_MOVE;
            int m;
            while ((m = NextMove()) != 0)
            {
                if (MakeMove(m, false))
                    Next.Perft(depth - 1, ref count, ref illegal_moves);
                else
                    illegal_moves++;
                // The move is unmade whether legal or not, since MakeMove leaves it on the board
                // either way.
                UnmakeMove(m);
            }
        }

        public void Divide(int depth, ref long count, ref long illegal_moves)
        {
            HashMove = 0;
            move_generator_state = MoveGeneratorState.HASH_MOVE;
            int m;
            while ((m = NextMove()) != 0)
            {
                if (MakeMove(m, false))
                {
                    long sub_count = 0;
                    Next.Perft(depth - 1, ref sub_count, ref illegal_moves);
                    // Prints one line per legal root move with its leaf count, and count receives
                    // the total.
                    Console.WriteLine("{0} {1}", Move.ToString(m), sub_count);
                    count += sub_count;
                }
                else
                    illegal_moves++;
                UnmakeMove(m);
            }
        }

        /// <summary>Whether the side to move is checkmated.</summary>
        public bool IsMate()
        {
            if (!InCheck())
                return false;
            HashMove = 0;
            move_generator_state = MoveGeneratorState.HASH_MOVE;
            int m;
            while ((m = NextMove()) != 0)
            {
                // Any single legal move disproves mate, and the board is restored before
                // returning.
                bool legal = MakeMove(m, false);
                UnmakeMove(m);
                if (legal)
                    return false;
            }
            return true;
        }

        /// <summary>The position as EPD: pieces, side to move, castle rights, en passant square.</summary>
        public string ToEpd()
        {
            StringBuilder sb = new StringBuilder();
            // Ranks run from 8 down to 1 and files from a to h; runs of empty squares become
            // digits, so an empty rank is "8".
            for (int rank = 7; rank >= 0; rank--)
            {
                int empty = 0;
                for (int sq = rank * 8; sq < rank * 8 + 8; sq++)
                {
                    if (Board.Piece[sq] == 0)
                    {
                        empty++;
                        continue;
                    }
                    if (empty > 0)
                        sb.Append(empty);
                    empty = 0;
                    char c = " PNBRQK"[Board.Piece[sq]];
                    sb.Append(Board.Color[sq] == 0 ? c : char.ToLower(c));
                }
                if (empty > 0)
                    sb.Append(empty);
                if (rank > 0)
                    sb.Append('/');
            }
            sb.Append(WTM ? " w " : " b ");
            for (int i = 0; i < 4; i++)
                if ((CastleRights & (1 << i)) != 0)
                    sb.Append("KQkq"[i]);
            if (CastleRights == 0)
                sb.Append('-');
            sb.Append(' ').Append(EnPassant == (int)Square._INVALID ? "-" : ChessBoard.SQUARE_NAMES[EnPassant]);
            return sb.ToString();
        }
    }
}
