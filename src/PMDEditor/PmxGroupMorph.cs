/*
 * Holds one entry of a group morph, which is the index of another morph and the ratio it is driven
 * at. It is read from and written to a PMX stream with the morph index width of the element
 * format.
 */
using System.IO;

namespace PMDEditor
{
	/// <summary>
	/// グループモーフオフセット: applies morph Index at Ratio of the group's value.
	/// </summary>
	public class PmxGroupMorph : PmxBaseMorph
	{
		public float Ratio;
		public PmxMorph RefMorph;

		public PmxGroupMorph() { }

		public PmxGroupMorph(PmxGroupMorph m)
		{
			this.FromPmxGroupMorph(m);
		}

		public void FromPmxGroupMorph(PmxGroupMorph m)
		{
			this.FromPmxBaseMorph(m);
			this.Ratio = m.Ratio;
			// The referenced morph object is shared with m, not copied.
			this.RefMorph = m.RefMorph;
		}

		public override PmxBaseMorph Clone() { return new PmxGroupMorph(this); }

		public override void FromStreamEx(Stream s, PmxElementFormat f = null)
		{
			// f must not be null, since the index width comes from f.MorphSize.
			this.Index = PmxStreamHelper.ReadElement_Int32(s, f.MorphSize, true);
			this.Ratio = PmxStreamHelper.ReadSingle(s);
		}

		public override void ToStreamEx(Stream s, PmxElementFormat f = null)
		{
			PmxStreamHelper.WriteElement_Int32(s, this.Index, f.MorphSize, true);
			PmxStreamHelper.WriteSingle(s, this.Ratio);
		}
	}
}
