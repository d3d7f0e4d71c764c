/*
 * Adds the IPXFace view to PMDEditor's PmxFace: the base class holds the PmxFace data while three
 * interface-only properties hold the face's corners as IPXVertex references, and copying or
 * cloning carries both over.
 */
using System;
using PEPlugin;
using PEPlugin.SDX;
using SDX = PEPlugin.SDX;
using PMDEditor;

namespace PEPlugin.Pmx
{
    /// <summary>
    /// IPXFaceの既定の実装です
    /// </summary>
    public class PXFace : PMDEditor.PmxFace, PEPlugin.Pmx.IPXFace, System.ICloneable
    {
        /// <summary>
        /// コンストラクタです
        /// </summary>
        public PXFace()
        {

        }
        /// <summary>
        /// コンストラクタです
        /// </summary>
        /// <param name="f">コピー対象の面</param>
        public PXFace(PMDEditor.PmxFace f) : base(f)
        {

        }
        /// <summary>
        /// コンストラクタです
        /// </summary>
        /// <param name="f">コピー対象の面</param>
        public PXFace(PXFace f) : base((PMDEditor.PmxFace)f)
        {
            ((IPXFace)this).Vertex1 = ((IPXFace)f).Vertex1;
            ((IPXFace)this).Vertex2 = ((IPXFace)f).Vertex2;
            ((IPXFace)this).Vertex3 = ((IPXFace)f).Vertex3;
        }
        #region IPXFace の実装
        /// <summary>
        /// These auto-properties are separate from the PmxFace base data, so PXFace(PmxFace) leaves
        /// them null until they are assigned.
        /// </summary>
        IPXVertex IPXFace.Vertex1 { get; set; }
        IPXVertex IPXFace.Vertex2 { get; set; }
        IPXVertex IPXFace.Vertex3 { get; set; }
        #endregion
        #region ICloneable の実装

        /// <summary>
        /// Clones share the three vertex objects with the source face; only the face itself is new.
        /// </summary>
        object System.ICloneable.Clone()
        {
            return new PXFace(this);
        }
        /// <summary>
        /// 自身のクローンを生成します
        /// </summary>
        /// <returns></returns>
        public PXFace Clone()
        {
            return new PXFace(this);
        }
        #endregion
    }
}
