/*
 * Packs an array of 4x4 matrices into a square A32B32G32R32F texture, using four texels per matrix
 * with one texel per row. Callers pick a side length with GetRequireTexSize, construct the
 * texture, then call SetMatrix whenever the matrices change. SetMatrix copies into m_matrix and
 * pads unused slots with identity. Update then rebuilds m_buf from m_matrix and uploads it, so the
 * texture follows m_matrix after each call. Count is only stored here.
 */
using SlimDX;
using SlimDX.Direct3D9;
using System;

namespace PMDEditor
{
    /// <summary>
    /// ボーンの行列を書き込む用のテクスチャを作成、管理するクラス。
    /// </summary>
    public class MatrixTexture : IDisposable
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
        /// テクスチャに書き込む行列の配列。
        /// </summary>
        public Matrix[] m_matrix;

        /// <summary>
        /// テクスチャ。
        /// </summary>
        public Texture Tex
        {
            get { return m_tex; }
        }

        /// <summary>
        /// 指定したボーン数のテクスチャサイズを取得する。
        /// </summary>
        /// <param name="boneCount"></param>
        /// <returns></returns>
        public static int GetRequireTexSize(int boneCount)
        {
            // Doubles the side from 4 until the side squared holds four texels per bone. For
            // example, 5 bones need 20 texels, and 4x4 holds only 16, so the result is 8 (64
            // texels). Zero bones return 4, and if no size fits, eleven doublings end at 8192.
            int prev = 0;
            int now = 4;
            if (boneCount == 0) return now;

            // ステップ1回に頂点4個使用
            int offset = boneCount * 4;
            for (int i = 2; i <= 12; i++)
            {
                // ステップ1回に頂点4個使用
                int total = now * now;
                // 4 bones need exactly 16 texels, which still fits in side 4 because the upper
                // bound is inclusive.
                if (prev * prev < offset && offset <= total) break;
                prev = now;
                now *= 2;
            }
            return now;
        }

        /// <summary>
        /// Side length in texels that was passed to the constructor.
        /// </summary>
        int m_size;
        public int TexSize
        {
            get { return m_size; }
            set { m_size = value; }
        }

        /// <summary>
        /// Defaults to -1 from the constructor. This class does not read it.
        /// </summary>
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
        public MatrixTexture(Device d, int size, int count = -1)
        {
            // A single mip level in the managed pool. Each texel is four 32-bit floats, which is
            // the size of one Vector4 in m_buf.
            m_tex = new Texture(d, size, size, 1, SlimDX.Direct3D9.Usage.None, Format.A32B32G32R32F, Pool.Managed);
            TexSize = size;
            int length = size * size;
            m_buf = new Vector4[length];
            
            // ステップ1回に頂点4個使用
            length /= 4;

            // Matrix capacity is a quarter of the texel count, so side 8 gives 64 texels and 16
            // matrices.
            m_matrix = new Matrix[length];
            // 念のため初期化しておく
            for (int i = 0; i < length; i++) m_matrix[i] = Matrix.Identity;
            
            Count = count;
            // Uploads the identity matrices at once, so the texture holds defined data before the
            // first SetMatrix.
            Update();
        }

        /// <summary>
        /// 頂点オフセットのデータをテクスチャに書き込む
        /// </summary>
        /// <param name="matrix"></param>
        public void SetMatrix(Matrix[] matrix)
        {
            // Always uploads to the texture as part of the call.
            SetMatrix(matrix, true);
        }

        /// <summary>
        /// 頂点オフセットのデータをテクスチャに書き込む
        /// </summary>
        /// <param name="matrix"></param>
        public void SetMatrix(Matrix[] matrix, bool update)
        {
            // Input matrices beyond the capacity are dropped. If there are fewer, the remaining
            // slots are reset to identity below.
            int count = Math.Min(m_matrix.Length, matrix.Length);
            int i = 0;
            for (i = 0; i < count; i++)
            {
                m_matrix[i] = matrix[i];
            }
            // あまりについては念のため初期化しておく
            for (int j = i; j < m_matrix.Length; j++)
            {
                m_matrix[j] = Matrix.Identity;
            }
            Update();
        }

        /// <summary>
        /// テクスチャを更新する。
        /// </summary>
        public void Update()
        {
            // The buffer must be rebuilt before the upload, or the texture would receive the
            // previous matrices.
            UpdateMatrixBuffer();
            UpdateTexture();
        }

        /// <summary>
        /// 行列情報を128bitイメージのバッファに変換する。
        /// </summary>
        public void UpdateMatrixBuffer()
        {
            // Row r of matrix i goes to texel 4*i + r. For example, matrix 2 row 3 lands in texel
            // 11, and at side 8 two matrices share one texture row.
            int j = 0;
            int matNum = m_matrix.Length;
            for (int i = 0; i < matNum; i++)
            {
                m_buf[j].X = m_matrix[i].M11;
                m_buf[j].Y = m_matrix[i].M12;
                m_buf[j].Z = m_matrix[i].M13;
                m_buf[j].W = m_matrix[i].M14;
                j++;

                m_buf[j].X = m_matrix[i].M21;
                m_buf[j].Y = m_matrix[i].M22;
                m_buf[j].Z = m_matrix[i].M23;
                m_buf[j].W = m_matrix[i].M24;
                j++;

                m_buf[j].X = m_matrix[i].M31;
                m_buf[j].Y = m_matrix[i].M32;
                m_buf[j].Z = m_matrix[i].M33;
                m_buf[j].W = m_matrix[i].M34;
                j++;

                m_buf[j].X = m_matrix[i].M41;
                m_buf[j].Y = m_matrix[i].M42;
                m_buf[j].Z = m_matrix[i].M43;
                m_buf[j].W = m_matrix[i].M44;
                j++;
            }
        }

        /// <summary>
        /// バッファをテクスチャに書き込む。
        /// </summary>
        public void UpdateTexture()
        {
            // テクスチャの書き込み
            DataRectangle data = m_tex.LockRectangle(0, LockFlags.None);
            // The whole buffer is written as one contiguous run from the first texel of level 0,
            // then the level is unlocked.
            data.Data.WriteRange(m_buf);
            m_tex.UnlockRectangle(0);
        }

        /// <summary>
        /// メモリを解放する。
        /// </summary>
        public void Dispose()
        {
            // Nulling the field makes a second Dispose a no-op. Tex returns null afterwards.
            if (m_tex != null)
            {
                m_tex.Dispose();
                m_tex = null;
            }
        }
    }
}
