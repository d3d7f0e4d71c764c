/*
 * One light key of a VMD file, read and written as a record of fixed layout: the frame number as
 * an int, then colour, then direction, each vector through V3_BytesConvert. ToBytes and FromBytes
 * walk the same fields in the same order.
 */
using System;
using System.Collections.Generic;

using SlimDX;

namespace PMDEditor
{
    /// <summary>VMD 照明キー。</summary>
    public class VmdLight : VmdFrameBase, IBytesConvert
    {
        /// <summary>色 (RGB 0..1)</summary>
        public Vector3 Color;
        /// <summary>方向</summary>
        public Vector3 Direction;

        /// <summary>コンストラクタ。</summary>
        public VmdLight()
            : base()
        {
            // A new key is black and has no direction until FromBytes or the caller sets them.
            this.Color = Vector3.Zero;
            this.Direction = Vector3.Zero;
        }

        #region IBytesConvert メンバ

        /// <summary>固定。</summary>
        public int ByteCount { get { return sizeof(int) + V3_BytesConvert.UnitBytes * 2; } }

        /// <summary>[0]フレーム番号 [4]色 [16]方向</summary>
        public byte[] ToBytes()
        {
            List<byte> byteList = new List<byte>();

            byteList.AddRange(BitConverter.GetBytes(this.FrameIndex));
            byteList.AddRange(V3_BytesConvert.ToBytes(this.Color));
            byteList.AddRange(V3_BytesConvert.ToBytes(this.Direction));

            return byteList.ToArray();
        }

        public void FromBytes(byte[] bytes, int startIndex)
        {
            // FromBytes needs ByteCount bytes from startIndex on; after each field, index moves
            // past the bytes just read.
            int index = startIndex;

            this.FrameIndex = BitConverter.ToInt32(bytes, index); index += sizeof(int);
            this.Color = V3_BytesConvert.FromBytes(bytes, index); index += V3_BytesConvert.UnitBytes;
            this.Direction = V3_BytesConvert.FromBytes(bytes, index);
        }

        #endregion
    }
}
