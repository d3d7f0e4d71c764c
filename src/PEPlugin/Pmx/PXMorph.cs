/*
 * Extends the PMX morph, whose offsets live in the base OffsetList, with PXOffsets, a parallel
 * list of object-view offset wrappers. UpdateFromBase rebuilds PXOffsets from OffsetList, choosing
 * the wrapper type from the morph kind and letting each wrapper resolve itself against the model.
 * ConvertToBase goes the other way: it picks the one lookup table that matches the kind and has
 * every wrapper turn its references into indices. It then refills OffsetList with those same
 * wrapper objects. Copying a plain PmxMorph leaves PXOffsets empty, while copying a PXMorph copies
 * its wrapper list.
 */
using System;
using System.Collections.Generic;

using SlimDX;
using PEPlugin.SDX;
using PMDEditor.Base;
using PEPlugin.Pmd;

namespace PEPlugin.Pmx
{
    /// <summary>
    /// PMXモーフクラス
    /// </summary>
    public class PXMorph : PMDEditor.PmxMorph, IPXMorph, System.ICloneable
    {
        #region *ctor

        /// <summary>
        /// 新しいインスタンスを生成する
        /// </summary>
        public PXMorph()
        {
            // A new morph starts with an empty wrapper list, so Offsets is never null after
            // construction.
            PXOffsets = new List<IPXMorphOffset>();
        }
        /// <summary>
        /// 特定のインスタンスとオフセット配列から新しいインスタンスを生成する
        /// </summary>
        /// <param name="m">ベースクラスのインスタンス</param>
        public PXMorph(PMDEditor.PmxMorph m)
            : base(m, false)
        {
            // PXOffsets stays empty until UpdateFromBase fills it from OffsetList.
            PXOffsets = new List<IPXMorphOffset>();
        }
        /// <summary>
        /// 特定のインスタンスとオフセット配列から新しいインスタンスを生成する
        /// </summary>
        /// <param name="m">ローカルクラスのインスタンス</param>
        public PXMorph(PXMorph m)
            : base(m as PMDEditor.PmxMorph, false)
        {
            // The wrapper list of m is copied through CloneList rather than rebuilt from
            // OffsetList.
            PXOffsets = PMDEditor.PmdProc.CloneList<IPXMorphOffset>(m.PXOffsets);
        }

        #endregion

        #region UpdateFromBase, ConvertToBase

        /// <summary>
        /// ローカルクラスからベースクラスのデータを反映・展開する
        /// </summary>
        /// <param name="px">対応するPMX</param>
        public void UpdateFromBase(PXPmx px)
        {
            // Clearing before adding keeps each loop index equal to the position of the wrapper
            // just added, which the update calls below rely on.
            PXOffsets.Clear();
            PXOffsets.Capacity = OffsetList.Count;
            // A kind outside the listed cases leaves PXOffsets empty.
            switch (Kind)
            {
                #region グループモーフ
                case OffsetKind.Group:
                    // Group offsets are all wrapped in a first pass and updated in a second pass.
                    // The other kinds wrap and update each offset in the same step.
                    for (int g = 0; g < OffsetList.Count; g++)
                    {
                        PXOffsets.Add(new PXGroupMorphOffset(OffsetList[g] as PMDEditor.PmxGroupMorph));
                    }
                    for (int g = 0; g < PXOffsets.Count; g++)
                    {
                        (PXOffsets[g] as PXGroupMorphOffset).UpdateFromBase(px);
                    }
                    break;
                #endregion
                #region 頂点モーフ
                case OffsetKind.Vertex:
                    for (int v = 0; v < OffsetList.Count; v++)
                    {
                        // Each base offset is cast to the vertex type and wrapped, and the wrapper
                        // is then resolved against px at index v.
                        PXOffsets.Add(new PXVertexMorphOffset(OffsetList[v] as PMDEditor.PmxVertexMorph));
                        (PXOffsets[v] as PXVertexMorphOffset).UpdateFromBase(px);
                    }
                    break;
                #endregion
                #region ボーンモーフ
                case OffsetKind.Bone:
                    for (int b = 0; b < OffsetList.Count; b++)
                    {
                        PXOffsets.Add(new PXBoneMorphOffset(OffsetList[b] as PMDEditor.PmxBoneMorph));
                        (PXOffsets[b] as PXBoneMorphOffset).UpdateFromBase(px);
                    }
                    break;
                #endregion
                #region 材質モーフ
                case OffsetKind.Material:
                    for (int m = 0; m < OffsetList.Count; m++)
                    {
                        PXOffsets.Add(new PXMaterialMorphOffset(OffsetList[m] as PMDEditor.PmxMaterialMorph));
                        (PXOffsets[m] as PXMaterialMorphOffset).UpdateFromBase(px);
                    }
                    break;
                #endregion
                #region UV(追加UV)モーフ
                case OffsetKind.UV:
                // Plain UV and the four additional UV kinds share one wrapper type here, and they
                // share the vertex table on conversion.
                case OffsetKind.UVA1: case OffsetKind.UVA2: case OffsetKind.UVA3: case OffsetKind.UVA4:
                    for (int u = 0; u < OffsetList.Count; u++)
                    {
                        PXOffsets.Add(new PXUVMorphOffset(OffsetList[u] as PMDEditor.PmxUVMorph));
                        (PXOffsets[u] as PXUVMorphOffset).UpdateFromBase(px);
                    }
                    break;
                #endregion
            }
        }
        /// <summary>
        /// ローカルクラスからベースクラスへ変換する
        /// </summary>
        /// <param name="vxTable">インスタンスのハッシュテーブル</param>
        /// <param name="bxTable">インスタンスのハッシュテーブル</param>
        /// <param name="mxTable">インスタンスのハッシュテーブル</param>
        /// <param name="mtxTable">インスタンスのハッシュテーブル</param>
        public void ConvertToBase(Dictionary<IPXVertex, int> vxTable, Dictionary<IPXBone, int> bxTable, Dictionary<IPXMorph, int> mxTable, Dictionary<IPXMaterial, int> mtxTable)
        {
            // Only the table for the current kind is used and the others are ignored. For example,
            // a bone morph reads only bxTable, and if that table is null OffsetList keeps its
            // previous contents.
            switch (Kind)
            {
                #region グループモーフ
                case OffsetKind.Group:
                    if (mxTable != null)
                        ConvertToBase_Group(mxTable);
                    break;
                #endregion
                #region 頂点モーフ
                case OffsetKind.Vertex:
                    if (vxTable != null)
                        ConvertToBase_Vertex(vxTable);
                    break;
                #endregion
                #region ボーンモーフ
                case OffsetKind.Bone:
                    if (bxTable != null)
                        ConvertToBase_Bone(bxTable);
                    break;
                #endregion
                #region 材質モーフ
                case OffsetKind.Material:
                    if (mtxTable != null)
                        ConvertToBase_Material(mtxTable);
                    break;
                #endregion
                #region UV(追加UV)モーフ
                case OffsetKind.UV:
                case OffsetKind.UVA1: case OffsetKind.UVA2: case OffsetKind.UVA3: case OffsetKind.UVA4:
                    if (vxTable != null)
                        ConvertToBase_UV(vxTable);
                    break;
                #endregion
            }
        }
        /// <summary>
        /// PXクラスから頂点モーフへ変換する
        /// </summary>
        /// <param name="vxTable">インスタンスのハッシュテーブル</param>
        public void ConvertToBase_Vertex(Dictionary<IPXVertex, int> vxTable)
        {
            // OffsetList is rebuilt wholly from PXOffsets, so afterwards it matches PXOffsets in
            // count and order; an empty PXOffsets leaves it empty.
            OffsetList.Clear();
            OffsetList.Capacity = PXOffsets.Count;
            for (int i = 0; i < PXOffsets.Count; i++)
            {
                (PXOffsets[i] as PXVertexMorphOffset).ConvertToBase(vxTable);
                // The wrapper itself is stored, so the base list and the wrapper list share the
                // offset objects.
                OffsetList.Add(PXOffsets[i] as PMDEditor.PmxVertexMorph);
            }

        }
        /// <summary>
        /// PXクラスからボーンモーフへ変換する
        /// </summary>
        /// <param name="bxTable">インスタンスのハッシュテーブル</param>
        public void ConvertToBase_Bone(Dictionary<IPXBone, int> bxTable)
        {
            // Same clear-and-refill pattern as the vertex case, with each wrapper resolving its
            // bone through bxTable.
            OffsetList.Clear();
            OffsetList.Capacity = PXOffsets.Count;
            for (int i = 0; i < PXOffsets.Count; i++)
            {
                (PXOffsets[i] as PXBoneMorphOffset).ConvertToBase(bxTable);
                OffsetList.Add(PXOffsets[i] as PMDEditor.PmxBoneMorph);
            }
        }
        /// <summary>
        /// PXクラスから材質モーフへ変換する
        /// </summary>
        /// <param name="mxTable">インスタンスのハッシュテーブル</param>
        public void ConvertToBase_Material(Dictionary<IPXMaterial, int> mxTable)
        {
            // In this method mxTable maps materials, not morphs, to indices.
            OffsetList.Clear();
            OffsetList.Capacity = PXOffsets.Count;
            for (int i = 0; i < PXOffsets.Count; i++)
            {
                (PXOffsets[i] as PXMaterialMorphOffset).ConvertToBase(mxTable);
                OffsetList.Add(PXOffsets[i] as PMDEditor.PmxMaterialMorph);
            }
        }
        /// <summary>
        /// Converts UV and additional UV offsets, resolving vertices through vxTable, in the same
        /// clear-and-refill pattern.
        /// </summary>
        public void ConvertToBase_UV(Dictionary<IPXVertex, int> vxTable)
        {
            OffsetList.Clear();
            OffsetList.Capacity = PXOffsets.Count;
            for (int i = 0; i < PXOffsets.Count; i++)
            {
                (PXOffsets[i] as PXUVMorphOffset).ConvertToBase(vxTable);
                OffsetList.Add(PXOffsets[i] as PMDEditor.PmxUVMorph);
            }
        }
        /// <summary>
        /// PXクラスからグループモーフへ変換する
        /// </summary>
        /// <param name="mxTable">インスタンスのハッシュテーブル</param>
        public void ConvertToBase_Group(Dictionary<IPXMorph, int> mxTable)
        {
            // Group offsets resolve their member morphs through mxTable before being stored.
            OffsetList.Clear();
            OffsetList.Capacity = PXOffsets.Count;
            for (int i = 0; i < PXOffsets.Count; i++)
            {
                (PXOffsets[i] as PXGroupMorphOffset).ConvertToBase(mxTable);
                OffsetList.Add(PXOffsets[i] as PMDEditor.PmxGroupMorph);
            }
        }

        #endregion

        #region IPXMorph メンバ

        string IPXMorph.Name { get { return Name; } set { Name = value; } }
        string IPXMorph.NameE { get { return NameE; } set { NameE = value; } }
        int IPXMorph.Panel { get { return Panel; } set { Panel = value; } }
        /// <summary>
        /// Both directions are plain numeric casts, so each MorphKind value maps to the OffsetKind
        /// with the same number.
        /// </summary>
        MorphKind IPXMorph.Kind { get { return (MorphKind)Kind; } set { Kind = (OffsetKind)value; } }
        bool IPXMorph.IsVertex { get { return (this as IPXMorph).Kind == MorphKind.Vertex; } }
        bool IPXMorph.IsBone { get { return (this as IPXMorph).Kind == MorphKind.Bone; } }
        bool IPXMorph.IsMaterial { get { return (this as IPXMorph).Kind == MorphKind.Material; } }
        bool IPXMorph.IsGroup { get { return (this as IPXMorph).Kind == MorphKind.Group; } }
        /// <summary>
        /// True for plain UV and for any of the four additional UV kinds.
        /// </summary>
        bool IPXMorph.IsUV
        {
            get
            {
                return (this as IPXMorph).Kind == MorphKind.UV
                    || (this as IPXMorph).Kind == MorphKind.UVA1
                    || (this as IPXMorph).Kind == MorphKind.UVA2
                    || (this as IPXMorph).Kind == MorphKind.UVA3
                    || (this as IPXMorph).Kind == MorphKind.UVA4;
            }
        }
        List<IPXMorphOffset> m_pxOffsets;
        /// <summary>
        /// Typed public access to the same list exposed as IPXMorph.Offsets.
        /// </summary>
        public List<IPXMorphOffset> PXOffsets{ get { return m_pxOffsets; } set { m_pxOffsets = value; } }
        IList<IPXMorphOffset> IPXMorph.Offsets { get { return PXOffsets; } }
        #endregion

        #region ICloneable メンバ

        /// <summary>
        /// Both Clone methods go through the copy constructor, so the copy gets its wrapper list
        /// from CloneList.
        /// </summary>
        object System.ICloneable.Clone() { return new PXMorph(this); }
        /// <summary>
        /// ディープコピーを行う
        /// </summary>
        /// <returns>クローンされたインスタンス</returns>
        public new PXMorph Clone() { return new PXMorph(this); }

        #endregion
    }
}
