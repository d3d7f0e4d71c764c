/*
 * Holds one vertex's vertex-morph slot: its index and a position offset. CreateVertexOffsets
 * collects each vertex referenced by any vertex-kind morph once, in order of first appearance,
 * with the offset left at zero. CreateIndexConvertTable maps a model vertex index to its slot, or
 * -1. MorphTexture.SetVertexValue writes slot i into texel i, so the table also gives a vertex's
 * texel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SlimDX;

namespace PMDEditor
{
    /// <summary>
    /// テクスチャに書き込む、頂点オフセット用のデータを管理する構造体。
    /// </summary>
    public struct VertexOffsetData
    {
        /// <summary>
        /// 頂点のインデックス値
        /// </summary>
        public int Index;
        /// <summary>
        /// オフセットデータ値
        /// </summary>
        public Vector3 Offset;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="index"></param>
        /// <param name="offset"></param>
        public VertexOffsetData(int index, Vector3 offset)
        {
            // Stores the two values as given.
            Index = index;
            Offset = offset;
        }

        /// <summary>
        /// オフセットのみクリアする
        /// </summary>
        public void OffsetClear()
        {
            // Index is kept. On a copied struct, only the copy is cleared.
            Offset.X = 0;
            Offset.Y = 0;
            Offset.Z = 0;
        }

        /// <summary>
        /// 変形したインデックスのみの情報を作成する。
        /// </summary>
        /// <returns></returns>
        public static VertexOffsetData[] CreateVertexOffsets(Pmx pmx)
        {
            // The vertex count is used only as an initial capacity.
            List<VertexOffsetData> temp = new List<VertexOffsetData>(pmx.VertexList.Count);
            Dictionary<int, int> added = new Dictionary<int, int>(pmx.VertexList.Count);
            int count = 0;

            int morphCount = pmx.MorphList.Count;
            for (int i = 0; i < morphCount; i++)
            {
                PmxMorph morph = pmx.MorphList[i];
                // Only morphs whose Kind is Vertex are scanned. UV and other kinds are ignored.
                if (morph.Kind == PmxMorph.OffsetKind.Vertex)
                {
                    int offsetCount = morph.OffsetList.Count;
                    for (int j = 0; j < offsetCount; j++)
                    {
                        // Each offset in a vertex morph is cast to PmxVertexMorph, and the cast
                        // throws if one is a different type.
                        int index = ((PmxVertexMorph)morph.OffsetList[j]).Index;

                        // The first morph to reference a vertex sets its slot. For example, morph
                        // A with vertices 4 and 1, then morph B with 1 and 6, give [4, 1, 6].
                        if (!added.ContainsKey(index))
                        {
                            added.Add(index, count++);
                            VertexOffsetData data = new VertexOffsetData();
                            data.Index = index;
                            temp.Add(data);
                        }
                    }
                }
            }

            // Offsets start at zero for the caller to fill.
            return temp.ToArray();
        }

        /// <summary>
        /// 頂点インデックスの関係表を作る。   中身はVertexOffsetDataのデータ中Index
        /// </summary>
        /// <param name="pmx"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static int[] CreateIndexConvertTable(Pmx pmx, VertexOffsetData[] offset)
        {
            int vertexCount = pmx.VertexList.Count;

            // 配列を生成し-1を代入
            int[] conv = new int[vertexCount];
            // -1 marks vertices that no vertex morph touches.
            for (int i = 0; i < vertexCount; i++) conv[i] = -1;

            // PmxStaticで使ってるpmx.MorphIndexTableの変形相当
            // 該当するインデックスがオフセットのど真ん中に来ている
            // 置いてある場所もオフセット中に置いて有るので、単なる索引として使える
            int length = offset.Length;
            for (int i = 0; i < length; i++)
            {
                int index = offset[i].Index;
                // With the slots [4, 1, 6] from above, conv[4]=0, conv[1]=1, conv[6]=2, and every
                // other entry stays -1.
                if (PmdProc.IsInRange(conv, index)) conv[offset[i].Index] = i;
            }
            return conv;
        }
    }
}
