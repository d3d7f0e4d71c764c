/*
 * Connects a Pmx model to a PmdPhysics engine and translates between body transforms and bone
 * matrices. SetObject serializes every body and joint into one byte array for the engine. It then
 * reads back each body's and joint's initial transform, caches the body inverses, and sorts body
 * indices into static, non-static and bone-following lists. Each frame, callers push bone matrices
 * into bodies with SetBodyTransform, call Step, and pull body results back into bone matrices with
 * UpdateBoneTransform, or read transforms directly. Gravity is stored here and sent again after
 * ReconstructPhysics replaces the engine. Methods that use the cached arrays or m_pmx need
 * SetObject to have run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SlimDX;
using PmdPhysicsClass;

namespace PMDEditor
{
    /// <summary>
    /// 物理演算による剛体・ジョイントの変形を管理するクラス。
    /// </summary>
    public class TransformPhysics : IDisposable
    {
        /// <summary>
        /// 物理演算に使用するPMXオブジェクト。
        /// <para>ボーンの初期位置などを参照するために使用します。</para>
        /// </summary>
        public Pmx m_pmx;

        /// <summary>
        /// 動くBodyのIndex配列
        /// </summary>
        public int[] m_dynamicBody;
        /// <summary>
        /// 動かないBodyのIndex配列
        /// </summary>
        public int[] m_staticBody;
        /// <summary>
        /// すべてのBodyのIndex配列
        /// </summary>
        public int[] m_allBody;
        /// <summary>
        /// ボーンに追従するBodyのIndex配列
        /// </summary>
        public int[] m_fitBoneBody;

        /// <summary>
        /// 各Bodyの初期変形行列
        /// </summary>
        public Matrix[] m_initBodyTransform;
        /// <summary>
        /// 各Bodyの初期変形逆行列
        /// </summary>
        public Matrix[] m_initBodyTransformInv;
        /// <summary>
        /// 各Jointの初期変形行列
        /// </summary>
        public Matrix[] m_initJointTransform;

        /// <summary>
        /// Bodyの初期位置と大体の転位距離。　フィッティング時の安全性判定に使用する
        /// </summary>
        public float[] m_initBodyDiffer;


        /// <summary>
        /// PmdPhysicsのインスタンス。
        /// </summary>
        PmdPhysicsClass.PmdPhysics m_physics;
        /// <summary>
        /// PmdPhysicsのインスタンス。
        /// </summary>
        public PmdPhysicsClass.PmdPhysics Physics
        {
            // Setting this swaps the engine without disposing the old one or sending gravity.
            get { return m_physics; }
            set { m_physics = value; }
        }

        /// <summary>
        /// 重力の方向
        /// </summary>
        Vector3 m_gravityDir;
        /// <summary>
        /// 重力の方向
        /// </summary>
        public Vector3 GravityDir
        {
            // Stored only. Call SetGravity() afterwards to pass a new value to the engine.
            get { return m_gravityDir; }
            set { m_gravityDir = value; }
        }
        /// <summary>
        /// 重力の加速度
        /// </summary>
        float m_gravityStrength;
        /// <summary>
        /// 重力の加速度
        /// </summary>
        public float GravityStrength
        {
            // Stored only, like GravityDir. SetGravity multiplies it by GravityBaseScale when
            // sending.
            get { return m_gravityStrength; }
            set { m_gravityStrength = value; }
        }


        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public TransformPhysics() : this(null) { }

        /// <summary>
        /// ボーン追従剛体の剛性
        /// </summary>
        public float WithBoneCf = 0.1f;

        /// <summary>
        /// 重力に対するスケール
        /// </summary>
        public float GravityBaseScale = 10.0f;


        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public TransformPhysics(PmdPhysicsClass.PmdPhysics physics)
        {
            // 重力の方向と加速度を初期化
            GravityDir = new Vector3(0, -1, 0);
            // Gravity must be assigned before ReconstructPhysics, because its SetGravity call
            // reads these values. Field initializers such as GravityBaseScale have already run at
            // this point.
            GravityStrength = 9.81f;

            // 物理演算機を生成
            if (physics == null)
            {
                // A fresh engine is built and receives gravity of (0, -98.1, 0).
                ReconstructPhysics();
            }
            else
            {
                // An engine passed in is used as it is, and no gravity is sent to it here.
                Physics = physics;
            }
        }

        /// <summary>
        /// 物理演算機を再構築する。
        /// </summary>
        public void ReconstructPhysics()
        {
            // 物理演算機を一度解体
            Dispose();

            // 物理演算機を生成し初期化
            int flag = unchecked((int)0xF05E7A40);
            // Dispose has already freed the previous engine. SetGravity then sends the stored
            // direction and strength to the new one.
            Physics = new PmdPhysics(flag);
            // 重力を再設定
            SetGravity();
        }

        /// <summary>
        /// キャッシュしているオブジェクトを消去する。
        /// </summary>
        public void ClearObjects()
        {
            // Only the engine's objects are cleared. The cached index and matrix arrays here keep
            // their old contents.
            Physics.ClearObjects();
        }

        /// <summary>
        /// PmdPhysicsClassにPMDオブジェクトを渡す。　引数のPmdオブジェクトは参照のみ
        /// </summary>
        /// <param name="pmx"></param>
        public void SetObject(Pmx pmx)
        {
            // The model is kept by reference, and later calls read each body's Bone from it.
            m_pmx = pmx;

            // 情報を作成する。
            List<int> dynamicIndex = new List<int>();
            List<int> staticIndex = new List<int>();
            List<int> fitboneIndex = new List<int>();

            int bodyCount = m_pmx.BodyList.Count;
            int jointCount = m_pmx.JointList.Count;

            // The stream layout is an int32 body count, each body's record, an int32 joint count,
            // then each joint's record. The counts use BitConverter's machine byte order.
            using (MemoryStream ms = new MemoryStream())
            {
                // 剛体の数をセットする
                byte[] bodyByte = BitConverter.GetBytes(bodyCount);
                ms.Write(bodyByte, 0, bodyByte.Length);

                m_allBody = new int[bodyCount];
                for (int i = 0; i < bodyCount; i++)
                {
                    PmxBody body = m_pmx.BodyList[i];
                    // Any mode other than Static counts as dynamic, so a DynamicWithBone body is
                    // in both the dynamic and the fit-bone lists.
                    if (body.Mode == PmxBody.ModeType.Static) { staticIndex.Add(i); } else { dynamicIndex.Add(i); }
                    if (body.Mode == PmxBody.ModeType.DynamicWithBone) { fitboneIndex.Add(i); }

                    body.WritePhysicsStream(ms);

                    // m_allBody is just 0 to bodyCount-1, so methods that take "all bodies" can
                    // share code with the filtered lists.
                    m_allBody[i] = (i);
                }

                // ジョイントの数をセットする
                byte[] jointByte = BitConverter.GetBytes(jointCount);
                ms.Write(jointByte, 0, jointByte.Length);

                for (int i = 0; i < jointCount; i++)
                {
                    PmxJoint joint = m_pmx.JointList[i];
                    joint.WritePhysicsStream(ms);
                }

                // The engine must receive the objects before the readbacks below, since the
                // initial transforms come from it.
                Physics.SetObjects(ms.ToArray());
            }

            // 配置行列を取得
            m_initBodyTransform = new Matrix[bodyCount];
            m_initBodyTransformInv = new Matrix[bodyCount];
            for (int i = 0; i < bodyCount; i++)
            {
                // The inverse is cached once here so UpdateBoneTransform can undo the initial
                // placement each frame without inverting again.
                float[] buf = Physics.GetData1(i);
                m_initBodyTransform[i] = BufferToMatrix(buf);
                m_initBodyTransformInv[i] = Matrix.Invert(m_initBodyTransform[i]);
            }

            // 各ジョイントの初期位置などを取得しておく
            m_initJointTransform = new Matrix[jointCount];
            for (int i = 0; i < jointCount; i++)
            {
                float[] buf = Physics.GetData2(i);
                m_initJointTransform[i] = BufferToMatrix(buf);
            }

            // 配列をコンバート
            m_dynamicBody = dynamicIndex.ToArray();
            m_staticBody = staticIndex.ToArray();
            m_fitBoneBody = fitboneIndex.ToArray();

            // Bodyの位置のずれた大きさを作成しておく
            m_initBodyDiffer = CreateBodyDiffer(m_pmx);
        }

        /// <summary>
        /// 代表的なBodyのずれた大きさを計算する
        /// </summary>
        /// <param name="pmd"></param>
        /// <returns></returns>
        public static float[] CreateBodyDiffer(Pmx pmd)
        {
            // For example, body A at (0,2,0), body B at (0,0,0) and the joint at (0,1,0) give 1 +
            // 1 = 2.
            int jointCount = pmd.JointList.Count;
            float[] ret = new float[jointCount];
            for (int i = 0; i < jointCount; i++)
            {
                PmxJoint joint = pmd.JointList[i];
                // A joint that does not join two bodies yet (as InsertJoint and AddBaseJoint make
                // it) keeps 0.
                if (!PmdProc.IsInRange(pmd.BodyList, joint.BodyA) || !PmdProc.IsInRange(pmd.BodyList, joint.BodyB)) continue;
                PmxBody bodyA = pmd.BodyList[joint.BodyA];
                PmxBody bodyB = pmd.BodyList[joint.BodyB];

                Vector3 dirA = bodyA.Position - joint.Position;
                Vector3 dirB = bodyB.Position - joint.Position;
                ret[i] = dirA.Length() + dirB.Length();
            }
            return ret;
        }




        /// <summary>
        /// 現在の重力をセットする。
        /// </summary>
        public void SetGravity()
        {
            // Sends the stored direction and strength again, for example after the engine is
            // rebuilt.
            SetGravity(GravityDir, GravityStrength);
        }

        /// <summary>
        /// 重力をセットする。
        /// </summary>
        /// <param name="dir">重力の向き</param>
        /// <param name="str">重力の加速度</param>
        public void SetGravity(Vector3 dir, float str)
        {
            GravityStrength = str;
            GravityDir = dir;

            // Each component is direction times strength times scale. For example, (0,-1,0) with
            // 9.81 and 10 gives gy = -98.1.
            float gx = dir.X * str * GravityBaseScale;
            float gy = dir.Y * str * GravityBaseScale;
            float gz = dir.Z * str * GravityBaseScale;
            Physics.SetGravity(gx, gy, gz);
        }

        /// <summary>
        /// フレームの計算を行い、位置情報を更新する。
        /// </summary>
        /// <param name="frame"></param>
        public void Step(int frame)
        {
            // The frame value is passed to the engine unchanged.
            Physics.Step(frame);
        }


        /// <summary>
        /// Matrix構造体をfloat[16]に変換する。
        /// ToArrayが置き換わった
        /// </summary>
        /// <returns></returns>
        public static float[] MatrixToBuffer(ref Matrix m)
        {
            return m.ToArray();
        }
        /// <summary>
        /// float[16]をMatrix構造体に変換する。
        /// </summary>
        /// <param name="buf"></param>
        /// <returns></returns>
        public static Matrix BufferToMatrix(float[] buf)
        {
            // buf must have at least 16 elements, and buf[4*r + c] becomes row r, column c.
            Matrix m = new Matrix();
            m.set_Rows(0, new Vector4(buf[0], buf[1], buf[2], buf[3]));
            m.set_Rows(1, new Vector4(buf[4], buf[5], buf[6], buf[7]));
            m.set_Rows(2, new Vector4(buf[8], buf[9], buf[10], buf[11]));
            m.set_Rows(3, new Vector4(buf[12], buf[13], buf[14], buf[15]));
            return m;
        }


        /// <summary>
        /// オブジェクトを初期位置に戻す。
        /// </summary>
        public void ResetObjectTransform()
        {
            // Restores every body to the matrix read after SetObject, then asks the engine to
            // normalize the joints.
            int count = m_initBodyTransform.Length;
            for (int i = 0; i < count; i++)
            {
                Physics.SetData1(MatrixToBuffer(ref  m_initBodyTransform[i]), i);
            }
            Physics.NormalizeJoint();
        }

        /// <summary>
        /// 剛体を指定した行列群で強制変形
        /// </summary>
        /// <param name="trans"></param>
        /// <param name="onlyStatic"></param>
        public void SetBodyTransform(Matrix[] trans, bool onlyStatic)
        {

            // onlyStatic limits the push to Static bodies. Otherwise every body, including
            // simulated ones, is overwritten.
            int[] bodys = null;
            int length;
            if (onlyStatic) {
                length = m_staticBody.Length;
                bodys = m_staticBody;
            } else{
                length = m_allBody.Length;
                bodys = m_allBody;
            }

            for (int i = 0; i < length; i++)
            {
                int bodyIdx = bodys[i];
                PmxBody body = m_pmx.BodyList[bodyIdx];
                int boneIdx = body.Bone;
                // A body with a negative Bone follows bone 0, so trans must have at least one
                // entry.
                if (body.Bone < 0) boneIdx = 0;

                Matrix boneTrans = trans[boneIdx];

                // The initial body matrix is followed by the bone matrix. With an identity bone
                // matrix, the body returns exactly to its initial placement.
                Matrix buf = m_initBodyTransform[bodyIdx] * boneTrans;
                Physics.SetData1(MatrixToBuffer(ref  buf), bodyIdx);
            }
        }


        /// <summary>
        /// 「運動剛体」を指定した行列に設定
        /// </summary>
        /// <param name="trans"></param>
        /// <param name="onlyDynamic"></param>
        public void UpdateBoneTransform(Matrix[] trans, bool onlyDynamic)
        {

            int[] bodys = null;
            int length;
            if (onlyDynamic)
            {
                // onlyDynamic limits the readback to non-Static bodies. Otherwise static bodies
                // also write into trans.
                length = m_dynamicBody.Length;
                bodys = m_dynamicBody;
            }
            else
            {
                length = m_allBody.Length;
                bodys = m_allBody;
            }

            // 運動剛体のみなら
            for (int i = 0; i < length; i++)
            {
                int bodyIdx = bodys[i];
                PmxBody body = m_pmx.BodyList[bodyIdx];
                int boneIdx = body.Bone;
                // A body with no bone writes to entry 0. When several bodies share a bone, the
                // last one in the list decides that entry.
                if (body.Bone < 0) boneIdx = 0;

                // Multiplying by the cached inverse gives the matrix M for which initial * M
                // equals the current body matrix, which reverses the formula in SetBodyTransform.
                trans[boneIdx]
                    = m_initBodyTransformInv[bodyIdx] * BufferToMatrix(Physics.GetData1(bodyIdx));
            }
        }


        /// <summary>
        /// ボーン追従剛体をボーンに合わせて強制適応する。
        /// </summary>
        /// <param name="model"></param>
        public void FitBodyToBone(TransformModel model)
        {
            // ボーン追従剛体の数だけループ
            int count = m_fitBoneBody.Length;
            for (int i = 0; i < count; i++)
            {
                // Only bones that have DynamicWithBone bodies are touched. Bodies without a bone
                // are skipped below.
                int bodyIndex = m_fitBoneBody[i];
                int boneIndex = m_pmx.BodyList[bodyIndex].Bone;

                if (boneIndex >= 0)
                {
                    // 指定ボーンのワールド行列を取得
                    TransformBoneData bone = model.Transform[boneIndex];
                    bone.ReParameter_LocalFromTransform();
                    Matrix boneMat = bone.LocalMatrix;
                    // Dividing out the parent's LocalMatrix leaves the bone's transform relative
                    // to its parent.
                    if (bone.Parent != null) boneMat *= Matrix.Invert(bone.Parent.LocalMatrix);
                    // オフセットを追加
                    boneMat.M41 = bone.InitialOffset.X;
                    boneMat.M42 = bone.InitialOffset.Y;
                    boneMat.M43 = bone.InitialOffset.Z;
                    // ローカルトランスをセット
                    if (bone.Parent != null)
                        bone.LocalMatrix = (boneMat) * bone.Parent.LocalMatrix;
                    else
                        bone.LocalMatrix = (boneMat);
                    // Recomputes the bone's transform from the new LocalMatrix.
                    bone.UpdateTransformMatrix();
                }
            }
        }


        /// <summary>
        /// 物理演算による剛体の行列を取得
        /// </summary>
        /// <param name="trans"></param>
        public void GetBodyTransform(Matrix[] trans)
        {
            // trans is indexed by body index and must hold at least the body count.
            int length = m_allBody.Length;

            for (int i = 0; i < length; i++)
            {
                int bodyIdx = m_allBody[i];
                trans[bodyIdx] = BufferToMatrix(Physics.GetData1(bodyIdx));
            }
        }

        /// <summary>
        /// 物理演算による剛体の行列を取得
        /// </summary>
        /// <returns></returns>
        public Matrix[] GetBodyTransform()
        {
            // A new array sized to the body count from the last SetObject call.
            Matrix[] ret = new Matrix[m_allBody.Length];
            GetBodyTransform(ret);
            return ret;
        }

        /// <summary>
        /// 物理演算による剛体の行列を取得
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Matrix GetBodyTransform(int index)
        {
            // The index goes straight to the engine with no range check here.
            return BufferToMatrix(Physics.GetData1(index));
        }

        /// <summary>
        /// 物理演算によるジョイントの行列を取得
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Matrix GetJointTransform(int index)
        {
            return BufferToMatrix(Physics.GetData2(index));
        }

        /// <summary>
        /// 物理演算によるジョイントの行列を取得
        /// </summary>
        /// <returns></returns>
        public Matrix[] GetJointTransform()
        {
            // The size comes from the model's joint list, not from the cached joint matrices.
            int count = m_pmx.JointList.Count;
            Matrix[] ret = new Matrix[count];
            for (int i = 0; i < count; i++)
            {
                ret[i] = GetJointTransform(i);
            }
            return ret;
        }

        /// <summary>
        /// メモリを解放する。
        /// </summary>
        public void Dispose()
        {
            // After Dispose, Physics is null, so engine calls fail until ReconstructPhysics runs.
            // A second Dispose is a no-op.
            if (Physics != null)
            {
                Physics.Dispose();
                Physics = null;
            }
        }
    }
}
