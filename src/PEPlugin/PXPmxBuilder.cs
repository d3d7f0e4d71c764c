/*
 * Builds the PMX-side objects of the PEPlugin.Pmx namespace, returning each new concrete PX
 * instance typed as its IPX interface; it is the type of the object PEBuilder.Pmx returns. The
 * class has no fields, so calls are independent of one another. Two overloads also fill in what
 * they create: the bone and morph node items can be made already pointing at a given bone or
 * morph.
 */
using PEPlugin.Pmx;
using SPEPmd = PEPlugin.Pmd;

namespace PEPlugin
{
    /// <summary>
    /// PMXの機構物を返すビルダです
    /// </summary>
    public class PXPmxBuilder : PEPlugin.IPXPmxBuilder
    {
        #region IPXPmx ファクトリ

        /// <summary>
        /// Returns a new PXPmx through its default constructor; PXPrimitiveBuilder shows the other
        /// route, wrapping an existing PMDEditor.Pmx.
        /// </summary>
        public IPXPmx Pmx()
        {
            return new PXPmx();
        }

        #endregion
        #region IPXVertex ファクトリ

        public IPXVertex Vertex()
        {
            return new PXVertex();
        }
        #endregion

        #region IPXFace ファクトリ

        public IPXFace Face()
        {
            return new PXFace();
        }
        #endregion

        #region IPXMaterial ファクトリ

        public IPXMaterial Material()
        {
            return new PXMaterial();
        }
        #endregion

        #region IPXBone ファクトリ

        public IPXBone Bone()
        {
            return new PXBone();
        }
        #endregion

        #region IPXIKLink ファクトリ

        public IPXIKLink IKLink()
        {
            return new PXIKLink();
        }
        #endregion

        #region IPXMorph ファクトリ

        public IPXMorph Morph()
        {
            return new PXMorph();
        }
        #endregion

        #region IPXVertexMorphOffset ファクトリ

        /// <summary>
        /// Each morph offset kind (vertex, UV, bone, material, group) has its own factory and its
        /// own PX class.
        /// </summary>
        public IPXVertexMorphOffset VertexMorphOffset()
        {
            return new PXVertexMorphOffset();
        }
        #endregion

        #region IPXUVMorphOffset ファクトリ

        public IPXUVMorphOffset UVMorphOffset()
        {
            return new PXUVMorphOffset();
        }
        #endregion

        #region IPXBoneMorphOffset ファクトリ

        public IPXBoneMorphOffset BoneMorphOffset()
        {
            return new PXBoneMorphOffset();
        }
        #endregion

        #region IPXMaterialMorphOffset ファクトリ

        public IPXMaterialMorphOffset MaterialMorphOffset()
        {
            return new PXMaterialMorphOffset();
        }
        #endregion

        #region IPXGroupMorphOffset ファクトリ

        public IPXGroupMorphOffset GroupMorphOffset()
        {
            return new PXGroupMorphOffset();
        }
        #endregion

        #region IPXNode ファクトリ

        public IPXNode Node()
        {
            return new PXNode();
        }
        #endregion

        #region IPXBoneNodeItem ファクトリ

        public IPXBoneNodeItem BoneNodeItem()
        {
            return new PXBoneNodeItem();
        }

        /// <summary>
        /// The bone is assigned through the IPXBoneNodeItem interface; no null check is made here
        /// before the assignment.
        /// </summary>
        public IPXBoneNodeItem BoneNodeItem(IPXBone bone)
        {
            PXBoneNodeItem b = new PXBoneNodeItem();
            ((IPXBoneNodeItem)b).Bone = bone;
            return b;
        }
        #endregion

        #region IPXMorphNodeItem ファクトリ

        public IPXMorphNodeItem MorphNodeItem()
        {
            return new PXMorphNodeItem();
        }

        /// <summary>
        /// Same as the bone overload: the morph is assigned through IPXMorphNodeItem, with no check
        /// on it here.
        /// </summary>
        public IPXMorphNodeItem MorphNodeItem(IPXMorph morph)
        {
            PXMorphNodeItem m = new PXMorphNodeItem();
            ((IPXMorphNodeItem)m).Morph = morph;
            return m;
        }
        #endregion

        #region IPXBody ファクトリ

        public IPXBody Body()
        {
            return new PXBody();
        }
        #endregion

        #region IPXJoint ファクトリ

        public IPXJoint Joint()
        {
            return new PXJoint();
        }
        #endregion
    }
}
