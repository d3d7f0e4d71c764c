/*
 * One morph key of a VMD file as a record of fixed layout: a NameBytes-long name, the frame number
 * as an int, and the weight as a 32-bit float. ToBytes writes these in order, and FromBytes reads
 * them at the same offsets, moving index past each field.
 */
using System;
using System.Collections.Generic;

namespace PMDEditor
{
    /// <summary>VMD 表情キー。</summary>
    public class VmdSkin : VmdFrameBase, IBytesConvert
    {
        /// <summary>表情名のバイト数。固定</summary>
        public const int NameBytes = 15;

        /// <summary>表情名</summary>
        public string Name;
        /// <summary>表情ウェイト</summary>
        public float Value;

        /// <summary>コンストラクタ。</summary>
        public VmdSkin()
            : base()
        {
            // A new key names no morph and has weight 0.
            this.Name = "";
            this.Value = 0.0f;
        }

        #region IBytesConvert メンバ

        /// <summary>固定。</summary>
        public int ByteCount { get { return NameBytes + sizeof(int) + sizeof(float); } }

        /// <summary>[0]表情名 [15]フレーム番号 [19]ウェイト</summary>
        public byte[] ToBytes()
        {
            List<byte> byteList = new List<byte>();

            byteList.AddRange(Vmd.GetBytes(this.Name, NameBytes));
            byteList.AddRange(BitConverter.GetBytes(this.FrameIndex));
            byteList.AddRange(BitConverter.GetBytes(this.Value));

            return byteList.ToArray();
        }

        public void FromBytes(byte[] bytes, int startIndex)
        {
            int index = startIndex;

            // The name always takes exactly NameBytes bytes, so the frame number starts 15 bytes
            // after startIndex whatever the name's length.
            this.Name = Vmd.GetString(bytes, index, NameBytes);
            index += NameBytes;
            this.FrameIndex = BitConverter.ToInt32(bytes, index); index += sizeof(int);
            this.Value = BitConverter.ToSingle(bytes, index);
        }

        #endregion
    }
}
