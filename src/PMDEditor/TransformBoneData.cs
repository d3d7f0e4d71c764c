/*
 * Holds one bone's motion, morph, append and IK state and turns it into the matrices used to pose
 * the bone. UpdateLocalMatrix combines the motion Rotation and Translation with the morph offsets,
 * the append parent's contribution and the IK rotation, then multiplies by the parent's
 * LocalMatrix. Parents and append parents must therefore be updated before their children in each
 * pass. UpdateTransformMatrix then puts the rest-pose offset in front of the result. The
 * ReParameter_ methods run the other way: they recover Rotation, Translation and Scale from an
 * edited TransformMatrix, LocalMatrix or BoneMatrix.
 */
using System.Windows.Forms;

using SlimDX;
using PEPlugin;
using PEPlugin.Pmx;
using PEPlugin.Vmd;

namespace PMDEditor
{
    /// <summary>
    /// モーフィング、リアルタイム遷移用 ボーンデータ
    /// </summary>
    public class TransformBoneData
    {
        /// <summary>
        /// Final skinning matrix, BoneOffsetMatrix * LocalMatrix: rest-pose geometry is first moved
        /// to the bone's origin and then posed.
        /// </summary>
        public Matrix TransformMatrix;
        /// <summary>
        /// After UpdateLocalMatrix this is the pose in model space, parent included; its
        /// translation row is what GetTransformedBonePosition returns.
        /// </summary>
        public Matrix LocalMatrix;
        /// <summary>
        /// Final local rotation from the last UpdateLocalMatrix or ReParameter_FromLocal, with the
        /// append and IK rotations included.
        /// </summary>
        public Quaternion LocalRotation;

        /// <summary>
        /// The bone's own scale, rotation and translation, without InitialOffset or the parent;
        /// ReParameter_FromBoneMatrix reads the motion parameters back out of it.
        /// </summary>
        public Matrix BoneMatrix;

        public Matrix ABoneMatrix; // エディットボーンマトリックス

        /// <summary>
        /// Motion parameters only: morph and append values are combined with these at update time,
        /// not stored in them.
        /// </summary>
        public Quaternion Rotation;
        public Vector3 Translation;
        public Vector3 Scale;
        /// <summary>
        /// Put in front of the local rotation when IsIKLink is set, after the append step.
        /// </summary>
        public Quaternion IKRotation;

        /// <summary>
        /// Written by the append step and read by bones that name this one as AppendParent, so a
        /// chain of appends passes on the already appended value.
        /// </summary>
        public Quaternion AppendRotation;
        public Vector3 AppendTranslation;

        /// <summary>
        /// Weight of the append parent's contribution. At 1 the blend is skipped; any other value
        /// Slerps the rotation from identity and scales the translation, so 0.5 gives half the
        /// parent's angle and half its move.
        /// </summary>
        public float AppendRatio;

        /// <summary>
        /// Written by TransformMorphing.UpdateBone, combined with Rotation and Translation in
        /// UpdateLocalMatrix, and subtracted out again by the ReParameter_ methods.
        /// </summary>
        public Quaternion MorphRotation;
        public Vector3 MorphTranslation;

        /// <summary>
        /// Added after BoneMatrix is captured and before the parent multiply, so it sits in the
        /// parent's space.
        /// </summary>
        public Vector3 InitialOffset;

        /// <summary>
        /// Translations by minus and plus the rest position; a bone at (0,10,0) gets (0,-10,0) and
        /// (0,10,0).
        /// </summary>
        public Matrix BoneOffsetMatrix;
        public Matrix BoneOffsetInvMatrix;

        public bool IsIK;
        public bool IsIKLink;
        public bool IsRotateAppend;
        public bool IsTranslateAppend;

        public PmxBone so; // ボーン情報
        public TransformBoneData sp; // 親ボーン
        public TransformBoneData sq; // 付与親ボーン
        public IKTransform ss; // このボーンに含まれるIK

        /// <summary>
        /// The properties only wrap the fields above.
        /// </summary>
        public PmxBone Bone { get { return so; } set { so = value; } }
        public TransformBoneData Parent { get { return sp; } set { sp = value; } }
        public TransformBoneData AppendParent { get { return sq; } set { sq = value; } }
        public IKTransform IK { get { return ss; } set { ss = value; } }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TransformBoneData( PmxBone bone )
        {
            Bone = null;

            // The bone is needed at once because its Position sets both offset matrices, so a null
            // bone fails here.
            Bone = bone;
            BoneOffsetMatrix = Matrix.Translation( -Bone.Position );
            BoneOffsetInvMatrix = Matrix.Translation( Bone.Position );

            IsIK = false;
            IsIKLink = false;
            IsRotateAppend = false;
            IsTranslateAppend = false;

            InitialOffset = Vector3.Zero;

            Parent = null;
            AppendParent = null;

            AppendRatio = 1.0f;

            // Reset brings the motion, morph and derived values to identity; AppendRatio and the
            // flags keep the values set above.
            Reset();
        }

        /// <summary>
        /// データ削除。外部参照を切る
        /// </summary>
        public void ClearRef()
        {
            // Drops the bone reference and lets the IK object drop its own references.
            Bone = null;
            if( IK != null )
            {
                IK.ClearRef();
            }
        }

        /// <summary>
        /// 各変化量リセット
        /// </summary>
        public void ResetTransform()
        {
            // Clears only derived matrices and per-pass results; motion parameters and morph
            // offsets are kept.
            TransformMatrix = Matrix.Identity;
            LocalMatrix = Matrix.Identity;
            LocalRotation = Quaternion.Identity;

            BoneMatrix = Matrix.Identity;
            ABoneMatrix = Matrix.Identity;

            IKRotation = Quaternion.Identity;
            AppendRotation = Quaternion.Identity;
            AppendTranslation = Vector3.Zero;
        }

        /// <summary>
        /// モーフィング変形パラメータリセット
        /// </summary>
        public void ResetMorph()
        {
            MorphRotation = Quaternion.Identity;
            MorphTranslation = Vector3.Zero;
        }

        /// <summary>
        /// モーション変形パラメータリセット
        /// </summary>
        public void ResetParameter()
        {
            // Scale resets to one, not zero, so Matrix.Scaling leaves the bone's size unchanged.
            Rotation = Quaternion.Identity;
            Translation = Vector3.Zero;
            Scale = new Vector3( 1.0f, 1.0f, 1.0f );
        }

        /// <summary>
        /// 全リセット
        /// </summary>
        public void Reset()
        {
            // The three resets touch separate fields, so their order does not matter.
            ResetParameter();
            ResetMorph();
            ResetTransform();
        }

        /// <summary>
        /// BoneOffsetからTransformMatrixを計算する
        /// </summary>
        public void UpdateTransformMatrix(){ Matrix.Multiply( ref BoneOffsetMatrix, ref LocalMatrix, out TransformMatrix ); }

        /// <summary>
        /// モーションで変形後のパラメータ直接代入
        /// </summary>
        public void SetTransform( ref Vector3 v, ref Quaternion q )
        {
            // ローカルパラメータ格納
            Rotation = q;
            // Only stores the values, and Scale keeps its old value; nothing is recomputed until
            // UpdateLocalMatrix runs.
            Translation = v;
        }

        /// <summary>
        /// モーションで変形後のパラメータ直接代入(Scale版)
        /// </summary>
        public void SetTransform( ref Vector3 s, ref Vector3 v, ref Quaternion q )
        {
            // ローカルパラメータ格納
            Scale = s;
            // Same as the two-argument form, but Scale is replaced as well.
            Rotation = q;
            Translation = v;
        }

        /// <summary>
        /// LocalMatrix (モーフィン込みローカルマトリックス) を計算し、
        /// 親ボーンのローカル変換行列を乗算する。つまり：
        /// LocalMatrix = LocalMatrix * parentLocalMatrix
        /// </summary>
        /// 
        /// <remarks>
        /// ローカルのTranslation, Rotationはそのままに、
        /// それぞれにMorphTranslation, MorphRotationを足し込んで変形したローカルマトリックスを
        /// 計算した後で親ボーンと合成する。
        /// </remarks>
        public void UpdateLocalMatrix()
        {
            // Motion and morph are combined: rotations by quaternion product, translations by
            // addition.
            Quaternion loc_q = this.Rotation * this.MorphRotation;
            Vector3 loc_v = this.Translation + this.MorphTranslation;

            // The append step needs both the flag and a linked parent, and the parent's values
            // must already be current for this pass.
            if( IsRotateAppend && AppendParent != null )
            {
                // モーフ込みの付与回転計算
                Quaternion appendq 
                    = (AppendParent.IsRotateAppend) ? AppendParent.AppendRotation : (AppendParent.Rotation * AppendParent.MorphRotation);
                // An append-rotated parent passes on its stored AppendRotation, which holds its
                // whole chain; otherwise its motion-plus-morph rotation is used, and an IK-linked
                // parent adds its IK rotation too.
                if( AppendParent.IsIKLink ) appendq = AppendParent.IKRotation * appendq;
                // Slerp from identity: ratio 0.5 halves the angle and 0 gives identity.
                if( AppendRatio != 1.0f ) appendq = Quaternion.Slerp( Quaternion.Identity, appendq, AppendRatio );
                loc_q = appendq * loc_q;

                // The stored value includes this bone's own rotation, not only the inherited part.
                AppendRotation = loc_q; // 計算結果を保持
            }

            if( IsTranslateAppend && AppendParent != null )
            {
                // モーフ込みの付与移動計算
                Vector3 appendv 
                    = (AppendParent.IsTranslateAppend) ? AppendParent.AppendTranslation : (AppendParent.Translation + AppendParent.MorphTranslation);
                // Linear scaling: ratio 0.5 on (2,0,0) adds (1,0,0).
                if( AppendRatio != 1.0f ) appendv *= AppendRatio;
                loc_v = appendv + loc_v;

                AppendTranslation = loc_v; // 計算結果を保持
            }

            // The IK rotation is added after AppendRotation is stored, so bones that append from
            // this one see it only through their own IsIKLink check.
            if( IsIKLink ) loc_q = IKRotation * loc_q;

            LocalRotation = loc_q; // 計算結果を保持

            // 作ったやつをローカルマトリクスに代入
            LocalMatrix = Matrix.Scaling(this.Scale) * Matrix.RotationQuaternion( loc_q ); // これはIK用、親ボーン格納せず
            LocalMatrix.M41 += loc_v.X;
            LocalMatrix.M42 += loc_v.Y;
            LocalMatrix.M43 += loc_v.Z;

            // Captured before InitialOffset and the parent are added, so it holds only the bone's
            // own pose.
            this.BoneMatrix = this.LocalMatrix;

            // The offset goes in before the parent multiply, so it is expressed in the parent's
            // space.
            LocalMatrix.M41 += this.InitialOffset.X;
            LocalMatrix.M42 += this.InitialOffset.Y;
            LocalMatrix.M43 += this.InitialOffset.Z;

            // 親ボーン格納
            if( Parent != null ) this.LocalMatrix = this.LocalMatrix * Parent.LocalMatrix;

            // IKトランスフォーム
            if( this.IsIK && this.IK != null )
            {
                // IK runs only on bones flagged IsIK that have an IK object, and only once this
                // bone's LocalMatrix is complete.
                this.IK.Transform();
            }
        }

        /// <summary>
        /// 変換後行列から操作行列を得る
        /// TransformMatrixでの操作時用
        /// </summary>
        public Matrix GetLocalFromTransform( ref Matrix trans ) { return BoneOffsetInvMatrix * trans; }

        /// <summary>
        /// TransformMatrixからLocalMatrixを逆算させる
        /// </summary>
        public void ReParameter_LocalFromTransform() { LocalMatrix = GetLocalFromTransform( ref TransformMatrix ); }

        /// <summary>
        /// 変形行列からのパラメータ再計算
        /// ローカルマトリクスから出力値操作する為に
        /// </summary>
        public void ReParameter_FromLocal()
        {
            // 親の分を除去
            if( Parent != null ) LocalMatrix = LocalMatrix * Matrix.Invert( Parent.LocalMatrix );

            // オフセット文の除去
            LocalMatrix.M41 -= this.InitialOffset.X;
            LocalMatrix.M42 -= this.InitialOffset.Y;
            LocalMatrix.M43 -= this.InitialOffset.Z;

            // From here on LocalMatrix is back at the same stage that BoneMatrix holds in
            // UpdateLocalMatrix, and it is left that way until the next UpdateLocalMatrix rebuilds
            // it.
            BoneMatrix = LocalMatrix;

            Quaternion q;
            Vector3 v;
            // The results go through out parameters into the Scale field, q and v.
            PEPlugin.SDX.M.SubSRT( ref LocalMatrix, out Scale, out q, out v );

            LocalRotation = q;

            // Removes the IK rotation that UpdateLocalMatrix put in front, using its inverse in
            // the same multiply order.
            if( IsIKLink ) q = Quaternion.Invert( IKRotation ) * q;

            // While append is active, the whole recovered value is stored as the append result, as
            // in UpdateLocalMatrix; ReParameter_FromLocal_Append then needs these values.
            if( IsTranslateAppend && AppendParent != null ) AppendTranslation = v;
            else AppendTranslation = Vector3.Zero;

            if( IsRotateAppend && AppendParent != null ) AppendRotation = q;
            else AppendRotation = Quaternion.Identity;

            // Removes the morph part; with append active the inherited part is still included
            // until ReParameter_FromLocal_Append runs.
            this.Rotation = q * Quaternion.Invert( this.MorphRotation );
            this.Translation = v - this.MorphTranslation;
        }

        /// <summary>
        /// 移動/回転付与からのパラメータ再計算
        /// </summary>
        public void ReParameter_FromLocal_Append()
        {
            // Undoes the append translation. With AppendTranslation (3,0,0), a parent at (2,0,0),
            // ratio 0.5 and no morph, appendv is (1,0,0) and Translation becomes (2,0,0).
            if( IsTranslateAppend && AppendParent != null )
            {
                Vector3 appendv 
                    = (AppendParent.IsTranslateAppend) ? AppendParent.AppendTranslation : (AppendParent.Translation + AppendParent.MorphTranslation);
                if( AppendRatio != 1.0f ) appendv *= AppendRatio;
                Vector3 newv = AppendTranslation - appendv;
                this.Translation = newv - this.MorphTranslation;
            }
            
            if( IsRotateAppend && AppendParent != null )
            {
                 // モーフ込みの付与回転計算
                Quaternion appendq 
                    = (AppendParent.IsRotateAppend) ? AppendParent.AppendRotation : ( AppendParent.Rotation * AppendParent.MorphRotation);
                if( AppendParent.IsIKLink ) appendq = AppendParent.IKRotation * appendq;
                if( AppendRatio != 1.0f ) appendq = Quaternion.Slerp( Quaternion.Identity, appendq, AppendRatio );
                // Multiplying by the inverse on the left undoes appendq * loc_q; the IK rotation
                // was already taken out before AppendRotation was stored.
                Quaternion newq = Quaternion.Invert( appendq ) * AppendRotation;
                Rotation = newq * Quaternion.Invert( MorphRotation );
            }
        }
        
        /// <summary>
        /// 変形マトリクスからのパラメータ再計算 (ボーンエディット用)
        /// </summary>
        public void ReParameter_FromBoneMatrix() { PEPlugin.SDX.M.SubSRT( ref BoneMatrix, out Scale, out Rotation, out Translation ); }

        /// <summary>
        /// 変形後のBone座標
        /// </summary>
        public Vector3 GetTransformedBonePosition() { return new Vector3( LocalMatrix.M41, LocalMatrix.M42, LocalMatrix.M43 ); }

    }
}
