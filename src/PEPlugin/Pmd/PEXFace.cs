/*
 * Holds a triangle as three PEXVertex references exposed through IPEXFace. The two copy paths
 * differ: the copy constructor clones each vertex, while Clone() builds a face over the same three
 * vertex objects.
 */
using System;

namespace PEPlugin.Pmd
{
    public class PEXFace : IPEXFace, ICloneable
    {
        public PEXVertex m_v1 = null;
        public PEXVertex m_v2 = null;
        public PEXVertex m_v3 = null;

        public PEXFace() : base() { }
        /// <summary>
        /// Every vertex of f must be set and implement ICloneable, because each is cast and cloned
        /// without a null check.
        /// </summary>
        public PEXFace(PEXFace f)
        {
            this.Vertex1 = (IPEXVertex)(((ICloneable)f.Vertex1).Clone());
            this.Vertex2 = (IPEXVertex)(((ICloneable)f.Vertex2).Clone());
            this.Vertex3 = (IPEXVertex)(((ICloneable)f.Vertex3).Clone());
        }

        public IPEXVertex Vertex1 { get { return m_v1; } set { m_v1 = (PEXVertex)value; } }
        public IPEXVertex Vertex2 { get { return m_v2; } set { m_v2 = (PEXVertex)value; } }
        public IPEXVertex Vertex3 { get { return m_v3; } set { m_v3 = (PEXVertex)value; } }

        public virtual object Clone() {
            return new PEXFace()
            {
                Vertex1 = Vertex1,
                Vertex2 = Vertex2,
                Vertex3 = Vertex3
            };
        }
    }
}
