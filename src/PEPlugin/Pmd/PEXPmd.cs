/*
 * Holds a PMD model in object-graph form, where faces, vertex weights, bones, IK entries, display
 * frames, bodies and joints refer to other elements by object reference instead of by list index.
 * FromPEPmd builds this form from an index-based PEPmd by cloning each element and resolving its
 * indices through dictionaries keyed by source index, dropping faces, IK entries, links, offsets
 * and frame entries whose indices do not resolve. ToPEPmd goes the other way by building
 * object-to-index dictionaries and writing indices back, with fixed fallbacks for unresolved
 * references. Normalize repairs references to objects that are no longer in the model's lists, and
 * Normalize2 also removes empty materials and expressions. Initialize creates the lists and Clear
 * empties them, so every constructor runs Initialize before any From method touches the lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PEPlugin;
using PEPlugin.Vme;

namespace PEPlugin.Pmd
{
    /// <summary>
    /// Clone and the copy constructor go through FromPEXPmd, which clones only the header; element
    /// objects are shared with the source model.
    /// </summary>
    public class PEXPmd : IPEXPmd, ICloneable
    {
        #region Static

        // バージョン1.00
        public static float CurrentVersion = 1.00f;


        #endregion

        #region Const

        /// <summary>
        /// Length of the toon name array that Initialize and Clear create. The From and To methods
        /// copy only up to the shorter of the two arrays involved.
        /// </summary>
        public const int ToonCount = 10;

        #endregion

        // ヘッダ
        public IPEHeader m_header;
        // 頂点リスト
        public List<IPEXVertex> m_vertex;
        // 材質リスト
        public List<IPEXMaterial> m_material;
        // 必要最小限ボーンリスト
        public List<IPEXBone> m_bone;
        // IKリスト
        public List<IPEXIK> m_IK;
        // 表情リスト
        public List<IPEXExpression> m_expression;
        // 表示枠, 表情リスト
        public List<IPEXExpression> m_frameExpression;
        // 表示枠, ボーンリスト
        public List<IPEXFrameBone> m_frameBone;
        // トゥーン名
        public string[] m_toonName;
        // 剛体リスト
        public List<IPEXBody> m_body;
        // ジョイントリスト
        public List<IPEXJoint> m_joint;

        // プリミテブビルダ
        public IPEXPrimitiveBuilder m_primitive;


        public PEXPmd()
        {
            this.Initialize();
        }

        /// <summary>
        /// The new model gets a cloned header but the same vertex, material, bone and other element
        /// objects as pex, so editing an element through one model also changes it in the other.
        /// </summary>
        public PEXPmd(PEXPmd pex)
            : this()
        {
            this.FromPEXPmd(pex);
        }

        /// <summary>
        /// Each element of pe is cloned before it is wrapped, and the wrapped clones are what this
        /// model holds.
        /// </summary>
        public PEXPmd(PEPmd pe)
            : this()
        {
            this.FromPEPmd(pe);
        }

        /// <summary>
        /// Unlike Clear, which leaves empty strings, this fills the toon names with the defaults
        /// from PMD_ToonName. It also binds a new primitive builder to this model.
        /// </summary>
        public void Initialize()
        {
            m_header = new PEHeader();
            m_header.Version = CurrentVersion;
            m_vertex = new List<IPEXVertex>();
            m_material = new List<IPEXMaterial>();
            m_bone = new List<IPEXBone>();
            m_IK = new List<IPEXIK>();
            m_expression = new List<IPEXExpression>();
            m_frameExpression = new List<IPEXExpression>();
            m_frameBone = new List<IPEXFrameBone>();
            m_toonName = new string[ToonCount];
            for ( int n = 0; n < ToonCount; n++ ) m_toonName[n] = PMDEditor.PMD_ToonName.GetDefaultToonName( n );
            m_body = new List<IPEXBody>();
            m_joint = new List<IPEXJoint>();
            this.Primitive = new PEXPrimitiveBuilder( this );
        }

        /// <summary>
        /// The order of the steps matters. Bones come first because vertices, IK entries, frames
        /// and bodies resolve against them; vertices come before faces and expression offsets;
        /// expressions come before frame expressions; bodies come before joints.
        /// </summary>
        public void FromPEPmd( PEPmd pe )
        {
            // Resets the header text and the toon names, but the header is replaced by a clone of
            // pe's just below, and the toon names are then overwritten up to the shorter array.
            this.Clear();

            this.Header = (IPEHeader)((ICloneable)pe.Header).Clone();

            // Keys are exactly 0 to count-1, so each ContainsKey check below works as a range
            // check on a source index.
            Dictionary<int,PEXBone> dicBone = new Dictionary<int,PEXBone>();
            int bcnt = pe.Bone.Count;
            for ( int n = 0; n < bcnt; n++ )
            {
                PEBone ppb = (PEBone)((ICloneable)pe.Bone[n]).Clone();
                PEXBone bone = new PEXBone( ppb );
                dicBone.Add( n, bone );
                this.Bone.Add( bone );
            }

            // This second pass is needed because a bone may name a later bone as its parent, To or
            // IK parent, and that bone exists only once the first loop has finished.
            for ( int n = 0; n < bcnt; n++ )
            {
                IPEBone pb = (PEBone)pe.Bone[n];
                IPEXBone bn = (PEXBone)this.Bone[n];

                bn.Parent = null;
                // Any index outside the bone range, for example -1 on a root bone, leaves Parent
                // null.
                if ( dicBone.ContainsKey( pb.Parent ) ) bn.Parent = dicBone[pb.Parent];
                bn.To = null;
                // A To index of 0 counts as none, so bone 0 can never be a To target. ToPEPmd
                // writes a null To back as 0, which keeps this consistent across a round trip.
                if ( pb.To > 0 && dicBone.ContainsKey( pb.To ) ) bn.To = dicBone[pb.To];
                bn.IKParent = null;
                bn.RotationRatio = 0;
                // For Sync bones the IKParent slot holds a rotation ratio rather than a bone
                // index, so it is copied into RotationRatio. Twist kinds resolve the index
                // including 0. All other kinds treat 0 as no IK parent.
                switch ( bn.Kind )
                {
                    case PEPlugin.Pmd.BoneKind.Sync:
                        bn.IKParent = null;
                        bn.RotationRatio = pb.IKParent;
                        break;
                    case PEPlugin.Pmd.BoneKind.TwistEnable:
                    case PEPlugin.Pmd.BoneKind.TwistDisable:
                        if ( dicBone.ContainsKey( pb.IKParent ) ) bn.IKParent = dicBone[pb.IKParent];
                        break;
                    default:
                        if ( pb.IKParent > 0 && dicBone.ContainsKey( pb.IKParent ) ) bn.IKParent = dicBone[pb.IKParent];
                        break;
                }
            }

            Dictionary<int,PEXVertex> dicVert = new Dictionary<int,PEXVertex>();

            bcnt = pe.Vertex.Count;
            for ( int n = 0; n < bcnt; n++ )
            {
                PEVertex bv = (PEVertex)((ICloneable)pe.Vertex[n]).Clone();
                PEXVertex v = new PEXVertex( bv );
                dicVert.Add( n, v );
                // An out-of-range weight bone index leaves the reference as the PEXVertex
                // constructor set it.
                if ( dicBone.ContainsKey( ((IPEVertex)bv).Bone1 ) ) ((IPEXVertex)v).Bone1 = dicBone[((IPEVertex)bv).Bone1];
                if ( dicBone.ContainsKey( ((IPEVertex)bv).Bone2 ) ) ((IPEXVertex)v).Bone2 = dicBone[((IPEVertex)bv).Bone2];
                this.Vertex.Add( v );
            }

            // faceStart keeps running across materials, so each material owns the next
            // FaceVertexCount entries of pe.Face. For example, counts of 6 and 3 give material 0
            // the entries 0 to 5 as two triangles and material 1 the entries 6 to 8 as one
            // triangle.
            int faceStart = 0;
            bcnt = pe.Material.Count;
            for ( int n = 0; n < bcnt; n++ )
            {
                IPEXMaterial mat = new PEXMaterial( (PEMaterial)((ICloneable)pe.Material[n]).Clone() );
                // The faces are rebuilt from pe.Face below, so any faces the material started with
                // are discarded.
                mat.Faces.Clear();
                for ( int fmax = faceStart + pe.Material[n].FaceVertexCount; faceStart < fmax; faceStart += 3 )
                {
                    int fidx0 = pe.Face[faceStart + 0];
                    int fidx1 = pe.Face[faceStart + 1];
                    int fidx2 = pe.Face[faceStart + 2];
                    // A triangle with any vertex index outside the vertex list is dropped. This
                    // can leave Faces.Count smaller than FaceVertexCount/3, or zero, which
                    // Normalize2 later treats as an empty material.
                    if ( dicVert.ContainsKey( fidx0 ) && dicVert.ContainsKey( fidx1 ) && dicVert.ContainsKey( fidx2 ) )
                    {
                        PEXFace face = new PEXFace();
                        face.Vertex1 = dicVert[fidx0];
                        face.Vertex2 = dicVert[fidx1];
                        face.Vertex3 = dicVert[fidx2];
                        mat.Faces.Add( face );
                    }
                }
                this.Material.Add( mat );
            }

            bcnt = pe.IK.Count;
            for ( int n = 0; n < bcnt; n++ )
            {
                IPEIK ik = (PEIK)((ICloneable)pe.IK[n]).Clone();
                IPEXIK nik = new PEXIK( ik as PEIK );
                // ひとまずIKボーンとターゲットボーンが無いとなりたない
                if ( dicBone.ContainsKey( ik.IK ) )
                {
                    nik.IK = dicBone[ik.IK];
                    if ( dicBone.ContainsKey( ik.Target ) )
                    {
                        nik.Target = dicBone[ik.Target];
                        // Links are rebuilt in their original order, and a link index that does
                        // not resolve is skipped on its own without dropping the IK entry.
                        nik.Links.Clear();
                        int lcnt = ik.Links.Count;
                        for ( int l = 0; l < lcnt; l++ )
                        {
                            int link = ik.Links[l];
                            if ( dicBone.ContainsKey( link ) ) nik.Links.Add( dicBone[link] );
                        }
                        this.IK.Add( nik );
                    }
                }
            }

            bcnt = pe.Expression.Count;
            for ( int n = 0; n < bcnt; n++ )
            {
                IPEExpression ep = (PEExpression)((ICloneable)pe.Expression[n]).Clone();
                IPEXExpression ex = new PEXExpression( ep as PEExpression );
                // Offsets whose Index is not a valid vertex are dropped. The expression itself is
                // kept even when all of its offsets go.
                ex.Offsets.Clear();
                int ocnt = ep.Offsets.Count;
                for ( int o = 0; o < ocnt; o++ )
                {
                    PEExpressionOffset off = (PEExpressionOffset)((ICloneable)ep.Offsets[o]).Clone();
                    int oix = off.Index;
                    if ( dicVert.ContainsKey( oix ) )
                    {
                        IPEXExpressionOffset noff = new PEXExpressionOffset( off );
                        noff.Vertex = dicVert[oix];
                        ex.Offsets.Add( noff );
                    }
                }
                this.Expression.Add( ex );
            }

            // No expression is skipped above, so this.Expression has the same order and count as
            // pe.Expression, and pe's frame indices still point at the right entries.
            Dictionary<int,PEXExpression> dicExp = new Dictionary<int,PEXExpression>();
            bcnt = this.Expression.Count;
            for ( int n = 0; n < bcnt; n++ ) dicExp.Add( n, (PEXExpression)this.Expression[n] );

            bcnt = pe.FrameExpression.Count;
            for ( int n = 0; n < bcnt; n++ )
            {
                int ix = pe.FrameExpression[n];
                if ( dicExp.ContainsKey( ix ) ) this.FrameExpression.Add( dicExp[ix] );
            }

            bcnt = pe.FrameBone.Count;
            for ( int n = 0; n < bcnt; n++ )
            {
                IPEFrameBone pf = (PEFrameNode)((ICloneable)pe.FrameBone[n]).Clone();
                IPEXFrameBone frame = new PEXFrameBone( pf as PEFrameNode );
                frame.Bones.Clear();
                int fcnt = pf.Bones.Count;
                for ( int f = 0; f < fcnt; f++ )
                {
                    int fix = pf.Bones[f];
                    if ( dicBone.ContainsKey( fix ) ) frame.Bones.Add( dicBone[fix] );
                }
                this.FrameBone.Add( frame );
            }

            // Entries beyond pe's array length keep the empty strings that Clear left.
            bcnt = Math.Min( pe.ToonName.Length, this.ToonName.Length );
            for ( int n = 0; n < bcnt; n++ ) this.ToonName[n] = pe.ToonName[n];

            bcnt = pe.Body.Count;
            for ( int n = 0; n < bcnt; n++ )
            {
                IPEBody pb = (PEBody)((ICloneable)pe.Body[n]).Clone();
                IPEXBody body = new PEXBody( pb as PEBody );
                body.Bone = null;
                // An unresolved bone index leaves the body with no bone; ToPEPmd writes that back
                // as -1.
                if ( dicBone.ContainsKey( pb.Bone ) ) body.Bone = dicBone[pb.Bone];
                this.Body.Add( body );
            }

            Dictionary<int,PEXBody> dicBody = new Dictionary<int,PEXBody>();
            bcnt = this.Body.Count;
            for ( int n = 0; n < bcnt; n++ ) dicBody.Add( n, (PEXBody)this.Body[n] );
            // A joint whose body index does not resolve falls back to the first body, or to null
            // when the model has no bodies.
            PEXBody dummyBody = null;
            if ( this.Body.Count > 0 ) dummyBody = (PEXBody)this.Body[0];

            bcnt = pe.Joint.Count;
            for ( int n = 0; n < bcnt; n++ )
            {
                IPEJoint pj = (PEJoint)((ICloneable)pe.Joint[n]).Clone();
                IPEXJoint joint = new PEXJoint( pj as PEJoint );
                int ixa = pj.BodyA;
                int ixb = pj.BodyB;
                joint.BodyA = dummyBody;
                if ( dicBody.ContainsKey( ixa ) ) joint.BodyA = dicBody[ixa];
                joint.BodyB = dummyBody;
                if ( dicBody.ContainsKey( ixb ) ) joint.BodyB = dicBody[ixb];
                this.Joint.Add( joint );
            }
        }

        /// <summary>
        /// Performs a shallow copy. Only the header is cloned, each list is refilled with the same
        /// element objects as pex, and the toon name strings are copied over. Primitive is left
        /// alone, so it stays bound to this model.
        /// </summary>
        public void FromPEXPmd( PEXPmd pex )
        {
            this.Header = (IPEHeader)((ICloneable)pex.Header).Clone();

            this.Vertex.Clear();
            int vcnt = pex.Vertex.Count;
            for ( int n = 0; n < vcnt; n++ ) this.Vertex.Add( pex.Vertex[n] );

            this.Material.Clear();
            vcnt = pex.Material.Count;
            for ( int n = 0; n < vcnt; n++ ) this.Material.Add( pex.Material[n] );

            this.Bone.Clear();
            vcnt = pex.Bone.Count;
            for ( int n = 0; n < vcnt; n++ ) this.Bone.Add( pex.Bone[n] );

            this.IK.Clear();
            vcnt = pex.IK.Count;
            for ( int n = 0; n < vcnt; n++ ) this.IK.Add( pex.IK[n] );

            this.Expression.Clear();
            vcnt = pex.Expression.Count;
            for ( int n = 0; n < vcnt; n++ ) this.Expression.Add( pex.Expression[n] );

            this.FrameExpression.Clear();
            vcnt = pex.FrameExpression.Count;
            for ( int n = 0; n < vcnt; n++ ) this.FrameExpression.Add( pex.FrameExpression[n] );

            this.FrameBone.Clear();
            vcnt = pex.FrameBone.Count;
            for ( int n = 0; n < vcnt; n++ ) this.FrameBone.Add( pex.FrameBone[n] );

            vcnt = Math.Min( this.ToonName.Length, pex.ToonName.Length );
            for ( int n = 0; n < vcnt; n++ ) this.ToonName[n] = pex.ToonName[n];

            this.Body.Clear();
            vcnt = pex.Body.Count;
            for ( int n = 0; n < vcnt; n++ ) this.Body.Add( pex.Body[n] );

            this.Joint.Clear();
            vcnt = pex.Joint.Count;
            for ( int n = 0; n < vcnt; n++ ) this.Joint.Add( pex.Joint[n] );
        }

        /// <summary>
        /// Keeps the list instances, the header object and Primitive. Only the toon array is
        /// replaced, with ToonCount empty strings.
        /// </summary>
        public void Clear()
        {
            m_header.Version = CurrentVersion;
            m_header.ModelName = "";
            m_header.ModelNameE = "";
            m_header.Comment = "";
            m_header.CommentE = "";
            m_vertex.Clear();
            m_material.Clear();
            m_bone.Clear();
            m_IK.Clear();
            m_expression.Clear();
            m_frameExpression.Clear();
            m_frameBone.Clear();
            m_toonName = new string[ToonCount];
            for ( int n = 0; n < ToonCount; n++ ) m_toonName[n] = "";

            m_body.Clear();
            m_joint.Clear();
        }

        /// <summary>
        /// Fixes references to objects missing from the model's lists after edits. Faces, offsets
        /// and IK entries with missing required references are removed. Missing vertex weight bones
        /// and bone To or IK parents become the first bone (origin). Missing parents and body bones
        /// become null, and missing joint bodies become the first body. Membership is tested
        /// against dictionaries built from the current lists.
        /// </summary>
        public static void Normalize( PEXPmd pex )
        {
            int vcnt = pex.Vertex.Count;
            // Dictionary.Add throws if the same vertex object appears twice in Vertex. The same
            // applies to the bone, expression and body dictionaries below.
            Dictionary<IPEXVertex, int> dicVert = new Dictionary<IPEXVertex, int>( vcnt );
            for ( int n = 0; n < vcnt; n++ ) dicVert.Add( pex.Vertex[n], n );

            vcnt = pex.Material.Count;
            for ( int n = 0; n < vcnt; n++ )
            {
                IPEXMaterial m = pex.Material[n];
                IList<IPEXFace> faces = m.Faces;
                int fcnt = faces.Count;
                // The loop walks backwards so that RemoveAt shifts only entries that have already
                // been checked.
                for ( int f = fcnt - 1; f >= 0; f-- )
                {
                    IPEXVertex ver1 = faces[f].Vertex1;
                    IPEXVertex ver2 = faces[f].Vertex2;
                    IPEXVertex ver3 = faces[f].Vertex3;
                    if ( ver1 == null || ver2 == null || ver3 == null || !dicVert.ContainsKey( ver1 ) || !dicVert.ContainsKey( ver2 ) || !dicVert.ContainsKey( ver3 ) ) faces.RemoveAt( f );
                }
            }

            vcnt = pex.Expression.Count;
            for ( int n = 0; n < vcnt; n++ )
            {
                IPEXExpression ex = pex.Expression[n];
                int ocnt = ex.Offsets.Count;
                for ( int o = ocnt - 1; o >= 0; o-- )
                {
                    if ( ex.Offsets[o].Vertex == null || !dicVert.ContainsKey( ex.Offsets[o].Vertex ) ) ex.Offsets.RemoveAt( o );
                }
            }

            Dictionary<IPEXBone, int> dicBone = new Dictionary<IPEXBone, int>();
            vcnt = pex.Bone.Count;
            for ( int n = 0; n < vcnt; n++ ) dicBone.Add( pex.Bone[n], n );
            IPEXBone origin = null;
            // origin stays null when there are no bones, so the fallbacks below then produce null
            // references.
            if ( vcnt > 0 ) origin = pex.Bone[0];

            vcnt = pex.Vertex.Count;
            for ( int n = 0; n < vcnt; n++ )
            {
                IPEXBone bone0 = pex.Vertex[n].Bone1;
                if ( bone0 == null || !dicBone.ContainsKey( bone0 ) ) pex.Vertex[n].Bone1 = origin;
                IPEXBone bone1 = pex.Vertex[n].Bone2;
                if ( bone1 == null || !dicBone.ContainsKey( bone1 ) ) pex.Vertex[n].Bone2 = origin;
            }

            vcnt = pex.Bone.Count;
            for ( int n = 0; n < vcnt; n++ )
            {
                IPEXBone bone = pex.Bone[n];
                // A null Parent is kept because it marks a root; only a dangling parent is
                // cleared. To and IKParent are replaced even when null, so with at least one bone
                // they always end up non-null.
                if ( bone.Parent != null && !dicBone.ContainsKey( bone.Parent ) ) bone.Parent = null;
                if ( bone.To == null || !dicBone.ContainsKey( bone.To ) ) bone.To = origin;
                if ( bone.IKParent == null || !dicBone.ContainsKey( bone.IKParent ) ) bone.IKParent = origin;
            }

            vcnt = pex.IK.Count;
            // An entry missing its IK bone or target is removed entirely. Otherwise only its
            // dangling links are removed.
            for ( int n = vcnt - 1; n >= 0; n-- )
            {
                IPEXIK ik = pex.IK[n];
                if ( ik.IK == null || !dicBone.ContainsKey( ik.IK ) ) pex.IK.RemoveAt( n );
                else if ( ik.Target == null || !dicBone.ContainsKey( ik.Target ) ) pex.IK.RemoveAt( n );
                else
                {
                    int lcnt = ik.Links.Count;
                    for ( int l = lcnt - 1; l >= 0; l-- )
                    {
                        if ( ik.Links[l] == null || !dicBone.ContainsKey( ik.Links[l] ) ) ik.Links.RemoveAt( l );
                    }
                }
            }

            vcnt = pex.FrameBone.Count;
            for ( int n = 0; n < vcnt; n++ )
            {
                IPEXFrameBone frame = pex.FrameBone[n];
                int bcnt = frame.Bones.Count;
                for ( int b = bcnt - 1; b >= 0; b-- ) if ( frame.Bones[b] == null || !dicBone.ContainsKey( frame.Bones[b] ) ) frame.Bones.RemoveAt( b );
            }

            vcnt = pex.Body.Count;
            for ( int n = 0; n < vcnt; n++ )
            {
                // A null body bone is allowed; only a reference to a bone no longer in the list is
                // cleared.
                if ( pex.Body[n].Bone != null && !dicBone.ContainsKey( pex.Body[n].Bone ) ) pex.Body[n].Bone = null;
            }

            Dictionary<IPEXExpression, int> dicExpr = new Dictionary<IPEXExpression, int>();
            vcnt = pex.Expression.Count;
            for ( int n = 0; n < vcnt; n++ ) dicExpr.Add( pex.Expression[n], n );

            vcnt = pex.FrameExpression.Count;
            for ( int f = vcnt - 1; f >= 0; f-- )
            {
                if ( !dicExpr.ContainsKey( pex.FrameExpression[f] ) ) pex.FrameExpression.RemoveAt( f );
            }

            Dictionary<IPEXBody, int> dicBody = new Dictionary<IPEXBody, int>();
            vcnt = pex.Body.Count;
            for ( int n = 0; n < vcnt; n++ ) dicBody.Add( pex.Body[n], n );
            IPEXBody dummyBody = null;
            // Joints fall back to the first body, matching FromPEPmd, or to null when there are no
            // bodies.
            if ( vcnt > 0 ) dummyBody = pex.Body[0];

            vcnt = pex.Joint.Count;
            for ( int n = 0; n < vcnt; n++ )
            {
                IPEXBody jba = pex.Joint[n].BodyA;
                if ( jba == null || !dicBody.ContainsKey( jba ) ) pex.Joint[n].BodyA = dummyBody;
                IPEXBody jbb = pex.Joint[n].BodyB;
                if ( jbb == null || !dicBody.ContainsKey( jbb ) ) pex.Joint[n].BodyB = dummyBody;
            }
        }

        /// <summary>
        /// Runs after Normalize, so materials emptied by face removal and expressions emptied by
        /// offset removal are dropped too. Indices are collected in ascending order and removed
        /// from the end, so earlier indices stay valid: for [1, 3], index 3 is removed before 1.
        /// FrameExpression entries for a removed expression remain, and ToPEPmd skips them.
        /// </summary>
        public static void Normalize2( PEXPmd pex )
        {
            Normalize( pex );
            List<int> ixes = new List<int>();
            for ( int n = 0; n < pex.Material.Count; n++ )
            {
                if ( pex.Material[n].Faces.Count <= 0 ) ixes.Add( n );
            }
            for ( int n = ixes.Count - 1; n >= 0; n-- ) pex.Material.RemoveAt( ixes[n] );

            ixes.Clear();
            for ( int n = 0; n < pex.Expression.Count; n++ )
            {
                if ( pex.Expression[n].Offsets.Count <= 0 ) ixes.Add( n );
            }
            for ( int n = ixes.Count - 1; n >= 0; n-- ) pex.Expression.RemoveAt( ixes[n] );
        }

        /// <summary>
        /// Object-to-index dictionaries are built before any output is written. Each element is
        /// then cast to its index-based type and has its reference fields overwritten with indices.
        /// The returned model shares this model's header object.
        /// </summary>
        public PEPmd ToPEPmd()
        {
            PEPmd pe = new PEPmd();

            int vcnt = this.Vertex.Count;
            // These dictionaries give each element's position in its list, which becomes the index
            // written into the output.
            Dictionary<PEXVertex, int> vpxl = new Dictionary<PEXVertex, int>( vcnt );
            for ( int n = 0; n < vcnt; n++ ) vpxl.Add( (PEXVertex)this.Vertex[n], n );

            int bcnt = this.Bone.Count;
            Dictionary<PEXBone, int> bpxb = new Dictionary<PEXBone, int>( bcnt );
            for ( int n = 0; n < bcnt; n++ ) bpxb.Add( (PEXBone)this.Bone[n], n );

            int ecnt = this.Expression.Count;
            Dictionary<PEXExpression, int> epxe = new Dictionary<PEXExpression, int>( ecnt );
            for ( int n = 0; n < ecnt; n++ ) epxe.Add( (PEXExpression)this.Expression[n], n );

            int body = this.Body.Count;
            Dictionary<PEXBody, int> dicBody = new Dictionary<PEXBody, int>( body );
            for ( int n = 0; n < body; n++ ) dicBody.Add( (PEXBody)this.Body[n], n );

            int jcnt = this.Joint.Count;
            Dictionary<PEXJoint, int> dicJoint = new Dictionary<PEXJoint, int>( jcnt );
            for ( int n = 0; n < jcnt; n++ ) dicJoint.Add( (PEXJoint)this.Joint[n], n );

            pe.Header = this.Header;

            vcnt = this.Vertex.Count;
            ((List< IPEVertex >)pe.Vertex).Capacity = vcnt;
            for ( int n = 0; n < vcnt; n++ )
            {
                PEXVertex v = (PEXVertex)this.Vertex[n];
                IPEVertex nv = (PEVertex)v;

                // A null or unlisted weight bone is written as index 0.
                nv.Bone1 = 0;
                PEXBone bn1 = (PEXBone)((IPEXVertex)v).Bone1;
                if ( bn1 != null && bpxb.ContainsKey( bn1 ) ) nv.Bone1 = bpxb[bn1];
                nv.Bone2 = 0;
                PEXBone bn2 = (PEXBone)((IPEXVertex)v).Bone2;
                if ( bn2 != null && bpxb.ContainsKey( bn2 ) ) nv.Bone2 = bpxb[bn2];

                pe.Vertex.Add( nv );
            }

            bcnt = this.Material.Count;
            ((List<IPEMaterial>)pe.Material).Capacity = bcnt;
            for ( int n = 0; n < bcnt; n++ )
            {
                PEXMaterial mxt = (PEXMaterial)this.Material[n];

                IPEMaterial mt = (PEMaterial)mxt;

                // Faces are appended to pe.Face in material order, and FaceVertexCount is set to
                // three times the face count. This is the layout FromPEPmd reads back: for
                // example, 2 faces give 6. A missing vertex is written as index 0.
                int fcnt = ((IPEXMaterial)mxt).Faces.Count;
                for ( int f = 0; f < fcnt; f++ )
                {
                    PEXVertex ver0 = (PEXVertex)((IPEXMaterial)mxt).Faces[f].Vertex1;
                    PEXVertex ver1 = (PEXVertex)((IPEXMaterial)mxt).Faces[f].Vertex2;
                    PEXVertex ver2 = (PEXVertex)((IPEXMaterial)mxt).Faces[f].Vertex3;
                    int vix0 = 0;
                    if ( ver0 != null && vpxl.ContainsKey( ver0 ) ) vix0 = vpxl[ver0];
                    int vix1 = 0;
                    if ( ver1 != null && vpxl.ContainsKey( ver1 ) ) vix1 = vpxl[ver1];
                    int vix2 = 0;
                    if ( ver2 != null && vpxl.ContainsKey( ver2 ) ) vix2 = vpxl[ver2];
                    pe.Face.Add( vix0 );
                    pe.Face.Add( vix1 );
                    pe.Face.Add( vix2 );
                }
                mt.FaceVertexCount = fcnt * 3;
                pe.Material.Add( mt );
            }

            bcnt = this.Bone.Count;
            ((List<IPEBone>)pe.Bone).Capacity = bcnt;
            for ( int n = 0; n < bcnt; n++ )
            {
                IPEXBone bpxl0 = this.Bone[n];
                IPEBone nb = (PEBone)bpxl0;
                PEXBone bpxl1 = (PEXBone)bpxl0.Parent;
                PEXBone bpxl2 = (PEXBone)bpxl0.To;
                PEXBone bpxl3 = (PEXBone)bpxl0.IKParent;

                // Parent uses -1 for none, while To and IKParent use 0. These match the values
                // FromPEPmd reads as none for To and, outside the twist kinds, for IKParent.
                nb.Parent = -1;
                if ( bpxl1 != null && bpxb.ContainsKey( bpxl1 ) ) nb.Parent = bpxb[bpxl1];

                nb.To = 0;
                if ( bpxl2 != null && bpxb.ContainsKey( bpxl2 ) ) nb.To = bpxb[bpxl2];

                nb.IKParent = 0;
                if ( bpxl3 != null && bpxb.ContainsKey( bpxl3 ) ) nb.IKParent = bpxb[bpxl3];

                // Reverses the Sync case of FromPEPmd by storing RotationRatio in the IKParent
                // slot. All other kinds, twist kinds included, write the IK parent's bone index.
                switch ( bpxl0.Kind )
                {
                    case PEPlugin.Pmd.BoneKind.Sync://                        回転付与                    
                        nb.IKParent = bpxl0.RotationRatio;
                        break;
                    default:
                        nb.IKParent = 0;
                        if ( bpxl3 != null && bpxb.ContainsKey( bpxl3 ) ) nb.IKParent = bpxb[bpxl3];
                        break;
                }

                pe.Bone.Add( nb );
            }

            int ncnt = this.IK.Count;
            ((List<IPEIK>)pe.IK).Capacity = ncnt;
            for ( int n = 0; n < ncnt; n++ )
            {
                IPEXIK ikxt = (PEXIK)this.IK[n];
                IPEIK nik = (PEIK)ikxt;
                // A missing IK bone or target becomes index 0, and links that do not resolve are
                // left out.
                PEXBone bpxl0 = (PEXBone)ikxt.IK;
                nik.IK = 0;
                if ( bpxl0 != null && bpxb.ContainsKey( bpxl0 ) ) nik.IK = bpxb[bpxl0];
                PEXBone bpxl1 = (PEXBone)ikxt.Target;
                nik.Target = 0;
                if ( bpxl1 != null && bpxb.ContainsKey( bpxl1 ) ) nik.Target = bpxb[bpxl1];
                nik.Links.Clear();
                int lcnt = ikxt.Links.Count;
                for ( int l = 0; l < lcnt; l++ )
                {
                    PEXBone bl = (PEXBone)ikxt.Links[l];
                    if ( bl != null && bpxb.ContainsKey( bl ) ) nik.Links.Add( bpxb[bl] );
                }
                pe.IK.Add( nik );
            }

            ncnt = this.Expression.Count;
            ((List<IPEExpression>)pe.Expression).Capacity = ncnt;
            for ( int n = 0; n < ncnt; n++ )
            {
                IPEXExpression exix = this.Expression[n];
                IPEExpression nex = (PEExpression)exix;

                nex.Offsets.Clear();
                int ofcnt = exix.Offsets.Count;
                for ( int o = 0; o < ofcnt; o++ )
                {
                    IPEXExpressionOffset exd = exix.Offsets[o];
                    PEExpressionOffset noff = (PEExpressionOffset)exd;
                    // Unlike FromPEPmd, which drops such offsets, an offset with a null or
                    // unlisted vertex is kept here and points at vertex 0.
                    noff.Index = 0;
                    if ( exd.Vertex != null && vpxl.ContainsKey( (PEXVertex)exd.Vertex ) ) noff.Index = vpxl[(PEXVertex)exd.Vertex];
                    nex.Offsets.Add( noff );
                }

                pe.Expression.Add( nex );
            }

            // Frame entries whose expression is no longer in Expression are skipped.
            ncnt = this.FrameExpression.Count;
            for ( int n = 0; n < ncnt; n++ )
            {
                PEXExpression exs = (PEXExpression)this.FrameExpression[n];
                if ( epxe.ContainsKey( exs ) ) pe.FrameExpression.Add( epxe[exs] );
            }

            bcnt = this.FrameBone.Count;
            for ( int n = 0; n < bcnt; n++ )
            {
                IPEXFrameBone frxple = this.FrameBone[n];
                IPEFrameBone frxl = (PEFrameNode)frxple;
                frxl.Bones.Clear();
                int fcnt = frxple.Bones.Count;
                for ( int f = 0; f < fcnt; f++ )
                {
                    PEXBone fxl = (PEXBone)frxple.Bones[f];
                    if ( fxl != null && bpxb.ContainsKey( fxl ) ) frxl.Bones.Add( bpxb[fxl] );
                }
                pe.FrameBone.Add( frxl );
            }

            bcnt = Math.Min( this.ToonName.Length, pe.ToonName.Length );
            for ( int n = 0; n < bcnt; n++ ) pe.ToonName[n] = this.ToonName[n];

            bcnt = this.Body.Count;
            ((List<IPEBody>)pe.Body).Capacity = bcnt;
            for ( int n = 0; n < bcnt; n++ )
            {
                IPEXBody bxle = this.Body[n];
                IPEBody bxl = (PEBody)bxle;
                PEXBone bxlbo = (PEXBone)bxle.Bone;
                // A body with no bone, or with an unlisted bone, gets -1.
                bxl.Bone = -1;
                if ( bxlbo != null && bpxb.ContainsKey( bxlbo ) ) bxl.Bone = bpxb[bxlbo];
                pe.Body.Add( bxl );
            }

            jcnt = this.Joint.Count;
            ((List<IPEJoint>)pe.Joint).Capacity = jcnt;
            for ( int n = 0; n < jcnt; n++ )
            {
                IPEXJoint ple = this.Joint[n];
                IPEJoint pl = (PEJoint)ple;
                PEXBody bpa = (PEXBody)ple.BodyA;
                // A missing joint body is written as -1. FromPEPmd reads that back as the first
                // body.
                pl.BodyA = -1;
                if ( bpa != null && dicBody.ContainsKey( bpa ) ) pl.BodyA = dicBody[bpa];
                PEXBody bpb = (PEXBody)ple.BodyB;
                pl.BodyB = -1;
                if ( bpb != null && dicBody.ContainsKey( bpb ) ) pl.BodyB = dicBody[bpb];
                pe.Joint.Add( pl );
            }

            return pe;
        }

        /// <summary>
        /// Builds the file-level model by going through ToPEPmd first and then PEPmd.ToPmd.
        /// </summary>
        public PMDEditor.MMD_Pmd ToMMD_Pmd()
        {
            return this.ToPEPmd().ToPmd();
        }

        #region IPEXPmd メンバ

        public IPEHeader Header
        {
            get
            {
                return m_header;
            }
            set
            {
                m_header = value;
            }
        }

        /// <summary>
        /// Returns the live list itself, so callers that add or remove items edit the model
        /// directly.
        /// </summary>
        public IList<IPEXVertex> Vertex
        {
            get { return m_vertex; }
        }

        public IList<IPEXMaterial> Material
        {
            get { return m_material; }
        }

        public IList<IPEXBone> Bone
        {
            get { return m_bone; }
        }

        public IList<IPEXIK> IK
        {
            get { return m_IK; }
        }

        public IList<IPEXExpression> Expression
        {
            get { return m_expression; }
        }

        public IList<IPEXExpression> FrameExpression
        {
            get { return m_frameExpression; }
        }

        public IList<IPEXFrameBone> FrameBone
        {
            get { return m_frameBone; }
        }

        public string[] ToonName
        {
            get { return m_toonName; }
        }

        public IList<IPEXBody> Body
        {
            get { return m_body; }
        }

        public IList<IPEXJoint> Joint
        {
            get { return m_joint; }
        }

        public PEPlugin.Pmd.IPEPmd ConvertToBasePmd()
        {
            return this.ToPmd();
        }

        /// <summary>
        /// Uses PEXPmdConvert.ConvertToPmd rather than ToPEPmd.
        /// </summary>
        public PEPlugin.Pmd.IPEPmd ToPmd()
        {
            return PEXPmdConvert.ConvertToPmd( this );
        }

        public void ConvertFromBasePmd( PEPlugin.Pmd.IPEPmd pe )
        {
            this.FromPmd( pe );
        }

        /// <summary>
        /// Throws InvalidCastException if pe is not a PEPmd. The header, lists and toon array of
        /// the converted model are taken over by reference. m_primitive is not replaced, so
        /// Primitive stays bound to this object.
        /// </summary>
        public void FromPmd( PEPlugin.Pmd.IPEPmd pe )
        {
            PEXPmd pex = PEXPmdConvert.ConvertFromPmd( (PEPmd)pe );
            m_header = pex.m_header;
            m_vertex = pex.m_vertex;
            m_material = pex.m_material;
            m_bone = pex.m_bone;
            m_IK = pex.m_IK;
            m_expression = pex.m_expression;
            m_frameExpression = pex.m_frameExpression;
            m_frameBone = pex.m_frameBone;
            m_toonName = pex.m_toonName;
            m_body = pex.m_body;
            m_joint = pex.m_joint;
        }

        public void Normalize()
        {
            Normalize( this );
        }

        public IPEXPrimitiveBuilder Primitive
        {
            get
            {
                return m_primitive;
            }
            set
            {
                m_primitive = value;
            }
        }

        #endregion

        #region ICloneable メンバ

        /// <summary>
        /// The copy shares element objects with this model and owns only a cloned header; see
        /// FromPEXPmd.
        /// </summary>
        public virtual object Clone()
        {
            return (object)new PEXPmd( this );
        }

        #endregion
    }
}
