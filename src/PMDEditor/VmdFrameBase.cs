/*
 * Frame number shared by every VMD key, and the ordering of keys by it that
 * VmdFrameKeyList.Normalize sorts with.
 */
using System.Collections.Generic;

namespace PMDEditor
{
    public abstract class VmdFrameBase:IComparer<VmdFrameBase>
    {
        public int FrameIndex;
        public static int Compare(VmdFrameBase x, VmdFrameBase y)
        {
            // Negative, zero or positive as x comes before, at or after y; frames 5 and 8 give -3.
            return x.FrameIndex - y.FrameIndex;
        }
        int IComparer<VmdFrameBase>.Compare(VmdFrameBase x, VmdFrameBase y) { return Compare(x, y); }
    }
    public class VmdFrameKey:VmdFrameBase
    {
        public int PreFrameIndex = -1;
    }
}
