/*
 * Extends a material with the list of faces drawn with it, exposed through IPEXMaterial.Faces.
 * Colors, shininess, toon index, edge flag and texture and sphere file names are read and written
 * through the base IPEMaterial. A material converted from a plain PEMaterial starts with no faces,
 * while a PEXMaterial copy builds its face list with PMDEditor.PmdProc.CloneList.
 */
using System;
using System.Collections.Generic;

namespace PEPlugin.Pmd
{
    public class PEXMaterial : PEMaterial, IPEXMaterial, ICloneable
    {
        public List<IPEXFace> m_faceList;

        public PEXMaterial() : base() { m_faceList = new List<IPEXFace>(); }
        public PEXMaterial(PEMaterial m) : base(m) { m_faceList = new List<IPEXFace>(); }
        public PEXMaterial(PEXMaterial m) : base(m) { m_faceList = PMDEditor.PmdProc.CloneList<IPEXFace>(m.m_faceList); }

        string IPEXMaterial.Name { get { return ((IPEMaterial)this).Name; } set { ((IPEMaterial)this).Name = value; } }
        IPEVector4 IPEXMaterial.Diffuse { get { return ((IPEMaterial)this).Diffuse; } set { ((IPEMaterial)this).Diffuse = value; } }
        IPEVector3 IPEXMaterial.Specular { get { return ((IPEMaterial)this).Specular; } set { ((IPEMaterial)this).Specular = value; } }
        IPEVector3 IPEXMaterial.Ambient { get { return ((IPEMaterial)this).Ambient; } set { ((IPEMaterial)this).Ambient = value; } }
        float IPEXMaterial.Shininess { get { return ((IPEMaterial)this).Shininess; } set { ((IPEMaterial)this).Shininess = value; } }
        int IPEXMaterial.Toon { get { return ((IPEMaterial)this).Toon; } set { ((IPEMaterial)this).Toon = value; } }
        bool IPEXMaterial.Edge { get { return ((IPEMaterial)this).Edge; } set { ((IPEMaterial)this).Edge = value; } }
        string IPEXMaterial.TextureFileName { get { return ((IPEMaterial)this).TextureFileName; } set { ((IPEMaterial)this).TextureFileName = value; } }
        string IPEXMaterial.SphereFileName { get { return ((IPEMaterial)this).SphereFileName; } set { ((IPEMaterial)this).SphereFileName = value; } }

        /// <summary>
        /// Returns the live list, so faces added through the interface, as the primitive builder
        /// does, belong to this material directly.
        /// </summary>
        IList<IPEXFace> IPEXMaterial.Faces { get { return m_faceList; } }

        object ICloneable.Clone() { return new PEXMaterial(this); }
        public PEXMaterial Clone() { return new PEXMaterial(this); }
    }
}
