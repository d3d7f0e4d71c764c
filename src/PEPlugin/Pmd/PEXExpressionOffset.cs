/*
 * Pairs a base expression offset vector with the PEXVertex it moves. Copies share that vertex
 * object, and a PEExpressionOffset converted in starts with no vertex.
 */
using System;
using PEPlugin;

namespace PEPlugin.Pmd
{
    public class PEXExpressionOffset : PEExpressionOffset, IPEXExpressionOffset, ICloneable
    {
        public PEXVertex m_vertex;

        public PEXExpressionOffset() : base() { }
        public PEXExpressionOffset(PEExpressionOffset of) : base(of) { }
        public PEXExpressionOffset(PEXExpressionOffset of) : base(of) { m_vertex = of.m_vertex; }

        /// <summary>
        /// The setter casts to PEXVertex, so another IPEXVertex implementation throws
        /// InvalidCastException.
        /// </summary>
        IPEXVertex IPEXExpressionOffset.Vertex { get { return m_vertex; } set { m_vertex = (PEXVertex)value; } }
        IPEVector3 IPEXExpressionOffset.Offset { get { return ((IPEExpressionOffset)this).Offset; } set { ((IPEExpressionOffset)this).Offset = value; } }

        object ICloneable.Clone() { return new PEXExpressionOffset(this); }
        public PEXExpressionOffset Clone() { return new PEXExpressionOffset(this); }
    }
}
