/*
 * Represents one shared toon texture file name of a PMD model and converts it to and from the
 * fixed 100-byte PMD field and the v1 string form of PmxStreamHelper. Static helpers produce the
 * default names toon01.bmp through toon10.bmp and a reverse table from those names to their
 * indexes, which the PMD model uses to fill its ten shared toon slots.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PMDEditor
{
    /// <summary>
    /// PMDのトゥーンテクスチャファイル名リストであるトゥーン名
    /// </summary>
    public class PMD_ToonName : IBytesConvert, IPmxStreamIO, System.ICloneable
    {
        /// <summary>
        /// ファイル名、バイト数
        /// </summary>
        public const int NameBytes = 100;

        /// <summary>
        /// 1項のバイト数
        /// </summary>
        public static readonly int UnitBytes = NameBytes;

        /// <summary>
        /// トゥーンファイル名
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// デフォルトのトゥーンファイル名を取得する
        /// </summary>
        /// <param name="n">インデックス</param>
        /// <returns></returns>
        public static string GetDefaultToonName(int n)
        {
            // The index is shifted by one and padded to at least two digits, so n = 0 gives
            // toon01.bmp, n = 9 gives toon10.bmp and n = 99 gives toon100.bmp.
            return "toon" + (n + 1).ToString("00") + ".bmp";
        }

        /// <summary>
        /// デフォルトトゥーンファイル名とnの対応テーブルを取得する
        /// </summary>
        /// <returns>LocalTable[name] = n</returns>
        public static Dictionary<string, int> GetDefaultToonTable()
        {
            // This inverts GetDefaultToonName for indexes 0 to 9; for example, "toon03.bmp" maps
            // to 2. The ten names are distinct, so Add never meets a duplicate key, and any other
            // name is absent from the table.
            Dictionary<string, int> ret = new Dictionary<string, int>(10);
            for (int i = 0; i < 10; i++)
            {
                ret.Add(PMD_ToonName.GetDefaultToonName(i), i);
            }
            return ret;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public PMD_ToonName()
        {
            // A default instance holds an empty name, not one of the default toon files.
            Clear();
        }

        /// <summary>
        /// 名前で初期化
        /// </summary>
        /// <param name="name">ファイル名</param>
        public PMD_ToonName(string name)
        {
            Name = name; // 実体は短くならない
        }

        /// <summary>
        /// コピー
        /// </summary>
        /// <param name="toonName">コピー元</param>
        public PMD_ToonName(PMD_ToonName toonName)
        {
            Name = toonName.Name;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Clear()
        {
            Name = "";
        }

        #region IBytesConvert メンバ

        /// <summary>
        /// バイト数を表す数値
        /// </summary>
        public int ByteCount
        {
            // The size is fixed whatever Name holds, since every toon entry takes the same width.
            get { return PMD_ToonName.UnitBytes; }
        }

        /// <summary>
        /// Byte配列へ変換する
        /// </summary>
        /// <returns>結果に該当するバイト列挿</returns>
        public byte[] ToBytes()
        {
            // The buffer always has NameBytes bytes, and any bytes SetString leaves untouched stay
            // zero.
            byte[] r = new byte[PMD_ToonName.NameBytes];
            BytesStringProc.SetString(r, Name, 0, 253);
            return r;
        }

        /// <summary>
        /// Byte配列から構造体情報に変換する
        /// </summary>
        /// <param name="bytes">Pmdバイト配列</param>
        /// <param name="startIndex">開始インデックス</param>
        public void FromBytes(byte[] bytes, int startIndex)
        {
            byte[] readbytes = new byte[PMD_ToonName.NameBytes];
            // Exactly NameBytes bytes are read from startIndex, and Array.Copy throws if fewer
            // than that remain in bytes.
            Array.Copy(bytes, startIndex, readbytes, 0, readbytes.Length);
            // 文字戻し
            Name = BytesStringProc.GetString(readbytes, 0);
        }

        #endregion

        #region IPmxStreamIO メンバ

        /// <summary>
        /// バイナリへの入力を行う
        /// </summary>
        /// <param name="s">ストリーム</param>
        /// <param name="f">各種データフォーマット情報</param>
        /// <remarks>PMXはENCODINGとか$文字があってよく分からないが、実際のPMXファイルではUTF8が使われている模様</remarks>
        public void FromStreamEx(System.IO.Stream s, PmxElementFormat f = null)
        {
            // The format argument f is not used by either stream method.
            Name = PmxStreamHelper.ReadString_v1(s);
        }

        /// <summary>
        /// バイナリへの出力を行う
        /// </summary>
        /// <param name="s">ストリーム</param>
        /// <param name="f">各種データフォーマット情報</param>
        /// <remarks>$文字は乗らない模様</remarks>
        public void ToStreamEx(System.IO.Stream s, PmxElementFormat f = null)
        {
            PmxStreamHelper.WriteString_v1(s, Name);
        }

        #endregion

        object System.ICloneable.Clone()
        {
            // The clone gets the same Name string. Because strings are immutable, renaming either
            // instance does not affect the other.
            PMD_ToonName r = new PMD_ToonName(this);
            return r;
        }

        /// <summary>
        /// コピーを作成する
        /// </summary>
        /// <returns></returns>
        public PMD_ToonName Clone()
        {
            PMD_ToonName r = new PMD_ToonName(this);
            return r;
        }

        /// <summary>ファイル名</summary>
        public string _name;
    }
}
