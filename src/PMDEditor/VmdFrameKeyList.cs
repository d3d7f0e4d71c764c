using System.Collections.Generic;

namespace PMDEditor
{
    /// <summary>
    /// Keys of one track (a bone, a morph, the camera or the light), at most one per frame and, after
    /// Normalize, in frame order.
    /// </summary>
    public class VmdFrameKeyList<T> : List<T> where T : VmdFrameBase, new()
    {
        /// <summary>指定フレームのキーの位置。なければ -1</summary>
        public int FindFrameIndex(int frame)
        {
            return this.FindIndex(key => key.FrameIndex == frame);
        }

        /// <summary>フレーム順に並べる</summary>
        public void Normalize()
        {
            this.Sort(VmdFrameBase.Compare);
        }

        /// <summary>
        /// The keys around a frame of the normalized list: k0 the last key at or before it, k1 the
        /// next one, and rate the frame's place between them (0 at k0, towards 1 at k1). Before the
        /// first key and after the last both are that key, with rate 0; with no keys both are a new
        /// key.
        /// </summary>
        public void FindKeys(int frame, out T k0, out T k1, out float rate)
        {
            rate = 0.0f;
            if (this.Count == 0)
            {
                k0 = k1 = new T();
                return;
            }
            if (frame <= this[0].FrameIndex)
            {
                k0 = k1 = this[0];
                return;
            }

            int lo = 0;
            int hi = this.Count;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (this[mid].FrameIndex <= frame)
                    lo = mid;
                else
                    hi = mid;
            }
            k0 = this[lo];
            if (lo + 1 >= this.Count)
            {
                k1 = k0;
                return;
            }
            k1 = this[lo + 1];
            rate = (float)(frame - k0.FrameIndex) / (k1.FrameIndex - k0.FrameIndex);
        }
    }
}
