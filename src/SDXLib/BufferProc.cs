using SlimDX.Direct3D9;

namespace SDXLib
{
    // 重要！ メモリにデータを転送後は、バッファの変更前に毎回バッファを生成し直すこと。

    /// <summary>
    /// アプリケーションに使用する、複数オブジェクト共有のバッファ作成用の関数群。
    /// </summary>
    public static class BufferProc
    {

        /// <summary>
        /// 頂点バッファに配列型のデータを流し込む。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="buf"></param>
        /// <param name="array"></param>
        public static void SetVertexData<T>(VertexBuffer buf, T[] array) where T : struct
        {
            // Lock(0, 0) locks the whole buffer; the array is written from the start, so it must
            // not be longer than the buffer, and a shorter array leaves the tail bytes as they
            // were.
            SlimDX.DataStream ds = buf.Lock(0, 0, LockFlags.None);
            ds.WriteRange<T>(array);
            buf.Unlock();
        }
        /// <summary>
        /// インデックスバッファに配列型のデータを流し込む。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="buf"></param>
        /// <param name="array"></param>
        public static void SetIndexData<T>(IndexBuffer buf, T[] array) where T : struct
        {
            // Same rule as the vertex path: the whole index buffer is locked and the array is
            // written from offset zero, so its element size must match the buffer's index format.
            SlimDX.DataStream ds = buf.Lock(0, 0, LockFlags.None);
            ds.WriteRange<T>(array);
            buf.Unlock();
        }
    }

}
