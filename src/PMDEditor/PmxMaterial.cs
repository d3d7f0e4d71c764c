using System;
using System.Collections.Generic;
using System.IO;

using SlimDX;

namespace PMDEditor
{
	/// <summary>
	/// 材質. Tex, Sphere and Toon hold file names; a Toon named "toon01.bmp" to "toon10.bmp" is a
	/// shared toon. The material owns the next FaceCount entries of Pmx.FaceList.
	/// </summary>
	public class PmxMaterial : IPmxObjectKey, ICloneable, INXName
	{
		PmxObject IPmxObjectKey.ObjectKey { get { return PmxObject.Material; } }

		[Flags]
		public enum MaterialFlags
		{
			None = 0x00,
			DrawBoth = 0x01,
			Shadow = 0x02,
			SelfShadowMap = 0x04,
			SelfShadow = 0x08,
			Edge = 0x10,
		}

		public enum SphereModeType
		{
			None = 0,
			Mul = 1,
			Add = 2,
			SubTex = 3,
		}

		public string Name;
		public string NameE;
		public Color4 Diffuse;
		public Color3 Specular;
		public float Power;
		public Color3 Ambient;
		public MaterialFlags Flags;
		public Color4 EdgeColor;
		public float EdgeSize;
		public string Tex;
		public string Sphere;
		public SphereModeType SphereMode;
		public string Toon;
		public string Memo;
		/// <summary>面頂点数: indices in Pmx.FaceList, 3 per triangle.</summary>
		public int FaceCount;
		/// <summary>
		/// The material's triangles as vertex references, filled by Pmx.CreateMaterialFace.
		/// </summary>
		public List<PmxFace> FaceList;
		// Material morph results the view draws with (identity when no morph is applied).
		public PmxMaterialMorph.MorphData OffsetMul;
		public PmxMaterialMorph.MorphData OffsetAdd;

		public PmxMaterial()
		{
			this.Name = "";
			this.NameE = "";
			this.Diffuse.Red = 1f;
			this.Diffuse.Green = 1f;
			this.Diffuse.Blue = 1f;
			this.Diffuse.Alpha = 1f;
			this.EdgeColor.Alpha = 1f;
			this.EdgeSize = 1f;
			this.Tex = "";
			this.Sphere = "";
			this.Toon = "";
			this.Memo = "";
			this.FaceList = new List<PmxFace>();
			this.ClearOffset();
		}

		/// <summary>
		/// Copies the data of m; the copy's face view starts empty. flag is false at every call
		/// and changes nothing.
		/// </summary>
		public PmxMaterial(PmxMaterial m, bool flag)
			: this()
		{
			this.FromPmxMaterial(m, flag);
		}

		/// <summary>
		/// Copies every data field of m; this material's own face view and morph results stay.
		/// </summary>
		public void FromPmxMaterial(PmxMaterial m, bool flag)
		{
			this.Name = m.Name;
			this.NameE = m.NameE;
			this.Diffuse = m.Diffuse;
			this.Specular = m.Specular;
			this.Power = m.Power;
			this.Ambient = m.Ambient;
			this.Flags = m.Flags;
			this.EdgeColor = m.EdgeColor;
			this.EdgeSize = m.EdgeSize;
			this.Tex = m.Tex;
			this.Sphere = m.Sphere;
			this.SphereMode = m.SphereMode;
			this.Toon = m.Toon;
			this.Memo = m.Memo;
			this.FaceCount = m.FaceCount;
		}

		public bool GetFlag(MaterialFlags f)
		{
			return (this.Flags & f) == f;
		}

		public void SetFlag(MaterialFlags f, bool value)
		{
			if (value) this.Flags |= f;
			else this.Flags &= ~f;
		}

		public void ClearOffset()
		{
			this.OffsetMul = new PmxMaterialMorph.MorphData();
			this.OffsetMul.Clear(PmxMaterialMorph.OpType.Mul);
			this.OffsetAdd = new PmxMaterialMorph.MorphData();
			this.OffsetAdd.Clear(PmxMaterialMorph.OpType.Add);
		}

		#region PMX stream

		/// <summary>
		/// Reads a PMX material. Texture indices are turned into names through tex, the file's
		/// texture table; -1 or an index outside it gives "".
		/// </summary>
		public void FromStreamEx(Stream s, PmxElementFormat f, List<string> tex)
		{
			Func<string> readTex = () =>
			{
				int i = PmxStreamHelper.ReadElement_Int32(s, f.TexSize, true);
				return PmdProc.IsInRange(tex, i) ? tex[i] : "";
			};
			this.Name = PmxStreamHelper.ReadString(s, f);
			this.NameE = PmxStreamHelper.ReadString(s, f);
			Vector4 v = PmxStreamHelper.ReadVector4(s);
			this.Diffuse.Red = v.X;
			this.Diffuse.Green = v.Y;
			this.Diffuse.Blue = v.Z;
			this.Diffuse.Alpha = v.W;
			v = PmxStreamHelper.ReadVector4(s);
			this.Specular.Red = v.X;
			this.Specular.Green = v.Y;
			this.Specular.Blue = v.Z;
			this.Power = v.W;
			Vector3 a = PmxStreamHelper.ReadVector3(s);
			this.Ambient.Red = a.X;
			this.Ambient.Green = a.Y;
			this.Ambient.Blue = a.Z;
			this.Flags = (MaterialFlags)PmxStreamHelper.ReadByte(s);
			v = PmxStreamHelper.ReadVector4(s);
			this.EdgeColor.Red = v.X;
			this.EdgeColor.Green = v.Y;
			this.EdgeColor.Blue = v.Z;
			this.EdgeColor.Alpha = v.W;
			this.EdgeSize = PmxStreamHelper.ReadSingle(s);
			this.Tex = readTex();
			this.Sphere = readTex();
			this.SphereMode = (SphereModeType)PmxStreamHelper.ReadByte(s);
			// 共有トゥーン: a flag byte, then the shared toon's number (0 = toon01.bmp) or a texture.
			if (PmxStreamHelper.ReadByte(s) != 0)
				this.Toon = PMD_ToonName.GetDefaultToonName(PmxStreamHelper.ReadByte(s));
			else
				this.Toon = readTex();
			this.Memo = PmxStreamHelper.ReadString(s, f);
			this.FaceCount = PmxStreamHelper.ReadElement_Int32(s, 4, true);
		}

		/// <summary>
		/// Writes a PMX material; tex maps each texture name to its index in the file's table.
		/// </summary>
		public void ToStreamEx(Stream s, PmxElementFormat f, Dictionary<string, int> tex)
		{
			Action<string> writeTex = (name) =>
			{
				int i = (name != null && tex.ContainsKey(name)) ? tex[name] : -1;
				PmxStreamHelper.WriteElement_Int32(s, i, f.TexSize, true);
			};
			PmxStreamHelper.WriteString(s, this.Name, f);
			PmxStreamHelper.WriteString(s, this.NameE, f);
			V4_BytesConvert.ToStream(s, new Vector4(this.Diffuse.Red, this.Diffuse.Green, this.Diffuse.Blue, this.Diffuse.Alpha));
			V4_BytesConvert.ToStream(s, new Vector4(this.Specular.Red, this.Specular.Green, this.Specular.Blue, this.Power));
			V3_BytesConvert.ToStream(s, new Vector3(this.Ambient.Red, this.Ambient.Green, this.Ambient.Blue));
			s.WriteByte((byte)this.Flags);
			V4_BytesConvert.ToStream(s, new Vector4(this.EdgeColor.Red, this.EdgeColor.Green, this.EdgeColor.Blue, this.EdgeColor.Alpha));
			PmxStreamHelper.WriteSingle(s, this.EdgeSize);
			writeTex(this.Tex);
			writeTex(this.Sphere);
			s.WriteByte((byte)this.SphereMode);
			int toon;
			if (PMD_ToonName.GetDefaultToonTable().TryGetValue(this.Toon ?? "", out toon))
			{
				s.WriteByte(1);
				s.WriteByte((byte)toon);
			}
			else
			{
				s.WriteByte(0);
				writeTex(this.Toon);
			}
			PmxStreamHelper.WriteString(s, this.Memo, f);
			PmxStreamHelper.WriteElement_Int32(s, this.FaceCount, 4, true);
		}

		#endregion

		#region INXName

		public string NXName { get { return this.Name; } set { this.Name = value; } }

		#endregion

		#region ICloneable

		object ICloneable.Clone() { return new PmxMaterial(this, false); }

		public PmxMaterial Clone() { return new PmxMaterial(this, false); }

		#endregion
	}
}
