/*
 * Edits a PMX model held in a Pmx object: it splits and joins morphs, scales and mirrors the
 * model, merges two models, finds mirror bones, detects parent cycles among bones, makes unused
 * default names, checks and repairs vertex normals, and finds vertices that no face uses. Most
 * methods change the model or list they are given. CreateMirrorModel and JoinPmxModel instead
 * return a new Pmx built from the source. CreateMirrorName is shared by the mirror model and the
 * mirror-bone lookups. GetMirrorBoneIndex tries a name match first and falls back to a
 * nearest-position search. The index list from CheckInvalidVertexNormal is the input
 * RepairInvalidVertexNormal expects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PEPlugin;
using PEPlugin.SDX;
using SlimDX;

namespace PMDEditor
{
    public static partial class PmdProc
    {
        /// <summary>
        /// 指定した頂点モーフから、特定頂点以外を新規に作成したモーフへと移動させる
        /// </summary>
        /// <param name="pmx"></param>
        /// <param name="ix">対象となる頂点モーフのインデックス</param>
        /// <param name="vertexIndex">新規に作成されるモーフに格納される頂点</param>
        /// <returns>成否を返す戻り値</returns>
        public static bool SplitMorphFromVertex(Pmx pmx, int ix, int[] vertexIndex)
        {
            // An out-of-range index returns false before anything in the model is touched.
            if (ix < 0 || ix >= pmx.MorphList.Count) return false;
            List<PmxMorph> ml = pmx.MorphList;
            PmxMorph m = ml[ix];
            // Only vertex and UV morphs are accepted, because the loop below splits offsets by the
            // vertex index they carry.
            if (!m.IsVertex && !m.IsUV) return false;

            // 対象以外を格納するモーフ
            PmxMorph m1 = new PmxMorph(m, false);
            // m1 and m2 take m's settings through the copy constructor. Clear makes sure each
            // starts with no offsets, whatever the constructor copied.
            m1.OffsetList.Clear();
            // 対象を格納するモーフ
            PmxMorph m2 = new PmxMorph(m, false);
            m2.OffsetList.Clear();

            int cnt = vertexIndex.Length;
            // The dictionary serves as a set of the requested vertices. The ContainsKey check
            // skips duplicate entries in vertexIndex, because Add would throw on them. The stored
            // position is never read.
            Dictionary<int, int> dicVertex = new Dictionary<int, int>(cnt);
            int i, vindex;
            for (i = 0; i < cnt; i++)
            {
                vindex = vertexIndex[i];
                if (!dicVertex.ContainsKey(vindex)) dicVertex.Add(vindex, i);
            }

            cnt = m.OffsetList.Count;
            int idx;
            PmxBaseMorph vo;
            for (idx = 0; idx < cnt; idx++)
            {
                // Vertex and UV offsets alike are copied, split by their vertex index.
                vo = m.OffsetList[idx];
                // Offsets for requested vertices go to m2 and all others go to m1. Clones are
                // added rather than the original entries of m.
                if (dicVertex.ContainsKey(vo.Index)) m2.OffsetList.Add(vo.Clone());
                else m1.OffsetList.Add(vo.Clone());
            }
            // If none of m's offsets touch the requested vertices, the method returns false and
            // the list is left unchanged. m1 may be empty and is still inserted when m2 is not.
            if (m2.OffsetList.Count <= 0) return false;
            // m2 is inserted before m1 at the same slot, so m1 ends up first. For ix=3 the list
            // goes m@3,m2@4, then m@3,m1@4,m2@5, and after RemoveAt it is m1@3,m2@4. That is a net
            // gain of one entry, at ix+1.
            ml.Insert(ix + 1, m2);
            ml.Insert(ix + 1, m1);
            ml.RemoveAt(ix);
            // Reports the single morph added at ix+1, which is the net effect of the two inserts
            // and one removal above.
            MorphIndexAdjust.AutoAdjustMorphIndex(pmx, MorphEditType.Add, ix + 1);

            /* 枠をモーフの2/3へ分離して増やした時はちゃんと分ける(練習もかねて) */
            int mstg;
            PmxNode nd = FindMorphNode(pmx, ix, out mstg);
            // nd.ElementList[mstg] is used as the frame entry of the morph now at ix (m1). A copy
            // of it pointing at ix+1 (m2) is inserted right after it, so m2 is listed next to m1
            // in the same frame.
            if (nd != null && mstg >= 0)
            {
                PmxNode.NodeElement n = nd.ElementList[mstg];
                PmxNode.NodeElement ne = new PmxNode.NodeElement(n);
                ne.Index = ix + 1;

                nd.ElementList.Insert(mstg + 1, ne);
            }

            return true;
        }

        /// <summary>
        /// Tells whether two vertex morphs move any vertex in common. It builds a set of the first
        /// morph's vertex indices and scans the second morph, stopping at the first hit. Both
        /// morphs must hold PmxVertexMorph offsets, or the as-cast yields null and the Index read
        /// throws. The first morph's offsets must name distinct vertices, because Dictionary.Add
        /// throws on a repeated key.
        /// </summary>
        public static bool ContainsSameSkinVertex(List<PmxMorph> morphList, int index1, int index2)
        {
            bool ret = false;
            PmxMorph m1 = morphList[index1];
            PmxMorph m2 = morphList[index2];
            int cnt = m1.OffsetList.Count;
            Dictionary<int, int> vset = new Dictionary<int, int>(cnt);
            for (int i = 0; i < cnt; i++) vset.Add((m1.OffsetList[i] as PmxVertexMorph).Index, 0);
            cnt = m2.OffsetList.Count;
            for (int i = 0; i < cnt; i++)
            {
                if (vset.ContainsKey((m2.OffsetList[i] as PmxVertexMorph).Index))
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// 指定したモーフ群を結合する
        /// 結合モーフが同じ要素を持っている場合は加算を行う
        /// </summary>
        /// <param name="pmx"></param>
        /// <param name="ix">結合元となるモーフ、インデックスが存在しない場合は０をもどす</param>
        /// <param name="add">加算を行うかのオプション()</param>
        /// <returns>結合された個数を返す</returns>
        public static int JoinMorph(Pmx pmx, int[] ix, bool add = true)
        {
            // An empty index array joins nothing and returns 0.
            if (ix.Length <= 0) return 0;

            // リストのコピー
            List<int> sorted = new List<int>(ix);
            // Sorting a copy makes the lowest index the base morph and leaves the caller's array
            // in its own order.
            sorted.Sort();
            ix = sorted.ToArray();

            PmxMorph m = null;
            int baseIx = ix[0];
            // If the lowest index is out of range, nothing is joined, even if other indices are
            // valid.
            if (IsInRange(pmx.MorphList, baseIx)) m = pmx.MorphList[baseIx];
            else return 0;

            PmxMorph.OffsetKind kind = m.Kind;
            // sorted is reused to hold the morphs that will be merged into the base. Out-of-range
            // indices and morphs of a different Kind are dropped silently. For {7,2,5} where 5 is
            // of another kind, the base is 2 and sorted becomes [7].
            sorted.Clear();
            for (int i = 1; i < ix.Length; i++)
            {
                if (IsInRange(pmx.MorphList, ix[i]))
                {
                    PmxMorph m2 = pmx.MorphList[ix[i]];
                    if (m2.Kind == kind) sorted.Add(ix[i]);
                }
            }
            // With no compatible morph left, the method returns 0 and the model is unchanged.
            if (sorted.Count <= 0) return 0;

            // d maps each target index already in the base morph to the position of its offset in
            // m.OffsetList. A repeated target can then be found without a scan, and new targets
            // are recorded as they are appended.
            Dictionary<int, int> d = ListToTable(m.OffsetList, (x) => { return m.OffsetList[x].BaseIndex; });
            // Every branch follows the same rule. A target the base already has is combined only
            // when add is true, and a new target's offset object is appended and recorded in d, so
            // later morphs combine into it. Example: the base holds vertex 5 at (1,0,0) and the
            // other holds vertex 5 at (0,2,0) and vertex 9 at (0,0,1). The base ends with vertex 5
            // at (1,2,0), and vertex 9 is appended.
            if (m.IsVertex)
            {
                for (int i = 0; i < sorted.Count; i++)
                {
                    PmxMorph mo = pmx.MorphList[sorted[i]];
                    for (int j = 0; j < mo.OffsetList.Count; j++)
                    {
                        PmxVertexMorph bo = mo.OffsetList[j] as PmxVertexMorph;
                        if (d.ContainsKey(bo.Index))
                        {
                            // The appended offsets are the same objects as in the source morph,
                            // not copies. That source morph is removed from the list further down.
                            if (add) (m.OffsetList[d[bo.Index]] as PmxVertexMorph).Offset += bo.Offset;
                        }
                        else
                        {
                            d.Add(bo.Index, m.OffsetList.Count);
                            m.OffsetList.Add(bo);
                        }
                    }
                }
            }
            else if (m.IsUV)
            {
                for (int i = 0; i < sorted.Count; i++)
                {
                    PmxMorph mo = pmx.MorphList[sorted[i]];
                    for (int j = 0; j < mo.OffsetList.Count; j++)
                    {
                        PmxUVMorph bo = mo.OffsetList[j] as PmxUVMorph;
                        if (d.ContainsKey(bo.Index))
                        {
                            if (add) (m.OffsetList[d[bo.Index]] as PmxUVMorph).Offset += bo.Offset;
                        }
                        else
                        {
                            d.Add(bo.Index, m.OffsetList.Count);
                            m.OffsetList.Add(bo);
                        }
                    }
                }
            }
            else if (m.IsBone)
            {
                for (int i = 0; i < sorted.Count; i++)
                {
                    PmxMorph mo = pmx.MorphList[sorted[i]];
                    for (int j = 0; j < mo.OffsetList.Count; j++)
                    {
                        PmxBoneMorph bo = mo.OffsetList[j] as PmxBoneMorph;
                        if (d.ContainsKey(bo.Index))
                        {
                            // Translations add up. Rotations are combined by multiplication with
                            // the existing value on the left.
                            if (add)
                            {
                                (m.OffsetList[d[bo.Index]] as PmxBoneMorph).Translation += bo.Translation;
                                (m.OffsetList[d[bo.Index]] as PmxBoneMorph).Rotaion *= bo.Rotaion;
                            }
                        }
                        else
                        {
                            d.Add(bo.Index, m.OffsetList.Count);
                            m.OffsetList.Add(bo);
                        }
                    }
                }
            }
            else if (m.IsMaterial)
            {
                for (int i = 0; i < sorted.Count; i++)
                {
                    PmxMorph mo = pmx.MorphList[sorted[i]];
                    for (int j = 0; j < mo.OffsetList.Count; j++)
                    {
                        PmxMaterialMorph mm = mo.OffsetList[j] as PmxMaterialMorph;
                        if (d.ContainsKey(mm.Index))
                        {
                            // With add false, a material that is already present keeps the base's
                            // offset untouched.
                            if (!add) continue;
                            // The incoming offset's Op decides how it folds into the existing
                            // entry. Operations other than Mul and Add leave the entry as it is.
                            switch (mm.Op)
                            {
                                case PmxMaterialMorph.OpType.Mul:
                                    (m.OffsetList[d[mm.Index]] as PmxMaterialMorph).Data.Mul(mm.Data);
                                    break;
                                case PmxMaterialMorph.OpType.Add:
                                    (m.OffsetList[d[mm.Index]] as PmxMaterialMorph).Data.Add(mm.Data);
                                    break;
                                default: break;
                            }
                        }
                        else
                        {
                            d.Add(mm.Index, m.OffsetList.Count);
                            m.OffsetList.Add(mm);
                        }
                    }
                }
            }
            else if (m.IsGroup)
            {
                for (int i = 0; i < sorted.Count; i++)
                {
                    PmxMorph mo = pmx.MorphList[sorted[i]];
                    for (int j = 0; j < mo.OffsetList.Count; j++)
                    {
                        PmxGroupMorph bo = mo.OffsetList[j] as PmxGroupMorph;
                        if (d.ContainsKey(bo.Index))
                        {
                            // Group morphs that share a target morph have their ratios summed.
                            if (add) (m.OffsetList[d[bo.Index]] as PmxGroupMorph).Ratio += bo.Ratio;
                        }
                        else
                        {
                            d.Add(bo.Index, m.OffsetList.Count);
                            m.OffsetList.Add(bo);
                        }
                    }
                }
            }

            // Removing by stored index from a list shifts every later entry. The loop below
            // therefore relies on the order SortIndexForRemove gives, so that one removal does not
            // move an index still waiting to be removed.
            ix = SortIndexForRemove(sorted.ToArray());
            // The base index is never removed, and an index beyond the current list length is
            // skipped.
            pmx.EditWithRefIndex((x) =>
            {
                List<PmxMorph> l = x.MorphList;
                for (int i = 0; i < ix.Length; i++)
                {
                    if (ix[i] != baseIx && ix[i] < l.Count) l.RemoveAt(ix[i]);
                }
            }, PmxObjectIndexManager.ObjectType.Morph);
            // The cleanup treats a morph frame element with a negative index as a reference to a
            // removed morph and drops it.
            for (int i = 0; i < pmx.NodeList.Count; i++)
            {
                PmxNode n = pmx.NodeList[i];
                // Walking each frame backwards keeps RemoveAt from skipping the element that
                // slides into the freed slot.
                for (int j = n.ElementList.Count - 1; j >= 0; j--)
                {
                    if (n.ElementList[j].ElementType == PmxNode.ElementType.Morph && n.ElementList[j].Index < 0)
                        n.ElementList.RemoveAt(j);
                }
            }

            // Returns the number of morphs merged into the base, not counting the base itself. In
            // the {7,2,5} example this is 1.
            return sorted.Count;
        }
        #region モデルの倍率変更
        /// <summary>
        /// Scales the whole model geometry by separate factors per axis. Positions, vertex-morph
        /// offsets, bone-morph translations, body sizes and joint move limits are all multiplied by
        /// ss.
        /// </summary>
        public static void ChangeModelSize(Pmx pmx, float sx, float sy, float sz)
        {
            V3 ss = new V3(sx, sy, sz);
            for (int i = 0; i < pmx.VertexList.Count; i++)
            {
                PmxVertex v = pmx.VertexList[i];
                v.Position = (Vector3)((V3)v.Position * ss);
            }
            for (int i = 0; i < pmx.MaterialList.Count; i++)
            {
                // Edge size is a single value, so it takes only the X factor. With a non-uniform
                // scale, edges follow the X axis.
                pmx.MaterialList[i].EdgeSize *= sx;
            }
            for (int i = 0; i < pmx.BoneList.Count; i++)
            {
                PmxBone b = pmx.BoneList[i];
                b.Position = (Vector3)((V3)b.Position * ss);
                b.To_Offset = (Vector3)((V3)b.To_Offset * ss);
            }
            for (int i = 0; i < pmx.MorphList.Count; i++)
            {
                PmxMorph m = pmx.MorphList[i];
                for (int j = 0; j < m.OffsetList.Count; j++)
                {
                    // Only vertex offsets and bone translations have a length to scale. Rotations
                    // and the UV, material and group morphs are left as they are.
                    switch (m.Kind)
                    {
                        case PmxMorph.OffsetKind.Vertex:
                            PmxVertexMorph vm = m.OffsetList[j] as PmxVertexMorph;
                            vm.Offset = (Vector3)((V3)vm.Offset * ss);
                            break;
                        case PmxMorph.OffsetKind.Bone:
                            PmxBoneMorph bm = m.OffsetList[j] as PmxBoneMorph;
                            bm.Translation = (Vector3)((V3)bm.Translation * ss);
                            break;
                        default: break;
                    }
                }
            }
            // Body rotation is not changed, only its position and size.
            for (int i = 0; i < pmx.BodyList.Count; i++)
            {
                PmxBody m = pmx.BodyList[i];
                m.Position = (Vector3)((V3)m.Position * ss);
                m.BoxSize = (Vector3)((V3)m.BoxSize * ss);
            }
            // Joint angle limits are left alone because scaling does not change angles. Only
            // position and move limits change.
            for (int i = 0; i < pmx.JointList.Count; i++)
            {
                PmxJoint j = pmx.JointList[i];
                j.Position = (Vector3)((V3)j.Position * ss);
                j.Limit_MoveLow = (Vector3)((V3)j.Limit_MoveLow * ss);
                j.Limit_MoveHigh = (Vector3)((V3)j.Limit_MoveHigh * ss);
            }
        }

        /// <summary>
        /// Uniform scaling, the same factor on all three axes.
        /// </summary>
        public static void ChangeModelSize(Pmx pmx, float scale)
        {
            ChangeModelSize(pmx, scale, scale, scale);
        }
        #endregion

        public static Pmx CreateMirrorModel(Pmx pmx)
        {
            // The model is mirrored across the plane X=0. List indices are not remapped: every
            // bone, body and joint keeps its place, and only its name is swapped by
            // CreateMirrorName.
            Pmx m = new Pmx(pmx);
            for (int i = 0; i < m.VertexList.Count; i++)
            {
                m.VertexList[i].Position.X = -m.VertexList[i].Position.X;
                m.VertexList[i].Normal.X = -m.VertexList[i].Normal.X;
            }
            // Negating X reverses the winding of every triangle, so the second and third indices
            // are swapped. For example, (a,b,c) becomes (a,c,b). The loop steps by 3 and expects a
            // face-list length that is a multiple of 3.
            for (int i = 0; i < m.FaceList.Count; i += 3)
            {
                int wk = m.FaceList[i + 1];
                m.FaceList[i + 1] = m.FaceList[i + 2];
                m.FaceList[i + 2] = wk;
            }
            for (int i = 0; i < m.BoneList.Count; i++)
            {
                PmxBone b = m.BoneList[i];
                b.Position.X = -b.Position.X;
                b.To_Offset.X = -b.To_Offset.X;
                // With addNonLR false, names without a left or right marker stay unchanged.
                b.Name = CreateMirrorName(b.Name, false);
                if (b.IK != null)
                {
                    // A rotation about Y or Z changes sign in the mirror, so those limits are
                    // negated. Low and high are also swapped to keep low below high. For example,
                    // Low.Y=-10 and High.Y=30 become Low.Y=-30 and High.Y=10. X limits are kept.
                    for (int j = 0; j < b.IK.LinkList.Count; j++)
                    {
                        PmxIK.IKLink link = b.IK.LinkList[j];
                        float yw = link.High.Y;
                        float zw = link.High.Z;
                        float yl = link.Low.Y;
                        float zl = link.Low.Z;
                        link.High.Y = -yl;
                        link.High.Z = -zl;
                        link.Low.Y = -yw;
                        link.Low.Z = -zw;
                    }
                }
            }
            // Vertex and bone morphs are adjusted. Material, UV and group morphs carry nothing
            // that the mirror changes here.
            for (int i = 0; i < m.MorphList.Count; i++)
            {
                PmxMorph mo = m.MorphList[i];
                if (mo.Kind == PmxMorph.OffsetKind.Vertex)
                {
                    for (int j = 0; j < mo.OffsetList.Count; j++)
                    {
                        PmxVertexMorph vm = mo.OffsetList[j] as PmxVertexMorph;
                        vm.Offset.X = -vm.Offset.X;
                    }
                }
                else if (mo.Kind == PmxMorph.OffsetKind.Bone)
                {
                    for (int j = 0; j < mo.OffsetList.Count; j++)
                    {
                        PmxBoneMorph bm = mo.OffsetList[j] as PmxBoneMorph;
                        // Only the X part of the translation moves sideways and is negated.
                        bm.Translation.X = -bm.Translation.X;
                        // As for the bodies, rotation about Y and Z changes sign.
                        bm.Rotaion.Y = -bm.Rotaion.Y;
                        bm.Rotaion.Z = -bm.Rotaion.Z;
                    }
                }
            }
            // Bodies get the same treatment as bones: X position negated, Y and Z rotation
            // negated, and the name mirrored.
            for (int i = 0; i < m.BodyList.Count; i++)
            {
                PmxBody b = m.BodyList[i];
                b.Position.X = -b.Position.X;
                b.Rotation.Y = -b.Rotation.Y;
                b.Rotation.Z = -b.Rotation.Z;
                b.Name = CreateMirrorName(b.Name, false);
            }
            for (int i = 0; i < m.JointList.Count; i++)
            {
                PmxJoint j = m.JointList[i];
                j.Position.X = -j.Position.X;
                j.Rotation.Y = -j.Rotation.Y;
                j.Rotation.Z = -j.Rotation.Z;

                // The X move range is negated and its ends swapped so low stays below high. Low -1
                // and high 2 become low -2 and high 1.
                float mlx = j.Limit_MoveLow.X;
                float mhx = j.Limit_MoveHigh.X;
                j.Limit_MoveLow.X = -mhx;
                j.Limit_MoveHigh.X = -mlx;

                // The Y and Z angle limits use the same negate-and-swap as the IK links. X angle
                // limits are kept.
                float las = j.Limit_AngleLow.Y;
                float lbs = j.Limit_AngleLow.Z;
                float has = j.Limit_AngleHigh.Y;
                float hbs = j.Limit_AngleHigh.Z;
                j.Limit_AngleLow.Y = -has;
                j.Limit_AngleLow.Z = -hbs;
                j.Limit_AngleHigh.Y = -las;
                j.Limit_AngleHigh.Z = -lbs;

                // Joint names are mirrored the same way as bones and bodies. Morph and material
                // names are not touched by this method.
                j.Name = CreateMirrorName(j.Name, false);
            }
            return m;
        }

        #region ボーン関連のサブ
        /// <summary>
        /// 指定したボーンから伸びているボーンインデックスのリストを取得する
        /// </summary>
        /// <param name="boneList"></param>
        /// <param name="index"></param>
        /// <param name="childList"></param>
        public static void GetChildBoneList(List<PmxBone> boneList, int index, List<int> childList)
        {
            // Collects every descendant of index, depth first, by scanning the whole list at each
            // level for bones whose Parent matches. The caller passes the list that results are
            // added to, and it may already hold entries.
            int cnt = boneList.Count;
            for (int i = 0; i < cnt; i++)
            {
                // The Contains check means a bone is visited only once, so a parent cycle ends
                // instead of recursing forever. index itself is added only if it lies on such a
                // cycle.
                if (boneList[i].Parent == index && !childList.Contains(i))
                {
                    childList.Add(i);
                    GetChildBoneList(boneList, i, childList);
                }
            }
        }

        /// <summary>
        /// 指定したボーンのミラー座標にあるボーンを探し配置先の補正を行う
        /// </summary> 
        /// <param name="boneList"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static int SetBoneValue_MirrorPosition(List<PmxBone> boneList, int index)
        {
            // A negative result means no bone carries the mirrored name, and nothing is changed.
            int ix = GetMirrorBoneFromName(boneList, index);
            if (ix < 0) return ix;

            // Vector3 is a struct, so this copies the source position. Negating X then changes
            // only the mirror bone.
            boneList[ix].Position = boneList[index].Position;
            boneList[ix].Position.X = -boneList[ix].Position.X;

            return ix;
        }

        /// <summary>
        /// ボーンリストの各ボーンの位置から、ミラーボーンになりそうなものを報告する。見つからない場合は負の値
        /// </summary>
        /// <param name="boneList"></param>
        /// <param name="range"></param>
        /// <returns></returns>
        public static int[] GetMirrorBoneIndex(List<PmxBone> boneList, float range)
        {
            // For each bone, gives the index of its mirror bone, or -1 if none is found. The
            // mapping need not be symmetric, because each bone searches on its own.
            int[] ret = new int[boneList.Count];
            for (int i = 0; i < boneList.Count; i++)
            {
                ret[i] = -1;
                ret[i] = GetMirrorBoneFromName(boneList, i);
                // When no bone carries the mirrored name, the fallback is the bone nearest the
                // position reflected in X, within range. For example, a bone at (1.5,10,0) is
                // reflected to (-1.5,10,0). A bone at (-1.4,10,0) lies 0.1 away and matches if
                // range is 0.5.
                if (ret[i] < 0)
                {
                    Vector3 v = boneList[i].Position;
                    v.X = -v.X;
                    ret[i] = GetNearBone(boneList, v, i, range);
                }
            }
            return ret;
        }

        /// <summary>
        /// ミラーになると考えられるボーンをボーン名規則から検索し返す。見つからない場合は負の値
        /// </summary>
        /// <param name="boneList"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static int GetMirrorBoneFromName(List<PmxBone> boneList, int index)
        {
            int ix = -1;
            PmxBone b = boneList[index];
            // A name with no left or right marker comes back unchanged, so it matches only another
            // bone with the identical name. An empty name matches another empty-named bone.
            string wk = CreateMirrorName(b.Name, false);
            int cnt = boneList.Count;
            for (int i = 0; i < cnt; i++)
            {
                // The bone itself is skipped, and the first match in list order wins.
                if (i != index && boneList[i].Name == wk)
                {
                    ix = i;
                    break;
                }
            }
            return ix;
        }

        /// <summary>
        /// ボーンの座標と反転した座標から最も近いボーンを割り出す。見つけられない場合は負の値
        /// </summary>
        /// <param name="boneList"></param>
        /// <param name="pos"></param>
        /// <param name="exIndex"></param>
        /// <returns></returns>
        public static int GetNearBone(List<PmxBone> boneList, Vector3 pos, int exIndex)
        {
            // Finds the bone nearest pos, other than exIndex, with no distance limit. It returns
            // -1 only when no other bone exists.
            int cnt = boneList.Count;
            float minrange = float.MaxValue;
            int ret = -1;
            for (int i = 0; i < cnt; i++)
            {
                if (i == exIndex) continue;

                Vector3 v = boneList[i].Position;
                // locは必ず実数で返す
                float dx = v.X - pos.X;
                float dy = v.Y - pos.Y;
                float dz = v.Z - pos.Z;
                float loc = dx * dx + dy * dy + dz * dz;
                // Squared distances are compared, which gives the same order as true distances
                // without a square root. Strict less-than means a tie keeps the earlier bone.
                if (loc < minrange)
                {
                    ret = i;
                    minrange = loc;
                }
            }
            return ret;
        }
        /// <summary>
        /// Same search as above, but a bone only counts if it lies strictly closer than maxRange.
        /// </summary>
        public static int GetNearBone(List<PmxBone> boneList, Vector3 pos, int exIndex, float maxRange)
        {
            int ret = -1;
            float minrange = float.MaxValue;
            // The limit is squared to match the squared distances. maxRange 0.5 gives 0.25, so a
            // bone 0.4 away (0.16) is accepted. A negative maxRange acts like its absolute value.
            float minr = maxRange * maxRange;
            for (int i = 0; i < boneList.Count; i++)
            {
                if (i == exIndex) continue;

                Vector3 v = boneList[i].Position;
                // locは必ず実数で返す
                float dx = v.X - pos.X;
                float dy = v.Y - pos.Y;
                float dz = v.Z - pos.Z;
                float loc = dx * dx + dy * dy + dz * dz;
                if (loc < minr && loc < minrange)
                {
                    ret = i;
                    minrange = loc;
                }
            }
            return ret;
        }
        #endregion

        /// <summary>
        /// Swaps a left or right marker (左 and 右) at the start of the name, or failing that at its
        /// end. Only one character is changed, and the first character takes priority. "左腕" becomes
        /// "右腕", and "足首左" becomes "足首右".
        /// </summary>
        public static string CreateMirrorName(string name, bool addNonLR = true)
        {
            // A null or empty name returns an empty string, not null.
            string ret = "";
            if (!string.IsNullOrEmpty(name))
            {
                char[] wk = name.ToCharArray();
                if (wk[0] == '左') wk[0] = '右';
                else if (wk[0] == '右') wk[0] = '左';
                else if (wk[wk.Length - 1] == '左') wk[wk.Length - 1] = '右';
                else if (wk[wk.Length - 1] == '右') wk[wk.Length - 1] = '左';
                else
                {
                    // A name with no marker at either end gets "M-" in front when addNonLR is
                    // true, and is otherwise returned as given.
                    if (addNonLR) return "M-" + name;
                    return name;
                }
                ret = new string(wk);
            }
            return ret;
        }

        #region 不正ボーン参照チェック
        /// <summary>
        /// ボーンリストの不正参照判定を行う
        /// </summary>
        /// <param name="boneList"></param>
        /// <returns></returns>
        public static bool CheckIllegalBoneReffer(List<PmxBone> boneList)
        {
            // Returns true if any bone's parent chain leads back to that bone. For example, bone 0
            // with parent 1 and bone 1 with parent 0 gives true when the walk starts at bone 0.
            int cnt = boneList.Count;
            for (int i = 0; i < cnt; i++)
            {
                PmxBone b = boneList[i];
                int ptr = 0;
                while (true)
                {
                    int pix = b.Parent;
                    // A bone that is its own parent is caught on the first step.
                    if (pix == i) return true;
                    // A negative or out-of-range parent, such as the root's -1, ends the chain
                    // normally.
                    if (pix < 0 || cnt <= pix) break;
                    else b = boneList[pix];
                    ptr++;
                    // The step cap stops walks trapped in a cycle that does not pass through bone
                    // i. Such a walk would never meet pix == i.
                    if (ptr > cnt) break;
                }
            }
            return false;
        }

        /// <summary>
        /// 不正参照元のインデックスを返す
        /// </summary>
        /// <param name="boneList"></param>
        /// <returns></returns>
        public static List<int> GetIllegalBoneReffer(List<PmxBone> boneList)
        {
            // Lists bones whose parent chain returns to themselves, reporting a cycle once instead
            // of once per member.
            int cnt = boneList.Count;
            List<int> list = new List<int>(cnt);
            // unlist is a set of the bones already reported.
            Dictionary<int, int> unlist = new Dictionary<int, int>(cnt);
            int ptr = 0;
            for (int i = 0; i < cnt; i++)
            {
                PmxBone b = boneList[i];
                ptr = 0;
                while (true)
                {
                    int pix = b.Parent;
                    // A walk stops on reaching a reported bone, so later members of the same cycle
                    // are not listed. With 0 and 1 parenting each other, bone 0 is listed, and the
                    // walk from bone 1 stops at parent 0.
                    if (unlist.ContainsKey(pix) || unlist.ContainsKey(i)) break;

                    if (pix == i)
                    {
                        if (unlist.ContainsKey(i)) break;
                        list.Add(i);
                        unlist.Add(i, 0);
                        break;
                    }
                    if (pix < 0 || cnt <= pix) break;
                    b = boneList[pix];
                    ptr++;
                    // 階層数を超えるのにターゲットにならない情況はありそうにないのでこうしておく
                    if (ptr > cnt) break;
                }
            }
            return list;
        }
        #endregion

        #region 新しいリストアイテム用の名前を作る
        /// <summary>
        /// Builds a set of existing non-empty names and returns "新規ボーン" followed by the smallest
        /// positive number that is not taken. If "新規ボーン1" and "新規ボーン2" exist, the result is
        /// "新規ボーン3". If only 2 exists, it is 1.
        /// </summary>
        public static string GetNewBoneName(List<PmxBone> boneList)
        {
            int cnt = boneList.Count;
            Dictionary<string, int> tbl = new Dictionary<string, int>(cnt);
            for (int i = 0; i < cnt; i++)
            {
                string wk = boneList[i].Name;
                // Repeated names are skipped, because Add would throw on them. A null name makes
                // ContainsKey throw, so names must not be null.
                if (wk != "" && !tbl.ContainsKey(wk)) tbl.Add(wk, i);
            }
            string basename = "新規ボーン";
            int idx = 1;
            string name = "";
            while (true)
            {
                name = basename + idx.ToString();
                if (!tbl.ContainsKey(name)) break;
                idx++;
            }
            return name;
        }
        /// <summary>
        /// Same numbering search as for bones, using "新規材質" over the material names.
        /// </summary>
        public static string GetNewMaterialName(List<PmxMaterial> materialList)
        {
            int cnt = materialList.Count;
            Dictionary<string, int> tbl = new Dictionary<string, int>(cnt);
            for (int i = 0; i < cnt; i++)
            {
                string wk = materialList[i].Name;
                if (wk != "" && !tbl.ContainsKey(wk)) tbl.Add(wk, i);
            }
            string basename = "新規材質";
            int idx = 1;
            string name = "";
            while (true)
            {
                name = basename + idx.ToString();
                if (!tbl.ContainsKey(name)) break;
                idx++;
            }
            return name;
        }
        /// <summary>
        /// Same numbering search, using "新規モーフ" over the morph names.
        /// </summary>
        public static string GetNewMorphName(List<PmxMorph> morphList)
        {
            int cnt = morphList.Count;
            Dictionary<string, int> tbl = new Dictionary<string, int>(cnt);
            for (int i = 0; i < cnt; i++)
            {
                string wk = morphList[i].Name;
                if (wk != "" && !tbl.ContainsKey(wk)) tbl.Add(wk, i);
            }
            string basename = "新規モーフ";
            int idx = 1;
            string name = "";
            while (true)
            {
                name = basename + idx.ToString();
                if (!tbl.ContainsKey(name)) break;
                idx++;
            }
            return name;
        }
        /// <summary>
        /// Same numbering search, using "新規剛体" over the body names.
        /// </summary>
        public static string GetNewBodyName(List<PmxBody> bodyList)
        {
            int cnt = bodyList.Count;
            Dictionary<string, int> tbl = new Dictionary<string, int>(cnt);
            for (int i = 0; i < cnt; i++)
            {
                string wk = bodyList[i].Name;
                if (wk != "" && !tbl.ContainsKey(wk)) tbl.Add(wk, i);
            }
            string basename = "新規剛体";
            int idx = 1;
            string name = "";
            while (true)
            {
                name = basename + idx.ToString();
                if (!tbl.ContainsKey(name)) break;
                idx++;
            }
            return name;
        }
        /// <summary>
        /// Same numbering search, using "新規Joint" over the joint names.
        /// </summary>
        public static string GetNewJointName(List<PmxJoint> jointList)
        {
            int cnt = jointList.Count;
            Dictionary<string, int> tbl = new Dictionary<string, int>(cnt);
            for (int i = 0; i < cnt; i++)
            {
                string wk = jointList[i].Name;
                if (wk != "" && !tbl.ContainsKey(wk)) tbl.Add(wk, i);
            }
            string basename = "新規Joint";
            int idx = 1;
            string name = "";
            while (true)
            {
                name = basename + idx.ToString();
                if (!tbl.ContainsKey(name)) break;
                idx++;
            }
            return name;
        }

        #endregion

        /// <summary>
        /// (1)モデルデータに別のモデルデータを結合する(2)リスト系データ内で同名記載があった場合は後者を消す
        /// </summary>
        /// <param name="src"></param>
        /// <param name="join"></param>
        /// <returns></returns>
        public static Pmx JoinPmxModel(Pmx src, Pmx join)
        {
            // The result starts from a Pmx built from src. The counts are read before anything is
            // appended, so they serve as the offsets added to every index that join's items carry.
            Pmx m = new Pmx(src);
            // Example: with bx=50, a join bone whose parent is 3 gets parent 53. Negative indices
            // mean "none" and are kept as they are throughout.
            int vx = m.VertexList.Count;
            int bx = m.BoneList.Count;
            int mx = m.MaterialList.Count;
            int rx = m.MorphList.Count;
            int jx = m.BodyList.Count;
            int loopcnt;
            loopcnt = join.VertexList.Count;
            m.VertexList.Capacity = m.VertexList.Count + loopcnt;
            for (int i = 0; i < loopcnt; i++)
            {
                // Each vertex is copied, and its weight bone indices are shifted past src's bones.
                PmxVertex v = new PmxVertex(join.VertexList[i]);
                for (int j = 0; j < v.Weight.Length; j++)
                    if (v.Weight[j].Bone >= 0) v.Weight[j].Bone += bx;
                m.VertexList.Add(v);
            }
            loopcnt = join.FaceList.Count;
            m.FaceList.Capacity = m.FaceList.Count + loopcnt;
            // Face entries are vertex indices, so they shift by src's vertex count.
            for (int i = 0; i < loopcnt; i++) m.FaceList.Add(join.FaceList[i] + vx);
            loopcnt = join.MaterialList.Count;
            m.MaterialList.Capacity = m.MaterialList.Count + loopcnt;
            // Materials are copied without any index being adjusted here.
            for (int i = 0; i < loopcnt; i++) m.MaterialList.Add(new PmxMaterial(join.MaterialList[i], false));
            loopcnt = join.BoneList.Count;
            m.BoneList.Capacity = m.BoneList.Count + loopcnt;
            for (int i = 0; i < loopcnt; i++)
            {
                PmxBone b = new PmxBone(join.BoneList[i], false);
                // Parent, tail bone, append parent, IK target and IK links all shift by the same
                // bone offset.
                if (b.Parent >= 0) b.Parent += bx;
                if (b.To_Bone >= 0) b.To_Bone += bx;
                if (b.AppendParent >= 0) b.AppendParent += bx;
                if (b.IK.Target >= 0) b.IK.Target += bx;
                for (int j = 0; j < b.IK.LinkList.Count; j++)
                    if (b.IK.LinkList[j].Bone >= 0) b.IK.LinkList[j].Bone += bx;
                m.BoneList.Add(b);
            }
            loopcnt = join.MorphList.Count;
            m.MorphList.Capacity = m.MorphList.Count + loopcnt;
            if (loopcnt > 0)
            {
                // Morphs are cloned and then shifted by the list their offsets point into. Group
                // morphs shift by the morph count, vertex and UV morphs by the vertex count, bone
                // morphs by the bone count, and material morphs by the material count.
                List<PmxMorph> cp = CloneList(join.MorphList);
                for (int i = 0; i < cp.Count; i++)
                {
                    for (int j = 0; j < cp[i].OffsetList.Count; j++)
                    {
                        if (cp[i].OffsetList[j].BaseIndex >= 0)
                        {
                            switch (cp[i].Kind)
                            {
                                case PmxMorph.OffsetKind.Group:
                                    (cp[i].OffsetList[j] as PmxGroupMorph).Index += rx;
                                    break;
                                case PmxMorph.OffsetKind.Vertex:
                                    (cp[i].OffsetList[j] as PmxVertexMorph).Index += vx;
                                    break;
                                case PmxMorph.OffsetKind.Bone:
                                    (cp[i].OffsetList[j] as PmxBoneMorph).Index += bx;
                                    break;
                                case PmxMorph.OffsetKind.Material:
                                    (cp[i].OffsetList[j] as PmxMaterialMorph).Index += mx;
                                    break;
                                case PmxMorph.OffsetKind.UV:
                                case PmxMorph.OffsetKind.UVA1:
                                case PmxMorph.OffsetKind.UVA2:
                                case PmxMorph.OffsetKind.UVA3:
                                case PmxMorph.OffsetKind.UVA4:
                                    (cp[i].OffsetList[j] as PmxUVMorph).Index += vx;
                                    break;
                                default: break;
                            }
                        }
                    }
                }
                m.MorphList.AddRange(cp);
            }
            // nodetbl maps each display frame name in the result to the first frame with that
            // name.
            Dictionary<string, int> nodetbl = new Dictionary<string, int>(loopcnt);
            for (int i = 0; i < m.NodeList.Count; i++)
            {
                string na = m.NodeList[i].Name;
                if (!nodetbl.ContainsKey(na)) nodetbl.Add(na, i);
            }
            for (int i = 0; i < join.NodeList.Count; i++)
            {
                // Each frame is copied with its elements, so join's frames are left as they are.
                PmxNode n = new PmxNode(join.NodeList[i], false);
                for (int j = 0; j < n.ElementList.Count; j++)
                {
                    PmxNode.NodeElement e = n.ElementList[j];
                    if (e.Index >= 0)
                    {
                        if (e.ElementType == PmxNode.ElementType.Bone) e.Index += bx;
                        else if (e.ElementType == PmxNode.ElementType.Morph) e.Index += rx;
                    }
                }
                // A join frame whose name already exists has its shifted elements appended to that
                // frame. Any other join frame is added as a new frame.
                if (nodetbl.ContainsKey(n.Name))
                {
                    int ix = nodetbl[n.Name];
                    for (int j = 0; j < n.ElementList.Count; j++) m.NodeList[ix].ElementList.Add(n.ElementList[j]);
                }
                else m.NodeList.Add(n);
            }
            // Bodies are copied, and their bone reference shifts by src's bone count.
            loopcnt = join.BodyList.Count;
            m.BodyList.Capacity = m.BodyList.Count + loopcnt;
            for (int i = 0; i < loopcnt; i++)
            {
                PmxBody pb = new PmxBody(join.BodyList[i], false);
                if (pb.Bone >= 0) pb.Bone += bx;
                m.BodyList.Add(pb);
            }
            loopcnt = join.JointList.Count;
            m.JointList.Capacity = m.JointList.Count + loopcnt;
            for (int i = 0; i < loopcnt; i++)
            {
                PmxJoint pj = new PmxJoint(join.JointList[i], false);
                // jx is src's body count, so joint body references land on the appended join
                // bodies.
                if (pj.BodyA >= 0) pj.BodyA += jx;
                if (pj.BodyB >= 0) pj.BodyB += jx;
                m.JointList.Add(pj);
            }
            return m;
        }

        /// <summary>
        /// Returns the indices of vertices whose normal is zero, infinite or NaN, or whose checks
        /// threw. For the remaining vertices, if the normal's length is more than 0.1 away from 1,
        /// Normalize is called on it and the vertex is not reported. A normal of (0,0,2) has length
        /// 2 and delta 1, so it is normalized. A normal of (0,0,1.05) is left alone.
        /// </summary>
        public static List<int> CheckInvalidVertexNormal(List<PmxVertex> vertexList)
        {
            int cnt = vertexList.Count;
            List<int> ret = new List<int>(cnt);
            for (int i = 0; i < cnt; i++)
            {
                try
                {
                    float nx = vertexList[i].Normal.X;
                    float ny = vertexList[i].Normal.Y;
                    float nz = vertexList[i].Normal.Z;

                    // A zero vector has no direction to normalize to, so it is reported rather
                    // than normalized.
                    if (nx == 0 && ny == 0 && nz == 0)
                    {
                        ret.Add(i);
                        continue;
                    }
                    if (float.IsInfinity(nx) || float.IsInfinity(ny) || float.IsInfinity(nz))
                    {
                        ret.Add(i);
                        continue;
                    }
                    if (float.IsNaN(nx) || float.IsNaN(ny) || float.IsNaN(nz))
                    {
                        ret.Add(i);
                        continue;
                    }
                    if (float.IsNegativeInfinity(nx) || float.IsNegativeInfinity(ny) || float.IsNegativeInfinity(nz))
                    {
                        ret.Add(i);
                        continue;
                    }
                    if (float.IsPositiveInfinity(nx) || float.IsPositiveInfinity(ny) || float.IsPositiveInfinity(nz))
                    {
                        ret.Add(i);
                        continue;
                    }
                    try
                    {
                        double k = Math.Sqrt(nx * nx + ny * ny + nz * nz);
                        double delta = Math.Abs(k - 1);
                        if (delta > 0.1) vertexList[i].Normal.Normalize(); // 単位ベクトルでなければ正規化
                    }
                    catch
                    {
                        ret.Add(i);
                        continue;
                    }
                }
                catch
                {
                    ret.Add(i);
                }
            }
            // The list was sized for every vertex. Trimming drops that spare capacity.
            ret.TrimExcess();
            return ret;
        }
        /// <summary>
        /// Replaces the normal of each listed vertex with the direction of the summed cross
        /// products of the triangles that use it. The face list must have a length that is a
        /// multiple of 3.
        /// </summary>
        public static void RepairInvalidVertexNormal(Pmx pmx, List<int> indexList)
        {
            int cnt = indexList.Count;
            int count = pmx.FaceList.Count;
            // fa maps each face-list position to its triangle number. Positions 0, 1 and 2 map to
            // 0, positions 3, 4 and 5 map to 1, and so on.
            int[] fa = new int[count];
            int ptr = 0;
            for (int i = 0; i < count; i += 3)
            {
                fa[i] = ptr;
                fa[i + 1] = ptr;
                fa[i + 2] = ptr;
                ptr++;
            }
            List<int> fl = pmx.FaceList;
            for (int i = 0; i < cnt; i++)
            {
                int ix = indexList[i];
                List<int> target = new List<int>(count);
                int loopcnt;
                // The whole face list is scanned for each listed vertex, so each triangle that
                // contains it adds one entry.
                for (loopcnt = 0; loopcnt < count; loopcnt++) if (fl[loopcnt] == ix) target.Add(fa[loopcnt]);
                Vector3 nrm = new Vector3(0.0f, 0.0f, 0.0f);
                int fcnt = target.Count;
                for (int j = 0; j < fcnt; j++)
                {
                    int fix = target[j] * 3;
                    PmxVertex vo = pmx.VertexList[fl[fix]];
                    PmxVertex v1 = pmx.VertexList[fl[fix + 1]];
                    PmxVertex v2 = pmx.VertexList[fl[fix + 2]];
                    // The cross product is not normalized, so larger triangles weigh more in the
                    // sum. The order Cross(v2-v0, v1-v0) sets which side the normal points to.
                    Vector3 v1v0 = v2.Position - vo.Position;
                    Vector3 v1v2 = v1.Position - vo.Position;
                    Vector3 np = Vector3.Cross(v1v0, v1v2);
                    nrm += np;
                }
                // If the vertex is in no triangle, or the products cancel out, the normal becomes
                // (0,1,0) instead of a zero vector.
                if (nrm.X == 0 && nrm.Y == 0 && nrm.Z == 0) nrm = new Vector3(0.0f, 1.0f, 0.0f);
                else nrm.Normalize();
                pmx.VertexList[ix].Normal = nrm;
            }
        }

        #region 単独頂点検査
        public static int[] GetOutFaceVertex(Pmx pmx)
        {
            // An empty vertex list returns an empty array.
            if (pmx.VertexList.Count <= 0) return new int[0];
            // uniqueTbl is used as a set of the vertex indices that the face list refers to. Every
            // vertex not in it is returned.
            Dictionary<int, int> uniqueTbl = ListToTable(pmx.FaceList);
            List<int> ret = new List<int>();
            for (int i = 0; i < pmx.VertexList.Count; i++) if (!uniqueTbl.ContainsKey(i)) ret.Add(i);
            return ret.ToArray();
        }
        #endregion

    }
}
