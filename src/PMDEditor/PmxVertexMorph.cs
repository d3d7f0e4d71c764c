/*
 * Holds one vertex morph offset and moves it through a PMX stream. The record is a vertex index,
 * sized by the format's VertexSize and read unsigned for 1 and 2 bytes, followed by three floats
 * of movement.
 */
using System.IO;

using SlimDX;

namespace PMDEditor
{
	/// <summary>
	/// 頂点モーフオフセット: moves vertex Index by Offset.
	/// </summary>
	public class PmxVertexMorph : PmxBaseMorph
	{
		public Vector3 Offset;
		public PmxVertex RefVertex;

		public PmxVertexMorph() { }

		/// <summary>
		/// RefVertex is left null here.
		/// </summary>
		public PmxVertexMorph(int index, Vector3 offset)
		{
			this.Index = index;
			this.Offset = offset;
		}

		public PmxVertexMorph(PmxVertexMorph m)
		{
			this.FromPmxVertexMorph(m);
		}

		public void FromPmxVertexMorph(PmxVertexMorph m)
		{
			this.FromPmxBaseMorph(m);
			this.Offset = m.Offset;
			// Only the reference is copied, so the copy and its source share one PmxVertex. The
			// stream form carries no RefVertex, so it must be linked again after reading.
			this.RefVertex = m.RefVertex;
		}

		public override PmxBaseMorph Clone() { return new PmxVertexMorph(this); }

		public override void FromStreamEx(Stream s, PmxElementFormat f = null)
		{
			this.Index = PmxStreamHelper.ReadElement_Int32(s, f.VertexSize, false);
			this.Offset = PmxStreamHelper.ReadVector3(s);
		}

		public override void ToStreamEx(Stream s, PmxElementFormat f = null)
		{
			PmxStreamHelper.WriteElement_Int32(s, this.Index, f.VertexSize, false);
			V3_BytesConvert.ToStream(s, this.Offset);
		}
	}
}
