/*
 * Describes a physics joint that links two rigid bodies by index, with its position, rotation,
 * move and angle limits and spring constants. It is read from and written to PMX with the element
 * format's body index width. It is also written in a second form for the physics engine, which
 * uses 4-byte body indices. Both forms go through WriteVectors, so the eight vectors keep one
 * order in each. Copying shares the RefBodyA and RefBodyB objects with the source.
 */
using System;
using System.IO;

using SlimDX;

namespace PMDEditor
{
	/// <summary>
	/// Joint: a spring constraint (6DOF) between bodies BodyA and BodyB, with move and angle
	/// limits (radians) and spring constants.
	/// </summary>
	public class PmxJoint : IPmxObjectKey, IPmxStreamIO, ICloneable, INXName
	{
		PmxObject IPmxObjectKey.ObjectKey { get { return PmxObject.Joint; } }

		public string Name;
		public string NameE;
		public PEPlugin.Pmx.JointKind Kind;
		public int BodyA;
		public int BodyB;
		public PmxBody RefBodyA;
		public PmxBody RefBodyB;
		public Vector3 Position;
		public Vector3 Rotation;
		public Vector3 Limit_MoveLow;
		public Vector3 Limit_MoveHigh;
		public Vector3 Limit_AngleLow;
		public Vector3 Limit_AngleHigh;
		public Vector3 SpConst_Move;
		public Vector3 SpConst_Rotate;

		public PmxJoint()
		{
			this.Name = "";
			this.NameE = "";
			// -1 for both bodies marks a joint that is not yet attached to any body.
			this.BodyA = -1;
			this.BodyB = -1;
		}

		/// <summary>
		/// flag is false at every call and changes nothing.
		/// </summary>
		public PmxJoint(PmxJoint j, bool flag)
			: this()
		{
			this.FromPmxJoint(j, flag);
		}

		/// <summary>
		/// flag is not read here; every field of j, including the referenced bodies, is copied.
		/// </summary>
		public void FromPmxJoint(PmxJoint j, bool flag)
		{
			this.Name = j.Name;
			this.NameE = j.NameE;
			this.Kind = j.Kind;
			this.BodyA = j.BodyA;
			this.BodyB = j.BodyB;
			this.RefBodyA = j.RefBodyA;
			this.RefBodyB = j.RefBodyB;
			this.Position = j.Position;
			this.Rotation = j.Rotation;
			this.Limit_MoveLow = j.Limit_MoveLow;
			this.Limit_MoveHigh = j.Limit_MoveHigh;
			this.Limit_AngleLow = j.Limit_AngleLow;
			this.Limit_AngleHigh = j.Limit_AngleHigh;
			this.SpConst_Move = j.SpConst_Move;
			this.SpConst_Rotate = j.SpConst_Rotate;
		}

		/// <summary>
		/// This order must match the reads in FromStreamEx, which reads the same eight vectors in
		/// the same sequence, or every later vector would shift.
		/// </summary>
		void WriteVectors(Stream s)
		{
			V3_BytesConvert.ToStream(s, this.Position);
			V3_BytesConvert.ToStream(s, this.Rotation);
			V3_BytesConvert.ToStream(s, this.Limit_MoveLow);
			V3_BytesConvert.ToStream(s, this.Limit_MoveHigh);
			V3_BytesConvert.ToStream(s, this.Limit_AngleLow);
			V3_BytesConvert.ToStream(s, this.Limit_AngleHigh);
			V3_BytesConvert.ToStream(s, this.SpConst_Move);
			V3_BytesConvert.ToStream(s, this.SpConst_Rotate);
		}

		/// <summary>
		/// Writes the joint for the physics engine: BodyA and BodyB (4 bytes each), then position,
		/// rotation, move limits low and high, angle limits low and high, and the move and
		/// rotation spring constants (3 floats each).
		/// </summary>
		public void WritePhysicsStream(Stream s)
		{
			// Body indices here are always 4 bytes, unlike ToStreamEx, which uses f.BodySize.
			PmxStreamHelper.WriteElement_Int32(s, this.BodyA, 4, true);
			PmxStreamHelper.WriteElement_Int32(s, this.BodyB, 4, true);
			this.WriteVectors(s);
		}

		#region IPmxStreamIO

		/// <summary>
		/// f.BodySize is read, so a null f ends in an exception.
		/// </summary>
		public void FromStreamEx(Stream s, PmxElementFormat f = null)
		{
			this.Name = PmxStreamHelper.ReadString(s, f);
			this.NameE = PmxStreamHelper.ReadString(s, f);
			// The kind is a single byte, cast straight to JointKind.
			this.Kind = (PEPlugin.Pmx.JointKind)PmxStreamHelper.ReadByte(s);
			this.BodyA = PmxStreamHelper.ReadElement_Int32(s, f.BodySize, true);
			this.BodyB = PmxStreamHelper.ReadElement_Int32(s, f.BodySize, true);
			this.Position = PmxStreamHelper.ReadVector3(s);
			this.Rotation = PmxStreamHelper.ReadVector3(s);
			this.Limit_MoveLow = PmxStreamHelper.ReadVector3(s);
			this.Limit_MoveHigh = PmxStreamHelper.ReadVector3(s);
			this.Limit_AngleLow = PmxStreamHelper.ReadVector3(s);
			this.Limit_AngleHigh = PmxStreamHelper.ReadVector3(s);
			this.SpConst_Move = PmxStreamHelper.ReadVector3(s);
			this.SpConst_Rotate = PmxStreamHelper.ReadVector3(s);
		}

		public void ToStreamEx(Stream s, PmxElementFormat f = null)
		{
			PmxStreamHelper.WriteString(s, this.Name, f);
			PmxStreamHelper.WriteString(s, this.NameE, f);
			// Kind is stored in one byte, so only its low 8 bits are written.
			s.WriteByte((byte)this.Kind);
			PmxStreamHelper.WriteElement_Int32(s, this.BodyA, f.BodySize, true);
			PmxStreamHelper.WriteElement_Int32(s, this.BodyB, f.BodySize, true);
			this.WriteVectors(s);
		}

		#endregion

		#region INXName

		public string NXName { get { return this.Name; } set { this.Name = value; } }

		#endregion

		#region ICloneable

		/// <summary>
		/// Clones share the referenced bodies with this joint.
		/// </summary>
		object ICloneable.Clone() { return new PmxJoint(this, false); }

		public PmxJoint Clone() { return new PmxJoint(this, false); }

		#endregion
	}
}
