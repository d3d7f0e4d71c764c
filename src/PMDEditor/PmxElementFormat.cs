namespace PMDEditor
{
	/// <summary>
	/// PMXヘッダの要素情報: the text encoding, the number of extra UVs and the byte width of each
	/// kind of index, in the order the PMX 2.0 header stores them.
	/// </summary>
	public class PmxElementFormat
	{
		public enum StringEncType
		{
			UTF16 = 0,
			UTF8 = 1,
		}

		public StringEncType StringEnc;
		/// <summary>追加UV数 (0 to 4)</summary>
		public int UVACount;
		// Index widths are 1, 2 or 4 bytes. Vertex indices of width 1 or 2 are unsigned; every
		// other index is signed, so -1 stands for "none".
		public int VertexSize;
		public int TexSize;
		public int MaterialSize;
		public int BoneSize;
		public int MorphSize;
		public int BodySize;

		public PmxElementFormat()
		{
			this.StringEnc = StringEncType.UTF16;
			this.UVACount = 0;
			this.VertexSize = 4;
			this.TexSize = 4;
			this.MaterialSize = 4;
			this.BoneSize = 4;
			this.MorphSize = 4;
			this.BodySize = 4;
		}

		public PmxElementFormat(PmxElementFormat f)
		{
			this.FromElementFormat(f);
		}

		public void FromElementFormat(PmxElementFormat f)
		{
			this.StringEnc = f.StringEnc;
			this.UVACount = f.UVACount;
			this.VertexSize = f.VertexSize;
			this.TexSize = f.TexSize;
			this.MaterialSize = f.MaterialSize;
			this.BoneSize = f.BoneSize;
			this.MorphSize = f.MorphSize;
			this.BodySize = f.BodySize;
		}

		/// <summary>
		/// Sets each index width to the smallest that holds every index of a list of that many
		/// elements. For example 300 vertices need 2 bytes, 300 bones need 2 bytes, 100 bones 1.
		/// </summary>
		public void SetIndexSize(int vertex, int tex, int material, int bone, int morph, int body)
		{
			this.VertexSize = GetIndexSize(vertex, true);
			this.TexSize = GetIndexSize(tex, false);
			this.MaterialSize = GetIndexSize(material, false);
			this.BoneSize = GetIndexSize(bone, false);
			this.MorphSize = GetIndexSize(morph, false);
			this.BodySize = GetIndexSize(body, false);
		}

		public static int GetIndexSize(int count, bool unsignedIndex)
		{
			if (count <= (unsignedIndex ? 256 : 128)) return 1;
			if (count <= (unsignedIndex ? 65536 : 32768)) return 2;
			return 4;
		}
	}
}
