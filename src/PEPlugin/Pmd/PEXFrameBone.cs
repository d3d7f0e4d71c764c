/*
 * Extends a frame node with a list of bones exposed through IPEXFrameBone.Bones, and forwards name
 * and English name to the base IPEFrameBone. A node converted from a plain PEFrameNode starts with
 * an empty bone list.
 */
using System;
using System.Collections.Generic;

namespace PEPlugin.Pmd
{
    public class PEXFrameBone : PEFrameNode, IPEXFrameBone, ICloneable
    {
        public List<IPEXBone> m_boneList;

        public PEXFrameBone() : base() { m_boneList = new List<IPEXBone>(); }
        public PEXFrameBone(PEFrameNode fb) : base(fb) { m_boneList = new List<IPEXBone>(); }
        /// <summary>
        /// The source frame's bone list is copied, so the copy and Clone() list the same bones.
        /// </summary>
        public PEXFrameBone(PEXFrameBone fb) : base(fb) { m_boneList = new List<IPEXBone>(fb.m_boneList); }

        string IPEXFrameBone.Name { get { return ((IPEFrameBone)this).Name; } set { ((IPEFrameBone)this).Name = value; } }
        string IPEXFrameBone.NameE { get { return ((IPEFrameBone)this).NameE; } set { ((IPEFrameBone)this).NameE = value; } }

        /// <summary>
        /// Returns the live list, so changes made through the interface alter this frame and not
        /// its copies.
        /// </summary>
        IList<IPEXBone> IPEXFrameBone.Bones { get { return m_boneList; } }

        object ICloneable.Clone() { return new PEXFrameBone(this); }
        public PEXFrameBone Clone() { return new PEXFrameBone(this); }
    }
}
