/*
 * Editing and picking helpers for a PMX model. They rotate and check triangles, find repeated
 * triangles, delete faces or whole materials, and split faces into a new material. They also merge
 * bones, smooth weights, average normals, create base rigid bodies and joints from bones, and pick
 * triangles with a ray cast from a screen pixel. FaceList is a flat list of vertex indices, three
 * per triangle, and materials are treated as owning consecutive runs of it whose lengths are their
 * FaceCount. Most face functions take and return face-list positions and name a triangle by the
 * position of its first index. Typical chains are GetScreenZRay into GetRayCrossFace,
 * FindSameNameBone into MergeSameNameBones into MergeBone, and NormalizeFaceList before
 * GetDuplicateFaceIndices so that rotated copies of a triangle share one key.
 */
using PEPlugin;
using PEPlugin.Pmx;
using SlimDX;
using SlimDX.Direct3D9;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace PMDEditor
{
    /// <summary>
    /// Defines the <see cref="PmdProc" />
    /// </summary>
    public static partial class PmdProc
    {
        /// <summary>
        /// 位置関係を正規化
        /// </summary>
        /// <param name="pmx">The pmx<see cref="Pmx"/></param>
        public static void NormalizeFaceList(Pmx pmx)
        {
            // Rounds the entry count down to a whole number of triangles: with 7 indices
            // faceLength is 6 and the seventh entry is left over. Only positions below faceLength
            // are rotated afterwards.
            int faceLength = pmx.FaceList.Count / 3 * 3;
            if (faceLength < pmx.FaceList.Count)
            {
                for (int i = 0; i < pmx.FaceList.Count - faceLength; i++)
                {
                    // Each pass removes the entry at the current end of the list, counting back
                    // from the last index by i.
                    int c = pmx.FaceList.Count - 1 - i;
                    pmx.FaceList.RemoveAt(c);
                }
            }

            for (int i = 0; i < faceLength; i += 3)
            {
                int v0 = pmx.FaceList[i];
                int v1 = pmx.FaceList[i + 1];
                int v2 = pmx.FaceList[i + 2];
                // Rotates a triangle so its smallest vertex index comes first while keeping the
                // cyclic order, and with it the winding: (5,2,7) becomes (2,7,5) and (5,7,2)
                // becomes (2,5,7). A triangle that already starts with its smallest index is left
                // as is. After this pass, one triangle written from different starting corners
                // always yields the same triple.
                if (v0 > v1 || v0 > v2)
                {
                    // When v1 <= v2 the minimum is v1, so the rotation starts at v1; otherwise it
                    // starts at v2. On a tie such as (3,1,1) the first of the equal pair is used,
                    // giving (1,1,3).
                    if (v1 <= v2)
                    {
                        pmx.FaceList[i] = v1;
                        pmx.FaceList[i + 1] = v2;
                        pmx.FaceList[i + 2] = v0;
                    }
                    else
                    {
                        pmx.FaceList[i] = v2;
                        pmx.FaceList[i + 1] = v0;
                        pmx.FaceList[i + 2] = v1;
                    }
                }
            }
        }


        /// <summary>
        /// 不正な面の頭のインデックスを返す
        /// </summary>
        /// <param name="pmx">The pmx<see cref="Pmx"/></param>
        /// <param name="selected">The selected<see cref="int[]"/></param>
        /// <returns>The <see cref="int[]"/></returns>
        public static int[] GetBadFaceIndices(Pmx pmx, int[] selected)
        {
            // A null selection stands for the whole face list, every position from 0 to Count-1,
            // so each triangle appears as its three consecutive positions.
            if (selected == null)
            {
                selected = new int[pmx.FaceList.Count];
                for (int i = 0; i < pmx.FaceList.Count; i++)
                {
                    selected[i] = i;
                }
            }

            List<int> lx = new List<int>(pmx.FaceList.Count);

            int vCount = pmx.VertexList.Count;
            // The loop steps by three over the selection, so selected is expected to hold
            // positions in groups of three per triangle. Only the first position of each group is
            // read, and it is snapped to the start of its triangle, so position 7 gives index 6.
            for (int i = 0; i < selected.Length; i += 3)
            {
                int index = selected[i] / 3 * 3;
                int v0 = pmx.FaceList[index];
                int v1 = pmx.FaceList[index + 1];
                int v2 = pmx.FaceList[index + 2];
                // A triangle is reported when any corner refers to a vertex outside
                // 0..VertexList.Count-1, or when two corners share a vertex and leave it with no
                // area. All three face-list positions of such a triangle are returned, in the same
                // form RemoveFaces accepts.
                if ((v0 < 0 || vCount <= v0) ||
                    (v1 < 0 || vCount <= v1) ||
                    (v2 < 0 || vCount <= v2) ||
                    (v0 == v1)
                    || (v0 == v2)
                    || (v1 == v2))
                {
                    lx.Add(index);
                    lx.Add(index + 1);
                    lx.Add(index + 2);
                }
            }
            return lx.ToArray();
        }

        /// <summary>
        /// 重なる面の頭のインデックスを返す
        /// </summary>
        /// <param name="pmx">The pmx<see cref="Pmx"/></param>
        /// <param name="selected">The selected<see cref="int[]"/></param>
        /// <returns>The <see cref="int[]"/></returns>
        public static int[] GetDuplicateFaceIndices(Pmx pmx, int[] selected)
        {
            // Same null convention as GetBadFaceIndices: every face-list position is selected.
            if (selected == null)
            {
                selected = new int[pmx.FaceList.Count];
                for (int i = 0; i < pmx.FaceList.Count; i++)
                {
                    selected[i] = i;
                }
            }
            List<int> lx = new List<int>(pmx.FaceList.Count);

            int vcount = pmx.VertexList.Count;
            Dictionary<string, int> table = new Dictionary<string, int>(selected.Length);
            for (int i = 0; i < selected.Length; i += 3)
            {
                int index = selected[i] / 3 * 3;

                int v0 = pmx.FaceList[index];
                int v1 = pmx.FaceList[index + 1];
                int v2 = pmx.FaceList[index + 2];
                // The key keeps the corner order, so (1,2,3) and (2,3,1) are different keys. Only
                // exact repeats are caught unless NormalizeFaceList has first rotated every
                // triangle to start at its smallest index. Reversed winding such as (1,3,2) always
                // gives a different key.
                string s = v0 + "," + v1 + "," + v2;
                // The first triangle seen with a key stays unreported and every later one with the
                // same key is reported with its three positions, so within the selection one copy
                // of each triangle is left out of the result.
                if (table.ContainsKey(s))
                {
                    lx.Add(index);
                    lx.Add(index + 1);
                    lx.Add(index + 2);
                }
                else
                {
                    table.Add(s, i);
                }
            }
            return lx.ToArray();
        }

        /// <summary>
        /// マテリアルが同じ重なる面の頭のインデックスを返す
        /// </summary>
        /// <param name="pmx">The pmx<see cref="Pmx"/></param>
        /// <param name="selected">The selected<see cref="int[]"/></param>
        /// <returns>The <see cref="int[]"/></returns>
        public static int[] GetDuplicateFaceIndices_SameMaterial(Pmx pmx, int[] selected)
        {
            if (selected == null)
            {
                selected = new int[pmx.FaceList.Count];
                for (int i = 0; i < pmx.FaceList.Count; i++)
                {
                    selected[i] = i;
                }
            }

            List<int> lx = new List<int>(pmx.FaceList.Count);

            int vcount = pmx.VertexList.Count;
            Dictionary<string, int> table = new Dictionary<string, int>(selected.Length);
            // materialMap is read at the triangle's first face-list position to get the material
            // owning it, so it has to be built from this same, unchanged FaceList.
            int[] materialMap = GetFaceMaterialMap(pmx);
            for (int i = 0; i < selected.Length; i += 3)
            {
                int index = selected[i] / 3 * 3;
                int v0 = pmx.FaceList[index];
                int v1 = pmx.FaceList[index + 1];
                int v2 = pmx.FaceList[index + 2];

                // Prefixing the material index makes identical triangles in different materials
                // distinct, so only repeats inside one material are reported. The first-seen-kept
                // rule and the corner-order sensitivity are the same as in
                // GetDuplicateFaceIndices.
                string s = materialMap[index] + "," + v0 + "," + v1 + "," + v2;
                if (table.ContainsKey(s))
                {
                    lx.Add(index);
                    lx.Add(index + 1);
                    lx.Add(index + 2);
                }
                else
                {
                    table.Add(s, i);
                }
            }
            return lx.ToArray();
        }

        /// <summary>
        /// boneListのorderを整理する
        /// </summary>
        /// <param name="boneList">The boneList<see cref="List{PmxBone}"/></param>
        public static void NormalizeBoneListOrder(List<PmxBone> boneList)
        {
            // Walks from the last bone to the first and pulls a parent that sits after its child
            // up to the child's position.
            int bcount = boneList.Count;
            for (int i = bcount - 1; i >= 0; i--)
            {
                int tbone = boneList[i].Parent;
                // A parent index past the end of the list is reset to bone 0, both in the bone and
                // in the local copy tested below. A negative parent never satisfies tbone > i, so
                // root bones cause no move.
                if (tbone > bcount - 1)
                {
                    tbone = 0;
                    boneList[i].Parent = 0;
                }
                // The parent is removed and reinserted at i, so it now comes before the child,
                // which shifts to i + 1. With three bones where bone 1 has parent 2, the bone at
                // position 2 moves to position 1 and the former bone 1 moves to position 2.
                if (tbone > i)
                {
                    PmxBone bone = boneList[tbone];
                    boneList.RemoveAt(tbone);
                    boneList.Insert(i, bone);
                }
            }
        }

        /// <summary>
        /// 指定した材質のパーツを削除する
        /// </summary>
        /// <param name="pmx">The pmx<see cref="Pmx"/></param>
        /// <param name="removeMaterials">The removeMaterials<see cref="int[]"/></param>
        /// <param name="removeMorphCount">The removeMorphCount<see cref="int"/></param>
        public static void RemoveParts(Pmx pmx, int[] removeMaterials, out int removeMorphCount)
        {
            // Removal is planned on the unchanged model first. The removed face positions, the
            // vertices used only by removed faces and an old-to-new vertex index table are all
            // computed in the original numbering before any list is modified.
            int count = removeMaterials.Length;
            bool[] removeVertex = new bool[pmx.VertexList.Count];
            bool[] removeFace = new bool[pmx.FaceList.Count];
            int[] indexAdjust = new int[removeVertex.Length];
            List<int> rList = new List<int>(count);
            for (int i = 0; i < count; i++)
            {
                // GetFaceIndex_Material supplies the face-list positions owned by one material.
                // Positions from all listed materials are merged and sorted ascending so they can
                // later be removed from the highest down.
                List<int> l = GetFaceIndex_Material(pmx.MaterialList, removeMaterials[i]);
                rList.AddRange(l);
            }
            rList.Sort();
            count = rList.Count;
            for (int i = 0; i < count; i++)
            {
                removeFace[rList[i]] = true;
            }

            count = removeFace.Length;
            Dictionary<int, int> keepVertexTable = new Dictionary<int, int>(count);
            // Every vertex referenced by a face that stays is recorded, so a vertex shared between
            // a removed and a kept material survives.
            for (int i = 0; i < count; i++)
            {
                if (!removeFace[i])
                {
                    int vindex = pmx.FaceList[i];
                    if (!keepVertexTable.ContainsKey(vindex))
                    {
                        keepVertexTable.Add(vindex, 0);
                    }
                }
            }

            count = removeFace.Length;
            int rcount = 0;

            // A vertex is marked for removal only when a removed face uses it and no kept face
            // does. Vertices that no face references are never marked.
            for (int i = 0; i < count; i++)
            {
                if (removeFace[i])
                {
                    int vindex = pmx.FaceList[i];
                    if (!keepVertexTable.ContainsKey(vindex))
                    {
                        removeVertex[vindex] = true;
                    }
                }
            }

            count = removeVertex.Length;
            List<int> rVertexIndex = new List<int>(count);
            rcount = 0;
            // indexAdjust maps each old vertex index to its index after removal, or to -1 for a
            // removed vertex. For removeVertex = [false, true, false, true, false] it becomes [0,
            // -1, 1, -1, 2]: each kept vertex moves down by the number of removed vertices before
            // it.
            for (int i = 0; i < count; i++)
            {
                if (removeVertex[i])
                {
                    rVertexIndex.Add(i);
                    indexAdjust[i] = -1;
                }
                else
                {
                    indexAdjust[i] = rcount;
                    rcount++;
                }
            }

            rVertexIndex.Sort();

            count = rVertexIndex.Count;

            // The keys of removeVertexTable are the removed vertex indices; the morph pass uses it
            // for constant-time lookups.
            Dictionary<int, int> removeVertexTable = new Dictionary<int, int>(count);
            for (int i = 0; i < count; i++)
            {
                removeVertexTable.Add(rVertexIndex[i], i);

            }

            // ArrayToTable turns the removed material indices into the lookup table that material
            // morph offsets are checked against.
            Dictionary<int, int> rMaterialTable = ArrayToTable(removeMaterials);

            removeMorphCount = 0;
            int morphCount = pmx.MorphList.Count;
            if (morphCount > 0)
            {
                // 不要な頂点をモーフから削除する
                // 指定材質部のモーフは削除する

                int[] morphAdjust = new int[morphCount];
                rcount = 0;
                for (int i = 0; i < morphCount; i++)
                {
                    PmxMorph morph = pmx.MorphList[i];
                    // Morphs that are not vertex, UV or material morphs, group morphs among them,
                    // keep all their offsets here and take the next new position. Their contents
                    // are remapped later, once every morph's fate is known.
                    if (!morph.IsVertex && !morph.IsUV && !morph.IsMaterial)
                    {
                        morphAdjust[i] = rcount++;
                        continue;
                    }

                    count = morph.OffsetList.Count;
                    // removable is true only for a morph that had no offsets to begin with. Such a
                    // morph is kept even though it is empty, while a morph that loses its last
                    // offset here is dropped.
                    bool removable = count <= 0;
                    // Offsets are walked from the back so that RemoveAt(j) does not shift entries
                    // still to be visited.
                    for (int j = count - 1; j >= 0; j--)
                    {
                        int bix = morph.OffsetList[j].BaseIndex;
                        if (morph.IsVertex || morph.IsUV)
                        {
                            // Vertex and UV offsets on a removed vertex are dropped, and the rest
                            // are rewritten to the new vertex index right away. VertexList is
                            // shrunk further down, and indexAdjust is expressed in the old
                            // numbering.
                            if (removeVertexTable.ContainsKey(bix))
                            {
                                morph.OffsetList.RemoveAt(j);
                            }
                            else
                            {
                                morph.OffsetList[j].BaseIndex = indexAdjust[bix];
                            }
                        }
                        else if (morph.IsMaterial)
                        {
                            // Material morph offsets that target a removed material are dropped.
                            if (rMaterialTable.ContainsKey(bix))
                            {
                                morph.OffsetList.RemoveAt(j);
                            }
                            else
                            {
                                // material のindexは調整しない
                            }
                        }
                    }
                    // morphAdjust gives the new position of each morph that is kept and -1 for one
                    // that is removed. Node elements and group morph offsets are remapped through
                    // it below.
                    if (!removable && morph.OffsetList.Count == 0)
                    {
                        morphAdjust[i] = -1;
                    }
                    else
                    {
                        morphAdjust[i] = rcount++;
                    }
                }

                Dictionary<int, int> removeMorphTable = new Dictionary<int, int>(morphCount);

                // Morphs are removed from the highest index down, so each RemoveAt uses an index
                // that is still valid in the original numbering. removeMorphTable records those
                // original indices for the display-frame pass, and removeMorphCount counts them.
                for (int i = morphCount - 1; i >= 0; i--)
                {
                    if (morphAdjust[i] < 0)
                    {
                        pmx.MorphList.RemoveAt(i);
                        removeMorphTable.Add(i, 0);
                        removeMorphCount++;
                    }
                }


                // グループモーフのmorphのindexを調整する (削除モーフの項目は削除)
                foreach (PmxMorph morph in pmx.MorphList)
                {
                    if (!morph.IsGroup) continue;
                    for (int j = morph.OffsetList.Count - 1; j >= 0; j--)
                    {
                        // Group morph offsets still hold morph indices in the original numbering,
                        // so each is looked up in morphAdjust: an offset whose target was removed
                        // is dropped, and any other is renumbered. A group morph emptied here
                        // stays, because the keep-or-drop decision was already made above.
                        if (morphAdjust[morph.OffsetList[j].BaseIndex] < 0)
                            morph.OffsetList.RemoveAt(j);
                        else
                            morph.OffsetList[j].BaseIndex = morphAdjust[morph.OffsetList[j].BaseIndex];
                    }
                }

                // モーフを消去したグループ枠のmorphのindexを調整する
                for (int i = pmx.NodeList.Count - 1; i >= 0; i--)
                {
                    PmxNode node = pmx.NodeList[i];
                    for (int j = node.ElementList.Count - 1; j >= 0; j--)
                    {
                        PmxNode.NodeElement element = node.ElementList[j];
                        // Only morph entries of the display frames are touched; bone entries stay
                        // as they are, since no bone index changes in this method.
                        if (element.ElementType == PmxNode.ElementType.Morph)
                        {
                            if (removeMorphTable.ContainsKey(element.Index))
                            {
                                // 削除モーフなので項目削除
                                node.ElementList.RemoveAt(j);
                            }
                            else
                            {
                                // 削除していないモーフはインデックス調整
                                element.Index = morphAdjust[element.Index];
                            }
                        }
                    }
                }

            }

            // Vertices are removed from the highest index down; rVertexIndex is ascending, so
            // walking it backwards keeps every pending index valid.
            count = rVertexIndex.Count;
            for (int i = count - 1; i >= 0; i--)
            {
                pmx.VertexList.RemoveAt(rVertexIndex[i]);
            }
            // Face entries are removed the same way, through the ascending positions in rList. The
            // entries that stay close up in their original order.
            count = rList.Count;
            for (int i = count - 1; i >= 0; i--)
            {
                pmx.FaceList.RemoveAt(rList[i]);
            }

            // SortIndexForRemove supplies the order in which the material indices are removed, and
            // the removal runs inside EditWithRefIndex for the Material object type.
            int[] ixd = SortIndexForRemove(removeMaterials);
            pmx.EditWithRefIndex(p =>
            {
                for (int i = 0; i < ixd.Length; i++)
                {
                    pmx.MaterialList.RemoveAt(ixd[i]);
                }
            },PmxObjectIndexManager.ObjectType.Material);

            // Face entries still carry old vertex indices until this pass. Each remaining face
            // uses only vertices recorded in keepVertexTable, so indexAdjust never yields -1 here;
            // in the example above, a face index of 4 becomes 2.
            count = pmx.FaceList.Count;
            for (int i = 0; i < count; i++)
            {
                int ix = pmx.FaceList[i];
                pmx.FaceList[i] = indexAdjust[ix];
            }
        }


        /// <summary>
        /// Faceの頂点indexが同じ触り配下のFaceの部分を取り除いた新しい材質を作る
        /// </summary>
        /// <param name="pmx">The pmx<see cref="Pmx"/></param>
        /// <param name="faces">FaceのIndex</param>
        /// <param name="name">新しく作る材質の名前</param>
        public static void TruncateFaces(Pmx pmx, int[] faces, string name)
        {
            // Fewer than three positions cannot form a triangle, so the method returns without
            // change.
            if (faces.Length < 3) return;


            // materialFaceTable gives, for each face-list position, the index of the material that
            // owns it. It is built before any entry moves.
            int[] materialFaceTable = GetMaterialIndex_FaceTable(pmx);

            // Sorting the positions ascending keeps the copies in their original order and lets
            // the removal loop below go from the highest position down without shifting positions
            // still to be removed.
            List<int> tList = new List<int>(faces);
            tList.Sort();
            faces = tList.ToArray();


            int count = faces.Length;
            int[] materialIndex = new int[count];
            int minmix = int.MaxValue;


            for (int i = 0; i < count; i++)
            {
                materialIndex[i] = materialFaceTable[faces[i]];
                // minmix ends as the lowest material index among the selected positions. The new
                // material copies that material's settings, with the new name and a face count
                // equal to the number of positions taken.
                minmix = Math.Min(minmix, materialIndex[i]);
            }

            // 格納先の材質を新規作成する

            PmxMaterial newMaterial = pmx.MaterialList[minmix].Clone();
            newMaterial.Name = name;
            newMaterial.FaceCount = faces.Length;

            // faceListの入れ替え

            for (int i = 0; i < count; i++)
            {
                // Indices are first appended at the end of FaceList, then the originals are
                // deleted from the highest position down. The copies lie beyond every original, so
                // the deletions shift them down but keep them together at the end, where the new
                // material, added last to MaterialList, takes its faces from.
                int ix = pmx.FaceList[faces[i]];
                pmx.FaceList.Add(ix);
            }
            // 旧材質から削除
            for (int i = count - 1; i >= 0; i--)
            {
                pmx.FaceList.RemoveAt(faces[i]);
            }

            // Each moved entry is taken away from the material that held it, one FaceCount per
            // position, so the old counts plus the new material's count keep the same total as
            // before.
            for (int i = 0; i < count; i++)
            {
                int index = materialIndex[i];
                pmx.MaterialList[index].FaceCount--;
            }

            pmx.MaterialList.Add(newMaterial);
        }


        /// <summary>
        /// 頂点リストから左右対称な頂点のIndexをペアにしたテーブルを作る
        /// </summary>
        /// <param name="vertexList">The vertexList<see cref="List{PmxVertex}"/></param>
        /// <param name="zeroRange">The zeroRange<see cref="float"/></param>
        /// <returns>The <see cref="int[]"/></returns>
        public static int[] GetMirrorVertexIndex(List<PmxVertex> vertexList, float zeroRange)
        {
            // Each vertex is paired with the vertex nearest to its position mirrored across the X
            // = 0 plane, so entry i of the result names the mirror partner of vertex i.
            // FindNearVertex is built once over all positions and then queried for each vertex
            // with zeroRange as the tolerance; a vertex lying on the center plane can be paired
            // with itself.
            int count = vertexList.Count;
            int[] mirrrVertexIndex = new int[count];

            List<Vector3> svList = new List<Vector3>(count);
            for (int i = 0; i < count; i++)
            {
                svList.Add(vertexList[i].Position);
            }
            FindNearVertex fnv = new FindNearVertex(svList);
            for (int i = 0; i < count; i++)
            {
                Vector3 vt = vertexList[i].Position;
                vt.X = -vt.X;
                mirrrVertexIndex[i] = fnv.GetNearIndex(vt, zeroRange);
            }
            return mirrrVertexIndex;
        }


        /// <summary>
        /// 頂点リスト中に指定したboneのindexのweightが何個あるか調べて平均値を求めて平均に頂点が影響度を合わせる
        /// </summary>
        /// <param name="vertexList">The vertexList<see cref="List{PmxVertex}"/></param>
        /// <param name="boneIndex">The boneIndex<see cref="int"/></param>
        /// <param name="cf">平準化の強さ0～1</param>
        public static void WeightSmoothing(List<PmxVertex> vertexList, int boneIndex, float cf)
        {
            // The first pass averages every weight entry that names boneIndex across all vertices;
            // the second pass pulls each vertex's matching entry toward that average.
            float sum = 0f;
            int count = 0;
            int vcount = vertexList.Count;


            for (int i = 0; i < vcount; i++)
            {
                PmxVertex vt = vertexList[i];
                for (int j = 0; j < vt.Weight.Length; j++)
                {
                    if (vt.Weight[j].Bone == boneIndex)
                    {
                        sum += vt.Weight[j].Value;
                        count++;
                    }
                }
            }

            // When no entry names the bone, count is 0 and avg is not a number, but the second
            // pass then finds no matching entry either, so nothing changes.
            float avg = sum / count;
            float icf = 1.0f - cf;

            for (int i = 0; i < vcount; i++)
            {
                PmxVertex vt = vertexList[i];
                // Only the first four weight slots are searched, and the loop stops at the first
                // match, so a bone listed twice in one vertex has only its first slot moved.
                for (int j = 0; j < 4; j++)
                {
                    if (vt.Weight[j].Bone == boneIndex)
                    {
                        // The new value keeps (1 - cf) of the distance from the average: with avg
                        // 0.5, a weight of 0.9 and cf 0.25 it becomes 0.5 + 0.4 × 0.75 = 0.8. A cf
                        // of 0 leaves weights unchanged, and a cf of 1 sets every matching weight
                        // to the average.
                        float v = vt.Weight[j].Value - avg;
                        // cfだけ移動する
                        float nv = avg + v * icf;
                        // The result is clamped to 0..1 before the vertex's NormalizeWeightSum is
                        // called.
                        nv = nv < 0.0 ? 0.0f : nv;
                        nv = nv > 1.0f ? 1.0f : nv;

                        vt.Weight[j].Value = nv;
                        vt.NormalizeWeightSum(false);

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 指定したboneのIndexに関する頂点データをもう一方のboneに変更して、取り消されるboneを削除する。
        /// それに付随する剛体、ジョイントを考慮する
        /// さらに、モーフと表示枠をコンバート。表示枠は無くなるので、対象のidxをずらす
        /// 
        /// pmxのFaceに違反がないか調べておく
        /// 
        /// </summary>
        /// <param name="pmx">The pmx<see cref="Pmx"/></param>
        /// <param name="boneIndex1">The boneIndex1<see cref="int"/></param>
        /// <param name="boneIndex2">The boneIndex2<see cref="int"/></param>
        public static void MergeBone(Pmx pmx, int boneIndex1, int boneIndex2)
        {
            // Nothing happens for a null model, for an index outside the bone list or for two
            // equal indices.
            if (pmx == null) return;
            int maxIndex = pmx.BoneList.Count - 1;
            if (boneIndex1 < 0 || maxIndex < boneIndex1) return;
            if (boneIndex2 < 0 || maxIndex < boneIndex2) return;
            if (boneIndex1 == boneIndex2) return;
            // Whatever the argument order, the lower index is kept and the higher one is removed:
            // merging (3, 1) keeps bone 1 and removes bone 3.
            int sindex = Math.Min(boneIndex1, boneIndex2);
            int destIndex = Math.Max(boneIndex1, boneIndex2);
            int nodeElementIndex;
            // The removed bone's entry in a display frame is dropped first, at the node and
            // element position that FindBoneNode reports.
            PmxNode node = FindBoneNode(pmx, destIndex, out nodeElementIndex);
            if (node != null)
            {
                if (nodeElementIndex >= 0)
                {
                    node.ElementList.RemoveAt(nodeElementIndex);
                }

            }
            int bonecount = pmx.BoneList.Count;
            // boneIndexRemap is the identity except that the removed bone's index points at the
            // kept bone; for five bones and a merge of (3, 1) it is [0, 1, 2, 1, 4]. It is applied
            // while BoneList still has its old layout. Only afterwards does the range adjustment
            // for the removed index run and the bone leave the list.
            int[] boneIndexRemap = new int[bonecount];
            for (int i = 0; i < bonecount; i++)
            {
                boneIndexRemap[i] = i;
            }
            boneIndexRemap[destIndex] = sindex;
            // bone情報の全書き換えはかなり重い処理
            BoneIndexAdjust.RemapBoneIndex(pmx, boneIndexRemap);
            BoneIndexAdjust.AutoAdjustBoneIndex_RemoveRange(pmx, destIndex, 1);
            pmx.BoneList.RemoveAt(destIndex);
        }

        /// <summary>
        /// 重複ボーンを検索。nameTableはソート用
        /// </summary>
        /// <param name="pmx">The pmx<see cref="Pmx"/></param>
        /// <param name="nameTable">The nameTable<see cref="Dictionary{string, int}"/></param>
        /// <param name="indexList">The indexList<see cref="List{int}"/></param>
        /// <returns>The <see cref="bool"/></returns>
        public static bool FindSameNameBone(Pmx pmx, out Dictionary<string, int> nameTable, out List<int> indexList)
        {
            // The first bone with each name goes into nameTable, and every later bone with the
            // same name adds its index to indexList, which is therefore ascending. The result is
            // true when any repeated name was found.
            int bonecount = pmx.BoneList.Count;
            nameTable = new Dictionary<string, int>(bonecount);
            indexList = new List<int>(bonecount);
            for (int i = 0; i < bonecount; i++)
            {
                string boneName = pmx.BoneList[i].Name;
                if (!nameTable.ContainsKey(boneName))
                {
                    nameTable.Add(boneName, i);

                }
                else
                {
                    indexList.Add(i);
                }
            }
            return indexList.Count > 0;
        }

        /// <summary>
        /// 同じ名前のボーンをひとつにする
        /// </summary>
        /// <param name="pmx">The pmx<see cref="Pmx"/></param>
        /// <param name="nameTable">The nameTable<see cref="Dictionary{string, int}"/></param>
        /// <param name="indexList">The indexList<see cref="List{int}"/></param>
        public static void MergeSameNameBones(Pmx pmx, Dictionary<string, int> nameTable, List<int> indexList)
        {
            int count = indexList.Count;
            // Repeats are merged from the highest index down. Each src lies above its nameTable
            // target and above every index still waiting in indexList, so removing it never shifts
            // an index a later step uses. With A at 0, B at 1, A at 2 and B at 3, bone 3 merges
            // into 1, then bone 2 merges into 0.
            for (int i = count - 1; i >= 0; i--)
            {
                int src = indexList[i];
                string boneName = pmx.BoneList[src].Name;
                int dest = nameTable[boneName];
                MergeBone(pmx, dest, src);
            }
        }

        /// <summary>
        /// indexes指定する頂点の法線を平均する
        /// </summary>
        /// <param name="vertexList">The vertexList<see cref="List{PmxVertex}"/></param>
        /// <param name="indexs">The indexs<see cref="int[]"/></param>
        public static void AverageNormals(List<PmxVertex> vertexList, int[] indexs)
        {

            // An empty list returns without change. The listed normals are summed and normalized,
            // and that one direction is written to every listed vertex, so they shade as one
            // smooth surface.
            int icount = indexs.Length;
            if (icount <= 0) return;

            Vector3 v = Vector3.Zero;
            int index;
            for (int i = 0; i < icount; i++)
            {
                index = indexs[i];
                v += vertexList[index].Normal;
            }

            Vector3 q = v / icount;
            q.Normalize();
            for (int i = 0; i < icount; i++)
            {
                int ix = indexs[i];
                vertexList[ix].Normal = q;
            }
        }

        /// <summary>
        /// index指定した頂点から距離dist以内に頂点がある頂点の法線を平均する
        /// </summary>
        /// <param name="vertexList">The vertexList<see cref="List{PmxVertex}"/></param>
        /// <param name="indexs">The indexs<see cref="int[]"/></param>
        /// <param name="dist">The dist<see cref="float"/></param>
        /// <returns>The <see cref="int"/></returns>
        public static int AverageNormals_NearVertex(List<PmxVertex> vertexList, int[] indexs, float dist)
        {

            int icount = indexs.Length;
            int vcount = vertexList.Count;

            // Groups are built greedily. Each listed vertex not yet grouped is compared with every
            // vertex of the model, listed or not, and those closer than dist join its group.
            // Squared distances are compared to skip the square root: with dist 0.01 the test is l
            // < 0.0001.
            if (icount <= 0 || vcount <= 0) return 0;

            List<List<int>> lst = new List<List<int>>(icount);
            Dictionary<int, int> myTable = new Dictionary<int, int>(icount);
            float dist2 = dist * dist;
            int index;
            for (int i = 0; i < icount; i++)
            {
                index = indexs[i];

                List<int> tgt = new List<int>(vcount);
                if (!myTable.ContainsKey(index))
                {
                    PmxVertex baseVertex = vertexList[index];
                    for (int j = 0; j < vcount; j++)
                    {
                        // index番の頂点を先に処理しているので
                        // テーブルに最初のIndexが含まれていたら以降はスキップ

                        if (j != index && !myTable.ContainsKey(j))
                        {
                            PmxVertex cmpVertex = vertexList[j];
                            Vector3 d = cmpVertex.Position - baseVertex.Position;
                            float l = d.X * d.X + d.Y * d.Y + d.Z * d.Z;
                            if (l < dist2)
                            {
                                // The base vertex is added only when its first neighbour is found,
                                // so a listed vertex with no neighbour within dist forms no group
                                // and keeps its normal.
                                if (!myTable.ContainsKey(index))
                                {
                                    tgt.Add(index);
                                    myTable.Add(index, 0);
                                }
                                // myTable holds every vertex already placed in a group, so no
                                // vertex lands in two groups, and a vertex taken by an earlier
                                // base is not used as a base itself.
                                if (!myTable.ContainsKey(j))
                                {
                                    tgt.Add(j);
                                    myTable.Add(j, 0);
                                }
                            }
                        }
                    }
                    if (tgt.Count > 0)
                    {
                        lst.Add(tgt);
                    }
                }
            }
            // Each group's normals are averaged through AverageNormals. The return value is the
            // total number of vertices whose normal was rewritten.
            int ret_tgtCount = 0;
            vcount = lst.Count;
            for (int i = 0; i < vcount; i++)
            {
                List<int> tgtlist = lst[i];
                ret_tgtCount += tgtlist.Count;
                AverageNormals(vertexList, tgtlist.ToArray());
            }
            return ret_tgtCount;
        }

        /// <summary>
        /// 頂点に属する面の法線の平均を法線にする
        /// </summary>
        /// <param name="pmx">The pmx<see cref="Pmx"/></param>
        /// <param name="vx">The vx<see cref="int[]"/></param>
        public static void AverageNormals_FaceNromal(Pmx pmx, int[] vx)
        {
            if (vx.Length <= 0) return;

            // myTable maps each requested vertex to its slot in vx, and faceSurface holds one list
            // of face normals per slot.
            Dictionary<int, int> myTable = ArrayToTable(vx);

            List<Vector3>[] faceSurface = new List<Vector3>[vx.Length];
            for (int i = 0; i < vx.Length; i++)
            {
                faceSurface[i] = new List<Vector3>();
            }

            for (int i = 0; i < pmx.FaceList.Count; i += 3)
            {
                int ix = pmx.FaceList[i];
                int ix1 = pmx.FaceList[i + 1];
                int ix2 = pmx.FaceList[i + 2];

                // A face is processed when any of its corners is requested. Its normal is the
                // cross product of two edges taken in corner order, so its direction follows the
                // winding, and it is added to the list of each requested corner.
                if (myTable.ContainsKey(ix)
                    || myTable.ContainsKey(ix1)
                    || myTable.ContainsKey(ix2))
                {
                    Vector3 v = pmx.VertexList[ix].Position;
                    Vector3 v2 = pmx.VertexList[ix1].Position;
                    Vector3 v3 = pmx.VertexList[ix2].Position;
                    Vector3 nm = Vector3.Cross(v2 - v, v3 - v);
                    // Normalizing each face normal before averaging gives every adjacent face the
                    // same weight, whatever its area.
                    nm.Normalize();
                    if (myTable.ContainsKey(ix))
                    {
                        faceSurface[myTable[ix]].Add(nm);
                    }
                    if (myTable.ContainsKey(ix1))
                    {
                        faceSurface[myTable[ix1]].Add(nm);
                    }
                    if (myTable.ContainsKey(ix2))
                    {
                        faceSurface[myTable[ix2]].Add(nm);
                    }
                }
            }
            for (int i = 0; i < faceSurface.Length; i++)
            {
                int ix = vx[i];
                // Only vertices that IsInRange accepts and that touch at least one face get a new
                // normal; the others keep theirs.
                if (IsInRange(pmx.VertexList, ix))
                {
                    List<Vector3> fc = faceSurface[i];
                    if (fc.Count > 0)
                    {
                        Vector3 nm = Vector3.Zero;
                        for (int j = 0; j < fc.Count; j++)
                        {
                            nm += fc[j];
                        }
                        Vector3 nm2 = nm / fc.Count;
                        nm2.Normalize();
                        pmx.VertexList[ix].Normal = nm2;
                    }
                }
            }

        }


        /// <summary>
        /// baseになるbody/jointを追加する
        /// </summary>
        /// <param name="pmx">The pmx<see cref="Pmx"/></param>
        /// <param name="boneIndex">The boneIndex<see cref="int[]"/></param>
        /// <param name="mode">The mode<see cref="PmxBody.ModeType"/></param>
        /// <param name="r">The r<see cref="float"/></param>
        public static void AddBaseBody(Pmx pmx, int[] boneIndex, PmxBody.ModeType mode, float r, bool uvFlag)
        {
            // For each bone in boneIndex, uvFlag skips bones without the Visible flag. Each body
            // is placed at or along the bone, tied to it by index, named after it and given the
            // requested mode.
            int count = boneIndex.Length;
            for (int i = 0; i < count; i++)
            {
                int bix = boneIndex[i];
                PmxBone bone = pmx.BoneList[bix];
                if (uvFlag && !bone.GetFlag(PmxBone.BoneFlags.Visible)) continue;
                Vector3 pos = bone.Position;
                PmxBody body = new PmxBody();

                // A To_Bone of 0 or less produces a sphere, so a bone that points at bone 0 also
                // gets a sphere. A radius of 0 or less is replaced by 1.
                if (bone.To_Bone <= 0)
                {

                    // -1で指していないものはスフィア

                    body.BoxType = PmxBody.BoxKind.Sphere;
                    float rb = r;
                    if (r <= 0)
                    {
                        rb = 1.0f;
                    }
                    body.BoxSize = new Vector3(rb, 0, 0);
                    body.Position = pos;
                }
                else
                {
                    // それ以外はモーショントラックなカプセル

                    // ターゲットのボーンが親ボーンになるので、その向きをカプセルにあてる

                    PmxBone tar2 = pmx.BoneList[bone.To_Bone];
                    Vector3 pos2 = tar2.Position;
                    Vector3 d = pos2 - pos;
                    // The capsule spans from the bone to its To_Bone target: its height is the
                    // distance between them and its center is their midpoint. A radius of 0 or
                    // less becomes 20 % of the height, so a length of 5 gives a radius of 1.
                    float length = d.Length();

                    body.BoxType = PmxBody.BoxKind.Capsule;
                    float rc = r;
                    if (r <= 0)
                    {
                        rc = length * 0.2f;
                    }

                    body.BoxSize = new Vector3(rc, length, 0);
                    body.Position = pos + 0.5f * d;
                    // The capsule's rotation comes from the bone's pose matrix, whose second row
                    // is the bone direction, converted to Euler angles in ZXY order.
                    Matrix m0 = GetPoseMatrix_Bone(pmx, bix);
                    body.Rotation = MatrixToEuler_ZXY(ref m0);
                }
                body.Name = bone.Name;
                body.Bone = bix;
                body.Mode = mode;
                pmx.BodyList.Add(body);
            }
        }

        /// <summary>
        /// Poseになってるときのbone行列
        /// </summary>
        /// <param name="pmx">The pmx<see cref="Pmx"/></param>
        /// <param name="boneIndex">The boneIndex<see cref="int"/></param>
        /// <returns>The <see cref="Matrix"/></returns>
        public static Matrix GetPoseMatrix_Bone(Pmx pmx, int boneIndex)
        {

            // bone0.To_Bone has to be a valid bone index, because the direction to that bone
            // defines the whole frame.
            PmxBone bone0 = pmx.BoneList[boneIndex];
            PmxBone bone1 = pmx.BoneList[bone0.To_Bone];

            Vector3 pos0 = bone0.Position;
            Vector3 pos1 = bone1.Position;

            // 方向ベクトル
            Vector3 normal = pos1 - pos0;
            normal.Normalize();

            // 回転軸と角度を求める
            Vector3 axis = new Vector3(0, 1, 0);
            // The rotation that turns the +Y axis onto the bone direction has the axis Y ×
            // direction and the angle acos(Y · direction), so localZ ends up along the bone
            // direction.
            Vector3 rotAxis = Vector3.Cross(axis, normal);
            Vector3.Dot(axis, normal);
            float rads = (float)Math.Acos(Vector3.Dot(axis, normal));

            // かち上げられたローカル座標
            Matrix rottmp = Matrix.RotationAxis(rotAxis, rads);
            Vector3 localZ = axis;
            localZ.Normalize();
            localZ = Vector3.TransformNormal(localZ, rottmp);
            localZ.Normalize();


            // localX drops the Z part of the bone direction and turns it -90 degrees about Z. This
            // makes it lie in the XY plane, at right angles to the direction's XY projection.
            Vector3 localX = localZ;
            localX.Z = 0;
            Matrix rottmp2 = Matrix.RotationZ(SDXLib.Geometry.DegreeToRadian(-90));
            localX = Vector3.TransformNormal(localX, rottmp2);
            localX.Normalize();

            // localY completes the frame as localX × localZ.
            Vector3 localY = Vector3.Cross(localX, localZ);
            localY.Normalize();

            // poseになるときの行列を作る
            Matrix m = Matrix.Identity;
            // Rows are laid out as localX, then localZ (the bone direction), then localY, with the
            // bone position as translation. In SlimDX's row-vector convention the matrix therefore
            // maps the local Y axis onto the bone direction.
            m.M11 = localX.X;
            m.M12 = localX.Y;
            m.M13 = localX.Z;

            m.M21 = localZ.X;
            m.M22 = localZ.Y;
            m.M23 = localZ.Z;

            m.M31 = localY.X;
            m.M32 = localY.Y;
            m.M33 = localY.Z;
            m.M41 = pos0.X;
            m.M42 = pos0.Y;
            m.M43 = pos0.Z;

            return m;
        }

        /// <summary>
        /// 指定したIndexのboneの位置にジョイントを配置する
        /// </summary>
        /// <param name="pmx">The pmx<see cref="Pmx"/></param>
        /// <param name="boneIndex">The boneIndex<see cref="int[]"/></param>
        public static void AddBaseJoint(Pmx pmx, int[] boneIndex, bool uvFlag)
        {
            // Each joint gets only the bone's name and position; every other setting keeps the
            // value of a new PmxJoint. uvFlag skips bones without the Visible flag, as in
            // AddBaseBody.
            int count = boneIndex.Length;
            for (int i = 0; i < count; i++)
            {
                int bix = boneIndex[i];
                PmxBone bone = pmx.BoneList[bix];
                if (uvFlag && !bone.GetFlag(PmxBone.BoneFlags.Visible)) continue;
                PmxJoint joint = new PmxJoint();

                joint.Name = bone.Name;
                joint.Position = bone.Position;
                pmx.JointList.Add(joint);
            }
        }

        /// <summary>
        /// 常にnullを返す
        /// </summary>
        /// <param name="src">The src<see cref="List{PmxVertex}"/></param>
        /// <param name="dst">The dst<see cref="List{PmxVertex}"/></param>
        /// <returns>The <see cref="int[]"/></returns>
        public static int[] GetNearMorphVertex(List<PmxVertex> src, List<PmxVertex> dst)
        {
            return null;
        }

        /// <summary>
        /// 直線と三角形の交差判定
        /// </summary>
        /// <param name="org"><see cref="Vector3"/></param>
        /// <param name="dir"><see cref="Vector3"/></param>
        /// <param name="v0"><see cref="Vector3"/></param>
        /// <param name="v1"><see cref="Vector3"/></param>
        /// <param name="v2"><see cref="Vector3"/></param>
        /// <returns>The <see cref="Vector3"/></returns>
        public static Vector3 GetTriangleIntersect(Vector3 org, Vector3 dir, Vector3 v0, Vector3 v1, Vector3 v2)
        {
            // The result packs t into X and the barycentric u and v into Y and Z, so a hit lies at
            // org + t·dir, which equals (1 - u - v)·v0 + u·v1 + v·v2. A miss returns (-1, 0, 0),
            // and callers tell hits apart by X >= 0.
            Vector3 e1, e2, p, s, q;
            float t, u, v;

            Vector3 notCross = new Vector3(-1, 0, 0);
            e1 = v1 - v0;
            e2 = v2 - v0;

            p = Vector3.Cross(dir, e2);
            float det = Vector3.Dot(e1, p);

            // det is e1 dotted with dir × e2. When its size is 0.001 or less, the ray is treated
            // as parallel to the triangle and misses. Both signs are accepted, so a triangle is
            // hit from either side.
            if (det > 0.001f)
            {
                s = org - v0;
                // u and v are first tested in units of det, which puts off the division until a
                // hit is known: u must lie between 0 and det, v may not be negative, and u + v may
                // not pass det. The negative-det branch repeats these tests with the inequalities
                // reversed.
                u = Vector3.Dot(s, p);
                if (u < 0 || u > det)
                {
                    return notCross;
                }
                q = Vector3.Cross(s, e1);
                v = Vector3.Dot(dir, q);
                if ((v < 0) || (u + v > det)) return notCross;
            }
            else if (det < -0.001f)
            {
                s = org - v0;
                u = Vector3.Dot(s, p);
                if (u > 0 || u < det) return notCross;
                q = Vector3.Cross(s, e1);
                v = Vector3.Dot(dir, q);
                if (v > 0 || (u + v < det)) return notCross;
            }
            else
            {
                return notCross;
            }
            // if we get to this point, the rayis intersecting the triangle
            float OOdet = 1.0f / det;
            // barycentric coordinate it is enough to scale by det
            t = Vector3.Dot(e2, q);
            // Multiplying by 1/det turns t into a distance along dir in multiples of its length,
            // and u and v into true barycentric weights in 0..1. t can still be negative for a
            // triangle behind org; the callers filter that out.
            t *= OOdet;
            u *= OOdet;
            v *= OOdet;
            notCross.X = t;
            notCross.Y = u;
            notCross.Z = v;
            return notCross;
        }

        /// <summary>
        /// 直線と三角面の交差距離設定
        /// </summary>
        /// <param name="pmx">The pmx<see cref="Pmx"/></param>
        /// <param name="org"><see cref="Vector3"/></param>
        /// <param name="dir"><see cref="Vector3"/></param>
        /// <returns>The <see cref="int"/></returns>
        public static int GetRayCrossFace(Pmx pmx, Vector3 org, Vector3 dir)
        {
            // Same search as the overload below, with the distance thrown away.
            float tmp;
            return GetRayCrossFace(pmx, org, dir, out tmp);
        }


        /// <summary>
        /// 直線と三角面の交差距離設定
        /// </summary>
        /// <param name="pmx">The pmx<see cref="Pmx"/></param>
        /// <param name="org"><see cref="Vector3"/></param>
        /// <param name="dir"><see cref="Vector3"/></param>
        /// <param name="dist">The dist<see cref="float"/></param>
        /// <returns>The <see cref="int"/></returns>
        public static int GetRayCrossFace(Pmx pmx, Vector3 org, Vector3 dir, out float dist)
        {
            // Every triangle of FaceList is tested and the nearest hit in front of org wins. The
            // return value is the face-list position of that triangle's first index, or -1 with
            // dist left at float.MaxValue when nothing is hit. A later triangle replaces the
            // current one only when strictly nearer. dist is in multiples of dir's length, so it
            // is a true distance for a unit dir such as the one from GetScreenZRay.
            dist = float.MaxValue;
            int ret_Index = -1;

            for (int i = 0; i < pmx.FaceList.Count; i += 3)
            {
                Vector3 v0 = pmx.VertexList[pmx.FaceList[i]].Position;
                Vector3 v1 = pmx.VertexList[pmx.FaceList[i + 1]].Position;
                Vector3 v2 = pmx.VertexList[pmx.FaceList[i + 2]].Position;

                Vector3 ans = GetTriangleIntersect(org, dir, v0, v1, v2);

                if ((ans.X >= 0) && (ans.X < dist))
                {
                    dist = ans.X;
                    ret_Index = i;
                }
            }
            return ret_Index;
        }

        /// <summary>
        /// 問われた直線と面との判定を行う
        /// </summary>
        /// <param name="pmx">The pmx<see cref="Pmx"/></param>
        /// <param name="org">The org<see cref="Vector3"/></param>
        /// <param name="dir">The dir<see cref="Vector3"/></param>
        /// <param name="faces">The faces<see cref="int[]"/></param>
        /// <returns>The <see cref="int"/></returns>
        public static int GetRayCrossFace(Pmx pmx, Vector3 org, Vector3 dir, int[] faces)
        {
            float dist = float.MaxValue;
            int ret_Index = -1;
            // faces holds face-list positions in groups of three, one group per triangle, and null
            // stands for the whole list. The result is the position given in faces for the nearest
            // hit, or -1.
            if (faces == null)
            {
                faces = new int[pmx.FaceList.Count];
                for (int i = 0; i < pmx.FaceList.Count; i++)
                {
                    faces[i] = i;
                }
            }
            for (int i = 0; i < faces.Length; i += 3)
            {
                Vector3 v0 = pmx.VertexList[pmx.FaceList[faces[i]]].Position;
                Vector3 v1 = pmx.VertexList[pmx.FaceList[faces[i + 1]]].Position;
                Vector3 v2 = pmx.VertexList[pmx.FaceList[faces[i + 2]]].Position;

                Vector3 ans = GetTriangleIntersect(org, dir, v0, v1, v2);

                if ((ans.X >= 0) && (ans.X < dist))
                {
                    dist = ans.X;
                    ret_Index = faces[i];
                }
            }
            return ret_Index;
        }


        /// <summary>
        /// オブジェクトのワールド座標から画面座標に変換する行列です
        /// </summary>
        /// <param name="width">The width<see cref="int"/></param>
        /// <param name="height">The height<see cref="int"/></param>
        /// <returns>The <see cref="Matrix"/></returns>
        public static Matrix CreateViewportMatrix(int width, int height)
        {
            // Maps normalized device x and y in -1..1 to pixels. x = -1 goes to 0 and x = 1 to
            // width, while y is flipped so that y = 1 goes to row 0 and y = -1 to height; for a
            // width of 800, x = 0 lands on 400. Depth passes through unchanged.
            Matrix mat = Matrix.Identity;
            float halfWidth = width * 0.5f;
            float halfHeight = height * 0.5f;
            mat.M11 = halfWidth;
            mat.M22 = -halfHeight;
            // 上下はねさせてる
            mat.M41 = halfWidth;
            mat.M42 = halfHeight;

            return mat;
        }

        /// <summary>
        /// スクリーン座標をワールド座標時に変換
        /// </summary>
        /// <param name="d">The d<see cref="SlimDX.Direct3D9.Device"/></param>
        /// <returns>The <see cref="Matrix"/></returns>
        public static Matrix GetScreenToWorldMatrix(SlimDX.Direct3D9.Device d)
        {
            Matrix mVP = PmdProc.CreateViewportMatrix(d.Viewport.Width, d.Viewport.Height);
            Matrix mView = d.GetTransform(SlimDX.Direct3D9.TransformState.View);
            Matrix mProjection = d.GetTransform(SlimDX.Direct3D9.TransformState.Projection);
            Matrix mWorld = d.GetTransform(SlimDX.Direct3D9.TransformState.World);
            // In SlimDX's row-vector order this product takes a model position through world,
            // view, projection and viewport to screen pixels. Its inverse takes a pixel with a
            // depth back to model space, and the divide by w in TransformCoordinate undoes the
            // perspective.
            Matrix wvp = mWorld * mView * mProjection * mVP;
            return Matrix.Invert(wvp);
        }

        /// <summary>
        /// スクリーン座標をワールド座標時に変換
        /// </summary>
        /// <param name="d">The d<see cref="SlimDX.Direct3D9.Device"/></param>
        /// <param name="pos">The pos<see cref="Point"/></param>
        /// <returns>The <see cref="Vector3"/></returns>
        public static Vector3 ScreenToWorld(SlimDX.Direct3D9.Device d, Point pos)
        {
            // Depth 0 is the near plane, so the result is the model-space point under the pixel on
            // the near plane.
            return Vector3.TransformCoordinate(new Vector3(pos.X, pos.Y, 0), GetScreenToWorldMatrix(d));
        }

        /// <summary>
        /// スクリーン座標をワールド座標時に変換
        /// </summary>
        /// <param name="d">The d<see cref="SlimDX.Direct3D9.Device"/></param>
        /// <param name="pos">The pos<see cref="Point"/></param>
        /// <param name="org">The org<see cref="Vector3"/></param>
        /// <param name="dir">The dir<see cref="Vector3"/></param>
        public static void GetScreenZRay(SlimDX.Direct3D9.Device d, Point pos, out Vector3 org, out Vector3 dir)
        {
            // org is the pixel on the near plane, and the point at depth 1 on the far plane gives
            // the direction. Normalizing dir makes the t that GetRayCrossFace reports a distance.
            Matrix m = GetScreenToWorldMatrix(d);
            org = Vector3.TransformCoordinate(new Vector3(pos.X, pos.Y, 0), m);
            dir = Vector3.TransformCoordinate(new Vector3(pos.X, pos.Y, 1), m) - org;
            dir.Normalize();

        }

        /// <summary>
        /// ズレのあるスクリーン位置からレイを飛ばして原点を求める
        /// </summary>
        /// <param name="d">The d<see cref="SlimDX.Direct3D9.Device"/></param>
        /// <param name="pos">The pos<see cref="Point"/></param>
        /// <param name="from">The from<see cref="Vector3"/></param>
        /// <param name="to">The to<see cref="Vector3"/></param>
        public static void GetScreenZRayPosition(SlimDX.Direct3D9.Device d, Point pos, out Vector3 from, out Vector3 to)
        {
            // Returns both ends of the pick ray, near plane first and far plane second, without
            // normalizing the span between them.
            Matrix m = GetScreenToWorldMatrix(d);
            from = Vector3.TransformCoordinate(new Vector3(pos.X, pos.Y, 0), m);
            to = Vector3.TransformCoordinate(new Vector3(pos.X, pos.Y, 1), m);
        }

        /// <summary>
        /// pmxから指定したfaceを削除
        /// </summary>
        /// <param name="pmx">The pmx<see cref="Pmx"/></param>
        /// <param name="faces">The faces<see cref="int[]"/></param>
        public static void RemoveFaces(Pmx pmx, int[] faces)
        {
            int materialCount = pmx.MaterialList.Count;
            int[] tFace = new int[materialCount];
            List<int> lx = new List<int>(faces.Length);

            // Each position is widened to the three positions of its triangle. lt keeps a triangle
            // from being added twice, even when several of its positions are passed in.
            Dictionary<int, int> lt = new Dictionary<int, int>(faces.Length);
            for (int i = 0; i < faces.Length; i++)
            {
                int ix = faces[i];
                if (!lt.ContainsKey(ix))
                {
                    int ix2 = ix / 3 * 3;
                    if (!lt.ContainsKey(ix2))
                    {
                        lx.Add(ix2);
                        lt.Add(ix2, 0);
                    }
                    if (!lt.ContainsKey(ix2 + 1))
                    {
                        lx.Add(ix2 + 1);
                        lt.Add(ix2 + 1, 0);
                    }
                    if (!lt.ContainsKey(ix2 + 2))
                    {
                        lx.Add(ix2 + 2);
                        lt.Add(ix2 + 2, 0);
                    }
                }
            }

            // 後ろのインデックスから抜いておく
            lx.Sort((x, y) => y - x);

            // Material ranges are recomputed from GetFaceRange_Material for every entry, because
            // each removal lowers one FaceCount and shifts the starts of all later materials.
            // After the inner loop, count still holds the length of the last material's range.
            for (int i = 0; i < lx.Count; i++)
            {
                int count = 0;
                for (int j = 0; j < materialCount; j++)
                {
                    int ix;
                    GetFaceRange_Material(pmx.MaterialList, j, out ix, out count);
                    tFace[j] = ix;
                }
                int vxx = lx[i];
                int tgt_Material = -1;
                // A position belongs to material j when it lies between j's start and the next
                // material's start. The last material has no successor, so its own start and count
                // bound it. A position outside every range is not removed.
                for (int j = 0; j < tFace.Length - 1; j++)
                {
                    if (tFace[j] <= vxx && vxx < tFace[j + 1])
                    {
                        tgt_Material = j;
                        break;
                    }
                }
                int tx = tFace.Length - 1;
                if (tFace[tx] <= vxx && vxx < tFace[tx] + count)
                {
                    tgt_Material = tx;
                }
                if (tgt_Material >= 0)
                {
                    // FaceCount is lowered once per removed index entry, in step with FaceList.
                    pmx.MaterialList[tgt_Material].FaceCount--;
                    pmx.FaceList.RemoveAt(vxx);
                }
            }
        }

        /// <summary>
        /// decalマッピングを行う
        /// </summary>
        /// <param name="pmx">The pmx<see cref="Pmx"/></param>
        /// <param name="vertexIndices">The vertexIndices<see cref="int[]"/></param>
        /// <param name="wvp"><see cref="Matrix"/></param>
        /// <param name="vp">The vp<see cref="Viewport"/></param>
        public static void DecalUVMapping(Pmx pmx, int[] vertexIndices, Matrix wvp, SlimDX.Direct3D9.Viewport vp, Vector2 st, Vector2 ed)
        {
            // スクリーン座標に変換して0～1に計算しなおして

            int vcount = vertexIndices.Length;

            Vector3[] scPos = new Vector3[vcount];

            float minx = float.MaxValue;
            float maxx = float.MinValue;
            float miny = float.MaxValue;
            float maxy = float.MinValue;
            int i;
            int index;
            for (i = 0; i < vcount; i++)
            {
                index = vertexIndices[i];
                // Each vertex is projected with wvp into the viewport, and the screen-space
                // bounding box of all projected vertices is gathered.
                scPos[i] = Vector3.Project(pmx.VertexList[index].Position, vp.X, vp.Y, vp.Width, vp.Height, vp.MinZ, vp.MaxZ, wvp);
                minx = Math.Min(minx, scPos[i].X);
                maxx = Math.Max(maxx, scPos[i].X);
                miny = Math.Min(miny, scPos[i].Y);
                maxy = Math.Max(maxy, scPos[i].Y);
            }

            // With no vertices the bounds keep their starting values, and the method returns
            // before touching any UV.
            if (minx == float.MaxValue ||
                maxx == float.MinValue ||
                miny == float.MaxValue ||
                maxy == float.MinValue)
                return;

            float rwidth = 1.0f / (maxx - minx);
            float rheight = 1.0f / (maxy - miny);
            for (i = 0; i < vcount; i++)
            {
                float rsx = scPos[i].X;
                float rx = rsx - minx;
                float rxt = maxx - rsx;
                // UV is interpolated across the box from st at the minimum edge to ed at the
                // maximum. With minx 100, maxx 300, a vertex at x 150, st.X 0 and ed.X 1, fx =
                // (150·0 + 50·1) / 200 = 0.25. Smaller screen y is higher on screen, so the top
                // edge gets st.Y.
                float fx = (rxt * st.X + rx * ed.X) * rwidth;
                float rsy = scPos[i].Y;
                float ry = rsy - miny;
                float ryt = maxy - rsy;
                float fy = (ryt * st.Y + ry * ed.Y) * rheight;
                index = vertexIndices[i];
                pmx.VertexList[index].UV.X = fx;
                pmx.VertexList[index].UV.Y = fy;
            }
        }

        /// <summary>
        /// IndexArrayを足し算する
        /// </summary>
        /// <param name="ix1">The ix1<see cref="int[]"/></param>
        /// <param name="ix2">The ix2<see cref="int[]"/></param>
        /// <returns>The <see cref="int[]"/></returns>
        public static int[] ComposeIndices(int[] ix1, int[] ix2)
        {
            // Returns the union in order: all of ix1 as given, then each value of ix2 not yet
            // seen, so [3, 1] and [1, 4, 4] give [3, 1, 4]. ix1 must not repeat a value, since
            // Dictionary.Add throws on a duplicate key.
            List<int> lx = new List<int>(ix1);
            Dictionary<int, int> suppTable = new Dictionary<int, int>(ix1.Length);
            for (int i = 0; i < ix1.Length; i++)
            {
                suppTable.Add(ix1[i], 0);
            }
            for (int i = 0; i < ix2.Length; i++)
            {
                if (!suppTable.ContainsKey(ix2[i]))
                {
                    suppTable.Add(ix2[i], 0);
                    lx.Add(ix2[i]);
                }
            }
            return lx.ToArray();
        }
    }

}
