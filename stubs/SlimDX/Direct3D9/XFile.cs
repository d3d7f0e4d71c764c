// Stand-in for SlimDX (Direct3D 9): the text form of .x files, as D3DX reads and writes it.
// Mesh.FromFile gives every mesh of a file in one, moved by the matrices of the frames it stands in;
// Frame.LoadHierarchyFromX gives the frames with their matrices, and for each frame with meshes a mesh
// container made through the IAllocateHierarchy, with skin info when the mesh has skin weights;
// Mesh.ToXFile writes one mesh. Read are meshes (faces of three or more vertices), their normals,
// texture coordinates, material lists (colours, power, texture file names, materials named elsewhere
// in the file) and skin weights, and frames with their transform matrices; other data objects and the
// templates are passed over. A vertex met with several normals is split into one vertex a normal, as
// D3DX does. The binary and compressed forms are not supported. Names are read and written in
// Shift_JIS, the code page the editor's files are written in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace SlimDX.Direct3D9
{
	public partial class Mesh
	{
		static Encoding XFileEncoding
		{
			get { return Encoding.GetEncoding("shift_jis"); }
		}

		public static Mesh FromFile(Device device, string fileName, MeshFlags options)
		{
			XFileMesh all = new XFileMesh();
			all.AppendFrame(XFileObject.Read(fileName), Matrix.Identity);
			return all.ToMesh(device, options);
		}

		/// <summary>
		/// The frame the file stands in when it has one frame and no mesh outside it; else a frame
		/// without a name holding what the file holds.
		/// </summary>
		internal static Frame LoadHierarchy(Device device, string fileName, MeshFlags options, IAllocateHierarchy allocator)
		{
			XFileObject root = XFileObject.Read(fileName);
			XFileObject[] top = root.Children.Where(c => c.Is("Frame") || c.Is("Mesh")).ToArray();
			return XFileMesh.ToFrame(top.Length == 1 && top[0].Is("Frame") ? top[0] : root, device, options, allocator);
		}

		public static void ToXFile(Mesh mesh, string fileName, XFileFormat format)
		{
			StringBuilder x = new StringBuilder("xof 0303txt 0032\r\n\r\nMesh {\r\n");
			int[] ix = mesh.ReadIndices();
			List<string> faces = Enumerable.Range(0, mesh.FaceCount).Select(f => "3;" + ix[f * 3] + "," + ix[f * 3 + 1] + "," + ix[f * 3 + 2] + ";").ToList();
			AppendList(x, " ", mesh.ReadPart<Vector3>(VertexFormat.Position).Select(v => Floats(v.X, v.Y, v.Z)));
			AppendList(x, " ", faces);
			if ((mesh.VertexFormat & VertexFormat.Normal) != 0)
			{
				x.Append("\r\n MeshNormals {\r\n");
				AppendList(x, "  ", mesh.ReadPart<Vector3>(VertexFormat.Normal).Select(v => Floats(v.X, v.Y, v.Z)));
				AppendList(x, "  ", faces);
				x.Append(" }\r\n");
			}
			if ((mesh.VertexFormat & VertexFormat.Texture1) != 0)
			{
				x.Append("\r\n MeshTextureCoords {\r\n");
				AppendList(x, "  ", mesh.ReadPart<Vector2>(VertexFormat.Texture1).Select(v => Floats(v.X, v.Y)));
				x.Append(" }\r\n");
			}
			ExtendedMaterial[] materials = mesh.GetMaterials();
			if (materials != null)
			{
				x.Append("\r\n MeshMaterialList {\r\n  " + materials.Length + ";\r\n");
				AppendList(x, "  ", mesh.LockAttributeBuffer(LockFlags.ReadOnly).ReadRange<int>(mesh.FaceCount).Select(a => a.ToString()));
				foreach (ExtendedMaterial m in materials)
				{
					Material d = m.MaterialD3D;
					x.Append("\r\n  Material {\r\n");
					x.Append("   " + Floats(d.Diffuse.Red, d.Diffuse.Green, d.Diffuse.Blue, d.Diffuse.Alpha) + ";\r\n");
					x.Append("   " + Floats(d.Power) + "\r\n");
					x.Append("   " + Floats(d.Specular.Red, d.Specular.Green, d.Specular.Blue) + ";\r\n");
					x.Append("   " + Floats(d.Emissive.Red, d.Emissive.Green, d.Emissive.Blue) + ";\r\n");
					if (!string.IsNullOrEmpty(m.TextureFileName))
					{
						x.Append("\r\n   TextureFilename {\r\n    \"" + m.TextureFileName + "\";\r\n   }\r\n");
					}
					x.Append("  }\r\n");
				}
				x.Append(" }\r\n");
			}
			x.Append("}\r\n");
			File.WriteAllText(fileName, x.ToString(), XFileEncoding);
		}

		static string Floats(params float[] values)
		{
			return string.Concat(values.Select(v => v.ToString("0.000000", CultureInfo.InvariantCulture) + ";"));
		}

		/// <summary>
		/// The count, then the items one a line, parted by commas and ended by a semicolon.
		/// </summary>
		static void AppendList(StringBuilder x, string indent, IEnumerable<string> items)
		{
			string[] list = items.ToArray();
			x.Append(indent + list.Length + ";\r\n");
			x.Append(string.Join(",\r\n", list.Select(s => indent + s)) + ";\r\n");
		}

		/// <summary>
		/// A data object of a text .x file: its template's name, its own name (or null), its numbers
		/// and strings in order, and the objects in it (an object named by reference stands as itself).
		/// </summary>
		class XFileObject
		{
			public string Type;
			public string Name;
			public List<string> Values = new List<string>();
			public List<XFileObject> Children = new List<XFileObject>();

			public bool Is(string type)
			{
				return string.Equals(Type, type, StringComparison.OrdinalIgnoreCase);
			}

			public XFileObject Child(string type)
			{
				return Children.FirstOrDefault(c => c.Is(type));
			}

			/// <summary>
			/// The 16 numbers of the frame's FrameTransformMatrix row by row; without one, the identity.
			/// </summary>
			public Matrix FrameMatrix()
			{
				XFileObject o = Child("FrameTransformMatrix");
				if (o == null)
				{
					return Matrix.Identity;
				}
				Reader r = new Reader(o);
				Matrix m = new Matrix();
				for (int row = 0; row < 4; row++)
				{
					m.set_Rows(row, new Vector4(r.Float(), r.Float(), r.Float(), r.Float()));
				}
				return m;
			}

			/// <summary>
			/// The file as one object of the type Frame, without a name, holding the file's objects.
			/// </summary>
			public static XFileObject Read(string fileName)
			{
				byte[] data = File.ReadAllBytes(fileName);
				string header = Encoding.ASCII.GetString(data, 0, Math.Min(16, data.Length)).PadRight(16);
				if (!header.StartsWith("xof "))
				{
					throw new InvalidDataException(fileName + " is not a .x file.");
				}
				if (header.Substring(8, 4) != "txt ")
				{
					throw new NotSupportedException("The SlimDX stand-in reads only the text form of .x files, not the binary or compressed ones.");
				}
				List<string> tokens = Tokens(XFileEncoding.GetString(data, 16, data.Length - 16));
				XFileObject root = new XFileObject { Type = "Frame" };
				int p = 0;
				root.Parse(tokens, ref p, new Dictionary<string, XFileObject>());
				return root;
			}

			/// <summary>
			/// Braces, strings (kept with their opening quote) and words (names and numbers); commas,
			/// semicolons, comments and GUIDs are dropped.
			/// </summary>
			static List<string> Tokens(string text)
			{
				List<string> tokens = new List<string>();
				int i = 0;
				while (i < text.Length)
				{
					char c = text[i];
					int end;
					if (c == '#' || (c == '/' && i + 1 < text.Length && text[i + 1] == '/'))
					{
						end = text.IndexOf('\n', i);
					}
					else if (c == '"')
					{
						end = text.IndexOf('"', i + 1);
						tokens.Add(text.Substring(i, end - i));
					}
					else if (c == '<')
					{
						end = text.IndexOf('>', i);
					}
					else if (c == '{' || c == '}')
					{
						end = i;
						tokens.Add(c.ToString());
					}
					else if (char.IsWhiteSpace(c) || c == ',' || c == ';')
					{
						end = i;
					}
					else
					{
						end = i;
						while (end + 1 < text.Length && !char.IsWhiteSpace(text[end + 1]) && ",;{}\"<".IndexOf(text[end + 1]) < 0)
						{
							end++;
						}
						tokens.Add(text.Substring(i, end - i + 1));
					}
					i = end < 0 ? text.Length : end + 1;
				}
				return tokens;
			}

			/// <summary>
			/// Reads the object's contents up to its closing brace (or the end); named objects are
			/// kept in named for references.
			/// </summary>
			void Parse(List<string> tokens, ref int p, Dictionary<string, XFileObject> named)
			{
				while (p < tokens.Count && tokens[p] != "}")
				{
					string t = tokens[p++];
					if (t == "{")
					{
						XFileObject target;
						if (named.TryGetValue(tokens[p], out target))
						{
							Children.Add(target);
						}
						while (tokens[p++] != "}")
						{
						}
					}
					else if (t[0] == '"')
					{
						Values.Add(t.Substring(1));
					}
					else if (char.IsDigit(t[0]) || "+-.".IndexOf(t[0]) >= 0)
					{
						Values.Add(t);
					}
					else
					{
						XFileObject o = new XFileObject { Type = t };
						if (tokens[p] != "{")
						{
							o.Name = tokens[p++];
						}
						p++;
						if (o.Is("template"))
						{
							for (int depth = 1; depth > 0; p++)
							{
								depth += tokens[p] == "{" ? 1 : tokens[p] == "}" ? -1 : 0;
							}
							continue;
						}
						o.Parse(tokens, ref p, named);
						p++;
						Children.Add(o);
						if (o.Name != null)
						{
							named[o.Name] = o;
						}
					}
				}
			}

			/// <summary>
			/// Reads the values in order.
			/// </summary>
			public class Reader
			{
				int m_next;
				List<string> m_values;

				public Reader(XFileObject o)
				{
					m_values = o.Values;
				}

				public string String()
				{
					return m_values[m_next++];
				}

				public int Int()
				{
					return int.Parse(String(), CultureInfo.InvariantCulture);
				}

				public float Float()
				{
					return float.Parse(String(), NumberStyles.Float, CultureInfo.InvariantCulture);
				}

				public Vector3 Vector3()
				{
					return new Vector3(Float(), Float(), Float());
				}

				/// <summary>
				/// A count, then that many faces, each a count and that many vertex indices.
				/// </summary>
				public List<int[]> Faces()
				{
					return Enumerable.Range(0, Int()).Select(f => Enumerable.Range(0, Int()).Select(i => Int()).ToArray()).ToList();
				}
			}
		}

		/// <summary>
		/// Meshes of a .x file as lists, made into one by Append, and made into a Mesh, its materials
		/// and its skin info.
		/// </summary>
		class XFileMesh
		{
			public VertexFormat Format = VertexFormat.Position;
			public List<Vector3> Positions = new List<Vector3>();
			public List<Vector3> Normals = new List<Vector3>();
			public List<Vector2> TexCoords = new List<Vector2>();
			/// <summary>Three vertex indices a face.</summary>
			public List<int> Indices = new List<int>();
			/// <summary>The material of each face.</summary>
			public List<int> Attributes = new List<int>();
			public List<ExtendedMaterial> Materials = new List<ExtendedMaterial>();
			public List<string> BoneNames = new List<string>();
			public List<int[]> BoneVertices = new List<int[]>();
			public List<float[]> BoneWeights = new List<float[]>();

			public XFileMesh()
			{
			}

			/// <summary>
			/// A face of more than three vertices is made a fan of triangles from its first vertex.
			/// Without a material list every face has one white material.
			/// </summary>
			XFileMesh(XFileObject mesh)
			{
				XFileObject.Reader r = new XFileObject.Reader(mesh);
				int count = r.Int();
				for (int i = 0; i < count; i++)
				{
					Positions.Add(r.Vector3());
				}
				List<int[]> faces = r.Faces();
				Normals.AddRange(new Vector3[count]);
				TexCoords.AddRange(new Vector2[count]);

				XFileObject texCoords = mesh.Child("MeshTextureCoords");
				if (texCoords != null)
				{
					Format |= VertexFormat.Texture1;
					XFileObject.Reader t = new XFileObject.Reader(texCoords);
					int n = t.Int();
					for (int i = 0; i < n; i++)
					{
						TexCoords[i] = new Vector2(t.Float(), t.Float());
					}
				}

				List<Vector3> normals = null;
				List<int[]> normalFaces = null;
				XFileObject normalObject = mesh.Child("MeshNormals");
				if (normalObject != null)
				{
					Format |= VertexFormat.Normal;
					XFileObject.Reader n = new XFileObject.Reader(normalObject);
					normals = Enumerable.Range(0, n.Int()).Select(i => n.Vector3()).ToList();
					normalFaces = n.Faces();
				}

				int[] faceMaterials = new int[] { 0 };
				XFileObject list = mesh.Child("MeshMaterialList");
				if (list != null)
				{
					XFileObject.Reader m = new XFileObject.Reader(list);
					m.Int();
					faceMaterials = Enumerable.Range(0, m.Int()).Select(i => m.Int()).ToArray();
					Materials.AddRange(list.Children.Where(c => c.Is("Material")).Select(ReadMaterial));
				}
				else
				{
					ExtendedMaterial white = new ExtendedMaterial();
					white.MaterialD3D.Diffuse = new Color4(1f, 1f, 1f, 1f);
					Materials.Add(white);
				}

				// The vertex in place of each file vertex with each normal index, and the file vertex
				// each vertex stands for.
				List<int> normalOf = Enumerable.Repeat(-1, count).ToList();
				List<int> origin = Enumerable.Range(0, count).ToList();
				Dictionary<Tuple<int, int>, int> split = new Dictionary<Tuple<int, int>, int>();
				for (int f = 0; f < faces.Count; f++)
				{
					for (int k = 1; k + 1 < faces[f].Length; k++)
					{
						foreach (int c in new int[] { 0, k, k + 1 })
						{
							int v = faces[f][c];
							if (normals != null)
							{
								int n = normalFaces[f][c];
								Tuple<int, int> key = Tuple.Create(v, n);
								if (normalOf[v] == -1 || normalOf[v] == n)
								{
									normalOf[v] = n;
								}
								else if (split.ContainsKey(key))
								{
									v = split[key];
								}
								else
								{
									split[key] = Positions.Count;
									Positions.Add(Positions[v]);
									TexCoords.Add(TexCoords[v]);
									Normals.Add(Vector3.Zero);
									origin.Add(v);
									v = Positions.Count - 1;
								}
								Normals[v] = normals[n];
							}
							Indices.Add(v);
						}
						Attributes.Add(faceMaterials[Math.Min(f, faceMaterials.Length - 1)]);
					}
				}

				foreach (XFileObject skin in mesh.Children.Where(c => c.Is("SkinWeights")))
				{
					XFileObject.Reader s = new XFileObject.Reader(skin);
					BoneNames.Add(s.String());
					int n = s.Int();
					int[] vertices = Enumerable.Range(0, n).Select(i => s.Int()).ToArray();
					Dictionary<int, float> weightOf = new Dictionary<int, float>();
					for (int i = 0; i < n; i++)
					{
						weightOf[vertices[i]] = s.Float();
					}
					int[] mine = Enumerable.Range(0, Positions.Count).Where(v => weightOf.ContainsKey(origin[v])).ToArray();
					BoneVertices.Add(mine);
					BoneWeights.Add(mine.Select(v => weightOf[origin[v]]).ToArray());
				}
			}

			static ExtendedMaterial ReadMaterial(XFileObject material)
			{
				XFileObject.Reader r = new XFileObject.Reader(material);
				ExtendedMaterial m = new ExtendedMaterial();
				float red = r.Float(), green = r.Float(), blue = r.Float();
				m.MaterialD3D.Diffuse = new Color4(r.Float(), red, green, blue);
				m.MaterialD3D.Power = r.Float();
				m.MaterialD3D.Specular = new Color4(r.Float(), r.Float(), r.Float());
				m.MaterialD3D.Emissive = new Color4(r.Float(), r.Float(), r.Float());
				XFileObject texture = material.Child("TextureFilename");
				if (texture != null)
				{
					m.TextureFileName = new XFileObject.Reader(texture).String();
				}
				return m;
			}

			/// <summary>
			/// Adds another mesh's vertices moved by transform, its faces, materials and bones.
			/// </summary>
			public void Append(XFileMesh other, Matrix transform)
			{
				int first = Positions.Count;
				Format |= other.Format;
				Positions.AddRange(other.Positions.Select(v => Vector3.TransformCoordinate(v, transform)));
				Normals.AddRange(other.Normals.Select(v => Vector3.Normalize(Vector3.TransformNormal(v, transform))));
				TexCoords.AddRange(other.TexCoords);
				Indices.AddRange(other.Indices.Select(i => i + first));
				Attributes.AddRange(other.Attributes.Select(a => a + Materials.Count));
				Materials.AddRange(other.Materials);
				BoneNames.AddRange(other.BoneNames);
				BoneVertices.AddRange(other.BoneVertices.Select(b => b.Select(v => v + first).ToArray()));
				BoneWeights.AddRange(other.BoneWeights);
			}

			/// <summary>
			/// Adds the meshes of a frame and of the frames in it, each moved by the matrices of the
			/// frames it stands in.
			/// </summary>
			public void AppendFrame(XFileObject frame, Matrix parent)
			{
				Matrix world = frame.FrameMatrix() * parent;
				foreach (XFileObject c in frame.Children)
				{
					if (c.Is("Mesh"))
					{
						Append(new XFileMesh(c), world);
					}
					else if (c.Is("Frame"))
					{
						AppendFrame(c, world);
					}
				}
			}

			public static Frame ToFrame(XFileObject o, Device device, MeshFlags options, IAllocateHierarchy allocator)
			{
				Frame frame = allocator.CreateFrame(o.Name);
				frame.TransformationMatrix = o.FrameMatrix();
				XFileMesh mesh = null;
				string meshName = null;
				Frame last = null;
				foreach (XFileObject c in o.Children)
				{
					if (c.Is("Frame"))
					{
						Frame child = ToFrame(c, device, options, allocator);
						if (last == null)
						{
							frame.FirstChild = child;
						}
						else
						{
							last.Sibling = child;
						}
						last = child;
					}
					else if (c.Is("Mesh"))
					{
						if (mesh == null)
						{
							mesh = new XFileMesh();
							meshName = c.Name;
						}
						mesh.Append(new XFileMesh(c), Matrix.Identity);
					}
				}
				if (mesh != null)
				{
					SkinInfo skin = mesh.BoneNames.Count == 0 ? null : new SkinInfo(mesh.BoneNames.ToArray(), mesh.BoneVertices.ToArray(), mesh.BoneWeights.ToArray());
					frame.MeshContainer = allocator.CreateMeshContainer(meshName, new MeshData(mesh.ToMesh(device, options)), mesh.Materials.ToArray(), skin);
				}
				return frame;
			}

			public Mesh ToMesh(Device device, MeshFlags options)
			{
				Mesh m = new Mesh(device, Attributes.Count, Positions.Count, options | (Positions.Count > 65535 ? MeshFlags.Use32Bit : 0), Format);
				m.WritePart(VertexFormat.Position, Positions.ToArray());
				if ((Format & VertexFormat.Normal) != 0)
				{
					m.WritePart(VertexFormat.Normal, Normals.ToArray());
				}
				if ((Format & VertexFormat.Texture1) != 0)
				{
					m.WritePart(VertexFormat.Texture1, TexCoords.ToArray());
				}
				m.WriteIndices(Indices.ToArray());
				m.LockAttributeBuffer(LockFlags.None).WriteRange(Attributes.ToArray());
				m.SetMaterials(Materials.ToArray());
				return m;
			}
		}
	}
}
