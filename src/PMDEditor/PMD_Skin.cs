/*
 * Holds one morph and moves it between memory and two serialized forms. One is the fixed PMD byte
 * layout, through ByteCount, ToBytes and FromBytes. The other is a stream form, through
 * FromStreamEx and ToStreamEx, which also carries the English name and sizes vertex indices by a
 * PmxElementFormat. The copy constructor and both Clone methods make an independent copy, entries
 * included.
 */
using System;
using System.Collections.Generic;
using System.IO;

using SlimDX;

namespace PMDEditor
{
    /// <summary>
    /// PMD表情: a named list of vertex offsets. In the file the first morph is the base, whose
    /// entries hold model vertex indices and positions, and the others index into it (see
    /// MMD_Pmd.ToSkinList); in memory every morph indexes model vertices.
    /// </summary>
    public class PMD_Skin : IBytesConvert, IPmxStreamIO, ICloneable
    {
        public const int NameBytes = 20;

        public class SkinVertex
        {
            public int Index;
            public Vector3 Offset;

            public SkinVertex() { }

            /// <summary>
            /// The explicit cast goes through V3's implicit conversion to Vector3, so the entry
            /// holds plain numbers rather than the V3 object.
            /// </summary>
            public SkinVertex(int index, PEPlugin.SDX.V3 offset)
            {
                this.Index = index;
                this.Offset = (Vector3)offset;
            }
        }

        public string Name;
        public string NameE;
        /// <summary>種類: 0 base, 1 eyebrow, 2 eye, 3 mouth, 4 other.</summary>
        public int Category;
        public List<SkinVertex> VertexList = new List<SkinVertex>();

        public PMD_Skin()
        {
            this.Name = "";
            this.NameE = "";
        }

        /// <summary>
        /// Copies s, its vertex entries as new objects.
        /// </summary>
        public PMD_Skin(PMD_Skin s)
        {
            this.Name = s.Name;
            this.NameE = s.NameE;
            this.Category = s.Category;
            foreach (var v in s.VertexList)
                this.VertexList.Add(new SkinVertex { Index = v.Index, Offset = v.Offset });
        }

        /// <summary>
        /// Name (20), count (4), category (1), then 16 bytes an entry: index and offset.
        /// </summary>
        public int ByteCount { get { return NameBytes + 4 + 1 + 16 * this.VertexList.Count; } }

        public byte[] ToBytes()
        {
            // The list is sized from ByteCount: three entries give 20 + 4 + 1 + 48 = 73 bytes.
            // NameE has no place in this layout and is not written.
            var list = new List<byte>(this.ByteCount);
            var name = new byte[NameBytes];
            BytesStringProc.SetString(name, this.Name, 0, 253);
            list.AddRange(name);
            list.AddRange(BitConverter.GetBytes((uint)this.VertexList.Count));
            // Category is cut to one byte, so only values 0 to 255 survive the round trip.
            list.Add((byte)this.Category);
            foreach (var v in this.VertexList)
            {
                list.AddRange(BitConverter.GetBytes((uint)v.Index));
                list.AddRange(V3_BytesConvert.ToBytes(v.Offset));
            }
            return list.ToArray();
        }

        /// <summary>
        /// Reads one morph starting at startIndex without reporting how far it read, so the caller
        /// advances by ByteCount. NameE is left as it was.
        /// </summary>
        public void FromBytes(byte[] bytes, int startIndex)
        {
            int i = startIndex;
            var name = new byte[NameBytes];
            Array.Copy(bytes, i, name, 0, NameBytes);
            this.Name = BytesStringProc.GetString(name, 0);
            i += NameBytes;
            // The count is read unsigned and then cast, so a value above int.MaxValue turns
            // negative and the loop below reads no entries.
            int n = (int)BitConverter.ToUInt32(bytes, i); i += 4;
            this.Category = bytes[i++];
            // Clearing first makes the read replace any existing entries rather than append to
            // them.
            this.VertexList.Clear();
            for (int j = 0; j < n; j++)
            {
                var v = new SkinVertex();
                v.Index = (int)BitConverter.ToUInt32(bytes, i); i += 4;
                v.Offset = V3_BytesConvert.FromBytes(bytes, i); i += V3_BytesConvert.UnitBytes;
                this.VertexList.Add(v);
            }
        }

        #region IPmxStreamIO メンバ

        /// <summary>
        /// f must be given, because its VertexSize sets the byte width of each index. The same
        /// format must also be used when writing.
        /// </summary>
        public void FromStreamEx(Stream s, PmxElementFormat f = null)
        {
            this.Name = PmxStreamHelper.ReadString_v1(s);
            this.NameE = PmxStreamHelper.ReadString_v1(s);
            this.Category = PmxStreamHelper.ReadByte(s);
            int n = MMD_Pmd.ReadElementCountEx(s);
            this.VertexList.Clear();
            for (int j = 0; j < n; j++)
            {
                var v = new SkinVertex();
                v.Index = PmxStreamHelper.ReadElement_Int32(s, f.VertexSize, false);
                v.Offset = PmxStreamHelper.ReadVector3(s);
                this.VertexList.Add(v);
            }
        }

        public void ToStreamEx(Stream s, PmxElementFormat f = null)
        {
            PmxStreamHelper.WriteString_v1(s, this.Name);
            PmxStreamHelper.WriteString_v1(s, this.NameE);
            s.WriteByte((byte)this.Category);
            // The count always takes four bytes, whatever the format.
            PmxStreamHelper.WriteElement_Int32(s, this.VertexList.Count, 4, true);
            foreach (var v in this.VertexList)
            {
                PmxStreamHelper.WriteElement_Int32(s, v.Index, f.VertexSize, false);
                V3_BytesConvert.ToStream(s, v.Offset);
            }
        }

        #endregion

        #region ICloneable メンバ

        object ICloneable.Clone() { return new PMD_Skin(this); }

        public PMD_Skin Clone() { return new PMD_Skin(this); }

        #endregion
    }
}
