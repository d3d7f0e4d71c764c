/*
 * Gives each rigid body and joint two views of the same data. The inherited base fields hold
 * integer indices and Vector3 values. The plugin-side fields hold V3 vectors and object references
 * to the related bone or bodies. UpdateFromBase fills the plugin side from the base side and
 * resolves indices against the model's Bone or Body list, using null when an index is out of
 * range. ConvertToBase goes the other way, writing vectors back and turning references into
 * indices through a caller-supplied dictionary. The explicit interface members only set plain
 * fields, so neither side follows changes to the other until one of these methods is called. Copy
 * constructors clone every vector but keep the same bone or body references.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows.Forms;

using PmdEdt = PMDEditor;
using PmxNode = PMDEditor.PmxNode;
using PmxBody = PMDEditor.PmxBody;
using PmxJoint = PMDEditor.PmxJoint;
using BodyType = PEPlugin.Pmd.BodyBoxKind;
using BodyMode = PEPlugin.Pmd.BodyMode;
using PmdProc = PMDEditor.PmdProc;

using SlimDX;
using V3 = PEPlugin.SDX.V3;

using PEPlugin;
using PEPlugin.View;

using PEv5_Model = PEPlugin.Pmx.IPXPmx;
using PEv5_Node = PEPlugin.Pmx.IPXNode;
using PEv5_Body = PEPlugin.Pmx.IPXBody;
using PEv5_Joint = PEPlugin.Pmx.IPXJoint;
#endregion

namespace PEPlugin.Pmx
{
    /// <summary>
    /// 剛体情報を扱う構造体。
    /// </summary>
    public class PXBody : PmxBody, IPXBody, ICloneable
    {
        /// <summary>剛体参照関連ボーンを表します。</summary>
        public IPXBone mk;
        /// <summary>BoundingBoxの大きさを表します。</summary>
        public V3 mm;
        /// <summary>剛体の位置を表します。</summary>
        public V3 mn;
        /// <summary>剛体の傾きを表します。</summary>
        public V3 mo;

        /// <summary>初期化を行います。</summary>
        public PXBody()
        {
            ((IPXBody)this).Position = new V3();
            ((IPXBody)this).Rotation = new V3();
            ((IPXBody)this).BoxSize = new V3();
        }
        /// <summary>基本情報値から初期化を行います。</summary>
        /// <param name="b">基本情報値。</param>
        public PXBody(PmxBody b)
            : base(b, false)
        {
            ((IPXBody)this).Position = new V3();
            ((IPXBody)this).Rotation = new V3();
            ((IPXBody)this).BoxSize = new V3();
        }
        /// <summary>プラグイン情報値から初期化を行います。</summary>
        /// <param name="b">プラグイン情報値。</param>
        public PXBody(PXBody b) : base(b, false)
        {
            ((IPXBody)this).Bone = ((IPXBody)b).Bone;
            ((IPXBody)this).Position = ((IPXBody)b).Position.Clone();
            ((IPXBody)this).Rotation = ((IPXBody)b).Rotation.Clone();
            ((IPXBody)this).BoxSize = ((IPXBody)b).BoxSize.Clone();
        }
        /// <summary>
        /// 基本情報値から値を更新します。
        /// </summary>
        /// <param name="px">プラグイン情報値取得元のPMX情報。</param>
        public void UpdateFromBase(PEv5_Model px)
        {
            ((IPXBody)this).Position = (V3)Position;
            ((IPXBody)this).Rotation = (V3)Rotation;
            ((IPXBody)this).BoxSize = (V3)BoxSize;

            ((IPXBody)this).Bone = PmdProc.IsInRange(px.Bone, Bone) ? px.Bone[Bone] : null;
        }
        /// <summary>
        /// 基本情報値へ変換を行います。
        /// </summary>
        /// <param name="bxTable">ボーンとそのInt32値で表す番号が入った辞書。</param>
        public void ConvertToBase(Dictionary<IPXBone, int> bxTable)
        {
            // The plugin-side V3 values are written back into the base Vector3 fields through
            // explicit conversion, overwriting whatever the base fields held.
            Position = (Vector3)((IPXBody)this).Position;
            Rotation = (Vector3)((IPXBody)this).Rotation;
            BoxSize = (Vector3)((IPXBody)this).BoxSize;

            // With a null table the vectors are still written, but the Bone index keeps its
            // previous value.
            if (bxTable != null)
            {
                // This reads the object reference from the mk field, not the inherited Bone index
                // that the next line overwrites.
                IPXBone b = ((IPXBody)this).Bone;
                // If bxTable maps this body's bone to 5, Bone becomes 5. A null bone, or a bone
                // missing from the table (for example one removed from the model), gives -1. The
                // key lookup is done before indexing, so a missing key cannot throw here.
                Bone = b != null && bxTable.ContainsKey(b) ? bxTable[b] : -1;
            }
        }
        #region IPXBody メンバ
        /// <inheritdoc />
        string IPXBody.Name { get { return this.Name; } set { this.Name = value; } }
        /// <inheritdoc />
        string IPXBody.NameE { get { return this.NameE; } set { this.NameE = value; } }
        /// <inheritdoc />
        BodyMode IPXBody.Mode { get { return (BodyMode)this.Mode; } set { this.Mode = (ModeType)value; } }
        /// <inheritdoc />
        IPXBone IPXBody.Bone { get { return this.mk; } set { this.mk = value; } }
        /// <inheritdoc />
        int IPXBody.Group { get { return this.Group; } set { this.Group = value; } }
        /// <inheritdoc />
        bool[] IPXBody.PassGroup { get { return this.PassGroup; } }
        /// <inheritdoc />
        BodyType IPXBody.BoxKind { get { return (BodyType)this.BoxType; } set { this.BoxType = (BoxKind)value; } }
        /// <inheritdoc />
        V3 IPXBody.BoxSize { get { return this.mm; } set { this.mm = value; } }
        /// <inheritdoc />
        V3 IPXBody.Position { get { return this.mn; } set { this.mn = value; } }
        /// <inheritdoc />
        V3 IPXBody.Rotation { get { return this.mo; } set { this.mo = value; } }
        /// <inheritdoc />
        float IPXBody.Mass { get { return this.Mass; } set { this.Mass = value; } }
        /// <inheritdoc />
        float IPXBody.PositionDamping { get { return this.PositionDamping; } set { this.PositionDamping = value; } }
        /// <inheritdoc />
        float IPXBody.RotationDamping { get { return this.RotationDamping; } set { this.RotationDamping = value; } }
        /// <inheritdoc />
        float IPXBody.Restitution { get { return this.Restitution; } set { this.Restitution = value; } }
        /// <inheritdoc />
        float IPXBody.Friction { get { return this.Friction; } set { this.Friction = value; } }
        #endregion
        #region ICloneable メンバ
        /// <inheritdoc />
        object ICloneable.Clone()
        {
            // The copy constructor clones the three vectors, so the copy can move or resize
            // independently. The bone reference is shared, so both bodies point at the same bone
            // object.
            return new PXBody(this);
        }
        #endregion
        /// <inheritdoc />
        public new PXBody Clone()
        {
            // This hides the inherited Clone and returns the same copy as the ICloneable form,
            // typed as PXBody.
            return new PXBody(this);
        }
    }
    /// <summary>
    /// ジョイント情報を扱う構造体。
    /// </summary>
    public class PXJoint : PmxJoint, IPXJoint, ICloneable
    {
        /// <summary>ジョイントのAbodyを表します。</summary>
        public PEv5_Body mp;
        /// <summary>ジョイントのBbodyを表します。</summary>
        public PEv5_Body mr;
        /// <summary>ジョイントの位置を表します。</summary>
        public V3 ms;
        /// <summary>ジョイントの角度を表します。</summary>
        public V3 mu;
        /// <summary>ジョイントの動きの下限を表します。</summary>
        public V3 mv;
        /// <summary>ジョイントの動きの上限を表します。</summary>
        public V3 mw;
        /// <summary>ジョイントの角度の下限を表します。</summary>
        public V3 my;
        /// <summary>ジョイントの角度の上限を表します。</summary>
        public V3 mz;
        /// <summary>ジョイントの動きのバネ定数を表します。</summary>
        public V3 na;
        /// <summary>ジョイントの角度のバネ定数を表します。</summary>
        public V3 nb;

        /// <summary>初期化を行います。</summary>
        public PXJoint()
        {
            ((IPXJoint)this).Position = new V3();
            ((IPXJoint)this).Rotation = new V3();
            ((IPXJoint)this).Limit_MoveLow = new V3();
            ((IPXJoint)this).Limit_MoveHigh = new V3();
            ((IPXJoint)this).Limit_AngleLow = new V3();
            ((IPXJoint)this).Limit_AngleHigh = new V3();
            ((IPXJoint)this).SpringConst_Move = new V3();
            ((IPXJoint)this).SpringConst_Rotate = new V3();
        }
        /// <summary>基本情報値から初期化を行います。</summary>
        /// <param name="j">基本情報値。</param>
        public PXJoint(PmxJoint j)
            : base(j, false)
        {
            ((IPXJoint)this).Position = new V3();
            ((IPXJoint)this).Rotation = new V3();
            ((IPXJoint)this).Limit_MoveLow = new V3();
            ((IPXJoint)this).Limit_MoveHigh = new V3();
            ((IPXJoint)this).Limit_AngleLow = new V3();
            ((IPXJoint)this).Limit_AngleHigh = new V3();
            ((IPXJoint)this).SpringConst_Move = new V3();
            ((IPXJoint)this).SpringConst_Rotate = new V3();
        }
        /// <summary>プラグイン情報値から初期化を行います。</summary>
        /// <param name="j">プラグイン情報値。</param>
        public PXJoint(PXJoint j)
            : base(j, false)
        {
            ((IPXJoint)this).BodyA = ((IPXJoint)j).BodyA;
            ((IPXJoint)this).BodyB = ((IPXJoint)j).BodyB;
            ((IPXJoint)this).Position = ((IPXJoint)j).Position.Clone();
            ((IPXJoint)this).Rotation = ((IPXJoint)j).Rotation.Clone();
            ((IPXJoint)this).Limit_MoveLow = ((IPXJoint)j).Limit_MoveLow.Clone();
            ((IPXJoint)this).Limit_MoveHigh = ((IPXJoint)j).Limit_MoveHigh.Clone();
            ((IPXJoint)this).Limit_AngleLow = ((IPXJoint)j).Limit_AngleLow.Clone();
            ((IPXJoint)this).Limit_AngleHigh = ((IPXJoint)j).Limit_AngleHigh.Clone();
            ((IPXJoint)this).SpringConst_Move = ((IPXJoint)j).SpringConst_Move.Clone();
            ((IPXJoint)this).SpringConst_Rotate = ((IPXJoint)j).SpringConst_Rotate.Clone();
        }
        /// <summary>
        /// 基本情報値から値を更新します。
        /// </summary>
        /// <param name="px">プラグイン情報値取得元のPMX情報。</param>
        public void UpdateFromBase(PEv5_Model px)
        {
            ((IPXJoint)this).Position = (V3)Position;
            ((IPXJoint)this).Rotation = (V3)Rotation;
            ((IPXJoint)this).Limit_MoveLow = (V3)Limit_MoveLow;
            ((IPXJoint)this).Limit_MoveHigh = (V3)Limit_MoveHigh;
            ((IPXJoint)this).Limit_AngleLow = (V3)Limit_AngleLow;
            ((IPXJoint)this).Limit_AngleHigh = (V3)Limit_AngleHigh;
            ((IPXJoint)this).SpringConst_Move = (V3)SpConst_Move;
            ((IPXJoint)this).SpringConst_Rotate = (V3)SpConst_Rotate;

            ((IPXJoint)this).BodyA = PmdProc.IsInRange(px.Body, BodyA) ? px.Body[BodyA] : null;
            ((IPXJoint)this).BodyB = PmdProc.IsInRange(px.Body, BodyB) ? px.Body[BodyB] : null;
        }
        /// <summary>
        /// 基本情報値へ変換を行います。
        /// </summary>
        /// <param name="bxTable">剛体とそのInt32値で表すAbody, Bbodyが入った辞書。</param>
        public void ConvertToBase(Dictionary<PEv5_Body, int> bxTable)
        {
            // All eight vectors are written back, even if only some were edited. The plugin-side
            // names map onto the base names in the same order.
            Position = (Vector3)((IPXJoint)this).Position;
            Rotation = (Vector3)((IPXJoint)this).Rotation;
            Limit_MoveLow = (Vector3)((IPXJoint)this).Limit_MoveLow;
            Limit_MoveHigh = (Vector3)((IPXJoint)this).Limit_MoveHigh;
            Limit_AngleLow = (Vector3)((IPXJoint)this).Limit_AngleLow;
            Limit_AngleHigh = (Vector3)((IPXJoint)this).Limit_AngleHigh;
            // The spring constants are stored under different names on the base side:
            // SpringConst_Move goes to SpConst_Move and SpringConst_Rotate to SpConst_Rotate.
            SpConst_Move = (Vector3)((IPXJoint)this).SpringConst_Move;
            SpConst_Rotate = (Vector3)((IPXJoint)this).SpringConst_Rotate;

            // With a null table only the vectors are converted, and BodyA and BodyB keep their
            // existing indices.
            if (bxTable != null)
            {
                // This reads the reference held in mp, the plugin-side body, not the inherited
                // BodyA index that is being replaced.
                PEv5_Body a = ((IPXJoint)this).BodyA;
                // If body A maps to 2 in bxTable, BodyA becomes 2. A null body, or one not found
                // in the table, gives -1.
                BodyA = a != null && bxTable.ContainsKey(a) ? bxTable[a] : -1;
                PEv5_Body b = ((IPXJoint)this).BodyB;
                // Body B is resolved on its own through the same table, so one end can become -1
                // while the other keeps a valid index.
                BodyB = b != null && bxTable.ContainsKey(b) ? bxTable[b] : -1;
            }
        }
        #region IPXJoint メンバ
        /// <inheritdoc />
        string IPXJoint.Name { get { return this.Name; } set { this.Name = value; } }
        /// <inheritdoc />
        string IPXJoint.NameE { get { return this.NameE; } set { this.NameE = value; } }
        /// <inheritdoc />
        PEv5_Body IPXJoint.BodyA { get { return this.mp; } set { this.mp = value; } }
        /// <inheritdoc />
        PEv5_Body IPXJoint.BodyB { get { return this.mr; } set { this.mr = value; } }
        /// <inheritdoc />
        Pmx.JointKind IPXJoint.Kind { get { return this.Kind; } set { this.Kind = value; } }
        /// <inheritdoc />
        V3 IPXJoint.Position { get { return this.ms; } set { this.ms = value; } }
        /// <inheritdoc />
        V3 IPXJoint.Rotation { get { return this.mu; } set { this.mu = value; } }
        /// <inheritdoc />
        V3 IPXJoint.Limit_MoveLow { get { return this.mv; } set { this.mv = value; } }
        /// <inheritdoc />
        V3 IPXJoint.Limit_MoveHigh { get { return this.mw; } set { this.mw = value; } }
        /// <inheritdoc />
        V3 IPXJoint.Limit_AngleLow { get { return this.my; } set { this.my = value; } }
        /// <inheritdoc />
        V3 IPXJoint.Limit_AngleHigh { get { return this.mz; } set { this.mz = value; } }
        /// <inheritdoc />
        V3 IPXJoint.SpringConst_Move { get { return this.na; } set { this.na = value; } }
        /// <inheritdoc />
        V3 IPXJoint.SpringConst_Rotate { get { return this.nb; } set { this.nb = value; } }
        #endregion
        #region ICloneable メンバ
        /// <inheritdoc />
        object ICloneable.Clone()
        {
            // The joint is copied through the copy constructor, with cloned vectors and shared
            // body references.
            return new PXJoint(this);
        }
        #endregion
        /// <inheritdoc />
        public new PXJoint Clone()
        {
            // This returns the same copy as the ICloneable form, typed as PXJoint, and hides the
            // inherited Clone instead of overriding it.
            return new PXJoint(this);
        }
    }
}
