/*
 * Presents a PMX morph as a PMD-style expression through IPEExpression. It keeps its own list of
 * expression offsets beside the inherited PXOffsets. That list is filled from PXOffsets only when
 * copying a vertex morph, and this class carries later edits to either list over to neither.
 * Enable is true only while the morph kind is Vertex.
 */
using System;
using System.Collections.Generic;

using PEPlugin.Pmd;
using PEPlugin.Pmx;
using PMDEditor;
using PMDEditor.Base;

namespace PEPlugin.Pmd
{
    /// <summary>
    /// PMD表情モーフクラス
    /// </summary>
    public class PEExpression : PEPlugin.Pmx.PXMorph, IPEExpression, System.ICloneable
    {	// PEExpression : PXMorph

        #region *ctor

        /// <summary>
        /// 新しいインスタンスを初期化する
        /// </summary>
        public PEExpression()
        {
            m_offsetList = new List<IPEExpressionOffset>();
            // A new expression starts as a vertex morph, the only kind for which Enable reports
            // true.
            Kind = PmxMorph.OffsetKind.Vertex;
        }
        /// <summary>
        /// 特定のインスタンスから新しいインスタンスを初期化する
        /// </summary>
        /// <param name="m">PXMorphインスタンス</param>
        public PEExpression(PEPlugin.Pmx.PXMorph m)
            : base(m)
        {
            m_offsetList = new List<IPEExpressionOffset>();
            // Morphs of any other kind get an empty expression offset list, so Offsets shows
            // nothing for them.
            if (Kind == PmxMorph.OffsetKind.Vertex)
            {
                int offsetCount = PXOffsets.Count;
                for (int i = 0; i < offsetCount; i++)
                    m_offsetList.Add(new PEExpressionOffset(PXOffsets[i] as PEPlugin.Pmx.PXVertexMorphOffset));
            }
        }
        /// <summary>
        /// 特定のインスタンスから新しいインスタンスを初期化する
        /// </summary>
        /// <param name="ex">PEExpressionインスタンス</param>
        public PEExpression(PEExpression ex)
            : base(ex as PEPlugin.Pmx.PXMorph)
        {
            m_offsetList = PMDEditor.PmdProc.CloneList<IPEExpressionOffset>(ex.m_offsetList);
        }

        #endregion

        #region IPEExpression メンバ

        string IPEExpression.Name { get { return (this as IPXMorph).Name; } set { (this as IPXMorph).Name = value; } }
        string IPEExpression.NameE { get { return (this as IPXMorph).NameE; } set { (this as IPXMorph).NameE = value; } }
        /// <summary>
        /// Category is the Panel number cast to the enum and back, so the two share numeric values.
        /// </summary>
        ExpressionCategory IPEExpression.Category { get { return (ExpressionCategory)(this as IPXMorph).Panel; } set { (this as IPXMorph).Panel = (int)value; } }
        public List<IPEExpressionOffset> m_offsetList;
        /// <summary>
        /// Returns the live list, so callers add and remove offsets on m_offsetList directly rather
        /// than on a copy.
        /// </summary>
        IList<IPEExpressionOffset> IPEExpression.Offsets { get { return m_offsetList; } }		// 静的獲得
        bool IPEExpression.Enable { get { return (Kind == PmxMorph.OffsetKind.Vertex); } }
        #endregion

        #region ICloneable メンバ

        object System.ICloneable.Clone() { return new PEExpression(this); }
        /// <summary>
        /// ディープコピーを行う
        /// </summary>
        /// <returns>クローンされたインスタンス</returns>
        public new PEExpression Clone() { return new PEExpression(this); }

        #endregion
    }
}
