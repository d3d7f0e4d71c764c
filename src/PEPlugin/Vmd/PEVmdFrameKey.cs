/*
 * Base for the VMD key wrappers: it stores only the frame number, orders keys by it and can copy
 * it from a PMDEditor VmdFrameBase. The derived key classes forward FrameIndex here and use this
 * class's CompareTo, so sorting any key type compares frame numbers.
 */
namespace PEPlugin.Vmd
{
    /// <summary>Vmdフレームキーのフレーム部分のC#ラッパ。</summary>
    public class PEVmdFrameKey : IPEVmdFrameKey
    {
        #region 変数群
        /// <summary>フレーム番号</summary>
        public int m_frame;
        #endregion

        #region コンストラクタ
        public PEVmdFrameKey() : base() { }

        /// <summary>コピーコンストラクタ。</summary>
        public PEVmdFrameKey(PEVmdFrameKey key) { this.FrameIndex = key.FrameIndex; }

        /// <summary>PMDEditorのメソッドを使用する場合のキャスト用コンストラクタ。</summary>
        public PEVmdFrameKey(PMDEditor.VmdFrameBase key) { this.FromVmdKey(key); }
        #endregion

        #region PMDEditor変換メソッド
        /// <summary>PMDEditorの型からキャストを行う。</summary>
        public void FromVmdKey(PMDEditor.VmdFrameBase key) { this.FrameIndex = key.FrameIndex; }
        #endregion

        #region IPEVmdFrameKey メンバ

        /// <summary>フレーム番号</summary>
        public int FrameIndex
        {
            // Any int is stored as given, negative values included; no range check is made.
            get { return this.m_frame; }
            set { this.m_frame = value; }
        }

        #endregion

        // IComparable<IPEVmdFrameKey>
        public int CompareTo(IPEVmdFrameKey other) { return this.FrameIndex - other.FrameIndex; }

        // ICloneable
        object System.ICloneable.Clone() { return new PEVmdFrameKey(this); }

        /// <summary>複製した自分自身を取得する。</summary>
        public PEVmdFrameKey Clone() { return (PEVmdFrameKey)((System.ICloneable)this).Clone(); }
    }
}
