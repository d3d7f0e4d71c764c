/*
 * Editing helpers for a PMX model, gathered in one static class and grouped by concern. Generic
 * helpers cover cloning lists and arrays, building value-to-index lookup tables, range checks,
 * ordering indices for removal and file-extension tests. The model-specific part treats FaceList
 * as one flat run of vertex indices, three per triangle, cut into consecutive blocks whose lengths
 * are the materials' FaceCount values in list order. Material splitting and swapping rewrite that
 * run and MaterialList together so the blocks keep matching their materials. The remaining helpers
 * apply or derive vertex and UV morphs and find the display node holding a bone or morph.
 */
using System;
using System.Collections.Generic;

using System.IO;

using SlimDX;
using SlimDX.Direct3D9;

using PEPlugin;
using PEPlugin.Pmx;
using PEPlugin.Pmd;

namespace PMDEditor
{
    /// <summary>
    /// 編集系の処理担当クラス
    /// </summary>
    public static partial class PmdProc
    {
        static public Matrix TransformMatrix;
        static public Viewport ScreenViewport;
        static public Comparison<int> AscendingComparison;
        static public Comparison<int> DescendingComparison;
        /// <summary>
        /// Each comparer takes two colours and a float tolerance and returns a bool.
        /// </summary>
        static public Func<Color3, Color3, float, bool> NearlyEqualColor3;
        static public Func<Color4, Color4, float, bool> NearlyEqualColor4;

        // 値の入れ替え
        static public void Swap<T>(ref T v0, ref T v1) where T : struct
        {
            // The temporary is required because v0 is overwritten before its old value goes to v1.
            T tmp = v0;
            v0 = v1;
            v1 = tmp;
        }

        // 要素のディープコピー
        static public List<T> CloneList<T>(List<T> list) where T : ICloneable
        {
            // Each element is cloned through ICloneable, so the new list shares no element objects
            // with the source; a null element would throw on Clone.
            List<T> newList = new List<T>();
            int listNum = list.Count;
            for(int i = 0; i < listNum; i++) newList.Add((T)list[i].Clone());
            return newList;
        }
        // ValueTypeのリストのクローン
        static public List<T> CloneList_ValueType<T>(List<T> list) where T : struct
        {
            // ToArray copies every struct by value, but reference-typed fields inside those
            // structs still point at the same objects.
            return new List<T>(list.ToArray());
        }

        // 要素のディープコピー
        static public T[] CloneArray<T>(T[] src) where T : ICloneable
        {
            T[] arr = new T[src.Length];
            // The result has the same length and order as src, with every slot holding a Clone of
            // the matching source element.
            for(int i = 0; i < src.Length; i++) arr[i] = (T)src[i].Clone();
            return arr;
        }
        static public T[] CloneArray_ValueType<T>(T[] src) where T : struct
        {
            T[] arr = new T[src.Length];
            // Array.Copy copies the struct values, which gives the same by-value copy as the list
            // version.
            Array.Copy(src, arr, src.Length);
            return arr;
        }


        /// <summary>
        /// Builds a reverse lookup from a derived value to its index: objProc is called with each
        /// index from 0 to arr.Length-1, not with the element, and arr itself is only used for its
        /// length.
        /// </summary>
        static public Dictionary<Tv, int> ArrayToTable<Tl, Tv>(Tl[] arr, Func<int, Tv> objProc = null)
        {
            Dictionary<Tv, int> table = new Dictionary<Tv, int>(arr.Length);
            for(int i = 0; i < arr.Length; i++)
            {
                Tv value = objProc(i);
                // Null values are skipped and only the first index for a value is kept, so with
                // values [a, b, a] the table is {a:0, b:1}.
                if(value != null) if(!table.ContainsKey(value)) table.Add(value, i);
            }
            return table;
        }
        static public Dictionary<T, int> ArrayToTable<T>(T[] arr)
        {
            Dictionary<T, int> table = new Dictionary<T,int>(arr.Length);
            for(int i = 0; i < arr.Length; i++)
            {
                T value = arr[i];
                // Same first-wins rule applied to the elements themselves: for ["x", null, "x"]
                // the table is {"x":0}.
                if(value != null) if(!table.ContainsKey(value)) table.Add(value, i);
            }
            return table;
        }
        static public Dictionary<Tv, int> ListToTable<Tl, Tv>(List<Tl> list, Func<int, Tv> objProc)
        {
            Dictionary<Tv, int> table = new Dictionary<Tv, int>(list.Count);
            for(int i = 0; i < list.Count; i++)
            {
                // objProc again receives the index, so it may read any parallel data that shares
                // the list's indexing.
                Tv value = objProc(i);
                if(value != null) if(!table.ContainsKey(value)) table.Add(value, i);
            }
            return table;
        }
        static public Dictionary<T, int> ListToTable<T>(List<T> list)
        {
            Dictionary<T, int> table = new Dictionary<T, int>(list.Count);
            for(int i = 0; i < list.Count; i++)
            {
                T value = list[i];
                // A value that repeats in the list maps to its lowest index.
                if(value != null) if(!table.ContainsKey(value)) table.Add(value, i);
            }
            return table;
        }


        // 配列の範囲外アクセスをチェック
        static public bool IsInRange<T>(T[] arr, int index)
        {
            // Zero is the inclusive lower bound and Length the exclusive upper bound, so an empty
            // array rejects every index.
            return (0 <= index) && (index < arr.Length);
        }
        // リストの範囲外アクセスをチェック
        static public bool IsInRange<T>(List<T> list, int index)
        {
            return (0 <= index) && (index < list.Count);
        }
        // リストの範囲外アクセスをチェック
        static public bool IsInRange<T>(IList<T> list, int index)
        {
            return (0 <= index) && (index < list.Count);
        }
        // ある値が範囲内かどうか
        static public bool IsInRange(int min, int max, int val)
        {
            // Both ends are inclusive: min 0, max 3 accepts 0 and 3 and rejects 4.
            return (min <= val) && (val <= max);
        }

        // 配列の範囲外アクセスをチェック
        static public bool IsInRange_Count(dynamic list, int index)
        {
            // The argument is bound at run time, so any object with a Count member works; one
            // without Count throws a binder exception rather than returning false.
            return (0 <= index) && (index < list.Count);
        }
        // 配列の範囲外アクセスをチェック
        static public bool IsInRange_Length(dynamic list, int index)
        {
            // Same run-time binding as above, but it reads Length, so it fits arrays and strings.
            return (0 <= index) && (index < list.Length);
        }


        // 削除用にインデックスを降順に並べる
        static public int[] SortIndexForRemove(int[] ix)
        {
            List<int> sortedIndex = new List<int>(ix);
            // The comparer r - l sorts the indices in descending order, so [3, 7, 1] becomes [7,
            // 3, 1]. Removing in that order never shifts the position of an index still waiting to
            // be removed. The input array is copied and left unchanged.
            sortedIndex.Sort((int l, int r) => r - l);
            return sortedIndex.ToArray();
        }

        // 拡張子判定
        static public bool IsExtPath(string path, string ext)
        {
            if(string.IsNullOrEmpty(path)) return false;
            // GetExtension keeps the leading dot and the result is lowercased before an exact
            // compare, so ext must be lowercase with its dot: "a.PMX" matches ".pmx".
            return Path.GetExtension(path).ToLower() == ext;
        }
        static public bool IsPmxPath(string path) { return IsExtPath(path, Ext_Pmx); }
        static public bool IsPmdPath(string path) { return IsExtPath(path, Ext_Pmd); }
        static public bool IsXPath(string path) { return IsExtPath(path, Ext_X); }
        static public bool IsCSVPath(string path) { return IsExtPath(path, Ext_CSV); }


        // 面の範囲取得
        static public void GetFaceRange_Material(List<PmxMaterial> materialList, int materialIndex, out int st, out int len)
        {
            // The outputs are set first because C# requires out parameters to be assigned on every
            // path.
            st = -1;
            len = 0;
            if(materialIndex == 0) st = 0;
            else
            {
                int fc = 0;
                // The start is the sum of FaceCount over all earlier materials. With counts [6, 9,
                // 3] and materialIndex 2 this gives st = 15 and len = 3, which are FaceList
                // positions and not triangle numbers.
                for(int i = 0; i < materialIndex; i++) fc += materialList[i].FaceCount;
                st = fc;
            }
            len = materialList[materialIndex].FaceCount;
        }
        static public List<int> GetFaceIndex_Material(List<PmxMaterial> materialList, int materialIndex, out int st, out int len)
        {
            List<int> faceIndexList = new List<int>();
            st = 0;
            len = 0;
            // The zero assignments above are overwritten by this call; the loop then lists every
            // position from st to st+len-1.
            GetFaceRange_Material(materialList, materialIndex, out st, out len);
            for(int faceIndex = 0; faceIndex < len; faceIndex++)
            {
                faceIndexList.Add(faceIndex + st);
            }
            return faceIndexList;
        }
        static public List<int> GetFaceIndex_Material(List<PmxMaterial> materialList, int materialIndex)
        {
            int st, len;
            // Convenience overload for callers that need only the positions and not the range.
            return GetFaceIndex_Material(materialList, materialIndex, out st, out len);
        }
        

        // 面の所属材質を取得
        static public int[] GetMaterialIndex_FaceTable(Pmx pmd)
        {
            // Gives one entry per FaceList position, set to the owning material's index: counts
            // [3, 6] give [0,0,0,1,1,1,1,1,1]. The result length is the sum of FaceCount, which
            // need not equal FaceList.Count.
            List<int> faceMaterialTable = new List<int>(pmd.FaceList.Count);
            for(int i = 0; i < pmd.MaterialList.Count; i++)
            {
                PmxMaterial material = pmd.MaterialList[i];
                for(int j = 0; j < material.FaceCount; j++) faceMaterialTable.Add(i);
            }
            return faceMaterialTable.ToArray();
        }
        static public int[] GetFaceMaterialMap(Pmx pmd)
        {
            // Same mapping, but written into an array sized from FaceList.Count. The sum of
            // FaceCount must not exceed that size, or the write goes out of bounds.
            int[] table = new int[pmd.FaceList.Count];
            int faceIndex = 0;
            for(int i = 0; i < pmd.MaterialList.Count; i++)
            {
                PmxMaterial material = pmd.MaterialList[i];
                for(int j = 0; j < material.FaceCount; j++) table[faceIndex++] = i;
            }
            return table;
        }


        // 面の範囲から頂点のindex取得
        static public List<int> GetVertexIndex_Face(List<int> faceList, List<int> faceIndexList)
        {
            int c = faceIndexList.Count;
            List<int> ret = new List<int>(c);
            Dictionary<int, int> table = new Dictionary<int, int>(c);
            for(int i = 0; i < c; i++)
            {
                // faceIndexList holds FaceList positions, and each lookup turns one into a vertex
                // index. The dictionary keeps only the first time each vertex is seen.
                int index = faceList[faceIndexList[i]];
                if(!table.ContainsKey(index))
                {
                    ret.Add(index);
                    table.Add(index, 0);
                }
            }
            // The result is the distinct vertex indices in ascending order: positions mapping to
            // vertices [5, 2, 5] yield [2, 5].
            ret.Sort();
            return ret;
        }
        static public int[] GetFaceIndex_Vertex(Pmx pmx, int[] vertex)
        {
            Dictionary<int, int> table = new Dictionary<int, int>(vertex.Length);
            int c;
            // Dictionary.Add throws on a repeated key, so vertex must not contain duplicates.
            for(c = 0; c < vertex.Length; c++) table.Add(vertex[c], 0);

            List<int> faceIndex = new List<int>(pmx.FaceList.Count);
            // The loop steps one triangle at a time and assumes FaceList.Count is a multiple of
            // three.
            for(int i = 0; i < pmx.FaceList.Count; i += 3)
            {
                if(table.ContainsKey(pmx.FaceList[i])
                && table.ContainsKey(pmx.FaceList[i + 1])
                && table.ContainsKey(pmx.FaceList[i + 2]))
                {
                    // A triangle is kept only if all three of its corners are in the set. All
                    // three of its FaceList positions are returned, in ascending order.
                    faceIndex.Add(i);
                    faceIndex.Add(i + 1);
                    faceIndex.Add(i + 2);
                }
            }
            return faceIndex.ToArray();
        }
        static public int[] GetFaceIndex_VertexFragment(Pmx pmx, int[] vertex)
        {
            Dictionary<int, int> table = new Dictionary<int, int>(vertex.Length);
            int c;
            // Same duplicate-free precondition on vertex as in GetFaceIndex_Vertex.
            for(c = 0; c < vertex.Length; c++) table.Add(vertex[c], 0);

            List<int> faceIndex = new List<int>(pmx.FaceList.Count);
            Dictionary<int, int> includes = new Dictionary<int, int>(pmx.FaceList.Count);
            for(int i = 0; i < pmx.FaceList.Count; i++)
            {
                // Unlike the whole-triangle version, any single position whose vertex is in the
                // set is returned, so triangles that only partly overlap the set contribute just
                // their matching corners.
                if(table.ContainsKey(pmx.FaceList[i]) && !includes.ContainsKey(i))
                {
                    faceIndex.Add(i);
                    includes.Add(i, 0);
                }
            }
            return faceIndex.ToArray();
        }


        // 面の範囲から頂点の存在テーブル取得
        static public bool[] IsExistVertex_InList(List<int> vertexList, int[] vertexIndex, bool faceFlag)
        {
            Dictionary<int, int> table = new Dictionary<int, int>(vertexIndex.Length);
            int c;
            // vertexIndex must hold no duplicates, since Add throws on a repeated key.
            for(c = 0; c < vertexIndex.Length; c++) table.Add(vertexIndex[c], c);

            c = vertexList.Count;
            bool[] ret = new bool[c];
            
            if(faceFlag)
            {
                // Limiting i to c - 2 makes i+2 always valid. Any trailing entries that do not
                // form a full triangle stay false: with c = 7, triangles start at 0 and 3, and
                // index 6 is never set.
                int faceNum = c - 2;
                for(int i = 0; i < faceNum; i += 3)
                {
                    bool h = false;
                    // All three flags of a triangle share one value, so a triangle is selected
                    // whole or not at all.
                    if(table.ContainsKey(vertexList[i]) && table.ContainsKey(vertexList[i + 1]) && table.ContainsKey(vertexList[i + 2])) h = true;
                    ret[i] = h;
                    ret[i + 1] = h;
                    ret[i + 2] = h;
                }
            }
            else
            {
                for(int i = 0; i < c; i++)
                {
                    // Without faceFlag, each entry is tested on its own vertex only.
                    if(table.ContainsKey(vertexList[i])) ret[i] = true;
                    else ret[i] = false;
                }
            }

            return ret;
        }


        // 材質の分離
        static public bool SplitMaterial(Pmx pmx, int materialIndex, int[] vertexIndex)
        {
            int materialFaceStart;
            int materialFaceLength;
            // The work is confined to this material's block of FaceList, and materialIndex must be
            // a valid index.
            GetFaceRange_Material(pmx.MaterialList, materialIndex, out materialFaceStart, out materialFaceLength);

            // 面の頂点IDを取得しておく
            List<int> currentFaceList = new List<int>(materialFaceLength);
            int c;
            // The block is copied first because it is rewritten in place further down.
            for(c = 0; c < materialFaceLength; c++) currentFaceList.Add(pmx.FaceList[c + materialFaceStart]);
            // 面の頂点の存在テーブルを取得
            bool[] validTable = IsExistVertex_InList(currentFaceList, vertexIndex, true);
            // 面分割
            List<int> remainingFace = new List<int>(materialFaceLength);
            List<int> splitedFace = new List<int>(materialFaceLength);
            // validTable always has one flag per copied entry, so this length equals the block
            // length again.
            materialFaceLength = validTable.Length;
            for(c = 0; c < materialFaceLength; c++)
            {
                // Stable partition: both the kept and the moved triangles keep their relative
                // order.
                if(validTable[c]) splitedFace.Add(currentFaceList[c]);
                else remainingFace.Add(currentFaceList[c]);
            }
            // Returning false before any write leaves the model unchanged when no triangle has all
            // of its corners in vertexIndex.
            if(splitedFace.Count <= 0) return false;

            // 分離できるなら面の並び替え
            materialFaceLength = remainingFace.Count;
            // Kept triangles refill the start of the block and the selected ones follow, so the
            // combined length and the position of every other material's block stay the same. For
            // example, with 4 triangles and the 2nd and 4th selected, the entries become triangles
            // 1,3 then 2,4.
            for(c = 0; c < materialFaceLength; c++)
            {
                pmx.FaceList[c + materialFaceStart] = remainingFace[c];
            }
            int splitedIndex = materialFaceStart + materialFaceLength;
            materialFaceLength = splitedFace.Count;
            for(c = 0; c < materialFaceLength; c++)
            {
                pmx.FaceList[c + splitedIndex] = splitedFace[c];
            }

            // 新しい材質を作ってコピー
            PmxMaterial currentMaterial = pmx.MaterialList[materialIndex];
            // The new material is built from the current one by this constructor and only its
            // FaceCount is changed here.
            PmxMaterial newMaterial = new PmxMaterial(currentMaterial, false);
            // Setting both counts makes the two consecutive materials cover exactly the rewritten
            // block. If every triangle was selected, the original material is left with FaceCount
            // 0.
            currentMaterial.FaceCount = remainingFace.Count;
            newMaterial.FaceCount = splitedFace.Count;
            // The adjustment call is made while the new material is not yet in the list, and the
            // insert then places it right after the source so its block follows the source's
            // block.
            MaterialIndexAdjust.AutoAdjustMaterialIndex(pmx, MaterialEditType.Add, materialIndex + 1);
            pmx.MaterialList.Insert(materialIndex + 1, newMaterial);
            return true;
        }


        // 材質の入れ替え(隣の物と)
        static public void SwapMaterial(Pmx pmx, int materialIndex, bool up)
        {
            int materialNum = pmx.MaterialList.Count;
            // Out-of-range indices, and moves past either end of the list, return without changing
            // anything.
            if(materialIndex < 0 || materialNum <= materialIndex) return;
            if(up && materialIndex <= 0) return;
            if(!up && materialIndex >= materialNum - 1) return;

            int targetMaterialIndex = materialIndex + (up ? -1 : 1);
            int currentMaterialFaceStart;
            int currentMaterialFaceLength;
            // The out parameters are the point of this call; the returned position list is not
            // used.
            GetFaceIndex_Material(pmx.MaterialList, materialIndex, out currentMaterialFaceStart, out currentMaterialFaceLength);

            int targetMaterialFaceStart;
            int targetMaterialFaceLength;
            GetFaceIndex_Material(pmx.MaterialList, targetMaterialIndex, out targetMaterialFaceStart, out targetMaterialFaceLength);

            // After this swap the "current" variables describe whichever block comes first in
            // FaceList, and the "target" variables describe the one after it.
            if(currentMaterialFaceStart > targetMaterialFaceStart)
            {
                int tmp = currentMaterialFaceStart;
                currentMaterialFaceStart = targetMaterialFaceStart;
                targetMaterialFaceStart = tmp;

                int tmp2 = currentMaterialFaceLength;
                currentMaterialFaceLength = targetMaterialFaceLength;
                targetMaterialFaceLength = tmp2;
            }

            // 元の面
            List<int> sourceFaceList = new List<int>(currentMaterialFaceLength);
            int c;
            for(c = 0; c < currentMaterialFaceLength; c++) sourceFaceList.Add(pmx.FaceList[c + currentMaterialFaceStart]);
            // 対象の面
            List<int> targetFaceList = new List<int>(targetMaterialFaceLength);
            // Both blocks are copied before any write because the writes overlap both ranges.
            for(c = 0; c < targetMaterialFaceLength; c++) targetFaceList.Add(pmx.FaceList[c + targetMaterialFaceStart]);

            // 先に小さい方をいれて
            for(c = 0; c < targetMaterialFaceLength; c++)
            {
                // The later block's entries are written at the earlier start. For counts [6, 9]
                // swapping material 1 up, the 9 entries go to positions 0..8.
                pmx.FaceList[c + currentMaterialFaceStart] = targetFaceList[c];
            }
            // 大きい方を後にいれる
            int targetStart = currentMaterialFaceStart + targetMaterialFaceLength;
            for(c = 0; c < currentMaterialFaceLength; c++)
            {
                pmx.FaceList[c + targetStart] = sourceFaceList[c];
            }

            // 材質を入れ替える
            PmxMaterial mat = pmx.MaterialList[materialIndex];
            // Swapping the list entries last makes each material's FaceCount match the block now
            // at its position.
            pmx.MaterialList[materialIndex] = pmx.MaterialList[targetMaterialIndex];
            pmx.MaterialList[targetMaterialIndex] = mat;
        }


        // 材質から面の一覧を取得(材質の入れ替えで使う)
        static public List<int[]> CreateMaterialFaces(Pmx pmx)
        {
            // Cuts FaceList into one array per material by walking the running offset through the
            // FaceCount values. The sum of FaceCount must not exceed FaceList.Count.
            List<int[]> faceList = new List<int[]>(pmx.MaterialList.Count);
            int faceIndex = 0;
            for(int i = 0; i < pmx.MaterialList.Count; i++)
            {
                PmxMaterial material = pmx.MaterialList[i];
                int c = material.FaceCount;
                int[] face = new int[c];
                for(int j = 0; j < c; j++) face[j] = pmx.FaceList[faceIndex + j];
                faceList.Add(face);
                faceIndex += c;
            }
            return faceList;
        }
        // 材質の入れ替え
        static public void SwapMaterial(Pmx pmx, int ix1, int ix2)
        {
            if(pmx.MaterialList.Count <= 1) return; // 入れ替え対象がない
            if(!IsInRange(pmx.MaterialList, ix1)) return; // 範囲外
            if(!IsInRange(pmx.MaterialList, ix2)) return; // 範囲外

            // 面の情報はそのままに材質だけ入れ替える場合
            List<int[]> faceList = CreateMaterialFaces(pmx);

            int[] faceIndexReMap = new int[pmx.MaterialList.Count];
            int c;
            // The remap starts as the identity, and then the two indices trade places.
            for(c = 0; c < faceIndexReMap.Length; c++) faceIndexReMap[c] = c;
            faceIndexReMap[ix1] = ix2;
            faceIndexReMap[ix2] = ix1;

            pmx.FaceList.Clear();
            // FaceList is rebuilt by concatenating the saved blocks in remapped order. With three
            // materials and ix1 = 0, ix2 = 2 the map is [2, 1, 0], so block 2 comes first. Equal
            // indices rebuild the same order.
            for(c = 0; c < faceIndexReMap.Length; c++) pmx.FaceList.AddRange(faceList[faceIndexReMap[c]]);

            // The adjustment runs after FaceList is rebuilt and before the two material entries
            // are exchanged.
            MaterialIndexAdjust.AutoAdjustMaterialIndex_Swap(pmx, ix1, ix2);

            PmxMaterial _tmp = pmx.MaterialList[ix1];
            pmx.MaterialList[ix1] = pmx.MaterialList[ix2];
            pmx.MaterialList[ix2] = _tmp;
        }

        #region Pmx
        #region 頂点モーフ
        // 頂点モーフを適用したときの頂点を取得して返す
        static public List<PmxVertex> UpdateVertex_MorphState(Pmx pmx, int morphIndex, float rate, bool update)
        {
            // morphIndex is not range-checked here, so it must be valid for MorphList.
            if(pmx.MorphList.Count < 0) return null;
            PmxMorph morph = pmx.MorphList[morphIndex];
            if(!morph.IsVertex && !morph.IsUV) return null;

            List<PmxVertex> retVertexList = null;
            // With update true the model's own vertices are changed and returned. Otherwise
            // CloneList gives a separate deep copy and the model is left as it was.
            if(update) retVertexList = pmx.VertexList;
            else retVertexList = PmdProc.CloneList(pmx.VertexList);

            int morphLinkCount = morph.OffsetList.Count;
            // Every offset is scaled by rate and added to the indexed vertex. Rate 0.5 with offset
            // (0, 2, 0) moves a vertex by (0, 1, 0). Entries whose type does not fit the morph
            // kind are skipped by the as-cast check.
            for(int k = 0; k < morphLinkCount; k++)
            {
                switch(morph.Kind)
                {
                    case PmxMorph.OffsetKind.Vertex:
                        PmxVertexMorph vo = morph.OffsetList[k] as PmxVertexMorph;
                        if(vo == null) continue;
                        retVertexList[vo.Index].Position += vo.Offset * rate;
                        break;
                    case PmxMorph.OffsetKind.UV:
                        PmxUVMorph uvo = morph.OffsetList[k] as PmxUVMorph;
                        if(uvo == null) continue;
                        Vector4 v = uvo.Offset * rate;
                        // A plain UV morph stores a Vector4, but only its X and Y are added to the
                        // two-component UV.
                        retVertexList[uvo.Index].UV += new Vector2(v.X, v.Y);
                        break;
                    case PmxMorph.OffsetKind.UVA1:
                        PmxUVMorph uvo3 = morph.OffsetList[k] as PmxUVMorph;
                        if(uvo3 == null) continue;
                        // The additional-UV kinds add the full four-component offset to the
                        // matching UVA slot, 0 to 3.
                        retVertexList[uvo3.Index].UVA[0] += uvo3.Offset * rate;
                        break;
                    case PmxMorph.OffsetKind.UVA2:
                        PmxUVMorph uvo4 = morph.OffsetList[k] as PmxUVMorph;
                        if(uvo4 == null) continue;
                        retVertexList[uvo4.Index].UVA[1] += uvo4.Offset * rate;
                        break;
                    case PmxMorph.OffsetKind.UVA3:
                        PmxUVMorph uvo5 = morph.OffsetList[k] as PmxUVMorph;
                        if(uvo5 == null) continue;
                        retVertexList[uvo5.Index].UVA[2] += uvo5.Offset * rate;
                        break;
                    case PmxMorph.OffsetKind.UVA4:
                        PmxUVMorph uvo6 = morph.OffsetList[k] as PmxUVMorph;
                        if(uvo6 == null) continue;
                        retVertexList[uvo6.Index].UVA[3] += uvo6.Offset * rate;
                        break;
                }
            }
            return retVertexList;
        }
        
        // 2つの頂点情報の差から頂点モーフを生成
        static public List<PmxVertexMorph> GetVertexMorph_DifferVertex(List<PmxVertex> vertexList1, List<PmxVertex> vertexList2, float limitValue)
        {
            // Vertices are paired by index, and only the range both lists share is compared.
            int count = Math.Min(vertexList1.Count, vertexList2.Count);
            List<PmxVertexMorph> retMorphList = new List<PmxVertexMorph>(count);
            for(int i = 0; i < count; i++)
            {
                PmxVertex v1 = vertexList1[i];
                PmxVertex v2 = vertexList2[i];
                float xd = v2.Position.X - v1.Position.X;
                float yd = v2.Position.Y - v1.Position.Y;
                float zd = v2.Position.Z - v1.Position.Z;
                // A vertex is skipped only when every axis differs by at most limitValue. A
                // difference of (0, 0.0005, 0.01) with limit 0.001 is still kept because of Z.
                if(Math.Abs(xd) <= limitValue && Math.Abs(yd) <= limitValue && Math.Abs(zd) <= limitValue) continue;
                Vector3 vec = new Vector3(xd, yd, zd);
                // The offset is v2 minus v1, so applying it at rate 1 to the first list's vertex
                // gives the second list's position.
                PmxVertexMorph morph = new PmxVertexMorph(i, vec);
                retMorphList.Add(morph);
            }
            return retMorphList;
        }
        
        // 2つの頂点情報の差からUVモーフを生成
        static public List<PmxUVMorph> GetUVMorph_DifferVertex(List<PmxVertex> vertexList1, List<PmxVertex> vertexList2, int uv, float limitValue)
        {
            int count = Math.Min(vertexList1.Count, vertexList2.Count);
            List<PmxUVMorph> retMorphList = new List<PmxUVMorph>(count);
            // uv 0 compares the base UV. Values 1 to 4 select additional UV slots 0 to 3.
            if(uv == 0)
            {
                for(int i = 0; i < count; i++)
                {
                    PmxVertex v1 = vertexList1[i];
                    PmxVertex v2 = vertexList2[i];
                    Vector2 uvd = v2.UV - v1.UV;
                    if(Math.Abs(uvd.X) <= limitValue && Math.Abs(uvd.Y) <= limitValue) continue;
                    PmxUVMorph morph = new PmxUVMorph();
                    morph.Index = i;
                    // The two-component UV difference is stored in X and Y, with Z and W set to
                    // zero.
                    morph.Offset = new Vector4(uvd.X, uvd.Y, 0, 0);
                    retMorphList.Add(morph);
                }
            }
            else
            {
                for(int i = 0; i < count; i++)
                {
                    PmxVertex v1 = vertexList1[i];
                    PmxVertex v2 = vertexList2[i];
                    Vector4 uva = Vector4.Zero;
                    // Any uv outside 1 to 4 leaves the difference at zero, so with a non-negative
                    // limit no morph is produced.
                    switch(uv)
                    {
                        case 1:
                            uva = v2.UVA[0] - v1.UVA[0];
                            break;
                        case 2:
                            uva = v2.UVA[1] - v1.UVA[1];
                            break;
                        case 3:
                            uva = v2.UVA[2] - v1.UVA[2];
                            break;
                        case 4:
                            uva = v2.UVA[3] - v1.UVA[3];
                            break;
                    }
                    // As with positions, a vertex is kept if any one of its four components
                    // differs by more than limitValue.
                    if(Math.Abs(uva.X) <= limitValue && Math.Abs(uva.Y) <= limitValue && Math.Abs(uva.Z) <= limitValue && Math.Abs(uva.W) <= limitValue) continue;
                    PmxUVMorph morph = new PmxUVMorph();
                    morph.Index = i;
                    morph.Offset = uva;
                    retMorphList.Add(morph);
                }
            }
            return retMorphList;
        }
        #endregion
        
        #region 検索系
        // 骨が含まれている表示枠を検索する
        static public PmxNode FindBoneNode(Pmx pmx, int boneIndex, out int elx)
        {
            elx = -1;
            // Nodes and their elements are scanned in list order, and the first element that is a
            // bone with this index wins.
            for(int i = 0; i < pmx.NodeList.Count; i++)
            {
                PmxNode node = pmx.NodeList[i];
                for(int j = 0; j < node.ElementList.Count; j++)
                {
                    PmxNode.NodeElement e = node.ElementList[j];
                    if(e.ElementType == PmxNode.ElementType.Bone && e.Index == boneIndex)
                    {
                        // elx is the element's position inside the returned node's ElementList.
                        // When no match exists, elx stays -1 and null is returned.
                        elx = j;
                        return node;
                    }
                }
            }
            return null;
        }
        // モーフが含まれている表示枠を検索する
        static public PmxNode FindMorphNode(Pmx pmx, int morphIndex, out int elx)
        {
            elx = -1;
            // Same first-match search as FindBoneNode, but only Morph elements are matched, so a
            // bone with the same number is ignored.
            for(int i = 0; i < pmx.NodeList.Count; i++)
            {
                PmxNode node = pmx.NodeList[i];
                for(int j = 0; j < node.ElementList.Count; j++)
                {
                    PmxNode.NodeElement e = node.ElementList[j];
                    if(e.ElementType == PmxNode.ElementType.Morph && e.Index == morphIndex)
                    {
                        elx = j;
                        return node;
                    }
                }
            }
            return null;
        }
        #endregion
        #endregion
    }
}
