/*
 * Offers the same constructions as PEBuilder under shorter method names, and is the type of the
 * object PEBuilder.SC returns. Every method builds a new concrete instance and returns it as its
 * interface; the class has no fields, so calls do not affect one another. Overloads that take a
 * path or a model read the file or initialize from the model before returning. Pmd, SDX, Vmd and
 * Vme types are covered here, while PMX objects come from PXPmxBuilder.
 */
using PEPlugin.Pmd;
using PEPlugin.Vmd;
using PEPlugin.Vme;
using PEPlugin.SDX;
using SPEPmd = PEPlugin.Pmd;

namespace PEPlugin
{
    /// <summary>
    /// 短く色々作ります 
    /// </summary>
    public class PEShortBuilder : PEPlugin.IPEShortBuilder
    {
        #region IPEVector4 ファクトリ

        /// <summary>
        /// Each call returns a new V4; nothing is reused between calls.
        /// </summary>
        public IPEVector4 V4()
        {
            return new PEPlugin.SDX.V4();
        }


        /// <summary>
        /// The components go to the V4 constructor in x, y, z, w order.
        /// </summary>
        public IPEVector4 V4(float x, float y, float z, float w)
        {
            return new PEPlugin.SDX.V4(x, y, z, w);
        }
        #endregion

        #region IPEVector3 ファクトリ

        public IPEVector3 V3()
        {
            return new PEPlugin.SDX.V3();
        }

        public IPEVector3 V3(float x, float y, float z)
        {
            return new PEPlugin.SDX.V3(x, y, z);
        }
        #endregion

        #region IPEVector2 ファクトリ

        /// <summary>
        /// Each V2 overload returns a fresh V2; the two-argument form passes x and y to its
        /// constructor.
        /// </summary>
        public IPEVector2 V2()
        {
            return new PEPlugin.SDX.V2();
        }

        public IPEVector2 V2(float x, float y)
        {
            return new PEPlugin.SDX.V2(x, y);
        }
        #endregion

        #region IPEPmd ファクトリ

        public IPEPmd Pmd()
        {
            return new SPEPmd.PEPmd();
        }
        /// <summary>
        /// FromFile(path) fills the new PEPmd before it is returned, so any exception it raises
        /// reaches the caller and no partly read model is handed back.
        /// </summary>
        public IPEPmd Pmd(string path)
        {
            SPEPmd.PEPmd pmd = new PEPmd();
            pmd.FromFile(path);
            return pmd;
        }
        #endregion

        #region IPEHeader ファクトリ

        public IPEHeader Header()
        {
            return new SPEPmd.PEHeader();
        }
        #endregion

        #region IPEVertex ファクトリ

        public IPEVertex Vertex()
        {
            return new SPEPmd.PEVertex();
        }
        #endregion

        #region IPEMaterial ファクトリ

        public IPEMaterial Material()
        {
            return new SPEPmd.PEMaterial();
        }
        #endregion

        #region IPEBone ファクトリ

        public IPEBone Bone()
        {
            return new SPEPmd.PEBone();
        }
        #endregion

        #region IPEIK ファクトリ

        public IPEIK IK()
        {
            return new SPEPmd.PEIK();
        }
        #endregion

        #region IPEExpression ファクトリ

        public IPEExpression Expression()
        {
            return new SPEPmd.PEExpression();
        }
        #endregion

        #region IPEExpressionOffset ファクトリ

        public IPEExpressionOffset ExpressionOffset()
        {
            return new SPEPmd.PEExpressionOffset();
        }
        #endregion

        #region IPEFrameBone ファクトリ

        /// <summary>
        /// As in PEBuilder, IPEFrameBone is backed by PEFrameNode.
        /// </summary>
        public IPEFrameBone FrameBone()
        {
            return new SPEPmd.PEFrameNode();
        }
        #endregion

        #region IPEBody ファクトリ

        public IPEBody Body()
        {
            return new SPEPmd.PEBody();
        }
        #endregion

        #region IPEJoint ファクトリ

        public IPEJoint Joint()
        {
            return new SPEPmd.PEJoint();
        }
        #endregion

        #region IPEXPmd ファクトリ

        /// <summary>
        /// Runs only the PEXPmd default constructor; the overload below builds from an existing
        /// model instead.
        /// </summary>
        public IPEXPmd XPmd()
        {
            return new SPEPmd.PEXPmd();
        }

        /// <summary>
        /// An IPEPmd that is not a PEPmd becomes null through the as cast before it reaches the
        /// PEXPmd constructor.
        /// </summary>
        public IPEXPmd XPmd(IPEPmd pmd)
        {
            return new PEXPmd(pmd as SPEPmd.PEPmd);
        }
        #endregion

        #region IPEXVertex ファクトリ

        public IPEXVertex XVertex()
        {
            return new SPEPmd.PEXVertex();
        }
        #endregion

        #region IPEXFace ファクトリ

        public IPEXFace XFace()
        {
            return new SPEPmd.PEXFace();
        }
        #endregion

        #region IPEXMaterial ファクトリ

        public IPEXMaterial XMaterial()
        {
            return new SPEPmd.PEXMaterial();
        }
        #endregion

        #region IPEXBone ファクトリ

        public IPEXBone XBone()
        {
            return new SPEPmd.PEXBone();
        }
        #endregion

        #region IPEXIK ファクトリ

        public IPEXIK XIK()
        {
            return new SPEPmd.PEXIK();
        }
        #endregion

        #region IPEXExpression ファクトリ

        public IPEXExpression XExpression()
        {
            return new SPEPmd.PEXExpression();
        }
        #endregion

        #region IPEXExpressionOffset ファクトリ

        public IPEXExpressionOffset XExpressionOffset()
        {
            return new SPEPmd.PEXExpressionOffset();
        }
        #endregion

        #region IPEXFrameBone ファクトリ

        public IPEXFrameBone XFrameBone()
        {
            return new SPEPmd.PEXFrameBone();
        }
        #endregion

        #region IPEXBody ファクトリ

        public IPEXBody XBody()
        {
            return new SPEPmd.PEXBody();
        }
        #endregion

        #region IPEXJoint ファクトリ

        public IPEXJoint XJoint()
        {
            return new SPEPmd.PEXJoint();
        }
        #endregion

        #region IPEVmd ファクトリ

        public IPEVmd Vmd()
        {
            return new PEVmdClass();
        }

        public IPEVmd Vmd(IPEPmd pmd)
        {
            return new PEVmdClass(pmd);
        }

        public IPEVmd Vmd(string[] boneNames, string[] morphNames)
        {
            return new PEVmdClass(boneNames, morphNames);
        }

        /// <summary>
        /// The model goes to the constructor first and FromFile(vmdPath) runs afterwards, so the
        /// file is read into a PEVmdClass already tied to pmd.
        /// </summary>
        public IPEVmd Vmd(IPEPmd pmd, string vmdPath)
        {
            PEVmdClass vmd = new PEVmdClass(pmd);
            vmd.FromFile(vmdPath);
            return vmd;
        }

        #endregion

        #region IPEVmdIPL ファクトリ

        public IPEVmdIPL VmdIPL()
        {
            return new PEVmdIPL();
        }
        #endregion

        #region IPEVmdBoneKey ファクトリ

        public IPEVmdBoneKey VmdBoneKey()
        {
            return new PEVmdBoneKey();
        }
        #endregion

        #region IPEVmdMorphKey ファクトリ

        public IPEVmdMorphKey VmdMorphKey()
        {
            return new PEVmdMorphKey();
        }
        #endregion

        #region IPEVmdCameraKey ファクトリ

        /// <summary>
        /// Returns the same type as PEBuilder.CreateVmdBasCameraKey.
        /// </summary>
        public IPEVmdCameraKey VmdCameraKey()
        {
            return new PEVmdCameraKey();
        }
        #endregion

        #region IPEVmdLightKey ファクトリ

        public IPEVmdLightKey VmdLightKey()
        {
            return new PEVmdLightKey();
        }
        #endregion

        #region IPEVmdSelfShadowKey ファクトリ

        public IPEVmdSelfShadowKey VmdSelfShadowKey()
        {
            return new PEVmdSelfShadowKey();
        }
        #endregion

        #region IPEVmdBonePoseState ファクトリ

        public IPEVmdBonePoseState VmdBonePoseState()
        {
            return new PEVmdBonePoseState();
        }
        /// <summary>
        /// A call with exactly one int binds here rather than to the params overload, returning a
        /// single state.
        /// </summary>
        public IPEVmdBonePoseState VmdBonePoseState(IPEVmd vmd, int boneIndex)
        {
            return new PEVmdBonePoseState(vmd, boneIndex);
        }

        /// <summary>
        /// Delegates to the static PEVmdBonePoseState.CreateVmdBonePoseState; called with vmd
        /// alone, C# passes an empty index array.
        /// </summary>
        public IPEVmdBonePoseState[] VmdBonePoseState(IPEVmd vmd, params int[] boneIndices)
        {
            return PEVmdBonePoseState.CreateVmdBonePoseState(vmd, boneIndices);
        }
        #endregion

        #region IPEVme ファクトリ

        public IPEVme Vme()
        {
            return new PEVme();
        }

        /// <summary>
        /// Init(pmd) is called on the new PEVme before returning; Vme() returns one without that
        /// call.
        /// </summary>
        public IPEVme Vme(IPEPmd pmd)
        {
            PEVme vme = new PEVme();
            vme.Init(pmd);
            return vme;
        }

        #endregion

        #region IPEVmeGroup ファクトリ

        /// <summary>
        /// Each call constructs a separate PEVmeGroup.
        /// </summary>
        public IPEVmeGroup VmeGroup()
        {
            return new PEVmeGroup();
        }
        #endregion

        #region IPEVmePath ファクトリ

        public IPEVmePath VmePath()
        {
            return new PEVmePath();
        }
        #endregion
    }
}
