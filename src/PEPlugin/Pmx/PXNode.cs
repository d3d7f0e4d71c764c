/*
 * Extends the PMX display frame, whose entries live in the base ElementList, with PXItems, a list
 * of object-view items. UpdateFromBase rebuilds PXItems from ElementList, wrapping bone entries as
 * bone items and morph entries as morph items and resolving each against the model. ConvertToBase
 * rebuilds ElementList from PXItems. It converts each item through the bone or morph table and
 * then adds the item object itself.
 */
using System;
using System.Collections.Generic;

using PMDEditor.Base;
using PEPlugin.Pmd;

namespace PEPlugin.Pmx
{
    /// <summary>
    /// PMXフレームクラス
    /// </summary>
    public class PXNode : PMDEditor.PmxNode, IPXNode, System.ICloneable
    {

        #region *ctor

        /// <summary>
        /// 新しいインスタンスを初期化する
        /// </summary>
        public PXNode()
        {
            PXItems = new List<IPXNodeItem>();
        }
        /// <summary>
        /// 特定のインスタンスから新しいインスタンスを初期化する
        /// </summary>
        /// <param name="n">ベースクラスのインスタンス</param>
        public PXNode(PMDEditor.PmxNode n)
            : base(n, false)
        {
            // Items stay empty until UpdateFromBase builds them from ElementList.
            PXItems = new List<IPXNodeItem>();
        }
        /// <summary>
        /// コピーにより新しいインスタンスを初期化する
        /// </summary>
        /// <param name="n">ローカルクラスのインスタンス</param>
        public PXNode(PXNode n)
            : base(n as PMDEditor.PmxNode, false)
        {
            PXItems = PMDEditor.PmdProc.CloneList<IPXNodeItem>(n.PXItems);
        }

        #endregion

        #region UpdateFromBase, ConvertToBase

        /// <summary>
        /// ローカルクラスからベースクラスのデータを反映・展開する
        /// </summary>
        /// <param name="px">対応するPMX</param>
        public void UpdateFromBase(PXPmx px)
        {
            // The wrapper list is rebuilt from scratch and sized to the base entry count.
            PXItems.Clear();
            PXItems.Capacity = ElementList.Count;

            for (int i = 0; i < ElementList.Count; i++)
            {
                // Only bone and morph entries are wrapped; entries of any other type get no item.
                if (ElementList[i].ElementType == PMDEditor.PmxNode.ElementType.Bone)
                {
                    PXItems.Add(new PXBoneNodeItem(ElementList[i]));
                    (PXItems[i] as PXBoneNodeItem).UpdateFromBase(px);
                }
                else if (ElementList[i].ElementType == PMDEditor.PmxNode.ElementType.Morph)
                {
                    PXItems.Add(new PXMorphNodeItem(ElementList[i]));
                    (PXItems[i] as PXMorphNodeItem).UpdateFromBase(px);
                }
            }
        }
        /// <summary>
        /// ローカルクラスからベースクラスへ変換する
        /// </summary>
        /// <param name="bxTable">インスタンスのハッシュテーブル</param>
        /// <param name="mxTable">インスタンスのハッシュテーブル</param>
        public void ConvertToBase(Dictionary<IPXBone, int> bxTable, Dictionary<IPXMorph, int> mxTable)
        {
            // ElementList is rebuilt wholly from PXItems, in the same order.
            ElementList.Clear();
            ElementList.Capacity = PXItems.Count;

            for (int i = 0; i < PXItems.Count; i++)
            {
                // Items that are neither bone nor morph are left out of ElementList.
                if (PXItems[i].IsBone)
                {
                    (PXItems[i] as PXBoneNodeItem).ConvertToBase(bxTable);
                    // The item object itself goes into ElementList, so both lists share it.
                    ElementList.Add(PXItems[i] as PMDEditor.PmxNode.NodeElement);
                }
                else if (PXItems[i].IsMorph)
                {
                    (PXItems[i] as PXMorphNodeItem).ConvertToBase(mxTable);
                    // Morph items resolve through mxTable and are then stored the same way.
                    ElementList.Add(PXItems[i] as PMDEditor.PmxNode.NodeElement);
                }
            }
        }

        #endregion

        #region IPXNode メンバ

        string IPXNode.Name { get { return Name; } set { Name = value; } }
        string IPXNode.NameE { get { return NameE; } set { NameE = value; } }
        List<IPXNodeItem> m_pxItems;
        public List<IPXNodeItem> PXItems { get { return m_pxItems; } set { m_pxItems = value; } }
        /// <summary>
        /// Returns the live list, so edits made through Items change PXItems.
        /// </summary>
        IList<IPXNodeItem> IPXNode.Items { get { return PXItems; } }
        #endregion

        #region ICloneable メンバ

        /// <summary>
        /// Cloning goes through the copy constructor, which copies PXItems with CloneList.
        /// </summary>
        object System.ICloneable.Clone() { return new PXNode(this); }
        /// <summary>
        /// ディープコピーを行う
        /// </summary>
        /// <returns>クローンされたインスタンス</returns>
        public new PXNode Clone() { return new PXNode(this); }

        #endregion
    }
}
