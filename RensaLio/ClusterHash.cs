/*
 * Transposition table for a game-tree search: each key, masked to a power-of-two range, picks a
 * cluster of three consecutive slots holding key, depth, bound flag, 16-bit value, best move and a
 * search age. RecordEntry updates the slot that already holds the key, or else evicts the slot
 * whose age and depth score highest. ProbeTable and GetBestMove scan the same cluster. NewSearch
 * advances the age that RecordEntry stamps on entries and uses to rank eviction, while Lookups and
 * Hits feed the per-mille statistics.
 */
using System;

namespace RensaLio
{
    public class ClusterHash : IHashTable
    {
        private const int ClusterSize = 3;

        private struct Entry
        {
            public ulong zobristKey;
            public Int16 depth;

            public byte age;
            public byte flags;
            public short val;
            public int bestMove;

            /// <summary>
            /// Clear puts this depth on empty slots. RecordEntry clamps real depths to at least 0
            /// and age scores top out at 15*256, so an empty slot always outranks a stored entry
            /// when choosing what to replace.
            /// </summary>
            private const Int16 NoDepth = -10000;

            public void Clear()
            {
                zobristKey = 0;
                depth = NoDepth;
                val = 0;
                bestMove = 0;
                flags = 0;
                age = 0;
            }
        }

        const int AgeSize = 16;

        Entry[] data;
        UInt64 Size;
        UInt64 MaxSize;
        UInt64 KeyMask; // Maske für Hashkey wegen MaxSize-1

        byte Age;

        int[] AgeScores = new int[AgeSize];

        private void SetAge(int age)
        {
            Age = (byte)age;
            for (int d = 0; d < AgeSize; d++)
            {

                // For the current age d is 0, so AgeScores maps an entry stamped d searches ago
                // (modulo 16) to d*256; with Age 5, an entry of age 3 scores 512 and one of age 6,
                // fifteen searches back after the wrap, scores 3840.
                int i = age - d;
                if (i < 0)
                    i += AgeSize;
                AgeScores[i] = d * 256;
            }

        }

        public ClusterHash(int MB)
        {
            ResizeMB(MB);
            SetAge(0);
            // Clear runs after ResizeMB so that fresh slots carry NoDepth instead of the array's
            // default depth 0.
            Clear();
        }


        public override void Clear()
        {
            for (int i = 0; i < data.Length; i++)
                data[i].Clear();

            Size = 0;
            Lookups = 0;
            Hits = 0;
        }

        static UInt64 getSize(int mbs) 
        {
            unchecked
            {
                UInt64 bytes = ((UInt64)mbs * 1024 * 1024);
                UInt64 entry_size = (UInt64)System.Runtime.InteropServices.Marshal.SizeOf(new Entry());
                UInt64 size = bytes / entry_size;
                // Smears the highest set bit of the slot count downward, then halving and adding
                // one leaves the largest power of two not above it; for example 43690 becomes
                // 32768, and a count of 0 gives 1.
                size |= (size >> 1);
                size |= (size >> 2);
                size |= (size >> 4);
                size |= (size >> 8);
                size |= (size >> 16);
                size |= (size >> 32);
                size >>= 1;
                size++;
                return size;
            }

        }

        public override void DisplayHashFull()
        {
            if (MaxSize == 0)
                return;
            // Prints the fill level in permille in the UCI "info hashfull" form; Size counts slots
            // whose key was 0 before they were written.
            Console.WriteLine("info hashfull {0}", (int)(Size * 1000 / MaxSize));
        }

        UInt64 getKeyValue(UInt64 zkey)
        {
            unchecked
            {
                return zkey & KeyMask;
            }
        }

        public override int GetHitPermil()
        {
            return Lookups == 0 ? 0 : (int)((Hits * 1000) / Lookups);
        }

        public override void NewSearch()
        {
            Age++;
            if (Age >= AgeSize)
                Age -= AgeSize;
            SetAge(Age);

        }

        public override void ResizeMB(int mb)
        {
            MaxSize = getSize(mb);
            KeyMask = MaxSize - 1;
            // The two extra slots let the cluster that starts at the last masked index, MaxSize-1,
            // read up to MaxSize+1 without leaving the array; neighbouring keys share overlapping
            // clusters.
            data = new Entry[MaxSize + ClusterSize - 1];
            Size = 0;
            Lookups = 0;
            Hits = 0;
        }

        public override bool ProbeTable(UInt64 zkey, int depth, int ply, int alpha, int beta, ref int val, ref int hashMove)
        {
            Lookups++;
            UInt64 key_value = getKeyValue(zkey);
            if (depth < 0) depth = 0;
            for (ulong i = 0; i < ClusterSize; i++)
            {
                if (data[key_value + i].zobristKey == zkey)
                {
                    // hashMove is set before the depth test, so a match that is too shallow still
                    // hands back its move while the method returns false.
                    hashMove = data[key_value + i].bestMove;
                    if (data[key_value + i].depth < depth)
                    {
                        return false;
                    }

                    val = data[key_value + i].val;
                    FLAG f = toFLAG(data[key_value + i].flags);
                    if (f == FLAG.EXACT)
                    {
                        ++Hits;
                        // Only EXACT values were converted by searchValueToHashValue when stored,
                        // so only they are converted back with ply; the result is then clamped
                        // into [alpha, beta].
                        val = hashValueToSearchValue(val, ply);
                        if (val > beta)
                            val = beta;
                        if (val < alpha)
                            val = alpha;

                        return true;
                    }
                    else if (f == FLAG.ALPHA && val <= alpha)
                    {
                        // An ALPHA bound at or below alpha, or a BETA bound at or above beta,
                        // gives a cutoff and returns the window edge; any other bound returns
                        // false.
                        val = alpha;
                        ++Hits;
                        return true;
                    }
                    else if (f == FLAG.BETA && val >= beta)
                    {
                        val = beta;
                        ++Hits;
                        return true;
                    }
                    else
                        return false;


                }
            }

            return false;
        }

        public override void RecordEntry(UInt64 zkey, int depth, int ply, FLAG flag, int val, int best_move)
        {
            UInt64 key_value = getKeyValue(zkey);
            if (depth <= 0)
                depth = 0;
            if (flag == FLAG.EXACT)
                val = searchValueToHashValue(val, ply);
            UInt64 replaceIndex = 0;
            int bestScore = int.MinValue;
            for (ulong i = 0; i < ClusterSize; i++)
            {
                if (data[key_value + i].zobristKey == zkey)
                {
                    UInt64 index = key_value + i;
                    // A matching slot always gets the current age. Its data is replaced only by a
                    // search at least as deep, and a zero best_move never erases a stored move. A
                    // deeper entry keeps its data but gains best_move if it had none.
                    data[index].age = Age;

                    if (data[index].depth <= depth)
                    {
                        data[index].depth = (Int16)depth;
                        data[index].flags = fromFLAG(flag);
                        data[index].val = (Int16)val;
                        if (best_move != 0)
                            data[index].bestMove = best_move;
                    }
                    else if (data[index].bestMove == 0)
                    {
                        data[index].bestMove = best_move;
                    }
                    return;
                }
                else
                {
                    // A higher score means older and shallower: with Age 5, an age-3 entry of
                    // depth 10 scores 502 and a current entry of depth 4 scores -4, so the first
                    // is evicted. The first slot always beats int.MinValue, so replaceIndex always
                    // lands inside the cluster.
                    int score = AgeScores[data[key_value + i].age] - data[key_value + i].depth;
                    if (score > bestScore)
                    {
                        bestScore = score;
                        replaceIndex = key_value + i;
                    }
                }
            }
            // kein Platz gefunden, ersetze Index

            if (data[replaceIndex].zobristKey == 0)
                ++Size;

            data[replaceIndex].zobristKey = zkey;
            data[replaceIndex].depth = (Int16)depth;

            data[replaceIndex].age = Age;
            data[replaceIndex].flags = fromFLAG(flag);
            data[replaceIndex].val = (Int16)val;
            data[replaceIndex].bestMove = best_move;
        }

        public override int GetBestMove(ulong zkey)
        {
            UInt64 key_value = getKeyValue(zkey);
            for (ulong i = 0; i < ClusterSize; i++)
            {
                if (data[i + key_value].zobristKey == zkey)
                    return data[i + key_value].bestMove;
            }
            return 0;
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
                default:
                    return 0;

            }
        }

        static FLAG toFLAG(byte flags)
        {
            // Only the low two bits are decoded; 0, the flag of a cleared slot, maps to ALPHA like
            // any other code.
            flags &= 3; // bei ClusterHash sollten die oberen Bits angeblich nicht benutzt werden
            switch (flags)
            {
                case 1:
                    return FLAG.EXACT;
                case 2:
                    return FLAG.ALPHA;
                case 3:
                    return FLAG.BETA;
                default:
                    return FLAG.ALPHA;
            }
        }

    }
}
