using SlimDX.Direct3D9;

namespace SDXLib
{
    /// <summary>
    /// Mesh container of a skinned .x hierarchy with what SkinXModel merges: the face runs per
    /// material in face order, and the materials and texture paths by attribute id.
    /// </summary>
    public class ExtMeshContainer : MeshContainer
    {
        public BoneCombination[] BoneCombinations;
        public Material[] Materials;
        public string[] TexturePath;
    }
}
