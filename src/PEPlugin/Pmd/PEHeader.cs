/*
 * Extends the PMX model-info base with the two PMD-only header values, a version number and an
 * English-name flag, and exposes them through IPEHeader. The name and comment members of IPEHeader
 * hold no state of their own. They forward to the base's IPXModelInfo implementation, so both
 * interfaces read and write the same strings.
 */
using System;
using PEPlugin.Pmx;

namespace PEPlugin.Pmd
{
    /// <summary>
    /// PMDヘッダクラス<para/>
    /// PMXモデル情報クラスでPMDヘッダクラスの機能は代用できる
    /// </summary>
    public class PEHeader : PXModelInfo, IPEHeader, System.ICloneable
    {
        /// <summary>PMDバージョン</summary>
        public float m_ver;
        /// <summary>名前など英語を使っているか</summary>
        public bool m_ename;

        /// <summary>
        /// コンストラクター
        /// </summary>
        public PEHeader()
            : base()
        {
            // New headers start at version 1.0 with the English flag on. The info-based
            // constructor below uses the same defaults and takes neither value from info.
            m_ver = 1.0f;
            m_ename = true;
        }

        /// <summary>
        /// モデル情報による初期化
        /// </summary>
        /// <param name="info"></param>
        public PEHeader(PXModelInfo info)
            : base(info)
        {
            m_ver = 1.0f;
            m_ename = true;
        }

        /// <summary>
        /// コピーコンストラクタ
        /// </summary>
        /// <param name="h"></param>
        public PEHeader(PEHeader h)
            : base(h)
        {
            // Only the two PMD fields are copied here; the base copy constructor handles names and
            // comments.
            m_ver = h.m_ver;
            m_ename = h.m_ename;
        }

        #region インタフェースの継承

        float IPEHeader.Version
        { get { return m_ver; } set { m_ver = value; } }

        string IPEHeader.ModelName
        {
            get { return (this as IPXModelInfo).ModelName; }
            set { (this as IPXModelInfo).ModelName = value; }
        }
        string IPEHeader.ModelNameE
        {
            get { return (this as IPXModelInfo).ModelNameE; }
            set { (this as IPXModelInfo).ModelNameE = value; }
        }
        string IPEHeader.Comment
        {
            get { return (this as IPXModelInfo).Comment; }
            set { (this as IPXModelInfo).Comment = value; }
        }
        string IPEHeader.CommentE
        {
            get { return (this as IPXModelInfo).CommentE; }
            set { (this as IPXModelInfo).CommentE = value; }
        }
        bool IPEHeader.EnglishName
        { get { return m_ename; } set { m_ename = value; } }

        object System.ICloneable.Clone()
        {
            // Both Clone forms build a new header through the copy constructor, so the clone
            // carries this header's version, flag and base fields.
            PEHeader i = new PEHeader(this);
            return i;
        }
        public PEHeader Clone()
        {
            PEHeader i = new PEHeader(this);
            return i;
        }
        #endregion
    }
}
