using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SlimDX;

namespace PMDEditor
{
	/// <summary>
	/// PMXモデル (PMX 2.0). Cross references are list indices (see PmxObjectIndexManager). The
	/// faces are FaceList, three vertex indices a triangle, each material owning the next
	/// FaceCount of them; CreateMaterialFace lays them out per material as PmxFace objects and
	/// NormalizeFace writes those back. NodeList holds the two system frames RootNode and ExpNode.
	/// </summary>
	public class Pmx : IPmxObjectKey, IPmxStreamIO
	{
		PmxObject IPmxObjectKey.ObjectKey { get { return PmxObject.Pmx; } }

		public const string RootNodeName = "Root";
		public const string ExpNodeName = "表情";

		public PmxHeader Header;
		public PmxModelInfo ModelInfo;
		public List<PmxVertex> VertexList;
		public List<int> FaceList;
		public List<PmxMaterial> MaterialList;
		public List<PmxBone> BoneList;
		public List<PmxMorph> MorphList;
		public List<PmxNode> NodeList;
		public List<PmxBody> BodyList;
		public List<PmxJoint> JointList;
		public PmxNode RootNode;
		public PmxNode ExpNode;
		public string FilePath;

		/// <summary>
		/// The index tables of the edit that EditWithRefIndex is running; null outside it.
		/// </summary>
		public PmxObjectIndexManager ObjectIndexManager { get; set; }

		public Pmx()
		{
			this.Header = new PmxHeader(2.0f);
			this.ModelInfo = new PmxModelInfo();
			this.VertexList = new List<PmxVertex>();
			this.FaceList = new List<int>();
			this.MaterialList = new List<PmxMaterial>();
			this.BoneList = new List<PmxBone>();
			this.MorphList = new List<PmxMorph>();
			this.NodeList = new List<PmxNode>();
			this.BodyList = new List<PmxBody>();
			this.JointList = new List<PmxJoint>();
			this.FilePath = "";
			this.InitializeSystemNode();
		}

		/// <summary>
		/// Deep copy (see FromPmx).
		/// </summary>
		public Pmx(Pmx pmx)
			: this()
		{
			this.FromPmx(pmx);
		}

		/// <summary>
		/// Empties the model: default header and model info, empty lists but for the two new
		/// system frames.
		/// </summary>
		public void Clear()
		{
			this.Header.FromHeader(new PmxHeader(2.0f));
			this.ModelInfo.FromModelInfo(new PmxModelInfo());
			this.VertexList.Clear();
			this.FaceList.Clear();
			this.MaterialList.Clear();
			this.BoneList.Clear();
			this.MorphList.Clear();
			this.NodeList.Clear();
			this.BodyList.Clear();
			this.JointList.Clear();
			this.InitializeSystemNode();
		}

		/// <summary>
		/// A new model: empty but for the center bone, which the root frame holds.
		/// </summary>
		public void Initialize()
		{
			this.Clear();
			this.InitializeBone();
			this.RootNode.ElementList.Add(new PmxNode.NodeElement { ElementType = PmxNode.ElementType.Bone, Index = 0 });
		}

		public void InitializeBone()
		{
			this.BoneList.Clear();
			var bone = new PmxBone();
			bone.Name = "センター";
			bone.NameE = "center";
			bone.SetFlag(PmxBone.BoneFlags.Translation, true);
			this.BoneList.Add(bone);
		}

		/// <summary>
		/// Makes new Root and 表情 frames and puts them first in NodeList.
		/// </summary>
		public void InitializeSystemNode()
		{
			this.RootNode = new PmxNode { Name = RootNodeName, NameE = "Root", SystemNode = true };
			this.ExpNode = new PmxNode { Name = ExpNodeName, NameE = "Exp", SystemNode = true };
			this.NodeList.Insert(0, this.RootNode);
			this.NodeList.Insert(1, this.ExpNode);
		}

		/// <summary>
		/// Finds the system frames in NodeList again by their names (a text import brings them in
		/// as plain frames) and marks them; a frame that is missing leaves its field null.
		/// </summary>
		public void UpdateSystemNode()
		{
			this.RootNode = this.NodeList.FirstOrDefault(n => n.Name == RootNodeName);
			this.ExpNode = this.NodeList.FirstOrDefault(n => n.Name == ExpNodeName);
			if (this.RootNode != null) this.RootNode.SystemNode = true;
			if (this.ExpNode != null) this.ExpNode.SystemNode = true;
		}

		/// <summary>
		/// Makes this model a deep copy of pmx, keeping this object and its lists.
		/// </summary>
		public void FromPmx(Pmx pmx)
		{
			this.Header = pmx.Header.Clone();
			this.ModelInfo = pmx.ModelInfo.Clone();
			CopyList(this.VertexList, pmx.VertexList, x => x.Clone());
			CopyList(this.FaceList, pmx.FaceList, x => x);
			CopyList(this.MaterialList, pmx.MaterialList, x => x.Clone());
			CopyList(this.BoneList, pmx.BoneList, x => x.Clone());
			CopyList(this.MorphList, pmx.MorphList, x => x.Clone());
			CopyList(this.NodeList, pmx.NodeList, x => x.Clone());
			CopyList(this.BodyList, pmx.BodyList, x => x.Clone());
			CopyList(this.JointList, pmx.JointList, x => x.Clone());
			int i = pmx.NodeList.IndexOf(pmx.RootNode);
			this.RootNode = i >= 0 ? this.NodeList[i] : (pmx.RootNode == null ? null : pmx.RootNode.Clone());
			i = pmx.NodeList.IndexOf(pmx.ExpNode);
			this.ExpNode = i >= 0 ? this.NodeList[i] : (pmx.ExpNode == null ? null : pmx.ExpNode.Clone());
			this.FilePath = pmx.FilePath;
		}

		static void CopyList<T>(List<T> dst, List<T> src, Func<T, T> copy)
		{
			dst.Clear();
			dst.AddRange(src.Select(copy));
		}

		#region 面

		/// <summary>
		/// Fills each material's FaceList with its triangles from FaceList.
		/// </summary>
		public void CreateMaterialFace()
		{
			int n = 0;
			foreach (var m in this.MaterialList)
			{
				m.FaceList.Clear();
				for (int i = 0; i < m.FaceCount / 3 && n + 3 <= this.FaceList.Count; i++, n += 3)
				{
					var f = new PmxFace();
					f.V0 = this.VertexList[this.FaceList[n]];
					f.V1 = this.VertexList[this.FaceList[n + 1]];
					f.V2 = this.VertexList[this.FaceList[n + 2]];
					m.FaceList.Add(f);
				}
			}
		}

		public void ClearMaterialFace()
		{
			foreach (var m in this.MaterialList)
				m.FaceList.Clear();
		}

		/// <summary>
		/// Rebuilds FaceList and each FaceCount from the materials' FaceList. A face with a vertex
		/// that is no longer in the model (not in vertexTable, which defaults to the current
		/// VertexList) is dropped.
		/// </summary>
		public void NormalizeFace(Dictionary<PmxVertex, int> vertexTable = null)
		{
			if (vertexTable == null)
			{
				var om = new PmxObjectIndexManager();
				om.CreateTable_IxToRef(this, PmxObjectIndexManager.ObjectType.Vertex);
				vertexTable = om.VertexIxTable;
			}
			this.FaceList.Clear();
			foreach (var m in this.MaterialList)
			{
				int n = this.FaceList.Count;
				foreach (var f in m.FaceList)
				{
					if (f.V0 == null || f.V1 == null || f.V2 == null) continue;
					if (!vertexTable.ContainsKey(f.V0) || !vertexTable.ContainsKey(f.V1) || !vertexTable.ContainsKey(f.V2)) continue;
					this.FaceList.Add(vertexTable[f.V0]);
					this.FaceList.Add(vertexTable[f.V1]);
					this.FaceList.Add(vertexTable[f.V2]);
				}
				m.FaceCount = this.FaceList.Count - n;
			}
		}

		#endregion

		#region 参照

		/// <summary>
		/// Sets the Ref fields of the given kind from the stored indices.
		/// </summary>
		public void UpdateRef(PmxObjectIndexManager.ObjectType type)
		{
			PmxObjectIndexManager.UpdateObjectRef(this, type);
		}

		/// <summary>
		/// After the lists changed, sets every stored index from the Ref fields (set before by
		/// UpdateRef), and drops the vertex and UV morph offsets whose vertex is gone; with face,
		/// FaceList is rebuilt from the materials' FaceList too.
		/// </summary>
		public void NormalizeFromRef(bool face)
		{
			var om = new PmxObjectIndexManager();
			om.CreateTable_IxToRef(this);
			om.UpdateIndex(this);
			foreach (var morph in this.MorphList)
				if (morph.IsVertex || morph.IsUV) morph.OffsetList.RemoveAll(o => o.Index < 0);
			if (face) this.NormalizeFace(om.VertexIxTable);
		}

		/// <summary>
		/// Runs edit with the references of the given kind set from the indices, and afterwards
		/// sets the indices from the references, so indices follow the objects edit moves or
		/// removes (a removed one becomes -1). Inside, ObjectIndexManager holds the tables of the
		/// model as it was before.
		/// </summary>
		public void EditWithRefIndex(Action<Pmx> edit, PmxObjectIndexManager.ObjectType type)
		{
			var om = new PmxObjectIndexManager(this, type);
			this.ObjectIndexManager = om;
			edit(this);
			this.ObjectIndexManager = null;
			om.CreateTable_IxToRef(this, type);
			om.UpdateIndex(this, type);
		}

		#endregion

		/// <summary>
		/// The positions of the vertices that carry weight on the bone.
		/// </summary>
		public List<Vector3> GetLinkedVertexPosition(int bone)
		{
			return this.VertexList.Where(v => v.Weight.Any(w => w.Bone == bone && w.Value > 0f)).Select(v => v.Position).ToList();
		}

		#region IK

		public void UpdateBoneIKKind()
		{
			UpdateBoneIKKind(this.BoneList);
		}

		/// <summary>
		/// Sets each bone's IKKind: IK for IK bones, else Link for a bone in some IK's chain, else
		/// Target for an IK's target, else None.
		/// </summary>
		public static void UpdateBoneIKKind(List<PmxBone> boneList)
		{
			foreach (var b in boneList)
				b.IKKind = PmxBone.IKKindType.None;
			Action<int, PmxBone.IKKindType> set = (i, k) => { if (PmdProc.IsInRange(boneList, i)) boneList[i].IKKind = k; };
			foreach (var b in boneList.Where(x => x.GetFlag(PmxBone.BoneFlags.IK)))
			{
				set(b.IK.Target, PmxBone.IKKindType.Target);
				foreach (var link in b.IK.LinkList)
					set(link.Bone, PmxBone.IKKindType.Link);
			}
			foreach (var b in boneList.Where(x => x.GetFlag(PmxBone.BoneFlags.IK)))
				b.IKKind = PmxBone.IKKindType.IK;
		}

		#endregion

		#region ファイル入出力

		public void FromFile(string path)
		{
			using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				this.FromStreamEx(fs);
			}
			this.FilePath = path;
		}

		public void ToFile(string path)
		{
			using (var fs = new FileStream(path, FileMode.Create))
			{
				this.ToStreamEx(fs);
			}
			this.FilePath = path;
		}

		static void ReadList<T>(Stream s, List<T> list, Func<T> read)
		{
			int n = MMD_Pmd.ReadElementCountEx(s);
			list.Clear();
			list.Capacity = n;
			for (int i = 0; i < n; i++)
				list.Add(read());
		}

		static void WriteList<T>(Stream s, List<T> list, Action<T> write)
		{
			PmxStreamHelper.WriteElement_Int32(s, list.Count, 4, true);
			foreach (var x in list)
				write(x);
		}

		/// <summary>
		/// Reads a PMX 2.0 file; f is not used. Data of a later version that this model cannot
		/// hold throws, soft bodies after the joints are not read; the model then counts as 2.0.
		/// </summary>
		public void FromStreamEx(Stream s, PmxElementFormat f = null)
		{
			var header = new PmxHeader(2.0f);
			header.FromStreamEx(s);
			f = header.ElementFormat;
			var info = new PmxModelInfo();
			info.FromStreamEx(s, f);

			var vertexList = new List<PmxVertex>();
			ReadList(s, vertexList, () => { var x = new PmxVertex(); x.FromStreamEx(s, f); return x; });
			var faceList = new List<int>();
			ReadList(s, faceList, () => PmxStreamHelper.ReadElement_Int32(s, f.VertexSize, false));
			var tex = new List<string>();
			ReadList(s, tex, () => PmxStreamHelper.ReadString(s, f));
			var materialList = new List<PmxMaterial>();
			ReadList(s, materialList, () => { var x = new PmxMaterial(); x.FromStreamEx(s, f, tex); return x; });
			var boneList = new List<PmxBone>();
			ReadList(s, boneList, () => { var x = new PmxBone(); x.FromStreamEx(s, f); return x; });
			var morphList = new List<PmxMorph>();
			ReadList(s, morphList, () => { var x = new PmxMorph(); x.FromStreamEx(s, f); return x; });
			var nodeList = new List<PmxNode>();
			ReadList(s, nodeList, () => { var x = new PmxNode(); x.FromStreamEx(s, f); return x; });
			var bodyList = new List<PmxBody>();
			ReadList(s, bodyList, () => { var x = new PmxBody(); x.FromStreamEx(s, f); return x; });
			var jointList = new List<PmxJoint>();
			ReadList(s, jointList, () => { var x = new PmxJoint(); x.FromStreamEx(s, f); return x; });

			// The model changes only once the whole file has been read.
			this.Header = header;
			this.Header.Ver = 2.0f;
			this.ModelInfo = info;
			CopyList(this.VertexList, vertexList, x => x);
			CopyList(this.FaceList, faceList, x => x);
			CopyList(this.MaterialList, materialList, x => x);
			CopyList(this.BoneList, boneList, x => x);
			CopyList(this.MorphList, morphList, x => x);
			CopyList(this.NodeList, nodeList, x => x);
			CopyList(this.BodyList, bodyList, x => x);
			CopyList(this.JointList, jointList, x => x);
			var systemNodes = nodeList.Where(n => n.SystemNode).ToList();
			this.RootNode = systemNodes.Count > 0 ? systemNodes[0] : null;
			this.ExpNode = systemNodes.Count > 1 ? systemNodes[1] : null;
			this.UpdateBoneIKKind();
		}

		/// <summary>
		/// Writes a PMX 2.0 file. With f null the header's text encoding and extra UV count are
		/// used with the smallest index widths that fit the model; else f as given. The texture
		/// table is made from the materials' file names.
		/// </summary>
		public void ToStreamEx(Stream s, PmxElementFormat f = null)
		{
			var tex = new List<string>();
			foreach (var m in this.MaterialList)
			{
				tex.Add(m.Tex);
				tex.Add(m.Sphere);
				if (!PMDSystemToon.IsSystemToon(m.Toon)) tex.Add(m.Toon);
			}
			tex = tex.Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList();
			var texTable = PmdProc.ListToTable(tex);
			if (f == null)
			{
				f = new PmxElementFormat(this.Header.ElementFormat);
				f.SetIndexSize(this.VertexList.Count, tex.Count, this.MaterialList.Count,
					this.BoneList.Count, this.MorphList.Count, this.BodyList.Count);
			}

			this.Header.ToStreamEx(s, f);
			this.ModelInfo.ToStreamEx(s, f);
			WriteList(s, this.VertexList, x => x.ToStreamEx(s, f));
			WriteList(s, this.FaceList, x => PmxStreamHelper.WriteElement_Int32(s, x, f.VertexSize, false));
			WriteList(s, tex, x => PmxStreamHelper.WriteString(s, x, f));
			WriteList(s, this.MaterialList, x => x.ToStreamEx(s, f, texTable));
			WriteList(s, this.BoneList, x => x.ToStreamEx(s, f));
			WriteList(s, this.MorphList, x => x.ToStreamEx(s, f));
			WriteList(s, this.NodeList, x => x.ToStreamEx(s, f));
			WriteList(s, this.BodyList, x => x.ToStreamEx(s, f));
			WriteList(s, this.JointList, x => x.ToStreamEx(s, f));
		}

		#endregion
	}
}
