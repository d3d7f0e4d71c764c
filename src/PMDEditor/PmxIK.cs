/*
 * Models the IK setting of a bone and reads and writes it in PMX form. Bone indices use the
 * element format's bone width, while the loop count and the link count are 4-byte fields. Each
 * link carries a limit flag byte and, only when that byte is nonzero, two vectors of angle limits.
 * Copies duplicate each link but share the referenced bone objects with the source.
 */
using System;
using System.Collections.Generic;
using System.IO;

using SlimDX;

namespace PMDEditor
{
	/// <summary>
	/// IK設定 of an IK bone: the target bone, the loop count, the angle limit per loop (radians)
	/// and the chain of link bones.
	/// </summary>
	public class PmxIK : IPmxObjectKey, ICloneable
	{
		PmxObject IPmxObjectKey.ObjectKey { get { return PmxObject.IK; } }

		/// <summary>
		/// IKリンク: a bone of the chain, optionally limited to the angles Low to High (radians).
		/// </summary>
		public class IKLink : IPmxObjectKey, ICloneable
		{
			PmxObject IPmxObjectKey.ObjectKey { get { return PmxObject.IKLink; } }

			public int Bone;
			public PmxBone RefBone;
			public bool IsLimit;
			public Vector3 Low;
			public Vector3 High;

			public IKLink()
			{
				// -1 marks a link that has no bone yet.
				this.Bone = -1;
			}

			public IKLink(IKLink l)
			{
				this.FromIKLink(l);
			}

			public void FromIKLink(IKLink l)
			{
				this.Bone = l.Bone;
				this.RefBone = l.RefBone;
				this.IsLimit = l.IsLimit;
				this.Low = l.Low;
				this.High = l.High;
			}

			object ICloneable.Clone() { return new IKLink(this); }

			public IKLink Clone() { return new IKLink(this); }
		}

		public int Target;
		public PmxBone RefTarget;
		public int LoopCount;
		public float Angle;
		public List<IKLink> LinkList;

		public PmxIK()
		{
			this.Target = -1;
			this.LinkList = new List<IKLink>();
		}

		public PmxIK(PmxIK ik)
			: this()
		{
			this.FromPmxIK(ik);
		}

		/// <summary>
		/// Copies ik, its links as new objects.
		/// </summary>
		public void FromPmxIK(PmxIK ik)
		{
			this.Target = ik.Target;
			this.RefTarget = ik.RefTarget;
			this.LoopCount = ik.LoopCount;
			this.Angle = ik.Angle;
			// Clearing first makes the copy replace the existing links instead of appending to
			// them.
			this.LinkList.Clear();
			for (int i = 0; i < ik.LinkList.Count; i++)
				this.LinkList.Add(new IKLink(ik.LinkList[i]));
		}

		#region PMX stream

		public void FromStreamEx(Stream s, PmxElementFormat f)
		{
			this.Target = PmxStreamHelper.ReadElement_Int32(s, f.BoneSize, true);
			// The loop count is always 4 bytes wide, whatever the element format says.
			this.LoopCount = PmxStreamHelper.ReadElement_Int32(s, 4, true);
			this.Angle = PmxStreamHelper.ReadSingle(s);
			// This link count pairs with the 4-byte count that ToStreamEx writes.
			int n = MMD_Pmd.ReadElementCountEx(s);
			this.LinkList.Clear();
			for (int i = 0; i < n; i++)
			{
				var link = new IKLink();
				link.Bone = PmxStreamHelper.ReadElement_Int32(s, f.BoneSize, true);
				link.IsLimit = PmxStreamHelper.ReadByte(s) != 0;
				// Low and High are in the stream only when the flag byte is nonzero; otherwise
				// they keep the zero vectors of a new link.
				if (link.IsLimit)
				{
					link.Low = PmxStreamHelper.ReadVector3(s);
					link.High = PmxStreamHelper.ReadVector3(s);
				}
				this.LinkList.Add(link);
			}
		}

		public void ToStreamEx(Stream s, PmxElementFormat f)
		{
			PmxStreamHelper.WriteElement_Int32(s, this.Target, f.BoneSize, true);
			PmxStreamHelper.WriteElement_Int32(s, this.LoopCount, 4, true);
			PmxStreamHelper.WriteSingle(s, this.Angle);
			PmxStreamHelper.WriteElement_Int32(s, this.LinkList.Count, 4, true);
			for (int i = 0; i < this.LinkList.Count; i++)
			{
				var link = this.LinkList[i];
				PmxStreamHelper.WriteElement_Int32(s, link.Bone, f.BoneSize, true);
				s.WriteByte((byte)(link.IsLimit ? 1 : 0));
				// Limits are written only for limited links, mirroring FromStreamEx, so the Low
				// and High values of an unlimited link are not saved.
				if (link.IsLimit)
				{
					V3_BytesConvert.ToStream(s, link.Low);
					V3_BytesConvert.ToStream(s, link.High);
				}
			}
		}

		#endregion

		#region ICloneable

		object ICloneable.Clone() { return new PmxIK(this); }

		public PmxIK Clone() { return new PmxIK(this); }

		#endregion
	}
}
