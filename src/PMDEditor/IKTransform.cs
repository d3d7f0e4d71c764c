/*
 * Solves inverse kinematics for one IK bone by repeatedly turning each link bone so that the
 * target bone points toward the IK bone's position. Initialize binds the IK bone, its links and
 * its target from a bone array and sets Enable; Transform then runs up to LoopCount passes,
 * calling IKProc_Link on each link. After each link turns, the positions of the links and the
 * target are recomputed. Each turn is capped by LimitOnce, and links flagged with IsLimit are also
 * clamped to per-axis Euler ranges. Finally the link transform matrices are updated.
 */
using System;
using SlimDX;

namespace PMDEditor
{
	// IKの処理で使われる計算クラス
	public class IKTransform
	{
		public TransformBoneData IK { get; set; }
		public TransformBoneData Target { get; set; }
		public TransformBoneData[] Link { get; set; }
		public PmxIK.IKLink[] PmxLink { get; set; }
		public Vector3[] Angle { get; set; }
		/// <summary>
		/// Maximum rotation per step in radians; Initialize copies it from the IK definition.
		/// </summary>
		public float LimitOnce;
		public int LoopCount;

		/// <summary>
		/// The IK goal position, which stays fixed during a Transform call; m_targetPosition is
		/// refreshed after every link step.
		/// </summary>
		public Vector3 m_ikPosition;
		public Vector3 m_targetPosition;

		public bool Enable = true;

		public const float ZeroValue = 0.00001f;
		/// <summary>
		/// Squared-distance threshold, so the solve ends once the target lies within about 0.00001
		/// of the goal.
		/// </summary>
		public const float ZeroValue2 = 0.0000000001f;

		// コンストラクタ
		public IKTransform()
		{
			Enable = false;

			LimitOnce = (float)Math.PI;
			LoopCount = 1;
		}
		public IKTransform(TransformBoneData[] arr, int ix)
		{
			Enable = false;
			Initialize(arr, ix);
		}

		public void ClearRef()
		{
			if (PmxLink != null)
			{
				for (int i = 0; i < PmxLink.Length; i++)
					PmxLink[i] = null;

				PmxLink = null;
			}
		}

		// 初期化
		public bool Initialize(TransformBoneData[] arr, int ix)
		{
			// アクティブのIKが対象
			if (arr[ix].Bone.GetFlag(PmxBone.BoneFlags.IK) == false)
				return false;

			IK = arr[ix];
			PmxIK pmxIk = IK.Bone.IK;
			Link = new TransformBoneData[pmxIk.LinkList.Count];
			PmxLink = new PmxIK.IKLink[pmxIk.LinkList.Count];
			Angle = new Vector3[pmxIk.LinkList.Count];

			// A link whose bone index is out of range stays null in both arrays, and every later
			// loop skips it.
			for (int i = 0; i < pmxIk.LinkList.Count; i++)
				if (PmdProc.IsInRange(arr, pmxIk.LinkList[i].Bone))
				{
					PmxLink[i] = pmxIk.LinkList[i];
					Link[i] = arr[pmxIk.LinkList[i].Bone];
					Link[i].IsIKLink = true;
				}

			LimitOnce = pmxIk.Angle;
			// Caps the iterations at 256 whatever the model data asks for.
			LoopCount = Math.Min(pmxIk.LoopCount, 256);

			if (PmdProc.IsInRange(arr, pmxIk.Target))
				Target = arr[pmxIk.Target];
			else
			{
				Target = null;
				// Enable stays false here, so Transform will do nothing for this IK.
				return false;
			}

			IK.IsIK = true;
			Enable = true;
			return true;
		}

		// 関節の角度を初期化
		public void InitializeAngle()
		{
			for (int i = 0; i < Link.Length; i++)
			{
				Angle[i] = Vector3.Zero;
				if (Link[i] != null)
					Link[i].IKRotation = Quaternion.Identity;
			}
		}

		// 再帰的に再計算
		public void CalcBonePosition(int link)
		{
			// Link matrices are refreshed from index link down to 0 before the target, so the
			// target position reflects every link rotated so far.
			for (int i = link; i >= 0; i--)
				if (Link[i] != null)
					Link[i].UpdateLocalMatrix();

			Target.UpdateLocalMatrix();
			m_targetPosition = Target.GetTransformedBonePosition();
		}

		// リセット
		public void Reset()
		{
			if (!Enable) return;
			Target.Reset();
			for (int i = 0; i < Link.Length; i++)
				if (Link[i] != null)
					Link[i].IKRotation = Quaternion.Identity;
		}

		// 変換処理
		public void Transform()
		{
			// アクティブのIKが対象
			if (!Enable) return;

			if (Target == null || Link.Length <= 0)
				return;

			InitializeAngle();

			// IKボーンと end effectorの位置を取得（初期位置）
			m_ikPosition = IK.GetTransformedBonePosition();

			// 関節までの再帰的に位置計算
			CalcBonePosition(Link.Length - 1);

			int cc = LoopCount;

			for (int i = 0; i < cc; i++)
			{
				for (int j = 0; j < Link.Length; j++)
					if (Link[j] != null)
						IKProc_Link(j);

				// 位置が重なれば終了
				if ((m_ikPosition - m_targetPosition).LengthSquared() < ZeroValue2)
				{
					break;
				}
			}

			// ローカル行列を更新
			for (int i = 0; i < Link.Length; i++)
				if (Link[i] != null)
					Link[i].UpdateTransformMatrix();
		}

		// 関節に対する変換処理
		// 絵でイメージすると分かりやすいかと
		public void IKProc_Link(int linkNum)
		{
			// 現在の関節
			TransformBoneData link = Link[linkNum];

			// ローカル行列の逆行列（変換前これでもとの絶対座標になる）を計算
			Matrix invMat = InvertComposeMatrix(ref link.LocalMatrix);

			// IKの現在位置とIKターゲットの位置を、関節のローカル座標に直す
            Vector3 ikPosition;
			// Both points are brought into the link's local space, so the rotation found below is
			// relative to that joint.
			Vector3.TransformCoordinate(ref m_ikPosition, ref invMat, out ikPosition);
            Vector3 targetPosition;
			Vector3.TransformCoordinate(ref m_targetPosition, ref invMat, out targetPosition);

			ikPosition.Normalize();  // 単位ベクトル化
			targetPosition.Normalize();  // 単位ベクトル化

			// 角度制限
			float maxAngle = LimitOnce * (linkNum + 1);


			if (PmxLink[linkNum].IsLimit)
			{
				// 角度制約付きのIK
				Matrix m = Matrix.RotationQuaternion(GetRotateQuaternion_CrossAxis(ref targetPosition, ref ikPosition, maxAngle));
				Vector3 angle = PmdProc.MatrixToEuler_ZXY(ref m);

				// Angles add up over the passes so that the clamp applies to the link's total
				// rotation, not only to this step.
				Angle[linkNum].X += angle.X;
				Angle[linkNum].Y += angle.Y;
				Angle[linkNum].Z += angle.Z;

				// 角度制限する
				LimitAngle(linkNum);

				// Rebuilds the rotation from the clamped Euler angles, with X as pitch, Y as yaw
				// and Z as roll.
				link.IKRotation = Quaternion.RotationYawPitchRoll(Angle[linkNum].Y,Angle[linkNum].X, Angle[linkNum].Z);
			}
			else
			{
				// 角度制約無しのIK
				link.IKRotation = GetRotateQuaternion_CrossAxis(ref targetPosition, ref ikPosition, maxAngle) * link.IKRotation;
				// Renormalizing limits drift from repeated quaternion products.
				link.IKRotation.Normalize();
			}

			// 回転の結果を含め、リンク位置を再計算しておく（８割おまじないだが必要）
			CalcBonePosition(linkNum);
		}

		// ローカル行列の逆行列を計算するための専用処理関数
		public Matrix InvertComposeMatrix(ref Matrix m)
		{
			// 処理の流れは、以下。
			// 1.行列の正規直交性から、transpose（転置）を利用し、
			// 　逆行列の回転・スケール要素が計算できる。
			// 2.平行移動要素の逆平行移動をセット

			//逆平行移動要素を計算（正規直交性によるもの）
			Vector3 trans = new Vector3(-m.M41, -m.M42, -m.M43);

			//平行移動要素をゼロにする
			m.M41 = 0;
			// Only the 3x3 part should be transposed, so the translation row is cleared first.
			m.M42 = 0;
			m.M43 = 0;

			//逆行列の回転・スケール要素を計算（正規直交性によるもの）
			Matrix invMat;
			// A transpose equals the inverse only while the rotation part is orthonormal, that is,
			// with no scale or shear.
			Matrix.Transpose(ref m, out invMat);

			// The inverse translation is -t rotated by the transposed rotation, giving a full
			// inverse of rotate-then-translate.
			Vector3 newTransV = Vector3.TransformNormal(trans, invMat);

			invMat.M41 = newTransV.X;
			invMat.M42 = newTransV.Y;
			invMat.M43 = newTransV.Z;

			return invMat;
		}


		// 回転角度を制限する
		public void LimitAngle(int linkNum)
		{
			Vector3 high = PmxLink[linkNum].High;
			Vector3 low = PmxLink[linkNum].Low;

			// Clamps each component into [low, high]; for example, X = 2.0 with High.X = 1.5
			// becomes 1.5.
			Angle[linkNum].X = (Angle[linkNum].X < low.X) ? low.X : ((Angle[linkNum].X > high.X) ? high.X : Angle[linkNum].X);
			Angle[linkNum].Y = (Angle[linkNum].Y < low.Y) ? low.Y : ((Angle[linkNum].Y > high.Y) ? high.Y : Angle[linkNum].Y);
			Angle[linkNum].Z = (Angle[linkNum].Z < low.Z) ? low.Z : ((Angle[linkNum].Z > high.Z) ? high.Z : Angle[linkNum].Z);
		}


		// 外積軸を利用し、軸r1をr2に合わせるクォータニオンを取得する。
		public Quaternion GetRotateQuaternion_CrossAxis(ref Vector3 axis, ref Vector3 direct, float maxAngle)
		{
			Vector3 cross = Vector3.Cross(axis, direct);
			// A near-zero cross product means the vectors are parallel or opposite, and neither
			// case gives a usable axis.
			if (cross.LengthSquared() < ZeroValue2)
			{
				// クォータニオン単位元
				return Quaternion.Identity;
			}

			// 方向ベクトルの内積計算
			float dot = Vector3.Dot(axis, direct);

			// -1 <= dot <= 1 の範囲で補完処理
			dot = (dot < -1) ? -1 : dot;
			// Rounding can push the dot product of unit vectors slightly past ±1, which would make
			// Acos return NaN.
			dot = (dot > 1) ? 1 : dot;

			// 内積からradian角を随時返す
			float theta = (float)Math.Acos(dot);
			if (theta < ZeroValue)
			{
				// クォータニオン単位元
				return Quaternion.Identity;
			}

			// IKリンクが設定されている角度が、radian角より大きい場合
			// IKリンクの制限角度を優先する。
			theta = (float)(Math.Min((float)theta, (float)maxAngle));

			// クォータニオンを返す。
			// 回転角の方向ベクトルは、回転したいベクトル方向に制約。
			return Quaternion.RotationAxis(cross, theta);
		}

	}
}
