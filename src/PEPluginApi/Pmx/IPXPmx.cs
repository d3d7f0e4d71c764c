/*
 * Declares the PMX model interfaces. Parts link to each other by object, and geometry uses the V2,
 * V3, V4 and Q classes of PEPlugin.SDX instead of the IPEVector interfaces. The model lists
 * vertices, materials (each with its own Faces), bones (each exposing an IK), morphs, display
 * nodes, bodies and joints. FromFile, ToFile and FilePath tie the model to a file, and most part
 * interfaces are ICloneable, morph offsets through IPXMorphOffset.
 */
using System;
using System.Collections.Generic;
using PEPlugin.Pmd;
using PEPlugin.SDX;

namespace PEPlugin.Pmx
{
    /// <summary>
    /// A PMX model whose parts refer to each other by object.
    /// </summary>
    public interface IPXPmx
    {
        IPXHeader Header { get; }

        IPXModelInfo ModelInfo { get; }

        IList<IPXVertex> Vertex { get; }

        IList<IPXMaterial> Material { get; }

        IList<IPXBone> Bone { get; }

        IList<IPXMorph> Morph { get; }

        /// <summary>
        /// RootNode and ExpressionNode have no setters and are declared apart from the Node list.
        /// </summary>
        IPXNode RootNode { get; }

        IPXNode ExpressionNode { get; }

        IList<IPXNode> Node { get; }

        IList<IPXBody> Body { get; }

        IList<IPXJoint> Joint { get; }

        string FilePath { get; set; }

        /// <summary>Drops what refers to objects outside the model.</summary>
        void Normalize();

        void Clear();

        void FromFile(string path);

        void ToFile(string path);
    }

    public interface IPXHeader
    {
        float Version { get; set; }

        int StringEncode { get; set; }

        /// <summary>
        /// UVACount is a separate int, and every vertex still exposes all four UVA members whatever
        /// its value.
        /// </summary>
        int UVACount { get; set; }
    }

    public interface IPXModelInfo
    {
        string ModelName { get; set; }

        string ModelNameE { get; set; }

        string Comment { get; set; }

        string CommentE { get; set; }
    }

    public interface IPXVertex : ICloneable
    {
        V3 Position { get; set; }

        V3 Normal { get; set; }

        V2 UV { get; set; }

        V4 UVA1 { get; set; }

        V4 UVA2 { get; set; }

        V4 UVA3 { get; set; }

        V4 UVA4 { get; set; }

        /// <summary>
        /// There are four bone slots with float weights, against the two bones and single int
        /// Weight of the PMD forms.
        /// </summary>
        IPXBone Bone1 { get; set; }

        IPXBone Bone2 { get; set; }

        IPXBone Bone3 { get; set; }

        IPXBone Bone4 { get; set; }

        float Weight1 { get; set; }

        float Weight2 { get; set; }

        float Weight3 { get; set; }

        float Weight4 { get; set; }

        bool SDEF { get; set; }

        V3 SDEF_C { get; set; }

        V3 SDEF_R0 { get; set; }

        V3 SDEF_R1 { get; set; }

        float EdgeScale { get; set; }
    }

    public interface IPXFace : ICloneable
    {
        /// <summary>
        /// Face vertices are settable here, unlike IPEXFace's, so an existing face can be pointed
        /// at other vertices.
        /// </summary>
        IPXVertex Vertex1 { get; set; }

        IPXVertex Vertex2 { get; set; }

        IPXVertex Vertex3 { get; set; }
    }

    public interface IPXMaterial : ICloneable
    {
        string Name { get; set; }

        string NameE { get; set; }

        V4 Diffuse { get; set; }

        V3 Specular { get; set; }

        V3 Ambient { get; set; }

        float Power { get; set; }

        bool BothDraw { get; set; }

        bool Shadow { get; set; }

        bool SelfShadowMap { get; set; }

        bool SelfShadow { get; set; }

        bool Edge { get; set; }

        V4 EdgeColor { get; set; }

        float EdgeSize { get; set; }

        /// <summary>
        /// Tex, Sphere and Toon are strings here, where both PMD material forms hold Toon as an
        /// int.
        /// </summary>
        string Tex { get; set; }

        string Sphere { get; set; }

        SphereType SphereMode { get; set; }

        string Toon { get; set; }

        string Memo { get; set; }

        /// <summary>
        /// Faces belong to the material; IPXPmx has no face list of its own.
        /// </summary>
        IList<IPXFace> Faces { get; }
    }

    public interface IPXBone : ICloneable
    {
        string Name { get; set; }

        string NameE { get; set; }

        V3 Position { get; set; }

        IPXBone Parent { get; set; }

        /// <summary>
        /// ToBone holds a bone object, and ToOffset is a separate V3 beside it.
        /// </summary>
        IPXBone ToBone { get; set; }

        V3 ToOffset { get; set; }

        bool IsRotation { get; set; }

        bool IsTranslation { get; set; }

        bool Visible { get; set; }

        bool Controllable { get; set; }

        bool IsAppendRotation { get; set; }

        bool IsAppendTranslation { get; set; }

        bool IsFixAxis { get; set; }

        bool IsLocalFrame { get; set; }

        bool IsAfterPhysics { get; set; }

        bool IsExternal { get; set; }

        /// <summary>Sets the flags that make the bone act as a PMD bone of the kind.</summary>
        void SetPMDBoneKind(BoneKind kind);

        int Level { get; set; }

        IPXBone AppendParent { get; set; }

        float AppendRatio { get; set; }

        V3 FixAxis { get; set; }

        void SetLocalAxis(V3 x, V3 z);

        /// <summary>
        /// SetLocalAxis takes only x and z, yet GetLocalAxis returns x, y and z, so the y it
        /// returns was never passed in.
        /// </summary>
        void GetLocalAxis(out V3 x, out V3 y, out V3 z);

        int ExternalKey { get; set; }

        bool IsIK { get; set; }

        /// <summary>
        /// IK has no setter, so IK settings are changed on the object it returns; IsIK is a flag
        /// kept apart from it.
        /// </summary>
        IPXIK IK { get; }
    }

    public interface IPXIK
    {
        IPXBone Target { get; set; }

        int LoopCount { get; set; }

        float Angle { get; set; }

        IList<IPXIKLink> Links { get; }
    }

    public interface IPXIKLink : ICloneable
    {
        IPXBone Bone { get; set; }

        bool IsLimit { get; set; }

        V3 Low { get; set; }

        V3 High { get; set; }
    }

    public interface IPXMorph : ICloneable
    {
        string Name { get; set; }

        string NameE { get; set; }

        int Panel { get; set; }

        /// <summary>
        /// There are five read-only Is flags for the nine MorphKind values, and none of them can be
        /// set directly.
        /// </summary>
        MorphKind Kind { get; set; }

        bool IsVertex { get; }

        bool IsBone { get; }

        bool IsMaterial { get; }

        bool IsGroup { get; }

        bool IsUV { get; }

        IList<IPXMorphOffset> Offsets { get; }
    }

    /// <summary>
    /// One offset of a morph; its kind is that of the morph.
    /// </summary>
    public interface IPXMorphOffset : ICloneable
    {
    }

    public interface IPXVertexMorphOffset : IPXMorphOffset
    {
        IPXVertex Vertex { get; set; }

        V3 Offset { get; set; }
    }

    public interface IPXUVMorphOffset : IPXMorphOffset
    {
        IPXVertex Vertex { get; set; }

        V4 Offset { get; set; }
    }

    public interface IPXBoneMorphOffset : IPXMorphOffset
    {
        IPXBone Bone { get; set; }

        V3 Translation { get; set; }

        Q Rotaion { get; set; }
    }

    public interface IPXMaterialMorphOffset : IPXMorphOffset
    {
        IPXMaterial Material { get; set; }

        int Op { get; set; }

        V4 Diffuse { get; set; }

        V3 Specular { get; set; }

        V3 Ambient { get; set; }

        float Power { get; set; }

        float EdgeSize { get; set; }

        V4 EdgeColor { get; set; }

        /// <summary>
        /// In a material morph, Tex, Sphere and Toon are V4 values, while on IPXMaterial the same
        /// names are strings.
        /// </summary>
        V4 Tex { get; set; }

        V4 Sphere { get; set; }

        V4 Toon { get; set; }
    }

    public interface IPXGroupMorphOffset : IPXMorphOffset
    {
        IPXMorph Morph { get; set; }

        float Ratio { get; set; }
    }

    public interface IPXNode : ICloneable
    {
        string Name { get; set; }

        string NameE { get; set; }

        IList<IPXNodeItem> Items { get; }
    }

    /// <summary>
    /// One item of a display frame: a bone or a morph.
    /// </summary>
    public interface IPXNodeItem : ICloneable
    {
        /// <summary>
        /// Every node item declares both BoneItem and MorphItem, alongside the IsBone and IsMorph
        /// flags.
        /// </summary>
        bool IsBone { get; }

        bool IsMorph { get; }

        IPXBoneNodeItem BoneItem { get; }

        IPXMorphNodeItem MorphItem { get; }
    }

    /// <summary>
    /// Because this interface derives from IPXNodeItem, a bone item also exposes MorphItem and
    /// IsMorph.
    /// </summary>
    public interface IPXBoneNodeItem : IPXNodeItem
    {
        IPXBone Bone { get; set; }
    }

    public interface IPXMorphNodeItem : IPXNodeItem
    {
        IPXMorph Morph { get; set; }
    }

    public interface IPXBody : ICloneable
    {
        string Name { get; set; }

        string NameE { get; set; }

        BodyMode Mode { get; set; }

        IPXBone Bone { get; set; }

        int Group { get; set; }

        /// <summary>
        /// As in the PMD forms, PassGroup has only a getter.
        /// </summary>
        bool[] PassGroup { get; }

        BodyBoxKind BoxKind { get; set; }

        V3 BoxSize { get; set; }

        V3 Position { get; set; }

        V3 Rotation { get; set; }

        float Mass { get; set; }

        float PositionDamping { get; set; }

        float RotationDamping { get; set; }

        float Restitution { get; set; }

        float Friction { get; set; }
    }

    public interface IPXJoint : ICloneable
    {
        string Name { get; set; }

        string NameE { get; set; }

        IPXBody BodyA { get; set; }

        /// <summary>
        /// BodyA and BodyB are body objects, so a joint keeps its bodies when the Body list is
        /// reordered.
        /// </summary>
        IPXBody BodyB { get; set; }

        /// <summary>
        /// Kind has no counterpart in IPEJoint or IPEXJoint.
        /// </summary>
        JointKind Kind { get; set; }

        V3 Position { get; set; }

        V3 Rotation { get; set; }

        V3 Limit_MoveLow { get; set; }

        V3 Limit_MoveHigh { get; set; }

        V3 Limit_AngleLow { get; set; }

        V3 Limit_AngleHigh { get; set; }

        V3 SpringConst_Move { get; set; }

        V3 SpringConst_Rotate { get; set; }
    }

    /// <summary>
    /// Adds primitive shapes to a PMX model.
    /// </summary>
    public interface IPXPrimitiveBuilder
    {
    }
}
