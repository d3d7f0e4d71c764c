/*
 * Holds the index, position and normal of a vertex that uses SDEF deformation, and builds two
 * lookups from a Pmx. CreateSDEFVertex lists each SDEF vertex in vertex order with position and
 * normal left at zero. CreateIndexConvertTable maps a model vertex index to its slot in that list,
 * or -1. The Position and Normal pairs match the two-texel layout that VertexPNTexture.SetValue
 * writes for this type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SlimDX;

namespace PMDEditor
{
    /// <summary>
    /// テクスチャに書き込む、SDEF頂点の座標・法線データを管理する構造体。
    /// </summary>
    public struct SDEFVertexData
    {
        /// <summary>
        /// 頂点のインデックス値
        /// </summary>
        public int Index;
        /// <summary>
        /// 頂点位置データ値
        /// </summary>
        public Vector3 Position;
        /// <summary>
        /// 法線ベクトルデータ値
        /// </summary>
        public Vector3 Normal;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="index"></param>
        /// <param name="pos"></param>
        /// <param name="normal"></param>
        public SDEFVertexData(int index, Vector3 pos, Vector3 normal)
        {
            Index = index;
            Position = pos;
            Normal = normal;
        }

        /// <summary>
        /// オフセットのみクリアする
        /// </summary>
        public void OffsetClear()
        {
            // Index is kept. On an array element this clears the slot in place, but on a copied
            // struct it clears only the copy.
            Position.X = 0;
            Position.Y = 0;
            Position.Z = 0;
            Normal.X = 0;
            Normal.Y = 0;
            Normal.Z = 0;
        }

        /// <summary>
        /// SDEF用のデータを作成する。
        /// </summary>
        /// <param name="pmx"></param>
        /// <returns></returns>
        public static SDEFVertexData[] CreateSDEFVertex(Pmx pmx)
        {
            // The full vertex count is the upper bound on how many SDEF vertices there can be.
            List<SDEFVertexData> temp = new List<SDEFVertexData>(pmx.VertexList.Count);
            Dictionary<int, int> added = new Dictionary<int, int>(pmx.VertexList.Count);
            int count = 0;

            int cc = pmx.VertexList.Count;
            for (int i = 0; i < cc; i++)
            {
                PmxVertex ver = pmx.VertexList[i];
                // Only vertices whose Deform is SDEF get a slot.
                if (ver.Deform == PmxVertex.DeformType.SDEF)
                {
                    if (!added.ContainsKey(i))
                    {
                        // The dictionary value is the slot number, which equals the entry's
                        // position in temp.
                        added.Add(i, count++);
                        // Position and Normal start as zero vectors for the caller to fill.
                        temp.Add(new SDEFVertexData() { Index = i });
                    }
                }
            }

            return temp.ToArray();
        }

        /// <summary>
        /// 頂点インデックスの関係表を作る。
        /// </summary>
        /// <param name="pmx"></param>
        /// <param name="arr"></param>
        /// <returns></returns>
        public static int[] CreateIndexConvertTable(Pmx pmx, SDEFVertexData[] arr)
        {
            int vertexCount = pmx.VertexList.Count;

            // 配列を生成し-1を代入
            int[] conv = new int[vertexCount];
            // -1 marks vertices that have no SDEF slot.
            for (int i = 0; i < vertexCount; i++) conv[i] = -1;

            // PmxStaticで使ってるpmx.MorphIndexTableの変形相当
            // 該当するインデックスがオフセットのど真ん中に来ている
            // 置いてある場所もオフセット中に置いて有るので、単なる索引として使える
            int length = arr.Length;
            for (int i = 0; i < length; i++)
            {
                int index = arr[i].Index;
                // For example, if vertices 3 and 7 are SDEF, arr holds [3, 7], so conv[3]=0,
                // conv[7]=1 and every other entry stays -1.
                if (PmdProc.IsInRange(conv, index)) conv[arr[i].Index] = i;
            }
            return conv;
        }
    }
}
