/*
 * Declares the interface for a table that stores search results under a 64-bit key, with lookup
 * and hit counters shared by every implementation. It also has two helpers that shift any score
 * beyond ±9000 by the ply, so a stored score does not depend on the ply where it was found.
 */
namespace RensaLio {
    public abstract class IHashTable {
        public ulong Lookups = 0;
        public ulong Hits = 0;
        public ulong HitsNever = 0;

        public abstract void ResizeMB(int mb);
        public abstract bool ProbeTable(ulong zkey, int depth, int ply, int alpha, int beta, ref int val, ref int hash_move);
        public abstract void RecordEntry(ulong zkey, int depth, int ply, FLAG flag, int val, int best_move);
        public abstract void NewSearch();
        public abstract void Clear();
        public abstract int GetBestMove(ulong zkey);
        public abstract void DisplayHashFull();
        public abstract int GetHitPermil();
        
        protected int hashValueToSearchValue(int val, int ply) {
            if (val < -9000) val += ply;
            if (val >  9000) val -= ply;
            return val;
        }
        /// <summary>
        /// A positive score beyond 9000 gains the ply, so 9990 stored at ply 5 becomes 9995.
        /// hashValueToSearchValue reverses this at the reading ply, so it gives 9992 at ply 3.
        /// </summary>
        protected int searchValueToHashValue(int val, int ply) {
            if (val < -9000) val -= ply;
            if (val >  9000) val += ply;
            return val;
        }

    }

}
