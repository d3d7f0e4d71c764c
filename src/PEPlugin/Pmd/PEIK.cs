/*
 * Presents a PMX IK as a PMD-style IK through IPEIK. The IK bone index and the link bone indices
 * are held in plain fields of this class rather than in the base IK. m_IK starts at -1 unless it
 * is copied from another PEIK. m_linkList is a snapshot of the base LinkList bone indices, taken
 * when copying a PXIK. LimitOnce is a quarter of the PMX Angle, so an Angle of 2 reads as 0.5, and
 * setting 0.5 stores 2.
 */
using System;
using System.Collections.Generic;

using PMDEditor.Base;
using PEPlugin.Pmd;
using PEPlugin.Pmx;
using PEPlugin;

namespace PEPlugin.Pmd
{
    /// <summary>
    /// PMD/PMX IK情報クラス
    /// </summary>
    public class PEIK : PEPlugin.Pmx.PXIK, IPEIK, System.ICloneable
	{ // PEIK = PMXIK

        #region *ctor

        /// <summary>
        /// 新しいインスタンスを初期化する。
        /// </summary>
        public PEIK()
            : base()
        {
            m_IK = -1;
            m_linkList = new List<int>();
        }
        /// <summary>
        /// 特定のインスタンスから新しいインスタンスを初期化する。
        /// </summary>
        /// <param name="ik">PxIKインスタンス</param>
        public PEIK(PEPlugin.Pmx.PXIK ik)
            : base(ik)
        {
            // A PXIK carries no IK bone index, so it is left unset as -1.
            m_IK = -1;
            // The snapshot is taken once; later changes to LinkList are not reflected in this
            // list.
            m_linkList = new List<int>(LinkList.Count);
            for (int i = 0; i < LinkList.Count; i++)
                m_linkList.Add(LinkList[i].Bone);
        }
        /// <summary>
        /// 特定のインスタンスから新しいインスタンスを初期化する。
        /// </summary>
        /// <param name="ik">PeIKインスタンス</param>
        public PEIK(PEIK ik)
            : base(ik as PEPlugin.Pmx.PXIK)
        {
            m_IK = ik.m_IK;
            m_linkList = PMDEditor.PmdProc.CloneList_ValueType<int>(ik.m_linkList);
        }

        #endregion

        #region メンバ

        /// <summary>
        /// IK(グループ化してある型なら親ボーンに対するインデックス)
        /// </summary>
        public int m_IK;
        int IPEIK.IK { get { return m_IK; } set { m_IK = value; } }
        /// <summary>
        /// 対象ボーン
        /// </summary>
        int IPEIK.Target { get { return Target; } set { Target = value; } }
        /// <summary>
        /// ループ回数
        /// </summary>
        int IPEIK.LoopCount { get { return (this as IPXIK).LoopCount; } set { (this as IPXIK).LoopCount = value; } }
        /// <summary>
        /// 角度制限
        /// </summary>
        float IPEIK.LimitOnce { get { return (this as IPXIK).Angle / 4; } set { (this as IPXIK).Angle = value * 4; } }
        /// <summary>
        /// ボーンID順序リスト
        /// </summary>
        public List<int> m_linkList;	// ボーンID順序リスト
        /// <summary>
        /// Returns the live list, so edits made through Links change m_linkList itself.
        /// </summary>
        IList<int> IPEIK.Links { get { return m_linkList; } }
        #endregion
        #region ICloneable メンバ

        object System.ICloneable.Clone() { return new PEIK(this); }
        /// <summary>
        /// ディープコピーを行う
        /// </summary>
        /// <returns>クローンされたインスタンス</returns>
        public new PEIK Clone() { return new PEIK(this); }

        #endregion
    }
}
