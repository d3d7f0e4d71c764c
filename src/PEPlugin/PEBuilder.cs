/*
 * Creates PE plugin objects behind their interfaces: each Create method constructs a fresh
 * concrete instance from the Pmd, Vmd, Vme or SDX namespaces and returns it typed as the matching
 * interface, so callers never name the concrete classes. Most factories only call a default
 * constructor, while the overloads taking a path or a model also read a file or initialize from
 * that model before returning. The SC and Pmx properties hand out two sub-builders that the
 * constructor creates once. The methods here construct their objects directly instead of
 * forwarding to PEShortBuilder, so a change of concrete type has to be made in both classes.
 */
using SPEPmd = PEPlugin.Pmd;
using PEPlugin.Pmd;
using PEPlugin.Vmd;
using PEPlugin.Vme;
using PEPlugin.SDX;

namespace PEPlugin
{
    /// <summary>
    ///　PE関連のオブジェクトを生成する奴
    /// </summary>
    public class PEBuilder : IPEBuilder
    {
        /// <summary>
        /// 短く色々作れるビルダを取得します
        /// </summary>
        public IPEShortBuilder SC { get { return m_sc; } }
        /// <summary>
        /// PMXオブジェクトを生成するビルダを取得します
        /// </summary>
        public IPXPmxBuilder Pmx { get { return m_pmx; } }
        /// <summary>
        /// 内部コンテナ
        /// </summary>
        public PEShortBuilder m_sc;
        /// <summary>
        /// 内部コンテナ
        /// </summary>
        public PXPmxBuilder m_pmx;

        /// <summary>
        /// コンストラクタです
        /// </summary>
        public PEBuilder()
        {
            // Both sub-builders are created here once; SC and Pmx return these same instances on
            // every call, and because m_sc and m_pmx are public fields, replacing either one
            // changes what the matching property returns from then on.
            m_sc = new PEShortBuilder();
            m_pmx = new PXPmxBuilder();
        }

        #region IPEDefFactoryの実装
        #region IPEVector4 ファクトリ

        /// <summary>
        /// Each call returns a new V4 as IPEVector4; this overload leaves its components to the V4
        /// default constructor.
        /// </summary>
        public IPEVector4 CreateVector4()
        {
            return new PEPlugin.SDX.V4();
        }


        /// <summary>
        /// The components go to the V4 constructor in x, y, z, w order.
        /// </summary>
        public IPEVector4 CreateVector4(float x, float y, float z, float w)
        {
            return new PEPlugin.SDX.V4(x, y, z, w);
        }
        #endregion

        #region IPEVector3 ファクトリ

        public IPEVector3 CreateVector3()
        {
            return new PEPlugin.SDX.V3();
        }

        public IPEVector3 CreateVector3(float x, float y, float z)
        {
            return new PEPlugin.SDX.V3(x, y, z);
        }
        #endregion

        #region IPEVector2 ファクトリ

        public IPEVector2 CreateVector2()
        {
            return new PEPlugin.SDX.V2();
        }

        public IPEVector2 CreateVector2(float x, float y) 
        {
            return new PEPlugin.SDX.V2(x, y);
        }
        #endregion

        #region IPEPmd ファクトリ

        /// <summary>
        /// Only runs the PEPmd default constructor; nothing is read from disk.
        /// </summary>
        public IPEPmd CreatePmd()
        {
            return new SPEPmd.PEPmd();
        }
        /// <summary>
        /// An empty PEPmd is constructed and then filled by FromFile(path), so the returned model
        /// already holds the file's contents; nothing here catches what FromFile throws for a
        /// missing or unreadable path.
        /// </summary>
        public IPEPmd CreatePmd(string path)
        {
            SPEPmd.PEPmd pmd = new PEPmd();
            pmd.FromFile(path);
            return pmd;
        }
        #endregion

        #region IPEHeader ファクトリ

        public IPEHeader CreateHeader()
        {
            return new SPEPmd.PEHeader();
        }
        #endregion

        #region IPEVertex ファクトリ

        public IPEVertex CreateVertex()
        {
            return new SPEPmd.PEVertex();
        }
        #endregion

        #region IPEMaterial ファクトリ

        public IPEMaterial CreateMaterial()
        {
            return new SPEPmd.PEMaterial();
        }
        #endregion

        #region IPEBone ファクトリ

        public IPEBone CreateBone()
        {
            return new SPEPmd.PEBone();
        }
        #endregion

        #region IPEIK ファクトリ

        public IPEIK CreateIK()
        {
            return new SPEPmd.PEIK();
        }
        #endregion

        #region IPEExpression ファクトリ

        public IPEExpression CreateExpression()
        {
            return new SPEPmd.PEExpression();
        }
        #endregion

        #region IPEExpressionOffset ファクトリ

        public IPEExpressionOffset CreateExpressionOffset()
        {
            return new SPEPmd.PEExpressionOffset();
        }
        #endregion

        #region IPEFrameBone ファクトリ

        /// <summary>
        /// IPEFrameBone is backed by PEFrameNode, not by a class named after the interface.
        /// </summary>
        public IPEFrameBone CreateFrameBone()
        {
            return new SPEPmd.PEFrameNode();
        }
        #endregion

        #region IPEBody ファクトリ

        public IPEBody CreateBody()
        {
            return new SPEPmd.PEBody();
        }
        #endregion

        #region IPEJoint ファクトリ

        public IPEJoint CreateJoint()
        {
            return new SPEPmd.PEJoint();
        }
        #endregion

        #region IPEXPmd ファクトリ

        public IPEXPmd CreateXPmd()
        {
            return new SPEPmd.PEXPmd();
        }

        /// <summary>
        /// The as cast yields null for any IPEPmd that is not a PEPmd, and that null is what the
        /// PEXPmd constructor then receives.
        /// </summary>
        public IPEXPmd CreateXPmd(IPEPmd pmd)
        {
            return new PEXPmd(pmd as SPEPmd.PEPmd);
        }
        #endregion

        #region IPEXVertex ファクトリ

        public IPEXVertex CreateXVertex()
        {
            return new SPEPmd.PEXVertex();
        }
        #endregion

        #region IPEXFace ファクトリ

        public IPEXFace CreateXFace()
        {
            return new SPEPmd.PEXFace();
        }
        #endregion

        #region IPEXMaterial ファクトリ

        public IPEXMaterial CreateXMaterial()
        {
            return new SPEPmd.PEXMaterial();
        }
        #endregion

        #region IPEXBone ファクトリ

        public IPEXBone CreateXBone()
        {
            return new SPEPmd.PEXBone();
        }
        #endregion

        #region IPEXIK ファクトリ

        public IPEXIK CreateXIK()
        {
            return new SPEPmd.PEXIK();
        }
        #endregion

        #region IPEXExpression ファクトリ

        public IPEXExpression CreateXExpression()
        {
            return new SPEPmd.PEXExpression();
        }
        #endregion

        #region IPEXExpressionOffset ファクトリ

        public IPEXExpressionOffset CreateXExpressionOffset()
        {
            return new SPEPmd.PEXExpressionOffset();
        }

        #endregion ファクトリ
        #region IPEXFrameBone ファクトリ

        public IPEXFrameBone CreateXFrameBone()
        {
            return new SPEPmd.PEXFrameBone();
        }
        #endregion

        #region IPEXBody ファクトリ

        public IPEXBody CreateXBody()
        {
            return new SPEPmd.PEXBody();
        }
        #endregion

        #region IPEXJoint ファクトリ

        public IPEXJoint CreateXJoint()
        {
            return new SPEPmd.PEXJoint();
        }
        #endregion
        #endregion

        #region IPEDefVmdFactory の実装
        #region IPEVmd ファクトリ

        public IPEVmd CreateVmd()
        {
            return new PEVmdClass();
        }

        public IPEVmd CreateVmd(string[] boneNames, string[] morphNames)
        {
            return new PEVmdClass(boneNames, morphNames);
        }

        public IPEVmd CreateVmd(IPEPmd pmd)
        {
            return new PEVmdClass(pmd);
        }

        /// <summary>
        /// The model is given to the constructor before FromFile runs, so the file is read into a
        /// PEVmdClass already tied to pmd.
        /// </summary>
        public IPEVmd CreateVmd(IPEPmd pmd, string vmdPath)
        {
            PEVmdClass vmd = new PEVmdClass(pmd);
            vmd.FromFile(vmdPath);
            return vmd;
        }

        #endregion

        #region IPEVmdIPL ファクトリ

        public IPEVmdIPL CreateVmdIPL()
        {
            return new PEVmdIPL();
        }
        #endregion

        #region IPEVmdBoneKey ファクトリ

        public IPEVmdBoneKey CreateVmdBoneKey()
        {
            return new PEVmdBoneKey();
        }
        #endregion

        #region IPEVmdMorphKey ファクトリ

        public IPEVmdMorphKey CreateVmdMorphKey()
        {
            return new PEVmdMorphKey();
        }
        #endregion

        #region IPEVmdCameraKey ファクトリ

        /// <summary>
        /// Despite the Bas in its name, this returns the same PEVmdCameraKey type that
        /// PEShortBuilder.VmdCameraKey creates.
        /// </summary>
        public IPEVmdCameraKey CreateVmdBasCameraKey()
        {
            return new PEVmdCameraKey();
        }
        #endregion

        #region IPEVmdLightKey ファクトリ

        public IPEVmdLightKey CreateVmdLightKey()
        {
            return new PEVmdLightKey();
        }
        #endregion

        #region IPEVmdSelfShadowKey ファクトリ

        public IPEVmdSelfShadowKey CreateVmdSelfShadowKey()
        {
            return new PEVmdSelfShadowKey();
        }
        #endregion

        #region IPEVmdBonePoseState ファクトリ

        public IPEVmdBonePoseState CreateVmdBonePoseState()
        {
            return new PEVmdBonePoseState();
        }
        /// <summary>
        /// With a single index argument, C# overload resolution prefers this overload over the
        /// params one, so CreateVmdBonePoseState(vmd, 3) returns one state rather than an array of
        /// one.
        /// </summary>
        public IPEVmdBonePoseState CreateVmdBonePoseState(IPEVmd vmd, int boneIndex)
        {
            return new PEVmdBonePoseState(vmd, boneIndex);
        }

        /// <summary>
        /// Forwards to the static PEVmdBonePoseState.CreateVmdBonePoseState; two or more indices,
        /// an explicit int array, or no index at all (an empty array) land here.
        /// </summary>
        public IPEVmdBonePoseState[] CreateVmdBonePoseState(IPEVmd vmd, params int[] boneIndices)
        {
            return PEVmdBonePoseState.CreateVmdBonePoseState(vmd, boneIndices);
        }
        #endregion
        #endregion

        #region IPEDefVmeFactory の実装
        #region IPEXVme ファクトリ

        public IPEVme CreateVme()
        {
            return new PEVme();
        }

        /// <summary>
        /// Init(pmd) runs before the object is returned, so callers get a PEVme already set up from
        /// the model; CreateVme() skips this step.
        /// </summary>
        public IPEVme CreateVme(IPEPmd pmd)
        {
            PEVme vme = new PEVme();
            vme.Init(pmd);
            return vme;
        }

        #endregion

        #region IPEVmeGroup の実装

        /// <summary>
        /// Each call constructs a separate PEVmeGroup; nothing is cached or shared between calls.
        /// </summary>
        public IPEVmeGroup CreateVmeGroup()
        {
            return new PEVmeGroup();
        }
        #endregion

        #region IPEVmePath の実装

        public IPEVmePath CreateVmePath()
        {
            return new PEVmePath();
        }
        #endregion
        #endregion
    }
}
