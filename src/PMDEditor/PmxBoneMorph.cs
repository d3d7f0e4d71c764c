/*
 * One bone morph offset: the target bone's index, a translation and a rotation, read from and
 * written to a PMX stream. Stream order is the index at the format's bone index width, then three
 * floats, then the rotation as four floats in X, Y, Z, W order.
 */
using System.IO;

using SlimDX;

namespace PMDEditor
{
	/// <summary>
	/// ボーンモーフオフセット: moves bone Index by Translation and turns it by Rotaion.
	/// </summary>
	public class PmxBoneMorph : PmxBaseMorph
	{
		public Vector3 Translation;
		public Quaternion Rotaion;
		public PmxBone RefBone;

		public PmxBoneMorph()
		{
			this.Rotaion = Quaternion.Identity;
		}

		public PmxBoneMorph(PmxBoneMorph m)
		{
			this.FromPmxBoneMorph(m);
		}

		public void FromPmxBoneMorph(PmxBoneMorph m)
		{
			this.FromPmxBaseMorph(m);
			this.Translation = m.Translation;
			this.Rotaion = m.Rotaion;
			// The copy shares the same RefBone object as m.
			this.RefBone = m.RefBone;
		}

		public override PmxBaseMorph Clone() { return new PmxBoneMorph(this); }

		public override void FromStreamEx(Stream s, PmxElementFormat f = null)
		{
			this.Index = PmxStreamHelper.ReadElement_Int32(s, f.BoneSize, true);
			this.Translation = PmxStreamHelper.ReadVector3(s);
			// Read as a Vector4 in X, Y, Z, W order, the same order ToStreamEx writes it.
			Vector4 q = PmxStreamHelper.ReadVector4(s);
			this.Rotaion.X = q.X;
			this.Rotaion.Y = q.Y;
			this.Rotaion.Z = q.Z;
			this.Rotaion.W = q.W;
		}

		public override void ToStreamEx(Stream s, PmxElementFormat f = null)
		{
			PmxStreamHelper.WriteElement_Int32(s, this.Index, f.BoneSize, true);
			V3_BytesConvert.ToStream(s, this.Translation);
			V4_BytesConvert.ToStream(s, new Vector4(this.Rotaion.X, this.Rotaion.Y, this.Rotaion.Z, this.Rotaion.W));
		}
	}
}
