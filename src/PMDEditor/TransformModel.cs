/*
 * Builds a bone transform hierarchy from a Pmx model, evaluates every bone's matrices, and writes
 * the deformed results back into the model's vertices, bones, rigid bodies and joints.
 * InitializeTransformModel creates one TransformBoneData per bone in Transform, at the same index
 * as in the bone list, and links each one's parent, append parent and IK data. It also splits the
 * bones into OrderA (before physics) and OrderB (flagged AfterPhysics), each sorted by bone Level.
 * TransformBone resets all bones, evaluates OrderA, runs an optional physics callback, then
 * evaluates OrderB. The write-back methods read the resulting TransformMatrix and LocalMatrix
 * values, so they must run after TransformBone.
 */
using System;
using System.Collections.Generic;
using SlimDX;

namespace PMDEditor
{
	using M = PEPlugin.SDX.M;

	public class TransformModel
	{
		#region クラス定義
		/// <summary>
		/// Pairs a bone's transform data with its Level so the bones can be put into evaluation
		/// order.
		/// </summary>
		public class OrderSort
		{
			public int Lebel;
			public TransformBoneData Data { get; set; }
			public OrderSort(TransformBoneData d, int l)
			{
				Data = d;
				Lebel = l;
			}

			public static void Sort(List<OrderSort> list)
			{
				// The comparison subtracts levels, so a Level 2 bone against a Level 5 bone gives
				// -3 and the list ends up in ascending Level order.
				PmdProc.SSort(list, (x, y) => x.Lebel - y.Lebel);
			}

			public static Comparison<OrderSort> DataSort;
		}

		/// <summary>
		/// Transform has one entry per Pmx bone at the same index; OrderA and OrderB hold
		/// references to those same objects in evaluation order.
		/// </summary>
		public TransformBoneData[] Transform { get; set; }
		public TransformBoneData[] OrderA { get; set; }
		public TransformBoneData[] OrderB { get; set; }
		/// <summary>
		/// Indexes Transform directly with no range check, so a bad index throws;
		/// GetTransformBoneData returns null instead.
		/// </summary>
		public TransformBoneData this[int index]
		{
			get
			{
				return Transform[index];
			}
		}

		public SDEFVertexData[] SDEFVertex { get; set; }
		public int[] SDEFVertexTable { get; set; }
		/// <summary>
		/// SDEFVertex is assigned only in InitializeTransformModel, so this property can only be
		/// read after that call.
		/// </summary>
		public bool IsSDEFVertex
		{
			get { return SDEFVertex.Length > 0; }
		}
		#endregion

		#region 初期化
		public TransformModel()
		{
			// When locked, the constructor returns before creating the arrays, which leaves
			// Transform, OrderA and OrderB null until InitializeTransformModel assigns them.
			if (PMDEditorLibClass.IsLocked())
				return;

			Transform = new TransformBoneData[0];
			OrderA = new TransformBoneData[0];
			OrderB = new TransformBoneData[0];
		}

		public TransformModel(Pmx pmx):this()
		{
			InitializeTransformModel(pmx);
		}

		public void ClearRef()
		{
			for (int i = 0; i < Transform.Length; i++)
				Transform[i].ClearRef();
		}

		public TransformBoneData GetTransformBoneData(int index)
		{
			TransformBoneData tbd = null;
			if (PmdProc.IsInRange(Transform, index))
				tbd = Transform[index];
			return tbd;
		}

		public void InitializeTransformModel(Pmx pmx)
		{
			int count = pmx.BoneList.Count;

			Transform = new TransformBoneData[count];
			var orderA = new List<OrderSort>(count);
			var orderB = new List<OrderSort>(count);

			// Every TransformBoneData is created before the second loop links them, because a
			// parent, append parent or IK reference can point to a bone at a later index.
			for (int i = 0; i < count; i++)
			{
				PmxBone bone = pmx.BoneList[i];
				Transform[i] = new TransformBoneData(bone);
				if (bone.GetFlag(PmxBone.BoneFlags.AfterPhysics))
					orderB.Add(new OrderSort(Transform[i], bone.Level));
				else
					orderA.Add(new OrderSort(Transform[i], bone.Level));
			}

			for (int i = 0; i < count; i++)
			{
				PmxBone bone = pmx.BoneList[i];
				TransformBoneData tbd = Transform[i];

				// The parent index must be valid in both arrays. InitialOffset is then the bone's
				// position relative to its parent: a bone at (0,10,0) under a parent at (0,8,0)
				// gets (0,2,0). A root bone keeps its absolute position.
				if (PmdProc.IsInRange(Transform, bone.Parent) &&
					PmdProc.IsInRange(pmx.BoneList, bone.Parent))
				{
					tbd.Parent = Transform[bone.Parent];
					tbd.InitialOffset = bone.Position - pmx.BoneList[bone.Parent].Position;
				}
				else
				{
					tbd.Parent = null;
					tbd.InitialOffset = bone.Position;
				}

				tbd.IsRotateAppend = bone.GetFlag(PmxBone.BoneFlags.AppendRotation);
				tbd.IsTranslateAppend = bone.GetFlag(PmxBone.BoneFlags.AppendTranslation);

				if (tbd.IsRotateAppend || tbd.IsTranslateAppend)
				{
					// AppendRatio is copied only when the append parent index is valid.
					if (PmdProc.IsInRange(Transform, bone.AppendParent))
					{
						tbd.AppendParent = Transform[bone.AppendParent];
						tbd.AppendRatio = bone.AppendRatio;
					}
					else
						tbd.AppendParent = null;
				}

				if (bone.GetFlag(PmxBone.BoneFlags.IK))
				{
					tbd.IsIK = true;
					// IKTransform receives the whole Transform array and this bone's index, so it
					// needs every entry created by the first loop.
					tbd.IK = new IKTransform(Transform, i);
				}
			}

			if (orderA.Count > 0)
				OrderSort.Sort(orderA);
			if (orderB.Count > 0)
				OrderSort.Sort(orderB);

			OrderA = new TransformBoneData[orderA.Count];
			for (int i = 0; i < orderA.Count; i++)
				OrderA[i] = orderA[i].Data;

			OrderB = new TransformBoneData[orderB.Count];
			for (int i = 0; i < orderB.Count; i++)
				OrderB[i] = orderB[i].Data;

			// The SDEF vertex list and its index table are built from the model after the bones,
			// for use by TransformPosition_SDEF.
			SDEFVertex = SDEFVertexData.CreateSDEFVertex(pmx);
			SDEFVertexTable = SDEFVertexData.CreateIndexConvertTable(pmx, SDEFVertex);
		}
		#endregion

		#region ボーン変形
		/// <summary>
		/// With pre set to true, this resets all bones and evaluates OrderA. With pre set to false,
		/// it evaluates only OrderB with no reset, building on what the first pass and physics left
		/// behind. The two loops finish every local matrix of the list before the first transform
		/// matrix is computed.
		/// </summary>
		public void TransformBone(bool pre)
		{
			int length = Transform.Length;

			if (pre)
			{
				for (int i = 0; i < length; i++)
					Transform[i].ResetTransform();
			}

			TransformBoneData[] list = pre ? OrderA : OrderB;
			for (int i = 0; i < list.Length; i++)
				list[i].UpdateLocalMatrix();

			for (int i = 0; i < list.Length; i++)
				list[i].UpdateTransformMatrix();
		}

		/// <summary>
		/// 行列計算全体をする関数。
		/// physicsにnullでないならば物理演算もする。
		/// </summary>
		public void TransformBone(Action physics = null)
		{
			TransformBone(true);
			if (physics != null)
				physics();
			TransformBone(false);
		}

		/// <summary>
		/// The first two loops walk the bones in reverse evaluation order, OrderB and then OrderA
		/// from last to first. The append loops then run in forward order, OrderA and then OrderB.
		/// </summary>
		public void ReParameter_FromLocal()
		{
			for (int i = OrderB.Length - 1; i >= 0; i--)
				OrderB[i].ReParameter_FromLocal();
			for (int i = OrderA.Length - 1; i >= 0; i--)
				OrderA[i].ReParameter_FromLocal();

			for (int i = 0; i < OrderA.Length; i++)
				OrderA[i].ReParameter_FromLocal_Append();
			for (int i = 0; i < OrderB.Length; i++)
				OrderB[i].ReParameter_FromLocal_Append();
		}

		/// <summary>
		/// Resets one bone and then re-evaluates the whole model without physics; an out-of-range
		/// index does nothing.
		/// </summary>
		public void ResetTransform(int index)
		{
			if (PmdProc.IsInRange(Transform, index))
			{
				Transform[index].Reset();
				TransformBone();
			}
		}
		public void ResetTransform()
		{
			for (int i = 0; i < Transform.Length; i++)
				Transform[i].Reset();
			TransformBone();
		}
		#endregion

		#region 変形した結果を頂点・ボーン・剛体に置き換える
		public void TransformBonePosition(List<PmxBone> boneList)
		{
			// Using the smaller of the two counts avoids overrunning either list when the lists
			// differ in length.
			int l = Math.Min(boneList.Count, Transform.Length);
			for (int i = 0; i < l; i++)
				boneList[i].Position = Transform[i].GetTransformedBonePosition();
		}
		public void TransformBoneTo(List<PmxBone> boneList)
		{
			int l = Math.Min(boneList.Count, Transform.Length);
			for (int i = 0; i < l; i++)
			{
				var bone = boneList[i];
				// Only bones whose ToBone flag is off have their tail offset changed.
				// TransformNormal applies the bone's rotation and scale to the offset but not its
				// translation.
				if (!bone.GetFlag(PmxBone.BoneFlags.ToBone))
					boneList[i].To_Offset = Vector3.TransformNormal(
						bone.To_Offset, Transform[i].TransformMatrix);
			}
		}
		public void TransformBodyPose(List<PmxBody> bodyList)
		{
			// This early return is needed because out-of-range body bones fall back to
			// Transform[0], which would fail on an empty array.
			if (Transform.Length <= 0)
				return;

			for (int i = 0; i < bodyList.Count; i++)
			{
				PmxBody body = bodyList[i];
				int index = body.Bone;
				if (!PmdProc.IsInRange(Transform, index))
					index = 0;
				TransformBoneData tbd = Transform[index];

				Vector3 pos;
				Vector3.TransformCoordinate(ref body.Position, ref tbd.TransformMatrix, out pos);

				body.Position = pos;

				// The Euler angles are composed as yaw Y, pitch X, roll Z, multiplied by the bone
				// matrix, and converted back to ZXY Euler angles.
				Matrix m = Matrix.RotationYawPitchRoll(
					body.Rotation.Y, body.Rotation.X, body.Rotation.Z) * tbd.TransformMatrix;
				body.Rotation = PmdProc.MatrixToEuler_ZXY(ref m);

				// The box size is scaled by the scale held in the bone's LocalMatrix, not its full
				// TransformMatrix.
				Vector3 sca = M.SubScale(ref tbd.LocalMatrix);
				Vector3 size = new Vector3(
					body.BoxSize.X * sca.X, body.BoxSize.Y * sca.Y, body.BoxSize.Z * sca.Z);
				body.BoxSize = size;
			}
		}
		public void TransformJointPose(List<PmxJoint> jointList, List<PmxBody> bodyList)
		{
			if (Transform.Length <= 0)
				return;

			for (int i = 0; i < jointList.Count; i++)
			{
				PmxJoint joint = jointList[i];

				// A joint is moved by the bone of its BodyA. A joint whose BodyA index is out of
				// range is left unchanged, and bodyList is only read here.
				if (PmdProc.IsInRange(bodyList, joint.BodyA))
				{
					PmxBody body = bodyList[joint.BodyA];
					int index = body.Bone;
					if (!PmdProc.IsInRange(Transform, index))
						index = 0;
					TransformBoneData tbd = Transform[index];

					Vector3 pos;
					Vector3.TransformCoordinate(ref joint.Position, ref tbd.TransformMatrix, out pos);

					joint.Position = pos;

					Matrix m = Matrix.RotationYawPitchRoll(
						joint.Rotation.Y, joint.Rotation.X, joint.Rotation.Z) * tbd.TransformMatrix;
					joint.Rotation = PmdProc.MatrixToEuler_ZXY(ref m);
				}
			}
		}
		/// <summary>
		/// Overwrites every vertex's position and normal in place. Bone indices are not
		/// range-checked. A Deform value outside the four handled cases leaves pos and nrm at zero,
		/// and those zeros are written to the vertex.
		/// </summary>
		public void TransformPosition(List<PmxVertex> vertexList)
		{
			int position = vertexList.Count;

			for (int i = 0; i < position; i++)
			{
				PmxVertex vertex = vertexList[i];
				Vector3 pos = Vector3.Zero;
				Vector3 nrm = Vector3.Zero;

				TransformBoneData t1 = null, t2 = null, t3 = null, t4 = null;

				switch (vertex.Deform)
				{
					case PmxVertex.DeformType.BDEF1:
						{
							t1 = Transform[vertex.Weight[0].Bone];
							Vector3.TransformCoordinate(ref vertex.Position, ref t1.TransformMatrix, out pos);
							Vector3.TransformNormal(ref vertex.Normal, ref t1.TransformMatrix, out nrm);
						}
						break;

					case PmxVertex.DeformType.BDEF2:
						{
							t1 = Transform[vertex.Weight[0].Bone];
							t2 = Transform[vertex.Weight[1].Bone];

							// Linear blend skinning: weights 0.3 and 0.7 give 0.3*M1 + 0.7*M2 as
							// the vertex matrix. The blended normal is not renormalized.
							Matrix m = vertex.Weight[0].Value * t1.TransformMatrix
										+ vertex.Weight[1].Value * t2.TransformMatrix;

							Vector3.TransformCoordinate(ref vertex.Position, ref m, out pos);
							Vector3.TransformNormal(ref vertex.Normal, ref m, out nrm);
						}
						break;

					case PmxVertex.DeformType.BDEF4:
						{
							t1 = Transform[vertex.Weight[0].Bone];
							t2 = Transform[vertex.Weight[1].Bone];
							t3 = Transform[vertex.Weight[2].Bone];
							t4 = Transform[vertex.Weight[3].Bone];

							Matrix m = vertex.Weight[0].Value * t1.TransformMatrix
										+ vertex.Weight[1].Value * t2.TransformMatrix
										+ vertex.Weight[2].Value * t3.TransformMatrix
										+ vertex.Weight[3].Value * t4.TransformMatrix;

							Vector3.TransformCoordinate(ref vertex.Position, ref m, out pos);
							Vector3.TransformNormal(ref vertex.Normal, ref m, out nrm);
						}
						break;

					case PmxVertex.DeformType.SDEF:
						{
							t1 = Transform[vertex.Weight[0].Bone];
							t2 = Transform[vertex.Weight[1].Bone];


							Vector3 w0 = Vector3.TransformNormal(vertex.RW0, t1.LocalMatrix);
							Vector3 w1 = Vector3.TransformNormal(vertex.RW1, t2.LocalMatrix);

							Vector3 c0 = Vector3.TransformCoordinate(vertex.C0, t1.TransformMatrix);
							Vector3 c1 = Vector3.TransformCoordinate(vertex.C0, t2.TransformMatrix);

							// The rotation center cr is C0 plus the weighted sum of each bone's
							// displacement of C0 and half of its transformed RW offset. The offset
							// from C0 is then rotated and added to cr.
							Vector3 cm = (c0 - vertex.C0 + 0.5f * w0) * vertex.Weight[0].Value
										+ (c1 - vertex.C0 + 0.5f * w1) * vertex.Weight[1].Value;

							Vector3 cr = vertex.C0 + cm;

							// The rotation is bone 1's local rotation followed by bone 2's local
							// rotation scaled toward identity by bone 2's weight through Qlerp.
							Quaternion q = Qlerp(t2.LocalRotation, vertex.Weight[1].Value) * Quaternion.RotationMatrix(t1.LocalMatrix);

							Matrix m = Matrix.RotationQuaternion(q);

							pos = Vector3.TransformNormal(vertex.Position - vertex.C0, m) + cr;
							nrm = Vector3.TransformNormal(vertex.Normal, m);
						}
						break;
				}
				vertex.Position = pos;
				vertex.Normal = nrm;
			}
		}

		/// <summary>
		/// Applies the same SDEF math as TransformPosition, but only to the vertices listed in
		/// SDEFVertex. Results go into SDEFVertex, and the vertex list is left untouched.
		/// </summary>
		public void TransformPosition_SDEF(List<PmxVertex> vertexList)
		{
			int l = SDEFVertex.Length;
			for (int i = 0; i < l; i++)
			{
				int index = SDEFVertex[i].Index;
				PmxVertex vertex = vertexList[index];

				TransformBoneData t1 = Transform[vertex.Weight[0].Bone];
				TransformBoneData t2 = Transform[vertex.Weight[1].Bone];

				Vector3 w0 = Vector3.TransformNormal(vertex.RW0, t1.LocalMatrix);
				Vector3 w1 = Vector3.TransformNormal(vertex.RW1, t2.LocalMatrix);

				Vector3 c0 = Vector3.TransformCoordinate(vertex.C0, t1.TransformMatrix);
				Vector3 c1 = Vector3.TransformCoordinate(vertex.C0, t2.TransformMatrix);

				Vector3 cm = (c0 - vertex.C0 + 0.5f * w0) * vertex.Weight[0].Value
							+ (c1 - vertex.C0 + 0.5f * w1) * vertex.Weight[1].Value;

				Vector3 cr = vertex.C0 + cm;

				Quaternion q = Qlerp(t2.LocalRotation, vertex.Weight[1].Value) * Quaternion.RotationMatrix(t1.LocalMatrix);

				Matrix m = Matrix.RotationQuaternion(q);

				SDEFVertex[i].Position = Vector3.TransformNormal(vertex.Position - vertex.C0, m) + cr;
				SDEFVertex[i].Normal = Vector3.TransformNormal(vertex.Normal, m);
			}
		}
		#endregion

		/// <summary>
		/// Scales a rotation toward identity: q = ±t*src, then W += 1-t, then normalize. With t = 0
		/// the result is (0,0,0,1), the identity; with t = 1 it is src itself, with its sign
		/// flipped when src.W &lt; 0. The flip keeps W non-negative, so the blend toward identity
		/// follows the shorter arc. A zero-length result falls back to identity.
		/// </summary>
		public static SlimDX.Quaternion Qlerp(SlimDX.Quaternion src, float t)
		{
			SlimDX.Quaternion q = SlimDX.Quaternion.Identity;
			q = (src.W < 0 ? -t : t) * src;
			q.W = q.W + (1 - t);

			float f = q.X * q.X + q.Y * q.Y + q.Z * q.Z + q.W * q.W;
			if (f > 0.0f)
			{
				float afINorm = 1.0f / (float)Math.Sqrt(f);
				q = afINorm * q;
				q.Normalize();
			}
			else
				q = SlimDX.Quaternion.Identity;

			return q;
		}

		/// <summary>
		/// Matrix is a struct, so the returned array holds copies, and changing it does not affect
		/// the bones.
		/// </summary>
		public SlimDX.Matrix[] GetTransformMatrix()
		{
			SlimDX.Matrix[] mat = new SlimDX.Matrix[Transform.Length];

			for (int i = 0; i < Transform.Length; i++)
				mat[i] = Transform[i].TransformMatrix;
			return mat;
		}
	}
}
