/*
 * Builds old-to-new index tables for list edits and clamps looked-up values; the adjust classes
 * read the new value of a stored index i as table[i].
 */
using System;

namespace PMDEditor
{
    /// <summary>
    /// Index 付け替え表の生成
    /// </summary>
    public static class IndexRemap
    {
        public static int[] Insert(int len, int pos)
        {
            return IndexRemap.Insert(len, pos, 1);
        }
        public static int[] Insert(int len, int pos, int n)
        {
            var remap = new int[len];
            for (int i = 0; i < len; i++)
                remap[i] = (i < pos) ? i : i + n;
            return remap;
        }
        public static int[] Remove(int len, int pos)
        {
            return IndexRemap.Remove(len, pos, 1);
        }
        public static int[] Remove(int len, int pos, int n)
        {
            var remap = new int[len];
            // Entries from pos on drop by n: len 5, pos 2, n 1 gives {0,1,1,2,3}.
            for (int i = 0; i < len; i++)
                remap[i] = (i < pos) ? i : i - n;
            return remap;
        }
        public static int[] Swap(int len, int pos1, int pos2)
        {
            var remap = new int[len];
            for (int i = 0; i < len; i++)
                remap[i] = i;
            // Starts from the identity table and exchanges two entries: len 4, swapping 1 and 3,
            // gives {0,3,2,1}. Equal positions leave the identity unchanged.
            remap[pos1] = pos2;
            remap[pos2] = pos1;
            return remap;
        }

        public static int Clip(int ix, int min, int max)
        {
            var val = ix;
            // Raises the value to min, then lowers it to max: Clip(7,-1,5) is 5 and Clip(-3,-1,5)
            // is -1. If min exceeds max, the result is max.
            val = Math.Max(val, min);
            val = Math.Min(val, max);
            return val;
        }
    }
}
