/*
 * Collects diagnostics for a loaded PMX model and stores them in the properties below. Update
 * checks the header, vertices, faces, materials, bones, morphs, display nodes, rigid bodies and
 * joints, in that order. Flags and counts describe whole-model problems, while each int array
 * holds the indices of offending items. Several scratch lists (emptyNames, dupliNames, nullRefs)
 * and the name table are reused from section to section. Each section copies its results out with
 * ToArray before they are cleared for the next one. The constructor runs Update at once, so a new
 * instance already holds results.
 */
using DropLib;
using PEPlugin;
using PEPlugin.Pmd;
using PEPlugin.Pmx;
using SlimDX;
using System.Collections.Generic;
using System;

namespace PMDEditor
{
    /// <summary>PMXモデルに関するプロパティを拡張する クラス</summary>
    public class PmxAnalyzeData
    {
        /// <summary>
        /// The model the results describe. Assigning it recomputes nothing; call Update afterwards
        /// so the other properties match it.
        /// </summary>
        private Pmx analyzePmx;
        public Pmx AnalyzePmx
        {
            get { return analyzePmx; }
            set { analyzePmx = value; }
        }

        /// <summary>最大UVA数を超過している場合にtrue</summary>
        private bool badUva;
        /// <summary>
        /// True when the header's UVA count lies outside 0 to 4, as set in Update.
        /// </summary>
        public bool BadUVACount
        {
            get { return badUva; }
            set { badUva = value; }
        }
        
        /// <summary>モデル名が空の時にtrue</summary>
        private bool modelNameEmpty;
        public bool ModelNameEmpty
        {
            get { return modelNameEmpty; }
            set { modelNameEmpty = value; }
        }

        /// <summary>コメントが空の時にtrue</summary>
        private bool commentEmpty;
        public bool CommentEmpty
        {
            get { return commentEmpty; }
            set { commentEmpty = value; }
        }

        /// <summary>法線が不正な頂点数</summary>
        private int ni;
        public int InvalidNormalCount
        {
            get { return ni; }
            set { ni = value; }
        }
        /// <summary>ウェイト値が不正な頂点数</summary>
        private int wi;
        public int InvalidWeightCount
        {
            get { return wi; }
            set { wi = value; }
        }
        /// <summary>SDEF情報が不正、またはSDEFベクトルが空の頂点数</summary>
        private int sd;
        public int SDEFEmptyCount
        {
            get { return sd; }
            set { sd = value; }
        }
        /// <summary>面から参照されていない頂点数</summary>
        private int outFaceVertex;
        public int OutFaceVertexCount
        {
            get { return outFaceVertex; }
            set { outFaceVertex = value; }
        }
        /// <summary>頂点不足または削除された頂点を参照しているため、範囲外になっている面数</summary>
        private int rag;
        public int BadRefFaceCount
        {
            get { return rag; }
            set{ rag = value; }
        }
        /// <summary>3角形でない面数</summary>
        private int noT;
        public int BadFaceCount
        {
            get { return noT; }
            set { noT = value; }
        }
        /// <summary>重複する面数</summary>
        private int dup;
        public int DupliFaceCount
        {
            get { return dup; }
            set { dup = value; }
        }

        /// <summary>名前が空の材質</summary>
        private int[] nem;
        /// <summary>
        /// Like the other int[] results, this stays null until Update has run on a non-null model.
        /// Each Update replaces it with a new array of indices into the matching list.
        /// </summary>
        public int[] NameEmptyMaterials
        {
            get { return nem; }
            set { nem = value; }
        }
        /// <summary>重複名の材質</summary>
        private int[] ndm;
        public int[] NameDupliMaterials
        {
            get { return ndm; }
            set { ndm = value; }
        }
        /// <summary>0面の材質</summary>
        private int[] ns;
        public int[] NonFaceMaterials
        {
            get { return ns; }
            set { ns = value; }
        }
        /// <summary>テクスチャ見つからず</summary>
        private int[] net;
        public int[] NonExistTexMaterials
        {
            get { return net; }
            set { net = value; }
        }
        /// <summary>スフィアファイル見つからず</summary>
        private int[] nes;
        public int[] NonExistSphereTexMaterials
        {
            get { return nes; }
            set { nes = value; }
        }
        /// <summary>トゥーンファイル見つからず</summary>
        private int[] netToon;
        public int[] NonExistToonTexMaterials
        {
            get { return netToon; }
            set { netToon = value; }
        }
        /// <summary>スフィアファイルが有るのにスフィアモードが無し</summary>
        private int[] nsm;
        public int[] NoneSphereModeMaterials
        {
            get { return nsm; }
            set { nsm = value; }
        }
        
        /// <summary>材質合計の面数</summary>
        private int fs;
        /// <summary>
        /// Sum of FaceCount over all materials. Update compares it with FaceList.Count to set
        /// InvalidMaterialSumFace.
        /// </summary>
        public int MaterialSumFaceCount
        {
            get { return fs; }
            set { fs = value; }
        }
        /// <summary>合計面数がモデルの面数を超えている</summary>
        private bool fie;
        public bool InvalidMaterialSumFace
        {
            get { return fie; }
            set { fie = value; }
        }

        /// <summary>骨が存在しない</summary>
        private bool zb;
        public bool ZeroBone
        {
            get { return zb; }
            set { zb = value; }
        }
        /// <summary>名前が空の骨</summary>
        private int[] neb;
        public int[] NameEmptyBones
        {
            get { return neb; }
            set { neb = value; }
        }
        /// <summary>重複名の骨</summary>
        private int[] ndb;
        public int[] NameDupliBones
        {
            get { return ndb; }
            set { ndb = value; }
        }
        /// <summary>不正な参照の骨</summary>
        private int[] irb;
        public int[] IllegalRefferBones
        {
            get { return irb; }
            set { irb = value; }
        }
        /// <summary>前後物理関連,骨階層の不整合の骨</summary>
        private int[] iob;
        /// <summary>
        /// Holds child bone indices whose parent breaks the evaluation-order rules checked in
        /// Update.
        /// </summary>
        public int[] IllegalOrderBones
        {
            get { return iob; }
            set { iob = value; }
        }
        /// <summary>参照切れの親骨</summary>
        private int[] npb;
        public int[] NullParentBones
        {
            get { return npb; }
            set { npb = value; }
        }
        /// <summary>参照切れの先骨</summary>
        private int[] ntb;
        public int[] NullToBones
        {
            get { return ntb; }
            set { ntb = value; }
        }
        /// <summary>参照切れの付与親骨</summary>
        private int[] nap;
        public int[] NullAppendParentBones
        {
            get { return nap; }
            set { nap = value; }
        }
        /// <summary>参照切れのIKターゲット骨</summary>
        private int[] nit;
        /// <summary>
        /// Holds the indices of the IK bones themselves, not of their targets.
        /// </summary>
        public int[] NullIKTargetBones
        {
            get { return nit; }
            set { nit = value; }
        }
        /// <summary>参照切れのIKリンク骨</summary>
        private int[] nil;
        public int[] NullIKLinkBones
        {
            get{ return nil; }
            set{ nil = value; }
        }

        /// <summary>名前が空の表情</summary>
        private int[] nemMorph;
        public int[] NameEmptyMorphs
        {
            get { return nemMorph; }
            set { nemMorph = value; }
        }
        /// <summary>重複名の表情</summary>
        private int[] ndmMorph;
        public int[] NameDupliMorphs
        {
            get { return ndmMorph; }
            set { ndmMorph = value; }
        }
        /// <summary>不正な参照の表情</summary>
        private int[] irm;
        public int[] IllegalRefferMorphs
        {
            get { return irm; }
            set { irm = value; }
        }

        /// <summary>名前が空の表示枠</summary>
        private int[] nen;
        public int[] NameEmptyNodes
        {
            get { return nen; }
            set { nen = value; }
        }
        /// <summary>重複名の表示枠</summary>
        private int[] ndn;
        public int[] NameDupliNodes
        {
            get { return ndn; }
            set { ndn = value; }
        }
        /// <summary>未登録の骨</summary>
        private int[] unb;
        public int[] UnregisterNodeBones
        {
            get { return unb; }
            set{ unb = value; }
        }
        /// <summary>未登録の表情</summary>
        private int[] unm;
        public int[] UnregisterNodeMorphs
        {
            get{ return unm; }
            set{ unm = value; }
        }
        /// <summary>重複登録の骨</summary>
        private int[] ddb;
        /// <summary>
        /// Holds bone indices, not node indices. A bone shown in three display entries appears here
        /// twice, once for each repeat after its first listing.
        /// </summary>
        public int[] DupliRegisterNodeBones
        {
            get { return ddb; }
            set { ddb = value; }
        }
        /// <summary>重複登録の表情</summary>
        private int[] ddm;
        public int[] DupliRegisterNodeMorphs
        {
            get { return ddm; }
            set { ddm = value; }
        }
        /// <summary>不正な骨参照の表示枠</summary>
        private int[] nrb;
        /// <summary>
        /// Holds node indices. Each node is listed at most once, however many bad bone entries it
        /// has.
        /// </summary>
        public int[] NullRefferNodeBones
        {
            get { return nrb; }
            set { nrb = value; }
        }
        /// <summary>不正な表情参照の表示枠</summary>
        private int[] nrm;
        public int[] NullRefferNodeMorphs
        {
            get { return nrm; }
            set { nrm = value; }
        }
        /// <summary>表情欄に骨が含まれるか</summary>
        private bool cbn;
        public bool ContainBoneExpNode
        {
            get { return cbn; }
            set { cbn = value; }
        }
        /// <summary>システム枠の構成が不正</summary>
        private bool isn;
        public bool IllegalSystemNode
        {
            get { return isn; }
            set { isn = value; }
        }

        /// <summary>名前が空の剛体</summary>
        private int[] nebBody;
        public int[] NameEmptyBodys
        {
            get { return nebBody; }
            set { nebBody = value; }
        }
        /// <summary>重複名の剛体</summary>
        private int[] ndbBody;
        public int[] NameDupliBodys
        {
            get { return ndbBody; }
            set { ndbBody = value; }
        }
        /// <summary>不正な参照の剛体</summary>
        private int[] nrbBody;
        /// <summary>
        /// Body indices whose Bone is neither -1 nor accepted by IsInRange.
        /// </summary>
        public int[] NullRefferBoneBodys
        {
            get { return nrbBody; }
            set { nrbBody = value; }
        }

        /// <summary>名前が空の連結</summary>
        private int[] nej;
        public int[] NameEmptyJoints
        {
            get { return nej; }
            set { nej = value; }
        }
        /// <summary>重複名の連結</summary>
        private int[] ndj;
        public int[] NameDupliJoints
        {
            get { return ndj; }
            set { ndj = value; }
        }
        /// <summary>不正な剛体参照(A)の連結</summary>
        private int[] nrjA;
        public int[] NullRefferBodyAJoints
        {
            get { return nrjA; }
            set { nrjA = value; }
        }
        /// <summary>不正な剛体参照(B)の連結</summary>
        private int[] nrjB;
        public int[] NullRefferBodyBJoints
        {
            get { return nrjB; }
            set { nrjB = value; }
        }


        /// <summary>
        /// 解析情報を初期化する
        /// </summary>
        public PmxAnalyzeData(Pmx pmx)
        {
            // With a null model, Update returns at once and all results stay at their defaults
            // (false, 0 and null arrays).
            this.Update(pmx);
        }


        /// <summary>
        /// 解析情報を更新する
        /// </summary>
        public void Update(Pmx pmx = null)
        {
            // A null argument keeps the previously analysed model, so calling Update() re-runs the
            // checks after that model was edited in place.
            if (pmx != null)
                this.AnalyzePmx = pmx;
            // Without any model nothing is touched, and earlier results, if any, remain.
            if (AnalyzePmx == null) return;


            var mp = AnalyzePmx;

            // Only 0 to 4 extra UV channels are accepted: a count of 5 or -1 sets the flag, and 4
            // does not.
            this.BadUVACount = mp.Header.ElementFormat.UVACount < 0 || 4 < mp.Header.ElementFormat.UVACount;
            this.ModelNameEmpty = System.String.IsNullOrEmpty(mp.ModelInfo.ModelName);
            this.CommentEmpty = System.String.IsNullOrEmpty(mp.ModelInfo.Comment);
            // Normal validation is delegated to PmdProc; only the size of the returned list is
            // kept.
            this.InvalidNormalCount = PmdProc.CheckInvalidVertexNormal(mp.VertexList).Count;

            // The counters are reset because Update may run again on the same instance; without
            // this, counts would accumulate across calls.
            InvalidWeightCount = 0;
            SDEFEmptyCount = 0;
            for (int i = 0; i < mp.VertexList.Count; i++)
            {
                PmxVertex vx = mp.VertexList[i];
                // Each deform type checks only the weight slots it uses, and every branch counts a
                // vertex at most once. InvalidWeightCount is therefore a count of vertices, not of
                // bad weights.
                switch (vx.Deform)
                {
                    case PmxVertex.DeformType.BDEF1:
                        // BDEF1 relies on the first weight slot only; the vertex is counted when
                        // IsInRange rejects that bone index.
                        if (PmdProc.IsInRange(mp.BoneList, vx.Weight[0].Bone))
                            break;
                        InvalidWeightCount++;
                        break;
                    case PmxVertex.DeformType.BDEF2:
                        // The else-if stops after the first rejected slot, so a vertex with both
                        // bones bad still adds only one.
                        if (!PmdProc.IsInRange(mp.BoneList, vx.Weight[0].Bone))
                            InvalidWeightCount++;
                        else if (!PmdProc.IsInRange(mp.BoneList, vx.Weight[1].Bone))
                            InvalidWeightCount++;
                        break;

                    case PmxVertex.DeformType.BDEF4:
                        // BDEF4 scans every slot of the weight array and breaks at the first
                        // rejected bone, again adding one per vertex.
                        for (int j = 0; j < vx.Weight.Length; j++)
                            if (!PmdProc.IsInRange(mp.BoneList, vx.Weight[j].Bone))
                            {
                                InvalidWeightCount++;
                                break;
                            }
                        break;
                    case PmxVertex.DeformType.SDEF:
                        // SDEF uses the same two-slot bone check as BDEF2, and its zero-vector
                        // test below is independent of it, so one SDEF vertex can add to both
                        // counters.
                        if (!PmdProc.IsInRange(mp.BoneList, vx.Weight[0].Bone))
                            InvalidWeightCount++;
                        else if (!PmdProc.IsInRange(mp.BoneList, vx.Weight[1].Bone))
                            InvalidWeightCount++;
                        // Counted as empty only when C0, R0 and R1 are all the zero vector; a
                        // single non-zero component in any of them avoids the count.
                        if (vx.C0 == Vector3.Zero &&
                            vx.R0 == Vector3.Zero &&
                            vx.R1 == Vector3.Zero)
                            SDEFEmptyCount++;
                        break;
                }
            }

            // Vertices no face uses, and faces judged bad or duplicated, are all found by PmdProc
            // helpers; only the lengths of the returned arrays are stored.
            this.OutFaceVertexCount = PmdProc.GetOutFaceVertex(mp).Length;
            this.BadFaceCount = PmdProc.GetBadFaceIndices(this.AnalyzePmx, null).Length;
            this.DupliFaceCount = PmdProc.GetDuplicateFaceIndices(this.AnalyzePmx, null).Length;

            BadRefFaceCount = 0;
            // Each FaceList entry is tested against VertexList, so BadRefFaceCount counts the
            // entries that IsInRange rejects.
            for (int i = 0; i < mp.FaceList.Count; i++)
                if (!PmdProc.IsInRange(mp.VertexList, mp.FaceList[i]))
                    BadRefFaceCount++;



            // Per-material results are gathered in lists and turned into arrays after the loop.
            // emptyNames and dupliNames are later cleared and reused for bones, morphs, nodes,
            // bodies and joints.
            List<int> emptyNames = new List<int>();
            List<int> noFaceMaterials = new List<int>();
            List<int> noTexMaterials = new List<int>();
            List<int> noSphereMaterials = new List<int>();
            List<int> noToonMaterials = new List<int>();
            List<int> noSphereModeMaterials = new List<int>();

            this.MaterialSumFaceCount = 0;


            // The name table holds one index per name, so every material whose name maps to a
            // different index is flagged as a duplicate. With three materials named alike, two are
            // listed.
            List<int> dupliNames = new List<int>();
            // <名前, index>
            Dictionary<string, int> nameTable = PmdProc.ListToTable(mp.MaterialList, ix => mp.MaterialList[ix].Name);
            // Resource paths from materials are resolved against the model file's folder (none
            // for a model with no file). A backslash is appended so a plain concatenation with a
            // relative name forms a full path; a rooted texture name is not treated specially here.
            string dir = (System.String.IsNullOrEmpty(mp.FilePath) ? "" : System.IO.Path.GetDirectoryName(mp.FilePath)) + @"\";
            for (int i = 0; i < mp.MaterialList.Count; i++)
            {
                PmxMaterial mt = mp.MaterialList[i];
                // Every material adds to the sum, including those with a zero or negative
                // FaceCount.
                this.MaterialSumFaceCount += mt.FaceCount;

                if (System.String.IsNullOrEmpty(mt.Name))
                    emptyNames.Add(i);
                if (nameTable.ContainsKey(mt.Name) && nameTable[mt.Name] != i)
                    dupliNames.Add(i);
                // A FaceCount of 0 or below marks the material as having no faces.
                if (mt.FaceCount <= 0)
                    noFaceMaterials.Add(i);

                // ファイル存在チェック
                if (!System.String.IsNullOrEmpty(mt.Tex) && !System.IO.File.Exists(dir + mt.Tex))
                    noTexMaterials.Add(i);
                // A sphere name triggers two independent checks: a missing file, and a sphere mode
                // of None. One material can land in both lists, while an empty sphere name skips
                // both. As with the texture above, the file is looked up as dir plus the stored
                // name.
                if (!System.String.IsNullOrEmpty(mt.Sphere))
                {
                    if (!System.IO.File.Exists(dir + mt.Sphere))
                        noSphereMaterials.Add(i);
                    if (mt.SphereMode == PmxMaterial.SphereModeType.None)
                        noSphereModeMaterials.Add(i);
                }
                // Toon names recognised by PMDSystemToon.IsSystemToon are not looked up on disk,
                // so only other non-empty names can be reported missing.
                if (!System.String.IsNullOrEmpty(mt.Toon)
                    && !PMDSystemToon.IsSystemToon(mt.Toon)
                    && !System.IO.File.Exists(dir+mt.Toon))
                    noToonMaterials.Add(i);

            }
            this.NameEmptyMaterials = emptyNames.ToArray();
            this.NameDupliMaterials = dupliNames.ToArray();
            this.NonFaceMaterials = noFaceMaterials.ToArray();
            this.NonExistTexMaterials = noTexMaterials.ToArray();
            this.NonExistSphereTexMaterials = noSphereMaterials.ToArray();
            this.NonExistToonTexMaterials = noToonMaterials.ToArray();
            this.NoneSphereModeMaterials = noSphereModeMaterials.ToArray();
            // Any mismatch counts, in either direction. Materials summing to 150 set the flag
            // against a FaceList of 149, and also against one of 151.
            this.InvalidMaterialSumFace = this.MaterialSumFaceCount != mp.FaceList.Count;


            // Bone checks start here. The material arrays were already copied out with ToArray, so
            // clearing the shared lists does not affect those results.
            List<int> illegalOrderBones = new List<int>();
            List<int> nullIKLinkBones = new List<int>();
            List<int> nullParentBones = new List<int>();
            List<int> nullToBones = new List<int>();
            List<int> nullAppendParentBones = new List<int>();
            List<int> nullIKTargetBones = new List<int>();
            emptyNames.Clear();
            dupliNames.Clear();
            // <名前, index>
            nameTable = PmdProc.ListToTable(mp.BoneList, ix => mp.BoneList[ix].Name);
            for (int i = 0; i < mp.BoneList.Count; i++)
            {
                PmxBone bn = mp.BoneList[i];
                if (System.String.IsNullOrEmpty(bn.Name))
                    emptyNames.Add(i);
                if (nameTable.ContainsKey(bn.Name) && nameTable[bn.Name] != i)
                    dupliNames.Add(i);

                // A parent of -1 means no parent and is skipped. An index that IsInRange rejects,
                // or a bone naming itself as parent, counts as a broken parent. Otherwise the
                // parent is compared with the child for evaluation order.
                if (bn.Parent != -1)
                    if (!PmdProc.IsInRange(mp.BoneList, bn.Parent) || bn.Parent == i)
                        nullParentBones.Add(i);
                    else
                    {
                        PmxBone pbn = mp.BoneList[bn.Parent];
                        // A parent after physics with a child before physics is wrong; the reverse
                        // is not flagged. When both are on the same side of physics, a parent with
                        // a higher Level is wrong, and at equal Level a parent with a larger index
                        // is wrong. Example: bone 3 with parent 7, both at Level 0 and neither
                        // after physics, is listed because 7 > 3.
                        bool pimAf = pbn.GetFlag(PmxBone.BoneFlags.AfterPhysics);
                        bool imAf = bn.GetFlag(PmxBone.BoneFlags.AfterPhysics);
                        // 物理実行順序に関する不整合
                        if (pimAf && !imAf) // 親骨が物理後操作、自ぶんは物理前操作
                            illegalOrderBones.Add(i);
                        else if (pimAf == imAf) // 同じ物理変形した骨
                            if (pbn.Level > bn.Level) // 階層の若い骨が親にある
                                illegalOrderBones.Add(i);
                            else if (pbn.Level == bn.Level)
                                if (bn.Parent > i) // 先に操作される骨が親にある
                                    illegalOrderBones.Add(i);
                    }

                // The tip bone is checked only when the ToBone flag is set and the index is not
                // -1.
                if (bn.GetFlag(PmxBone.BoneFlags.ToBone) && bn.To_Bone != -1)
                    if (!PmdProc.IsInRange(mp.BoneList, bn.To_Bone))
                        nullToBones.Add(i);

                // Either append flag triggers this check. Unlike the parent and tip checks,
                // AppendParent gets no -1 exemption.
                if (bn.GetFlag(PmxBone.BoneFlags.AppendRotation) || bn.GetFlag(PmxBone.BoneFlags.AppendTranslation))
                    if (!PmdProc.IsInRange(mp.BoneList, bn.AppendParent))
                        nullAppendParentBones.Add(i);

                // IK bones without IK data are skipped. The target and the links are checked
                // separately, and the link loop stops at the first rejected link, so each bone is
                // listed at most once.
                if (bn.GetFlag(PmxBone.BoneFlags.IK) && bn.IK != null)
                {
                    if (!PmdProc.IsInRange(mp.BoneList, bn.IK.Target))
                        nullIKTargetBones.Add(i);

                    for (int j = 0; j < bn.IK.LinkList.Count; j++)
                        if (!PmdProc.IsInRange(mp.BoneList, bn.IK.LinkList[j].Bone))
                        {
                            nullIKLinkBones.Add(i);
                            break;
                        }
                }
            }
            // True only for an empty bone list.
            this.ZeroBone = mp.BoneList.Count == 0;
            this.NameEmptyBones = emptyNames.ToArray();
            // This result comes from PmdProc.GetIllegalBoneReffer rather than from the loop above.
            this.IllegalRefferBones = PmdProc.GetIllegalBoneReffer(mp.BoneList).ToArray();
            this.NameDupliBones = dupliNames.ToArray();
            this.IllegalOrderBones = illegalOrderBones.ToArray();
            this.NullParentBones = nullParentBones.ToArray();
            this.NullToBones = nullToBones.ToArray();
            this.NullAppendParentBones = nullAppendParentBones.ToArray();
            this.NullIKTargetBones = nullIKTargetBones.ToArray();
            this.NullIKLinkBones = nullIKLinkBones.ToArray();



            // Morph checks reuse the cleared name lists. nullRefs is also reused later for bodies
            // and joints.
            emptyNames.Clear();
            dupliNames.Clear();
            List<int> nullRefs = new List<int>();
            // <名前, index>
            nameTable = PmdProc.ListToTable(mp.MorphList, ix => mp.MorphList[ix].Name);
            for (int i = 0; i < mp.MorphList.Count; i++)
            {
                PmxMorph mr = mp.MorphList[i];
                if (System.String.IsNullOrEmpty(mr.Name))
                    emptyNames.Add(i);
                if (nameTable.ContainsKey(mr.Name) && nameTable[mr.Name] != i)
                    dupliNames.Add(i);

                for (int j = 0; j < mr.OffsetList.Count; j++)
                {
                    int rid = mr.OffsetList[j].BaseIndex;

                    // Each offset is checked against the list that matches the morph's kind:
                    // vertex and UV morphs against vertices, bone morphs against bones, material
                    // morphs against materials, and group morphs against morphs. Offsets of any
                    // other kind of morph are not checked. The first rejected offset lists the
                    // morph and ends its loop, so each morph appears at most once.
                    if (mr.IsVertex || mr.IsUV)
                    {
                        if (!PmdProc.IsInRange(mp.VertexList, rid))
                        {
                            nullRefs.Add(i);
                            break;
                        }
                    }
                    else if (mr.IsBone)
                    {
                        if (!PmdProc.IsInRange(mp.BoneList, rid))
                        {
                            nullRefs.Add(i);
                            break;
                        }
                    }
                    else if (mr.IsMaterial)
                    {
                        // This skip must come before the range test; otherwise such offsets would
                        // mark the morph as broken.
                        if (rid == -1) // 自分情報としてrid=-1を使用している
                            continue;

                        if (!PmdProc.IsInRange(mp.MaterialList, rid))
                        {
                            nullRefs.Add(i);
                            break;
                        }
                    }
                    else if (mr.IsGroup)
                    {
                        if (!PmdProc.IsInRange(mp.MorphList, rid))
                        {
                            nullRefs.Add(i);
                            break;
                        }
                    }
                }
            }
            this.NameEmptyMorphs = emptyNames.ToArray();
            this.IllegalRefferMorphs = nullRefs.ToArray();
            this.NameDupliMorphs = dupliNames.ToArray();



            // Display-node checks. boutTable and moutTable record the first node listing each bone
            // or morph index, and they drive both the duplicate checks and the unregistered checks
            // after the loop.
            emptyNames.Clear();
            List<int> unregisterBones = new List<int>();
            List<int> dupliNodeBones = new List<int>();
            List<int> dupliNodeMorphs = new List<int>();
            List<int> unregisterMorphs = new List<int>();
            List<int> nullRefNodeBones = new List<int>();
            List<int> nullRefNodeMorphs = new List<int>();

            // <IX, NodeIndex> BOUT=0
            Dictionary<int, int> boutTable = new Dictionary<int, int>();
            // <MX, NodeIndex> BOUT=1
            Dictionary<int, int> moutTable = new Dictionary<int, int>();

            dupliNames.Clear();
            // <名前, index>
            nameTable = PmdProc.ListToTable(mp.NodeList, ix => mp.NodeList[ix].Name);
            for (int i = 0; i < mp.NodeList.Count; i++)
            {
                PmxNode nd = mp.NodeList[i];

                if (System.String.IsNullOrEmpty(nd.Name))
                    emptyNames.Add(i);
                if (nameTable.ContainsKey(nd.Name) && nameTable[nd.Name] != i)
                    dupliNames.Add(i);


                // 骨・表情 重複表示のチェック
                for (int j = 0; j < nd.ElementList.Count; j++)
                {
                    PmxNode.NodeElement el = nd.ElementList[j];
                    // The first else pairs with the inner ContainsKey test and the second with the
                    // bone test. A repeat listing, whether in the same node or a later one, adds
                    // the element index to the duplicate list.
                    if (el.ElementType == PmxNode.ElementType.Bone)
                        if (!boutTable.ContainsKey(el.Index))
                            boutTable.Add(el.Index, i);
                        else
                            dupliNodeBones.Add(el.Index);

                    else if (el.ElementType == PmxNode.ElementType.Morph)
                        if (!moutTable.ContainsKey(el.Index))
                            moutTable.Add(el.Index, i);
                        else
                            dupliNodeMorphs.Add(el.Index);
                }

                // 存在しない骨 or 表情参照チェック
                for (int j = 0; j < nd.ElementList.Count; j++)
                {
                    PmxNode.NodeElement el = nd.ElementList[j];

                    // A second pass tests the same elements against BoneList and MorphList. The
                    // break at the first rejected element ends the pass for that node. A node
                    // whose bad bone comes first is therefore not checked for bad morphs after it.
                    if (el.ElementType == PmxNode.ElementType.Bone)
                    {
                        if (!PmdProc.IsInRange(mp.BoneList, el.Index))
                        {
                            nullRefNodeBones.Add(i);
                            break;
                        }
                    }
                    else if (el.ElementType == PmxNode.ElementType.Morph)
                    {
                        if (!PmdProc.IsInRange(mp.MorphList, el.Index))
                        {
                            nullRefNodeMorphs.Add(i);
                            break;
                        }
                    }
                }
            }

            // 登録されていない可視骨のチェック
            for (int i = 0; i < mp.BoneList.Count; i++)
                if (mp.BoneList[i].GetFlag( PmxBone.BoneFlags.Visible) )
                    if (!boutTable.ContainsKey(i))
                        unregisterBones.Add(i);

            // 登録されていない表情のチェック
            for (int i = 0; i < mp.MorphList.Count; i++)
                if (!moutTable.ContainsKey(i))
                    unregisterMorphs.Add(i);


            // Unregistered bones are only those with the Visible flag that no node lists. Every
            // morph that no node lists is unregistered, whatever its flags. The tables may also
            // hold out-of-range keys, which never match a real bone or morph.
            this.NameEmptyNodes = emptyNames.ToArray();
            this.NameDupliNodes = dupliNames.ToArray();
            this.UnregisterNodeBones = unregisterBones.ToArray();
            this.UnregisterNodeMorphs = unregisterMorphs.ToArray();
            this.DupliRegisterNodeBones = dupliNodeBones.ToArray();
            this.DupliRegisterNodeMorphs = dupliNodeMorphs.ToArray();
            this.NullRefferNodeBones = nullRefNodeBones.ToArray();
            this.NullRefferNodeMorphs = nullRefNodeMorphs.ToArray();


            // システム枠のチェック
            this.IllegalSystemNode = false;
            // Both system nodes must exist; a missing root or expression node sets
            // IllegalSystemNode.
            if (mp.RootNode == null || mp.ExpNode == null)
                this.IllegalSystemNode = true;

            this.ContainBoneExpNode = false;
            // Any element of the expression node that is not a morph sets ContainBoneExpNode, and
            // the scan stops at the first one found.
            if (mp.ExpNode != null)
                for (int i = 0; i < mp.ExpNode.ElementList.Count; i++)
                    if (mp.ExpNode.ElementList[i].ElementType != PmxNode.ElementType.Morph)
                    {
                        this.ContainBoneExpNode = true;
                        break;
                    }





            // Rigid body checks reuse the cleared lists, with a separate name table built from
            // BodyList.
            emptyNames.Clear();
            nullRefs.Clear();

            dupliNames.Clear();
            // <名前, index>
            Dictionary<string, int> nameTable3 = PmdProc.ListToTable(mp.BodyList, ix => mp.BodyList[ix].Name);

            for (int i = 0; i < mp.BodyList.Count; i++)
            {
                PmxBody body = mp.BodyList[i];

                if (System.String.IsNullOrEmpty(body.Name))
                    emptyNames.Add(i);
                if (nameTable3.ContainsKey(body.Name) && nameTable3[body.Name] != i)
                    dupliNames.Add(i);

                // A Bone of -1 means the body is not tied to a bone and is skipped; other indices
                // that IsInRange rejects are listed.
                if (body.Bone != -1)
                    if (!PmdProc.IsInRange(mp.BoneList, body.Bone))
                        nullRefs.Add(i);
            }
            this.NameEmptyBodys = emptyNames.ToArray();
            this.NameDupliBodys = dupliNames.ToArray();
            this.NullRefferBoneBodys = nullRefs.ToArray();





            // Joint checks. BodyA failures reuse nullRefs and BodyB failures go into their own
            // list, so a joint with both bodies broken appears in both arrays. Neither side gets a
            // -1 exemption.
            emptyNames.Clear();
            nullRefs.Clear();
            List<int> nullBodyBJoints = new List<int>();

            dupliNames.Clear();
            // <名前, index>
            Dictionary<string, int> nameTable4 = PmdProc.ListToTable(mp.JointList, ix => mp.JointList[ix].Name);
            for (int i = 0; i < mp.JointList.Count; i++)
            {
                PmxJoint jt = mp.JointList[i];
                if (System.String.IsNullOrEmpty(jt.Name))
                    emptyNames.Add(i);
                if (nameTable4.ContainsKey(jt.Name) && nameTable4[jt.Name] != i)
                    dupliNames.Add(i);

                if (!PmdProc.IsInRange(mp.BodyList, jt.BodyA))
                    nullRefs.Add(i);
                if (!PmdProc.IsInRange(mp.BodyList, jt.BodyB))
                    nullBodyBJoints.Add(i);
            }
            this.NameEmptyJoints = emptyNames.ToArray();
            this.NameDupliJoints = dupliNames.ToArray();
            this.NullRefferBodyAJoints = nullRefs.ToArray();
            this.NullRefferBodyBJoints = nullBodyBJoints.ToArray();

        }

    }

}
