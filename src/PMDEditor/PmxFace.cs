/*
 * Represents a triangle as three PmxVertex references. The copy constructor, FromPmxFace and both
 * Clone methods copy the references, so a cloned face shares its vertex objects with the source
 * face.
 */
using System;

namespace PMDEditor
{
    public class PmxFace : IPmxObjectKey, ICloneable
    {
        PmxObject IPmxObjectKey.ObjectKey { get { return PmxObject.Face; } }

        public PmxVertex vertex0;
        public PmxVertex vertex1;
        public PmxVertex vertex2;

        /// <summary>
        /// All three corners stay null until assigned.
        /// </summary>
        public PmxFace() { }
        public PmxFace(PmxFace f) { FromPmxFace(f); }

        public void FromPmxFace(PmxFace f)
        {
            V0 = f.V0;
            V1 = f.V1;
            V2 = f.V2;
        }

        public PmxVertex V0 { get { return vertex0; } set { vertex0 = value; } }
        public PmxVertex V1 { get { return vertex1; } set { vertex1 = value; } }
        public PmxVertex V2 { get { return vertex2; } set { vertex2 = value; } }

        #region ICloneable

        object ICloneable.Clone() { return new PmxFace(this); }

        public PmxFace Clone() { return new PmxFace(this); }

        #endregion
    }
}
