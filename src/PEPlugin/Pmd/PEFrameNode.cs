/*
 * Stores a display frame's elements as one flat list of integers, so that bones and morphs can
 * share a list. The constructor from a base node encodes each element, ToPmxNode decodes the list
 * back into typed elements, and the copy constructor backs both Clone forms. Non-negative values
 * are indices of the primary kind, and negative values encode the other kind as -(index+1). The
 * bone flag picks the primary kind and must match between encoding and decoding, or bones and
 * morphs swap roles. IPEFrameBone.Bones hands out m_elList itself, so edits through it change this
 * node.
 */
namespace PEPlugin.Pmd
{
    #region Using Directives

    using System;
    using System.Collections.Generic;

    using PEPlugin.Pmx;
    using PMDEditor;

    #endregion

    /// <summary>
    /// PMXの表示枠を扱う構造体。
    /// </summary>
    public class PEFrameNode : PXNode, IPEFrameBone, ICloneable
    {
        /// <summary>
        /// 要素番号リストを初期化してPEFrameNodeを初期化します。
        /// </summary>
        public PEFrameNode()
        {
            // An empty list means a frame with no elements.
            m_elList = new List<int>();
        }
        /// <summary>
        /// 基本情報値からPEFrameNodeを初期化します。
        /// </summary>
        /// <param name="n">基本情報値。</param>
        /// <param name="bone">Boneに保存するかどうか。</param>
        public PEFrameNode(PXNode n, bool bone = true)
            : base(n)
        {
            m_elList = new List<int>();
            // The count is read once, so the loop walks the source list as it stood at entry.
            int cnt = n.ElementList.Count;
            for (int i = 0; i < cnt; i++)
            {
                PmxNode.NodeElement ng = n.ElementList[i];
                if (bone)
                {
                    // With bone true, bone 3 is stored as 3 and morph 3 as (3+1)*-1 = -4. The +1
                    // keeps morph 0 at -1 instead of colliding with bone 0.
                    if (ng.ElementType == PmxNode.ElementType.Bone) m_elList.Add(ng.Index);
                    else if (ng.ElementType == PmxNode.ElementType.Morph) m_elList.Add((ng.Index + 1) * -1);
                }
                else
                {
                    // With bone false the roles swap: morph 3 is stored as 3 and bone 3 as -4.
                    if (ng.ElementType == PmxNode.ElementType.Morph) m_elList.Add(ng.Index);
                    else if (ng.ElementType == PmxNode.ElementType.Bone) m_elList.Add((ng.Index + 1) * -1);
                }
            }
        }
        /// <summary>
        /// プラグイン情報値からPEFrameNodeを初期化します。
        /// </summary>
        /// <param name="n">プラグイン情報値。</param>
        public PEFrameNode(PEFrameNode n) : base(n)
        {
            // The element list comes from CloneList_ValueType on the source's list instead of
            // being assigned directly; the base constructor copies the remaining node data.
            m_elList = PMDEditor.PmdProc.CloneList_ValueType(n.m_elList);
        }
        /// <summary>
        /// 基本情報値へ変換を行います。
        /// </summary>
        /// <param name="bone">Boneに保存するかどうか。</param>
        /// <returns>変換後のPmxNodeの参照。</returns>
        public PmxNode ToPmxNode(bool bone = true)
        {
            PmxNode n = new PmxNode(this, false);
            // The element list is cleared so that it is rebuilt only from m_elList, whatever the
            // PmxNode constructor put in it.
            n.ElementList.Clear();
            // Capacity is set to the final count so the adds below do not regrow the list.
            n.ElementList.Capacity = m_elList.Count;
            for (int i = 0; i < m_elList.Count; i++)
            {
                int nVal = m_elList[i];
                // This inverts the encoding, so -4 decodes to 3. It is only used when nVal is
                // negative.
                int mVal = -1 * nVal - 1;
                if (bone)
                {
                    // Non-negative values become bones and negative ones become morphs, matching
                    // the constructor called with bone true.
                    if (nVal >= 0) n.ElementList.Add(new PmxNode.NodeElement { ElementType = PmxNode.ElementType.Bone, Index = nVal });
                    else n.ElementList.Add(new PmxNode.NodeElement { ElementType = PmxNode.ElementType.Morph, Index = mVal });
                }
                else
                {
                    // This is the mirror case for bone false. Decoding with a flag other than the
                    // one used to encode turns bones into morphs and morphs into bones.
                    if (nVal >= 0) n.ElementList.Add(new PmxNode.NodeElement { ElementType = PmxNode.ElementType.Morph, Index = nVal });
                    else n.ElementList.Add(new PmxNode.NodeElement { ElementType = PmxNode.ElementType.Bone, Index = mVal });
                }
            }
            return n;
        }
        #region IPEFrameBone メンバ
        /// <inheritdoc />
        string IPEFrameBone.Name { get { return ((IPXNode)this).Name; } set { ((IPXNode)this).Name = value; } }
        /// <inheritdoc />
        string IPEFrameBone.NameE { get { return ((IPXNode)this).NameE; } set { ((IPXNode)this).NameE = value; } }
        /// <inheritdoc />
        IList<int> IPEFrameBone.Bones { get { return this.m_elList; } }
        #endregion
        #region ICloneable メンバ
        /// <inheritdoc />
        object ICloneable.Clone()
        {
            // Both clone paths go through the copy constructor, so they produce the same result.
            return new PEFrameNode(this);
        }
        #endregion
        /// <inheritdoc />
        public new PEFrameNode Clone()
        {
            return new PEFrameNode(this);
        }
        /// <summary>要素番号リストを表します。</summary>
        public List<int> m_elList;
    }
}
