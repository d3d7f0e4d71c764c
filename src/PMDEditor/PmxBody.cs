using System;
using System.IO;

using SlimDX;

namespace PMDEditor
{
	/// <summary>
	/// 剛体. Position is absolute and Rotation in radians. PassGroup[i] true means the body
	/// does not collide with group i.
	/// </summary>
	public class PmxBody : IPmxObjectKey, IPmxStreamIO, ICloneable, INXName
	{
		PmxObject IPmxObjectKey.ObjectKey { get { return PmxObject.Body; } }

		/// <summary>0:球, 1:箱, 2:カプセル</summary>
		public enum BoxKind { Sphere = 0, Box = 1, Capsule = 2 };

		/// <summary>0:Bone追従, 1:物理演算, 2:物理演算(Bone位置合せ)</summary>
		public enum ModeType { Static = 0, Dynamic = 1, DynamicWithBone = 2 };

		/// <summary>
		/// Bone: "" / なし
		/// </summary>
		public static string NullBoneName = PMD_Body.NullBoneName;

		public string Name;
		public string NameE;
		public int Bone;
		public PmxBone RefBone;
		public int Group;
		public bool[] PassGroup;
		public BoxKind BoxType;
		public Vector3 BoxSize;
		public Vector3 Position;
		public Vector3 Rotation;
		public float Mass;
		public float PositionDamping;
		public float RotationDamping;
		public float Restitution;
		public float Friction;
		public ModeType Mode;

		public PmxBody()
		{
			this.Name = "";
			this.NameE = "";
			this.Bone = -1;
			this.PassGroup = new bool[PMD_Body.PassGroupCount];
			this.Mass = 1f;
			this.PositionDamping = 0.5f;
			this.RotationDamping = 0.5f;
			this.Friction = 0.5f;
		}

		/// <summary>
		/// flag is false at every call and changes nothing.
		/// </summary>
		public PmxBody(PmxBody b, bool flag)
			: this()
		{
			this.FromPmxBody(b, flag);
		}

		public void FromPmxBody(PmxBody b, bool flag)
		{
			this.Name = b.Name;
			this.NameE = b.NameE;
			this.Bone = b.Bone;
			this.RefBone = b.RefBone;
			this.Group = b.Group;
			Array.Copy(b.PassGroup, this.PassGroup, this.PassGroup.Length);
			this.BoxType = b.BoxType;
			this.BoxSize = b.BoxSize;
			this.Position = b.Position;
			this.Rotation = b.Rotation;
			this.Mass = b.Mass;
			this.PositionDamping = b.PositionDamping;
			this.RotationDamping = b.RotationDamping;
			this.Restitution = b.Restitution;
			this.Friction = b.Friction;
			this.Mode = b.Mode;
		}

		// PMD_Body holds the text form of the pass groups ("1 3 " for groups 1 and 3); it works
		// here on this body's own array.
		PMD_Body PassGroupText { get { return new PMD_Body { PassGroup = this.PassGroup }; } }

		public string GetPassGroupText()
		{
			return this.PassGroupText.GetPassGroupText();
		}

		public void SetPassGroup_FromText(string text)
		{
			this.PassGroupText.SetPassGroup_FromText(text);
		}

		/// <summary>
		/// 非衝突グループフラグ: bit i set when PassGroup[i] is.
		/// </summary>
		int GetPassGroupBits()
		{
			int bits = 0;
			for (int i = 0; i < this.PassGroup.Length; i++)
				if (this.PassGroup[i]) bits |= 1 << i;
			return bits;
		}

		/// <summary>
		/// Writes the body for the physics engine: shape byte, size, position and rotation
		/// (3 floats each), mass, position damping, rotation damping, restitution, friction
		/// (floats), mode byte, then group byte and the 16 non-collision bits (2 bytes).
		/// </summary>
		public void WritePhysicsStream(Stream s)
		{
			this.WriteShape(s);
			s.WriteByte((byte)this.Group);
			PmxStreamHelper.WriteElement_Int32(s, this.GetPassGroupBits(), 2, false);
		}

		// Shape to mode, as the PMX record holds them.
		void WriteShape(Stream s)
		{
			s.WriteByte((byte)this.BoxType);
			V3_BytesConvert.ToStream(s, this.BoxSize);
			V3_BytesConvert.ToStream(s, this.Position);
			V3_BytesConvert.ToStream(s, this.Rotation);
			PmxStreamHelper.WriteSingle(s, this.Mass);
			PmxStreamHelper.WriteSingle(s, this.PositionDamping);
			PmxStreamHelper.WriteSingle(s, this.RotationDamping);
			PmxStreamHelper.WriteSingle(s, this.Restitution);
			PmxStreamHelper.WriteSingle(s, this.Friction);
			s.WriteByte((byte)this.Mode);
		}

		#region IPmxStreamIO

		public void FromStreamEx(Stream s, PmxElementFormat f = null)
		{
			this.Name = PmxStreamHelper.ReadString(s, f);
			this.NameE = PmxStreamHelper.ReadString(s, f);
			this.Bone = PmxStreamHelper.ReadElement_Int32(s, f.BoneSize, true);
			this.Group = PmxStreamHelper.ReadByte(s);
			int bits = PmxStreamHelper.ReadElement_Int32(s, 2, false);
			for (int i = 0; i < this.PassGroup.Length; i++)
				this.PassGroup[i] = (bits & (1 << i)) != 0;
			this.BoxType = (BoxKind)PmxStreamHelper.ReadByte(s);
			this.BoxSize = PmxStreamHelper.ReadVector3(s);
			this.Position = PmxStreamHelper.ReadVector3(s);
			this.Rotation = PmxStreamHelper.ReadVector3(s);
			this.Mass = PmxStreamHelper.ReadSingle(s);
			this.PositionDamping = PmxStreamHelper.ReadSingle(s);
			this.RotationDamping = PmxStreamHelper.ReadSingle(s);
			this.Restitution = PmxStreamHelper.ReadSingle(s);
			this.Friction = PmxStreamHelper.ReadSingle(s);
			this.Mode = (ModeType)PmxStreamHelper.ReadByte(s);
		}

		public void ToStreamEx(Stream s, PmxElementFormat f = null)
		{
			PmxStreamHelper.WriteString(s, this.Name, f);
			PmxStreamHelper.WriteString(s, this.NameE, f);
			PmxStreamHelper.WriteElement_Int32(s, this.Bone, f.BoneSize, true);
			s.WriteByte((byte)this.Group);
			PmxStreamHelper.WriteElement_Int32(s, this.GetPassGroupBits(), 2, false);
			this.WriteShape(s);
		}

		#endregion

		#region INXName

		public string NXName { get { return this.Name; } set { this.Name = value; } }

		#endregion

		#region ICloneable

		object ICloneable.Clone() { return new PmxBody(this, false); }

		public PmxBody Clone() { return new PmxBody(this, false); }

		#endregion
	}
}
