/*
 * Holds one VMD lighting key: a frame number plus color and direction vectors. A key is built
 * empty, copied from any IPEVmdLightKey with new vectors, or converted from and to the PMDEditor
 * VmdLight. The stored frame and the ordering come from PEVmdFrameKey.
 */
using PEPlugin.Pmd;

namespace PEPlugin.Vmd
{
    /// <summary>VMD照明キー。</summary>
    public class PEVmdLightKey : PEVmdFrameKey, IPEVmdLightKey
    {
        #region データ
        /// <summary>色</summary>
        public SDX.V3 m_col = new SDX.V3();
        /// <summary>方向</summary>
        public SDX.V3 m_dir = new SDX.V3();
        #endregion

        #region コンストラクタ
        public PEVmdLightKey() : base() { }

        /// <summary>コピーコンストラクタ。</summary>
        public PEVmdLightKey(PEVmdLightKey key) : this((IPEVmdLightKey)key) { }

        /// <summary>キャスト用コンストラクタ。</summary>
        public PEVmdLightKey(IPEVmdLightKey key)
        {
            this.FrameIndex = key.FrameIndex;
            // New vectors give this key its own vector objects instead of the source key's.
            this.Color = new SDX.V3(key.Color);
            this.Direction = new SDX.V3(key.Direction);
        }

        /// <summary>PMDEditorのメソッドを使用する場合のキャスト用コンストラクタ。</summary>
        public PEVmdLightKey(PMDEditor.VmdLight key) { this.FromVmdKey(key); }
        #endregion

        #region PMDEditor変換メソッド
        /// <summary>PMDEditorの型からキャストを行う。</summary>
        public void FromVmdKey(PMDEditor.VmdLight key)
        {
            this.FrameIndex = key.FrameIndex;
            // This path assigns the VmdLight vectors to the fields directly, while ToVmdKey builds
            // new SDX.V3 values from them.
            this.m_col = key.Color;
            this.m_dir = key.Direction;
        }

        /// <summary>PMDEditorの型にキャストして返す。</summary>
        public PMDEditor.VmdLight ToVmdKey()
        {
            return new PMDEditor.VmdLight()
            {
                FrameIndex = this.FrameIndex,
                Color = new SDX.V3(this.m_col),
                Direction = new SDX.V3(this.m_dir),
            };
        }
        #endregion

        #region IPEVmdLightKey メンバ

        /// <summary>色</summary>
        public IPEVector3 Color
        {
            get { return this.m_col; }
            // Only an SDX.V3 passes this cast; any other IPEVector3 throws InvalidCastException,
            // and Direction behaves the same way.
            set { this.m_col = (PEPlugin.SDX.V3)value; }
        }

        /// <summary>方向</summary>
        public IPEVector3 Direction
        {
            get { return this.m_dir; }
            set { this.m_dir = (PEPlugin.SDX.V3)value; }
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

        // IComparable<IPEVmdLightKey>
        public int CompareTo(IPEVmdLightKey other
        ) { return base.CompareTo(other); }

        // ICloneable
        object System.ICloneable.Clone() { return new PEVmdLightKey(this); }

        /// <summary>複製した自分自身を取得する。</summary>
        public new PEVmdLightKey Clone() { return (PEVmdLightKey)((System.ICloneable)this).Clone(); }
    }
}
