/*
 * Keeps a model in two forms: the base Pmx index lists, and lists of interface objects (PXVertex,
 * PXBone and so on) that point at each other directly. UpdateFromBase fills the object lists from
 * the base lists, and ConvertToBase writes edited objects back. The way back needs the
 * object-to-index tables that CreateRefIndexTable builds, and Normalize uses those same tables to
 * drop references to objects that are no longer in the lists. The copy constructor uses the
 * source's tables to point the cloned objects at one another. Any add, remove or reorder in the
 * object lists needs a fresh CreateRefIndexTable before those tables are used again.
 */
using System.Collections.Generic;
using System.Linq;
using PEPlugin.Pmx;

namespace PEPlugin.Pmx
{
    using PMDEditor;

    /// <summary>
    /// List系拡張Pmx
    /// </summary>
    public class PXPmx : Pmx, IPXPmx, System.ICloneable
    {
        /// <summary>
        /// Reference tables that map each vertex, material, bone, morph and body object to a
        /// number, which the code uses as its index in the matching PX list. They are null until
        /// CreateRefIndexTable runs, except in the copy constructor, where they are first set to
        /// the source's dictionaries.
        /// </summary>
        public Dictionary<IPXVertex, int> m_vxTable;
        public Dictionary<IPXMaterial, int> m_mtxTable;
        public Dictionary<IPXBone, int> m_bxTable;
        public Dictionary<IPXMorph, int> m_mxTable;
        public Dictionary<IPXBody, int> m_bdxTable;


        /// <summary>
        /// Creates an empty model: each object list is empty, the system nodes are new blank nodes,
        /// and the reference tables stay null until CreateRefIndexTable is called.
        /// </summary>
        public PXPmx()
            : base()
        {
            PXVertex = new List<IPXVertex>();
            PXMaterial = new List<IPXMaterial>();
            PXBone = new List<IPXBone>();
            PXMorph = new List<IPXMorph>();

            PXRootNode = new PXNode();
            PXExpressionNode = new PXNode();
            PXNode = new List<IPXNode>();
            PXBody = new List<IPXBody>();
            PXJoint = new List<IPXJoint>();

            // The primitive builder gets this model, so shapes it builds can go into these lists.
            Primitive = new PXPrimitiveBuilder(this);
        }

        /// <summary>
        /// Wraps an existing base model. The lists must be created before UpdateFromBase, because
        /// it calls Clear and sets Capacity on each one.
        /// </summary>
        public PXPmx(Pmx pmx)
            : base(pmx)
        {
            PXVertex = new List<IPXVertex>();
            PXMaterial = new List<IPXMaterial>();
            PXBone = new List<IPXBone>();
            PXMorph = new List<IPXMorph>();

            PXRootNode = new PXNode();
            PXExpressionNode = new PXNode();
            PXNode = new List<IPXNode>();
            PXBody = new List<IPXBody>();
            PXJoint = new List<IPXJoint>();
            UpdateFromBase();
        }

        /// <summary>
        /// Deep copy: every list is cloned, then each cross-reference is redirected from a source
        /// object to the clone at the same index.
        /// </summary>
        public PXPmx(PXPmx pmx)
            : base((Pmx)pmx)
        {
            // テーブル
            pmx.CreateRefIndexTable();
            // These are the source's own dictionary instances, keyed by source objects. They are
            // valid for the remap below, but the copy needs its own CreateRefIndexTable before it
            // converts or normalizes.
            m_vxTable = pmx.m_vxTable; m_mtxTable = pmx.m_mtxTable; m_bxTable = pmx.m_bxTable;
            m_mxTable = pmx.m_mxTable; m_bdxTable = pmx.m_bdxTable;

            PXHeader = pmx.PXHeader.Clone();
            PXModelInfo = pmx.PXModelInfo.Clone();
            PXVertex = PmdProc.CloneList<IPXVertex>(pmx.PXVertex);
            PXMaterial = PmdProc.CloneList<IPXMaterial>(pmx.PXMaterial);
            PXBone = PmdProc.CloneList<IPXBone>(pmx.PXBone);
            PXMorph = PmdProc.CloneList<IPXMorph>(pmx.PXMorph);
            PXRootNode = pmx.PXRootNode.Clone();
            PXExpressionNode = pmx.PXExpressionNode.Clone();
            PXNode = PmdProc.CloneList<IPXNode>(pmx.PXNode);
            PXBody = PmdProc.CloneList<IPXBody>(pmx.PXBody);
            PXJoint = PmdProc.CloneList<IPXJoint>(pmx.PXJoint);

            // 頂点
            for (int i = 0; i < PXVertex.Count; i++)
            {
                // A weight bone that is a key in the source bone table is replaced by the clone at
                // the same index. For example, if Bone1 maps to 7, it becomes PXBone[7] of this
                // copy. A null or unknown reference is left unchanged.
                IPXVertex vx = PXVertex[i];

                if (vx.Bone1 != null && m_bxTable.ContainsKey(vx.Bone1)) vx.Bone1 = PXBone[m_bxTable[vx.Bone1]];
                if (vx.Bone2 != null && m_bxTable.ContainsKey(vx.Bone2)) vx.Bone2 = PXBone[m_bxTable[vx.Bone2]];
                if (vx.Bone3 != null && m_bxTable.ContainsKey(vx.Bone3)) vx.Bone3 = PXBone[m_bxTable[vx.Bone3]];
                if (vx.Bone4 != null && m_bxTable.ContainsKey(vx.Bone4)) vx.Bone4 = PXBone[m_bxTable[vx.Bone4]];
            }

            // 材質
            for (int i = 0; i < PXMaterial.Count; i++)
            {
                IPXMaterial mat = PXMaterial[i];
                for (int j = 0; j < mat.Faces.Count; j++)
                {
                    IPXFace f = mat.Faces[j];
                    // Face corners are remapped through the vertex table in the same way as the
                    // bone references above.
                    if (f.Vertex1 != null && m_vxTable.ContainsKey(f.Vertex1)) f.Vertex1 = PXVertex[m_vxTable[f.Vertex1]];
                    if (f.Vertex2 != null && m_vxTable.ContainsKey(f.Vertex2)) f.Vertex2 = PXVertex[m_vxTable[f.Vertex2]];
                    if (f.Vertex3 != null && m_vxTable.ContainsKey(f.Vertex3)) f.Vertex3 = PXVertex[m_vxTable[f.Vertex3]];
                }
            }

            // ボーン
            for (int i = 0; i < PXBone.Count; i++)
            {
                IPXBone bone = PXBone[i];
                // Parent, tail (ToBone), append parent, IK target and each IK link bone all point
                // into the bone list, so all of them go through the bone table.
                if (bone.Parent != null && m_bxTable.ContainsKey(bone.Parent)) bone.Parent = PXBone[m_bxTable[bone.Parent]];
                if (bone.ToBone != null && m_bxTable.ContainsKey(bone.ToBone)) bone.ToBone = PXBone[m_bxTable[bone.ToBone]];

                if (bone.AppendParent != null && m_bxTable.ContainsKey(bone.AppendParent)) bone.AppendParent = PXBone[m_bxTable[bone.AppendParent]];


                IPXIK ik = bone.IK;
                if (ik.Target != null && m_bxTable.ContainsKey(ik.Target)) ik.Target = PXBone[m_bxTable[ik.Target]];
                for (int j = 0; j < ik.Links.Count; j++)
                {
                    IPXIKLink l = ik.Links[j];
                    if (l.Bone != null && m_bxTable.ContainsKey(l.Bone)) l.Bone = PXBone[m_bxTable[l.Bone]];
                }
            }

            // モーフ
            for (int i = 0; i < PXMorph.Count; i++)
            {
                IPXMorph mp = PXMorph[i];
                // Only the first type flag that matches is handled, and each offset is cast to the
                // offset type for that morph kind. Group offsets point at morphs, vertex and UV
                // offsets at vertices, bone offsets at bones, and material offsets at materials.
                if (mp.IsGroup)
                {
                    for (int j = 0; j < mp.Offsets.Count; j++)
                    {
                        IPXGroupMorphOffset gp = mp.Offsets[j] as IPXGroupMorphOffset;
                        if (gp.Morph != null && m_mxTable.ContainsKey(gp.Morph)) gp.Morph = PXMorph[m_mxTable[gp.Morph]];
                    }
                }
                else if (mp.IsVertex)
                {
                    for (int j = 0; j < mp.Offsets.Count; j++)
                    {
                        IPXVertexMorphOffset vo = mp.Offsets[j] as IPXVertexMorphOffset;
                        if (vo.Vertex != null && m_vxTable.ContainsKey(vo.Vertex)) vo.Vertex = PXVertex[m_vxTable[vo.Vertex]];
                    }
                }
                else if (mp.IsBone)
                {
                    for (int j = 0; j < mp.Offsets.Count; j++)
                    {
                        IPXBoneMorphOffset bo = mp.Offsets[j] as IPXBoneMorphOffset;
                        if (bo.Bone != null && m_bxTable.ContainsKey(bo.Bone)) bo.Bone = PXBone[m_bxTable[bo.Bone]];
                    }
                }
                else if (mp.IsMaterial)
                {
                    for (int j = 0; j < mp.Offsets.Count; j++)
                    {
                        IPXMaterialMorphOffset mo = mp.Offsets[j] as IPXMaterialMorphOffset;
                        if (mo.Material != null && m_mtxTable.ContainsKey(mo.Material)) mo.Material = PXMaterial[m_mtxTable[mo.Material]];
                    }
                }
                else if (mp.IsUV)
                {
                    for (int j = 0; j < mp.Offsets.Count; j++)
                    {
                        IPXUVMorphOffset uo = mp.Offsets[j] as IPXUVMorphOffset;
                        if (uo.Vertex != null && m_vxTable.ContainsKey(uo.Vertex)) uo.Vertex = PXVertex[m_vxTable[uo.Vertex]];
                    }
                }
            }

            // ノード
            System.Action<IPXNode> nodeCheck = (node) =>
                {
                    // Shared by the root node, the expression node and every user node. Bone items
                    // are remapped through the bone table, and morph items through the morph
                    // table.
                    for (int i = 0; i < node.Items.Count; i++)
                        if (node.Items[i].IsBone)
                        {
                            IPXBoneNodeItem ni = node.Items[i].BoneItem;
                            if (ni.Bone != null && m_bxTable.ContainsKey(ni.Bone)) ni.Bone = PXBone[m_bxTable[ni.Bone]];
                        }
                        else if (node.Items[i].IsMorph)
                        {
                            IPXMorphNodeItem nt = node.Items[i].MorphItem;
                            if (nt.Morph != null && m_mxTable.ContainsKey(nt.Morph)) nt.Morph = PXMorph[m_mxTable[nt.Morph]];
                        }
                };
            nodeCheck(PXRootNode);
            nodeCheck(PXExpressionNode);
            for (int i = 0; i < PXNode.Count; i++) nodeCheck(PXNode[i]);

            // 剛体
            for (int i = 0; i < PXBody.Count; i++)
            {
                IPXBody bd = PXBody[i];
                // A rigid body refers to a bone, and a joint refers to two bodies, so joints use
                // the body table instead of the bone table.
                if (bd.Bone != null && m_bxTable.ContainsKey(bd.Bone)) bd.Bone = PXBone[m_bxTable[bd.Bone]];
            }
            
            // ジョイント
            for (int i = 0; i < PXJoint.Count; i++)
            {
                IPXJoint jt = PXJoint[i];
                if (jt.BodyA != null && m_bdxTable.ContainsKey(jt.BodyA)) jt.BodyA = PXBody[m_bdxTable[jt.BodyA]];
                if (jt.BodyB != null && m_bdxTable.ContainsKey(jt.BodyB)) jt.BodyB = PXBody[m_bdxTable[jt.BodyB]];
            }
        }

        /// <summary>
        /// BaseからList系へ変換
        /// </summary>
        public void UpdateFromBase()
        {
            // Rebuilds every object list from the base lists. Any objects that were in the lists
            // before are dropped, so list-side edits not yet written back by ConvertToBase are
            // lost.
            PXHeader = new PXHeader(Header);
            PXModelInfo = new PXModelInfo(ModelInfo);
            PXVertex.Clear();
            PXVertex.Capacity = VertexList.Count;
            for (int i = 0; i < VertexList.Count; i++)
                PXVertex.Add(new PXVertex(VertexList[i]));
            PXMaterial.Clear();
            PXMaterial.Capacity = MaterialList.Count;
            for (int i = 0; i < MaterialList.Count; i++)
                PXMaterial.Add(new PXMaterial(MaterialList[i]));
            PXBone.Clear();
            PXBone.Capacity = BoneList.Count;
            for (int i = 0; i < BoneList.Count; i++)
                PXBone.Add(new PXBone(BoneList[i]));
            PXMorph.Clear();
            PXMorph.Capacity = MorphList.Count;
            for (int i = 0; i < MorphList.Count; i++)
                PXMorph.Add(new PXMorph(MorphList[i]));
            PXRootNode = new PXNode(RootNode);
            PXExpressionNode = new PXNode(ExpNode);
            PXNode.Clear();
            // Base NodeList holds the two system nodes plus the user nodes. The system nodes live
            // in PXRootNode and PXExpressionNode, so the loop below skips any node flagged
            // SystemNode.
            PXNode.Capacity = NodeList.Count - 1;
            for (int i = 0; i < NodeList.Count; i++)
                if (!NodeList[i].SystemNode) PXNode.Add(new PXNode(NodeList[i]));
            PXBody.Clear();
            PXBody.Capacity = BodyList.Count;
            for (int i = 0; i < BodyList.Count; i++)
                PXBody.Add(new PXBody(BodyList[i]));
            PXJoint.Clear();
            PXJoint.Capacity = JointList.Count;
            for (int i = 0; i < JointList.Count; i++)
                PXJoint.Add(new PXJoint(JointList[i]));

            //テーブル
            for (int i = 0; i < PXVertex.Count; i++)
                (PXVertex[i] as PXVertex).UpdateFromBase(this);
            for (int i = 0; i < PXMaterial.Count; i++)
                (PXMaterial[i] as PXMaterial).UpdateFromBase();
            for (int i = 0; i < PXBone.Count; i++)
                (PXBone[i] as PXBone).UpdateFromBase(this);
            for (int i = 0; i < PXMorph.Count; i++)
                (PXMorph[i] as PXMorph).UpdateFromBase(this);
            PXRootNode.UpdateFromBase(this);
            PXExpressionNode.UpdateFromBase(this);
            for (int i = 0; i < PXNode.Count; i++)
                (PXNode[i] as PXNode).UpdateFromBase(this);
            for (int i = 0; i < PXBody.Count; i++)
                (PXBody[i] as PXBody).UpdateFromBase(this);
            for (int i = 0; i < PXJoint.Count; i++)
                (PXJoint[i] as PXJoint).UpdateFromBase(this);

            // cnt runs through FaceList across all materials, so the faces of each material come
            // from the next FaceCount indices in material order. For example, with FaceCounts of 6
            // and 3, material 0 takes FaceList[0..5] as 2 faces and material 1 takes
            // FaceList[6..8] as 1 face.
            int cnt = 0;
            for (int i = 0; i < PXMaterial.Count; i++)
            {
                PXMaterial mat = PXMaterial[i] as PXMaterial;
                // FaceCount counts vertex indices, not faces, so it is divided by 3 to get
                // triangles.
                int vxCnt = mat.FaceCount / 3;
                mat.PXFaces.Clear();
                mat.PXFaces.Capacity = vxCnt;
                for (int j = 0; j < vxCnt; j++)
                {
                    IPXFace face = new PXFace();
                    face.Vertex1 = PXVertex[FaceList[cnt++]];
                    face.Vertex2 = PXVertex[FaceList[cnt++]];
                    face.Vertex3 = PXVertex[FaceList[cnt++]];
                    mat.PXFaces.Add(face);
                }
            }
        }

        /// <summary>
        /// List系からBaseへ変換
        /// </summary>
        /// <param name="update">更新対象</param>
        /// <param name="ix">IndexArray</param>
        /// <param name="normalize">変換前に正規化</param>
        public void ConvertToBase(PmxUpdateObject update, int[] ix, bool normalize = false)
        {
            // Nothing is written for None, and a partial update with an empty index array has
            // nothing to convert.
            if (update == PmxUpdateObject.None) return;
            if (update != PmxUpdateObject.All && ix.Length <= 0) return;
            // The tables must match the current lists, because the objects turn their references
            // back into indices through them.
            CreateRefIndexTable();
            if (normalize)
            {
                // Normalize runs with createTable false because the tables were just built. It can
                // remove morphs, faces and node items, so the tables are rebuilt after it to match
                // the pruned lists.
                Normalize(false, update);
                CreateRefIndexTable();
            }
            var all = false;
            // An index array of exactly { -1 } means every element, as does update == All.
            // Otherwise only the listed positions are converted, and the base list itself is not
            // rebuilt.
            if (ix.Length == 1 && ix[0] == -1) all = true;
            if (update == PmxUpdateObject.All) all = true;

            // 頂点
            if (update == PmxUpdateObject.All ||
                update == PmxUpdateObject.Vertex)
            {
                // In full mode ix is replaced by every position, for example 0..4 for five
                // vertices. The base list is then replaced by the PXVertex objects themselves,
                // cast to PXVertex, so list order becomes base order.
                if (all) ix = Enumerable.Range(0, PXVertex.Count).ToArray();
                for (int i = 0; i < ix.Length; i++)
                    (PXVertex[ix[i]] as PXVertex).ConvertToBase(m_bxTable);
                if (all)
                {
                    VertexList.Clear();
                    VertexList.Capacity = PXVertex.Count;
                    for (int i = 0; i < PXVertex.Count; i++)
                        VertexList.Add((PXVertex[i] as PXVertex));
                }
            }

            // 材質
            if (update == PmxUpdateObject.All ||
                update == PmxUpdateObject.Material)
            {
                // Materials are converted without any table, and in full mode MaterialList is
                // refilled in PX order, as for vertices.
                if (all) ix = Enumerable.Range(0, PXMaterial.Count).ToArray();
                for (int i = 0; i < ix.Length; i++)
                    (PXMaterial[ix[i]] as PXMaterial).ConvertToBase();
                if (all)
                {
                    MaterialList.Clear();
                    MaterialList.Capacity = PXMaterial.Count;
                    for (int i = 0; i < PXMaterial.Count; i++)
                        MaterialList.Add((PXMaterial[i] as PXMaterial));
                }

            }

            // 材質（面）
            if (update == PmxUpdateObject.All ||
                update == PmxUpdateObject.Faces)
            {
                // FaceList is always rebuilt from every material, even for a partial update,
                // because the faces of all materials share one flat array and their offsets depend
                // on one another.
                FaceList.Clear();
                for (int i = 0; i < PXMaterial.Count; i++)
                {
                    var mat = PXMaterial[i] as PXMaterial;
                    // FaceCount is set to three indices per face before writing. For example, 4
                    // faces give FaceCount 12.
                    mat.FaceCount = mat.PXFaces.Count * 3;
                    foreach (var face in mat.PXFaces)
                    {
                        // Each corner is written as its vertex's index in the vertex table.
                        // Passing normalize = true removes faces with a missing corner first, so
                        // all three indices are then written for each face.
                        if (m_vxTable.ContainsKey(face.Vertex1)) FaceList.Add(m_vxTable[face.Vertex1]);
                        if (m_vxTable.ContainsKey(face.Vertex2)) FaceList.Add(m_vxTable[face.Vertex2]);
                        if (m_vxTable.ContainsKey(face.Vertex3)) FaceList.Add(m_vxTable[face.Vertex3]);
                    }
                }
            }

            // ボーン
            if (update == PmxUpdateObject.All ||
                update == PmxUpdateObject.Bone)
            {
                // Bones get the bone table so that parent, IK and append references can be turned
                // into indices.
                if (all) ix = Enumerable.Range(0, PXBone.Count).ToArray();
                for (int i = 0; i < ix.Length; i++)
                    (PXBone[ix[i]] as PXBone).ConvertToBase(m_bxTable);
                if (all)
                {
                    BoneList.Clear();
                    BoneList.Capacity = PXBone.Count;
                    for (int i = 0; i < PXBone.Count; i++)
                        BoneList.Add((PXBone[i] as PXBone));
                }
            }

            // モーフ
            if (update == PmxUpdateObject.All ||
                update == PmxUpdateObject.Morph)
            {
                // Morph offsets can refer to vertices, bones, other morphs or materials, so all
                // four tables are passed.
                if (all) ix = Enumerable.Range(0, PXMorph.Count).ToArray();
                for (int i = 0; i < ix.Length; i++)
                    (PXMorph[ix[i]] as PXMorph).ConvertToBase(m_vxTable, m_bxTable, m_mxTable, m_mtxTable);
                if (all)
                {
                    MorphList.Clear();
                    MorphList.Capacity = PXMorph.Count;
                    for (int i = 0; i < PXMorph.Count; i++)
                        MorphList.Add((PXMorph[i] as PXMorph));
                }
            }

            // ノード
            if (update == PmxUpdateObject.All ||
                update == PmxUpdateObject.None)
            {
                // Node items refer to bones and morphs, so both tables are passed. Each node is
                // converted before NodeList is rebuilt around it.
                if (PXRootNode != null) PXRootNode.ConvertToBase(m_bxTable, m_mxTable);
                if (PXExpressionNode != null) PXExpressionNode.ConvertToBase(m_bxTable, m_mxTable);
                for (int i = 0; i < PXNode.Count; i++) (PXNode[i] as PXNode).ConvertToBase(m_bxTable, m_mxTable);
                NodeList.Clear();
                NodeList.Capacity = PXNode.Count + 2;
                // If either system node is missing, the base class builds its own system nodes.
                // Otherwise the two PX nodes are put at positions 0 and 1 under the fixed root and
                // expression names and flagged as system nodes, and user nodes follow from
                // position 2.
                if (PXRootNode == null || PXExpressionNode == null)
                    InitializeSystemNode();
                else
                {
                    NodeList.Add(PXRootNode);
                    NodeList.Add(PXExpressionNode);
                    NodeList[0].Name = RootNodeName;
                    NodeList[0].SystemNode = true;
                    NodeList[1].Name = ExpNodeName;
                    NodeList[1].SystemNode = true;
                    UpdateSystemNode();
                }
                for (int i = 0; i < PXNode.Count; i++)
                    NodeList.Add((PXNode[i] as PXNode));
            }

            // 剛体
            if (update == PmxUpdateObject.All ||
                update == PmxUpdateObject.Body)
            {
                // Bodies are converted through the bone table, and joints through the body table,
                // so a body's position in PXBody becomes its joint index.
                if (all) ix = Enumerable.Range(0, PXBody.Count).ToArray();
                for (int i = 0; i < ix.Length; i++)
                    (PXBody[ix[i]] as PXBody).ConvertToBase(m_bxTable);
                if (all)
                {
                    BodyList.Clear();
                    BodyList.Capacity = PXBody.Count;
                    for (int i = 0; i < PXBody.Count; i++)
                        BodyList.Add((PXBody[i] as PXBody));
                }
            }

            // ジョイント
            if (update == PmxUpdateObject.All ||
                update == PmxUpdateObject.Joint)
            {
                if (all) ix = Enumerable.Range(0, PXJoint.Count).ToArray();
                for (int i = 0; i < ix.Length; i++)
                    (PXJoint[ix[i]] as PXJoint).ConvertToBase(m_bdxTable);
                if (all)
                {
                    JointList.Clear();
                    JointList.Capacity = PXJoint.Count;
                    for (int i = 0; i < PXJoint.Count; i++)
                        JointList.Add((PXJoint[i] as PXJoint));
                }
            }
            
        }

        /// <summary>
        /// 参照インデックステーブルの作成
        /// </summary>
        public void CreateRefIndexTable()
        {
            // Must be called again after any add, remove or reorder in the lists. For example,
            // after bone 2 is removed, the old bone 3 sits at index 2, but a stale table still
            // gives 3.
            m_vxTable = PmdProc.ListToTable<IPXVertex>(PXVertex);
            m_mtxTable = PmdProc.ListToTable<IPXMaterial>(PXMaterial);
            m_bxTable = PmdProc.ListToTable<IPXBone>(PXBone);
            m_mxTable = PmdProc.ListToTable<IPXMorph>(PXMorph);
            m_bdxTable = PmdProc.ListToTable<IPXBody>(PXBody);
        }

#region Properties

        PXHeader m_header;
        public PXHeader PXHeader
        {
            get { return m_header; }
            set { m_header = value; }
        }
        /// <summary>
        /// The explicit IPXPmx members return these same list and node instances, so callers who
        /// edit through the interface change this model's lists directly.
        /// </summary>
        IPXHeader IPXPmx.Header { get { return PXHeader; } }

        PXModelInfo m_modelInfo;
        public PXModelInfo PXModelInfo
        {
            get { return m_modelInfo; }
            set { m_modelInfo = value; }
        }
        IPXModelInfo IPXPmx.ModelInfo { get { return PXModelInfo; } }

        List<IPXVertex> m_vertex;
        public List<IPXVertex> PXVertex
        {
            get { return m_vertex; }
            set { m_vertex = value; }
        }
        IList<IPXVertex> IPXPmx.Vertex { get { return PXVertex; } }

        List<IPXMaterial> m_material;
        public List<IPXMaterial> PXMaterial
        {
            get { return m_material; }
            set { m_material = value; }
        }
        IList<IPXMaterial> IPXPmx.Material { get { return PXMaterial; } }

        List<IPXBone> m_bone;
        public List<IPXBone> PXBone
        {
            get { return m_bone; }
            set { m_bone = value; }
        }
        IList<IPXBone> IPXPmx.Bone { get { return PXBone; } }

        List<IPXMorph> m_morph;
        public List<IPXMorph> PXMorph
        {
            get { return m_morph; }
            set { m_morph = value; }
        }
        IList<IPXMorph> IPXPmx.Morph { get { return PXMorph; } }

        PXNode m_rootNode;
        public PXNode PXRootNode
        {
            get { return m_rootNode; }
            set { m_rootNode = value; }
        }
        IPXNode IPXPmx.RootNode { get { return PXRootNode; } }

        PXNode m_expressionNode;
        public PXNode PXExpressionNode
        {
            get { return m_expressionNode; }
            set { m_expressionNode = value; }
        }
        IPXNode IPXPmx.ExpressionNode { get { return PXExpressionNode; } }

        List<IPXNode> m_node;
        public List<IPXNode> PXNode
        {
            get { return m_node; }
            set { m_node = value; }
        }
        IList<IPXNode> IPXPmx.Node { get { return PXNode; } }

        List<IPXBody> m_body;
        public List<IPXBody> PXBody
        {
            get { return m_body; }
            set { m_body = value; }
        }
        IList<IPXBody> IPXPmx.Body { get { return PXBody; } }

        List<IPXJoint> m_joint;
        public List<IPXJoint> PXJoint
        {
            get { return m_joint; }
            set { m_joint = value; }
        }
        IList<IPXJoint> IPXPmx.Joint { get { return PXJoint; } }

#endregion

#region IPXPmx

        /// <summary>
        /// 不具合の修正
        /// </summary>
        public void Normalize(bool createTable, PmxUpdateObject update)
        {
            // Removes dangling references instead of repairing them. A reference counts as
            // dangling when it is null or not a key in the current tables, so the tables must
            // match the lists before this runs.
            if (update == PmxUpdateObject.None) return;
            if (createTable) CreateRefIndexTable();
            if (update == PmxUpdateObject.All ||
                update == PmxUpdateObject.Vertex ||
                update == PmxUpdateObject.Faces)
            {
                for (int i = 0; i < PXMaterial.Count; i++)
                {
                    IPXMaterial mat = PXMaterial[i];
                    // Lists are walked from the end so that RemoveAt does not shift elements that
                    // have not yet been checked.
                    for (int j = mat.Faces.Count - 1; j >= 0; j--)
                    {
                        IPXFace f = mat.Faces[j];
                        if (f.Vertex1 == null || f.Vertex2 == null || f.Vertex3 == null ||
                            !m_vxTable.ContainsKey(f.Vertex1) || !m_vxTable.ContainsKey(f.Vertex2) || !m_vxTable.ContainsKey(f.Vertex3))
                            mat.Faces.RemoveAt(j);
                    }
                }
            }
            if (update == PmxUpdateObject.All ||
                update == PmxUpdateObject.Bone)
            {
                for (int i = PXBone.Count - 1; i >= 0; i--)
                {
                    IPXBone bone = PXBone[i];
                    if (bone.IsIK)
                    {
                        // An IK bone whose target is gone has IK turned off. Otherwise only the
                        // links whose bone is no longer in the bone table are removed.
                        if (bone.IK.Target == null || !m_bxTable.ContainsKey(bone.IK.Target))
                        {
                            bone.IsIK = false;
                        }
                        else
                        {
                            for (int j = bone.IK.Links.Count - 1; j >= 0; j--)
                                if (!m_bxTable.ContainsKey(bone.IK.Links[j].Bone)) bone.IK.Links.RemoveAt(j);
                        }
                    }
                }
            }
            if (update == PmxUpdateObject.All ||
                update == PmxUpdateObject.Vertex ||
                update == PmxUpdateObject.Morph ||
                update == PmxUpdateObject.Bone)
            {
                List<int> rmList = new List<int>();
                for (int i = 0; i < PXMorph.Count; i++)
                {
                    IPXMorph mp = PXMorph[i];
                    if (mp.IsGroup)
                    {
                        // A morph is removed only if pruning empties it. A morph that had no
                        // offsets to begin with is kept. For example, a vertex morph whose 3
                        // offsets all point at deleted vertices loses all 3 and goes into rmList.
                        if (mp.Offsets.Count > 0)
                        {
                            for (int j = mp.Offsets.Count - 1; j >= 0; j--)
                            {
                                IPXGroupMorphOffset gp = mp.Offsets[j] as IPXGroupMorphOffset;
                                // Offsets that are not of the expected type give null from the
                                // as-cast and are left in place.
                                if (gp != null) if (gp.Morph == null || !m_mxTable.ContainsKey(gp.Morph)) mp.Offsets.RemoveAt(j);
                            }
                            if (mp.Offsets.Count <= 0) rmList.Add(i);
                        }
                    }
                    else if (mp.IsVertex)
                    {
                        if (mp.Offsets.Count > 0)
                        {
                            for (int j = mp.Offsets.Count - 1; j >= 0; j--)
                            {
                                IPXVertexMorphOffset vo = mp.Offsets[j] as IPXVertexMorphOffset;
                                if (vo != null) if (vo.Vertex == null || !m_vxTable.ContainsKey(vo.Vertex)) mp.Offsets.RemoveAt(j);
                            }
                            if (mp.Offsets.Count <= 0) rmList.Add(i);
                        }
                    }
                    else if (mp.IsBone)
                    {
                        if (mp.Offsets.Count > 0)
                        {
                            for (int j = mp.Offsets.Count - 1; j >= 0; j--)
                            {
                                IPXBoneMorphOffset bo = mp.Offsets[j] as IPXBoneMorphOffset;
                                if (bo != null) if (bo.Bone == null || !m_bxTable.ContainsKey(bo.Bone)) mp.Offsets.RemoveAt(j);
                            }
                            if (mp.Offsets.Count <= 0) rmList.Add(i);
                        }
                    }
                    else if (mp.IsMaterial)
                    {
                        // 材質モーフのオフセットは対象外
                    }
                    else if (mp.IsUV)
                    {
                        if (mp.Offsets.Count > 0)
                        {
                            for (int j = mp.Offsets.Count - 1; j >= 0; j--)
                            {
                                IPXUVMorphOffset uo = mp.Offsets[j] as IPXUVMorphOffset;
                                if (uo != null) if (uo.Vertex == null || !m_vxTable.ContainsKey(uo.Vertex)) mp.Offsets.RemoveAt(j);
                            }
                            if (mp.Offsets.Count <= 0) rmList.Add(i);
                        }
                    }
                }
                if (rmList.Count > 0)
                {
                    // rmList is in ascending order, so it is removed from the end to keep the
                    // remaining stored indices valid. The morph table is then rebuilt so the node
                    // check below treats removed morphs as missing.
                    for (int i = rmList.Count - 1; i >= 0; i--) PXMorph.RemoveAt(rmList[i]);
                    m_mxTable = PmdProc.ListToTable<IPXMorph>(PXMorph);
                }
            }
            if (update == PmxUpdateObject.All ||
                update == PmxUpdateObject.Bone ||
                update == PmxUpdateObject.Morph ||
                update == PmxUpdateObject.None)
            {
                System.Action<IPXNode> nodeCheck = (node) =>
                    {
                        // Node items whose bone or morph is missing from the current tables are
                        // dropped. Items that are neither bone nor morph items are kept.
                        for (int i = node.Items.Count - 1; i >= 0; i--)
                        {
                            IPXNodeItem nt = node.Items[i];
                            bool rm = false;
                            if (nt.IsBone)
                            {
                                if (nt.BoneItem.Bone == null || !m_bxTable.ContainsKey(nt.BoneItem.Bone)) rm = true;
                            }
                            else if (nt.IsMorph) if (nt.MorphItem.Morph == null || !m_mxTable.ContainsKey(nt.MorphItem.Morph)) rm = true;
                            if (rm) node.Items.RemoveAt(i);
                        }
                    };
                if (PXRootNode != null) nodeCheck(PXRootNode);
                if (PXExpressionNode != null) nodeCheck(PXExpressionNode);
                for (int i = 0; i < PXNode.Count; i++) nodeCheck(PXNode[i]);
            }
        }
        /// <summary>
        /// Called through the interface, it builds fresh tables and checks every category.
        /// </summary>
        void IPXPmx.Normalize() { Normalize(true, PmxUpdateObject.All); }

        public IPXPrimitiveBuilder Primitive { get; set; }
        
        void IPXPmx.Clear()
        {
            // Resets the base model and then rebuilds the lists, so both forms describe the same
            // empty model.
            Initialize();
            UpdateFromBase();
        }

        string IPXPmx.FilePath
        {
            get { return FilePath; }
            set { FilePath = value; }
        }

        void IPXPmx.FromFile(string path)
        {
            // The file is read into the base lists, so UpdateFromBase must follow for the object
            // lists to show the loaded model.
            FromFile(path);
            UpdateFromBase();
        }

        /// <summary>
        /// No ConvertToBase runs here. Callers who edited the object lists convert them first if
        /// the base lists are to carry those edits.
        /// </summary>
        void IPXPmx.ToFile(string path) { ToFile(path); }

        /// <summary>
        /// The ICloneable clone is the same deep copy as Clone, with cross-references redirected to
        /// the new lists.
        /// </summary>
        object System.ICloneable.Clone() { return (object)Clone(); }

        /// <summary>
        /// IPXPmx複製
        /// </summary>
        public new PXPmx Clone() { return new PXPmx(this); }
#endregion

    }
}
