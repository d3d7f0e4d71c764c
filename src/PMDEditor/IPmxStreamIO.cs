using System.IO;

using PEPlugin.Base;

namespace PMDEditor
{
    /// <summary>
    /// ストリーム入出力
    /// </summary>
    public interface IPmxStreamIO
    {
        /// <summary>
        /// ストリーム入力
        /// </summary>
        /// <param name="s">ストリーム</param>
        /// <param name="f">要素情報</param>
        void FromStreamEx(Stream s, PmxElementFormat f = null);
        /// <summary>
        /// ストリーム出力
        /// </summary>
        /// <param name="s">ストリーム</param>
        /// <param name="f">要素情報</param>
        void ToStreamEx(Stream s, PmxElementFormat f = null);
    }
}
