/*
 * Converts between the reference-based PEXPmd model and the index-based PEPmd model. ConvertToPmd
 * clones and normalizes the input, then builds object-to-position dictionaries for vertices,
 * bones, expressions, bodies and joints. It then walks each section of the clone and replaces
 * object references with integer indices before adding the item to the new PEPmd. The dictionaries
 * must be filled before any section is converted, because the later sections look indices up in
 * them. The reverse direction and both normalizations are delegated to PEXPmd.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PEPlugin.Pmd
{
    public class PEXPmdConvert
    {
        /// <summary>
        /// PEXPmdをPEPmdへ変換します。
        /// </summary>
        /// <param name="pex"></param>
        /// <returns></returns>
        public static PEPmd ConvertToPmd(PEXPmd pex)
        {
            var pmd = new PEPmd();
            // The casts below reuse the clone's own objects as the PEPmd items and overwrite their
            // index fields, so the work is done on the result of Clone rather than on pex.
            var clone = (PEXPmd)pex.Clone();
            Normalize(clone);

            // Each dictionary maps an object to its position in the clone's list, and that
            // position is the index written into the PMD data. Dictionary.Add throws if the same
            // object appears twice in one list.
            var vertexDic = new Dictionary<PEXVertex, int>(clone.Vertex.Count);
            var boneDic = new Dictionary<PEXBone, int>(clone.Bone.Count);
            var expressionDic = new Dictionary<PEXExpression, int>(clone.Expression.Count);
            var bodyDic = new Dictionary<PEXBody, int>(clone.Body.Count);
            var jointDic = new Dictionary<PEXJoint, int>(clone.Joint.Count);

            //--　インデックス用Dictionary作成
            int i, j;
            j = clone.Vertex.Count;
            for (i = 0; i < j; i++) vertexDic.Add((PEXVertex)clone.Vertex[i], i);
            j = clone.Bone.Count;
            for (i = 0; i < j; i++) boneDic.Add((PEXBone)clone.Bone[i], i);
            j = clone.Expression.Count;
            for (i = 0; i < j; i++) expressionDic.Add((PEXExpression)clone.Expression[i], i);
            j = clone.Body.Count;
            for (i = 0; i < j; i++) bodyDic.Add((PEXBody)clone.Body[i], i);
            j = clone.Joint.Count;
            for (i = 0; i < j; i++) jointDic.Add((PEXJoint)clone.Joint[i], i);

            //--　ヘッダ
            pmd.Header = clone.Header;
            //--　頂点データ
            j = clone.Vertex.Count;
            ((List<IPEVertex>)pmd.Vertex).Capacity = j;
            // Each vertex object is reused as the PMD vertex. Its bone references become indices,
            // falling back to 0 when the bone is null or not in the clone's bone list.
            for (i = 0; i < j; i++)
            {
                var v = clone.Vertex[i];
                var p = (IPEVertex)(PEVertex)v;
                p.Bone1 = 0;
                PEXBone b = (PEXBone)v.Bone1;
                if (b != null && boneDic.ContainsKey(b)) p.Bone1 = boneDic[b];
                p.Bone2 = 0;
                b = (PEXBone)v.Bone2;
                if (b != null && boneDic.ContainsKey(b)) p.Bone2 = boneDic[b];
                pmd.Vertex.Add(p);
            }
            //--　材質データ
            j = clone.Material.Count;
            ((List<IPEMaterial>)pmd.Material).Capacity = j;
            // Faces are flattened into pmd.Face in material order, three indices per triangle, and
            // each material records how many indices it owns. A material with 4 faces gets
            // FaceVertexCount 12, and its indices follow those of the previous material. A vertex
            // missing from the dictionary is written as index 0.
            for (i = 0; i < j; i++)
            {
                var m = clone.Material[i];
                var pm = (PEMaterial)m;

                int n = m.Faces.Count;
                for (int k = 0; k < n; k++)
                {
                    PEXVertex v1 = (PEXVertex)m.Faces[k].Vertex1;
                    PEXVertex v2 = (PEXVertex)m.Faces[k].Vertex2;
                    PEXVertex v3 = (PEXVertex)m.Faces[k].Vertex3;

                    int i1 = 0, i2 = 0, i3 = 0;
                    if (vertexDic.ContainsKey(v1)) i1 = vertexDic[v1];
                    if (vertexDic.ContainsKey(v2)) i2 = vertexDic[v2];
                    if (vertexDic.ContainsKey(v3)) i3 = vertexDic[v3];

                    pmd.Face.Add(i1); pmd.Face.Add(i2); pmd.Face.Add(i3);
                }
                ((IPEMaterial)pm).FaceVertexCount = 3 * n;
                pmd.Material.Add((IPEMaterial)pm);
            }
            //--　ボーンデータ
            j = clone.Bone.Count;
            ((List<IPEBone>)pmd.Bone).Capacity = j;
            for (i = 0; i < j; i++)
            {
                var b = clone.Bone[i];
                IPEBone pxb = (PEBone)b;
                var bp = (PEXBone)b.Parent;
                var btb = (PEXBone)b.To;
                var bip = (PEXBone)b.IKParent;

                // Parent falls back to -1 when unresolved, while To and IKParent fall back to 0.
                pxb.Parent = -1;
                if (bp != null && boneDic.ContainsKey(bp)) pxb.Parent = boneDic[bp];
                pxb.To = 0;
                if (btb != null && boneDic.ContainsKey(btb)) pxb.To = boneDic[btb];
                pxb.IKParent = 0;
                if (bip != null && boneDic.ContainsKey(bip)) pxb.IKParent = boneDic[bip];

                // For bones of kind BoneKind.回転付与 the IKParent slot carries RotationRatio instead,
                // replacing any index resolved just above.
                if (b.Kind == BoneKind.回転付与) pxb.IKParent = b.RotationRatio;

                pmd.Bone.Add(pxb);
            }
            //--　IKデータ
            j = clone.IK.Count;
            ((List<IPEIK>)pmd.IK).Capacity = j;
            for (i = 0; i < j; i++)
            {
                var k = clone.IK[i];
                IPEIK pxk = (PEIK)k;
                var ik = (PEXBone)k.IK;
                pxk.IK = 0;
                if (ik != null && boneDic.ContainsKey(ik)) pxk.IK = boneDic[ik];
                var t = (PEXBone)k.Target;
                pxk.Target = 0;
                if (t != null && boneDic.ContainsKey(t)) pxk.Target = boneDic[t];
                // Links are rebuilt from scratch. A link bone that cannot be resolved is dropped
                // rather than mapped to 0, so pxk.Links can be shorter than k.Links.
                pxk.Links.Clear();
                int cnt = k.Links.Count;
                for (int n = 0; n < cnt; n++)
                {
                    var l = (PEXBone)k.Links[n];
                    if (l != null && boneDic.ContainsKey(l)) pxk.Links.Add(boneDic[l]);
                }

                var pmxk = k as PMDEditor.PmxIK;
                // This compares against the resolved link count, so pxk.Links[n] is only indexed
                // within the links that were kept.
                if (pmxk.LinkList.Count == pxk.Links.Count)
                {
                    // Counts match, so each existing IKLink keeps its other settings and only its
                    // bone index is updated.
                    for (int n = 0; n < pmxk.LinkList.Count; n++) pmxk.LinkList[n].Bone = pxk.Links[n];
                }
                else
                {
                    // Counts differ, so the list is replaced with fresh IKLink objects, one per
                    // kept link, and any per-link settings of the old entries are lost.
                    pmxk.LinkList.Clear();
                    for (int n = 0; n < pxk.Links.Count; n++)
                    {
                        pmxk.LinkList.Add(new PMDEditor.PmxIK.IKLink());
                        pmxk.LinkList[n].Bone = pxk.Links[n];
                    }
                }

                pmd.IK.Add(pxk);
            }
            //--　表情データ
            j = clone.Expression.Count;
            ((List<IPEExpression>)pmd.Expression).Capacity = j;
            for (i = 0; i < j; i++)
            {
                var e = clone.Expression[i];
                IPEExpression pe = (PEExpression)e;
                // Offsets are cleared and re-added with vertex indices; an offset whose vertex
                // cannot be resolved is kept with Index 0.
                pe.Offsets.Clear();
                int n = e.Offsets.Count;
                for (int k = 0; k < n; k++)
                {
                    var eo = e.Offsets[k];
                    var peo = (PEExpressionOffset)eo;
                    peo.Index = 0;

                    var v = (PEXVertex)eo.Vertex;
                    if (v != null && vertexDic.ContainsKey(v)) peo.Index = vertexDic[v];
                    pe.Offsets.Add((IPEExpressionOffset)peo);
                }
                pmd.Expression.Add(pe);
            }
            //--　表示表情データ
            j = clone.FrameExpression.Count;
            // Display entries whose expression is not in the clone's list are skipped, so
            // pmd.FrameExpression may be shorter than the source list.
            for (i = 0; i < j; i++)
            {
                var e = (PEXExpression)clone.FrameExpression[i];
                if (expressionDic.ContainsKey(e)) pmd.FrameExpression.Add(expressionDic[e]);
            }
            //--　表示枠データ
            j = clone.FrameBone.Count;
            ((List<IPEFrameBone>)pmd.FrameBone).Capacity = j;
            for (i = 0; i < j; i++)
            {
                var f = clone.FrameBone[i];
                IPEFrameBone pf = (PEFrameNode)f;
                // Bones in each display frame are re-added as indices, and unresolved bones are
                // dropped.
                pf.Bones.Clear();
                int n = f.Bones.Count;
                for (int k = 0; k < n; k++)
                {
                    var b = (PEXBone)f.Bones[k];
                    if (b != null && boneDic.ContainsKey(b)) pf.Bones.Add(boneDic[b]);
                }
                pmd.FrameBone.Add(pf);
            }
            //--　トゥーン名
            j = Math.Min(clone.ToonName.Length, pmd.ToonName.Length);
            for (i = 0; i < j; i++) pmd.ToonName[i] = clone.ToonName[i];

            //--　剛体データ
            j = clone.Body.Count;
            ((List<IPEBody>)pmd.Body).Capacity = j;
            for (i = 0; i < j; i++)
            {
                var b = clone.Body[i];
                IPEBody pb = (PEBody)b;
                var bone = (PEXBone)b.Bone;
                // A body with no resolvable bone gets Bone -1.
                pb.Bone = -1;
                if (bone != null && boneDic.ContainsKey(bone)) pb.Bone = boneDic[bone];
                pmd.Body.Add(pb);
            }
            //--　ジョイントデータ
            j = clone.Joint.Count;
            ((List<IPEJoint>)pmd.Joint).Capacity = j;
            for (i = 0; i < j; i++)
            {
                var g = clone.Joint[i];
                IPEJoint pg = (PEJoint)g;
                var bodyA = (PEXBody)g.BodyA;
                // Joint ends resolve through bodyDic, and an unresolved end becomes -1.
                pg.BodyA = -1;
                if (bodyA != null && bodyDic.ContainsKey(bodyA)) pg.BodyA = bodyDic[bodyA];
                var bodyB = (PEXBody)g.BodyB;
                pg.BodyB = -1;
                if (bodyB != null && bodyDic.ContainsKey(bodyB)) pg.BodyB = bodyDic[bodyB];
                pmd.Joint.Add(pg);
            }
            return pmd;
        }

        /// <summary>
        /// PEPmdからPEXPmdを作成します。
        /// </summary>
        /// <param name="pe"></param>
        /// <returns></returns>
        public static PEXPmd ConvertFromPmd(PEPmd pe)
        {
            // The conversion is done entirely by the PEXPmd constructor.
            return new PEXPmd(pe);
        }

        /// <summary>
        /// Both normalizers delegate to the PEXPmd static methods of the same name; ConvertToPmd
        /// calls only Normalize.
        /// </summary>
        public static void Normalize(PEXPmd pex)
        {
            PEXPmd.Normalize(pex);
        }

        public static void Normalize2(PEXPmd pex)
        {
            PEXPmd.Normalize2(pex);
        }

    }
}
