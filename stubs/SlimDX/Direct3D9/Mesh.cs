// Stand-in for SlimDX (Direct3D 9): meshes. A mesh keeps its vertices, indices, face attributes and
// materials in memory; attribute sorting, cloning to another vertex format, normals from the faces and
// the D3DX shapes (box, sphere, cylinder, torus) work as in D3DX. Text meshes come back empty (no glyph
// outlines). Reading and writing .x files is in XFile.cs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SlimDX.Direct3D9
{
	public partial class Mesh : ComObject
	{
		byte[] m_attributes;
		ExtendedMaterial[] m_materials;
		AttributeRange[] m_attributeTable = new AttributeRange[0];

		public VertexBuffer VertexBuffer { get; private set; }
		public IndexBuffer IndexBuffer { get; private set; }
		public int VertexCount { get; private set; }
		public int FaceCount { get; private set; }
		public VertexFormat VertexFormat { get; private set; }
		public MeshFlags CreationOptions { get; private set; }

		public Mesh(Device device, int faceCount, int vertexCount, MeshFlags options, VertexFormat fvf)
		{
			FaceCount = faceCount;
			VertexCount = vertexCount;
			VertexFormat = fvf;
			CreationOptions = options;
			VertexBuffer = new VertexBuffer(device, vertexCount * Stride(fvf), Usage.None, fvf, Pool.Managed);
			IndexBuffer = new IndexBuffer(device, faceCount * 3 * IndexSize(options), Usage.None, Pool.Managed, IndexSize(options) == 2);
			m_attributes = new byte[faceCount * 4];
		}

		static int IndexSize(MeshFlags options)
		{
			return (options & MeshFlags.Use32Bit) != 0 ? 4 : 2;
		}

		/// <summary>
		/// The parts of a vertex format in their order in a vertex, with their sizes in bytes.
		/// </summary>
		static readonly KeyValuePair<VertexFormat, int>[] FormatParts =
		{
			new KeyValuePair<VertexFormat, int>(VertexFormat.Position, 12),
			new KeyValuePair<VertexFormat, int>(VertexFormat.Normal, 12),
			new KeyValuePair<VertexFormat, int>(VertexFormat.Diffuse, 4),
			new KeyValuePair<VertexFormat, int>(VertexFormat.Texture1, 8),
		};

		static int Stride(VertexFormat fvf)
		{
			return FormatParts.Where(p => (fvf & p.Key) != 0).Sum(p => p.Value);
		}

		/// <summary>
		/// Where a part of the vertex format starts in a vertex.
		/// </summary>
		int PartOffset(VertexFormat part)
		{
			return Stride(VertexFormat & FormatParts.TakeWhile(p => p.Key != part).Aggregate(VertexFormat.None, (f, p) => f | p.Key));
		}

		/// <summary>
		/// One part (position, normal, texture coordinates) of every vertex.
		/// </summary>
		T[] ReadPart<T>(VertexFormat part) where T : struct
		{
			DataStream s = VertexBuffer.Lock(0, 0, LockFlags.ReadOnly);
			T[] values = new T[VertexCount];
			int stride = Stride(VertexFormat), offset = PartOffset(part);
			for (int v = 0; v < VertexCount; v++)
			{
				s.Position = v * stride + offset;
				values[v] = s.ReadRange<T>(1)[0];
			}
			return values;
		}

		void WritePart<T>(VertexFormat part, T[] values) where T : struct
		{
			DataStream s = VertexBuffer.Lock(0, 0, LockFlags.None);
			int stride = Stride(VertexFormat), offset = PartOffset(part);
			for (int v = 0; v < VertexCount; v++)
			{
				s.Position = v * stride + offset;
				s.Write(values[v]);
			}
		}

		public ExtendedMaterial[] GetMaterials()
		{
			return m_materials;
		}

		public void SetMaterials(ExtendedMaterial[] materials)
		{
			m_materials = materials;
		}

		public AttributeRange[] GetAttributeTable()
		{
			return (AttributeRange[])m_attributeTable.Clone();
		}

		/// <summary>
		/// One attribute id (int) per face.
		/// </summary>
		public DataStream LockAttributeBuffer(LockFlags flags)
		{
			return DataStream.Lock(m_attributes, 0, 0);
		}

		public void UnlockAttributeBuffer()
		{
		}

		int[] ReadIndices()
		{
			DataStream s = IndexBuffer.Lock(0, 0, LockFlags.ReadOnly);
			return IndexSize(CreationOptions) == 4
				? s.ReadRange<int>(FaceCount * 3)
				: s.ReadRange<ushort>(FaceCount * 3).Select(i => (int)i).ToArray();
		}

		void WriteIndices(int[] indices)
		{
			DataStream s = IndexBuffer.Lock(0, 0, LockFlags.None);
			if (IndexSize(CreationOptions) == 4)
			{
				s.WriteRange(indices);
			}
			else
			{
				s.WriteRange(indices.Select(i => (ushort)i).ToArray());
			}
		}

		/// <summary>
		/// Sorts the faces by attribute id (keeping their order within one id) and builds the
		/// attribute table; vertices keep their places.
		/// </summary>
		public void OptimizeInPlace(MeshOptimizeFlags flags)
		{
			int[] attributes = LockAttributeBuffer(LockFlags.None).ReadRange<int>(FaceCount);
			int[] indices = ReadIndices();
			int[] order = Enumerable.Range(0, FaceCount).OrderBy(f => attributes[f]).ToArray();
			WriteIndices(order.SelectMany(f => new int[] { indices[f * 3], indices[f * 3 + 1], indices[f * 3 + 2] }).ToArray());
			int[] sorted = order.Select(f => attributes[f]).ToArray();
			LockAttributeBuffer(LockFlags.None).WriteRange(sorted);

			List<AttributeRange> table = new List<AttributeRange>();
			for (int f = 0; f < FaceCount; f++)
			{
				if (f == 0 || sorted[f] != sorted[f - 1])
				{
					table.Add(new AttributeRange { AttribId = sorted[f], FaceStart = f });
				}
				AttributeRange last = table[table.Count - 1];
				last.FaceCount++;
				table[table.Count - 1] = last;
			}
			m_attributeTable = table.ToArray();
		}

		/// <summary>
		/// A copy in another vertex format: the parts both formats have are copied, the others are zero.
		/// </summary>
		public Mesh Clone(Device device, MeshFlags options, VertexFormat fvf)
		{
			Mesh m = new Mesh(device, FaceCount, VertexCount, options, fvf);
			int srcStride = Stride(VertexFormat), dstStride = Stride(fvf);
			foreach (KeyValuePair<VertexFormat, int> part in FormatParts.Where(p => (VertexFormat & fvf & p.Key) != 0))
			{
				int srcOffset = PartOffset(part.Key), dstOffset = m.PartOffset(part.Key);
				for (int v = 0; v < VertexCount; v++)
				{
					Buffer.BlockCopy(VertexBuffer.m_data, v * srcStride + srcOffset, m.VertexBuffer.m_data, v * dstStride + dstOffset, part.Value);
				}
			}
			m.WriteIndices(ReadIndices());
			Buffer.BlockCopy(m_attributes, 0, m.m_attributes, 0, m_attributes.Length);
			m.m_materials = m_materials;
			m.m_attributeTable = m_attributeTable;
			return m;
		}

		/// <summary>
		/// Each vertex's normal is the average of the normals of the faces that use it. A face turns
		/// clockwise seen from its front.
		/// </summary>
		public void ComputeNormals()
		{
			Vector3[] pos = ReadPart<Vector3>(VertexFormat.Position);
			Vector3[] nor = new Vector3[VertexCount];
			int[] ix = ReadIndices();
			for (int f = 0; f < ix.Length; f += 3)
			{
				Vector3 n = Vector3.Normalize(Vector3.Cross(pos[ix[f + 1]] - pos[ix[f]], pos[ix[f + 2]] - pos[ix[f]]));
				for (int k = 0; k < 3; k++)
				{
					nor[ix[f + k]] += n;
				}
			}
			WritePart(VertexFormat.Normal, nor.Select(Vector3.Normalize).ToArray());
		}

		public void DrawSubset(int subset)
		{
		}

		/// <summary>
		/// A Position|Normal mesh of the given vertices and faces (three indices each).
		/// </summary>
		static Mesh Create(Device device, List<Vector3> positions, List<Vector3> normals, List<int> faces)
		{
			MeshFlags options = MeshFlags.Managed | (positions.Count > 65535 ? MeshFlags.Use32Bit : 0);
			Mesh m = new Mesh(device, faces.Count / 3, positions.Count, options, VertexFormat.Position | VertexFormat.Normal);
			DataStream s = m.VertexBuffer.Lock(0, 0, LockFlags.None);
			for (int i = 0; i < positions.Count; i++)
			{
				s.Write(positions[i]);
				s.Write(normals[i]);
			}
			m.WriteIndices(faces.ToArray());
			return m;
		}

		/// <summary>
		/// Faces between two rings of count vertices that start at upper and lower.
		/// </summary>
		static void Band(List<int> faces, int upper, int lower, int count)
		{
			for (int j = 0; j < count; j++)
			{
				int k = (j + 1) % count;
				faces.AddRange(new int[] { upper + j, lower + j, lower + k, upper + j, lower + k, upper + k });
			}
		}

		/// <summary>
		/// Faces between a centre vertex and a ring of count vertices that starts at ring; the centre
		/// is above the ring (towards +Z) when top.
		/// </summary>
		static void Fan(List<int> faces, int center, int ring, int count, bool top)
		{
			for (int j = 0; j < count; j++)
			{
				int k = (j + 1) % count;
				faces.AddRange(top ? new int[] { center, ring + j, ring + k } : new int[] { ring + j, center, ring + k });
			}
		}

		/// <summary>
		/// Adds a ring of slices vertices around the Z axis at height z.
		/// </summary>
		static void Ring(List<Vector3> pos, List<Vector3> nor, float radius, float z, int slices, Func<float, float, Vector3> normal)
		{
			for (int j = 0; j < slices; j++)
			{
				float theta = 2f * (float)Math.PI * j / slices;
				float c = (float)Math.Cos(theta), s = (float)Math.Sin(theta);
				pos.Add(new Vector3(radius * c, radius * s, z));
				nor.Add(normal(c, s));
			}
		}

		/// <summary>
		/// A box centred at the origin: four vertices and two faces a side, each side with its own normal.
		/// </summary>
		public static Mesh CreateBox(Device device, float width, float height, float depth)
		{
			List<Vector3> pos = new List<Vector3>(), nor = new List<Vector3>();
			List<int> faces = new List<int>();
			Vector3[] axes = { Vector3.UnitX, Vector3.UnitY, Vector3.UnitZ };
			for (int a = 0; a < 3; a++)
			{
				for (int sign = -1; sign <= 1; sign += 2)
				{
					Vector3 n = axes[a] * sign;
					// u and v span the side, with Cross(v, u) == n so that the faces turn clockwise
					// seen from outside.
					Vector3 u = axes[(a + 1) % 3], v = Vector3.Cross(u, n);
					int first = pos.Count;
					for (int c = 0; c < 4; c++)
					{
						Vector3 p = n + u * (c < 2 ? -1 : 1) + v * (c == 0 || c == 3 ? -1 : 1);
						pos.Add(new Vector3(p.X * width / 2, p.Y * height / 2, p.Z * depth / 2));
						nor.Add(n);
					}
					faces.AddRange(new int[] { first, first + 1, first + 2, first, first + 2, first + 3 });
				}
			}
			return Create(device, pos, nor, faces);
		}

		/// <summary>
		/// A sphere centred at the origin with its poles on the Z axis: slices around, stacks from pole
		/// to pole.
		/// </summary>
		public static Mesh CreateSphere(Device device, float radius, int slices, int stacks)
		{
			List<Vector3> pos = new List<Vector3>(), nor = new List<Vector3>();
			List<int> faces = new List<int>();
			pos.Add(new Vector3(0, 0, radius));
			nor.Add(Vector3.UnitZ);
			for (int i = 1; i < stacks; i++)
			{
				float phi = (float)Math.PI * i / stacks;
				float sp = (float)Math.Sin(phi), cp = (float)Math.Cos(phi);
				Ring(pos, nor, radius * sp, radius * cp, slices, (c, s) => new Vector3(sp * c, sp * s, cp));
			}
			pos.Add(new Vector3(0, 0, -radius));
			nor.Add(-Vector3.UnitZ);
			Fan(faces, 0, 1, slices, true);
			for (int i = 0; i < stacks - 2; i++)
			{
				Band(faces, 1 + i * slices, 1 + (i + 1) * slices, slices);
			}
			Fan(faces, pos.Count - 1, 1 + (stacks - 2) * slices, slices, false);
			return Create(device, pos, nor, faces);
		}

		/// <summary>
		/// A cylinder (or cone) along the Z axis centred at the origin, radius1 at its -Z end and radius2
		/// at its +Z end, with both ends closed.
		/// </summary>
		public static Mesh CreateCylinder(Device device, float radius1, float radius2, float length, int slices, int stacks)
		{
			List<Vector3> pos = new List<Vector3>(), nor = new List<Vector3>();
			List<int> faces = new List<int>();
			float half = length / 2;
			pos.Add(new Vector3(0, 0, half));
			nor.Add(Vector3.UnitZ);
			Ring(pos, nor, radius2, half, slices, (c, s) => Vector3.UnitZ);
			Fan(faces, 0, 1, slices, true);
			Vector3 side = Vector3.Normalize(new Vector3(length, 0, radius1 - radius2));
			int sides = pos.Count;
			for (int i = 0; i <= stacks; i++)
			{
				float t = (float)i / stacks;
				Ring(pos, nor, radius2 + (radius1 - radius2) * t, half - length * t, slices, (c, s) => new Vector3(side.X * c, side.X * s, side.Z));
				if (i > 0)
				{
					Band(faces, sides + (i - 1) * slices, sides + i * slices, slices);
				}
			}
			int bottom = pos.Count;
			pos.Add(new Vector3(0, 0, -half));
			nor.Add(-Vector3.UnitZ);
			Ring(pos, nor, radius1, -half, slices, (c, s) => -Vector3.UnitZ);
			Fan(faces, bottom, bottom + 1, slices, false);
			return Create(device, pos, nor, faces);
		}

		/// <summary>
		/// A torus around the Z axis centred at the origin: a tube of radius innerRadius whose centre
		/// runs on a circle of radius outerRadius; sides around the tube, rings around the axis.
		/// </summary>
		public static Mesh CreateTorus(Device device, float innerRadius, float outerRadius, int sides, int rings)
		{
			List<Vector3> pos = new List<Vector3>(), nor = new List<Vector3>();
			List<int> faces = new List<int>();
			for (int i = 0; i < rings; i++)
			{
				float theta = 2f * (float)Math.PI * i / rings;
				float ct = (float)Math.Cos(theta), st = (float)Math.Sin(theta);
				for (int j = 0; j < sides; j++)
				{
					float phi = 2f * (float)Math.PI * j / sides;
					float cp = (float)Math.Cos(phi), sp = (float)Math.Sin(phi);
					float r = outerRadius + innerRadius * cp;
					pos.Add(new Vector3(r * ct, r * st, innerRadius * sp));
					nor.Add(new Vector3(cp * ct, cp * st, sp));
				}
				Band(faces, i * sides, (i + 1) % rings * sides, sides);
			}
			return Create(device, pos, nor, faces);
		}

		/// <summary>
		/// An empty mesh: the stand-in does not rebuild glyph outlines.
		/// </summary>
		public static Mesh CreateText(Device device, System.Drawing.Font font, string text, float deviation, float extrusion)
		{
			return Create(device, new List<Vector3>(), new List<Vector3>(), new List<int>());
		}
	}
}
