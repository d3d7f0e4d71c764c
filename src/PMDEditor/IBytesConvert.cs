namespace PMDEditor
{
    /// <summary>
    /// バイト列に変換できるようにする
    /// </summary>
    public interface IBytesConvert
    {
        ///<summary>値のバイト数を取得する</summary>
        int ByteCount { get; }
        ///<summary>バイト列に変換する</summary>
        byte[] ToBytes();
        ///<summary>指定したインデックスから値を取得する</summary>
        void FromBytes(byte[] bytes, int startIndex);
    }
}
