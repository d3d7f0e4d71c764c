/*
 * Wraps a rigid body so it can be edited through IPEXBody. Every property except Bone reads and
 * writes the base class's IPEBody values. The attached bone is held here as a PEXBone object
 * reference rather than in the base, and copies and clones share that bone object instead of
 * duplicating it.
 */
using System;

namespace PEPlugin.Pmd
{
    public class PEXBody : PEBody, IPEXBody, ICloneable
    {
        /// <summary>
        /// Bone this body follows. It is null after the parameterless or PEBody constructor, and
        /// the PEXBody copy constructor shares it rather than copying it.
        /// </summary>
        public PEXBone m_bone;

        public PEXBody() : base() { }
        public PEXBody(PEBody bd) : base(bd) { }
        public PEXBody(PEXBody bd) : base(bd) { m_bone = bd.m_bone; }

        string IPEXBody.Name { get { return ((IPEBody)this).Name; } set { ((IPEBody)this).Name = value; } }
        BodyMode IPEXBody.Mode { get { return ((IPEBody)this).Mode; } set { ((IPEBody)this).Mode = value; } }

        /// <summary>
        /// The setter casts to PEXBone, so assigning any other IPEXBone implementation throws
        /// InvalidCastException; null is accepted and detaches the bone.
        /// </summary>
        IPEXBone IPEXBody.Bone { get { return m_bone; } set { m_bone = (PEXBone)value; } }

        int IPEXBody.Group { get { return ((IPEBody)this).Group; } set { ((IPEBody)this).Group = value; } }
        bool[] IPEXBody.PassGroup { get { return ((IPEBody)this).PassGroup; } }
        BodyBoxKind IPEXBody.BoxKind { get { return ((IPEBody)this).BoxKind; } set { ((IPEBody)this).BoxKind = value; } }
        IPEVector3 IPEXBody.BoxSize { get { return ((IPEBody)this).BoxSize; } set { ((IPEBody)this).BoxSize = value; } }
        IPEVector3 IPEXBody.Position { get { return ((IPEBody)this).Position; } set { ((IPEBody)this).Position = value; } }
        IPEVector3 IPEXBody.Rotation { get { return ((IPEBody)this).Rotation; } set { ((IPEBody)this).Rotation = value; } }
        float IPEXBody.Mass { get { return ((IPEBody)this).Mass; } set { ((IPEBody)this).Mass = value; } }
        float IPEXBody.PositionDamping { get { return ((IPEBody)this).PositionDamping; } set { ((IPEBody)this).PositionDamping = value; } }
        float IPEXBody.RotationDamping { get { return ((IPEBody)this).RotationDamping; } set { ((IPEBody)this).RotationDamping = value; } }
        float IPEXBody.Restitution { get { return ((IPEBody)this).Restitution; } set { ((IPEBody)this).Restitution = value; } }
        float IPEXBody.Friction { get { return ((IPEBody)this).Friction; } set { ((IPEBody)this).Friction = value; } }

        object ICloneable.Clone() { return new PEXBody(this); }
        public PEXBody Clone() { return new PEXBody(this); }
    }
}
