/*
 * Converts a Vector3 to and from 12 bytes, X, Y and Z in that order, each a 4-byte float in
 * BitConverter's machine byte order. Both byte arrays and streams use this layout, and PMD_Bone
 * relies on it for bone positions in both of its encodings.
 */
using System;
using System.Collections.Generic;
using System.IO;

using SlimDX;

namespace PMDEditor
{
    public static class V3_BytesConvert
    {
        public static readonly int UnitBytes = 12;
        public static int ByteCount { get { return UnitBytes; } }

        public static byte[] ToBytes(Vector3 v3)
        {
            List<byte> blist = new List<byte>();
            blist.AddRange(BitConverter.GetBytes(v3.X));
            blist.AddRange(BitConverter.GetBytes(v3.Y));
            blist.AddRange(BitConverter.GetBytes(v3.Z));
            return blist.ToArray();
        }

        /// <summary>
        /// Each component sits one float width after the previous one; for example, startIndex 10
        /// reads X at 10, Y at 14 and Z at 18, so bytes needs at least 22 elements.
        /// </summary>
        public static Vector3 FromBytes(byte[] bytes, int startIndex)
        {
            int fcount = sizeof(float);
            float x = BitConverter.ToSingle(bytes, startIndex);
            float y = BitConverter.ToSingle(bytes, startIndex + fcount);
            float z = BitConverter.ToSingle(bytes, startIndex + fcount * 2);
            return new Vector3(x, y, z);
        }

        public static Vector3 FromStream(Stream s)
        {
            Vector3 v = Vector3.Zero;
            byte[] bs = new byte[12];
            // The fixed 12-byte buffer is decoded with X at offset 0, Y at 4 and Z at 8.
            s.Read(bs, 0, 12);
            int i = 0;
            v.X = BitConverter.ToSingle(bs, i); i += 4;
            v.Y = BitConverter.ToSingle(bs, i); i += 4;
            v.Z = BitConverter.ToSingle(bs, i);
            return v;
        }

        /// <summary>
        /// Writes three 4-byte chunks, 12 bytes in all, in the order FromStream reads them back.
        /// </summary>
        public static void ToStream(Stream s, Vector3 v)
        {
            s.Write(BitConverter.GetBytes(v.X), 0, 4);
            s.Write(BitConverter.GetBytes(v.Y), 0, 4);
            s.Write(BitConverter.GetBytes(v.Z), 0, 4);
        }
    }
}
