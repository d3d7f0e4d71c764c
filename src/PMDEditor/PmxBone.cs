using System;
using System.IO;

using SlimDX;

namespace PMDEditor
{
	/// <summary>
	/// ボーン. Links to other bones are kept as indices (-1 = none) with the Ref fields as their
	/// object form (see PmxObjectIndexManager). IK is always allocated; it is in use when the IK
	/// flag is set.
	/// </summary>
	public class PmxBone : IPmxObjectKey, IPmxStreamIO, ICloneable, INXName
	{
		PmxObject IPmxObjectKey.ObjectKey { get { return PmxObject.Bone; } }

		/// <summary>
		/// ボーンフラグ, the bits of the PMX bone flags.
		/// </summary>
		[Flags]
		public enum BoneFlags
		{
			None = 0x0000,
			ToBone = 0x0001,
			Rotation = 0x0002,
			Translation = 0x0004,
			Visible = 0x0008,
			Enable = 0x0010,
			IK = 0x0020,
			AppendRotation = 0x0100,
			AppendTranslation = 0x0200,
			FixAxis = 0x0400,
			LocalFrame = 0x0800,
			AfterPhysics = 0x1000,
			ExtParent = 0x2000,
		}

		/// <summary>
		/// The bone's part in the IKs of the model, set by Pmx.UpdateBoneIKKind.
		/// </summary>
		public enum IKKindType
		{
			None,
			IK,
			Target,
			Link,
		}

		public string Name;
		public string NameE;
		public Vector3 Position;
		public int Parent;
		/// <summary>変形階層</summary>
		public int Level;
		public BoneFlags Flags;
		/// <summary>接続先: the tail bone when ToBone is set, else To_Offset from Position.</summary>
		public int To_Bone;
		public Vector3 To_Offset;
		/// <summary>付与親 and its ratio, used with AppendRotation / AppendTranslation.</summary>
		public int AppendParent;
		public float AppendRatio;
		/// <summary>軸制限 (FixAxis)</summary>
		public Vector3 Axis;
		/// <summary>ローカル軸 (LocalFrame); LocalY is derived by NormalizeLocal.</summary>
		public Vector3 LocalX;
		public Vector3 LocalY;
		public Vector3 LocalZ;
		/// <summary>外部親Key (ExtParent)</summary>
		public int ExtKey;
		public PmxIK IK;

		public PmxBone RefParent;
		public PmxBone RefTo_Bone;
		public PmxBone RefAppendParent;
		public IKKindType IKKind;

		public PmxBone()
		{
			this.Name = "";
			this.NameE = "";
			this.Parent = -1;
			this.Flags = BoneFlags.Rotation | BoneFlags.Visible | BoneFlags.Enable;
			this.To_Bone = -1;
			this.AppendParent = -1;
			this.AppendRatio = 1f;
			this.ClearLocal();
			this.IK = new PmxIK();
		}

		/// <summary>
		/// Copies b, its IK as a new object. flag is false at every call and changes nothing.
		/// </summary>
		public PmxBone(PmxBone b, bool flag)
			: this()
		{
			this.FromPmxBone(b, flag);
		}

		public void FromPmxBone(PmxBone b, bool flag)
		{
			this.Name = b.Name;
			this.NameE = b.NameE;
			this.Position = b.Position;
			this.Parent = b.Parent;
			this.Level = b.Level;
			this.Flags = b.Flags;
			this.To_Bone = b.To_Bone;
			this.To_Offset = b.To_Offset;
			this.AppendParent = b.AppendParent;
			this.AppendRatio = b.AppendRatio;
			this.Axis = b.Axis;
			this.LocalX = b.LocalX;
			this.LocalY = b.LocalY;
			this.LocalZ = b.LocalZ;
			this.ExtKey = b.ExtKey;
			this.IK.FromPmxIK(b.IK);
			this.RefParent = b.RefParent;
			this.RefTo_Bone = b.RefTo_Bone;
			this.RefAppendParent = b.RefAppendParent;
			this.IKKind = b.IKKind;
		}

		public bool GetFlag(BoneFlags f)
		{
			return (this.Flags & f) == f;
		}

		/// <summary>
		/// Sets or clears every bit of f, which may hold several flags.
		/// </summary>
		public void SetFlag(BoneFlags f, bool value)
		{
			if (value) this.Flags |= f;
			else this.Flags &= ~f;
		}

		/// <summary>
		/// Resets the local axes to the model's X, Y and Z.
		/// </summary>
		public void ClearLocal()
		{
			this.LocalX = Vector3.UnitX;
			this.LocalY = Vector3.UnitY;
			this.LocalZ = Vector3.UnitZ;
		}

		/// <summary>
		/// Makes the local axes an orthonormal set: X keeps its direction, Y = Z x X, and Z is
		/// made square to both.
		/// </summary>
		public void NormalizeLocal()
		{
			this.LocalX.Normalize();
			this.LocalY = Vector3.Cross(this.LocalZ, this.LocalX);
			this.LocalY.Normalize();
			this.LocalZ = Vector3.Cross(this.LocalX, this.LocalY);
			this.LocalZ.Normalize();
		}

		#region IPmxStreamIO

		public void FromStreamEx(Stream s, PmxElementFormat f = null)
		{
			this.Name = PmxStreamHelper.ReadString(s, f);
			this.NameE = PmxStreamHelper.ReadString(s, f);
			this.Position = PmxStreamHelper.ReadVector3(s);
			this.Parent = PmxStreamHelper.ReadElement_Int32(s, f.BoneSize, true);
			this.Level = PmxStreamHelper.ReadElement_Int32(s, 4, true);
			this.Flags = (BoneFlags)PmxStreamHelper.ReadElement_Int32(s, 2, false);
			if (this.GetFlag(BoneFlags.ToBone))
				this.To_Bone = PmxStreamHelper.ReadElement_Int32(s, f.BoneSize, true);
			else
				this.To_Offset = PmxStreamHelper.ReadVector3(s);
			if (this.GetFlag(BoneFlags.AppendRotation) || this.GetFlag(BoneFlags.AppendTranslation))
			{
				this.AppendParent = PmxStreamHelper.ReadElement_Int32(s, f.BoneSize, true);
				this.AppendRatio = PmxStreamHelper.ReadSingle(s);
			}
			if (this.GetFlag(BoneFlags.FixAxis))
				this.Axis = PmxStreamHelper.ReadVector3(s);
			if (this.GetFlag(BoneFlags.LocalFrame))
			{
				this.LocalX = PmxStreamHelper.ReadVector3(s);
				this.LocalZ = PmxStreamHelper.ReadVector3(s);
			}
			if (this.GetFlag(BoneFlags.ExtParent))
				this.ExtKey = PmxStreamHelper.ReadElement_Int32(s, 4, true);
			if (this.GetFlag(BoneFlags.IK))
				this.IK.FromStreamEx(s, f);
		}

		public void ToStreamEx(Stream s, PmxElementFormat f = null)
		{
			PmxStreamHelper.WriteString(s, this.Name, f);
			PmxStreamHelper.WriteString(s, this.NameE, f);
			V3_BytesConvert.ToStream(s, this.Position);
			PmxStreamHelper.WriteElement_Int32(s, this.Parent, f.BoneSize, true);
			PmxStreamHelper.WriteElement_Int32(s, this.Level, 4, true);
			PmxStreamHelper.WriteElement_Int32(s, (int)this.Flags, 2, false);
			if (this.GetFlag(BoneFlags.ToBone))
				PmxStreamHelper.WriteElement_Int32(s, this.To_Bone, f.BoneSize, true);
			else
				V3_BytesConvert.ToStream(s, this.To_Offset);
			if (this.GetFlag(BoneFlags.AppendRotation) || this.GetFlag(BoneFlags.AppendTranslation))
			{
				PmxStreamHelper.WriteElement_Int32(s, this.AppendParent, f.BoneSize, true);
				PmxStreamHelper.WriteSingle(s, this.AppendRatio);
			}
			if (this.GetFlag(BoneFlags.FixAxis))
				V3_BytesConvert.ToStream(s, this.Axis);
			if (this.GetFlag(BoneFlags.LocalFrame))
			{
				V3_BytesConvert.ToStream(s, this.LocalX);
				V3_BytesConvert.ToStream(s, this.LocalZ);
			}
			if (this.GetFlag(BoneFlags.ExtParent))
				PmxStreamHelper.WriteElement_Int32(s, this.ExtKey, 4, true);
			if (this.GetFlag(BoneFlags.IK))
				this.IK.ToStreamEx(s, f);
		}

		#endregion

		#region INXName

		public string NXName { get { return this.Name; } set { this.Name = value; } }

		#endregion

		#region ICloneable

		object ICloneable.Clone() { return new PmxBone(this, false); }

		public PmxBone Clone() { return new PmxBone(this, false); }

		#endregion
	}
}
