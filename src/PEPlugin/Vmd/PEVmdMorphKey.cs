/*
 * Holds one VMD morph key: a frame number, a morph index and a weight. It is built empty, copied
 * from any IPEVmdMorphKey, or converted from and to the PMDEditor VmdSkin. The conversions carry
 * the frame and the weight. The stored frame and the ordering come from PEVmdFrameKey.
 */
namespace PEPlugin.Vmd
{
    /// <summary>VMD表情キー。</summary>
    public class PEVmdMorphKey : PEVmdFrameKey, IPEVmdMorphKey
    {
        #region データ
        /// <summary>表情インデックス</summary>
        public int m_morphIndex;
        /// <summary>表情ウェイト</summary>
        public float m_value;
        #endregion

        #region コンストラクタ
        public PEVmdMorphKey() : base() { }

        /// <summary>コピーコンストラクタ。</summary>
        public PEVmdMorphKey(PEVmdMorphKey key) : this((IPEVmdMorphKey)key) { }

        /// <summary>キャスト用コンストラクタ。</summary>
        public PEVmdMorphKey(IPEVmdMorphKey key)
        {
            // All three values are plain numbers, so the copy shares no state with the source.
            this.FrameIndex = key.FrameIndex;
            this.MorphIndex = key.MorphIndex;
            this.Value = key.Value;
        }

        /// <summary>PMDEditorのメソッドを使用する場合のキャスト用コンストラクタ。</summary>
        public PEVmdMorphKey(PMDEditor.VmdSkin key) { this.FromVmdKey(key); }
        #endregion

        #region PMDEditor変換メソッド
        /// <summary>PMDEditorの型からキャストを行う。</summary>
        public void FromVmdKey(PMDEditor.VmdSkin key)
        {
            // Only the frame and the weight are read from the VmdSkin; MorphIndex keeps whatever
            // value it already had.
            this.FrameIndex = key.FrameIndex;
            this.Value = key.Value;
        }

        /// <summary>PMDEditorの型にキャストして返す。</summary>
        public PMDEditor.VmdSkin ToVmdKey()
        {
            // The new VmdSkin is given the frame and the weight of this key.
            return new PMDEditor.VmdSkin()
            {
                FrameIndex = this.FrameIndex,
                Value = this.Value,
            };
        }
        #endregion

        #region IPEVmdMorphKey メンバ

        /// <summary>表情インデックス</summary>
        public int MorphIndex
        {
            get { return this.m_morphIndex; }
            set { this.m_morphIndex = value; }
        }

        /// <summary>表情ウェイト</summary>
        public float Value
        {
            get { return this.m_value; }
            set { this.m_value = value; }
        }

        #endregion

        #region IPEVmdFrameKey メンバ

        public int FrameIndex
        {
            // Forwards to the base property, so the frame number lives only in
            // PEVmdFrameKey.m_frame.
            get { return base.FrameIndex; }
            set { base.FrameIndex = value; }
        }

        #endregion

        // IComparable<IPEVmdMorphKey>
        public int CompareTo(IPEVmdMorphKey other
        ) { return base.CompareTo(other); }

        // ICloneable
        object System.ICloneable.Clone() { return new PEVmdMorphKey(this); }

        /// <summary>複製した自分自身を取得する。</summary>
        public new PEVmdMorphKey Clone() { return (PEVmdMorphKey)((System.ICloneable)this).Clone(); }
    }
}
