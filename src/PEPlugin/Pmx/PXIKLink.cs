/*
 * Keeps two views of one IK chain link in step: the inherited base fields hold the bone as an int
 * index and the limits as SlimDX vectors, while the IPXIKLink members hold the bone as an IPXBone
 * reference and the limits as V3 values. UpdateFromBase copies the base fields into the IPXIKLink
 * view, and ConvertToBase copies that view back. An edit made through one view reaches the other
 * only when the matching method runs.
 */
using System;

using SlimDX;

using PEPlugin.SDX;
using PMDEditor;

namespace PEPlugin.Pmx
{
    public class PXIKLink : PmxIK.IKLink, IPXIKLink, ICloneable
    {
        #region 見る用 参照用の側面を消す

        IPXBone IPXIKLink.Bone
        {
            get
            {
                return __bone;
            }
            set { __bone = value; }
        }
        bool IPXIKLink.IsLimit
        {
            get
            {
                return IsLimit;
            }
            set { IsLimit = value; }
        }
        V3 IPXIKLink.Low
        {
            get
            {
                return __low;
            }
            set { __low = value; }
        }
        V3 IPXIKLink.High
        {
            get
            {
                return __high;
            }
            set { __high = value; }
        }
        #endregion
        /// <summary>
        /// Bone reference for the IPXIKLink view; it is null when the base index failed
        /// PmdProc.IsInRange at the last UpdateFromBase.
        /// </summary>
        public IPXBone __bone;
        public V3 __low;
        public V3 __high;

        public PXIKLink()
            : base()
        {
            ((IPXIKLink)this).Low = new V3();
            ((IPXIKLink)this).High = new V3();
        }
        public PXIKLink(PmxIK.IKLink ik)
            : base(ik)
        {
            ((IPXIKLink)this).Low = new V3();
            ((IPXIKLink)this).High = new V3();
        }
        /// <summary>
        /// Low and High are taken through V3.Clone, but Bone is assigned the same IPXBone reference
        /// that link holds.
        /// </summary>
        public PXIKLink(PXIKLink link)
            : base(link)
        {
            ((IPXIKLink)this).Low = ((IPXIKLink)link).Low.Clone();
            ((IPXIKLink)this).High = ((IPXIKLink)link).High.Clone();
            ((IPXIKLink)this).Bone = ((IPXIKLink)link).Bone;
        }

        public void UpdateFromBase(IPXPmx px)
        {
            ((IPXIKLink)this).Low = (V3)Low;
            ((IPXIKLink)this).High = (V3)High;
            ((IPXIKLink)this).Bone = PmdProc.IsInRange(px.Bone, Bone) ? px.Bone[Bone] : null;
        }

        /// <summary>
        /// If bxTable is null, only the limits are written back and the base Bone index keeps its
        /// old value; a null bone or one missing from the table becomes -1.
        /// </summary>
        public void ConvertToBase(System.Collections.Generic.Dictionary<IPXBone, int> bxTable)
        {
            Low = (global::SlimDX.Vector3)((IPXIKLink)this).Low;
            High = (global::SlimDX.Vector3)((IPXIKLink)this).High;
            if (bxTable != null)
            {
                IPXBone bb = ((IPXIKLink)this).Bone;
                Bone = (bb != null && bxTable.ContainsKey(bb)) ? bxTable[bb] : -1;
            }
        }

        #region ICloneable

        object ICloneable.Clone() { return new PXIKLink(this); }

        public PXIKLink Clone() { return new PXIKLink(this); }

        #endregion
    }
}
