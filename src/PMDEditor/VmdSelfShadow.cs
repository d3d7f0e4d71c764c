/*
 * Stores one self-shadow key of a VMD motion and packs it into a 9-byte record: a 4-byte frame
 * number, a 1-byte mode and a 4-byte float distance. ToBytes and FromBytes use the same offsets,
 * 0, 4 and 5, so a record written by one reads back with the other.
 */
using System.Collections.Generic;

namespace PMDEditor
{
    /// <summary>VMD セルフシャドウキー。</summary>
    public class VmdSelfShadow : VmdFrameBase, IBytesConvert
    {
        /// <summary>モード。 0:シャドウ無効。 1:モードＡ。 2:モードＢ。</summary>
        public int Mode;

        /// <summary>影を濃く。※固定</summary>
        public float Distance;
        
        /// <summary>コンストラクタ。</summary>
        public VmdSelfShadow()
            : base()
        {
            // A new key starts with mode 0 (shadow off, per the Mode summary) and a distance of
            // 0.011.
            this.Mode = 0;
            this.Distance = 0.011f;
        }

        /// <summary>コピーコンストラクタ。</summary>
        public VmdSelfShadow(VmdSelfShadow shadow)
            : base()
        {
            // The base constructor runs first; then frame, mode and distance are copied from the
            // source key.
            this.FrameIndex = shadow.FrameIndex;
            this.Mode = shadow.Mode;
            this.Distance = shadow.Distance;
        }


        #region IBytesConvert メンバ

        /// <summary>固定。</summary>
        public int ByteCount { get { return sizeof(int) + sizeof(byte) + sizeof(float); } }

        /// <summary>構造体情報をバイト列化して返す。[0]フレーム番号 [4]モード [5]影を濃く</summary>
        public byte[] ToBytes()
        {
            // バイト型リスト作成
            List<byte> byteList = new List<byte>();

            // 各情報をバイト型に変換しリストに追加
            // [0]フレーム番号 //
            byteList.AddRange(System.BitConverter.GetBytes(this.FrameIndex));

            // [4]モード //
            byteList.Add((byte)this.Mode);

            // [5]影を濃く //
            byteList.AddRange(System.BitConverter.GetBytes(this.Distance));
            
            // 配列化して返す
            return byteList.ToArray();
        }

        /// <summary>バイト列から自身を求める。[0]フレーム番号 [4]モード [5]影を濃く</summary>
        public void FromBytes(byte[] bytes, int startIndex)
        {
            // bytes needs at least 9 bytes from startIndex. Because ToBytes casts Mode to a byte,
            // in the default unchecked context a mode of 256 is written as 0; on reading, the byte
            // is widened back to an int from 0 to 255.
            int index = startIndex;
            // [0]フレーム番号 //
            this.FrameIndex = System.BitConverter.ToInt32(bytes, index); index += sizeof(int);

            // [4]モード //
            this.Mode = (int)bytes[index++];

            // [5]影を濃く //
            this.Distance = System.BitConverter.ToSingle(bytes, index); index += sizeof(float);

        }

        #endregion

        //==================
        // ICloneable の実装
        //==================
        /// <summary>複製した自分自身を返す。</summary>
        public object Clone() { return new VmdSelfShadow(this); }
    }
}
