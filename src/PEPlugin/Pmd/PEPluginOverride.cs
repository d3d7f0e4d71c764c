/*
 * Wraps PMX morph offsets and display-node entries so each one keeps two views of its target: the
 * integer Index inherited from the base class, and a direct object reference exposed through a
 * plugin interface. UpdateFromBase turns Index into a reference by looking it up in the matching
 * list of an IPXPmx. ConvertToBase turns the reference back into an index through a dictionary
 * from object to position, and writes -1 when the reference is null or not a key. The vertex,
 * bone, material and UV offsets also copy their value fields between the base members and their
 * own fields in both directions. Copy constructors share the referenced object, and both Clone
 * forms go through them.
 */
using System;
using System.Collections.Generic;
using SlimDX;
using PEPlugin;
using PEPlugin.SDX;
using PEPlugin.Pmd;
using PEPlugin.Pmx;
using PMDEditor;

namespace PEPlugin.Pmd
{
    /// <summary>
    /// Presents a PXVertexMorphOffset through IPEExpressionOffset; both interface properties
    /// forward to members of the vertex offset, so this class holds no separate state to keep in
    /// sync.
    /// </summary>
    public class PEExpressionOffset :PXVertexMorphOffset,IPEExpressionOffset
    {
        public PEExpressionOffset() :base() { }
        public PEExpressionOffset(PXVertexMorphOffset m) :base(m) { }
        public PEExpressionOffset(PEExpressionOffset m) : base(m) { }

        int IPEExpressionOffset.Index { get { return Index; } set { Index = value; } }
        /// <summary>
        /// Reads and writes the same offset field as IPXVertexMorphOffset.Offset; the setter casts
        /// the incoming IPEVector3 to V3 before storing it.
        /// </summary>
        IPEVector3 IPEExpressionOffset.Offset { get { return (this as IPXVertexMorphOffset).Offset; } set { (this as IPXVertexMorphOffset).Offset = (V3)value; } }

        #region ICloneable メンバ

        object ICloneable.Clone()
        {
            return new PEExpressionOffset(this);
        }

        /// <summary>
        /// Hides the base Clone with new so callers get a PEExpressionOffset without a cast; it
        /// builds the copy the same way as the explicit ICloneable.Clone.
        /// </summary>
        new public PEExpressionOffset Clone()
        {
            return new PEExpressionOffset(this);
        }

        #endregion
    }
}

namespace PEPlugin.Pmx
{
    using PMDEditor;
    public class PXGroupMorphOffset : PmxGroupMorph, IPXGroupMorphOffset
    {
        /// <summary>
        /// Filled from Index by UpdateFromBase and read back by ConvertToBase through the interface
        /// property, which is only a wrapper around this field.
        /// </summary>
        public IPXMorph morph;

        public PXGroupMorphOffset() : base() { }
        public PXGroupMorphOffset(PmxGroupMorph m) : base(m) { }
        /// <summary>
        /// The morph is copied as a reference, so the original and the copy point at the same
        /// IPXMorph object.
        /// </summary>
        public PXGroupMorphOffset(PXGroupMorphOffset m) : base(m)
        {
            (this as IPXGroupMorphOffset).Morph = (m as IPXGroupMorphOffset).Morph; // reference copy
        }
        /// <summary>
        /// Sets Morph to px.Morph[Index] when PmdProc.IsInRange accepts Index for that list,
        /// otherwise to null; any reference held before is replaced either way.
        /// </summary>
        public void UpdateFromBase(IPXPmx px)
        {
            (this as IPXGroupMorphOffset).Morph = PmdProc.IsInRange<IPXMorph>(px.Morph, Index) ? px.Morph[Index] : null;
        }
        /// <summary>
        /// A null table returns before Index is touched, so Index keeps its old value. Otherwise
        /// Index becomes the table's position for the referenced morph, or -1 when there is no
        /// reference or the morph is not a key; a morph mapped to 3 gives Index 3.
        /// </summary>
        public void ConvertToBase(Dictionary<IPXMorph, int> mxTable)
        {
            if (mxTable == null) return;
            IPXMorph mx = (this as IPXGroupMorphOffset).Morph;
            Index = (mx != null && mxTable.ContainsKey(mx)) ? mxTable[mx] : -1;
        }

        #region IPXGroupMorphOffset メンバ

        IPXMorph IPXGroupMorphOffset.Morph { get { return morph; } set { morph = value; } }
        /// <summary>
        /// Ratio has no field of its own here; it reads and writes the base Ratio directly, so
        /// UpdateFromBase and ConvertToBase never need to copy it.
        /// </summary>
        float IPXGroupMorphOffset.Ratio { get { return Ratio; } set { Ratio = value; } }

        #endregion
        #region ICloneable メンバ
        object ICloneable.Clone()
        {
            return new PXGroupMorphOffset(this);
        }

        new public PXGroupMorphOffset Clone()
        {
            return new PXGroupMorphOffset(this);
        }

        #endregion
    }
    public class PXVertexMorphOffset : PmxVertexMorph, IPXVertexMorphOffset
    {
        /// <summary>
        /// vertex and offset are the interface-side state; offset matches the base class Offset
        /// only after UpdateFromBase or ConvertToBase runs, so an edit on one side is not seen on
        /// the other until then.
        /// </summary>
        public IPXVertex vertex;
        public V3 offset;

        /// <summary>
        /// Gives the offset field a newly constructed V3 instead of leaving the field at its
        /// default.
        /// </summary>
        public PXVertexMorphOffset() :base()
        {
            (this as IPXVertexMorphOffset).Offset = new V3();
        }
        public PXVertexMorphOffset(PmxVertexMorph m) : base(m)
        {
            (this as IPXVertexMorphOffset).Offset = new V3();
        }
        public PXVertexMorphOffset(PXVertexMorphOffset m):base(m)
        {
            (this as IPXVertexMorphOffset).Vertex = (m as IPXVertexMorphOffset).Vertex; // 参照コピー
            (this as IPXVertexMorphOffset).Offset = (m as IPXVertexMorphOffset).Offset.Clone();
        }
        /// <summary>
        /// The unqualified Offset is the base class member, since an explicit interface property
        /// cannot be reached by simple name; its value is copied into the offset field before the
        /// vertex is looked up in px.Vertex.
        /// </summary>
        public void UpdateFromBase(IPXPmx px)
        {
            (this as IPXVertexMorphOffset).Offset = Offset;
            (this as IPXVertexMorphOffset).Vertex = PmdProc.IsInRange<IPXVertex>(px.Vertex, Index) ? px.Vertex[Index] : null;
        }
        public void ConvertToBase(Dictionary<IPXVertex, int> vxTable)
        {
            // Runs before the null-table check, so the offset value reaches the base member even
            // when Index is left unchanged.
            Offset = (this as IPXVertexMorphOffset).Offset;

            if (vxTable == null) return;
            IPXVertex vx = (this as IPXVertexMorphOffset).Vertex;
            Index = (vx != null && vxTable.ContainsKey(vx)) ? vxTable[vx] : -1;
        }

        #region IPXVertexMorphOffset メンバ

        IPXVertex IPXVertexMorphOffset.Vertex { get { return vertex; } set { vertex = value; } }
        V3 IPXVertexMorphOffset.Offset { get { return offset; } set { offset = value; } }

        #endregion
        #region ICloneable メンバ

        object ICloneable.Clone()
        {
            return new PXVertexMorphOffset(this);
        }

        new public PXVertexMorphOffset Clone()
        {
            return new PXVertexMorphOffset(this);
        }
        #endregion
    }
    public class PXBoneMorphOffset : PmxBoneMorph, IPXBoneMorphOffset
    {
        /// <summary>
        /// Interface-side copies of the bone reference and of the base Translation and Rotaion
        /// values, kept in step only by UpdateFromBase and ConvertToBase.
        /// </summary>
        public IPXBone bone;
        public V3 translation;
        public Q rotation;

        public PXBoneMorphOffset() : base()
        {
            (this as IPXBoneMorphOffset).Translation = new V3();
            (this as IPXBoneMorphOffset).Rotaion = new Q();
        }
        public PXBoneMorphOffset(PmxBoneMorph m) : base(m)
        {
            (this as IPXBoneMorphOffset).Translation = new V3();
            (this as IPXBoneMorphOffset).Rotaion = new Q();
        }
        /// <summary>
        /// The bone is shared by reference; translation and rotation are taken from Clone calls on
        /// the source's values.
        /// </summary>
        public PXBoneMorphOffset(PXBoneMorphOffset m) : base(m)
        {
            (this as IPXBoneMorphOffset).Bone = (m as IPXBoneMorphOffset).Bone; // 参照コピー
            (this as IPXBoneMorphOffset).Translation = (m as IPXBoneMorphOffset).Translation.Clone();
            (this as IPXBoneMorphOffset).Rotaion = (m as IPXBoneMorphOffset).Rotaion.Clone();
        }
        /// <summary>
        /// Copies the base Translation and Rotaion into the fields, then resolves Bone from
        /// px.Bone, or null when Index is outside that list.
        /// </summary>
        public void UpdateFromBase(IPXPmx px)
        {
            (this as IPXBoneMorphOffset).Translation = Translation;
            (this as IPXBoneMorphOffset).Rotaion = Rotaion;
            (this as IPXBoneMorphOffset).Bone = PmdProc.IsInRange<IPXBone>(px.Bone, Index) ? px.Bone[Index] : null;
        }
        public void ConvertToBase(Dictionary<IPXBone, int> bxTable)
        {
            // Values go back to the base first, so a null table still updates translation and
            // rotation and skips only the index.
            Translation = (this as IPXBoneMorphOffset).Translation;
            Rotaion = (this as IPXBoneMorphOffset).Rotaion;

            if (bxTable == null) return;
            IPXBone bx = (this as IPXBoneMorphOffset).Bone;
            Index = (bx != null && bxTable.ContainsKey(bx)) ? bxTable[bx] : -1;
        }

        #region IPXBoneMorphOffset メンバ

        IPXBone IPXBoneMorphOffset.Bone { get { return bone; } set { bone = value; } }
        V3 IPXBoneMorphOffset.Translation { get { return translation; } set { translation = value; } }
        Q IPXBoneMorphOffset.Rotaion { get { return rotation; } set { rotation = value; } }

        #endregion
        #region ICloneable メンバ

        object ICloneable.Clone()
        {
            return new PXBoneMorphOffset(this);
        }

        new public PXBoneMorphOffset Clone()
        {
            return new PXBoneMorphOffset(this);
        }

        #endregion
    }
    public class PXMaterialMorphOffset : PmxMaterialMorph, IPXMaterialMorphOffset
    {
        /// <summary>
        /// Interface-side copies of the material values; EdgeSize has no field here and lives only
        /// in Data.
        /// </summary>
        public IPXMaterial material;
        public V4 diffuse;
        public V3 specular;
        public V3 ambient;
        public float power;
        public V4 edgeColor;
        public V4 tex;
        public V4 sphere;
        public V4 toon;

        public PXMaterialMorphOffset() : base()
        {
            (this as IPXMaterialMorphOffset).Diffuse = new V4();
            (this as IPXMaterialMorphOffset).Specular = new V3();
            (this as IPXMaterialMorphOffset).Power = 0f;
            (this as IPXMaterialMorphOffset).Ambient = new V3();
            (this as IPXMaterialMorphOffset).EdgeColor = new V4();
            (this as IPXMaterialMorphOffset).Tex = new V4();
            (this as IPXMaterialMorphOffset).Sphere = new V4();
            (this as IPXMaterialMorphOffset).Toon = new V4();
        }
        public PXMaterialMorphOffset(PmxMaterialMorph m) : base(m)
        {
            (this as IPXMaterialMorphOffset).Diffuse = new V4();
            (this as IPXMaterialMorphOffset).Specular = new V3();
            (this as IPXMaterialMorphOffset).Power = 0f;
            (this as IPXMaterialMorphOffset).Ambient = new V3();
            (this as IPXMaterialMorphOffset).EdgeColor = new V4();
            (this as IPXMaterialMorphOffset).Tex = new V4();
            (this as IPXMaterialMorphOffset).Sphere = new V4();
            (this as IPXMaterialMorphOffset).Toon = new V4();
        }
        /// <summary>
        /// The material is shared with the source. The vector values are cloned.
        /// </summary>
        public PXMaterialMorphOffset(PXMaterialMorphOffset m) : base(m)
        {
            (this as IPXMaterialMorphOffset).Material = (m as IPXMaterialMorphOffset).Material; // 参照コピー
            (this as IPXMaterialMorphOffset).Diffuse = (m as IPXMaterialMorphOffset).Diffuse.Clone();
            (this as IPXMaterialMorphOffset).Specular = (m as IPXMaterialMorphOffset).Specular.Clone();
            (this as IPXMaterialMorphOffset).Power = (m as IPXMaterialMorphOffset).Power;
            (this as IPXMaterialMorphOffset).Ambient = (m as IPXMaterialMorphOffset).Ambient.Clone();
            (this as IPXMaterialMorphOffset).EdgeColor = (m as IPXMaterialMorphOffset).EdgeColor.Clone();
            (this as IPXMaterialMorphOffset).Tex = (m as IPXMaterialMorphOffset).Tex.Clone();
            (this as IPXMaterialMorphOffset).Toon = (m as IPXMaterialMorphOffset).Toon.Clone();
            (this as IPXMaterialMorphOffset).Sphere = (m as IPXMaterialMorphOffset).Sphere.Clone();
        }
        /// <summary>
        /// Splits Data.Specular: its first three components, taken through ToV3, become Specular
        /// and its W becomes Power. With Data.Specular (0.2, 0.4, 0.6, 8), Specular becomes (0.2,
        /// 0.4, 0.6) and Power becomes 8.
        /// </summary>
        public void UpdateFromBase(IPXPmx px)
        {
            (this as IPXMaterialMorphOffset).Diffuse = Data.Diffuse;
            (this as IPXMaterialMorphOffset).Specular = new V4(Data.Specular).ToV3();
            (this as IPXMaterialMorphOffset).Power = Data.Specular.W;
            (this as IPXMaterialMorphOffset).Ambient = Data.Ambient;
            (this as IPXMaterialMorphOffset).EdgeColor = Data.EdgeColor;
            (this as IPXMaterialMorphOffset).Tex = Data.Tex;
            (this as IPXMaterialMorphOffset).Sphere = Data.Sphere;
            (this as IPXMaterialMorphOffset).Toon = Data.Toon;
            (this as IPXMaterialMorphOffset).Material = PmdProc.IsInRange<IPXMaterial>(px.Material, Index) ? px.Material[Index] : null;
        }
        public void ConvertToBase(Dictionary<IPXMaterial, int> mxTable)
        {
            Data.Diffuse = (this as IPXMaterialMorphOffset).Diffuse;
            // Rebuilds Data.Specular from the three specular components with a W of 1 that the
            // next line overwrites with Power; Specular (0.2, 0.4, 0.6) with Power 8 gives (0.2,
            // 0.4, 0.6, 8).
            Data.Specular = new V4((this as IPXMaterialMorphOffset).Specular, 1f);
            Data.Specular.W = (this as IPXMaterialMorphOffset).Power;
            Data.Ambient = (this as IPXMaterialMorphOffset).Ambient;
            Data.EdgeColor = (this as IPXMaterialMorphOffset).EdgeColor;
            Data.Tex = (this as IPXMaterialMorphOffset).Tex;
            Data.Sphere = (this as IPXMaterialMorphOffset).Sphere;
            Data.Toon = (this as IPXMaterialMorphOffset).Toon;

            // The value fields are already written back above, so a null table skips only the
            // material index.
            if (mxTable == null) return;
            IPXMaterial mx = (this as IPXMaterialMorphOffset).Material;
            Index = (mx != null && mxTable.ContainsKey(mx)) ? mxTable[mx] : -1;
        }

        #region IPXMaterialMorphOffset メンバ

        IPXMaterial IPXMaterialMorphOffset.Material { get { return material; } set { material = value; } }
        /// <summary>
        /// Exposed as int and cast to and from OpType; a C# enum cast does not check the value, so
        /// a number outside OpType's members is stored as it is.
        /// </summary>
        int IPXMaterialMorphOffset.Op { get { return (int)Op; } set { Op = (OpType)value; } }
        V4 IPXMaterialMorphOffset.Diffuse { get { return diffuse; } set { diffuse = value; } }
        V3 IPXMaterialMorphOffset.Specular { get { return specular; } set { specular = value; } }
        V3 IPXMaterialMorphOffset.Ambient { get { return ambient; } set { ambient = value; } }
        float IPXMaterialMorphOffset.Power { get { return power; } set { power = value; } }
        /// <summary>
        /// Reads and writes Data.EdgeSize directly, which is why UpdateFromBase and ConvertToBase
        /// do not copy it.
        /// </summary>
        float IPXMaterialMorphOffset.EdgeSize { get { return Data.EdgeSize; } set { Data.EdgeSize = value; } }
        V4 IPXMaterialMorphOffset.EdgeColor { get { return edgeColor; } set { edgeColor = value; } }
        V4 IPXMaterialMorphOffset.Tex { get { return tex; } set { tex = value; } }
        V4 IPXMaterialMorphOffset.Sphere { get { return sphere; } set { sphere = value; } }
        V4 IPXMaterialMorphOffset.Toon { get { return toon; } set { toon = value; } }

        #endregion
        #region ICloneable メンバ
        object ICloneable.Clone()
        {
            return new PXMaterialMorphOffset(this);
        }

        new public PXMaterialMorphOffset Clone()
        {
            return new PXMaterialMorphOffset(this);
        }

        #endregion
    }
    public class PXUVMorphOffset : PmxUVMorph, IPXUVMorphOffset
    {
        public IPXVertex vertex;
        /// <summary>
        /// Unlike the vertex offset, the UV offset holds a V4; it is copied to and from the base
        /// Offset the same way.
        /// </summary>
        public V4 offset;

        public PXUVMorphOffset() : base()
        {
            (this as IPXUVMorphOffset).Offset = new V4();
        }
        public PXUVMorphOffset(PmxUVMorph m) : base(m)
        {
            (this as IPXUVMorphOffset).Offset = new V4();
        }
        public PXUVMorphOffset(PXUVMorphOffset m):base(m)
        {
            (this as IPXUVMorphOffset).Vertex = (m as IPXUVMorphOffset).Vertex; // 参照コピー
            (this as IPXUVMorphOffset).Offset = (m as IPXUVMorphOffset).Offset.Clone();
        }
        /// <summary>
        /// Copies the base Offset into the field, then resolves Vertex from px.Vertex, or null when
        /// Index is out of range.
        /// </summary>
        public void UpdateFromBase(IPXPmx px)
        {
            (this as IPXUVMorphOffset).Offset = Offset;
            (this as IPXUVMorphOffset).Vertex = PmdProc.IsInRange<IPXVertex>(px.Vertex, Index) ? px.Vertex[Index] : null;
        }
        public void ConvertToBase(Dictionary<IPXVertex, int> vxTable)
        {
            // Written back before the null-table check, so the UV value still reaches the base
            // when no table is given.
            Offset = (this as IPXUVMorphOffset).Offset;

            if (vxTable == null) return;
            IPXVertex vx = (this as IPXUVMorphOffset).Vertex;
            Index = (vx != null && vxTable.ContainsKey(vx)) ? vxTable[vx] : -1;
        }

        #region IPXUVMorphOffset メンバ

        IPXVertex IPXUVMorphOffset.Vertex { get { return vertex; } set { vertex = value; } }
        V4 IPXUVMorphOffset.Offset { get { return offset; } set { offset = value; } }

        #endregion
        #region ICloneable メンバ

        object ICloneable.Clone()
        {
            return new PXUVMorphOffset(this);
        }

        new public PXUVMorphOffset Clone()
        {
            return new PXUVMorphOffset(this);
        }

        #endregion
    }

    /// <summary>
    /// Display-node entry that refers to a bone; its Index is a position in the bone list.
    /// </summary>
    public class PXBoneNodeItem : PmxNode.NodeElement, IPXBoneNodeItem
    {
        public IPXBone bone;

        public PXBoneNodeItem() : base() { }
        public PXBoneNodeItem(PmxNode.NodeElement n) : base(n) { }
        public PXBoneNodeItem(PXBoneNodeItem item) : base(item)
        {
            (this as IPXBoneNodeItem).Bone = (item as IPXBoneNodeItem).Bone; // 参照コピー
        }
        /// <summary>
        /// Resolves Bone from px.Bone by Index, or null when PmdProc.IsInRange rejects the index.
        /// </summary>
        public void UpdateFromBase(IPXPmx px)
        {
            (this as IPXBoneNodeItem).Bone = PmdProc.IsInRange<IPXBone>(px.Bone, Index) ? px.Bone[Index] : null;
        }
        /// <summary>
        /// A null table leaves Index unchanged; a missing or unknown bone gives -1.
        /// </summary>
        public void ConvertToBase(Dictionary<IPXBone, int> bxTable)
        {
            if (bxTable == null) return;
            IPXBone bx = (this as IPXBoneNodeItem).Bone;
            Index = (bx != null && bxTable.ContainsKey(bx)) ? bxTable[bx] : -1;
        }
        #region IPXBoneNodeItem メンバ

        IPXBone IPXBoneNodeItem.Bone { get { return bone; } set { bone = value; } }

        #endregion
        #region IPXNodeItem メンバ

        /// <summary>
        /// IsBone returns true and BoneItem returns this object, so code holding an IPXNodeItem can
        /// take the bone branch without a type test; MorphItem is always null here.
        /// </summary>
        bool IPXNodeItem.IsBone { get { return true; } }
        bool IPXNodeItem.IsMorph { get { return false; } }
        IPXBoneNodeItem IPXNodeItem.BoneItem { get { return this as IPXBoneNodeItem; } }
        IPXMorphNodeItem IPXNodeItem.MorphItem { get { return null; } }

        #endregion
        #region ICloneable メンバ

        object ICloneable.Clone()
        {
            return new PXBoneNodeItem(this);
        }

        new public PXBoneNodeItem Clone()
        {
            return new PXBoneNodeItem(this);
        }

        #endregion
    }
    public class PXMorphNodeItem : PmxNode.NodeElement, IPXMorphNodeItem
    {
        /// <summary>
        /// Morph this node entry points at, resolved from and written back to Index.
        /// </summary>
        public IPXMorph morph;

        public PXMorphNodeItem() : base() { }
        public PXMorphNodeItem(PmxNode.NodeElement n) : base(n) { }
        public PXMorphNodeItem(PXMorphNodeItem item) : base(item)
        {
            (this as IPXMorphNodeItem).Morph = (item as IPXMorphNodeItem).Morph; // 参照コピー
        }
        /// <summary>
        /// Resolves Morph from px.Morph by Index, or null when the index is out of range.
        /// </summary>
        public void UpdateFromBase(IPXPmx px)
        {
            (this as IPXMorphNodeItem).Morph = PmdProc.IsInRange<IPXMorph>(px.Morph, Index) ? px.Morph[Index] : null;
        }
        /// <summary>
        /// A null table leaves Index unchanged; otherwise Index becomes the morph's position in the
        /// table, or -1 when the morph is null or absent.
        /// </summary>
        public void ConvertToBase(Dictionary<IPXMorph, int> mxTable)
        {
            if (mxTable == null) return;
            IPXMorph mx = (this as IPXMorphNodeItem).Morph;
            Index = (mx != null && mxTable.ContainsKey(mx)) ? mxTable[mx] : -1;
        }

        #region IPXMorphNodeItem メンバ

        IPXMorph IPXMorphNodeItem.Morph { get { return morph; } set { morph = value; } }

        #endregion
        #region IPXNodeItem メンバ

        /// <summary>
        /// The mirror of the bone entry: IsMorph is true, MorphItem returns this object and
        /// BoneItem is always null.
        /// </summary>
        bool IPXNodeItem.IsBone { get { return false; } }
        bool IPXNodeItem.IsMorph { get { return true; } }
        IPXBoneNodeItem IPXNodeItem.BoneItem { get { return null; } }

        IPXMorphNodeItem IPXNodeItem.MorphItem { get { return this as IPXMorphNodeItem; } }

        #endregion
        #region ICloneable メンバ

        object ICloneable.Clone()
        {
            return new PXMorphNodeItem(this);
        }

        /// <summary>
        /// Hides the base Clone so the result is typed as PXMorphNodeItem; the copy shares the same
        /// IPXMorph reference.
        /// </summary>
        new public PXMorphNodeItem Clone()
        {
            return new PXMorphNodeItem(this);
        }

        #endregion
    }
}
