/*
 * Keeps search results in a transposition table of two-slot buckets indexed by the low bits of the
 * Zobrist key. RecordEntry keeps a depth-preferred entry in slot one and an always-replace entry
 * in slot two, pushing the old slot one down when it is displaced; ProbeTable and GetBestMove
 * check slot one first. Each flags byte packs the search age, advanced by NewSearch, above a
 * two-bit bound code. ResizeMB must run before any probe, and it and Clear reset the hashfull and
 * hit statistics.
 */
using System;

namespace RensaLio
{
    public class TwoDeepHashTable : IHashTable
    {
        /// <summary>
        /// One bucket; RecordEntry treats a stored key of 0 as an empty slot.
        /// </summary>
        struct TwoDeepHashEntry
        {
            public UInt64 one_zobristKey;
            public byte one_depth;
            public byte one_flags;    //3x age, 2x flags
            public short one_val;
            public int one_bestMove;

            public UInt64 two_zobristKey;
            public byte two_depth;
            public byte two_flags;    //3x age, 2x flags
            public short two_val;
            public int two_bestMove;
        }
        
        private TwoDeepHashEntry[] __data;
        /// <summary>
        /// Counts stores into buckets whose second slot held key 0, for DisplayHashFull.
        /// </summary>
        private UInt64 Size;
        private UInt64 MaxSize;
        /// <summary>
        /// Usable as a mask only because getSize returns a power of two.
        /// </summary>
        private UInt64 KeyMask;

        private byte Age;

        /// <summary>
        /// Rounds the bucket count that fits in the given megabytes down to a power of two by
        /// smearing the top set bit rightward, halving and adding one: 1000 becomes 1023, then 511,
        /// then 512; 1024 stays 1024, and 0 becomes 1.
        /// </summary>
        static UInt64 getSize(int mbs)
        {
            UInt64 r = (UInt64)mbs * 1024 * 1024;
            UInt64 size_of = (UInt64)System.Runtime.InteropServices.Marshal.SizeOf(default(TwoDeepHashEntry));

            UInt64 n = r / size_of;

            n |= n >> 1;
            n |= n >> 2;
            n |= n >> 4;
            n |= n >> 8;
            n |= n >> 16;
            n |= n >> 32;

            n >>= 1;  //no round up
            n++;

            return n;
        }

        UInt64 getKeyValue(UInt64 zkey)
        {
            return zkey & KeyMask;
        }

        public TwoDeepHashTable(int size_mb)
        {
            ResizeMB(size_mb);
        }

        public override void ResizeMB(int mb)
        {
            MaxSize = getSize(mb);
            KeyMask = MaxSize - 1;

            __data = new TwoDeepHashEntry[MaxSize];
            Size = 0;
            
            Lookups = 0;
            Hits = 0;
        }

        public override bool ProbeTable(UInt64 zkey, int depth, int ply, int alpha, int beta, ref int val, ref int hashMove)
        {
            Lookups++;
            UInt64 key = getKeyValue(zkey);
            FLAG flag;
            // Negative depths count as 0 so they compare against the unsigned stored depth.
            if(depth <= 0)
            {
                depth = 0;
            }

            if(__data[key].one_zobristKey == zkey && __data[key].one_depth >= depth)
            {
                val = __data[key].one_val;
                flag = toFLAG(__data[key].one_flags);
                hashMove = __data[key].one_bestMove;
            }
            else
                if (__data[key].two_zobristKey == zkey && __data[key].two_depth >= depth)
                {
                    val = __data[key].two_val;
                    flag = toFLAG(__data[key].two_flags);
                    hashMove = __data[key].two_bestMove;
                }
                else
                {
                    return false;
                }

                // hashMove is already set here, so the caller still gets the move when the bound
                // below is unusable and false is returned.
                if (flag == FLAG.EXACT)
                {
                    Hits++;
                    // Only exact scores are converted back with ply, matching RecordEntry, which
                    // converts only exact scores; the result is then clamped into [alpha, beta].
                    val = hashValueToSearchValue(val, ply);

                    if (val > beta)
                    {
                        val = beta;
                    }
                    if (val < alpha)
                    {
                        val = alpha;
                    }
                    return true;
                }
                else
                {
                    // An ALPHA entry at or below alpha, or a BETA entry at or above beta, answers
                    // with that bound itself.
                    if (flag == FLAG.ALPHA && (val <= alpha))
                    {
                        val = alpha;
                        Hits++;
                        return true;
                    }

                    if (flag == FLAG.BETA && (val >= beta))
                    {
                        val = beta;
                        Hits++;
                        return true;
                    }
                }
                return false;
        }

        public override void RecordEntry(UInt64 zkey, int depth, int ply, FLAG flag, int val, int best_move)
        {
            UInt64 key = getKeyValue(zkey);
            if(depth <= 0)
            {
                depth = 0;  //not to be neg
            }

            if (flag == FLAG.EXACT)
            {
                val = searchValueToHashValue(val, ply);
            }

            if(__data[key].two_zobristKey == 0)
            {
                Size++;
            }

            // Shifting out the two flag bits leaves the age of the entry in slot one.
            byte age = (byte)(__data[key].one_flags >> 2);
            
            // Slot one is replaced when empty, written under a different age, or no deeper than
            // the new result; otherwise the new result overwrites slot two and slot one stays.
            if ( (__data[key].one_zobristKey == 0) || (age != Age) || depth >= __data[key].one_depth)
            {
                //one to move into two
                __data[key].two_zobristKey = __data[key].one_zobristKey;
                __data[key].two_depth = __data[key].one_depth;
                __data[key].two_flags = __data[key].one_flags;
                __data[key].two_val = __data[key].one_val;
                __data[key].two_bestMove = __data[key].one_bestMove;
                //new one as 'depth'
                __data[key].one_zobristKey = zkey;
                __data[key].one_depth = (byte)depth;
                // Age never exceeds 7, so shifted left by two it still fits in the byte.
                __data[key].one_flags = (byte)(Age << 2 | fromFLAG(flag));
                __data[key].one_val = (short)val;
                __data[key].one_bestMove = best_move;
            }
            else
            {
                //new as 'always store'
                __data[key].two_zobristKey = zkey;
                __data[key].two_depth = (byte)depth;
                __data[key].two_flags = (byte)(Age << 2 | fromFLAG(flag));
                __data[key].two_val = (short)val;
                __data[key].two_bestMove = best_move;
            }
        }

        static byte fromFLAG(FLAG flag)
        {
            switch (flag)
            {
                case FLAG.EXACT:
                    return 1;
                case FLAG.ALPHA:
                    return 2;
                case FLAG.BETA:
                    return 3;
            }
            // Any other flag is stored as code 0, which toFLAG reads back as ALPHA.
            return 0;
        }

        static FLAG toFLAG(byte flags)
        {
            flags &= 3;
            switch (flags)
            {
                case 1:
                    return FLAG.EXACT;
                case 2:
                    return FLAG.ALPHA;
                case 3:
                    return FLAG.BETA;
            }
            return FLAG.ALPHA;
        }

        public override void Clear()
        {
            // Only keys are zeroed; the other fields are overwritten on the next store into the
            // slot.
            for (int i = 0; i < __data.Length; i++)
            {
                __data[i].one_zobristKey = 0;
                __data[i].two_zobristKey = 0;
            }
            Size = 0;
            Lookups = 0;
            Hits = 0;
        }

        public override void NewSearch()
        {
            // After eight calls the age wraps to its starting value, so old entries can match the
            // current age again.
            Age = (byte)((Age + 1) & 7);  //we have storage of 3 bits, so do not increase above it
        }

        /// <summary>
        /// Returns the move for a matching key in either slot regardless of depth, or 0 when
        /// neither matches.
        /// </summary>
        public override int GetBestMove(UInt64 zkey)
        {
            UInt64 key = getKeyValue(zkey);
            if (__data[key].one_zobristKey == zkey)
            {
                return __data[key].one_bestMove;
            }
            if (__data[key].two_zobristKey == zkey)
            {
                return __data[key].two_bestMove;
            }
            return 0;
        }

        public override void DisplayHashFull()
        {
            if (MaxSize != 0)
            {
                // Size as permille of two slots per bucket: 512 buckets with Size 256 gives 256000
                // / 1024 = 250.
                Console.WriteLine("info hashfull {0}", (int)((Size * 1000) / (MaxSize * 2)));
            }
        }

        public override int GetHitPermil()
        {
            if (Lookups != 0)
            {
                // 250 hits in 1000 lookups gives 250.
                return (int)((Hits * 1000) / Lookups);
            }
            return 0;
        }
    }
}
