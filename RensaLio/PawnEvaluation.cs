/*
 * Scores the pawn structure of both sides from two pawn bitboards and returns the result as a
 * PawnHashEntry carrying the given pawn key. evaluatePawn builds masks of doubled, isolated,
 * backward, passed and candidate pawns with the shift-and-fill helpers further down. Their counts
 * become opening and endgame terms, subtracted for White and added for Black, so a positive total
 * favours White. It also adds shelter and storm terms for three groups of files, each read as a
 * 3-bit pattern that indexes an Evaluation table. In the bit layout north lies toward lower bits,
 * one rank is 8 bits, and east is toward lower bits within a byte, so bit 7 of each byte is the A
 * file.
 */
namespace RensaLio
{
    /// <summary>
    /// Class for pawn and passer evaluation.
    /// </summary>
    public class PawnEvaluation
    {
        public const bool UsePawnShelter = true;

        public const bool UsePawnStorm = true;

        /// <summary>
        /// Evaluates pawn structures and passed pawns.
        /// </summary>
        public PawnHashEntry evaluatePawn(ulong white, ulong black, ulong zobrist)
        {
            PawnHashEntry entry = new PawnHashEntry();
            entry.ZobristPawnKey = zobrist;

            // main evaluation values.
            int score = 0; // pawns + passers(opening)
            int scoreEG = 0; // pawns + passers(ending).

            // auxiliary values
            int count = 0;
            // Kept apart from score so that the same no-pawn penalty reaches both the opening and
            // the endgame totals at the end.
            int no_pawn_score = 0;
            ulong bits = 0UL;
            ulong open = 0UL;

            // A side without any pawns is penalized.
            if (white == 0) no_pawn_score -= Evaluation.NO_PAWN_PENALTY;
            if (black == 0) no_pawn_score += Evaluation.NO_PAWN_PENALTY;

            // count doubled pawns
            count = BitBoard.PopCount(FindDoubled(white));
            // FindDoubled counts N-1 pawns on a file that holds N, so a file with three pawns
            // costs two doubled penalties.
            score -= Evaluation.DOUBLED_PAWN_PENALTY_OPENING * count;
            scoreEG -= Evaluation.DOUBLED_PAWN_PENALTY_ENDGAME * count;

            count = BitBoard.PopCount(FindDoubled(black));
            score += Evaluation.DOUBLED_PAWN_PENALTY_OPENING * count;
            scoreEG += Evaluation.DOUBLED_PAWN_PENALTY_ENDGAME * count;

            // isolated pawns, white pawns.
            bits = FindIsolani(white);
            // Open means no pawn of either colour stands ahead on the pawn's file. Splitting the
            // isolated pawns by this mask and by its complement charges each of them exactly once,
            // with either the open or the plain penalty pair.
            open = FindOpenWhite(white, black);
            // open isolani
            count = BitBoard.PopCount(bits & open);
            score -= Evaluation.ISOLATED_OPEN_PAWN_PENALTY_OPENING * count;
            scoreEG -= Evaluation.ISOLATED_OPEN_PAWN_PENALTY_ENDGAME * count;

            // semi-open isolani
            count = BitBoard.PopCount(bits & ~open);
            score -= Evaluation.ISOLATED_PAWN_PENALTY_OPENING * count;
            scoreEG -= Evaluation.ISOLATED_PAWN_PENALTY_ENDGAME * count;

            // Black isolani
            ulong Blackbits = FindIsolani(black);
            // Black's masks mirror White's, with "ahead" meaning toward higher bit numbers.
            ulong Blackopen = FindOpenBlack(white, black);
            count = BitBoard.PopCount(Blackbits & Blackopen);
            score += Evaluation.ISOLATED_OPEN_PAWN_PENALTY_OPENING * count;
            scoreEG += Evaluation.ISOLATED_OPEN_PAWN_PENALTY_ENDGAME * count;

            count = BitBoard.PopCount(Blackbits & ~Blackopen);
            score += Evaluation.ISOLATED_PAWN_PENALTY_OPENING * count;
            scoreEG += Evaluation.ISOLATED_PAWN_PENALTY_ENDGAME * count;

            // Backwards
            // Pure backwards

            ulong Whitebackw = FindBackwardsWhite(white, black) & ~bits;
            // Isolated pawns were removed from Whitebackw with & ~bits, so a pawn is never charged
            // both as isolated and as backward. The open mask from the isolani step is reused here
            // to choose the penalty pair.
            count = BitBoard.PopCount(Whitebackw & open);
            score -= Evaluation.BACKWARDS_OPEN_PAWN_PENALTY_OPENING * count;
            scoreEG -= Evaluation.BACKWARDS_OPEN_PAWN_PENALTY_ENDGAME * count;

            count = BitBoard.PopCount(Whitebackw & ~open);
            score -= Evaluation.BACKWARDS_PAWN_PENALTY_OPENING * count;
            scoreEG -= Evaluation.BACKWARDS_PAWN_PENALTY_ENDGAME * count;

            // Black backwards
            ulong Blackbackw = FindBackwardsBlack(white, black) & ~Blackbits;
            // Same split for Black, using Black's isolani and open masks.
            count = BitBoard.PopCount(Blackbackw & Blackopen);
            score += Evaluation.BACKWARDS_OPEN_PAWN_PENALTY_OPENING * count;
            scoreEG += Evaluation.BACKWARDS_OPEN_PAWN_PENALTY_ENDGAME * count;

            count = BitBoard.PopCount(Blackbackw & ~Blackopen);
            score += Evaluation.BACKWARDS_PAWN_PENALTY_OPENING * count;
            scoreEG += Evaluation.BACKWARDS_PAWN_PENALTY_ENDGAME * count;

            // Passers

            entry.WhitePassed = FindPassersWhite(white, black);
            // Passed pawns get no score in this method; only their masks go into the returned
            // entry.
            entry.BlackPassed = FindPassersBlack(white, black);
            // Candidates.
            // candidates are either all candidates or all candidates without real passers
            ulong Whitecandidates = FindCandidatesWhite(white, black);
            // FindCandidatesWhite also accepts real passers, because a passer faces 0 opposing
            // pawns and 0 never exceeds its supporters. They are removed here so that candidates
            // and passers stay disjoint.
            Whitecandidates &= ~entry.WhitePassed;
            if (Whitecandidates != 0)
            {
                // getSquares fills the static squares buffer and sets s_index to the count. This
                // overwrites whatever FindCandidatesWhite left there, so the loop reads only this
                // mask's squares.
                BitBoard.getSquares(Whitecandidates, squares, ref s_index);
                for (int i = 0; i < s_index; i++)
                {
                    int row = Move.Rank(squares[i]);
                    score += Evaluation.CandidatePasserOpening[row];
                    scoreEG += Evaluation.CandidatePasserEndgame[row];
                }
            }

            ulong Blackcandidates = FindCandidatesBlack(white, black);
            Blackcandidates &= ~entry.BlackPassed;
            if (Blackcandidates != 0)
            {
                BitBoard.getSquares(Blackcandidates, squares, ref s_index);
                for (int i = 0; i < s_index; i++)
                {
                    // The rank is mirrored with 7 - rank so that both colours index the candidate
                    // tables from their own side. A Black pawn on rank r uses the entry a White
                    // pawn would use on rank 7 - r.
                    int row = 7 - Move.Rank(squares[i]);
                    score -= Evaluation.CandidatePasserOpening[row];
                    scoreEG -= Evaluation.CandidatePasserEndgame[row];
                }
            }

            // notAttackedWhite keeps each White pawn that has no other White pawn lying south of
            // it on its file. notAttackedBlack keeps each Black pawn with no Black pawn north of
            // it. Only these pawns feed the shelter patterns.
            ulong notAttackedWhite = white & ~BitBoard.fillUp(NorthOne(white));
            ulong notAttackedBlack = black & ~BitBoard.fillDown(SouthOne(black));

            // Shifting right by 0, 2 or 5 brings files h-f, f-d or c-a into bits 0-2, which the
            // shelter and storm functions read with & 7. Bits shifted in from the neighbouring row
            // land above bit 2 and are masked away. Example: White pawns only on f2, g2 and h2
            // give pattern 7 for the king side, 1 for the centre (f alone) and 0 for the queen
            // side.
            entry.WKingSide += WhiteShelter(notAttackedWhite);
            entry.WCenter += WhiteShelter(notAttackedWhite >> 2);
            entry.WQueenSide += WhiteShelter(notAttackedWhite >> 5);

            entry.BKingSide += BlackShelter(notAttackedBlack);
            entry.BCenter += BlackShelter(notAttackedBlack >> 2);
            entry.BQueenSide += BlackShelter(notAttackedBlack >> 5);

            // The opponent's storm goes into the same king-side, centre and queen-side fields as
            // the defender's shelter. Black's pawns score in the White fields and White's pawns in
            // the Black fields.
            entry.WKingSide += BlackStorm(black);
            entry.WCenter += BlackStorm(black >> 2);
            entry.WQueenSide += BlackStorm(black >> 5);

            entry.BKingSide += WhiteStorm(white);
            entry.BCenter += WhiteStorm(white >> 2);
            entry.BQueenSide += WhiteStorm(white >> 5);

            // sum final results.
            score += no_pawn_score;
            // Added to both phases, so a side with no pawns loses NO_PAWN_PENALTY in the opening
            // and in the endgame alike.
            scoreEG += no_pawn_score;

            // The casts keep only the low 16 bits, so totals outside the short range would wrap.
            entry.Opening = (short)score;
            entry.Endgame = (short)scoreEG;

            return entry;
        }

        // helps finding sides of the board.
        public readonly static byte[] KingPlacementIndex =  
        {
 	        0, 0, 0, 1, 1, 2, 2, 2,
            0, 0, 0, 1, 1, 2, 2, 2,
            0, 0, 0, 1, 1, 2, 2, 2,
            0, 0, 0, 1, 1, 2, 2, 2,
            0, 0, 0, 1, 1, 2, 2, 2,
            0, 0, 0, 1, 1, 2, 2, 2,
            0, 0, 0, 1, 1, 2, 2, 2,
            0, 0, 0, 1, 1, 2, 2, 2
        };

        /// <summary>
        /// Scratch buffer for BitBoard.getSquares, with s_index as its fill count. Being static,
        /// both fields are shared by every call and every instance, and each user refills them
        /// right before its loop.
        /// </summary>
        private static byte[] squares = new byte[8];
        private static int s_index = 0;

        /// <summary>
        /// Sums one ShelterRank entry for each rank from 2 to 7, each indexed by the 3-bit pattern
        /// (0..7) of that rank's three low files, plus a ShelterEmpty term indexed by the low three
        /// bits of fillUp(pawns). Rank 2 occupies bits 48-55, so shifting by 48 and masking with 7
        /// yields its pattern. Callers shift the board beforehand to choose which three files are
        /// read.
        /// </summary>
        public static short WhiteShelter(ulong pawns)
        {
            short evaluation = 0;
            evaluation += Evaluation.ShelterRank2[(pawns >> 48) & 7];
            evaluation += Evaluation.ShelterRank3[(pawns >> 40) & 7];
            evaluation += Evaluation.ShelterRank4[(pawns >> 32) & 7];
            evaluation += Evaluation.ShelterRank5[(pawns >> 24) & 7];
            evaluation += Evaluation.ShelterRank6[(pawns >> 16) & 7];
            evaluation += Evaluation.ShelterRank7[(pawns >> 8) & 7];
            evaluation += Evaluation.ShelterEmpty[BitBoard.fillUp(pawns) & 7];
            return evaluation;
        }

        /// <summary>
        /// Reads only White's ranks 4, 5 and 6 for the chosen three files; pawns on any other rank
        /// add nothing.
        /// </summary>
        public static short WhiteStorm(ulong pawns)
        {
            short evaluation = 0;
            evaluation += Evaluation.StormRank4[(pawns >> 32) & 7];
            evaluation += Evaluation.StormRank5[(pawns >> 24) & 7];
            evaluation += Evaluation.StormRank6[(pawns >> 16) & 7];
            return evaluation;
        }

        /// <summary>
        /// Mirror of WhiteShelter. Black's second rank is the board's seventh, in bits 8-15, so the
        /// shifts run from 8 to 48 in the opposite order. The ShelterEmpty index is formed exactly
        /// as for White.
        /// </summary>
        public static short BlackShelter(ulong pawns)
        {
            short evaluation = 0;
            evaluation += Evaluation.ShelterRank2[(pawns >> 8) & 7];
            evaluation += Evaluation.ShelterRank3[(pawns >> 16) & 7];
            evaluation += Evaluation.ShelterRank4[(pawns >> 24) & 7];
            evaluation += Evaluation.ShelterRank5[(pawns >> 32) & 7];
            evaluation += Evaluation.ShelterRank6[(pawns >> 40) & 7];
            evaluation += Evaluation.ShelterRank7[(pawns >> 48) & 7];
            evaluation += Evaluation.ShelterEmpty[BitBoard.fillUp(pawns) & 7];
            return evaluation;
        }

        /// <summary>
        /// Mirror of WhiteStorm: the board's ranks 5, 4 and 3 are Black's fourth, fifth and sixth
        /// ranks.
        /// </summary>
        public static short BlackStorm(ulong pawns)
        {
            short evaluation = 0;
            evaluation += Evaluation.StormRank4[(pawns >> 24) & 7];
            evaluation += Evaluation.StormRank5[(pawns >> 32) & 7];
            evaluation += Evaluation.StormRank6[(pawns >> 40) & 7];
            return evaluation;
        }

        #region pawn move generation

        /// <summary>
        /// notAFile clears bit 7 of every byte and notHFile clears bit 0. Sideways and diagonal
        /// shifts use them to drop bits that would wrap onto the far file of another row. rank4 and
        /// rank5 are the landing rows of White and Black double pushes.
        /// </summary>
        public const ulong notAFile = 0x7F7F7F7F7F7F7F7F;
        public const ulong notHFile = 0xFEFEFEFEFEFEFEFE;
        public const ulong rank4 = 0x000000FF00000000;
        public const ulong rank5 = 0x00000000FF000000;

        /// <summary>
        /// Bits on the board's eighth rank (bits 0-7) drop off the end of the word.
        /// </summary>
        public static ulong NorthOne(ulong mask)
        {
            return (mask >> 8);
        }

        /// <summary>
        /// North (-8) plus east (-1) is a right shift by 9. The A-file mask removes bits that
        /// wrapped there from an H file.
        /// </summary>
        public static ulong NorthEastOne(ulong mask)
        {
            return ((mask >> 9) & notAFile);
        }

        public static ulong EastOne(ulong mask)
        {
            return ((mask >> 1) & notAFile);
        }
        /// <summary>
        /// South (+8) plus east (-1) is a left shift by 7.
        /// </summary>
        public static ulong SouthEastOne(ulong mask)
        {
            return ((mask << 7) & notAFile);
        }

        public static ulong SouthOne(ulong mask)
        {
            return (mask << 8);
        }

        public static ulong SouthWestOne(ulong mask)
        {
            return ((mask << 9) & notHFile);
        }

        public static ulong WestOne(ulong mask)
        {
            return ((mask << 1) & notHFile);
        }

        public static ulong NorthWestOne(ulong mask)
        {
            return ((mask >> 7) & notHFile);
        }

        public static ulong WhiteSinglePushTargets(ulong wpawns, ulong empty)
        {
            return (NorthOne(wpawns) & empty);
        }

        /// <summary>
        /// Works backward from the targets: empty squares moved one rank south land on the pawns
        /// that could step into them.
        /// </summary>
        public static ulong WhiteSinglePushAble(ulong wpawns, ulong empty)
        {
            return (SouthOne(empty) & wpawns);
        }

        public static ulong WhiteDoublePushTargets(ulong wpawns, ulong empty)
        {
            ulong singlePushs = WhiteSinglePushTargets(wpawns, empty);
            return (NorthOne(singlePushs) & empty & rank4);
        }

        /// <summary>
        /// Empty rank-4 squares that also have an empty square directly south of them are usable
        /// double-push lanes. The White pawns one rank further south, on rank 2, are the ones able
        /// to use them.
        /// </summary>
        public static ulong WhiteDoublePushAble(ulong wpawns, ulong empty)
        {
            ulong doublePushTargets = SouthOne(empty & rank4) & empty;
            return WhiteSinglePushAble(wpawns, doublePushTargets);
        }

        public static ulong BlackSinglePushTargets(ulong bpawns, ulong empty)
        {
            return (SouthOne(bpawns) & empty);
        }

        public static ulong BlackSinglePushAble(ulong bpawns, ulong empty)
        {
            return (NorthOne(empty) & bpawns);
        }
        public static ulong BlackDoublePushTargets(ulong bpawns, ulong empty)
        {
            ulong singlePushs = BlackSinglePushTargets(bpawns, empty);
            return (SouthOne(singlePushs) & empty & rank5);
        }

        public static ulong BlackDoublePushAble(ulong bpawns, ulong empty)
        {
            ulong doublePushTargets = NorthOne(empty & rank5) & empty;
            return BlackSinglePushAble(bpawns, doublePushTargets);
        }

        public static ulong WhiteAttacksEast(ulong wpawns)
        {
            return NorthEastOne(wpawns);
        }

        public static ulong WhiteAttacksWest(ulong wpawns)
        {
            return NorthWestOne(wpawns);
        }

        public static ulong WhiteAttacks(ulong wpawns)
        {
            return WhiteAttacksEast(wpawns) | WhiteAttacksWest(wpawns);
        }

        /// <summary>
        /// AND gives squares hit from both diagonals, that is by two pawns, while the XOR in the
        /// Single variants gives squares hit by exactly one pawn.
        /// </summary>
        public static ulong WhiteAttacksDouble(ulong wpawns)
        {
            return WhiteAttacksEast(wpawns) & WhiteAttacksWest(wpawns);
        }

        public static ulong WhiteAttacksSingle(ulong wpawns)
        {
            return WhiteAttacksEast(wpawns) ^ WhiteAttacksWest(wpawns);
        }

        public static ulong BlackAttacksEast(ulong bpawns)
        {
            return SouthEastOne(bpawns);
        }

        public static ulong BlackAttacksWest(ulong bpawns)
        {
            return SouthWestOne(bpawns);
        }

        public static ulong BlackAttacks(ulong bpawns)
        {
            return BlackAttacksEast(bpawns) | BlackAttacksWest(bpawns);
        }

        public static ulong BlackAttacksDouble(ulong bpawns)
        {
            return BlackAttacksEast(bpawns) & BlackAttacksWest(bpawns);
        }

        public static ulong BlackAttacksSingle(ulong bpawns)
        {
            return BlackAttacksEast(bpawns) ^ BlackAttacksWest(bpawns);
        }

        #endregion pawn move generation

        #region Functions that operate with the mask containing all pawns

        /// <summary>
        /// Example: with White pawns on e2 and e4, the squares from e3 northward are covered, so
        /// only e4 remains in the result.
        /// </summary>
        public static ulong FindDoubled(ulong pawns)
        {
            // forward span to eliminate all
            // first pawns on each occupied file
            // then count the remainders.
            return pawns & BitBoard.fillUp(NorthOne(pawns));
        }

        /// <summary>
        /// Each pawn is spread to both neighbouring files, and those files are filled in both
        /// directions. A pawn left outside the result has no friendly pawn anywhere on an adjacent
        /// file. An empty input returns 0.
        /// </summary>
        public static ulong FindIsolani(ulong pawns)
        {
            ulong mask = WestOne(pawns) | EastOne(pawns);
            mask = BitBoard.fillUp(mask);
            mask = BitBoard.fillDown(mask);
            return ~mask & pawns;
        }

        /// <summary>
        /// Starts from White pawns that have no White pawn beside or behind them on an adjacent
        /// file. It then removes pawns that can still catch up, either with one step or with a
        /// double push, onto a square that is free and not controlled by Black.
        /// </summary>
        public static ulong FindBackwardsWhite(ulong white, ulong black)
        {
            // The filled side squares cover adjacent-file squares level with or north of each
            // White pawn. A pawn outside them has no neighbour at its own rank or behind it.
            ulong mask = BitBoard.fillUp(WestOne(white) | EastOne(white));
            ulong backwards = white & ~mask;

            // all squares attacked by black, but not by white - one square
            mask = white | black
                | (BlackAttacksDouble(black) & ~WhiteAttacksDouble(white))
                | (BlackAttacksSingle(black) & ~WhiteAttacks(white));
            // two candidates for white backwards pawns
            ulong backwardCandidates;
            // BlackAttacks(white) serves here as a plain diagonal shift, so a pawn in it has a
            // friendly pawn diagonally one rank ahead. The ~SouthOne(mask) term keeps only pawns
            // whose stop square is empty and not held by Black; those pawns are dropped from
            // backwards.
            backwardCandidates = backwards & BlackAttacks(white) & ~SouthOne(mask);

            backwards = backwards & ~backwardCandidates;
            // backwards think of black moves.
            ulong blackCandidates = WhiteDoublePushAble(white, ~(white | black));
            // Shifting one more rank south marks pawns that have a friendly pawn diagonally two
            // ranks ahead. Only pawns that WhiteDoublePushAble finds with both squares empty are
            // considered.
            blackCandidates &= SouthOne(BlackAttacks(white));
            // Widening mask by one rank south makes SouthOne(mask) test both squares in front of
            // the pawn. A pawn qualifies only if neither square is occupied or controlled by
            // Black.
            mask = mask | SouthOne(mask);
            backwardCandidates = blackCandidates & ~SouthOne(mask);

            return backwards & ~backwardCandidates;
        }

        /// <summary>
        /// Mirror of FindBackwardsWhite for Black, with north and south and the two colours
        /// exchanged.
        /// </summary>
        public static ulong FindBackwardsBlack(ulong white, ulong black)
        {
            ulong mask = BitBoard.fillDown(WestOne(black) | EastOne(black));
            ulong backwards = black & ~mask;

            // all squares attacked by white, but not by black - one square
            mask = white | black
                | (WhiteAttacksDouble(white) & ~BlackAttacksDouble(black))
                | (WhiteAttacksSingle(white) & ~BlackAttacks(black));
            // two candidates for black backwards pawns
            ulong backwardCandidates;
            backwardCandidates = backwards & WhiteAttacks(black) & ~NorthOne(mask);

            backwards = backwards & ~backwardCandidates;
            // backwards think of white moves.
            ulong whiteCandidates = BlackDoublePushAble(black, ~(white | black));
            whiteCandidates &= NorthOne(WhiteAttacks(black));
            mask = mask | NorthOne(mask);
            backwardCandidates = whiteCandidates & ~NorthOne(mask);

            return backwards & ~backwardCandidates;
        }

        public static ulong FindOpenWhite(ulong white, ulong black)
        {
            // Fills south from every Black pawn and from every square behind a White pawn. A White
            // pawn outside this area has no pawn of either colour ahead of it on its file.
            ulong blocked = BitBoard.fillDown(black | SouthOne(white));
            return white & ~blocked;
        }

        public static ulong FindOpenBlack(ulong white, ulong black)
        {
            ulong blocked = BitBoard.fillUp(white | NorthOne(black));
            return black & ~blocked;
        }

        /// <summary>
        /// Keeps open White pawns whose own square Black does not attack more often than White
        /// defends it. Each is then a candidate when the White pawns on adjacent files, level with
        /// or behind it, are at least as many as the Black pawns ahead on adjacent files. Example:
        /// one White pawn beside it against one Black pawn ahead gives 1 &gt;= 1, so it is a
        /// candidate. The loop uses the static squares buffer.
        /// </summary>
        public static ulong FindCandidatesWhite(ulong white, ulong black)
        {
            ulong candidates = 0UL;
            ulong open = FindOpenWhite(white, black);

            // remove pawns, that get stopped.
            // candidates have equal attackers to defenders.
            ulong mask = (BlackAttacksDouble(black) & ~WhiteAttacksDouble(white))
                        | (BlackAttacksSingle(black) & ~WhiteAttacks(white));
            open &= ~mask;

            BitBoard.getSquares(open, squares, ref s_index);
            for (int i = 0; i < s_index; i++)
            {
                int sq = squares[i];
                // adjacent holds only the pawn's own square, as a one-bit board.
                ulong adjacent = BitBoard.SQUARES_ULONG[sq];
                ulong WhiteSup = white & BitBoard.fillDown(WestOne(adjacent) | EastOne(adjacent));
                // The two diagonal squares ahead, filled northward, cover the adjacent files in
                // front of the pawn, where the opposing Black pawns are counted.
                ulong Black = black & BitBoard.fillUp(WhiteAttacks(adjacent));

                if (BitBoard.PopCount(WhiteSup) >= BitBoard.PopCount(Black))
                    candidates |= adjacent;
            }

            return candidates;
        }

        /// <summary>
        /// Mirror of FindCandidatesWhite for Black, with directions and colours exchanged.
        /// </summary>
        public static ulong FindCandidatesBlack(ulong white, ulong black)
        {
            ulong candidates = 0UL;
            ulong open = FindOpenBlack(white, black);

            // remove pawns, that get stopped.
            // candidates have equal attackers to defenders.
            ulong mask = (WhiteAttacksDouble(white) & ~BlackAttacksDouble(black))
                        | (WhiteAttacksSingle(white) & ~BlackAttacks(black));
            open &= ~mask;

            BitBoard.getSquares(open, squares, ref s_index);
            for (int i = 0; i < s_index; i++)
            {
                int sq = squares[i];
                ulong adjacent = BitBoard.SQUARES_ULONG[sq];
                ulong BlackSup = black & BitBoard.fillUp(WestOne(adjacent) | EastOne(adjacent));
                ulong White = white & BitBoard.fillDown(BlackAttacks(adjacent));

                if (BitBoard.PopCount(BlackSup) >= BitBoard.PopCount(White))
                    candidates |= adjacent;
            }

            return candidates;
        }

        public static ulong FindPassersWhite(ulong white, ulong black)
        {
            ulong open = FindOpenWhite(white, black);
            // Fills south from each Black pawn and from its attack squares. This removes any open
            // pawn that has a Black pawn ahead of it on the same file or on an adjacent file.
            ulong mask = BitBoard.fillDown(black | BlackAttacks(black));
            return open & ~mask;
        }

        public static ulong FindPassersBlack(ulong white, ulong black)
        {
            ulong open = FindOpenBlack(white, black);
            ulong mask = BitBoard.fillUp(white | WhiteAttacks(white));
            return open & ~mask;
        }

        #endregion Functions that operate with the mask containing all pawns

        // for tuning. 
        public static int CountPawnIslands(ulong pawns)
        {
            // The low byte of fillUp(pawns) is used as the file mask, as in the shelter code. mask
            // & ~(mask >> 1) then keeps one bit from each run of adjacent files. Example: files in
            // bits 0, 1, 2 and 5 keep bits 2 and 5, giving two islands; no pawns give 0.
            ulong mask = BitBoard.fillUp(pawns) & 0x000000ff;
            mask &= ~(mask >> 1);
            return BitBoard.PopCount(mask);
        }
    }
}
