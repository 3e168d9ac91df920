/*
 * Direct-mapped hash table of PawnHashEntry values in which each key, masked to a power-of-two
 * MaxSize, selects exactly one slot. Write overwrites that slot unconditionally, and Probe returns
 * whatever the slot holds without comparing keys, so a caller has to check the entry's key itself.
 */
using System;

namespace RensaLio
{
    public class PawnHashTable
    {
        PawnHashEntry[] table;

        public UInt64 Size;  // Anzahl der belegten Eintraege
        public UInt64 MaxSize;   // maximale Anzahl der Eintraege in der Tabelle (waehrend Arraygroesse loesungsabhaengig groesser ist)


        UInt64 getSize(int mbs)
        {
            unchecked
            {
                UInt64 bytes = ((UInt64)mbs * 1024 * 1024);
                UInt64 entry_size = (UInt64)System.Runtime.InteropServices.Marshal.SizeOf(new PawnHashEntry());
                UInt64 size = bytes / entry_size;
                // Same rounding as ClusterHash.getSize, giving the largest power of two not above
                // bytes divided by entry size, so KeyMask = MaxSize-1 keeps every masked key
                // inside the array.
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

        int defaultSizeMB = 8;
        public int DefaultSizeMB
        {
            // Only the parameterless constructor reads defaultSizeMB, so setting it afterwards
            // does not resize the table.
            set { defaultSizeMB = value; }
        }

        UInt64 KeyMask; // Maske für Hashkey wegen MaxSize-1



        public PawnHashTable()
        {
            ResizeMB(defaultSizeMB);
        }

        public PawnHashTable(int mb)
        {
            ResizeMB(mb);
        }

        public void ResizeMB(int mb)
        {
            MaxSize = getSize(mb);
            KeyMask = MaxSize - 1;
            table = new PawnHashEntry[MaxSize];
            Size = 0;

        }


        UInt64 getKeyValue(UInt64 zkey)
        {
            unchecked
            {
                return zkey & KeyMask;
            }
        }

        public PawnHashEntry Probe(UInt64 zkey)
        {
            UInt64 key_value = getKeyValue(zkey);
            return table[key_value];
        }

        public void Write(UInt64 zkey, PawnHashEntry entry)
        {
            UInt64 key_value = getKeyValue(zkey);
            // Size grows only when the slot's old ZobristPawnKey was 0, so overwriting a used slot
            // leaves the count unchanged.
            if (table[key_value].ZobristPawnKey == 0)
                ++Size;

            table[key_value] = entry;
        }

        public void Clear()
        {
            for (int i = 0; i < table.Length; i++)
                table[i].Clear();
            Size = 0;
        }

        public int getHashFull()
        {
            if (MaxSize == 0)
                return 0;
            // Fill level in permille; for example, 512 slots used out of 4096 gives 125.
            return (int)(Size * 1000 / MaxSize);
        }
    }
}
