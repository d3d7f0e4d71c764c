/*
 * Adapts the rigid body and joint classes to the IPEBody and IPEJoint interfaces. Most members
 * forward to the explicit IPXBody or IPXJoint implementations, so names, flags and vectors read
 * and write the same fields as the PX interfaces. The exceptions are IPEBody.Bone and
 * IPEJoint.BodyA/BodyB, which use the integer index fields of the base types rather than the
 * object references. These indices and references are kept in step only by UpdateFromBase and
 * ConvertToBase in PXBody and PXJoint. Vector setters cast the incoming IPEVector3 to SDX.V3
 * before storing it.
 */
namespace PEPlugin.Pmd
{
    #region Using Directives

    using System;

    using PEPlugin.Pmx;
    using SDX = PEPlugin.SDX;

    #endregion
    /// <summary>
    /// PMXの剛体を扱う構造体。
    /// </summary>
    public class PEBody : PXBody, IPEBody, ICloneable
    {
        /// <summary>
        /// グループ有効可否を16個分保有する。
        /// </summary>
        public const int PassGroupCount = 16;
        /// <summary>
        /// 初期化を行います。
        /// </summary>
        public PEBody()
        {
        }
        /// <summary>
        /// 基本情報値から初期化します。
        /// </summary>
        /// <param name="b">基本情報値。</param>
        public PEBody(PXBody b)
            : base(b)
        {
        }
        /// <summary>
        /// プラグイン情報値から初期化します。
        /// </summary>
        /// <param name="b">プラグイン情報値。</param>
        public PEBody(PEBody b)
            : base(b)
        {
        }
        #region IPEBody メンバ
        /// <inheritdoc />
        string IPEBody.Name { get { return ((IPXBody)this).Name; } set { ((IPXBody)this).Name = value; } }
        /// <inheritdoc />
        BodyMode IPEBody.Mode { get { return ((IPXBody)this).Mode; } set { ((IPXBody)this).Mode = value; } }
        /// <inheritdoc />
        int IPEBody.Bone { get { return this.Bone; } set { this.Bone = value; } }
        /// <inheritdoc />
        int IPEBody.Group { get { return ((IPXBody)this).Group; } set { ((IPXBody)this).Group = value; } }
        /// <inheritdoc />
        bool[] IPEBody.PassGroup { get { return ((IPXBody)this).PassGroup; } }
        /// <inheritdoc />
        BodyBoxKind IPEBody.BoxKind { get { return ((IPXBody)this).BoxKind; } set { ((IPXBody)this).BoxKind = value; } }
        /// <inheritdoc />
        IPEVector3 IPEBody.BoxSize { get { return ((IPXBody)this).BoxSize; } set { ((IPXBody)this).BoxSize = (SDX.V3)value; } }
        /// <inheritdoc />
        IPEVector3 IPEBody.Position { get { return ((IPXBody)this).Position; } set { ((IPXBody)this).Position = (SDX.V3)value; } }
        /// <inheritdoc />
        IPEVector3 IPEBody.Rotation { get { return ((IPXBody)this).Rotation; } set { ((IPXBody)this).Rotation = (SDX.V3)value; } }
        /// <inheritdoc />
        float IPEBody.Mass { get { return ((IPXBody)this).Mass; } set { ((IPXBody)this).Mass = value; } }
        /// <inheritdoc />
        float IPEBody.PositionDamping { get { return ((IPXBody)this).PositionDamping; } set { ((IPXBody)this).PositionDamping = value; } }
        /// <inheritdoc />
        float IPEBody.RotationDamping { get { return ((IPXBody)this).RotationDamping; } set { ((IPXBody)this).RotationDamping = value; } }
        /// <inheritdoc />
        float IPEBody.Restitution { get { return ((IPXBody)this).Restitution; } set { ((IPXBody)this).Restitution = value; } }
        /// <inheritdoc />
        float IPEBody.Friction { get { return ((IPXBody)this).Friction; } set { ((IPXBody)this).Friction = value; } }
        #endregion
        #region ICloneable メンバ
        /// <inheritdoc />
        object ICloneable.Clone()
        {
            // The argument is a PEBody, so the base call binds to the PXBody(PXBody) copy
            // constructor. That constructor clones the position, rotation and size vectors but
            // shares the bone reference with the source.
            return new PEBody(this);
        }
        #endregion
        /// <inheritdoc />
        public new PEBody Clone()
        {
            // This has the same result as the ICloneable form but returns the derived type, so
            // callers need no cast. It hides the inherited Clone rather than overriding it.
            return new PEBody(this);
        }
    }
    /// <summary>
    /// PMXのジョイントを扱う構造体。
    /// </summary>
    public class PEJoint : PXJoint, IPEJoint, ICloneable
    {
        /// <summary>
        /// 初期化を行います。
        /// </summary>
        public PEJoint()
        {
        }
        /// <summary>
        /// 基本情報値から初期化します。
        /// </summary>
        /// <param name="j">基本情報値。</param>
        public PEJoint(PXJoint j)
            : base(j)
        {
        }
        /// <summary>
        /// プラグイン情報値から初期化します。
        /// </summary>
        /// <param name="j">プラグイン情報値。</param>
        public PEJoint(PEJoint j)
            : base(j)
        {
        }
        #region IPEJoint メンバ
        /// <inheritdoc />
        string IPEJoint.Name { get { return ((IPXJoint)this).Name; } set { ((IPXJoint)this).Name = value; } }
        /// <inheritdoc />
        int IPEJoint.BodyA { get { return this.BodyA; } set { this.BodyA = value; } }
        /// <inheritdoc />
        int IPEJoint.BodyB { get { return this.BodyB; } set { this.BodyB = value; } }
        /// <inheritdoc />
        IPEVector3 IPEJoint.Position { get { return ((IPXJoint)this).Position; } set { ((IPXJoint)this).Position = (SDX.V3)value; } }
        /// <inheritdoc />
        IPEVector3 IPEJoint.Rotation { get { return ((IPXJoint)this).Rotation; } set { ((IPXJoint)this).Rotation = (SDX.V3)value; } }
        /// <inheritdoc />
        IPEVector3 IPEJoint.Limit_MoveLow { get { return ((IPXJoint)this).Limit_MoveLow; } set { ((IPXJoint)this).Limit_MoveLow = (SDX.V3)value; } }
        /// <inheritdoc />
        IPEVector3 IPEJoint.Limit_MoveHigh { get { return ((IPXJoint)this).Limit_MoveHigh; } set { ((IPXJoint)this).Limit_MoveHigh = (SDX.V3)value; } }
        /// <inheritdoc />
        IPEVector3 IPEJoint.Limit_AngleLow { get { return ((IPXJoint)this).Limit_AngleLow; } set { ((IPXJoint)this).Limit_AngleLow = (SDX.V3)value; } }
        /// <inheritdoc />
        IPEVector3 IPEJoint.Limit_AngleHigh { get { return ((IPXJoint)this).Limit_AngleHigh; } set { ((IPXJoint)this).Limit_AngleHigh = (SDX.V3)value; } }
        /// <inheritdoc />
        IPEVector3 IPEJoint.SpringConst_Move { get { return ((IPXJoint)this).SpringConst_Move; } set { ((IPXJoint)this).SpringConst_Move = (SDX.V3)value; } }
        /// <inheritdoc />
        IPEVector3 IPEJoint.SpringConst_Rotate { get { return ((IPXJoint)this).SpringConst_Rotate; } set { ((IPXJoint)this).SpringConst_Rotate = (SDX.V3)value; } }
        #endregion
        #region ICloneable メンバ
        /// <inheritdoc />
        object ICloneable.Clone()
        {
            // The base call binds to the PXJoint(PXJoint) copy constructor. All eight vectors are
            // cloned, while the BodyA and BodyB references are shared with the source.
            return new PEJoint(this);
        }
        #endregion
        /// <inheritdoc />
        public new PEJoint Clone()
        {
            // This has the same copy as the ICloneable form, typed as PEJoint. The new modifier
            // hides PXJoint.Clone, so the method that runs depends on the static type of the
            // reference.
            return new PEJoint(this);
        }
    }
}
