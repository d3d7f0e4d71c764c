/*
 * Extends the index-based PMX bone with an object view kept in fields separate from the base ones.
 * In that view, parent, tail and append parent are IPXBone references, and position, tail offset
 * and fixed axis are V3 values. UpdateFromBase fills the view from the base indices by looking
 * them up in the model's bone list. ConvertToBase writes the view back, turning references into
 * indices through a bone-to-index table. The IK is handled the same way through the object held in
 * PXIK, but only while the IK flag is set. Flag properties and names read and write the base data
 * directly.
 */
using System.Collections.Generic;

using SlimDX;
using PEPlugin.SDX;
using PEPlugin.Pmd;


namespace PEPlugin.Pmx
{
    /// <summary>
    /// PMXボーンクラス
    /// </summary>
    public class PXBone : PMDEditor.PmxBone, IPXBone, System.ICloneable
    {
        #region *ctor

        /// <summary>
        /// 新しいインスタンスを生成
        /// </summary>
        public PXBone()
        {
            (this as IPXBone).Position = new V3();
            (this as IPXBone).ToOffset = new V3();
            (this as IPXBone).FixAxis = new V3();

            // Every constructor assigns PXIK, so IK is not null after construction.
            PXIK = new PXIK();
        }
        /// <summary>
        /// 別インスタンスをコピーし、新しいインスタンスを生成
        /// </summary>
        /// <param name="b">コピーするインスタンス</param>
        /// <remarks>フレームネームはコピーしない</remarks>
        public PXBone(PMDEditor.PmxBone b)
            : base(b, false)
        {
            (this as IPXBone).Position = new V3();
            (this as IPXBone).ToOffset = new V3();
            (this as IPXBone).FixAxis = new V3();

            // The object-view fields start empty here; they reflect the base data only after
            // UpdateFromBase.
            PXIK = new PXIK();
        }
        /// <summary>
        /// 別インスタンスをコピーし、新しいインスタンスを生成
        /// </summary>
        /// <param name="b">コピーするインスタンス</param>
        /// <remarks>フレームネームはコピーしない</remarks>
        public PXBone(PXBone b)
            : base(b as PMDEditor.PmxBone, false)
        {
            (this as IPXBone).Position = (b as IPXBone).Position.Clone();
            (this as IPXBone).ToOffset = (b as IPXBone).ToOffset.Clone();
            (this as IPXBone).FixAxis = (b as IPXBone).FixAxis.Clone();
            (this as IPXBone).Parent = (b as IPXBone).Parent;
            (this as IPXBone).ToBone = (b as IPXBone).ToBone;
            (this as IPXBone).AppendParent = (b as IPXBone).AppendParent;
            // Parent, ToBone and AppendParent above copy the references, so the copy points at the
            // same bone objects as b. The vectors and the IK are cloned.
            PXIK = b.PXIK.Clone();
        }

        #endregion

        #region UpdateFromBase, ConvertToBase

        /// <summary>
        /// ローカルクラスからベースクラスのデータを反映・展開する
        /// </summary>
        /// <param name="px">対応するPMX</param>
        public void UpdateFromBase(IPXPmx px)
        {
            (this as IPXBone).Position = (V3)Position;
            (this as IPXBone).ToOffset = (V3)To_Offset;
            (this as IPXBone).FixAxis = (V3)Axis;
            (this as IPXBone).Parent = PMDEditor.PmdProc.IsInRange<IPXBone>(px.Bone, Parent) ? px.Bone[Parent] : null;
            (this as IPXBone).ToBone = PMDEditor.PmdProc.IsInRange<IPXBone>(px.Bone, To_Bone) ? px.Bone[To_Bone] : null;
            (this as IPXBone).AppendParent = PMDEditor.PmdProc.IsInRange<IPXBone>(px.Bone, AppendParent) ? px.Bone[AppendParent] : null;

            // Each index outside px.Bone resolves to null above; for example, a Parent of -1 gives
            // no parent. px.Bone must already hold the bone objects being referred to. The IK
            // object is rebuilt only for IK bones; otherwise PXIK keeps its previous value.
            if ((this as IPXBone).IsIK)
            {
                // A fresh PXIK built from the base IK drops any earlier link objects, and its
                // UpdateFromBase recreates them from the base links.
                PXIK = new PXIK(IK);
                ((this as IPXBone).IK as PXIK).UpdateFromBase(px);
            }
        }
        /// <summary>
        /// ローカルクラスからベースクラスへ変換する
        /// </summary>
        /// <param name="bxTable">インスタンスのハッシュテーブル</param>
        public void ConvertToBase(Dictionary<IPXBone, int> bxTable)
        {
            // The vectors are written back even when bxTable is null; only the index fields depend
            // on the table.
            Position = (Vector3)(this as IPXBone).Position;
            To_Offset = (Vector3)(this as IPXBone).ToOffset;
            Axis = (Vector3)(this as IPXBone).FixAxis;
            if (bxTable != null)
            {
                IPXBone parent = (this as IPXBone).Parent;
                // A reference that is null or not a key in bxTable becomes -1; for example, a
                // parent outside the table is written as no parent.
                Parent = (parent != null && bxTable.ContainsKey(parent)) ? bxTable[parent] : -1;
                IPXBone toBone = (this as IPXBone).ToBone;
                To_Bone = (toBone != null && bxTable.ContainsKey(toBone)) ? bxTable[toBone] : -1;
                IPXBone appendParent = (this as IPXBone).AppendParent;
                AppendParent = (appendParent != null && bxTable.ContainsKey(appendParent)) ? bxTable[appendParent] : -1;

            }
            // The IK is converted first so its target and links hold indices, and FromPmxIK then
            // copies it into the base IK. With a null bxTable the PXIK's own indices are left
            // unchanged before copying.
            if ((this as IPXBone).IsIK)
            {
                ((this as IPXBone).IK as PXIK).ConvertToBase(bxTable);
                IK.FromPmxIK(((this as IPXBone).IK as PXIK));
            }
        }

        #endregion


        #region IPXBone メンバ

        string IPXBone.Name
        {
            get { return Name; }
            set { Name = value; }
        }
        string IPXBone.NameE
        {
            get { return NameE; }
            set { NameE = value; }
        }
        /// <summary>
        /// These fields are separate from the base Position, To_Offset and Axis, and the two sides
        /// agree only after UpdateFromBase or ConvertToBase.
        /// </summary>
        V3 m_position;
        ///<summary>位置</summary>
        V3 IPXBone.Position { get { return m_position; } set { m_position = value; } }
        IPXBone m_parent;
        IPXBone IPXBone.Parent { get { return m_parent; } set { m_parent = value; } }
        IPXBone m_toBone;
        IPXBone IPXBone.ToBone { get { return m_toBone; } set { m_toBone = value; } }
        V3 m_toOffset;
        V3 IPXBone.ToOffset { get { return m_toOffset; } set { m_toOffset = value; } }
        /// <summary>
        /// Flag properties store directly in the base bone flags, so they need no conversion step.
        /// </summary>
        bool IPXBone.IsRotation { get { return GetFlag(BoneFlags.Rotation); } set { SetFlag(BoneFlags.Rotation, value); } }
        bool IPXBone.IsTranslation { get { return GetFlag(BoneFlags.Translation); } set { SetFlag(BoneFlags.Translation, value); } }
        bool IPXBone.Visible { get { return GetFlag(BoneFlags.Visible); } set { SetFlag(BoneFlags.Visible, value); } }
        bool IPXBone.Controllable { get { return GetFlag(BoneFlags.Enable); } set { SetFlag(BoneFlags.Enable, value); } }
        bool IPXBone.IsAppendRotation { get { return GetFlag(BoneFlags.AppendRotation); } set { SetFlag(BoneFlags.AppendRotation, value); } }
        bool IPXBone.IsAppendTranslation { get { return GetFlag(BoneFlags.AppendTranslation); } set { SetFlag(BoneFlags.AppendTranslation, value); } }
        bool IPXBone.IsFixAxis { get { return GetFlag(BoneFlags.FixAxis); } set { SetFlag(BoneFlags.FixAxis, value); } }
        bool IPXBone.IsLocalFrame { get { return GetFlag(BoneFlags.LocalFrame); } set { SetFlag(BoneFlags.LocalFrame, value); } }
        bool IPXBone.IsAfterPhysics { get { return GetFlag(BoneFlags.AfterPhysics); } set { SetFlag(BoneFlags.AfterPhysics, value); } }
        bool IPXBone.IsExternal { get { return GetFlag(BoneFlags.ExtParent); } set { SetFlag(BoneFlags.ExtParent, value); } }
        /// <summary>
        /// The to-bone argument is AppendParent. The last argument is AppendParent for an Appendant
        /// kind, and AppendRatio times 100 truncated otherwise, so a ratio of 0.3 passes 30.
        /// </summary>
        void IPXBone.SetPMDBoneKind(BoneKind kind) { PMDEditor.PmxConvert.SetPmxBoneFromKind(this, (PMDEditor.PMD_Bone.KindType)kind, AppendParent, kind == BoneKind.Appendant ? AppendParent : (int)(AppendRatio * 100)); }
        int IPXBone.Level { get { return Level; } set { Level = value; } }
        /// <summary>
        /// 付加回転
        /// </summary>
        IPXBone m_appendParent;
        IPXBone IPXBone.AppendParent { get { return m_appendParent; } set { m_appendParent = value; } }
        float IPXBone.AppendRatio { get { return AppendRatio; } set { AppendRatio = value; } }
        /// <summary>
        /// 軸制限
        /// </summary>
        V3 m_fixAxis;
        V3 IPXBone.FixAxis { get { return m_fixAxis; } set { m_fixAxis = value; } }
        void IPXBone.SetLocalAxis(V3 x, V3 z)
        {
            // Only x and z are given, and NormalizeLocal runs after both are stored.
            LocalX = (Vector3)x;
            LocalZ = (Vector3)z;
            NormalizeLocal();
        }
        void IPXBone.GetLocalAxis(out V3 x, out V3 y, out V3 z)
        {
            // Normalization runs before reading. y is read from LocalY, which this class never
            // assigns directly.
            NormalizeLocal();
            x = (V3)LocalX;
            y = (V3)LocalY;
            z = (V3)LocalZ;
        }
        int IPXBone.ExternalKey { get { return ExtKey; } set { ExtKey = value; } }
        bool IPXBone.IsIK { get { return GetFlag(BoneFlags.IK); } set { SetFlag(BoneFlags.IK, value); } }
        PXIK m_pxIK;
        /// <summary>
        /// Typed public access to the same object that IPXBone.IK returns.
        /// </summary>
        public PXIK PXIK { get { return m_pxIK; } set { m_pxIK = value; } }
        IPXIK IPXBone.IK { get { return PXIK; } }
        #endregion

        #region ICloneable メンバ

        object System.ICloneable.Clone() { return new PXBone(this); }
        /// <summary>
        /// ディープコピーを行う
        /// </summary>
        /// <returns>クローンされたインスタンス</returns>
        public PXBone Clone() { return new PXBone(this); }

        #endregion
    }
}
