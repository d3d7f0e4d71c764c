/*
 * Extends an IK setting with the IK bone, the target bone and the chain of link bones, all held as
 * bone references. LoopCount and LimitOnce are forwarded to the base IPEIK.
 */
using System;
using System.Collections.Generic;

namespace PEPlugin.Pmd
{
    public class PEXIK : PEIK, IPEXIK, ICloneable
    {
        public PEXBone m_ik;
        public PEXBone m_target;
        public List<IPEXBone> m_linkList;

        public PEXIK() : base() { m_linkList = new List<IPEXBone>(); }
        public PEXIK(PEIK ik) : base(ik) { m_linkList = new List<IPEXBone>(); }
        /// <summary>
        /// The copy gets its own link list filled with the same bone objects. Reordering one chain
        /// leaves the other alone, but both refer to the same bones.
        /// </summary>
        public PEXIK(PEXIK ik) : base(ik)
        {
            this.m_ik = ik.m_ik;
            this.m_target = ik.m_target;
            this.m_linkList = new List<IPEXBone>();
            this.m_linkList.AddRange(ik.m_linkList);
        }

        IPEXBone IPEXIK.IK { get { return m_ik; } set { m_ik = (PEXBone)value; } }
        IPEXBone IPEXIK.Target { get { return m_target; } set { m_target = (PEXBone)value; } }
        IList<IPEXBone> IPEXIK.Links { get { return m_linkList; } }
        int IPEXIK.LoopCount { get { return ((IPEIK)this).LoopCount; } set { ((IPEIK)this).LoopCount = value; } }
        float IPEXIK.LimitOnce { get { return ((IPEIK)this).LimitOnce; } set { ((IPEIK)this).LimitOnce = value; } }

        object ICloneable.Clone() { return new PEXIK(this); }
        public PEXIK Clone() { return new PEXIK(this); }
    }
}
