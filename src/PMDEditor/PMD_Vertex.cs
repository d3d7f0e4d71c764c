/*
 * Holds one PMD vertex and serializes it in one of two ways. The fixed 38-byte PMD record goes
 * through ToBytes and FromBytes. The stream form takes the bone index width from a
 * PmxElementFormat, and its other fields keep the same order and sizes as the record. The copy
 * constructor, used by both Clone methods, gives the copy its own Bone array.
 */
using System;
using System.Collections.Generic;
using System.IO;

using SlimDX;

namespace PMDEditor
{
    /// <summary>
    /// PMD頂点: position, normal, UV, two bones with the first one's weight in percent, and the
    /// edge flag.
    /// </summary>
    public class PMD_Vertex : IBytesConvert, IPmxStreamIO, ICloneable
    {
        /// <summary>
        /// Position, normal and UV (32 bytes), two 2-byte bones, the weight byte and the edge
        /// byte: 38 bytes.
        /// </summary>
        public static readonly int UnitBytes = V3_BytesConvert.UnitBytes * 2 + V2_BytesConvert.UnitBytes + 2 + 2 + 1 + 1;

        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 UV;
        /// <summary>
        /// Always has two entries; the copy constructor and the readers write into this array
        /// rather than replacing it.
        /// </summary>
        public int[] Bone = new int[2];
        /// <summary>Weight of Bone[0], 0 to 100.</summary>
        public int Weight;
        /// <summary>True: no edge is drawn at this vertex.</summary>
        public bool NonEdgeFlag;

        public PMD_Vertex() { }

        public PMD_Vertex(PMD_Vertex v)
        {
            this.Position = v.Position;
            this.Normal = v.Normal;
            this.UV = v.UV;
            // Copying the elements instead of the reference keeps the clone's bones separate from
            // the source's.
            this.Bone[0] = v.Bone[0];
            this.Bone[1] = v.Bone[1];
            this.Weight = v.Weight;
            this.NonEdgeFlag = v.NonEdgeFlag;
        }

        public int ByteCount { get { return UnitBytes; } }

        public byte[] ToBytes()
        {
            var list = new List<byte>(UnitBytes);
            list.AddRange(V3_BytesConvert.ToBytes(this.Position));
            list.AddRange(V3_BytesConvert.ToBytes(this.Normal));
            list.AddRange(V2_BytesConvert.ToBytes(this.UV));
            // Indices are stored as unsigned 16 bits. A -1 is written as 65535 and FromBytes reads
            // it back as 65535, and an index above 65535 loses its high bits.
            list.AddRange(BitConverter.GetBytes((ushort)this.Bone[0]));
            list.AddRange(BitConverter.GetBytes((ushort)this.Bone[1]));
            // Weight is cut to one byte, so values outside 0 to 255 wrap.
            list.Add((byte)this.Weight);
            list.Add((byte)(this.NonEdgeFlag ? 1 : 0));
            return list.ToArray();
        }

        /// <summary>
        /// Needs 38 bytes from startIndex. Nothing is returned, so the caller steps on by
        /// UnitBytes.
        /// </summary>
        public void FromBytes(byte[] bytes, int startIndex)
        {
            int i = startIndex;
            this.Position = V3_BytesConvert.FromBytes(bytes, i); i += V3_BytesConvert.UnitBytes;
            this.Normal = V3_BytesConvert.FromBytes(bytes, i); i += V3_BytesConvert.UnitBytes;
            this.UV = V2_BytesConvert.FromBytes(bytes, i); i += V2_BytesConvert.UnitBytes;
            this.Bone[0] = BitConverter.ToUInt16(bytes, i); i += 2;
            this.Bone[1] = BitConverter.ToUInt16(bytes, i); i += 2;
            this.Weight = bytes[i++];
            // Any nonzero byte means true, and writing it back stores 1.
            this.NonEdgeFlag = bytes[i] != 0;
        }

        #region IPmxStreamIO メンバ

        public void FromStreamEx(Stream s, PmxElementFormat f = null)
        {
            this.Position = PmxStreamHelper.ReadVector3(s);
            this.Normal = PmxStreamHelper.ReadVector3(s);
            this.UV = PmxStreamHelper.ReadVector2(s);
            // f must be given for its BoneSize, and the reader and writer must agree on it.
            this.Bone[0] = PmxStreamHelper.ReadElement_Int32(s, f.BoneSize, true);
            this.Bone[1] = PmxStreamHelper.ReadElement_Int32(s, f.BoneSize, true);
            this.Weight = PmxStreamHelper.ReadByte(s);
            this.NonEdgeFlag = PmxStreamHelper.ReadByte(s) != 0;
        }

        public void ToStreamEx(Stream s, PmxElementFormat f = null)
        {
            V3_BytesConvert.ToStream(s, this.Position);
            V3_BytesConvert.ToStream(s, this.Normal);
            V2_BytesConvert.ToStream(s, this.UV);
            PmxStreamHelper.WriteElement_Int32(s, this.Bone[0], f.BoneSize, true);
            PmxStreamHelper.WriteElement_Int32(s, this.Bone[1], f.BoneSize, true);
            // These are the same one-byte weight and edge bytes as in the PMD record.
            s.WriteByte((byte)this.Weight);
            s.WriteByte((byte)(this.NonEdgeFlag ? 1 : 0));
        }

        #endregion

        #region ICloneable メンバ

        object ICloneable.Clone() { return new PMD_Vertex(this); }

        public PMD_Vertex Clone() { return new PMD_Vertex(this); }

        #endregion
    }
}
