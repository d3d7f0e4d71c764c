using System.IO;

using SlimDX;

namespace PMDEditor
{
	/// <summary>
	/// 材質モーフオフセット: multiplies (Op Mul) or adds to (Op Add) the colours of material
	/// Index, or of every material when Index is -1.
	/// </summary>
	public class PmxMaterialMorph : PmxBaseMorph
	{
		public enum OpType
		{
			Mul = 0,
			Add = 1,
		}

		/// <summary>
		/// The values a material morph changes. Specular.W is the specular power; Tex, Sphere
		/// and Toon tint those textures. A value: an array of them (TransformMorphing) holds one
		/// each, which Clear sets.
		/// </summary>
		public struct MorphData
		{
			public Vector4 Diffuse;
			public Vector4 Specular;
			public Vector3 Ambient;
			public float EdgeSize;
			public Vector4 EdgeColor;
			public Vector4 Tex;
			public Vector4 Sphere;
			public Vector4 Toon;

			/// <summary>
			/// Sets the neutral value of op: every value 1 for Mul, 0 for Add.
			/// </summary>
			public void Clear(OpType op)
			{
				float v = op == OpType.Mul ? 1f : 0f;
				Vector4 v4 = new Vector4(v, v, v, v);
				this.Diffuse = v4;
				this.Specular = v4;
				this.Ambient = new Vector3(v, v, v);
				this.EdgeSize = v;
				this.EdgeColor = v4;
				this.Tex = v4;
				this.Sphere = v4;
				this.Toon = v4;
			}

			static Vector4 Mul(Vector4 a, Vector4 b)
			{
				return new Vector4(a.X * b.X, a.Y * b.Y, a.Z * b.Z, a.W * b.W);
			}

			/// <summary>
			/// Multiplies every value by the matching value of d.
			/// </summary>
			public void Mul(MorphData d)
			{
				this.Diffuse = Mul(this.Diffuse, d.Diffuse);
				this.Specular = Mul(this.Specular, d.Specular);
				this.Ambient = new Vector3(this.Ambient.X * d.Ambient.X, this.Ambient.Y * d.Ambient.Y, this.Ambient.Z * d.Ambient.Z);
				this.EdgeSize *= d.EdgeSize;
				this.EdgeColor = Mul(this.EdgeColor, d.EdgeColor);
				this.Tex = Mul(this.Tex, d.Tex);
				this.Sphere = Mul(this.Sphere, d.Sphere);
				this.Toon = Mul(this.Toon, d.Toon);
			}

			/// <summary>
			/// Adds the matching value of d to every value.
			/// </summary>
			public void Add(MorphData d)
			{
				this.Diffuse += d.Diffuse;
				this.Specular += d.Specular;
				this.Ambient += d.Ambient;
				this.EdgeSize += d.EdgeSize;
				this.EdgeColor += d.EdgeColor;
				this.Tex += d.Tex;
				this.Sphere += d.Sphere;
				this.Toon += d.Toon;
			}

			/// <summary>
			/// The values t of the way from a to b: a at 0, b at 1.
			/// </summary>
			public static MorphData Inter(MorphData a, MorphData b, float t)
			{
				var r = new MorphData();
				float u = 1f - t;
				r.Diffuse = u * a.Diffuse + t * b.Diffuse;
				r.Specular = u * a.Specular + t * b.Specular;
				r.Ambient = u * a.Ambient + t * b.Ambient;
				r.EdgeSize = u * a.EdgeSize + t * b.EdgeSize;
				r.EdgeColor = u * a.EdgeColor + t * b.EdgeColor;
				r.Tex = u * a.Tex + t * b.Tex;
				r.Sphere = u * a.Sphere + t * b.Sphere;
				r.Toon = u * a.Toon + t * b.Toon;
				return r;
			}
		}

		public OpType Op;
		public MorphData Data;
		public PmxMaterial RefMaterial;

		public PmxMaterialMorph() { }

		public PmxMaterialMorph(PmxMaterialMorph m)
		{
			this.FromPmxMaterialMorph(m);
		}

		public void FromPmxMaterialMorph(PmxMaterialMorph m)
		{
			this.FromPmxBaseMorph(m);
			this.Op = m.Op;
			this.Data = m.Data;
			this.RefMaterial = m.RefMaterial;
		}

		public override PmxBaseMorph Clone() { return new PmxMaterialMorph(this); }

		public override void FromStreamEx(Stream s, PmxElementFormat f = null)
		{
			this.Index = PmxStreamHelper.ReadElement_Int32(s, f.MaterialSize, true);
			this.Op = (OpType)PmxStreamHelper.ReadByte(s);
			var d = this.Data;
			d.Diffuse = PmxStreamHelper.ReadVector4(s);
			d.Specular = PmxStreamHelper.ReadVector4(s);
			d.Ambient = PmxStreamHelper.ReadVector3(s);
			d.EdgeColor = PmxStreamHelper.ReadVector4(s);
			d.EdgeSize = PmxStreamHelper.ReadSingle(s);
			d.Tex = PmxStreamHelper.ReadVector4(s);
			d.Sphere = PmxStreamHelper.ReadVector4(s);
			d.Toon = PmxStreamHelper.ReadVector4(s);
			this.Data = d;
		}

		public override void ToStreamEx(Stream s, PmxElementFormat f = null)
		{
			PmxStreamHelper.WriteElement_Int32(s, this.Index, f.MaterialSize, true);
			s.WriteByte((byte)this.Op);
			var d = this.Data;
			V4_BytesConvert.ToStream(s, d.Diffuse);
			V4_BytesConvert.ToStream(s, d.Specular);
			V3_BytesConvert.ToStream(s, d.Ambient);
			V4_BytesConvert.ToStream(s, d.EdgeColor);
			PmxStreamHelper.WriteSingle(s, d.EdgeSize);
			V4_BytesConvert.ToStream(s, d.Tex);
			V4_BytesConvert.ToStream(s, d.Sphere);
			V4_BytesConvert.ToStream(s, d.Toon);
		}
	}
}
