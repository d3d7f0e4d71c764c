/*
 * Adapts the PmxMaterial record to the plugin interface IPXMaterial, and PEMaterial exposes the
 * same data through the older IPEMaterial view. Most interface members forward straight to base
 * properties. The four colors are different: they are separate V4/V3 auto-properties that sit
 * beside the base's SlimDX colors, so the two copies drift apart unless they are synced.
 * UpdateFromBase copies the base colors into the interface side, and ConvertToBase writes them
 * back, so callers update after the base colors change and convert before the base is used again.
 * Face membership is held only on the interface side, in PXFaces.
 */
using System;
using System.Collections.Generic;
using SlimDX;
using PMDEditor;
using PEPlugin.Pmd;
using PEPlugin.SDX;

#pragma warning disable 1591

namespace PEPlugin.Pmx
{
    /// <summary>
    /// IPXMaterialの実装。
    /// </summary>
    public class PXMaterial : PmxMaterial, IPXMaterial, ICloneable
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PXMaterial() : base()
        {
            ((IPXMaterial)this).Diffuse = new V4();
            ((IPXMaterial)this).Specular = new V3();
            ((IPXMaterial)this).Ambient = new V3();
            ((IPXMaterial)this).EdgeColor = new V4();
            // Starts empty, and IPXMaterial.Faces hands out this same list, so faces added through
            // the interface land here.
            PXFaces = new List<IPXFace>();
        }

        /// <summary>
        /// PmxMaterialから複製する。
        /// </summary>
        public PXMaterial(PmxMaterial m)
            : base(m, false)
        {
            ((IPXMaterial)this).Diffuse = new V4();
            ((IPXMaterial)this).Specular = new V3();
            ((IPXMaterial)this).Ambient = new V3();
            ((IPXMaterial)this).EdgeColor = new V4();
            // The interface-side colors start as fresh values whatever m holds; UpdateFromBase
            // brings in the colors the base holds.
            PXFaces = new List<IPXFace>();
        }

        /// <summary>
        /// PXMaterialから複製する。
        /// </summary>
        public PXMaterial(PXMaterial m)
            : base(m, false)
        {
            ((IPXMaterial)this).Diffuse = ((IPXMaterial)m).Diffuse.Clone();
            ((IPXMaterial)this).Specular = ((IPXMaterial)m).Specular.Clone();
            ((IPXMaterial)this).Ambient = ((IPXMaterial)m).Ambient.Clone();
            ((IPXMaterial)this).EdgeColor = ((IPXMaterial)m).EdgeColor.Clone();
            // Copies both sides. Colors come from Clone on the source's interface-side values,
            // which can differ from its base colors if ConvertToBase was not called; faces go
            // through PmdProc.CloneList.
            this.PXFaces = PmdProc.CloneList<IPXFace>(m.PXFaces);
        }

        /// <summary>
        /// 基本色情報をベースから最新に更新する。
        /// 外部からColorが変更されると取り残されるので、
        /// 現状ではメソッドにしておいて外部から必要なときに呼んでもらう
        /// </summary>
        public void UpdateFromBase()
        {
            ((IPXMaterial)this).Diffuse = (V4)this.Diffuse;
            ((IPXMaterial)this).Specular = (V3)this.Specular;
            ((IPXMaterial)this).Ambient = (V3)this.Ambient;
            ((IPXMaterial)this).EdgeColor = (V4)this.EdgeColor;
        }

        /// <summary>
        /// 本体のデータをIPX準拠に変換する。
        /// </summary>
        public void ConvertToBase()
        {
            // Overwrites the base SlimDX colors with the interface-side values, so edits made
            // through IPXMaterial reach the base only after this call; it is the reverse of
            // UpdateFromBase.
            Diffuse = (SlimDX.Color4)((IPXMaterial)this).Diffuse;
            Specular = (SlimDX.Color3)((IPXMaterial)this).Specular;
            Ambient = (SlimDX.Color3)((IPXMaterial)this).Ambient;
            EdgeColor = (SlimDX.Color4)((IPXMaterial)this).EdgeColor;
        }

        #region IPXMaterial members

        /// <summary>
        /// Name and NameE forward to the base, so unlike the colors they need no syncing.
        /// </summary>
        string IPXMaterial.Name { get { return base.Name; } set { base.Name = value; } }
        string IPXMaterial.NameE { get { return base.NameE; } set { base.NameE = value; } }
        /// <summary>
        /// Storage separate from base.Diffuse; UpdateFromBase and ConvertToBase keep the two in
        /// step.
        /// </summary>
        V4 IPXMaterial.Diffuse { get; set; }
        V3 IPXMaterial.Specular { get; set; }
        V3 IPXMaterial.Ambient { get; set; }
        float IPXMaterial.Power { get { return base.Power; } set { base.Power = value; } }
        /// <summary>
        /// Each of these five flags reads and writes one MaterialFlags bit through GetFlag and
        /// SetFlag, so they need no syncing.
        /// </summary>
        bool IPXMaterial.BothDraw { get { return GetFlag(MaterialFlags.DrawBoth); } set { SetFlag(MaterialFlags.DrawBoth, value); } }
        bool IPXMaterial.Shadow { get { return GetFlag(MaterialFlags.Shadow); } set { SetFlag(MaterialFlags.Shadow, value); } }
        bool IPXMaterial.SelfShadowMap { get { return GetFlag(MaterialFlags.SelfShadowMap); } set { SetFlag(MaterialFlags.SelfShadowMap, value); } }
        bool IPXMaterial.SelfShadow { get { return GetFlag(MaterialFlags.SelfShadow); } set { SetFlag(MaterialFlags.SelfShadow, value); } }
        bool IPXMaterial.Edge { get { return GetFlag(MaterialFlags.Edge); } set { SetFlag(MaterialFlags.Edge, value); } }
        V4 IPXMaterial.EdgeColor { get; set; }
        float IPXMaterial.EdgeSize{ get { return base.EdgeSize; } set { base.EdgeSize = value; } }
        string IPXMaterial.Tex { get { return base.Tex; } set { base.Tex = value; } }
        string IPXMaterial.Sphere { get { return base.Sphere; } set { base.Sphere = value; } }
        /// <summary>
        /// Converts between SphereType and SphereModeType by enum cast, which keeps the numeric
        /// value, so the two enums must number their members the same way.
        /// </summary>
        SphereType IPXMaterial.SphereMode { get { return (SphereType)base.SphereMode; } set { base.SphereMode = (SphereModeType)value; } }
        string IPXMaterial.Toon { get { return base.Toon; } set { base.Toon = value; } }
        string IPXMaterial.Memo { get { return base.Memo; } set { base.Memo = value; } }
        /// <summary>
        /// 本体の面データを指す参照
        /// </summary>
        public List<IPXFace> PXFaces { get; set; }
        /// <summary>
        /// Returns PXFaces itself, not a copy, so replacing PXFaces through its setter changes what
        /// Faces returns.
        /// </summary>
        IList<IPXFace> IPXMaterial.Faces { get { return PXFaces; } }
        #endregion

        /// <summary>
        /// 複製を作成する。
        /// </summary>
        /// <returns></returns>
        object ICloneable.Clone() { return new PXMaterial(this); }

        /// <summary>
        /// 自身の複製を作成する。
        /// </summary>
        /// <returns></returns>
        public new PXMaterial Clone() { return new PXMaterial(this); }
    }
}

//　↑Pmx　　　　　　　　　　　　↓Pmd　PEライブラリの兼ね合いで分けている
//////////////////////////////////////////////////////////////////////////////////

namespace PEPlugin.Pmd
{
    using PEPlugin.SDX;
    using PEPlugin.Pmx;

    /// <summary>
    /// IPEMaterialの実装。Pmd互換の部分のみ提供しておく。
    /// Pmdモデルの値域を越えるとエラーが発生する。
    /// </summary>
    public class PEMaterial : PXMaterial, IPEMaterial, ICloneable
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PEMaterial()
            : base()
        {
            // The toon index for the Pmd view is -1 here; it is stored apart from the base Toon
            // string and is not filled from it.
            m_toon = -1;
        }

        /// <summary>
        /// PXMaterialから複製する
        /// </summary>
        /// <param name="m"></param>
        public PEMaterial(PXMaterial m)
            : base(m)
        {
            m_toon = -1;
        }

        /// <summary>
        /// PEMaterialから複製する。
        /// </summary>
        public PEMaterial(PEMaterial m)
            : base(m)
        {
            // The copy keeps the source's toon index, while the PXMaterial constructor leaves it
            // at -1.
            this.m_toon = m.m_toon;
        }

        #region IPEMaterial members

        string IPEMaterial.Name { get { return base.Name; } set { base.Name = value; } }
        /// <summary>
        /// The vector setters cast to V4 or V3, so the value passed in must actually be of that
        /// type or the assignment throws.
        /// </summary>
        IPEVector4 IPEMaterial.Diffuse { get { return ((IPXMaterial)this).Diffuse; } set { ((IPXMaterial)this).Diffuse = (V4)value; } }
        IPEVector3 IPEMaterial.Specular { get { return ((IPXMaterial)this).Specular; } set { ((IPXMaterial)this).Specular = (V3)value; } }
        IPEVector3 IPEMaterial.Ambient { get { return ((IPXMaterial)this).Ambient; } set { ((IPXMaterial)this).Ambient = (V3)value; } }
        /// <summary>
        /// Shininess is Power under its Pmd name; both read and write one base value.
        /// </summary>
        float IPEMaterial.Shininess { get { return ((IPXMaterial)this).Power; } set { ((IPXMaterial)this).Power = value; } }
        public int m_toon;
        /// <summary>
        /// Reads and writes only m_toon, independent of the Toon string exposed through
        /// IPXMaterial.
        /// </summary>
        int IPEMaterial.Toon { get { return this.m_toon; } set { this.m_toon = value; } }
        bool IPEMaterial.Edge { get { return ((IPXMaterial)this).Edge; } set { ((IPXMaterial)this).Edge = value; } }
        int IPEMaterial.FaceVertexCount { get { return this.FaceCount; } set { this.FaceCount = value; } }
        string IPEMaterial.TextureFileName { get { return ((IPXMaterial)this).Tex; } set { ((IPXMaterial)this).Tex = value; } }
        string IPEMaterial.SphereFileName { get { return ((IPXMaterial)this).Sphere; } set { ((IPXMaterial)this).Sphere = value; } }

        #endregion

        /// <summary>
        /// 複製を作成する。
        /// </summary>
        /// <returns></returns>
        object ICloneable.Clone() { return new PEMaterial(this); }

        /// <summary>
        /// 自身の複製を作成する。
        /// </summary>
        /// <returns></returns>
        public new PEMaterial Clone() { return new PEMaterial(this); }
    }
}
