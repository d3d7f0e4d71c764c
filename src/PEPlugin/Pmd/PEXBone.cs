/*
 * Extends a bone with links to related bones, held as PEXBone references, and an integer rotation
 * ratio. These and the base bone's name, kind and position are exposed through IPEXBone. Copying
 * keeps the same related-bone objects, so a clone points at the original's Parent, To and IKParent
 * bones.
 */
using System;

namespace PEPlugin.Pmd
{
    public class PEXBone : PEBone, IPEXBone, ICloneable
    {
        public PEXBone m_parent = null;
        public PEXBone m_to = null;
        public PEXBone m_IKParent = null;
        /// <summary>
        /// Backs RotationRatio; it is stored and copied as given, with no range check here.
        /// </summary>
        public int m_ratio = 0;

        public PEXBone() : base() { }
        public PEXBone(PEBone b) : base(b) { }
        public PEXBone(PEXBone b) : base(b)
        {
            this.m_parent = b.m_parent;
            this.m_to = b.m_to;
            this.m_IKParent = b.m_IKParent;
            this.m_ratio = b.m_ratio;
        }

        string IPEXBone.Name { get { return ((IPEBone)this).Name; } set { ((IPEBone)this).Name = value; } }
        string IPEXBone.NameE { get { return ((IPEBone)this).NameE; } set { ((IPEBone)this).NameE = value; } }
        BoneKind IPEXBone.Kind { get { return ((IPEBone)this).Kind; } set { ((IPEBone)this).Kind = value; } }
        IPEVector3 IPEXBone.Position { get { return ((IPEBone)this).Position; } set { ((IPEBone)this).Position = value; } }

        /// <summary>
        /// Each relation setter casts to PEXBone, so other IPEXBone implementations throw
        /// InvalidCastException, while null clears the link.
        /// </summary>
        IPEXBone IPEXBone.Parent { get { return m_parent; } set { m_parent = (PEXBone)value; } }
        IPEXBone IPEXBone.To { get { return m_to; } set { m_to = (PEXBone)value; } }
        IPEXBone IPEXBone.IKParent { get { return m_IKParent; } set { m_IKParent = (PEXBone)value; } }
        int IPEXBone.RotationRatio { get { return m_ratio; } set { m_ratio = value; } }

        object ICloneable.Clone() { return new PEXBone(this); }
        public PEXBone Clone() { return new PEXBone(this); }
    }
}
