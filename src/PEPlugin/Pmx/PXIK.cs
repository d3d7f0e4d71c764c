/*
 * Extends the index-based PMX IK with an object view, in which the target is an IPXBone reference
 * and the links are a list of PXIKLink objects. UpdateFromBase resolves the base Target index
 * against the model's bone list and rebuilds the link list from the base links, updating each new
 * link as it is added. ConvertToBase turns the target back into an index through a bone-to-index
 * table. It then refills the base link list with the link objects themselves after each has
 * converted its own references.
 */
using System;
using System.Collections.Generic;

using SlimDX;
using PEPlugin.Pmd;

namespace PEPlugin.Pmx
{
    /// <summary>
    /// PMX IKクラス
    /// </summary>
    public class PXIK : PMDEditor.PmxIK, IPXIK, System.ICloneable
    {
        #region *ctor

        /// <summary>
        /// 新しいインスタンスを初期化する
        /// </summary>
        public PXIK()
            : base()
        {
            PXLinkList = new List<IPXIKLink>();
        }
        /// <summary>
        /// 特定のインスタンスから新しいインスタンスを初期化する
        /// </summary>
        /// <param name="ik">PmxIKインスタンス</param>
        public PXIK(PMDEditor.PmxIK ik)
            : base(ik)
        {
            // Links stay empty until UpdateFromBase builds them from the base LinkList.
            PXLinkList = new List<IPXIKLink>();
        }
        /// <summary>
        /// 特定のインスタンスから新しいインスタンスを初期化する
        /// </summary>
        /// <param name="ik">PXIKインスタンス</param>
        public PXIK(PXIK ik)
            : base(ik as PMDEditor.PmxIK)
        {
            (this as IPXIK).Target = (ik as IPXIK).Target;
            // The target reference above is shared with ik, while the link list goes through
            // CloneList.
            PXLinkList = PMDEditor.PmdProc.CloneList<IPXIKLink>(ik.PXLinkList);
        }

        #endregion

        #region UpdateFromBase, ConvertToBase

        /// <summary>
        /// ローカルクラスからベースクラスのデータを反映・展開する
        /// </summary>
        /// <param name="px">対応するPMX</param>
        public void UpdateFromBase(IPXPmx px)
        {
            (this as IPXIK).Target = PMDEditor.PmdProc.IsInRange<IPXBone>(px.Bone, Target) ? px.Bone[Target] : null;
            // An out-of-range Target above becomes null. The list is cleared first so index l
            // names the link just added in each pass.
            PXLinkList.Clear();
            PXLinkList.Capacity = LinkList.Count;
            for (int l = 0; l < LinkList.Count; l++)
            {
                PXLinkList.Add(new PXIKLink(LinkList[l]));
                (PXLinkList[l] as PXIKLink).UpdateFromBase(px);
            }
        }
        /// <summary>
        /// ローカルクラスからベースクラスへ変換する
        /// </summary>
        /// <param name="bxTable">インスタンスのハッシュテーブル</param>
        public void ConvertToBase(Dictionary<IPXBone, int> bxTable)
        {
            // With a null table nothing changes: the target and the base links keep their previous
            // values.
            if (bxTable != null)
            {
                IPXBone target = (this as IPXIK).Target;
                // A target that is null or not a key in bxTable is written as -1.
                Target = (target != null && bxTable.ContainsKey(target)) ? bxTable[target] : -1;
                LinkList.Clear();
                LinkList.Capacity = PXLinkList.Count;
                for (int l = 0; l < PXLinkList.Count; l++)
                {
                    (PXLinkList[l] as PXIKLink).ConvertToBase(bxTable);
                    // Each link object is placed in the base list itself, so both lists hold the
                    // same objects.
                    LinkList.Add(PXLinkList[l] as PMDEditor.PmxIK.IKLink);
                }
            }
        }

        #endregion

        #region IPXIK メンバ

        ///<summary>ターゲットボーン</summary>
        IPXBone m_target;
        IPXBone IPXIK.Target { get { return m_target; } set { m_target = value; } }
        ///<summary>ループ回数</summary>
        int IPXIK.LoopCount { get { return LoopCount; } set { LoopCount = value; } }
        ///<summary>角度制限</summary>
        float IPXIK.Angle { get { return Angle; } set { Angle = value; } }
        ///<summary>IKリンク</summary>
        List<IPXIKLink> m_pxLinkList;
        public List<IPXIKLink> PXLinkList { get { return m_pxLinkList; } set { m_pxLinkList = value; } }
        IList<IPXIKLink> IPXIK.Links { get { return PXLinkList; } }
        #endregion

        #region ICloneable メンバ

        object System.ICloneable.Clone() { return new PXIK(this); }
        /// <summary>
        /// ディープコピーを行う
        /// </summary>
        /// <returns>クローンされたインスタンス</returns>
        public new PXIK Clone() { return new PXIK(this); }

        #endregion
    }
}
