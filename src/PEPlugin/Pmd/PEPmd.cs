/*
 * Holds a whole PMD model as editable lists of vertices, face indexes, materials, bones, IKs,
 * morphs, display frames, rigid bodies, joints and ten shared toon names. FromFile, FromFileEx and
 * FromStreamEx all follow the same path: the bytes are read into an MMD_Pmd, converted to a PMX
 * and wrapped in PXPmx, and then FromPXPmx rebuilds every list from that wrapper. UpdatePmx writes
 * the model back into a PMX, either by replacing whole lists or by replacing single elements.
 * ToPmd and ToFile produce PMD data through PEPmdConvert.UpdatePmd. FromPEPmd and Clone give deep
 * copies by cloning each element.
 */
using System;
using System.Collections.Generic;
using PEPlugin.Pmx;

namespace PEPlugin.Pmd
{
    /// <summary>
    /// PMDの全要素を含んだクラス<para/>
    /// PMDの最上位階層
    /// </summary>
    public class PEPmd : IPEPmd, System.ICloneable
    {
        /// <summary>Pmdが内部に持つトゥーン数</summary>
        public const int ToonCount = 10;

        /// <summary>PMDの現行バージョン</summary>
        public static float CurrentVersion = 1.0f;

        /// <summary>ヘッダ情報</summary>
        public IPEHeader m_header;

        /// <summary>頂点のリスト</summary>
        public List<IPEVertex> m_vertex;

        /// <summary>面のリスト</summary>
        public List<int> m_face;

        /// <summary>材質のリスト</summary>
        public List<IPEMaterial> m_material;

        /// <summary>ボーンのリスト</summary>
        public List<IPEBone> m_bone;

        /// <summary>IKのリスト</summary>
        public List<IPEIK> m_IK;

        /// <summary>表情のリスト</summary>
        public List<IPEExpression> m_expression;

        /// <summary>
        /// 表情枠のリスト<para/>
        /// 値の正が表情表、負がボーン枠
        /// </summary>
        public List<int> m_frameExpression;

        /// <summary>ボーン枠のリスト</summary>
        public List<IPEFrameBone> m_frameBone;

        /// <summary>共有トゥーンテクスチャのファイル名リスト</summary>
        public string[] m_toonName;

        /// <summary>剛体のリスト</summary>
        public List<IPEBody> m_body;

        /// <summary>ジョイントのリスト</summary>
        public List<IPEJoint> m_joint;

        /// <summary>ファイル名フルパス</summary>
        public string m_filePath;

        /// <summary>
        /// ファイル名フルパス
        /// </summary>
        public string FilePath
        {
            get { return m_filePath; }
            set { m_filePath = value; }
        }

        /// <summary>
        /// コンストラクター
        /// </summary>
        public PEPmd()
        {
            // While the library lock is set, the constructor returns at once and none of the
            // fields below are assigned.
            if (PMDEditor.PMDEditorLibClass.IsLocked()) { return; }

            // The header starts from the PEHeader defaults, and its version is then overwritten
            // with CurrentVersion, a static that can be changed.
            m_header = new PEHeader();
            // 現行バージョンセット
            m_header.Version = CurrentVersion;
            m_vertex = new List<IPEVertex>();
            m_face = new List<int>();
            m_material = new List<IPEMaterial>();
            m_bone = new List<IPEBone>();
            m_IK = new List<IPEIK>();
            m_expression = new List<IPEExpression>();
            m_frameExpression = new List<int>();
            m_frameBone = new List<IPEFrameBone>();
            // The toon array always has ToonCount slots, filled with toon01.bmp through
            // toon10.bmp. FromPEPmd and FromPXPmx overwrite these slots in place and do not
            // replace the array.
            m_toonName = new string[ToonCount];
            for (int i = 0; i < ToonCount; i++)
            {
                m_toonName[i] = PMDEditor.PMD_ToonName.GetDefaultToonName(i);
            }
            m_body = new List<IPEBody>();
            m_joint = new List<IPEJoint>();
            // このインスタンスは作成されたばかり
            // 作成するにはファイルパス情報が必要なのでセットする
            FilePath = "";
        }

        /// <summary>
        /// The default constructor builds the empty lists first, because FromPEPmd clears and
        /// refills existing lists and does not create them.
        /// </summary>
        public PEPmd(PEPmd pe)
            : this()
        {
            FromPEPmd(pe);
        }

        /// <summary>
        /// MMDのPMD形式に変換して返す
        /// </summary>
        /// <returns></returns>
        public PMDEditor.MMD_Pmd ToPmd()
        {
            PMDEditor.MMD_Pmd pmd = new PMDEditor.MMD_Pmd();
            PEPmdConvert.UpdatePmd(this, pmd);
            return pmd;
        }

        /// <summary>
        /// Makes this model a deep copy of pe. Every element of the object lists is cloned through
        /// ICloneable, so each element must implement it or the cast throws InvalidCastException.
        /// The int lists for faces and expression frames are copied by value. The existing list
        /// objects are kept and refilled, so references taken earlier through Vertex and the other
        /// list properties stay valid.
        /// </summary>
        public void FromPEPmd(PEPmd pe)
        {
            // The path string is taken over as is. The header on the next step is cloned, so later
            // header edits on either model stay separate.
            FilePath = pe.FilePath;

            // ヘッダ情報コピー
            Header = (IPEHeader)((ICloneable)pe.Header).Clone();

            // 頂点情報コピー
            Vertex.Clear();
            // Clear runs first, so Count is zero and setting Capacity to cnt can never fall below
            // it. The cast works because Vertex returns the List field itself. The same clear,
            // size and fill pattern repeats for each list below.
            int cnt = pe.Vertex.Count;
            (Vertex as List<IPEVertex>).Capacity = cnt;
            for (int i = 0; i < cnt; i++) { Vertex.Add((IPEVertex)((ICloneable)pe.Vertex[i]).Clone()); }

            // 面情報コピー
            Face.Clear();
            cnt = pe.Face.Count;
            (Face as List<int>).Capacity = cnt;
            for (int i = 0; i < cnt; i++) { Face.Add(pe.Face[i]); }

            // 材質情報コピー
            Material.Clear();
            cnt = pe.Material.Count;
            (Material as List<IPEMaterial>).Capacity = cnt;
            for (int i = 0; i < cnt; i++) { Material.Add((IPEMaterial)((ICloneable)pe.Material[i]).Clone()); }

            // ボーン情報コピー
            Bone.Clear();
            cnt = pe.Bone.Count;
            (Bone as List<IPEBone>).Capacity = cnt;
            for (int i = 0; i < cnt; i++) { Bone.Add((IPEBone)((ICloneable)pe.Bone[i]).Clone()); }

            // Each IK's IK value is a bone index (see FromPXPmx). It still points at the right
            // bone here because the bones are copied in the same order.
            IK.Clear();
            cnt = pe.IK.Count;
            (IK as List<IPEIK>).Capacity = cnt;
            for (int i = 0; i < cnt; i++) { IK.Add((IPEIK)((ICloneable)pe.IK[i]).Clone()); }

            // 表情情報コピー
            Expression.Clear();
            cnt = pe.Expression.Count;
            (Expression as List<IPEExpression>).Capacity = cnt;
            for (int i = 0; i < cnt; i++) { Expression.Add((IPEExpression)((ICloneable)pe.Expression[i]).Clone()); }

            // Expression frame entries are plain ints, so copying them copies their whole
            // encoding: non-negative values are morph indexes and negative values are bone
            // entries, as decoded in UpdatePmx.
            FrameExpression.Clear();
            cnt = pe.FrameExpression.Count;
            (FrameExpression as List<int>).Capacity = cnt;
            for (int i = 0; i < cnt; i++) { FrameExpression.Add(pe.FrameExpression[i]); }

            FrameBone.Clear();
            cnt = pe.FrameBone.Count;
            (FrameBone as List<IPEFrameBone>).Capacity = cnt;
            for (int i = 0; i < cnt; i++) { FrameBone.Add((IPEFrameBone)((ICloneable)pe.FrameBone[i]).Clone()); }

            // 共有トゥーンテクスチャ
            int num = Math.Min(ToonName.Length, pe.ToonName.Length);
            // Only the first min(ToonName.Length, pe.ToonName.Length) slots are overwritten. With
            // both arrays at ToonCount this covers all ten slots.
            for (int i = 0; i < num; i++) { ToonName[i] = pe.ToonName[i]; }

            // 剛体
            Body.Clear();
            cnt = pe.Body.Count;
            (Body as List<IPEBody>).Capacity = cnt;
            for (int i = 0; i < cnt; i++) { Body.Add((IPEBody)((ICloneable)pe.Body[i]).Clone()); }

            // ジョイント
            Joint.Clear();
            cnt = pe.Joint.Count;
            (Joint as List<IPEJoint>).Capacity = cnt;
            for (int i = 0; i < cnt; i++) { Joint.Add((IPEJoint)((ICloneable)pe.Joint[i]).Clone()); }
        }

        /// <summary>
        /// The default constructor builds the empty lists, and FromPXPmx then replaces them from
        /// the PMX wrapper.
        /// </summary>
        public PEPmd(PXPmx px)
            : this()
        {
            FromPXPmx(px);
        }

        public PEPmd(PMDEditor.Pmx pmx)
            : this()
        {
            // The raw PMX is wrapped in a new PXPmx, so both constructors share one conversion
            // path.
            FromPXPmx(new PXPmx(pmx));
        }

        /// <summary>
        /// Pmx全拡張クラスからPMDの要素を作成する
        /// </summary>
        /// <param name="px"></param>
        public void FromPXPmx(PXPmx px)
        {
            // Every list is replaced by a new one built from px, so references taken earlier
            // through Vertex and the other list properties keep pointing at the old lists. Only
            // the toon array is reused and overwritten in place. The header is rebuilt from the
            // PMX model info with the English flag at its default of true.
            FilePath = px.FilePath;

            // モデル情報
            m_header = new PEHeader(px.PXModelInfo);
            // 現行バージョンセット
            m_header.Version = CurrentVersion;

            // 頂点
            m_vertex = new List<IPEVertex>(px.PXVertex.Count);
            // Each element list keeps the PMX order, so position i in every list here holds the
            // element built from PMX element i.
            for (int i = 0; i < px.PXVertex.Count; i++) { m_vertex.Add(new PEVertex((px.PXVertex[i] as PXVertex))); }

            // 面
            m_face = new List<int>(px.FaceList.Count);
            // Face entries are copied as raw vertex indexes. They stay valid because the vertices
            // keep their PMX order.
            m_face.AddRange(px.FaceList);

            // トゥーン名、モデルごとのトゥーン設定
            var toon = new PMDEditor.PMDSystemToon();
            // The returned info supplies the shared toon names and, through MaterialToon, one toon
            // index per material. The material loop below stores those indexes.
            var tinfo = toon.GetPmdToonFromPmx(px);

            // At most ToonCount names are taken. If tinfo has fewer, the remaining slots keep the
            // names they already held.
            int cnt = Math.Min(m_toonName.Length, tinfo.ToonNames.Length);
            for (int i = 0; i < cnt; i++) { m_toonName[i] = tinfo.ToonNames[i]; }

            // 材質
            m_material = new List<IPEMaterial>(px.PXMaterial.Count);
            for (int i = 0; i < px.PXMaterial.Count; i++)
            {
                m_material.Add(new PEMaterial((px.PXMaterial[i] as PXMaterial)));
                // MaterialToon is indexed by material position, so it needs at least
                // PXMaterial.Count entries.
                m_material[i].Toon = tinfo.MaterialToon[i];
            }

            // ボーン
            PMDEditor.Pmx.UpdateBoneIKKind(px.PXBone.ConvertAll(b => (PMDEditor.PmxBone)b));
            m_bone = new List<IPEBone>(px.PXBone.Count);
            m_IK = new List<IPEIK>();
            for (int i = 0; i < px.PXBone.Count; i++)
            {
                m_bone.Add(new PEBone((px.PXBone[i] as PXBone)));
                // Each IK bone also yields a PEIK whose IK field records the bone's own index. For
                // example, an IK bone at position 12 adds an IK entry with IK = 12, while non-IK
                // bones add nothing to m_IK.
                if (px.PXBone[i].IsIK)
                {
                    // IKに登録
                    m_IK.Add(new PEIK((px.PXBone[i].IK as PXIK)));
                    m_IK[m_IK.Count - 1].IK = i;
                }
            }
            // IK親ボーン取得
            for (int i = 0; i < m_bone.Count; i++)
            {
                // This second pass runs after every PEBone exists. For each IK bone, its target
                // and every link bone get IKParent set to the IK bone's index. For an IK bone 5
                // with target 7 and links 6 and 4, bones 7, 6 and 4 get IKParent = 5. A bone used
                // by several IKs keeps the index of the last one in bone order.
                if (px.PXBone[i].IsIK)
                {
                    // A bone flagged as IK but carrying no IK data is skipped.
                    if (px.BoneList[i].IK == null) { continue; }
                    PMDEditor.PmxIK bik = px.BoneList[i].IK;
                    // Target and link indexes that fail IsInRange for the bone list are not used.
                    if (PMDEditor.PmdProc.IsInRange(m_bone, bik.Target))
                    {
                        m_bone[bik.Target].IKParent = i;
                    }
                    for (int j = 0; j < bik.LinkList.Count; j++)
                    {
                        int bix = bik.LinkList[j].Bone;
                        if (PMDEditor.PmdProc.IsInRange(m_bone, bix))
                        {
                            m_bone[bix].IKParent = i;
                        }
                    }
                }
            }

            // 表情
            m_expression = new List<IPEExpression>(px.PXMorph.Count);
            for (int i = 0; i < px.PXMorph.Count; i++)
            {
                m_expression.Add(new PEExpression((px.PXMorph[i] as PXMorph)));
            }

            m_frameExpression = new List<int>();
            // When the PMX has no expression node, the expression frame list stays empty.
            if (px.PXExpressionNode != null)
            {
                // 全Expressionタグから構築する
                IPEFrameBone fx = new PEFrameNode(px.PXExpressionNode, false);
                // The entries are copied from the Bones list of a PEFrameNode built over the
                // expression node, in the encoded form that UpdatePmx decodes.
                for (int i = 0; i < fx.Bones.Count; i++) { m_frameExpression.Add(fx.Bones[i]); }
            }

            m_frameBone = new List<IPEFrameBone>(px.PXNode.Count);
            for (int i = 0; i < px.PXNode.Count; i++)
            {
                // Every node in PXNode becomes one bone frame, built with true as the second
                // argument, unlike the expression node above.
                m_frameBone.Add(new PEFrameNode(px.PXNode[i] as PXNode, true));
            }

            // 剛体
            m_body = new List<IPEBody>(px.PXBody.Count);
            for (int i = 0; i < px.PXBody.Count; i++)
            {
                m_body.Add(new PEBody(px.PXBody[i] as PXBody));
            }

            // ジョイント
            m_joint = new List<IPEJoint>(px.PXJoint.Count);
            for (int i = 0; i < px.PXJoint.Count; i++)
            {
                m_joint.Add(new PEJoint(px.PXJoint[i] as PXJoint));
            }
        }

        /// <summary>
        /// PMDに従ってPMXを更新する
        /// </summary>
        /// <param name="pmx">コピー先PMX</param>
        /// <param name="obj">何の情報を更新するか</param>
        /// <param name="ix">オブジェクト番号配列.0以下なら全オブジェクトをコピーする</param>
        public void UpdatePmx(PMDEditor.Pmx pmx, UpdateObject obj, int[] ix)
        {
            // Writes this model back into pmx for the parts chosen by obj. When ix is a single
            // negative value, or when obj is All, whole PMX lists are replaced. Otherwise each
            // index in ix overwrites only that position, and any index that fails IsInRange for
            // either model is skipped. An empty ix does nothing, even with All.
            if (obj == UpdateObject.None) { return; }
            if (ix.Length <= 0) { return; }

            // 単一番号の負は全オブジェクト更新
            bool all = false;
            // Only a single-entry ix counts as all: {-1} replaces whole lists, but in {-1, 3} the
            // -1 goes through the per-index checks like any other entry.
            if (ix.Length == 1 && ix[0] < 0) { all = true; }
            // 全更新の場合は下位の条件をスルーさせる
            if (obj == UpdateObject.All) { all = true; }

            // モデル情報
            if (obj == UpdateObject.All || obj == UpdateObject.ModelInfo)
            {
                // Model info has no per-index form, so ix does not affect this step.
                pmx.ModelInfo.FromModelInfo(Header as PMDEditor.PmxModelInfo);
            }

            // 頂点
            if (obj == UpdateObject.All || obj == UpdateObject.Vertex)
            {
                // In all mode the PMX vertex list is rebuilt from this model's own vertex objects,
                // not from copies, so later edits to a vertex here also show in pmx.
                if (all)
                {   // 全体リスト更新
                    pmx.VertexList.Clear();
                    pmx.VertexList.Capacity = Vertex.Count;
                    for (int i = 0; i < Vertex.Count; i++)
                    {
                        (Vertex[i] as PEPlugin.Pmx.PXVertex).ConvertToBase(null);
                        pmx.VertexList.Add(Vertex[i] as PEVertex);
                    }
                }
                else
                {   // 個別要素更新
                    for (int i = 0; i < ix.Length; i++)
                    {
                        int vx = ix[i];
                        if (PMDEditor.PmdProc.IsInRange(pmx.VertexList, vx) && PMDEditor.PmdProc.IsInRange(Vertex, vx))
                        {
                            (Vertex[vx] as PEPlugin.Pmx.PXVertex).ConvertToBase(null);
                            // The same index addresses both lists, so per-index updates rely on
                            // both models keeping their elements in the same order.
                            pmx.VertexList[vx] = Vertex[vx] as PEVertex;
                        }
                    }
                }
            }

            // 面
            if (obj == UpdateObject.All || obj == UpdateObject.Face)
            {
                if (all)
                {
                    // PMDの面リストは直訳なので単純コピーでOK
                    pmx.FaceList.Clear();
                    pmx.FaceList.Capacity = Face.Count;
                    pmx.FaceList.AddRange(Face);
                }
                else
                {
                    for (int i = 0; i < ix.Length; i++)
                    {
                        int fx = ix[i];
                        // Here ix holds positions in the flat face index list, not triangle
                        // numbers. For example, position 3 is the first corner of the second
                        // triangle.
                        if (PMDEditor.PmdProc.IsInRange(pmx.FaceList, fx) && PMDEditor.PmdProc.IsInRange(Face, fx))
                        {
                            pmx.FaceList[fx] = Face[fx];
                        }
                    }
                }
            }

            // 材質
            if (obj == UpdateObject.All || obj == UpdateObject.Material || obj == UpdateObject.Toon)
            {
                // トゥーンだけ更新のときは、全部更新する
                if (obj == UpdateObject.Toon) { all = true; }

                // Turns a material's PMD toon index into a PMX toon file name. An index inside
                // ToonName picks that slot, so Toon = 2 gives ToonName[2] (toon03.bmp by default).
                // Any other index gives an empty name.
                Action<int> toonupdate = delegate(int mtIx)
                {
                    int tix = Material[mtIx].Toon;
                    if (PMDEditor.PmdProc.IsInRange(ToonName, tix))
                    {
                        (Material[mtIx] as PEPlugin.Pmx.PXMaterial).Toon = ToonName[tix];
                    }
                    else
                    {
                        (Material[mtIx] as PEPlugin.Pmx.PXMaterial).Toon = "";
                    }
                };

                // PMDのトゥーンテクスチャ名リストから
                // 材質に対応したテクスチャ名を生成して更新を行う
                if (all)
                {
                    // All mode rebuilds the PMX material list. For a Toon update it runs even when
                    // ix names single materials, since any material may index a shared name that
                    // has changed.
                    pmx.MaterialList.Clear();
                    pmx.MaterialList.Capacity = Material.Count;
                    for (int i = 0; i < Material.Count; i++)
                    {
                        (Material[i] as PEPlugin.Pmx.PXMaterial).ConvertToBase();
                        // The toon name is set after ConvertToBase and before the material enters
                        // the PMX list, so each added material carries a name taken from the
                        // current ToonName.
                        toonupdate(i);
                        pmx.MaterialList.Add(Material[i] as PEMaterial);
                    }
                }
                else
                {
                    for (int i = 0; i < ix.Length; i++)
                    {
                        int mix = ix[i];
                        if (PMDEditor.PmdProc.IsInRange(pmx.MaterialList, mix) && PMDEditor.PmdProc.IsInRange(Material, mix))
                        {
                            (Material[mix] as PEPlugin.Pmx.PXMaterial).ConvertToBase();
                            toonupdate(mix);
                            pmx.MaterialList[mix] = Material[mix] as PEMaterial;
                        }
                    }
                }
            }

            // ボーン
            if (obj == UpdateObject.All || obj == UpdateObject.Bone || obj == UpdateObject.Ik)
            {
                if (all)
                {
                    pmx.BoneList.Clear();
                    pmx.BoneList.Capacity = Bone.Count;
                    for (int i = 0; i < Bone.Count; i++)
                    {
                        (Bone[i] as PEPlugin.Pmx.PXBone).ConvertToBase(null);
                        // Only in all mode, a bone of kind KnockedByIK gets its IKParent, the
                        // index of the IK bone that drives it, written as AppendParent.
                        if (Bone[i].Kind == BoneKind.KnockedByIK) { (Bone[i] as PMDEditor.PmxBone).AppendParent = Bone[i].IKParent; }
                        pmx.BoneList.Add(Bone[i] as PEBone);
                    }
                }
                else
                {
                    for (int i = 0; i < ix.Length; i++)
                    {
                        int bix = ix[i];
                        if (PMDEditor.PmdProc.IsInRange(pmx.BoneList, bix) && PMDEditor.PmdProc.IsInRange(Bone, bix))
                        {
                            (Bone[bix] as PEPlugin.Pmx.PXBone).ConvertToBase(null);
                            pmx.BoneList[bix] = Bone[bix] as PEBone;
                        }
                    }
                }

                // IKボーン
                for (int i = 0; i < IK.Count; i++)
                {
                    // This loop runs in both modes and for every IK, whatever ix holds. The PMX
                    // bone at ik.IK gets the IK flag if it lacks one, and its IK is then filled
                    // from this IK through FromPmxIK. An IK whose bone index fails IsInRange for
                    // pmx.BoneList is skipped.
                    IPEIK ik = IK[i];
                    if (PMDEditor.PmdProc.IsInRange(pmx.BoneList, ik.IK))
                    {
                        PMDEditor.PmxBone b = pmx.BoneList[ik.IK];
                        // IKボーンに変換
                        if (!b.GetFlag(PMDEditor.PmxBone.BoneFlags.IK))
                        {
                            b.SetFlag(PMDEditor.PmxBone.BoneFlags.IK, true);
                        }
                        // すでにIKボーンだが現状を転写する
                        b.IK.FromPmxIK(ik as PEIK);
                    }
                }
            }

            // 表情
            if (obj == UpdateObject.All || obj == UpdateObject.Expression)
            {
                // Morphs follow the vertex pattern: a whole-list rebuild with the same objects, or
                // per-index replacement when both lists hold that index.
                if (all)
                {
                    pmx.MorphList.Clear();
                    pmx.MorphList.Capacity = Expression.Count;
                    for (int i = 0; i < Expression.Count; i++)
                    {
                        (Expression[i] as PEPlugin.Pmx.PXMorph).ConvertToBase(null, null, null, null);
                        pmx.MorphList.Add(Expression[i] as PEExpression);
                    }
                }
                else
                {
                    for (int i = 0; i < ix.Length; i++)
                    {
                        int mix = ix[i];
                        if (PMDEditor.PmdProc.IsInRange(pmx.MorphList, mix) && PMDEditor.PmdProc.IsInRange(Expression, mix))
                        {
                            (Expression[mix] as PEPlugin.Pmx.PXMorph).ConvertToBase(null, null, null, null);
                            pmx.MorphList[mix] = Expression[mix] as PEExpression;
                        }
                    }
                }
            }

            // 表情枠
            if (obj == UpdateObject.All || obj == UpdateObject.FrameExpression)
            {
                // 枠は[表情]タブの有無が関連するので該当項目を更新
                if (pmx.ExpNode != null)
                {
                    // Expressionタグのリンクを更新する
                    pmx.ExpNode.ElementList.Clear();
                    // This step ignores ix and all mode. The expression node's element list is
                    // always rebuilt from FrameExpression, and nothing happens when pmx has no
                    // expression node.
                    pmx.ExpNode.ElementList.Capacity = FrameExpression.Count;
                    for (int i = 0; i < FrameExpression.Count; i++)
                    {
                        int eix = FrameExpression[i];
                        // Non-negative values are morph indexes used as they are. A negative value
                        // is a bone stored as -(index + 1), so -1 is bone 0 and -3 is bone 2.
                        if (eix >= 0)
                        {
                            pmx.ExpNode.ElementList.Add(
                                new PMDEditor.PmxNode.NodeElement()
                                {
                                    ElementType = PMDEditor.PmxNode.ElementType.Morph,
                                    Index = eix
                                });
                        }
                        else
                        {
                            // For example, eix = -4 becomes (-1 * -4) - 1 = 3.
                            eix = (-1 * eix) - 1;
                            pmx.ExpNode.ElementList.Add(
                                new PMDEditor.PmxNode.NodeElement()
                                {
                                    ElementType = PMDEditor.PmxNode.ElementType.Bone,
                                    Index = eix
                                });
                        }
                    }
                }
            }

            // ボーン枠
            if (obj == UpdateObject.All || obj == UpdateObject.FrameBone)
            {
                if (all)
                {
                    // 枠は全消しは不可能である
                    pmx.NodeList.Clear();
                    pmx.NodeList.Capacity = FrameBone.Count;
                    // The root and expression nodes are put back ahead of the converted frames.
                    // With both present, FrameBone[i] lands at position i + 2 of pmx.NodeList.
                    if (pmx.RootNode != null) { pmx.NodeList.Add(pmx.RootNode); }
                    if (pmx.ExpNode != null) { pmx.NodeList.Add(pmx.ExpNode); }
                    for (int i = 0; i < FrameBone.Count; i++)
                    {
                        (FrameBone[i] as PXNode).ConvertToBase(null, null);
                        pmx.NodeList.Add((FrameBone[i] as PEFrameNode).ToPmxNode(true));
                    }
                }
                else
                {
                    for (int i = 0; i < ix.Length; i++)
                    {
                        int nix = ix[i];
                        // Per-index updates use nix for both lists and leave system nodes
                        // untouched. The existing PMX node object is kept and filled through
                        // FromPmxNode rather than replaced.
                        if (PMDEditor.PmdProc.IsInRange(pmx.NodeList, nix)
                                && PMDEditor.PmdProc.IsInRange(FrameBone, nix)
                                && pmx.NodeList[nix].SystemNode == false)
                        {
                            (FrameBone[nix] as PXNode).ConvertToBase(null, null);
                            pmx.NodeList[nix].FromPmxNode((FrameBone[nix] as PEFrameNode).ToPmxNode(true), false);
                        }
                    }
                }
            }

            // 剛体
            if (obj == UpdateObject.All || obj == UpdateObject.Body)
            {
                // Bodies and joints follow the same pattern: a whole-list rebuild with this
                // model's own objects, or per-index replacement when both lists contain that
                // index.
                if (all)
                {
                    pmx.BodyList.Clear();
                    pmx.BodyList.Capacity = Body.Count;
                    for (int i = 0; i < Body.Count; i++)
                    {
                        (Body[i] as PXBody).ConvertToBase(null);
                        pmx.BodyList.Add((Body[i] as PEBody));
                    }
                }
                else
                {
                    for (int i = 0; i < ix.Length; i++)
                    {
                        int bix = ix[i];
                        if (PMDEditor.PmdProc.IsInRange(pmx.BodyList, bix) && PMDEditor.PmdProc.IsInRange(Body, bix))
                        {
                            (Body[bix] as PXBody).ConvertToBase(null);
                            pmx.BodyList[bix] = (Body[bix] as PEBody);
                        }
                    }
                }
            }

            // ジョイント
            if (obj == UpdateObject.All || obj == UpdateObject.Joint)
            {
                if (all)
                {
                    pmx.JointList.Clear();
                    pmx.JointList.Capacity = Joint.Count;
                    for (int i = 0; i < Joint.Count; i++)
                    {
                        (Joint[i] as PXJoint).ConvertToBase(null);
                        pmx.JointList.Add(Joint[i] as PEJoint);
                    }
                }
                else
                {
                    for (int i = 0; i < ix.Length; i++)
                    {
                        int jix = ix[i];
                        if (PMDEditor.PmdProc.IsInRange(pmx.JointList, jix) && PMDEditor.PmdProc.IsInRange(Joint, jix))
                        {
                            (Joint[jix] as PXJoint).ConvertToBase(null);
                            pmx.JointList[jix] = Joint[jix] as PEJoint;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Clear()
        {
            // 現行バージョン
            m_header.Version = PEPmd.CurrentVersion;
            // The header fields are reset through IPEHeader, so with a PEHeader the names and
            // comments are cleared in the base model info. The English flag keeps its value.
            m_header.ModelName = "";
            m_header.ModelNameE = "";
            m_header.Comment = "";
            m_header.CommentE = "";

            // 各要素
            m_vertex.Clear();
            m_face.Clear();
            m_material.Clear();
            m_bone.Clear();
            m_IK.Clear();
            m_expression.Clear();
            m_frameExpression.Clear();
            m_frameBone.Clear();
            // データ構造を戻して名前を初期化
            m_toonName = new string[ToonCount];
            // Unlike the other members, the toon array is replaced by a new one, so an array
            // obtained earlier through ToonName keeps its old names.
            for (int i = 0; i < ToonCount; i++)
            {
                m_toonName[i] = PMDEditor.PMD_ToonName.GetDefaultToonName(i);
            }
            m_body.Clear();
            m_joint.Clear();

            // このインスタンスは作成されたばかり
            // 作成するにはファイルパス情報が必要なのでセットする
            FilePath = "";
        }

        /// <summary>
        /// 現行PMD形式で初期化（空）
        /// </summary>
        public void InitializeNormalPmd()
        {
            // MMDダミー
            PMDEditor.MMD_Pmd pmd = new PMDEditor.MMD_Pmd();
            pmd.Initialize();
        }

        /// <summary>
        /// ヘッダ情報オブジェクト
        /// </summary>
        public IPEHeader Header
        {
            get { return m_header; }
            set { m_header = value; }
        }
        /// <summary>
        /// 頂点オブジェクトのリスト
        /// </summary>
        public IList<IPEVertex> Vertex
        {
            // Each list property returns the backing field itself, so callers edit this model's
            // lists directly. After FromPXPmx swaps these fields, references taken earlier point
            // at the old lists.
            get { return m_vertex; }
        }
        /// <summary>
        /// 面オブジェクトのリスト
        /// </summary>
        public IList<int> Face
        {
            get { return m_face; }
        }
        /// <summary>
        /// 材質オブジェクトのリスト
        /// </summary>
        public IList<IPEMaterial> Material
        {
            get { return m_material; }
        }
        /// <summary>
        /// ボーンオブジェクトのリスト
        /// </summary>
        public IList<IPEBone> Bone
        {
            get { return m_bone; }
        }
        /// <summary>
        /// IKオブジェクトのリスト
        /// </summary>
        public IList<IPEIK> IK
        {
            get { return m_IK; }
        }
        /// <summary>
        /// 表情オブジェクトのリスト
        /// </summary>
        public IList<IPEExpression> Expression
        {
            get { return m_expression; }
        }
        /// <summary>
        /// 表情枠オブジェクトのリスト
        /// </summary>
        public IList<int> FrameExpression
        {
            get { return m_frameExpression; }
        }
        /// <summary>
        /// ボーン枠オブジェクトのリスト
        /// </summary>
        public IList<IPEFrameBone> FrameBone
        {
            get { return m_frameBone; }
        }
        /// <summary>
        /// 共有しているトゥーンテクスチャ名(file names)
        /// </summary>
        /// <remarks>10枚のトゥーンテクスチャをPMDは共有している</remarks>
        public string[] ToonName
        {
            // ToonName has no setter, but it returns the live array, so callers can reassign its
            // slots.
            get { return m_toonName; }
        }
        /// <summary>
        /// 剛体オブジェクトのリスト
        /// </summary>
        public IList<IPEBody> Body
        {
            get { return m_body; }
        }
        /// <summary>
        /// ジョイントオブジェクトのリスト
        /// </summary>
        public IList<IPEJoint> Joint
        {
            get { return m_joint; }
        }

        /// <summary>
        /// ファイルから読み取る
        /// </summary>
        /// <param name="path">ファイルパス(fullpath)</param>
        public void FromFile(string path)
        {
            // The loaded model is rebuilt from PMX data by FromPXPmx, and FilePath is whatever
            // that method reads from the wrapper; path itself is not assigned.
            PMDEditor.MMD_Pmd pmd = new PMDEditor.MMD_Pmd(path);
            FromPXPmx(new PXPmx(PMDEditor.PmxConvert.PmdToPmx(pmd)));
        }

        /// <summary>
        /// ファイルに書き出す
        /// </summary>
        /// <param name="path">ファイルパス</param>
        public void ToFile(string path)
        {
            // ダミー
            PMDEditor.MMD_Pmd pmd = new PMDEditor.MMD_Pmd();
            // The target is initialized before UpdatePmd fills it. FilePath changes only after
            // pmd.ToFile returns, so a write that throws leaves the old path.
            pmd.Initialize();
            PEPmdConvert.UpdatePmd(this, pmd);
            pmd.ToFile(path);
            FilePath = path;
        }

        /// <summary>
        /// 長さ付ファイルから読み取る
        /// </summary>
        /// <param name="path">ファイルパス</param>
        public void FromFileEx(string path)
        {
            PMDEditor.MMD_Pmd pmd = new PMDEditor.MMD_Pmd();
            // This follows the same conversion path as FromFile, with the bytes read through
            // MMD_Pmd.FromFileEx.
            pmd.FromFileEx(path);
            FromPXPmx(new PXPmx(PMDEditor.PmxConvert.PmdToPmx(pmd)));
        }

        /// <summary>
        /// 長さ付ファイルへと書き出す
        /// </summary>
        /// <param name="path">ファイルパス</param>
        public void ToFileEx(string path)
        {
        }

        /// <summary>
        /// ストリームを扱い、長さ付のデータを取得する
        /// </summary>
        /// <param name="s">ストリーム</param>
        public void FromStreamEx(System.IO.Stream s)
        {
            PMDEditor.MMD_Pmd pmd = new PMDEditor.MMD_Pmd();
            pmd.FromStreamEx(s, null);
            // The stream data goes through the same PMD to PMX conversion as FromFile.
            FromPXPmx(new PXPmx(PMDEditor.PmxConvert.PmdToPmx(pmd)));
        }

        /// <summary>
        /// ストリームを扱い、長さ付のデータを出力する
        /// </summary>
        /// <param name="s">ストリーム</param>
        public void ToStreamEx(System.IO.Stream s)
        {
        }

        /// <summary>
        /// コピーを返す
        /// </summary>
        /// <returns></returns>
        public virtual object Clone()
        {
            // Makes a deep copy through the copy constructor, which builds empty lists and then
            // runs FromPEPmd.
            PEPmd ret = new PEPmd(this);
            return ret;
        }

    }
}
