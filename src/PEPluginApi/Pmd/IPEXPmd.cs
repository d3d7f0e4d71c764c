/*
 * Declares the object-linked PMD interfaces, one for each IPEPmd part. Where the index form holds
 * an int, this form holds the part itself: an IPEXBone for a vertex's bones, a bone's Parent, To
 * and IKParent, IK bones and links, frame bones and a body's bone; an IPEXBody for a joint's
 * bodies; an IPEXVertex for faces and expression offsets. Faces live in each material's Faces
 * list, so no material carries a vertex count. IPEXPmd itself declares no members.
 */
using System;
using System.Collections.Generic;

namespace PEPlugin.Pmd
{
    /// <summary>
    /// A model in PMD form whose parts refer to each other by object ("X" model).
    /// </summary>
    public interface IPEXPmd
    {
    }

    public interface IPEXVertex
    {
        IPEVector3 Position { get; set; }

        IPEVector3 Normal { get; set; }

        IPEVector2 TextureUV { get; set; }

        IPEXBone Bone1 { get; set; }

        IPEXBone Bone2 { get; set; }

        int Weight { get; set; }

        bool NonEdgeFlag { get; set; }
    }

    public interface IPEXFace : ICloneable
    {
        /// <summary>
        /// A face's three vertices have no setters here, unlike those of IPXFace.
        /// </summary>
        IPEXVertex Vertex1 { get; }

        IPEXVertex Vertex2 { get; }

        IPEXVertex Vertex3 { get; }
    }

    public interface IPEXMaterial
    {
        string Name { get; set; }

        IPEVector4 Diffuse { get; set; }

        IPEVector3 Specular { get; set; }

        IPEVector3 Ambient { get; set; }

        float Shininess { get; set; }

        int Toon { get; set; }

        bool Edge { get; set; }

        string TextureFileName { get; set; }

        string SphereFileName { get; set; }

        IList<IPEXFace> Faces { get; }
    }

    public interface IPEXBone
    {
        string Name { get; set; }

        string NameE { get; set; }

        BoneKind Kind { get; set; }

        IPEVector3 Position { get; set; }

        IPEXBone Parent { get; set; }

        IPEXBone To { get; set; }

        IPEXBone IKParent { get; set; }

        /// <summary>
        /// RotationRatio has no counterpart in IPEBone, whose IKParent is an int; here IKParent is
        /// a bone object.
        /// </summary>
        int RotationRatio { get; set; }
    }

    public interface IPEXIK
    {
        IPEXBone IK { get; set; }

        IPEXBone Target { get; set; }

        IList<IPEXBone> Links { get; }

        int LoopCount { get; set; }

        float LimitOnce { get; set; }
    }

    public interface IPEXExpression
    {
        string Name { get; set; }

        string NameE { get; set; }

        ExpressionCategory Category { get; set; }

        /// <summary>
        /// Unlike IPEExpression, this form has no Enable member.
        /// </summary>
        IList<IPEXExpressionOffset> Offsets { get; }
    }

    public interface IPEXExpressionOffset : ICloneable
    {
        IPEXVertex Vertex { get; set; }

        IPEVector3 Offset { get; set; }
    }

    public interface IPEXFrameBone
    {
        string Name { get; set; }

        string NameE { get; set; }

        IList<IPEXBone> Bones { get; }
    }

    public interface IPEXBody
    {
        string Name { get; set; }

        BodyMode Mode { get; set; }

        IPEXBone Bone { get; set; }

        int Group { get; set; }

        /// <summary>
        /// As in the index form, PassGroup has only a getter.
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

    public interface IPEXJoint
    {
        string Name { get; set; }

        /// <summary>
        /// BodyA and BodyB are body objects, not indices, so reordering a body list leaves a joint
        /// still pointing at the same bodies.
        /// </summary>
        IPEXBody BodyA { get; set; }

        IPEXBody BodyB { get; set; }

        IPEVector3 Position { get; set; }

        IPEVector3 Rotation { get; set; }

        IPEVector3 Limit_MoveLow { get; set; }

        IPEVector3 Limit_MoveHigh { get; set; }

        IPEVector3 Limit_AngleLow { get; set; }

        IPEVector3 Limit_AngleHigh { get; set; }

        IPEVector3 SpringConst_Move { get; set; }

        IPEVector3 SpringConst_Rotate { get; set; }
    }

    /// <summary>
    /// Adds primitive shapes to an "X" model.
    /// </summary>
    public interface IPEXPrimitiveBuilder
    {
    }
}
