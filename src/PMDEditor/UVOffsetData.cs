/*
 * Holds one vertex's UV-morph slot: its index plus offsets for the base UV and four additional UV
 * channels. CreateUVOffsets collects each vertex referenced by any UV-type morph once, in order of
 * first appearance, and counts them by morph kind. CreateIndexConvertTable maps a model vertex
 * index to its slot, or -1. MorphTexture.SetUVValue stores only UV and UVA1 of each slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SlimDX;

namespace PMDEditor
{
    /// <summary>
    /// テクスチャに書き込む、UVオフセット用のデータを管理する構造体。
    /// </summary>
    public struct UVOffsetData
    {
        /// <summary>
        /// 頂点のインデックス値
        /// </summary>
        public int Index;
        /// <summary>
        /// オフセットデータ値
        /// </summary>
        public Vector4 UV;
        /// <summary>
        /// オフセットデータ値
        /// </summary>
        public Vector4 UVA1;
        /// <summary>
        /// オフセットデータ値
        /// </summary>
        public Vector4 UVA2;
        /// <summary>
        /// オフセットデータ値
        /// </summary>
        public Vector4 UVA3;
        /// <summary>
        /// オフセットデータ値
        /// </summary>
        public Vector4 UVA4;

        /// <summary>
        /// オフセットのみクリアする
        /// </summary>
        public void OffsetClear()
        {
            // Index is kept. On a copied struct, only the copy is cleared.
            UV = Vector4.Zero;
            UVA1 = Vector4.Zero;
            UVA2 = Vector4.Zero;
            UVA3 = Vector4.Zero;
            UVA4 = Vector4.Zero;
        }

        /// <summary>
        /// UVモーフのデータを作成する
        /// データの並び方に注意
        /// </summary>
        /// <param name="pmd"></param>
        /// <returns></returns>
        public static UVOffsetData[] CreateUVOffsets(Pmx pmd, out int uv, out int uva)
        {
            // The vertex count is used only as an initial capacity.
            List<UVOffsetData> temp = new List<UVOffsetData>(pmd.VertexList.Count);
            Dictionary<int, int> added = new Dictionary<int, int>(pmd.VertexList.Count);

            int count = 0;
            // uv and uva count distinct vertices by the kind of the morph that first references
            // them. A vertex first seen in a UV morph counts only toward uv, even if a later UVA
            // morph uses it.
            uv = 0;
            uva = 0;
            int morphCount = pmd.MorphList.Count;
            for (int i = 0; i < morphCount; i++)
            {
                PmxMorph morph = pmd.MorphList[i];
                // IsUV selects the morphs, and Kind then splits them: any IsUV morph whose Kind is
                // not UV counts toward uva.
                if (morph.IsUV)
                {
                    int offsetCount = morph.OffsetList.Count;
                    for (int j = 0; j < offsetCount; j++)
                    {
                        // Every offset in an IsUV morph is cast to PmxUVMorph, and the cast throws
                        // if one is a different type.
                        int index = ((PmxUVMorph)morph.OffsetList[j]).Index;
                        if (!added.ContainsKey(index))
                        {
                            // For example, morph A (UV) with vertices 5 and 2, then morph B
                            // (additional UV) with 2 and 9, give slots [5, 2, 9], uv=2 and uva=1.
                            added.Add(index, count++);

                            UVOffsetData d = new UVOffsetData();
                            d.Index = index;
                            temp.Add(d);
                            if (morph.Kind == PmxMorph.OffsetKind.UV) uv++; else uva++;
                        }
                    }
                }
            }

            return temp.ToArray();
        }

        /// <summary>
        /// 頂点インデックスの関係表を作る。　中身はUVOffsetDataのデータ中Index
        /// </summary>
        /// <param name="pmx"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static int[] CreateIndexConvertTable(Pmx pmx, UVOffsetData[] offset)
        {
            int vertexCount = pmx.VertexList.Count;

            // 配列を生成し-1を代入
            int[] conv = new int[vertexCount];
            // -1 marks vertices that no UV morph touches.
            for (int i = 0; i < vertexCount; i++) conv[i] = -1;

            // PmxStaticで使ってるpmx.MorphIndexTableの変形相当
            // 該当するインデックスがオフセットのど真ん中に来ている
            // 置いてある場所もオフセット中に置いて有るので、単なる索引として使える
            int length = offset.Length;
            for (int i = 0; i < length; i++)
            {
                int index = offset[i].Index;
                // With the slots [5, 2, 9] from above, conv[5]=0, conv[2]=1, conv[9]=2, and every
                // other entry stays -1.
                if (PmdProc.IsInRange(conv, index)) conv[offset[i].Index] = i;
            }
            return conv;
        }
    }
}
