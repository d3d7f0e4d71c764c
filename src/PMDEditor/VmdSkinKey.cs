/*
 * Morph keys as kept for playback: a frame and a weight each, gathered into a per-morph list that
 * gives the weight at any frame by blending the two keys around it.
 */
namespace PMDEditor
{
    /// <summary>再生用表情キー</summary>
    public class VmdSkinKey : VmdFrameKey
    {
        public float Value;

        /// <summary>
        /// Only the frame and weight are copied; the frame stays as it was read, without scaling.
        /// </summary>
        public static VmdSkinKey FromVmdSkin(VmdSkin skin)
        {
            VmdSkinKey ret = new VmdSkinKey();
            ret.FrameIndex = skin.FrameIndex;
            ret.Value = skin.Value;
            return ret;
        }
    }

    /// <summary>1表情分のキー</summary>
    public class VmdSkinKeyList : VmdFrameKeyList<VmdSkinKey>
    {
        /// <summary>表情値。キーの間は直線補間</summary>
        public float GetSkinValue(int frame)
        {
            VmdSkinKey k0, k1;
            float rate;
            FindKeys(frame, out k0, out k1, out rate);
            // Keys of 0.2 at frame 10 and 0.6 at frame 20 give 0.4 at frame 15 (rate 0.5); before
            // 10 or after 20, the nearer end's value.
            return k0.Value + (k1.Value - k0.Value) * rate;
        }
    }
}
