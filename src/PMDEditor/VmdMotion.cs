/*
 * One bone key of a VMD file as a record of fixed layout: a NameBytes-long name, the frame number,
 * the position, the rotation stored as four floats, and IplBytes of curve data. ToBytes writes the
 * four curves as one 16-byte row followed by three shifted copies of it. FromBytes reads the same
 * fields at the same offsets, but takes the curves from the first row alone. Each curve coordinate
 * is stored in a single byte.
 */
using System;
using System.Collections.Generic;

using SlimDX;

namespace PMDEditor
{
    /// <summary>VMD ボーンキー。</summary>
    public class VmdMotion : VmdFrameBase, IBytesConvert
    {
        /// <summary>ボーン名のバイト数。固定</summary>
        public const int NameBytes = 15;
        /// <summary>補間パラメータのバイト数。固定</summary>
        public const int IplBytes = 64;

        /// <summary>補間曲線 (X, Y, Z 移動と回転)</summary>
        public class IplSet
        {
            public VmdIplData MoveX = new VmdIplData();
            public VmdIplData MoveY = new VmdIplData();
            public VmdIplData MoveZ = new VmdIplData();
            public VmdIplData Rotate = new VmdIplData();
        }

        /// <summary>ボーン名</summary>
        public string Name;
        /// <summary>移動</summary>
        public Vector3 Position;
        /// <summary>回転</summary>
        public Quaternion Rotate;
        /// <summary>補間曲線</summary>
        public IplSet IPL;

        /// <summary>コンストラクタ。</summary>
        public VmdMotion()
            : base()
        {
            this.Name = "";
            this.Position = Vector3.Zero;
            this.Rotate = Quaternion.Identity;
            // Each new key gets its own IplSet of four linear curves, so FromBytes fills curve
            // objects that belong to this key alone.
            this.IPL = new IplSet();
        }

        #region IBytesConvert メンバ

        /// <summary>固定。</summary>
        public int ByteCount { get { return NameBytes + sizeof(int) + V3_BytesConvert.UnitBytes + V4_BytesConvert.UnitBytes + IplBytes; } }

        /// <summary>[0]ボーン名 [15]フレーム番号 [19]移動 [31]回転 [47]補間パラメータ</summary>
        public byte[] ToBytes()
        {
            List<byte> byteList = new List<byte>();

            byteList.AddRange(Vmd.GetBytes(this.Name, NameBytes));
            byteList.AddRange(BitConverter.GetBytes(this.FrameIndex));
            byteList.AddRange(V3_BytesConvert.ToBytes(this.Position));
            byteList.AddRange(V4_BytesConvert.ToBytes(new Vector4(this.Rotate.X, this.Rotate.Y, this.Rotate.Z, this.Rotate.W)));

            // The first row holds x1 of X, Y, Z, R, then y1, x2 and y2 in the same order; the other
            // three rows repeat it shifted by one byte each, as the format lays it out.
            VmdIplData[] ipl = { this.IPL.MoveX, this.IPL.MoveY, this.IPL.MoveZ, this.IPL.Rotate };
            // Byte 4k+i of row holds coordinate k (x1, y1, x2, y2) of curve i (X, Y, Z, rotation).
            byte[] row = new byte[16];
            for (int i = 0; i < 4; i++)
            {
                row[i] = (byte)ipl[i].P1.X;
                row[4 + i] = (byte)ipl[i].P1.Y;
                row[8 + i] = (byte)ipl[i].P2.X;
                row[12 + i] = (byte)ipl[i].P2.Y;
            }
            // Row r is row shifted left by r and padded with zeros: r = 1 gives row[1..15] and one
            // 0, and r = 3 gives row[3..15] and three zeros. Four rows of 16 bytes fill IplBytes.
            for (int r = 0; r < 4; r++)
                for (int i = 0; i < 16; i++)
                    byteList.Add(i + r < 16 ? row[i + r] : (byte)0);

            return byteList.ToArray();
        }

        /// <summary>ToBytes の並びから読む。補間パラメータは先頭の行だけを使う。</summary>
        public void FromBytes(byte[] bytes, int startIndex)
        {
            int index = startIndex;

            this.Name = Vmd.GetString(bytes, index, NameBytes);
            index += NameBytes;
            this.FrameIndex = BitConverter.ToInt32(bytes, index); index += sizeof(int);
            this.Position = V3_BytesConvert.FromBytes(bytes, index); index += V3_BytesConvert.UnitBytes;
            Vector4 q = V4_BytesConvert.FromBytes(bytes, index); index += V4_BytesConvert.UnitBytes;
            // The components come in X, Y, Z, W order, as ToBytes writes them.
            this.Rotate = new Quaternion(q.X, q.Y, q.Z, q.W);

            VmdIplData[] ipl = { this.IPL.MoveX, this.IPL.MoveY, this.IPL.MoveZ, this.IPL.Rotate };
            // Curve i takes bytes i, 4+i, 8+i and 12+i of the first row, undoing the row layout
            // built in ToBytes; the three shifted rows are skipped.
            for (int i = 0; i < 4; i++)
            {
                ipl[i].P1 = new System.Drawing.Point(bytes[index + i], bytes[index + 4 + i]);
                ipl[i].P2 = new System.Drawing.Point(bytes[index + 8 + i], bytes[index + 12 + i]);
            }
        }

        #endregion
    }
}
