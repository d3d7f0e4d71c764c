/*
 * Stores vertex position and normal pairs in a square float4 texture, with two texels per vertex:
 * position first, then normal, both with W set to 1. GetRequireTexSize sizes the texture for twice
 * the vertex count, and the constructor uploads a zeroed buffer. SetValue accepts either separate
 * position and normal arrays or SDEFVertexData entries, fills the pairs and uploads the whole
 * buffer. Texels beyond the written pairs keep their earlier contents.
 */
using System;
using SlimDX;
using SlimDX.Direct3D9;

namespace PMDEditor
{
    /// <summary>
    /// 頂点座標・法線を書き込むテクスチャを作成、管理するクラス。
    /// </summary>
    public class VertexPNTexture : IDisposable
    {
        /// <summary>
        /// テクスチャ。
        /// </summary>
        public Texture m_tex;
        /// <summary>
        /// テクスチャに書き込むための配列。
        /// </summary>
        public Vector4[] m_buf;

        /// <summary>
        /// テクスチャ。
        /// </summary>
        public Texture Tex
        {
            get { return m_tex; }
        }

        /// <summary>
        /// 指定した頂点数のテクスチャサイズを取得する。
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public static int GetRequireTexSize(int count)
        {
            // Two texels per vertex, so 10 vertices need 20 texels, which exceeds 4x4 (16) and
            // gives 8. Zero returns 4. The loop allows nine doublings, so 2048 is the largest side
            // returned.
            int prev = 0;
            int now = 4;
            if (count == 0) return now;

            int offset = count * 2;
            for (int i = 2; i <= 10; i++)
            {
                int total = now * now;
                if (prev * prev < offset && offset <= total) break;
                prev = now;
                now *= 2;
            }
            return now;
        }

        int m_size;
        public int TexSize
        {
            get { return m_size; }
            set { m_size = value; }
        }

        int m_count;
        public int Count
        {
            get { return m_count; }
            set { m_count = value; }
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="d"></param>
        /// <param name="size"></param>
        public VertexPNTexture(Device d, int size, int count = -1)
        {
            // Same single-level, managed, four-float format as the matrix and morph textures.
            m_tex = new Texture(d, size, size, 1, SlimDX.Direct3D9.Usage.None, Format.A32B32G32R32F, Pool.Managed);
            TexSize = size;
            int length = size * size;
            m_buf = new Vector4[length];
            // テクスチャ中に書き込む
            UpdateTexture();
            // Defaults to -1. This class does not read it.
            Count = count;
        }

        /// <summary>
        /// 頂点座標、法線のデータをテクスチャに書き込む
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="normal"></param>
        public void SetValue(Vector3[] pos, Vector3[] normal)
        {
            // バッファの書き込みに使える数
            int count = Math.Min(m_buf.Length / 2, Math.Min(pos.Length, normal.Length));
            // The count is limited by half the texel count and by the shorter input array. Vertex
            // i goes to texels 2i and 2i+1, so side 4 holds 8 vertices.
            int j = 0;
            for (int i = 0; i < count; i++)
            {
                m_buf[j].X = pos[i].X;
                m_buf[j].Y = pos[i].Y;
                m_buf[j].Z = pos[i].Z;
                // W is fixed at 1 for both the position and the normal texel.
                m_buf[j].W = 1.0f;
                j++;

                m_buf[j].X = normal[i].X;
                m_buf[j].Y = normal[i].Y;
                m_buf[j].Z = normal[i].Z;
                m_buf[j].W = 1.0f;
                j++;
            }
            UpdateTexture();
        }

        /// <summary>
        /// 頂点座標、法線のデータをテクスチャに書き込む
        /// </summary>
        /// <param name="val"></param>
        public void SetValue(SDEFVertexData[] val)
        {
            // バッファの書き込みに使える数
            int count = Math.Min(m_buf.Length / 2, val.Length);
            // Same layout as the array overload, taken from Position and Normal. Index is not
            // written, so the texel pair follows the slot order from CreateSDEFVertex.
            int j = 0;
            for (int i = 0; i < count; i++)
            {
                m_buf[j].X = val[i].Position.X;
                m_buf[j].Y = val[i].Position.Y;
                m_buf[j].Z = val[i].Position.Z;
                m_buf[j].W = 1.0f;
                j++;

                m_buf[j].X = val[i].Normal.X;
                m_buf[j].Y = val[i].Normal.Y;
                m_buf[j].Z = val[i].Normal.Z;
                m_buf[j].W = 1.0f;
                j++;
            }
            UpdateTexture();
        }

        /// <summary>
        /// バッファをテクスチャに書き込む。
        /// </summary>
        public void UpdateTexture()
        {
            // テクスチャの書き込み
            DataRectangle data = m_tex.LockRectangle(0, LockFlags.None);
            // Uploads the whole buffer, including pairs not written by the last SetValue.
            data.Data.WriteRange(m_buf);
            m_tex.UnlockRectangle(0);
        }

        /// <summary>
        /// メモリを解放する。
        /// </summary>
        public void Dispose()
        {
            // Nulling the field makes a second Dispose a no-op.
            if (m_tex != null)
            {
                m_tex.Dispose();
                m_tex = null;
            }
        }
    }
}
