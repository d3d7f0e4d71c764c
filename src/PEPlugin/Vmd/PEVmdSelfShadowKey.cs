/*
 * Holds one VMD self-shadow key: a frame number, a shadow mode and a distance. It converts both
 * ways with the PMDEditor VmdSelfShadow and can copy from any IPEVmdSelfShadowKey. All three
 * values are copied as plain numbers, so copies share no state.
 */
namespace PEPlugin.Vmd
{
    /// <summary>VmdフレームキーのセルフシャドウキーC#ラッパ。</summary>
    public class PEVmdSelfShadowKey : PEVmdFrameKey, IPEVmdSelfShadowKey
    {
        // VmdのセルフシャドウキーのC#ラッパ
        #region 変数群
        /// <summary>モード。</summary>
        public int m_mode;
        /// <summary>視点から影の距離。</summary>
        public float m_dist;
        #endregion

        #region コンストラクタ
        public PEVmdSelfShadowKey() : base() { }
        
        /// <summary>コピーコンストラクタ。</summary>
        public PEVmdSelfShadowKey(PEVmdSelfShadowKey key) : this((IPEVmdSelfShadowKey)key) { }

        /// <summary>キャスト用コンストラクタ。</summary>
        public PEVmdSelfShadowKey(IPEVmdSelfShadowKey key)
        {
            this.FrameIndex = key.FrameIndex;
            // Mode is kept as an int here, but VmdSelfShadow.ToBytes stores it in a single byte,
            // so only values 0 to 255 survive a round trip through bytes.
            this.Mode = key.Mode;
            this.Distance = key.Distance;
        }

        /// <summary>PMDEditorのメソッドを使用する場合のキャスト用コンストラクタ。</summary>
        public PEVmdSelfShadowKey(PMDEditor.VmdSelfShadow key) { this.FromVmdKey(key); }
        #endregion

        #region PMDEditor変換メソッド
        /// <summary>PMDEditorの型からキャストを行う。</summary>
        public void FromVmdKey(PMDEditor.VmdSelfShadow key)
        {
            this.FrameIndex = key.FrameIndex;
            // These are the same three values as in the interface copy, read from the PMDEditor
            // fields of the same names.
            this.Mode = key.Mode;
            this.Distance = key.Distance;
        }

        /// <summary>PMDEditorの型にキャストして返す。</summary>
        public PMDEditor.VmdSelfShadow ToVmdKey()
        {
            // The fresh VmdSelfShadow receives these values, replacing the defaults its own
            // constructor sets.
            return new PMDEditor.VmdSelfShadow()
            {
                FrameIndex = this.FrameIndex,
                Mode = this.Mode,
                Distance = this.Distance,
            };
        }
        #endregion

        #region IPEVmdSelfShadowKey メンバ

        /// <summary>モード。</summary>
        public int Mode
        {
            get { return this.m_mode; }
            set { this.m_mode = value; }
        }

        /// <summary>視点から影の距離。</summary>
        public float Distance
        {
            get { return this.m_dist; }
            set { this.m_dist = value; }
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

        // IComparable<IPEVmdSelfShadowKey>
        public int CompareTo(IPEVmdSelfShadowKey other
        ) { return base.CompareTo(other); }

        // ICloneable
        object System.ICloneable.Clone() { return new PEVmdSelfShadowKey(this); }

        /// <summary>複製した自分自身を取得する。</summary>
        public new PEVmdSelfShadowKey Clone() { return (PEVmdSelfShadowKey)((System.ICloneable)this).Clone(); }
    }
}
