/*
 * Holds one UV morph offset and moves it through a PMX stream. The record is a vertex index, sized
 * by the format's VertexSize and read unsigned for 1 and 2 bytes, followed by four floats of
 * offset.
 */
using System.IO;

using SlimDX;

namespace PMDEditor
{
	/// <summary>
	/// UVモーフオフセット: moves the UV (or one extra UV, by the morph's kind) of vertex Index.
	/// </summary>
	public class PmxUVMorph : PmxBaseMorph
	{
		public Vector4 Offset;
		public PmxVertex RefVertex;

		public PmxUVMorph() { }

		public PmxUVMorph(PmxUVMorph m)
		{
			this.FromPmxUVMorph(m);
		}

		public void FromPmxUVMorph(PmxUVMorph m)
		{
			this.FromPmxBaseMorph(m);
			this.Offset = m.Offset;
			// Only the reference is copied, so the copy and its source share one PmxVertex.
			// RefVertex is never written by ToStreamEx, so it must be set again after reading.
			this.RefVertex = m.RefVertex;
		}

		public override PmxBaseMorph Clone() { return new PmxUVMorph(this); }

		public override void FromStreamEx(Stream s, PmxElementFormat f = null)
		{
			this.Index = PmxStreamHelper.ReadElement_Int32(s, f.VertexSize, false);
			this.Offset = PmxStreamHelper.ReadVector4(s);
		}

		public override void ToStreamEx(Stream s, PmxElementFormat f = null)
		{
			PmxStreamHelper.WriteElement_Int32(s, this.Index, f.VertexSize, false);
			V4_BytesConvert.ToStream(s, this.Offset);
		}
	}
}
