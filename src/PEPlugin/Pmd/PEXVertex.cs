/*
 * Extends a vertex with up to two PEXBone references, while position, normal, texture coordinate,
 * weight and edge flag stay in the base IPEVertex. Copies share the bone objects, and a vertex
 * converted from a plain PEVertex has both bones cleared.
 */
using System;

namespace PEPlugin.Pmd
{
    public class PEXVertex : PEVertex, IPEXVertex, ICloneable
    {
        public PEXBone m_bone1 = null;
        public PEXBone m_bone2 = null;

        public PEXVertex() : base() { }
        public PEXVertex(PEVertex v) : base(v) { m_bone1 = null; m_bone2 = null; }
        public PEXVertex(PEXVertex v) : base(v)
        {
            this.m_bone1 = v.m_bone1;
            this.m_bone2 = v.m_bone2;
        }

        IPEVector3 IPEXVertex.Position { get { return ((IPEVertex)this).Position; } set { ((IPEVertex)this).Position = value; } }
        IPEVector3 IPEXVertex.Normal { get { return ((IPEVertex)this).Normal; } set { ((IPEVertex)this).Normal = value; } }
        IPEVector2 IPEXVertex.TextureUV { get { return ((IPEVertex)this).TextureUV; } set { ((IPEVertex)this).TextureUV = value; } }

        /// <summary>
        /// The setters cast to PEXBone, so other IPEXBone implementations throw
        /// InvalidCastException. The primitive builder sets Bone1 with weight 100 and Bone2 to
        /// null.
        /// </summary>
        IPEXBone IPEXVertex.Bone1 { get { return m_bone1; } set { m_bone1 = (PEXBone)value; } }
        IPEXBone IPEXVertex.Bone2 { get { return m_bone2; } set { m_bone2 = (PEXBone)value; } }
        int IPEXVertex.Weight { get { return ((IPEVertex)this).Weight; } set { ((IPEVertex)this).Weight = value; } }
        bool IPEXVertex.NonEdgeFlag { get { return ((IPEVertex)this).NonEdgeFlag; } set { ((IPEVertex)this).NonEdgeFlag = value; } }

        object ICloneable.Clone() { return new PEXVertex(this); }
        public PEXVertex Clone() { return new PEXVertex(this); }
    }
}
