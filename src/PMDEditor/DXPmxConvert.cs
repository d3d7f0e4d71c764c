/*
 * Moves mesh data between SlimDX Direct3D9 meshes and Pmx models. FromX reads a mesh's vertex,
 * index and attribute buffers into Pmx vertices, faces and one material per attribute range.
 * FromSkinX adds bones and vertex weights from a skinned model on top of that. In the other
 * direction, ToMesh fills a new Mesh from a Pmx, tags each triangle with its material through the
 * attribute buffer and sorts by attribute; ToXModel, UpdateXModel and SaveToXFile wrap it. The
 * static IsEmissiveAsAmbient flag is shared by both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using SlimDX;
using SlimDX.Direct3D9;
using PEPlugin;
using PEPlugin.SDX;
using PEPlugin.Pmx;

namespace PMDEditor
{
    public static class DXPmxConvert
    {
        /// <summary>
        /// When true, importing takes the PMX ambient color from the D3D emissive color, and ToMesh
        /// copies the ambient color into emissive. Because it is static, it applies to every
        /// conversion in the process.
        /// </summary>
        public static bool IsEmissiveAsAmbient { get; set; }

        #region "XからPmxモデルを作る"
        public static Pmx FromSkinX(SDXLib.SkinXModel xmodex)
        {
            Pmx pmx = FromX(xmodex);
            // Bones and weights are added only for models in SkinX mode; other models get the
            // plain mesh conversion.
            if (pmx != null && xmodex.ModelMode == SDXLib.SkinXModel.ModelModeType.SkinX)
            {
                List<PmxBone> boneList = CreateBoneFromSkinX(xmodex);
                // Weights are written as indices in BoneFrameList order, which is the same order
                // CreateBoneFromSkinX uses for boneList. For that reason both are built before
                // UpdateBoneList receives the new bones.
                ImportBoneWeight(pmx, xmodex);
                PmxEdit.UpdateBoneList(pmx, boneList);
            }
            return pmx;
        }

        public static Pmx FromX(SDXLib.XModel xmodel)
        {
            Pmx pmx = new Pmx();
            pmx.Initialize();

            int strideSize = SDXLib.CustomVertex.PositionNormalTextured.StrideSize;
            // Vertices are read below as PositionNormalTextured structs. A mesh in any other
            // vertex format is first cloned into that format and swapped into xmodel, which
            // changes the model passed in.
            if (xmodel.Mesh.VertexBuffer.Description.FVF != SDXLib.CustomVertex.PositionNormalTextured.Format)
            {
                var clone = xmodel.Mesh.Clone(
                    xmodel.Direct3DDevice, MeshFlags.Managed, SDXLib.CustomVertex.PositionNormalTextured.Format);
                xmodel.ChangeMesh(clone);
            }

            // 属性テーブル
            AttributeRange[] attributeTable = xmodel.Mesh.GetAttributeTable();
            int attributeCount = 0;
            // A missing table, or an empty one while materials exist, is rebuilt by sorting faces
            // by attribute so each material gets a range. An empty table with no materials leaves
            // attributeCount at 0, and no materials are made.
            if (attributeTable == null || (attributeTable.Length == 0 && xmodel.Materials.Length > 0))
            {
                xmodel.Mesh.OptimizeInPlace(MeshOptimizeFlags.AttributeSort);
                attributeTable = xmodel.Mesh.GetAttributeTable();
                attributeCount = attributeTable.Length;
            }
            else attributeCount = attributeTable.Length;

            // 頂点
            int vertexCount = xmodel.Mesh.VertexCount;
            // Locking with offset and size 0 maps the whole buffer. Each vertex keeps only its
            // position, normal and UV through Convert_PmxVertex.
            DataStream vStream = xmodel.Mesh.VertexBuffer.Lock(0, 0, LockFlags.ReadOnly);
            var vertices = new SDXLib.CustomVertex.PositionNormalTextured[vertexCount];
            vStream.ReadRange(vertices, 0, vertexCount);
            pmx.VertexList.Capacity = vertices.Length;
            for (int i = 0; i < vertices.Length; ++i)
            {
                PmxVertex temp = Convert_PmxVertex(vertices[i]);
                pmx.VertexList.Add(temp);
            }

            xmodel.Mesh.VertexBuffer.Unlock();

            // インデックス
            vertexCount = xmodel.Mesh.FaceCount * 3;
            DataStream iStream = xmodel.Mesh.IndexBuffer.Lock(0, 0, LockFlags.ReadOnly);
            // The Use32Bit creation flag decides whether the index buffer holds int or ushort
            // entries. Reading with the other element size would misread the buffer.
            if ((xmodel.Mesh.CreationOptions & MeshFlags.Use32Bit) > 0)
            {
                var indices = new int[vertexCount];
                iStream.ReadRange(indices, 0, vertexCount);
                pmx.FaceList.Capacity = indices.Length;
                for (int i = 0; i < indices.Length; ++i) pmx.FaceList.Add(indices[i]);
            }
            else
            {
                ushort[] indices = new ushort[vertexCount];
                iStream.ReadRange(indices, 0, vertexCount);
                pmx.FaceList.Capacity = indices.Length;
                for (int i = 0; i < indices.Length; ++i) pmx.FaceList.Add(indices[i]);
            }
            xmodel.Mesh.IndexBuffer.Unlock();

            //材質
            pmx.MaterialList.Capacity = attributeCount;
            for (int i = 0; i < attributeCount; ++i)
            {
                // One PmxMaterial is made per attribute range, in table order, with that range's
                // face count. AttribId picks the D3D material and texture name for it.
                int attr = attributeTable[i].AttribId;
                // Overwriting Ambient with Diffuse on xmodel's own material means
                // Convert_PmxMaterial reads the diffuse color as ambient unless
                // IsEmissiveAsAmbient is set.
                xmodel.Materials[attr].Ambient = xmodel.Materials[attr].Diffuse;
                PmxMaterial temp = Convert_PmxMaterial(xmodel.Materials[attr], attributeTable[i].FaceCount, xmodel.TextureNames[attr]);
                pmx.MaterialList.Add(temp);
            }

            return pmx;
        }

        public static List<PmxBone> CreateBoneFromSkinX(SDXLib.SkinXModel xmodel)
        {
            // Returns null when the model has no bone frames.
            if (xmodel.BoneFrameList == null) return null;

            #region "BoneFrameListからPmxBoneを作る"
            int cBone = xmodel.BoneFrameList.Count;
            var boneFrameDictionary = new Dictionary<Frame, int>();
            // Maps each frame to its first position in BoneFrameList, so a repeated or null frame
            // gets no further entry. Parent frames are turned into indices through this map.
            for (int i = 0; i < cBone; ++i)
            {
                Frame frame = xmodel.BoneFrameList[i].Bone;
                if (frame != null && !boneFrameDictionary.ContainsKey(frame)) boneFrameDictionary.Add(frame, i);
            }

            List<PmxBone> boneList = new List<PmxBone>();
            List<Matrix> localBoneMatrices = new List<Matrix>();
            for (int i = 0; i < cBone; ++i)
            {
                SDXLib.SkinXModel.BoneFrame boneFrame = xmodel.BoneFrameList[i];
                PmxBone pmxBone = new PmxBone();
                pmxBone.Name = boneFrame.Bone.Name;
                if (boneFrame.Parent == null) pmxBone.Parent = -1;
                else pmxBone.Parent = boneFrameDictionary[boneFrame.Parent];
                pmxBone.To_Bone = -1;

                // The frame's transform is relative to its parent and is combined into a
                // model-space matrix further down.
                localBoneMatrices.Add(boneFrame.Bone.TransformationMatrix);
                boneList.Add(pmxBone);
            }

            // Each bone with a parent becomes that parent's To_Bone, and when a parent has several
            // children the last one wins. For example, children 1 and 3 of bone 0 leave bone 0
            // with To_Bone 3.
            for (int i = 0; i < cBone; ++i)
            {
                var parentIndex = boneList[i].Parent;
                if (PmdProc.IsInRange(boneList, parentIndex))
                {
                    boneList[parentIndex].To_Bone = i;
                    boneList[parentIndex].SetFlag(PmxBone.BoneFlags.ToBone, true);
                }
            }

            // Matrices are replaced in index order with child * parent, so a parent whose index is
            // below i already holds its combined matrix, and the product is the bone's model-space
            // transform. Its translation row M41..M43 becomes the bone position. Bone 0 is skipped
            // and keeps its default position.
            for (int i = 1; i < cBone; ++i)
            {
                var parentIndex = boneList[i].Parent;
                if (PmdProc.IsInRange(localBoneMatrices, parentIndex))
                {
                    var temp = localBoneMatrices[i] * localBoneMatrices[parentIndex];
                    boneList[i].Position.X = temp.M41;
                    boneList[i].Position.Y = temp.M42;
                    boneList[i].Position.Z = temp.M43;
                    localBoneMatrices[i] = temp;
                }
            }

            // Only the first bone is made translatable.
            if (boneList.Count > 0) boneList[0].SetFlag(PmxBone.BoneFlags.Translation, true);
            #endregion

            return boneList;
        }

        public static void ImportBoneWeight(Pmx pmx, SDXLib.SkinXModel xmodel)
        {
            // Nothing is changed unless both the frame list and the weight list exist.
            if (xmodel.BoneFrameList == null || xmodel.BoneWeightList == null) return;
            #region "Import BoneWeight"
            int boneCount = xmodel.BoneFrameList.Count;
            var boneFrameDictionary = new Dictionary<Frame, int>();
            for (int i = 0; i < boneCount; ++i)
            {
                Frame frame = xmodel.BoneFrameList[i].Bone;
                if (frame != null && !boneFrameDictionary.ContainsKey(frame)) boneFrameDictionary.Add(frame, i);
            }

            int vertexCount = xmodel.Mesh.VertexCount;
            // One weight list per mesh vertex collects the influence of each bone before anything
            // is written. The Pmx vertices were created by FromX from this same mesh, in the same
            // order.
            List<VertexWeight>[] boneWeightList = new List<VertexWeight>[vertexCount];
            for (int i = 0; i < vertexCount; ++i) boneWeightList[i] = new List<VertexWeight>();

            boneCount = xmodel.BoneWeightList.Count;
            for (int i = 0; i < boneCount; ++i)
            {
                SDXLib.SkinXModel.BoneWeight weight = xmodel.BoneWeightList[i];
                // Weights for bones not in BoneFrameList are skipped, as are entries whose vertex
                // index falls outside the mesh.
                if (weight != null && boneFrameDictionary.ContainsKey(weight.Bone))
                {
                    int boneIndex = boneFrameDictionary[weight.Bone];
                    int cWeight = weight.WeightList.Count;
                    for (int j = 0; j < cWeight; ++j)
                    {
                        int index = weight.WeightList[j].VertexIndex;
                        if (PmdProc.IsInRange(boneWeightList, index))
                        {
                            VertexWeight vWeight = new VertexWeight();
                            vWeight.BoneIndex = boneIndex;
                            vWeight.Weight = weight.WeightList[j].Value;
                            boneWeightList[index].Add(vWeight);
                        }
                    }
                }
            }

            for (int i = 0; i < vertexCount; ++i)
            {
                PmxVertex vertex = pmx.VertexList[i];
                vertex.ClearWeight();
                // At most four weights are kept per vertex, in the order their bones appear in
                // BoneWeightList, so a vertex touched by five bones loses the fifth.
                // NormalizeWeight(false) is then applied to the kept weights.
                int count = Math.Min(4, boneWeightList[i].Count);
                for (int j = 0; j < count; ++j)
                {
                    vertex.Weight[j].Bone = boneWeightList[i][j].BoneIndex;
                    vertex.Weight[j].Value = boneWeightList[i][j].Weight;
                }
                vertex.NormalizeWeight(false);
            }
            #endregion
        }
        #endregion

        #region "PmxからXModelを作る"
        public static Mesh ToMesh(Pmx pmx, Device device)
        {
            // Builds the mesh without sphere-map texture names.
            return ToMesh(pmx, device, false);
        }

        public static Mesh ToMesh(Pmx pmx, Device device, bool sphere)
        {
            Mesh mesh = null;
            try
            {
                var vertexCount = pmx.VertexList.Count;
                // FaceList holds three indices per triangle, so indexCount is the triangle count
                // and is passed as the mesh face count.
                var indexCount = pmx.FaceList.Count / 3;
                // ushort indices reach at most 65535, so more vertices than that need a 32-bit
                // index buffer.
                bool useIndexAsInt = pmx.VertexList.Count > 65535;

                MeshFlags flag;
                try
                {
                    flag = MeshFlags.Managed;
                    if (useIndexAsInt) flag |= MeshFlags.Use32Bit;
                    mesh = new Mesh(device, indexCount, vertexCount, flag,
                        SDXLib.CustomVertex.PositionNormalTextured.Format);
                }
                catch
                {
                    flag = MeshFlags.SystemMemory;
                    if (useIndexAsInt) flag |= MeshFlags.Use32Bit;
                    mesh = new Mesh(device, indexCount, vertexCount, flag,
                        SDXLib.CustomVertex.PositionNormalTextured.Format);
                }
                //頂点
                var vtxlist = new SDXLib.CustomVertex.PositionNormalTextured[vertexCount];
                for (int i = 0; i < vertexCount; ++i) vtxlist[i] = Convert_DXVertex(pmx.VertexList[i]);
                SDXLib.BufferProc.SetVertexData(mesh.VertexBuffer, vtxlist);
                //インデックス
                var fCount = pmx.FaceList.Count;
                if (useIndexAsInt)
                {
                    var indices = new int[fCount];
                    for (int i = 0; i < fCount; ++i) indices[i] = pmx.FaceList[i];
                    SDXLib.BufferProc.SetIndexData(mesh.IndexBuffer, indices);
                }
                else
                {
                    var indices = new ushort[fCount];
                    for (int i = 0; i < fCount; ++i) indices[i] = (ushort)pmx.FaceList[i];
                    SDXLib.BufferProc.SetIndexData(mesh.IndexBuffer, indices);
                }
                //材質
                var matCount = pmx.MaterialList.Count;
                var xmats = new SlimDX.Direct3D9.ExtendedMaterial[matCount];
                // attrIds holds one material index per triangle. Each PMX material's FaceCount is
                // an index count, so the material converter returns a triangle count fc and the
                // next fc triangles get material i. For example, FaceCounts 6 and 3 give fc 2 and
                // 1, and attrIds becomes [0, 0, 1].
                var attrIds = new int[fCount / 3];
                int fnum = 0;
                for (int i = 0; i < matCount; ++i)
                {
                    int fc;
                    string path;
                    SlimDX.Direct3D9.Material d3dmat;
                    if (sphere) d3dmat = Convert_DXMaterial_Sphere(pmx.MaterialList[i], out fc, out path);
                    else d3dmat = Convert_DXMaterial(pmx.MaterialList[i], out fc, out path);
                    // With IsEmissiveAsAmbient set, emissive mirrors ambient, matching how
                    // Convert_PmxMaterial reads emissive as ambient on import.
                    if (IsEmissiveAsAmbient) d3dmat.Emissive = d3dmat.Ambient;
                    xmats[i].TextureFileName = path;
                    xmats[i].MaterialD3D = d3dmat;
                    for (int j = fnum; j < fnum + fc; ++j) attrIds[j] = i;
                    fnum += fc;
                }
                mesh.SetMaterials(xmats);
                //属性
                DataStream aStream = mesh.LockAttributeBuffer(LockFlags.None);
                aStream.WriteRange(attrIds);
                mesh.UnlockAttributeBuffer();
                // Sorting by attribute lets the mesh build its attribute table, so each material
                // can be drawn as one subset.
                mesh.OptimizeInPlace(MeshOptimizeFlags.AttributeSort);
            }
            catch (Exception)
            {
                // A partly built mesh is disposed before the exception is rethrown, so callers get
                // either a complete mesh or an exception.
                if (mesh != null) mesh.Dispose();
                throw;
            }
            return mesh;
        }

        public static SDXLib.XModel ToXModel(Pmx pmx, Device device)
        {
            Mesh mesh = ToMesh(pmx, device);
            SDXLib.XModel xmodel = new SDXLib.XModel(device);
            xmodel.Create(mesh);
            return xmodel;
        }

        public static void UpdateXModel(Pmx pmx, SDXLib.XModel xmodel, Device device)
        {
            // ToMesh builds a fresh mesh on each call, and ChangeMesh swaps it into xmodel.
            Mesh mesh = ToMesh(pmx, device);
            xmodel.ChangeMesh(mesh);
        }
        #endregion

        #region "test"
        /// <summary>
        /// PmxVertexオブジェクトを生成します。
        /// </summary>
        /// <param name="vertex"></param>
        public static PmxVertex Convert_PmxVertex(SDXLib.CustomVertex.PositionNormalTextured vertex)
        {
            PmxVertex v = new PmxVertex();
            v.Position.X = vertex.X;
            v.Position.Y = vertex.Y;
            v.Position.Z = vertex.Z;
            v.Normal.X = vertex.Nx;
            v.Normal.Y = vertex.Ny;
            v.Normal.Z = vertex.Nz;
            v.UV.X = vertex.Tu;
            v.UV.Y = vertex.Tv;
            return v;
        }

        /// <summary>
        /// DirectX用頂点オブジェクトを生成します。
        /// </summary>
        /// <param name="v"></param>
        public static SDXLib.CustomVertex.PositionNormalTextured Convert_DXVertex(PmxVertex v)
        {
            return new SDXLib.CustomVertex.PositionNormalTextured()
            {
                X = v.Position.X,
                Y = v.Position.Y,
                Z = v.Position.Z,
                Nx = v.Normal.X,
                Ny = v.Normal.Y,
                Nz = v.Normal.Z,
                Tu = v.UV.X,
                Tv = v.UV.Y
            };
        }

        public static PmxMaterial Convert_PmxMaterial(SlimDX.Direct3D9.Material material, int faceCount, string texture)
        {
            PmxMaterial m = new PmxMaterial();

            m.Diffuse.Red   = material.Diffuse.Red;
            m.Diffuse.Green = material.Diffuse.Green;
            m.Diffuse.Blue  = material.Diffuse.Blue;
            m.Diffuse.Alpha = material.Diffuse.Alpha;

            m.Power = material.Power;

            m.Specular.Red   = material.Specular.Red;
            m.Specular.Green = material.Specular.Green;
            m.Specular.Blue  = material.Specular.Blue;

            // Ambient comes from emissive when IsEmissiveAsAmbient is set. Otherwise it comes from
            // ambient, which FromX has already set to the diffuse color.
            if (IsEmissiveAsAmbient)
            {
                m.Ambient.Red   = material.Emissive.Red;
                m.Ambient.Green = material.Emissive.Green;
                m.Ambient.Blue  = material.Emissive.Blue;
            }
            else
            {
                m.Ambient.Red   = material.Ambient.Red;
                m.Ambient.Green = material.Ambient.Green;
                m.Ambient.Blue  = material.Ambient.Blue;
            }

            // PMX stores a material's size as an index count, three per triangle, so 10 faces
            // become FaceCount 30; the DX converters divide by 3 to get back to faces.
            m.FaceCount = faceCount * 3;

            // A non-null texture name is split by GetMultiTexture into the main texture and the
            // sphere map. The returned mode is mapped to the matching PmxMaterial sphere mode, and
            // any other mode is mapped to None.
            if (texture != null)
            {
                string tex = "";
                string sphere = "";
                PMD_Material.SphereModeType sphereMode = PMD_Material.GetMultiTexture(texture, ref tex, ref sphere);
                m.Tex = tex;
                m.Sphere = sphere;
                if (sphereMode == PMD_Material.SphereModeType.Mul)
                    m.SphereMode = PmxMaterial.SphereModeType.Mul;
                else if (sphereMode == PMD_Material.SphereModeType.Add)
                    m.SphereMode = PmxMaterial.SphereModeType.Add;
                else
                    m.SphereMode = PmxMaterial.SphereModeType.None;

            }
            return m;
        }

        /// <summary>
        /// PmxMaterialの内容をDirectX用材料に変換します。
        /// </summary>
        /// <param name="m"></param>
        /// <param name="faceCount"></param>
        /// <param name="texture"></param>
        public static SlimDX.Direct3D9.Material Convert_DXMaterial(PmxMaterial m, out int faceCount, out string texture)
        {
            SlimDX.Direct3D9.Material material = new SlimDX.Direct3D9.Material();
            material.Diffuse    = m.Diffuse;
            material.Power      = m.Power;
            material.Specular   = new Color4(m.Specular);
            material.Ambient    = new Color4(m.Ambient);
            faceCount = m.FaceCount / 3;//頂点数から面数へ変換
            // Only the main texture name is returned; Convert_DXMaterial_Sphere returns a combined
            // name instead.
            texture = m.Tex;
            return material;
        }

        /// <summary>
        /// PmxMaterialの内容をDirectX用材料に変換します。スフィアマップ対応
        /// </summary>
        /// <param name="m"></param>
        /// <param name="faceCount"></param>
        /// <param name="texture"></param>
        public static SlimDX.Direct3D9.Material Convert_DXMaterial_Sphere(PmxMaterial m, out int faceCount, out string texture)
        {
            SlimDX.Direct3D9.Material material = new SlimDX.Direct3D9.Material();
            material.Diffuse = m.Diffuse;
            material.Power = m.Power;
            material.Specular = new Color4(m.Specular);
            material.Ambient = new Color4(m.Ambient);
            faceCount = m.FaceCount / 3;//頂点数から面数へ変換
            // GetTextureText joins the main texture and sphere map names into the single texture
            // name that the X material holds.
            texture = PMD_Material.GetTextureText(m.Tex, m.Sphere);
            return material;
        }

        public static void SaveToXFile(Device d, Pmx pmx, string path)
        {
            // The mesh is built with sphere texture names, written as a text X file and then
            // disposed.
            Mesh mesh = ToMesh(pmx, d, true);
            Mesh.ToXFile(mesh, path, XFileFormat.Text);
            mesh.Dispose();
        }

        /// <summary>
        /// Pairs a bone index with its weight while ImportBoneWeight gathers influences per vertex.
        /// </summary>
        public struct VertexWeight
        {
            public int BoneIndex;
            public float Weight;
        }
        #endregion
    }
}
