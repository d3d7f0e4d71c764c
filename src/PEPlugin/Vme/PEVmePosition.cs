using System;

using PEPlugin;
using PEPlugin.SDX;
using SlimDX;
using PMDEditor;

namespace PEPlugin.Vme
{
    /// <summary>
    /// 3次元空間座標上での位置を格納する
    /// </summary>
    public class PEVmePosition : IPEVmePosition, IPEVmePositionOperator, IPEVmeTransformType
    {
        /// <summary>
        /// 座標値を指定して初期化を行います。
        /// </summary>
        /// <param name="trans"></param>
        public PEVmePosition(IPEVmeVectorValue trans)
        {
            // IP starts at the origin, so P reads back as Trans.PV until an initial position is
            // given.
            Trans = trans;
            IP = Vector3.Zero;
        }

        /// <summary>
        /// 座標値を指定して初期化を行います。
        /// </summary>
        /// <param name="trans"></param>
        /// <param name="init"></param>
        public PEVmePosition(IPEVmeVectorValue trans, Vector3 init)
            : this(trans)
        {
            IP = init;
        }

        /// <summary>
        /// 既存のインスタンスから初期化を行います。
        /// </summary>
        /// <param name="p"></param>
        public PEVmePosition(PEVmePosition p)
        {
            // The copy shares the same Trans object and the same TransformProc delegate as p, so
            // writing P on either writes into the same vector value. TransformBone is shared too.
            FromPosition(p);
        }

        #region IPEVmePosition メンバ

        /// <summary>
        /// 移動量を扱うオブジェクトを取得または設定します。
        /// </summary>
        public IPEVmeVectorValue Trans { get; set; }

        /// <summary>
        /// 初期位置に戻す
        /// </summary>
        public void Clear()
        {
            // Clear writes through P, so in a transform mode it resets the bone-space result to IP
            // instead of resetting Trans.PV directly.
            P = IP;
        }

        /// <summary>
        /// 座標値をコピーする
        /// </summary>
        /// <param name="p"></param>
        public void FromPosition(PEVmePosition p)
        {
            Trans = p.Trans;
            IP = p.IP;
            TransformType = p.TransformType;
            TransformProc = p.TransformProc;
            TransformBone = p.TransformBone;
        }

        /// <summary>
        /// 初期位置を設定します。
        /// </summary>
        /// <param name="p"></param>
        public void SetInitialPosition(Vector3 p)
        {
            IP = p;
        }

        /// <summary>
        /// 座標位置を取得または設定します。
        /// </summary>
        public Vector3 P
        {
            get
            {
                // Without a transform mode or a callback, P is the offset plus the initial
                // position. For example, Trans.PV (1,0,0) with IP (0,2,0) gives (1,2,0).
                if (TransformType == PEVmeTransformType.None || TransformProc == null)
                    return Trans.PV + IP;
                else
                {
                    // TransformProc must run before TransformBone is read so that the bone data is
                    // current. TransformBone must be non-null whenever TransformProc is set and
                    // the type is not None.
                    TransformProc();
                    return TransformBone.GetTransformedBonePosition();
                }
            }
            set
            {
                if (TransformType == PEVmeTransformType.None || TransformProc == null)
                {
                    // This is the inverse of the getter. Setting (1,2,0) with IP (0,2,0) stores
                    // (1,0,0).
                    Trans.PV = value - IP;
                }
                else
                {
                    TransformProc();
                    // The target position replaces the translation row of the bone's local matrix
                    // while keeping its rotation and scale. The parent's matrix is then removed,
                    // so the stored offset is relative to the parent.
                    Matrix m = TransformBone.LocalMatrix;
                    m.M41 = value.X;
                    m.M42 = value.Y;
                    m.M43 = value.Z;
                    if (TransformBone.Parent != null)
                        m *= Matrix.Invert(TransformBone.Parent.LocalMatrix);
                    // InitialOffset is subtracted so that Trans.PV holds only the movement from
                    // the bone's rest position.
                    Trans.PV = new Vector3(m.M41, m.M42, m.M43) - TransformBone.InitialOffset;
                }
            }
        }

        /// <summary>
        /// 座標値を取得または設定します。
        /// </summary>
        public Vector3 Position
        {
            get { return P; }
            set { P = value; }
        }

        /// <summary>
        /// 座標値を取得または設定します。
        /// </summary>
        public Vector3 PV
        {
            get { return P; }
            set { P = value; }
        }

        /// <summary>
        /// 座標値を取得または設定します。
        /// </summary>
        public Vector3 PrimaryValue
        {
            get { return PV; }
            set { PV = value; }
        }

        /// <summary>
        /// 初期位置を取得します。
        /// </summary>
        public Vector3 InitialPosition
        {
            get { return IP; }
        }

        /// <summary>
        /// 初期位置を取得または設定します。
        /// </summary>
        public Vector3 IP { get; set; }
        #endregion

        #region ICloneable メンバ

        /// <summary>
        /// コピーを生成する
        /// </summary>
        /// <returns></returns>
        object ICloneable.Clone()
        {
            return new PEVmePosition(this);
        }

        /// <summary>
        /// クローンを生成する
        /// </summary>
        /// <returns></returns>
        public PEVmePosition Clone()
        {
            return new PEVmePosition(this);
        }

        #endregion

        #region IPEVmePositionOperator

        /// <summary>
        /// 座標値を取得する
        /// </summary>
        /// <returns></returns>
        public Vector3 Get()
        {
            return P;
        }

        /// <summary>
        /// 座標値を設定する
        /// </summary>
        /// <param name="p"></param>
        /// <param name="op"></param>
        public void Set(Vector3 p, PEVmePositionOperatorOpType op = PEVmePositionOperatorOpType.Fix)
        {
            switch (op)
            {
                case PEVmePositionOperatorOpType.Fix:
                    P = p;
                    break;
                case PEVmePositionOperatorOpType.Add:
                    // This reads P and writes P back, so in a transform mode TransformProc runs
                    // twice.
                    P += p;
                    break;
                case PEVmePositionOperatorOpType.Multiply:
                    var tp = P;
                    // The current position is copied first so that each axis is multiplied against
                    // the same reading.
                    P = new SlimDX.Vector3(tp.X * p.X, tp.Y * p.Y, tp.Z * p.Z);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// 初期位置を取得する
        /// </summary>
        /// <returns></returns>
        public Vector3 GetIP()
        {
            return IP;
        }

        /// <summary>
        /// 変換モードに対応した外部処理
        /// </summary>
        public System.Action TransformProc { get; set; }

        /// <summary>
        /// 変換モードに対応したボーン情報
        /// </summary>
        public TransformBoneData TransformBone { get; set; }

        /// <summary>
        /// 変換モード
        /// </summary>
        public PEVmeTransformType TransformType { get; set; }
        #endregion
    }
}
