/*
 * Renders one PMX model with Direct3D 9 through SlimDX, either through an HLSL effect or, in
 * NonEffect mode, through the fixed-function pipeline. InitializePMX turns the model into a vertex
 * buffer, one index buffer per material, per-material Material values and loaded textures. In
 * EnableTransform mode it also builds bone-matrix, morph and SDEF data textures, whose texel
 * coordinates are baked into each vertex. Draw is hooked to the manager's Draw event and picks
 * DrawEffect, DrawEffect_NonMaterial with a tool technique, or DrawNonEffect; in EnableTransform
 * mode RenderShadowZ runs on BeginRender first and fills a light-space depth texture and a blurred
 * self-shadow texture that DrawEffect then samples. Each draw saves the device cull mode and world
 * transform (the latter in m_oldWorld) and puts them back at the end, while device reset events
 * drop and rebuild the effect and the default-pool shadow targets from the remembered effect path
 * or bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using SlimDX;
using SlimDX.Direct3D9;
using System.IO;
using System.Drawing;

namespace PMDEditor
{
    /// <summary>
    /// Owns the GPU-side copy of one Pmx model and the effect used to draw it. Construction
    /// captures the manager and mode, and InitializePMX must run before anything is drawn. Dispose
    /// releases the textures, buffers and shadow targets and detaches the reset and shadow-render
    /// event hooks.
    /// </summary>
    public class PmxModelEf : IDisposable
    {
        #region 列挙型、構造体、内部クラス定義

        // 描画モード
        public enum EffectModeType
        {
            /// <summary>
            /// Effect path with skinning data textures, shadows and the transform technique; only
            /// this mode creates MatrixTex, the morph and SDEF textures and the floor buffer.
            /// </summary>
            EnableTransform,
            /// <summary>
            /// Effect path using the toon technique, plus the weight, UV and UVA techniques that
            /// Draw switches to for tool views.
            /// </summary>
            OnlyToon,
            /// <summary>
            /// No effect is loaded; DrawNonEffect uses fixed-function lighting, a
            /// PositionNormalTextured vertex buffer and device Materials.
            /// </summary>
            NonEffect
        }

        // 更新の種類
        public enum UpdateType
        {
            /// <summary>
            /// Chosen by UpdatePMD: All rebuilds vertices, faces and materials in that order, while
            /// each other value rebuilds one part.
            /// </summary>
            All,
            Vertex,
            Face,
            Material
        }

        // 材質色の決定方法
        public enum MaterialColorType
        {
            /// <summary>
            /// Read by ChangeMaterialColorType to pick how the m_materials colors are derived from
            /// the Pmx material colors.
            /// </summary>
            MMD,
            DirectX
        }

        // Toonのモード
        public enum ToonModeType
        {
            /// <summary>
            /// Cast to int and sent as the shader's ToonMode; DrawEffect falls back to None for a
            /// material without a loaded toon texture.
            /// </summary>
            None,Type1,Type2,
        }

        // 描画方法(OnlyToonのみ)
        public enum DrawModeType
        {
            /// <summary>
            /// Selects the technique in Draw; anything but Normal is drawn by
            /// DrawEffect_NonMaterial, and Weight only takes effect while EnableWeight holds.
            /// </summary>
            Normal,
            Weight,
            UV,
            UVA
        }

        // 視点移動などのパラメーター
        public class ViewParameter
        {
            /// <summary>
            /// These fields are composed by GetWorldMatrix; Rotate holds Euler angles in degrees, X
            /// as pitch, Y as yaw and Z as roll.
            /// </summary>
            public Vector3 Position = new Vector3(0, 0, 0); // 移動量

            public Vector3 RotateOrg = new Vector3(0, 0, 0); // 回転中心オフセット
            public Vector3 Rotate = new Vector3(0, 0, 0); // 回転角度
            public Matrix RotateMatrix = Matrix.Identity; // 行列回転

            /// <summary>
            /// Zero here, but the constructor sets it to (1,1,1), so a new parameter set yields an
            /// unscaled world matrix.
            /// </summary>
            public Vector3 Scale = new Vector3(0, 0, 0); // 拡大率

            public ViewParameter() { Scale = new Vector3(1, 1, 1); }
        }

        // 頂点バッファ用構造体
        // DrawModeがnormalの時と、それ以外とで違ってくる
        // PMD構造体の流し込みはできない(StructLayoutは使えん)
        public struct PmxVertexBuf
        {
            /// <summary>
            /// Field order matches the offsets computed in the static constructor: Position,
            /// Normal, four weights, UV, then eight float4 values as TEXCOORD1 to TEXCOORD8.
            /// Adding, removing or reordering a field means editing both places.
            /// </summary>
            public Vector3 Position;
            public Vector3 Normal;
            public float BoneWeight0;
            public float BoneWeight1;
            public float BoneWeight2;
            public float BoneWeight3;
            public Vector2 UV;
            /// <summary>
            /// X holds the edge scale; in EnableTransform vertices Y also holds the deform type,
            /// and Z, W hold the SDEF texel coordinate.
            /// </summary>
            public Vector4 Flags;
            /// <summary>
            /// X, Y address the vertex-morph texture and Z, W the UV-morph texture, both as texel
            /// coordinates.
            /// </summary>
            public Vector4 MorphIxUV;
            /// <summary>
            /// In EnableTransform vertices these are the texel coordinates of the first two bone
            /// matrices; in OnlyToon vertices they are the four raw bone indices.
            /// </summary>
            public Vector4 BoneIxUV_01;
            public Vector4 BoneIxUV_23;
            public Vector4 UVA1;
            public Vector4 UVA2;
            public Vector4 UVA3;
            public Vector4 UVA4;

            /// <summary>
            /// Set once by the static constructor to the byte total of all elements:
            /// 12+12+4×4+8+8×16 = 176.
            /// </summary>
            public static int StrideSize { get; set; }
            public static VertexElement[] Elements { get; set; }

            /// <summary>
            /// Builds the declaration on stream 0 by walking the fields in order. Each element
            /// advances the running offset by its size, and the list ends with
            /// VertexDeclarationEnd.
            /// </summary>
            static PmxVertexBuf()
            {
                List<VertexElement> vl = new List<VertexElement>();
                // register a vertex element for each field
                int vertexOffset = 0;
                vl.Add(new VertexElement(0, (short)vertexOffset, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Position, 0));
                vertexOffset += Vector3.SizeInBytes;
                vl.Add(new VertexElement(0, (short)vertexOffset, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Normal, 0));
                vertexOffset += Vector3.SizeInBytes;
                vl.Add(new VertexElement(0, (short)vertexOffset, DeclarationType.Float1, DeclarationMethod.Default, DeclarationUsage.BlendWeight, 0));
                vertexOffset += sizeof(float);
                vl.Add(new VertexElement(0, (short)vertexOffset, DeclarationType.Float1, DeclarationMethod.Default, DeclarationUsage.BlendWeight, 1));
                vertexOffset += sizeof(float);
                vl.Add(new VertexElement(0, (short)vertexOffset, DeclarationType.Float1, DeclarationMethod.Default, DeclarationUsage.BlendWeight, 2));
                vertexOffset += sizeof(float);
                vl.Add(new VertexElement(0, (short)vertexOffset, DeclarationType.Float1, DeclarationMethod.Default, DeclarationUsage.BlendWeight, 3));
                vertexOffset += sizeof(float);
                vl.Add(new VertexElement(0, (short)vertexOffset, DeclarationType.Float2, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 0));
                vertexOffset += Vector2.SizeInBytes;
                vl.Add(new VertexElement(0, (short)vertexOffset, DeclarationType.Float4, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 1));
                vertexOffset += Vector4.SizeInBytes;
                vl.Add(new VertexElement(0, (short)vertexOffset, DeclarationType.Float4, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 2));
                vertexOffset += Vector4.SizeInBytes;
                vl.Add(new VertexElement(0, (short)vertexOffset, DeclarationType.Float4, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 3));
                vertexOffset += Vector4.SizeInBytes;
                vl.Add(new VertexElement(0, (short)vertexOffset, DeclarationType.Float4, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 4));
                vertexOffset += Vector4.SizeInBytes;
                vl.Add(new VertexElement(0, (short)vertexOffset, DeclarationType.Float4, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 5));
                vertexOffset += Vector4.SizeInBytes;
                vl.Add(new VertexElement(0, (short)vertexOffset, DeclarationType.Float4, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 6));
                vertexOffset += Vector4.SizeInBytes;
                vl.Add(new VertexElement(0, (short)vertexOffset, DeclarationType.Float4, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 7));
                vertexOffset += Vector4.SizeInBytes;
                vl.Add(new VertexElement(0, (short)vertexOffset, DeclarationType.Float4, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 8));
                vertexOffset += Vector4.SizeInBytes;
                vl.Add(VertexElement.VertexDeclarationEnd);

                Elements = vl.ToArray();

                StrideSize = vertexOffset;
            }

            /// <summary>
            /// OnlyToon layout: copies geometry, UVA and weights, and stores the four bone indices
            /// as plain floats. MorphIxUV, BoneIxUV_23 and Flags Y to W stay zero. The vertex must
            /// expose at least four UVA and four Weight entries.
            /// </summary>
            public static PmxVertexBuf FromPmxVertex(PmxVertex v)
            {
                PmxVertexBuf info = new PmxVertexBuf();
                info.Position = v.Position;
                info.Normal = v.Normal;
                info.UV = v.UV;

                info.UVA1 = v.UVA[0];
                info.UVA2 = v.UVA[1];
                info.UVA3 = v.UVA[2];
                info.UVA4 = v.UVA[3];

                info.Flags.X = v.EdgeScale;
                info.BoneWeight0 = v.Weight[0].Value;
                info.BoneWeight1 = v.Weight[1].Value;
                info.BoneWeight2 = v.Weight[2].Value;
                info.BoneWeight3 = v.Weight[3].Value;
                info.BoneIxUV_01.X = v.Weight[0].Bone;
                info.BoneIxUV_01.Y = v.Weight[1].Bone;
                info.BoneIxUV_01.Z = v.Weight[2].Bone;
                info.BoneIxUV_01.W = v.Weight[3].Bone;

                return info;
            }

            /// <summary>
            /// EnableTransform layout: besides the plain copy, it turns the vertex-morph, UV-morph,
            /// bone and SDEF indices into texel coordinates of data textures of the given sizes, so
            /// the shader can fetch per-vertex data by coordinate. An index below zero becomes
            /// (-1,-1).
            /// </summary>
            public static PmxVertexBuf FromPmxVertex(PmxVertex v, int bxTex, int vxTex, int uvTex,int sdefTex)
            {
                PmxVertexBuf info = new PmxVertexBuf();

                info.Position = v.Position;
                info.Normal = v.Normal;
                info.UV = v.UV;

                info.BoneWeight0 = v.Weight[0].Value;
                info.BoneWeight1 = v.Weight[1].Value;
                info.BoneWeight2 = v.Weight[2].Value;
                info.BoneWeight3 = v.Weight[3].Value;

                info.UVA1 = v.UVA[0];
                info.UVA2 = v.UVA[1];
                info.UVA3 = v.UVA[2];
                info.UVA4 = v.UVA[3];

                info.Flags.X = v.EdgeScale;
                // Deform enum value stored as a float.
                info.Flags.Y = (int)v.Deform;

                Vector2 uv;
                uv = GetVertexMorphTexUV(v.VertexMorphIndex,vxTex);
                info.MorphIxUV.X = uv.X;
                info.MorphIxUV.Y = uv.Y;
                
                uv = GetUVMorphTexUV(v.UVMorphIndex,uvTex);
                info.MorphIxUV.Z = uv.X;
                info.MorphIxUV.W = uv.Y;

                uv = GetBoneTexUV(v.Weight[0].Bone,bxTex);
                info.BoneIxUV_01.X = uv.X;
                info.BoneIxUV_01.Y = uv.Y;

                uv = GetBoneTexUV(v.Weight[1].Bone,bxTex);
                info.BoneIxUV_01.Z = uv.X;
                info.BoneIxUV_01.W = uv.Y;

                uv = GetBoneTexUV(v.Weight[2].Bone,bxTex);
                info.BoneIxUV_23.X = uv.X;
                info.BoneIxUV_23.Y = uv.Y;

                uv = GetBoneTexUV(v.Weight[3].Bone,bxTex);
                info.BoneIxUV_23.Z = uv.X;
                info.BoneIxUV_23.W = uv.Y;

                uv = GetSDEFTexUV(v.SDEFIndex,sdefTex);
                info.Flags.Z = uv.X;
                info.Flags.W = uv.Y;

                return info;
            }

            /// <summary>
            /// Maps item ix to the centre of its first texel in a square texSize×texSize texture
            /// where each item takes v4count adjacent texels in a row. Example: texSize 64 and
            /// v4count 4 give 16 items per row, so ix 20 lands in row 1, column 16, giving u =
            /// 16.5/64 ≈ 0.258 and v = 1.5/64 ≈ 0.023. A negative ix or a zero size returns
            /// (-1,-1).
            /// </summary>
            public static Vector2 GetDataTexUV(int ix, int texSize, int v4count)
            {
                if (ix < 0 || texSize == 0) return new Vector2(-1, -1);

                float div = 1.0f / texSize;

                int v4stride = texSize / v4count;

                float u = (((ix % v4stride) * v4count) + 0.5f) * div;

                float v = ((ix / v4stride) + 0.5f) * div;

                return new Vector2(u, v);
            }

            /// <summary>
            /// The four wrappers differ only in texels per item: four for a bone matrix, one for a
            /// vertex morph, two for a UV morph or SDEF entry. InitializePMX sizes the UV-morph
            /// texture for twice its entry count for the same reason.
            /// </summary>
            public static Vector2 GetBoneTexUV(int ix, int texSize)
            {
                return GetDataTexUV(ix, texSize, 4);//ボーン行列はfloat4×4なので4
            }

            public static Vector2 GetVertexMorphTexUV(int ix, int texSize)
            {
                return GetDataTexUV(ix, texSize, 1);//頂点モーフはfloat4×1なので1
            }

            public static Vector2 GetUVMorphTexUV(int ix, int texSize)
            {
                return GetDataTexUV(ix, texSize, 2);//UVモーフはfloat4×2なので2
            }

            public static Vector2 GetSDEFTexUV(int ix, int texSize)
            {
                return GetDataTexUV(ix, texSize, 2);//SDEFはfloat4×2なので2
            }
        }

        // エフェクトマネージャー
        public class PmdEffectManager : IDisposable
        {
            /// <summary>
            /// Wraps one compiled Effect and caches a handle per shader parameter, so draws can set
            /// values without name lookups. Handles that belong to the other mode's group stay
            /// null, and some callers test a handle for null before using it.
            /// </summary>
            public Effect m_ef;

            public EffectHandle WVPMatrix;
            public EffectHandle WorldView_NonScale;
            public EffectHandle WorldMatrix;
            public EffectHandle ViewMatrix;
            public EffectHandle WVP_Light;

            public EffectHandle MaterialDiffuse;
            public EffectHandle MaterialAmbient;
            public EffectHandle MaterialSpecular;
            public EffectHandle MaterialShininess;

            public EffectHandle LightDirect;
            public EffectHandle LightColor;

            public EffectHandle FlatLighting;

            public EffectHandle Texture;
            public EffectHandle Sphere;

            public EffectHandle MatrixTex;
            public EffectHandle MatrixTexSize;

            public EffectHandle VertexMorphTex;
            public EffectHandle VertexMorphTexSize;

            public EffectHandle UVMorphTex;
            public EffectHandle UVMorphTexSize;

            public EffectHandle SDEFTex;
            public EffectHandle SDEFTexSize;

            public EffectHandle ToonTex;

            public EffectHandle ZTex;
            public EffectHandle ShadowTex;

            public EffectHandle ShadowBlur;
            public EffectHandle ShadowMargin;
            
            public EffectHandle SelfStrength;
            public EffectHandle FloorStrength;

            public EffectHandle CameraPosition;
            public EffectHandle AmbientColor;

            public EffectHandle EdgeValue;
            public EffectHandle EdgeColor;

            public EffectHandle TextureFlag;
            public EffectHandle ToonMode;
            public EffectHandle SphereMode;
            public EffectHandle SelfShadowFlag;

            public EffectHandle SwOffset;
            public EffectHandle OffsetCf;

            public EffectHandle WeightBaseColor;
            public EffectHandle WeightBone1;
            public EffectHandle WeightBone2;
            public EffectHandle WeightBone3;
            public EffectHandle WeightColor1;
            public EffectHandle WeightColor2;
            public EffectHandle WeightColor3;

            public EffectHandle UVAObject;
            public EffectHandle UVAWFix1;

            public EffectHandle OffsetMul_EdgeSize;
            public EffectHandle OffsetAdd_EdgeSize;

            public EffectHandle OffsetMul_Tex;
            public EffectHandle OffsetAdd_Tex;
            public EffectHandle OffsetMul_Sph;
            public EffectHandle OffsetAdd_Sph;
            public EffectHandle OffsetMul_Toon;
            public EffectHandle OffsetAdd_Toon;

            /// <summary>
            /// Technique names looked up in the effect; the Set*Tec methods assign them to
            /// m_ef.Technique.
            /// </summary>
            public static string TecTransform = "tec_transform";
            public static string TecToon = "tec_toon";
            public static string TecWeight = "tec_weight";
            public static string TecUV = "tec_uv";
            public static string TecUVA = "tec_uva";

            private EffectModeType _effectMode;
            public EffectModeType EffectMode
            {
                get { return _effectMode; }
                set { _effectMode = value; }
            }

            public Effect Effect { get { return m_ef; } }

            /// <summary>
            /// The mode-only constructor leaves m_ef null; an InitializeEffect overload must run
            /// before any method that touches the effect.
            /// </summary>
            public PmdEffectManager(EffectModeType mode)
            {
                EffectMode = mode;
            }

            public PmdEffectManager(SlimDX.Direct3D9.Device d, EffectModeType mode, string fxPath)
                : this(mode)
            {
                InitializeEffect(d, fxPath);
            }

            public PmdEffectManager(SlimDX.Direct3D9.Device d, EffectModeType mode, Byte[] data)
                : this(mode)
            {
                InitializeEffect(d, data);
            }

            /// <summary>
            /// Opens the file read-only and compiles it with validation; the stream is closed once
            /// compiling ends.
            /// </summary>
            public void InitializeEffect(SlimDX.Direct3D9.Device d, string fxPath)
            {
                using (FileStream fs = new FileStream(fxPath, FileMode.Open, FileAccess.Read))
                {
                    InitializeEffect_FromStream(d, fs,false);
                }
            }
            
            /// <summary>
            /// A byte-array source is compiled with SkipValidation through the fix flag.
            /// </summary>
            public void InitializeEffect(SlimDX.Direct3D9.Device d, Byte[] data)
            {
                using (MemoryStream ms = new MemoryStream(data))
                {
                    InitializeEffect_FromStream(d, ms,true);
                }
            }
            
            /// <summary>
            /// Compiles the effect, selects the mode's default technique, then caches handles. Any
            /// exception shows a warning box instead of propagating. If compiling itself throws,
            /// m_ef keeps its earlier value; for a new manager that is null, which makes
            /// InitializeEffect_FromFile and _FromBytes discard the manager.
            /// </summary>
            public void InitializeEffect_FromStream(SlimDX.Direct3D9.Device d, Stream s ,bool fix)
            {
                try
                {
                    ShaderFlags shaderFlags = ShaderFlags.None;
                    if (fix) shaderFlags = ShaderFlags.SkipValidation;
                    
                    m_ef = Effect.FromStream(d, s, shaderFlags);
                    SetDefaultTec();
                    InitializeHandle();
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show("シェーダの初期化に失敗しました...","エラー",MessageBoxButtons.OK,MessageBoxIcon.Warning);
                }
            }

            /// <summary>
            /// Chooses the technique from EffectMode; Draw calls this in finally blocks to undo
            /// SetWeightTec, SetUVTec or SetUVATec.
            /// </summary>
            public void SetDefaultTec()
            {
                if (EffectMode == EffectModeType.EnableTransform) { m_ef.Technique = TecTransform; }
                else if (EffectMode == EffectModeType.OnlyToon) { m_ef.Technique = TecToon; }
                else if (EffectMode == EffectModeType.NonEffect) { m_ef.Technique = ""; }
            }

            /// <summary>
            /// Tool techniques exist only in OnlyToon; in other modes these methods leave the
            /// current technique alone.
            /// </summary>
            public void SetWeightTec()
            {
                if (EffectMode == EffectModeType.OnlyToon) { m_ef.Technique = TecWeight; }
            }

            public void SetUVTec()
            {
                if (EffectMode == EffectModeType.OnlyToon) { m_ef.Technique = TecUV; }
            }

            public void SetUVATec()
            {
                if (EffectMode == EffectModeType.OnlyToon) { m_ef.Technique = TecUVA; }
            }

            /// <summary>
            /// Handles shared by both modes are looked up first. The branch then fills only the
            /// transform and shadow handles, or only the tool handles, depending on EffectMode.
            /// </summary>
            public void InitializeHandle()
            {
                // 変更しないもの
                WVPMatrix = m_ef.GetParameter(null, "WorldViewProj");
                WorldMatrix = m_ef.GetParameter(null, "World");
                ViewMatrix = m_ef.GetParameter(null, "View");

                WorldView_NonScale = m_ef.GetParameter(null, "WorldView_NonScale");

                MaterialDiffuse = m_ef.GetParameter(null, "Material_Diffuse");
                MaterialAmbient = m_ef.GetParameter(null, "Material_Ambient");
                MaterialSpecular = m_ef.GetParameter(null, "Material_Specular");
                MaterialShininess = m_ef.GetParameter(null, "Material_Shininess");

                LightDirect = m_ef.GetParameter(null, "LightDirect");
                LightColor = m_ef.GetParameter(null, "LightColor");

                FlatLighting = m_ef.GetParameter(null, "FlatLighting");

                CameraPosition = m_ef.GetParameter(null, "CameraPosition");
                AmbientColor = m_ef.GetParameter(null, "AmbientColor");

                Texture = m_ef.GetParameter(null, "Tex1");
                Sphere = m_ef.GetParameter(null, "Sphere");
                ToonTex = m_ef.GetParameter(null, "ToonTex");

                SelfShadowFlag = m_ef.GetParameter(null, "SelfShadowFlag");

                EdgeValue = m_ef.GetParameter(null, "EdgeValue");
                EdgeColor = m_ef.GetParameter(null, "EdgeColor");
                TextureFlag = m_ef.GetParameter(null, "TextureFlag");
                ToonMode = m_ef.GetParameter(null, "ToonMode");
                SphereMode = m_ef.GetParameter(null, "SphereMode");

                OffsetMul_EdgeSize = m_ef.GetParameter(null, "OffsetMul_EdgeSize");
                OffsetAdd_EdgeSize = m_ef.GetParameter(null, "OffsetAdd_EdgeSize");
                
                OffsetMul_Tex = m_ef.GetParameter(null, "OffsetMul_Tex");
                OffsetAdd_Tex = m_ef.GetParameter(null, "OffsetAdd_Tex");
                OffsetMul_Sph = m_ef.GetParameter(null, "OffsetMul_Sph");
                OffsetAdd_Sph = m_ef.GetParameter(null, "OffsetAdd_Sph");
                OffsetMul_Toon = m_ef.GetParameter(null, "OffsetMul_Toon");
                OffsetAdd_Toon = m_ef.GetParameter(null, "OffsetAdd_Toon");

                if (EffectMode == EffectModeType.EnableTransform)
                {
                    // V2.1用
                    MatrixTex = m_ef.GetParameter(null, "MatrixTex");
                    MatrixTexSize = m_ef.GetParameter(null, "MatrixTexSize");

                    VertexMorphTex = m_ef.GetParameter(null, "VertexMorphTex");
                    VertexMorphTexSize = m_ef.GetParameter(null, "VertexMorphTexSize");

                    UVMorphTex = m_ef.GetParameter(null, "UVMorphTex");
                    UVMorphTexSize = m_ef.GetParameter(null, "UVMorphTexSize");

                    SDEFTex = m_ef.GetParameter(null, "SDEFTex");
                    SDEFTexSize = m_ef.GetParameter(null, "SDEFTexSize");

                    WVP_Light = m_ef.GetParameter(null, "WVP_Light");

                    SwOffset = m_ef.GetParameter(null, "SwOffset");

                    OffsetCf = m_ef.GetParameter(null, "g_offsetSizeCf");
                    ShadowBlur = m_ef.GetParameter(null, "g_enableBlur");
                    ShadowMargin = m_ef.GetParameter(null, "g_shadowMargin");

                    SelfStrength = m_ef.GetParameter(null, "g_selfStrength");
                    FloorStrength = m_ef.GetParameter(null, "g_floorStrength");
                    ZTex = m_ef.GetParameter(null, "ZTex");
                    ShadowTex = m_ef.GetParameter(null, "ShadowTex");
                }
                else // only
                {
                    // Tool用
                    WeightBaseColor = m_ef.GetParameter(null, "WeightBaseColor");
                    WeightBone1 = m_ef.GetParameter(null, "WeightBone1");
                    WeightBone2 = m_ef.GetParameter(null, "WeightBone2");
                    WeightBone3 = m_ef.GetParameter(null, "WeightBone3");
                    WeightColor1 = m_ef.GetParameter(null, "WeightColor1");
                    WeightColor2 = m_ef.GetParameter(null, "WeightColor2");
                    WeightColor3 = m_ef.GetParameter(null, "WeightColor3");

                    UVAObject = m_ef.GetParameter(null, "UVAObject");
                    UVAWFix1 = m_ef.GetParameter(null, "UVAWFix1");

                }
               
            }

            /// <summary>
            /// Plain variant: copies the diffuse, ambient and specular colors as float4 and the
            /// power as shininess, with no morph offsets.
            /// </summary>
            public void SetMaterial(SlimDX.Direct3D9.Material material)
            {
                Color4 d = material.Diffuse;
                Vector4 dV = new Vector4(d.Red, d.Green, d.Blue, d.Alpha);
                m_ef.SetValue(MaterialDiffuse, dV);

                Color4 a = material.Ambient;
                Vector4 aV = new Vector4(a.Red, a.Green, a.Blue, a.Alpha);
                m_ef.SetValue(MaterialAmbient, aV);

                Color4 s = material.Specular;
                Vector4 sV = new Vector4(s.Red, s.Green, s.Blue, s.Alpha);
                m_ef.SetValue(MaterialSpecular, sV);

                float p = material.Power;
                m_ef.SetValue(MaterialShininess, p);
            }

            /// <summary>
            /// Applies material-morph offsets per channel as value × mul + add before setting
            /// parameters. Example: diffuse alpha 1.0 with mul 0 and add 0 gives 0, so with
            /// noset_A0 it returns false before setting anything and callers skip the material.
            /// Ambient and specular alpha pass through unchanged, shininess takes its offsets from
            /// the specular W components, and the texture, sphere and toon offsets are sent as
            /// given.
            /// </summary>
            public bool SetMaterial(SlimDX.Direct3D9.Material material, PmxMaterialMorph.MorphData mul, PmxMaterialMorph.MorphData add,bool noset_A0 = true)
            {
                // DM
                Color4 d = material.Diffuse;
                Vector4 dV = new Vector4(d.Red, d.Green, d.Blue, d.Alpha);
                dV.X = dV.X * mul.Diffuse.X + add.Diffuse.X;
                dV.Y = dV.Y * mul.Diffuse.Y + add.Diffuse.Y;
                dV.Z = dV.Z * mul.Diffuse.Z + add.Diffuse.Z;
                dV.W = dV.W * mul.Diffuse.W + add.Diffuse.W;
                if (noset_A0 && dV.W == 0) { return false; }
                m_ef.SetValue(MaterialDiffuse, dV);

                // A
                Color4 a = material.Ambient;
                Vector4 aV = new Vector4(a.Red, a.Green, a.Blue, a.Alpha);
                aV.X = aV.X * mul.Ambient.X + add.Ambient.X;
                aV.Y = aV.Y * mul.Ambient.Y + add.Ambient.Y;
                aV.Z = aV.Z * mul.Ambient.Z + add.Ambient.Z;
                m_ef.SetValue(MaterialAmbient, aV);

                // S
                Color4 s = material.Specular;
                Vector4 sV = new Vector4(s.Red, s.Green, s.Blue, s.Alpha);
                sV.X = sV.X * mul.Specular.X + add.Specular.X;
                sV.Y = sV.Y * mul.Specular.Y + add.Specular.Y;
                sV.Z = sV.Z * mul.Specular.Z + add.Specular.Z;
                m_ef.SetValue(MaterialSpecular, sV);

                float p = material.Power;
                p = p * mul.Specular.W + add.Specular.W;
                m_ef.SetValue(MaterialShininess, p);

                // Texture
                m_ef.SetValue(OffsetMul_Tex, mul.Tex);
                m_ef.SetValue(OffsetAdd_Tex, add.Tex);
                m_ef.SetValue(OffsetMul_Sph, mul.Sphere);
                m_ef.SetValue(OffsetAdd_Sph, add.Sphere);
                m_ef.SetValue(OffsetMul_Toon, mul.Toon);
                m_ef.SetValue(OffsetAdd_Toon, add.Toon);

                return true;
            }

            public void SetLightDirect(Vector3 dir)
            {
                // The direction is sent with W = 1.
                m_ef.SetValue(LightDirect, new Vector4(dir.X, dir.Y, dir.Z, 1));
            }

            public void SetLightColor(Color4 col)
            {
                m_ef.SetValue(LightColor, new Vector4(col.Red, col.Green, col.Blue, col.Alpha));
            }

            public void Dispose()
            {
                // m_ef is nulled after disposal, so a second call does nothing.
                if (m_ef != null)
                {
                    m_ef.Dispose();
                    m_ef = null;
                }
            }


        }
        #endregion
        
        #region プロパティ

        /// <summary>
        /// Model being drawn; set by InitializePMX and read directly by each draw and update
        /// method.
        /// </summary>
        public Pmx Pmx { get; set; }
        public SDXLib.D3DManager D3DManager { get { return m_manager; } }

        public EffectModeType EffectMode { get { return m_effectMode; } }

        /// <summary>
        /// Material used for every part while IsNonMaterialDraw is set.
        /// </summary>
        Material m_nonMaterial;
        public Material NonMaterial
        {
            get { return m_nonMaterial; }
            set { m_nonMaterial = value; }
        }

        /// <summary>
        /// The setter builds a fresh Material with only Diffuse and Ambient set to the color, and
        /// the getter returns just Diffuse. InitializeState assigns a red tint with alpha 0.15.
        /// </summary>
        public Color4 NonMaterialColor
        {
            get { return NonMaterial.Diffuse; }
            set 
            {
                Material mat = new Material();
                mat.Diffuse = value;
                mat.Ambient = value;
                NonMaterial = mat;
            }
        }

        /// <summary>
        /// When true, draws replace each part's material with NonMaterial, and effect draws also
        /// turn off texture, sphere and toon.
        /// </summary>
        public bool IsNonMaterialDraw { get; set; }

        /// <summary>
        /// When true, the world matrix ignores the device's existing world transform; when false,
        /// GetWorldMatrix is multiplied by the transform captured in m_oldWorld.
        /// </summary>
        public bool FixedWorldTransform = true;

        /// <summary>
        /// Culling is used for ordinary faces; CullingRev is used for edges and for the second draw
        /// of DrawBoth materials.
        /// </summary>
        public Cull Culling { get; set; }        // カリングの方向
        public Cull CullingRev { get; set; }     // 逆向き

        /// <summary>
        /// Per-material texture infos, indexed like Pmx.MaterialList and rebuilt by InitializePMX
        /// and UpdatePMD_Material. An entry is null when the material has no file name or no faces.
        /// </summary>
        public SDXLib.TextureManager.TextureInfo[] TexInfos { get; set; }            // 使用する全テクスチャ
        public SDXLib.TextureManager.TextureInfo[] SphInfos { get; set; }            // 同上(スフィア)
        public SDXLib.TextureManager.TextureInfo[] ToonInfos { get; set; }           // 同上(トゥーン)

        // システムトゥーンのフォルダ
        private String _SystemToonFolder;
        /// <summary>
        /// Folder used instead of the model's own folder when CreateMaterial sees a system toon
        /// name.
        /// </summary>
        public String SystemToonFolder
        {
            get { return _SystemToonFolder; }
            set { _SystemToonFolder = value; }
        }

        /// <summary>
        /// Works only after InitializePMX has allocated EnableParts; sets every material's
        /// visibility flag to the same value.
        /// </summary>
        public void SetAllEnableParts(bool flag)
        {
            int len = EnableParts.Length;
            for (int i = 0; i < len; i++) EnableParts[i] = flag;
        }

        /// <summary>
        /// Read only by DrawNonEffect: materials with the Shadow flag are drawn with no culling,
        /// and the others with counterclockwise culling.
        /// </summary>
        public bool IsShadeCulling = true;

        #region モデル描画全体フラグ

        /// <summary>
        /// Sent to the effect on each DrawEffect; ChangeMaterialColorType turns it on for MMD
        /// colors with an effect and off for DirectX colors.
        /// </summary>
        public bool FlatLighting { get; set; }

        #endregion

        /// <summary>
        /// Raised by DrawEffect, DrawEffect_NonMaterial and DrawNonEffect around their work;
        /// DrawEnd is not raised when the draw throws.
        /// </summary>
        public event EventHandler DrawBegin; // 描画前処理に追加する
        public event EventHandler DrawEnd;   // 描畳後処理に追加する

        
        #endregion

        /// <summary>
        /// Path of the loaded effect file, kept so Event_ResetLoad can rebuild the effect; it is
        /// cleared when the effect came from bytes.
        /// </summary>
        public string m_fxPath = "";

        /// <summary>
        /// When PMDEditorLibClass.IsLocked() returns true, the constructor returns with no manager,
        /// effect or event hooks. Otherwise an effect is compiled only for effect modes with a
        /// non-empty path, and InitializeState runs in every mode.
        /// </summary>
        public PmxModelEf(SDXLib.D3DManager manager, EffectModeType mode, bool reg, string fxPath)
        {
            if ( PMDEditorLibClass.IsLocked() ) return;

            m_manager = manager;
            m_effectMode = mode;
            EdgeValue = 1;

            if (m_effectMode != EffectModeType.NonEffect && fxPath != null && fxPath != "")
                InitializeEffect_FromFile(fxPath);

            InitializeState(reg);
        }

        /// <summary>
        /// Same as the path constructor but compiles from bytes, which are remembered in m_fxData
        /// for device resets.
        /// </summary>
        public PmxModelEf(SDXLib.D3DManager manager, EffectModeType mode, bool reg, byte[] data)
        {
            if (PMDEditorLibClass.IsLocked()) return;

            m_manager = manager;
            m_effectMode = mode;
            EdgeValue = 1;

            if (m_effectMode != EffectModeType.NonEffect && data != null)
                InitializeEffect_FromBytes(data);

            InitializeState(reg);
        }

        //Effect描画の準備
        //pmdをInitializeしてからでないとRenderできないので初期化をしておく
        public void InitializeState(bool reg)
        {
            // Resets the view, flags, culling and non-material color, then creates the
            // mode-specific GPU objects and hooks manager events.
            Parameter = new ViewParameter();

            EnableSphere = true;
            EnableEdge = true;

            // 基本反時計回りなので、表を描画する時は時計回り
            Culling = Cull.Counterclockwise;
            CullingRev = Cull.Clockwise;

            NonMaterialColor = new Color4(1.0f, 0.1f, 0.1f, 0.15f);
            IsNonMaterialDraw = false;

            if (m_effectMode == EffectModeType.EnableTransform)
            {
                // Created at size 4; InitializePMX disposes these and creates textures sized for
                // the model.
                MatrixTex = new MatrixTexture(m_manager.Direct3DDevice, 4, -1);
                
                VertexMorpnTex = new MorphTexture(m_manager.Direct3DDevice, 4, -1);

                SDEFTex = new VertexPNTexture(m_manager.Direct3DDevice, 4, -1);
                
                // The floor quad spans ±50 units on X and Z; see FloorShadowBuffer.
                m_floorBuffer = new FloorShadowBuffer(m_manager, new System.Drawing.Size(50, 50));
            }

            // Built in every mode, though DrawNonEffect sets a vertex format instead and does not
            // use it.
            m_vertexDecl = new VertexDeclaration(m_manager.Direct3DDevice, PmxVertexBuf.Elements);

            DrawMode = DrawModeType.Normal;

            UVAObject = 0;
            UVAWFix1 = true;

            if (reg)
            {
                try
                {
                    // Removing first keeps repeated calls from registering Draw twice; removing a
                    // handler that is not attached has no effect.
                    m_manager.Draw -= new EventHandler(Draw);
                }
                catch
                {
                }
                m_manager.Draw += new EventHandler(Draw);
            }

            // The reset hooks are added on every call and removed in Dispose.
            m_manager.ResetLoad += new EventHandler(Event_ResetLoad);
            m_manager.ResetUnload += new EventHandler(Event_ResetUnload);

            // Default shadow region: automatic fitting on, with a manual fallback centred at
            // (0,5,5) with size 20 for GetLightViewPersMatrix.
            AutoShadowRegion = true;
            ManualShadowRegion_Origin = new Vector3(0.0f, 5.0f, 5.0f);
            ManualShadowRegion_Size = 20.0f;

            FlatLighting = false;
        }

        /// <summary>
        /// Runs before a device reset. It disposes the effect manager, the shadow blur effect and,
        /// in EnableTransform mode, the default-pool shadow targets, which Direct3D 9 requires to
        /// be released before a reset. The managed vertex and index buffers are left alone, and
        /// exceptions are caught and ignored.
        /// </summary>
        public void Event_ResetUnload(object sender, EventArgs e)
        {
            try
            {
                if (m_efManager != null)
                {
                    m_efManager.Dispose();
                    m_efManager = null;
                }

                UnloadShadowEffect();

                if (m_effectMode == EffectModeType.EnableTransform)
                    ReleaseShadowBuffer();
            }
            catch (System.Exception ex)
            {

            }
        }

        /// <summary>
        /// Runs after a reset. It recompiles the effect from m_fxData if present, otherwise from
        /// m_fxPath if non-empty, and reloads the shadow effect if one was loaded. In
        /// EnableTransform mode it then recreates the shadow targets even when shadows are off; the
        /// effect must exist first, because CreateShadowBuffer writes offsets through m_efManager.
        /// </summary>
        public void Event_ResetLoad(object sender, EventArgs e)
        {
            try
            {
                if( m_fxData != null)
                    InitializeEffect_FromBytes(m_fxData);
                else if( m_fxPath != "" )
                    InitializeEffect_FromFile(m_fxPath);

                if( m_fxShadow != null)
                    LoadShadowEffect(m_fxShadow);

                if (m_effectMode == EffectModeType.EnableTransform)
                    CreateShadowBuffer();
            }
            catch (System.Exception ex)
            {

            }
        }

        /// <summary>
        /// Effect source bytes; non-null only when the effect was loaded from bytes.
        /// </summary>
        public byte[] m_fxData = null;

        /// <summary>
        /// A failed compile leaves Effect null, so the manager is dropped and the draws return
        /// early. The path and bytes are updated either way, so a reset retries the same source.
        /// </summary>
        public void InitializeEffect_FromFile(string fxPath)
        {
            m_efManager = new PmdEffectManager(m_manager.Direct3DDevice, m_effectMode, fxPath);
            if (m_efManager.Effect == null) m_efManager = null;
            m_fxPath = fxPath;
            m_fxData = null;
        }

        public void InitializeEffect_FromBytes(byte[] data)
        {
            m_efManager = new PmdEffectManager(m_manager.Direct3DDevice, m_effectMode, data);
            if (m_efManager.Effect == null) m_efManager = null;
            m_fxPath = "";
            m_fxData = data;
        }

        public byte[] m_fxShadow = null;

        /// <summary>
        /// In EnableTransform mode this hooks RenderShadowZ to BeginRender, loads the blur effect
        /// and turns shadows on, which creates the shadow buffers. In other modes the three flags
        /// are forced off.
        /// </summary>
        public void InitializeShadow(byte[] data)
        {
            if (m_effectMode == EffectModeType.EnableTransform)
            {
                m_manager.BeginRender += new EventHandler<SDXLib.D3DManager.RenderEventArgs>(RenderShadowZ);
                LoadShadowEffect(data);
                EnableShadow = true;
                ShowSelfShadow = true;
                ShowFloorShadow = true;
            }
            else
            {
                EnableShadow = false;
                ShowSelfShadow = false;
                ShowFloorShadow = false;
            }
        }

        /// <summary>
        /// Compiles the blur effect used by RenderTexture, caches its texture handle and remembers
        /// the bytes for Event_ResetLoad.
        /// </summary>
        public void LoadShadowEffect(byte[] data)
        {
            m_renderTexEffect = RenderTexture.LoadDefaultEffect(m_manager.Direct3DDevice, data);
            m_renderTexHandle = RenderTexture.GetTextureHandle(m_renderTexEffect);
            m_fxShadow = data;
        }

        public void UnloadShadowEffect()
        {
            if (m_renderTexEffect != null)
            {
                m_renderTexEffect.Dispose();
                m_renderTexEffect = null;
            }
        }

        /// <summary>
        /// Source of the device, camera, light, ambient color and texture manager for all drawing.
        /// </summary>
        public SDXLib.D3DManager m_manager;
        public EffectModeType m_effectMode;

        public VertexBuffer m_vb;
        /// <summary>
        /// One index buffer per material, null where the material has no faces; rebuilt by
        /// InitializePMX and UpdatePMD_Face.
        /// </summary>
        public IndexBuffer[] m_ibs = null;

        public Material[] m_materials = null;
        public PmxMaterial.SphereModeType[] m_sphModes;
        /// <summary>
        /// Enable stays false until InitializePMX finishes, and the draws and RenderShadowZ return
        /// early while it is false. EnableParts hides single materials.
        /// </summary>
        public bool Enable;         // 処理に突っ込む
        public bool[] EnableParts;  // 描画その物

        /// <summary>
        /// Replaced by a fresh ViewParameter in InitializeState.
        /// </summary>
        public ViewParameter Parameter;

        /// <summary>
        /// Rebuilds everything from a model. It releases the old buffers and data textures, assigns
        /// per-vertex data-table indices and sizes the data textures. It then creates the vertex
        /// buffer, the per-material index buffers, materials and textures, and the bounding
        /// spheres. The data textures come before CreateVertexBuffer because their sizes go into
        /// each vertex's texel coordinates.
        /// </summary>
        public void InitializePMX(Pmx pmx)
        {
            Pmx = pmx;

            DisposeBuffer();

            if (this.MatrixTex != null)
            {
                this.MatrixTex.Dispose();
                this.MatrixTex = null;
            }
            if (this.UVMorpnTex != null)
            {
                this.UVMorpnTex.Dispose();
                this.UVMorpnTex = null;
            }
            if (this.VertexMorpnTex != null)
            {
                this.VertexMorpnTex.Dispose();
                this.VertexMorpnTex = null;
            }
            if (this.SDEFTex != null)
            {
                this.SDEFTex.Dispose();
                this.SDEFTex = null;
            }

            int index;
            if (m_effectMode == EffectModeType.EnableTransform)
            {
                // Each vertex gets its row in the vertex-morph table; the loop covers only as many
                // vertices as both the table and the vertex list hold.
                var vertList = VertexOffsetData.CreateVertexOffsets(Pmx);
                var vIxs = VertexOffsetData.CreateIndexConvertTable(Pmx, vertList);
                index = Math.Min(vIxs.Length, Pmx.VertexList.Count);
                for (int i = 0; i < index; i++)
                    Pmx.VertexList[i].VertexMorphIndex = vIxs[i];

                int texCnt, texSize;
                var uvList = UVOffsetData.CreateUVOffsets(Pmx, out texSize, out texCnt);
                var uvIxs = UVOffsetData.CreateIndexConvertTable(Pmx, uvList);
                index = Math.Min(uvIxs.Length, Pmx.VertexList.Count);
                for (int i = 0; i < index; i++)
                    Pmx.VertexList[i].UVMorphIndex = uvIxs[i];

                var sdefList = SDEFVertexData.CreateSDEFVertex(Pmx);
                vIxs = SDEFVertexData.CreateIndexConvertTable(Pmx, sdefList);
                index = Math.Min(vIxs.Length, Pmx.VertexList.Count);
                for (int i = 0; i < index; i++)
                    Pmx.VertexList[i].SDEFIndex = vIxs[i];

                // A texture is created only when its table is non-empty. Otherwise the property
                // stays null, DrawEffect skips binding it, and CreateVertexBuffer uses size 4 for
                // its coordinates.
                if (Pmx.BoneList.Count > 0)
                    MatrixTex = new MatrixTexture(m_manager.Direct3DDevice,
                        MatrixTexture.GetRequireTexSize(Pmx.BoneList.Count), Pmx.BoneList.Count);
                // Twice the entry count, because each UV-morph entry spans two texels (see
                // GetUVMorphTexUV).
                if (uvList.Length > 0)
                    UVMorpnTex = new MorphTexture(m_manager.Direct3DDevice,
                        MorphTexture.GetRequireTexSize(uvList.Length * 2), uvList.Length);
                if (vertList.Length > 0)
                    VertexMorpnTex = new MorphTexture(m_manager.Direct3DDevice,
                        MorphTexture.GetRequireTexSize(vertList.Length), vertList.Length);
                if (sdefList.Length > 0)
                    SDEFTex = new VertexPNTexture(m_manager.Direct3DDevice,
                        VertexPNTexture.GetRequireTexSize(sdefList.Length), sdefList.Length);
            }

            m_vb = CreateVertexBuffer(Pmx.VertexList);

            index = Pmx.MaterialList.Count;
            m_ibs = new IndexBuffer[index];
            m_materials = new Material[index];

            TexInfos = new SDXLib.TextureManager.TextureInfo[index];
            SphInfos = new SDXLib.TextureManager.TextureInfo[index];
            ToonInfos = new SDXLib.TextureManager.TextureInfo[index];

            m_sphModes = new PmxMaterial.SphereModeType[index];

            EnableParts = new bool[index];

            // 16-bit indices are used while the vertex count is at most 65535, so every index fits
            // a ushort; 65536 vertices switch to 32-bit.
            bool sixteen = (Pmx.VertexList.Count <= 65535);
            int currentIndex = 0;

            // Faces are consumed in material order: material m uses FaceList from currentIndex up
            // to currentIndex + FaceCount. Example: FaceCounts 6, 0 and 9 give ranges 0–5, none,
            // and 6–14.
            for (int m = 0; m < index; m++)
            {
                int indexCount = Pmx.MaterialList[m].FaceCount;
                // Faceless materials get no buffer and are hidden; their Material and sphere mode
                // keep default values.
                if (indexCount <= 0)
                {
                    m_ibs[m] = null;
                    TexInfos[m] = null;
                    EnableParts[m] = false;
                }
                else
                {
                    m_ibs[m] = CreateIndexBuffer(Pmx.FaceList, currentIndex, indexCount, sixteen);
                    CreateMaterial(Pmx.MaterialList[m], out m_materials[m], out TexInfos[m], out SphInfos[m], out ToonInfos[m]);
                    m_sphModes[m] = Pmx.MaterialList[m].SphereMode;
                    EnableParts[m] = true;
                    currentIndex += indexCount;
                }
            }

            // The bounding spheres come from the bind-pose vertex positions and are used to fit
            // the shadow region.
            m_bsManager = new BoundingSphereManager();
            m_bsManager.CreateBoundingSpheres(pmx);

            Enable = true;
        }

        /// <summary>
        /// Effect modes write PmxVertexBuf records, whose contents depend on OnlyToon versus
        /// EnableTransform; NonEffect writes PositionNormalTextured vertices with their FVF. An
        /// empty vertex list returns null. The buffers live in the managed pool, so device resets
        /// do not touch them.
        /// </summary>
        public VertexBuffer CreateVertexBuffer(List<PmxVertex> vertexList)
        {
            int vertexCount = vertexList.Count;

            VertexBuffer vb = null;
            if (m_effectMode != EffectModeType.NonEffect)
            {
                PmxVertexBuf[] info = new PmxVertexBuf[vertexCount];
                if (m_effectMode == EffectModeType.OnlyToon)
                {
                    for (int i = 0; i < vertexCount; i++)
                        info[i] = PmxVertexBuf.FromPmxVertex(vertexList[i]);
                }
                else if (m_effectMode == EffectModeType.EnableTransform)
                {
                    // A missing data texture falls back to size 4, so coordinates are still
                    // computed.
                    int bxTex = MatrixTex != null ? MatrixTex.TexSize : 4;
                    int vxTex = VertexMorpnTex != null ? VertexMorpnTex.TexSize : 4;
                    int uvTex = UVMorpnTex != null ? UVMorpnTex.TexSize : 4;
                    int sdefTex = SDEFTex != null ? SDEFTex.TexSize : 4;

                    for (int i = 0; i < vertexCount; i++)
                    {
                        info[i] = PmxVertexBuf.FromPmxVertex(vertexList[i], bxTex, vxTex, uvTex, sdefTex);
                    }
                }

                if (vertexCount > 0)
                {
                    vb = new VertexBuffer(m_manager.Direct3DDevice, PmxVertexBuf.StrideSize * vertexCount, 0, 0, Pool.Managed);
                    SDXLib.BufferProc.SetVertexData(vb, info);
                }
            }
            else
            {
                SDXLib.CustomVertex.PositionNormalTextured[] info =
                    new SDXLib.CustomVertex.PositionNormalTextured[vertexCount];
                for (int i = 0; i < vertexCount; i++)
                    info[i] = DXPmxConvert.Convert_DXVertex(vertexList[i]);
                if (vertexCount > 0)
                {
                    vb = new VertexBuffer(m_manager.Direct3DDevice, SDXLib.CustomVertex.PositionNormalTextured.StrideSize * vertexCount, 0,
                        SDXLib.CustomVertex.PositionNormalTextured.Format, Pool.Managed);
                    SDXLib.BufferProc.SetVertexData(vb, info);
                }
            }

            return vb;
        }

        /// <summary>
        /// Copies len indices starting at st into a new managed index buffer: 2 bytes each, cast to
        /// ushort, when sixteenBit, and 4 bytes otherwise. A len of 0 or less returns null, and st
        /// + len must stay within indexList.
        /// </summary>
        public IndexBuffer CreateIndexBuffer(List<int> indexList, int st, int len, bool sixteenBit)
        {
            IndexBuffer ib = null;

            if (len <= 0) return null;

            if (sixteenBit)
            {
                ushort[] ixs = new ushort[len];
                for (int i = 0; i < len; i++) ixs[i] = (ushort)indexList[i + st];
                int stride = 2;
                ib = new IndexBuffer(m_manager.Direct3DDevice, len * stride
                    , 0, Pool.Managed, sixteenBit);
                SDXLib.BufferProc.SetIndexData(ib, ixs);
            }
            else
            {
                int[] ixs = new int[len];
                for (int i = 0; i < len; i++) ixs[i] = (int)indexList[i + st];
                int stride = 4;
                ib = new IndexBuffer(m_manager.Direct3DDevice, len * stride
                    , 0, Pool.Managed, sixteenBit);
                SDXLib.BufferProc.SetIndexData(ib, ixs);
            }
            return ib;
        }

        /// <summary>
        /// Converts the Pmx material and loads its texture, sphere and toon images through the
        /// shared TextureManager; empty names yield null infos. Relative names resolve against the
        /// model file's folder, or against SystemToonFolder for system toon names.
        /// </summary>
        public void CreateMaterial(PmxMaterial m
            , out Material material
            , out SDXLib.TextureManager.TextureInfo tex
            , out SDXLib.TextureManager.TextureInfo sph
            , out SDXLib.TextureManager.TextureInfo toon)
        {
            int edgeFlag;
            string systemTex;
            material = DXPmxConvert.Convert_DXMaterial(m, out edgeFlag, out systemTex);

            string folderPath = string.IsNullOrEmpty(Pmx.FilePath) ? "" : Path.GetDirectoryName(Pmx.FilePath);

            tex = null;
            if (!string.IsNullOrEmpty(m.Tex))
            {
                string texPath = GetTexturePath(m.Tex, folderPath);
                tex = m_manager.TextureManager.LoadTexture(texPath);
            }

            sph = null;
            if (!string.IsNullOrEmpty(m.Sphere))
            {
                string sphPath = GetTexturePath(m.Sphere, folderPath);
                sph = m_manager.TextureManager.LoadTexture(sphPath);
            }

            toon = null;
            if (!string.IsNullOrEmpty(m.Toon))
            {
                // Only the toon lookup swaps the folder, and it runs after the texture and sphere
                // paths are built.
                if (PMDSystemToon.IsSystemToon(m.Toon)) folderPath = SystemToonFolder;
                string toonPath = GetTexturePath(m.Toon, folderPath);
                toon = m_manager.TextureManager.LoadTexture(toonPath);
            }
        }

        /// <summary>
        /// index is used only by the material step; the vertex and face updates rebuild their whole
        /// buffers.
        /// </summary>
        public void UpdatePMD(UpdateType update, int index)
        {
            switch (update)
            {
                case UpdateType.All:
                    UpdatePMD_Vertex(index);
                    UpdatePMD_Face(index);
                    UpdatePMD_Material(index);
                    break;
                case UpdateType.Vertex:
                    UpdatePMD_Vertex(index);
                    break;
                case UpdateType.Face:
                    UpdatePMD_Face(index);
                    break;
                case UpdateType.Material:
                    UpdatePMD_Material(index);
                    break;
            }
        }

        /// <summary>
        /// Rebuilds from the current vertex list with the current data texture sizes; the
        /// per-vertex morph and SDEF indices are the ones set by InitializePMX.
        /// </summary>
        public void UpdatePMD_Vertex(int index)
        {
            // バッファを削除
            Release_VertexBuffer();

            // 頂点バッファの作り直し
            m_vb = CreateVertexBuffer(Pmx.VertexList);
        }

        /// <summary>
        /// Reallocates m_ibs for the current material count with the same face-range walk as
        /// InitializePMX; the other per-material arrays keep their existing length.
        /// </summary>
        public void UpdatePMD_Face(int index)
        {
            // サーフェイス削除
            Release_IndexBuffer();

            {
                int count = Pmx.MaterialList.Count;
                m_ibs = new IndexBuffer[count];

                bool sixteen = (Pmx.VertexList.Count <= 65535);
                int currentIndex = 0;
                for (int m = 0; m < count; m++)
                {
                    int indexCount = Pmx.MaterialList[m].FaceCount;
                    if (indexCount <= 0) m_ibs[m] = null;
                    else
                    {
                        m_ibs[m] = CreateIndexBuffer(Pmx.FaceList, currentIndex, indexCount, sixteen);
                        currentIndex += indexCount;
                    }
                }
            }
        }

        /// <summary>
        /// A negative index reloads every material: faceless ones get their texture infos cleared
        /// and keep their old Material, and the rest are reconverted. Otherwise only that material
        /// is reconverted, and the index must lie within both MaterialList and the per-material
        /// arrays.
        /// </summary>
        public void UpdatePMD_Material(int index)
        {
            if (index < 0 )
            {
                int matCount = Pmx.MaterialList.Count;
                int currentIndex = 0;
                for (int m = 0; m < matCount; m++)
                {
                    int indexCount = Pmx.MaterialList[m].FaceCount;
                    if (indexCount <= 0)
                    {
                        TexInfos[m] = null;
                        SphInfos[m] = null;
                        ToonInfos[m] = null;
                    }
                    else
                    {
                        CreateMaterial(Pmx.MaterialList[m],
                            out m_materials[m], out TexInfos[m], out SphInfos[m], out ToonInfos[m]);
                        currentIndex += indexCount;
                    }
                }
            }
            else 
            {
                CreateMaterial(Pmx.MaterialList[index],
                    out m_materials[index], out TexInfos[index], out SphInfos[index], out ToonInfos[index]);
            }

        }

        /// <summary>
        /// Rooted names are used as given; relative names are joined to the folder with a
        /// backslash, and with no folder the name is returned unchanged.
        /// </summary>
        public string GetTexturePath(string texFile, string folderPath)
        {
            string path = "";
            if (Path.IsPathRooted(texFile)) path = texFile;
            else if (!string.IsNullOrEmpty(folderPath)) path = folderPath + "\\" + texFile;
            else path = texFile;
            return path;
        }

        /// <summary>
        /// Row-vector order, applied left to right: scale, shift the rotation centre to the origin,
        /// apply RotateMatrix, yaw-pitch-roll from degrees, shift back, translate. Example:
        /// RotateOrg (0,10,0) with Rotate.Y 90 takes point (1,10,0) to (1,0,0), rotates it to
        /// (0,0,−1) and shifts it back to (0,10,−1), a turn about the centre.
        /// </summary>
        public Matrix GetWorldMatrix()
        {
            float deg = (float)Math.PI / 180.0f;
            return
                Matrix.Scaling(Parameter.Scale) *
                Matrix.Translation(-Parameter.RotateOrg) *
                Parameter.RotateMatrix *
                Matrix.RotationYawPitchRoll(Parameter.Rotate.Y * deg, Parameter.Rotate.X * deg, Parameter.Rotate.Z * deg) *
                Matrix.Translation(Parameter.RotateOrg) *
                Matrix.Translation(Parameter.Position);
        }

        /// <summary>
        /// Same chain without Scaling; SetEffectMatrix uses it for WorldView_NonScale.
        /// </summary>
        public Matrix GetWorldMatrix_NonScale()
        {
            float deg = (float)Math.PI / 180.0f;
            return
                Matrix.Translation(-Parameter.RotateOrg) *
                Parameter.RotateMatrix *
                Matrix.RotationYawPitchRoll(Parameter.Rotate.Y * deg, Parameter.Rotate.X * deg, Parameter.Rotate.Z * deg) *
                Matrix.Translation(Parameter.RotateOrg) *
                Matrix.Translation(Parameter.Position);
        }

        /// <summary>
        /// Rewrites the m_materials colors from the Pmx materials. InitializePMX must have run, and
        /// MaterialList must be at least as long as m_materials.
        /// </summary>
        public void ChangeMaterialColorType(MaterialColorType colorType)
        {
            if (Pmx == null ) return;
            int len = m_materials.Length;

            switch (colorType)
            {
                case MaterialColorType.MMD:
                    if (EffectMode == EffectModeType.NonEffect)
                    {
                        // 拡散反射光 = (diffuse + ambient) * 0.5
                        // 環境反射光 = 拡散反射光 × 0.75
                        for (int index = 0; index < len; index++)
                        {
                            PmxMaterial m = Pmx.MaterialList[index];

                            // Color4 takes alpha first here. Example: diffuse red 0.8 and ambient
                            // red 0.4 give diffuse red 0.6 and ambient red 0.45; diffuse alpha is
                            // kept.
                            Color4 dVec = new Color4(m.Diffuse.Alpha,
                                (m.Diffuse.Red + m.Ambient.Red) * 0.5f,
                                (m.Diffuse.Green + m.Ambient.Green) * 0.5f,
                                (m.Diffuse.Blue + m.Ambient.Blue) * 0.5f);
                            float ambF = 0.75f;
                            Color4 aVec = new Color4(dVec.Red * ambF, dVec.Green * ambF, dVec.Blue * ambF);

                            m_materials[index].Diffuse = dVec;
                            m_materials[index].Ambient = aVec;
                        }
                    }
                    else
                    {
                        // Effect modes copy the raw colors and turn FlatLighting on, which
                        // DrawEffect sends to the shader.
                        for (int i = 0; i < len; i++)
                        {
                            PmxMaterial pm = Pmx.MaterialList[i];
                            m_materials[i].Diffuse = pm.Diffuse;
                            m_materials[i].Ambient = new Color4(pm.Ambient);
                        }
                        FlatLighting = true;
                    }
                    break;
                case MaterialColorType.DirectX:
                    // Raw colors in every mode, with FlatLighting off.
                    for (int index = 0; index < len; index++)
                    {
                        PmxMaterial m = Pmx.MaterialList[index];
                        m_materials[index].Diffuse = m.Diffuse;
                        m_materials[index].Ambient = new Color4(m.Ambient);
                        FlatLighting = false;
                    }
                    break;
            }
        }

        #region 描画関数

        /// <summary>
        /// Dispatches by mode and DrawMode. Tool techniques are set inside try blocks whose finally
        /// restores the default technique even if drawing throws. With DrawMode Weight but
        /// EnableWeight false, no branch matches until the final else, so the model is drawn
        /// normally by DrawEffect.
        /// </summary>
        public void Draw(object sender, EventArgs e)
        {
            if (m_effectMode != EffectModeType.NonEffect)
            {
                if (this.DrawMode == DrawModeType.Weight && EnableWeight)
                {
                    try
                    {
                        m_efManager.SetWeightTec();
                        this.DrawEffect_NonMaterial(sender, e);
                    }
                    finally
                    {
                        m_efManager.SetDefaultTec();
                    }
                }
                else if (this.DrawMode == DrawModeType.UV)
                {
                    try
                    {
                        m_efManager.SetUVTec();
                        this.DrawEffect_NonMaterial(sender, e);
                    }
                    finally
                    {
                        m_efManager.SetDefaultTec();
                    }
                }
                else if (this.DrawMode == DrawModeType.UVA)
                {
                    try
                    {
                        m_efManager.SetUVATec();
                        // The UVA parameters are pushed from the properties each frame.
                        m_efManager.Effect.SetValue(m_efManager.UVAObject, UVAObject);
                        m_efManager.Effect.SetValue(m_efManager.UVAWFix1, UVAWFix1);
                        this.DrawEffect_NonMaterial(sender, e);
                    }
                    finally
                    {
                        m_efManager.SetDefaultTec();
                    }
                }
                else
                {
                    this.DrawEffect(sender, e);
                }
            }
            else
            {
                DrawNonEffect(sender, e);
            }

        }
     
        /// <summary>
        /// Sets World, View, WorldViewProj and WorldView_NonScale on the effect, and World on the
        /// device. Callers must capture m_oldWorld first, since it is multiplied in when
        /// FixedWorldTransform is false and used to restore the device afterwards.
        /// </summary>
        public void SetEffectMatrix()
        {
            Device d = m_manager.Direct3DDevice;
            Effect ef = m_efManager.Effect;

            Matrix worldMatrix = this.GetWorldMatrix() * (this.FixedWorldTransform ? Matrix.Identity : m_oldWorld);
            ef.SetValue(m_efManager.WorldMatrix, worldMatrix);
            d.SetTransform(TransformState.World, worldMatrix);
            // View
            Matrix viewMatrix = d.GetTransform(TransformState.View);
            ef.SetValue(m_efManager.ViewMatrix, viewMatrix);
            // Projection
            Matrix wvMatrix = worldMatrix * viewMatrix * d.GetTransform(TransformState.Projection);
            ef.SetValue(m_efManager.WVPMatrix, wvMatrix);

            // 軸回転だけのビュー (noscale)
            Matrix viewScaleRot = m_manager.Camera.GetOrthoScaleMatrix();
            viewScaleRot.Invert();
            // Multiplying by the inverted ortho scale matrix removes the camera's scale from the
            // view, leaving a world-view without scaling.
            Matrix wvNonScaleMatrix = GetWorldMatrix_NonScale() * viewMatrix * viewScaleRot;
            ef.SetValue(m_efManager.WorldView_NonScale, wvNonScaleMatrix);
        }

        /// <summary>
        /// Sends the manager's ambient color, light color and light direction to the effect.
        /// </summary>
        public void SetAmbientEffect()
        {
            Color4 ambient = new Color4(m_manager.Ambient);
            // 環境光
            Vector4 ambV = new Vector4(ambient.Red, ambient.Green, ambient.Blue, ambient.Alpha);
            m_efManager.Effect.SetValue(m_efManager.AmbientColor, ambV);

            m_efManager.SetLightColor(m_manager.GetLightColor());
            m_efManager.SetLightDirect(m_manager.GetLightDirection());
        }

        /// <summary>
        /// Applies edge-color morph offsets as value × mul + add, and returns false without setting
        /// anything when the result's alpha is 0 and noset_A0 holds. Edge size is EdgeSize ×
        /// EdgeValue, scaled by FOV/45 under perspective: EdgeSize 1, EdgeValue 1 and FOV 30 give
        /// 0.667, while ortho gives 1.
        /// </summary>
        public bool SetEdge(PmxMaterial m, bool noset_A0 = true)
        {
            Color4 ec = m.EdgeColor;
            ec.Red = ec.Red * m.OffsetMul.EdgeColor.X + m.OffsetAdd.EdgeColor.X;
            ec.Green = ec.Green * m.OffsetMul.EdgeColor.Y + m.OffsetAdd.EdgeColor.Y;
            ec.Blue = ec.Blue * m.OffsetMul.EdgeColor.Z + m.OffsetAdd.EdgeColor.Z;
            ec.Alpha = ec.Alpha * m.OffsetMul.EdgeColor.W + m.OffsetAdd.EdgeColor.W;
            if (noset_A0 && ec.Alpha == 0) { return false; }

            m_efManager.Effect.SetValue(m_efManager.EdgeColor, ec);
            float es = m.EdgeSize * EdgeValue;
            if (!m_manager.Camera.OrthoProjection) es *= m_manager.Camera.FOV / 45.0f;
            m_efManager.Effect.SetValue(m_efManager.EdgeValue, es);

            m_efManager.Effect.SetValue(m_efManager.OffsetMul_EdgeSize, m.OffsetMul.EdgeSize);
            m_efManager.Effect.SetValue(m_efManager.OffsetAdd_EdgeSize, m.OffsetAdd.EdgeSize);

            return true;
        }

        /// <summary>
        /// Main effect draw. It begins the effect, saves the cull mode and world, binds the vertex
        /// buffer and declaration, and sets the camera, lighting, shadow and data textures. It then
        /// draws each visible material with pass 0, the edges with pass 1 and the floor shadow with
        /// pass 4 before restoring state. Any exception goes to RecoverDraw.
        /// </summary>
        public void DrawEffect(object sender, EventArgs e)
        {
            if (!Enable || Pmx == null || m_efManager == null)
            {
                return;
            }

            if (DrawBegin != null)
            {
                DrawBegin(this, EventArgs.Empty);
            }

            Effect ef = null;
            bool began = false;
            Cull? savedCull = null;

            try
            {

                ef = m_efManager.Effect;
                ef.Begin(FX.None);
                began = true;

                Device d = m_manager.Direct3DDevice;
                Cull save = d.GetRenderState<Cull>(RenderState.CullMode);
                d.SetRenderState<Cull>(RenderState.CullMode, this.Culling);

                m_oldWorld = d.GetTransform(TransformState.World);
                // savedCull is set only after m_oldWorld is captured, so RecoverDraw restores both
                // or neither.
                savedCull = save;

                d.SetStreamSource(0, m_vb, 0, PmxVertexBuf.StrideSize);

                d.VertexDeclaration = m_vertexDecl;

                int vertexCount = Pmx.VertexList.Count;

                // With shadows on, RenderShadowZ has already called SetEffectMatrix during
                // BeginRender, so only the shadow-off path sets the matrices here.
                if (!this.EnableShadow)
                {
                    SetEffectMatrix();
                }
                SetAmbientEffect();

                Vector3 eyePos = m_manager.Camera.CameraPosition;
                ef.SetValue(m_efManager.CameraPosition, new Vector4(eyePos.X, eyePos.Y, eyePos.Z, 1));

                // Shadow textures are bound only once CreateShadowBuffer has run; with blur on,
                // the shader reads the last stage of the blur chain instead of the raw self-shadow
                // texture.
                if (this.EnableShadow && m_shadowTexture != null)
                {
                    ef.SetTexture(m_efManager.ZTex, m_ZTexture);
                    
                    if (this.EnableShadowBlur)
                    {
                        ef.SetTexture(m_efManager.ShadowTex, m_renderTex[m_renderTex.Length - 1].TargetTexture);
                    }
                    else
                    {
                        ef.SetTexture(m_efManager.ShadowTex, m_shadowTexture);
                    }
                    ef.SetValue(m_efManager.SelfStrength, m_selfShadowStrength);
                }

                // Each data texture and its size are bound only if the texture exists; the sizes
                // match those baked into the vertex coordinates.
                if (m_effectMode == EffectModeType.EnableTransform)
                {
                    if (MatrixTex != null)
                    {
                        m_efManager.Effect.SetTexture(m_efManager.MatrixTex, MatrixTex.Tex);
                        m_efManager.Effect.SetValue(m_efManager.MatrixTexSize, MatrixTex.TexSize);
                    }

                    if (VertexMorpnTex != null)
                    {
                        m_efManager.Effect.SetTexture(m_efManager.VertexMorphTex, VertexMorpnTex.Tex);
                        m_efManager.Effect.SetValue(m_efManager.VertexMorphTexSize, VertexMorpnTex.TexSize);
                    }

                    if (UVMorpnTex != null)
                    {
                        m_efManager.Effect.SetTexture(m_efManager.UVMorphTex, UVMorpnTex.Tex);
                        m_efManager.Effect.SetValue(m_efManager.UVMorphTexSize, UVMorpnTex.TexSize);
                    }

                    if (SDEFTex != null)
                    {
                        m_efManager.Effect.SetTexture(m_efManager.SDEFTex, SDEFTex.Tex);
                        m_efManager.Effect.SetValue(m_efManager.SDEFTexSize, SDEFTex.TexSize);
                    }
                }

                m_efManager.Effect.SetValue(m_efManager.FlatLighting, FlatLighting);
                
                // Bounded by both lengths in case MaterialList has changed since InitializePMX.
                int matCount = Math.Min(m_materials.Length, Pmx.MaterialList.Count);

                for (int index = 0; index < matCount; index++)
                {
                    if (m_ibs[index] != null && EnableParts[index])
                    {
                        PmxMaterial pm = Pmx.MaterialList[index];

                        // マテリアルのセット

                        if (IsNonMaterialDraw)
                        {
                            // Non-material mode turns texture, sphere and toon off and ignores
                            // morph offsets.
                            Material nonMaterial = NonMaterial;
                            m_efManager.SetMaterial(nonMaterial);
                            // textureFlag(非MMM互換用フラグ)
                            ef.SetValue(m_efManager.TextureFlag, false);
                            ef.SetValue(m_efManager.SphereMode, (int)PmxMaterial.SphereModeType.None);
                            ef.SetValue(m_efManager.ToonMode, (int)ToonModeType.None);
                        }
                        else
                        {
                            // A material whose morphed diffuse alpha is 0 is skipped entirely,
                            // including its shadow flag and draw.
                            if (!m_efManager.SetMaterial(m_materials[index], pm.OffsetMul, pm.OffsetAdd))
                                continue;

                            bool existTex = false;
                            // テクスチャのセット
                            if (TexInfos[index] != null && TexInfos[index].Texture != null)
                            {
                                ef.SetTexture(m_efManager.Texture, TexInfos[index].Texture);
                                existTex = true;
                            }

                            // スフィアマップのセット
                            int sphMode = (int)PmxMaterial.SphereModeType.None;
                            // Sphere mode stays None unless a sphere texture is loaded and
                            // EnableSphere is on.
                            if (SphInfos[index] != null && SphInfos[index].Texture != null && EnableSphere)
                            {
                                ef.SetTexture(m_efManager.Sphere, SphInfos[index].Texture);
                                sphMode = (int)m_sphModes[index];
                            }

                            // トゥーンマップのセット
                            ToonModeType TMode = ToonMode;
                            // The global ToonMode applies only where a toon texture is loaded;
                            // otherwise this material uses None.
                            if (TMode != ToonModeType.None)
                            {
                                if (ToonInfos[index] != null && ToonInfos[index].Texture != null)
                                {
                                    ef.SetTexture(m_efManager.ToonTex, ToonInfos[index].Texture);
                                }
                                else
                                {
                                    TMode = ToonModeType.None;
                                }
                            }

                            // textureFlag(非MMM互換用フラグ)
                            ef.SetValue(m_efManager.TextureFlag, existTex);
                            ef.SetValue(m_efManager.SphereMode, sphMode);
                            ef.SetValue(m_efManager.ToonMode, (int)TMode);
                        }

                        // 影描画
                        if (EnableShadow)
                        {
                            // Self shadow is drawn for a material only when it has the SelfShadow
                            // flag and ShowSelfShadow is on.
                            ef.SetValue(m_efManager.SelfShadowFlag,
                                Pmx.MaterialList[index].GetFlag(PmxMaterial.MaterialFlags.SelfShadow)? ShowSelfShadow : false);
                        }

                        // 三角形描画
                        d.Indices = m_ibs[index];
                        // FaceCount counts indices, so dividing by 3 gives triangles: 9 indices
                        // draw 3 triangles.
                        int ixCnt = pm.FaceCount / 3;
                        
                        ef.BeginPass(0);
                        d.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vertexCount, 0, ixCnt);

                        // Two-sided materials are drawn again in the same pass with reversed
                        // culling, then the normal culling is put back.
                        if (pm.GetFlag(PmxMaterial.MaterialFlags.DrawBoth))
                        {
                            d.SetRenderState<Cull>(RenderState.CullMode, this.CullingRev);
                            d.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vertexCount, 0, ixCnt);
                            d.SetRenderState<Cull>(RenderState.CullMode, this.Culling);
                        }
                        ef.EndPass();

                        d.SetRenderState<Cull>(RenderState.CullMode, this.Culling);
                    }
                }

                // エッジ
                if (EnableEdge)
                {
                    // Edges use pass 1 with CullingRev for every material with the Edge flag; when
                    // SetEdge returns false for a zero-alpha edge, that material is skipped.
                    d.SetRenderState<Cull>(RenderState.CullMode, this.CullingRev);
                    for (int index = 0; index < matCount; index++)
                    {
                        if (m_ibs[index] != null && EnableParts[index])
                        {
                            PmxMaterial pm = Pmx.MaterialList[index];

                            if (pm.GetFlag(PmxMaterial.MaterialFlags.Edge))
                            {
                                if (!SetEdge(pm)) { continue; }
                                d.Indices = m_ibs[index];
                                int ixCnt = pm.FaceCount / 3;

                                ef.BeginPass(1);
                                d.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vertexCount, 0, ixCnt);
                                ef.EndPass();
                            }
                        }
                    }
                }

                // The floor quad uses its own stream and FVF, no culling, and pass 4 with the
                // floor strength.
                if (this.ShowFloorShadow && m_floorBuffer != null)
                {
                    d.SetRenderState<Cull>(RenderState.CullMode, Cull.None);
                    ef.SetValue(m_efManager.FloorStrength, m_floorShadowStrength);

                    d.SetStreamSource(0, m_floorBuffer.VB, 0, FloorShadowBuffer.StrideSize);
                    d.VertexFormat = FloorShadowBuffer.FVF;
                    d.Indices = m_floorBuffer.IB;
                    ef.BeginPass(4);
                    d.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                        FloorShadowBuffer.VertexCount, 0, FloorShadowBuffer.FaceCount);
                    ef.EndPass();
                }

                ef.End();
                began = false;


                // Restores the cull mode and world transform saved at the start.
                d.SetRenderState<Cull>(RenderState.CullMode, save);
                d.SetTransform(TransformState.World, m_oldWorld);

                if (DrawEnd != null)
                {
                    DrawEnd(this, EventArgs.Empty);
                }
            }
            catch (System.Exception ex)
            {
                // DrawEnd is not raised on failure.
                RecoverDraw(ef, began, savedCull);
            }
        }

        /// <summary>
        /// After a draw that failed: ends the effect if it was begun, and puts back the cull mode
        /// and world transform once they had been saved.
        /// </summary>
        void RecoverDraw(Effect ef, bool began, Cull? savedCull)
        {
            if (began) ef.End();
            if (savedCull.HasValue)
            {
                Device d = m_manager.Direct3DDevice;
                d.SetRenderState<Cull>(RenderState.CullMode, savedCull.Value);
                d.SetTransform(TransformState.World, m_oldWorld);
            }
        }

        /// <summary>
        /// Fixed-function draw: enables lighting and sets the world from GetWorldMatrix and the
        /// saved world. Each visible material is drawn with its device Material and its texture on
        /// stage 0. Materials with diffuse alpha of 0 or less are skipped unless IsNonMaterialDraw
        /// is set, and exceptions are caught without rethrowing.
        /// </summary>
        public void DrawNonEffect(object sender, EventArgs e)
        {
            if (Pmx == null || !Enable) return;

            if (DrawBegin != null) DrawBegin(this, EventArgs.Empty);

            try
            {
                Device d = m_manager.Direct3DDevice;
                d.SetRenderState(RenderState.Lighting, true);
                m_oldWorld = d.GetTransform(TransformState.World);
                d.SetTransform(TransformState.World, this.GetWorldMatrix() * (this.FixedWorldTransform ? Matrix.Identity : m_oldWorld));

                d.SetStreamSource(0, m_vb, 0, SDXLib.CustomVertex.PositionNormalTextured.StrideSize);
                d.VertexFormat = SDXLib.CustomVertex.PositionNormalTextured.Format;

                int vertexCount = Pmx.VertexList.Count;

                Cull save = m_manager.Direct3DDevice.GetRenderState<Cull>(RenderState.CullMode);

                int matLen = m_materials.Length;
                for (int index = 0; index < matLen; index++) if (m_ibs[index] != null && EnableParts[index])
                    {
                        d.Indices = m_ibs[index];

                        if (IsNonMaterialDraw)
                        {
                            Material nonMaterial = NonMaterial;
                            d.Material = nonMaterial;
                        }
                        else
                        {
                            if (m_materials[index].Diffuse.Alpha <= 0) continue;

                            // Stage 0 is cleared when the material has no texture, so the previous
                            // material's texture does not carry over.
                            if (TexInfos[index] != null && TexInfos[index].Texture != null) d.SetTexture(0, TexInfos[index].Texture);
                            else d.SetTexture(0, null);


                            d.Material = m_materials[index];

                            if (IsShadeCulling)
                            {
                                if (Pmx.MaterialList[index].GetFlag(PmxMaterial.MaterialFlags.Shadow)) d.SetRenderState<Cull>(RenderState.CullMode, Cull.None);
                                else d.SetRenderState<Cull>(RenderState.CullMode, Cull.Counterclockwise);
                            }

                        }

                        int ixCnt = Pmx.MaterialList[index].FaceCount / 3;
                        d.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vertexCount, 0, ixCnt);
                    }

                m_manager.Direct3DDevice.SetRenderState<Cull>(RenderState.CullMode, save);
                d.SetTransform(TransformState.World, m_oldWorld);

                if (DrawEnd != null) DrawEnd(this, EventArgs.Empty);
            }
            catch (System.Exception ex)
            {

            }
        }

        /// <summary>
        /// Draw used for the weight, UV and UVA techniques. It binds the same buffers as DrawEffect
        /// but sets no lighting or textures, and applies NonMaterial only when IsNonMaterialDraw is
        /// set. Each visible material is drawn once with pass 0 whatever its DrawBoth flag, and
        /// Edge-flag materials are drawn with pass 1 without calling SetEdge.
        /// </summary>
        public void DrawEffect_NonMaterial(object sender, EventArgs e)
        {
            if (!Enable || Pmx == null || m_efManager == null) return;

            if (DrawBegin != null) DrawBegin(this, EventArgs.Empty);

            Effect ef = null;
            bool began = false;
            Cull? savedCull = null;

            try
            {
                ef = m_efManager.Effect;
                ef.Begin(FX.None);
                began = true;

                Device d = m_manager.Direct3DDevice;
                Cull save = d.GetRenderState<Cull>(RenderState.CullMode);
                d.SetRenderState<Cull>(RenderState.CullMode, this.Culling);

                m_oldWorld = d.GetTransform(TransformState.World);
                savedCull = save;

                d.SetStreamSource(0, m_vb, 0, PmxVertexBuf.StrideSize);

                d.VertexDeclaration = m_vertexDecl;

                int vertexCount = Pmx.VertexList.Count;

                if (!this.EnableShadow) SetEffectMatrix();

                Vector3 eyePos = m_manager.Camera.CameraPosition;
                ef.SetValue(m_efManager.CameraPosition, new Vector4(eyePos.X, eyePos.Y, eyePos.Z, 1));

                int matLen = Math.Min(m_materials.Length, Pmx.MaterialList.Count);
                for (int index = 0; index < matLen; index++) if (m_ibs[index] != null && EnableParts[index])
                    {
                        if (IsNonMaterialDraw)
                        {
                            Material nonMaterial = NonMaterial;
                            m_efManager.SetMaterial(nonMaterial);
                        }

                        d.Indices = m_ibs[index];
                        int ixCnt = Pmx.MaterialList[index].FaceCount / 3;
                        ef.BeginPass(0);
                        d.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vertexCount, 0, ixCnt);
                        ef.EndPass();
                        d.SetRenderState<Cull>(RenderState.CullMode, this.Culling);
                    }

                // エッジ
                if (EnableEdge)
                {
                    d.SetRenderState<Cull>(RenderState.CullMode, this.CullingRev);
                    for (int m = 0; m < matLen; m++) if (m_ibs[m] != null && EnableParts[m] && Pmx.MaterialList[m].GetFlag(PmxMaterial.MaterialFlags.Edge))
                        {
                            d.Indices = m_ibs[m];
                            int ixCnt = Pmx.MaterialList[m].FaceCount / 3;

                            ef.BeginPass(1);
                            d.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vertexCount, 0, ixCnt);
                            ef.EndPass();
                        }
                }

                ef.End();
                began = false;

                d.SetRenderState<Cull>(RenderState.CullMode, save);
                d.SetTransform(TransformState.World, m_oldWorld);

                if (DrawEnd != null) DrawEnd(this, EventArgs.Empty);
            }
            catch (System.Exception ex)
            {
                RecoverDraw(ef, began, savedCull);
            }
        }

        #endregion


        #region Dispose関数

        /// <summary>
        /// Releases the data textures, floor buffer, declaration and model buffers, then reuses
        /// Event_ResetUnload for the effect and shadow resources. Finally it detaches the
        /// shadow-render and reset handlers, and exceptions are caught.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (SDEFTex != null)
                {
                    SDEFTex.Dispose();
                    SDEFTex = null;
                }
                if (UVMorpnTex != null)
                {
                    UVMorpnTex.Dispose();
                    UVMorpnTex = null;
                }
                if (VertexMorpnTex != null)
                {
                    VertexMorpnTex.Dispose();
                    VertexMorpnTex = null;
                }
                if (MatrixTex != null)
                {
                    MatrixTex.Dispose();
                    MatrixTex = null;
                }
                if (m_floorBuffer != null)
                {
                    m_floorBuffer.Dispose();
                    m_floorBuffer = null;
                }
                if (m_vertexDecl != null)
                {
                    m_vertexDecl.Dispose();
                    m_vertexDecl = null;
                }

                DisposeBuffer();

                Event_ResetUnload(this, EventArgs.Empty);

                if( m_effectMode == EffectModeType.EnableTransform)
                    m_manager.BeginRender -= new EventHandler<SDXLib.D3DManager.RenderEventArgs>(RenderShadowZ);

                m_manager.ResetLoad -= new EventHandler(Event_ResetLoad);
                m_manager.ResetUnload -= new EventHandler(Event_ResetUnload);
            }
            catch (System.Exception ex)
            {

            }

        }

        /// <summary>
        /// Releases the vertex buffer and all index buffers.
        /// </summary>
        public void DisposeBuffer()
        {
            Release_VertexBuffer();
            Release_IndexBuffer();
        }

        public void Release_VertexBuffer()
        {
            if (m_vb != null) { m_vb.Dispose(); m_vb = null; }
        }

        public void Release_IndexBuffer()
        {
            if (m_ibs != null)
            {
                int len = m_ibs.Length;
                for (int i = 0; i < len; i++) if (m_ibs[i] != null) { m_ibs[i].Dispose(); m_ibs[i] = null; }
                // m_ibs becomes null, so InitializePMX or UpdatePMD_Face must reallocate it before
                // any draw.
                m_ibs = null;
            }

        }

        #endregion

        #region 影処理部

        bool m_enableShadow = false;

        /// <summary>
        /// Only EnableTransform mode can enable shadows; other modes keep the flag false. Setting
        /// the current value does nothing. Setting true creates the shadow buffers, which needs a
        /// loaded effect for InitializeShadowOffset, and setting false releases them.
        /// </summary>
        public bool EnableShadow 
        {
            get
            {
                return m_enableShadow;
            }
            set
            {
                if (m_enableShadow == value) return;
                if (m_effectMode != EffectModeType.EnableTransform && value)
                {
                    m_enableShadow = false;
                    return;
                }

                m_enableShadow = value;
                if (m_enableShadow)
                {
                    CreateShadowBuffer();
                }
                else
                {
                    ReleaseShadowBuffer();
                }
            }
        }
        bool m_drawSelfShadow = false;
        bool m_drawFloorShadow = false;

        /// <summary>
        /// Read by DrawEffect for SelfShadowFlag and by RenderShadowZ to decide whether the
        /// self-shadow and blur passes run.
        /// </summary>
        public bool ShowSelfShadow
        {
            get { return m_drawSelfShadow; }
            set
            {
                if(!EnableShadow) m_drawSelfShadow = false;
                m_drawSelfShadow = value;
            }
        }

        /// <summary>
        /// Gates the floor quad pass in DrawEffect.
        /// </summary>
        public bool ShowFloorShadow
        {
            get { return m_drawFloorShadow; }
            set 
            {
                if (!EnableShadow) m_drawFloorShadow = false;
                m_drawFloorShadow = value;
            }
        }

        /// <summary>
        /// Sent as g_selfStrength and g_floorStrength when DrawEffect draws shadows and the floor.
        /// </summary>
        float m_selfShadowStrength = 0.3f;
        float m_floorShadowStrength = 0.7f;

        public float SelfShadowStrength { get { return m_selfShadowStrength; } set { m_selfShadowStrength = value; } }
        public float FloorShadowStrength { get { return m_floorShadowStrength; } set { m_floorShadowStrength = value; } }


        /// <summary>
        /// Width and height of the light depth texture and its depth stencil; changed only through
        /// ZTexSizeType.
        /// </summary>
        System.Drawing.Size m_ZTexSize = new Size(2048, 2048);
        public System.Drawing.Size ZTexSize { get { return m_ZTexSize; } }
        public enum ZTexSizeKind
        {
            S512,S1024,S2048,S4096
        }
        /// <summary>
        /// The getter maps the width to the enum and reports any other width as S2048. The setter
        /// accepts 0 to 3 only, turns S1024 into 1024×1024, and rebuilds the shadow buffers at once
        /// even when shadows are off.
        /// </summary>
        public ZTexSizeKind ZTexSizeType
        {
            get
            {
                int size = ZTexSize.Width;
                int kind = 2;
                switch (size)
                {
                    case 512: kind = 0; break;
                    case 1024: kind = 1; break;
                    case 2048: kind = 2; break;
                    case 4096: kind = 3; break;
                }
                return (ZTexSizeKind)kind;
            }
            set
            {
                int[] sizes = new int[] { 512, 1024, 2048, 4096 };
                int v = (int)value;
                if (0 <= v && v <= 3)
                {
                    System.Drawing.Size size = new System.Drawing.Size(sizes[v], sizes[v]);
                    ReconstructShadowBuffer(size);
                }
            }
        }

        bool m_enableBlur = true;
        
        /// <summary>
        /// The setter sends the flag to the shader when the handle exists, and m_efManager must be
        /// non-null. CreateShadowBuffer assigns the property to itself to resend the value.
        /// </summary>
        public bool EnableShadowBlur
        {
            get { return m_enableBlur; }
            set
            {
                m_enableBlur = value;
                if (m_efManager.ShadowBlur != null)
                    m_efManager.Effect.SetValue(m_efManager.ShadowBlur, m_enableBlur);
            }
        }
        
        /// <summary>
        /// Divided by the light region size in RenderShadowZ to form g_offsetSizeCf: 45 over a
        /// region width of 20 gives 2.25.
        /// </summary>
        float m_blueCf = 45.0f;

        public float ShadowBlueCf
        {
            get { return m_blueCf; }
            set { m_blueCf = value; }
        }

        /// <summary>
        /// Number of RenderTexture stages in the blur chain, and the shrink factor per stage.
        /// </summary>
        public int m_minTexCount = 4;
        public float m_minScale = 0.75f;

        /// <summary>
        /// Light-space depth target: an R32F render-target texture, its level-0 surface and a
        /// matching depth stencil.
        /// </summary>
        public Texture m_ZTexture;
        public Surface m_ZTexSurface;
        public Surface m_ZStencil;

        public Effect m_renderTexEffect;
        public EffectHandle m_renderTexHandle;
        /// <summary>
        /// Blur chain stages; the last stage's target is what DrawEffect samples when blur is on.
        /// </summary>
        public RenderTexture[] m_renderTex;

        /// <summary>
        /// Target of the self-shadow pass; m_shadowTexture refers to its TargetTexture.
        /// </summary>
        public RenderTexture m_shadowRenderTexture;

        public Texture m_shadowTexture;

        /// <summary>
        /// The device's render target and depth stencil, saved by RenderShadowZ and released after
        /// they are restored.
        /// </summary>
        public Surface m_bufSurface;
        public Surface m_bufStencil;

        /// <summary>
        /// Releases and then recreates every shadow target in the default pool, so it also serves
        /// after device resets. Example with a 1000×800 viewport, 4 stages and scale 0.75: the
        /// stages map 1000×800→750×600, 750×600→562×450, 562×450→421×337, then 421×337→1100×880
        /// (1.1 × viewport). The self-shadow texture maps 1100×880 to 1000×800. It ends by sending
        /// the sampling offsets and the blur flag to the effect.
        /// </summary>
        public void CreateShadowBuffer()
        {
            ReleaseShadowBuffer();

            Device d = m_manager.Direct3DDevice;
            m_ZTexture = new SlimDX.Direct3D9.Texture(d, m_ZTexSize.Width, m_ZTexSize.Height, 1, Usage.RenderTarget,
                Format.R32F, Pool.Default);
            m_ZTexSurface = m_ZTexture.GetSurfaceLevel(0);

            m_ZStencil = Surface.CreateDepthStencil(d, m_ZTexSize.Width, m_ZTexSize.Height, Format.D24S8,
                MultisampleType.None, 0, true);

            Size wSize = new Size(d.Viewport.Width, m_manager.Direct3DDevice.Viewport.Height);
            int reqCnt = m_minTexCount;

            m_renderTex = new RenderTexture[reqCnt];
            Size currentTexSize = wSize;
            for (int i = 0; i < reqCnt - 1; i++)
            {
                Size targetTexSize = new Size((int)(currentTexSize.Width * m_minScale),
                    (int)(currentTexSize.Height * m_minScale));
                m_renderTex[i] = new RenderTexture(m_manager, currentTexSize,
                    targetTexSize);
                m_renderTex[i].ClearColor = Color.FromArgb(0, 0, 0, 1);

                currentTexSize = targetTexSize;
            }

            float ratio = 1.1f;
            Size targetTexSize2 = new Size((int)(wSize.Width * ratio), (int)(wSize.Height * ratio));
            m_renderTex[reqCnt - 1] = new RenderTexture(m_manager, currentTexSize, targetTexSize2);

            m_shadowRenderTexture = new RenderTexture(m_manager, targetTexSize2, wSize);
            m_shadowRenderTexture.ClearColor = Color.FromArgb(0, 0,0, 1);

            m_shadowTexture = m_shadowRenderTexture.TargetTexture;

            InitializeShadowOffset();
            EnableShadowBlur = EnableShadowBlur;
        }

        /// <summary>
        /// Disposes every shadow target and the saved device surfaces; the m_renderTex array itself
        /// stays, holding nulls.
        /// </summary>
        public void ReleaseShadowBuffer()
        {
            if (m_renderTex != null)
            {
                int len = m_renderTex.Length;
                for (int i = 0; i < len; i++)
                    if (m_renderTex[i] != null)
                    {
                        m_renderTex[i].Dispose();
                        m_renderTex[i] = null;
                    }
            }

            if (m_shadowRenderTexture != null)
            {
                m_shadowRenderTexture.Dispose();
                m_shadowRenderTexture = null;
            }

            if (m_ZTexSurface != null)
            {
                m_ZTexSurface.Dispose();
                m_ZTexSurface = null;
            }

            if (m_ZTexture != null)
            {
                m_ZTexture.Dispose();
                m_ZTexture = null;
            }

            if (m_ZStencil != null)
            {
                m_ZStencil.Dispose();
                m_ZStencil = null;
            }

            if (m_bufSurface != null)
            {
                m_bufSurface.Dispose();
                m_bufSurface = null;
            }

            if (m_bufStencil != null)
            {
                m_bufStencil.Dispose();
                m_bufStencil = null;
            }
        }

        /// <summary>
        /// Stores the new depth texture size and rebuilds all shadow targets.
        /// </summary>
        public void ReconstructShadowBuffer(System.Drawing.Size s)
        {
            m_ZTexSize = s;
            CreateShadowBuffer();
        }

        /// <summary>
        /// Sends 16 offsets forming a 4×4 grid at ±0.5 and ±1 texel of the depth texture, listed
        /// row by row. Example: width 2048 gives ofX ≈ 0.000244 and ofX2 ≈ 0.000488.
        /// </summary>
        public void InitializeShadowOffset()
        {
            float ofst = 0.5f;
            float ofX = ofst / m_ZTexSize.Width;
            float ofY = ofst / m_ZTexSize.Height;
            float ofX2 = ofX * 2;
            float ofY2 = ofY * 2;
            Vector2[] offset = new Vector2[]{
            		new Vector2(-ofX2,-ofY2),new Vector2(-ofX,-ofY2),
				    new Vector2(ofX,-ofY2),new Vector2(ofX2,-ofY2),
				    new Vector2(-ofX2,-ofY),new Vector2(-ofX,-ofY),
				    new Vector2(ofX,-ofY),new Vector2(ofX2,-ofY),
				    new Vector2(-ofX2,ofY),new Vector2(-ofX,ofY),
				    new Vector2(ofX,ofY),new Vector2(ofX2,ofY),
				    new Vector2(-ofX2,ofY2),new Vector2(-ofX,ofY2),
				    new Vector2(ofX,ofY2),new Vector2(ofX2,ofY2)};
            
            m_efManager.Effect.SetValue(m_efManager.SwOffset, offset);
        }

        public bool AutoShadowRegion { get; set; }
        public Vector3 ManualShadowRegion_Origin { get; set; }
        public float ManualShadowRegion_Size { get; set; }

        /// <summary>
        /// Builds the light's view and orthographic projection. In auto mode, a first sphere is
        /// measured with an identity view, the eye is placed one radius back along lightDir looking
        /// at its centre, and the sphere is measured again in that view. Manual mode uses the fixed
        /// origin and size instead. regionSize returns the ortho width, the height and the radius.
        /// </summary>
        public Matrix GetLightViewPersMatrix(Vector3 lightDir, out Matrix view, out Vector3 regionSize)
        {
            Vector3 centor;
            float bsphSize;
            Vector3 eyePt;

            if (AutoShadowRegion)
            {   // EyeViewではなくLightからみたときの中心と半径を測定
                m_bsManager.ViewMatrix = Matrix.Identity;
                m_bsManager.CalcTransformedBoundingSphere(out centor, out bsphSize);

                eyePt = centor - lightDir * bsphSize;
                view = Matrix.LookAtLH(eyePt, centor, new Vector3(0, 1, 0));

                m_bsManager.ViewMatrix = view;
                m_bsManager.CalcTransformedBoundingSphere(out centor, out bsphSize);
            }
            else
            {
                centor = ManualShadowRegion_Origin;
                bsphSize = ManualShadowRegion_Size;

                eyePt = centor - bsphSize * lightDir;
                view = Matrix.LookAtLH(eyePt, centor, new Vector3(0, 1, 0));
            }

            // Width is the larger absolute bound of centre X ± radius, so centre X 2 with radius
            // 10 gives max(12, 8) = 12; depth spans centre Z ± radius.
            float vw = (float)Math.Max(Math.Abs(centor.X + bsphSize), Math.Abs(centor.X - bsphSize));
            float vh = (float)Math.Max(Math.Abs(centor.Y + bsphSize), Math.Abs(centor.Y - bsphSize));
            float zf = (centor.Z + bsphSize);
            float zn = (centor.Z - bsphSize);

            regionSize.X = vw;
            regionSize.Y = vh;
            regionSize.Z = bsphSize;
            return view * Matrix.OrthoLH(vw, vh, zn, zf);
        }

        /// <summary>
        /// Stores the bone matrices that CalcTransformedBoundingSphere applies to each bone's
        /// sphere; matrices pair with spheres by index.
        /// </summary>
        public void SetBoundingMatrix(Matrix[] m)
        {
            m_bsManager.SetMatrix(m);
        }

        public float ShadowMargin
        {
            get
            {
                float margin = 0.0f;
                if (m_efManager.ShadowMargin != null)
                    margin = m_efManager.Effect.GetValue<float>(m_efManager.ShadowMargin);
                return margin;
            }
            set
            {
                if (m_efManager.ShadowMargin != null)
                    m_efManager.Effect.SetValue(m_efManager.ShadowMargin, value);
            }
        }

        /// <summary>
        /// Sphere for one bone in model space; Transform stores the centre moved by a matrix and
        /// leaves Size unchanged.
        /// </summary>
        public class BoundingSphereData
        {
            public Vector3 Center;
            public Vector3 TransformedCenter;
            public float Size;
            public bool Enable;

            public BoundingSphereData() { }
            
            public void Transform(Matrix m)
            {
                TransformedCenter = Center;
                TransformedCenter = Vector3.TransformCoordinate(TransformedCenter, m);
            }
        }

        /// <summary>
        /// Holds the per-bone spheres, the current bone matrices and the view used when combining
        /// them.
        /// </summary>
        public class BoundingSphereManager
        {
            public BoundingSphereData[] m_bSphere;
            public Matrix[] m_mat;
            public Matrix ViewMatrix = Matrix.Identity;

            public BoundingSphereManager()
            {
                m_mat = new Matrix[]{ };
            }

            public void SetMatrix(Matrix[] mat)
            {
                m_mat = mat;
            }

            /// <summary>
            /// For each bone, gathers the axis-aligned box of every vertex it weights with a
            /// non-zero value, skipping out-of-range bone indices, then turns the box into a
            /// sphere. Bones with no such vertex get Enable false. m_mat is reset to identity for
            /// every bone.
            /// </summary>
            public void CreateBoundingSpheres(Pmx pmx)
            {
                int boneCount = pmx.BoneList.Count;
                m_bSphere = new BoundingSphereData[boneCount];
                m_mat = new Matrix[boneCount];

                bool[] enable = new bool[boneCount];
                Vector3[] max = new Vector3[boneCount];
                Vector3[] min = new Vector3[boneCount];
                for (int i = 0; i < boneCount; i++)
                {
                    m_mat[i] = Matrix.Identity;
                    enable[i] = false;
                    max[i] = new Vector3(float.MinValue, float.MinValue, float.MinValue);
                    min[i] = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                }

                int vertexCount = pmx.VertexList.Count;
                for (int i = 0; i < vertexCount; i++)
                {
                    PmxVertex v = pmx.VertexList[i];
                    for (int j = 0; j < 4; j++)
                    {
                        if (v.Weight[j].Value == 0) continue;
                        int bIndex = v.Weight[j].Bone;
                        if (!PmdProc.IsInRange(pmx.BoneList, bIndex)) continue;
                        enable[bIndex] = true;
                        max[bIndex].X = Math.Max(max[bIndex].X, v.Position.X);
                        max[bIndex].Y = Math.Max(max[bIndex].Y, v.Position.Y);
                        max[bIndex].Z = Math.Max(max[bIndex].Z, v.Position.Z);
                        min[bIndex].X = Math.Min(min[bIndex].X, v.Position.X);
                        min[bIndex].Y = Math.Min(min[bIndex].Y, v.Position.Y);
                        min[bIndex].Z = Math.Min(min[bIndex].Z, v.Position.Z);
                    }
                }

                boneCount = pmx.BoneList.Count;
                for (int index = 0; index < boneCount; index++)
                {
                    m_bSphere[index] = new BoundingSphereData();
                    m_bSphere[index].Enable = enable[index];
                    if (enable[index])
                        BoundingSphereManager.CalcBoundingSphere(max[index], min[index],
                            out m_bSphere[index].Center, out m_bSphere[index].Size);
                }
            }

            /// <summary>
            /// The centre is the box midpoint, and the radius is the largest corner distance times
            /// 1.3. Example: max (2,2,2) and min (0,0,0) give centre (1,1,1), squared distance 3,
            /// and radius √3 × 1.3 ≈ 2.25.
            /// </summary>
            public static void CalcBoundingSphere(Vector3 max, Vector3 min, out Vector3 c, out float s)
            {
                c = 0.5f * (max + min);
                float d = float.MinValue;

                Vector3[] bv = new Vector3[8];
                bv[0] = new Vector3(max.X, max.Y, max.Z);
                bv[1] = new Vector3(max.X, max.Y, min.Z);
                bv[2] = new Vector3(max.X, min.Y, max.Z);
                bv[3] = new Vector3(max.X, min.Y, min.Z);
                bv[4] = new Vector3(min.X, max.Y, max.Z);
                bv[5] = new Vector3(min.X, max.Y, min.Z);
                bv[6] = new Vector3(min.X, min.Y, max.Z);
                bv[7] = new Vector3(min.X, min.Y, min.Z);
                for (int j = 0; j < 8; j++)
                {
                    float f = (bv[j] - c).LengthSquared();
                    d = Math.Max(d, f);
                }

                s = ((float)Math.Sqrt(d)) * 1.3f;
            }

            /// <summary>
            /// Moves each enabled sphere by its bone matrix times ViewMatrix and grows a box around
            /// the moved spheres, each treated as a cube of side 2 × Size. That box is then turned
            /// into one sphere; disabled bones are skipped.
            /// </summary>
            public void CalcTransformedBoundingSphere(out Vector3 c, out float size)
            {
                Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);

                int boneCount = Math.Min(m_bSphere.Length, m_mat.Length);
                for (int i = 0; i < boneCount; i++)
                {
                    BoundingSphereData d = m_bSphere[i];
                    if (!d.Enable) continue;
                    d.Transform(m_mat[i] * ViewMatrix);
                    float mxX = d.TransformedCenter.X + d.Size;
                    float mcX = d.TransformedCenter.X - d.Size;
                    float mxY = d.TransformedCenter.Y + d.Size;
                    float mcY = d.TransformedCenter.Y - d.Size;
                    float mxZ = d.TransformedCenter.Z + d.Size;
                    float mcZ = d.TransformedCenter.Z - d.Size;

                    max.X = Math.Max(max.X, mxX);
                    max.Y = Math.Max(max.Y, mxY);
                    max.Z = Math.Max(max.Z, mxZ);
                    min.X = Math.Min(min.X, mcX);
                    min.Y = Math.Min(min.Y, mcY);
                    min.Z = Math.Min(min.Z, mcZ);
                }

                BoundingSphereManager.CalcBoundingSphere(max, min, out c, out size);
            }
        }

        public FloorShadowBuffer m_floorBuffer;

        public BoundingSphereManager m_bsManager;

        /// <summary>
        /// Floor quad on the y = 0 plane, spanning ±Width on X and ±Height on Z, drawn as two
        /// 16-bit-indexed triangles 0-1-2 and 2-3-0. VertexCount and FaceCount describe it for
        /// DrawIndexedPrimitives.
        /// </summary>
        public class FloorShadowBuffer : IDisposable
        {
            public static int VertexCount = 4;
            public static int FaceCount = 2;
            public static VertexFormat FVF = SDXLib.CustomVertex.PositionOnly.Format;

            public SDXLib.D3DManager m_manager;
            public System.Drawing.Size m_floorSize;
            public VertexBuffer m_vb;
            public IndexBuffer m_ib;
            public System.Drawing.Size FloorSize { get { return m_floorSize;} }
            public VertexBuffer VB { get { return m_vb; } }
            public IndexBuffer IB { get { return m_ib; } }
            public static int StrideSize
            {
                get { return SDXLib.CustomVertex.PositionOnly.StrideSize; }
            }

            public FloorShadowBuffer(SDXLib.D3DManager manager,System.Drawing.Size s)
            {
                m_manager = manager;
                m_floorSize = s;
                
                CreateBuffer(s);
            }

            /// <summary>
            /// The vertex positions come from m_floorSize, which the constructor sets.
            /// </summary>
            public void CreateBuffer(System.Drawing.Size s)
            {
                ReleaseBuffer();

                float fX = m_floorSize.Width; float fZ = m_floorSize.Height;

                int vertexCount = 4;
                SDXLib.CustomVertex.PositionOnly[] info = new SDXLib.CustomVertex.PositionOnly[vertexCount];
                info[0] = new SDXLib.CustomVertex.PositionOnly(new Vector3(-fX, 0, fZ));
                info[1] = new SDXLib.CustomVertex.PositionOnly(new Vector3(fX, 0, fZ));
                info[2] = new SDXLib.CustomVertex.PositionOnly(new Vector3(fX, 0, -fZ));
                info[3] = new SDXLib.CustomVertex.PositionOnly(new Vector3(-fX, 0, -fZ));

                m_vb = new VertexBuffer(m_manager.Direct3DDevice, SDXLib.CustomVertex.PositionOnly.StrideSize * vertexCount
                    , 0, FVF, Pool.Managed);
                SDXLib.BufferProc.SetVertexData(m_vb, info);

                vertexCount = 6;
                ushort[] ixs = new ushort[vertexCount];
                ixs[0] = 0; ixs[1] = 1; ixs[2] = 2;
                ixs[3] = 2; ixs[4] = 3; ixs[5] = 0;
                m_ib = new IndexBuffer(m_manager.Direct3DDevice, vertexCount * 2, 0, Pool.Managed, true);
                SDXLib.BufferProc.SetIndexData(m_ib, ixs);
            }

            public void ReleaseBuffer()
            {
                if (m_vb != null) { m_vb.Dispose(); m_vb = null; }
                if (m_ib != null) { m_ib.Dispose(); m_ib = null; }
            }

            public void Dispose()
            {
                ReleaseBuffer();
            }
        }

        #region レンダリング

        /// <summary>
        /// Runs on BeginRender when shadows are on. It switches to the depth texture and its
        /// stencil, draws SelfShadowMap materials from the light with pass 2, and sets the camera
        /// matrices. If ShowSelfShadow is on, it draws all visible materials with pass 3 into the
        /// self-shadow target and feeds the result through the blur chain. Finally it restores
        /// cull, Z, world, render target and depth stencil, and on failure it resets the manager
        /// and tries to end the effect and scene.
        /// </summary>
        public void RenderShadowZ(object sender, EventArgs e)
        {
            if (!EnableShadow) return;

            if (!Enable || Pmx == null || m_efManager == null || m_materials.Length <= 0) return;


            Device d = m_manager.Direct3DDevice;
            Effect ef = m_efManager.Effect;

            try
            {
                m_bufSurface = d.GetRenderTarget(0);
                m_bufStencil = d.DepthStencilSurface;

                d.DepthStencilSurface = m_ZStencil;

                d.SetRenderTarget(0, m_ZTexSurface);
                // The depth target is cleared to white with depth 1.
                d.Clear(ClearFlags.ZBuffer | ClearFlags.Target, System.Drawing.Color.White, 1.0f, 0);

                bool isZ = d.GetRenderState<bool>(RenderState.ZEnable);
                d.SetRenderState(RenderState.ZEnable, true);
                Cull save = d.GetRenderState<Cull>(RenderState.CullMode);
                d.SetRenderState<Cull>(RenderState.CullMode, Cull.None);

                m_oldWorld = d.GetTransform(TransformState.World);

                d.BeginScene();

                ef.Begin(FX.None);

                // ZTex
                d.SetStreamSource(0, m_vb, 0, PmxVertexBuf.StrideSize);
                d.VertexDeclaration = m_vertexDecl;

                int vertexCount = Pmx.VertexList.Count;

                SetAmbientEffect();

                Matrix lvpm;
                Vector3 lightSize;
                // Light-space transform: the model's world matrix, without m_oldWorld, times the
                // light view and ortho projection.
                Matrix wvpl = this.GetWorldMatrix() * GetLightViewPersMatrix(m_manager.Light.Direction, out lvpm, out lightSize);
                ef.SetValue(m_efManager.WVP_Light, wvpl);

                // Example: a region width of 20 and height of 16 with m_blueCf 45 give (2.25,
                // 2.8125).
                Vector2 cf = new Vector2(m_blueCf / lightSize.X, m_blueCf / lightSize.Y);
                m_efManager.Effect.SetValue(m_efManager.OffsetCf, cf);

                int matCount = m_materials.Length;
                for (int index = 0; index < matCount; index++) if ( m_ibs[index] != null && EnableParts[index])
                    {
                        PmxMaterial pm = Pmx.MaterialList[index];

                        // Only SelfShadowMap materials write into the depth texture, and the
                        // morphed alpha test in SetMaterial also applies.
                        if (!pm.GetFlag(PmxMaterial.MaterialFlags.SelfShadowMap)) continue;

                        if (!m_efManager.SetMaterial(m_materials[index], pm.OffsetMul, pm.OffsetAdd)) continue;

                        bool existTex = false;
                        // テクスチャのセット
                        if (TexInfos[index] != null && TexInfos[index].Texture != null)
                        {
                            ef.SetTexture(m_efManager.Texture, TexInfos[index].Texture);
                            existTex = true;
                        }

                        d.Indices = m_ibs[index];
                        int ixCnt = pm.FaceCount / 3;

                        // textureFlag(非MMM互換用フラグ)
                        ef.SetValue(m_efManager.TextureFlag, existTex);

                        ef.BeginPass(2);
                        d.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vertexCount, 0, ixCnt);

                        if (pm.GetFlag(PmxMaterial.MaterialFlags.DrawBoth))
                        {
                            d.SetRenderState<Cull>(RenderState.CullMode, Cull.Clockwise);
                            d.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vertexCount, 0, ixCnt);
                            d.SetRenderState<Cull>(RenderState.CullMode, Cull.Counterclockwise);
                        }
                        ef.EndPass();
                    }

                // The camera matrices are set here so that the self-shadow pass and the following
                // DrawEffect see them.
                SetEffectMatrix();

                if (ShowSelfShadow)
                {
                    d.DepthStencilSurface = m_shadowRenderTexture.TargetStencil;
                    d.SetRenderTarget(0, m_shadowRenderTexture.TargetSurface);
                    d.Clear(ClearFlags.ZBuffer
                        | ClearFlags.Target, System.Drawing.Color.FromArgb(0, 0, 0, 1), 1.0f, 0);

                    d.SetRenderState<Cull>(RenderState.CullMode, Cull.Counterclockwise);

                    for (int index = 0; index < matCount; index++)
                        if ( m_ibs[index] != null && EnableParts[index])
                        {
                            PmxMaterial pm = Pmx.MaterialList[index];
                            if (!m_efManager.SetMaterial(m_materials[index], pm.OffsetMul, pm.OffsetAdd)) continue;

                            bool existTex = false;
                            // テクスチャのセット
                            if (TexInfos[index] != null && TexInfos[index].Texture != null)
                            {
                                ef.SetTexture(m_efManager.Texture, TexInfos[index].Texture);
                                existTex = true;
                            }

                            d.Indices = m_ibs[index];
                            int ixCnt = pm.FaceCount / 3;

                            // textureFlag(非MMM互換用フラグ)
                            ef.SetValue(m_efManager.TextureFlag, existTex);

                            ef.BeginPass(3);
                            d.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vertexCount, 0, ixCnt);

                            if (pm.GetFlag(PmxMaterial.MaterialFlags.DrawBoth))
                            {
                                d.SetRenderState<Cull>(RenderState.CullMode, Cull.Clockwise);
                                d.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vertexCount, 0, ixCnt);
                                d.SetRenderState<Cull>(RenderState.CullMode, Cull.Counterclockwise);
                            }
                            ef.EndPass();
                        }

                    // The model effect ends before blurring because the blur stages use
                    // m_renderTexEffect.
                    ef.End();

                    if (EnableShadowBlur)
                    {
                        m_renderTexEffect.Begin(FX.None);

                        Texture tex = m_shadowTexture;
                        matCount = m_renderTex.Length;
                        // Each stage reads the previous stage's output, starting from the raw
                        // self-shadow texture; matCount is reused as the stage count.
                        for (int i = 0; i < matCount; i++)
                        {
                            m_renderTex[i].DrawToTexture(m_renderTexEffect, m_renderTexHandle, tex);
                            tex = m_renderTex[i].TargetTexture;
                        }

                        m_renderTexEffect.End();
                    }
                }
                else
                    ef.End();

                d.EndScene();

                d.SetRenderState<Cull>(RenderState.CullMode, save);
                d.SetRenderState(RenderState.ZEnable, isZ);
                d.SetTransform(TransformState.World, m_oldWorld);

                // Puts the saved stencil and target back on the device, then disposes the
                // references taken at the start.
                d.DepthStencilSurface = m_bufStencil;
                m_bufStencil.Dispose(); m_bufStencil = null;
                d.SetRenderTarget(0, m_bufSurface);
                m_bufSurface.Dispose(); m_bufSurface = null;
            }
            catch (System.Exception ex)
            {
                try
                {
                    m_manager.Reset();
                    ef.End();
                    d.EndScene();
                }
                catch
                {

                }
            }
        }
        #endregion

        #endregion

        #region ブレンド関係

        // 行列テクスチャ
        public MatrixTexture MatrixTex
        {
            // Bone matrix data texture, created by InitializePMX in EnableTransform mode when the
            // model has bones.
            get { return m_matrixTex; }
            set { m_matrixTex = value; }
        }

        // 頂点オフセット
        public MorphTexture VertexMorpnTex
        {
            // Vertex-morph and UV-morph data textures; null when the model has no such entries.
            get { return m_vertexMorpnTex; }
            set { m_vertexMorpnTex = value; }
        }
        public MorphTexture UVMorpnTex
        {
            get { return m_uvMorpnTex; }
            set { m_uvMorpnTex = value; }
        }

        // SDEF頂点
        public VertexPNTexture SDEFTex
        {
            // SDEF vertex data texture; null when the SDEF table is empty.
            get { return m_sdefTex; }
            set { m_sdefTex = value; }
        }

        #endregion

        // エフェクトマネージャー
        public PmdEffectManager m_efManager;

        /// <summary>
        /// Declaration matching PmxVertexBuf, used by every effect draw and by RenderShadowZ.
        /// </summary>
        public VertexDeclaration m_vertexDecl;

        #region エフェクト描画の付加情報
        // 表示するかどうか
        public bool EnableSphere { get; set; }
        /// <summary>
        /// Edge toggle for both effect draws.
        /// </summary>
        public bool EnableEdge { get; set; }


        // エッジのサイズ
        public float EdgeValue { get; set; }

        #endregion

        public MatrixTexture m_matrixTex;

        public MorphTexture m_vertexMorpnTex;
        public MorphTexture m_uvMorpnTex;

        public VertexPNTexture m_sdefTex;

        /// <summary>
        /// The world transform found on the device when a draw or RenderShadowZ begins; it is
        /// multiplied in when FixedWorldTransform is false and written back at the end.
        /// </summary>
        public Matrix m_oldWorld = Matrix.Identity;


        #region FB,FP,FUV,FUVA用プロパティ

        // 表示モード
        public DrawModeType DrawMode { get; set; }

        #endregion

        #region TB用プロパティ

        /// <summary>
        /// True only when an effect manager exists in OnlyToon mode; the weight setters below and
        /// the Weight draw mode depend on it.
        /// </summary>
        public bool EnableWeight
        {
            get
            {
                if (m_efManager == null) return false;
                return m_efManager.EffectMode == EffectModeType.OnlyToon;
            }
        }

        /// <summary>
        /// Sends up to three bone indices as floats, with −1 as the default for unused slots.
        /// </summary>
        public void SetWeightBone(int bone1 = -1, int bone2 = -1, int bone3 = -1)
        {
            if (!EnableWeight) return;
            m_efManager.Effect.SetValue(m_efManager.WeightBone1, (float)bone1);
            m_efManager.Effect.SetValue(m_efManager.WeightBone2, (float)bone2);
            m_efManager.Effect.SetValue(m_efManager.WeightBone3, (float)bone3);
        }

        public void SetWeightBaseColor(Color3 col)
        {
            if (!EnableWeight) return;
            m_efManager.Effect.SetValue(m_efManager.WeightBaseColor, col);
        }

        public void SetWeightColor(Color3 col1, Color3 col2, Color3 col3)
        {
            if (!EnableWeight) return;
            m_efManager.Effect.SetValue(m_efManager.WeightColor1, col1);
            m_efManager.Effect.SetValue(m_efManager.WeightColor2, col2);
            m_efManager.Effect.SetValue(m_efManager.WeightColor3, col3);
        }

        /// <summary>
        /// Sent to the UVA technique by Draw each frame.
        /// </summary>
        int _uvaObject = 0;
        public int UVAObject
        {
            get { return _uvaObject; }
            set { _uvaObject = value; }
        }

        bool _uvaWFix1 = false;
        public bool UVAWFix1
        {
            get { return _uvaWFix1; }
            set { _uvaWFix1 = value; }
        }

        #endregion

        /// <summary>
        /// Calls ClearOffset on every material of the current model; Pmx must be set.
        /// </summary>
        public void ClearMaterialOffset()
        {
            for (int i = 0; i < Pmx.MaterialList.Count; i++)
                Pmx.MaterialList[i].ClearOffset();
        }

        /// <summary>
        /// Global toon mode for DrawEffect; each material drops to None when it has no toon
        /// texture.
        /// </summary>
        public ToonModeType ToonMode = ToonModeType.Type1;
    }
}
