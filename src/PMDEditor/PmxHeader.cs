using System;
using System.IO;
using System.Text;

namespace PMDEditor
{
	/// <summary>
	/// PMXヘッダ: the signature "PMX ", the version and the element format.
	/// </summary>
	public class PmxHeader : IPmxObjectKey, IPmxStreamIO, ICloneable
	{
		PmxObject IPmxObjectKey.ObjectKey { get { return PmxObject.Header; } }

		/// <summary>PMX識別子</summary>
		public const string Key = "PMX ";

		public float Ver;
		public PmxElementFormat ElementFormat;

		public PmxHeader(float ver)
		{
			this.Ver = ver;
			this.ElementFormat = new PmxElementFormat();
		}

		public PmxHeader(PmxHeader h)
			: this(h.Ver)
		{
			this.FromHeader(h);
		}

		/// <summary>
		/// Header of MMD_Pmd's stream form: version 1 with index widths that fit the model's
		/// element counts.
		/// </summary>
		public PmxHeader(MMD_Pmd pmd)
			: this(1f)
		{
			this.ElementFormat.SetIndexSize(pmd.VertexList.Count, 0, pmd.MaterialList.Count,
				pmd.BoneList.Count, pmd.SkinList.Count, pmd.BodyList.Count);
		}

		public void FromHeader(PmxHeader h)
		{
			this.Ver = h.Ver;
			this.ElementFormat.FromElementFormat(h.ElementFormat);
		}

		#region IPmxStreamIO

		/// <summary>
		/// Reads the signature, the version and the element format; f is not used. Data that is
		/// not PMX, or an element format with values outside the format's range, throws.
		/// </summary>
		public void FromStreamEx(Stream s, PmxElementFormat f = null)
		{
			if (Encoding.ASCII.GetString(PmxStreamHelper.ReadBytes(s, 4)) != Key)
				throw new InvalidDataException("PMXファイルではありません");
			this.Ver = PmxStreamHelper.ReadSingle(s);
			int n = PmxStreamHelper.ReadByte(s);
			if (n < 8) throw new InvalidDataException("PMXヘッダが不正です");
			byte[] b = PmxStreamHelper.ReadBytes(s, n);
			if (b[0] > 1 || b[1] > 4) throw new InvalidDataException("PMXヘッダが不正です");
			var ef = this.ElementFormat;
			ef.StringEnc = (PmxElementFormat.StringEncType)b[0];
			ef.UVACount = b[1];
			ef.VertexSize = b[2];
			ef.TexSize = b[3];
			ef.MaterialSize = b[4];
			ef.BoneSize = b[5];
			ef.MorphSize = b[6];
			ef.BodySize = b[7];
		}

		/// <summary>
		/// Writes the header with the element format f, or this header's own when f is null.
		/// </summary>
		public void ToStreamEx(Stream s, PmxElementFormat f = null)
		{
			var ef = f ?? this.ElementFormat;
			s.Write(Encoding.ASCII.GetBytes(Key), 0, 4);
			PmxStreamHelper.WriteSingle(s, this.Ver);
			s.WriteByte(8);
			s.WriteByte((byte)ef.StringEnc);
			s.WriteByte((byte)ef.UVACount);
			s.WriteByte((byte)ef.VertexSize);
			s.WriteByte((byte)ef.TexSize);
			s.WriteByte((byte)ef.MaterialSize);
			s.WriteByte((byte)ef.BoneSize);
			s.WriteByte((byte)ef.MorphSize);
			s.WriteByte((byte)ef.BodySize);
		}

		#endregion

		#region ICloneable

		object ICloneable.Clone() { return new PmxHeader(this); }

		public PmxHeader Clone() { return new PmxHeader(this); }

		#endregion
	}
}
