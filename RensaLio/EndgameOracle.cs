/*
 * Base for endgame tables built by retrograde analysis: a subclass sets MAX_INDEX and name, maps
 * each index to a position, and supplies initial_evaluation and the move generators. generate
 * seeds white-to-move and black-to-move values from initial_evaluation, then sweeps both sides
 * repeatedly, settling positions from their successors until a pass changes nothing, and packs the
 * results into sbyte arrays. save and load_full store those arrays as one byte per index in files
 * under directory_name. The static constructor builds king-pair symmetry tables, used by the index
 * functions to fold mirrored positions together.
 */
using System;
using System.IO;

namespace RensaLio
{
    /// <summary>
    /// Contains code for computation based datebases. This class is meant to be 
    /// utilized only when a game is already in the endgame phase.
    /// </summary>
    public abstract class EndgameOracle
    {
        // directory name
        protected string directory_name = "oracles";

        /// <summary>
        /// UNKNOWN marks values generate must still settle and king pairs the symmetry tables
        /// reject; generate never overwrites ILLEGAL, because it only revisits UNKNOWN entries.
        /// </summary>
        protected const int UNKNOWN = -1;
        protected const int ILLEGAL = -2;

        protected const int DRAW = 0;

        /// <summary>
        /// Bit flags recorded per king pair so that the same reflections can be replayed on the
        /// other pieces' squares.
        /// </summary>
        protected const int MIRROR_HORIZONTAL_FLAG = 1;
        protected const int MIRROR_VERTICAL_FLAG = 2;
        protected const int MIRROR_DIAGONAL_FLAG = 4;

        /// <summary>
        /// Set by the subclass; it sizes both value arrays and is the exact byte length a table
        /// file must have to load.
        /// </summary>
        protected int MAX_INDEX;

        /// <summary>
        /// When false, generate drops the black-to-move array after building it, and save and
        /// load_full skip the black-to-move file.
        /// </summary>
        protected bool usingBothWTMandBTM = true;

        protected string name;

        protected sbyte[] WHITE_TO_MOVE;
        protected sbyte[] BLACK_TO_MOVE;

        /// <summary>
        /// Map an ordered king pair (k1*64+k2) to a dense class number and back, together with the
        /// reflections applied to reach that class; the 462 set uses horizontal, vertical and
        /// diagonal reflections, the 1806 set only vertical ones.
        /// </summary>
        protected static int[] king_king_to_index_462;
        protected static int[] mirror_flags_462;
        protected static int[] index_462_to_king_king;

        protected static int[] king_king_to_index_1806;
        protected static int[] mirror_flags_1806;
        protected static int[] index_1806_to_king_king;

        /// <summary>
        /// Returns a known value, ILLEGAL, or UNKNOWN for positions generate must solve.
        /// </summary>
        protected abstract int initial_evaluation(int index, bool white_to_move);
        /// <summary>
        /// Fill moves with successor indices into the opponent's value array, and scores with
        /// already known values of successors outside this table; each buffer has 100 entries.
        /// </summary>
        protected abstract void generate_white_moves(int i,
            int[] moves, ref int moves_index,
            int[] scores, ref int scores_index);
        protected abstract void generate_black_moves(int i,
            int[] moves, ref int moves_index,
            int[] scores, ref int scores_index);

        protected string DTM_WTM_filename()
        {
            return directory_name + "/" + name + ".dtm_wtm";
        }

        protected string DTM_BTM_filename()
        {
            return directory_name + "/" + name + ".dtm_btm";
        }

        protected int position_to_index_3_men_pawnless_462(int king, int queen, int opp_king)
        {
            try
            {
                // The king pair selects a class and reflection flags, the queen square gets the
                // same reflections in the order initIndex462 applied them, and then index =
                // class*64 + queen, so class 5 with the queen on 10 gives 330.
                int lo = king_king_to_index_462[king_king_to_one_index(king, opp_king)];
                int re_flags = mirror_flags_462[king_king_to_one_index(king, opp_king)];

                if ((re_flags & MIRROR_HORIZONTAL_FLAG) != 0)
                {
                    queen = EndgameOracles.mirror_horizontal[queen];
                }

                if ((re_flags & MIRROR_VERTICAL_FLAG) != 0)
                {
                    queen = EndgameOracles.mirror_vertical[queen];
                }

                if ((re_flags & MIRROR_DIAGONAL_FLAG) != 0)
                {
                    queen = EndgameOracles.mirror_A1H8[queen];
                }

                lo <<= 6;
                lo |= queen;

                return lo;
            }
            catch (Exception)
            {
                // we will fail later!
                Console.WriteLine("Oops!");
                // An out-of-range square makes an array lookup throw, which is caught here,
                // printed and reported as UNKNOWN.
                return UNKNOWN;
            }
        }


        protected void index_to_position_3_men_pawnless_462(int index, ref int king, ref int queen, ref int opp_king)
        {
            // Inverse of the packing above: 330 yields queen 330&63 = 10 and class 330>>6 = 5,
            // whose canonical king pair is then split.
            queen = index & 63;
            index >>= 6;

            one_index_to_king_king(index_462_to_king_king[index], ref king, ref opp_king);
        }

        protected int position_to_index_4_men_pawnless_462(int wk, int wp, int bk, int bp)
        {
            int kingpos = king_king_to_index_462[king_king_to_one_index(wk, bk)];
            int king_flags = mirror_flags_462[king_king_to_one_index(wk, bk)];

            if ((king_flags & MIRROR_HORIZONTAL_FLAG) != 0)
            {
                wp = EndgameOracles.mirror_horizontal[wp];
                bp = EndgameOracles.mirror_horizontal[bp];
            }

            if ((king_flags & MIRROR_VERTICAL_FLAG) != 0)
            {
                wp = EndgameOracles.mirror_vertical[wp];
                bp = EndgameOracles.mirror_vertical[bp];
            }

            if ((king_flags & MIRROR_DIAGONAL_FLAG) != 0)
            {
                wp = EndgameOracles.mirror_A1H8[wp];
                bp = EndgameOracles.mirror_A1H8[bp];
            }

            // Packs class, white piece and black piece six bits each, index = (class<<12) |
            // (wp<<6) | bp, with both pieces already reflected like the kings.
            kingpos <<= 6;
            kingpos |= wp;
            kingpos <<= 6;
            kingpos |= bp;

            return kingpos;
        }

        protected void index_to_position_4_men_pawnless_462(int index, ref int wk, ref int wp, ref int bk, ref int bp)
        {
            bp = index & 63;
            index >>= 6;
            wp = index & 63;
            index >>= 6;

            one_index_to_king_king(index_462_to_king_king[index], ref wk, ref bk);
        }

        public void generate()
        {
            WHITE_TO_MOVE = new sbyte[MAX_INDEX];
            BLACK_TO_MOVE = new sbyte[MAX_INDEX];

            int[] wv = new int[MAX_INDEX];
            int[] bv = new int[MAX_INDEX];

            int i;
            for (i = 0; i < MAX_INDEX; i++)
            {
                wv[i] = initial_evaluation(i, true);
                bv[i] = initial_evaluation(i, false);
            }

            bool changes = true;
            // limit is the only winning value accepted in the current pass. It starts at 9998, the
            // value a side gets by moving into a position valued -9999, and drops by 2 per pass,
            // so shorter wins are settled in earlier passes.
            int limit = 9998;

            int[] moves = new int[100];
            int moves_index = 0;

            int[] scores = new int[100];
            int scores_index = 0;

            while (changes)
            {
                changes = false;

                for (int j = 0; j < MAX_INDEX; j++)
                {
                    // Each sweep settles still-UNKNOWN positions from their successors' values,
                    // each flipped to the mover's view by convert_value.
                    if (wv[j] == UNKNOWN)
                    {
                        moves_index = 0;
                        scores_index = 0;

                        generate_white_moves(j, moves, ref moves_index, scores, ref scores_index);

                        // min_score ends up holding the largest converted successor value, the
                        // best choice for the side to move.
                        int min_score = -99999;
                        // all_lost turns true as soon as any successor is still UNKNOWN; only when
                        // no successor is UNKNOWN is the best value final.
                        bool all_lost = false;

                        // zuerst die normalen Züge
                        for (int k = 0; k < moves_index; k++)
                        {
                            int val = bv[moves[k]];
                            if (val == UNKNOWN)
                                all_lost = true;
                            if (val != UNKNOWN)
                                val = convert_value(val);

                            if (val > min_score)
                                min_score = val;
                        }

                        // dann die Score Array Züge
                        for (int k = 0; k < scores_index; k++)
                        {
                            int val = scores[k];
                            if (val == UNKNOWN)
                                all_lost = true;

                            if (val != UNKNOWN)
                            {
                                val = convert_value(val);
                                check_valid(val);
                            }

                            if (val > min_score)
                                min_score = val;
                        }


                        // With all successors known, the value is settled at once. With some
                        // unknown, a positive best value is a win that is stored only when it
                        // equals limit, but it still sets changes so the loop goes on; a
                        // non-positive best value with unknown successors waits.
                        if (!all_lost)
                        {
                            changes = true;
                            wv[j] = min_score;
                        }
                        else if (min_score > 0)
                        {
                            changes = true;
                            if (min_score == limit)
                            {
                                wv[j] = min_score;
                            }
                        }

                    }
                }

                // Black's sweep follows White's, reading successor values from wv, including
                // values White stored earlier in this same pass.
                for (int j = 0; j < MAX_INDEX; j++)
                {
                    if (bv[j] == UNKNOWN)
                    {
                        moves_index = 0;
                        scores_index = 0;

                        generate_black_moves(j, moves, ref moves_index, scores, ref scores_index);

                        int min_score = -99999;
                        bool all_lost = false;

                        for (int k = 0; k < moves_index; k++)
                        {
                            int val = wv[moves[k]];
                            if (val == UNKNOWN)
                                all_lost = true;
                            if (val != UNKNOWN)
                                val = convert_value(val);

                            if (val > min_score)
                                min_score = val;
                        }

                        for (int k = 0; k < scores_index; k++)
                        {
                            int val = scores[k];
                            if (val == UNKNOWN)
                                all_lost = true;

                            if (val != UNKNOWN)
                            {
                                val = convert_value(val);
                                check_valid(val);
                            }

                            if (val > min_score)
                                min_score = val;
                        }


                        if (!all_lost)
                        {
                            changes = true;
                            bv[j] = min_score;
                        }
                        else if (min_score > 0)
                        {
                            changes = true;
                            if (min_score == limit)
                            {
                                bv[j] = min_score;
                            }
                        }

                    }
                }

                // Two plies separate wins of consecutive lengths: White's 9998 leaves Black's
                // preceding position at -9997, and a White move into that position is worth 9996,
                // the next pass's limit.
                limit -= 2;
                Console.Write(".");
            }

            // Anything still UNKNOWN once the passes stop is stored as 0, the DRAW value, before
            // packing.
            for (int j = 0; j < MAX_INDEX; j++)
            {
                // Stalemate
                if (wv[j] == UNKNOWN)
                    wv[j] = 0;
                if (bv[j] == UNKNOWN)
                    bv[j] = 0;

                check_valid(wv[j]);
                check_valid(bv[j]);

                WHITE_TO_MOVE[j] = convert_int_to_sbyte(wv[j]);
                BLACK_TO_MOVE[j] = convert_int_to_sbyte(bv[j]);
            }

            if (!usingBothWTMandBTM)
                BLACK_TO_MOVE = null;
        }


        /// <summary>
        /// Moves a value one step toward zero and negates it, turning the opponent's value after a
        /// move into the mover's: 9998 becomes -9997, -9999 becomes 9998, and 0 stays 0.
        /// </summary>
        private int convert_value(int val)
        {
            if (val > 0)
                val--;
            if (val < 0)
                val++;
            return -val;
        }

        protected sbyte convert_int_to_sbyte(int val)
        {
            // Only values beyond ±9900 survive packing, kept as their offset from 9900: 9998
            // becomes 98 and -9997 becomes -97, while everything in between becomes 0.
            if (val > (9900))  // mate
                return (sbyte)(val - 9900);
            if (val < (-9900)) // mated
                return (sbyte)(val + 9900);

            return 0;
        }

        protected int convert_sbyte_to_int(sbyte b)
        {
            // Inverse of the packing for magnitudes above 10: 98 reads back as 9998, and stored
            // values from -10 to 10 read back as 0.
            if (b > 10) // mate
                return b + 9900;
            if (b < -10) // mated
                return b - 9900;
            return 0;
        }

        protected void check_valid(int val)
        {
        }

        public bool load_full()
        {
            // Returns false without reading if the directory or the white-to-move file is absent,
            // or if that file's length differs from MAX_INDEX bytes.
            DirectoryInfo di = new DirectoryInfo(directory_name);
            if (!di.Exists)
                return false;

            string dtm_wtm_filename = DTM_WTM_filename();
            string dtm_btm_filename = DTM_BTM_filename();

            FileInfo fi_wtm = new FileInfo(dtm_wtm_filename);
            FileInfo fi_btm = new FileInfo(dtm_btm_filename);
            if (!fi_wtm.Exists)
                return false;
            if (fi_wtm.Length != MAX_INDEX)
            {
                Console.WriteLine("Sorry! The dtm wtm file for '" + this.name
                    + "' exists, but the length is not right!");
                return false;
            }

            try
            {
                using (FileStream fs = new FileStream(dtm_wtm_filename, FileMode.Open, FileAccess.Read))
                {
                    BinaryReader reader = new BinaryReader(fs);

                    WHITE_TO_MOVE = new sbyte[MAX_INDEX];
                    for (int i = 0; i < WHITE_TO_MOVE.Length; i++)
                    {
                        WHITE_TO_MOVE[i] = reader.ReadSByte();
                    }
                    reader.Close();
                }

                // A missing or wrongly sized black-to-move file is skipped and the method still
                // returns true, leaving BLACK_TO_MOVE as it was.
                if (usingBothWTMandBTM && fi_btm.Exists && fi_btm.Length == MAX_INDEX)
                {
                    using (FileStream fs = new FileStream(dtm_btm_filename, FileMode.Open, FileAccess.Read))
                    {
                        BinaryReader reader = new BinaryReader(fs);

                        BLACK_TO_MOVE = new sbyte[MAX_INDEX];
                        for (int i = 0; i < BLACK_TO_MOVE.Length; i++)
                        {
                            BLACK_TO_MOVE[i] = reader.ReadSByte();
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception e)
            {
                // Any read failure prints its message and stack trace and makes the load report
                // false.
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                return false;
            }

            return true;
        }


        public bool save()
        {
            if (WHITE_TO_MOVE == null)
            {
                Console.WriteLine("Sorry! There is no data to save.");
                return false;
            }

            DirectoryInfo di = new DirectoryInfo(directory_name);
            if (!di.Exists)
            {
                di.Create();
                di = new DirectoryInfo(directory_name);
                if (!di.Exists)
                {
                    Console.WriteLine("Sorry! Could not create oracles directory. Maybe I am missing write-permission?");
                    return false;
                }
            }

            string wtm_filename = DTM_WTM_filename();
            string btm_filename = DTM_BTM_filename();

            FileInfo fi = new FileInfo(wtm_filename);
            // An existing white-to-move file stops the save, while the black-to-move file is
            // opened with FileMode.Create and overwritten if present.
            if (fi.Exists)
            {
                Console.WriteLine("Sorry! The oracle file already exists!");
                return false;
            }

            try
            {
                using (FileStream fs = new FileStream(wtm_filename, FileMode.Create, FileAccess.Write))
                {
                    BinaryWriter writer = new BinaryWriter(fs);

                    for (int i = 0; i < WHITE_TO_MOVE.Length; i++)
                    {
                        // BinaryWriter writes each sbyte as a single byte, so the file length
                        // equals the array length, which load_full checks against MAX_INDEX.
                        writer.Write(WHITE_TO_MOVE[i]);
                    }

                    writer.Flush();
                    writer.Close();
                }
                if (BLACK_TO_MOVE != null && usingBothWTMandBTM)
                {
                    using (FileStream fs = new FileStream(btm_filename, FileMode.Create, FileAccess.Write))
                    {
                        BinaryWriter writer = new BinaryWriter(fs);

                        for (int i = 0; i < BLACK_TO_MOVE.Length; i++)
                        {
                            writer.Write(BLACK_TO_MOVE[i]);
                        }

                        writer.Flush();
                        writer.Close();
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                return false;
            }
            return true;
        }

        public virtual bool load()
        {
            return load_full();
        }

        /// <summary>
        /// null means no other tables are needed to build this one; a subclass can return the names
        /// of tables it depends on.
        /// </summary>
        public virtual string[] required_for_generation()
        {
            return null;
        }

        /// <summary>
        /// Squares run 0..63, so a pair packs into 0..4095; kings on 4 and 60 give 4*64+60 = 316.
        /// </summary>
        protected static int king_king_to_one_index(int k1, int k2)
        {
            return (k1 << 6) + k2;
        }

        protected static void one_index_to_king_king(int i, ref int k1, ref int k2)
        {
            k2 = i & 63;
            k1 = i >> 6;
        }

        private static void initIndex462()
        {
            // lastIndex counts the distinct canonical pairs found so far and is the next class
            // number to hand out.
            int lastIndex = 0;
            int k1 = 0, k2 = 0;
            int inv;

            for (int j = 0; j < 4096; j++)
            {
                one_index_to_king_king(j, ref k1, ref k2);

                // Identical or adjacent kings are marked UNKNOWN and keep mirror flags 0.
                if ((k1 == k2) || (Recognisers.distance(k1, k2) < 2))
                {
                    // ILLEGAL
                    king_king_to_index_462[j] = UNKNOWN;
                }
                else
                {
                    // Both kings are reflected step by step toward one canonical orientation, each
                    // step adding its flag to inv; the index functions later replay the flagged
                    // reflections on the other pieces.
                    inv = 0; // reflection

                    // Stelle: Linke Flanke rüber
                    if (k1 >= 32)
                    {
                        k1 = EndgameOracles.mirror_horizontal[k1];
                        k2 = EndgameOracles.mirror_horizontal[k2];
                        inv |= MIRROR_HORIZONTAL_FLAG;
                    }

                    // in die obere Brett-Hälfte aufgrund der Spiegelungen (siehe unten)
                    if ((BitBoard.SQUARES_ULONG[k1] & 1085102592571150095UL) != 0UL)
                    {
                        k1 = EndgameOracles.mirror_vertical[k1];
                        k2 = EndgameOracles.mirror_vertical[k2];
                        inv |= MIRROR_VERTICAL_FLAG;
                    }

                    // nach vorne links aufgrund der Spiegelungen (siehe unten)
                    if ((BitBoard.SQUARES_ULONG[k1] & 17325400611771908096UL) == 0UL)
                    {
                        k1 = EndgameOracles.mirror_A1H8[k1];
                        k2 = EndgameOracles.mirror_A1H8[k2];
                        inv |= MIRROR_DIAGONAL_FLAG;
                    }
                    // This last step reflects only k2 and sets the diagonal flag, for k1 on
                    // squares in the first mask and k2 on squares in the second.
                    if (((BitBoard.SQUARES_ULONG[k1] & 9241421688455823360UL) != 0UL)
                        && ((BitBoard.SQUARES_ULONG[k2] & 36240869367020798UL) != 0UL))
                    {
                        k2 = EndgameOracles.mirror_A1H8[k2];
                        inv |= MIRROR_DIAGONAL_FLAG;
                    }


                    int current_position = king_king_to_one_index(k1, k2);

                    bool dup = false;
                    // Equal canonical pairs from different raw pairs share one class, found by a
                    // linear search of the classes assigned so far; a new pair takes the next
                    // number, and the 462-slot inverse table must hold every class.
                    for (int k = 0; k < lastIndex; k++)
                    {
                        if (index_462_to_king_king[k] == current_position)
                        {
                            // Doppelt
                            king_king_to_index_462[j] = k;
                            dup = true;
                            break;
                        }
                    }
                    if (!dup)
                    {
                        // Neu
                        king_king_to_index_462[j] = lastIndex;
                        index_462_to_king_king[lastIndex++] = current_position;
                    }

                    mirror_flags_462[j] = inv;
                }
            }
        }

        /// <summary>
        /// Same scheme as initIndex462 but with only the vertical reflection, so more king pairs
        /// stay distinct; its inverse table has 4096 slots.
        /// </summary>
        private static void initIndex1806()
        {
            int lastIndex = 0;
            int k1 = 0, k2 = 0;
            int inv;

            for (int j = 0; j < 4096; j++)
            {
                one_index_to_king_king(j, ref k1, ref k2);

                if ((k1 == k2) || (Recognisers.distance(k1, k2) < 2))
                {
                    // ILLEGAL
                    king_king_to_index_1806[j] = UNKNOWN;
                }
                else
                {
                    inv = 0; // reflection

                    // in die obere Brett-Hälfte aufgrund der Spiegelungen (siehe unten)
                    if ((BitBoard.SQUARES_ULONG[k1] & 1085102592571150095UL) != 0UL)
                    {
                        k1 = EndgameOracles.mirror_vertical[k1];
                        k2 = EndgameOracles.mirror_vertical[k2];
                        inv |= MIRROR_VERTICAL_FLAG;
                    }
                    
                    int current_position = king_king_to_one_index(k1, k2);

                    bool dup = false;
                    for (int k = 0; k < lastIndex; k++)
                    {
                        if (index_1806_to_king_king[k] == current_position)
                        {
                            // Doppelt
                            king_king_to_index_1806[j] = k;
                            dup = true;
                            break;
                        }
                    }
                    if (!dup)
                    {
                        // Neu
                        king_king_to_index_1806[j] = lastIndex;
                        index_1806_to_king_king[lastIndex++] = current_position;
                    }

                    mirror_flags_1806[j] = inv;
                }
            }
        }


        protected EndgameOracle() // no derivate class can be created from outside
        { }

        /// <summary>
        /// Runs once, before the first instance or static use of the class, so the symmetry tables
        /// are ready before any subclass constructor or index function reads them.
        /// </summary>
        static EndgameOracle()
        {
            king_king_to_index_462 = new int[4096];
            mirror_flags_462 = new int[4096];

            index_462_to_king_king = new int[462];

            king_king_to_index_1806 = new int[4096];
            mirror_flags_1806 = new int[4096];

            index_1806_to_king_king = new int[4096];

            initIndex462();
            initIndex1806();
        }
    }
}
