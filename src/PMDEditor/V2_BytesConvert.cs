/*
 * Converts a Vector2 to and from 8 bytes, X then Y, each a 4-byte float in BitConverter's byte
 * order, which is the machine's own, either through byte arrays or directly on a stream.
 */
using System;
using System.Collections.Generic;
using System.IO;

using SlimDX;

namespace PMDEditor
{
    public static class V2_BytesConvert
    {
        public static readonly int UnitBytes = 8;
        public static int ByteCount { get { return UnitBytes; } }

        public static byte[] ToBytes(Vector2 v2)
        {
            List<byte> blist = new List<byte>();
            blist.AddRange(BitConverter.GetBytes(v2.X));
            blist.AddRange(BitConverter.GetBytes(v2.Y));
            return blist.ToArray();
        }

        /// <summary>
        /// bytes must hold at least startIndex + 8 elements, because Y is read one float width (4
        /// bytes) after X.
        /// </summary>
        public static Vector2 FromBytes(byte[] bytes, int startIndex)
        {
            int fcount = sizeof(float);
            float x = BitConverter.ToSingle(bytes, startIndex);
            float y = BitConverter.ToSingle(bytes, startIndex + fcount);
            return new Vector2(x, y);
        }

        public static Vector2 FromStream(Stream s)
        {
            Vector2 v = Vector2.Zero;
            byte[] bs = new byte[8];
            // The fixed 8-byte buffer is decoded with X at offset 0 and Y at offset 4.
            s.Read(bs, 0, 8);
            int i = 0;
            v.X = BitConverter.ToSingle(bs, i); i += 4;
            v.Y = BitConverter.ToSingle(bs, i);
            return v;
        }

        public static void ToStream(Stream s, Vector2 v)
        {
            s.Write(BitConverter.GetBytes(v.X), 0, 4);
            s.Write(BitConverter.GetBytes(v.Y), 0, 4);
        }
    }
}
