/*
 * Declares the PMD-form part interfaces, in which one part names another by an int: a vertex's
 * Bone1 and Bone2, a bone's Parent, To and IKParent, an IK's IK, Target and Links, an expression
 * offset's Index, a body's Bone, and a joint's BodyA and BodyB. IPEPmd itself lists only the
 * header, vertices, bones and expressions. Vectors use the shared IPEVector2, IPEVector3 and
 * IPEVector4 interfaces, not the SDX classes.
 */
using System;
using System.Collections.Generic;

namespace PEPlugin.Pmd
{
    /// <summary>
    /// A model in PMD form, whose parts refer to each other by index.
    /// </summary>
    public interface IPEPmd
    {
        IPEHeader Header { get; }

        IList<IPEVertex> Vertex { get; }

        IList<IPEBone> Bone { get; }

        IList<IPEExpression> Expression { get; }
    }

    public interface IPEHeader
    {
        float Version { get; set; }

        string ModelName { get; set; }

        string ModelNameE { get; set; }

        string Comment { get; set; }

        string CommentE { get; set; }

        bool EnglishName { get; set; }
    }

    public interface IPEVertex
    {
        IPEVector3 Position { get; set; }

        IPEVector3 Normal { get; set; }

        IPEVector2 TextureUV { get; set; }

        int Bone1 { get; set; }

        int Bone2 { get; set; }

        /// <summary>
        /// Weight is a single int, while IPXVertex carries float Weight1 to Weight4, and only Bone1
        /// and Bone2 can name a bone here.
        /// </summary>
        int Weight { get; set; }

        bool NonEdgeFlag { get; set; }
    }

    public interface IPEMaterial
    {
        string Name { get; set; }

        IPEVector4 Diffuse { get; set; }

        IPEVector3 Specular { get; set; }

        IPEVector3 Ambient { get; set; }

        float Shininess { get; set; }

        int Toon { get; set; }

        bool Edge { get; set; }

        /// <summary>
        /// A material here holds only this count and no face list; IPEXMaterial and IPXMaterial
        /// keep a Faces list instead.
        /// </summary>
        int FaceVertexCount { get; set; }

        string TextureFileName { get; set; }

        string SphereFileName { get; set; }
    }

    public interface IPEBone
    {
        string Name { get; set; }

        string NameE { get; set; }

        int Parent { get; set; }

        int To { get; set; }

        IPEVector3 Position { get; set; }

        /// <summary>
        /// Several BoneKind names share one value, so a comparison with == can't tell IKEffected
        /// from KneeMoving, or Sync from IK2Pair.
        /// </summary>
        BoneKind Kind { get; set; }

        int IKParent { get; set; }
    }

    public interface IPEIK
    {
        int IK { get; set; }

        int Target { get; set; }

        int LoopCount { get; set; }

        float LimitOnce { get; set; }

        /// <summary>
        /// Links has no setter, so links are changed through the returned list itself.
        /// </summary>
        IList<int> Links { get; }
    }

    public interface IPEExpression
    {
        string Name { get; set; }

        string NameE { get; set; }

        ExpressionCategory Category { get; set; }

        IList<IPEExpressionOffset> Offsets { get; }

        /// <summary>
        /// Enable has no setter, so nothing done through this interface can switch an expression on
        /// or off.
        /// </summary>
        bool Enable { get; }
    }

    public interface IPEExpressionOffset : ICloneable
    {
        /// <summary>
        /// Index is a plain int, where IPEXExpressionOffset holds the vertex object.
        /// </summary>
        int Index { get; set; }

        IPEVector3 Offset { get; set; }
    }

    public interface IPEFrameBone
    {
        string Name { get; set; }

        string NameE { get; set; }

        IList<int> Bones { get; }
    }

    public interface IPEBody
    {
        string Name { get; set; }

        BodyMode Mode { get; set; }

        int Bone { get; set; }

        int Group { get; set; }

        /// <summary>
        /// PassGroup has no setter, so the array can't be replaced through this interface, and the
        /// type doesn't fix its length.
        /// </summary>
        bool[] PassGroup { get; }

        BodyBoxKind BoxKind { get; set; }

        IPEVector3 BoxSize { get; set; }

        IPEVector3 Position { get; set; }

        IPEVector3 Rotation { get; set; }

        float Mass { get; set; }

        float PositionDamping { get; set; }

        float RotationDamping { get; set; }

        float Restitution { get; set; }

        float Friction { get; set; }
    }

    public interface IPEJoint
    {
        string Name { get; set; }

        int BodyA { get; set; }

        int BodyB { get; set; }

        IPEVector3 Position { get; set; }

        IPEVector3 Rotation { get; set; }

        IPEVector3 Limit_MoveLow { get; set; }

        IPEVector3 Limit_MoveHigh { get; set; }

        IPEVector3 Limit_AngleLow { get; set; }

        IPEVector3 Limit_AngleHigh { get; set; }

        IPEVector3 SpringConst_Move { get; set; }

        IPEVector3 SpringConst_Rotate { get; set; }
    }
}
