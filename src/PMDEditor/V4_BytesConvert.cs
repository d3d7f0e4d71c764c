/*
 * Converts a Vector4 to and from 16 bytes, X, Y, Z and W in that order, each a 4-byte float in
 * BitConverter's machine byte order. The layout is the same as the two- and three-component
 * converters with W added last, and the byte-array and stream forms share it.
 */
using System;
using System.Collections.Generic;
using System.IO;

using SlimDX;

namespace PMDEditor
{
    public static class V4_BytesConvert
    {
        public static readonly int UnitBytes = 16;
        public static int ByteCount { get { return UnitBytes; } }

        public static byte[] ToBytes(Vector4 v4)
        {
            List<byte> blist = new List<byte>();
            blist.AddRange(BitConverter.GetBytes(v4.X));
            blist.AddRange(BitConverter.GetBytes(v4.Y));
            blist.AddRange(BitConverter.GetBytes(v4.Z));
            blist.AddRange(BitConverter.GetBytes(v4.W));
            return blist.ToArray();
        }

        /// <summary>
        /// Offsets are startIndex + 0, 4, 8 and 12; for example, startIndex 0 reads W from bytes 12
        /// to 15, so bytes must hold at least startIndex + 16 elements.
        /// </summary>
        public static Vector4 FromBytes(byte[] bytes, int startIndex)
        {
            int fcount = sizeof(float);
            float x = BitConverter.ToSingle(bytes, startIndex);
            float y = BitConverter.ToSingle(bytes, startIndex + fcount);
            float z = BitConverter.ToSingle(bytes, startIndex + fcount * 2);
            float w = BitConverter.ToSingle(bytes, startIndex + fcount * 3);
            return new Vector4(x, y, z, w);
        }

        public static Vector4 FromStream(Stream s)
        {
            Vector4 v = Vector4.Zero;
            byte[] bs = new byte[16];
            // The fixed 16-byte buffer is decoded with X at offset 0, Y at 4, Z at 8 and W at 12.
            s.Read(bs, 0, 16);
            int i = 0;
            v.X = BitConverter.ToSingle(bs, i); i += 4;
            v.Y = BitConverter.ToSingle(bs, i); i += 4;
            v.Z = BitConverter.ToSingle(bs, i); i += 4;
            v.W = BitConverter.ToSingle(bs, i);
            return v;
        }

        /// <summary>
        /// Writes four 4-byte chunks, 16 bytes in all, matching the order FromStream and FromBytes
        /// decode.
        /// </summary>
        public static void ToStream(Stream s, Vector4 v)
        {
            s.Write(BitConverter.GetBytes(v.X), 0, 4);
            s.Write(BitConverter.GetBytes(v.Y), 0, 4);
            s.Write(BitConverter.GetBytes(v.Z), 0, 4);
            s.Write(BitConverter.GetBytes(v.W), 0, 4);
        }
    }
}
