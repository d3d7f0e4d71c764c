/*
 * Holds the header of a PMD model: a three-byte identifier, a float version, the model name, the
 * comment and English variants of both. There are two serial forms. ToBytes and FromBytes handle a
 * fixed 283-byte block of identifier, version, name and comment, without the English strings.
 * ToStreamEx and FromStreamEx write the version and all four strings through PmxStreamHelper,
 * without the identifier. Both constructors run Clear, which sets the identifier to the Shift_JIS
 * bytes of "Pmd", the version to 1 and all strings to empty; IsEnableHeader checks the identifier
 * after a read.
 */
using System.IO;
using System.Text;

namespace PMDEditor
{
    /// <summary>PMDヘッダー情報。</summary>
    public class PMD_Header : IBytesConvert, IPmxStreamIO, System.ICloneable
    {
        /// <summary>PMD識別子。</summary>
        public const string Key = "Pmd";
        /// <summary>モデルネームのバイト数。固定</summary>
        public const int ModelNameBytes = 20;
        /// <summary>コメントのバイト数。固定</summary>
        public const int CommentBytes = 256;

        /// <summary>バージョン情報。通常1。</summary>
        public float Version;

        /// <summary>
        /// Backing fields for the four string properties; each property only reads and writes its
        /// field.
        /// </summary>
        public string m_modelName;
        public string m_comment;
        public string m_modelNameE;
        public string m_commentE;

        /// <summary>モデルネーム。</summary>
        public string ModelName
        {
            get { return this.m_modelName; }
            set { this.m_modelName = value; }
        }
        /// <summary>コメント。</summary>
        public string Comment
        {
            get { return this.m_comment; }
            set { this.m_comment = value; }
        }
        
        /// <summary>英語モデルネーム。</summary>
        public string ModelNameE
        {
            get { return this.m_modelNameE; }
            set { this.m_modelNameE = value; }
        }
        /// <summary>英語コメント。</summary>
        public string CommentE
        {
            get { return this.m_commentE; }
            set { this.m_commentE = value; }
        }
        
        // PMDかどうかを調べるための値
        /// <summary>PMD識別子。３バイト。</summary>
        public byte[] PMDKey = new byte[3];

        /// <summary>コンストラクタ。</summary>
        public PMD_Header()
        {
            // 初期化
            this.Clear();
        }

        /// <summary>コピーコンストラクタ。</summary>
        public PMD_Header(PMD_Header header) : this()
        {
            // this() has already run Clear, so the identifier and version come from there; only
            // the four strings are taken from the source header.
            this.ModelName = header.ModelName;
            this.Comment = header.Comment;
            this.ModelNameE = header.ModelNameE;
            this.CommentE = header.CommentE;
        }

        /// <summary>全てのデータを初期状態にする。</summary>
        public void Clear()
        {
            // Shift_JIS encodes the three ASCII letters of Key as three bytes, which fills the
            // three-byte identifier slot.
            Encoding sjis = Encoding.GetEncoding("shift_jis");
            // ファイル識別子
            this.PMDKey = sjis.GetBytes(Key);

            // バージョン情報
            this.Version = 1.0f;

            // モデル名
            this.ModelName = "";
            // コメント欄
            this.Comment = "";

            // 英語モデル名
            this.ModelNameE = "";
            // 英語コメント
            this.CommentE = "";
        }

        // PMDファイル判別用メソッド
        /// <summary>ファイル識別子が"Pmd"かどうかを判定する。trueならPMD用のヘッダであると判断できる。</summary>
        public bool IsEnableHeader()
        {
            // Decodes the stored bytes and compares them with Key, so any other three leading
            // bytes make this return false.
            Encoding sjis = Encoding.GetEncoding("shift_jis");
            return (sjis.GetString(this.PMDKey) == Key);
        }
        
        #region IBytesConvert メンバ

        /// <summary>固定バイト数。</summary>
        public int ByteCount
        {
            // 283 = 3 identifier bytes + 4 version bytes + 20 name bytes + 256 comment bytes.
            get { return PMD_Header.UnitBytes; }
        }

        /// <summary>構造体情報をバイト列化して返す。[0]識別子 [3]バージョン情報 [7]モデルネーム [27]コメント</summary>
        public byte[] ToBytes()
        {
            // 出力バッファ
            byte[] bytes = new byte[this.ByteCount];
            // index advances after each part so the parts land at offsets 0, 3, 7 and 27; the
            // comment then fills bytes 27 to 282.
            int index = 0;
            // 配列に格納
            // [0]識別子
            System.Array.Copy(this.PMDKey, 0, bytes, index, this.PMDKey.Length); index += this.PMDKey.Length;
            // [3]バージョン情報
            System.Array.Copy(System.BitConverter.GetBytes(this.Version), 0, bytes, index, sizeof(float)); index += sizeof(float);
            // [7]モデルネーム
            byte[] nameBytes = new byte[PMD_Header.ModelNameBytes];
            BytesStringProc.SetString(nameBytes, this.ModelName, 0, PMD_Header.CommentBytes - 3);
            System.Array.Copy(nameBytes, 0, bytes, index, nameBytes.Length); index += nameBytes.Length;
            // [27]コメント
            byte[] commentBytes = new byte[PMD_Header.CommentBytes];
            BytesStringProc.SetString(commentBytes, this.Comment, 0, PMD_Header.CommentBytes - 3);
            System.Array.Copy(commentBytes, 0, bytes, index, commentBytes.Length);
            // 返す
            return bytes;
        }

        /// <summary>バイト列から値を設定する。[0]識別子 [3]バージョン情報 [7]モデルネーム [27]コメント</summary>
        public void FromBytes(byte[] bytes, int startIndex)
        {
            // bytes must hold at least 283 bytes from startIndex; a shorter array makes Array.Copy
            // or BitConverter throw.
            int index = startIndex;
            // [0]識別子
            System.Array.Copy(bytes, index, this.PMDKey, 0, this.PMDKey.Length);
            // After the three identifier bytes the version follows at offsets 3 to 6.
            index += this.PMDKey.Length;
            // [3]バージョン情報
            this.Version = System.BitConverter.ToSingle(bytes, index); index += sizeof(float);
            // [7]モデルネーム
            byte[] nameBytes = new byte[PMD_Header.ModelNameBytes];
            System.Array.Copy(bytes, index, nameBytes, 0, nameBytes.Length);
            // Each string is decoded from its own fixed-size buffer, so it never reads into the
            // next field.
            this.ModelName = BytesStringProc.GetString(nameBytes, 0); index += nameBytes.Length;
            // [27]コメント
            byte[] commentBytes = new byte[PMD_Header.CommentBytes];
            System.Array.Copy(bytes, index, commentBytes, 0, commentBytes.Length);
            this.Comment = BytesStringProc.GetString(commentBytes, 0);
        }
        #endregion

        #region IPmxStreamIO メンバ

        /// <summary>ストリームから読み込む。</summary>
        public void FromStreamEx(Stream s, PmxElementFormat f = null/*dummy*/)
        {
            var buff = new byte[sizeof(float)];
            // The stream form starts with the four version bytes; reading and writing must keep
            // the same order: version, name, English name, comment, English comment.
            s.Read(buff, 0, buff.Length); this.Version = System.BitConverter.ToSingle(buff, 0); // [4byte]
            this.ModelName = PmxStreamHelper.ReadString_v1(s);
            this.ModelNameE = PmxStreamHelper.ReadString_v1(s);
            this.Comment = PmxStreamHelper.ReadString_v1(s);
            this.CommentE = PmxStreamHelper.ReadString_v1(s);
        }

        /// <summary>ストリームへ書き出す。</summary>
        public void ToStreamEx(Stream s, PmxElementFormat f = null/*dummy*/)
        {
            // BitConverter writes the version in the machine's byte order, the same order
            // BitConverter.ToSingle expects in FromStreamEx.
            var buff = System.BitConverter.GetBytes(this.Version);
            s.Write(buff, 0, buff.Length); // [4byte]
            PmxStreamHelper.WriteString_v1(s, this.ModelName);
            PmxStreamHelper.WriteString_v1(s, this.ModelNameE);
            PmxStreamHelper.WriteString_v1(s, this.Comment);
            PmxStreamHelper.WriteString_v1(s, this.CommentE);
        }
        #endregion

        //==================
        // ICloneable の実装
        //==================
        object System.ICloneable.Clone() { return new PMD_Header(this); }
        /// <summary>複製した自分自身を返す。</summary>
        public PMD_Header Clone() { return new PMD_Header(this); }

        /// <summary>ヘッダーのバイト数。固定</summary>
        public static readonly int UnitBytes = 283;
    }
}
