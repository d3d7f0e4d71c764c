/*
 * Presents a PMX bone through the PMD-style IPEBone interface by inheriting PXBone and translating
 * its fields on each access. The PMD kind is not stored: it is derived from the PMX flags through
 * PmxConvert whenever Kind is read. m_ikParent caches one PMD-only number whose meaning depends on
 * that kind. For an Appendant bone it is the append parent index, and for an IK2Pair bone it is
 * the append ratio times 100. InitIKParent refills that cache, so it runs after copying from a
 * plain PXBone and after every Kind change.
 */
using System;

using PEPlugin.SDX;
using PEPlugin.Pmx;
using PMDEditor;
using PMDEditor.Base;

namespace PEPlugin.Pmd
{
    /// <summary>
    /// PMD用のボーン		プラグイン側から扱われる物
    /// </summary>
	public class PEBone : PEPlugin.Pmx.PXBone, IPEBone, System.ICloneable
	{	// PEBone = PXBone
        #region *ctor

        /// <summary>
        /// 新しいインスタンスを生成
        /// </summary>
        public PEBone()
        {
        }
        /// <summary>
        /// 別インスタンスをコピーし、新しいインスタンスを生成
        /// </summary>
        /// <param name="b">コピーするインスタンス</param>
        public PEBone(PEPlugin.Pmx.PXBone b)
            : base(b)
        {
            // A plain PXBone has no PMD IK-parent value, so it is rebuilt here from the copied
            // append fields.
            InitIKParent();
        }
        /// <summary>
        /// 別インスタンスをコピーし、新しいインスタンスを生成
        /// </summary>
        /// <param name="b">コピーするインスタンス</param>
        public PEBone(PEBone b)
            : base(b as PEPlugin.Pmx.PXBone)
        {
            m_ikParent = b.m_ikParent;
        }

        #endregion

        #region UpdateBone, ConvertBone

        /// <summary>
        /// IKの親を初期化する
        /// </summary>
        public void InitIKParent()
        {
            BoneKind kind = (this as IPEBone).Kind;
            // Kinds other than Appendant and IK2Pair leave m_ikParent as it was.
            if (kind == BoneKind.Appendant)
            {
                m_ikParent = AppendParent;
                m_ikParent = Math.Max(m_ikParent, 0);	// インデックスが設定されていない場合は、0が入る
            }
            else if (kind == BoneKind.IK2Pair)
            {
                // The ratio is scaled and truncated toward zero, so an AppendRatio of 0.5 gives 50
                // and 0.257 gives 25.
                m_ikParent = (int)(AppendRatio * 100);
            }
        }

        #endregion


        #region メンバ

        string IPEBone.Name
        {
            get { return (this as IPXBone).Name; }
            set { (this as IPXBone).Name = value; }
        }
        string IPEBone.NameE
        {
            get { return (this as IPXBone).NameE; }
            set { (this as IPXBone).NameE = value; }
        }
        int IPEBone.Parent
        {
            get { return Parent; }
            set { Parent = value; }
        }
        int IPEBone.To
        {
            get
            {
                int To = To_Bone;
                // A negative To_Bone, meaning no tail bone, is reported as 0.
                if (To < 0)
                    To = 0;
                return To;
            }
            set
            {
                BoneKind kind = (this as IPEBone).Kind;
                // For an IK2Pair bone the PMD tail value is stored in AppendParent, and To_Bone
                // stays unchanged.
                if (kind == BoneKind.IK2Pair)
                {
                    AppendParent = value;
                    return;
                }
                int to = value;
                // 0 is treated as no tail and stored as -1. A zero leaves the ToBone flag as it
                // was, while any other value sets it.
                if (to == 0)
                    to = -1;
                else
                    SetFlag(BoneFlags.ToBone, true);
                To_Bone = to;
            }
        }
        IPEVector3 IPEBone.Position
        {
            get { return (this as IPXBone).Position; }
            set { (this as IPXBone).Position = (V3)value; }
        }
        BoneKind IPEBone.Kind
        {
            set
            {
                // The current To_Bone and the cached IK parent are passed in so the PMX fields are
                // rebuilt for the new kind. The cache is then recomputed from those rebuilt
                // fields.
                PmxConvert.SetPmxBoneFromKind(this, (PMD_Bone.KindType)value, To_Bone, (this as IPEBone).IKParent);
                InitIKParent();
            }
            get
            {
                return (BoneKind)PmxConvert.GetNearPmdBoneKind(this);
            }
        }
        public int m_ikParent;
        int IPEBone.IKParent
        {
            get { return m_ikParent; }
            set
            {
                BoneKind kind = (this as IPEBone).Kind;
                // The value goes to the field that holds it for the current kind; for example, 50
                // on an IK2Pair bone sets AppendRatio to 0.5. It is cached in m_ikParent in every
                // case, including kinds that write nothing else.
                if (kind == BoneKind.Appendant)
                {
                    AppendParent = value;
                }
                else if (kind == BoneKind.IK2Pair)
                {
                    AppendRatio = value * 0.01f;
                }
                m_ikParent = value;
            }
        }
        #endregion

        #region ICloneable メンバ

        object System.ICloneable.Clone() { return new PEBone(this); }
        /// <summary>
        /// ディープコピーを行う
        /// </summary>
        /// <returns>クローンされたインスタンス</returns>
        public new PEBone Clone() { return new PEBone(this); }

        #endregion
    }
}
