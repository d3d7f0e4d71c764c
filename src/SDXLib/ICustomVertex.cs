namespace SDXLib
{
    using SlimDX.Direct3D9;

    /// <summary>
    /// 頂点定義用
    /// </summary>
    public interface ICustomVertex
    {
        /// <summary>データ形式</summary>
        VertexFormat Format { get; }

        /// <summary>1頂点あたりのデータのバイト数</summary>
        int StrideSize { get; }
    }
}
