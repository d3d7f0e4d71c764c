using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PMDEditor
{
	/// <summary>
	/// モーフ: a named list of offsets of one kind, shown on the operation panel Panel.
	/// </summary>
	public class PmxMorph : IPmxObjectKey, IPmxStreamIO, ICloneable, INXName
	{
		PmxObject IPmxObjectKey.ObjectKey { get { return PmxObject.Morph; } }

		/// <summary>
		/// モーフ種類, numbered as the PMX morph type byte.
		/// </summary>
		public enum OffsetKind
		{
			Group = 0,
			Vertex = 1,
			Bone = 2,
			UV = 3,
			UVA1 = 4,
			UVA2 = 5,
			UVA3 = 6,
			UVA4 = 7,
			Material = 8,
		}

		public string Name;
		public string NameE;
		/// <summary>操作パネル (0 system, 1 eyebrow, 2 eye, 3 mouth, 4 other)</summary>
		public int Panel;
		public OffsetKind Kind;
		public List<PmxBaseMorph> OffsetList;

		public PmxMorph()
		{
			this.Name = "";
			this.NameE = "";
			this.OffsetList = new List<PmxBaseMorph>();
		}

		/// <summary>
		/// Copies m, its offsets as new objects. flag is false at every call and changes nothing.
		/// </summary>
		public PmxMorph(PmxMorph m, bool flag)
			: this()
		{
			this.FromPmxMorph(m, flag);
		}

		public void FromPmxMorph(PmxMorph m, bool flag)
		{
			this.Name = m.Name;
			this.NameE = m.NameE;
			this.Panel = m.Panel;
			this.Kind = m.Kind;
			this.OffsetList.Clear();
			for (int i = 0; i < m.OffsetList.Count; i++)
				this.OffsetList.Add(m.OffsetList[i].Clone());
		}

		public bool IsVertex { get { return this.Kind == OffsetKind.Vertex; } }
		public bool IsUV { get { return this.Kind >= OffsetKind.UV && this.Kind <= OffsetKind.UVA4; } }
		public bool IsBone { get { return this.Kind == OffsetKind.Bone; } }
		public bool IsMaterial { get { return this.Kind == OffsetKind.Material; } }
		public bool IsGroup { get { return this.Kind == OffsetKind.Group; } }

		/// <summary>
		/// The model's morphs in list order, those filter accepts when it is not null.
		/// </summary>
		public static IEnumerable<PmxMorph> EnumMorph(Pmx pmx, Func<PmxMorph, bool> filter)
		{
			return filter == null ? pmx.MorphList : pmx.MorphList.Where(filter);
		}

		PmxBaseMorph CreateOffset()
		{
			switch (this.Kind)
			{
				case OffsetKind.Group: return new PmxGroupMorph();
				case OffsetKind.Vertex: return new PmxVertexMorph();
				case OffsetKind.Bone: return new PmxBoneMorph();
				case OffsetKind.Material: return new PmxMaterialMorph();
				default: return new PmxUVMorph();
			}
		}

		#region IPmxStreamIO

		/// <summary>
		/// Reads a PMX 2.0 morph; the flip and impulse morphs of PMX 2.1 are turned down.
		/// </summary>
		public void FromStreamEx(Stream s, PmxElementFormat f = null)
		{
			this.Name = PmxStreamHelper.ReadString(s, f);
			this.NameE = PmxStreamHelper.ReadString(s, f);
			this.Panel = PmxStreamHelper.ReadByte(s);
			int kind = PmxStreamHelper.ReadByte(s);
			if (kind > (int)OffsetKind.Material)
				throw new InvalidDataException("未対応のモーフ種類です");
			this.Kind = (OffsetKind)kind;
			int n = MMD_Pmd.ReadElementCountEx(s);
			this.OffsetList.Clear();
			for (int i = 0; i < n; i++)
			{
				var o = this.CreateOffset();
				o.FromStreamEx(s, f);
				this.OffsetList.Add(o);
			}
		}

		public void ToStreamEx(Stream s, PmxElementFormat f = null)
		{
			PmxStreamHelper.WriteString(s, this.Name, f);
			PmxStreamHelper.WriteString(s, this.NameE, f);
			s.WriteByte((byte)this.Panel);
			s.WriteByte((byte)this.Kind);
			PmxStreamHelper.WriteElement_Int32(s, this.OffsetList.Count, 4, true);
			for (int i = 0; i < this.OffsetList.Count; i++)
				this.OffsetList[i].ToStreamEx(s, f);
		}

		#endregion

		#region INXName

		public string NXName { get { return this.Name; } set { this.Name = value; } }

		#endregion

		#region ICloneable

		object ICloneable.Clone() { return new PmxMorph(this, false); }

		public PmxMorph Clone() { return new PmxMorph(this, false); }

		#endregion
	}
}
