/*
 * Keeps vertex-morph or UV-morph offsets in a square float4 texture. Callers size it with
 * GetRequireTexSize and construct it, which uploads a zeroed buffer. SetVertexValue then writes
 * one texel per vertex offset, and SetUVValue writes two texels per UV entry. Both upload the
 * whole buffer afterwards. Texels beyond the given array keep whatever they held before.
 */
using System;
using SlimDX;
using SlimDX.Direct3D9;

namespace PMDEditor
{

    // 頂点のオフセットを格納するテクスチャ
    // 二次元テクスチャを使用するようにしたので、全部区別なしに統合する
    /// <summary>
    /// 頂点・UVモーフオフセットをバインドするテクスチャを作成、管理するクラス。
    /// </summary>
    public class MorphTexture : IDisposable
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
        /// 指定したオフセット数のテクスチャサイズを取得する。
        /// </summary>
        /// <param name="offsetCount"></param>
        /// <returns></returns>
        public static int GetRequireTexSize(int offsetCount)
        {
            // One texel per offset, unlike the four per matrix in MatrixTexture. For example, 20
            // offsets exceed 4x4 (16), so the result is 8, while exactly 16 offsets give 4. Zero
            // returns 4, and the largest possible result is 8192.
            int prev = 0;
            int now = 4;
            if (offsetCount == 0) return now;

            for (int i = 2; i <= 12; i++)
            {
                int total = now * now;
                if (prev * prev < offsetCount && offsetCount <= total) break;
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
        public MorphTexture(Device d, int size, int count = -1)
        {
            // Same single-level, managed, four-float format as the other data textures.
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
        /// 頂点オフセットのデータをテクスチャに書き込む
        /// </summary>
        /// <param name="val"></param>
        public void SetVertexValue(VertexOffsetData[] val)
        {
            // Entry i goes to texel i with X, Y and Z only, and W is left as it was. Texels past
            // count are not cleared.
            int count = Math.Min(m_buf.Length, val.Length);
            for (int i = 0; i < count; i++)
            {
                m_buf[i].X = val[i].Offset.X;
                m_buf[i].Y = val[i].Offset.Y;
                m_buf[i].Z = val[i].Offset.Z;
            }
            UpdateTexture();
        }

        /// <summary>
        /// UVオフセットのデータをテクスチャに書き込む
        /// </summary>
        /// <param name="val"></param>
        public void SetUVValue(UVOffsetData[] val)
        {
            // Capacity is halved because entry i takes texels 2i and 2i+1, holding UV and then
            // UVA1. UVA2 to UVA4 are not stored.
            int count = Math.Min(m_buf.Length / 2, val.Length);
            int j = 0;
            for (int i = 0; i < count; i++)
            {
                m_buf[j].X = val[i].UV.X;
                m_buf[j].Y = val[i].UV.Y;
                m_buf[j].Z = val[i].UV.Z;
                m_buf[j].W = val[i].UV.W;
                j++;

                m_buf[j].X = val[i].UVA1.X;
                m_buf[j].Y = val[i].UVA1.Y;
                m_buf[j].Z = val[i].UVA1.Z;
                m_buf[j].W = val[i].UVA1.W;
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
            // Uploads the whole buffer, including texels not written by the last Set call.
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
