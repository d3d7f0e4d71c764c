/*
 * Holds an orientation as an initial quaternion ID combined with a shared rotation-value object
 * Rot. In the plain mode a read of D returns ID * Rot.PV and a write stores Inverse(ID) * value
 * into Rot.PV, so a written direction reads back unchanged. When TransformType is not None and
 * TransformProc is set, both directions of access first invoke TransformProc and then work from
 * TransformBone's matrices through M.SubRotate instead of from ID. Direction, PV, PrimaryValue,
 * Get, Set and Clear all go through D, so they all follow whichever branch D takes.
 */
using System;

using PEPlugin.SDX;
using SlimDX;
using PMDEditor;

namespace PEPlugin.Vme
{
    /// <summary>
    /// 空間上での向きを格納する
    /// </summary>
    public class PEVmeDirection : IPEVmeDirection, IPEVmeDirectionOperator, IPEVmeTransformType
    {
        /// <summary>
        /// 回転値と初期の向きを指定して初期化を行います。
        /// </summary>
        /// <param name="r"></param>
        public PEVmeDirection(IPEVmeQuaternionValue r)
        {
            // The object passed in is held by reference, so any other holder of it sees every
            // write made through D.
            Rot = r;
            // With an identity ID, D reads back exactly Rot.PV until an initial direction is
            // supplied.
            ID = Quaternion.Identity;
            // The transform branches of D dereference TransformBone, so a bone must be assigned
            // before TransformType and TransformProc select them; TransformType itself keeps its
            // enum default here.
            TransformBone = null;
        }

        /// <summary>
        /// 回転値と初期の向きを指定して初期化を行います。
        /// </summary>
        /// <param name="r"></param>
        /// <param name="init"></param>
        public PEVmeDirection(IPEVmeQuaternionValue r, Quaternion init)
            : this(r)
        {
            // Runs after the chained constructor, replacing its identity default.
            ID = init;
        }

        /// <summary>
        /// 既存のインスタンスから初期化を行います。
        /// </summary>
        /// <param name="r"></param>
        public PEVmeDirection(PEVmeDirection r)
        {
            // The copy shares the same Rot object, TransformProc delegate and TransformBone
            // as r.
            FromRotation(r);
        }

        #region IPEVmeDirection メンバ

        /// <summary>
        /// 回転値を保持するオブジェクトを取得または設定します。
        /// </summary>
        public IPEVmeQuaternionValue Rot { get; set; }

        /// <summary>
        /// 向きを取得または設定します。
        /// </summary>
        public Quaternion D
        {
            get
            {
                // Either condition alone is enough to fall back to the plain ID * Rot.PV path.
                if (TransformType == PEVmeTransformType.None || TransformProc == null)
                    return ID * Rot.PV;
                else
                {
                    // The delegate runs on every read, before the bone matrix is fetched.
                    TransformProc();
                    // Matrix is a SlimDX struct, so m is a local copy and passing it by ref cannot
                    // alter the bone's own matrix.
                    Matrix m = TransformBone.LocalMatrix;
                    Matrix m2;
                    M.SubRotate(ref m, out m2);
                    // The result comes only from the bone matrix; ID and Rot.PV are ignored in
                    // this branch.
                    return Quaternion.RotationMatrix(m2);
                }
            }
            set
            {
                if (TransformType == PEVmeTransformType.None || TransformProc == null)
                {
                    // Worked example: with ID = q0, storing Inverse(q0) * value makes the getter
                    // return q0 * Inverse(q0) * value = value.
                    Rot.PV = Quaternion.Invert(ID) * value;
                }
                else
                {
                    TransformProc();
                    // Unlike the getter, the write is taken relative to the parent's matrix, with
                    // identity standing in when the bone has no parent.
                    Matrix m = TransformBone.Parent == null ? Matrix.Identity : TransformBone.Parent.LocalMatrix;
                    Matrix m2;
                    M.SubRotate(ref m, out m2);
                    // The requested direction is turned into a matrix, multiplied by the inverse
                    // of m2 and converted back, and that result goes into Rot.PV; ID is not
                    // applied here.
                    Rot.PV = Quaternion.RotationMatrix(Matrix.RotationQuaternion(value) * Matrix.Invert(m2));
                }
            }
        }

        /// <summary>
        /// 向きを取得または設定します。
        /// </summary>
        public Quaternion Direction
        {
            get { return D; }
            set { D = value; }
        }

        /// <summary>
        /// 向きを取得または設定します。
        /// </summary>
        public Quaternion PV
        {
            get { return D; }
            set { D = value; }
        }

        /// <summary>
        /// 向きを取得または設定します。
        /// </summary>
        public Quaternion PrimaryValue
        {
            get { return PV; }
            set { PV = value; }
        }

        /// <summary>
        /// 初期の向きを取得します。
        /// </summary>
        public Quaternion InitialDirection
        {
            get { return ID; }
        }

        /// <summary>
        /// 初期の向きを取得または設定します。
        /// </summary>
        public Quaternion ID { get; set; }
        #endregion

        #region ICloneable メンバ

        /// <summary>
        /// コピーを生成する
        /// </summary>
        /// <returns></returns>
        object ICloneable.Clone()
        {
            return new PEVmeDirection(this);
        }

        /// <summary>
        /// クローンを生成する
        /// </summary>
        /// <returns></returns>
        public PEVmeDirection Clone()
        {
            return new PEVmeDirection(this);
        }
        #endregion

        /// <summary>
        /// 向きを初期化します。
        /// </summary>
        public void Clear()
        {
            // In the plain mode this leaves Rot.PV at Inverse(ID) * ID, the identity; in the
            // transform mode it goes through the bone branch instead.
            D = ID;
        }

        /// <summary>
        /// オブジェクト情報をrからコピーする。
        /// </summary>
        /// <param name="r"></param>
        public void FromRotation(PEVmeDirection r)
        {
            // All five members are copied as references or values with none skipped, so the copy
            // keeps the same transform mode and delegate.
            ID = r.ID;
            Rot = r.Rot;
            TransformType = r.TransformType;
            TransformProc = r.TransformProc;
            TransformBone = r.TransformBone;
        }

        #region IPEVmeDirectionOperator メンバ

        /// <summary>
        /// 向きを取得する
        /// </summary>
        /// <returns></returns>
        public Quaternion Get()
        {
            return D;
        }

        /// <summary>
        /// 向きを設定する
        /// </summary>
        /// <param name="q"></param>
        /// <param name="op"></param>
        public void Set(Quaternion q, PEVmeDirectionOperatorOpType op = PEVmeDirectionOperatorOpType.Fix)
        {
            // Add and Multiply each read D and then write it, so in the transform mode
            // TransformProc runs twice for one call.
            switch (op)
            {
                case PEVmeDirectionOperatorOpType.Fix:
                    D = q;
                    break;
                case PEVmeDirectionOperatorOpType.Add:
                    // SlimDX quaternion addition is component-wise and nothing here renormalizes
                    // the sum before it is stored.
                    D += q;
                    break;
                case PEVmeDirectionOperatorOpType.Multiply:
                    // q is multiplied on the right of the current direction.
                    D *= q;
                    break;
                default:
                    // An op value outside the three handled cases leaves the direction untouched.
                    return;
            }
        }

        /// <summary>
        /// 初期の向きを取得する
        /// </summary>
        /// <returns></returns>
        public Quaternion GetID()
        {
            return ID;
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
