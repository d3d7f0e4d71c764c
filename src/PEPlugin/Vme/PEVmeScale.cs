/*
 * Extends a vector value with a scale that resets to (1,1,1) and a global scale GS. In the plain
 * mode (TransformType None or TransformProc null) GS is simply PV. Otherwise a read invokes
 * TransformProc and extracts the scale from TransformBone's LocalMatrix via M.SubScale, while a
 * write divides the requested scale per axis by the parent bone's scale before storing it in PV.
 * Copies share the bone and the delegate of their source.
 */
using PEPlugin;
using PEPlugin.SDX;
using SlimDX;
using PMDEditor;

namespace PEPlugin.Vme
{
    /// <summary>
    /// 拡大縮小値を扱うクラス。
    /// </summary>
    public class PEVmeScale : PEVmeVectorValue, IPEVmeScale, IPEVmeScalingOperator, IPEVmeTransformType
    {
        /// <summary>
        /// 拡大縮小値の初期化を行います。
        /// </summary>
        public PEVmeScale()
        {
        }

        /// <summary>
        /// 既存のインスタンスから初期化を行います。
        /// </summary>
        /// <param name="s"></param>
        public PEVmeScale(PEVmeScale s)
        {
            // Copies both the base vector values and the transform settings from s.
            FromScale(s);
        }

        /// <summary>
        /// 値を初期化します。
        /// </summary>
        public override void Clear()
        {
            // The base reset runs first and its PV is then replaced by ones, so other base-held
            // values stay as base.Clear left them.
            base.Clear();
            PV = new SlimDX.Vector3(1.0f, 1.0f, 1.0f);
        }

        #region ICloneable メンバ

        /// <summary>
        /// PEVmeScaleクラスのクローンを生成する
        /// </summary>
        /// <returns></returns>
        public new PEVmeScale Clone()
        {
            // Hides the base Clone so that copying a scale also keeps its transform settings.
            return new PEVmeScale(this);
        }

        /// <summary>
        /// 値をコピーする
        /// </summary>
        /// <param name="s"></param>
        public void FromScale(PEVmeScale s)
        {
            // Base values are copied through the base method before the transform members.
            FromVectorValue(s);
            TransformType = s.TransformType;
            // TransformBone is copied together with TransformProc so that the copy can read the
            // bone matrices.
            TransformBone = s.TransformBone;
            TransformProc = s.TransformProc;
        }
        #endregion

        #region IPEVmeScaleOperator メンバ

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

        /// <summary>
        /// 変換後の値を取得する
        /// </summary>
        /// <returns></returns>
        public Vector3 GetTransformedScale()
        {
            // Reads the bone's own matrix, so TransformBone must be non-null; the copy of m cannot
            // change the bone.
            Matrix m = TransformBone.LocalMatrix;
            return M.SubScale(ref m);
        }

        /// <summary>
        /// 変換後の、親のスケール値を取得する
        /// </summary>
        /// <returns></returns>
        public Vector3 GetTransformedParentScale()
        {
            // (1,1,1) is the result for a root bone, which makes the GS setter store the requested
            // value unchanged.
            Vector3 v = new Vector3(1.0f, 1.0f, 1.0f);
            if (TransformBone.Parent != null)
            {
                Matrix m = TransformBone.Parent.LocalMatrix;
                v = M.SubScale(ref m);
            }
            return v;
        }

        /// <summary>
        /// グローバルのスケール値を返します。
        /// (TransformType == GlobalOffset の時のみ有効です。TransformProcが決まっている必要があります。)
        /// </summary>
        public Vector3 GS
        {
            get
            {
                // Either condition alone makes GS a plain alias of PV.
                if (TransformType == PEVmeTransformType.None || TransformProc == null)
                    return PV;
                else
                {
                    TransformProc();
                    return GetTransformedScale();
                }
            }
            set
            {
                if (TransformType == PEVmeTransformType.None || TransformProc == null)
                    PV = value;
                else
                {
                    // The delegate runs before the parent scale is read.
                    TransformProc();
                    float x = 1.0f, y = 1.0f, z = 1.0f;
                    Vector3 parent = GetTransformedParentScale();
                    // Worked example: parent scale (2,0,4) and a requested (6,5,8) store PV =
                    // (3,1,2); the axis whose parent scale is zero falls back to 1, so its
                    // requested 5 is dropped.
                    if (parent.X != 0.0f)
                        x = value.X / parent.X;
                    if (parent.Y != 0.0f)
                        y = value.Y / parent.Y;
                    if (parent.Z != 0.0f)
                        z = value.Z / parent.Z;
                    // Only the parent's scale is divided out; the bone's own matrix is not
                    // consulted on a write.
                    PV = new Vector3(x, y, z);
                }
            }
        }

        /// <summary>
        /// グローバルのスケール値を取得する
        /// </summary>
        /// <returns></returns>
        public Vector3 GetGS()
        {
            return GS;
        }

        /// <summary>
        /// グローバルのスケール値を設定する
        /// </summary>
        /// <param name="v"></param>
        /// <param name="op"></param>
        public void SetGS(Vector3 v, PEVmeScalingOperatorOpType op = PEVmeScalingOperatorOpType.Fix)
        {
            // Add and Multiply read GS and then write it, so TransformProc runs twice in the
            // transform mode; Multiply scales each axis separately, and an unknown op changes
            // nothing.
            switch (op)
            {
                case PEVmeScalingOperatorOpType.Fix:
                    GS = v;
                    break;
                case PEVmeScalingOperatorOpType.Add:
                    GS += v;
                    break;
                case PEVmeScalingOperatorOpType.Multiply:
                    var tv = GS;
                    GS = new SlimDX.Vector3(tv.X * v.X, tv.Y * v.Y, tv.Z * v.Z);
                    break;
                default:
                    return;
            }
        }
        #endregion

        /// <summary>
        /// グローバルのスケール値を返します。
        /// (TransformType == GlobalOffset の時のみ有効です。TransformProcが決まっている必要があります。)
        /// </summary>
        public Vector3 GlobalScale
        {
            // GlobalScale forwards to GS and takes the same branches.
            get { return GS; }
            set { GS = value; }
        }
    }
}
