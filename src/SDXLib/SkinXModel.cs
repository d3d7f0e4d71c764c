/*
 * Loads an X file as a frame hierarchy and, when any frame holds a skinned mesh container, merges
 * all skinned meshes into the single mesh of the base XModel and records per-bone vertex weights
 * and a parent/child bone list. LoadXFile drives the flow: it fills FrameList through EnumFrame,
 * collects skinned containers with GetMeshContainers, and has CreateFromMeshContainers build the
 * merged vertex, index, attribute and material data while GetBoneWeightData fills BoneWeightList.
 * CreateBoneFrameList then mirrors the frame tree in WinForms TreeNodes and walks it to find the
 * frames that top the bones. If no skinned container is found, loading falls back to the plain
 * base-class loader.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SlimDX;

using SlimDX.Direct3D9;
using System.Windows.Forms;

namespace SDXLib
{
	public class SkinXModel : XModel
	{
		/// <summary>
		/// Filled by LoadXFile in depth-first order, where a frame's child comes before its
		/// sibling; GetMeshContainers and GetBoneWeightData search this list, so it must be filled
		/// before either runs.
		/// </summary>
		public List<Frame> FrameList = new List<Frame>();
		public Frame TopFrame { get { return m_frame; } }

		public enum ModelModeType { None, SkinX, NormalX };
		/// <summary>
		/// Stays None when loading fails, becomes SkinX when the merged skinned mesh is built, and
		/// NormalX when the base loader is used.
		/// </summary>
		public ModelModeType ModelMode;

		/// <summary>
		/// Root of the hierarchy returned by LoadHierarchyFromX; TopFrame exposes it.
		/// </summary>
		public Frame m_frame;

		//メッシュコンテナ
		public List<ExtMeshContainer> ExtMeshList;


		/// <summary>
		/// SkinXModelを生成する際の初期化（OTAccessDevice用）
		/// </summary>
        /// <param name="d3dDevice">3Dデバイス</param>
		public SkinXModel(Device d3dDevice)
			: base(d3dDevice)
		{
		}

		/// <summary>
		/// xファイルの読み込み
		/// </summary>
        /// <param name="path">xファイルパス</param>
		/// <returns>正しく読み込めたらtrue</returns>
		public bool LoadXFile(string path)
		{
			// There is no try block here, so exceptions from the hierarchy load or the merge reach
			// the caller instead of returning false.
			bool ret = false;
			AnimationController animCtrl = null;
			// GetMeshContainers casts each container to ExtMeshContainer, which depends on this
			// allocator producing the containers.
			ExtAllocateHierarchy eah = new ExtAllocateHierarchy();
			// Loading the hierarchy runs before the mode check; FrameList is cleared first, so
			// a second load on the same object starts from the new frames only.
			m_frame = Frame.LoadHierarchyFromX(m_d3d, path, MeshFlags.Managed, eah, null, out animCtrl);
			FrameList.Clear();

			//Frame一覧を作る
			this.EnumFrame(m_frame, FrameList);

			//メッシュコンテナの取得
			ExtMeshList = GetMeshContainers();
			ModelMode = ModelModeType.None;
			// The skinned path runs only when at least one frame has a mesh container with
			// SkinInfo; otherwise the base loader is tried.
			if (ExtMeshList.Count > 0)
			{
				if (CreateFromMeshContainers(path))
				{
					//ボーン
					BoneFrameList = CreateBoneFrameList(BoneWeightList, m_frame);
					// Enable is the flag the base Draw methods check before drawing.
					Enable = true;
					ModelMode = ModelModeType.SkinX;
					ret = true;
				}
			}
			else if (base.LoadXFile(path))
			{
				//親の通常読み込みも通らなかったら無理
				ModelMode = ModelModeType.NormalX;
				ret = true;
			}

			return ret;
		}

		/// <summary>
		/// 最上位フレームから再帰してフレームを列挙
		/// </summary>
		public void EnumFrame(Frame f, List<Frame> frameList)
		{
			// The Contains check keeps a frame from being listed twice. For root A whose child B
			// has sibling C, the order is A, B, C.
			if (!frameList.Contains(f))
				frameList.Add(f);

			if (f.FirstChild != null)
				EnumFrame(f.FirstChild, frameList);
			if (f.Sibling != null)
				EnumFrame(f.Sibling, frameList);
		}

		/// <summary>
		/// スキン情報を持つメッシュコンテナをリストにして返す
		/// </summary>
		public List<ExtMeshContainer> GetMeshContainers()
		{
			// Frames with no mesh container or with an unskinned one are skipped.
			List<ExtMeshContainer> extMeshList = new List<ExtMeshContainer>();

			int numFrame = FrameList.Count;
			for (int i = 0; i < numFrame; i++)
			{
				if (FrameList[i].MeshContainer != null &&
					FrameList[i].MeshContainer.SkinInfo != null)
				{
					extMeshList.Add((ExtMeshContainer)FrameList[i].MeshContainer);
				}
			}
			return extMeshList;
		}

		/// <summary>
		/// メッシュコンテナから移植したメッシュの生成
		/// </summary>
		public bool CreateFromMeshContainers(string xfilePath)
		{
			int numMeshes = ExtMeshList.Count;
			if (numMeshes <= 0)
				return false;

			List<CustomVertex.PositionNormalTextured> vertexList = new List<CustomVertex.PositionNormalTextured>();
			List<int> indexList = new List<int>();
			List<int> attributeList = new List<int>();
			List<Material> materialList = new List<Material>();
			List<string> texPathList = new List<string>();
			int vertexMax = 0;
			int attributebase = 0;

			DataStream ds = null;

			BoneWeightList = new List<BoneWeight>();

			for (int i = 0; i < numMeshes; i++)
			{
				Mesh m = ExtMeshList[i].MeshData.Mesh;
				VertexFormat vf = m.VertexBuffer.Description.FVF;
				// Cloning to PositionNormalTextured gives every mesh the same vertex layout and
				// stride, so the reads below and the merged buffer agree.
				if (vf != CustomVertex.PositionNormalTextured.Format)
					m = m.Clone(m_d3d, MeshFlags.Managed, CustomVertex.PositionNormalTextured.Format);

				//頂点バッファのロック
				int nums = m.VertexCount;
				int unitSize = CustomVertex.PositionNormalTextured.StrideSize;
				int vbSize = nums * unitSize;
				ds = m.VertexBuffer.Lock(0, vbSize, LockFlags.ReadOnly);

				var vert = ds.ReadRange<CustomVertex.PositionNormalTextured>(nums);
				for (int j = 0; j < vert.Length; j++)
					vertexList.Add(vert[j]);

				//頂点バッファのアンロック (これしないと2回目の実行時に失敗する）
				m.VertexBuffer.Unlock();

				//インデックスバッファのロック
				int stride = 2;
				bool b16 = true;
				// A mesh created with Use32Bit has 4-byte indices; otherwise they are read as
				// 16-bit.
				if ((m.CreationOptions & MeshFlags.Use32Bit) > 0)
				{
					stride = 4;
					b16 = false;
				}
				int numIndex = m.FaceCount * 3;
				int ibSize = numIndex * stride;
				ds = m.IndexBuffer.Lock(0, ibSize, LockFlags.ReadOnly);

				if (b16)
				{
					var index = ds.ReadRange<ushort>(numIndex);
					for (int j = 0; j < index.Length; j++)
						indexList.Add(index[j] + vertexMax);
				}
				else
				{
					var index = ds.ReadRange<int>(numIndex);
					for (int j = 0; j < index.Length; j++)
						indexList.Add(index[j] + vertexMax);
				}

				//インデックスバッファのアンロック (これしないと2回目の実行時に失敗する）
				m.IndexBuffer.Unlock();

				// Each bone combination adds FaceCount attribute entries, shifted by
				// attributebase; if the first mesh had 3 materials, attribute 1 of the second mesh
				// becomes 4.
				int numBoneCombos = ExtMeshList[i].BoneCombinations.Length;
				for (int j = 0; j < numBoneCombos; j++)
				{
					BoneCombination bc = ExtMeshList[i].BoneCombinations[j];
					int attributeid = attributebase + bc.AttributeId;
					int num = bc.FaceCount;
					for (int k = 0; k < num; k++)
						attributeList.Add(attributeid);
				}

				int numMaterials = ExtMeshList[i].Materials.Length;
				for (int j = 0; j < numMaterials; j++)
					materialList.Add(ExtMeshList[i].Materials[j]);
				attributebase += numMaterials;

				int numTex = ExtMeshList[i].TexturePath.Length;
				for (int j = 0; j < numTex; j++)
				{
					string texPath = ExtMeshList[i].TexturePath[j];
					if (texPath != null || texPath != "")
						texPathList.Add(texPath);
					else
						texPathList.Add(null);
				}

				// vertexMax is passed before it is advanced, so weight vertex indices point into
				// the merged vertex list.
				GetBoneWeightData(ExtMeshList[i].SkinInfo, vertexMax, BoneWeightList);

				vertexMax += vert.Length;
			}

			//メッシュ作って詰め込む
			if (m_mesh != null) m_mesh.Dispose();
			MeshFlags mf = MeshFlags.Managed;
            // A 16-bit index buffer can address at most 65536 vertices, so larger merges use
            // 32-bit indices; the index write below uses the same test so the data matches the
            // buffer format.
            if (vertexList.Count > 65535)
            {
                mf = mf | MeshFlags.Use32Bit;
            }
			// The face count is the merged index count divided by three.
			m_mesh = new Mesh(m_d3d, indexList.Count / 3, vertexList.Count, mf, CustomVertex.PositionNormalTextured.Format);
			ds = m_mesh.VertexBuffer.Lock(0, 0, LockFlags.None);
			ds.WriteRange<CustomVertex.PositionNormalTextured>(vertexList.ToArray());
			m_mesh.VertexBuffer.Unlock();
			ds = m_mesh.IndexBuffer.Lock(0, 0, LockFlags.None);
			if (vertexList.Count > 65535)
                ds.WriteRange<int>(indexList.ToArray());
			else
			{
				// Every index here is below the vertex count, which is at most 65535, so each
				// value fits in a ushort.
				ushort[] uindex = new ushort[indexList.Count];
				for (int i = 0; i < indexList.Count; i++)
					uindex[i] = (ushort)indexList[i];
				ds.WriteRange<ushort>(uindex);
			}
			m_mesh.IndexBuffer.Unlock();
			ds = m_mesh.LockAttributeBuffer(LockFlags.None);
			ds.WriteRange<int>(attributeList.ToArray());
			m_mesh.UnlockAttributeBuffer();

			//属性順をそろえておく
			m_mesh.OptimizeInPlace(MeshOptimizeFlags.AttributeSort | MeshOptimizeFlags.IgnoreVertices);

			m_materials = materialList.ToArray();
			m_texturesFileName = texPathList.ToArray();
			// LoadTextures resolves relative texture names against the directory of m_filePath, so
			// the path must be set before it runs.
			this.m_filePath = xfilePath;

			this.LoadTextures();

			return true;
		}

		/// <summary>
		/// 指定ノード以下にフレームのツリーを作る
		/// </summary>
		public void TreeEnum_Frame(Frame f, TreeNode node, Dictionary<TreeNode, Frame> rdFrame, Dictionary<Frame, TreeNode> rdNode)
		{
			TreeNode tn = null;
			// Nodes are keyed by the frame's hash code; when a node with that key already exists
			// under the parent node, it is reused instead of added again.
			string key = f.GetHashCode().ToString();

			if (!node.Nodes.ContainsKey(key))
			{
				// A frame without a name gets empty node text.
				string name = f.Name != null ? f.Name : "";
				tn = node.Nodes.Add(key, name);
				if (rdFrame != null)
					rdFrame.Add(tn, f);
				if (rdNode != null)
					rdNode.Add(f, tn);
			}
			else
				tn = node.Nodes[f.GetHashCode().ToString()];

			// Children go under the new node and siblings under the same parent node, so the
			// TreeNode tree mirrors the frame tree.
			if (f.FirstChild != null)
				TreeEnum_Frame(f.FirstChild, tn, rdFrame, rdNode);
			if (f.Sibling != null)
				TreeEnum_Frame(f.Sibling, node, rdFrame, rdNode);
		}

		/// <summary>
		/// 名前指定でフレームを探す
		/// </summary>
		public Frame FindFrameFromTree(TreeNode node, Dictionary<TreeNode, Frame> rdFrame, string frameName)
		{
			Frame ret = null;

			// Depth-first search: the node itself is checked first, then each child's text before
			// descending into it; the first match wins.
			if (node.Text == frameName)
			{
				ret = rdFrame[node];
				return ret;
			}

			int num = node.Nodes.Count;
			for (int i = 0; i < num; i++)
			{
				if (node.Nodes[i].Text == frameName)
				{
					ret = rdFrame[node.Nodes[i]];
					return ret;
				}
				ret = FindFrameFromTree(node.Nodes[i], rdFrame, frameName);
				if (ret != null)
					return ret;
			}

			return ret;
		}

		#region ボーン関連

		/// <summary>
		/// One entry per bone: the frame found by name and each influenced vertex as a merged-list
		/// index with its weight.
		/// </summary>
		public class BoneWeight
		{
			public Frame Bone;
			public struct WeightData
			{
				public int VertexIndex;
				public float Value;
			}
			public List<WeightData> WeightList = new List<WeightData>();
		}
		public List<BoneWeight> BoneWeightList;

		/// <summary>
		/// Parent/child pairs produced by CreateBoneFrameList; top entries have a null Parent.
		/// </summary>
		public List<BoneFrame> BoneFrameList;
		public class BoneFrame
		{
			public Frame Bone;
			public Frame Parent;
		}


		/// <summary>
		/// スキン情報から、フレームに関連付くスキン情報を作る
		/// </summary>
		/// <param name="si">SkinInfo</param>
		public void GetBoneWeightData(SkinInfo si, int vertexStart, List< BoneWeight> weightList)
		{
			int num = si.BoneCount;
			for (int i = 0; i < num; i++)
			{
				// An exception while reading one bone skips only that bone, and nothing is added
				// for it.
				try
				{
					int[] vertices;
					float[] weights;
					si.GetBoneInfluence(i, out vertices, out weights);

					//フレーム側の情報を作る
					BoneWeight bw = new BoneWeight();
					string boneName = si.GetBoneName(i);
					// The bone frame is matched by name in FrameList; Find yields null when no
					// frame has that name.
					bw.Bone = FrameList.Find(f => f.Name == boneName);

					//頂点の数だけ当てはめる
					int weightnum = Math.Min(vertices.Length, weights.Length);
					for (int vi = 0; vi < weightnum; vi++)
					{
						BoneWeight.WeightData wd = new BoneWeight.WeightData();
						wd.VertexIndex = vertexStart + vertices[vi];
						wd.Value = weights[vi];
						bw.WeightList.Add(wd);
					}

					weightList.Add(bw);
				}
				catch
				{
				}
			}
		}

	
		/// <summary>
		/// ボーンリストの作成
		/// </summary>
		public List<BoneFrame> CreateBoneFrameList(List<BoneWeight> weightList, Frame topFrame)
		{

			//ボーン用
			TreeNode tn = new TreeNode();
			// The unnamed tn is a root without a frame, so it has no entry in treeframe; topFrame
			// and its siblings hang under it.
			Dictionary<TreeNode, Frame> treeframe = new Dictionary<TreeNode, Frame>();
			Dictionary<Frame, TreeNode> frametree = new Dictionary<Frame, TreeNode>();
			TreeEnum_Frame(topFrame, tn, treeframe, frametree);

			//スキン情報からボーンリストを作る
			List<Frame> boneList = new List<Frame>();
			int num = weightList.Count;
			for (int i = 0; i < num; i++)
			{
				// Bones that appear in several weight entries are listed once.
				if( !boneList.Contains(weightList[i].Bone))
					boneList.Add(weightList[i].Bone);
			}

			//ボーンリストに対応したノードの作成
			num = boneList.Count;
			TreeNode[] nodeList = new TreeNode[num];
			for (int i = 0; i < num; i++)
			{
				nodeList[i] = frametree[boneList[i]];
			}

			//セットされているノードの中で一番浅い位置のノードを取得
			//そいつを中心に据えて移動用のツリーを作る
			int level_min = int.MaxValue;
			TreeNode basenode = null;
			num = nodeList.Length;
			for (int i = 0; i < num; i++)
			{
				// The shallowest bone node becomes the start of the upward search; on a tie, the
				// first one found is kept.
				if (nodeList[i].Level < level_min)
				{
					level_min = nodeList[i].Level;
					basenode = nodeList[i];
				}
			}

			//セットされているノードのいずれの上層ノードにもなっているノードの中で一番浅い位置にあるノードを探す
			List<TreeNode> enumNodeList = new List<TreeNode>();
			TreeNode top = basenode; //一番上のノード
			// Climbs from basenode until a node's subtree holds every bone node. With bones under
			// siblings B and C of parent A, B's subtree lacks C, so the walk moves to A, which is
			// kept.
			while (top != null)
			{
				List<TreeNode> subNodeList = new List<TreeNode>();
				EnumSubNodes(top, subNodeList);

				//ノードリストの内容が指定ノードに入っているか
				bool bsw = true;
				for (int i = 0; i < nodeList.Length; i++)
				{
					if (!subNodeList.Contains(nodeList[i]))
					{
						bsw = false;
						break;
					}
				}
				if (bsw)
				{
					//指定ノードの全下層にあった
					enumNodeList.Add(top);
					break;
				}

				top = top.Parent;
			}

			//何故か一番上まで接続されている場合と、
			//ツリーの中で同じ最小レベルのノードの集合が対象の場合は、
			//もう一回ノードを列挙して最小レベルのノードを集める
			if (top == null || top == tn)
			{
				enumNodeList.Remove(tn);
				num = nodeList.Length;
				for (int i = 0; i < num; i++)
				{
					if (nodeList[i].Level == level_min)
						enumNodeList.Add(nodeList[i]);
				}
			}

			//フレームリストの作成
			List<BoneFrame> frameList = new List<BoneFrame>();
			num = enumNodeList.Count;
			for (int i = 0; i < num; i++)
			{
				// Each top gets a null Parent, and SetBoneFrameList then adds every descendant
				// node, including frames that carry no weights.
				BoneFrame topbone = new BoneFrame();
				topbone.Parent = null;
				topbone.Bone = treeframe[enumNodeList[i]];
				frameList.Add(topbone);
				SetBoneFrameList(enumNodeList[i], treeframe, frameList);
			}

			return frameList;
		}


		/// <summary>
		/// Pre-order walk that records each child frame with its parent frame, using the
		/// node-to-frame map built by TreeEnum_Frame.
		/// </summary>
		public void SetBoneFrameList(TreeNode node, Dictionary<TreeNode, Frame> rdFrame , List<BoneFrame> boneList)
		{
			int num = node.Nodes.Count;
			for (int i = 0; i < num; i++)
			{
				BoneFrame bs = new BoneFrame();
				bs.Parent = rdFrame[node];
				bs.Bone = rdFrame[node.Nodes[i]];
				boneList.Add(bs);
				SetBoneFrameList(node.Nodes[i], rdFrame, boneList);
			}
		}

		/// <summary>
		/// Collects the node and all its descendants; CreateBoneFrameList uses the result to test
		/// whether a subtree contains every bone node.
		/// </summary>
		public void EnumSubNodes(TreeNode node, List<TreeNode> nodeList)
		{
			if (!nodeList.Contains(node))
				nodeList.Add(node);

			int num = node.Nodes.Count;
			for (int i = 0; i < num; i++)
				EnumSubNodes(node.Nodes[i], nodeList);
		}

		#endregion
	}
}
