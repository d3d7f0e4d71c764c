/*
 * Exposes PmxHeader through IPXHeader as version, string encoding and additional UV count, using
 * explicit interface members, and adds typed and untyped copying. The default constructor passes
 * 2.0f to the base. The other two constructors copy from an existing header.
 */
using PEPlugin.Pmd;
using System;
using PEPlugin.Vmd;
using PMDEditor;
using SlimDX;
using PEPlugin.Pmx;

namespace PEPlugin.Pmx
{
    /// <summary>
    /// PMXHeaderのインターフェイス。
    /// </summary>
    public class PXHeader : PmxHeader, IPXHeader, ICloneable
    {
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public PXHeader() : base(2.0f) { }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="h"></param>
        public PXHeader(PmxHeader h) : base(h) { }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="header"></param>
        public PXHeader(PXHeader header) : base(header) { }

        #region IPXHeader メンバ

        /// <summary>
        /// バージョン
        /// </summary>
        float IPXHeader.Version
        {
            // The interface's version maps directly onto the base Ver.
            get { return Ver; }
            set { Ver = value; }
        }

        /// <summary>
        /// 文字列エンコード
        /// </summary>
        int IPXHeader.StringEncode
        {
            // The encoding is exposed as a plain int, and any value is cast to StringEncType
            // without a range check.
            get { return (int)ElementFormat.StringEnc; }
            set { ElementFormat.StringEnc = (PmxElementFormat.StringEncType)value; }
        }

        /// <summary>
        /// 追加UV数（0～4）
        /// </summary>
        int IPXHeader.UVACount
        {
            get { return ElementFormat.UVACount; }
            set
            {
                // Clamped into 0 to 4 before storing, so -1 becomes 0, 7 becomes 4, and 3 stays 3.
                int count = (value < 0) ? 0 : value;
                count = (count > 4) ? 4 : count;
                ElementFormat.UVACount = count;
            }
        }
        #endregion

        #region ICloneable メンバ

        /// <summary>
        /// Both Clone forms build a new PXHeader through the copy constructor. The public one
        /// returns the concrete type so callers need no cast.
        /// </summary>
        object ICloneable.Clone()
        {
            return new PXHeader(this);
        }

        /// <summary>
        /// 複製を作成する。
        /// </summary>
        /// <returns></returns>
        public PXHeader Clone()
        {
            return new PXHeader(this);
        }
        #endregion
    }
}
