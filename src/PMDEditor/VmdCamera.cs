/*
 * Holds one camera key of a VMD file and converts it to and from its fixed 61-byte record. The
 * record is the frame, distance, position, rotation, six curves of four bytes each, view angle and
 * perspective flag. IplList fixes the order of the curves, and ToBytes and FromBytes both walk it,
 * so they stay in step.
 */
using System;
using System.Collections.Generic;

using SlimDX;

namespace PMDEditor
{
    /// <summary>VMD カメラキー。</summary>
    public class VmdCamera : VmdFrameBase, IBytesConvert
    {
        /// <summary>補間パラメータのバイト数。固定</summary>
        public const int IplBytes = 24;

        /// <summary>補間曲線 (X, Y, Z 移動、回転、距離、視野角)</summary>
        public class IplSet
        {
            /// <summary>
            /// Each curve is its own instance. FromBytes writes into these objects, so keys never
            /// share curves.
            /// </summary>
            public VmdIplData MoveX = new VmdIplData();
            public VmdIplData MoveY = new VmdIplData();
            public VmdIplData MoveZ = new VmdIplData();
            public VmdIplData Rotate = new VmdIplData();
            public VmdIplData Distance = new VmdIplData();
            public VmdIplData Angle = new VmdIplData();
        }

        /// <summary>注視点と視点の距離</summary>
        public float Distance;
        /// <summary>注視点の位置</summary>
        public Vector3 Position;
        /// <summary>回転 (ラジアン)</summary>
        public Vector3 Rotate;
        /// <summary>視野角</summary>
        public int Angle;
        /// <summary>パース。 0:有効 1:無効</summary>
        public byte Pers;
        /// <summary>補間曲線</summary>
        public IplSet IPL;

        /// <summary>コンストラクタ。</summary>
        public VmdCamera()
            : base()
        {
            // Distance, Angle and Pers start at 0.
            this.Position = Vector3.Zero;
            this.Rotate = Vector3.Zero;
            this.IPL = new IplSet();
        }

        #region IBytesConvert メンバ

        /// <summary>固定。</summary>
        public int ByteCount { get { return sizeof(int) + sizeof(float) + V3_BytesConvert.UnitBytes * 2 + IplBytes + sizeof(int) + sizeof(byte); } }

        /// <summary>[0]フレーム番号 [4]距離 [8]位置 [20]回転 [32]補間パラメータ [56]視野角 [60]パース</summary>
        public byte[] ToBytes()
        {
            List<byte> byteList = new List<byte>();

            // Bytes follow the offsets listed above: 4 + 4 + 12 + 12 + 24 + 4 + 1 = 61, matching
            // ByteCount.
            byteList.AddRange(BitConverter.GetBytes(this.FrameIndex));
            byteList.AddRange(BitConverter.GetBytes(this.Distance));
            byteList.AddRange(V3_BytesConvert.ToBytes(this.Position));
            byteList.AddRange(V3_BytesConvert.ToBytes(this.Rotate));
            // Four bytes a curve: x1, x2, y1, y2.
            foreach (VmdIplData ipl in this.IplList())
            {
                // The cast keeps only the low 8 bits, so a coordinate round-trips only when it
                // lies within 0..255.
                byteList.Add((byte)ipl.P1.X);
                byteList.Add((byte)ipl.P2.X);
                byteList.Add((byte)ipl.P1.Y);
                byteList.Add((byte)ipl.P2.Y);
            }
            byteList.AddRange(BitConverter.GetBytes(this.Angle));
            byteList.Add(this.Pers);

            return byteList.ToArray();
        }

        public void FromBytes(byte[] bytes, int startIndex)
        {
            int index = startIndex;

            // Each field advances the index by its own size, which keeps the offsets equal to the
            // ones ToBytes writes.
            this.FrameIndex = BitConverter.ToInt32(bytes, index); index += sizeof(int);
            this.Distance = BitConverter.ToSingle(bytes, index); index += sizeof(float);
            this.Position = V3_BytesConvert.FromBytes(bytes, index); index += V3_BytesConvert.UnitBytes;
            this.Rotate = V3_BytesConvert.FromBytes(bytes, index); index += V3_BytesConvert.UnitBytes;
            foreach (VmdIplData ipl in this.IplList())
            {
                // P1 takes bytes 0 and 2 and P2 takes bytes 1 and 3, undoing the write order. For
                // example, bytes 20, 107, 20, 107 give P1 (20, 20) and P2 (107, 107).
                ipl.P1 = new System.Drawing.Point(bytes[index], bytes[index + 2]);
                ipl.P2 = new System.Drawing.Point(bytes[index + 1], bytes[index + 3]);
                index += 4;
            }
            this.Angle = BitConverter.ToInt32(bytes, index); index += sizeof(int);
            // Pers sits at offset 60, so the record ends at startIndex + 61.
            this.Pers = bytes[index];
        }

        #endregion

        // ファイル上の並び順
        VmdIplData[] IplList()
        {
            // The array is new on each call, but its elements are the IPL objects themselves.
            // Setting P1 and P2 through it therefore changes this key's curves.
            return new VmdIplData[] { this.IPL.MoveX, this.IPL.MoveY, this.IPL.MoveZ, this.IPL.Rotate, this.IPL.Distance, this.IPL.Angle };
        }
    }
}
