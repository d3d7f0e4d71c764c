using SlimDX.Direct3D9;

namespace SDXLib
{
    /// <summary>
    /// Makes the frames of a skinned .x hierarchy and an ExtMeshContainer for every mesh.
    /// </summary>
    public class ExtAllocateHierarchy : IAllocateHierarchy
    {
        public Frame CreateFrame(string name)
        {
            Frame f = new Frame();
            f.Name = name;
            return f;
        }

        /// <summary>
        /// Sorts the mesh's faces by attribute (vertices stay in place, so the skin's vertex indices
        /// still hold) and records one face run per attribute in face order.
        /// </summary>
        public MeshContainer CreateMeshContainer(string name, MeshData meshData, ExtendedMaterial[] materials, SkinInfo skinInfo)
        {
            ExtMeshContainer mc = new ExtMeshContainer();
            mc.Name = name;
            mc.MeshData = meshData;
            mc.SkinInfo = skinInfo;

            int count = materials != null ? materials.Length : 0;
            mc.Materials = new Material[count];
            mc.TexturePath = new string[count];
            for (int i = 0; i < count; i++)
            {
                mc.Materials[i] = materials[i].MaterialD3D;
                mc.TexturePath[i] = materials[i].TextureFileName;
            }

            Mesh mesh = meshData.Mesh;
            mesh.OptimizeInPlace(MeshOptimizeFlags.AttributeSort | MeshOptimizeFlags.IgnoreVertices);
            AttributeRange[] table = mesh.GetAttributeTable();
            mc.BoneCombinations = new BoneCombination[table.Length];
            for (int i = 0; i < table.Length; i++)
            {
                mc.BoneCombinations[i].AttributeId = table[i].AttribId;
                mc.BoneCombinations[i].FaceCount = table[i].FaceCount;
            }
            return mc;
        }
    }
}
